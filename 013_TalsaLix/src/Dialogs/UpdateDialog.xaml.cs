/*
 * Shows a message while a caller-supplied action runs on a background thread, then closes itself.
 * The constructor sets the text and wires the worker's events; the worker starts from the Loaded
 * handler, so the action begins only once the window is up.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TalsaLix.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateDialog.xaml
    /// </summary>
    public partial class UpdateDialog : Window
    {
        public BackgroundWorker worker = new BackgroundWorker();
        public Action action;

        public UpdateDialog(string message, Action myAction)
        {
            InitializeComponent();
            lblMessage.Text = message;
            action = myAction;
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(Worker_DoWork);
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }

        private void Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Runs off the UI thread, so the action must not touch WPF controls directly.
            action.Invoke();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }

    }
}

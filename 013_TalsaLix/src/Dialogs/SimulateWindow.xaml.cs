using System.Windows;
using System.Windows.Controls;
using PelvoZo;

namespace TalsaLix.Dialogs
{
    /// <summary>
    /// Interaction logic for SimulateWindow.xaml
    /// </summary>
    public partial class SimulateWindow : Window
    {
        /// <summary>
        /// Prefills the responder count from the stored simulation setting so the last value is
        /// offered again.
        /// </summary>
        public SimulateWindow()
        {
            InitializeComponent();
            txtCount.Text = SystemSettings.simulationCount.ToString();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // int.Parse throws on empty or non-numeric text, and then the window stays open
            // because Close is never reached.
            ControlModule.StartSimulatedSession(int.Parse(txtCount.Text));
            Close();
        }
    }
}

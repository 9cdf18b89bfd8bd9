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
            // Empty or non-numeric text is reported, and the window stays open so the count
            // can be corrected.
            int count;
            if (!int.TryParse(txtCount.Text, out count))
            {
                MessageBox.Show(this, "Please enter a whole number for the count.");
                return;
            }
            ControlModule.StartSimulatedSession(count);
            Close();
        }
    }
}

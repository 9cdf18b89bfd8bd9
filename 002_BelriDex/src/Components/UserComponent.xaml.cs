/*
 * Shows a session participant taken from the data context, hiding the email label and device-id
 * panel when those values are null or empty.
 */
using System.Windows;
using System.Windows.Controls;
using ValvoTia.Session;

namespace BelriDex.Components {
    public partial class UserComponent : UserControl {
        /// <summary>
        /// The direct cast requires DataContext to be a SessionParticipant or null.
        /// </summary>
        public SessionParticipant Participant => (SessionParticipant)DataContext;

        public UserComponent() {
            InitializeComponent();
        }

        /// <summary>
        /// Visibility is recomputed on each data-context change; a null participant hides both
        /// elements.
        /// </summary>
        private void StackPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (string.IsNullOrEmpty(this.Participant?.Email)) {
                lblEmail.Visibility = Visibility.Collapsed;
            } else {
                lblEmail.Visibility = Visibility.Visible;
            }

            if (string.IsNullOrEmpty(this.Participant?.DeviceId)) {
                pnlDeviceId.Visibility = Visibility.Collapsed;
            } else {
                pnlDeviceId.Visibility = Visibility.Visible;
            }
        }
    }
}

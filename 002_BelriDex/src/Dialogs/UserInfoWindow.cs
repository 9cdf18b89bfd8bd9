/*
 * Shows the current account's name, email, organization, role and seat count from MyAccount, and
 * opens the profile settings page on request.
 */
using System;
using System.Diagnostics;
using System.Windows;
using static PelriZa.AuthenticationModule;
using PelriZa.Account;
using PelriZa.Servers;

namespace BelriDex.Dialogs
{
    public partial class UserInfoWindow : Window
    {
        public UserInfoWindow()
        {
            InitializeComponent();
            this.lblUsername.Text = string.Format(Translations.NameDisplay, string.Empty, MyAccount.FirstName, MyAccount.LastName);
            this.lblEmail.Text = MyAccount.Email;
            this.lblOrganization.Text = MyAccount.OrganizationName;
            // The organization label is hidden when the account has no organization id, even if an
            // organization name is set.
            this.lblOrganization.Visibility = String.IsNullOrWhiteSpace(MyAccount.OrganizationId)? Visibility.Collapsed : Visibility.Visible;
            this.lblRole.Text = MyAccount.RoleName;
            this.lblSeats.Text = string.Format(Translations.SeatsX, string.Empty, MyAccount.SeatCount);
        }

        private void btnProfile_Click(object sender, RoutedEventArgs e)
        {
            // The profile address is passed through AccountServer.RequestUrl before Process.Start
            // opens it.
            Process.Start(AccountServer.RequestUrl(TorveFen.DojoInstructorServer + "usersettings/profile"));
        }
    }
}

/*
 * Dialog that collects a team count and a naming style, then exposes the chosen team list through
 * teams with DialogResult true, or returns false on cancel.
 */
using DojoPolling;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ValvoTia.Session;
using BelriDex.UserInterface.Extensions;

namespace BelriDex.Dialogs
{
    public partial class StartTeamDialog : Window
    {
        public int teamCount = 2;
        public bool useAnimals = true;

        public StartTeamDialog()
        {
            InitializeComponent();
            SetTeamCount(2);
        }

        private void SetTeamCount(int value)
        {
            teamCount = value;
            // Subtract is disabled at 2 and add above 24, so the buttons keep the count between 2
            // and 25; for example, 24 plus one gives 25 and then disables add.
            btnSubtract.IsEnabled = (teamCount < 3 ? false : true);
            btnAdd.IsEnabled = (teamCount > 24 ? false : true);

            lblCount.Content = teamCount.ToString();
        }

        public RequestTeam[] teams;

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            SetTeamCount(teamCount + 1);
        }

        private void btnSubtract_Click(object sender, RoutedEventArgs e)
        {
            SetTeamCount(teamCount - 1);
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            useAnimals = cboTeamNames.SelectedIndex == 0;
            var teamNames = useAnimals ? SessionTeam.ANIMAL_TEAMS : SessionTeam.LETTER_TEAMS;

            // Only animal names pass through Randomize; letter names keep their fixed order, so
            // three teams get the first three letter teams.
            if (useAnimals)
                teamNames = new List<RequestTeam>(teamNames).Randomize().ToArray();
            teams = teamNames.Take(teamCount).ToArray();
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

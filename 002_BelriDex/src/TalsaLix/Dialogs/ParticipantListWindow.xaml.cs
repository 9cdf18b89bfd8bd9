/*
 * Shows the session's participants in a searchable list that can be narrowed to one team, with
 * buttons to start and end team mode. The static methods create, show or close one shared
 * instance, and build a new one once the old window's presentation source is gone. The constructor
 * wraps PollingSession.Learners in a filtered list bound to lstLearners and subscribes to the
 * session's sort, team and polling events. FilterList rebuilds the filtered list whenever the
 * search text, the watched collection or its sort changes. The team combo box swaps which
 * collection is watched, and the team buttons are disabled while a question is being polled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using DojoPolling;

using ValvoTia;
using ValvoTia.Session;
using ValvoTia.Utilities;

using BelriDex.Dialogs;

namespace TalsaLix.Dialogs {
	public partial class ParticipantListWindow : BelriDex.LorvoniaWindow {
		private static ParticipantListWindow _instance;
		/// <summary>
		/// Returns false when no instance exists or its window has no live presentation source,
		/// meaning it was never shown or has been closed.
		/// </summary>
		public static new bool IsShowing() {
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				return false;
			}
			return true;
		}
		public static new void ToggleWindow() {
			if (IsShowing()) {
				CloseWindow();
			} else {
				ShowWindow();
			}
		}
		public static new void ShowWindow() {
			// The cached instance is reused only while its presentation source is alive, because a
			// closed window cannot be shown again.
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed) {
				_instance = new ParticipantListWindow();
			}
			_instance.Show();
			_instance.Activate();
		}
		public static new void CloseWindow() {
			if (_instance != null) {
				_instance.Close();
				_instance = null;
			}
		}

		#region Members

		private SessionParticipant overflowParticipant;

		private SessionParticipantList filteredLearners;
		private SortableObservableCollection<SessionParticipant> learnerList;
		private SessionTeam selectedTeam;
		#endregion Members

		#region Constructor
		/// <summary>
		/// Last lower-cased search text that FilterList applied, kept so SelectTeam can reapply it
		/// to a newly chosen collection.
		/// </summary>
		private string filter = string.Empty;
		public ParticipantListWindow() {
			InitializeComponent();
			// The filtered list starts from the full learner collection, and later changes reach
			// it only through FilterList.
			filteredLearners = new SessionParticipantList(PollingSession.Learners);
			lstLearners.ItemsSource = filteredLearners;
			learnerList = PollingSession.Learners;
			learnerList.CollectionChanged += Learners_CollectionChanged;
			learnerList.CollectionSorted += Learners_CollectionSorted;
			PollingSession.TeamsChanged += PollingSession_TeamsChanged;
			PollingSession.PollingChanged += PollingSession_PollingChanged;
			UpdateTeams();
			// Called directly with null arguments to set the team buttons' initial enabled state,
			// since the handler ignores its arguments.
			PollingSession_PollingChanged(null, null);

			txtCount.Text = string.Format(lstLearners.Items.Count == 1 ? "{0} Participant" : "{0} Participants", lstLearners.Items.Count);
		}
		private void PollingSession_PollingChanged(object sender, EventArgs e) {
			// Disable team buttons if we are polling.
			if (PollingSession.PollingQuestion != null) {
				btnStartTeamMode.IsEnabled = false;
				btnEndTeamMode.IsEnabled = false;
			} else {
				btnStartTeamMode.IsEnabled = true;
				btnEndTeamMode.IsEnabled = true;
			}
		}
		private void PollingSession_TeamsChanged(object sender, EventArgs e) {
			UpdateTeams();
		}
		#endregion

		#region Methods

		/// <summary>
		/// A participant matches on a substring test against the lower-cased display name, then the
		/// lower-cased device id. Callers pass the filter already lower-cased, and an empty filter
		/// matches every participant.
		/// </summary>
		private void FilterList(string filter, bool listChanged) {
			try {
				if (lstLearners == null) {
					return;
				}
				// Save any selected objects.
				List<SessionParticipant> oldSelectedItems = new List<SessionParticipant>();
				foreach (SessionParticipant learner in lstLearners.SelectedItems) {
					oldSelectedItems.Add(learner);
				}
				// If the list has changed, we should remove everything since
				// otherwise we might end up with dupes.
				if (listChanged) {
					// Clearing is needed when the watched collection was swapped, because the loop
					// below only adds or removes members of the current collection and would leave
					// the previous one's participants in place.
					filteredLearners.Clear();
				}
				foreach (SessionParticipant learner in learnerList) {
					if (learner.DisplayName.ToLower().Contains(filter)) {
						if (!filteredLearners.Contains(learner)) {
							filteredLearners.Add(learner);
						}
					} else if (learner.DeviceId != null && learner.DeviceId.ToLower().Contains(filter)) {
						if (!filteredLearners.Contains(learner)) {
							filteredLearners.Add(learner);
						}
					} else {
						filteredLearners.Remove(learner);
					}
				}
				filteredLearners.SortByName();
				// Participants that were selected and are still shown after filtering are selected
				// again.
				foreach (SessionParticipant learner in oldSelectedItems) {
					if (filteredLearners.Contains(learner)) {
						lstLearners.SelectedItems.Add(learner);
					}
				}
				// Shows a plain count such as "3 Participants" when unfiltered, otherwise a ratio
				// against the whole session such as "2/5 Participants".
				if (selectedTeam == null && txtSearch.Text == string.Empty) {
					txtCount.Text = string.Format(lstLearners.Items.Count == 1 ? "{0} Participant" : "{0} Participants", lstLearners.Items.Count);
				} else {
					txtCount.Text = string.Format("{0}/{1} Participants", lstLearners.Items.Count, PollingSession.LearnersCount);
				}
				this.filter = filter;
			} catch (Exception) {
				// Eat any exception from modifying the collection while enumerating.
				// Hopefully we will have done all of the work we need to do above.
			}
		}
		private void Learners_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
		}
		private void Learners_CollectionSorted(object sender, NotifyCollectionChangedEventArgs e) {
			// A re-sort of the watched collection reapplies the current search text to the
			// filtered list.
			FilterList(txtSearch.Text.ToLower(), false);
		}

		private void btnOverflow_Click(object sender, RoutedEventArgs e) {
			overflowParticipant = (SessionParticipant)((Button)sender).Tag;
		}

		private void UpdateTeams() {
			// The team count text, button visibility and combo box entries all come from
			// PollingSession.Teams. With no teams the combo box is hidden and its entries are left
			// as they are.
			txtTeamCount.Text = string.Format(PollingSession.Teams.Count == 1 ? "{0} Team" : "{0} Teams", PollingSession.Teams.Count);
			// UI
			if (PollingSession.Teams.Count == 0) {
				btnStartTeamMode.Visibility = Visibility.Visible;
				btnEndTeamMode.Visibility = Visibility.Collapsed;
				cboTeam.Visibility = Visibility.Collapsed;
				return;
			} else {
				// Team View
				cboTeam.Visibility = Visibility.Visible;
				btnStartTeamMode.Visibility = Visibility.Collapsed;
				btnEndTeamMode.Visibility = Visibility.Visible;
			}
			// Update team selection combo box.
			while (cboTeam.Items.Count > 1) {
				cboTeam.Items.RemoveAt(1);
			}
			while (cboTeam.Items.Count < PollingSession.Teams.Count + 1) {
				ComboBoxItem cbi = new ComboBoxItem();
				SessionTeam team = PollingSession.Teams[cboTeam.Items.Count - 1];
				StackPanel name = new StackPanel();
				name.Orientation = Orientation.Horizontal;
				TextBlock teamName = new TextBlock();
				teamName.Text = team.Name;
				name.Children.Add(teamName);
				cbi.Content = name;
				cbi.Tag = team;
				cboTeam.Items.Add(cbi);
			}
		}

		private void cboTeam_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (lstLearners == null) {
				return;
			}
			// Selection events that add nothing leave the current team unchanged.
			if (e.AddedItems.Count == 0) {
				return;
			}
			ComboBoxItem cbi = (ComboBoxItem)e.AddedItems[0];
			selectedTeam = (SessionTeam)cbi.Tag;
			SelectTeam(selectedTeam);
		}

		/// <summary>
		/// Picks the collection from the selectedTeam field, or all learners when it is null. It
		/// unsubscribes the old collection before replacing it and subscribes the new one after
		/// FilterList, which it calls with listChanged true so the previous members are cleared
		/// out.
		/// </summary>
		private void SelectTeam(SessionTeam team) {
			// Stop watching this collection.
			learnerList.CollectionChanged -= Learners_CollectionChanged;
			// Select correct collection to start watching.
			learnerList = (selectedTeam != null) ? selectedTeam.Participants : PollingSession.Learners;
			// View correct collection.
			FilterList(filter, true);
			// Start watching
			learnerList.CollectionChanged += Learners_CollectionChanged;
		}
		private void txtSearch_TextChanged(object sender, TextChangedEventArgs e) {
			FilterList(txtSearch.Text.ToLower(), false);

			// Can be null durring construction
			if (btnClearSearch != null) {
				btnClearSearch.Visibility = string.IsNullOrEmpty(txtSearch.Text) ? Visibility.Collapsed : Visibility.Visible;
			}
		}
		private void btnClearSearch_Click(object sender, RoutedEventArgs e) {
			txtSearch.Text = string.Empty;
		}
		private void btnStartTeamMode_Click(object sender, RoutedEventArgs e) {
			StartTeamDialog stp = new StartTeamDialog();
			stp.ShowDialog();
			// Teams start only when the dialog returns true, and analytics are reported only while
			// connected to a session.
			if (stp.DialogResult == true) {
				PollingSession.StartTeamsMode(stp.teams);

				if (PollingServer.Instance != null && PollingServer.Instance.ConnectedToSession) {
					LorvoniaAnalytics.TWAnalytics.TeamsCreated(
						stp.teams.Length,
						stp.useAnimals ? "Animals" : "Letters"
					);
				}

				UpdateTeams();
			}
		}

		private void btnEndTeamMode_Click(object sender, RoutedEventArgs e) {
			PollingSession.EndTeamsMode();
			// Resets the combo box to its first entry and rebuilds the team UI after teams end,
			// then refilters the list.
			cboTeam.SelectedIndex = 0;
			UpdateTeams();
			SelectTeam(null);
		}

		#endregion Methods
	}
}

/*
 * Runs a single dialog that either gathers settings to start a polling session or shows the status
 * of a session already running. ShowWindow reuses or rebuilds the one instance. While no session
 * is connected it shows the dialog modally; once connected it reopens the dialog non-modally. On
 * load, the start panel fills join codes, courses and classes from PollingServer and RosterServer,
 * and the selection handlers keep the class list, participant options and Start button in step.
 * btnStart_Click creates a course and class when needed, hands them to a start callback and judges
 * success by PollingServer's connection state.
 */
using DojoPolling;
using NLog;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ValvoTia;
using PelvoZo;
using PelriZa;
using PelriZa.Account;
using PelriZa.Models;
using PelriZa.Servers;
using BelriDex.UserInterface.Behaviors;

namespace BelriDex.Dialogs
{
	/// <summary>
	/// Interaction logic for DojoPollingWindow.xaml
	/// </summary>
	public partial class DojoPollingWindow : Window
	{
		static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		//Regex filter for Sessions and Classes
		private const string SESSION_NAMING_REGEX = @"[^*/|"":<>+=%#”/,[\]{}`\\()';@&$]+$";
		/// <summary>
		/// Used by IsTextAllowed for typed and pasted class names, and also for typed course names.
		/// </summary>
		private const string CLASS_NAMING_REGEX = @"[^/""*<>+=|,%]+$";
		/// <summary>
		/// Same pattern text as CLASS_NAMING_REGEX; used only when a course name is pasted.
		/// </summary>
		private const string COURSE_NAMING_REGEX = @"[^/""*<>+=|,%]+$";

		/// <summary>
		/// Course id loaded from UserSettings in the constructor. It is changed by the chkDefault
		/// handlers and by creating a new course with chkDefault checked, and it is written back to
		/// UserSettings only after a start that leaves the server connected.
		/// </summary>
		private string DefaultCourse;
		/// <summary>
		/// The one dialog. HideWindow clears it, and ShowWindow replaces it when it is null or its
		/// presentation source is gone or disposed.
		/// </summary>
		private static DojoPollingWindow _instance = null;

		
		/// <summary>
		/// ShowWindow sets this to true on every call. While it is true, a successful start closes
		/// the dialog after switching to the status panel.
		/// </summary>
		private bool closeOnConnect;
		/// <summary>
		/// Course from the most recent existing-course selection; it stays null until one is made.
		/// In ShowStart, null picks participant index 1 in the default join-mode case, and the
		/// chkDefault handlers read its id.
		/// </summary>
		private GetCourseListResponse.CourseInfoModel selectedCourse;
		DispatcherTimer timer = new DispatcherTimer();
		/// <summary>
		/// Set by outside code. It receives the course id, the course name (null for the default
		/// course) and the class. btnStart_Click catches anything it throws.
		/// </summary>
		public static Action<string, string, ClassInfoModel> StartResponseWareSession;
		/// <summary>
		/// Receives the participant count parsed from txtCount when the preview tab is selected.
		/// </summary>
		public static Action<int> StartSimulatedSession;

		/// <summary>
		/// A closed window has no live presentation source, so a new instance is built. ShowDialog
		/// blocks until the dialog closes. If a session then connects and close is false, the
		/// method calls itself, and that call takes the connected branch to show a fresh non-modal
		/// status window.
		/// </summary>
		public static void ShowWindow(bool close = false)
		{
			if (_instance == null || PresentationSource.FromVisual(_instance) == null || PresentationSource.FromVisual(_instance).IsDisposed)
			{
				_instance = new DojoPollingWindow();
			}

			WindowBehavior.TrySetOwner(_instance);
            _instance.closeOnConnect = true;
			if (!PollingServer.Instance.ConnectedToSession)
			{
				//this is a modal window
				_instance.ShowDialog();
				//user clicked Start
				if (PollingServer.Instance.ConnectedToSession && !close)
				{
					ShowWindow(false);
				}
			}
			else if(PollingServer.Instance.ConnectedToSession)
			{
				_instance.Show();
                _instance.Activate();
			}
		}

		/// <summary>
		/// Closes the dialog and drops the instance, so the next ShowWindow builds a new one.
		/// </summary>
		public static void HideWindow()
		{
			if (_instance != null)
			{
				_instance.Close();
				_instance = null;
			}
		}

		/// <summary>
		/// Private, so instances come only from ShowWindow. The timer started here keeps running
		/// for the window's lifetime. The new-class and new-course name boxes start collapsed;
		/// ShowClasses and the selection handlers reveal them.
		/// </summary>
		private DojoPollingWindow()
		{
			InitializeComponent();
			DefaultCourse = UserSettings.DefaultCourse;
			timer.Tick += Timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            timer.Start();

			txtClassName.Visibility = Visibility.Collapsed;
			lblCharacterLimitations.Visibility = Visibility.Collapsed;

			txtCourseName.Visibility = Visibility.Collapsed;
			lblCourseLimitations.Visibility = Visibility.Collapsed;
			// The simulation count starts at the value held in SystemSettings.simulationCount.
			txtCount.Text = SystemSettings.simulationCount.ToString();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Gives PollingServer the synchronization context current on the UI thread when the
			// window loads.
			PollingServer.SetSynchronizationContext(SynchronizationContext.Current);
			if (PollingServer.Instance.ConnectedToSession)
                ShowStatus();
			else
				ShowStart();
		}

		/// <summary>
		/// Fires every 500 ms but only refreshes the participant count while connected.
		/// string.Empty fills the first format slot and the count fills the second.
		/// </summary>
		private void Timer_Tick(object sender, EventArgs e)
		{
			if (PollingServer.Instance.ConnectedToSession)
			{
				lblCount.Text=string.Format(Translations.ConnectionsX, string.Empty,ValvoTia.Session.PollingSession.ParticipantCount);
			}
		}


		/// <summary>
		/// Fills the start panel. Join codes come first, then classes for the default course, then
		/// the course list, then participant and prompt defaults from the account settings.
		/// </summary>
		private void ShowStart()
		{
			pnlStatus.Visibility = Visibility.Collapsed;
			pnlStart.Visibility = Visibility.Visible;

			//get reserved sessions
			if (PollingServer.Instance.GetReservedSessions().Success &&
				PollingServer.Instance.ReservedJoinCodes != null)
			{
				// Each reserved code is both the content and the tag. cboClass_SelectionChanged
				// matches the tag against a class's joinCode.
				foreach (var code in PollingServer.Instance.ReservedJoinCodes)
				{
					ComboBoxItem el = new ComboBoxItem();
					el.Content = code;
					el.Tag = code;
					cboJoinCode.Items.Add(el);

					if (code == PollingServer.Instance.DefaultJoinCode)
					{
						el.IsSelected = true;
					}
				}
			}

			//ensure we always have a selected join code
			if(cboJoinCode.SelectedItem == null)
            {
				// btnStart_Click treats index 0 as "no reserved code" and sends a null join code.
				cboJoinCode.SelectedIndex = 0;
			}

			cboJoinCode.IsEnabled = cboJoinCode.Items.Count > 0;

			var courses = RosterServer.Instance.DownloadCourses();

			ShowClasses(TorveFen.Instance.DefaultCourseId);

			// Items flagged IsSelected here raise cboCourses_SelectionChanged. That handler
			// returns early while pnlClass is not yet loaded, so it leaves the class list built
			// for the default course untouched.
			foreach (var course in courses)
			{
				ComboBoxItem el = new ComboBoxItem();
				el.Content = course.name;
				el.Tag = course;
				cboCourses.Items.Add(el);

				if (course.id == DefaultCourse)
				{
					el.IsSelected = true;
				}
			}

			txtCourseName.Visibility = Visibility.Collapsed;

			pnlClass.Visibility = Visibility.Visible;
			if (cboCourses.SelectedValue != null)
			{
				pnlClass.Visibility = Visibility.Visible;
			}

			// The class combo shows only when it holds more than its fixed first entry.
			cboClass.Visibility = cboClass.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

			//// set defaults on general lorvonia account
			if (UserSettings.AccountSettings?.participantJoin != null)
			{
				// Maps the account's join mode to a cboParticipants index. Index 0 is used only in
				// the default case, and only when a course has been selected.
				switch (PelvoZo.UserSettings.AccountSettings.participantJoin.joinMode)
				{
					case UserSettings.JoinModeEnum.ENTIRE_ORGANIZATION:
						cboParticipants.SelectedIndex = 1;
						break;
					case UserSettings.JoinModeEnum.AUTHENTICATED:
						cboParticipants.SelectedIndex = 2;
						break;
					case UserSettings.JoinModeEnum.ANYONE:
						cboParticipants.SelectedIndex = 3;
						break;
					default:
						if (selectedCourse == null)
						{
							cboParticipants.SelectedIndex = 1;
						}
						else
						{ cboParticipants.SelectedIndex = 0; }
						break;
				}

				convertToCombo(cboEmailPrompt, UserSettings.AccountSettings.participantJoin.email);
				convertToCombo(cboFirstNamePrompt, UserSettings.AccountSettings.participantJoin.firstName);
				convertToCombo(cboLastNamePrompt, UserSettings.AccountSettings.participantJoin.lastName);
			}
			else
			{
				// Without account join settings, participant index 2 is used and all three prompts
				// are set to optional.
				cboParticipants.SelectedIndex = 2;

				convertToCombo(cboEmailPrompt, RosterServer.JoinFieldEnum.OPTIONAL);
				convertToCombo(cboFirstNamePrompt, RosterServer.JoinFieldEnum.OPTIONAL);
				convertToCombo(cboLastNamePrompt, RosterServer.JoinFieldEnum.OPTIONAL);
			}
		}

        /// <summary>
        /// Keeps entry 0 and rebuilds the rest from the course's active classes that have no
        /// scheduled start and belong to the signed-in account. With one match there are 2 items
        /// and the class is chosen automatically. With none there is 1 item and a new class name is
        /// offered. With two or more, nothing is selected and Start stays disabled until the user
        /// picks.
        /// </summary>
        public void ShowClasses(string courseId)
        {
            cboClass.IsEnabled = true;
            while (cboClass.Items.Count > 1)
            {
                cboClass.Items.RemoveAt(1);
            }

			// A null or empty id, as for a new course, leaves only the new-class entry, selected.
			if (string.IsNullOrEmpty(courseId))
			{
				cboClass.SelectedIndex = 0;
				return;
			}

            var classes = RosterServer.Instance.GetActiveClasses(courseId);
            foreach (var currClass in classes.FindAll(test => test.scheduledStartTime == null && test.owner.id == AuthenticationModule.MyAccount.LorvoniaId))
            {
                ComboBoxItem el = new ComboBoxItem();
                el.Content = currClass.name;
                el.Tag = currClass;
                cboClass.Items.Add(el);
            }

			txtClassName.Visibility = Visibility.Collapsed;
			cboClass.IsEnabled = true;

			if (cboClass.Items.Count == 2) //user doesn't have multiple classes which are inactive
			{
				cboClass.SelectedIndex = 1; //fill in for user
			}
			else if(cboClass.Items.Count == 1) //only option is new
			{
				cboClass.SelectedIndex = 0;
				txtClassName.Visibility = Visibility.Visible;
				// The default name is the current time to the second, on a 12-hour clock with an
				// AM/PM marker.
				txtClassName.Text = DateTime.Now.ToString("MMM dd yyyy hh:mm:ss tt");
			}

			else
			{
				// Index -1 makes CheckStart disable Start until a class is picked.
				cboClass.SelectedIndex = -1;
			}

			cboClass.Visibility = cboClass.Items.Count > 1 ? Visibility.Visible : Visibility.Collapsed;

            CheckStart();
        }

       
		/// <summary>
		/// Switches to the status panel. The course label is hidden when AppData.CourseName is
		/// empty.
		/// </summary>
		private void ShowStatus()
		{
			pnlStart.Visibility = Visibility.Collapsed;
			pnlStatus.Visibility = Visibility.Visible;

			if (string.IsNullOrEmpty(AppData.CourseName))
			{
				lblCourse.Visibility = Visibility.Collapsed;
			}
			else
			{
				lblCourse.Visibility = Visibility.Visible;
				lblCourse.Text = string.Format(Translations.CourseX, string.Empty,AppData.CourseName);
			}

			lblClass.Text = string.Format(Translations.ClassX,string.Empty,PollingServer.Instance.ClassName);
            lblJoinCode.Text = string.Format(Translations.JoinCodeX, string.Empty, PollingServer.Instance.JoinCode);
			lblCount.Text = string.Format(Translations.ConnectionsX, string.Empty, ValvoTia.Session.PollingSession.ParticipantCount);
		}
		/// <summary>
		/// Returns the new course id, or null if RosterServer throws.
		/// </summary>
		private string CreateCourse(string name)
		{
			try
			{
				string courseID = RosterServer.Instance.CreateManualCourse(name);

				return courseID;
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		#region Events

		/// <summary>
		/// Runs in order: resolve the course, resolve or create the class, invoke the start
		/// callback, then check the connection. An early return at any step leaves the dialog open.
		/// </summary>
		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			string courseName;
			string courseId;

			// Simulation skips course and class setup. Nothing starts if the count box holds no
			// whole number.
			if (tabPreview.IsSelected)
			{
				if (!int.TryParse(txtCount.Text, out int simulationCount))
					return;
				StartSimulatedSession?.Invoke(simulationCount);
				Close();
				return;
			}

			//create new rosterClass
			if (txtCourseName.Visibility == Visibility.Visible)
			{
				try
				{
					txtCourseName.Text = txtCourseName.Text.Trim();

					courseId = RosterServer.Instance.CreateManualCourse(txtCourseName.Text);
					courseName = txtCourseName.Text;

					//save as the session default course
					if (chkDefault.IsChecked.GetValueOrDefault())
						DefaultCourse = courseId;
				}
				catch (Exception ex)
				{
					MessageBoxWindow.ShowMessage($"Unable to create course with name '{txtCourseName.Text}'", "Failed to create course");
					return;
				}
			}
			//choose a existing course
			else if (cboCourses.SelectedIndex >= 0)
			{
				courseId = ((GetCourseListResponse.CourseInfoModel)((ComboBoxItem)cboCourses.SelectedItem).Tag).id;
				courseName = ((GetCourseListResponse.CourseInfoModel)((ComboBoxItem)cboCourses.SelectedItem).Tag).name;
			}
			//choose Anytime class
			else
			{
				// No course is selected, for example after btnClearCourse; the default course id
				// from TorveFen is used with a null name.
				courseId = TorveFen.Instance.DefaultCourseId;
				courseName = null;
			}

			ClassInfoModel classInfo;
			// Index 0 (the new-class entry) or -1 creates a class. Higher indexes reuse the class
			// stored in the item's tag.
			if (cboClass.SelectedIndex < 1)
			{
				try
				{
					var req = new CreateClassRequest();
					req.name = txtClassName.Text;
					req.joinCode = cboJoinCode.SelectedIndex == 0 ? null : cboJoinCode.Text;

					// Access options map to flags. Roster sets enforceRoster and requires login.
					// Organization sets enforceOrganization and requires login. Guest requires
					// login only. Public sets none and is the only case that sends the name and
					// email prompt settings.
					if (optRoster.IsSelected)
					{
						req.enforceRoster = true;
						req.enforceOrganization = false;
						req.requireParticipantLogin = true;
					}
					else if (optOrganization.IsSelected)
					{
						req.enforceRoster = false;
						req.enforceOrganization = true;
						req.requireParticipantLogin = true;
					}
					else if (optGuest.IsSelected)
					{
						req.enforceRoster = false;
						req.enforceOrganization = false;
						req.requireParticipantLogin = true;
					}
					else //optPublic
					{
						req.enforceRoster = false;
						req.enforceOrganization = false;
						req.requireParticipantLogin = false;
						req.emailPrompt = convertFromCombo(cboEmailPrompt);
						req.firstNamePrompt = convertFromCombo(cboFirstNamePrompt);
						req.lastNamePrompt = convertFromCombo(cboLastNamePrompt);
					}

					// The class model is built locally from the returned id, in READY state. If
					// creation throws, the method returns without a message.
					string classId = RosterServer.Instance.CreateClass(courseId, req);

					classInfo = new ClassInfoModel();
					classInfo.name = txtClassName.Text;
					classInfo.id = classId;
					classInfo.state = PelriZa.Enums.ClassState.READY;
				}
                catch (Exception ex)
                {
					return;
                }
				
			}
			else
			{
				// A reused class may not be READY; the button labels that case Recover.
				classInfo = (ClassInfoModel)((ComboBoxItem)cboClass.SelectedItem).Tag;
			}
				


			try
			{
				//start the wireless session
				StartResponseWareSession?.Invoke(courseId, courseName, classInfo);
			}
			catch (Exception ex)
			{
				// The message is chosen by class index: 0 reports the new session by its typed
				// name, any other index reports a recovery by the class name.
				if (cboClass.SelectedIndex == 0)
				{
					MessageBoxWindow.ShowMessage($"Unable to start session '{txtClassName.Text}'", "Failed to start session");
				}
				else
				{
					MessageBoxWindow.ShowMessage($"Unable to recover session '{classInfo.name}'", "Failed to recover session");
				}
			}

			// Success is judged by the server's connection state, not by the callback relorvonia,
			// since the callback's exceptions are caught above.
			if (PollingServer.Instance.ConnectedToSession)
			{
				// The default course is saved only after a connected start.
				UserSettings.DefaultCourse = DefaultCourse;
				UserSettings.SaveSettings();

				ShowStatus();
				if (closeOnConnect)
					Close();
			}

		}

		/// <summary>
		/// Index 0 gives HIDDEN and 1 gives OPTIONAL. Any other index, including -1, gives
		/// REQUIRED.
		/// </summary>
		private RosterServer.JoinFieldEnum convertFromCombo(ComboBox sender)
		{
			if (sender.SelectedIndex == 0)
				return RosterServer.JoinFieldEnum.HIDDEN;
			else if (sender.SelectedIndex == 1)
				return RosterServer.JoinFieldEnum.OPTIONAL;
			else
				return RosterServer.JoinFieldEnum.REQUIRED;

		}

		/// <summary>
		/// The inverse of convertFromCombo. Values that are neither HIDDEN nor REQUIRED select
		/// index 1.
		/// </summary>
		private void convertToCombo(ComboBox sender, RosterServer.JoinFieldEnum value)
		{
			switch (value)
			{
				case RosterServer.JoinFieldEnum.HIDDEN:
					sender.SelectedIndex = 0;
					break;
				case RosterServer.JoinFieldEnum.REQUIRED:
					sender.SelectedIndex = 2;
					break;
				default: //optional
					sender.SelectedIndex = 1;
					break;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Orders dictionary entries by the string forms of their values, using String.Compare.
		/// </summary>
		private class CourseSorter : System.Collections.Generic.IComparer<System.Collections.DictionaryEntry>
		{
			public int Compare(System.Collections.DictionaryEntry x, System.Collections.DictionaryEntry y)
			{
				return String.Compare(x.Value.ToString(), y.Value.ToString());
			}
		}

		/// <summary>
		/// Start is enabled for an existing class, or for the new-class entry with a non-empty
		/// name. The null check returns while cboCourses is not yet assigned, since text-changed
		/// handlers can run during InitializeComponent.
		/// </summary>
		private void CheckStart()
		{
			if (cboCourses == null)
				return;

			if(cboClass.SelectedIndex > 0)
			{
				btnStart.IsEnabled = true;
			}
			else if (cboClass.SelectedIndex == 0 && txtClassName.Text.Length > 0)
			{
				btnStart.IsEnabled = true;
			}
			else
			{
				btnStart.IsEnabled = false;
			}
		}

		/// <summary>
		/// Ignored until pnlClass has loaded. Index -1 uses the default course, hides the roster
		/// option and switches from roster to public. Index 0 starts a new course with a timestamp
		/// class name. Higher indexes load that course's classes, and chkDefault shows whether it
		/// is the default course.
		/// </summary>
		private void cboCourses_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (pnlClass == null || !pnlClass.IsLoaded)
				return;


			pnlClass.Visibility = Visibility.Visible;
            cboClass.IsEnabled = false;

            optRoster.Visibility = Visibility.Visible;

			if (cboCourses.SelectedIndex == -1)
			{

                chkDefault.IsChecked = false;
                chkDefault.IsEnabled = false;
				txtCourseName.Visibility = Visibility.Collapsed;

                if (optRoster.IsSelected)
                    optPublic.IsSelected = true;

                optRoster.Visibility = Visibility.Collapsed;
					
                ShowClasses(TorveFen.Instance.DefaultCourseId);
            }
            //new rosterClass
            else if (cboCourses.SelectedIndex == 0)
			{
				txtCourseName.Visibility = Visibility.Visible;
                chkDefault.IsChecked = false;
				
				txtClassName.Visibility = Visibility.Visible;
				txtClassName.Text = DateTime.Now.ToString("MMM dd yyyy hh:mm:ss tt");

			    cboClass.Visibility = Visibility.Collapsed;
                pnlClassSettings.IsEnabled = true;

                // With a null id only the new-class entry remains. Selecting it also runs
                // cboClass_SelectionChanged, which shows the name box.
                ShowClasses(null);

				txtClassName.Visibility = Visibility.Visible;
				txtClassName.Text = DateTime.Now.ToString("MMM dd yyyy hh:mm:ss tt");
			}
			else if (cboCourses.SelectedIndex > 0)
			{
				txtCourseName.Visibility = Visibility.Collapsed;
                lblCourseLimitations.Visibility = Visibility.Collapsed;

                chkDefault.IsEnabled = true;

                selectedCourse = (GetCourseListResponse.CourseInfoModel)((ComboBoxItem)cboCourses.SelectedItem).Tag;

                chkDefault.IsChecked = (DefaultCourse == selectedCourse.id);

                ShowClasses(selectedCourse.id);
            }

			CheckStart();
			return;
		}

		/// <summary>
		/// For an existing class, copies its access flags, prompts and join code into the controls
		/// and locks the settings. The button reads Start for READY and Recover otherwise. Entry 0
		/// unlocks the settings with a fresh timestamp name; -1 locks them.
		/// </summary>
		private void cboClass_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (cboClass == null)
				return;

			if (cboClass.SelectedIndex >= 0)
			{
				if (cboClass.SelectedIndex > 0)
				{
					txtClassName.Visibility = Visibility.Collapsed;
					lblCharacterLimitations.Visibility = Visibility.Collapsed;

					ClassInfoModel classInfo = ((ClassInfoModel)((ComboBoxItem)cboClass.SelectedItem).Tag);
					
					optRoster.IsSelected = classInfo.enforceRoster;
					optOrganization.IsSelected = classInfo.enforceOrganization;
					optGuest.IsSelected = !classInfo.enforceRoster && !classInfo.enforceOrganization && classInfo.requireParticipantLogin;
					optPublic.IsSelected = !classInfo.requireParticipantLogin;

					cboFirstNamePrompt.SelectedIndex = convertToCombo(classInfo.firstNamePrompt);
					cboLastNamePrompt.SelectedIndex = convertToCombo(classInfo.lastNamePrompt);
					cboEmailPrompt.SelectedIndex = convertToCombo(classInfo.emailPrompt);

					foreach (ComboBoxItem code in cboJoinCode.Items)
                    {
						if ((string)code.Tag == classInfo.joinCode)
						{
							code.IsSelected = true;
						}

					}
					
					// When no reserved code matches the class's joinCode, falls back to entry 0,
					// the "no code" choice.
					if(cboJoinCode.Text != classInfo.joinCode)
					{
						cboJoinCode.SelectedIndex = 0;
					}

					if(classInfo.state == PelriZa.Enums.ClassState.READY)
					{
						btnStart.Content = "Start";
						pnlClassSettings.IsEnabled = false;
					}
					else
					{
						btnStart.Content = "Recover";
						pnlClassSettings.IsEnabled = false;
					}
				}
				else
				{
					txtClassName.Text = string.Empty;
					txtClassName.Visibility = Visibility.Visible;
					btnStart.Content = "Start";

					txtClassName.Text = DateTime.Now.ToString("MMM dd yyyy hh:mm:ss tt");
					pnlClassSettings.IsEnabled = true;
				}
				CheckStart();
			}
			else
			{
				pnlClassSettings.IsEnabled = false;
			}
		}

		/// <summary>
		/// Same mapping as convertFromCombo in reverse. OPTIONAL gives 1, REQUIRED gives 2, and
		/// anything else gives 0 (hidden).
		/// </summary>
		private int convertToCombo(RosterServer.JoinFieldEnum emailPrompt)
		{
			switch(emailPrompt)
			{
				case RosterServer.JoinFieldEnum.OPTIONAL: return 1;
				case RosterServer.JoinFieldEnum.REQUIRED: return 2;
				default: return 0;
			}
		}

		/// <summary>
		/// Applies only to existing courses. For a new course, btnStart_Click sets the default once
		/// the course has an id.
		/// </summary>
		private void chkDefault_Checked(object sender, RoutedEventArgs e)
		{
			if (cboCourses.SelectedIndex > 0)
			{
				DefaultCourse = selectedCourse.id;
			}
		}

		/// <summary>
		/// Clears the default only when it was this course.
		/// </summary>
		private void chkDefault_Unchecked(object sender, RoutedEventArgs e)
		{
			if (cboCourses.SelectedIndex > 0 && DefaultCourse == selectedCourse.id)
			{
				DefaultCourse = null;
			}
		}

		private void btnIgnore_Click(object sender, RoutedEventArgs e)
		{
			ShowStart();
		}
		#endregion


		#region SessionName Prompting
		private void txtClassName_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckStart();
		}
		/// <summary>
		/// Rejected keystrokes are swallowed and the limitations label is shown. Nothing here hides
		/// the label again.
		/// </summary>
		private void txtClassName_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !IsTextAllowed(e.Text,CLASS_NAMING_REGEX);
			if (e.Handled)
			{
				lblCharacterLimitations.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Only string data is checked; other paste formats pass through.
		/// </summary>
		private void txtClassName_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			// Checks if input data is string
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				// Gets the data and then checks if it's text
				string text = e.DataObject.GetData(typeof(string)) as string;
				if (!IsTextAllowed(text,CLASS_NAMING_REGEX))
				{
					lblCharacterLimitations.Visibility = Visibility.Visible;
					e.CancelCommand();
				}
			}
		}
		#endregion

		#region Course Name Prompting
		private void txtCourseName_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckStart();
		}
		private void txtCourseName_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			e.Handled = !IsTextAllowed(e.Text,CLASS_NAMING_REGEX);
			if (e.Handled)
			{
				lblCourseLimitations.Visibility = Visibility.Visible;
			}
		}

		private void txtCourseName_Pasting(object sender, DataObjectPastingEventArgs e)
		{
			// Checks if input data is string
			if (e.DataObject.GetDataPresent(typeof(string)))
			{
				// Gets the data and then checks if it's text
				string text = e.DataObject.GetData(typeof(string)) as string;
				if (!IsTextAllowed(text, COURSE_NAMING_REGEX))
				{
					lblCourseLimitations.Visibility = Visibility.Visible;
					e.CancelCommand();
				}
			}
		}
		#endregion

		/// <summary>
		/// Builds the regex on each call. Any exception, such as from null text, counts as allowed.
		/// </summary>
		private static bool IsTextAllowed(string Text, string AllowedRegex)
		{
			try
			{
				Regex regex = new Regex(AllowedRegex);
				return regex.IsMatch(Text);

			}
			catch
			{
				return true;
			}
		}

        /// <summary>
        /// The prompt fields show only for the public option, or while optPublic does not exist
        /// yet.
        /// </summary>
        private void cboParticipants_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
			if (pnlPrompts == null)
				return;

			pnlPrompts.Visibility = (optPublic == null || optPublic.IsSelected) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The preview tab always enables Start, because simulation needs no class. The other tab
        /// restores the Start or Recover label from the selected class and re-runs CheckStart.
        /// </summary>
        private void tabMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			//need to wait for complete load because selection changes occur before we have boundObjects initalized
			if (!IsLoaded)
				return;

			if (tabMode.SelectedItem == tabPreview)
			{
				btnStart.IsEnabled = true;
				btnStart.Content = Translations.Start;
				return;
			}

			if (cboClass.SelectedIndex > 0)
			{
				if (((ClassInfoModel)((ComboBoxItem)cboClass.SelectedItem).Tag).state == PelriZa.Enums.ClassState.READY)
				{
					btnStart.Content = "Start";
				}
				else
				{
					btnStart.Content = "Recover";
				}
			}
			else
			{
				btnStart.Content = "Start";
			}

			CheckStart();
		}

        /// <summary>
        /// Setting -1 sends cboCourses_SelectionChanged into its no-course branch, which loads the
        /// default course's classes.
        /// </summary>
        private void btnClearCourse_Click(object sender, RoutedEventArgs e)
        {
			cboCourses.SelectedIndex = -1;
		}
	}
}

/*
 * Holds the process-wide user settings behind static accessors, loading them lazily from
 * settings.json in the roaming application data folder on first access. Reads go through Instance,
 * and several chart and countdown getters return the Override values whenever one is set, while
 * their setters still write the stored settings. Most setters only change memory, so SaveSettings
 * must be called to persist; a few setters call it themselves when their value changes. Saving
 * runs on a background worker that writes the JSON to the settings server when an account is
 * signed in, then to the local file. ReloadSettings replaces the stored settings and the account
 * settings with what the server returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using NLog;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;
using PelriZa;
using PelriZa.Servers;
using static PelvoZo.UserSettings;

namespace PelvoZo {
	/// <summary>
	/// Process-wide course name holder with no logic of its own.
	/// </summary>
	public static class AppData {
	    public static string CourseName;
	}

	public partial class UserSettings {
		/* ============================================= InternalUserSettings ============================================= */
		private static NLog.Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Backing store for Instance; null until first loaded, and replaced outright by
		/// ApplyUserSettings and ReloadSettings.
		/// </summary>
		private static InternalUserSettings settings;

        /// <summary>
        /// Account settings from the server; stays null until ReloadSettings finds them, and
        /// becomes an empty object if reading them throws.
        /// </summary>
        static DojoAccountSettings dojoSettings;

		/// <summary>
		/// When non-null, its chart and countdown values take priority over the stored ones in the
		/// getters below.
		/// </summary>
		private static ISettingsOverride _override;

		/// <summary>
		/// Loads on first use, and callers never get null. A missing file or a file that
		/// deserializes to null yields defaults, and any exception while reading also falls back to
		/// defaults and is logged. Settings.Initialize is called with whatever object ends up
		/// stored.
		/// </summary>
		private static InternalUserSettings Instance {
			get {
				if (settings == null) {
					try {
						// Creating the folder first lets later saves write the file without
						// checking for it; the path is built with Windows-style separators.
						string PATH = iFileAccess.Instance.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\EchoPoll";
						iFileAccess.Instance.CreateDirectory(PATH);

						if (iFileAccess.Instance.FileExists(PATH + "\\settings.json")) {
							settings = JsonConvert.DeserializeObject<InternalUserSettings>(iFileAccess.Instance.FileReadAllText(PATH + "\\settings.json"));
						}

						if (settings == null) {
                            settings = new InternalUserSettings();
						}
                        Settings.Initialize(settings);
					} catch(Exception ex) {
                        settings = new InternalUserSettings();
                        Settings.Initialize(settings);
                        logger.Error(ex, "Exception occurred while reading settings file.");
					}
				}
				return settings;
			}
		}

		/// <summary>
		/// Set and cleared by callers; assigning it leaves the stored values unchanged.
		/// </summary>
		public static ISettingsOverride Override {
			get { return _override; }
			set { _override = value; }
		}

		/// <summary>
		/// One shared worker, created on the first save.
		/// </summary>
		private static System.ComponentModel.BackgroundWorker saveWorker;

		private static void SaveWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
            SavePCSettings();
		}

        /// <summary>
        /// Serializes the current settings field once, so the server and the file receive the same
        /// text; enums are written by name and dates in ISO form.
        /// </summary>
        private static void SavePCSettings() 
        {
			string serializedSettingsObject = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented, new JsonConverter[]{
				new Newtonsoft.Json.Converters.StringEnumConverter(),
				new Newtonsoft.Json.Converters.IsoDateTimeConverter()
			});

			// The server copy is written only when a server exists and an account is signed in; a
			// failure there is logged and does not stop the local write below.
			if (SettingsServer.Instance != null) {
				try {
					if (AuthenticationModule.MyAccount != null)
						SettingsServer.Instance.WriteUserSettings(serializedSettingsObject);
				} catch(Exception ex) {
                    logger.Error(ex, "Exception occurred while saving user settings.");
				}
			}

            string SAVE_PATH = iFileAccess.Instance.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\EchoPoll";
            // Save settings to filesystem
			iFileAccess.Instance.CreateDirectory(SAVE_PATH);
			iFileAccess.Instance.FileWriteAllText(SAVE_PATH + "\\settings.json", serializedSettingsObject);
        }

		/// <summary>
		/// Saves asynchronously. A call made while a save is still running is skipped rather than
		/// queued, so changes made after that save serialized reach disk only with a later call.
		/// </summary>
		public static void SaveSettings() {
			if (saveWorker == null) {
				saveWorker = new System.ComponentModel.BackgroundWorker();
				saveWorker.DoWork += SaveWorker_DoWork;
			}
			if (saveWorker != null && !saveWorker.IsBusy) {
				saveWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Takes the given object as the live settings without copying it, so later changes through
		/// either reference are shared.
		/// </summary>
		public static void ApplyUserSettings(InternalUserSettings newSettings) {
			settings = newSettings;
            Settings.Initialize(settings);
			SaveSettings();
		}

		/// <summary>
		/// Returns an independent snapshot, loading the settings first if needed.
		/// </summary>
		public static InternalUserSettings Copy() {
			return Instance.Copy();
		}

        /// <summary>
        /// Returns true if the server returned either user settings text or account settings text.
        /// Without a server, nothing changes and false is returned. A failure reading user settings
        /// keeps the current settings, while a failure reading account settings resets them to an
        /// empty object.
        /// </summary>
        public static bool ReloadSettings() 
        {
            bool foundSettings = false;
            if (SettingsServer.Instance != null)
            {
                try
                {
                    string str = SettingsServer.Instance.ReadUserSettings();
                    if (str != null)
                    {
                        settings = JsonConvert.DeserializeObject<InternalUserSettings>(str);
                        foundSettings = true;
                    }
                    // Runs even when the server returned no text, re-initializing with the
                    // settings already held.
                    Settings.Initialize(settings);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Exception occurred while loading user settings.");
                }

                try
                {
                    string str = SettingsServer.Instance.ReadDojoAccountSettings();
                    if (str != null)
                    {
                        dojoSettings = JsonConvert.DeserializeObject<UserSettings.DojoAccountSettings>(str);
                        foundSettings = true;
                    }
                }
                catch (Exception ex)
                {
                    dojoSettings = new UserSettings.DojoAccountSettings();
                    logger.Error(ex, "Exception occurred while loading EchoPoll account settings.");
                }
            }

            return foundSettings;
        }

		/* ============================================= Addin settings accessors ============================================= */
		
		public static void AddCustomQuestion(CustomQuestion newQuestion) {
		    // The newest question goes first and the list is cut to five, dropping the oldest:
		    // with five stored, inserting makes six, and index 5 is removed.
		    Instance.customQuestions.Insert(0, newQuestion);
			while(Instance.customQuestions.Count > 5) {
				Instance.customQuestions.RemoveAt(5);
			}
			SaveSettings();
		}

	    /// <summary>
	    /// The override-aware getters follow one rule. With Override set, they return the override
	    /// value, but the setter still writes the stored value, which shows again once Override is
	    /// cleared.
	    /// </summary>
	    public static TWChartType ChartType
	    {
	        get { return Override != null ? Override.ChartType : Instance.chartType; }
	        set { Instance.chartType = value; }
	    }

	    public static bool UseBulletsOnChart
	    {
	        // Under an override, bullets mean exactly the BULLETS label format.
	        get { return Override != null ? Override.ChartLabelFormat == TWLabelFormat.BULLETS : Instance.useBulletsOnChart; }
	        set { Instance.useBulletsOnChart = value; }
	    }

	    public static ChartValueFormat ChartValueFormat
	    {
	        get { return Override != null ? Override.ChartValueFormat : Instance.chartValueFormat; }
	        set { Instance.chartValueFormat = value; }
	    }
	    
	    public static TWColorType ChartColorType
	    {
	        get { return Override != null ? Override.ChartColorType : Instance.chartColorType; }
	        set { Instance.chartColorType = value; }
	    }

	    /// <summary>
	    /// Plain accessors like this one change memory only; persisting needs SaveSettings.
	    /// </summary>
	    public static bool SendNonPollingSlides
	    {
	        get { return Instance.sendNonPollingSlides; }
	        set { Instance.sendNonPollingSlides = value; }
	    }
		
		public static TWResultDisplay ResultsDisplay
	    {
	        get { return Instance.resultsDisplay; }
	        set { Instance.resultsDisplay = value; }
	    }

	    public static bool SendChartsToParticipants
	    {
	        get { return Instance.sendChartsToParticipants; }
	        set { Instance.sendChartsToParticipants = value; }
	    }
	    
	    public static bool ShowCountdownTimer
	    {
	        get { return Override != null ? Override.ShowCountdownTimer : Instance.showCountdownTimer; }
	        set { Instance.showCountdownTimer = value; }
	    }
		
		public static int CountdownTime
	    {
	        get { return Override != null ? Override.CountdownTime : Instance.countdownTime; }
	        set { Instance.countdownTime = value; }
	    }

	    public static bool ShowCorrectAnswerIndicators
	    {
	        get { return Instance.showCorrectAnswerIndicators; }
	        set { Instance.showCorrectAnswerIndicators = value; }
	    }

		public static bool SuppressRememberMe
	    {
	        get { return Instance.suppressRememberMe; }
	        set { Instance.suppressRememberMe = value; }
	    }

	    public static bool RememberMe
	    {
	        get { return Instance.rememberMe; }
	        set { Instance.rememberMe = value; }
	    }

	    public static string DefaultCourse
	    {
	        get { return Instance.defaultCourse; }
	        set { Instance.defaultCourse = value; }
	    }

	    public static string HighestUsedVersion
	    {
	        get { return Instance.highestUsedVersion; }
	        set { Instance.highestUsedVersion = value; }
	    }

	    /// <summary>
	    /// Returns false whenever no account is signed in. The non-short-circuit &amp; still
	    /// evaluates Instance, so the settings get loaded either way.
	    /// </summary>
	    public static bool ShowbarAlwaysVisible
	    {
	        get { return AuthenticationModule.MyAccount != null & Instance.showbarAlwaysVisible; }
	        set { Instance.showbarAlwaysVisible = value; }
	    }

	    /// <summary>
	    /// Saves only on an actual change, and any change clears the ignored update version.
	    /// </summary>
	    public static bool AutoUpdateCheck 
	    {
	        get { return Instance.autoUpdateCheck; }
	        set 
	        {
	            if (Instance.autoUpdateCheck != value)
	            {
	                Instance.autoUpdateCheck = value;
	                Instance.ignoreWindowsVersionUpdate = null;
	                SaveSettings();
	            }
	        }
	    }

        /// <summary>
        /// Ignored while automatic update checks are off; otherwise stores and saves only when the
        /// value differs.
        /// </summary>
        public static string IgnoreVersionUpdate
        {
            get { return Instance.ignoreWindowsVersionUpdate; }
            set
            {
                if (Instance.autoUpdateCheck && Instance.ignoreWindowsVersionUpdate != value)
                {
                    Instance.ignoreWindowsVersionUpdate = value;
                    SaveSettings();
                }
            }
        }

	    public static bool AutoStartCountdown
	    {
	        get { return Instance.autoStartCountdown; }
	        set { Instance.autoStartCountdown = value; }
	    }
		
		/// <summary>
		/// Like ResultSlideHidePollingSlideResults, this saves only when the value changes.
		/// </summary>
		public static bool SupportsClickers
	    {
	        get { return Instance.supportsClickers; }
	        set 
	        {
	            if (Instance.supportsClickers != value)
	            {
	                Instance.supportsClickers = value;
	                SaveSettings();
	            }
	        }
	    }

	    public static bool ResultSlideHidePollingSlideResults
	    {
	        get { return Instance.resultSlideHidePollingSlideResults; }
	        set
	        {
	            if (Instance.resultSlideHidePollingSlideResults != value)
	            {
	                Instance.resultSlideHidePollingSlideResults = value;
	                SaveSettings();
	            }
	        }
	    }

	    public static CAIType CorrectAnswerIndicator
	    {
	        get { return Instance.correctAnswerIndicator; }
	        set { Instance.correctAnswerIndicator = value; }
	    }

	    public static List<CustomQuestion> CustomQuestions
	    {
	        get { return Instance.customQuestions; }
	        set { Instance.customQuestions = value; }
	    }

	    /// <summary>
	    /// Returns the first entry whose name matches by ordinal string equality, or null.
	    /// </summary>
	    public static SizePosition GetCustomSizePosition(string name)
	    {
	        foreach (SizePosition sp in Instance.customSizePositions)
	        {
	            if (name == sp.name)
	            {
	                return sp;
	            }
	        }
	        return null;
	    }

	    /// <summary>
	    /// Removes at most one entry, the first with that name; no save is triggered here.
	    /// </summary>
	    public static void ClearCustomSizePosition(string name)
	    {
	        for (int i = 0; i < Instance.customSizePositions.Count; i++)
	        {
	            if (name == Instance.customSizePositions[i].name)
	            {
	                Instance.customSizePositions.RemoveAt(i);
	                return;
	            }
	        }
	    }

	    /// <summary>
	    /// Replaces any entry of the same name, appends the new one at the end and saves; null is
	    /// ignored.
	    /// </summary>
	    public static void SaveCustomSizePosition(SizePosition newSizePosition)
	    {
	        if (newSizePosition != null)
	        {
	            ClearCustomSizePosition(newSizePosition.name);
	            Instance.customSizePositions.Add(newSizePosition);
	            SaveSettings();
	        }
	    }


		/* ============================================= AW settings accessors ============================================= */

	    public static int CountdownTimeAW
	    {
	        // Under an override, this returns the same CountdownTime value as the non-AW accessor.
	        get { return Override != null ? Override.CountdownTime : Instance.countdownTimeAW; }
	        set { Instance.countdownTimeAW = value; }
	    }

		/// <summary>
		/// Values outside 2 to 10 become 4 on both write and read, which also covers values loaded
		/// from the file: 7 stays 7, while 1 or 12 reads back as 4.
		/// </summary>
		public static int DefaultAnswerChoicesAW
	    {
	        get { return Instance.defaultAnswerChoicesAW >= 2 && Instance.defaultAnswerChoicesAW <= 10 ? Instance.defaultAnswerChoicesAW : 4; }
	        set { Instance.defaultAnswerChoicesAW = value >= 2 && value <= 10 ? value : 4; }
	    }
		
		public static bool UseBulletsOnChartAW
	    {
	        get { return Override != null ? Override.ChartLabelFormat == TWLabelFormat.BULLETS : Instance.useBulletsOnChartAW; }
	        set { Instance.useBulletsOnChartAW = value; }
	    }
		
		public static TWResultDisplay ResultsDisplayAW
	    {
	        get { return Instance.resultsDisplayAW; }
	        set { Instance.resultsDisplayAW = value; }
	    }

	    public static bool SendChartsToParticipantsAW
	    {
	        get { return Instance.sendChartsToParticipantsAW; }
	        set { Instance.sendChartsToParticipantsAW = value; }
	    }

	    public static bool SendScreenshotToParticipantsAW
	    {
	        get { return Instance.sendScreenshotToParticipantsAW; }
	        set { Instance.sendScreenshotToParticipantsAW = value; }
	    }
	    
	    public static ChartValueFormat ChartValueFormatAW
	    {
	        get { return Override != null ? Override.ChartValueFormat : Instance.chartValueFormatAW; }
	        set { Instance.chartValueFormatAW = value; }
	    }
		
		public static double CorrectPointsAW
	    {
	        get { return Instance.correctPointsAW; }
	        set { Instance.correctPointsAW = value; }
	    }

        /// <summary>
        /// Null until ReloadSettings has read account settings from the server.
        /// </summary>
        public static DojoAccountSettings AccountSettings
        {
            get
            {
                return dojoSettings;
            }
        }
    }
}

/*
 * Defines the data that UserSettings persists. InternalUserSettings carries the defaults used for
 * a fresh or unreadable file and for resets. Alongside it are the account and join settings read
 * from the server, custom questions that turn into question models, named size and position
 * entries, and default color palettes. All of these are serialized as public fields with
 * Newtonsoft.Json, and the extension-data dictionaries keep JSON properties the classes do not
 * declare, so a load followed by a save writes them back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Newtonsoft.Json;
using Microsoft.Win32;
using PelriZa;
using PelriZa.Servers;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using ValvoTia.Utilities;
using NLog;

namespace PelvoZo {
	public partial class UserSettings {

		/// <summary>
		/// Eleven chart colors: ten fully opaque colors followed by black.
		/// </summary>
		internal static Color[] defaultColors = new Color[]{
					Color.FromArgb(255, Color.FromArgb(224, 8, 34)),
					Color.FromArgb(255, Color.FromArgb(27, 122, 147)),
					Color.FromArgb(255, Color.FromArgb(134, 84, 211)),
					Color.FromArgb(255, Color.FromArgb(47, 129, 29)),
					Color.FromArgb(255, Color.FromArgb(101, 112, 134)),
					Color.FromArgb(255, Color.FromArgb(66, 93, 248)),
					Color.FromArgb(255, Color.FromArgb(141, 102, 105)),
					Color.FromArgb(255, Color.FromArgb(177, 87, 25)),
					Color.FromArgb(255, Color.FromArgb(24, 113, 199)),
					Color.FromArgb(255, Color.FromArgb(206, 42, 118)),
					Color.Black
		};

		/// <summary>
		/// The same ten colors as defaultColors, without the trailing black.
		/// </summary>
		internal static Color[] defaultStopColors = new Color[]{
					Color.FromArgb(255, Color.FromArgb(224, 8, 34)),
					Color.FromArgb(255, Color.FromArgb(27, 122, 147)),
					Color.FromArgb(255, Color.FromArgb(134, 84, 211)),
					Color.FromArgb(255, Color.FromArgb(47, 129, 29)),
					Color.FromArgb(255, Color.FromArgb(101, 112, 134)),
					Color.FromArgb(255, Color.FromArgb(66, 93, 248)),
					Color.FromArgb(255, Color.FromArgb(141, 102, 105)),
					Color.FromArgb(255, Color.FromArgb(177, 87, 25)),
					Color.FromArgb(255, Color.FromArgb(24, 113, 199)),
					Color.FromArgb(255, Color.FromArgb(206, 42, 118)),
		};

		/// <summary>
		/// Eight opaque colors for word clouds.
		/// </summary>
		internal static Color[] defaultWordcloudColors = new Color[]{
					Color.FromArgb(255, 80, 95, 181),
					Color.FromArgb(255, 242, 141, 42),
					Color.FromArgb(255, 176, 101, 146),
					Color.FromArgb(255, 56, 151, 211),
					Color.FromArgb(255, 249, 206, 88),
					Color.FromArgb(255, 30, 160, 136),
					Color.FromArgb(255, 28, 106, 143),
					Color.FromArgb(255, 163, 164, 207),
		};

		/// <summary>
		/// The field initializers are the defaults. Newtonsoft.Json starts from a new instance, so
		/// keys absent from a stored file keep these values, and the reset methods read them from a
		/// fresh instance.
		/// </summary>
		public class InternalUserSettings : Settings.ISettings
		{
			public bool suppressRememberMe = false;
			public bool rememberMe = false;
			public TWChartType chartType = TWChartType.VERTICAL;
			public bool useBulletsOnChart = false;
			public bool useBulletsOnChartAW = false;
			public ChartValueFormat chartValueFormat = ChartValueFormat.PERCENT;
			public ChartValueFormat chartValueFormatAW = ChartValueFormat.PERCENT;
			public bool sendChartsToParticipants = true;
			public bool sendChartsToParticipantsAW = true;
			public bool sendScreenshotToParticipantsAW = true;
			public TWColorType chartColorType = TWColorType.SCHEME;
            public CAIType correctAnswerIndicator = CAIType.CHECKMARK;
			/// <summary>
			/// Read through DefaultAnswerChoicesAW, which maps anything outside 2 to 10 to 4.
			/// </summary>
			public int defaultAnswerChoicesAW = 4;
			public bool showbarAlwaysVisible = true;
			public int countdownTime = 15;
			public int countdownTimeAW = 15;
			public bool showCorrectAnswerIndicators = true;
			public List<CustomQuestion> customQuestions = new List<CustomQuestion>();
			public List<SizePosition> customSizePositions = new List<SizePosition>();
			public bool resultSlideHidePollingSlideResults = true;
			public bool supportsClickers = true;
			public bool sendNonPollingSlides = true;
			public string defaultCourse = null;
			public bool autoUpdateCheck = true;
			public string highestUsedVersion = null;
		    public TWResultDisplay resultsDisplay = TWResultDisplay.DURING_POLLING;
		    public TWResultDisplay resultsDisplayAW = TWResultDisplay.DURING_POLLING;
		    public double correctPointsAW = 0.0;
		    public bool showCountdownTimer = false;
		    public bool autoStartCountdown = false;
		    public string ignoreWindowsVersionUpdate = null;

			/// <summary>
			/// Collects JSON properties that have no matching field and writes them back on save,
			/// so settings this class does not know are preserved.
			/// </summary>
			[JsonExtensionData]
			public Dictionary<string, Newtonsoft.Json.Linq.JToken> schemalessData;

			// **** ISettings
			[JsonIgnore]
			public int CountdownTime {
				// Reports the stored value directly; Override is not consulted here.
				get { return this.countdownTime; }
			}

			[JsonIgnore]
			public bool ShowCorrectAnswerIndicators {
				get { return this.showCorrectAnswerIndicators; }
			}
			// **** END ISettings

			public InternalUserSettings Copy() {
				// Makes a deep copy by JSON round trip, so lists and extension data are not shared
				// with the original.
				return JsonConvert.DeserializeObject<InternalUserSettings>(JsonConvert.SerializeObject(this, Formatting.None,
					new Newtonsoft.Json.JsonConverter[]
					{
						new Newtonsoft.Json.Converters.StringEnumConverter(),
						new Newtonsoft.Json.Converters.IsoDateTimeConverter()
					}
				));
			}
			
			/// <summary>
			/// Resets only the add-in display fields from a fresh instance; chart color type,
			/// custom questions, size positions, login flags and all AW fields keep their values.
			/// </summary>
			public void ResetAddinSettings() {
				var resetWith = new InternalUserSettings();
				this.chartType = resetWith.chartType;
				this.useBulletsOnChart = resetWith.useBulletsOnChart;
				this.resultsDisplay = resetWith.resultsDisplay;
				this.sendChartsToParticipants = resetWith.sendChartsToParticipants;
				this.chartValueFormat = resetWith.chartValueFormat;
				this.showCountdownTimer = resetWith.showCountdownTimer;
				this.countdownTime = resetWith.countdownTime;
				this.autoStartCountdown = resetWith.autoStartCountdown;
				this.showCorrectAnswerIndicators = resetWith.showCorrectAnswerIndicators;
				this.showbarAlwaysVisible = resetWith.showbarAlwaysVisible;
			}

			/// <summary>
			/// Resets the AW fields only, again taking defaults from a fresh instance; nothing is
			/// saved here.
			/// </summary>
			public void ResetAWSettings() {
				var resetWith = new InternalUserSettings();
				this.countdownTimeAW = resetWith.countdownTimeAW;
				this.resultsDisplayAW = resetWith.resultsDisplayAW;
				this.sendChartsToParticipantsAW = resetWith.sendChartsToParticipantsAW;
				this.sendScreenshotToParticipantsAW = resetWith.sendScreenshotToParticipantsAW;
				this.useBulletsOnChartAW = resetWith.useBulletsOnChartAW;
				this.chartValueFormatAW = resetWith.chartValueFormatAW;
				this.defaultAnswerChoicesAW = resetWith.defaultAnswerChoicesAW;
				this.correctPointsAW = resetWith.correctPointsAW;
			}
		}

		public class DojoParticipantJoinSettings {

			/// <summary>
			/// The default join uses the course roster, with every identifying field required.
			/// </summary>
			public JoinModeEnum joinMode = JoinModeEnum.COURSE_ROSTER;

			public RosterServer.JoinFieldEnum email = RosterServer.JoinFieldEnum.REQUIRED;
			public RosterServer.JoinFieldEnum firstName = RosterServer.JoinFieldEnum.REQUIRED;
			public RosterServer.JoinFieldEnum lastName = RosterServer.JoinFieldEnum.REQUIRED;
			public RosterServer.JoinFieldEnum userId = RosterServer.JoinFieldEnum.REQUIRED;
		}

	    public enum JoinModeEnum
	    {
	        SPECIFIC_LEARNERS,
	        COURSE_ROSTER,
	        ENTIRE_ORGANIZATION,
	        AUTHENTICATED,
	        ANYONE
	    }

		public class DojoAccountSettings {

			/// <summary>
			/// Stays null when the server JSON has no participantJoin object.
			/// </summary>
			public DojoParticipantJoinSettings participantJoin;

			/// <summary>
			/// Private extension data keeps unknown account properties through deserialization;
			/// nothing here reads it.
			/// </summary>
			[JsonExtensionData]
			private IDictionary<string, Newtonsoft.Json.Linq.JToken> _extraStuff;
		}


		public class CustomQuestion {

			public String name;
			public String slideType;
			public String questionText;
			public List<String> answers;
			public bool isMultipleSelect = false;
			public bool pinned = false;

			/// <summary>
			/// Returns null for polling types other than the four handled below, and sets question
			/// text only on a model that was built.
			/// </summary>
			public TWQuestionModel BuildQuestion(TWAPollingType pollingType) {
				TWQuestionModel newQuestion = null;

				switch(pollingType) {

					case TWAPollingType.MULTIPLE_CHOICE: {
						TWMultipleChoiceQuestionModel mcQuestion = new TWMultipleChoiceQuestionModel();
						// A missing answer list is replaced on this object itself, so it stays
						// True and False for later calls and saves.
						if(answers == null) {
							answers = new List<string>(new string[]{"True","False"});
						}
						foreach(var answer in answers) {
							mcQuestion.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(answer));
						}
						// Multiple select allows as many responses as there are answers: four
						// answers give a response limit of 4.
						if(isMultipleSelect) {
							mcQuestion.responselimit = mcQuestion.answers.answer.Count;
						}
						newQuestion = mcQuestion;
						break;
					}

					case TWAPollingType.SHORT_ANSWER:
						//+++ FALLTHROUGH
					case TWAPollingType.WORDCLOUD: {
						// Short answer and word cloud build the same model type.
						newQuestion = new TWShortAnswerQuestionModel();
						break;
					}

					case TWAPollingType.NUMERIC_RESPONSE: {
						newQuestion = new TWNumericResponseQuestionModel();
						break;
					}
				
				}

				if(newQuestion != null) {
					newQuestion.questiontext = questionText;
				}

				return newQuestion;
			}
		}


		public class SizePosition {
			public string name;
			public float left;
			public float top;
			public float width;
			public float height;

			/// <summary>
			/// Leaves the name null and all four values at 0.
			/// </summary>
			public SizePosition() {

			}

			public SizePosition(string Name, float Left, float Top, float Width, float Height) {
				this.name = Name;
				this.left = Left;
				this.top = Top;
				this.width = Width;
				this.height = Height;
			}
		}

		/// <summary>
		/// Returns the shared array rather than a copy, so changing an element changes the defaults
		/// for every caller.
		/// </summary>
		public static Color[] DefaultChartColors {
			get { return UserSettings.defaultColors; }
		}

		public static Color[] DefaultChartStopColors {
			get { return UserSettings.defaultStopColors; }
		}

		public static Color[] DefaultWordcloudColors {
			get { return UserSettings.defaultWordcloudColors; }
		}
		
	}
}

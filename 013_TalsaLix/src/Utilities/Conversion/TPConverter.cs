/*
 * Sorts the slides of an older-format presentation by how well they convert, and tallies the
 * problems found. NeedsAnalysis reads the presentation's version tag to decide whether conversion
 * applies. AnalyzeAndRepair then builds a converter for each slide through
 * TPSlideConverter.CreateSlideConverter and files it into one of the instance lists. It also
 * counts each distinct issue message. The nested TPShapes and TPTags classes list the shape and
 * tag names that are recognized, and map some of them to ConversionIssue warnings. UsedIds is
 * static, so question ids are tracked across every converter in the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using LorvoniaAnalytics;
using ValvoTia;

namespace TalsaLix.Utilities.Conversion
{
    class TPConverter
    {
        /// <summary>
        /// Set by AnalyzeAndRepair to the presentation being scanned.
        /// </summary>
        public Presentation presentation;
        /// <summary>
        /// AnalyzeAndRepair only appends to these lists, so a second call on the same instance
        /// files the slides again. A slide for which CreateSlideConverter returns null goes into no
        /// list.
        /// </summary>
        public List<TPSlideConverter> FullyConvertibleSlides = new List<TPSlideConverter>();
        public List<TPSlideConverter> NonconvertableSlides = new List<TPSlideConverter>();
        public List<TPSlideConverter> ConvertableWithMinor = new List<TPSlideConverter>();
        public List<TPSlideConverter> ConvertableWithMajor = new List<TPSlideConverter>();
        /// <summary>
        /// Maps each issue message to the number of times it was reported across all slides. For
        /// example, two slides both reporting NegativePoints give a count of 2.
        /// </summary>
        public SortedList<string, int> Issues = new SortedList<string, int>();
        /// <summary>
        /// Each distinct message is added to MinorIssues or MajorIssues once, by the severity of
        /// its first occurrence; later reports of the same message with another severity only raise
        /// the count in Issues.
        /// </summary>
        public List<string> MinorIssues = new List<string>();
        public List<string> MajorIssues = new List<string>();
        /// <summary>
        /// The Repair step of a polling converter checks each question id here; a duplicate is
        /// replaced with a fresh Guid before it is added. Because the list is static, ids from
        /// earlier presentations still count as used, and nothing here clears them.
        /// </summary>
        public static SortedList<string, string> UsedIds = new SortedList<string, string>();

        public static bool NeedsAnalysis(Presentation source)
        {
            bool result = false;

            // The tag value is compared as an exact string, so "8" matches but "8.0" does not.
            string tpVersion = source.Tags[TPTags.TPVersionTag].ToString();

            // Versions 5 to 8 are the only values that return true, and the analytics event is
            // raised only for them.
            if (tpVersion == "8" || tpVersion == "7" || tpVersion == "6" || tpVersion == "5")
            {
				TWAnalytics.OpenedLorvoniaPointPresentation();
				result = true;
            }
            else if (tpVersion == "2008")
            {
                // Version "2008" shows a not-convertable dialog and returns false; any other value
                // returns false with no message.
                BelriDex.Dialogs.MessageBoxWindow.PromptData.Create(Translations.NotConvertable, Translations.TP2008ConversionError).ShowDialog();
            }
            return result;
        }

        public void AnalyzeAndRepair(Presentation source)
        {
            presentation = source;

            // Slides are enumerated as object and cast, which fits the COM collection.
            foreach (object s in presentation.Slides)
            {
                var slide = (Slide)s;
                TPSlideConverter currentConverter;

                // A null converter means the slide needs no conversion handling; it is skipped
                // without being counted.
                currentConverter = TPSlideConverter.CreateSlideConverter(slide);

                if (currentConverter != null)
                {
                    if (currentConverter.IsConvertable == true)
                    {
                        // Runs the per-slide analysis and repair; the issues it returns are
                        // tallied below.
                        List<ConversionIssue> list = currentConverter.AnalyzeAndRepair();

                        foreach (ConversionIssue issue in list)
                        {
                            if (Issues.ContainsKey(issue.message))
                                Issues[issue.message]++;
                            else
                            {
                                Issues.Add(issue.message, 1);
                                if (issue.severity == Severity.LOW)
                                    MinorIssues.Add(issue.message);
                                else
                                    MajorIssues.Add(issue.message);
                            }
                        }
                        // IsConvertable is read again after analysis, so a slide whose flag no
                        // longer holds ends up in NonconvertableSlides despite passing the first
                        // check.
                        if (currentConverter.IsConvertable == true)
                        {
                            // Any returned issue, whatever its severity, files the slide under
                            // ConvertableWithMinor; only an empty list counts as fully
                            // convertible.
                            if (list.Count > 0)
                                ConvertableWithMinor.Add(currentConverter);
                            else
                                FullyConvertibleSlides.Add(currentConverter);
                        }
                        else
                            NonconvertableSlides.Add(currentConverter);
                    }
                    else
                    {
                        // A slide rejected before analysis has a single Issue, which is tallied
                        // the same way as the analysis issues above.
                        NonconvertableSlides.Add(currentConverter);
                        if (Issues.ContainsKey(currentConverter.Issue.message))
                            Issues[currentConverter.Issue.message]++;
                        else
                        {
                            Issues.Add(currentConverter.Issue.message, 1);
                            if (currentConverter.Issue.severity == Severity.LOW)
                                MinorIssues.Add(currentConverter.Issue.message);
                            else
                                MajorIssues.Add(currentConverter.Issue.message);
                        }
                    }
                }
            }
        }

        public static TWChartType TPChartTypeConverter(string TPChartType)
        {
            // Codes not handled below yield (TWChartType)(-1), which callers can test for as "no
            // mapping".
            TWChartType chartType = (TWChartType)(-1);
            switch (TPChartType)
            {
                // "0" and "2" both map to VERTICAL; for example "9" gives AREA, and "5" falls
                // through to -1.
                case "0":
                    chartType = TWChartType.VERTICAL;
                    break;
                case "1":
                    chartType = TWChartType.PIE;
                    break;
                case "2":
                    chartType = TWChartType.VERTICAL;
                    break;
                case "3":
                    chartType = TWChartType.LINE;
                    break;
                case "4":
                    chartType = TWChartType.RADAR;
                    break;
                case "9":
                    chartType = TWChartType.AREA;
                    break;
            }
            return chartType;
        }


        /// <summary>
        /// HIGH is declared first, so it is the enum's default value; ConversionIssue sets its
        /// severity explicitly rather than relying on that default.
        /// </summary>
        public enum Severity { HIGH, LOW };
        public class ConversionIssue
        {
            public string message;
            /// <summary>
            /// The initializer is overwritten, because the only constructor assigns severity.
            /// </summary>
            public Severity severity = Severity.LOW;
            public ConversionIssue(Severity severity, string text)
            {
                this.severity = severity;
                message = text;
            }
        }
        /// <summary>
        /// Shapes.
        /// </summary>
        public static class TPShapes
        {
            /// <summary>
            /// Contains consults these three arrays only; the constants below repeat the same names
            /// for use in switch statements.
            /// </summary>
            public static string[] supported = { "TPQuestionShape", "TPAnswersShape", "TPAnswers", "TPQuestion", "TPResults", "TPChart", "CAI", "TPCountdown", "TPWordCloud" };
            public static string[] unsupported = { "TPGrid", "TPResponseCounter", "TPPrompt", "TPStat", "ResponseGrid", "NonResponseGrid" };
            public static string[] removed = { "Countdown", "TPCountdownTrigger", "TPPolling", "TPKeywords", "TPPercentages" };
            public const string TPAnswers = "TPAnswers";
            public const string TPQuestion = "TPQuestion";
            public const string TPAnswersShape = "TPAnswersShape";
            public const string TPQuestionShape = "TPQuestionShape";
            public const string TPResults = "TPResults";
            public const string TPChart = "TPChart";
            public const string CAI = "CAI";
            public const string TPCountdown = "TPCountdown";
            public const string WordCloud = "TPWordCloud";
            // specific to v4 and v5
            public const string TPGrid = "TPGrid";
            public const string TPResponseCounter = "TPResponseCounter";
            public const string TPPrompt = "TPPrompt";
            public const string TPStat = "TPStat";
            public const string ResponseGrid = "ResponseGrid";
            public const string NonResponseGrid = "NonResponseGrid";
            public const string Countdown = "Countdown";
            public const string TPCountdownTrigger = "TPCountdownTrigger";
            public const string TPPolling = "TPPolling";
            public const string TPKeywords = "TPKeywords";
            public const string TPPercentages = "TPPercentages";
            /// <summary>
            /// TPLeaderBoardTable is in none of the three arrays, so Contains returns false for it.
            /// </summary>
            public const string TPLeaderBoardTable = "TPLeaderBoardTable";

            public static ConversionIssue WarningText(string shapeName)
            {
                // Names with no warning return null.
                ConversionIssue cip = null;
                // Exact names are matched first.
                switch (shapeName)
                {
                    // TP4 only
                    case TPGrid:
                    case ResponseGrid:
                    case NonResponseGrid:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.ResponseGrids);
                        break;
                    case TPResponseCounter:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.ResponseCounters);
                        break;
                    case TPPrompt:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.AnswerPrompts);
                        break;
                    case TPStat:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.StatObjects);
                        break;
                }

                // TP5
                if (shapeName.StartsWith(TPStat))
                {
                    cip = new ConversionIssue(Severity.LOW, ConversionText.StatObjects);
                }
                return cip;
            }

            public static bool Contains(string shapeName)
            {
                bool result = false;
                // A name counts as recognized if it is in any of the three arrays, whether it is
                // supported or not.
                if (supported.Contains(shapeName) || unsupported.Contains(shapeName) || removed.Contains(shapeName))
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Tags.
        /// </summary>
		public static class TPTags
		{
			//old TP tag names.
			public static string[] supported = { "NUMBERFORMAT", "LABELFORMAT", "LIVECHARTING", "TPCOUNTDOWNSECONDS", "ISREADONLY", "AUTOOPENPOLL", "ZEROBASED", "COLORTYPE" };
			/// <summary>
			/// These tags remain recognized but have no equivalent; some of them produce a warning
			/// in WarningText.
			/// </summary>
			public static string[] unsupported = { "BRANCHES", "COUNTDOWNSOUND", "TPSTANDARDS" };
			public static string[] removed = {"READONLYSHAPECOUNT", "READONLYSHAPES", "NUMRESPONSES", "PRIORITYRANKING", "BULLETTYPE", "KEYWORDS", "RESULTS",
								  "CHARTTYPE", "CHARTDIMENSIONS", "CHARTFORMAT", "GRIDTYPE", "AUTOFORMATCHART", "AUTOADVANCESLIDE", "ISCAI", "ISSTAT", "DEFINEDCOLORS",
								  "RGBCOLORS", "TEXTCOLOR" , "COUNTDOWNSECONDS", "TPCOUNTDOWNSOUND", "ANIMATEDIMAGE", "ANIMATION", "ANIMATIONSPEED", "HASRESULTS" };
			/// <summary>
			/// TYPE and TPQUESTIONXML have their own handling and are recognized by Contains
			/// through this array.
			/// </summary>
			public static string[] specials = { "TYPE", "TPQUESTIONXML" };
			/// <summary>
			/// Presentation-level tags; Contains does not check this array.
			/// </summary>
			public static string[] presentation = { "TPVERSION", "TPVULLVERSION", "PPTVERSION", "TPOS", "TPLASTSAVEVERSION", "TPPRESENTATIONGUID", "WASPOLLED" };


			// OK
			public const string NumberFormatTag = "NUMBERFORMAT";
			public const string LabelFormatTag = "LABELFORMAT";
			public const string LiveChartingTag = "LIVECHARTING";
			/// <summary>
			/// Holds the serialized question XML that the slide converters load and write back.
			/// </summary>
			public const string TPQuestionXMLTag = "TPQUESTIONXML";
			// not in use
			public const string SlideTypeTag = "SLIDETYPE";
			/// <summary>
			/// The constants SLIDETYPE, SLIDEGUID, PRIMARYGUID, SECONDARYGUID and ISPICTURESLIDE
			/// are in none of the arrays, so Contains returns false for them.
			/// </summary>
			public const string SlideGUIDTag = "SLIDEGUID";
			// Just for QUIZ
			public const string TPCountdownSecondsTag = "TPCOUNTDOWNSECONDS";
			public const string IsReadOnlyTag = "ISREADONLY";
			public const string AutoOpenPollTag = "AUTOOPENPOLL";
			public const string ZerobasedTag = "ZEROBASED";
			public const string ColorTypeTag = "COLORTYPE";
			// No longer supported - List here to recognize if exists and choose its action
			public const string BranchesTag = "BRANCHES";
			public const string CountdownSoundTag = "COUNTDOWNSOUND";
			public const string TPStandardsTag = "TPSTANDARDS";
			public const string ReadOnlyShapeCountTag = "READONLYSHAPECOUNT";
			public const string ReadOnlyShapesTag = "READONLYSHAPES";
			public const string NumResponsesTag = "NUMRESPONSES";
			public const string PriorityRankingTag = "PRIORITYRANKING";
			public const string BulletTypeTag = "BULLETTYPE";
			public const string KeywordsTag = "KEYWORDS";
			public const string ResultsTag = "RESULTS";
			public const string ChartTypeTag = "CHARTTYPE";
			public const string ChartDimensionsTag = "CHARTDIMENSIONS";
			public const string ChartFormatTag = "CHARTFORMAT";
			public const string GridTag = "GRIDTYPE";
			public const string AutoFormatChartTag = "AUTOFORMATCHART";
			public const string AutoAdvanceSlideTag = "AUTOADVANCESLIDE";
			public const string IsCAITag = "ISCAI";
			public const string IsStatTag = "ISSTAT";
			public const string DefinedColorsTag = "DEFINEDCOLORS";
			public const string RGBColorsTag = "RGBCOLORS";
			public const string TextColorTag = "TEXTCOLOR";
			public const string CountdownSecondsTag = "COUNTDOWNSECONDS";
			public const string TPCountdownSoundTag = "TPCOUNTDOWNSOUND";
			public const string AnimationTag = "ANIMATION";
			public const string AnimationSpeedTag = "ANIMATIONSPEED";
			public const string AnimatedImageTag = "ANIMATEDIMAGE";
			public const string HasResultsTag = "HASRESULTS";
			public const string TypeTag = "TYPE";
			public const string PrimaryGUIDTag = "PRIMARYGUID";
			public const string SecondaryGUIDTag = "SECONDARYGUID";
			public const string IsPictureSlideTag = "ISPICTURESLIDE";
			/// <summary>
			/// NeedsAnalysis reads this tag to decide whether conversion applies.
			/// </summary>
			public const string TPVersionTag = "TPVERSION";
			public const string TPFullVersionTag = "TPVULLVERSION";
			public const string PPTVersionTag = "PPTVERSION";
			public const string TPOSTag = "TPOS";
			public const string TPLastSaveVersion = "TPLASTSAVEVERSION";
			public const string PresentationGuidTag = "TPPRESENTATIONGUID";
			public const string WasPolledTag = "WASPOLLED";

            public static bool Contains(string tagName)
            {
                bool result = false;
                // This is the same check as TPShapes.Contains, with the specials array added.
                if (supported.Contains(tagName) || unsupported.Contains(tagName) || removed.Contains(tagName) || specials.Contains(tagName))
                {
                    result =  true;
                }
                return result;
            }

            // Used to inform within pre conversion list
            public static ConversionIssue WarningText(string tagName, string value)
            {
                // Returns null when the tag needs no warning.
                ConversionIssue cip = null;
                // Tags that are unsupported outright are reported whatever their value.
                switch (tagName)
                {
                    case BranchesTag:
                        cip = new ConversionIssue(Severity.HIGH, ConversionText.ConditionalBranching);
                        break;
                    case CountdownSoundTag:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.CountdownSounds);
                        break;
                    case TPStandardsTag:
                        cip = new ConversionIssue(Severity.LOW, ConversionText.Standards);
                        break;
                    case IsPictureSlideTag:
                        cip = new ConversionIssue(Severity.HIGH, ConversionText.PictureSlide);
                        break;
                }

                // These tags warn only for certain values, and the match ignores case; for example
                // ISREADONLY set to "True" gives ReadonlySlides, and AUTOOPENPOLL set to "false"
                // gives AutomaticalyOpenPolling. No tag name appears in both switches, so neither
                // result overwrites the other.
                switch (tagName)
                {
                    case IsReadOnlyTag:
                        if (value.ToUpper() == "TRUE")
                            cip = new ConversionIssue(Severity.LOW, ConversionText.ReadonlySlides);
                        break;
                    case AutoOpenPollTag:
                        if (value.ToUpper() == "FALSE")
                            cip = new ConversionIssue(Severity.LOW, ConversionText.AutomaticalyOpenPolling);
                        break;
                }
                return cip;
            }
        }
    }
}

/*
 * Picks, for each PowerPoint slide, an object that says whether the slide can be converted and
 * gathers conversion warnings. CreateSlideConverter reads the slide's TYPE tag and returns one of
 * three things: null for slides that need no handling, a derived converter for question slides, or
 * a base converter holding one fixed issue that marks the slide unconvertible. Callers then run
 * AnalyzeAndRepair, which scans tags and shapes for warnings before calling the overridable Repair
 * step. IsConvertable and Issue are set at construction, and Analyze can also clear IsConvertable.
 */
using TalsaLix.Slides;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using ValvoTia;

namespace TalsaLix.Utilities.Conversion
{
    class TPSlideConverter
    {
        /// <summary>
        /// The slide that Analyze reads; the protected constructor does not set it.
        /// </summary>
        internal Slide slide;
        public bool HasMajorIssue = false;
        /// <summary>
        /// Starts true and becomes false when the constructor gets an issue or Analyze finds an
        /// ISPICTURESLIDE tag; nothing here sets it back to true.
        /// </summary>
        public bool IsConvertable = true;
        /// <summary>
        /// Stays null when the factory passes no issue; Analyze does not add it to the list it
        /// returns.
        /// </summary>
        public TPConverter.ConversionIssue Issue = null;


        /// <summary>
        /// Returns null when the TYPE tag is blank and for the types mapped to null below (team
        /// join, poll data, time sync, pictures, demo), so callers must check for null; every other
        /// path returns a converter.
        /// </summary>
        public static TPSlideConverter CreateSlideConverter(Slide source)
        {
            TPSlideConverter converter = null;
            string tag = source.Tags["TYPE"];
            if (!String.IsNullOrWhiteSpace(tag))
            {
                // This starting value only supplies the enum type for Enum.Parse and is
                // overwritten.
                TPSlideType type = TPSlideType.RFChannelSlide;
                try
                {
                    // Enum.Parse matches member names case-sensitively and also accepts numeric
                    // text; text that is neither throws and ends in the catch, while a number with
                    // no matching member parses and falls to the default branch.
                    type = (TPSlideType)Enum.Parse(type.GetType(), tag);
                    switch (type)
                    {
                        case TPSlideType.RFChannelSlide:
                            // A low-severity fixed issue still makes the slide unconvertible,
                            // because the constructor clears IsConvertable for any non-null issue;
                            // the severity only travels with the issue.
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.RFChannel));
                            break;
                        case TPSlideType.ResponseWareSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.ResponseWare));
                            break;
                        case TPSlideType.TeamJoinSlide:
                            converter = null;
                            break;
                        case TPSlideType.MCQuestionSlide:
                        case TPSlideType.TrueFalseSlide:
                            converter = new TPMultichoiceConverter(source);
                            break;
                        case TPSlideType.SALongQuestionSlide:
                            converter = new TPShortAnswerConverter(source);
                            break;
                        case TPSlideType.NumericQuestionSlide:
                            converter = new TPNumericConverter(source);
                            break;
                        case TPSlideType.EssaySlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.Essay));
                            break;
                        case TPSlideType.MSQuestionSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.MomentToMoment));
                            break;
                        // multichoice
                        case TPSlideType.PriorityRankingSlide:
                            converter = new TPMultichoiceConverter(source);
                            break;
                        // no issue
                        case TPSlideType.GoGameSlide:
                            converter = new TPSlideConverter(source, null);
                            break;
                        // wager slide issue
                        case TPSlideType.WagerSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.WagerSlides));
                            break;
                        // high severity issues
                        case TPSlideType.RankingDataSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.RankingWizard));
                            break;
                        case TPSlideType.PollDataSlide:
                            converter = null;
                            break;
                        case TPSlideType.ComparisonSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.DemographicComparison));
                            break;
                        case TPSlideType.LinkSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.ComparativeLink));
                            break;
                        case TPSlideType.NATLeaderboardSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.RankingWizard));
                            break;
                        case TPSlideType.WordCloudSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.Wordcloud));
                            break;
                        case TPSlideType.NATFastestResponderSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.FastestResponder));
                            break;
                        case TPSlideType.NATMVPSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.TeamMVP));
                            break;
                        case TPSlideType.TeamsLeaderboardSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.TeamLeaderboard));
                            break;
                        case TPSlideType.AdaptiveLeaderboardSlide:
                            // Passes no issue, so the slide stays convertable with Issue null.
                            converter = new TPSlideConverter(source, null);
                            break;
                        case TPSlideType.RacingSlide:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.RacingLeaderboard));
                            break;
                        // no interaction slides
                        case TPSlideType.RFTimeSyncInfoSlide:
                            converter = null;
                            break;
                        case TPSlideType.PicturesSlide:
                            converter = null;
                            break;
                        case TPSlideType.DemoSlide:
                            converter = null;
                            break;
                        default:
                            converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.UnknownSlideType));
                            break;
                    }

                }
                catch
                {
                    // This catch also covers exceptions from the derived converters' constructors,
                    // which are therefore reported as an unknown slide type instead of
                    // propagating.
                    converter = new TPSlideConverter(source, new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.UnknownSlideType));
                }
            }
            return converter;
        }

        /// <summary>
        /// Only a non-null issue changes state; with null the converter keeps IsConvertable true
        /// and Issue null.
        /// </summary>
        private TPSlideConverter(Slide source, TPConverter.ConversionIssue issue)
        {
            this.slide = source;
            if(issue != null)
            {
                this.Issue = issue;
                this.IsConvertable = false;
            }
        }

        /// <summary>
        /// For derived converters; it sets no fields, so slide stays null unless the derived
        /// constructor assigns it.
        /// </summary>
        protected TPSlideConverter() { }

        /// <summary>
        /// Analyze runs first, so nothing Repair does can change the returned list.
        /// </summary>
        public List<TPConverter.ConversionIssue> AnalyzeAndRepair()
        {
            List<TPConverter.ConversionIssue> issues = this.Analyze();
            this.Repair();
            return issues;
        }

        /// <summary>
        /// Adds an issue for each tag or shape that warrants one. Duplicates are kept, so two
        /// shapes with the same warning give two entries.
        /// </summary>
        public virtual List<TPConverter.ConversionIssue> Analyze()
        {
            List<TPConverter.ConversionIssue> issues = new List<TPConverter.ConversionIssue>();
            // Analyze tags
            for (int i = 1; i <= slide.Tags.Count; i++)
            {
                // The loop runs from 1 to Count inclusive because interop tag collections are
                // 1-based.
                string tag = slide.Tags.Name(i);
                TPConverter.ConversionIssue issue = TPConverter.TPTags.WarningText(tag, slide.Tags[tag].ToString());
                // A picture-slide tag makes the slide unconvertible whatever warning its value
                // produces.
                if (tag == "ISPICTURESLIDE")
                {
                    IsConvertable = false;
                }

                if (issue != null)
                {
                    issues.Add(issue);
                }
            }

            // Analyze shapes
            foreach (Shape shape in slide.Shapes)
            {
                // The name-based warning comes first. The two checks below can replace it, so each
                // shape yields at most one issue.
                TPConverter.ConversionIssue issue = TPConverter.TPShapes.WarningText(shape.Name);

                // Check for correct answer indicators
                if (shape.Name.StartsWith("CAI"))
                {
                    // Indicator shapes whose TYPE tag is anything but "1", a missing tag included,
                    // get a low-severity warning; TYPE "1" keeps the name-based result.
                    string type = shape.Tags["TYPE"];
                    if (type != "1")
                    {
                        issue = new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.CorrectAnswerIndicators);
                    }
                }

                // Check the chart type - ONLY channel tracker messages from TP
                if (shape.Name == "TPChart")
                {
                    TWChartType type = TWChartType.VERTICAL;
                    type = TPConverter.TPChartTypeConverter(shape.Tags["TYPE"]);

                    // Only the two time-series chart types get a warning; other chart types keep
                    // the name-based result.
                    if (type == TWChartType.TIMESERIESSTICK || type == TWChartType.TIMESERIESREAD)
                    {
                        issue = new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.Charts);
                    }
                }

                if (issue != null)
                {
                    issues.Add(issue);
                }
            }

            return issues;
        }

        /// <summary>
        /// Does nothing in the base class; derived converters may override it.
        /// </summary>
        public virtual void Repair()
        {
        }
    }

}

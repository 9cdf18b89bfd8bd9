/*
 * Abstract base for PowerPoint slides that run a live audience poll, covering creation, reloading
 * from slide tags, saving question settings, checks during editing and the slide-show sequence.
 * Static factories pick a concrete subclass by slide type, then attach the polling shape, an
 * optional chart and a countdown. During a show, click animations on the polling shape open and
 * close polling through ControlModule. Closing keeps the final results, draws them through the
 * chart and ranking table, and updates linked slides. lastResults is the shared state that
 * RefreshResults redraws, with DefaultResults standing in when no real results exist, and most
 * setters write into the question model and call Save.
 */
using DojoPolling.Enums;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelviTroAddin.Utilities.Analytics;
using LorvoniaAnalytics;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.CountdownTimer;
using TalsaLix.SlideObjects.RankingTables;
using TalsaLix.Slides;
using TalsaLix.TaskPane;
using TalsaLix.TWCharts;
using TalsaLix.Utilities;
using PPTShape = Microsoft.Office.Interop.PowerPoint.Shape;
using PPTTextRange = Microsoft.Office.Interop.PowerPoint.TextRange;
using PPTSelection = Microsoft.Office.Interop.PowerPoint.Selection;
using ValvoTia;
using ValvoTia.Results;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using static TalsaLix.TWPresentation;

using T = TalsaLix.Translations;


namespace TalsaLix
{
    internal abstract class PollingSlide : TWASlide, IChartSlide, IResultSource
    {
        #region Constants, Private and Internal Members

        /// <summary>
        /// One static logger shared by all instances and subclasses.
        /// </summary>
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Tag names used by Save for the question's serialized form and the live-charting flag;
        /// LoadSlide reads the live-charting flag back.
        /// </summary>
        public static String QUESTION_DATA_TAG = "TPQuestionXML";
        public static String LIVE_CHARTING_TAG = "LiveCharting";

        /// <summary>
        /// Shape names looked up with FindShape. A missing question shape makes validation demote
        /// the slide, and a missing results shape drops the chart. A lone selected question,
        /// answers or results shape triggers text or resize handling.
        /// </summary>
        internal const String QUESTION_SHAPE = "TPQuestion";
        internal const String ANSWERS_SHAPE = "TPAnswers";
        internal const String RESULTS_SHAPE = "TPChart";
        internal const String RESULTS_INDEX_TAG = "TWResultsIndex";

        /// <summary>
        /// True when results are charted while polling is open (ResultDisplay DURING_POLLING); it
        /// is persisted in the LiveCharting tag.
        /// </summary>
        internal bool liveCharting = false;
        /// <summary>
        /// Results the chart currently reflects; null means none are compiled yet, in which case
        /// RefreshResults draws DefaultResults. HandleNextSlide restores it from ResultStorage and
        /// ClearResults replaces it with placeholders.
        /// </summary>
        public TWResults lastResults = null;
        internal TWChart chart = null;
        internal TWCountdown countdown = null;

        /// <summary>
        /// Guard pair for InternalShowResults. While a draw is in progress, a further request is
        /// parked in nextResults, and only the latest parked request is drawn afterwards.
        /// </summary>
        private bool runningShowResults = false;
        private TWResults nextResults = null;

        /// <summary>
        /// The single placeholder answer given to a throwaway question in DefaultResults, so the
        /// chart has something to draw before real responses arrive.
        /// </summary>
        private static readonly String[] defaultResponse = { "1" };

        #endregion Constants, Private and Internal Members

        #region Abstract Members

        public abstract TWAPollingType PollingType { get; }

        internal abstract TWQuestionModel Question { get; }

        #endregion Abstract Members

        #region Static Methods
        /// <summary>
        /// Builds a new polling slide by delegating to the subclass factory for the type and
        /// casting the question model to that subclass's model type, so a mismatched model throws
        /// InvalidCastException. Types with no case here, such as the reverse multiple-choice types
        /// that LoadSlide accepts, return null and nothing is created.
        /// </summary>
        static public TWASlide CreateSlide(TPSlideType slideType, TWQuestionModel question)
        {
            PollingSlide pollingSlide = null;
            switch (slideType)
            {
                case TPSlideType.MultiChoiceSlide:
                    pollingSlide = MultipleChoiceSlide.CreateSlide((TWMultipleChoiceQuestionModel)question);
                    break;

                case TPSlideType.TrueFalse:
                    pollingSlide = MultipleChoiceSlide.CreateTrueFalseSlide((TWMultipleChoiceQuestionModel)question);
                    break;

                case TPSlideType.ShortAnswerSlide:
                    pollingSlide = ShortAnswerSlide.CreateSlide((TWShortAnswerQuestionModel)question);
                    break;

                case TPSlideType.WordCloudSlideV2:
                    pollingSlide = WordCloudSlide.CreateSlide((TWShortAnswerQuestionModel)question);
                    break;

                case TPSlideType.NumericSlide:
                    pollingSlide = NumericResponseSlide.CreateSlide((TWNumericResponseQuestionModel)question);
                    break;

                case TPSlideType.HotSpot:
                    pollingSlide = HotSpotSlide.CreateSlide((TWHotSpotQuestionModel)question);
                    break;
            }

            // The order matters: the polling shape is added before PostCreateSlide adds the chart
            // and countdown, and Goto runs only after both.
            if (pollingSlide != null)
            {
                TWPolling.Create(pollingSlide);
                pollingSlide.PostCreateSlide();
            }
            if (pollingSlide != null) { pollingSlide.Goto(); }

            return pollingSlide;
        }

        /// <summary>
        /// Adds the chart and countdown that the user settings ask for and reports the insertion to
        /// analytics; subclasses can override this to add their own objects. Chart type NONE leaves
        /// chart null, so later chart calls fall back to defaults.
        /// </summary>
        protected virtual void PostCreateSlide()
        {
            if (PelvoZo.UserSettings.ChartType != TWChartType.NONE)
            {
                chart = TWChart.AddChart(this, PelvoZo.UserSettings.ChartType);
            }

            if (PelvoZo.UserSettings.ShowCountdownTimer)
            {
                CircleCountDown.Create(this, null);
            }

            AnalyticsModule.SlideInserted(SlideType);
        }

        /// <summary>
        /// Rebuilds the object for an existing slide from its slide-type tag, returning null for an
        /// unparsable or unlisted tag. Several tag values share one loader, for example both
        /// word-cloud types. The chart is reattached only after the subclass has loaded.
        /// </summary>
        static public PollingSlide LoadSlide(Slide slide)
        {
            PollingSlide pollingSlide = null;
            TPSlideType slideType;
            if (Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out slideType))
            {
                switch (slideType)
                {
                    case TPSlideType.MultiChoiceSlide:
                    case TPSlideType.TrueFalse:
                    case TPSlideType.ReverseMultiChoiceSlide:
                    case TPSlideType.ReverseMultiChoice1_4Slide:
                    case TPSlideType.ReverseMultiChoice5_8Slide:
                        pollingSlide = MultipleChoiceSlide.LoadSlide(slide);
                        break;

                    case TPSlideType.ShortAnswerSlide:
                        pollingSlide = ShortAnswerSlide.LoadSlide(slide);
                        break;

                    case TPSlideType.WordCloudSlide:
                    case TPSlideType.WordCloudSlideV2:
                        pollingSlide = WordCloudSlide.LoadSlide(slide);
                        break;

                    case TPSlideType.NumericSlide:
                        pollingSlide = NumericResponseSlide.LoadSlide(slide);
                        break;

                    case TPSlideType.HotSpot:
                        pollingSlide = HotSpotSlide.LoadSlide(slide);
                        break;

                    case TPSlideType.LinkedMultipleChoiceSlide:
                        pollingSlide = LinkedMultipleChoiceSlide.LoadSlide(slide);
                        break;
                }
            }

            if (pollingSlide != null)
            {
                // Boolean.TryParse writes false when the tag is missing or invalid, so a visible
                // result display then means after polling rather than during it.
                Boolean.TryParse(slide.Tags[LIVE_CHARTING_TAG], out pollingSlide.liveCharting);
                pollingSlide.chart = TWChart.LoadChart(pollingSlide);
            }

            return pollingSlide;
        }

        #endregion Static Methods

        #region IPollingSlide Members

        /// <summary>
        /// Runs the base save first, then stores the question and the live-charting flag as tags.
        /// Clearing the dirty flag stops InternalProcessLastSelectionData from saving again until
        /// something changes.
        /// </summary>
        public override void Save()
        {
            base.Save();
            _slide.Tags.Add(QUESTION_DATA_TAG, Question.SaveQuestionXML());
            _slide.Tags.Add(LIVE_CHARTING_TAG, liveCharting.ToString());
            _isDirty = false;
        }

        /// <summary>
        /// The chart and countdown are released only when base disposal reports success; a false
        /// return leaves both references in place.
        /// </summary>
        public override bool Dispose()
        {
            var ret = base.Dispose();
            if (ret)
            {
                if (chart != null)
                {
                    chart.Dispose();
                    chart = null;
                }

                if (countdown != null)
                {
                    countdown.Dispose();
                    countdown = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Reading returns the question model's guid as a string; setting it saves at once so the
        /// new id is written with the question.
        /// </summary>
        public override String LorvoniaQuestionID
        {
            get { return Question.guid.ToString(); }
            set
            {
                Question.guid = value;
                Save();
            }
        }

        public virtual int LivePollingInterval
        {
            get { return 2000; }
        }

        #endregion IPollingSlide Members

        #region IChartSlide Members
        /// <summary>
        /// NONE when no chart is attached.
        /// </summary>
        public TWChartType ChartType
        {
            get
            {
                if (chart != null)
                {
                    return chart.ChartType;
                }
                else
                {
                    return TWChartType.NONE;
                }
            }
        }

        public TWColorType? ChartColorType
        {
            get
            {
                if (chart != null)
                {
                    return chart.ChartColorType;
                }
                else
                {
                    return null;
                }
            }
            // A null assignment becomes the enum's default value through GetValueOrDefault.
            // ClearResults then replaces lastResults with placeholder results and marks stored
            // results inactive, so after a colour change RefreshResults redraws placeholders
            // rather than earlier poll results.
            set
            {
                if (chart != null)
                {
                    chart.ChartColorType = value.GetValueOrDefault();
                    ClearResults();
                    RefreshResults();
                }
            }
        }

        /// <summary>
        /// This setter saves even when the value is unchanged.
        /// </summary>
        public Boolean FirstResponseOnly
        {
            get { return Question.firstresponseonly.ToBoolean(); }
            set
            {
                Question.firstresponseonly = value.ToLorvoniaBoolean();
                Save();
            }
        }

        /// <summary>
        /// Falls back to a fresh copy of the user's default colours when no chart exists, so
        /// callers may change the returned list without touching the settings.
        /// </summary>
        public List<Color> ChartColors(TWResults results)
        {
            if (chart != null)
            {
                return chart.ChartColors(results);
            }
            return new List<Color>(PelvoZo.UserSettings.DefaultChartColors);
        }

        /// <summary>
        /// Reports whether Countdown finds a countdown. The setter acts only on a change, creating
        /// or deleting the countdown shape, and then calls OnUpdate.
        /// </summary>
        public Boolean UseCountdownTimer
        {
            get { return Countdown != null; }
            set
            {
                if (UseCountdownTimer != value)
                {
                    if (value)
                    {
                        CircleCountDown.Create(this, null);
                    }
                    else
                    {
                        TWSlideObject.Delete(this, CircleCountDown.shapeName);
                    }

                    OnUpdate();
                }
            }
        }

        /// <summary>
        /// The getter copies the countdown object's time back into the question model, so a read
        /// also syncs the model with a time changed on the countdown itself; without a countdown,
        /// the model value is returned. The setter compares against that getter, updates both the
        /// model and the countdown, then saves.
        /// </summary>
        public  int CountdownTime
        {
            get
            {
                if (Countdown != null)
                {
                    Question.countdowntime = Countdown.countdownTime;
                    return Countdown.countdownTime;
                }

                return Question.countdowntime;
            }
            set
            {
                if (CountdownTime != value)
                {
                    Question.countdowntime = value;

                    if (Countdown != null)
                    {
                        Countdown.SetCountdownTime(value);
                    }

                    Save();
                }
            }
        }

        public Double CorrectPoints
        {
            get { return Question.correctvalue; }
            set
            {
                if (Question.correctvalue != value)
                {
                    Question.correctvalue = value;
                    Save();
                }
            }
        }

        public Double IncorrectPoints
        {
            get { return Question.incorrectvalue; }
            set
            {
                if (Question.incorrectvalue != value)
                {
                    Question.incorrectvalue = value;
                    Save();
                }
            }
        }

        public Boolean Anonymous
        {
            get { return Question.anonymous.ToBoolean(); }
            set
            {
                if (Anonymous != value)
                {
                    Question.anonymous = value.ToLorvoniaBoolean();
                    Save();
                }
            }
        }

        /// <summary>
        /// Lazily loads the countdown on first access. A silent countdown has no shape to check,
        /// but a visible one is dropped when its shape has been deleted from the slide. That call
        /// then returns null, and the next call tries CircleCountDown.Load again.
        /// </summary>
        public TWCountdown Countdown
        {
            get
            {
                if (countdown == null)
                {
                    countdown = CircleCountDown.Load(this);
                }
                else if (!(countdown is SilentCountdown))
                {
                    if (FindShape(CircleCountDown.shapeName) == null)
                    {
                        //Metronome has been deleted, so delete reference
                        countdown = null;
                    }
                }

                return countdown;
            }
        }

        /// <summary>
        /// Replaces any current countdown with a silent one. ClearSilentCountdown only drops the
        /// reference, so the next Countdown read loads from the slide again.
        /// </summary>
        public TWCountdown AddSilentCountdown()
        {
            countdown = SilentCountdown.Create(this);
            return countdown;
        }

        public void ClearSilentCountdown()
        {
            countdown = null;
        }

        /// <summary>
        /// Derived from two stored values. showresults false gives HIDE whatever liveCharting
        /// holds; otherwise liveCharting picks DURING_POLLING or AFTER_POLLING. Setting HIDE leaves
        /// liveCharting untouched, so going from DURING_POLLING to HIDE and then to AFTER_POLLING
        /// relies on the else branch to reset it. Any real change reapplies the result animations
        /// before saving.
        /// </summary>
        public virtual TWResultDisplay ResultDisplay
        {
            get
            {
                if (!Question.showresults.ToBoolean())
                {
                    return TWResultDisplay.HIDE;
                }
                else if (liveCharting)
                {
                    return TWResultDisplay.DURING_POLLING;
                }
                else
                {
                    return TWResultDisplay.AFTER_POLLING;
                }
            }
            set
            {
                if (ResultDisplay != value)
                {
                    if (value == TWResultDisplay.HIDE)
                    {
                        Question.showresults = false.ToLorvoniaBoolean();
                    }
                    else
                    {
                        Question.showresults = true.ToLorvoniaBoolean();

                        if (value == TWResultDisplay.DURING_POLLING)
                        {
                            liveCharting = true;
                        }
                        else
                        {
                            liveCharting = false;
                        }
                    }

                    SetResultAnimations();
                    Save();
                }
            }
        }

        /// <summary>
        /// Maps the chart's data format to COUNT or PERCENT. With no chart, the user setting is
        /// reported and assignments are ignored. Any assignment other than COUNT stores PER_0_DEC,
        /// and a real change redraws the results.
        /// </summary>
        public ChartValueFormat ChartValue
        {
            get
            {
                if (chart == null)
                {
                    return UserSettings.ChartValueFormat;
                }

                if (chart.DataValueFormat == TWDataValueFormat.ABS_COUNT)
                {
                    return ChartValueFormat.COUNT;
                }
                else
                {
                    return ChartValueFormat.PERCENT;
                }
            }
            set
            {
                if (chart == null)
                {
                    return;
                }

                if (ChartValue != value)
                {
                    if (value == ChartValueFormat.COUNT)
                    {
                        chart.DataValueFormat = TWDataValueFormat.ABS_COUNT;
                    }
                    else
                    {
                        chart.DataValueFormat = TWDataValueFormat.PER_0_DEC;
                    }
                    RefreshResults();
                }
            }
        }

        public TWResults LastResults
        {
            get
            {
                return lastResults;
            }
            set
            {
                lastResults = value;
            }
        }

        /// <summary>
        /// On any slide other than the one currently showing, missing results become placeholders
        /// so the chart has data; on the showing slide, null is passed through unchanged.
        /// </summary>
        public TWResults DisplayResults
        {
            get
            {
                if (lastResults == null && ControlModule.CurrentShowSlide != this)
                {
                    return DefaultResults;
                }

                return lastResults;
            }
        }

        /// <summary>
        /// The base slide has a single results page: the index is always 0, assignments are
        /// ignored, and CanTransitionResults is false. Subclasses may override these.
        /// </summary>
        public virtual int ResultsIndex
        {
            get
            {
                return 0;
            }
            set
            {
                //Do Nothing
            }
        }

        public virtual bool CanTransitionResults
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Scans every slide in the active presentation, asking LoadSlide for the requested type
        /// only, and returns the first slide whose links use this slide's question id. Any
        /// exception, including a loaded slide that is not an ILinkedSlide, is logged and yields
        /// null, as does finding no match. Each read of ResultSlide or WagerSlide repeats the full
        /// scan.
        /// </summary>
        private ILinkedSlide FindLinkedSlide(TPSlideType slideType)
        {
            try
            {
                TPSlideType[] slideTypes = { slideType };
                // PowerPoint slide collections are 1-based, so i runs from 1 to Count inclusive.
                for (int i = 1; i <= ControlModule.powerPointApp.ActivePresentation.Slides.Count; i++)
                {
                    ILinkedSlide slide = (ILinkedSlide)ControlModule._activePresentation.LoadSlide(ControlModule.powerPointApp.ActivePresentation.Slides[i], slideTypes);
                    if (slide != null && LinkedSlides.Uses(slide, LorvoniaQuestionID))
                    {
                        return slide;
                    }
                }
            }
            catch(Exception e)
            {
                logger.Error(e, "Attempting to get LinkedSlide");
            }

            return null;
        }

        public ResultsSlide ResultSlide
        {
            get
            {
                return (ResultsSlide)FindLinkedSlide(TPSlideType.MultiChoiceResultSlide);
            }
        }

        public LinkedMultipleChoiceSlide WagerSlide
        {
            get
            {
                return (LinkedMultipleChoiceSlide)FindLinkedSlide(TPSlideType.LinkedMultipleChoiceSlide);
            }
        }

        /// <summary>
        /// Saves on every assignment, while the model flag changes only when the value differs.
        /// </summary>
        public virtual Boolean ShowCorrectAnswers
        {
            get { return Question.correctanswerindicator.ToBoolean(); }
            set
            {
                if (ShowCorrectAnswers != value)
                {
                    Question.correctanswerindicator = value.ToLorvoniaBoolean();
                }

                Save();
            }
        }

        internal virtual TWChartType ValidateChartType(TWChartType chartType)
        {
            // The base slide allows only an aggregate bar chart; any other type except None is
            // turned into AggregateBar (the vertical bar chart).
            if (chartType != TWChartType.NONE)
            {
                return TWChartType.VERTICAL;
            }

            return chartType;
        }
        #endregion IChartSlide Members

        #region TWSlide Members

        /// <summary>
        /// Runs when the show reaches this slide. Results still marked active in ResultStorage for
        /// this slide id are restored, so the chart keeps showing them. Otherwise lastResults is
        /// cleared and, if a chart exists, both placeholders and chart are cleared. The countdown
        /// then has its own time reapplied.
        /// </summary>
        internal override bool HandleNextSlide()
        {
            logger?.Trace("Showing Polling Slide");
            ControlModule.showbar.Show();

            ResultDataset results = ResultStorage.FindResults(PPSlide.SlideID);
            if (results != null && results.isActive)
            {
                lastResults = results.results;
            }
            else
            {
                lastResults = null;
                if (chart != null)
                {
                    DefaultResults.Clear();
                    chart.Clear();
                }
            }

            if (Countdown != null)
            {
                Countdown.SetCountdownTime(Countdown.countdownTime);
            }

            return true;
        }

        /// <summary>
        /// Going back while this slide still has polling open ends the poll and keeps its results
        /// flagged as final. HandleOnNext checks that flag and will not reopen polling over them.
        /// </summary>
        internal override void HandleOnPrevious()
        {
            base.HandleOnPrevious();

            if (ControlModule.pollingSlide == this)
            {
                TWBaseQuestion question = ControlModule.EndPolling();

                LastResults = question.FinalResults.Trim(100);
                LastResults.FinalResults = true;
            }
        }

        /// <summary>
        /// Handles the effects of the click just taken. Starting from the first effect for the
        /// current click index, it follows the main sequence while the next effect runs with or
        /// after the previous one, so each effect fired by the one click is handled. An entrance
        /// effect on the polling shape opens polling unless final results already exist, and its
        /// exit effect closes polling. Entrance and exit effects on the countdown shape start and
        /// stop the timer.
        /// </summary>
        internal override void HandleOnNext()
        {
            base.HandleOnNext();

            int clickIndex = ControlModule.powerPointApp.SlideShowWindows[1].View.GetClickIndex();
            if ((ControlModule.powerPointApp.SlideShowWindows[1].View.State == PpSlideShowState.ppSlideShowPaused) || (ControlModule.powerPointApp.SlideShowWindows[1].View.State == PpSlideShowState.ppSlideShowRunning))
            {
                Sequence mainSeq = ControlModule.powerPointApp.SlideShowWindows[1].View.Slide.TimeLine.MainSequence;
                Effect fa = mainSeq.FindFirstAnimationForClick(clickIndex);

                while (fa != null)
                {
                    if (fa.Shape != null)
                    {
                        switch (fa.Shape.Name)
                        {
                            case TWPolling.shapeName:
                                //Clear or Open the polling
                                if (fa.Exit == Microsoft.Office.Core.MsoTriState.msoFalse)
                                {
                                    //Polling Started
                                    if (lastResults == null || !lastResults.FinalResults)
                                    {
                                        //Check we didn't already finish
                                        HandlePollingOpened();
                                    }
                                }
                                else
                                {
                                    //Polling Finished
                                    HandlePollingClosed();
                                }
                                break;

                            case CircleCountDown.shapeName:

                                //Start the countdown
                                if (fa.Exit == Microsoft.Office.Core.MsoTriState.msoFalse)
                                {
                                    Countdown.StartTimer(CountdownTime);
                                }
                                else
                                {
                                    Countdown.EndTimer();
                                }
                                break;
                        }
                    }

                    //Check for more animations on same click
                    if (mainSeq.Count > fa.Index)
                    {
                        // Sequence indexing is 1-based and fa.Index is the current effect's
                        // position, so the Count > Index guard ensures the next effect exists.
                        // Example: with Count 5 and the current Index 3, effect 4 is checked; at
                        // Index 5 the loop ends.
                        if (mainSeq[fa.Index + 1].Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerAfterPrevious ||
                            mainSeq[fa.Index + 1].Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerWithPrevious)
                        {
                            fa = mainSeq[fa.Index + 1];
                        }
                        else
                        {
                            fa = null;
                        }
                    }
                    else
                    {
                        fa = null;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the polling shape, chart, countdown and ranking table. The chart also has its
        /// animations reapplied and is redrawn with the current results.
        /// </summary>
        public override void ConvertMacSlide(ConvertData convertData)
        {
            TWPolling.Create(this);

            if (chart != null)
            {
                chart.Recreate();
                chart.SetAnimations();
                RefreshResults();
            }

            CircleCountDown countDown = CircleCountDown.Load(this);
            if (countDown != null)
            {
                countDown.Recreate();
            }

            RankingTable rank = RankingTable.Load(this);
            if (rank != null)
            {
                rank.Recreate();
            }
        }

        /// <summary>
        /// Processes the selection only when validation passes; a failed validation has already
        /// demoted the slide.
        /// </summary>
        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
            if (ValidateSlide())
            {
                InternalProcessLastSelectionData(sel, selectionChanged);
            }
        }

        /// <summary>
        /// Saves when the question text changed or the slide is dirty; the text is checked only
        /// when the first selected shape is the question shape. It then compares the remembered
        /// size of a lone selected results or countdown shape with its current size. A difference,
        /// such as 400x300 recorded and 500x300 now, redraws that object and stores the new size so
        /// the same resize is not handled twice. Any exception, such as an empty name list or a
        /// missing shape, is logged and skips the remaining steps.
        /// </summary>
        public void InternalProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
            try
            {
                Boolean questionChanged = false;
                if (sel != null)
                {
                    if (sel.ShapeNames[0] == PollingSlide.QUESTION_SHAPE)
                    {
                        questionChanged = HasQuestionChanged();
                    }
                    if (questionChanged || _isDirty)
                    {
                        //Save the changes if something has been changed
                        Save();
                    }
                }

                if (ControlModule.LastSelection != null && ControlModule.LastSelection.ShapeNames.Count == 1 &&
                    ControlModule.LastSelection.ShapeNames[0] == RESULTS_SHAPE)
                {
                    PPTShape shape = FindShape(RESULTS_SHAPE);
                    if (ControlModule.LastSelection.ShapeSize.X != shape.Width || ControlModule.LastSelection.ShapeSize.Y != shape.Height)
                    {
                        RefreshResults();
                        ControlModule.LastSelection.ShapeSize = new PointF(shape.Width, shape.Height);
                    }
                }

                if (ControlModule.LastSelection != null && ControlModule.LastSelection.ShapeNames.Count == 1 &&
                    ControlModule.LastSelection.ShapeNames[0] == CircleCountDown.shapeName)
                {
                    PPTShape shape = FindShape(CircleCountDown.shapeName);
                    if (ControlModule.LastSelection.ShapeSize.X != shape.Width || ControlModule.LastSelection.ShapeSize.Y != shape.Height)
                    {
                        Countdown.Refresh();
                        ControlModule.LastSelection.ShapeSize = new PointF(shape.Width, shape.Height);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "During ProcessLastSelectionData");
            }

        }

        /// <summary>
        /// Repairs slide state after editing. A deleted results shape drops the chart; a deleted
        /// question shape drops the chart, demotes the slide and returns false. A deleted polling
        /// shape is recreated, and the countdown flag follows whether the countdown shape still
        /// exists. The question check comes early, so a demoted slide gets neither its polling
        /// shape recreated nor its countdown flag changed.
        /// </summary>
        protected Boolean InternalBaseValidate()
        {
            if (FindShape(RESULTS_SHAPE) == null)
            {
                //Delete Chart data if it has been deleted
                chart = null;
            }

            if (FindShape(QUESTION_SHAPE) == null)
            {
                //Delete Chart data if it has been deleted
                chart = null;

                DemoteSlide();
                return false;
            }

            if (FindShape(TWPolling.shapeName) == null)
            {
                TWPolling.Create(this);
            }

            if (FindShape(CircleCountDown.shapeName) == null)
            {
                //Metronome has been deleted, so delete reference
                countdown = null;
                UseCountdownTimer = false;
            }
            else
            {
                //Turn Metronome Back On in case of manual Deletion
                UseCountdownTimer = true;
            }

            return true;
        }

        /// <summary>
        /// Subclasses override this to add their own checks on top of InternalBaseValidate.
        /// </summary>
        public virtual Boolean ValidateSlide()
        {
            return InternalBaseValidate();
        }

        /// <summary>
        /// Handles a change of selection in the editing window. A pending selection on another,
        /// still live slide is first processed by that slide. The new selection records shape
        /// names, plus position and size when exactly one shape is selected. With no usable new
        /// selection, the old one is processed here and the settings pane refreshed. Otherwise,
        /// names found in both selections are removed from the old one, and any old shapes left are
        /// processed. The new selection then becomes ControlModule.LastSelection.
        /// </summary>
        public override void HandleWindowSelectionChange(PPTSelection sel)
        {
            ControlModule.LastSelectionData curSel = null;
            if (ControlModule.LastSelection != null && ControlModule.LastSelection.SelectedSlide != this &&
                ControlModule.LastSelection.SelectedSlide != null && !ControlModule.LastSelection.SelectedSlide.IsDisposed)
            {
                //Deal with previous Selection
                ControlModule.LastSelection.SelectedSlide.ProcessLastSelectionData(ControlModule.LastSelection, true);
                ControlModule.LastSelection = null;
            }
            if (sel != null)
            {
                if (sel.Type == PpSelectionType.ppSelectionShapes || sel.Type == PpSelectionType.ppSelectionText)
                {
                    curSel = new ControlModule.LastSelectionData();
                    curSel.SelectedSlide = this;

                    try
                    {
                        //Have to keep track of names as we get Access Denied Exceptions after a slide is deleted
                        for (int i = 1; i <= sel.ShapeRange.Count; i += 1)
                        {
                            curSel.ShapeNames.Add(sel.ShapeRange[i].Name);

                            if (sel.ShapeRange.Count == 1)
                            {
                                curSel.ShapeLocation = new PointF(sel.ShapeRange[i].Left, sel.ShapeRange[i].Top);
                                curSel.ShapeSize = new PointF(sel.ShapeRange[i].Width, sel.ShapeRange[i].Height);
                            }
                        }
                    }

                    catch (Exception)
                    {
                        curSel = null;  //No valid selection for us
                    }
                }
            }

            if (curSel == null)
            {
                //Hidden shape is gone
                ProcessLastSelectionData(ControlModule.LastSelection, true);
                TaskPaneModule.SettingsPane.UpdatePanel();
                ControlModule.LastSelection = null;
            }
            else
            {
                if (ControlModule.LastSelection != null)
                {
                    //Check to see if the shape is in both a new and an old selection. If so remove it from the old so we can process it
                    foreach (String newName in curSel.ShapeNames)
                    {
                        if (ControlModule.LastSelection.ShapeNames.Contains(newName))
                        {
                            ControlModule.LastSelection.ShapeNames.Remove(newName);
                        }
                    }

                    if (ControlModule.LastSelection.ShapeNames.Count > 0)
                    {
                        ProcessLastSelectionData(ControlModule.LastSelection, true);
                        TaskPaneModule.SettingsPane.UpdatePanel();
                    }
                }
            }
            //Find out if a text box has been selected
            if (curSel != null && curSel.ShapeNames.Count == 1)
            {
                // Selecting the question box while it still holds the placeholder text selects
                // that text, so typing replaces it. The answers box does the same when removing
                // its placeholder text leaves only whitespace.
                if (curSel.ShapeNames[0] == QUESTION_SHAPE)
                {
                    PPTShape questionShape = FindShape(QUESTION_SHAPE);
                    if (questionShape.TextFrame.TextRange.Text == T.EnterQuestionText)
                    {
                        questionShape.TextFrame.TextRange.Select();
                    }
                }
                else if (curSel.ShapeNames[0] == ANSWERS_SHAPE)
                {
                    PPTShape answerShape = FindShape(ANSWERS_SHAPE);
                    if (String.IsNullOrEmpty(answerShape.TextFrame.TextRange.Text.Replace(T.EnterAnswerText, "").Trim()))
                    {
                        answerShape.TextFrame.TextRange.Select();
                    }
                }
            }
            ControlModule.LastSelection = curSel;
        }

        /// <summary>
        /// After a colour scheme change, the countdown time is reapplied and the results are
        /// redrawn.
        /// </summary>
        internal override void HandleColorSchemeChanged()
        {
            base.HandleColorSchemeChanged();

            if (Countdown != null)
            {
                Countdown.SetCountdownTime(CountdownTime);
            }

            RefreshResults();
        }

        #endregion TWSlide Members

        #region Charting Methods

        /// <summary>
        /// Moves the running show on by one click, which closes an open poll (the polling
        /// shape's exit effect).
        /// </summary>
        internal void AdvanceSlide()
        {
            ControlModule.powerPointApp.SlideShowWindows[1].View.Next();
        }

        /// <summary>
        /// Clears earlier results so the chart starts from placeholders, then starts polling on
        /// ControlModule with this slide's question and resets any countdown.
        /// </summary>
        internal virtual void HandlePollingOpened()
        {
            //Clear old Animation Callbacks and Reset
            ClearResults();

            ControlModule.StartPolling(this, Question);

            Countdown?.Reset();
        }

        /// <summary>
        /// Acts only if this slide owns the running poll. The final results are kept and flagged as
        /// final, then stored in ResultStorage only when at least one response arrived. They are
        /// then drawn and pushed to linked slides, and the drawing and linking time in milliseconds
        /// goes to analytics.
        /// </summary>
        internal virtual void HandlePollingClosed()
        {
            if (ControlModule.pollingSlide == this)
            {
                TWBaseQuestion question = ControlModule.EndPolling();

                LastResults = question.FinalResults.Trim(100);
                LastResults.FinalResults = true;

                if (lastResults.responseCount > 0)
                {
                    ResultStorage.AddResult(PPSlide.SlideID, LastResults, question);
                }

                var chartStartTime = DateTime.Now;
                ShowResults(LastResults);
                UpdateLinkedSlides();

                TWAnalytics.SetChartGenerationTime((DateTime.Now - chartStartTime).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Replaces lastResults with placeholders and marks this slide's stored results inactive,
        /// so HandleNextSlide will not restore them. It then clears the chart, and clears the
        /// ranking table only when a chart exists.
        /// </summary>
        internal void ClearResults()
        {
            LastResults = DefaultResults;

            ResultDataset results = ResultStorage.FindResults(PPSlide.SlideID);

            if (results != null)
            {
                results.isActive = false;
            }

            if (chart != null)
            {
                chart.Clear();

                RankingTable ranking = RankingTable.Load(this);
                if (ranking != null)
                {
                    ranking.Clear();
                }
            }
        }

        /// <summary>
        /// Draws results on the chart and any ranking table, and does nothing without a chart. A
        /// call arriving while a draw is running only parks its results, and the parked set is
        /// drawn by a recursive call when the running draw ends. Example: while A is drawing, B and
        /// then C arrive; C overwrites B, so after A only C is drawn.
        /// </summary>
        protected virtual void InternalShowResults(TWResults results)
        {
            if (chart != null)
            {
                if (runningShowResults)
                {
                    //We are trying to show results while the animation is still playing, store result and return out of function
                    nextResults = results;
                    return;
                }
                runningShowResults = true;

                chart.ShowResults(results);

                RankingTable ranking = RankingTable.Load(this);
                if (ranking != null)
                {
                    ranking.ShowResults(results);
                }

                if (nextResults != null)
                {
                    runningShowResults = false;
                    TWResults tmpResults = nextResults;
                    nextResults = null;
                    InternalShowResults(tmpResults);
                }
                else
                {
                    runningShowResults = false;
                }
            }

        }

        /// <summary>
        /// Redraws the current state: lastResults, or placeholders when none are compiled yet.
        /// </summary>
        internal void RefreshResults()
        {
            if (lastResults == null)
            {
                //Results not compiled, show device results
                InternalShowResults(DefaultResults);
                return;
            }

            InternalShowResults(lastResults);
        }

        /// <summary>
        /// Hook for subclasses with linked slides; HandlePollingClosed calls it after a poll
        /// closes, and it does nothing here.
        /// </summary>
        internal virtual void UpdateLinkedSlides()
        {

        }

        #endregion Charting Methods

        #region IResultSource Members

        /// <summary>
        /// Each read builds a new throwaway question from the model and adds one placeholder
        /// response under the respondent id "unknown". It returns that question's live results
        /// flagged as defaults, so callers never share an instance.
        /// </summary>
        internal virtual TWResults DefaultResults
        {
            get
            {
                TWBaseQuestion dummyQuestion = TWBaseQuestion.CreateQuestion(Question);
                dummyQuestion.AddResponse("unknown", null, defaultResponse);
                TWResults results = dummyQuestion.LiveResults;
                results.Defaults = true;

                return results;
            }
        }

        /// <summary>
        /// Overridable defaults for result display: no paging, list display and support for
        /// first-response-only.
        /// </summary>
        public virtual int PageSize
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the public ChartValue.
        /// </summary>
        ChartValueFormat IResultSource.ChartValue
        {
            get { return ChartValue; }
        }
        public virtual ChartDisplayType ChartDisplay
        {
            get
            {
                return ChartDisplayType.LIST;
            }
        }

        public virtual bool SupportsFirstResponse
        {
            get
            {
                return true;
            }

        }
        #endregion IResultSource Members

        #region Private Methods

        /// <summary>
        /// Routes through the virtual InternalShowResults, so subclass overrides apply.
        /// </summary>
        internal void ShowResults(TWResults results)
        {
            InternalShowResults(results);
        }

        /// <summary>
        /// Called when ResultDisplay changes, so chart animations follow the new display mode.
        /// </summary>
        protected virtual void SetResultAnimations()
        {
            if (chart != null)
            {
                chart.SetAnimations();
            }
        }

        /// <summary>
        /// Reads the question shape's text, turns tabs into spaces and strips remaining control
        /// characters such as line breaks, then compares the result with the stored question text.
        /// Example: "Pick\tone\rnow" becomes "Pick onenow". A change is written into the model and
        /// reported as true, and the caller saves; a missing shape returns false.
        /// </summary>
        public Boolean HasQuestionChanged()
        {
            Boolean changed = false;
            PPTShape questionShape = FindShape(QUESTION_SHAPE);
            if (questionShape != null)
            {
                String newQuestionText = questionShape.TextFrame.TextRange.Text;

                newQuestionText = newQuestionText.Replace("\t", " ");
                newQuestionText = new String(newQuestionText.Where(c => !Char.IsControl(c)).ToArray());
                if (!String.Equals(newQuestionText, Question.questiontext))
                {
                    Question.questiontext = newQuestionText;
                    EasterEggs.CheckQuestionText(newQuestionText);
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Tidies a text range by deleting empty paragraphs, trimming a trailing line break and
        /// capping it at 10 paragraphs. Indices run from the top down, so deleting a paragraph does
        /// not shift the ones still to be visited.
        /// </summary>
        internal static void ClearEmptyParagraphs(PPTTextRange textRange)
        {
            //Remove Empty paragraphs from the end
            Int32 i = 0;
            //Order is 1 based, go backwards as we'll be deleting
            for (i = textRange.Count; i >= 1; i--)
            {
                //Check for Windows or Mac newlines
                if (String.IsNullOrEmpty(textRange.Paragraphs(i).Text.Replace("\r", "")))
                {
                    textRange.Paragraphs(i).Delete();
                }
                else if (String.IsNullOrEmpty(textRange.Paragraphs(i).Text.Replace("\r\n", "")))
                {
                    textRange.Paragraphs(i).Delete();
                }
            }

            //Remove \r at end if there
            if (textRange.Text.EndsWith("\r"))
            {
                textRange.Characters(textRange.Length, 1).Delete();
            }
            else if (textRange.Text.EndsWith("\r\n"))
            {
                textRange.Characters(textRange.Length, 2).Delete();
            }

            // Removes any carriage return still inside the last paragraph's text.
            if (textRange.Paragraphs(textRange.Count).Text.Replace("\r", "") != textRange.Paragraphs(textRange.Count).Text)
            {
                textRange.Paragraphs(textRange.Count).Text = textRange.Paragraphs(textRange.Count).Text.Replace("\r", "");
            }
            else if (textRange.Paragraphs(textRange.Count).Text.Replace("\r\n", "") != textRange.Paragraphs(textRange.Count).Text)
            {
                textRange.Paragraphs(textRange.Count).Text = textRange.Paragraphs(textRange.Count).Text.Replace("\r\n", "");
            }

            // Example: 13 paragraphs gives Paragraphs(11, 3), which deletes the 11th to 13th.
            if (textRange.Count > 10)
            {
                textRange.Paragraphs(11, textRange.Count - 10).Delete();   //Total 10 inc [Enter text here]
            }
        }
        #endregion Private Methods
    }
}

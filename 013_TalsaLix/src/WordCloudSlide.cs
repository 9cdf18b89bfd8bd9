/*
 * Implements a word-cloud variant of the short-answer slide, marked by the wordcloud flag in its
 * question and by the WordCloudSlideV2 type tag. CreateSlide and PopulateSlide write the question
 * and type tags and then reload the slide from them. PostCreateSlide adds the word-cloud chart,
 * and an optional countdown timer. ConvertToShortAnswer rewrites the same tags to turn the slide
 * back into a short-answer slide with a ranking table and the user's chart type. Results are shown
 * whole, with no paging or transitions, and the chart type is pinned to a word cloud.
 */
using System;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.RankingTables;
using TalsaLix.Slides;
using TalsaLix.Utilities;
using TalsaLix.TWCharts;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using PelvoZo;
using DojoPolling.Enums;
using NLog;

namespace TalsaLix
{
    class WordCloudSlide : ShortAnswerSlide
    {

        public override String SlideTypeIcon
        {
            get { return "\uE138"; }
        }

        public override TWAPollingType PollingType
        {
            get
            {
                return TWAPollingType.WORDCLOUD;
            }
        }

        /// <summary>
        /// Gets slides display text.
        /// </summary>
        public override String SlideTypeText
        {
            get { return BelriDex.Translations.Wordcloud; }
        }
        /// <summary>
        /// Loads slide from powerpoint slide.
        /// </summary>
        public static WordCloudSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                WordCloudSlide polling = new WordCloudSlide();
                polling._slide = slide;
                TPSlideType.TryParse(slide.Tags[SLIDE_TYPE_TAG], out polling._slideType);
                polling._question = (TWShortAnswerQuestionModel)TWShortAnswerQuestionModel.LoadQuestionXML(slide.Tags[QUESTION_DATA_TAG]);
                return polling;
            }

            return null;
        }

        /// <summary>
        /// Places the new slide after the current one, keeps shape 1 as the question shape and
        /// deletes shape 2.
        /// </summary>
        public static WordCloudSlide CreateSlide(TWShortAnswerQuestionModel question = null) {
            Presentation pres = ControlModule.powerPointApp.ActivePresentation;
            if (pres != null)
            {
                Slide slideFirst = TWASlide.GenerateSlide(pres, PresentationModule.CurrentSlideIndex() + 1, PpSlideLayout.ppLayoutText);
                Shape question_shape = slideFirst.Shapes[1];
                question_shape.Name = QUESTION_SHAPE;
                if (question == null)
                {
                    question = new TWShortAnswerQuestionModel();
                    question.questiontext = Translations.EnterQuestionText;
                    question.correctvalue = 1;
                }
                // The flag is set even on a supplied question, so every slide made here is a word
                // cloud.
                question.wordcloud = true.ToLorvoniaBoolean();
                question_shape.TextFrame.TextRange.Text = question.questiontext;


                slideFirst.Shapes[2].Delete();

                slideFirst.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.WordCloudSlideV2.SaveValue());
                slideFirst.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

                return LoadSlide(slideFirst);
            }

            return null;
        }

        /// <summary>
        /// Rewrites the type tag, then adds the word-cloud chart, the optional timer and a first
        /// refresh; the base PostCreateSlide is not called.
        /// </summary>
        protected override void PostCreateSlide()
        {
            _slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.WordCloudSlideV2.SaveValue());
            chart = TWChart.AddChart(this, TWChartType.WORDCLOUD);
            // Add Countdown Timer
            if (UserSettings.ShowCountdownTimer)
                SlideObjects.CountdownTimer.CircleCountDown.Create(this, null);
            RefreshResults();
            BelviTroAddin.Utilities.Analytics.AnalyticsModule.SlideInserted(SlideType);
        }

        /// <summary>
        /// Populates slide with given question.
        /// </summary>
        /// <returns>Slide created when complete otherwise null.</returns>
        public new static WordCloudSlide PopulateSlide(Slide slide, TWShortAnswerQuestionModel question)
        {
            // Unlike CreateSlide, this path leaves the question's wordcloud flag as supplied.
            Shape question_shape = slide.FindShape(QUESTION_SHAPE);

            if (question == null)
            {
                question = new TWShortAnswerQuestionModel();
                question.questiontext = Translations.EnterQuestionText;
                question.correctvalue = 1;
            }
            question_shape.TextFrame.TextRange.Text = question.questiontext;

            slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.WordCloudSlideV2.SaveValue());
            slide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
            slide.Tags.Add(QUESTION_DATA_TAG, question.SaveQuestionXML());

            WordCloudSlide polling = LoadSlide(slide);
            if (polling != null)
            {
                TWPolling.Create(polling);
                polling.PostCreateSlide();
            }

            return polling;
        }

        public override Int32 LivePollingInterval {
            get {
                // A fixed interval of 5000, used whatever the base class returns.
                return 5000;
            }
        }

        public ShortAnswerSlide ConvertToShortAnswer() {
            // Clears the flag and deletes the results shape before the tags are rewritten, so the
            // saved question and type both describe a short-answer slide.
            this._question.wordcloud = false.ToLorvoniaBoolean();
            FindShape(RESULTS_SHAPE).Delete();
            PPSlide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.ShortAnswerSlide.SaveValue());
            PPSlide.Tags.Add(QUESTION_DATA_TAG, _question.SaveQuestionXML());

            // Reloaded from the rewritten tags; the ranking table and a chart of the user's chart
            // type are then added to the new object, which the caller should use in place of this
            // one.
            ShortAnswerSlide slide = ShortAnswerSlide.LoadSlide(PPSlide);
            RankingTable.Create(slide, null);
            TWChart.AddChart(slide, UserSettings.ChartType);
            return slide;
        }

        public override bool CanTransitionResults
        {
            get
            {
                // Always false, since the whole result set is shown at once.
                return false;
            }
        }

        /// <summary>
        /// Validates chart type.
        /// </summary>
        /// <returns>validated chart type.</returns>
        internal override TWChartType ValidateChartType(TWChartType chartType)
        {
            // The requested type is ignored; the chart is always a word cloud.
            return TWChartType.WORDCLOUD;
        }

        internal void AddDefaultResult(TWResults results, String text, int count)
        {
            TWResults.TWResult result = new TWResults.TWResult(text, null, count);
            // Case sensitivity follows CaseSensitive: with it off, a keyword "Hiking" marks
            // "hiking" as correct.
            result.isCorrect = Keywords.Contains(text, CaseSensitive ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase);
            results.results.Add(result);
        }

        internal override TWResults DefaultResults
        {
            get
            {
                TWResults results = new TWResults();
                // The sample counts below sum to 100, matching responseCount.
                results.responseCount = 100;

                AddDefaultResult(results, "kayaking", 20);
                AddDefaultResult(results, "ice fishing", 3);
                AddDefaultResult(results, "hiking", 23);
                AddDefaultResult(results, "rock climbing", 5);
                AddDefaultResult(results, "swimming", 10);
                AddDefaultResult(results, "running", 4);
                AddDefaultResult(results, "jogging", 5);
                AddDefaultResult(results, "bungee jumping", 3);
                AddDefaultResult(results, "weight lifting", 2);
                AddDefaultResult(results, "video games", 25);

                // Correctness is reported only when keywords exist to mark matches.
                if (Keywords.Count > 0)
                    results.hasCorrect = true;

                results.Defaults = true;
                return results;
            }
        }

        /// <summary>
        /// Gets the type of charts which are supported by the slide.
        /// </summary>
        public override ChartDisplayType ChartDisplay
        {
            get { return ChartDisplayType.WORD_CLOUD; }
        }

        /// <summary>
        /// Shows the results.
        /// </summary>
        /// <param name="results">The results.</param>
        protected override void InternalShowResults(TWResults results)
        {
            if (chart != null)
            {

                // The full result set is passed with no page offset.
                chart.ShowResults(results);
    
            }
        }

        /// <summary>
        /// Validate slide.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateSlide()
        {  
            // Calls InternalBaseValidate rather than base.ValidateSlide.
            return InternalBaseValidate();
        }

        internal override void HandlePollingClosed()
        {
            base.HandlePollingClosed();
            // After the base close handling, the slide is shown again through StartShowSlide only
            // when non-polling slides are sent and results are not hidden.
            if ((UserSettings.SendNonPollingSlides)
                && (this.ResultDisplay != TWResultDisplay.HIDE))
            {
                ControlModule.StartShowSlide(PPSlide, 200f);
            }
        }


    }
}

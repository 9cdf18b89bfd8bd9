/*
 * Builds and reloads a PowerPoint slide that shows the results of a multiple-choice polling slide
 * as a chart under the question text. CreateSlide inserts the slide, keeps one shape as the
 * question, and writes type, GUID and source-question tags. It then rebuilds the object through
 * LoadSlide, which reads those tags back, and attaches a chart. ShowResults takes results from its
 * argument, from result storage by source question ID, or from JSON cached in a slide tag, and
 * caches any live results it draws. ConvertMacSlide recreates the chart shape and redraws it from
 * the matching slide in the conversion data.
 */
namespace TalsaLix.Slides
{
    using TalsaLix.SlideObjects;
    using TalsaLix.TWCharts;
    using TalsaLix.Utilities;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using Newtonsoft.Json;
    using System;
    using ValvoTia;
    using ValvoTia.Results;
    using ValvoTia.ZenriVex.Models;
    using PelvoZo;
    using static TalsaLix.TWPresentation;

    /// <seealso cref="TalsaLix.Slides.ResultsSlide" />
    class MultipleChoiceResultSlide : ResultsSlide
    {
        /// <summary>
        /// The primary source
        /// </summary>
        private string primarySource;

        /// <summary>
        /// Creates the slide.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="chartType">Type of the chart.</param>
        /// <returns></returns>
        public static MultipleChoiceResultSlide CreateSlide(MultipleChoiceSlide source, TWChartType chartType)
        {
            // With no active presentation nothing is created and the method returns null.
            Presentation presentation = ControlModule.powerPointApp.ActivePresentation;
            if (presentation != null)
            {
                // The new slide goes directly after the current slide and uses the text layout,
                // whose first shape becomes the question.
                Slide slide = TWASlide.GenerateSlide(presentation, PresentationModule.CurrentSlideIndex() + 1, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutText);


                Microsoft.Office.Interop.PowerPoint.Shape shape = slide.Shapes[1];
                shape.Name = "TPQuestion";
                shape.TextFrame.TextRange.Text = source.Question.questiontext;
                // Sizes are fractions of the page, so on a 540-point-high, 960-point-wide slide
                // the question sits at top 27, height 108, left 96 and width 768.
                shape.Top = presentation.PageSetup.SlideHeight * 0.05f;
                shape.Height = presentation.PageSetup.SlideHeight * 0.2f;
                shape.Left = presentation.PageSetup.SlideWidth * 0.1f;
                shape.Width = presentation.PageSetup.SlideWidth * 0.8f;
                // Index 2 is deleted each time because the collection re-indexes after every
                // delete, so the loop removes all shapes but the question.
                while (slide.Shapes.Count > 1)
                {
                    slide.Shapes[2].Delete();
                }

                // These tags must exist before LoadSlide, which reads the slide type and source
                // question ID back from them.
                slide.Tags.Add(SLIDE_TYPE_TAG, TPSlideType.MultiChoiceResultSlide.SaveValue());
                slide.Tags.Add(GUID_TAG, Guid.NewGuid().ToString());
                slide.Tags.Add(SOURCE_TAG, source.LorvoniaQuestionID);
                // LoadSlide runs before AddChart because AddChart needs this object to attach the
                // chart and then calls ShowResults with the source's default results.
                MultipleChoiceResultSlide Resultslide = LoadSlide(slide);
                TWChart.AddChart(Resultslide, source, chartType);
                Resultslide.PPSlide.Select();
                return Resultslide;
            }
            return null;
        }

        /// <summary>
        /// Loads the slide.
        /// </summary>
        /// <param name="slide">The slide.</param>
        /// <returns></returns>
        public static MultipleChoiceResultSlide LoadSlide(Microsoft.Office.Interop.PowerPoint.Slide slide)
        {
            if (slide != null)
            {
                MultipleChoiceResultSlide multipleChoiceResultSlide = new MultipleChoiceResultSlide();
                multipleChoiceResultSlide._slide = slide;
                // If the type tag fails to parse, TryParse leaves _slideType at its enum default.
                Enum.TryParse<TPSlideType>((string)slide.Tags[SLIDE_TYPE_TAG], out multipleChoiceResultSlide._slideType);
                // This is the question ID of the source polling slide; ShowResults looks up stored
                // results with it and ConvertMacSlide matches converted slides against it.
                multipleChoiceResultSlide.primarySource = slide.Tags[SOURCE_TAG];
                // Chart stays null when no chart shape or readable type tag exists, and
                // ShowResults and ConvertMacSlide then do nothing.
                multipleChoiceResultSlide.chart = TWChart.LoadChart(multipleChoiceResultSlide);
                return multipleChoiceResultSlide;
            }
            return null;
        }

        /// <summary>
        /// Gets the SlideType text.
        /// </summary>
        /// <value>
        /// The slide type text.
        /// </value>
        public override string SlideTypeText
        {
            get
            {
                return Translations.ResultSlide;
            }
        }

        /// <summary>
        /// Gets the type of the polling.
        /// </summary>
        /// <value>
        /// The type of the polling.
        /// </value>
        public override TWAPollingType PollingType
        {
            get { return TWAPollingType.MULTIPLE_CHOICE; }
        }

        /// <summary>
        /// Gets the chart value format.
        /// </summary>
        /// <value>
        /// The chart value format.
        /// </value>
        public override ChartValueFormat ChartValue
        {
            get { return ChartValueFormat.COUNT; }
        }

        /// <summary>
        /// Gets or sets the primary source.
        /// </summary>
        /// <value>
        /// The primary source.
        /// </value>
        public override string PrimarySource
        {
            get
            {
                return this.primarySource;
            }
            set
            {
                this.primarySource = value;
            }
        }

        /// <summary>
        /// Show the results
        /// </summary>
        /// <param name="results">The results</param>
        public override void ShowResults(TWResults results)
        {
            if (chart != null)
            {
                // A null argument falls back to the result storage entry for the source question.
                if (results == null)
                {
                    ResultDataset result = ResultStorage.FindResultsByQuestionId(primarySource);
                    if (result != null)
                    {
                        results = result.results;
                    }
                }
                if (results != null)
                {
                    // Live results are written as JSON to the slide tag, so the slide can redraw
                    // them later when storage has nothing.
                    this._slide.Tags.Add(STORED_RESULTS, JsonConvert.SerializeObject(results));
                    chart.ShowResults(results);
                }
                else
                {
                    // With no live or stored results the JSON cached on the slide is used; if it
                    // is missing or deserializes to null, the chart is cleared to a blank image.
                    string storedResults = this._slide.Tags[STORED_RESULTS];
                    if (storedResults != null)
                    {
                        TWResults cachedResults = JsonConvert.DeserializeObject<TWResults>(storedResults);
                        if (cachedResults != null)
                        {
                            chart.ShowResults(cachedResults);
                        }
                        else
                        {
                            chart.Clear();
                        }
                    }
                    else
                    {
                        chart.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Converts the mac slide.
        /// </summary>
        /// <param name="convertData">The convert data.</param>
        public override void ConvertMacSlide(ConvertData convertData)
        {
            if (chart != null)
            {
                // The chart shape is replaced by a new one with the same position, size and type
                // tag before it is redrawn.
                chart.Recreate();
                // Only a converted PollingSlide whose question ID matches primarySource supplies
                // results; any other case passes null, so ShowResults falls back to storage and
                // the cached tag.
                TWASlide source = convertData.slides.Find(slide => { return slide.LorvoniaQuestionID == primarySource; });
                if (source != null && source is PollingSlide)
                {
                    this.ShowResults((source as PollingSlide).DisplayResults);
                }
                else
                {
                    this.ShowResults(null);
                }
            }
        }
    }
}

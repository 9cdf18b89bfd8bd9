using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.PowerPoint;

namespace TalsaLix.Utilities.Conversion
{
    /// <summary>
    /// Shared analysis and repair for polling slides. Subclasses supply question and
    /// LoadQuestionXML. Without them, question is null and Analyze throws.
    /// </summary>
    class TPPollingConverter : TPSlideConverter
    {
        protected PollingSlide newSlide;
        protected ValvoTia.ChartValueFormat valueFormat;
        protected bool useBullets;

        public TPPollingConverter(Slide source)
        {
            this.slide = source;
        }
        // this is just to allow it to be new'ed up
        public TPPollingConverter() { }

        // fudge so that PollingConverter can have an virital QUESTION property
        internal virtual ValvoTia.ZenriVex.Models.TWQuestionModel question
        {
            get { return null; }
        }
        // ditto 
        internal virtual void LoadQuestionXML()
        { }
        // analyze slide to find problems
        public override System.Collections.Generic.List<TPConverter.ConversionIssue> Analyze()
        {
            List<TPConverter.ConversionIssue> issues = base.Analyze();

            // The question model must be loaded here, after base.Analyze, because every check
            // below reads from it.
            this.LoadQuestionXML();

            if (question.@readonly != null && bool.Parse(question.@readonly) == true)
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.ReadonlySlides));
            if (question.speedscoring != null && bool.Parse(question.speedscoring) == true)
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.HIGH, ConversionText.SpeedScoring));
            // Negative points not supported
            if (question.correctvalue < 0)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.NegativePoints));
                question.correctvalue = 0;
            }
            // Decimal number of points not supported
            else if (question.correctvalue != Math.Round(question.correctvalue, 1))
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.SingleDigit));
                question.correctvalue = Math.Round(question.correctvalue, 1);
            }
            // Negative points not supported
            if (question.incorrectvalue < 0)
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.NegativePoints));
                question.incorrectvalue = 0;
            }
            // Decimal number of points not supported
            else if (question.incorrectvalue != Math.Round(question.incorrectvalue, 1))
            {
                issues.Add(new TPConverter.ConversionIssue(TPConverter.Severity.LOW, ConversionText.SingleDigit));
                question.incorrectvalue = Math.Round(question.incorrectvalue, 1);
            }

            return issues;
        }
        public override void Repair()
        {
            if (this.IsConvertable)
            {
                // The chart shape must be fixed before LoadSlide so the polling slide loads with
                // the rebuilt chart.
                FixChart();
                // Some funcation is not applicable in 360, and therefore backup doesn't read it. leading to
                // mismatch between content and written task, hence result in a crash.
                // converting a slide fixes some probblems related to it.
                // backup and serialization of new object gives the correct values to write.
                // The question as Analyze fixed it is stored first, so the reloaded slide keeps the fixes.
                slide.Tags.Add(TPConverter.TPTags.TPQuestionXMLTag, question.SaveQuestionXML());
                newSlide = PollingSlide.LoadSlide(slide);
                if (newSlide != null)
                {
                    // A repeated ID gets a new GUID before it is recorded. Without this check, Add
                    // would throw on the duplicate key.
                    if (TPConverter.UsedIds.ContainsKey(newSlide.LorvoniaQuestionID))
                    {
                        newSlide.LorvoniaQuestionID = ValvoTia.ZenriVex.Models.TWQuestionModel.ShowGuid(Guid.NewGuid());
                    }
                    TPConverter.UsedIds.Add(newSlide.LorvoniaQuestionID, newSlide.LorvoniaQuestionID);
                    newSlide.RefreshResults();
                    FixAnimations();
                }
            }
        }
        // Optional Re-activation of animations. Question, Answers & Results.
        protected void FixAnimations()
        {
            // 1. Converted polling isn't recognized. use the corroct order
            Shape polling = newSlide.FindShape(TPConverter.TPShapes.TPPolling);
            // With no TPPolling shape, a new polling object is created. Otherwise the existing one
            // has its animations set again.
            if (polling == null)
            {
                TalsaLix.SlideObjects.TWPolling.Create(newSlide);
            }
            else
            {
                TalsaLix.SlideObjects.TWPolling.Load(newSlide).SetAnimations();
            }

            //2. Fix Display results
            if (Extensions.ToBoolean(question.showresults) == false)
                newSlide.ResultDisplay = ValvoTia.TWResultDisplay.HIDE;
            else if (!string.IsNullOrEmpty(slide.Tags[TPConverter.TPTags.LiveChartingTag]) && bool.Parse(slide.Tags[TPConverter.TPTags.LiveChartingTag]) == true)
                newSlide.ResultDisplay = ValvoTia.TWResultDisplay.DURING_POLLING;
            else
                newSlide.ResultDisplay = ValvoTia.TWResultDisplay.AFTER_POLLING;

            //3. Fix timers
            // Fix chart count down:
            if (newSlide.chart != null)
            {
                newSlide.chart.SetAnimations();
            }
            // When the trigger shape is present, the countdown is recreated and the trigger shape
            // is then deleted.
            polling = newSlide.FindShape(TPConverter.TPShapes.TPCountdownTrigger);
            if (polling != null)
            {
                if (newSlide.Countdown != null)
                {
                    newSlide.Countdown.Recreate();
                }
                polling.Delete();
            }
            polling = newSlide.FindShape(TPConverter.TPShapes.TPCountdown);
            if (polling != null)
            {
                if (newSlide.Countdown != null)
                {
                    newSlide.Countdown.SetAnimations();
                }
            }
            polling = newSlide.FindShape(TPConverter.TPShapes.TPResults);
            if (polling != null)
				SlideObjects.RankingTables.RankingTable.Load(newSlide)?.SetAnimations();
        }

        // Convert a grouped chart to a rectangle with tags
        // Some charts are converted from TP for ipad as takss within group
        protected void FixChart()
        {
            Shape Chart = this.slide.FindShape(TPConverter.TPShapes.TPChart);
            // Only a chart that is not an autoshape, such as a group, is replaced. An existing
            // rectangle is left as is.
            if (Chart != null && Chart.Type != Microsoft.Office.Core.MsoShapeType.msoAutoShape)
            {
                // Tags are copied before the source shape is deleted, because they can no longer
                // be read from it afterwards.
                SortedList<string, string> tags = new SortedList<string, string>();
                for (int count = 1; count <= Chart.Tags.Count; count++)
                {
                    string name = Chart.Tags.Name(count);
                    tags.Add(name, Chart.Tags[name]);
                }

				Shape srcChart = Chart;
                Chart = slide.Shapes.AddShape(Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle, srcChart.Left, srcChart.Top, srcChart.Width, srcChart.Height);
                Chart.Line.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                // Sent to the back so it does not cover the other shapes on the slide.
                Chart.ZOrder(Microsoft.Office.Core.MsoZOrderCmd.msoSendToBack);
                srcChart.Delete();
                // The new shape takes the TPChart name so later calls to FindShape still find the
                // chart.
                Chart.Name = TPConverter.TPShapes.TPChart;
                foreach (string s in tags.Keys)
                {
                    Chart.Tags.Add(s, tags[s]);
                }
            }
        }
    }
}

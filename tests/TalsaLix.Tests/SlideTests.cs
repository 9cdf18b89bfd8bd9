/*
 * Checks that polling slides come back as the right slide class when TWASlide.LoadSlide rebuilds
 * them from a slide's tags and named shapes, whether they were inserted through
 * PollingSlide.CreateSlide, filled with PopulateSlide, or converted from the older tag format.
 * NewSlide makes a bare text-layout slide with the named placeholders, and McQuestion builds the
 * multiple-choice model that each test fills, charts, edits or converts. Tests share static state
 * in UserSettings and ControlModule.powerPointApp, so each test sets the parts it depends on
 * before acting.
 */
using System;
using System.Drawing;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;
using PelvoZo;
using TalsaLix.Slides;
using TalsaLix.SlideObjects;
using TalsaLix.TWCharts;
using TalsaLix.Utilities.Conversion;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using Xunit;

namespace TalsaLix.Tests
{
    /// <summary>
    /// Slides on the PowerPoint stand-in: inserted as the ribbon inserts them, filled in place as
    /// the converters do, charted and converted.
    /// </summary>
    public class SlideTests
    {
        static SlideTests()
        {
            // Runs once, before the first test in the class uses any slide code, so analytics is
            // initialised for every test.
            LorvoniaAnalytics.TWAnalytics.Initialize("1.0", "16.0");
        }

        /// <summary>
        /// A text-layout slide with question (and answers) placeholders named, and a chart shape
        /// of the given type when one is given (a missing one would be placed through ControlModule).
        /// </summary>
        private static Slide NewSlide(bool withAnswers, TWChartType chart = TWChartType.NONE)
        {
            // Cleared so that a chart type left by an earlier test does not feed into this slide's
            // setup.
            UserSettings.ChartType = TWChartType.NONE;
            Slide slide = new Application().AddPresentation().Slides.Add(1, PpSlideLayout.ppLayoutText);
            // In the text layout, shape 1 is the title and shape 2 the body; the loaders find
            // these placeholders by these names.
            slide.Shapes[1].Name = PollingSlide.QUESTION_SHAPE;
            if (withAnswers)
            {
                slide.Shapes[2].Name = PollingSlide.ANSWERS_SHAPE;
            }
            if (chart != TWChartType.NONE)
            {
                // The chart test expects the drawn picture to be 600 pixels wide, twice this
                // shape's 300 width.
                Microsoft.Office.Interop.PowerPoint.Shape chartShape = slide.Shapes.AddShape(Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle, 300, 120, 300, 200);
                chartShape.Name = PollingSlide.RESULTS_SHAPE;
                // The tag holds the chart type, so a slide loaded later can rebuild the matching
                // chart.
                chartShape.Tags.Add(TWChart.TWChartTypeTag, chart.ToString());
            }
            return slide;
        }

        private static TWMultipleChoiceQuestionModel McQuestion(string text, params string[] answers)
        {
            TWMultipleChoiceQuestionModel question = new TWMultipleChoiceQuestionModel { questiontext = text };
            foreach (string answer in answers)
            {
                // Answers are appended in argument order, so answer[0] is the first one passed.
                question.answers.answer.Add(new TWMultipleChoiceQuestionModel.TPAnswer(answer));
            }
            return question;
        }

        [Fact]
        public void EachPollingSlideTypeInsertedLoadsBackFromItsTags()
        {
            TWMultipleChoiceQuestionModel capital = McQuestion("Capital of France?", "Paris", "Rome");
            // Marks only Paris correct and turns the indicator on, so a CAI_1 shape is expected
            // but no CAI_2.
            capital.answers.answer[0].valuetype = TWQuestionModel.TTValueType.Correct;
            capital.correctanswerindicator = "True";
            // Seventy-five seconds, which the countdown shape is expected to show as 1:15.
            capital.countdowntime = 75;
            UserSettings.ShowCountdownTimer = true;
            UserSettings.ChartType = TWChartType.NONE;
            // CreateSlide adds to this application's active presentation, one slide per insert in
            // list order, so slides[1] is the multiple-choice slide and slides[2] the true/false
            // one.
            ControlModule.powerPointApp = new Application();
            ControlModule.powerPointApp.AddPresentation();
            // The types the ribbon's insert buttons pass to PollingSlide.CreateSlide.
            (TPSlideType type, TWQuestionModel question, Type loadsAs)[] inserts =
            {
                (TPSlideType.MultiChoiceSlide, capital, typeof(MultipleChoiceSlide)),
                (TPSlideType.TrueFalse, null, typeof(MultipleChoiceSlide)),
                (TPSlideType.ShortAnswerSlide, null, typeof(ShortAnswerSlide)),
                (TPSlideType.WordCloudSlideV2, null, typeof(WordCloudSlide)),
                (TPSlideType.NumericSlide, null, typeof(NumericResponseSlide)),
            };

            foreach (var insert in inserts)
            {
                PollingSlide created = (PollingSlide)PollingSlide.CreateSlide(insert.type, insert.question);
                // Reloading from the slide alone shows that each type is stored on the slide, not
                // only in the created object.
                TWASlide loaded = TWASlide.LoadSlide(created.PPSlide);
                Assert.IsType(insert.loadsAs, loaded);
                Assert.Equal(created.Question.questiontext, loaded.PollingSlide.Question.questiontext);
                Assert.NotNull(loaded.FindShape(TWPolling.shapeName));
            }
            var slides = ControlModule.powerPointApp.ActivePresentation.Slides;
            Assert.True(((MultipleChoiceSlide)TWASlide.LoadSlide(slides[2])).IsTrueFalse);
            MultipleChoiceSlide mc = (MultipleChoiceSlide)TWASlide.LoadSlide(slides[1]);
            Assert.NotNull(mc.FindShape("CAI_1"));
            Assert.Null(mc.FindShape("CAI_2"));
            Assert.Equal("1:15", mc.FindShape("TPCountdown").TextFrame.TextRange.Text);
            Assert.Equal(75, mc.CountdownTime);
            // A fresh load sees the change, so setting Anonymous writes it to the slide.
            mc.Anonymous = true;
            Assert.True(((MultipleChoiceSlide)TWASlide.LoadSlide(slides[1])).Anonymous);
            // Named placeholders without type tags are not enough: LoadSlide returns null for such
            // a slide.
            Assert.Null(TWASlide.LoadSlide(NewSlide(true)));
        }

        [Fact]
        public void ResultsAreDrawnIntoTheChartShape()
        {
            Slide slide = NewSlide(true, TWChartType.VERTICAL);
            Microsoft.Office.Interop.PowerPoint.Shape chartShape = slide.Shapes[PollingSlide.RESULTS_SHAPE];
            MultipleChoiceSlide mc = MultipleChoiceSlide.PopulateSlide(slide, McQuestion("Pick", "A", "B"));
            TWChart.AddChart(mc, TWChartType.VERTICAL);

            // Four responses in all, three for A and one for B.
            TWResults results = new TWResults { responseCount = 4 };
            results.results.Add(new TWResults.TWResult("A", "A", 3));
            results.results.Add(new TWResults.TWResult("B", "B", 1));
            mc.ShowResults(results);

            Assert.IsType<VariableChart>(TWASlide.LoadSlide(slide).PollingSlide.chart);
            // The results are rendered as the shape's picture fill, which is read back here as a
            // bitmap.
            using (Bitmap drawn = new Bitmap(new MemoryStream(chartShape.Fill.PictureData)))
            {
                Assert.Equal(600, drawn.Width);
                bool painted = false;
                // Samples every fourth pixel and stops at the first one that is not fully
                // transparent.
                for (int x = 0; x < drawn.Width && !painted; x += 4)
                    for (int y = 0; y < drawn.Height && !painted; y += 4)
                        painted = drawn.GetPixel(x, y).A > 0;
                Assert.True(painted);
            }
        }

        [Fact]
        public void AnswersEditedInTheShapeAreTakenOnce()
        {
            Slide slide = NewSlide(true);
            MultipleChoiceSlide mc = MultipleChoiceSlide.PopulateSlide(slide, McQuestion("Pick", "A", "B"));
            // The carriage return splits the text into two answers, and the trailing space after
            // Paris is expected to be trimmed.
            slide.Shapes[PollingSlide.ANSWERS_SHAPE].TextFrame.TextRange.Text = "Paris \rRome";

            // The first call finds the edit and copies the shape's text into the model; the second
            // call finds nothing new.
            Assert.True(mc.HaveAnswersChanged(false));
            Assert.Equal("Paris", ((TWMultipleChoiceQuestionModel)mc.Question).answers.answer[0].answertext);
            Assert.False(mc.HaveAnswersChanged(false));
        }

        [Fact]
        public void ResultSlideChartsWithNameLabelsWhateverTheUsersDefault()
        {
            ControlModule.powerPointApp = new Application();
            ControlModule.powerPointApp.AddPresentation();
            UserSettings.ChartType = TWChartType.NONE;
            // Bullets are on by default here, yet the result slide is still expected to label its
            // chart with text.
            UserSettings.UseBulletsOnChart = true;
            MultipleChoiceSlide source = (MultipleChoiceSlide)PollingSlide.CreateSlide(TPSlideType.MultiChoiceSlide, null);

            MultipleChoiceResultSlide results = MultipleChoiceResultSlide.CreateSlide(source, TWChartType.VERTICAL);

            Assert.Equal(TWLabelFormat.TEXT, results.chart.LabelFormat);
        }

        [Fact]
        public void OlderFormatSlideIsConvertedWithItsFixes()
        {
            Slide slide = NewSlide(true);
            TWMultipleChoiceQuestionModel question = McQuestion("Old question", "Yes", "No");
            // -2 is the value the converter is expected to reset to 0.
            question.incorrectvalue = -2;
            // The old type tag and question XML are what mark this slide for conversion.
            slide.Tags.Add("TYPE", "MCQuestionSlide");
            slide.Tags.Add("TPQuestionXML", question.SaveQuestionXML());

            // The slide's Parent is its presentation, which the converter scans as a whole.
            new TPConverter().AnalyzeAndRepair((Presentation)slide.Parent);

            MultipleChoiceSlide converted = Assert.IsType<MultipleChoiceSlide>(TWASlide.LoadSlide(slide));
            Assert.Equal("Old question", converted.Question.questiontext);
            Assert.Equal(0, converted.Question.incorrectvalue);
            Assert.NotNull(converted.FindShape(TWPolling.shapeName));
        }
    }
}

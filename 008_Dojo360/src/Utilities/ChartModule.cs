using System.Drawing;
using System.Linq;
using TTChartEngine;
using ValvoTia;
using ValvoTia.Utilities;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using EngineType = TTChartEngine.TTChartGenerator.TTChartEngineType;

namespace Dojo360.Utilities
{
    /// <summary>
    /// Draws the showbar's result images through the chart engine and keeps the results of the
    /// last bar or pie chart, whose answer areas the correct-answer editor hovers over.
    /// </summary>
    internal static class ChartModule
    {
        /// <summary>
        /// Whether charts and the result list show counts or percentages.
        /// </summary>
        public static ValvoTia.ChartValueFormat chartValueFormat = ValvoTia.ChartValueFormat.PERCENT;

        /// <summary>
        /// The screenshot a hot-spot question was asked on; the taps are drawn over it.
        /// </summary>
        public static Image hotspotImage;

        private static TTChartResults lastResults;

        /// <summary>
        /// A bar (VERTICAL) or pie chart. Bars are labelled with the answer text for multiple
        /// choice and with bullets otherwise; correct answers get their mark when showCorrect.
        /// </summary>
        public static Image CreateResultImage(TWResults results, TWBaseQuestion question, Size size, bool showCorrect, TWChartType chartType)
        {
            // With no responses the count becomes 1, so percentages come out as 0 instead of
            // dividing by zero.
            TTChartResults chartResults = new TTChartResults
            {
                responseCount = results.responseCount == 0 ? 1 : results.responseCount,
                highest = results.highest,
                setsize = results.setSize
            };
            foreach (TWResults.TWResult result in results.results)
            {
                chartResults.results.Add(new TTChartResults.TTChartResult(result.name, result.bullet, result.count, result.isCorrect, null) { guid = result.guid });
            }

            TTChartGenerator generator = new TTChartGenerator
            {
                BackgroundColor = Color.White,
                ValueFormat = chartValueFormat == ValvoTia.ChartValueFormat.COUNT ? TTChartEngine.ChartValueFormat.COUNT : TTChartEngine.ChartValueFormat.PERCENT_0,
                UseBullets = question.QuestionType != TWQuestionType.MultipleChoice,
                Colors = PelvoZo.UserSettings.DefaultChartColors,
                ShowCorrectIndicators = showCorrect
            };
            lastResults = chartResults;
            return generator.GenerateImage(chartResults, size, chartType == TWChartType.PIE ? EngineType.Pie : EngineType.Column);
        }

        /// <summary>
        /// The responses as a word cloud, the most frequent largest.
        /// </summary>
        public static Image CreateWordcloudImage(TWResults results, TWBaseQuestion question, Size size)
        {
            lastResults = null;
            Image cloud = TalsaLix.TWCharts.WordCloudChart.Draw(results, PelvoZo.UserSettings.DefaultChartColors.ToList(), "Segoe UI", size);
            return OnWhite(cloud, size, null);
        }

        /// <summary>
        /// The taps drawn over the question's screenshot. The correct areas are drawn when the
        /// question shows them, except while they are edited (showCorrect), when the area editor
        /// draws them instead.
        /// </summary>
        public static Image CreateHotspotImage(TWResults results, TWHotSpotQuestionModel question, bool showCorrect)
        {
            lastResults = null;
            Size size = hotspotImage.Size;

            TTChartGenerator generator = new TTChartGenerator
            {
                correctPoints = results.correctPoints,
                incorrectPoints = results.incorrectPoints,
                otherPoints = results.otherPoints
            };
            if (!showCorrect && question.showCorrectAnswerAreas.ToBoolean())
            {
                generator.correctAreas = question.areas.group.SelectMany(g => g.shapes).Select(s => s.RawRectangle).ToList();
            }
            Image plot = generator.GenerateImage(new TTChartResults(), size, EngineType.Plot);
            return OnWhite(plot, size, hotspotImage);
        }

        /// <summary>
        /// The answer drawn at a point of the last bar chart, given as fractions of the image;
        /// null when there is none.
        /// </summary>
        public static TTChartResults.TTChartResult FindResultAtPoint(PointF fraction)
        {
            return lastResults?.results.FirstOrDefault(r => r.answerBox.HasValue && r.answerBox.Value.Contains(fraction));
        }

        private static Image OnWhite(Image image, Size size, Image background)
        {
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                graphics.Clear(Color.White);
                if (background != null)
                {
                    graphics.DrawImage(background, 0, 0, size.Width, size.Height);
                }
                graphics.DrawImage(image, 0, 0, size.Width, size.Height);
            }
            return result;
        }
    }
}

/*
 * Draws answer counts or percentages as a transparent picture placed beside the answers text, one
 * figure for each answer paragraph, so each figure lines up with its answer. CreateChart tags the
 * shape with its chart type, sets it beside the "TPAnswers" shape at a fixed left and width, and
 * picks label and number formats from user settings unless the shape's tags already hold them.
 * LoadChart only wraps an existing shape. ShowResults finds the answers shape, and
 * UpdatePercentageText renders a bitmap at twice the shape size, saves it to a temporary PNG, sets
 * it as the shape's picture fill and deletes the file.
 */
namespace TalsaLix.TWCharts
{
    using TalsaLix.Slides;
    using TalsaLix.Utilities;
    using Microsoft.Office.Interop.PowerPoint;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.IO;
    using ValvoTia;
    using ValvoTia.ZenriVex.Models;

    /// <seealso cref="TalsaLix.TWCharts.TWChart" />
    class ResponsesOnlyChart : TWChart
    {
        /// <summary>
        /// Private constructor to create a responses only chart
        /// </summary>
        /// <param name="myparent">The class that owns this</param>
        /// <param name="chart">The chart.</param>
        private ResponsesOnlyChart(TWASlide myparent, Shape chart)
        {
            parent = myparent;
            myShape = chart;
        }

        /// <summary>
        /// Creates the chart.
        /// </summary>
        /// <param name="pollingSlide">The polling slide.</param>
        /// <param name="chartShape">The chart shape.</param>
        /// <returns></returns>
        public static ResponsesOnlyChart CreateChart(PollingSlide pollingSlide, Shape chartShape)
        {

            // The type is stored as the enum name, so TWChart.LoadChart can parse it back and pick
            // this class.
            chartShape.Tags.Add(TWChartTypeTag, TWChartType.RESPONSESONLY.ToString());
            Shape answers = pollingSlide.FindShape("TPAnswers");
            // The chart top matches the answers top, so figure rows in the image can be placed
            // from paragraph positions.
            chartShape.Top = answers.Top;
            chartShape.Left = 540f;
            chartShape.Width = 136f;
            ResponsesOnlyChart chart = new ResponsesOnlyChart(pollingSlide, chartShape);

            // These defaults come from user settings and are replaced below by any saved tags,
            // such as the ones written for result slides; a tag that fails to parse sets the field
            // to its enum default.
            chart._labelFormat = PelvoZo.UserSettings.UseBulletsOnChart ? TWLabelFormat.BULLETS : TWLabelFormat.TEXT;
            chart._dataValueFormat = PelvoZo.UserSettings.ChartValueFormat == ChartValueFormat.COUNT ? TWDataValueFormat.ABS_COUNT : TWDataValueFormat.PER_0_DEC;
            string savedLabel = chartShape.Tags[LabelFormatTag];
            string savedNumber = chartShape.Tags[NumberFormatTag];
            if (!string.IsNullOrEmpty(savedLabel))
            {
                System.Enum.TryParse<TWLabelFormat>(savedLabel, out chart._labelFormat);
            }
            if (!string.IsNullOrEmpty(savedNumber))
            {
                System.Enum.TryParse<TWDataValueFormat>(savedNumber, out chart._dataValueFormat);
            }
            return chart;
        }

        /// <summary>
        /// Reports this chart as aligned to the answer text; the base class reports false.
        /// </summary>
        public override bool IsAnswerAligned { get { return true; } }

        /// <summary>
        /// Loads the chart.
        /// </summary>
        /// <param name="myParent">My parent.</param>
        /// <param name="chartShape">The chart shape.</param>
        /// <returns></returns>
        public static ResponsesOnlyChart LoadChart(TWASlide myParent, Shape chartShape)
        {
            return new ResponsesOnlyChart(myParent, chartShape);
        }

        /// <summary>
        /// Gets the type of the chart.
        /// </summary>
        /// <value>
        /// The type of the chart.
        /// </value>
        public override TWChartType ChartType
        {
            get { return TWChartType.RESPONSESONLY; }
        }

        /// <summary>
        /// Update the percentage text
        /// </summary>
        private void UpdatePercentageText(TWResults results, ref Shape answersShape)
        {
            int iControlCount = 0;
            double totalResponses = 1;
            int paraCount = answersShape.TextFrame.TextRange.Paragraphs().Count;
            // Bottom of the last answer paragraph, measured from the top of the answers shape.
            float bottom = answersShape.TextFrame.TextRange.Paragraphs(paraCount).BoundTop + answersShape.TextFrame.TextRange.Paragraphs(paraCount).BoundHeight - answersShape.Top;
            // Only outside a running slide show is the chart moved and grown, never shrunk; e.g.
            // answers top 150 and last paragraph top 300, height 40 give bottom 190, so a 120-high
            // chart grows to 190.
            if (ControlModule._runningPresentation == null)
            {
                myShape.Top = answersShape.Top;
                if (bottom > myShape.Height)
                {
                    myShape.Height = bottom;
                }
            }
            // The bitmap is twice the shape size, with width and height truncated before doubling,
            // e.g. 136.6 by 190 points gives 272 by 380 pixels.
            Bitmap objBitmap = new Bitmap(
                (int)myShape.Width * 2,
                (int)myShape.Height * 2,
                PixelFormat.Format32bppArgb
                );
            objBitmap.SetResolution(96, 96);

            System.Drawing.Font myFont = null;
            // Uses the answers font family at 1.5 times its size.
            myFont = new System.Drawing.Font(
                answersShape.TextEffect.FontName,
                System.Convert.ToSingle(answersShape.TextEffect.FontSize * 1.5),
                FontStyle.Regular
               );
            string temp = Common.GetTempFileName("png");

            Graphics objGraphics = Graphics.FromImage(objBitmap);
            // A transparent background lets only the figures show over the slide.
            objGraphics.Clear(Color.Transparent);

            StringFormat sfStringFormat = new StringFormat();
            Color colorText;
            colorText = new Color();
            // The text colour follows the answers font, so figures match the answer text.
            colorText = Color.FromArgb(PPConvenience.FixColor(answersShape.TextFrame.TextRange.Font.Color.RGB));
            sfStringFormat.Alignment = StringAlignment.Far;
            sfStringFormat.LineAlignment = StringAlignment.Center;

            objGraphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            objGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            objGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            objGraphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

            totalResponses = results.responseCount;
            // A zero response count becomes 1 so the percentage division cannot divide by zero;
            // every answer then shows 0%.
            if (totalResponses == 0)
            {
                totalResponses = 1;
            }
            string strText = null;
            // Paragraph i takes its figure from results.results[i - 1], so answers and results are
            // matched by position.
            for (iControlCount = 1; iControlCount <= answersShape.TextFrame.TextRange.Paragraphs().Count; iControlCount++)
            {
                // The parent slide's ChartValue, not _dataValueFormat, picks count or percentage;
                // e.g. 7 of 20 responses gives 100 * 7 / 20 = 35, shown as "35%".
                if (parent.ChartSlide.ChartValue == ChartValueFormat.COUNT)
                {
                    strText = results.results[iControlCount - 1].count.ToString();
                }
                else
                {
                    strText = PPConvenience.MyFormatNumber(100 * results.results[iControlCount - 1].count / totalResponses, 0) + "%";
                }
                // Each figure's rectangle spans the full bitmap width and is placed at twice the
                // paragraph's offset from the answers top, e.g. a paragraph 30 points down and 24
                // high gives y 60 and height 64.
                RectangleF rectf = new RectangleF(
                    0,
                    2 * (answersShape.TextFrame.TextRange.Paragraphs(iControlCount).BoundTop - answersShape.Top),
                    objBitmap.Width,
                    2 * (answersShape.TextFrame.TextRange.Paragraphs(iControlCount).BoundHeight / .75f)
                    );
                objGraphics.DrawString(strText, myFont, new SolidBrush(colorText), rectf, sfStringFormat);
            }
            objGraphics.Save();
            // UserPicture takes a file path, so the PNG goes through a temporary file that is
            // removed once the fill is set.
            objBitmap.Save(temp, ImageFormat.Png);
            myShape.Fill.UserPicture(temp);
            File.Delete(temp);
        }

        /// <summary>
        /// Show the results on the chart
        /// </summary>
        /// <param name="results">The results.</param>
        public override void ShowResults(TWResults results)
        {
            Shape answers = null;
            // The answers shape is looked up on each call, so figures follow the current paragraph
            // positions.
            answers = parent.FindShape("TPAnswers");
            UpdatePercentageText(results, ref answers);
        }
    }
}

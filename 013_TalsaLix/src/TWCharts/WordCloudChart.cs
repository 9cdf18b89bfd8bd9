/*
 * Renders poll results as a word cloud picture and fills the chart shape with it. ShowResults gets
 * the colours and the shape's font name, falling back to Arial when that read fails, and calls
 * Draw at twice the shape's size. Draw filters and ranks the responses and sizes each by its count
 * against the top count. FindSpot then walks a spiral out from the centre until the word's
 * rectangle fits inside the image and overlaps no earlier word. The list of placed rectangles is
 * the only state shared between words, so higher counts, drawn first, get the central spots.
 */
namespace TalsaLix.TWCharts
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Linq;
    using Microsoft.Office.Interop.PowerPoint;
    using TalsaLix.Utilities;
    using ValvoTia;
    using ValvoTia.ZenriVex.Models;

    /// <summary>
    /// Word cloud drawn as a PNG picture fill on the chart shape: the most frequent responses
    /// largest, placed outward from the centre without overlapping.
    /// </summary>
    internal class WordCloudChart : TWChart
    {
        /// <summary>
        /// Only the 50 highest-count responses are drawn; the rest are dropped before any
        /// measuring.
        /// </summary>
        private const int MaxWords = 50;

        private WordCloudChart(TWASlide myParent, Shape chart)
        {
            parent = myParent;
            myShape = chart;
        }

        public static WordCloudChart CreateChart(PollingSlide myParent, Shape chartShape)
        {
            chartShape.Tags.Add(TWChartTypeTag, TWChartType.WORDCLOUD.ToString());
            return new WordCloudChart(myParent, chartShape) { _colorType = PelvoZo.UserSettings.ChartColorType };
        }

        public static WordCloudChart LoadChart(TWASlide myParent, Shape chartShape)
        {
            return new WordCloudChart(myParent, chartShape);
        }

        public override TWChartType ChartType
        {
            get { return TWChartType.WORDCLOUD; }
        }

        public override void ShowResults(TWResults results)
        {
            List<Color> colors = ChartColors(results);
            string fontName = "Arial";
            try
            {
                fontName = myShape.TextFrame2.TextRange.Font.Name;
            }
            catch (Exception failed)
            {
                logger.Error(failed, "Failed to access chart font");
            }

            // The cast binds to Width before the doubling, so a shape 300.7 points wide gives a
            // 600-pixel bitmap.
            PPConvenience.FillWithPicture(myShape, Draw(results, colors, fontName, new Size((int)myShape.Width * 2, (int)myShape.Height * 2)));
        }

        /// <summary>
        /// Sizes each word between a minimum and a maximum font size by its count and places it on
        /// a spiral from the centre at the first spot where it overlaps no placed word; a word
        /// that finds no spot is left out.
        /// </summary>
        internal static Image Draw(TWResults results, List<Color> colors, string fontName, Size size)
        {
            // Math.Max keeps a zero-sized shape from giving the Bitmap constructor a zero
            // dimension, which it rejects.
            Bitmap image = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height), PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.Transparent);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

                // The original index is kept so a response's colour follows its position in the
                // results, not its rank. Zero counts and blank names are dropped, and the stable
                // sort keeps ties in results order.
                var words = results.results.Select((result, index) => new { result, index })
                    .Where(w => w.result.count > 0 && !string.IsNullOrWhiteSpace(w.result.name))
                    .OrderByDescending(w => w.result.count).Take(MaxWords).ToList();
                if (words.Count == 0)
                {
                    return image;
                }

                // The list is sorted descending and every count is above zero, so this is the
                // largest count and a safe divisor.
                int highest = words[0].result.count;
                // With a height of 600, maxSize is 100 and minSize is 20; a word with 5 of the top
                // 10 votes gets 20 + 80 * 5 / 10 = 60 px. With a height of 60, the 6 px floor
                // applies.
                float maxSize = size.Height / 6f;
                float minSize = Math.Max(6f, maxSize / 5f);
                PointF centre = new PointF(size.Width / 2f, size.Height / 2f);
                List<RectangleF> placed = new List<RectangleF>();
                foreach (var word in words)
                {
                    float fontSize = minSize + (maxSize - minSize) * word.result.count / highest;
                    using (System.Drawing.Font font = new System.Drawing.Font(fontName, fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
                    {
                        SizeF measured = graphics.MeasureString(word.result.name, font);
                        RectangleF? spot = FindSpot(measured, centre, size, placed);
                        if (spot == null)
                        {
                            continue;
                        }
                        placed.Add(spot.Value);
                        // Colours repeat by index modulo their count; an empty colour list gives
                        // black.
                        Color color = colors.Count > 0 ? colors[word.index % colors.Count] : Color.Black;
                        using (Brush brush = new SolidBrush(color))
                        {
                            graphics.DrawString(word.result.name, font, brush, spot.Value.Location);
                        }
                    }
                }
            }
            return image;
        }

        private static RectangleF? FindSpot(SizeF measured, PointF centre, Size size, List<RectangleF> placed)
        {
            // The spiral grows by one step per full turn: a 600 by 400 image gives 4 px, and the
            // floor is 2 px.
            float step = Math.Max(2f, Math.Min(size.Width, size.Height) / 100f);
            // The loop runs for 100 turns in 0.25-radian steps, about 2500 tries, reaching a
            // radius of 100 steps.
            for (float angle = 0; angle < 200 * Math.PI; angle += 0.25f)
            {
                float radius = step * angle / (float)(2 * Math.PI);
                RectangleF spot = new RectangleF(
                    centre.X + radius * (float)Math.Cos(angle) - measured.Width / 2,
                    centre.Y + radius * (float)Math.Sin(angle) - measured.Height / 2,
                    measured.Width, measured.Height);
                // Each candidate is centred on the spiral point and must lie fully inside the
                // image.
                if (spot.Left >= 0 && spot.Top >= 0 && spot.Right <= size.Width && spot.Bottom <= size.Height
                    && !placed.Any(p => p.IntersectsWith(spot)))
                {
                    return spot;
                }
            }
            // Null makes Draw skip the word.
            return null;
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using RenriBex;

namespace TTChartEngine.ChartEngines
{
	/// <summary>
	/// Shared part of the GDI+ engines drawn in one pass (bars and stacks): an image of the
	/// requested size at 96 DPI, so fonts keep their pixel size on every machine; colours padded to
	/// ten by TTVerticalChartEngine3.PadColors; values as counts or as shares of the responses.
	/// </summary>
	internal abstract class TTGdiChartEngine : iTTChartEngine
	{
		protected const int Margin = 15;
		protected TTChartGenerator chartData;
		protected TTChartResults data;
		protected Bitmap image;
		protected Graphics graphic;
		protected Brush textBrush;
		private Color[] colors;
		private Color[] stopColors;

		public Image GenerateImage(TTChartGenerator chartData)
		{
			this.chartData = chartData;
			data = chartData.mainDataSet;
			textBrush = new SolidBrush(chartData.ForeColor);
			colors = chartData.Colors;
			stopColors = chartData.StopColors;
			TTVerticalChartEngine3.PadColors(ref colors, ref stopColors);

			image = new Bitmap(chartData.DesiredSize.Width, chartData.DesiredSize.Height, PixelFormat.Format32bppArgb);
			image.SetResolution(96, 96);
			using (graphic = Graphics.FromImage(image))
			{
				graphic.SmoothingMode = SmoothingMode.AntiAlias;
				graphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
				graphic.Clear(chartData.BackgroundColor);
				DrawChart();
			}
			return image;
		}

		protected abstract void DrawChart();

		/// <summary>
		/// The count, or in percent formats its share of the responses (0 with no responses).
		/// </summary>
		protected double Value(int count)
		{
			if (chartData.ValueFormat == ChartValueFormat.COUNT)
			{
				return count;
			}
			return data.responseCount > 0 ? (double)count / data.responseCount : 0;
		}

		/// <summary>
		/// The value the longest bar maps to: the largest value, or highest's value when that is
		/// larger (a page of results keeps the scale of the whole set). Never 0.
		/// </summary>
		protected double MaxValue()
		{
			double max = Value(data.highest);
			foreach (var entry in data.results)
			{
				max = Math.Max(max, Value(entry.count));
			}
			return max > 0 ? max : 1;
		}

		protected string ValueText(double value)
		{
			return chartData.ValueFormat == ChartValueFormat.COUNT ? value.ToString("F0") : TTVerticalChartEngine3.FormatChartValue(chartData.ValueFormat, value);
		}

		protected string Label(TTChartResults.TTChartResult entry)
		{
			return chartData.UseBullets ? entry.bullet : entry.name;
		}

		/// <summary>
		/// Fills a rounded bar with result k's colour at its far end running to its stop colour (or
		/// the colour lightened by 60%) at its base, as TTVerticalChartEngine3 does top to bottom.
		/// </summary>
		protected void DrawBar(Rectangle bar, int k, bool horizontal)
		{
			if (bar.Width <= 0 || bar.Height <= 0)
			{
				return;
			}
			Color color = colors[k % colors.Length];
			Color color2 = stopColors != null ? stopColors[k % stopColors.Length] : DrawingCommon.LightenColor(color, 60);
			using (LinearGradientBrush brush = horizontal
				? new LinearGradientBrush(new Point(bar.Right + 1, 0), new Point(bar.Left, 0), color, color2)
				: new LinearGradientBrush(new Point(0, bar.Top - 1), new Point(0, bar.Bottom), color, color2))
			{
				DrawingCommon.FillRoundedRectangle(graphic, bar, Math.Min(8, Math.Min(bar.Width, bar.Height) + 1), brush, Corners.All);
			}
		}

		/// <summary>
		/// Stores the area drawn for the answer as fractions of the image, and draws the 24-pixel
		/// correct mark at (x, y) when the answer is correct and marks are on.
		/// </summary>
		protected void MarkAnswer(TTChartResults.TTChartResult entry, RectangleF area, float x, float y)
		{
			entry.answerBox = new RectangleF(area.X / image.Width, area.Y / image.Height, area.Width / image.Width, area.Height / image.Height);
			if (entry.isCorrect && chartData.ShowCorrectIndicators)
			{
				graphic.DrawImage(Properties.Resources.check_circle, new RectangleF(x, y, 24, 24));
			}
		}
	}
}

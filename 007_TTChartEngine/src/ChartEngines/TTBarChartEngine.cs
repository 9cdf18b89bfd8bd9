using System;
using System.Drawing;

namespace TTChartEngine.ChartEngines
{
	/// <summary>
	/// Horizontal bars, one row per result from the top: the label at the left, a bar whose length
	/// is the value's share of the largest value, and the value after its end. A positive setsize
	/// fixes the number of rows, as it fixes the columns of TTVerticalChartEngine3.
	/// </summary>
	internal sealed class TTBarChartEngine : TTGdiChartEngine
	{
		protected override void DrawChart()
		{
			Font font = chartData.baseFont;
			int rows = Math.Max(data.setsize > 0 ? data.setsize : data.results.Count, 1);
			double max = MaxValue();
			float labelWidth = 0;
			float valueWidth = 0;
			foreach (var entry in data.results)
			{
				labelWidth = Math.Max(labelWidth, graphic.MeasureString(Label(entry), font).Width);
				valueWidth = Math.Max(valueWidth, graphic.MeasureString(ValueText(Value(entry.count)), font).Width);
			}
			// Labels take at most a third of the width and end in an ellipsis when longer. Each row
			// is 1.2 bar heights, and 30 pixels are kept at the right for the correct marks.
			labelWidth = Math.Min(labelWidth, image.Width / 3);
			float rowHeight = (image.Height - 2 * Margin) / (float)rows;
			float barHeight = rowHeight / 1.2f;
			float left = 2 * Margin + labelWidth;
			float length = image.Width - left - valueWidth - 2 * Margin - (chartData.ShowCorrectIndicators ? 30 : 0);
			StringFormat labelFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
			StringFormat valueFormat = new StringFormat { LineAlignment = StringAlignment.Center };
			int k = 0;
			foreach (var entry in data.results)
			{
				double value = Value(entry.count);
				string text = ValueText(value);
				float top = Margin + rowHeight * k;
				int width = (int)(length * value / max);
				DrawBar(new Rectangle((int)left, (int)(top + (rowHeight - barHeight) / 2), width, (int)barHeight), k, true);
				graphic.DrawString(Label(entry), font, textBrush, new RectangleF(Margin, top, labelWidth, rowHeight), labelFormat);
				graphic.DrawString(text, font, textBrush, left + width + 4, top + rowHeight / 2, valueFormat);
				MarkAnswer(entry, new RectangleF(0, top, image.Width, rowHeight), left + width + 8 + graphic.MeasureString(text, font).Width, top + (rowHeight - 24) / 2);
				k++;
			}
		}
	}
}

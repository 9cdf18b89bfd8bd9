using System;
using System.Drawing;

namespace TTChartEngine.ChartEngines
{
	/// <summary>
	/// One bar of all results stacked in result order, from the bottom, or from the left when
	/// horizontal. A segment's length is its value's share of the scale: all responses (100% in
	/// percent formats), or the stacked total where that is larger, so unanswered responses leave
	/// the bar short. A stretched stack takes the total as its scale and always fills the length.
	/// Each segment shows its label and value inside it.
	/// </summary>
	internal sealed class TTStackChartEngine : TTGdiChartEngine
	{
		private readonly bool horizontal;
		private readonly bool stretch;

		public TTStackChartEngine(bool horizontal, bool stretch)
		{
			this.horizontal = horizontal;
			this.stretch = stretch;
		}

		protected override void DrawChart()
		{
			double total = 0;
			foreach (var entry in data.results)
			{
				total += Value(entry.count);
			}
			double scale = stretch ? total : Math.Max(total, chartData.ValueFormat == ChartValueFormat.COUNT ? data.responseCount : 1);
			if (scale == 0)
			{
				scale = 1;
			}
			// The bar takes the middle third across and the whole image less margins along.
			Rectangle area = horizontal
				? new Rectangle(Margin, image.Height / 3, image.Width - 2 * Margin, image.Height / 3)
				: new Rectangle(image.Width / 3, Margin, image.Width / 3, image.Height - 2 * Margin);
			int length = horizontal ? area.Width : area.Height;
			StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter };
			double done = 0;
			int k = 0;
			foreach (var entry in data.results)
			{
				double value = Value(entry.count);
				int start = (int)(length * done / scale);
				done += value;
				int end = (int)(length * done / scale);
				Rectangle segment = horizontal
					? new Rectangle(area.Left + start, area.Top, end - start, area.Height)
					: new Rectangle(area.Left, area.Bottom - end, area.Width, end - start);
				if (end > start)
				{
					DrawBar(segment, k, horizontal);
					graphic.DrawString(Label(entry) + " " + ValueText(value), chartData.baseFont, Brushes.White, segment, format);
				}
				// Correct marks go beside the segment: right of a column, under a horizontal bar.
				MarkAnswer(entry, segment, horizontal ? segment.Left + (segment.Width - 24) / 2 : area.Right + 4, horizontal ? area.Bottom + 4 : segment.Top + (segment.Height - 24) / 2);
				k++;
			}
		}
	}
}

/*
 * Chart data built on the client: each ChartValue has a label, an RGB color, an optional correct
 * flag and either a count or a percent, and ChartResults collects them with a display type.
 */
using System.Collections.Generic;
using DojoPolling.Models.Questions;
using DojoPolling.Enums;
using DojoPolling.Utilities;

namespace DojoPolling.Models
{
	public class ChartColor
	{
		public int red;
		public int green;
		public int blue;
	}

	public class ChartValue
	{
		public double? count;
		public double? percent;
		public string label;
		public bool? isCorrect;
		public ChartColor color;

		/// <summary>
		/// Leaves percent null, so a count value is told apart by which field is set; MakeCount(4,
		/// true, 0, 128, 0, "A") gives count 4 and percent null.
		/// </summary>
		public static ChartValue MakeCount(double count, bool? isCorrect, int red, int green, int blue, string label)
		{
			ChartValue rv = Make(red, green, blue, label);
			rv.count = count;
			rv.isCorrect = isCorrect;
			return rv;
		}

		public static ChartValue MakePercent(double percent, bool? isCorrect, int red, int green, int blue, string label)
		{
			ChartValue rv = Make(red, green, blue, label);
			rv.percent = percent;
			rv.isCorrect = isCorrect;
			return rv;
		}

		/// <summary>
		/// Color channels are stored as given, with no range check.
		/// </summary>
		private static ChartValue Make(int red, int green, int blue, string label)
		{
			ChartValue rv = new ChartValue();
			rv.color = new ChartColor();
			rv.label = label;			
			rv.color.red = red;
			rv.color.green = green;
			rv.color.blue = blue;

			return rv;
		}
	}

	public class ChartResults
	{
		public ChartDisplayType displayType = ChartDisplayType.LIST;
		public bool showCorrectAnswer;
		public List<ChartValue> values = new List<ChartValue>();
	}
}

using System.Drawing;
using RenriBex;

namespace TTChartEngine
{
	/// <summary>
	/// Colours of the hot-spot plot: taps on a correct area, taps elsewhere when areas are marked,
	/// taps with no marking, the dot and area outline, and the correct areas' fill.
	/// </summary>
	public class TTHotSpotSettings
	{
		public Color CorrectPoint { get; set; } = Branding.CorrectGreen;
		public Color IncorrectPoint { get; set; } = Branding.IncorrectRed;
		public Color DefaultPoint { get; set; } = Branding.Primary;
		public Color DefaultBorder { get; set; } = Color.White;
		public Color DefaultArea { get; set; } = Color.FromArgb(96, Branding.CorrectGreen);
	}
}

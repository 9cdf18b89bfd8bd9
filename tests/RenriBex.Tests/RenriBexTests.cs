/*
 * Checks the RenriBex drawing helpers by reading pixels back from bitmaps: FillRoundedRectangle
 * rounds only the chosen corners, GenerateColors shades the base colours on later passes,
 * AlertPanel sizes its label inside its padding and paints its style, and LorvoniaIcon draws on a
 * transparent square.
 */
using System.Drawing;
using System.Windows.Forms;
using RenriBex;
using Xunit;

public class RenriBexTests
{
	[Fact]
	public void RoundedRectangleRoundsOnlyTheChosenCorners()
	{
		var image = new Bitmap(60, 60);
		using (var g = Graphics.FromImage(image))
		{
			// The rectangle spans 10 to 50 with radius 20. The TopLeft and BottomRight corners
			// stay clear, while the square corners at (47,10) and (10,47) are filled.
			DrawingCommon.FillRoundedRectangle(g, new Rectangle(10, 10, 40, 40), 20, Brushes.Red, Corners.TopLeft | Corners.BottomRight);
		}
		Assert.Equal(0, image.GetPixel(10, 10).A);
		Assert.Equal(0, image.GetPixel(47, 47).A);
		Assert.Equal(Color.Red.ToArgb(), image.GetPixel(47, 10).ToArgb());
		Assert.Equal(Color.Red.ToArgb(), image.GetPixel(10, 47).ToArgb());
		Assert.Equal(Color.Red.ToArgb(), image.GetPixel(30, 30).ToArgb());
	}

	[Fact]
	public void GeneratedColorsShadeEachPassOverTheBases()
	{
		// With three bases for eight colours, index 3 is the first base halved, (100,50,0), and
		// index 6 is the first base moved towards white, (228,178,127).
		var colors = DrawingCommon.GenerateColors(new[] { Color.FromArgb(200, 100, 0), Color.Blue, Color.Green }, 8);
		Assert.Equal(Color.FromArgb(200, 100, 0).ToArgb(), colors[0].ToArgb());
		Assert.Equal(Color.FromArgb(100, 50, 0).ToArgb(), colors[3].ToArgb());
		Assert.Equal(Color.FromArgb(228, 178, 127).ToArgb(), colors[6].ToArgb());
	}

	[Fact]
	public void AlertPanelFitsItsLabelInsidePaddingAndPaintsTheStyle()
	{
		using (var panel = new AlertPanel { Size = new Size(200, 60), AlertStyle = LorvoniaAlertStyle.Alert, CustomBorderColor = Color.Empty, Text = "x" })
		{
			panel.Padding = new Padding(10);
			var label = panel.Controls[0];
			// Mono's layout of the label's Anchor None moves it; Windows keeps it at (10,10).
			Assert.Equal(new Size(180, 40), label.Size);
			var image = new Bitmap(180, 40);
			label.DrawToBitmap(image, new Rectangle(0, 0, 180, 40));
			Assert.Equal(Branding.AlertAlertBackground.ToArgb(), image.GetPixel(30, 20).ToArgb());
			Assert.Equal(Branding.AlertAlertBorder.ToArgb(), image.GetPixel(90, 0).ToArgb());
		}
	}

	[Fact]
	public void IconIsDrawnOnTransparentSquare()
	{
		var icon = (Bitmap)LorvoniaIcon.getIcon(LorvoniaIcon.LorvoniaIconEnum.IC_BUG_REPORT, 0.5f);
		Assert.Equal(new Size(24, 24), icon.Size);
		Assert.Equal(0, icon.GetPixel(0, 0).A);
		// The image corner is transparent and the centre of the glyph is opaque.
		Assert.Equal(255, icon.GetPixel(12, 14).A);
	}
}

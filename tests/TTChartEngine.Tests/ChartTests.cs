/*
 * Tests TTChartGenerator by drawing charts onto 400×300 bitmaps and measuring where the pixels of
 * each answer colour fall. Results builds two answers, A with 2 responses and B with 6. Draw
 * configures a generator that uses red and blue for both Colors and StopColors, then checks the
 * image size. Box returns the bounding rectangle of one exact colour and fails when that colour is
 * absent. The column, bar and stack tests compare these boxes with the counts, and the plot test
 * reads pixels at tap positions.
 */
using System;
using System.Drawing;
using TTChartEngine;
using Xunit;
using EngineType = TTChartEngine.TTChartGenerator.TTChartEngineType;

public class ChartTests
{
	// Answer A has 2 of 8 responses, B has 6; A draws red and B blue, flat as 013 sets them.
	static TTChartResults Results(int responses = 8)
	{
		// highest is the larger count, 6.
		var results = new TTChartResults { responseCount = responses, highest = 6 };
		results.results.Add(new TTChartResults.TTChartResult("Alpha", "A", 2, true, null));
		results.results.Add(new TTChartResults.TTChartResult("Bravo", "B", 6, false, null));
		return results;
	}

	static Bitmap Draw(EngineType type, TTChartResults results, ChartValueFormat format = ChartValueFormat.PERCENT_0)
	{
		var generator = new TTChartGenerator { baseFont = new Font(FontFamily.GenericSansSerif, 12), ValueFormat = format, ShowCorrectIndicators = true,
			Colors = new[] { Color.Red, Color.Blue }, StopColors = new[] { Color.Red, Color.Blue } };
		var image = (Bitmap)generator.GenerateImage(results, new Size(400, 300), type);
		Assert.Equal(new Size(400, 300), image.Size);
		return image;
	}

	// Bounding box of the pixels of one colour.
	static Rectangle Box(Bitmap image, Color color)
	{
		// The starting values lie outside the image, so the first match sets every edge; right
		// stays -1 when nothing matches.
		int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
		for (int x = 0; x < image.Width; x++)
			for (int y = 0; y < image.Height; y++)
				if (image.GetPixel(x, y).ToArgb() == color.ToArgb())
				{
					left = Math.Min(left, x); top = Math.Min(top, y); right = Math.Max(right, x); bottom = Math.Max(bottom, y);
				}
		Assert.True(right >= 0, "no " + color.Name + " pixels");
		// FromLTRB takes exclusive right and bottom edges, hence the +1.
		return Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
	}

	[Fact]
	public void ColumnDrawsTallerColumnForLargerCountOnOneBaseline()
	{
		var results = Results();
		var image = Draw(EngineType.Column, results);
		Rectangle red = Box(image, Color.Red), blue = Box(image, Color.Blue);
		// 6 against 2 is a ratio of 3; the range allows for rounding.
		Assert.InRange(blue.Height / (double)red.Height, 2.7, 3.3);
		// Bottoms within 2 px of each other mean both columns stand on one baseline.
		Assert.InRange(blue.Bottom - red.Bottom, -2, 2);
		Assert.True(red.Right < blue.Left);
		// answerBox is in fractions of the image, so the pixel x is divided by 400 before the
		// test.
		Assert.True(results.results[0].answerBox.Value.Contains(red.Left / 400f, 0.5f));
	}

	[Fact]
	public void BarDrawsLongerRowForLargerCount()
	{
		var image = Draw(EngineType.Bar, Results());
		Rectangle red = Box(image, Color.Red), blue = Box(image, Color.Blue);
		Assert.InRange(blue.Width / (double)red.Width, 2.7, 3.3);
		Assert.InRange(blue.Left - red.Left, -2, 2);
		Assert.True(red.Bottom < blue.Top);
	}

	[Fact]
	public void StacksFillTheirShareOrTheWholeLength()
	{
		// 2 + 6 of 16 responses: a stack is half the plot, a stretched stack all of it.
		var image = Draw(EngineType.Stack, Results(16));
		Rectangle red = Box(image, Color.Red), blue = Box(image, Color.Blue);
		Assert.True(red.Top >= blue.Bottom - 2);
		// Half of the plot comes to 125–140 px here, and the stretched stack's full length to
		// 265–272 px.
		Assert.InRange(red.Bottom - blue.Top, 125, 140);
		Assert.InRange(blue.Height / (double)red.Height, 2.7, 3.3);
		var stretched = Draw(EngineType.StackStretch, Results(16));
		Assert.InRange(Box(stretched, Color.Red).Bottom - Box(stretched, Color.Blue).Top, 265, 272);
		// The horizontal stack runs red then blue from left to right; this one uses the COUNT
		// format.
		var horizontal = Draw(EngineType.HorizontalStack, Results(16), ChartValueFormat.COUNT);
		red = Box(horizontal, Color.Red); blue = Box(horizontal, Color.Blue);
		Assert.True(red.Right <= blue.Left + 2);
		Assert.InRange(blue.Right - red.Left, 180, 190);
	}

	[Fact]
	public void BlankImageIsTransparent()
	{
		var image = (Bitmap)TTChartGenerator.GenerateBlankImage(new Size(30, 20));
		Assert.Equal(new Size(30, 20), image.Size);
		Assert.Equal(0, image.GetPixel(15, 10).A);
	}

	[Fact]
	public void PlotMarksTapsAtTheirPositionsUpToTheEdge()
	{
		// Points are fractions of the image. (0.25,0.25) lands on pixel (100,75) and (0.75,0.5) on
		// (300,150), while (1,1) lands on the last pixel, (399,299).
		var generator = new TTChartGenerator { BackgroundColor = Color.White, correctAreas = new[] { new RectangleF(0, 0, 0.5f, 0.5f) },
			correctPoints = new[] { new PointF(0.25f, 0.25f) }, incorrectPoints = new[] { new PointF(0.75f, 0.5f) }, otherPoints = new[] { new PointF(1, 1) } };
		var image = (Bitmap)generator.GenerateImage(null, new Size(400, 300), EngineType.Plot);
		Assert.Equal(generator.HotSpotSettings.CorrectPoint.ToArgb(), image.GetPixel(100, 75).ToArgb());
		Assert.Equal(generator.HotSpotSettings.IncorrectPoint.ToArgb(), image.GetPixel(300, 150).ToArgb());
		Assert.Equal(generator.HotSpotSettings.DefaultPoint.ToArgb(), image.GetPixel(399, 299).ToArgb());
		// The correct area covers up to (200,150), so (50,120) is shaded, while (50,200) lies
		// below it and stays white.
		Assert.NotEqual(Color.White.ToArgb(), image.GetPixel(50, 120).ToArgb());
		Assert.Equal(Color.White.ToArgb(), image.GetPixel(50, 200).ToArgb());
	}
}

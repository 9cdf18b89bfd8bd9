/*
 * Tests ChartModule's image drawing and its hit-testing. A vertical bar chart of two answers is
 * drawn, then a sweep of points finds the answer under each one. After a word cloud is drawn, the
 * bar chart's answers are no longer found. A hotspot image is drawn over a screenshot that the
 * test sets on ChartModule's static hotspotImage.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Dojo360.Utilities;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;
using Xunit;

// Only ChartModule runs under Mono; the windows that show its images are WPF.
public class ChartModuleTests
{
	/// <summary>
	/// Bravo is the correct answer with the highest count. For example, Votes(1, 3) gives 4
	/// responses from 4 responders and sets highest to 3.
	/// </summary>
	static TWResults Votes(int alpha, int bravo)
	{
		var results = new TWResults { responseCount = alpha + bravo, responderCount = alpha + bravo, highest = bravo };
		results.results.Add(new TWResults.TWResult("Alpha", "A", alpha) { guid = "g1" });
		results.results.Add(new TWResults.TWResult("Bravo", "B", bravo) { guid = "g2", isCorrect = true });
		return results;
	}

	/// <summary>
	/// Compares full ARGB values, so a white pixel that is only partly opaque also counts as
	/// non-white.
	/// </summary>
	static bool AnyNonWhite(Bitmap image)
	{
		for (int x = 0; x < image.Width; x++)
			for (int y = 0; y < image.Height; y++)
				if (image.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
					return true;
		return false;
	}

	[Fact]
	public void BarChartAnswersAreFoundUnderThePointerUntilAnotherKindOfChartIsDrawn()
	{
		TWBaseQuestion question = TWBaseQuestion.CreateQuestion(new TWMultipleChoiceQuestionModel());
		Image image = ChartModule.CreateResultImage(Votes(1, 3), question, new Size(390, 270), true, TWChartType.VERTICAL);
		Assert.Equal(new Size(390, 270), image.Size);

		// Sweeps x from 0 to 0.99 in 100 steps at half height. Distinct keeps the order in which
		// the hits are first seen, so the expected order means Alpha's bar lies left of Bravo's.
		var hovered = Enumerable.Range(0, 100).Select(x => ChartModule.FindResultAtPoint(new PointF(x / 100f, 0.5f))).Where(r => r != null).ToList();
		Assert.Equal(new[] { "g1", "g2" }, hovered.Select(r => r.guid).Distinct());
		Assert.True(hovered.Last().isCorrect);

		Assert.True(AnyNonWhite((Bitmap)ChartModule.CreateWordcloudImage(Votes(1, 3), question, new Size(200, 100))));
		// Uses the X of Bravo's answerBox, a point that was a hit before the word cloud was drawn.
		Assert.Null(ChartModule.FindResultAtPoint(new PointF(hovered.Last().answerBox.Value.X, 0.5f)));
	}

	[Fact]
	public void HotSpotTapsAndAreasAreDrawnOverTheScreenshotAreasOnlyWhenNotEdited()
	{
		var screenshot = new Bitmap(200, 100);
		using (Graphics g = Graphics.FromImage(screenshot))
			g.Clear(Color.Blue);
		ChartModule.hotspotImage = screenshot;
		var results = new TWResults { otherPoints = new List<PointF> { new PointF(0.5f, 0.5f) }, correctPoints = new List<PointF>(), incorrectPoints = new List<PointF>() };
		var question = new TWHotSpotQuestionModel();
		var area = new TWHotSpotQuestionModel.HotSpotGroup();
		area.Add(new TWHotSpotQuestionModel.HotSpotRectangle(new RectangleF(0, 0, 0.25f, 0.5f)));
		question.areas.group.Add(area);

		var shown = (Bitmap)ChartModule.CreateHotspotImage(results, question, false);
		var edited = (Bitmap)ChartModule.CreateHotspotImage(results, question, true);
		Assert.Equal(screenshot.Size, shown.Size);
		// On the 200 by 100 screenshot the area covers pixels 0 to 50 in each direction and the
		// tap falls at (100, 50), so (150, 20) is outside both and stays blue.
		Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(150, 20).ToArgb());
		Assert.NotEqual(Color.Blue.ToArgb(), shown.GetPixel(100, 50).ToArgb());
		Assert.NotEqual(Color.Blue.ToArgb(), shown.GetPixel(20, 20).ToArgb());
		Assert.Equal(Color.Blue.ToArgb(), edited.GetPixel(20, 20).ToArgb());
	}
}

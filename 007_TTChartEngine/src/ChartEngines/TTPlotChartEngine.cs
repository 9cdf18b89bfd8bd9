/*
 * Draws a hot-spot plot by hand with GDI+. It fills the background, shades each correct-area
 * rectangle, then draws the other, incorrect and correct points as bordered circles, in that
 * order, so correct points land on top. All rectangles and points arrive as fractions of the
 * image, from 0 to 1, and are scaled by the image width and height. Points pass through Clusters,
 * which can bin them on a grid and merge nearby ones by weight. Here each Clusters has a single
 * division, so every point sits in cell [0,0] and is drawn at the position it was given.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Imaging;

namespace TTChartEngine.ChartEngines
{

	public class TTPlotChartEngine : iTTChartEngine
	{
		/// <summary>
		/// Moves each channel toward 255 by the given percent and keeps alpha. For example, red 100
		/// at 60 percent gains 60% of 155, which is 93, giving 193. A percent outside 0 to 100
		/// throws.
		/// </summary>
		private static Color LightenColor(Color colorIn, int percent)
		{
			if (percent < 0 || percent > 100)
			{
				throw new ArgumentOutOfRangeException("percent");
			}

			int redOffset = 0;
			int greenOffset = 0;
			int blueOffset = 0;
			Byte alphaVal = colorIn.A;

			redOffset = colorIn.R + Convert.ToInt32((((Double)(255 - colorIn.R)) / 100) * ((Double)percent));
			greenOffset = colorIn.G + Convert.ToInt32((((Double)(255 - colorIn.G)) / 100) * ((Double)percent));
			blueOffset = colorIn.B + Convert.ToInt32((((Double)(255 - colorIn.B)) / 100) * ((Double)percent));

			return Color.FromArgb(alphaVal, redOffset, greenOffset, blueOffset);
		}

		/// <summary>
		/// A point in image fractions plus a weight. A fresh point weighs 25, and merging adds the
		/// other point's weight to it.
		/// </summary>
		private class PointCluster
		{
			internal PointF point;
			internal float weight = 25;

			public PointCluster(PointF newPoint)
			{
				point = newPoint;
			}
		}

		/// <summary>
		/// Buckets points into a divisions × divisions grid over the unit square. size is the image
		/// size in pixels and turns fractional distances into pixels when merging.
		/// </summary>
		private class Clusters
		{
			private float size;

			private List<PointCluster>[,] clusters;
			private int divisions = 20;

			public Clusters(int divisionSize, float imageSize)
			{
				divisions = divisionSize;
				size = imageSize;
				clusters = new List<PointCluster>[divisions, divisions];
				for (int x = 0; x < divisions; x++)
				{
					for (int y = 0; y < divisions; y++)
					{
						clusters[x, y] = new List<PointCluster>();
					}
				}
			}

			/// <summary>
			/// Returns only cell [0,0], which holds every point when the grid has a single
			/// division.
			/// </summary>
			public List<PointCluster> Points
			{
				get
				{
					return clusters[0, 0];
				}
			}

			public void AddPoint(PointF point)
			{
				PointCluster newPoint = new PointCluster(point);
				// Coordinates are fractions of the image, 0 to 1; a point on the far edge (1) goes
				// in the last cell.
				int posX = Math.Min((int)Math.Floor(point.X * divisions), divisions - 1);
				int posY = Math.Min((int)Math.Floor(point.Y * divisions), divisions - 1);
				clusters[posX, posY].Add(newPoint);
			}

			/// <summary>
			/// Merges points within each cell separately, so points in different cells are never
			/// combined.
			/// </summary>
			public void Cluster()
			{
				for (int x = 0; x < divisions; x++)
				{
					for (int y = 0; y < divisions; y++)
					{
						SubCluster(x, y);
					}
				}
			}

			/// <summary>
			/// Merges when the pixel distance is below the sum of each point's sqrt(weight) / 2.
			/// Two fresh points of weight 25 merge when they are closer than 2.5 + 2.5 = 5 pixels.
			/// On a merge, main moves to the weight-averaged position and takes both weights,
			/// becoming 50. point itself is left unchanged, and removing it is the caller's job.
			/// </summary>
			private bool CanMerge(PointCluster main, PointCluster point)
			{
				var merged = false;
				if (((Math.Sqrt(Math.Pow(main.point.X - point.point.X, 2) + Math.Pow(main.point.Y - point.point.Y, 2)) * size)) < ((Math.Sqrt(main.weight) / 2) + (Math.Sqrt(point.weight) / 2)))
				{
					main.point.X = (main.point.X * main.weight + point.point.X * point.weight);
					main.point.Y = (main.point.Y * main.weight + point.point.Y * point.weight);
					main.weight += point.weight;
					main.point.X = main.point.X / main.weight;
					main.point.Y = main.point.Y / main.weight;
					merged = true;
				}
				return merged;

			}

			/// <summary>
			/// Compares each point with every later one and removes each point merged into it.
			/// Whole passes repeat until one merges nothing, because a merged point has moved and
			/// grown and may now reach points it missed before.
			/// </summary>
			private bool SubCluster(int x, int y)
			{
				var points = clusters[x, y];

				int position = 0;

				bool merged = true;
				while(merged)
				{
					position = 0;
					merged = false;
					while (position < points.Count)
					{
						int subPosition = position + 1;
						while (subPosition < points.Count)
						{
							// subPosition advances only when nothing was removed, since RemoveAt
							// shifts the next point into the same index.
							if (CanMerge(points[position], points[subPosition]))
							{
								points.RemoveAt(subPosition);
								merged = true;
							} else
							{
								subPosition++;
							}
						}
						position++;
					}
				}



				return false;
			}

		}

		public Image GenerateImage(TTChartGenerator chartData)
		{
			Bitmap _image = new Bitmap(chartData.DesiredSize.Width, chartData.DesiredSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			Graphics _graphics = Graphics.FromImage(_image);

			var correctAnswerColor = chartData.HotSpotSettings.CorrectPoint;
			var incorrectAnswerColor = chartData.HotSpotSettings.IncorrectPoint;
			var defaultColor = chartData.HotSpotSettings.DefaultPoint;
			Brush correctPointBrush = new SolidBrush(correctAnswerColor);
			Brush incorrectPointBrush = new SolidBrush(incorrectAnswerColor);
			Brush defaultPointBrush = new SolidBrush(defaultColor);

			// Circle radius scales with the image as sqrt(width × height) / 75. A 750 × 750 image
			// gives 10 px, and the border pen is then (int)(10 / 4) = 2 px wide.
			float pointSize = (float)Math.Sqrt(_image.Width * _image.Height) / 75;
			Pen border = new Pen(chartData.HotSpotSettings.DefaultBorder, (int)(pointSize / 4));
			Brush correctArea = new SolidBrush(chartData.HotSpotSettings.DefaultArea);

			_graphics.SmoothingMode = SmoothingMode.AntiAlias;
			_graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			_graphics.Clear(chartData.BackgroundColor);

			if (chartData.correctAreas != null)
			{
				foreach (RectangleF correctRect in chartData.correctAreas)
				{
					// Area rectangles are in fractions too: Left 0.1 on an 800 px wide image
					// starts at 80 px.
					_graphics.FillRectangle(correctArea, correctRect.Left * _image.Width, correctRect.Top * _image.Height, correctRect.Width * _image.Width, correctRect.Height * _image.Height);
					_graphics.DrawRectangle(border, correctRect.Left * _image.Width, correctRect.Top * _image.Height, correctRect.Width * _image.Width, correctRect.Height * _image.Height);
				}
			}

			// A single division puts all points in one cell. size is the image width, so any merge
			// distance is measured in width pixels.
			var correctionClusters = new Clusters(1, _image.Width);
			var incorrectClusters = new Clusters(1, _image.Width);
			var otherClusters = new Clusters(1, _image.Width);

			if (chartData.otherPoints != null)
			{
				foreach (var point in chartData.otherPoints)
				{
					otherClusters.AddPoint(point);
				}
			}

			if (chartData.incorrectPoints != null)
			{
				foreach (var point in chartData.incorrectPoints)
				{
					incorrectClusters.AddPoint(point);
				}
			}

			if (chartData.correctPoints != null)
			{
				foreach (var point in chartData.correctPoints)
				{
					correctionClusters.AddPoint(point);
				}
			}

			// Each circle is centred on the scaled point with radius pointSize, so its bounding
			// square is 2 × pointSize wide. The cluster weight plays no part in the drawn size.
			foreach (var point in otherClusters.Points)
			{

				PointF pointScaled = new PointF(point.point.X * _image.Width, point.point.Y * _image.Height);
				float weightScaled = pointSize;
				_graphics.FillEllipse(defaultPointBrush, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
				_graphics.DrawEllipse(border, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
			}

			foreach (var point in incorrectClusters.Points)
			{

				PointF pointScaled = new PointF(point.point.X * _image.Width, point.point.Y * _image.Height);
				float weightScaled = pointSize;
				_graphics.FillEllipse(incorrectPointBrush, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
				_graphics.DrawEllipse(border, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
			}

			foreach (var point in correctionClusters.Points)
			{

				PointF pointScaled = new PointF(point.point.X * _image.Width, point.point.Y * _image.Height);
				float weightScaled = pointSize;
				_graphics.FillEllipse(correctPointBrush, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
				_graphics.DrawEllipse(border, pointScaled.X - weightScaled, pointScaled.Y - weightScaled, weightScaled * 2, weightScaled * 2);
			}

			return _image;
		}
	}
}

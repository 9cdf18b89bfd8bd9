using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using TTChartEngine.ChartEngines;

namespace TTChartEngine
{
	/// <summary>
	/// Holds the chart settings and draws results with the engine of the requested type. One
	/// generator may draw many charts; every setting stays until it is set again.
	/// </summary>
	public class TTChartGenerator
	{
		/// <summary>
		/// Column, Bar, Stack, StackStretch and HorizontalStack are drawn with GDI+. Vertical and
		/// Pie go through WinForms DataVisualization (Pie reads ThreeDimensional and Exploded).
		/// Plot draws the hot-spot taps and areas.
		/// </summary>
		public enum TTChartEngineType
		{
			Column,
			Bar,
			Stack,
			StackStretch,
			HorizontalStack,
			Vertical,
			Pie,
			Plot
		}

		public Font baseFont { get; set; } = new Font("Segoe UI", 24F);
		public Color ForeColor { get; set; } = Color.Black;
		public Color BackgroundColor { get; set; } = Color.Transparent;
		public TTChartResults mainDataSet { get; set; }
		public Size DesiredSize { get; set; } = new Size(800, 600);
		public ChartValueFormat ValueFormat { get; set; } = ChartValueFormat.PERCENT_0;
		public bool UseBullets { get; set; }
		public Color[] Colors { get; set; }
		public Color[] StopColors { get; set; }
		public bool ThreeDimensional { get; set; }
		public bool Exploded { get; set; }
		public bool ShowCorrectIndicators { get; set; }
		public bool UsingScale { get; set; } = true;
		public TTHotSpotSettings HotSpotSettings { get; set; } = new TTHotSpotSettings();
		public IEnumerable<RectangleF> correctAreas { get; set; }
		public IEnumerable<PointF> correctPoints { get; set; }
		public IEnumerable<PointF> incorrectPoints { get; set; }
		public IEnumerable<PointF> otherPoints { get; set; }

		/// <summary>
		/// Where the last column chart's plot starts inside its image.
		/// </summary>
		public Point _chartOffset;

		public Image GenerateImage(TTChartResults results, Size size, TTChartEngineType engineType)
		{
			mainDataSet = results;
			DesiredSize = size;
			iTTChartEngine engine;
			switch (engineType)
			{
				case TTChartEngineType.Bar:
					engine = new TTBarChartEngine();
					break;
				case TTChartEngineType.Stack:
					engine = new TTStackChartEngine(false, false);
					break;
				case TTChartEngineType.StackStretch:
					engine = new TTStackChartEngine(false, true);
					break;
				case TTChartEngineType.HorizontalStack:
					engine = new TTStackChartEngine(true, false);
					break;
				case TTChartEngineType.Vertical:
					engine = new TTVerticalChartEngine();
					break;
				case TTChartEngineType.Pie:
					engine = new TTPieChartEngine();
					break;
				case TTChartEngineType.Plot:
					engine = new TTPlotChartEngine();
					break;
				default:
					engine = new TTVerticalChartEngine3();
					break;
			}
			return engine.GenerateImage(this);
		}

		/// <summary>
		/// A fully transparent image, used to clear a chart.
		/// </summary>
		public static Image GenerateBlankImage(Size size)
		{
			Bitmap image = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
			using (Graphics graphic = Graphics.FromImage(image))
			{
				graphic.Clear(Color.Transparent);
			}
			return image;
		}
	}
}

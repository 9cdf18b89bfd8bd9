/*
 * Renders a pie chart with the Windows Forms charting control. It builds one chart area, one
 * legend docked at the bottom and one pie series, then adds a data point for each result in
 * chartData.mainDataSet. Each value is either a raw count or a fraction of the response count, and
 * the label format is chosen to match ValueFormat. The chart is saved as PNG into memory and
 * loaded back as the returned Image.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms.DataVisualization.Charting;

namespace TTChartEngine.ChartEngines
{
	class TTPieChartEngine : iTTChartEngine
	{
		public Image GenerateImage(TTChartGenerator chartData)
		{

			Chart chart1;
			ChartArea chartArea1 = new ChartArea();
			Legend legend1 = new Legend();
			Series series1 = new Series();

			chart1 = new Chart();
			chart1.AntiAliasing = AntiAliasingStyles.Graphics;
			((System.ComponentModel.ISupportInitialize)(chart1)).BeginInit();
			chart1.BackColor = System.Drawing.Color.Transparent;
			chartArea1.Area3DStyle.LightStyle = LightStyle.Realistic;
			chartArea1.AxisX.MajorGrid.Enabled = false;
			chartArea1.AxisX.MajorTickMark.Enabled = false;
			chartArea1.AxisX2.MajorGrid.Enabled = false;
			chartArea1.AxisY.ArrowStyle = AxisArrowStyle.Triangle;
			chartArea1.AxisY.MajorGrid.Enabled = false;

			chartArea1.InnerPlotPosition.Auto = false;
			chartArea1.InnerPlotPosition.X = 20;
			chartArea1.InnerPlotPosition.Y = 20;
			chartArea1.InnerPlotPosition.Width = 100;
			chartArea1.InnerPlotPosition.Height = 100;
			chartArea1.AxisY.MajorTickMark.Enabled = false;
			chartArea1.BackColor = System.Drawing.Color.Transparent;
			chartArea1.BorderColor = System.Drawing.Color.DimGray;
			chartArea1.Name = "ChartArea1";
			chart1.ChartAreas.Add(chartArea1);

            legend1.Alignment = System.Drawing.StringAlignment.Center;
			legend1.Docking = Docking.Bottom;
			legend1.Font = chartData.baseFont;
			legend1.ForeColor = chartData.ForeColor;
			legend1.IsTextAutoFit = false;
			legend1.Name = "Legend1";
			legend1.BackColor = System.Drawing.Color.Transparent;
			chart1.Legends.Add(legend1);

			chart1.Location = new System.Drawing.Point(0, 0);
			chart1.Name = "chart1";
			chart1.Palette = ChartColorPalette.Bright;

			series1.ChartArea = "ChartArea1";
			series1.ChartType = SeriesChartType.Pie;
			series1.Font = chartData.baseFont;
			series1.Legend = "Legend1";
			series1.Name = "Series1";
			series1.LabelForeColor = chartData.ForeColor;
			series1.CustomProperties = "3DLabelLineSize=30";
			series1.IsValueShownAsLabel = true;
			// Percent formats multiply by 100 when shown, so the fractions built below read as
			// percentages: 0.25 with "0.0%" shows as 25.0%. A format with no case keeps the
			// control's default label format.
			switch (chartData.ValueFormat)
			{
				case ChartValueFormat.COUNT:
					series1.LabelFormat = "0";
					break;
				case ChartValueFormat.PERCENT_0:
					series1.LabelFormat = "0%";
					break;
				case ChartValueFormat.PERCENT_1:
					series1.LabelFormat = "0.0%";
					break;
				case ChartValueFormat.PERCENT_2:
					series1.LabelFormat = "0.00%";
					break;
			}

			// x serves as both the point's X value and its index into Colors and StopColors.
			double x = 0;

			foreach (TTChartResults.TTChartResult point in chartData.mainDataSet.results)
			{
				double y;
				if (chartData.ValueFormat == ChartValueFormat.COUNT)
				{
					y = point.count;
				}
				else
				{
					// Example: a count of 15 out of a responseCount of 60 gives 0.25.
					y = (double)point.count / chartData.mainDataSet.responseCount;
				}
				DataPoint dataPoint = new DataPoint(x, y);

				if (chartData.Exploded)
				{
					dataPoint.CustomProperties = "Exploded=True";
				}

				if (chartData.UseBullets)
				{
					dataPoint.AxisLabel = point.bullet;
					dataPoint.LegendText = point.bullet;
				} else
				{
					dataPoint.AxisLabel = point.name;
					dataPoint.LegendText = point.name;
				}
				// Colors is indexed directly, so it needs one entry per result. StopColors wraps
				// with modulo. Without StopColors, the stop color is the fill lightened by 60
				// percent.
				dataPoint.Color = chartData.Colors[(int)x];
				dataPoint.BorderWidth = 2;
				dataPoint.BorderColor = Color.White;
				dataPoint.BackGradientStyle = GradientStyle.TopBottom;
				var stopColor = chartData.StopColors != null? chartData.StopColors[(int)x % chartData.StopColors.Length] : RenriBex.DrawingCommon.LightenColor(chartData.Colors[(int)x], 60);

				dataPoint.LabelForeColor = Color.White;
				dataPoint.BackSecondaryColor = stopColor;
				dataPoint.IsValueShownAsLabel = true;

				// A single space hides the value label on an empty slice, which would otherwise
				// print 0 or 0%.
				if (point.count == 0)
				{
					dataPoint.Label = " ";
				}

				series1.Points.Add(dataPoint);

				x++;
			}

			chart1.Series.Add(series1);

			chart1.Size = chartData.DesiredSize;

			// 3D is switched on after the points are added, and an Inclination of 60 tilts the pie
			// by 60 degrees.
			if (chartData.ThreeDimensional)
			{
				chartArea1.Area3DStyle.Enable3D = true;
				chartArea1.Area3DStyle.Inclination = 60;
			}

			// The stream is left open because an Image loaded with FromStream needs its stream for
			// as long as the image is used. The 200000 is only the starting capacity.
			MemoryStream MemStream = new MemoryStream(200000);

			chart1.SaveImage(MemStream, ChartImageFormat.Png);	//use a png image
			MemStream.Position = 0;

			return Image.FromStream(MemStream, true);

		}
	}
}

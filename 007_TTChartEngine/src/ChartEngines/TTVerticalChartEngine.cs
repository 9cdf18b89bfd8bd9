/*
 * Renders a single-series column chart to a PNG image with the Windows Forms chart control, from
 * the settings and main data set in a TTChartGenerator. GenerateImage builds the chart area, a
 * hidden legend and one series, then chooses the label format from ValueFormat. It turns each
 * result into a point, either as a raw count or as a fraction of responseCount. It pads the series
 * with invisible points up to setsize and gives the Y axis 15% headroom. Finally it saves the
 * chart to a memory stream and loads that stream back as an Image.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows;

namespace TTChartEngine.ChartEngines
{
    internal sealed class TTVerticalChartEngine : iTTChartEngine
    {
        System.Drawing.Color[] defaultColors = {
            Color.Blue,
            Color.Red,
            Color.Yellow,
            Color.Green,
            Color.Purple,
            Color.Orange,
            Color.Brown,
            Color.Gray,
            Color.White,
            Color.Black
        };

        private Color[] _colors;

        public Image GenerateImage(TTChartGenerator chartData)
        {
            System.Windows.Forms.DataVisualization.Charting.Chart mainChart;

            System.Windows.Forms.DataVisualization.Charting.ChartArea mainChartArea = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend mainLegend = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series mainSeries = new System.Windows.Forms.DataVisualization.Charting.Series();
            mainChart = new System.Windows.Forms.DataVisualization.Charting.Chart();
            mainChart.AntiAliasing = System.Windows.Forms.DataVisualization.Charting.AntiAliasingStyles.Graphics;

            ((System.ComponentModel.ISupportInitialize)(mainChart)).BeginInit();

            mainChart.BackColor = Color.Transparent;

            mainChartArea.Area3DStyle.LightStyle = System.Windows.Forms.DataVisualization.Charting.LightStyle.Realistic;
            mainChartArea.AxisX.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.True;
            mainChartArea.AxisX.LineColor = Color.White;
            mainChartArea.AxisX.MajorGrid.Enabled = false;
            mainChartArea.AxisX.MinorGrid.Enabled = false;
            
            /*this could be changed for a chart that isn't barchart*/
            mainChartArea.AxisX.MajorTickMark.Enabled = false;
            mainChartArea.AxisX.MinorTickMark.Enabled = false;

            mainChartArea.AxisX.IsLabelAutoFit = false;
            mainChartArea.AxisX.LabelStyle.ForeColor = chartData.ForeColor;
            // The axis labels take baseFont as it is, while the series font below only switches to
            // baseFont when it is not null.
            mainChartArea.AxisX.LabelStyle.Font = chartData.baseFont;
            mainChartArea.AxisX2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
            mainChartArea.AxisY.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;
            mainChartArea.AxisY2.Enabled = System.Windows.Forms.DataVisualization.Charting.AxisEnabled.False;

            mainChartArea.BackColor = Color.Transparent;
            mainChartArea.BorderColor = System.Drawing.Color.DimGray;
            mainChartArea.Name = "ChartArea1";
            mainChart.ChartAreas.Add(mainChartArea);
            mainLegend.Enabled = false;
            mainChart.Legends.Add(mainLegend);
            mainChart.Location = new System.Drawing.Point(0, 0);
            mainChart.Name = "chart1";
            mainChart.Palette = System.Windows.Forms.DataVisualization.Charting.ChartColorPalette.Bright;

            mainSeries.ChartArea = "ChartArea1";
            mainSeries.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Column;
            
            mainSeries.Font = new System.Drawing.Font("Segoe UI", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            mainSeries.Legend = "Legend1";
            mainSeries.Name = "Series1";
            mainSeries.LabelForeColor = chartData.ForeColor;
            

            if (chartData.baseFont != null)
            {
                mainSeries.Font = chartData.baseFont;
            }

            mainSeries.IsValueShownAsLabel = true;

            // These are .NET custom numeric formats, and the "%" ones multiply by 100, so a
            // fraction of 0.25 shows as "25%" under PERCENT_0 and "25.0%" under PERCENT_1. Any
            // other value leaves LabelFormat unset.
            switch (chartData.ValueFormat)
            {
                case ChartValueFormat.COUNT:
                    mainSeries.LabelFormat = "0";
                    break;
                case ChartValueFormat.PERCENT_0:
                    mainSeries.LabelFormat = "0%";
                    break;
                case ChartValueFormat.PERCENT_1:
                    mainSeries.LabelFormat = "0.0%";
                    break;
                case ChartValueFormat.PERCENT_2:
                    mainSeries.LabelFormat = "0.00%";
                    break;
                default:
                    break;
            }

            // x is both the point's position on the X axis and the index into chartData.Colors, so
            // Colors needs at least as many entries as there are results.
            double x = 0, max = 0;

            // The starting maximum uses the same units as the points: with highest 30 and
            // responseCount 120 it is 30 in COUNT mode and 0.25 in the percent modes. It stays 0
            // when highest is not positive.
            if (chartData.mainDataSet.highest > 0)
            {
                if (chartData.ValueFormat == ChartValueFormat.COUNT)
                { max = chartData.mainDataSet.highest; }
                else { max = (double)chartData.mainDataSet.highest / (double)chartData.mainDataSet.responseCount; }
            }

            mainChartArea.AxisY.Maximum = max;
            mainChartArea.BorderColor = chartData.ForeColor;
            mainChartArea.AxisX.LineColor = chartData.ForeColor;

            foreach (TTChartEngine.TTChartResults.TTChartResult itm in chartData.mainDataSet.results)
            {
                double y;
                // This must match the units chosen for max above, or the axis scale and the column
                // heights disagree. For example, a count of 12 of 48 responses gives 0.25.
                if (chartData.ValueFormat == ChartValueFormat.COUNT)
                {
                    y = itm.count;
                }
                else
                {
                    y = (double)itm.count / (double)chartData.mainDataSet.responseCount;
                }

                // max can still grow here if a result exceeds the precomputed highest, so the axis
                // always fits the tallest column.
                if (y > max) { max = y; }

                System.Windows.Forms.DataVisualization.Charting.DataPoint point = new System.Windows.Forms.DataVisualization.Charting.DataPoint(x, y);
                if (chartData.UseBullets)
                {
                    point.AxisLabel = itm.bullet;
                    point.LegendText = itm.bullet;
                }
                else
                {
                    // Only names longer than 21 characters are cut, to their first 20 characters
                    // plus "...". A 25-character name becomes 23 characters, and a 21-character
                    // name is kept whole.
                    point.AxisLabel = itm.name.Length > 21 ? itm.name.Substring(0,20) + "..." : itm.name;         
                    point.LegendText = itm.name;
                }

                point.Color = chartData.Colors[(int)x];
                // Each column is a vertical gradient from its palette color to a lighter shade of
                // the same color.
                point.BackSecondaryColor = RenriBex.DrawingCommon.LightenColor(point.Color, 60);
                point.BackGradientStyle = System.Windows.Forms.DataVisualization.Charting.GradientStyle.TopBottom;
                point.IsValueShownAsLabel = true;
                
                mainSeries.Points.Add(point);

                x++;
            }

            // Pads the series with blank, transparent, empty points until it holds setsize points.
            // With 3 results and setsize 5, two blank points are added at x 3 and 4. Nothing is
            // added when the results already reach setsize.
            while (mainSeries.Points.Count < chartData.mainDataSet.setsize)
            {
                System.Windows.Forms.DataVisualization.Charting.DataPoint point = new System.Windows.Forms.DataVisualization.Charting.DataPoint(x, 0);

                point.AxisLabel = " ";
                point.Color = Color.Transparent;
                point.IsEmpty = true;
                point.IsVisibleInLegend = false;

                mainSeries.Points.Add(point);
                x++;
            }

            // This replaces the earlier maximum with 15% headroom above the tallest column. For
            // example, 0.25 becomes 0.2875.
            mainChartArea.AxisY.Maximum = max * 1.15;
            mainSeries.ShadowOffset = 5;

            // Bullet labels keep the default angle, while full names are tilted 45 degrees and not
            // truncated by the axis.
            if (chartData.UseBullets == false)
            {
                /*If it's a totally custom chart, they should be the ones decides 
                if the bar labels are titled or diagonal*/
                mainChartArea.AxisX.LabelStyle.Angle = 45;
                mainChartArea.AxisX.LabelStyle.TruncatedLabels = false;
            }

            mainChart.Series.Add(mainSeries);
            mainChart.Size = chartData.DesiredSize;

            mainChartArea.Area3DStyle.Enable3D = false;
            
            // The 200000 is only an initial capacity, and the stream grows as needed. The stream
            // is left open because an Image loaded with Image.FromStream needs its stream for its
            // lifetime.
            System.IO.MemoryStream stream = new System.IO.MemoryStream(200000);
            mainChart.SaveImage(stream, System.Windows.Forms.DataVisualization.Charting.ChartImageFormat.Png);
            // Rewinding is required, because SaveImage leaves the position at the end and
            // FromStream would read nothing.
            stream.Position = 0;

            return Image.FromStream(stream, true);
        }
    }
}

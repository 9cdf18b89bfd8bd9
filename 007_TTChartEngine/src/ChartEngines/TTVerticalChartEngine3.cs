/*
 * Draws a vertical bar chart by hand with GDI+: one rounded gradient bar per result, its value
 * above it and its label below, set horizontally or at 45 degrees. GenerateImage copies settings
 * from chartData into instance fields that the other methods read and write. The steps must
 * therefore run in the order it calls them: data limits, label widths, bar width, plot areas, bar
 * width again, then DrawChart. Layout is measured on a first bitmap, and DrawChart replaces it
 * with the bitmap that is returned. As side effects it writes a chart offset to chartData and a
 * hit region to each result's answerBox.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing.Text;
using RenriBex;
using System.Drawing.Drawing2D;
using System;

namespace TTChartEngine.ChartEngines
{
	internal sealed class TTVerticalChartEngine3 : iTTChartEngine
	{
		private System.Drawing.Color[] _colors;
		private System.Drawing.Color[] _stopColors;
		private TTChartResults _data;
		private Brush _textBrush;
		private System.Drawing.Color _backgroundColor;
		private Bitmap _image;
		private Graphics _graphic;
		private int _scaleLabelWidth;
		/// <summary>
		/// Widest value text, measured in DetermineDataLimits. It is added to the image width when
		/// bars are held at their minimum thickness.
		/// </summary>
		private int _dataLabelWidth;
		private int _sectionLabelWidth;
		private int _firstSectionLabelWidth;
		private int _marginTop;
		/// <summary>
		/// Largest bar value in the chosen format, either a count or a fraction. Bar heights are
		/// value / _maxResult, so DetermineDataLimits never leaves it at 0.
		/// </summary>
		private double _maxResult;
		private int _barCount;
		/// <summary>
		/// Bar width and the gap per bar, in pixels. Each bar's slot is _barThickness +
		/// _separatorThickness wide.
		/// </summary>
		private double _barThickness;
		private double _separatorThickness;
		private int _scaleheight;
		private int _chartHeight;
		private int _chartWidth;
		/// <summary>
		/// Left edge of the plot. It is widened when the first angled label would reach past the
		/// left margin.
		/// </summary>
		private int _leftOffset;
		private bool _using3D;
		private bool _showCorrectIndicators;
		private bool _useBullets;

		/// <summary>
		/// Scales pixel sizes up by the horizontal DPI factor and font sizes down by the vertical
		/// one, since point sizes already grow with DPI. At a factor of 1.5, a 24 pt font becomes
		/// 16 pt and keeps its pixel height, while a 15 px margin becomes 22.
		/// </summary>
		private void DpiAdjustments()
		{
			_minimumBarThickness *= dpiScale.Width;
			_marginThickness = (int)(_marginThickness * dpiScale.Width);
			_scalewidth = (int)(_scalewidth * dpiScale.Width);
			baseFont = new Font(
				baseFont.FontFamily,
				baseFont.Size / dpiScale.Height);
			_displayFont = new Font(
				_displayFont.FontFamily,
				_displayFont.Size / dpiScale.Height);
			_barLabelFont = new Font(
				_barLabelFont.FontFamily,
				_barLabelFont.Size / dpiScale.Height);
		}

		/// <summary>
		/// Layout defaults used by the constructor. GenerateImage replaces the image size, label
		/// height and value format from chartData.
		/// </summary>
		private int _imageHeight = 600;
		private int _imageWidth = 800;
		private double _minimumBarThickness = 10;
		private int _marginThickness = 15;
		private int _scalewidth = 50;
		private int _labelHeight = 50;
		private bool _labelAtAngle = true;
		private ChartValueFormat _valueFormat = ChartValueFormat.PERCENT_0;

		private System.Drawing.Font baseFont = new System.Drawing.Font("Segoe UI", 24F);
		private Font _displayFont = new Font("Segoe UI", 24F);
		private Font _barLabelFont = new Font("Segoe UI", 24F);
		private SizeF dpiScale = new SizeF(1, 1);

		#region default vlaues
		/// <summary>
		/// Fallback palette that PadColors uses when no colors are given.
		/// </summary>
		private static readonly Color[] defaultColors =
		{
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

		#endregion

		private List<string> _sectionLabels = new List<string>();
		/// <summary>
		/// Only measured, by DetermineLabelWidths, to set _scaleLabelWidth.
		/// </summary>
		private string[] _scaleLabels = { "100%", "80%", "60%", "40%", "20%", "0%" };
		private List<int> _sectionTotals = new List<int>();

		/// <summary>
		/// With the defaults, the chart height is 600 − 50 − 30 = 520 and the width is 800 − 50 −
		/// 30 = 720. GenerateImage recomputes both.
		/// </summary>
		public TTVerticalChartEngine3()
		{
			_chartHeight = _imageHeight - _labelHeight - 2 * _marginThickness;
			_chartWidth = _imageWidth - _scalewidth - 2 * _marginThickness;
		}

		public System.Drawing.Image GenerateImage(TTChartGenerator chartData)
		{
			#region defaults
			// Reset on each call because these fields outlive a single image.
			_maxResult = 0;
			_barCount = 0;
			_sectionTotals.Clear();
			#endregion

			#region Translate
			baseFont = chartData.baseFont;
			_displayFont = chartData.baseFont;
			_barLabelFont = chartData.baseFont;
			// Provisional label height and top margin from the caller's font. DeterminePlotAreas
			// sets both again.
			_labelHeight = (int)((_displayFont.Height * 1.1));
			_marginTop = _labelHeight > _marginThickness ? _labelHeight : _marginThickness;
			_textBrush = new SolidBrush(chartData.ForeColor);
			_backgroundColor = chartData.BackgroundColor;
			_data = chartData.mainDataSet;
			_useBullets = chartData.UseBullets;

			_imageHeight = chartData.DesiredSize.Height;
			_imageWidth = chartData.DesiredSize.Width;
			_using3D = chartData.ThreeDimensional;
			_valueFormat = chartData.ValueFormat;
			_colors = chartData.Colors;
			_stopColors = chartData.StopColors;
			_showCorrectIndicators = chartData.ShowCorrectIndicators;

			// Done before drawing, because DrawChart indexes both arrays with modulo and needs
			// colors to be non-empty.
			PadColors(ref _colors, ref _stopColors);
			#endregion

			_image = new Bitmap(_imageWidth, _imageHeight);
			_graphic = Graphics.FromImage(_image);
			// Scale is relative to 96 DPI, so a 144 DPI surface gives 1.5. It is read from the
			// Graphics, which libgdiplus sets to 96 where a new bitmap reports 0 DPI. This bitmap is
			// used for measuring; DrawChart creates the one returned.
			dpiScale.Width = _graphic.DpiX / 96;
			dpiScale.Height = _graphic.DpiY / 96;
			// Fonts must be adjusted before DetermineDataLimits measures any text.
			DpiAdjustments();
			DetermineDataLimits();

			// At least 1, so the estimate below always has a bar count to divide by.
			int barNum = _data.results.Count == 0 ? 1 : _data.results.Count;
			_chartWidth = _imageWidth - 2 * _marginThickness;
			// First estimate only; DetermineBarWidth replaces it. _chartWidth divided by the int
			// sum is integer division before the float divisor. For example, width 770 with 4
			// results gives 770 / 12 = 64, and dividing by 4 / 4.033 ≈ 0.992 gives about 64.5.
			_barThickness = _chartWidth / (_barCount + barNum * 2) / (_barCount / (_barCount + 0.033F));
			_scalewidth = (int)(_barThickness / 3);
			DetermineLabelWidths();
			DetermineBarWidth();
			DeterminePlotAreas();
			// DeterminePlotAreas changes _chartWidth, so the bar width is computed again to fit
			// the final plot width.
			DetermineBarWidth();

			DrawChart();
			// Written back so chartData carries the plot's top-left offset: the left margin plus
			// the scale width, and the top margin.
			chartData._chartOffset = new Point(_marginThickness + _scalewidth, _marginThickness);

			return _image;
		}

		/// <summary>
		/// Starts from the data set's highest value and raises it for any larger entry. It also
		/// adds each result's label, counts the bars and records the widest formatted value text.
		/// With zero responses, only the labels and bar count are gathered. A maximum of 0, as when
		/// every count is 0, becomes 1, so bar heights divide cleanly and come out 0.
		/// </summary>
		private void DetermineDataLimits()
		{
			int len = 0;
			if (_valueFormat == ChartValueFormat.COUNT)
			{
				_maxResult = _data.highest;
			} else
			{
				// Example: a highest count of 30 out of 120 responses gives 0.25.
				_maxResult = _data.responseCount > 0 ? (double)_data.highest / _data.responseCount : 0;
			}



			foreach (var entry in _data.results)
			{
				_sectionLabels.Add(_useBullets ? entry.bullet : entry.name);
				_barCount++;

				if (_data.responseCount > 0)
				{
					double val;
					if (_valueFormat == ChartValueFormat.COUNT)
					{
						val = entry.count;
						len = (int)_graphic.MeasureString(val.ToString(), _displayFont).Width;
					}
					else
					{
						val = (double)entry.count / _data.responseCount;
						len = (int)_graphic.MeasureString(FormatChartValue(_valueFormat, val), _displayFont).Width;
					}

					if (val > _maxResult)
					{
						_maxResult = val;
					}

					if (len > _dataLabelWidth)
					{
						_dataLabelWidth = len;
					}
				}
			}
			if (_maxResult == 0)
			{
				_maxResult = 1;
			}
		}

		/// <summary>
		/// Chooses the label orientation and, from it, the label band height, the left offset and
		/// the final plot width and height. The scale column is set to zero width here, so no room
		/// is kept for it.
		/// </summary>
		private void DeterminePlotAreas()
		{
			_scalewidth = 0;
			_displayFont = baseFont;
			_leftOffset = _marginThickness;
			// Labels are horizontal when a bar is wider than the longest label or the label is
			// shorter than one line height. With no labels, the width is 0, the double division
			// gives infinity, and this branch is taken.
			if ((_barThickness / _sectionLabelWidth) > 1 || _sectionLabelWidth < _displayFont.Height)
			{
				_labelAtAngle = false;
				_labelHeight = (int)((_displayFont.Height * 1.1));
				_chartWidth = _imageWidth - (_scalewidth + 2 * _marginThickness);
			}
			else
			{
				_labelAtAngle = true;
				// A label at 45 degrees needs (length + line height) / √2 of height. For example,
				// 200 px of text in a 32 px font needs 232 / 1.414 ≈ 164 px.
				_labelHeight = (int)((_sectionLabelWidth + _displayFont.Height) / Math.Sqrt(2));
				// The label band may take at most a third of the usable height. Past that, the
				// font shrinks by the overflow ratio, but never below 75 percent, and the band is
				// clamped to that third.
				int maxHeight = (_imageHeight - _marginThickness * 2) / 3;
				if (_labelHeight > maxHeight)
				{
					float ratio = (float)maxHeight / _labelHeight;
					if (ratio < 0.75)
						ratio = 0.75F;
					_displayFont = new Font(_displayFont.FontFamily, _displayFont.Size * ratio, _displayFont.Style);
					_labelHeight = maxHeight;
				}
				int bottomLabelLimit = (int)(_labelHeight - _displayFont.Height * 0.7);
				if (_barThickness * 1.5 + _scalewidth < bottomLabelLimit)
				{
					_chartWidth = _imageWidth - (_scalewidth + _marginThickness + _leftOffset);
					DetermineBarWidth();
				}
				// How far left of its bar the first angled label reaches, less half a bar, since
				// labels start at the bar centre. The left offset becomes the larger of this and
				// the margin.
				int firstLabelLeft = (int)((_firstSectionLabelWidth + _displayFont.Height) / Math.Sqrt(2));
				if (firstLabelLeft > maxHeight)
				{
					firstLabelLeft = maxHeight - (int)_barThickness / 2;
				}
				else
				{
					firstLabelLeft -= (int)_barThickness / 2;
				}
				_leftOffset = (_marginThickness > firstLabelLeft ? _marginThickness : firstLabelLeft);
			}
			_marginTop = _displayFont.Height > _marginThickness ? _displayFont.Height : _marginThickness;
			// 30 px below the plot is kept for the 24 px check icons that DrawChart draws at the
			// image bottom.
			int bottomMargin = _showCorrectIndicators ? 30 : 0;
			_chartWidth = _imageWidth - (_scalewidth + _marginThickness + _leftOffset);
			_chartHeight = _imageHeight - (_labelHeight + _scaleheight + _marginTop + bottomMargin);
		}

		/// <summary>
		/// Bars are sized for setsize slots when setsize is positive, even if fewer results exist,
		/// and otherwise for the result count. Each bar gets 1.2 bar widths of plot: 720 px for 5
		/// bars gives 120 px bars.
		/// </summary>
		private void DetermineBarWidth()
		{
			int barNum = _data.results.Count == 0 ? 1 : _data.results.Count;
			if (_data.setsize > 0)
			{
				barNum = _data.setsize;
			}
			_barThickness = _chartWidth / (((barNum) * 1.2));
			// Below the minimum, bars are held at the minimum thickness, and the plot and image
			// widen to fit instead.
			if (_barThickness < _minimumBarThickness)
			{
				_barThickness = _minimumBarThickness;
				_separatorThickness = _minimumBarThickness * 2;
				_chartWidth = (int)((_barThickness * (_barCount + barNum * 2)));
				_imageWidth = _scalewidth + _chartWidth + (_marginThickness * 2) + _dataLabelWidth;
			}
			// The sample 23.4567 is formatted as the chart will show values, for example "2346%"
			// with PERCENT_0. If it is wider than 3.5 bars, _barLabelFont shrinks in proportion.
			SizeF measure = _graphic.MeasureString(FormatChartValue(_valueFormat, 23.4567), _barLabelFont);
			if (_barThickness * 3.5 < measure.Width)
			{
				_barLabelFont = new Font(_barLabelFont.FontFamily, (float)(_barLabelFont.Size * _barThickness * 3.5 / measure.Width), _barLabelFont.Style);
			}
			// The gap is whatever remains per bar after the bars: (720 − 120 × 5) / 5 = 24.
			_separatorThickness = (_chartWidth - _barThickness * barNum) / (barNum);
		}

		/// <summary>
		/// Measures, with the current display font, the widest scale label, the widest section
		/// label and the first section label. The value -1 marks that the first label has not yet
		/// been seen.
		/// </summary>
		private void DetermineLabelWidths()
		{
			double len = 0;
			_scaleLabelWidth = 0;
			_sectionLabelWidth = 0;
			foreach (String testString in _scaleLabels)
			{
				len = _graphic.MeasureString(testString, _displayFont).Width;
				if (len > _scaleLabelWidth)
				{
					_scaleLabelWidth = (int)len;
				}
			}
			if ((_sectionLabels == null) || _sectionLabels.Count == 0)
			{
				_sectionLabelWidth = 0;
			}
			else
			{
				_firstSectionLabelWidth = -1;
				foreach (String testString in _sectionLabels)
				{
					len = _graphic.MeasureString(testString, _displayFont).Width;
					if (_firstSectionLabelWidth == -1)
					{
						_firstSectionLabelWidth = (int)len;
					}
					if (len > _sectionLabelWidth)
					{
						_sectionLabelWidth = (int)len;
					}
				}
			}
		}

		/// <summary>
		/// Rounds the leading digit of a raw step up, then snaps it to 1, 2, 5, 8 or 10 times its
		/// power of ten. For example, 37 has power 10 and Truncate(3.7 + 0.99) = 4, which becomes
		/// 2, giving 20.
		/// </summary>
		private float CalcStepSize(float tempStep)
		{
			float er = Convert.ToSingle(Math.Floor(Math.Log10(tempStep)));
			float oom = Convert.ToSingle(Math.Pow(10.0, er));
			float step = Convert.ToInt32(Math.Truncate((tempStep / oom) + 0.99));
			if (step > 8) { step = 10; }
			else if (step > 5) { step = 8; }
			else if (step > 4) { step = 5; }
			else if (step > 1) { step = 2; }
			return (float)Math.Round(step * oom, 4);
		}

		/// <summary>
		/// Draws onto a new bitmap whose resolution matches the measuring surface's DPI, so text
		/// renders at the sizes that were measured. Labels go first, then for each result a bar,
		/// its value text and an optional check icon.
		/// </summary>
		private void DrawChart()
		{
			_image = new Bitmap(_imageWidth, _imageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			_image.SetResolution(96 * dpiScale.Width, 96 * dpiScale.Height);
			_graphic = Graphics.FromImage(_image);
			_graphic.SmoothingMode = SmoothingMode.AntiAlias;
			_graphic.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			_graphic.Clear(_backgroundColor);
			DrawScale(_marginThickness, _marginTop, _scalewidth, _chartHeight);
			DrawLabels(_leftOffset + _scalewidth, _marginTop + _chartHeight + _scaleheight, _chartWidth, _labelHeight);
			int k = 0;
			foreach (TTChartResults.TTChartResult entry in _data.results)
			{
				// Bars sit in equal slots after the left offset, shifted by half a gap. With a
				// zero scale width, 120 px bars and 24 px gaps, bar 2 starts at leftOffset + 144 ×
				// 2 + 12 = leftOffset + 300.
				int x = _scalewidth + _leftOffset + (int)((_barThickness + _separatorThickness) * k + _separatorThickness / 2);
				int y = 0;
				String text = null;
				double value;
				if (_valueFormat == ChartValueFormat.COUNT)
				{
					value = entry.count;
				} else
				{
					value = _data.responseCount > 0 ? (double)entry.count / _data.responseCount : 0;
				}
				// Height is proportional to value / _maxResult. On a 400 px plot, a value of 0.25
				// against a maximum of 0.5 gives a 200 px bar whose top sits 200 px below
				// _marginTop.
				y = _marginTop + _chartHeight - (int)(_chartHeight * (value / _maxResult));
				var width = (int)_barThickness;
				var height = (_marginTop + _chartHeight) - y;
				if (_valueFormat == ChartValueFormat.COUNT)
				{
					text = value.ToString("F0");
				} else
				{
					text = FormatChartValue(_valueFormat, value);
				}

				if (height < 0)
				{
					y += height - 8;
					height = 8;
				}

				var color = _colors[k % _colors.Length];
				var color2 = _stopColors != null ? _stopColors[k % _stopColors.Length] : DrawingCommon.LightenColor(color, 60);
				// A zero-height bar is not drawn, but its value label still is, at the plot
				// bottom.
				if (height > 0)
				{
					DrawBar(x, y, width, height, color, color2);
				}
                // Hit region in image fractions, spanning the full image height. It runs from one
                // bar width left of the bar to half a bar width past its right edge.
                entry.answerBox = new RectangleF(((float)(x - _barThickness)) / _image.Width, 0, (float)((width * 1.5) + _barThickness) / _image.Width, 1);

                DrawBarLabel(x, y, width, text);

				if (entry.isCorrect && _showCorrectIndicators)
				{
					// A 24 px icon at the image bottom, whose left edge sits 12 px before the
					// bar's right edge.
					_graphic.DrawImage(Properties.Resources.check_circle, new RectangleF(x + width - 24 / 2, _image.Height - 24, 24, 24));
				}

				k++;
			}
			_graphic.Flush();
		}

		/// <summary>
		/// Centres the value over the bar with its bottom resting on the bar top, using
		/// _displayFont.
		/// </summary>
		private void DrawBarLabel(int x, int y, int width, String text)
		{
			StringFormat drawFormat = null;
			drawFormat = new StringFormat();
			drawFormat.Alignment = StringAlignment.Center;
			drawFormat.LineAlignment = StringAlignment.Far;
			_graphic.DrawString(text, _displayFont, _textBrush, x + width / 2, y, drawFormat);
		}

		/// <summary>
		/// Vertical gradient from color at the top to color2 at the bottom. The corner radius is
		/// the smaller of 8 and height + 1, so short bars stay rounded.
		/// </summary>
		private void DrawBar(int x, int y, float width, int height, Color color, Color color2)
		{
			LinearGradientBrush brush = new LinearGradientBrush(new Point(0, y - 1), new Point(0, height + y), color, color2);
			DrawingCommon.FillRoundedRectangle(_graphic, new Rectangle(x, y, (int)width, height), Math.Min(8, height + 1), brush, Corners.All);
		}

		private void DrawScale(int x, int y, int width, int height)
		{
			StringFormat drawFormat = new StringFormat();
			drawFormat.Alignment = StringAlignment.Far;
			drawFormat.LineAlignment = StringAlignment.Center;
			GraphicsPath path = new GraphicsPath();
		}

		/// <summary>
		/// Angled labels are drawn in a space rotated by −45 degrees. Each anchor point is first
		/// rotated by +45 degrees to find where it lands in that space.
		/// </summary>
		private void DrawLabels(int x, int y, int width, int height)
		{
			StringFormat drawFormat = null;
			drawFormat = new StringFormat();
			drawFormat.Alignment = StringAlignment.Center;
			drawFormat.LineAlignment = StringAlignment.Center;
			drawFormat.Trimming = StringTrimming.EllipsisCharacter;
			// Angled labels may be as long as the label band's diagonal, less part of a line.
			// Horizontal ones get two bar widths and are cut with an ellipsis.
			int targetWidth = _labelAtAngle ? (int)(height * Math.Sqrt(2) - _displayFont.Height * 0.7) : (int)(_barThickness * 2);
			double angle = (Math.PI / 4);
			double oldX = 0;
			double oldY = 0;
			double newX = 0;
			double newY = 0;
			int count = 0;
			if (_labelAtAngle)
			{
				_graphic.RotateTransform(-45);
			}
			if (_sectionLabels != null && _sectionLabels.Count > 0)
			{
				int barNum = _data.results.Count;
				if (_data.setsize > 0)
				{
					barNum = _data.setsize;
				}
				foreach (String label in _sectionLabels)
				{
					if (_labelAtAngle)
					{
						// Far alignment makes the text end at the anchor below the bar and run up
						// and to the left.
						drawFormat.Alignment = StringAlignment.Far;
						oldX = ((x + (width / (barNum) * (count + 0.5)) - (_displayFont.Height * 0.5)));
						oldY = (y - 5 * dpiScale.Height);
						newX = (oldX * Math.Cos(angle) - oldY * Math.Sin(angle));
						newY = (oldX * Math.Sin(angle) + oldY * Math.Cos(angle));
						_graphic.DrawString(label, _displayFont, _textBrush, new RectangleF((int)newX - targetWidth,
							(int)newY + _displayFont.Height * 0.3f, targetWidth,
							_displayFont.Height), drawFormat);
					}
					else
					{
						// Centred under the bar, using the same slot layout as DrawChart.
						newX = x + (int)((_barThickness + _separatorThickness) * count + _separatorThickness / 2 + _barThickness / 2);
						newY = (y - 5 * dpiScale.Height);
						_graphic.DrawString(label, _displayFont, _textBrush, new RectangleF((int)newX - targetWidth / 2, (int)newY + 8 * dpiScale.Height, targetWidth, _displayFont.Height),
							drawFormat);
					}
					count++;
				}
			}
			if (_labelAtAngle)
			{
				// Reset so the rotation does not apply to the bars drawn after the labels.
				_graphic.ResetTransform();
			}
		}

		/// <summary>
		/// No colors give the defaults. Fewer than ten colors are expanded to ten. Stop colors are
		/// expanded only in this branch.
		/// </summary>
		internal static void PadColors(ref Color[] colors, ref Color[] stopColors)
		{
			// The default palette has ten entries, so it skips the padding below.
			if (colors == null || colors.Length == 0)
			{
				colors = defaultColors;
			}

			if (colors.Length < 10)
			{
				colors = DrawingCommon.GenerateColors(colors, 10);
				if (stopColors != null)
				{
					stopColors = DrawingCommon.GenerateColors(stopColors, 10);
				}
			}
		}

		/// <summary>
		/// Percent formats multiply by 100, so 0.256 shows as 26%, 25.6% or 25.60%. COUNT uses the
		/// plain default ToString, and an unmatched format returns an empty string.
		/// </summary>
		internal static string FormatChartValue(ChartValueFormat format, double value)
		{
			var returnString = string.Empty;
			
			switch(format)
            {
				case ChartValueFormat.COUNT:
					returnString = value.ToString();
					break;
				case ChartValueFormat.PERCENT_0:
					returnString = value.ToString("0%");
					break;
				case ChartValueFormat.PERCENT_1:
					returnString = value.ToString("0.0%");
					break;
				case ChartValueFormat.PERCENT_2:
					returnString = value.ToString("0.00%");
					break;
			}

			return returnString;
		}

	}
}

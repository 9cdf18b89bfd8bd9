/*
 * Renders column, bar, stacked, pie and doughnut charts as images through one shared
 * TTChartGenerator and shows each image as the chart shape's picture fill. The constructor reads
 * the chart type from the shape's type tag, which CreateChart writes just before constructing.
 * CreateChart then sets label format, value format and colour type from user settings, and saved
 * shape tags override them. ShowResults sets up the generator with colours, bullets, value format
 * and font, converts the results, builds an image at twice the shape size and loads it into the
 * shape through a temporary PNG. ChartType and GetChartEngine map the stored type to the reported
 * type and to the engine's drawing style.
 */
namespace TalsaLix.TWCharts
{
    using TalsaLix.Slides;
    using TalsaLix.Utilities;
    using Microsoft.Office.Core;
    using Microsoft.Office.Interop.PowerPoint;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using TTChartEngine;
    using ValvoTia;
    using ValvoTia.ZenriVex.Models;
    using PelvoZo;

    /// <summary>
    /// An instance keeps no results; each ShowResults call redraws the whole image from the results
    /// it is given.
    /// </summary>
    internal class VariableChart : TWChart
    {
        /// <summary>
        /// The chart generator
        /// </summary>
        protected static TTChartGenerator chartGenerator;

        /// <summary>
        /// The chart type
        /// </summary>
        protected TWChartType _chartType;

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableChart"/> class.
        /// </summary>
        /// <param name="myParent">My parent.</param>
        /// <param name="chart">The chart.</param>
        protected VariableChart(TWASlide myParent, Shape chart)
        {
            parent = myParent;
            myShape = chart;
            // If the type tag is missing or fails to parse, _chartType keeps its default value.
            if (Enum.TryParse<TWChartType>(chart.Tags[TWChartTypeTag], out TWChartType defaultChartType))
            {
                _chartType = defaultChartType;
            }
        }

        /// <summary>
        /// Creates the chart.
        /// </summary>
        /// <param name="myParent">My parent.</param>
        /// <param name="chartShape">The chart shape.</param>
        /// <param name="chartType">Type of the chart.</param>
        /// <returns></returns>
        public static VariableChart CreateChart(PollingSlide myParent, Shape chartShape, TWChartType chartType)
        {
            // The shape gets a solid fill first; ShowResults later replaces it with the chart
            // picture.
            chartShape.Fill.Solid();

            // The tag must be written before the constructor runs, because the constructor reads
            // _chartType from it; PIE and DOUGHNUT keep separate tags though both draw with the
            // Pie engine.
            chartShape.Tags.Add(TWChartTypeTag, chartType.ToString());
            VariableChart variableChart = new VariableChart(myParent, chartShape)
            {
                _labelFormat = UserSettings.UseBulletsOnChart ? TWLabelFormat.BULLETS : TWLabelFormat.TEXT,
                _dataValueFormat = UserSettings.ChartValueFormat == ValvoTia.ChartValueFormat.COUNT ? TWDataValueFormat.ABS_COUNT : TWDataValueFormat.PER_0_DEC,
                _colorType = UserSettings.ChartColorType
            };

            // Saved tags take priority over user settings; e.g. a result slide tagged TEXT keeps
            // name labels even when the user prefers bullets, and a tag that fails to parse resets
            // the field to its enum default.
            string savedLabel = chartShape.Tags[LabelFormatTag];
            string savedNumber = chartShape.Tags[NumberFormatTag];
            string savedColor = chartShape.Tags[ColorTypeTag];
            if (!string.IsNullOrEmpty(savedLabel))
            {
                Enum.TryParse<TWLabelFormat>(savedLabel, out variableChart._labelFormat);
            }
            if (!string.IsNullOrEmpty(savedNumber))
            {
                Enum.TryParse<TWDataValueFormat>(savedNumber, out variableChart._dataValueFormat);
            }
            if (!string.IsNullOrEmpty(savedColor))
            {
                Enum.TryParse<TWColorType>(savedColor, out variableChart._colorType);
            }
            return variableChart;
        }

        /// <summary>
        /// Loads the chart.
        /// </summary>
        /// <param name="myParent">My parent.</param>
        /// <param name="chartShape">The chart shape.</param>
        /// <returns></returns>
        public static VariableChart LoadChart(TWASlide myParent, Shape chartShape)
        {
            // No formats are read here; TWChart.LoadChart calls Load afterwards to read them from
            // the shape's tags.
            return new VariableChart(myParent, chartShape);
        }

        /// <summary>
        /// Show the results on the chart
        /// </summary>
        /// <param name="results">The results.</param>
        public override void ShowResults(TWResults results)
        {
            // BlockDispose is set while the slide's colour scheme and the shape's font are read,
            // and cleared before the image is generated.
            parent.BlockDispose = true;
            // The generator is static and created once for all instances, so each call overwrites
            // its settings; a failure in either try block leaves values set by an earlier chart.
            if (chartGenerator == null)
            {
                chartGenerator = new TTChartGenerator();
                chartGenerator.UsingScale = false;
            }
            try
            {
                chartGenerator.ForeColor = Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ColorScheme[PpColorSchemeIndex.ppForeground].RGB));

                // Only multiple-choice slides follow the label format; every other polling type
                // always draws bullets.
                if (parent.ChartSlide.PollingType == TWAPollingType.MULTIPLE_CHOICE)
                {
                    chartGenerator.UseBullets = (_labelFormat == TWLabelFormat.BULLETS);
                }
                else
                {
                    chartGenerator.UseBullets = true;
                }
                chartGenerator.ValueFormat = ConvertChartValueFormat(_dataValueFormat);
                // With DEFINED colours, the entry at index 10 of the defined list replaces the
                // slide's foreground colour.
                if (_colorType == TWColorType.DEFINED)
                {
                    chartGenerator.ForeColor = _definedColors[10];
                }
                // Fill and stop colours use the same list: green or red per answer, or blue when
                // no answer is marked correct, for CORRECTINCORRECT; the stored list for DEFINED;
                // otherwise the six theme accent colours.
                chartGenerator.Colors = ChartColors(results).ToArray();
                chartGenerator.StopColors = ChartColors(results).ToArray();
            }
            catch (System.Exception failed)
            {
                // A failure here is logged and drawing goes on with whatever the generator already
                // holds.
                logger.Error(failed, "Failed to access chart colors");
            }
            try
            {
                Microsoft.Office.Core.Font2 baseFont = myShape.TextFrame2.TextRange.Font;
                if (baseFont != null)
                {
                    // The chart font is the shape's own text font at 1.5 times its size.
                    chartGenerator.baseFont = new System.Drawing.Font(baseFont.Name, baseFont.Size * 1.5f, System.Drawing.FontStyle.Regular);
                }
            }
            catch (System.Exception failed)
            {
                logger.Error(failed, "Failed to access chart font");
            }
            parent.BlockDispose = false;
            // Image size is twice the shape size in pixels, with width and height truncated before
            // doubling.
            Image img = chartGenerator.GenerateImage(ConvertResults(results), new System.Drawing.Size((int)myShape.Width * 2, (int)myShape.Height * 2), GetChartEngine);

            string temp = Common.GetTempFileName("png");
            img.Save(temp, ImageFormat.Png);
            // The fill is made visible before the picture is set, so the chart shows even if the
            // fill was hidden.
            myShape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
            myShape.Fill.UserPicture(temp);
            File.Delete(temp);
        }

        /// <summary>
        /// Gets the type of the chart.
        /// </summary>
        /// <value>
        /// The type of the chart.
        /// </value>
        public override TWChartType ChartType
        {
            // A stored VERTICALSTACKBAR is reported as VARIABLESTACKBAR, yet GetChartEngine still
            // draws it as StackStretch.
            get { return _chartType == TWChartType.VERTICALSTACKBAR ? TWChartType.VARIABLESTACKBAR : _chartType; }
        }

        /// <summary>
        /// Gets the get chart engine.
        /// </summary>
        /// <value>
        /// The get chart engine.
        /// </value>
        private TTChartGenerator.TTChartEngineType GetChartEngine
        {
            get
            {
                // Types with no case here, such as WORDCLOUD or RESPONSESONLY, fall back to
                // Column.
                TTChartGenerator.TTChartEngineType chartEngineType = TTChartGenerator.TTChartEngineType.Column;
                switch (this._chartType)
                {
                    case ValvoTia.TWChartType.VERTICAL:
                        chartEngineType = TTChartGenerator.TTChartEngineType.Column;
                        break;
                    case ValvoTia.TWChartType.HORIZONTALSTACKBAR:
                        chartEngineType = TTChartGenerator.TTChartEngineType.HorizontalStack;
                        break;
                    case ValvoTia.TWChartType.HORIZONTAL:
                        chartEngineType = TTChartGenerator.TTChartEngineType.Bar;
                        break;
                    case ValvoTia.TWChartType.VARIABLESTACKBAR:
                        chartEngineType = TTChartGenerator.TTChartEngineType.Stack;
                        break;
                    case ValvoTia.TWChartType.VERTICALSTACKBAR:
                        chartEngineType = TTChartGenerator.TTChartEngineType.StackStretch;
                        break;
                    case ValvoTia.TWChartType.PIE:
                    case ValvoTia.TWChartType.DOUGHNUT:
                        chartEngineType = TTChartGenerator.TTChartEngineType.Pie;
                        break;

                }
                return chartEngineType;
            }
        }

        /// <summary>
        /// Converts the chart value format.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        private static TTChartEngine.ChartValueFormat ConvertChartValueFormat(TWDataValueFormat format)
        {
            // CreateChart stores ABS_COUNT when the user setting is a count.
            return format == TWDataValueFormat.ABS_COUNT ? TTChartEngine.ChartValueFormat.COUNT : TTChartEngine.ChartValueFormat.PERCENT_0;
        }

        /// <summary>
        /// Converts the results to chart results
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        private static TTChartResults ConvertResults(TWResults results)
        {
            TTChartResults chartResults = new TTChartResults()
            {
                responseCount = results.responseCount == 0 ? 1 : results.responseCount,
                highest = results.highest,
                setsize = results.setSize,
            };
            // Answers go to the engine in result order with name, bullet and count, so bars follow
            // the answer order on the slide.
            foreach (var result in results.results)
            {
                chartResults.results.Add(new TTChartResults.TTChartResult(result.name, result.bullet, result.count, false, null));
            }
            return chartResults;
        }
    }
}

using TalsaLix.Slides;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ValvoTia;
using PelvoZo;
using NLog;
using Newtonsoft.Json;
using TalsaLix.Utilities;
using TTChartEngine;
using TalsaLix.SlideObjects;
using TalsaLix.SlideObjects.RankingTables;
using ValvoTia.ZenriVex.Models;

namespace TalsaLix.TWCharts
{
    /// <seealso cref="TalsaLix.SlideObjects.TWSlideObject" />
    internal abstract class TWChart : TWSlideObject
    {
        /// <summary>
        /// The logger
        /// </summary>
        protected static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The chart format tag
        /// </summary>
        public static string ChartFormatTag = "ChartFormat";
        
        /// <summary>
        /// The number format tag
        /// </summary>
        public static string NumberFormatTag = "NumberFormat";

        /// <summary>
        /// The label format tag
        /// </summary>
        public static string LabelFormatTag = "LabelFormat";

        /// <summary>
        /// The color type tag
        /// </summary>
        public static string ColorTypeTag = "ColorType";
        
        /// <summary>
        /// The defined colors tag
        /// </summary>
        public static string DefinedColorsTag = "DefinedColors";
        
        /// <summary>
        /// The RGB colors tag
        /// </summary>
        public static string RGBColorsTag = "RGBColors";
        
        /// <summary>
        /// The text color tag
        /// </summary>
        public static string TextColorTag = "TextColor";

        /// <summary>
        /// The type of TW chart
        /// </summary>
        public static string TWChartTypeTag = "Type";

        /// <summary>
        /// The default chart top offset, this is the top of the answer to place the chart.
        /// </summary>
        public static float DEFAULT_CHART_TOP = 126f;

        /// <summary>
        /// The label format
        /// </summary>
        protected TWLabelFormat _labelFormat;

        /// <summary>
        /// The color type
        /// </summary>
        protected TWColorType _colorType;

        /// <summary>
        /// The data value format
        /// </summary>
        protected TWDataValueFormat _dataValueFormat;

        /// <summary>
        /// The defined colors
        /// </summary>
        protected List<Color> _definedColors;


        /// <summary>
        /// Initializes a new instance of the <see cref="TWChart"/> class.
        /// </summary>
        protected TWChart()
        {
            // These defaults apply until CreateChart or Load overwrites them.
            _labelFormat = TWLabelFormat.BULLETS;
            _dataValueFormat = TWDataValueFormat.ABS_COUNT;
            // The list is copied so edits here do not change the user's default colors.
            _definedColors = new List<Color>(UserSettings.DefaultChartColors);
        }

        /// <summary>
        /// Gets the type of the chart.
        /// </summary>
        /// <value>
        /// The type of the chart.
        /// </value>
        public abstract TWChartType ChartType { get; }

        /// <summary>
        /// Shows the results.
        /// </summary>
        /// <param name="results">The results.</param>
        public abstract void ShowResults(TWResults results);
        
        /// <summary>
        /// Defaults the color.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public static Color DefaultColor(int index)
        {
            // The index must be in range of DefaultChartColors.
            return UserSettings.DefaultChartColors[index];
        }

        /// <summary>
        /// Gets the defined classkit colors.
        /// </summary>
        /// <value>
        /// The defined colors.
        /// </value>
        public List<Color> DefinedColors
        {
            get
            {
                return _definedColors;
            }
        }

        /// <summary>
        /// Gets or Sets the color of the chart.
        /// </summary>
        /// <value>
        /// The color of the chart.
        /// </value>
        public TWColorType ChartColorType
        {
            get
            {
                return _colorType;
            }
            set
            {
                _colorType = value;
                // Save is called even when the value has not changed, unlike the other setters.
                Save();
            }
        }

        /// <summary>
        /// Gets or Sets the label format.
        /// </summary>
        /// <value>
        /// The label format.
        /// </value>
        public TWLabelFormat LabelFormat
        {
            get
            {
                return _labelFormat;
            }
            set
            {
                if (_labelFormat != value)
                {
                    _labelFormat = value;
                    Save();
                }
            }
        }

        /// <summary>
        /// Gets or Sets the data value format.
        /// </summary>
        /// <value>
        /// The data value format.
        /// </value>
        public TWDataValueFormat DataValueFormat
        {
            get { return _dataValueFormat; }
            set
            {
                if (_dataValueFormat != value)
                {
                    _dataValueFormat = value;
                    Save();
                }
            }
        }

        public virtual bool IsAnswerAligned { get { return false; } }

        /// <summary>
        /// Recreates the chart shape, same type but new shape to allow updates.
        /// This is usally called during conversions to match line spacing.
        /// </summary>
        internal void Recreate()
        {
            Shape oldShape = myShape;
            // The old shape is renamed before the new "TPChart" is added, so a name lookup finds
            // the new shape rather than the old one.
            oldShape.Name = "OldChartShape";

            //Create new shape then copy the size, tags
            myShape = InsertNewChartShape(this.parent);
            // Only the type tag is copied; the format and color tags are restored when Save runs
            // later.
            myShape.Tags.Add(TWChartTypeTag, oldShape.Tags[TWChartTypeTag]);
            myShape.Left = oldShape.Left;
            myShape.Width = oldShape.Width;
            myShape.Top = oldShape.Top;
            myShape.Height = oldShape.Height;
            //Delete old shape
            oldShape.Delete();
            // The animations pointed to the deleted shape, so they must be rebuilt for the new
            // one.
            SetAnimations();
        }

        /// <summary>
        /// Adds a chart to a polling slide
        /// </summary>
        /// <param name="pollingSlide">The polling slide.</param>
        /// <param name="newChartType">New type of the chart.</param>
        /// <returns></returns>
        internal static TWChart AddChart(PollingSlide pollingSlide, TWChartType newChartType)
        {
            TWChart newChart = InternalAddChart(pollingSlide, pollingSlide, newChartType);
            if (newChart != null)
            {
                pollingSlide.chart = newChart;
                pollingSlide.ResultDisplay = UserSettings.ResultsDisplay;
                newChart.Save();
            }
            pollingSlide.RefreshResults();
            newChart?.SetAnimations();
            return newChart;
        }

        /// <summary>
        /// Internals the add chart.
        /// </summary>
        /// <param name="slide">The slide.</param>
        /// <param name="source">The source.</param>
        /// <param name="newChartType">New type of the chart.</param>
        /// <returns></returns>
        private static TWChart InternalAddChart(TWASlide slide, PollingSlide source, TWChartType newChartType)
        {
            Shape oldShape = slide.FindShape("TPChart");
            TWChart chart = null;
            newChartType = source.ValidateChartType(newChartType);

            SortedList<string, string> newTags = new SortedList<string, string>();
            if (oldShape != null)
            {
                TWChartType oldChartType;
                // The old shape is kept only if its type matches the new one; otherwise its tags
                // are saved and the shape is replaced.
                if (!Enum.TryParse<TWChartType>(oldShape.Tags[TWChartTypeTag], out oldChartType) || oldChartType != newChartType)
                {
                    for (int i = 1; i <= oldShape.Tags.Count; i++)
                    {
                        newTags.Add(oldShape.Tags.Name(i), oldShape.Tags.Value(i));
                    }
                    oldShape.Delete();
                    oldShape = null;
                }
            }

            if (slide is MultipleChoiceResultSlide)
            {
                // Result slides always use name labels and the format that matches the source's
                // ChartValue: written as tags for the new chart shape (PowerPoint gives tag names
                // back upper-case).
                newTags[LabelFormatTag.ToUpperInvariant()] = TWLabelFormat.TEXT.SaveValue();
                newTags[NumberFormatTag.ToUpperInvariant()] = (source.ChartValue == ValvoTia.ChartValueFormat.COUNT ? TWDataValueFormat.ABS_COUNT : TWDataValueFormat.PER_0_DEC).SaveValue();
            }
            
            if (oldShape == null)
            {
                oldShape = InsertNewChartShape(slide);
                foreach (string tag in newTags.Keys)
                {
                    // The old type tag is skipped so the chart's CreateChart can write the new
                    // one.
                    if (tag != TWChartTypeTag)
                    {
                        oldShape.Tags.Add(tag, newTags[tag]);
                    }
                }
            }

            switch (newChartType)
            {
                case TWChartType.RESPONSESONLY:
                    chart = ResponsesOnlyChart.CreateChart(source, oldShape);
                    break;
                case TWChartType.HORIZONTALSTACKBAR:
                    chart = HorizontalChart.CreateChart(source, oldShape);
                    break;
                case TWChartType.VERTICAL:
                    chart = VariableChart.CreateChart(source, oldShape, TWChartType.VERTICAL);
                    break;
                case TWChartType.HORIZONTAL:
                    chart = VariableChart.CreateChart(source, oldShape, TWChartType.HORIZONTAL);
                    break;
                case TWChartType.VARIABLESTACKBAR:
                    chart = VariableChart.CreateChart(source, oldShape, TWChartType.VARIABLESTACKBAR);
                    break;
                case TWChartType.PIE:
                case TWChartType.DOUGHNUT:
                    chart = VariableChart.CreateChart(source, oldShape, newChartType);
                    break;
                case TWChartType.WORDCLOUD:
                    chart = WordCloudChart.CreateChart(source, oldShape);
                    break;
                case TWChartType.HORIZONTALFULLSTACKBAR:
                // These types create no chart, so the method returns null.
                case TWChartType.VERTICALSTACKBAR:
                    break;
            }
            return chart;
        }

        /// <summary>
        /// Adds a chart to a result slide
        /// </summary>
        /// <param name="slide">The slide.</param>
        /// <param name="source">The source.</param>
        /// <param name="newChartType">New type of the chart.</param>
        /// <returns></returns>
        internal static TWChart AddChart(ResultsSlide slide, PollingSlide source, TWChartType newChartType)
        {
            TWChart newChart = InternalAddChart(slide, source, newChartType);
            if (newChart != null)
            {
                slide.chart = newChart;
                newChart.Save();
            }
            // This draws the source's default results, or clears the chart if there are none.
            slide.ShowResults(source.DefaultResults);
            return newChart;
        }

        /// <summary>
        /// Loads the chart from a polling slide
        /// </summary>
        /// <param name="pollingSlide">The slide.</param>
        /// <returns></returns>
        internal static TWChart LoadChart(TWASlide pollingSlide)
        {
            TWChart _chart = null;
            Shape chartShape = pollingSlide.FindShape("TPChart");
            if (chartShape != null)
            {
                TWChartType chartType;
                if (Enum.TryParse<TWChartType>(chartShape.Tags[TWChartTypeTag], out chartType))
                {
                    switch (chartType)
                    {
                        case TWChartType.VERTICAL:
                        case TWChartType.HORIZONTAL:
                        case TWChartType.VARIABLESTACKBAR:
                            _chart = VariableChart.LoadChart(pollingSlide, chartShape);
                            break;
                        case TWChartType.HORIZONTALSTACKBAR:
                            _chart = HorizontalChart.LoadChart(pollingSlide, chartShape);
                            break;
                        // HorizontalFullStackBar shapes are loaded as ResponsesOnlyChart.
                        case TWChartType.HORIZONTALFULLSTACKBAR:
                        case TWChartType.RESPONSESONLY:
                            _chart = ResponsesOnlyChart.LoadChart(pollingSlide, chartShape);
                            break;
                        case TWChartType.WORDCLOUD:
                            _chart = WordCloudChart.LoadChart(pollingSlide, chartShape);
                            break;
                        case TWChartType.VERTICALSTACKBAR:
                        default:
                            // Any unknown type that still parses is drawn as a variable chart.
                            _chart = VariableChart.LoadChart(pollingSlide, chartShape);
                            break;
                    }
                }
                // A missing or unparsable type tag gives a null chart.
                if (_chart != null)
                {
                    _chart.Load();
                }
            }
            return _chart;
        }

        /// <summary>
        /// Saves the chart details
        /// </summary>
        public void Save()
        {
            // Tags.Add overwrites an existing tag with the same name, so calling Save again just
            // updates the values.
            myShape.Tags.Add(LabelFormatTag, _labelFormat.SaveValue());
            myShape.Tags.Add(NumberFormatTag, _dataValueFormat.SaveValue());
            myShape.Tags.Add(ColorTypeTag, _colorType.SaveValue());
            myShape.Tags.Add(RGBColorsTag, _definedColors.SaveValue());
        }

        /// <summary>
        /// Loads the chart details
        /// </summary>
        private void Load()
        {
            Enum.TryParse<TWLabelFormat>(myShape.Tags[LabelFormatTag], out this._labelFormat);
            Enum.TryParse<TWDataValueFormat>(myShape.Tags[NumberFormatTag], out this._dataValueFormat);
            Enum.TryParse<TWColorType>(myShape.Tags[ColorTypeTag], out this._colorType);
            // The defined colors are replaced with whatever is stored; if the tag is absent, the
            // list may end up empty.
            this._definedColors = new List<Color>();
            this._definedColors.LoadValue(myShape.Tags[RGBColorsTag]);
        }

        /// <summary>
        /// Populates the chart.
        /// </summary>
        /// <returns></returns>
        private bool Populate()
        {
            return true;
        }

        /// <summary>
        /// Resets the chart.
        /// </summary>
        /// <returns></returns>
        private bool Reset()
        {
            return true;
        }

        /// <summary>
        /// Clears the chart
        /// </summary>
        /// <returns></returns>
        internal bool Clear()
        {
            Image img = TTChartGenerator.GenerateBlankImage(new System.Drawing.Size((int)myShape.Width * 2, (int)myShape.Height * 2));
            
            string temp = Common.GetTempFileName("png");
            img.Save(temp, ImageFormat.Png);
            myShape.Fill.UserPicture(temp);
            File.Delete(temp);
            return true;
        }

        /// <summary>
        /// Inserts the new chart shape.
        /// </summary>
        /// <param name="slide">The slide.</param>
        /// <returns></returns>
        private static Shape InsertNewChartShape(TWASlide slide)
        {
            // By default the chart fills the right half of the slide, 75% of its height, starting
            // at DEFAULT_CHART_TOP.
            double left = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideWidth / 2 - 5;
            double width = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideWidth / 2;
            double height = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideHeight * .75;
            double top = DEFAULT_CHART_TOP;
            if (slide.SlideType == TPSlideType.MultiChoiceResultSlide)
            {
                // On result slides the chart spans the middle 80% of the width, from 30% to 90% of
                // the height.
                left = slide.PPSlide.Master.Width * 0.1;
                top = slide.PPSlide.Master.Height * 0.3;
                width = slide.PPSlide.Master.Width * 0.8;
                height = slide.PPSlide.Master.Height * 0.6;
            }
            else
            {
                // A saved custom position is stored as fractions of the master size.
                var savedPosition = UserSettings.GetCustomSizePosition("TPChart");
                if (savedPosition != null)
                {
                    left = slide.PPSlide.Master.Width * savedPosition.left;
                    top = slide.PPSlide.Master.Height * savedPosition.top;
                    width = slide.PPSlide.Master.Width * savedPosition.width;
                    height = slide.PPSlide.Master.Height * savedPosition.height;
                }
            }
            Shape chartShape = slide.PPSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, (float)left, (float)top, (float)width, (float)height);
            chartShape.Line.Visible = MsoTriState.msoFalse;
            chartShape.Name = "TPChart";
            // The chart is sent to the back so it does not cover the question and answer text.
            chartShape.ZOrder(MsoZOrderCmd.msoSendToBack);
            return chartShape;
        }

        /// <summary>
        /// Set the chart animation effect
        /// </summary>
        public override void SetAnimations()
        {
            ClearAnimations();
            if (parent is PollingSlide)
            {
                // In results-only mode the chart is hidden; otherwise it appears during the show.
                if (((PollingSlide)parent).ResultDisplay != TWResultDisplay.HIDE)
                {
                    AddAppearAnimation(MsoAnimEffect.msoAnimEffectAppear);
                }
                else
                {
                    this.AddHideAnimation();
                }
            }
        }

        /// <summary>
        /// Position the animation effect
        /// </summary>
        /// <param name="myEffect"></param>
        public override void PositionAnimationEffect(Effect myEffect)
        {
            PollingSlide slide = (PollingSlide)parent;
            if (slide.ResultDisplay == TWResultDisplay.HIDE)
            {
                // In results mode the chart's effect is moved to the start of the sequence.
                myEffect.MoveTo(1);
            }
            else if (slide.ResultDisplay == TWResultDisplay.DURING_POLLING)
            {
                Effect numberEffect = FindEffect("TPPolling", MsoTriState.msoFalse, false);
                // In polling-only mode the chart appears 0.5 s after the polling effect.
                myEffect.Timing.TriggerDelayTime = 0.5f;
                if (numberEffect != null)
                {
                    myEffect.MoveAfter(numberEffect);
                }
            }
            else
            {
                Effect numberEffect = FindEffect("TPPolling", MsoTriState.msoTrue, true);
                if (numberEffect != null)
                {
                    myEffect.MoveAfter(numberEffect);
                }
            }
            // An animated ranking table follows the chart's show or hide mode.
            RankingTable ranking = RankingTable.Load(slide);
            if (ranking != null &&
                 ranking.IsAnimated)
            {
                ranking.ClearAnimations();
                if (slide.ResultDisplay == TWResultDisplay.HIDE)
                {
                    ranking.AddHideAnimation();
                }
                else
                {
                    ranking.AddAppearAnimation(MsoAnimEffect.msoAnimEffectAppear);
                }
            }
        }

        /// <summary>
        /// Builds the chart colors from configured options
        /// </summary>
        /// <param name="results">The results.</param>
        /// <returns></returns>
        internal List<Color> ChartColors(TWResults results)
        {
            List<Color> _colors = new List<Color>();
            
            if (_colorType == TWColorType.CORRECTINCORRECT)
            {
                foreach (var result in results.results)
                {
                    // If the question has no correct answer, every bar is blue.
                    if (!results.hasCorrect)
                    {
                        _colors.Add(Color.Blue);
                    }
                    else
                    {
                        if (result.isCorrect)
                        {
                            _colors.Add(Color.Green);
                        }
                        else
                        {
                            _colors.Add(Color.Red);
                        }
                    }
                }
            }
            else if(_colorType == TWColorType.DEFINED)
            {
                // This returns the live _definedColors list, so the caller gets the same list
                // object, not a copy.
                _colors = _definedColors;
            }
            else
            {
                // Theme mode uses the six accent colors, in order.
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent1).RGB)));
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent2).RGB)));
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent3).RGB)));
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent4).RGB)));
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent5).RGB)));
                _colors.Add(Color.FromArgb(PPConvenience.FixColor(parent.PPSlide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent6).RGB)));
            }
            return _colors;
        }
    }
}

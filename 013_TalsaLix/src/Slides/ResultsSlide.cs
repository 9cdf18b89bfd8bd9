/*
 * Base class for PowerPoint slides that show poll results as a chart, and the code that redraws
 * that chart when its shape is resized or the color scheme changes. LoadSlide reads the slide's
 * type tag, hands loading to the matching subclass and then attaches a chart.
 * HandleWindowSelectionChange records the selected shape names, and the size of a single selected
 * shape, in the shared ControlModule.LastSelection. ProcessLastSelectionData later compares that
 * record with the current "TPChart" shape and calls ShowResults(null) to redraw.
 * InsertNewChartShape creates that "TPChart" rectangle.
 */
using TalsaLix.TaskPane;
using TalsaLix.TWCharts;
using TalsaLix.Utilities;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ValvoTia;
using ValvoTia.ZenriVex.Models;

using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace TalsaLix.Slides
{
    internal abstract class ResultsSlide : TWASlide, IChartSlide, ILinkedSlide
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        internal TWChart chart;

        public const string SOURCE_TAG = "SourceGUID";
        public const string STORED_RESULTS = "StoredResults";
        public abstract TWAPollingType PollingType { get; }

        public abstract ChartValueFormat ChartValue { get; }

        public abstract string PrimarySource
        {
            get;
            set;
        }

        public abstract void ShowResults(TWResults results);

        public static ResultsSlide LoadSlide(Slide slide)
        {
            ResultsSlide result = null;

            TPSlideType pollType = TPSlideType.MultiChoiceResultSlide;
            // If the tag is missing or does not parse, retrieved is false and the method returns
            // null. Only MultiChoiceResultSlide is handled here; any other parsed type also yields
            // null.
            bool retrieved = Enum.TryParse(slide.Tags[SLIDE_TYPE_TAG], out pollType);

            if (retrieved && pollType == TPSlideType.MultiChoiceResultSlide)
            {
                result = MultipleChoiceResultSlide.LoadSlide(slide);
            }

            if (result != null)
            {
                // The chart is attached only after a subclass has loaded, so a null result never
                // reaches TWChart.LoadChart.
                result.chart = TWChart.LoadChart(result);
            }

            return result;
        }

        public override void HandleWindowSelectionChange(Selection sel)
        {
            ControlModule.LastSelectionData lSel = null;

            // clear settings button if another slide has focus
            if (ControlModule.LastSelection != null && ControlModule.LastSelection.SelectedSlide != this)
            {
                // The previous slide first processes its stored selection, so a resize made there
                // still triggers a redraw before the shared record is dropped.
                ControlModule.LastSelection.SelectedSlide.ProcessLastSelectionData(ControlModule.LastSelection, true);
                ControlModule.LastSelection = null;
            }

            // if it's a valid selection, save off the information to determine if it changes
            if (sel != null && (sel.Type == PpSelectionType.ppSelectionShapes || sel.Type == PpSelectionType.ppSelectionText))
            {
                lSel = new ControlModule.LastSelectionData();
                lSel.SelectedSlide = this;

                for (int i = 1; i <= sel.ShapeRange.Count; i++)
                {
                    lSel.ShapeNames.Add(sel.ShapeRange[i].Name);
                    // Position and size are recorded only when exactly one shape is selected. With
                    // several shapes selected they keep their defaults.
                    if (sel.ShapeRange.Count == 1)
                    {
                        lSel.ShapeLocation = new PointF(sel.ShapeRange[i].Left, sel.ShapeRange[i].Top);
                        lSel.ShapeSize = new PointF(sel.ShapeRange[i].Width, sel.ShapeRange[i].Height);
                    }
                }
            }

            if (lSel == null)
            {
                // if not, clear the settings button
                ProcessLastSelectionData(ControlModule.LastSelection, true);
                TaskPaneModule.SettingsPane.UpdatePanel();
                ControlModule.LastSelection = null;
            }
            else if (ControlModule.LastSelection != null)
            {
                // otherwise, decide if the selection is different from the current one (selecting multiple objects)
                foreach (string name in lSel.ShapeNames)
                {
                    // Names still selected are removed from the old record. Any name left over was
                    // deselected. For example, old {TPChart, Title} and new {Title} leaves
                    // TPChart, so the old selection is processed.
                    if (ControlModule.LastSelection.ShapeNames.Contains(name))
                    {
                        ControlModule.LastSelection.ShapeNames.Remove(name);
                    }
                }

                if (ControlModule.LastSelection.ShapeNames.Count > 0)
                {
                    ProcessLastSelectionData(ControlModule.LastSelection, true);
                    TaskPaneModule.SettingsPane.UpdatePanel();
                }
            }

            // The shared record is always replaced at the end, and is null when the selection
            // holds no shapes or text.
            ControlModule.LastSelection = lSel;
        }

        public override void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged)
        {
            // if the only thing selected is the base shape, then update the results to reflect the new look at the next selection
            if (ControlModule.LastSelection != null && ControlModule.LastSelection.ShapeNames[0] == "TPChart"
                && ControlModule.LastSelection.ShapeNames.Count == 1)
            {
                Shape shape = FindShape("TPChart");

                // A size that differs from the one recorded at selection means the chart was
                // resized. Storing the new size afterward stops the next check from redrawing
                // again.
                if (ControlModule.LastSelection.ShapeSize != new PointF(shape.Width, shape.Height))
                {
                    ShowResults(null);
                    ControlModule.LastSelection.ShapeSize = new PointF(shape.Width, shape.Height);
                }
            }
        }

        internal override void HandleColorSchemeChanged()
        {
            base.HandleColorSchemeChanged();

            ShowResults(null);
        }

        protected static Shape InsertNewChartShape(Slide slide)
        {
            // The chart uses 80% of the slide width, centred, and 75% of the slide height. For a
            // 960 by 540 slide this gives left 96, width 768 and height 405.
            float left = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideWidth * 0.1f;
            float width = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideWidth * 0.8f;
            float height = ControlModule.powerPointApp.ActivePresentation.PageSetup.SlideHeight * 0.75f;
            float top = TWChart.DEFAULT_CHART_TOP;

            Shape newShape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, left, top, width, height);
            newShape.Line.Visible = MsoTriState.msoFalse;
            // ProcessLastSelectionData looks up this exact name. Sending the shape to the back
            // keeps the other slide shapes drawn above it.
            newShape.Name = "TPChart";
            newShape.ZOrder(MsoZOrderCmd.msoSendToBack);

            return newShape;
        }

        protected List<Color> GetSchemeColors()
        {
            // Returns accents 1 to 6 in order. Each RGB value passes through
            // PPConvenience.FixColor before Color.FromArgb.
            return new List<Color>
            {
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent1).RGB)),
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent2).RGB)),
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent3).RGB)),
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent4).RGB)),
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent5).RGB)),
                Color.FromArgb(PPConvenience.FixColor(_slide.ThemeColorScheme.Colors(MsoThemeColorSchemeIndex.msoThemeAccent6).RGB))
            };
        }

        protected ResultsSlide() : base() {}

        internal class ResultsOptions
        {
            /// <summary>
            /// Set from the slide id given to the constructor.
            /// </summary>
            public string primarySource;

            public ResultsOptions(string slideId)
            {
                primarySource = slideId;
            }
        }
    }
}

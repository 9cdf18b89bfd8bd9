using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.Utilities;
using TTChartEngine;
using ValvoTia;
using ValvoTia.ZenriVex;
using ValvoTia.ZenriVex.Models;

namespace TalsaLix.SlideObjects
{
    /// <summary>
    /// The picture of a hot-spot slide (shape "TWHotSpotShape") and the transparent shape over it
    /// on which the responses are plotted.
    /// </summary>
    internal class HotSpotImage : TWSlideObject
    {
        public const string shapeName = "TWHotSpotShape";
        internal const string PlotShapeName = "TWHotSpotPlotShape";

        private HotSpotImage(HotSpotSlide slide, Shape image)
        {
            parent = slide;
            myShape = image;
        }

        private Shape PlotShape
        {
            get { return parent.FindShape(PlotShapeName); }
        }

        /// <summary>
        /// Takes the slide's picture as the hot-spot image and lays the plot shape over it.
        /// </summary>
        public static HotSpotImage Create(HotSpotSlide slide, Shape image)
        {
            image.Name = shapeName;
            TWSlideObject.Delete(slide, PlotShapeName);
            Shape plot = slide.PPSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, image.Left, image.Top, image.Width, image.Height);
            plot.Name = PlotShapeName;
            plot.Line.Visible = MsoTriState.msoFalse;
            plot.Fill.Visible = MsoTriState.msoFalse;
            HotSpotImage hotSpotImage = new HotSpotImage(slide, image);
            hotSpotImage.SetAnimations();
            return hotSpotImage;
        }

        public static HotSpotImage Load(HotSpotSlide slide)
        {
            Shape image = slide.FindShape(shapeName);
            return image == null ? null : new HotSpotImage(slide, image);
        }

        /// <summary>
        /// The plot shows while polling (live results), after polling, or not at all, as the
        /// slide's result display says.
        /// </summary>
        public override void SetAnimations()
        {
            Shape plot = PlotShape;
            if (plot == null)
            {
                return;
            }
            ClearAnimations(parent.PPSlide, plot);
            TWResultDisplay display = ((PollingSlide)parent).ResultDisplay;
            Effect effect = AddAppearAnimation(parent.PPSlide, plot, MsoAnimEffect.msoAnimEffectAppear, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 0.5f, 0f);
            if (display == TWResultDisplay.HIDE)
            {
                effect.Exit = MsoTriState.msoTrue;
                effect.MoveTo(1);
                return;
            }
            Effect after = FindEffect(TWPolling.shapeName, display == TWResultDisplay.DURING_POLLING ? MsoTriState.msoFalse : MsoTriState.msoTrue, true);
            if (after != null)
            {
                effect.MoveAfter(after);
            }
        }

        /// <summary>
        /// The picture as PNG bytes, sent to participants with the question.
        /// </summary>
        public byte[] FetchImageData()
        {
            string temp = Common.GetTempFileName("png");
            myShape.Export(temp, PpShapeFormat.ppShapeFormatPNG);
            byte[] data = File.ReadAllBytes(temp);
            File.Delete(temp);
            return data;
        }

        /// <summary>
        /// Plots the responses (image fractions) over the picture, with the correct areas when
        /// they are to be shown.
        /// </summary>
        public void ShowPlots(TWResults results, TWHotSpotQuestionModel question)
        {
            Shape plot = PlotShape;
            if (plot == null)
            {
                return;
            }
            plot.Left = myShape.Left;
            plot.Top = myShape.Top;
            plot.Width = myShape.Width;
            plot.Height = myShape.Height;

            TTChartGenerator generator = new TTChartGenerator
            {
                BackgroundColor = Color.Transparent,
                correctPoints = results.correctPoints,
                incorrectPoints = results.incorrectPoints,
                otherPoints = results.otherPoints
            };
            if (question.showCorrectAnswerAreas.ToBoolean())
            {
                generator.correctAreas = question.areas.group.SelectMany(g => g.shapes).Select(s => s.RawRectangle).ToList();
            }
            PPConvenience.FillWithPicture(plot, generator.GenerateImage(new TTChartResults(), new Size((int)plot.Width * 2, (int)plot.Height * 2), TTChartGenerator.TTChartEngineType.Plot));
        }

        public void Clear()
        {
            Shape plot = PlotShape;
            if (plot != null)
            {
                PPConvenience.FillWithPicture(plot, TTChartGenerator.GenerateBlankImage(new Size((int)plot.Width * 2, (int)plot.Height * 2)));
            }
        }
    }
}

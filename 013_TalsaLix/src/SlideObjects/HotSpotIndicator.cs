using System.Drawing;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.Utilities;

namespace TalsaLix.SlideObjects
{
    /// <summary>
    /// A correct area of a hot-spot slide: a rectangle "TWHSIShape_n" the presenter places over the
    /// picture. The areas' positions relative to the picture make the question's correct areas;
    /// the rectangle itself fades in once polling has closed.
    /// </summary>
    internal class HotSpotIndicator : TWSlideObject
    {
        internal const string ShapePrefix = "TWHSIShape_";

        private HotSpotIndicator(HotSpotSlide slide, Shape shape)
        {
            parent = slide;
            myShape = shape;
        }

        /// <summary>
        /// Adds a new area in the middle of the picture.
        /// </summary>
        public static HotSpotIndicator Create(HotSpotSlide slide)
        {
            Shape image = slide.FindShape(HotSpotImage.shapeName);
            if (image == null)
            {
                return null;
            }
            int number = 1;
            while (slide.FindShape(ShapePrefix + number) != null)
            {
                number++;
            }
            Shape shape = slide.PPSlide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, image.Left + image.Width * 0.4f, image.Top + image.Height * 0.4f,
                image.Width * 0.2f, image.Height * 0.2f);
            shape.Name = ShapePrefix + number;
            shape.Fill.Visible = MsoTriState.msoFalse;
            shape.Line.Weight = 3f;
            shape.Line.ForeColor.RGB = PPConvenience.FixColor(Color.Green.ToArgb());
            HotSpotIndicator indicator = new HotSpotIndicator(slide, shape);
            indicator.SetAnimations();
            return indicator;
        }

        public static HotSpotIndicator Load(HotSpotSlide slide, Shape shape)
        {
            return new HotSpotIndicator(slide, shape);
        }

        public override void SetAnimations()
        {
            ClearAnimations();
            AddAppearAnimation(MsoAnimEffect.msoAnimEffectFade);
        }
    }
}

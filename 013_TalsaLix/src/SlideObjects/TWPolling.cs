using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace TalsaLix.SlideObjects
{
    /// <summary>
    /// The polling shape of a polling slide: a small label beside the slide (outside the part the
    /// show displays) whose entrance effect opens polling and whose exit effect closes it, each on
    /// its own click (see PollingSlide.HandleOnNext).
    /// </summary>
    internal class TWPolling : TWSlideObject
    {
        public const string shapeName = "TPPolling";

        private TWPolling(PollingSlide slide, Shape shape)
        {
            parent = slide;
            myShape = shape;
        }

        /// <summary>
        /// Adds the polling shape, or reuses the one the slide has, and sets its effects.
        /// </summary>
        public static TWPolling Create(PollingSlide slide)
        {
            TWPolling polling = Load(slide);
            if (polling == null)
            {
                Shape shape = slide.PPSlide.Shapes.AddLabel(MsoTextOrientation.msoTextOrientationHorizontal, -110f, 10f, 100f, 20f);
                shape.Name = shapeName;
                shape.TextFrame.TextRange.Text = "Polling";
                polling = new TWPolling(slide, shape);
            }
            polling.SetAnimations();
            return polling;
        }

        public static TWPolling Load(PollingSlide slide)
        {
            Shape shape = slide.FindShape(shapeName);
            return shape == null ? null : new TWPolling(slide, shape);
        }

        /// <summary>
        /// Opening goes first in the sequence and closing on the next click.
        /// </summary>
        public override void SetAnimations()
        {
            ClearAnimations();
            Effect open = AddAppearAnimation(parent.PPSlide, myShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimTriggerType.msoAnimTriggerOnPageClick, 0.5f, 0f);
            open.MoveTo(1);
            Effect close = AddAppearAnimation(parent.PPSlide, myShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimTriggerType.msoAnimTriggerOnPageClick, 0.5f, 0f);
            close.Exit = MsoTriState.msoTrue;
            close.MoveAfter(open);
        }
    }
}

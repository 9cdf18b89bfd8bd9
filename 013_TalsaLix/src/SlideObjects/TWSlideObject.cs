using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PelvoZo;

namespace TalsaLix.SlideObjects
{
    /// <summary>
    /// A shape a slide owns (chart, polling shape, countdown, indicators...) and its effects in the
    /// slide's main animation sequence.
    /// </summary>
    internal abstract class TWSlideObject
    {
        protected internal TWASlide parent;
        protected internal Shape myShape;

        /// <summary>
        /// By default the shape appears when polling closes.
        /// </summary>
        public virtual void SetAnimations()
        {
            ClearAnimations();
            AddAppearAnimation(MsoAnimEffect.msoAnimEffectAppear);
        }

        /// <summary>
        /// Places a newly added effect of this shape in the sequence; by default right after the
        /// effect that closes polling.
        /// </summary>
        public virtual void PositionAnimationEffect(Effect myEffect)
        {
            Effect closing = FindEffect(TWPolling.shapeName, MsoTriState.msoTrue, true);
            if (closing != null)
            {
                myEffect.MoveAfter(closing);
            }
        }

        public void ClearAnimations()
        {
            ClearAnimations(parent.PPSlide, myShape);
        }

        /// <summary>
        /// Adds an entrance effect that runs with the previous one, then positions it.
        /// </summary>
        public Effect AddAppearAnimation(MsoAnimEffect effectId)
        {
            Effect effect = AddAppearAnimation(parent.PPSlide, myShape, effectId, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 0.5f, 0f);
            PositionAnimationEffect(effect);
            return effect;
        }

        /// <summary>
        /// Adds an exit effect that runs with the previous one, then positions it.
        /// </summary>
        public Effect AddHideAnimation()
        {
            Effect effect = AddAppearAnimation(parent.PPSlide, myShape, MsoAnimEffect.msoAnimEffectAppear, MsoAnimTriggerType.msoAnimTriggerWithPrevious, 0.5f, 0f);
            effect.Exit = MsoTriState.msoTrue;
            PositionAnimationEffect(effect);
            return effect;
        }

        /// <summary>
        /// The first (or last) entrance or exit effect of the named shape, or null.
        /// </summary>
        public Effect FindEffect(string shapeName, MsoTriState exit, bool last)
        {
            Sequence sequence = parent.PPSlide.TimeLine.MainSequence;
            Effect found = null;
            for (int i = 1; i <= sequence.Count; i++)
            {
                Effect effect = sequence[i];
                if (effect.Shape != null && effect.Shape.Name == shapeName && effect.Exit == exit)
                {
                    found = effect;
                    if (!last)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        public Effect FindEffectForShape(MsoTriState exit, bool last)
        {
            return FindEffect(myShape.Name, exit, last);
        }

        public virtual void Dispose()
        {
            parent = null;
            myShape = null;
        }

        #region Static helpers

        /// <summary>
        /// Deletes the named shape of the slide with its effects.
        /// </summary>
        public static void Delete(TWASlide slide, string shapeName)
        {
            Shape shape = slide.FindShape(shapeName);
            if (shape != null)
            {
                ClearAnimations(slide.PPSlide, shape);
                shape.Delete();
            }
        }

        /// <summary>
        /// Removes every main-sequence effect of the shape.
        /// </summary>
        public static void ClearAnimations(Slide slide, Shape shape)
        {
            Sequence sequence = slide.TimeLine.MainSequence;
            for (int i = sequence.Count; i >= 1; i--)
            {
                if (sequence[i].Shape != null && sequence[i].Shape.Name == shape.Name)
                {
                    sequence[i].Delete();
                }
            }
        }

        public static Effect AddAppearAnimation(Slide slide, Shape shape, MsoAnimEffect effectId, MsoAnimTriggerType trigger, float duration, float delay)
        {
            Effect effect = slide.TimeLine.MainSequence.AddEffect(shape, effectId, MsoAnimateByLevel.msoAnimateLevelNone, trigger);
            effect.Timing.Duration = duration;
            effect.Timing.TriggerDelayTime = delay;
            return effect;
        }

        public static Effect AddDirectionAnimation(Slide slide, Shape shape, MsoAnimEffect effectId, MsoAnimTriggerType trigger, float duration, float delay, MsoAnimDirection direction)
        {
            Effect effect = AddAppearAnimation(slide, shape, effectId, trigger, duration, delay);
            effect.EffectParameters.Direction = direction;
            return effect;
        }

        /// <summary>
        /// An emphasis effect (e.g. a flash) on a shape already shown.
        /// </summary>
        public static Effect AddEffectAnimation(Slide slide, Shape shape, MsoAnimEffect effectId, MsoAnimTriggerType trigger, float duration, float delay)
        {
            return AddAppearAnimation(slide, shape, effectId, trigger, duration, delay);
        }

        /// <summary>
        /// The shape's bounds as fractions of the slide size, under the shape's name.
        /// </summary>
        public static UserSettings.SizePosition GetSizePosition(Shape shape, Slide slide)
        {
            return new UserSettings.SizePosition(shape.Name, shape.Left / slide.Master.Width, shape.Top / slide.Master.Height,
                shape.Width / slide.Master.Width, shape.Height / slide.Master.Height);
        }

        #endregion Static helpers
    }
}

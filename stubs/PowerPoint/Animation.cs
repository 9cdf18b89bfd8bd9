// Stand-in for the PowerPoint host's animation time line (Microsoft.Office.Interop.PowerPoint): a plain
// in-memory main sequence of effects. Each effect triggered on a page click starts a new click; click 0
// holds the effects that run as the slide starts. Nothing is played.
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Keeps a slide's main sequence as one ordered list of effects. Each effect triggered on a
    /// page click counts as a new click, so an effect's click number is how many such effects stand
    /// up to and including it. Effects before the first of them have click 0. Adding, moving and
    /// deleting effects only reorders that list.
    /// </summary>
    public class TimeLine
    {
        internal TimeLine()
        {
            MainSequence = new Sequence();
        }

        public Sequence MainSequence { get; }
    }

    public class Sequence : OneBasedCollection<Effect>
    {
        internal int ClickCount
        {
            get { return items.Count(e => e.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick); }
        }

        internal int ClickOf(Effect effect)
        {
            return items.Take(items.IndexOf(effect) + 1).Count(e => e.Timing.TriggerType == MsoAnimTriggerType.msoAnimTriggerOnPageClick);
        }

        /// <summary>The first effect of the given click, or null when that click has none.</summary>
        public Effect FindFirstAnimationForClick(int click)
        {
            return items.FirstOrDefault(e => ClickOf(e) == click);
        }

        public Effect AddEffect(Shape Shape, MsoAnimEffect effectId, MsoAnimateByLevel Level = MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType trigger = MsoAnimTriggerType.msoAnimTriggerOnPageClick, int Index = -1)
        {
            Effect effect = new Effect(this, Shape);
            effect.Timing.TriggerType = trigger;
            items.Insert(Index < 1 || Index > items.Count ? items.Count : Index - 1, effect);
            return effect;
        }
    }

    public class Effect
    {
        private readonly Sequence sequence;
        internal readonly Shape shape;

        internal Effect(Sequence sequence, Shape shape)
        {
            this.sequence = sequence;
            this.shape = shape;
        }

        public Shape Shape
        {
            get { return shape; }
        }

        public MsoTriState Exit { get; set; } = MsoTriState.msoFalse;
        public Timing Timing { get; } = new Timing();
        public EffectParameters EffectParameters { get; } = new EffectParameters();

        public int Index
        {
            get { return sequence.items.IndexOf(this) + 1; }
        }

        public void MoveTo(int toPos)
        {
            sequence.items.Remove(this);
            sequence.items.Insert(System.Math.Min(toPos - 1, sequence.items.Count), this);
        }

        public void MoveAfter(Effect Effect)
        {
            sequence.items.Remove(this);
            sequence.items.Insert(sequence.items.IndexOf(Effect) + 1, this);
        }

        public void Delete()
        {
            sequence.items.Remove(this);
        }
    }

    public class Timing
    {
        public float Duration { get; set; } = 0.5f;
        public float TriggerDelayTime { get; set; }
        public MsoAnimTriggerType TriggerType { get; set; } = MsoAnimTriggerType.msoAnimTriggerOnPageClick;
    }

    public class EffectParameters
    {
        public MsoAnimDirection Direction { get; set; }
    }
}

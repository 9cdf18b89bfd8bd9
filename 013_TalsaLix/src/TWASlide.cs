using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;
using TalsaLix.Slides;
using TalsaLix.Utilities;

namespace TalsaLix
{
    /// <summary>
    /// Abstract base of every slide wrapper. A slide's kind is kept in its type tag; the wrapper
    /// holds the PowerPoint slide and offers the shape, effect and tag helpers the slides share.
    /// </summary>
    internal abstract class TWASlide
    {
        /// <summary>
        /// Tag holding the slide type. Legacy slides carry the same tag (read as "TYPE").
        /// </summary>
        public const string SLIDE_TYPE_TAG = "Type";
        public const string GUID_TAG = "SlideGUID";

        protected internal Slide _slide;
        protected internal TPSlideType _slideType;
        protected internal bool _isDirty;

        private bool isDisposed;
        private bool blockDispose;
        private bool disposePending;

        /// <summary>
        /// Raised when the slide's settings change, so views of the slide can refresh.
        /// </summary>
        public event EventHandler Update;

        public Slide PPSlide
        {
            get { return _slide; }
        }

        public TPSlideType SlideType
        {
            get { return _slideType; }
        }

        public abstract string SlideTypeText { get; }

        public virtual string SlideTypeIcon
        {
            get { return string.Empty; }
        }

        public bool IsDisposed
        {
            get { return isDisposed; }
        }

        /// <summary>
        /// While set, Dispose is put off until it is cleared, so interop reads in progress keep
        /// their slide.
        /// </summary>
        public bool BlockDispose
        {
            get { return blockDispose; }
            set
            {
                blockDispose = value;
                if (!value && disposePending)
                {
                    Dispose();
                }
            }
        }

        public IChartSlide ChartSlide
        {
            get { return this as IChartSlide; }
        }

        public PollingSlide PollingSlide
        {
            get { return this as PollingSlide; }
        }

        public LeaderSlide LeaderSlide
        {
            get { return this as LeaderSlide; }
        }

        public virtual string LorvoniaQuestionID
        {
            get { return _slide.Tags[GUID_TAG]; }
            set { _slide.Tags.Add(GUID_TAG, value); }
        }

        /// <summary>
        /// Writes the slide type tag (an unknown type, read as PowerPointSlide, keeps its tag).
        /// </summary>
        public virtual void Save()
        {
            if (_slideType != TPSlideType.PowerPointSlide)
            {
                _slide.Tags.Add(SLIDE_TYPE_TAG, _slideType.SaveValue());
            }
            _isDirty = false;
        }

        /// <summary>
        /// Releases the slide. Returns true only when this call disposed it.
        /// </summary>
        public virtual bool Dispose()
        {
            if (isDisposed)
            {
                return false;
            }
            if (blockDispose)
            {
                disposePending = true;
                return false;
            }

            disposePending = false;
            isDisposed = true;
            if (_slide != null && Marshal.IsComObject(_slide))
            {
                Marshal.ReleaseComObject(_slide);
            }
            return true;
        }

        /// <summary>
        /// Called when the show moves to this slide. Returns true when the slide handles the show
        /// itself; false lets the caller share a screenshot of it instead.
        /// </summary>
        internal virtual bool HandleNextSlide()
        {
            return false;
        }

        internal virtual void HandleOnNext()
        {
        }

        internal virtual void HandleOnPrevious()
        {
        }

        internal virtual void HandleColorSchemeChanged()
        {
        }

        public abstract void HandleWindowSelectionChange(Selection sel);

        public abstract void ProcessLastSelectionData(ControlModule.LastSelectionData sel, bool selectionChanged);

        public virtual void ConvertMacSlide(TWPresentation.ConvertData convertData)
        {
        }

        protected void OnUpdate(EventArgs e = null)
        {
            Update?.Invoke(this, e ?? EventArgs.Empty);
        }

        #region Shapes and effects

        /// <summary>
        /// Finds a shape by name on the slide, also inside groups.
        /// </summary>
        public Shape FindShape(string name)
        {
            return PPConvenience.FindShape(_slide, name);
        }

        /// <summary>
        /// The slide's shapes whose names start with the prefix, in slide order.
        /// </summary>
        public List<Shape> FindShapes(string prefix)
        {
            return PPConvenience.FindAllShapeStartsWith(_slide, prefix);
        }

        /// <summary>
        /// The main-sequence effects whose shape names start with the prefix, in sequence order.
        /// </summary>
        public List<Effect> FindEffects(string prefix)
        {
            List<Effect> effects = new List<Effect>();
            Sequence sequence = _slide.TimeLine.MainSequence;
            for (int i = 1; i <= sequence.Count; i++)
            {
                Effect effect = sequence[i];
                if (effect.Shape != null && effect.Shape.Name.StartsWith(prefix))
                {
                    effects.Add(effect);
                }
            }
            return effects;
        }

        public static Shape FindGroupShape(GroupShapes items, string name)
        {
            for (int i = 1; i <= items.Count; i++)
            {
                if (items[i].Name == name)
                {
                    return items[i];
                }
            }
            return null;
        }

        #endregion Shapes and effects

        #region Slides

        /// <summary>
        /// Inserts a new slide with the given layout at the index (1-based).
        /// </summary>
        public static Slide GenerateSlide(Presentation presentation, int index, PpSlideLayout layout)
        {
            return presentation.Slides.Add(index, layout);
        }

        /// <summary>
        /// Shows the slide: in the running show when there is one, otherwise in the editor.
        /// </summary>
        public void Goto()
        {
            Application app = ControlModule.powerPointApp;
            if (app.SlideShowWindows.Count > 0)
            {
                app.SlideShowWindows[1].View.GotoSlide(_slide.SlideIndex);
            }
            else
            {
                app.ActiveWindow.View.GotoSlide(_slide.SlideIndex);
            }
        }

        /// <summary>
        /// Turns the slide back into a plain slide by removing its polling tags.
        /// </summary>
        protected void DemoteSlide()
        {
            foreach (string tag in new[] { SLIDE_TYPE_TAG, GUID_TAG, PollingSlide.QUESTION_DATA_TAG, PollingSlide.LIVE_CHARTING_TAG })
            {
                _slide.Tags.Delete(tag);
            }
            _slideType = TPSlideType.PowerPointSlide;
        }

        public static TWASlide LoadSlide(Slide slide)
        {
            return ConditionalLoadSlide(slide, null);
        }

        /// <summary>
        /// Loads the wrapper class for the slide's type tag. Untagged slides, and slides whose type
        /// is not in types (when given), give null; tagged types with no class give an
        /// UnsupportedSlide.
        /// </summary>
        public static TWASlide ConditionalLoadSlide(Slide slide, TPSlideType[] types)
        {
            string tag = slide.Tags[SLIDE_TYPE_TAG];
            if (string.IsNullOrEmpty(tag))
            {
                return null;
            }

            TPSlideType type;
            Enum.TryParse(tag, out type);
            if (types != null && !types.Contains(type))
            {
                return null;
            }

            TWASlide twSlide = null;
            if (type.DoesSupportPolling())
            {
                twSlide = PollingSlide.LoadSlide(slide);
            }
            else
            {
                switch (type)
                {
                    case TPSlideType.MultiChoiceResultSlide:
                        twSlide = ResultsSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.TeamLeaderboardSlide:
                        twSlide = TeamLeaderSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.ParticipantLeaderboardSlide:
                        twSlide = ParticipantLeaderSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.TeamMVPSlide:
                        twSlide = TeamMVPSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.DojoTeamLeaderboardSlide:
                        twSlide = DojoTeamLeaderSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.DojoParticipantLeaderboardSlide:
                        twSlide = DojoParticipantLeaderSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.DojoTeamMVPSlide:
                        twSlide = DojoTeamMVPSlide.LoadSlide(slide);
                        break;
                    case TPSlideType.JoinSlide:
                        twSlide = JoinSlide.LoadSlide(slide);
                        break;
                }
            }

            return twSlide ?? UnsupportedSlide.LoadSlide(slide, type);
        }

        #endregion Slides
    }
}

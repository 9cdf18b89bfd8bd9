/*
 * Wraps a PowerPoint slide of a given slide type under the label "Unsupported", with no reaction
 * to selection changes.
 */
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using NLog;
using static TalsaLix.ControlModule;

namespace TalsaLix
{
    class UnsupportedSlide : TWASlide
    {
        /// <summary>
        /// No tags are read and no shapes are checked; the caller supplies the type, so any slide
        /// can be wrapped.
        /// </summary>
        public static UnsupportedSlide LoadSlide(Slide slide, Slides.TPSlideType type)
        {
            return new UnsupportedSlide() { _slide = slide, _slideType = type };
        }

        public override string SlideTypeText
        {
            get
            {
                return "Unsupported";
            }
        }

        public override void HandleWindowSelectionChange(Selection sel)
        {
            return;
        }

        public override void ProcessLastSelectionData(LastSelectionData sel, bool selectionChanged)
        {
        }
    }
}

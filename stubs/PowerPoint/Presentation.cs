// Stand-in for the PowerPoint host's presentations and slides (Microsoft.Office.Interop.PowerPoint):
// a plain in-memory replacement that keeps what the add-in sets and gives it back; it draws nothing.
// Collections are 1-based. A deleted slide or shape throws the COMException PowerPoint throws for an
// object that no longer exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>What the host's collections share: 1-based, with Count, the Index-th item and foreach, which runs
    /// over a copy, so the loop may delete what it visits.</summary>
    public abstract class OneBasedCollection<T> : IEnumerable
    {
        internal readonly List<T> items = new List<T>();

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int Index]
        {
            // An index outside 1 to Count throws ArgumentOutOfRangeException from the list here,
            // where PowerPoint raises a COMException.
            get { return items[Index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }
    }

    public class Presentation
    {
        internal readonly Application application;
        internal int nextSlideId = 256;

        internal Presentation(Application application, string name)
        {
            this.application = application;
            Name = name;
            Slides = new Slides(this);
            Master = new Master(this);
        }

        /// <summary>
        /// Settable in this stub; in PowerPoint a presentation's Name is read-only and comes from
        /// its file name.
        /// </summary>
        public string Name { get; set; }
        public Slides Slides { get; }
        public PageSetup PageSetup { get; } = new PageSetup();
        public Tags Tags { get; } = new Tags();
        /// <summary>
        /// This is never assigned, so it is always null here; in PowerPoint it is the window of the
        /// presentation's running slide show.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; }
        internal Master Master { get; }

        internal static COMException Gone()
        {
            return new COMException("The object does not exist.", -2147188720);
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; } = 960;
        public float SlideHeight { get; set; } = 540;
    }

    public class Master
    {
        private readonly Presentation presentation;

        internal Master(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public float Width
        {
            get { return presentation.PageSetup.SlideWidth; }
        }

        public float Height
        {
            get { return presentation.PageSetup.SlideHeight; }
        }
    }

    public class Slides : OneBasedCollection<Slide>
    {
        private readonly Presentation presentation;

        internal Slides(Presentation presentation)
        {
            this.presentation = presentation;
        }

        /// <summary>Inserts a slide at Index; a ppLayoutText slide comes with its title and body placeholders.</summary>
        public Slide Add(int Index, PpSlideLayout Layout)
        {
            Slide slide = new Slide(presentation, presentation.nextSlideId++);
            // An out-of-range Index is clamped to the ends of the list here, so 0 inserts first
            // and Count + 5 appends; PowerPoint rejects an Index above Count + 1 with an error.
            items.Insert(Math.Max(0, Math.Min(Index - 1, items.Count)), slide);
            if (Layout == PpSlideLayout.ppLayoutText)
            {
                float width = presentation.PageSetup.SlideWidth;
                float height = presentation.PageSetup.SlideHeight;
                slide.Shapes.Add(new Shape(slide, MsoShapeType.msoPlaceholder, "Title", width * 0.07f, height * 0.05f, width * 0.86f, height * 0.18f));
                Shape body = slide.Shapes.Add(new Shape(slide, MsoShapeType.msoPlaceholder, "Text Placeholder", width * 0.07f, height * 0.26f, width * 0.86f, height * 0.64f));
                body.TextFrame.TextRange.ParagraphFormat.Bullet.Type = PpBulletType.ppBulletUnnumbered;
            }
            return slide;
        }
    }

    public class SlideRange : OneBasedCollection<Slide>
    {
        /// <summary>Host: the slides of a selection or of an event.</summary>
        public SlideRange(params Slide[] slides)
        {
            items.AddRange(slides);
        }
    }

    public class Slide
    {
        private readonly Presentation presentation;
        private readonly int slideId;
        private readonly Shapes shapes;
        private readonly Tags tags = new Tags();
        private bool deleted;
        internal int nextShapeId = 1;

        internal Slide(Presentation presentation, int slideId)
        {
            this.presentation = presentation;
            this.slideId = slideId;
            shapes = new Shapes(this);
            TimeLine = new TimeLine();
        }

        private Presentation Check()
        {
            if (deleted)
            {
                throw Presentation.Gone();
            }
            return presentation;
        }

        public int SlideIndex
        {
            get { return Check().Slides.items.IndexOf(this) + 1; }
        }

        public int SlideID
        {
            get { Check(); return slideId; }
        }

        public Presentation Parent
        {
            get { return Check(); }
        }

        public Shapes Shapes
        {
            get { Check(); return shapes; }
        }

        public Tags Tags
        {
            get { Check(); return tags; }
        }

        public Master Master
        {
            get { return Check().Master; }
        }

        /// <summary>
        /// These three properties skip the deleted-slide check, so they still answer after Delete;
        /// in PowerPoint any member of a deleted slide raises an error.
        /// </summary>
        public ColorScheme ColorScheme { get; } = new ColorScheme();
        public ThemeColorScheme ThemeColorScheme { get; } = new ThemeColorScheme();
        public TimeLine TimeLine { get; }

        /// <summary>Shows the slide in the document window and selects it.</summary>
        public void Select()
        {
            DocumentWindow window = Check().application?.ActiveWindow;
            if (window != null && window.Presentation == presentation)
            {
                window.View.Slide = this;
                window.Selection = new Selection(PpSelectionType.ppSelectionSlides);
            }
        }

        public void Delete()
        {
            Check().Slides.items.Remove(this);
            deleted = true;
        }
    }

    public class ColorScheme
    {
        private readonly Dictionary<PpColorSchemeIndex, RGBColor> colors = new Dictionary<PpColorSchemeIndex, RGBColor>();

        public RGBColor this[PpColorSchemeIndex SchemeColor]
        {
            get
            {
                if (!colors.TryGetValue(SchemeColor, out RGBColor color))
                {
                    // A colour not set before reads as RGB 0 here; PowerPoint gives the colour the
                    // slide's scheme actually holds.
                    colors[SchemeColor] = color = new RGBColor();
                }
                return color;
            }
        }
    }

    public class RGBColor
    {
        public int RGB { get; set; }
    }

    /// <summary>Tags: names are case-insensitive and read back upper-case; a missing tag reads as "".</summary>
    public class Tags
    {
        private readonly List<KeyValuePair<string, string>> items = new List<KeyValuePair<string, string>>();

        private int Find(string name)
        {
            return items.FindIndex(t => string.Equals(t.Key, name, StringComparison.OrdinalIgnoreCase));
        }

        public int Count
        {
            get { return items.Count; }
        }

        public string this[string Name]
        {
            get
            {
                int index = Find(Name);
                return index < 0 ? "" : items[index].Value;
            }
        }

        public void Add(string Name, string Value)
        {
            KeyValuePair<string, string> tag = new KeyValuePair<string, string>(Name.ToUpperInvariant(), Value ?? "");
            int index = Find(Name);
            if (index < 0)
            {
                items.Add(tag);
            }
            else
            {
                items[index] = tag;
            }
        }

        public void Delete(string Name)
        {
            int index = Find(Name);
            if (index >= 0)
            {
                items.RemoveAt(index);
            }
        }

        public string Name(int Index)
        {
            return items[Index - 1].Key;
        }

        public string Value(int Index)
        {
            return items[Index - 1].Value;
        }
    }
}

// Stand-in for the PowerPoint host's text (Microsoft.Office.Interop.PowerPoint): a plain in-memory
// replacement that keeps the text and its formatting per paragraph; it lays nothing out beyond one
// line per paragraph for the bounds. Paragraphs end in "\r"; "\r\n" and "\n" set as text become "\r".
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class TextFrame
    {
        internal readonly Shape shape;
        internal List<Paragraph> paragraphs = new List<Paragraph> { new Paragraph("") };
        internal MsoTextEffectAlignment effectAlignment = MsoTextEffectAlignment.msoTextEffectAlignmentLeft;

        internal TextFrame(Shape shape)
        {
            this.shape = shape;
        }

        /// <summary>
        /// Setting AutoSize, like WordWrap, only stores the value in this stub; PowerPoint resizes
        /// the shape to fit its text when AutoSize is ppAutoSizeShapeToFitText.
        /// </summary>
        public PpAutoSize AutoSize { get; set; }
        public MsoVerticalAnchor VerticalAnchor { get; set; } = MsoVerticalAnchor.msoAnchorTop;
        public MsoTriState WordWrap { get; set; } = MsoTriState.msoTrue;

        public TextRange TextRange
        {
            get { return new TextRange(this, 0, Text.Length, 1); }
        }

        public void DeleteText()
        {
            TextRange.Text = "";
        }

        internal string Text
        {
            get { return string.Join("\r", paragraphs.Select(p => p.Text)); }
        }

        internal int Start(int paragraph)
        {
            return paragraphs.Take(paragraph).Sum(p => p.Text.Length + 1);
        }

        // The paragraphs a character span touches; a span reaching the end of the text takes the
        // last (possibly empty) paragraph too.
        internal void Span(int start, int length, out int first, out int last)
        {
            first = paragraphs.Count - 1;
            for (int i = 0, pos = 0; i < paragraphs.Count; pos += paragraphs[i].Text.Length + 1, i++)
            {
                if (start <= pos + paragraphs[i].Text.Length)
                {
                    first = i;
                    break;
                }
            }
            last = first;
            int end = start + length;
            while (last < paragraphs.Count - 1 && (end > Start(last + 1) || end == Text.Length))
            {
                last++;
            }
        }

        // Replaces a span of the text; new paragraphs take the formatting of the paragraph they were typed in.
        internal int Replace(int start, int length, string text)
        {
            text = (text ?? "").Replace("\r\n", "\r").Replace("\n", "\r");
            Span(start, length, out int first, out int last);
            string full = Text;
            string[] parts = (full.Substring(0, start) + text + full.Substring(start + length)).Split('\r');
            int delta = parts.Length - paragraphs.Count;
            List<Paragraph> result = new List<Paragraph>();
            for (int k = 0; k < parts.Length; k++)
            {
                Paragraph source = k < first ? paragraphs[k] : k > last + delta ? paragraphs[k - delta] : null;
                result.Add(source ?? paragraphs[Math.Min(k, last)].Copy());
                result[k].Text = parts[k];
            }
            paragraphs = result;
            return text.Length;
        }

        internal float LineHeight(int paragraph)
        {
            // Each line here is 1.2 times the paragraph's font size, whatever the font; PowerPoint
            // measures lines from the font's metrics and the paragraph's line spacing.
            return paragraphs[paragraph].Size * 1.2f;
        }
    }

    internal class Paragraph
    {
        internal string Text;
        internal PpParagraphAlignment Alignment = PpParagraphAlignment.ppAlignLeft;
        internal PpBulletType BulletType;
        internal PpNumberedBulletStyle BulletStyle = PpNumberedBulletStyle.ppBulletArabicPeriod;
        internal int BulletCharacter = 8226;
        internal MsoTriState BulletUseTextFont = MsoTriState.msoTrue;
        internal MsoTriState Bold = MsoTriState.msoFalse;
        internal float Size = 18;
        internal string FontName = "Arial";
        internal ColorFormat Color;

        internal Paragraph(string text)
        {
            Text = text;
        }

        internal Paragraph Copy()
        {
            Paragraph copy = (Paragraph)MemberwiseClone();
            copy.Color = Color?.Copy();
            return copy;
        }
    }

    public class TextRange
    {
        private readonly TextFrame frame;
        private int start;
        private int length;

        internal TextRange(TextFrame frame, int start, int length, int count)
        {
            this.frame = frame;
            this.start = start;
            this.length = length;
            Count = count;
        }

        /// <summary>The number of items in the range: paragraphs for Paragraphs(), characters for Characters(), else 1.</summary>
        public int Count { get; }

        public int Length
        {
            get { return length; }
        }

        public string Text
        {
            get { return frame.Text.Substring(start, length); }
            set { length = frame.Replace(start, length, value); }
        }

        private List<Paragraph> Touched
        {
            get
            {
                frame.Span(start, length, out int first, out int last);
                return frame.paragraphs.GetRange(first, last - first + 1);
            }
        }

        /// <summary>
        /// Formatting is kept per paragraph in this stub, so setting Bold, Size or Name through a
        /// range of a few characters changes every paragraph the range touches, unlike PowerPoint,
        /// which formats only those characters.
        /// </summary>
        public Font Font
        {
            get { return new Font(frame.shape, Touched); }
        }

        public ParagraphFormat ParagraphFormat
        {
            get { return new ParagraphFormat(Touched); }
        }

        /// <summary>Paragraphs of this range, 1-based: (-1, -1) all of them, (i) or (i, -1) the i-th, (i, n) n from the i-th.</summary>
        public TextRange Paragraphs(int Start = -1, int Length = -1)
        {
            frame.Span(start, length, out int first, out int last);
            int count = frame.Text.Length == 0 ? 0 : last - first + 1;
            int from = Start == -1 ? 1 : Start;
            int to = Start == -1 ? count : Math.Min(count, from + (Length == -1 ? 1 : Length) - 1);
            if (from > to)
            {
                return new TextRange(frame, start + length, 0, 0);
            }
            int begin = frame.Start(first + from - 1);
            int end = frame.Start(first + to - 1) + frame.paragraphs[first + to - 1].Text.Length + (first + to < frame.paragraphs.Count ? 1 : 0);
            return new TextRange(frame, begin, end - begin, to - from + 1);
        }

        public TextRange Characters(int Start = -1, int Length = -1)
        {
            int from = Math.Min(this.length, Math.Max(0, Start - 1));
            int count = Length == -1 ? 1 : Math.Min(Length, this.length - from);
            return new TextRange(frame, start + from, count, count);
        }

        public TextRange InsertAfter(string NewText = "")
        {
            int inserted = frame.Replace(start + length, 0, NewText);
            return new TextRange(frame, start + length, inserted, 1);
        }

        public TextRange InsertBefore(string NewText = "")
        {
            int inserted = frame.Replace(start, 0, NewText);
            start += inserted;
            return new TextRange(frame, start - inserted, inserted, 1);
        }

        public void Delete()
        {
            Text = "";
        }

        public void Select()
        {
            DocumentWindow window = frame.shape.slide.Parent.application?.ActiveWindow;
            if (window != null)
            {
                window.Selection = new Selection(PpSelectionType.ppSelectionText, new ShapeRange(new[] { frame.shape }));
            }
        }

        // Bounds with one line per paragraph, from the top of the shape (or centred in it).
        public float BoundTop
        {
            get
            {
                frame.Span(start, length, out int first, out int last);
                float total = Enumerable.Range(0, frame.paragraphs.Count).Sum(i => frame.LineHeight(i));
                float top = frame.shape.Top + (frame.VerticalAnchor == MsoVerticalAnchor.msoAnchorMiddle ? (frame.shape.Height - total) / 2 : 3.6f);
                return top + Enumerable.Range(0, first).Sum(i => frame.LineHeight(i));
            }
        }

        public float BoundHeight
        {
            get
            {
                frame.Span(start, length, out int first, out int last);
                return Enumerable.Range(first, last - first + 1).Sum(i => frame.LineHeight(i));
            }
        }
    }

    public class Font
    {
        private readonly List<Paragraph> paragraphs;
        private readonly Shape shape;

        internal Font(Shape shape, List<Paragraph> paragraphs)
        {
            this.shape = shape;
            this.paragraphs = paragraphs;
        }

        public MsoTriState Bold
        {
            // Reads only the first paragraph the range touches; PowerPoint gives msoTriStateMixed
            // when the range is partly bold.
            get { return paragraphs[0].Bold; }
            set { paragraphs.ForEach(p => p.Bold = value); }
        }

        public float Size
        {
            get { return paragraphs[0].Size; }
            set { paragraphs.ForEach(p => p.Size = value); }
        }

        public string Name
        {
            get { return paragraphs[0].FontName; }
            set { paragraphs.ForEach(p => p.FontName = value); }
        }

        public ColorFormat Color
        {
            get { return new ColorFormat(shape, paragraphs.Select(p => p.Color ?? (p.Color = new ColorFormat(shape)))); }
        }
    }

    public class ParagraphFormat
    {
        private readonly List<Paragraph> paragraphs;

        internal ParagraphFormat(List<Paragraph> paragraphs)
        {
            this.paragraphs = paragraphs;
        }

        public PpParagraphAlignment Alignment
        {
            get { return paragraphs[0].Alignment; }
            set { paragraphs.ForEach(p => p.Alignment = value); }
        }

        public BulletFormat Bullet
        {
            get { return new BulletFormat(paragraphs); }
        }
    }

    public class BulletFormat
    {
        private readonly List<Paragraph> paragraphs;

        internal BulletFormat(List<Paragraph> paragraphs)
        {
            this.paragraphs = paragraphs;
        }

        public PpBulletType Type
        {
            get { return paragraphs[0].BulletType; }
            set { paragraphs.ForEach(p => p.BulletType = value); }
        }

        /// <summary>ppBulletStyleMixed when the paragraphs differ.</summary>
        public PpNumberedBulletStyle Style
        {
            get { return paragraphs.Select(p => p.BulletStyle).Distinct().Count() == 1 ? paragraphs[0].BulletStyle : PpNumberedBulletStyle.ppBulletStyleMixed; }
            set { paragraphs.ForEach(p => p.BulletStyle = value); }
        }

        public int Character
        {
            get { return paragraphs[0].BulletCharacter; }
            set { paragraphs.ForEach(p => p.BulletCharacter = value); }
        }

        public MsoTriState UseTextFont
        {
            get { return paragraphs[0].BulletUseTextFont; }
            set { paragraphs.ForEach(p => p.BulletUseTextFont = value); }
        }
    }
}

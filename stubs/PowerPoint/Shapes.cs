// Stand-in for the PowerPoint host's shapes (Microsoft.Office.Interop.PowerPoint): a plain in-memory
// replacement that keeps what the add-in sets and gives it back; it draws nothing. New shapes get
// unique default names ("Rectangle 3", "TextBox 4"); collections are 1-based.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Shapes : OneBasedCollection<Shape>
    {
        private readonly Slide slide;

        internal Shapes(Slide slide)
        {
            this.slide = slide;
        }

        internal Shape Add(Shape shape)
        {
            shape.owner = items;
            items.Add(shape);
            return shape;
        }

        /// <summary>The shape of that name.</summary>
        public Shape this[string Name]
        {
            get
            {
                Shape shape = items.FirstOrDefault(s => s.Name == Name);
                if (shape == null)
                {
                    throw new ArgumentException("The item with the specified name wasn't found: " + Name);
                }
                return shape;
            }
        }

        public Shape AddShape(MsoAutoShapeType Type, float Left, float Top, float Width, float Height)
        {
            string name = Type == MsoAutoShapeType.msoShapeOval ? "Oval" : Type == MsoAutoShapeType.msoShapeRoundedRectangle ? "Rounded Rectangle" : "Rectangle";
            return Add(new Shape(slide, MsoShapeType.msoAutoShape, name, Left, Top, Width, Height) { AutoShapeType = Type });
        }

        public Shape AddLabel(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            // Orientation is ignored here and in AddTextbox; PowerPoint lays the text out along
            // the orientation given.
            return Add(new Shape(slide, MsoShapeType.msoTextBox, "TextBox", Left, Top, Width, Height));
        }

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            return Add(new Shape(slide, MsoShapeType.msoTextBox, "TextBox", Left, Top, Width, Height));
        }

        public Shape AddLine(float BeginX, float BeginY, float EndX, float EndY)
        {
            // Only the bounding box is kept, so a line from (100, 50) to (20, 10) is stored like
            // one from (20, 10) to (100, 50); PowerPoint keeps which end is the start.
            return Add(new Shape(slide, MsoShapeType.msoLine, "Straight Connector", Math.Min(BeginX, EndX), Math.Min(BeginY, EndY), Math.Abs(EndX - BeginX), Math.Abs(EndY - BeginY)));
        }

        /// <summary>Reads the picture now; a size of -1 takes the picture's own size (96 dpi).</summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            // LinkToFile and SaveWithDocument are ignored, so the bytes are always embedded;
            // PowerPoint links to the file instead when asked.
            byte[] data = File.ReadAllBytes(FileName);
            if (Width < 0 || Height < 0)
            {
                using (MemoryStream stream = new MemoryStream(data))
                using (Image image = Image.FromStream(stream))
                {
                    Width = Width < 0 ? image.Width * 72f / 96f : Width;
                    Height = Height < 0 ? image.Height * 72f / 96f : Height;
                }
            }
            Shape shape = Add(new Shape(slide, MsoShapeType.msoPicture, "Picture", Left, Top, Width, Height));
            shape.Fill.PictureData = data;
            return shape;
        }

        public Shape AddTable(int NumRows, int NumColumns, float Left = -1, float Top = -1, float Width = -1, float Height = -1)
        {
            // Omitted Left, Top, Width and Height stay -1 here, so with 3 columns each column's
            // width becomes -1 / 3; PowerPoint chooses a position and size for an omitted value
            // instead.
            Shape shape = Add(new Shape(slide, MsoShapeType.msoTable, "Table", Left, Top, Width, Height));
            shape.table = new Table(shape, NumRows, NumColumns);
            return shape;
        }

        /// <summary>The named (or numbered) shapes, as one range.</summary>
        public ShapeRange Range(object Index)
        {
            IEnumerable keys = Index is string ? new[] { Index } : (IEnumerable)Index;
            return new ShapeRange(keys.Cast<object>().Select(key => key is string name ? this[name] : this[Convert.ToInt32(key)]));
        }
    }

    public class ShapeRange : OneBasedCollection<Shape>
    {
        internal ShapeRange(IEnumerable<Shape> shapes)
        {
            items.AddRange(shapes);
        }

        /// <summary>Groups the shapes of one slide; the group takes the place of the topmost of them.</summary>
        public Shape Group()
        {
            Shape first = items[0];
            List<Shape> owner = first.owner;
            float left = items.Min(s => s.Left), top = items.Min(s => s.Top);
            Shape group = new Shape(first.slide, MsoShapeType.msoGroup, "Group", left, top, items.Max(s => s.Left + s.Width) - left, items.Max(s => s.Top + s.Height) - top);
            group.owner = owner;
            owner.Insert(items.Max(s => owner.IndexOf(s)) + 1, group);
            foreach (Shape shape in items)
            {
                owner.Remove(shape);
                shape.owner = group.groupItems.items;
                shape.parentGroup = group;
                group.groupItems.items.Add(shape);
            }
            return group;
        }
    }

    public class GroupShapes : OneBasedCollection<Shape>
    {
    }

    public class Shape
    {
        internal readonly Slide slide;
        internal List<Shape> owner;
        internal Shape parentGroup;
        internal readonly GroupShapes groupItems;
        internal Table table;
        private readonly Tags tags = new Tags();
        private TextFrame textFrame;
        private FillFormat fill;
        private LineFormat line;
        private string name;
        private float left, top, width, height;
        private bool deleted;

        internal Shape(Slide slide, MsoShapeType type, string baseName, float left, float top, float width, float height)
        {
            this.slide = slide;
            Type = type;
            Id = slide.nextShapeId++;
            name = baseName + " " + Id;
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
            groupItems = type == MsoShapeType.msoGroup ? new GroupShapes() : null;
        }

        private void Check()
        {
            if (deleted)
            {
                throw Presentation.Gone();
            }
        }

        internal int Id { get; }
        /// <summary>
        /// Type, AutoShapeType, Rotation, Visible, Left, Top, Width, Height, Fill and Line skip the
        /// deleted-shape check, so they still answer after Delete; in PowerPoint any member of a
        /// deleted shape raises an error.
        /// </summary>
        public MsoShapeType Type { get; }
        public MsoAutoShapeType AutoShapeType { get; set; }
        public float Rotation { get; set; }
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        public string Name
        {
            get { Check(); return name; }
            set { Check(); name = value; }
        }

        public Tags Tags
        {
            get { Check(); return tags; }
        }

        // Moving or sizing a group moves or scales its members with it.
        public float Left
        {
            get { return left; }
            set { Transform(value - left, 0, 1, 1); }
        }

        public float Top
        {
            get { return top; }
            set { Transform(0, value - top, 1, 1); }
        }

        public float Width
        {
            get { return width; }
            set { Transform(0, 0, width == 0 ? 1 : value / width, 1); width = value; }
        }

        public float Height
        {
            get { return height; }
            set { Transform(0, 0, 1, height == 0 ? 1 : value / height); height = value; }
        }

        private void Transform(float dx, float dy, float sx, float sy)
        {
            if (groupItems != null)
            {
                foreach (Shape shape in groupItems.items)
                {
                    shape.Left = left + dx + (shape.left - left) * sx;
                    shape.Top = top + dy + (shape.top - top) * sy;
                    shape.Width = shape.width * sx;
                    shape.Height = shape.height * sy;
                }
            }
            left += dx;
            top += dy;
            width *= sx;
            height *= sy;
        }

        public TextFrame TextFrame
        {
            get { Check(); return textFrame ?? (textFrame = new TextFrame(this)); }
        }

        public TextFrame2 TextFrame2
        {
            get { return new TextFrame2(TextFrame); }
        }

        public TextEffectFormat TextEffect
        {
            get { return new TextEffectFormat(TextFrame); }
        }

        public FillFormat Fill
        {
            get { return fill ?? (fill = new FillFormat(this)); }
        }

        public LineFormat Line
        {
            get { return line ?? (line = new LineFormat(this)); }
        }

        public Table Table
        {
            // A shape that is not a table throws InvalidOperationException here; PowerPoint raises
            // a COMException.
            get { return table ?? throw new InvalidOperationException("This shape is not a table."); }
        }

        public GroupShapes GroupItems
        {
            // A shape that is not a group throws InvalidOperationException here; PowerPoint raises
            // a COMException.
            get { return groupItems ?? throw new InvalidOperationException("This shape is not a group."); }
        }

        /// <summary>Saves a picture shape's picture as PNG; other shapes have no picture here (nothing is drawn).</summary>
        public void Export(string PathName, PpShapeFormat Filter)
        {
            // Filter is ignored and the file is always PNG; PowerPoint renders any shape in the
            // format chosen, while this stub can export only a shape that holds picture bytes.
            if (Fill.PictureData == null)
            {
                throw new NotSupportedException("The stand-in draws no shapes; only a picture can be exported.");
            }
            using (MemoryStream stream = new MemoryStream(Fill.PictureData))
            using (Image image = Image.FromStream(stream))
            {
                image.Save(PathName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            // ZOrderCmd is ignored: the shape always moves to index 0 of its list, the back;
            // PowerPoint acts on the command given.
            owner.Remove(this);
            owner.Insert(0, this);
        }

        /// <summary>Removes the shape (and a group's members) with their animation effects.</summary>
        public void Delete()
        {
            Check();
            owner.Remove(this);
            MarkDeleted();
            if (parentGroup != null && parentGroup.groupItems.items.Count == 0)
            {
                parentGroup.Delete();
            }
        }

        private void MarkDeleted()
        {
            deleted = true;
            slide.TimeLine.MainSequence.items.RemoveAll(e => e.shape == this);
            foreach (Shape shape in groupItems?.items ?? new List<Shape>())
            {
                shape.MarkDeleted();
            }
        }
    }

    public class FillFormat
    {
        private readonly Shape owner;

        internal FillFormat(Shape owner)
        {
            this.owner = owner;
            ForeColor = new ColorFormat(owner);
        }

        public ColorFormat ForeColor { get; }
        public GradientStops GradientStops { get; } = new GradientStops();
        public MsoTriState Visible { get; set; } = MsoTriState.msoTrue;

        /// <summary>Host: the bytes of the picture the fill shows (read when it was set), else null.</summary>
        public byte[] PictureData { get; internal set; }

        public void Solid()
        {
            GradientStops.items.Clear();
            PictureData = null;
        }

        public void TwoColorGradient(MsoGradientStyle Style, int Variant)
        {
            // Style and Variant are ignored and both stops start as RGB 0; PowerPoint shades the
            // fill by the style and variant given.
            PictureData = null;
            GradientStops.items.Clear();
            GradientStops.items.Add(new GradientStop(owner));
            GradientStops.items.Add(new GradientStop(owner));
        }

        /// <summary>Reads the picture file now; the caller may delete it right after.</summary>
        public void UserPicture(string PictureFile)
        {
            GradientStops.items.Clear();
            PictureData = File.ReadAllBytes(PictureFile);
        }
    }

    public class LineFormat
    {
        private readonly List<LineFormat> targets;
        private float transparency;
        private MsoTriState visible = MsoTriState.msoTrue;
        private float weight = 0.75f;

        internal LineFormat(Shape owner, List<LineFormat> targets = null)
        {
            this.targets = targets;
            ForeColor = new ColorFormat(owner, targets?.Select(l => l.ForeColor));
        }

        private IEnumerable<LineFormat> All
        {
            get { return targets ?? new List<LineFormat> { this }; }
        }

        private LineFormat First
        {
            get { return targets == null ? this : targets[0]; }
        }

        public ColorFormat ForeColor { get; }

        public float Transparency
        {
            get { return First.transparency; }
            set { foreach (LineFormat l in All) l.transparency = value; }
        }

        public MsoTriState Visible
        {
            get { return First.visible; }
            set { foreach (LineFormat l in All) l.visible = value; }
        }

        public float Weight
        {
            get { return First.weight; }
            set { foreach (LineFormat l in All) l.weight = value; }
        }
    }

    /// <summary>A colour; a scheme or theme colour also sets RGB from the slide's colours.</summary>
    public class ColorFormat
    {
        private readonly Shape owner;
        private readonly List<ColorFormat> targets;
        private int rgb;
        private PpColorSchemeIndex schemeColor;
        private MsoThemeColorIndex objectThemeColor;
        private float brightness;

        internal ColorFormat(Shape owner, IEnumerable<ColorFormat> targets = null)
        {
            this.owner = owner;
            this.targets = targets?.ToList();
        }

        internal ColorFormat Copy()
        {
            return (ColorFormat)MemberwiseClone();
        }

        private IEnumerable<ColorFormat> All
        {
            get { return targets ?? new List<ColorFormat> { this }; }
        }

        private ColorFormat First
        {
            get { return targets == null ? this : targets[0]; }
        }

        public int RGB
        {
            get { return First.rgb; }
            set { foreach (ColorFormat c in All) c.rgb = value; }
        }

        public PpColorSchemeIndex SchemeColor
        {
            get { return First.schemeColor; }
            set
            {
                foreach (ColorFormat c in All)
                {
                    c.schemeColor = value;
                    // The RGB is copied from the slide's scheme once, so a later change to the
                    // scheme does not reach this colour; in PowerPoint a scheme colour follows its
                    // scheme.
                    c.rgb = c.owner.slide.ColorScheme[value].RGB;
                }
            }
        }

        public MsoThemeColorIndex ObjectThemeColor
        {
            get { return First.objectThemeColor; }
            set
            {
                foreach (ColorFormat c in All)
                {
                    c.objectThemeColor = value;
                    // The theme RGB is likewise copied once, so a later change to the slide's
                    // theme colours does not reach it, unlike PowerPoint.
                    c.rgb = c.owner.slide.ThemeColorScheme.Colors((MsoThemeColorSchemeIndex)value).RGB;
                }
            }
        }

        public float Brightness
        {
            get { return First.brightness; }
            // Brightness is stored but never applied to RGB here; in PowerPoint it changes the
            // colour shown.
            set { foreach (ColorFormat c in All) c.brightness = value; }
        }
    }

    public class TextEffectFormat
    {
        private readonly TextFrame frame;

        internal TextEffectFormat(TextFrame frame)
        {
            this.frame = frame;
        }

        public MsoTextEffectAlignment Alignment
        {
            get { return frame.effectAlignment; }
            set { frame.effectAlignment = value; }
        }

        public string FontName
        {
            get { return frame.TextRange.Font.Name; }
        }

        public float FontSize
        {
            get { return frame.TextRange.Font.Size; }
        }
    }

    public class Table
    {
        private readonly Shape shape;
        internal readonly List<List<Cell>> cells = new List<List<Cell>>();

        internal Table(Shape shape, int rows, int columns)
        {
            this.shape = shape;
            Rows = new Rows(this);
            Columns = new Columns(this);
            for (int c = 0; c < columns; c++)
            {
                Columns.items.Add(new Column { Width = shape.Width / columns });
            }
            for (int r = 0; r < rows; r++)
            {
                Rows.Add();
            }
        }

        // A new cell takes the text formatting (not the text) of the cell it is added beside.
        internal Cell NewCell(List<Cell> beside, int index)
        {
            Cell cell = new Cell(new Shape(shape.slide, MsoShapeType.msoAutoShape, "Cell", 0, 0, 0, 0));
            if (beside != null && beside.Count > 0)
            {
                Paragraph format = beside[Math.Min(index, beside.Count - 1)].Shape.TextFrame.paragraphs[0].Copy();
                format.Text = "";
                cell.Shape.TextFrame.paragraphs = new List<Paragraph> { format };
            }
            return cell;
        }

        public Rows Rows { get; }
        public Columns Columns { get; }
        public PpDirection TableDirection { get; set; } = PpDirection.ppDirectionLeftToRight;

        public Cell Cell(int Row, int Column)
        {
            // Row or Column outside the table throws ArgumentOutOfRangeException from the list
            // here, where PowerPoint raises a COMException.
            return cells[Row - 1][Column - 1];
        }
    }

    public class Cell
    {
        internal Cell(Shape shape)
        {
            Shape = shape;
            Borders = new Borders(shape);
        }

        public Shape Shape { get; }
        public Borders Borders { get; }
    }

    /// <summary>The cells of one row; a border set here is set on each of them.</summary>
    public class CellRange
    {
        private readonly List<Cell> cells;

        internal CellRange(List<Cell> cells)
        {
            this.cells = cells;
        }

        public Borders Borders
        {
            get { return new Borders(cells); }
        }
    }

    public class Borders
    {
        private readonly Shape owner;
        private readonly List<Cell> cells;
        private readonly Dictionary<PpBorderType, LineFormat> lines = new Dictionary<PpBorderType, LineFormat>();

        internal Borders(Shape owner)
        {
            this.owner = owner;
        }

        internal Borders(List<Cell> cells)
        {
            this.cells = cells;
        }

        public LineFormat this[PpBorderType BorderType]
        {
            get
            {
                if (cells != null)
                {
                    return new LineFormat(cells[0].Shape, cells.Select(c => c.Borders[BorderType]).ToList());
                }
                if (!lines.TryGetValue(BorderType, out LineFormat line))
                {
                    lines[BorderType] = line = new LineFormat(owner);
                }
                return line;
            }
        }
    }

    public class Rows : OneBasedCollection<Row>
    {
        private readonly Table table;

        internal Rows(Table table)
        {
            this.table = table;
        }

        public Row Add(int BeforeRow = -1)
        {
            int index = BeforeRow < 1 ? items.Count : BeforeRow - 1;
            List<Cell> beside = table.cells.Count > 0 ? table.cells[Math.Min(index, table.cells.Count - 1)] : null;
            List<Cell> cells = table.Columns.items.Select((c, i) => table.NewCell(beside, i)).ToList();
            table.cells.Insert(index, cells);
            Row row = new Row(new CellRange(cells)) { Height = items.Count > 0 ? items[items.Count - 1].Height : 20 };
            items.Insert(index, row);
            return row;
        }
    }

    public class Row
    {
        internal Row(CellRange cells)
        {
            Cells = cells;
        }

        public CellRange Cells { get; }
        public float Height { get; set; }
    }

    public class Columns : OneBasedCollection<Column>
    {
        private readonly Table table;

        internal Columns(Table table)
        {
            this.table = table;
        }

        public Column Add(int BeforeColumn = -1)
        {
            int index = BeforeColumn < 1 ? items.Count : BeforeColumn - 1;
            Column column = new Column { Width = items.Count > 0 ? items[items.Count - 1].Width : 50 };
            items.Insert(index, column);
            foreach (List<Cell> row in table.cells)
            {
                row.Insert(index, table.NewCell(row, index));
            }
            return column;
        }
    }

    public class Column
    {
        public float Width { get; set; }
    }
}

// Stand-in for the Office core types (Microsoft.Office.Core) that the PowerPoint add-in uses:
// a plain in-memory replacement, part of the PowerPoint stand-in. It keeps what the add-in sets
// and gives it back; it draws nothing. Host-side members are marked "Host:".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.PowerPoint;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1,
        msoShapeRoundedRectangle = 5,
        msoShapeOval = 9
    }

    public enum MsoShapeType
    {
        msoAutoShape = 1,
        msoGroup = 6,
        msoLine = 9,
        msoPicture = 13,
        msoPlaceholder = 14,
        msoTextBox = 17,
        msoTable = 19
    }

    public enum MsoGradientStyle
    {
        msoGradientHorizontal = 1
    }

    public enum MsoTextEffectAlignment
    {
        msoTextEffectAlignmentLeft = 1,
        msoTextEffectAlignmentCentered = 2,
        msoTextEffectAlignmentRight = 3
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1
    }

    public enum MsoVerticalAnchor
    {
        msoAnchorTop = 1,
        msoAnchorMiddle = 3
    }

    public enum MsoZOrderCmd
    {
        msoSendToBack = 1
    }

    // Accent values are the same in both enums: the add-in casts one into the other.
    public enum MsoThemeColorSchemeIndex
    {
        msoThemeAccent1 = 5,
        msoThemeAccent2 = 6,
        msoThemeAccent3 = 7,
        msoThemeAccent4 = 8,
        msoThemeAccent5 = 9,
        msoThemeAccent6 = 10
    }

    public enum MsoThemeColorIndex
    {
        msoThemeColorAccent1 = 5,
        msoThemeColorAccent2 = 6,
        msoThemeColorAccent3 = 7,
        msoThemeColorAccent4 = 8,
        msoThemeColorAccent5 = 9,
        msoThemeColorAccent6 = 10
    }

    public enum MsoAppLanguageID
    {
        msoLanguageIDUI = 2
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2
    }

    /// <summary>The six accent colours of a slide's theme (plain defaults; the host may set them).</summary>
    public class ThemeColorScheme
    {
        private readonly Dictionary<MsoThemeColorSchemeIndex, ThemeColor> colors = new Dictionary<MsoThemeColorSchemeIndex, ThemeColor>();

        internal ThemeColorScheme()
        {
            int[] defaults = { 0xB07030, 0x3070D0, 0x909090, 0x10B0E0, 0xC08040, 0x40A060 };
            foreach (MsoThemeColorSchemeIndex index in Enum.GetValues(typeof(MsoThemeColorSchemeIndex)))
            {
                colors[index] = new ThemeColor(index) { RGB = defaults[(int)index - 5] };
            }
        }

        public ThemeColor Colors(MsoThemeColorSchemeIndex ThemeColorSchemeIndex)
        {
            return colors[ThemeColorSchemeIndex];
        }
    }

    public class ThemeColor
    {
        internal ThemeColor(MsoThemeColorSchemeIndex index)
        {
            ThemeColorSchemeIndex = index;
        }

        public int RGB { get; set; }
        public MsoThemeColorSchemeIndex ThemeColorSchemeIndex { get; }
    }

    /// <summary>The newer text interface over the same text as the shape's TextFrame.</summary>
    public class TextFrame2
    {
        private readonly TextFrame frame;

        internal TextFrame2(TextFrame frame)
        {
            this.frame = frame;
        }

        public TextRange2 TextRange
        {
            get { return new TextRange2(frame.TextRange); }
        }
    }

    public class TextRange2
    {
        private readonly TextRange range;

        internal TextRange2(TextRange range)
        {
            this.range = range;
        }

        public Font2 Font
        {
            get { return new Font2(range.Font); }
        }
    }

    public class Font2
    {
        private readonly Font font;

        internal Font2(Font font)
        {
            this.font = font;
        }

        public string Name
        {
            get { return font.Name; }
        }

        public float Size
        {
            get { return font.Size; }
        }
    }

    public class GradientStops : OneBasedCollection<GradientStop>
    {
    }

    public class GradientStop
    {
        internal GradientStop(Shape owner)
        {
            Color = new ColorFormat(owner);
        }

        public ColorFormat Color { get; }
        public float Transparency { get; set; }
    }

    public class COMAddIns : OneBasedCollection<COMAddIn>
    {
        /// <summary>Host: registers an add-in in the list the add-ins can read.</summary>
        public COMAddIn Add(string description, bool connect)
        {
            COMAddIn addIn = new COMAddIn { Description = description, Connect = connect };
            items.Add(addIn);
            return addIn;
        }
    }

    public class COMAddIn
    {
        public string Description { get; set; }
        public bool Connect { get; set; }
    }

    public class LanguageSettings
    {
        public LanguageIDs LanguageID { get; } = new LanguageIDs();
    }

    /// <summary>The indexed LanguageID property: the language in use for each part of the application (English, 1033).</summary>
    public class LanguageIDs
    {
        public int this[MsoAppLanguageID id]
        {
            get { return 1033; }
        }
    }

    public class CommandBars
    {
        /// <summary>Runs a built-in command (e.g. an animation preview); nothing is drawn here.</summary>
        public void ExecuteMso(string idMso)
        {
        }
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
        void ActivateTab(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }

    public interface ICustomTaskPaneConsumer
    {
        void CTPFactoryAvailable(ICTPFactory CTPFactoryInst);
    }

    public interface ICTPFactory
    {
        CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null);
    }

    public delegate void _CustomTaskPaneEvents_VisibleStateChangeEventHandler(CustomTaskPane CustomTaskPaneInst);

    public class CustomTaskPane
    {
        private bool visible;

        internal CustomTaskPane(object content)
        {
            ContentControl = content;
        }

        public object ContentControl { get; }
        public int Width { get; set; }
        public MsoCTPDockPosition DockPosition { get; set; } = MsoCTPDockPosition.msoCTPDockPositionRight;

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    VisibleStateChange?.Invoke(this);
                }
            }
        }

        public event _CustomTaskPaneEvents_VisibleStateChangeEventHandler VisibleStateChange;
    }

    /// <summary>Host: the ribbon the host built from the add-in's XML. It draws nothing, so there is nothing to refresh.</summary>
    public class RibbonUI : IRibbonUI
    {
        public void Invalidate()
        {
        }

        public void InvalidateControl(string ControlID)
        {
        }

        public void ActivateTab(string ControlID)
        {
        }
    }

    /// <summary>Host: the control handed to a ribbon callback.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    /// <summary>
    /// Host: creates task panes. The pane's content is the loaded class whose ProgId attribute
    /// names CTPAxID, created with its parameterless constructor, as the host would create the
    /// registered COM control.
    /// </summary>
    public class CTPFactory : ICTPFactory
    {
        public CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow = null)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException ex) { return ex.Types.Where(t => t != null); } })
                .FirstOrDefault(t => string.Equals(t.GetCustomAttribute<ProgIdAttribute>()?.Value, CTPAxID, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                throw new COMException("Class not registered: " + CTPAxID, unchecked((int)0x80040154));
            }
            return new CustomTaskPane(Activator.CreateInstance(type));
        }
    }
}

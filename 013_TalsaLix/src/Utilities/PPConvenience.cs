using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using Microsoft.Office.Interop.PowerPoint;

namespace TalsaLix.Utilities
{
    /// <summary>
    /// Conveniences over the PowerPoint object model shared by the slides.
    /// </summary>
    internal static class PPConvenience
    {
        /// <summary>
        /// Converts between a .NET ARGB colour and PowerPoint's BGR colour value, in either
        /// direction: red and blue swap, and a PowerPoint value (no alpha) gets full alpha.
        /// </summary>
        public static int FixColor(int color)
        {
            int red = color & 0xFF;
            int green = (color >> 8) & 0xFF;
            int blue = (color >> 16) & 0xFF;
            int alpha = ((color >> 24) & 0xFF) == 0 ? 0xFF : 0;
            return (alpha << 24) | (red << 16) | (green << 8) | blue;
        }

        /// <summary>
        /// Finds a shape by name on the slide, also inside groups.
        /// </summary>
        public static Shape FindShape(this Slide slide, string name)
        {
            Shapes shapes = slide.Shapes;
            for (int i = 1; i <= shapes.Count; i++)
            {
                if (shapes[i].Name == name)
                {
                    return shapes[i];
                }
            }
            for (int i = 1; i <= shapes.Count; i++)
            {
                if (shapes[i].Type == Microsoft.Office.Core.MsoShapeType.msoGroup)
                {
                    Shape member = TWASlide.FindGroupShape(shapes[i].GroupItems, name);
                    if (member != null)
                    {
                        return member;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the shape with the image, through a temporary PNG (Fill.UserPicture takes a file).
        /// </summary>
        public static void FillWithPicture(Shape shape, Image image)
        {
            string temp = Common.GetTempFileName("png");
            image.Save(temp, ImageFormat.Png);
            shape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
            shape.Fill.UserPicture(temp);
            File.Delete(temp);
        }

        public static List<Shape> FindAllShapeStartsWith(Slide slide, string prefix)
        {
            List<Shape> found = new List<Shape>();
            Shapes shapes = slide.Shapes;
            for (int i = 1; i <= shapes.Count; i++)
            {
                if (shapes[i].Name.StartsWith(prefix))
                {
                    found.Add(shapes[i]);
                }
            }
            return found;
        }

        /// <summary>
        /// Rounds half away from zero to the given number of decimals, e.g. 37.5 with 0 gives "38".
        /// </summary>
        public static string MyFormatNumber(double value, int decimals)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Warns when more than one copy of this add-in is connected to the host; true then.
        /// </summary>
        public static bool ShouldBlockLoad()
        {
            int copies = 0;
            foreach (Microsoft.Office.Core.COMAddIn addIn in ControlModule.powerPointApp.COMAddIns)
            {
                if (addIn.Connect && (addIn.Description == ControlModule.AppLongName))
                {
                    copies++;
                }
            }
            if (copies > 1)
            {
                Common.ShowMessage(Translations.SelectAddinMessage, Translations.SelectAddin);
            }
            return copies > 1;
        }

        /// <summary>
        /// True when the older LorvoniaPoint add-in is connected to the host.
        /// </summary>
        public static bool IsLorvoniaPoint6Loaded()
        {
            foreach (Microsoft.Office.Core.COMAddIn addIn in ControlModule.powerPointApp.COMAddIns)
            {
                if (addIn.Connect && (addIn.Description ?? "").StartsWith("LorvoniaPoint"))
                {
                    return true;
                }
            }
            return false;
        }

        public static void QuitPowerPoint()
        {
            ControlModule.powerPointApp.Quit();
        }
    }
}

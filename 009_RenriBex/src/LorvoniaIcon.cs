using System;
using System.Drawing;
using Material.Icons;
using Svg;

namespace RenriBex
{
    /// <summary>
    /// Material icons drawn to bitmaps. Each enum name is IC_ plus the icon's name in capitals with
    /// underscores, e.g. IC_BUG_REPORT is the "BugReport" icon of the Material.Icons package.
    /// </summary>
    public static class LorvoniaIcon
    {
        public enum LorvoniaIconEnum
        {
            none,
            IC_BUG_REPORT
        }

        /// <summary>
        /// Draws the icon in black on a transparent square of 48 x scale pixels; none gives null.
        /// </summary>
        public static Image getIcon(LorvoniaIconEnum icon, float scale)
        {
            if (icon == LorvoniaIconEnum.none)
            {
                return null;
            }
            string name = "";
            foreach (string part in icon.ToString().Substring(3).Split('_'))
            {
                name += part.Substring(0, 1) + part.Substring(1).ToLowerInvariant();
            }
            string data = MaterialIconDataProvider.GetData((MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), name));
            SvgDocument document = SvgDocument.FromSvg<SvgDocument>(
                "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"" + data + "\"/></svg>");
            int size = (int)(48 * scale);
            return document.Draw(size, size);
        }
    }
}

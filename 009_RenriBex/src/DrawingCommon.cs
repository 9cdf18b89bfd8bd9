/*
 * Static GDI+ helpers for rounded-rectangle paths, resizing, recolouring and circle-cropping
 * images, drawing a text badge, shifting colours lighter or darker, and building colour palettes.
 * Most image methods make a new Bitmap and draw into it, leaving the source as it was; the
 * recolour methods first copy the input and then overwrite each pixel of the copy. The rounded
 * fill and outline share one path builder, and GenerateColors calls LightenColor and DarkenColor.
 * ScaleImage and ScaleImageAndDPI return the input object itself when the scale is 1 by 1.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace RenriBex
{
    public static class DrawingCommon
    {
        /// <summary>
        /// Switches to HighSpeed smoothing while filling and then restores the caller's mode, so
        /// the Graphics is left as it was found; the path is built with fill set to true.
        /// </summary>
        public static void FillRoundedRectangle(Graphics g, Rectangle r, int d, Brush b, Corners corners = Corners.All)
        {
            SmoothingMode smode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.HighSpeed;
            System.Drawing.Drawing2D.GraphicsPath gp = CreateRoundedRectangle(r, d, true, corners);
            g.FillPath(b, gp);
            g.SmoothingMode = smode;
        }

        public static Bitmap FixImageSize(Image baseImage, int width, int height)
        {
            Bitmap newImage = new Bitmap(width, height);
            // Copying the source DPI makes DrawImageUnscaled, which draws at the image's physical
            // size, map one source pixel to one canvas pixel.
            newImage.SetResolution(baseImage.HorizontalResolution, baseImage.VerticalResolution);
            Graphics g = Graphics.FromImage(newImage);
            g.Clear(Color.Transparent);

            // Centres the image without scaling. Example: a 20x20 image on a 32x32 canvas is drawn
            // at (6,6). With an odd gap, such as 33, integer division gives 6 and the extra pixel
            // goes to the right or bottom. A larger source is cut off by the same amount on both
            // sides.
            g.DrawImageUnscaled(baseImage, (width - baseImage.Width) / 2, (height - baseImage.Height) / 2);

            return newImage;
        }
        public static Bitmap ScaleImageSize(Image baseImage, int width, int height)
        {
            Bitmap newImage = new Bitmap(width, height);
            newImage.SetResolution(baseImage.HorizontalResolution, baseImage.VerticalResolution);
            Graphics g = Graphics.FromImage(newImage);
            g.Clear(Color.Transparent);

            // Stretches the whole image to width x height without keeping its aspect ratio.
            g.DrawImage(baseImage, 0, 0, width, height);

            return newImage;
        }

        public static void DrawRoundedRectangle(Graphics g, Rectangle r, int d, Pen p, Corners corners = Corners.All)
        {
            // With fill set to false the path is one pixel smaller in width and height, which
            // keeps the pen's right and bottom strokes inside r.
            System.Drawing.Drawing2D.GraphicsPath gp = CreateRoundedRectangle(r, d, false, corners);
            g.DrawPath(p, gp);
        }

        /// <summary>
        /// Builds the outline clockwise from the top-left corner. Each corner set in the flags gets
        /// a quarter arc whose width and height are r; every other corner gets two lines that meet
        /// at a square corner. Straight edges link the corners, and d, half of r, is where each
        /// corner ends along an edge.
        /// </summary>
        private static GraphicsPath CreateRoundedRectangle(Rectangle b, int r, bool fill = false, Corners corners = Corners.All)
        {
            GraphicsPath gpb = new System.Drawing.Drawing2D.GraphicsPath();
            // Example: r = 10 gives d = 5, so a top-left arc spans Left to Left+10 and ends at
            // (Left+5, Top), where the top edge starts.
            int d = r / 2;
            // df pulls the right and bottom arcs in by one more pixel when filling.
            int df = fill ? 1 : 0;
            // Moves the rectangle one pixel up and to the left; outlines also shrink by one pixel
            // below.
            b.Location = new Point(b.X - 1, b.Y - 1);
            if (!fill)
            {
                b.Size = new Size(b.Width - 1, b.Height - 1);
            }



            // Each corner is tested against its own bit, so any mix of corners can be rounded.
            if ((corners & Corners.TopLeft) == Corners.TopLeft)
            {
                gpb.AddArc(b.Left, b.Top, r, r, 180, 90);
            }
            else
            {
                // A square corner runs from d below the top up to the corner and then across to d
                // from the left, the same end points a rounded corner would have.
                gpb.AddLine(b.Left, b.Top + d, b.Left, b.Top);
                gpb.AddLine(b.Left, b.Top, b.Left + d, b.Top);
            }
            gpb.AddLine(b.Left + d, b.Top, b.Right - d - df, b.Top); // Line

            if ((corners & Corners.TopRight) == Corners.TopRight)
            {
                gpb.AddArc(b.Right - r - df, b.Top, r, r, 270, 90);
            }
            else
            {
                gpb.AddLine(b.Right - d - df, b.Top, b.Right, b.Top);
                gpb.AddLine(b.Right, b.Top, b.Right, b.Top + d);
            }

            gpb.AddLine(b.Right, b.Top + d, b.Right, b.Bottom - d); // Line
            if ((corners & Corners.BottomRight) == Corners.BottomRight)
            {
                gpb.AddArc(b.Right - r - df, b.Bottom - r - df, r, r, 0, 90);
            }
            else
            {
                gpb.AddLine(b.Right, b.Bottom - d, b.Right, b.Bottom);
                gpb.AddLine(b.Right, b.Bottom, b.Right - d, b.Bottom);
            }
            gpb.AddLine(b.Right - d, b.Bottom, b.Left + d, b.Bottom); // Line
            if ((corners & Corners.BottomLeft) == Corners.BottomLeft)
            {
                gpb.AddArc(b.Left, b.Bottom - r - df, r, r, 90, 90);
            }
            else
            {
                gpb.AddLine(b.Left + d, b.Bottom, b.Left, b.Bottom);
                gpb.AddLine(b.Left, b.Bottom, b.Left, b.Bottom - d);
            }
            gpb.AddLine(b.Left, b.Bottom - d, b.Left, b.Top + d); // Line
            return gpb;
        }

        /// <summary>
        /// Builds a pill shape. A wide rectangle gets half circles with a diameter equal to its
        /// height at the left and right ends; a tall one gets them at the top and bottom; a square
        /// becomes an ellipse. Example: 100x20 gives a left half arc in (0,0,20,20) from 90 degrees
        /// and a right half arc at x = 80 from 270 degrees. If adding the arcs throws, the shape
        /// falls back to an ellipse, and finally always closes the figure so the straight sides
        /// join the arcs.
        /// </summary>
        private static GraphicsPath GetCapsule(RectangleF baseRect)
        {
            float diameter;
            RectangleF arc;
            GraphicsPath path = new GraphicsPath();
            try
            {
                if (baseRect.Width > baseRect.Height)
                {

                    diameter = baseRect.Height;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    path.AddArc(arc, 90, 180);
                    arc.X = baseRect.Right - diameter;
                    path.AddArc(arc, 270, 180);

                }
                else if (baseRect.Width < baseRect.Height)
                {

                    diameter = baseRect.Width;
                    SizeF sizeF = new SizeF(diameter, diameter);
                    arc = new RectangleF(baseRect.Location, sizeF);
                    path.AddArc(arc, 180, 180);
                    arc.Y = baseRect.Bottom - diameter;
                    path.AddArc(arc, 0, 180);

                }
                else
                {

                    path.AddEllipse(baseRect);

                }
            }
            catch (Exception)
            {

                path.AddEllipse(baseRect);

            }
            finally
            {

                path.CloseFigure();
            }
            return path;
        }

        /// <summary>
        /// Takes percent of each channel away from that channel and keeps alpha as it is. Example:
        /// R = 200 at 25 percent gives 200 - 50 = 150. The amount taken never exceeds the channel,
        /// so results stay between 0 and 255; 100 percent gives black. Convert.ToInt32 rounds
        /// halves to even.
        /// </summary>
        public static Color DarkenColor(Color colorIn, int percent)
        {
            if (percent < 0 || percent > 100)
            {
                throw new ArgumentOutOfRangeException("percent");
            }



            //Take advantage of the fact that colors already fall within a linear scale

            //so no conversion is needed.

            byte A = colorIn.A;

            int R = colorIn.R - Convert.ToInt32(colorIn.R / 100.0 * percent);

            int G = colorIn.G - Convert.ToInt32(colorIn.G / 100.0 * percent);

            int B = colorIn.B - Convert.ToInt32(colorIn.B / 100.0 * percent);

            return Color.FromArgb(A, R, G, B);

        }
        /// <summary>
        /// Moves each channel toward 255 by percent of the gap that remains. Example: G = 55 at 50
        /// percent gives 55 + 100 = 155; 100 percent gives white, and alpha is kept.
        /// </summary>
        public static Color LightenColor(Color colorIn, int percent)
        {
            if (percent < 0 || percent > 100)
            {
                throw new ArgumentOutOfRangeException("percent");
            }

            //Take advantage of the fact that colors already fall within a linear scale

            //so no conversion is needed.

            byte A = colorIn.A;

            int R = colorIn.R + Convert.ToInt32((255 - colorIn.R) / 100.0 * percent);

            int G = colorIn.G + Convert.ToInt32((255 - colorIn.G) / 100.0 * percent);

            int B = colorIn.B + Convert.ToInt32((255 - colorIn.B) / 100.0 * percent);

            return Color.FromArgb(A, R, G, B);
        }
        /// <summary>
        /// Returns null for null input; otherwise gives a copy with every pixel set to white and
        /// its alpha kept, so the result is a white silhouette.
        /// </summary>
        public static Bitmap LightenImage(Bitmap oldImage)
        {
            if (oldImage == null) return oldImage;
            return ConvertToColor(new Bitmap(oldImage), Color.White);
        }
        /// <summary>
        /// Works just like RecolorImage: a copy filled with targetColor's RGB and each pixel's own
        /// alpha.
        /// </summary>
        public static Bitmap DarkenImage(Bitmap oldImage, Color targetColor)
        {
            if (oldImage == null) return oldImage;
            return ConvertToColor(new Bitmap(oldImage), targetColor);
        }

        public static Bitmap RecolorImage(Bitmap oldImage, Color targetColor)
        {
            if (oldImage == null) return oldImage;
            return ConvertToColor(new Bitmap(oldImage), targetColor);
        }
        /// <summary>
        /// Changes oBitmap in place and returns a further copy. Each pixel becomes oHue scaled by a
        /// brightness value from 0 to 1. Example: R = G = 255 gives (765 / 3) / 255.0 = 1.0, which
        /// keeps the full hue. Integer division by 3 happens before the division by 255.0.
        /// </summary>
        private static Bitmap BitmapToHue(Bitmap oBitmap, Color oHue)
        {

            Color oPixel;
            oPixel = new Color();

            double dPixVal = 0;
            byte bRed = 0;
            byte bGreen = 0;
            byte bBlue = 0;
            int iCol = 0;
            int iRow = 0;


            for (iCol = 0; iCol <= oBitmap.Width - 1; iCol++)
            {
                for (iRow = 0; iRow <= oBitmap.Height - 1; iRow++)
                {
                    oPixel = oBitmap.GetPixel(iCol, iRow);
                    dPixVal = (Convert.ToInt32(oPixel.R) + Convert.ToInt32(oPixel.R) + Convert.ToInt32(oPixel.G)) / 3 / 255.0;
                    bRed = Convert.ToByte(oHue.R * dPixVal);
                    bGreen = Convert.ToByte(oHue.G * dPixVal);
                    bBlue = Convert.ToByte(oHue.B * dPixVal);
                    oBitmap.SetPixel(iCol, iRow, Color.FromArgb(oPixel.A, (int)bRed, (int)bGreen, (int)bBlue));

                }
            }

            return new Bitmap(oBitmap); ;
        }

        /// <summary>
        /// Sets 96 DPI on the bitmap it is given and returns that same object.
        /// </summary>
        private static Bitmap FixResolution(Bitmap oBitmap)
        {
            oBitmap.SetResolution(96, 96);
            return oBitmap;
        }

        /// <summary>
        /// Replaces every pixel's RGB with oHue's and keeps the pixel's alpha, so only the
        /// transparency shape of the image is left. It changes oBitmap itself and returns a new
        /// copy of it.
        /// </summary>
        private static Bitmap ConvertToColor(Bitmap oBitmap, Color oHue)
        {
            Color oPixel;
            oPixel = new Color();

            byte bRed = 0;
            byte bGreen = 0;
            byte bBlue = 0;
            int iCol = 0;
            int iRow = 0;

            for (iCol = 0; iCol <= oBitmap.Width - 1; iCol++)
            {
                for (iRow = 0; iRow <= oBitmap.Height - 1; iRow++)
                {
                    oPixel = oBitmap.GetPixel(iCol, iRow);
                    double dPixVal = (Convert.ToInt32(oPixel.R) + Convert.ToInt32(oPixel.R) + Convert.ToInt32(oPixel.G)) / 3 / 255.0;
                    bRed = Convert.ToByte(oHue.R);
                    bGreen = Convert.ToByte(oHue.G);
                    bBlue = Convert.ToByte(oHue.B);
                    oBitmap.SetPixel(iCol, iRow, Color.FromArgb(oPixel.A, (int)bRed, (int)bGreen, (int)bBlue));

                }
            }

            return new Bitmap(oBitmap); ;
        }

        /// <summary>
        /// Copies the image onto a new bitmap of the same size and DPI, then draws the badge text
        /// in 14 pt Arial at the top right, over a rounded pill drawn in pillColor.
        /// </summary>
        public static Bitmap BadgeImage(Image image, string badge, Color pillColor, Color badgeColor)
        {
            System.Drawing.Rectangle newRect =
               new System.Drawing.Rectangle(0, 0, image.Width, image.Height);
            Bitmap newImage = new Bitmap(image.Width, image.Height);
            newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // TileFlipXY makes high-quality interpolation at the borders sample mirrored
                    // pixels instead of empty space, which would give faint edges.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    gr.DrawImage(image, newRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);


                    SizeF s2 = gr.MeasureString(badge, new Font("Arial", 14, FontStyle.Regular));

                    // The pill is the text width plus half the text height, right-aligned, 1 px
                    // down, with a corner size of 18. Example: 30x22 text on a 64 px image puts
                    // the pill at x = 23 with a width of 41.
                    FillRoundedRectangle(gr, new Rectangle((int)(image.Width - s2.Width - (s2.Height / 2)), 1, (int)(s2.Width + (s2.Height / 2)), (int)s2.Height), 18, new SolidBrush(pillColor));

                    // The text starts 2 px plus a quarter of its height in from the pill's left
                    // edge. In the example above, x = 64 - 30 - 2 - 5.5 = 26.5.
                    gr.DrawString(badge, new Font("Arial", 14, FontStyle.Regular), new SolidBrush(badgeColor), image.Width - s2.Width - 2 - s2.Height / 4, 0);
                }
            }

            return newImage;
        }

        /// <summary>
        /// Stretches the image to width x height. When ignoreResolution is true, the new bitmap
        /// keeps its default DPI instead of the source's.
        /// </summary>
        internal static Bitmap ResizeImage(Image image, int width, int height, Boolean ignoreResolution)
        {
            System.Drawing.Rectangle newRect =
              new System.Drawing.Rectangle(0, 0, width, height);
            Bitmap newImage = new Bitmap(width, height);
            if (!ignoreResolution)
            {
                newImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            }
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                // SourceCopy writes the source pixels, alpha included, instead of blending them
                // with the canvas.
                gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    gr.DrawImage(image, newRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return newImage;
        }

        /// <summary>
        /// Fills the ellipse that fits the image bounds with a texture brush of the image; the
        /// brush tiles from the origin, so pixels line up with the source. Areas outside the
        /// ellipse are never drawn, so they keep the new bitmap's initial pixels.
        /// </summary>
        public static Bitmap CircleCropImage(Image image)
        {
            System.Drawing.Rectangle newRect =
               new System.Drawing.Rectangle(0, 0, image.Width, image.Height);
            Bitmap newImage = new Bitmap(image.Width, image.Height);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    using (var tb = new TextureBrush(image))
                    {
                        gr.FillEllipse(tb, 0, 0, image.Width, image.Height);
                    }
                }
            }
            return newImage;
        }

        internal static Bitmap ResizeImageAndDPI(Image image, int width, int height)
        {
            System.Drawing.Rectangle newRect =
              new System.Drawing.Rectangle(0, 0, width, height);
            Bitmap newImage = new Bitmap(width, height);

            // Scales the DPI by the same factor as the pixels, which keeps the physical size, with
            // 72 as the lowest value. Example: 100 px at 96 DPI resized to 200 gives 192; resized
            // to 50 it gives 48, which is raised to 72.
            float hr = Math.Max(72f, image.HorizontalResolution * ((float)newImage.Width / image.Width));
            float vr = Math.Max(72f, image.VerticalResolution * ((float)newImage.Height / image.Height));

            newImage.SetResolution(hr, vr);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                gr.CompositingQuality = CompositingQuality.HighQuality;
                gr.InterpolationMode = InterpolationMode.HighQualityBicubic;
                gr.SmoothingMode = SmoothingMode.HighQuality;
                gr.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    gr.DrawImage(image, newRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            return newImage;
        }

        /// <summary>
        /// A scale of exactly 1 by 1 returns the same object; any other scale truncates the new
        /// size to whole pixels, so 33 x 1.5 = 49.5 becomes 49.
        /// </summary>
        public static Image ScaleImageAndDPI(ref Image image, SizeF scale)
        {
            if (scale.Width == 1 && scale.Height == 1)
            {
                return image;
            }
            return ResizeImageAndDPI(image, (int)((float)image.Width * scale.Width), (int)((float)image.Height * scale.Height));
        }
        /// <summary>
        /// The same as ScaleImageAndDPI, but it keeps the source DPI.
        /// </summary>
        public static Image ScaleImage(ref Image image, SizeF scale)
        {
            if (scale.Width == 1 && scale.Height == 1)
            {
                return image;
            }
            return ResizeImage(image, (int)((float)image.Width * scale.Width), (int)((float)image.Height * scale.Height), false);
        }

        /// <summary>
        /// Goes round baseColors again and again, giving each full pass its own shade percent. The
        /// pass count is the ceiling of totalColors / baseColors.Length, capped at 4. Example: 3
        /// base colours and 7 wanted give 3 passes with {0, -50, 50}: entries 0 to 2 are unchanged,
        /// 3 to 5 are darkened by 50 percent, and 6 is lightened by 50 percent. A totalColors of 0
        /// leaves percents empty, skips the loop and returns an empty array.
        /// </summary>
        public static Color[] GenerateColors(Color[] baseColors, int totalColors)
        {
            Color[] colorResult = new Color[totalColors];
            int[] percents = null;
            int percShade = 0;
            int iRow = (int)Math.Ceiling((double)totalColors / (double)baseColors.Length);
            //override: we only want four at max cycles
            if (iRow > 4)
            {
                iRow = 4;
            }
            percents = new int[iRow];
            switch (iRow)
            {
                case 1:
                    percents = new int[] { 0 };
                    break;
                case 2:
                    percents = new int[] { 0, -50 };
                    break;
                case 3:
                    percents = new int[] { 0, -50, 50 };
                    break;
                case 4:
                    percents = new int[] { 0, -50, 50, -33 };
                    break;
                case 5:
                    percents = new int[] { 0, -50, 50, -33, 33 };
                    break;
            }
            for (int i = 0; i <= totalColors - 1; i++)
            {
                colorResult[i] = baseColors[i % baseColors.Length];
                // The pass number is i / baseColors.Length rounded down, and the modulo reuses the
                // percents. Example: i = 13 with 3 base colours is pass 4, index 0, so it is not
                // shaded.
                percShade = percents[(int)(Math.Floor((double)i / (double)baseColors.Length) % percents.Length)];
                // Positive values lighten, negative values darken by their absolute value, and 0
                // keeps the base colour.
                if (percShade > 0)
                {
                    colorResult[i] = LightenColor(colorResult[i], percShade);
                }
                else if (percShade < 0)
                {
                    colorResult[i] = DarkenColor(colorResult[i], Math.Abs(percShade));
                }
            }
            return colorResult;
        }
    }
}

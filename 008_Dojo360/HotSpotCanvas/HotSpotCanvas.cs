/*
 * Lets a user place correct areas over a picture as translucent rectangles, keeping each area's
 * position and size as fractions of the picture in the rectangle's Tag. PlaceAreas turns those
 * fractions into canvas coordinates whenever the canvas resizes, an area is added or an area is
 * dragged. A drag starts on a press, captures the mouse, and on each move rebuilds the area from
 * the fraction saved at the press plus the pointer's whole offset, clamped to the picture.
 * LoadData sets the picture and the canvas height, then the Areas setter replaces every rectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ValvoTia.ZenriVex.Models;

namespace HotSpotCanvas
{
    /// <summary>
    /// A hot-spot picture with its correct areas as rectangles that can be dragged, and resized
    /// from their bottom-right corner. Areas are kept as fractions of the picture.
    /// </summary>
    public class HotSpotCanvas : Canvas
    {
        /// <summary>
        /// Pixels from a rectangle's bottom-right corner in which a press resizes it instead of
        /// moving it.
        /// </summary>
        private const double Grip = 10;
        /// <summary>
        /// Smallest width and height as fractions; on an 800-pixel-wide canvas 0.02 is 16 pixels.
        /// </summary>
        private const double MinimumSize = 0.02;

        private readonly Image picture = new Image { Stretch = Stretch.Fill };
        /// <summary>
        /// Kept apart from Children so the picture is never read or removed as an area.
        /// </summary>
        private readonly List<Rectangle> areas = new List<Rectangle>();
        private Rectangle dragged;
        private Point dragStart;
        /// <summary>
        /// The area's fraction at the press; each move applies the total offset to it, so small
        /// steps do not add up rounding.
        /// </summary>
        private System.Drawing.RectangleF dragArea;
        private bool resizing;

        public HotSpotCanvas()
        {
            ClipToBounds = true;
            Children.Add(picture);
            // A resize keeps every area at the same fractions, so areas scale with the picture.
            SizeChanged += (s, e) => PlaceAreas();
        }

        /// <summary>
        /// The areas as drawn; setting null removes them all.
        /// </summary>
        public TWHotSpotQuestionModel.HotSpotGroup Areas
        {
            get
            {
                TWHotSpotQuestionModel.HotSpotGroup group = new TWHotSpotQuestionModel.HotSpotGroup();
                foreach (Rectangle area in areas)
                {
                    // Tag holds a RectangleF here, since AddArea and Area_MouseMove are the only
                    // places that set it.
                    group.Add(new TWHotSpotQuestionModel.HotSpotRectangle((System.Drawing.RectangleF)area.Tag));
                }
                return group;
            }
            set
            {
                // Only the area rectangles are removed; the picture stays the first child.
                foreach (Rectangle area in areas)
                {
                    Children.Remove(area);
                }
                areas.Clear();
                if (value != null)
                {
                    foreach (TWHotSpotQuestionModel.HotSpotRectangle shape in value.shapes)
                    {
                        AddArea(shape.RawRectangle);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the picture, keeping the canvas width and its proportions, with these areas.
        /// </summary>
        public void LoadData(System.Drawing.Image image, TWHotSpotQuestionModel.HotSpotGroup group)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // WPF cannot show a System.Drawing image, so it is passed through PNG bytes;
                // OnLoad reads the stream fully at EndInit, so disposing it afterwards is fine.
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = stream;
                source.EndInit();
                picture.Source = source;
            }
            // A 1200x900 image on a 600-wide canvas gives a height of 450; with no Width set the
            // height is left to layout.
            if (!double.IsNaN(Width) && image.Width > 0)
            {
                Height = Width * image.Height / image.Width;
            }
            Areas = group;
        }

        /// <summary>
        /// Adds an area in the top-left corner.
        /// </summary>
        public void InsertArea()
        {
            // A fifth of the picture each way.
            AddArea(new System.Drawing.RectangleF(0, 0, 0.2f, 0.2f));
        }

        private void AddArea(System.Drawing.RectangleF fraction)
        {
            Rectangle area = new Rectangle
            {
                Tag = fraction,
                Stroke = Brushes.White,
                StrokeThickness = 2,
                Fill = new SolidColorBrush(Color.FromArgb(96, 0x4C, 0xAF, 0x50)),
                Cursor = Cursors.SizeAll
            };
            area.MouseLeftButtonDown += Area_MouseLeftButtonDown;
            area.MouseMove += Area_MouseMove;
            area.MouseLeftButtonUp += Area_MouseLeftButtonUp;
            areas.Add(area);
            Children.Add(area);
            PlaceAreas();
        }

        private void PlaceAreas()
        {
            // With Stretch.Fill the picture covers the canvas exactly, so fractions of the canvas
            // are fractions of the picture.
            picture.Width = ActualWidth;
            picture.Height = ActualHeight;
            foreach (Rectangle area in areas)
            {
                System.Drawing.RectangleF fraction = (System.Drawing.RectangleF)area.Tag;
                SetLeft(area, fraction.X * ActualWidth);
                SetTop(area, fraction.Y * ActualHeight);
                area.Width = fraction.Width * ActualWidth;
                area.Height = fraction.Height * ActualHeight;
            }
        }

        private void Area_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragged = (Rectangle)sender;
            dragStart = e.GetPosition(this);
            dragArea = (System.Drawing.RectangleF)dragged.Tag;
            Point inArea = e.GetPosition(dragged);
            // For a 100x80 rectangle a press at (95, 75) lies past 90 and 70, so it resizes.
            resizing = inArea.X > dragged.Width - Grip && inArea.Y > dragged.Height - Grip;
            // Capture keeps moves and the release coming to this rectangle when the pointer leaves
            // it.
            dragged.CaptureMouse();
            e.Handled = true;
        }

        private void Area_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves of another rectangle, or with no drag, are ignored; a zero size would divide
            // by zero below.
            if (dragged != sender || ActualWidth <= 0 || ActualHeight <= 0)
            {
                return;
            }
            Point position = e.GetPosition(this);
            // On a 500-wide canvas a 50-pixel move gives dx 0.1.
            float dx = (float)((position.X - dragStart.X) / ActualWidth);
            float dy = (float)((position.Y - dragStart.Y) / ActualHeight);
            System.Drawing.RectangleF area = dragArea;
            if (resizing)
            {
                // The width may grow only to the right edge: X 0.7, width 0.2 and dx 0.3 give
                // min(0.5, 0.3) = 0.3.
                area.Width = Math.Max((float)MinimumSize, Math.Min(area.Width + dx, 1 - area.X));
                area.Height = Math.Max((float)MinimumSize, Math.Min(area.Height + dy, 1 - area.Y));
            }
            else
            {
                // A moved area stays between 0 and one minus its size, so it never leaves the
                // picture.
                area.X = Math.Max(0, Math.Min(area.X + dx, 1 - area.Width));
                area.Y = Math.Max(0, Math.Min(area.Y + dy, 1 - area.Height));
            }
            // RectangleF is a struct, so the changed copy must be stored back in Tag.
            dragged.Tag = area;
            PlaceAreas();
        }

        private void Area_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A release with no drag under way does nothing.
            if (dragged != null)
            {
                dragged.ReleaseMouseCapture();
                dragged = null;
            }
        }
    }
}

/*
 * Lets the user edit eleven chart colors, each shown as a button whose background is that color:
 * ten numbered chart colors, then the label color. The constructor keeps the caller's list and
 * pads it through SetColors, which pairs each button with a label and paints it from the list. A
 * button click opens a Windows Forms color dialog and writes the pick into the slot at that
 * button's index. Reset swaps in the user-setting defaults, Apply closes with a true result, and
 * the Colors property returns the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TalsaLix.Properties;
using PelvoZo;
using Color = System.Drawing.Color;

namespace TalsaLix.Dialogs
{
    public partial class DefinedColorsWindow
    {
        /// <summary>
        /// Holds the same list object the caller passed, so padding and picks change the caller's
        /// list until Reset assigns a new one.
        /// </summary>
        private List<Color?> colors;
        private List<Button> colorControls = new List<Button>();

        public DefinedColorsWindow(List<Color?> incoming)
        {
            InitializeComponent();

            colors = incoming;

            // localize controls
            SetColors();
        }

        private void SetColors()
        {
            // Padding to 11 makes indexes 0 to 10 line up with btnColor0 to btnColor9 and
            // btnLabelColor. A longer list keeps its extra entries, which no button shows.
            while (colors.Count < 11)
                colors.Add(null);

            colorControls.Add(btnColor0);
            // The second format argument is the 1-based position, one more than the button's
            // index.
            lblColor0.Text = String.Format(Translations.ChartColorX, null, 1);
            colorControls.Add(btnColor1);
            lblColor1.Text = String.Format(Translations.ChartColorX, null, 2);
            colorControls.Add(btnColor2);
            lblColor2.Text = String.Format(Translations.ChartColorX, null, 3);
            colorControls.Add(btnColor3);
            lblColor3.Text = String.Format(Translations.ChartColorX, null, 4);
            colorControls.Add(btnColor4);
            lblColor4.Text = String.Format(Translations.ChartColorX, null, 5);
            colorControls.Add(btnColor5);
            lblColor5.Text = String.Format(Translations.ChartColorX, null, 6);
            colorControls.Add(btnColor6);
            lblColor6.Text = String.Format(Translations.ChartColorX, null, 7);
            colorControls.Add(btnColor7);
            lblColor7.Text = String.Format(Translations.ChartColorX, null, 8);
            colorControls.Add(btnColor8);
            lblColor8.Text = String.Format(Translations.ChartColorX, null, 9);
            colorControls.Add(btnColor9);
            lblColor9.Text = String.Format(Translations.ChartColorX, null, 10);
            colorControls.Add(btnLabelColor);
            lblLabelColor.Text = Translations.LabelColor;

            for (int x = 0; x < 11; x++)
            {
                // A null slot is painted as transparent but stays null in the list until a color
                // is picked for it.
                var color = colors[x] ?? Color.Transparent;
                // Each System.Drawing channel is copied into a WPF color, including alpha.
                colorControls[x].Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
            }
        }

        public List<Color?> Colors => colors;

        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.ColorDialog();
            var button = (Button)sender;

            var current = ((SolidColorBrush)button.Background).Color;

            // Alpha is forced to 255 for the dialog. A null slot painted with Color.Transparent
            // (A=0, R=G=B=255) therefore opens on opaque white.
            dialog.Color = Color.FromArgb(255, current.R, current.G, current.B);
            dialog.AnyColor = true;
            dialog.FullOpen = true;
            dialog.SolidColorOnly = true;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                button.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
                // The button's position in colorControls is the slot index, so a pick on btnColor3
                // goes to colors[3], which is labeled 4.
                colors[colorControls.IndexOf(button)] = dialog.Color;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The new list replaces the caller's, so Colors returns the defaults from here on.
            // SetColors then pads it to 11 and repaints the buttons.
            colors = new List<Color?>();
            foreach (Color c in UserSettings.DefaultChartColors)
                colors.Add(c);

            SetColors();
        }
    }
}

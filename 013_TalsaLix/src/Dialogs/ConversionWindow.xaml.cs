/*
 * Shows the converter's major and minor issue lists in a modal window and reports whether the user
 * chose to convert. DisplayPrompt builds the window and waits on ShowDialog. The constructor
 * copies both lists from the converter and then hides each label whose list is null or empty.
 */
using System.Collections.Generic;
using System.Windows;
using TalsaLix.Utilities.Conversion;
using NLog;

namespace TalsaLix.Dialogs
{
    public partial class ConversionWindow
    {
        public List<string> MajorIssues { get; set; }
        public List<string> MinorIssues { get; set; }

        /// <summary>
        /// Displays an information box.
        /// </summary>
        internal static bool DisplayPrompt(TPConverter converter)
        {
            var window = new ConversionWindow(converter);
            // ShowDialog returns a nullable bool, and GetValueOrDefault turns null into false, so
            // the result is true only when btnConvert_Click has set DialogResult.
            return window.ShowDialog().GetValueOrDefault();
        }

        private ConversionWindow(TPConverter converter)
        {
            MinorIssues = converter.MinorIssues;
            MajorIssues = converter.MajorIssues;

            // The labels and panel exist only after InitializeComponent, so the visibility checks
            // must come after it.
            InitializeComponent();

            if (MinorIssues == null || MinorIssues.Count == 0)
                lblLowImportance.Visibility = Visibility.Collapsed;

            if (MajorIssues == null || MajorIssues.Count == 0)
                lblHighImportance.Visibility = Visibility.Collapsed;

            // The issues panel is hidden only when both lists were null or empty.
            if (lblHighImportance.Visibility == Visibility.Collapsed && 
                lblLowImportance.Visibility == Visibility.Collapsed)
                pnlIssues.Visibility = Visibility.Collapsed;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}

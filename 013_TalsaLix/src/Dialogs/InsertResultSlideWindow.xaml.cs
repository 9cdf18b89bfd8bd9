/*
 * Asks which chart type a result slide for a polling slide should use, and whether to hide the
 * polling slide's own results. Prompt creates the window, sets the source and checkbox, and waits
 * on ShowDialog. The constructor preselects a chart from UserSettings.ChartType. Insert saves the
 * hide choice, creates the result slide, and returns a true dialog result.
 */
using System.Windows;
using TalsaLix.Slides;
using NLog;
using ValvoTia;
using PelvoZo;

namespace TalsaLix.Dialogs
{
    public partial class InsertResultSlideWindow
    {
        private PollingSlide source;


        internal static bool Prompt(PollingSlide source)
        {
            // Object initializers run after the constructor, so the saved setting replaces the
            // true value the constructor gives the checkbox.
            var window = new InsertResultSlideWindow()
                             {
                                 source = source,
                                 chkHideResults = {IsChecked = UserSettings.ResultSlideHidePollingSlideResults}
                             };
            return window.ShowDialog().GetValueOrDefault();
        }

        private InsertResultSlideWindow()
        {
            InitializeComponent();
            // VERTICALWITHPERCENTAGE and any unlisted type fall back to the vertical chart.
            switch (UserSettings.ChartType)
            {
                case TWChartType.VERTICAL:
                    chartVertical.IsSelected = true;
                    break;
                case TWChartType.DOUGHNUT:
                    chartDoughnut.IsSelected = true;
                    break;
                case TWChartType.PIE:
                    chartPie.IsSelected = true;
                    break;
                case TWChartType.VERTICALWITHPERCENTAGE:
                    chartVertical.IsSelected = true;
                    break;
                default:
                    chartVertical.IsSelected = true; 
                    break;
            }
            chkHideResults.IsChecked = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            TWChartType type;

            // Anything other than doughnut or pie is inserted as VERTICAL, so a saved
            // VERTICALWITHPERCENTAGE comes back as plain VERTICAL.
            if (chartDoughnut.IsSelected) 
                type = TWChartType.DOUGHNUT;
            else if (chartPie.IsSelected)
                type = TWChartType.PIE;
            else
                type = TWChartType.VERTICAL;

                UserSettings.ResultSlideHidePollingSlideResults = (chkHideResults.IsChecked.GetValueOrDefault());
                // The cast requires the source to be a MultipleChoiceSlide; any other PollingSlide
                // throws InvalidCastException.
                MultipleChoiceResultSlide.CreateSlide((MultipleChoiceSlide)source, type);
                
                // Hiding is applied to the source only after the result slide has been created.
                if (chkHideResults.IsChecked.GetValueOrDefault())
                    source.ResultDisplay = TWResultDisplay.HIDE;
            DialogResult = true;
            Close();
        }
    }
}

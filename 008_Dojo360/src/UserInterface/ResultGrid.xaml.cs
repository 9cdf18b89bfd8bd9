/*
 * Shows a paged ranking table in a WPF grid, one row per result with its rank, name and either a
 * count or a share of responders, depending on the chart value format. ShowResults rebuilds the
 * whole grid for the current page and keeps the results so the Previous and Next handlers can
 * change currentPage, redraw and raise PageChangedEvent. PageCount reads the stored results, so
 * ShowResults has to run with non-null results before paging is used.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ValvoTia;
using ValvoTia.ZenriVex.Models;
using BelriDex;

namespace Dojo360.UserInterface
{
    /// <summary>
    /// ResultGrid.xaml 的交互逻辑
    /// </summary>
    public partial class ResultGrid
    {
        public ResultGrid()
        {
            InitializeComponent();
        }

        internal TWResults currentResults;
        /// <summary>
        /// Zero-based page index; the first shown rank on a page is currentPage * PAGE_SIZE + 1.
        /// </summary>
        internal int currentPage = 0;

        /// <summary>
        /// Static, so every instance shares the same page size.
        /// </summary>
        internal static int PAGE_SIZE = 10;

        public event PageChangedEventHandler PageChangedEvent;

        public void RaisePageChanged()
        {
            PageChangedEvent?.Invoke();
        }

        public int Page
        {
            get { return currentPage; }
        }

        public void ShowResults(TWResults results)
        {
            tblResults.RowDefinitions.Clear();
            tblResults.Children.Clear();
            txtRate.Text = Utilities.ChartModule.chartValueFormat == ChartValueFormat.COUNT
                ? Translations.Count
                : Translations.Value_0Percent;
            if (results != null && results.results != null)
            {
                const int totalRowCount = 5;
                var rowCount = Math.Max(totalRowCount, results.results.Count);
                const int height = 325;
                const int maxFontSize = 50;
                // The height is shared by at least five rows and at most one page of rows, and the
                // font is then scaled to two thirds in integer arithmetic: 3 results gives min(50,
                // 325/5) * 2/3 = 33, and 20 results gives min(50, 325/10) * 2/3 = 21.
                var fontSize = Math.Min(maxFontSize, height / Math.Min(PAGE_SIZE, rowCount)) * 2 / 3;

                currentResults = results;
                // New results may have fewer pages than the page being shown, so the view falls
                // back to the first page.
                if (currentPage >= PageCount)
                    currentPage = 0;
                foreach (var result in results.Offset(currentPage * PAGE_SIZE, PAGE_SIZE).results)
                {
                    tblResults.RowDefinitions.Add(new RowDefinition());
                    // The row count is read after the row is added, so the first row of page 1 is
                    // ranked 1 + 10 = 11.
                    AddTextBlock((tblResults.RowDefinitions.Count + currentPage * PAGE_SIZE).ToString(),
                        tblResults.RowDefinitions.Count - 1, 0, fontSize, HorizontalAlignment.Center);
                    AddTextBlock(result.name, tblResults.RowDefinitions.Count - 1, 1, fontSize, HorizontalAlignment.Left);
                    if (Utilities.ChartModule.chartValueFormat == ChartValueFormat.COUNT)
                    {
                        AddTextBlock(result.count.ToString(), tblResults.RowDefinitions.Count - 1, 2, fontSize,
                            HorizontalAlignment.Center);
                    }
                    else
                    {
                        // A responder count of zero becomes 1, which avoids a division by zero;
                        // the int cast truncates, so 2 of 3 shows 66.
                        var percent = ((double) result.count / Math.Max(1, results.responderCount) * 100);
                        AddTextBlock(string.Format(Translations.XPercent, string.Empty, (int) percent), tblResults.RowDefinitions.Count - 1, 2, fontSize,
                            HorizontalAlignment.Center);
                    }
                    tblResults.RowDefinitions.Last().Height = GridLength.Auto;
                }
                // A trailing star-sized row takes the leftover height, which keeps the auto-sized
                // result rows packed at the top.
                tblResults.RowDefinitions.Add(new RowDefinition());
                tblResults.RowDefinitions.Last().Height = new GridLength(1, GridUnitType.Star);
                if (PageCount > 1)
                {
                    btnNext.IsEnabled = true;
                    btnPrevious.IsEnabled = true;
                }
                else
                {
                    btnNext.IsEnabled = false;
                    btnPrevious.IsEnabled = false;
                }
            }
            else
            {
                btnNext.IsEnabled = false;
                btnPrevious.IsEnabled = false;
            }
        }

        public void AddTextBlock(string text, int row, int column, int fontSize, HorizontalAlignment alignment)
        {
            var border = new System.Windows.Controls.Border { HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
            // Rows 0, 2, 4 and so on get the shaded background, which stripes the table.
            if (row % 2 == 0)
                border.Background = (Brush)Resources["EggShell"];
            border.Margin = new System.Windows.Thickness(2);
            var tb = new System.Windows.Controls.TextBlock
            {
                Text = text,
                HorizontalAlignment = alignment,
                FontSize = fontSize,
                FontFamily = FontFamily,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap
            };
            border.Child = tb;
            System.Windows.Controls.Grid.SetRow(border, row);
            System.Windows.Controls.Grid.SetColumn(border, column);
            tblResults.Children.Add(border);
        }

        public int PageCount
        {
            // Rounds up, so 25 results give 3 pages and no results give 0 pages.
            get { return (int) Math.Ceiling((double) currentResults.results.Count/PAGE_SIZE); }
        }

        private void btnPrevious_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both buttons stay enabled on the first and last pages, so the index is clamped here
            // instead.
            currentPage--;
            if (currentPage < 0)
                currentPage = 0;
            LorvoniaAnalytics.TWAnalytics.UsedPaging();
            ShowResults(currentResults);
            RaisePageChanged();
        }

        private void btnNext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            currentPage++;
            // Stops on the last page; with 25 results, Next from page 2 stays on page 2.
            if (currentPage >= PageCount)
                currentPage = PageCount - 1;
            LorvoniaAnalytics.TWAnalytics.UsedPaging();
            ShowResults(currentResults);
            RaisePageChanged();
        }

        public delegate void PageChangedEventHandler();
    }
}

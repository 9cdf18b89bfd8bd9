/*
 * Declares a read-only contract for a result provider: paging values, chart value format and
 * display type, per-result chart colors, and whether correct answers show.
 */
using DojoPolling.Enums;
using System.Collections.Generic;
using System.Drawing;
using ValvoTia.ZenriVex.Models;

namespace ValvoTia
{
    public interface IResultSource
    {
        int PageSize { get; }
        int ResultsIndex { get; }
        ChartValueFormat ChartValue { get; }
        List<Color> ChartColors(TWResults results);
        bool ShowCorrectAnswers { get; }
        ChartDisplayType ChartDisplay { get; }
    }
}

/*
 * Picks raw counts or percentages with 0, 1 or 2 decimals.
 */
using System.Windows;

namespace TTChartEngine
{
    public enum ChartValueFormat
    {
        COUNT,
        PERCENT_0,
        PERCENT_1,
        PERCENT_2
    }
}

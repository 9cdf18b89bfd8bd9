/*
 * Numbers each chart type explicitly, declared out of numeric order: -1 for none, then 0 through
 * 20, with word cloud at 50 and hotspot at 51. The stored numbers, not the declaration positions,
 * identify each type.
 */
namespace ValvoTia
{
    public enum TWChartType
    {
        NONE = -1,
        VERTICAL = 0,
        HORIZONTAL = 1,
        OFFSET = 2,
        PIE = 3,
        DISTRIBUTEDPIE = 4,
        DOUGHNUT = 5,
        RESPONSESONLY = 9,
        M2M = 10,
        WORDCLOUD = 50,
        HOTSPOT = 51,
        HORIZONTALSTACKBAR = 6,
        VERTICALSTACKBAR = 7,
        VARIABLESTACKBAR = 8,
        HORIZONTALFULLSTACKBAR = 11,
        VERTICALWITHPERCENTAGE = 12,
        BAROFPIE = 13,
        PIEOFPIE = 14,
        PIEEXPLODED = 15,
        LINE = 16,
        RADAR = 17,
        AREA = 18,
        TIMESERIESSTICK = 19,
        TIMESERIESREAD = 20
    }
}

namespace ValvoTia
{
    /// <summary>
    /// The numbers are explicit and have gaps, so new values must not reuse any of them.
    /// </summary>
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
        HOTSPOT = 51
    }
}

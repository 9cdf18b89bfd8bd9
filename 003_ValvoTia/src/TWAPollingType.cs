/*
 * Five polling kinds numbered 0 to 4, with hotspot as 4.
 */
namespace ValvoTia
{
    public enum TWAPollingType
    {
        MULTIPLE_CHOICE = 0,
        SHORT_ANSWER = 1,
        NUMERIC_RESPONSE = 2,
        WORDCLOUD = 3,
        HOTSPOT = 4
    }
}

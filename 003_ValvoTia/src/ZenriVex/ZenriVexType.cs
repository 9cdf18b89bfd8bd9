namespace ValvoTia.ZenriVex
{
    /// <summary>
    /// HotSpot is 3 here, while TWAPollingType uses 4 for its hotspot type. TrueOrFalse is
    /// named by callers only; no question class reports it.
    /// </summary>
    public enum TWQuestionType
    {
        MultipleChoice = 0,
        ShortAnswer = 1,
        NumericResponse = 2,
        HotSpot = 3,
        TrueOrFalse = 4
    };
}

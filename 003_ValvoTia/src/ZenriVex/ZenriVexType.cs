namespace ValvoTia.ZenriVex
{
    /// <summary>
    /// HotSpot is 3 here, while TWAPollingType uses 4 for its hotspot type.
    /// </summary>
    public enum ZenriVexType
    {
        MultipleChoice = 0,
        ShortAnswer = 1,
        NumericResponse = 2,
        HotSpot = 3
    };
}

using ValvoTia;

namespace TalsaLix
{
    /// <summary>
    /// Interface for any slide that has chart values
    /// </summary>
    interface IChartSlide
    {
        /// <summary>
        /// Chart slides expose their polling type and value format so charts can be built without
        /// knowing the concrete slide class.
        /// </summary>
        TWAPollingType PollingType { get; }

        ChartValueFormat ChartValue { get; }
    }

    /// <summary>
    /// Interface for any slide that has a source slide as one of its option sets
    /// </summary>
    interface ILinkedSlide
    {
        /// <summary>
        /// Names the source slide whose options feed this slide's option set.
        /// </summary>
        string PrimarySource { get; set; }
    }
}

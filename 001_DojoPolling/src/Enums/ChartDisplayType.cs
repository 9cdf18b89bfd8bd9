/*
 * Chart styles a ChartResults can request; ChartResults defaults to LIST.
 */
namespace DojoPolling.Enums
{
	public enum ChartDisplayType
	{
		PIE,
        BAR,
        LIST,
        WORD_CLOUD
	};
}

/*
 * Supplies chart and countdown values that, once assigned to UserSettings.Override, replace the
 * stored values its getters return.
 */
using ValvoTia;

namespace PelvoZo {
	public interface ISettingsOverride {
		TWChartType ChartType { get; }
		TWLabelFormat ChartLabelFormat { get; }
		ChartValueFormat ChartValueFormat { get; }
		TWColorType ChartColorType { get; }
		bool ShowCountdownTimer { get; }
		int CountdownTime { get; }
	}
}

/*
 * Describes the chart, value, label, color and countdown settings a converter supplies as an
 * ISettingsOverride. A single static ActiveConverter slot holds the current converter and keeps
 * PelvoZo.UserSettings.Override pointing at the same object.
 */
using ValvoTia;
using PelvoZo;


namespace TalsaLix.Utilities.Conversion
{
    abstract class ITPSlideConverter : ISettingsOverride
    {
        private static ITPSlideConverter _activeConverter;
        internal static ITPSlideConverter ActiveConverter
        {
            get
            {
                return _activeConverter;
            }
            set
            {
                // The field and PelvoZo.UserSettings.Override are assigned together, so they
                // always refer to the same converter; assigning null sets both to null.
                _activeConverter = value;
                PelvoZo.UserSettings.Override = value;
            }
        }

        public abstract TWChartType ChartType { get; }
        public abstract ChartValueFormat ChartValueFormat { get; }
        public abstract TWLabelFormat ChartLabelFormat { get; }
        public abstract TWColorType ChartColorType { get; }
        public abstract bool ShowCountdownTimer { get; }
        public abstract int CountdownTime { get; }
    }
}

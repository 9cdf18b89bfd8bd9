namespace TalsaLix.TWCharts
{
    using Microsoft.Office.Interop.PowerPoint;
    using ValvoTia;

    /// <summary>
    /// The horizontal stacked bar chart: a VariableChart drawn by the engine's horizontal stack.
    /// </summary>
    internal static class HorizontalChart
    {
        public static VariableChart CreateChart(PollingSlide myParent, Shape chartShape)
        {
            return VariableChart.CreateChart(myParent, chartShape, TWChartType.HORIZONTALSTACKBAR);
        }

        public static VariableChart LoadChart(TWASlide myParent, Shape chartShape)
        {
            return VariableChart.LoadChart(myParent, chartShape);
        }
    }
}

/*
 * Contract for engines that turn chart settings into an Image.
 */
using System.Drawing;

namespace TTChartEngine.ChartEngines
{
    interface iTTChartEngine
    {
        Image GenerateImage(TTChartGenerator chartData);
    }
}

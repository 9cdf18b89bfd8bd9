/*
 * Lists two chart value formats: percent as 0 and count as 1.
 */
namespace ValvoTia
{
    public enum ChartValueFormat 
    { 
        PERCENT = 0, 
        COUNT = 1 
    }
}

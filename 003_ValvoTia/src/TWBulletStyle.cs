/*
 * Five bullet numbering styles, numbered 0 to 4.
 */
using DojoPolling.Models;

namespace ValvoTia
{
    public enum TWBulletStyle
    {
        Numeric = 0,
        Zero_Based = 1,
        Alpha_Upper = 2,
        Alpha_Lower = 3,
        Roman_Upper = 4,
    }
}

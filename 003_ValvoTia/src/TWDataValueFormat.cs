/*
 * None (-1), percent with 0 to 2 decimals, or absolute count.
 */
namespace ValvoTia
{
    public enum TWDataValueFormat
    {
        NONE = -1,
        PER_0_DEC = 0,
        PER_1_DEC = 1,
        PER_2_DEC = 2,
        ABS_COUNT = 3
    }
}

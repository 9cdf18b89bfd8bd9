/*
 * Three chart coloring modes, numbered 0 to 2.
 */
namespace ValvoTia
{
    public enum TWColorType 
    { 
        SCHEME = 0, 
        DEFINED = 1, 
        CORRECTINCORRECT = 2 
    }
}

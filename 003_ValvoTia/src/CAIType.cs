/*
 * Enumerates two values with explicit numbers 1 and 5, not consecutive.
 */
namespace ValvoTia
{
    public enum CAIType 
    { 
        CHECKMARK = 1, 
        BLINKING_RECTANGLE = 5 
    }
}

/*
 * Results shown after polling, during polling, or hidden, numbered 0 to 2.
 */
namespace ValvoTia
{
    public enum TWResultDisplay 
    { 
        AFTER_POLLING = 0, 
        DURING_POLLING = 1, 
        HIDE = 2 
    }
}

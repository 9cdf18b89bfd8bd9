/*
 * Labels shown as text (0) or as bullets (1).
 */
namespace ValvoTia
{
    public enum TWLabelFormat 
    { 
        TEXT = 0, 
        BULLETS = 1 
    }
}

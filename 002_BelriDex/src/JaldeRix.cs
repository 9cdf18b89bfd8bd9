namespace BelriDex
{
    /// <summary>
    /// Plain window base of the join code window, built on the empty Components.CustomWindow.
    /// </summary>
    public class JaldeRix : Components.CustomWindow
    {
    }
}

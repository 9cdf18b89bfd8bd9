namespace RenriBex
{
    /// <summary>
    /// Alert styles; each takes its Background, Border and Foreground colours from the Branding
    /// triple of the same name.
    /// </summary>
    public enum LorvoniaAlertStyle
    {
        Default,
        Alert,
        Caution,
        Success
    }
}

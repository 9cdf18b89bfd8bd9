namespace TalsaLix.Utilities
{
    /// <summary>
    /// Hook for reactions to particular question texts, run when a question's text changes. No
    /// such text is defined, so nothing happens.
    /// </summary>
    internal static class EasterEggs
    {
        public static void CheckQuestionText(string questionText)
        {
        }
    }
}

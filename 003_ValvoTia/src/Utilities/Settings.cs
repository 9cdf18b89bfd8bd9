/*
 * Holds one global ISettings supplied through Initialize and exposes its values as static
 * properties. While no settings object is set, they fall back to a countdown of 60 and hidden
 * correct-answer indicators.
 */
namespace ValvoTia.Utilities
{
    public static class Settings
    {
        private static ISettings mySettings = null;

        public interface ISettings
        {
            int CountdownTime { get; }

            bool ShowCorrectAnswerIndicators { get; }
        }

        public static void Initialize(ISettings settings)
        {
            // Replaces any earlier settings; passing null brings back the defaults.
            mySettings = settings;
        }

        public static int CountdownTime
        {
            get
            {
                if (mySettings == null)
                    return 60;

                return mySettings.CountdownTime;
            }
        }

        public static bool ShowCorrectAnswerIndicators
        {
            get
            {
                if (mySettings == null)
                    return false;

                return mySettings.ShowCorrectAnswerIndicators;
            }
        }
    }
}

namespace Dojo360.Utilities
{
    /// <summary>
    /// Log setup for the program: log.txt under %AppData%\EchoPoll (earlier runs archived) and
    /// the debug window, at the level saved in the system settings.
    /// </summary>
    internal static class Logging
    {
        public static void Initialize()
        {
            LanbeRo.LogModule.Initialize("log", null, ControlModule.AppVersion, PelvoZo.SystemSettings.LogLevel);
        }
    }
}

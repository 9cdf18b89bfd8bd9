using LanbeRo;
using PelvoZo;

namespace TalsaLix.Utilities
{
    /// <summary>
    /// The add-in's log: the "addinlog" file (LanbeRo.LogModule.GetAddinFile) at the saved level.
    /// </summary>
    internal static class Logging
    {
        public static void Initialize()
        {
            LogModule.Initialize("addinlog", null, ControlModule.AppVersion, SystemSettings.LogLevel);
        }
    }
}

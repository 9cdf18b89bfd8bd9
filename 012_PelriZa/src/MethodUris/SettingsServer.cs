
namespace PelriZa.MethodUris
{
    /// <summary>
    /// {0} is the settings key, such as talsalix or ACCOUNT_SETTINGS.
    /// </summary>
    public static class SettingsServer
    {
        public static RequestData getSettings = new RequestData("/userSettings/{0}", "GET", "01");
        public static RequestData setSettings = new RequestData("/userSettings/{0}", "POST", "01");

        public static RequestData getUpdates = new RequestData("/account-api/public/products/updates", "GET", "01");
    }
}

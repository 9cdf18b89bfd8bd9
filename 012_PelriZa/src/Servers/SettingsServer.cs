/*
 * Client for per-user settings stored under a key and for the product update feed, shared as one
 * instance made by Initialize and cleared by Terminate. No method throws after construction. The
 * read methods return the response text or null, the write method returns whether the request went
 * through, and GetUpdates returns the matching product or null.
 */
using System;
using System.Net;
using NLog;
using Newtonsoft.Json;
using PelriZa.MethodUris;
using PelriZa.Models;

namespace PelriZa.Servers
{
    public class SettingsServer
    {
        const string GET_UPDATES = "/account-api/public/products/updates";

        private static Logger logger = LogManager.GetCurrentClassLogger();
        private string _url;
        IRequestHandler requestHandler;

        /// <summary>
        /// Timeout values passed to the request handler: the settings reads and writes use the
        /// longer one, and GetUpdates uses the shorter one.
        /// </summary>
        const int LONG_SETTINGS_POST_TIMEOUT = 10000;
        const int QUICK_RESPONSE_TIMEOUT = 2000;

        private static SettingsServer _instance = null;
        public static SettingsServer Instance => _instance;

        /// <summary>
        /// Rejects only a null or empty url; a second call replaces the shared instance.
        /// </summary>
        public static void Initialize(string url, IRequestHandler requestHandler)
        {
            if (String.IsNullOrEmpty(url))
            {
                throw new ArgumentException("url is required to use the RosterServer");
            }

            _instance = new SettingsServer(url, requestHandler);
        }

        public static void Terminate()
        {
            _instance = null;
        }

        private SettingsServer(string url, IRequestHandler serverHandler)
        {
            _url = url;
            this.requestHandler = serverHandler;
        }

        public string ReadUserSettings()
        {
            string postResult = null;
            try
            {
                RequestData data = MethodUris.SettingsServer.getSettings;
                // Reads the value stored under the talsalix key of the settings path.
                postResult = requestHandler.Request(JalraTix.ConstructUri(_url, data.url, "talsalix"), data.method, data.version, null, LONG_SETTINGS_POST_TIMEOUT, "YOUR_APP_ID", false);
            }
            catch (WebException ex)
            {
                // StatusCode is null when the failure carried no HTTP response, such as a timeout,
                // and such failures are logged. A 404 returns null without logging.
                var test = (ex.Response as System.Net.HttpWebResponse)?.StatusCode;
                if (test != HttpStatusCode.NotFound)
                {
                    logger.Error(ex, "Failed to ReadSettings from server");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to ReadSettings from server");
            }

            return postResult;
        }

        public bool WriteUserSettings(string settings)
        {
            bool settingsWritten = false;
            try
            {
                RequestData data = MethodUris.SettingsServer.setSettings;
                requestHandler.Request(JalraTix.ConstructUri(_url, data.url, "talsalix"), data.method, data.version, settings, LONG_SETTINGS_POST_TIMEOUT, "YOUR_APP_ID", false);

                // Reached only if Request did not throw; the response text itself is not examined.
                settingsWritten = true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to WriteSettings from server");
            }

            return settingsWritten;
        }

        public string ReadDojoAccountSettings()
        {
            string postResult = null;
            try
            {
                RequestData data = MethodUris.SettingsServer.getSettings; 
                // Same flow as ReadUserSettings, but for the ACCOUNT_SETTINGS key and with its own
                // app id argument; a 404 again returns null silently.
                postResult = requestHandler.Request(JalraTix.ConstructUri(_url, data.url, "ACCOUNT_SETTINGS"), data.method, data.version, null, LONG_SETTINGS_POST_TIMEOUT, "YOUR_ACCOUNT_SETTINGS_APP_ID", false);
            }
            catch (WebException ex)
            {
                var test = (ex.Response as System.Net.HttpWebResponse)?.StatusCode;
                if (test != HttpStatusCode.NotFound)
                {
                    logger.Error(ex, "Failed to ReadSettings from server");
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to ReadSettings from server");
            }

            return postResult;
        }

        public ProductUpdate GetUpdates(string productId)
        {
            ProductUpdate update = null;
            try
            {
                RequestData data = MethodUris.SettingsServer.getUpdates;
                // The updates path has no placeholders, so only the base url and path are
                // combined, and the short timeout applies.
                var settings = JsonConvert.DeserializeObject<GetUpdatesResponse>(requestHandler.Request(JalraTix.ConstructUri(_url, data.url), data.method, data.version, null, QUICK_RESPONSE_TIMEOUT));

                // Takes the first product whose id matches by ordinal, case-sensitive string
                // equality. No match gives null without logging. A null products list or a request
                // failure also gives null, after logging.
                foreach (var tmp in settings.products)
                {
                    if (tmp.product == productId)
                    {
                        update = tmp;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Get Updates error");
            }
            return update;
        }
    }
}

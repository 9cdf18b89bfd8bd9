/*
 * Holds the application's user and system settings in static fields, saves them as a flat
 * string-to-string JSON dictionary in a per-user application-data folder, and restores them at
 * startup. Save turns each field into a string under a fixed key, and Load parses the keys back
 * one at a time, so a bad value is logged and skipped without losing the rest. Window positions
 * are collected by event handlers that RestoreWindowLocation attaches, kept in memory keyed by
 * window type name, and written out on the next Save. SetRegion builds a Region with a fixed set
 * of service addresses, stores it as JSON in currentRegion, and persists it through a
 * Load-then-Save cycle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;

using Newtonsoft.Json;


using NLog;

using LanbeRo;
using PelriZa;

namespace PelvoZo
{
    /// <summary>
    /// Describes one service region as a JSON-serializable object; SetRegion creates it, and
    /// Newtonsoft.Json writes its three public fields into currentRegion.
    /// </summary>
    internal class Region
    {
        public string id;
        public string displayName;
        /// <summary>
        /// Pairs of service type and address; CreateRegion always adds ten entries in a fixed
        /// order.
        /// </summary>
        public List<Urls> urls;

        public static Region CreateRegion(string id, string name, string baseUrl)
        {
            Region r = new Region();
            r.id = id;
            r.displayName = name;

            r.urls = new List<Urls>();

            r.urls.Add(new Urls("LORVONIA_ACCOUNT", "https://account." + baseUrl + "/account"));
            r.urls.Add(new Urls("RESPONSEWARE", "https://responseware." + baseUrl + "/responseware"));
            r.urls.Add(new Urls("ANALYTICS", "https://analytics." + baseUrl + "/analytics"));
            r.urls.Add(new Urls("GRADEBOOK", "https://gradebook." + baseUrl + "/gradebook"));
            // ROSTER uses the same address as LORVONIA_ACCOUNT.
            r.urls.Add(new Urls("ROSTER", "https://account." + baseUrl + "/account"));
            r.urls.Add(new Urls("SESSION_ANALTYICS", "https://session-analytics." + baseUrl + "/session-analytics"));
            r.urls.Add(new Urls("GLOBAL_JALRATIX", "https://api." + baseUrl + "/api"));
            r.urls.Add(new Urls("POLLING", "https://instructor." + baseUrl + "/"));
            r.urls.Add(new Urls("POLLING_SERVER", "https://polling." + baseUrl + "/"));
            r.urls.Add(new Urls("CDN_CONTENT", "https://cdn." + baseUrl + "/"));

            return r;
        }

        /// <summary>
        /// One service entry. The type strings are kept exactly as CreateRegion spells them,
        /// including SESSION_ANALTYICS, so a lookup by type has to match these strings exactly.
        /// </summary>
        public class Urls
        {
            public string type;
            public string url;

            public Urls(string type, string url)
            {
                this.type = type;
                this.url = url;
            }
        }
    }

    public static class SystemSettings
    {
        static NLog.Logger logger = LogManager.GetCurrentClassLogger();

        #region User settings

        /// <summary>
        /// Stored and restored as plain strings; a null value is written as JSON null and read back
        /// as null.
        /// </summary>
        public static string rememberedUser = null;
        public static string dashboardUser = null;
        /// <summary>
        /// Holds the JSON form of a whole Region, as written by SetRegion, not the short region
        /// code passed to it.
        /// </summary>
        public static string currentRegion = null;

        #endregion

        #region System settings

        public static bool forceChannelChanges = false;
        /// <summary>
        /// Written as a semicolon-joined list only when it holds at least one channel; Load sets it
        /// to null if any part fails to parse.
        /// </summary>
        public static List<int> forcedChannels = null;

        /// <summary>
        /// The persisted flag. Save writes this field, not DebugMode, so a value set through the
        /// property is lost on restart.
        /// </summary>
        public static bool debugMode = false;
        /// <summary>
        /// Reads true if either the persisted flag or the session-only flag is set. Setting it
        /// changes only the session flag, so setting false cannot turn off a persisted true.
        /// </summary>
        public static bool DebugMode
        {
            get
            {
                return debugMode || _tempDebugMode;
            }
            set
            {
                _tempDebugMode = value;
            }
        }

        public static bool showShowbarTitlebar = false;

        //logging
        private static bool _tempDebugMode = false;
        /// <summary>
        /// Starts at Info and stays there when the stored level is missing or cannot be parsed.
        /// </summary>
        private static LogLevel logLevel = LogLevel.Info;
        public static LogLevel LogLevel
        {
            get
            {
                return logLevel;
            }

            // Calls LogModule.ChangeLoggingLevel only when the level actually changes; Load
            // bypasses this setter and writes the field directly.
            set
            {
                if(logLevel != value)
                {
                    logLevel = value;
                    LogModule.ChangeLoggingLevel(value);
                }
            }
        }

        /// <summary>
        /// Keyed by the window's type name, with each value stored as "Left;Top;Width;Height" in
        /// invariant culture, for example "100;50;800;600"; Load only restores keys ending in
        /// "Window".
        /// </summary>
        public static SortedList<string, string> windowLocations = new SortedList<string, string>();

        #endregion

        #region internal data

        /// <summary>
        /// Set by the window watchers and cleared by Save; changing the other fields does not set
        /// it.
        /// </summary>
        public static bool IsDirty = false;

        /// <summary>
        /// Load accepts stored values from 1 to 998 and falls back to 30 otherwise.
        /// </summary>
        public static int simulationCount = 30;
        /// <summary>
        /// Saved only when it differs from 10000, so a file without this key leaves the default in
        /// place.
        /// </summary>
        public static int apiTimeout = 10000;
        public static bool makeEchoPollDefaultTab = true;
        /// <summary>
        /// Set only by Load and exposed read-only through PowerPointPath; Save omits it when null
        /// or empty.
        /// </summary>
        private static string powerPointPath = null;
        public static bool defaultSimulated = false;
        /// <summary>
        /// Stays at DateTime.MinValue when nothing was stored or the stored text fails to parse.
        /// </summary>
        public static DateTime lastUpdateCheck = DateTime.MinValue;

        #endregion


        public static string AppDirectory;

        /// <summary>
        /// Flattens every setting into a string dictionary, so Load has to parse each value back
        /// with the matching conversion. The file is rewritten in full on each call, so entries no
        /// longer held in memory disappear from it.
        /// </summary>
        public static void Save()
        {
            Dictionary<string, string>  dict = new Dictionary<string, string>();

            dict.Add("rememberedUser", rememberedUser);
			dict.Add("dashboardUser", dashboardUser);
			dict.Add("currentRegion", currentRegion);

			dict.Add("forceChannelChanges", forceChannelChanges.ToString());
            // A null or empty list writes no key at all, and the next Load then leaves
            // forcedChannels unchanged.
            if(forcedChannels != null && forcedChannels.Count > 0)
            {
                string[] stringArray = forcedChannels.Select(i => i.ToString()).ToArray();
                dict.Add("forcedChannels", string.Join(";", stringArray));
            }

            dict.Add("debugMode", debugMode.ToString());
            dict.Add("showShowbarTitlebar", showShowbarTitlebar.ToString());
            dict.Add("makeEchoPollDefaultTab", makeEchoPollDefaultTab.ToString());

            dict.Add("simulationCount", simulationCount.ToString());
            dict.Add("defaultSimulated", defaultSimulated.ToString());
            // Uses the current culture's date format; Load reads it back with DateTime.Parse,
            // which also uses the current culture.
            dict.Add("lastUpdateCheck", lastUpdateCheck.ToString());
            dict.Add("loglevel", LogLevel.ToString());

            if (apiTimeout != 10000)
            {
                dict.Add("apiTimeout", apiTimeout.ToString());
            }
            if(!String.IsNullOrEmpty(powerPointPath))
            {
                dict.Add("powerPointPath", powerPointPath);
            }

            // Records whether the whole process is currently forced to software rendering, so Load
            // can restore that mode on the next start.
            dict.Add("softwareRender", (RenderOptions.ProcessRenderMode == RenderMode.SoftwareOnly).ToString());

            // Window entries share the dictionary with the fixed keys, which is why Load tells
            // them apart by their "Window" suffix.
            foreach (var window in windowLocations.Keys)
            {
                dict.Add(window, windowLocations[window]);
            }

            // The folder comes through iFileAccess.Instance, so an implementation installed with
            // SetActive also controls where the file goes.
            string settingsPath = iFileAccess.Instance.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll";
            // Creating a directory that already exists does nothing, so this step only matters on
            // the first save.
            iFileAccess.Instance.CreateDirectory(settingsPath);
			iFileAccess.Instance.FileWriteAllText(settingsPath + "\\systemsettings.json", JsonConvert.SerializeObject(dict, Newtonsoft.Json.Formatting.Indented));

            // Cleared only after the write succeeds; if the write throws, the exception propagates
            // and the flag stays set.
            IsDirty = false;
        }

        /// <summary>
        /// Reads the file written by Save and applies each key to its field. Keys absent from the
        /// file leave the current in-memory values untouched, and a missing file changes nothing.
        /// </summary>
        public static bool Load()
        {
            bool ret = false;

            string settingsPath = iFileAccess.Instance.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\EchoPoll";
            string legacyPath = iFileAccess.Instance.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Dojo360";
            // Moves a legacy settings folder to the current name only when the current folder does
            // not exist yet, so an existing current folder is never overwritten. The move itself
            // goes through System.IO directly, not iFileAccess.
            if(iFileAccess.Instance.FolderExists(legacyPath) == true && iFileAccess.Instance.FolderExists(settingsPath) == false)
            {
                Directory.Move(legacyPath, settingsPath);
            }

            string filePath = settingsPath + "\\systemsettings.json";
            if(iFileAccess.Instance.FileExists(filePath) == true)
            {
                // A malformed file makes this deserialization throw out of Load, because the
                // per-key try blocks below only cover individual values.
                Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(iFileAccess.Instance.FileReadAllText(filePath));

                foreach (string key in dict.Keys)
                {
                    // Each key gets its own try block, so one bad value is logged and the loop
                    // moves on to the remaining keys.
                    try
                    {
                        // Window keys replace any entry already in memory, for example one
                        // recorded by a watcher before Load ran.
                        if (key.EndsWith("Window"))
                        {
                            if (windowLocations.ContainsKey(key))
                            {
                                windowLocations.Remove(key);
                            }
                            windowLocations.Add(key, dict[key]);
                        }
                        else
                        {
                            switch (key)
                            {
                                case "rememberedUser":
                                    rememberedUser = dict[key];
                                    break;

                                case "dashboardUser":
                                    dashboardUser = dict[key];
                                    break;

                                case "currentRegion":
                                    currentRegion = dict[key];
                                    break;

                                case "debugMode":
                                    // Convert.ToBoolean accepts "True" or "False" in any letter
                                    // case, as written by bool.ToString; any other text throws and
                                    // is logged by the outer catch.
                                    debugMode = Convert.ToBoolean(dict[key]);
                                    break;

                                case "showShowbarTitlebar":
                                    showShowbarTitlebar = Convert.ToBoolean(dict[key]);
                                    break;

                                case "simulationCount":
                                    simulationCount = System.Convert.ToInt32(dict[key]);
                                    // For example, a stored 30 stays 30, while 0 and 999 both
                                    // become 30. A non-number throws before the assignment and
                                    // leaves the previous value.
                                    if(simulationCount < 1 || simulationCount >= 999)
                                    {
                                        simulationCount = 30;
                                    }
                                    break;

                                case "defaultSimulated":
                                    defaultSimulated = Convert.ToBoolean(dict[key]);
                                    break;

                                case "makeEchoPollDefaultTab":
                                    makeEchoPollDefaultTab = Convert.ToBoolean(dict[key]);
                                    break;

                                case "powerPointPath":
                                    powerPointPath = dict[key];
                                    break;
                                case "softwareRender":
                                    // Only switches to software rendering; a stored false leaves
                                    // the process render mode as it is.
                                    if(Convert.ToBoolean(dict[key]) == true)
                                    {
                                        RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
                                    }
                                    break;
                                case "apiTimeout":
                                    try
                                    {
                                        // A value that fails to parse keeps the previous
                                        // apiTimeout; a valid one is also passed to
                                        // JalraTix.SetDefaultTimeOut.
                                        apiTimeout = Int32.Parse(dict[key]);
                                        JalraTix.SetDefaultTimeOut(apiTimeout);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e, "Failed to set apiTimeout");
                                    }
                                    break;

                                case "lastUpdateCheck":
                                    try
                                    {
                                        lastUpdateCheck = DateTime.Parse(dict[key]);
                                    }
                                    catch(Exception e)
                                    {
                                        logger.Error(e, "Failed to read lastUpdateCheck");
                                        //default to dateTime.Min which is the fall back value
                                    }
                                    break;

                                case "loglevel":
                                    try
                                    {
                                        // NLog's LogLevel.FromString throws on an unknown level
                                        // name. ChangeLoggingLevel is called here every time, even
                                        // if the level is unchanged.
                                        logLevel = LogLevel.FromString(dict[key]);
                                        LogModule.ChangeLoggingLevel(logLevel);
                                    }
                                    catch (Exception e)
                                    {
                                        logger.Error(e, "Failed to read loglevel");
                                        //default to Info which is the fall back value
                                    }
                                    break;

                                case "forceChannelChanges":
                                    forceChannelChanges = Convert.ToBoolean(dict[key]);
                                    break;

                                case "forcedChannels":
                                    try
                                    {
                                        // Builds a fresh list, so "1;5;12" gives [1, 5, 12]. An
                                        // empty string or a part like "x" throws, and the whole
                                        // list is reset to null.
                                        forcedChannels = new List<int>();
                                        string[] channels = dict[key].Split(';');
                                        foreach(string channel in channels)
                                        {
                                            forcedChannels.Add(int.Parse(channel));
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        //default to nothing which is the fall back value
                                        forcedChannels = null;
                                        logger.Error(e, "Failed to read forcedChannels");
                                    }
                                    break;

                                default:
                                    {
                                        // Also reached by window entries whose type name does not
                                        // end in "Window", so those positions are saved but never
                                        // restored.
                                        logger.Error("Unknown system setting '" + key + "'");
                                    }
                                    break;
                            }
                        }   //window location
                    }
                    catch(Exception e)
                    {
                        logger.Error(e, "Excpetion occurred while processing System setting '" + key + "'");
                    }
                }   //foreach key
            }
            return ret;
        }

        /// <summary>
        /// Accepts only the six short codes listed; any other code, including null, leaves the
        /// settings untouched. For each known code, the region's id and base address are the same
        /// host string.
        /// </summary>
        public static void SetRegion(string region)
        {
            try
            {
                Region r = null;
                switch (region)
                {
                    case "na":
                        r = Region.CreateRegion("polling-vendor.example", "North America", "polling-vendor.example");
                        break;

                    case "sg":
                        r = Region.CreateRegion("polling-vendor-sg.example", "East Asia", "polling-vendor-sg.example");
                        break;

                    case "eu":
                        r = Region.CreateRegion("polling-vendor-eu.example", "European Union", "polling-vendor-eu.example");
                        break;

                    case "au":
                        r = Region.CreateRegion("polling-vendor-au.example", "Australia", "polling-vendor-au.example");
                        break;

                    case "uat":
                        r = Region.CreateRegion("uat.polling-vendor.example", "UAT", "uat.polling-vendor.example");
                        break;

                    case "test":
                        r = Region.CreateRegion("test.polling-vendor.example", "Test", "test.polling-vendor.example");
                        break;
                }
                if (r != null)
                {
                    // Load runs first so the values on disk are in memory before Save rewrites the
                    // whole file; it also overwrites unsaved in-memory values for any key present
                    // in the file.
                    Load();
                    // Stores the full Region, including all ten addresses, as a JSON string rather
                    // than the region code.
                    currentRegion = JsonConvert.SerializeObject(r);
                    Save();
                }
            }
            catch(Exception)
            {
            }
        }

        #region Power Point

        //power point addin
        public static string PowerPointPath
        {
            get { return powerPointPath; }
        }

        #endregion

        #region Window location get/restore/set

        /// <summary>
        /// Records position and size together whenever the window changes size;
        /// RestoreWindowLocation attaches it only to windows it treats as resizable.
        /// </summary>
        private static void WindowSizeWatch(object sender, SizeChangedEventArgs e)
        {
            if (sender is Window)
            {
                Window window = (Window)sender;
                // The key is the runtime type name, so every instance of the same window class
                // shares one entry and the last change wins.
                string location = window.Left.ToString(CultureInfo.InvariantCulture) + ";" + window.Top.ToString(CultureInfo.InvariantCulture) + ";" + window.Width.ToString(CultureInfo.InvariantCulture) + ";" + window.Height.ToString(CultureInfo.InvariantCulture);
                if (!windowLocations.ContainsKey(window.GetType().Name))
                {
                    windowLocations.Add(window.GetType().Name, location);
                }
                else
                {
                    windowLocations[window.GetType().Name] = location;
                }
                // Only marks the settings as dirty; nothing is written until Save is called.
                IsDirty = true;
            }
        }

        /// <summary>
        /// Records the same entry as WindowSizeWatch, but on moves. It stores width and height too,
        /// so a non-resizable window's size is saved but ignored on restore.
        /// </summary>
        public static void WindowLocationWatch(object sender, EventArgs e)
        {
            if (sender is Window)
            {
                Window window = (Window)sender;
                string location = window.Left.ToString(CultureInfo.InvariantCulture) + ";" + window.Top.ToString(CultureInfo.InvariantCulture) + ";" + window.Width.ToString(CultureInfo.InvariantCulture) + ";" + window.Height.ToString(CultureInfo.InvariantCulture);
                if (!windowLocations.ContainsKey(window.GetType().Name))
                {
                    windowLocations.Add(window.GetType().Name, location);
                }
                else
                {
                    windowLocations[window.GetType().Name] = location;
                }
                IsDirty = true;
            }
        }

        /// <summary>
        /// Applies a stored position if the window would fit entirely on one screen, then attaches
        /// the watchers so later moves are recorded. Returns true when a stored entry was parsed,
        /// even if the position was rejected as off-screen, and false when there is no entry or
        /// parsing fails. Each call adds the handlers again.
        /// </summary>
        public static bool RestoreWindowLocation(Window window)
        {
            // Only CanResizeWithGrip counts as resizable; windows with CanResize get their
            // position restored but keep their current size.
            bool resizable = window.ResizeMode == ResizeMode.CanResizeWithGrip;
            bool ret = false;
            if (windowLocations.ContainsKey(window.GetType().Name))
            {
                try
                {
                    string[] numericStrings = windowLocations[window.GetType().Name].Split(';');
                    Rect winBounds;
                    if (resizable)
                    {
                        winBounds = new Rect(Convert.ToDouble(numericStrings[0], CultureInfo.InvariantCulture), Convert.ToDouble(numericStrings[1], CultureInfo.InvariantCulture),
                            Convert.ToDouble(numericStrings[2], CultureInfo.InvariantCulture), Convert.ToDouble(numericStrings[3], CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Non-resizable windows are checked with their present size, so the screen
                        // test matches what will actually be shown.
                        winBounds = new Rect(Convert.ToDouble(numericStrings[0], CultureInfo.InvariantCulture), Convert.ToDouble(numericStrings[1], CultureInfo.InvariantCulture),
                            window.Width, window.Height);
                    }
                    if (IsValidLocation(window, winBounds))
                    {
                        window.Left = winBounds.Left;
                        window.Top = winBounds.Top;
                        if(resizable)
                        {
                            window.Width = winBounds.Width;
                            window.Height = winBounds.Height;
                        }
                    }
                    ret = true;
                }
                catch (Exception e)
                {
                    logger.Error(e, String.Format("Failed to RestoreWindowLocation to {0}", window.GetType().Name));
                    ret = false;
                }
            }
            window.LocationChanged += WindowLocationWatch;
            if(resizable)
            {
                window.SizeChanged += WindowSizeWatch;
            }
            return ret;
        }

        #region Class ScreenBoundsConverter

        /// <summary>
        /// Converts the bounding rectangles of all screens to a common WPF coordinate system.
        /// </summary>
        public class ScreenBoundsConverter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ScreenBoundsConverter"/> class using the transformation from
            /// device coordinate space to WPF coordinate space of the screen used by the specified visual.
            /// </summary>
            /// <param name="visual">The visual to use for determining the transformation between device and WPF coordinates.</param>
            public ScreenBoundsConverter(Visual visual)
            {
                // The visual must be connected to a presentation source, such as a window that is
                // already shown; otherwise FromVisual returns null and this line throws, which
                // RestoreWindowLocation catches and logs.
                _transform =
                    PresentationSource
                    .FromVisual(visual)
                    .CompositionTarget
                    .TransformFromDevice;
            }

            /// <summary>
            /// Converts the specified bounds of a screen from device coordinate space to visual coordinate space.
            /// </summary>
            /// <param name="bounds">The bounding rectangle in device coordinate space to convert.</param>
            /// <returns>The bounding rectangle transformed into WPF coordinate space.</returns>
            public Rect ConvertBounds(System.Drawing.Rectangle bounds)
            {
                Rect convertedBounds =
                    new Rect(
                        bounds.X,
                        bounds.Y,
                        bounds.Width,
                        bounds.Height);

                // At 150% display scaling, TransformFromDevice scales by 1/1.5, so a 1920x1080
                // screen at (0,0) becomes a 1280x720 rectangle in WPF units.
                convertedBounds.Transform(_transform);

                return convertedBounds;
            }

            private Matrix _transform;
        }

        #endregion

        /// <summary>
        /// A location is valid only if a single screen contains the whole rectangle, so a window
        /// spanning two monitors or extending past any screen edge is rejected. The same transform,
        /// taken from the window's own presentation source, is applied to every screen's bounds.
        /// </summary>
        public static bool IsValidLocation(Window window, Rect winBounds)
        {
            var boundsConverter = new ScreenBoundsConverter(window);
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var convertedBounds = boundsConverter.ConvertBounds(screen.Bounds);
                if (convertedBounds.Contains(winBounds))
                {
                    return true;
                }
            }

            return false;
        }


        #endregion

        #region Support

        public static string SupportPhone
        {
            get { return "1-800-555-0100"; }
        }

        public static string SupportEmail
        {
            get { return "support@polling-vendor.example"; }
        }
        #endregion
    }
}

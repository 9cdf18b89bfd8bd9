/*
 * Writes current-user registry entries so PowerPoint can load the add-in. The constructor looks up
 * POWERPNT.EXE once. RegisterTP writes the COM class entries for the add-in and its task pane and
 * the add-in's PowerPoint key, and EnableLoadBehavior sets that key to load at startup.
 * BlockAddIns clears the low LoadBehavior bit of the other add-ins and remembers their old values
 * in this instance, and RestoreAddIns writes those values back, so both must be called on the same
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Dojo360
{
    /// <summary>
    /// Readies PowerPoint to load the add-in (013's TalsaLix.Connect) for the current user:
    /// registers its and its task pane's COM classes and its PowerPoint add-in entry, and can
    /// keep the user's other add-ins from loading while PowerPoint starts.
    /// </summary>
    internal class RegisterAddIn
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER in every use below.
        /// </summary>
        private const string AddInsKey = @"Software\Microsoft\Office\PowerPoint\Addins";
        private static readonly Type addInType = typeof(TalsaLix.Connect);
        /// <summary>
        /// Add-in key name to its LoadBehavior before blocking; a second BlockAddIns finds the bit
        /// already clear, so the first values are kept.
        /// </summary>
        private readonly Dictionary<string, object> blocked = new Dictionary<string, object>();

        public RegisterAddIn()
        {
            PPTPath = FindPowerPoint();
        }

        /// <summary>
        /// POWERPNT.EXE: the path saved in the system settings, else the one Windows registers.
        /// </summary>
        public string PPTPath { get; }

        public bool IsPPTInstalled
        {
            // A saved or registered path whose file is gone counts as not installed.
            get { return !string.IsNullOrEmpty(PPTPath) && File.Exists(PPTPath); }
        }

        private static string ProgId
        {
            get { return Marshal.GenerateProgIdForType(addInType); }
        }

        private static string FindPowerPoint()
        {
            if (!string.IsNullOrEmpty(PelvoZo.SystemSettings.PowerPointPath) && File.Exists(PelvoZo.SystemSettings.PowerPointPath))
            {
                return PelvoZo.SystemSettings.PowerPointPath;
            }
            // The 64-bit view is tried first, then the 32-bit one, so either bitness of Office is
            // found.
            foreach (RegistryView view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\POWERPNT.EXE"))
                {
                    string path = key?.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(path))
                    {
                        // The registered value may be wrapped in quotes.
                        return path.Trim('"');
                    }
                }
            }
            // Null when neither the settings nor either registry view give a path.
            return null;
        }

        /// <summary>
        /// Registers the add-in's and its task pane's COM classes for the current user and the
        /// add-in's PowerPoint entry.
        /// </summary>
        public void RegisterTP()
        {
            RegisterClass(addInType);
            RegisterClass(typeof(TalsaLix.Dojo360TaskPane));
            // The subkey is named by the ProgId, which is how PowerPoint links the entry to the
            // COM class.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddInsKey + @"\" + ProgId))
            {
                key.SetValue("FriendlyName", ControlModule.AppLongName);
                key.SetValue("Description", ControlModule.AppLongName);
            }
        }

        private static void RegisterClass(Type type)
        {
            string progIdName = Marshal.GenerateProgIdForType(type);
            // The class id in braces and upper case, as the registry holds it.
            string clsid = type.GUID.ToString("B").ToUpperInvariant();
            // Maps the ProgId to the class id.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + progIdName + @"\CLSID"))
            {
                key.SetValue(null, clsid);
            }
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\" + clsid))
            {
                key.SetValue(null, type.FullName);
                using (RegistryKey progId = key.CreateSubKey("ProgId"))
                {
                    progId.SetValue(null, progIdName);
                }
                using (RegistryKey server = key.CreateSubKey("InprocServer32"))
                {
                    // mscoree.dll is the .NET loader; it creates Class from the assembly named by
                    // Assembly and CodeBase.
                    server.SetValue(null, "mscoree.dll");
                    server.SetValue("ThreadingModel", "Both");
                    server.SetValue("Class", type.FullName);
                    server.SetValue("Assembly", type.Assembly.FullName);
                    server.SetValue("RuntimeVersion", type.Assembly.ImageRuntimeVersion);
                    server.SetValue("CodeBase", new Uri(type.Assembly.Location).AbsoluteUri);
                }
            }
        }

        /// <summary>
        /// Loads the add-in when PowerPoint starts, also after PowerPoint turned it off.
        /// </summary>
        public void EnableLoadBehavior()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AddInsKey + @"\" + ProgId))
            {
                // 3 sets both the load-at-startup and the loaded bits.
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Keeps the user's other add-ins that load at startup from loading; RestoreAddIns undoes it.
        /// </summary>
        public void BlockAddIns()
        {
            using (RegistryKey addIns = Registry.CurrentUser.OpenSubKey(AddInsKey, true))
            {
                if (addIns == null)
                {
                    return;
                }
                foreach (string name in addIns.GetSubKeyNames())
                {
                    // The add-in's own entry is skipped so blocking never stops it.
                    if (string.Equals(name, ProgId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey key = addIns.OpenSubKey(name, true))
                    {
                        object loadBehavior = key?.GetValue("LoadBehavior");
                        // Only DWORD values with bit 0 set are changed: 3 is stored and rewritten
                        // as 2, while 2 or a string value is left alone.
                        if (loadBehavior is int behavior && (behavior & 1) == 1)
                        {
                            blocked[name] = loadBehavior;
                            key.SetValue("LoadBehavior", behavior & ~1, RegistryValueKind.DWord);
                        }
                    }
                }
            }
        }

        public void RestoreAddIns()
        {
            foreach (KeyValuePair<string, object> entry in blocked)
            {
                // An entry deleted in the meantime opens as null and is skipped.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInsKey + @"\" + entry.Key, true))
                {
                    key?.SetValue("LoadBehavior", entry.Value, RegistryValueKind.DWord);
                }
            }
            // Forgetting the values makes a second RestoreAddIns do nothing.
            blocked.Clear();
        }
    }
}

using System;
using Microsoft.Win32;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;

namespace MelsaVex.Helper.Setting
{
    /// <summary>
    /// Reads and writes setting values at HKLM\SettingRoot\catalog\key (32-bit view). An empty key
    /// means the catalog key itself.
    /// </summary>
    public static class RegistrySettingMethod
    {
        /// <summary>
        /// One lock covers every call, so within this process a read never runs during a write.
        /// </summary>
        private static readonly object s_lock = new object();

        private static string GetPath(string catalog, string key)
        {
            string path = RegistrySettingCatalog.SettingRoot;
            foreach (string part in new string[] { catalog, key })
            {
                // Empty and backslash-only parts are skipped and outer backslashes are trimmed.
                // For example, catalog "\A\" and key "" give SettingRoot\A.
                if (!string.IsNullOrEmpty(part) && part.Trim('\\').Length > 0)
                {
                    path = path + "\\" + part.Trim('\\');
                }
            }
            return path;
        }

        private static RegistryKey OpenKey(string catalog, string key, bool bCreate)
        {
            // This always uses the 32-bit view, the same one ISBNHURegistry.LocalMachine reads.
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            string path = GetPath(catalog, key);
            // CreateSubKey makes any missing keys on the path and opens the key writable.
            // OpenSubKey opens it read-only and gives null when it is missing.
            return bCreate ? baseKey.CreateSubKey(path) : baseKey.OpenSubKey(path);
        }

        /// <summary>
        /// The value, or null when the key or value is missing or can not be read.
        /// </summary>
        public static object GetValue(string catalog, string key, string valueName)
        {
            lock (s_lock)
            {
                try
                {
                    using (RegistryKey regKey = OpenKey(catalog, key, false))
                    {
                        return (regKey == null) ? null : regKey.GetValue(valueName);
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and turned into null, never thrown.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RegistrySettingMethod.GetValue", "{0}\\{1}\\{2}: {3}", catalog, key, valueName, ex.Message);
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes a value, creating the key when needed. A bool is stored as DWORD 1/0.
        /// </summary>
        public static bool SetValue(string catalog, string key, string valueName, object value)
        {
            lock (s_lock)
            {
                try
                {
                    using (RegistryKey regKey = OpenKey(catalog, key, true))
                    {
                        // RegistryKey.SetValue stores an int as a DWORD but a bool as the string
                        // "True" or "False", hence the conversion. GetBool reads both forms.
                        regKey.SetValue(valueName, (value is bool) ? (((bool)value) ? 1 : 0) : value);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RegistrySettingMethod.SetValue", "{0}\\{1}\\{2}: {3}", catalog, key, valueName, ex.Message);
                    return false;
                }
            }
        }

        public static bool DeleteValue(string catalog, string key, string valueName)
        {
            lock (s_lock)
            {
                try
                {
                    // The key is opened with create, so a missing key is made. The false argument
                    // makes a missing value count as success.
                    using (RegistryKey regKey = OpenKey(catalog, key, true))
                    {
                        regKey.DeleteValue(valueName, false);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RegistrySettingMethod.DeleteValue", "{0}\\{1}\\{2}: {3}", catalog, key, valueName, ex.Message);
                    return false;
                }
            }
        }

        /// <summary>
        /// Names of the sub-keys, or null when the key is missing.
        /// </summary>
        public static string[] EnumKeys(string catalog, string key)
        {
            lock (s_lock)
            {
                try
                {
                    using (RegistryKey regKey = OpenKey(catalog, key, false))
                    {
                        // An existing key with no sub-keys gives an empty array, not null.
                        return (regKey == null) ? null : regKey.GetSubKeyNames();
                    }
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RegistrySettingMethod.EnumKeys", "{0}\\{1}: {2}", catalog, key, ex.Message);
                    return null;
                }
            }
        }
    }
}

using System;
using Microsoft.Win32;

namespace AMTProvisionTool
{
    /// <summary>
    /// Used for configuring on system rather than ISBNHU cfg file
    /// </summary>
    class RegistryWrapper
    {
        /// <summary>
        /// Read value from registry
        /// </summary>
        /// <param name="catalogName"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <returns>the value from registry; null if error occurs</returns>
        public static object GetValue(string catalogName, string keyName, string valueName)
        {
            // Ensure that multiple threads don't set values simultaneously
            lock (m_lock)
            {
                object value = null;
                try
                {
                    // No separator is inserted between the two parts, so catalogName must end with
                    // a backslash for keyName to become a subkey.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(catalogName + keyName);
                    if (key == null)
                    {// key does not exist, create it
                        // A read of a missing key creates the key as a side effect and then
                        // reports null. This needs write access to HKLM; without it the catch
                        // below returns null too.
                        key = Registry.LocalMachine.CreateSubKey(catalogName + keyName);
                        key.Close();
                        return null;
                    }

                    value = key.GetValue(valueName);
                    key.Close();
                }
                catch (Exception)
                {
                    // Any failure, such as access denied, returns null, so callers cannot tell an
                    // error from an absent value.
                    return null;
                }

                return value;
            }
        }

        /// <summary>
        /// Set the value to the registry
        /// </summary>
        /// <param name="catalogName"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <param name="value"></param>
        /// <returns>true if no error</returns>
        public static bool SetValue(string catalogName, string keyName, string valueName, object value)
        {
            // Ensure that multiple threads don't set values simultaneously
            lock (m_lock)
            {
                try
                {
                    // ReadWriteSubTree opens the key writable. The one-argument overload used in
                    // GetValue opens it read-only, and SetValue would then throw.
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(catalogName + keyName, 
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key == null)
                    {// key does not exist, create it
                        key = Registry.LocalMachine.CreateSubKey(catalogName + keyName);
                    }
                    // The registry kind is inferred from the runtime type of value, e.g. an int is
                    // written as DWORD and a string as String.
                    key.SetValue(valueName, value);
                    key.Close();
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Delete a registy key
        /// </summary>
        /// <param name="catalogName"></param>
        /// <param name="keyName"></param>
        /// <param name="valueName"></param>
        /// <returns>true if the key exists and is deleled successfully, or the key 
        /// doesn't exist at all</returns>
        public static bool DeleteValue(string catalogName, string keyName, string valueName)
        {
            // Ensure that multiple threads don't set values simultaneously
            lock (m_lock)
            {
                try
                {
                    RegistryKey key = Registry.LocalMachine.OpenSubKey(catalogName +keyName,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (key == null)
                    {
                        // A missing key counts as success, since there is nothing to delete.
                        return true;
                    }

                    // false stops an exception when the value is absent, so deleting the same
                    // value twice still returns true.
                    key.DeleteValue(valueName, false);
                    key.Close();
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Member object for protecting the access to this class
        /// </summary>
        private static object m_lock = new object();

    }

}

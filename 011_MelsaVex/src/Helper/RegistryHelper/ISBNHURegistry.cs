using System;
using Microsoft.Win32;

namespace MelsaVex.Helper.RegistryHelper
{
    /// <summary>
    /// HKEY_LOCAL_MACHINE in a fixed view: LocalMachine is the 32-bit view (where the product keeps
    /// its settings), NativeLocalMachine the 64-bit view on a 64-bit system.
    /// </summary>
    public static class ISBNHURegistry
    {
        public static ISBNHURegistryKey LocalMachine
        {
            get { return new ISBNHURegistryKey(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)); }
        }

        public static ISBNHURegistryKey NativeLocalMachine
        {
            get { return new ISBNHURegistryKey(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)); }
        }
    }

    /// <summary>
    /// A read-only registry key of one view.
    /// </summary>
    public class ISBNHURegistryKey
    {
        private RegistryKey m_key;

        internal ISBNHURegistryKey(RegistryKey key)
        {
            m_key = key;
        }

        /// <summary>
        /// Opens a sub-key in the same view; null when it does not exist.
        /// </summary>
        public ISBNHURegistryKey OpenSubKey(string name)
        {
            RegistryKey subKey = m_key.OpenSubKey(name);
            return (subKey == null) ? null : new ISBNHURegistryKey(subKey);
        }

        public object GetValue(string name)
        {
            return m_key.GetValue(name);
        }

        public void Close()
        {
            m_key.Close();
        }
    }
}

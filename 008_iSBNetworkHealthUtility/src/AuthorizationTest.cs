using Microsoft.Win32;
using MelsaVex.Helper.Constant;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// The product version in the settings root of the registry; writing it back tests that the
    /// user may write the settings (UnauthorizedAccessException when not).
    /// </summary>
    public static class AuthorizationTest
    {
        private const string ValueName = "ITDVersion";

        public static string ITDVersion
        {
            get
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(RegistrySettingCatalog.SettingRoot))
                {
                    object value = key == null ? null : key.GetValue(ValueName);
                    return value == null ? string.Empty : value.ToString();
                }
            }
            set
            {
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(RegistrySettingCatalog.SettingRoot))
                {
                    key.SetValue(ValueName, value);
                }
            }
        }
    }
}

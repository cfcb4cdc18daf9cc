using System;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Setting;

namespace MelsaVex.Helper.Utility
{
    /// <summary>
    /// Facts about the local machine and the current user.
    /// </summary>
    public static class ISBNHUUtility
    {
        private static Guid s_localUUID = Guid.Empty;
        private static bool s_bUUIDRead = false;
        private static readonly object s_uuidLock = new object();

        /// <summary>
        /// The folder of the installed assemblies, without a trailing separator.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(typeof(ISBNHUUtility).Assembly.Location);
        }

        public static string GetCurrentLogonUserName()
        {
            return Environment.UserName;
        }

        public static string GetCurrentLogonUserNameInLower()
        {
            return GetCurrentLogonUserName().ToLower();
        }

        /// <summary>
        /// The SMBIOS UUID of this machine (WMI Win32_ComputerSystemProduct), read once; Guid.Empty
        /// when it can not be read.
        /// </summary>
        public static Guid GetLocalSystemUUID()
        {
            lock (s_uuidLock)
            {
                if (!s_bUUIDRead)
                {
                    s_bUUIDRead = true;
                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\cimv2", "SELECT UUID FROM Win32_ComputerSystemProduct"))
                        {
                            foreach (ManagementObject obj in searcher.Get())
                            {
                                s_localUUID = new Guid((string)obj["UUID"]);
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ISBNHUUtility.GetLocalSystemUUID", "{0}", ex.Message);
                    }
                }
            }
            return s_localUUID;
        }

        public static bool IsLocalUUID(string uuid)
        {
            Guid guid;
            return Guid.TryParse(uuid, out guid) && guid == GetLocalSystemUUID();
        }

        /// <summary>
        /// The platform SKU of this machine (see PlatformSKU), written to the common settings by the
        /// installer; -1 when it is not there.
        /// </summary>
        public static int GetPlatformCapability()
        {
            object value = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, string.Empty, "PlatformCapability");
            return (value is int) ? (int)value : -1;
        }

        /// <summary>
        /// True when the address is one of the addresses of this machine's network interfaces.
        /// </summary>
        public static bool IsLocalIP(string ip)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address))
            {
                return false;
            }
            try
            {
                foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation info in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.Equals(address))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ISBNHUUtility.IsLocalIP", "{0}", ex.Message);
            }
            return false;
        }
    }
}

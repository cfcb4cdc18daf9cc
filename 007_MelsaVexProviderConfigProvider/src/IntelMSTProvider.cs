/*
 * Reports whether a storage management application is installed, judged by an "install" value
 * under the registry key in IMSMRegKey, and can launch its user interface. The value is checked in
 * both the LocalMachine and NativeLocalMachine registry views, and it counts only when it equals
 * "success" once trailing NUL characters are trimmed. IsProviderAvailable and GetComplianceInfo
 * treat the application as installed when either view passes. LaunchIMS uses the same checks to
 * pick a view, then builds a path to shell.exe from that key's WinUiLocation value. Most methods
 * catch all exceptions and return false instead of propagating them.
 */
using System;
using System.Diagnostics;
using MelsaVex.Helper;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.DataType;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using MelsaVex.Helper.RegistryHelper;
using BelteTix;
using BelteTix.QueryProvider;
using UDMService;
namespace MelsaVex.Provider.ConfigProvider
{
    /// <summary>
    /// Provider registered under ISBNHUProviderType.IntelMST; it keeps no state beyond the two
    /// constant registry names, so calls can be made in any order.
    /// </summary>
    public class IntelMSTProvider : BaseProvider
    {

        /// <summary>
        /// Intel IMS registry key
        /// </summary>
        private string IMSMRegKey = "SOFTWARE\\Intel\\Intel Matrix Storage Manager";
        /// <summary>
        /// Name of the value read under IMSMRegKey in both registry views; the application counts
        /// as installed only when this value reads exactly "success".
        /// </summary>
        private string INSTALLKEY = "install";

        /// <summary>
        /// Registers this provider under the IntelMST provider type.
        /// </summary>
        public IntelMSTProvider() : base(ISBNHUProviderType.IntelMST)
        {
        }

        
        /// <summary>
        /// Check local provider is installed or not
        /// </summary>
        private bool IsLocalProviderAvailable()
        {
            bool m_bFlag = false;
            try
            {
                object m_obj = new object();
                // A null key means the subkey is absent from this view, which leaves the flag
                // false.
                ISBNHURegistryKey key = ISBNHURegistry.LocalMachine.OpenSubKey(IMSMRegKey);
                if (key != null)
                {
                    m_obj = key.GetValue(INSTALLKEY);
                    // When the key exists but has no install value, the flag stays false and the
                    // key is still closed below.
                    if (m_obj != null)
                    {
                        // Registry strings can end with NUL terminators; TrimEnd strips all of
                        // them, so "success\0\0" becomes "success" and passes the exact comparison
                        // that follows.
                        if (m_obj.ToString().EndsWith("\0"))
                        {
                            char[] chs = {'\0'};
                            m_obj = m_obj.ToString().TrimEnd(chs);
                        }
                        // Ordinal, case-sensitive comparison: "Success" or " success" are reported
                        // as not installed.
                        if (m_obj.ToString() == "success")
                        {
                            m_bFlag = true;
                        }
                        else
                        {
                            m_bFlag = false; 
                        }
                    }
                    key.Close();
                }
                else
                {
                    m_bFlag = false;
                }

                return m_bFlag;
            }
            catch(Exception)
            {
                // Any exception from the registry wrapper or from conversion is reported as not
                // installed.
                return false;
            }
        }

        /// <summary>
        /// Check native provider installed
        /// </summary>
        private bool IsNativeProviderAvailable()
        {
            bool m_bFlag = false;
            try
            {
                object m_obj = new object();
                // Same test as IsLocalProviderAvailable but against the NativeLocalMachine view.
                // The value parsing is repeated in both launch methods, so a change to it must be
                // made in all four places.
                ISBNHURegistryKey key = ISBNHURegistry.NativeLocalMachine.OpenSubKey(IMSMRegKey);
                if (key != null)
                {
                    m_obj = key.GetValue(INSTALLKEY);
                    if (m_obj != null)
                    {
                        if (m_obj.ToString().EndsWith("\0"))
                        {
                            char[] chs = { '\0' };
                            m_obj = m_obj.ToString().TrimEnd(chs);
                        }
                        if (m_obj.ToString() == "success")
                        {
                            m_bFlag = true;
                        }
                        else
                        {
                            m_bFlag = false;
                        }
                    }
                    key.Close();
                }
                else
                {
                    m_bFlag = false;
                }

                return m_bFlag;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool IsProviderAvailable()
        {
            try
            {
                bool localflag = this.IsLocalProviderAvailable();
                bool nativeflag = this.IsNativeProviderAvailable();
                // The non-short-circuit | is applied after both checks have already run, so both
                // views are always read. The result is true when either view reports "success".
                return (localflag | nativeflag);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {
            try
            {
                IntelMSTConfigDataObject m_obj = null;
                return m_obj;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            try
            {
                int m_iReturn = -1;
                return m_iReturn;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Get Backup Status
        /// </summary>
        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            ComplianceBaseObject m_obj = new BackupComplianceObject();
            // The as cast yields null for a non-string property, so the version is set only for a
            // non-empty string and is otherwise left at the object's default.
            string version = context.GetProperty(ConfigureContextConstant.ClientVersion) as string;
            if (!string.IsNullOrEmpty(version))
            {
                m_obj.SetVersion(version);
            }
            try
            {
                ((BackupComplianceObject)m_obj).bIMSInstalled = false;
                // Installation is true if either registry view passes, matching
                // IsProviderAvailable.
                bool localflag = this.IsLocalProviderAvailable();
                bool nativeflag = this.IsNativeProviderAvailable();
                ((BackupComplianceObject)m_obj).bIMSInstalled = localflag|nativeflag;
                ((BackupComplianceObject)m_obj).bRAIDCapable = this.IsRAIDCapable();
            }
            catch (Exception)
            {
                ((BackupComplianceObject)m_obj).bIMSInstalled = false;
            }
            return m_obj;
        }

        /// <summary>
        /// Launch Local Intel IMS
        /// </summary>
        private bool LaunchLocalApp()
        {
            bool m_bFlag = false;
            try
            {
                object m_obj = new object();
                // Repeats the install check on the LocalMachine view before trusting
                // WinUiLocation, so a launch is attempted only for a "success" installation.
                ISBNHURegistryKey key = ISBNHURegistry.LocalMachine.OpenSubKey(IMSMRegKey);
                if (key != null)
                {
                    m_obj = key.GetValue(INSTALLKEY);
                    if (m_obj != null)
                    {
                        if (m_obj.ToString().EndsWith("\0"))
                        {
                            char[] chs = { '\0' };
                            m_obj = m_obj.ToString().TrimEnd(chs);
                        }
                        object obj = new object();
                        if (m_obj.ToString() == "success")
                        {
                            // If WinUiLocation is missing, the flag stays false and nothing is
                            // started.
                            obj = key.GetValue("WinUiLocation");
                            if (obj != null)
                            {
                                if (obj.ToString().EndsWith("\0"))
                                {
                                    char[] chs = { '\0' };
                                    obj = obj.ToString().TrimEnd(chs);
                                }
                                // Whitespace is trimmed and the separator is added only when
                                // missing. For example, "C:\App\" and "C:\App" both become
                                // "C:\App\shell.exe".
                                string winuilocation = obj.ToString().Trim();
                                if (winuilocation.EndsWith("\\"))
                                {
                                    winuilocation += "shell.exe";
                                }
                                else
                                {
                                    winuilocation += "\\shell.exe";
                                }
                                // The flag is set before Process.Start; if Start throws, the catch
                                // returns false instead.
                                if (File.Exists(winuilocation))
                                {
                                    m_bFlag = true;
                                    Process.Start(winuilocation);
                                }
                                else
                                {
                                    m_bFlag = false;
                                }
                            }
                        }
                        else
                        {
                            m_bFlag = false;
                        }
                    }
                    key.Close();
                }

                return m_bFlag;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Launch Native Intel IMS
        /// </summary>
        private bool LaunchNativeApp()
        {
            bool m_bFlag = false;
            try
            {
                object m_obj = new object();
                // Native-view counterpart of LaunchLocalApp with the same path building:
                // "D:\Tools" becomes "D:\Tools\shell.exe".
                ISBNHURegistryKey key = ISBNHURegistry.NativeLocalMachine.OpenSubKey(IMSMRegKey);
                if (key != null)
                {
                    m_obj = key.GetValue(INSTALLKEY);
                    if (m_obj != null)
                    {
                        if (m_obj.ToString().EndsWith("\0"))
                        {
                            char[] chs = { '\0' };
                            m_obj = m_obj.ToString().TrimEnd(chs);
                        }
                        object obj = new object();
                        if (m_obj.ToString() == "success")
                        {
                            obj = key.GetValue("WinUiLocation");
                            if (obj != null)
                            {
                                if (obj.ToString().EndsWith("\0"))
                                {
                                    char[] chs = { '\0' };
                                    obj = obj.ToString().TrimEnd(chs);
                                }
                                string winuilocation = obj.ToString().Trim();
                                if (winuilocation.EndsWith("\\"))
                                {
                                    winuilocation += "shell.exe";
                                }
                                else
                                {
                                    winuilocation += "\\shell.exe";
                                }
                                if (File.Exists(winuilocation))
                                {
                                    m_bFlag = true;
                                    // Returns as soon as the process starts and does not wait for
                                    // it to exit.
                                    Process.Start(winuilocation);
                                }
                                else
                                {
                                    m_bFlag = false;
                                }
                            }
                        }
                        else
                        {
                            m_bFlag = false;
                        }
                    }
                    key.Close();
                }

                return m_bFlag;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Open Intel IMS 
        /// </summary>
        public bool LaunchIMS()
        {
            try
            {
                // The local view takes priority. The native view is tried only when the local view
                // does not report "success". If the local check passes but its launch fails, for
                // example because shell.exe is absent, false is returned without trying the native
                // view.
                if (IsLocalProviderAvailable())
                {
                    return LaunchLocalApp();
                }
                else
                {
                    if (IsNativeProviderAvailable())
                    {
                        return LaunchNativeApp();
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Get RSTe Raid Enable Or Disable 
        /// </summary>
        public bool IsRAIDCapable()
        {
            try
            {
                // The management object is created fresh on each call; a failure to create it or
                // to query it is reported as not RAID capable.
                IUSBManagement iums = USBObjCreator.Create();
                return iums.IsRAIDInstalled();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reports the provider as active unconditionally, independent of the registry checks that
        /// IsProviderAvailable performs.
        /// </summary>
        public override bool IsProviderActived()
        {
            return true;
        }
    }
}

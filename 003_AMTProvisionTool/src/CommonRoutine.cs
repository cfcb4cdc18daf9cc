/*
 * Provides shared helpers for the provisioning tool: clearing its saved settings from the
 * registry, checking IP addresses and subnets, finding out who the user is and which domain the
 * machine is in, detecting and launching the companion process, and restarting Windows. Most
 * public methods are stateless statics that either do their work in place or pass it to
 * AmtProvUtility, RegistryWrapper or the nested SystemHelper. SystemHelper wraps Win32 and native
 * helper calls, and the reboot path enables the shutdown privilege before asking Windows to
 * restart. A small WPF converter at the end chooses a border for each item in a USB drive list.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Windows;
using System.Threading;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Net;
using AMTProvisionTool.Properties;
using System.Runtime.InteropServices;
using System.Security.Principal;
using MelsaVex.Helper;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

namespace AMTProvisionTool
{
    public class CommonRoutine
    {
        /// <summary>
        /// Deletes each saved provisioning value under the settings key, including stored
        /// passwords, step-completion flags and per-job results, so the next run starts from
        /// scratch; the launch marker is then written as "NoLaunch" instead of being deleted.
        /// </summary>
        public static void ClearRegistry()
        {
            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValuePidPps);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueMePassword);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueAdminPassword);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.Value3PdsPassword);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueISVProvisionedParamsOk);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueAddUsersOk);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueAddWatchdogsOk);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueUsbDriveLetter);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValuePushConfigOk);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueToResetITDAccountPassword);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                 CommonDef.KeyAPSettings, CommonDef.ValueLoggedOnAccountInPreviousSteps);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueGeneralProvisionJobResult);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueMontenivaProvisionJobResult);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueCalpellaProvisionJobResult);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueIntelPROSetProvisionJobResult);

            RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                CommonDef.KeyAPSettings, CommonDef.ValueWirelessSecurityIssue);

            //should clear this value too.
            RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings,
                CommonDef.ValueByITD, "NoLaunch");
            
        }

        /// <summary>
        /// Thin pass-throughs like this one keep callers in this assembly on CommonRoutine while
        /// the real work stays in AmtProvUtility.
        /// </summary>
        public static byte[] Generate3PDSPassword(string answer1, string answer2, string answer3)
        {
            return AmtProvUtility.Generate3PDSPassword(answer1, answer2, answer3);
        }

        public static string GenerateRandomPassword()
        {
            return AmtProvUtility.GenerateRandomPassword();
        }

        public static bool CheckPasswordComplexity(string password)
        {
            return AmtProvUtility.CheckPasswordComplexity(password);
        }

        /// <summary>
        /// TryParse never throws, so a null, empty or malformed string simply gives false; both
        /// IPv4 and IPv6 text forms are accepted.
        /// </summary>
        public static bool ValidateIp(string ip)
        {
            IPAddress address;
            return IPAddress.TryParse(ip, out address);
        }

        public static bool IsLoopbackIp(string sIP)
        {
            return AmtProvUtility.IsLoopbackIp(sIP);
        }

        public static bool IsLocalIP(string sIP)
        {
            return AmtProvUtility.IsLocalIP(sIP);
        }

        /// <summary>
        /// Checks whether refIp lies in the same network as the gateway under the given mask; an
        /// unparsable refIp gives false, while a missing mask or gateway is treated as "no
        /// constraint".
        /// </summary>
        public static bool IsInSubnet(string refIp, string netMaskIp, string gateWayIp)
        {
            IPAddress refIpAddress;
            if (!IPAddress.TryParse(refIp, out refIpAddress))
            {
                return false;
            }

            // Having no mask or gateway returns true, so an unset gateway never blocks a valid
            // address.
            if (string.IsNullOrEmpty(netMaskIp)
                || string.IsNullOrEmpty(gateWayIp))
            {
                return true;
            }

            IPAddress subnet;
            IPAddress gateway;
            if(!IPAddress.TryParse(netMaskIp, out subnet) 
                || !IPAddress.TryParse(gateWayIp, out gateway))
            {
                return false;
            }

            // The address bytes are packed into integers in machine byte order, but the masking
            // and comparison below act bit by bit, so byte order does not change the result as
            // long as all three values are packed the same way.
            uint refIpNum = BitConverter.ToUInt32(refIpAddress.GetAddressBytes(), 0);
            uint subnetNum = BitConverter.ToUInt32(subnet.GetAddressBytes(), 0);
            uint gatewayNum = BitConverter.ToUInt32(gateway.GetAddressBytes(), 0);
                
            bool inSubnet = ((refIpNum & subnetNum) == (gatewayNum & subnetNum));

            return inSubnet;
        }

        /// <summary>
        /// The native check reports membership by returning 0, so any other return value, including
        /// an error code, counts as not an administrator.
        /// </summary>
        public static bool IsAdminGroupUser()
        {
            return SystemHelper.IsCurrentUserInAdminGroup() == 0;
        }

        public static string CurrentUserName()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            string strName = principal.Identity.Name;
            return strName;
        }

        /// <summary>
        /// Same masking test as IsInSubnet, but there is no shortcut for empty input: all three
        /// strings must parse or the result is false.
        /// </summary>
        public static bool IsInSameSubnet(string amtIp, string osIp, string strSubnet)
        {
            IPAddress amtIpAddr;
            IPAddress osIpAddr;
            IPAddress subnet;
            if ((!IPAddress.TryParse(amtIp, out amtIpAddr))
                || (!IPAddress.TryParse(osIp, out osIpAddr))
                || (!IPAddress.TryParse(strSubnet, out subnet)))
            {
                return false;
            }
            
            uint amtIpNum = BitConverter.ToUInt32(amtIpAddr.GetAddressBytes(), 0);
            uint osIpNum = BitConverter.ToUInt32(osIpAddr.GetAddressBytes(), 0);
            uint subnetNum = BitConverter.ToUInt32(subnet.GetAddressBytes(), 0);

            bool sameSubnet = ((amtIpNum & subnetNum) == (osIpNum & subnetNum));
            return sameSubnet;
        }

        /// <summary>
        /// Goes through ExitWindowsEx via SystemHelper.Reboot, not InitReboot; with force set,
        /// applications are closed without a chance to cancel.
        /// </summary>
        public static void RebootSystem(bool force)
        {
            SystemHelper.Reboot(force);
        }

        /// <summary>
        /// Detects the other process by trying to create its named system mutex: if the name
        /// already exists, someone else holds it and the process is treated as running.
        /// </summary>
        public static bool IsITDRunning()
        {
            bool exist = false;

            try
            {
                bool createdNew = false;
                // Creating with initial ownership means that if this call creates the mutex, this
                // thread owns it and must release it before closing.
                Mutex mutex1 = new Mutex(true, AppGUID.ITDirector, out createdNew);

                if (!createdNew)
                {
                    exist = true;
                }
                else
                {
                    exist = false;
                }

                // The mutex is released and closed right away so that this check does not itself
                // leave the name in existence and make later checks report a false "running".
                if (createdNew)
                {
                    mutex1.ReleaseMutex();
                }

                if (mutex1 != null)
                {
                    mutex1.Close();
                }
            }
            catch(Exception e)
            {
                // Any failure while creating the mutex is logged and leaves exist false, so errors
                // read as "not running".
                ISBNHULogger logger = ISBNHULogger.GetLogger();
                logger.Log(ISBNHULogLevel.ERR, "IsITDRunning", "exception : {0}", e.Message);
            }

            return exist;
        }

        /// <summary>
        /// Asks WMI for the computer's domain membership and returns the domain name only when the
        /// machine is joined to a domain; a workgroup machine or an empty result gives
        /// string.Empty.
        /// </summary>
        public static string GetCurrentDomain()
        {
            string currentDomain = string.Empty;
            string queryString = "select domain, partofdomain from win32_computersystem";
            ManagementObjectSearcher computerSystemSearcher = new ManagementObjectSearcher("root\\cimv2", queryString);
            ManagementObjectCollection computerSystemObj = computerSystemSearcher.Get();

            if(computerSystemObj.Count > 0)
            {
                bool partOfDomain = false;
                // Win32_ComputerSystem normally has a single instance; both branches break, so
                // only the first object is ever looked at.
                foreach (ManagementObject queryObj in computerSystemObj)
                {
                    partOfDomain = (bool)queryObj["PartOfDomain"];
                    if (!partOfDomain)
                        break;
                    currentDomain = (string)queryObj["Domain"];
                    break;
                }
            }
            
            return currentDomain;
        }

        /// <summary>
        /// Compares the name Windows is using now with the name it will use after a restart; a
        /// difference means a rename is waiting for a reboot.
        /// </summary>
        public static bool IsComputerNameChanged()
        {
            string activeCn = RegistryWrapper.GetValue(CommonDef.RegComputerName,
                   CommonDef.KeyActiveComputerName, CommonDef.ValueComputerName) as string;

            string computerName = RegistryWrapper.GetValue(CommonDef.RegComputerName,
                CommonDef.KeyComputerName, CommonDef.ValueComputerName) as string;

            // The comparison ignores case; if either value is missing or empty, the method reports
            // a change rather than claiming the names match.
            if(!string.IsNullOrEmpty(activeCn)
                && !string.IsNullOrEmpty(computerName)
                && activeCn.ToLower().Equals(computerName.ToLower()))
            {
                return false;
            }

            return true;
        }

        public static bool LaunchPROSet()
        {
            return true;
        }

        /// <summary>
        /// Starts the other process with the parameter that tells it the tool launched it, without
        /// waiting for it to exit; false means Process.Start threw, for example because the
        /// executable was not found.
        /// </summary>
        public static bool LaunchITD()
        {  
            bool success = true;
            string launchParam = ITDUIConstants.LaunchedByAmtConfigParam;

            try
            {
                Process.Start(ITDUIConstants.ProcessName, launchParam);
            }
            catch(Exception e)
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();
                logger.Log(ISBNHULogLevel.ERR, "LaunchITD", "exception : {0}", e.Message);

                success = false;
            }

            return success;
        }

        /// <summary>
        /// Builds a WPF Hyperlink around the text and serializes it to a XAML string so it can be
        /// embedded in other markup; a null or malformed uri makes the Uri constructor throw, which
        /// is logged and turns into an empty string.
        /// </summary>
        public static string GenerateHyperlinkString(string content, string uri, Object ContextID)
        {
            string retstr = string.Empty;
            try
            {
                Hyperlink hyLink = new Hyperlink(new Run(content))
                {
                    NavigateUri = new Uri(uri),
                    Tag = ContextID
                };

                retstr = XamlWriter.Save(hyLink);
            }
            catch(Exception e)
            {
                ISBNHULogger logger = ISBNHULogger.GetLogger();
                logger.Log(ISBNHULogLevel.WARN,"GenerateHyperlinkString", "Exception : {0}", e.Message);
                retstr = string.Empty;
            }

            return retstr;
        }


        #region System Related

        /// <summary>
        /// Wraps the Win32 token and shutdown APIs plus functions exported by the native helper
        /// DLL.
        /// </summary>
        internal class SystemHelper
        {
            /// <summary>
            /// Laid out to match TOKEN_PRIVILEGES with exactly one LUID_AND_ATTRIBUTES entry; with
            /// Pack = 1 the 4-byte count, 8-byte LUID and 4-byte attributes sit back to back in 16
            /// bytes.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct TokPriv1Luid
            {
                public int Count;
                public long Luid;
                public int Attr;
            }

            /// <summary>
            /// Standard Win32 values for token access rights, privilege state and the ExitWindowsEx
            /// flags combined in the methods below.
            /// </summary>
            internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
            internal const int TOKEN_QUERY = 0x00000008;
            internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
            internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";

            internal const int EWX_LOGOFF = 0x00000000;
            internal const int EWX_SHUTDOWN = 0x00000001;
            internal const int EWX_REBOOT = 0x00000002;
            internal const int EWX_FORCE = 0x00000004;
            internal const int EWX_POWEROFF = 0x00000008;
            internal const int EWX_FORCEIFHUNG = 0x00000010;

            [DllImport("kernel32.dll", ExactSpelling = true)]
            internal static extern IntPtr GetCurrentProcess();
            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);
            [DllImport("advapi32.dll", SetLastError = true)]
            internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);
            [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);
            [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool ExitWindowsEx(int DoFlag, int rea);
            [DllImport("Advapi32.dll", ExactSpelling = true, SetLastError = true)]
            internal static extern bool InitiateSystemShutdownEx(string machineName, string message, int timeout, bool force, bool reboot, int reason);

            [DllImport("ISBNHUCppHelper.dll", EntryPoint = "NeedElevate")]
            public static extern Int32 NeedElevate();

            [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 RunElevate(IntPtr hwnd, string cmdline);

            [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 IsCurrentUserInAdminGroup();

            [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
            public static extern Int32 IsWirelessSecure(string deviceId);
            
            /// <summary>
            /// Enables SeShutdownPrivilege in the process token and then calls ExitWindowsEx with
            /// the given flags, since Windows refuses to shut down or restart without that
            /// privilege; the return value is whether ExitWindowsEx succeeded.
            /// </summary>
            private static bool DoExitWin(int DoFlag)
            {
                bool ok;
                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                // Order matters: the token must be opened with adjust and query rights, the
                // privilege's LUID looked up, and the privilege enabled before the exit call.
                ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                ok = ExitWindowsEx(DoFlag, 0);
                return ok;
            }

            /// <summary>
            /// Same privilege setup as DoExitWin, but uses InitiateSystemShutdownEx, which can
            /// restart as well as shut down.
            /// </summary>
            private static bool DoInitExitWin(bool force, bool reboot)
            {
                bool ok;
                TokPriv1Luid tp;
                IntPtr hproc = GetCurrentProcess();
                IntPtr htok = IntPtr.Zero;
                ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
                tp.Count = 1;
                tp.Luid = 0;
                tp.Attr = SE_PRIVILEGE_ENABLED;
                ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
                ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
                // A null machine name targets the local computer; a zero timeout and null message
                // start the shutdown at once with no notice dialog, and the reason code is 0.
                ok = InitiateSystemShutdownEx(null, null, 0, force, reboot, 0);
                return ok;
            }

            public static bool InitReboot(bool force)
            {
                return DoInitExitWin(force, true);
            }

            /// <summary>
            /// Example: force true gives EWX_REBOOT | EWX_FORCE = 0x2 | 0x4 = 0x6; force false
            /// passes 0x2 alone.
            /// </summary>
            public static bool Reboot(bool force)
            {
                return DoExitWin(EWX_REBOOT | (force ? EWX_FORCE : 0));
            }

            public static bool PowerOff(bool force)
            {
                return DoExitWin(EWX_POWEROFF | (force ? EWX_FORCE : 0));
            }

            public static bool LogOff(bool force)
            {
                return DoExitWin(EWX_LOGOFF | (force ? EWX_FORCE : 0));
            }
        }

        #endregion
    }

    /// <summary>
    /// Used by WPF bindings to draw separators between USB drive entries: every item gets a
    /// one-unit top border except the first, so there is no line above the list.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Thickness))]
    public class USBDriveItemNoToBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            Thickness thickness = new Thickness();
            thickness.Left = 0;
            thickness.Top = 1;
            thickness.Right = 0;
            thickness.Bottom = 0;
            // The bound value must be a boolean; anything else throws an invalid cast during
            // binding.
            bool isFirst = (bool)value;
            if (isFirst)
            {
                thickness.Top = 0;
            }

            return thickness;
        }

        /// <summary>
        /// Conversion works one way only, so bindings that use this converter must not write back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
    }

}

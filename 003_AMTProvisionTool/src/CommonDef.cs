/*
 * Holds shared settings for the tool: a registry path, the value names stored under its APSettings
 * key, fixed account names, and properties that read or write those values with defaults. The
 * SKU-based name property maps the SKU in the shared AmtProvisionWrapper.AmtInfo to a display
 * string resource. The two NIC settings objects are created lazily on first access, each behind
 * its own lock, and then reused. The names at the end point at the system's computer-name registry
 * key.
 */
using System;
using System.Windows;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;

namespace AMTProvisionTool
{
    public class CommonDef
    {
        /// <summary>
        /// Every registry read and write in this class passes this path, KeyAPSettings and one of
        /// the value names that follow.
        /// </summary>
        public static string RegCommon = @"SOFTWARE\Intel\Intel(R) IT Director\Common\";
        public static string KeyAPSettings = "APSettings";
        public static string ValueByITD = "ByITD";
        public static string ValueAmtIp = "AmtIp";
        public static string ValuePidPps = "PidPps";
        public static string ValueMePassword = "MePassword";
        public static string ValueAdminPassword = "AdminPassword";
        public static string Value3PdsPassword = "Amt3PdsPassword";
        public static string ValueBackupAdminPassword = "AmtBackupInfo";
        public static string ValueITDAccount = "CurITDAccount";
        public static string ValueAgentPresenceAccount = "AgentPresenceAccount";
        public static string ValueISVProvisionedParamsOk = "ISVProvisionedParamsOk";
        public static string ValueAddUsersOk = "AddUsersOk";
        public static string ValueAddWatchdogsOk = "AddWatchdogsOk";
        public static string ValueUsbDriveLetter = "UsbDriveLetter";
        public static string ValueSaveAdminpasswordTo3PDS = "SaveAdminpasswordTo3PDS";
        public static string ValueProvisionedType = "ProvisionedType";
        public static string ValuePushConfigOk = "PushConfigOk";
        public static string ValueUsbCompatibilityUrl = "UsbCompatibilityUrl";
        public static string ValueToResetITDAccountPassword = "ToResetITDAccountPassword";
        public static string ValueLoggedOnAccountInPreviousSteps = "LoggedOnAccountInPreviousSteps";

        public static string ValueGeneralProvisionJobResult = "GeneralProvision";//key name
        public static string ValueMontenivaProvisionJobResult = "MontevinaProvision";//key name
        public static string ValueCalpellaProvisionJobResult = "CalpellaProvision";//key name
        public static string ValueIntelPROSetProvisionJobResult = "IntelPROSetProvision";//key name

        public static string ValueWirelessSecurityIssue = "IsWirelessSecure";//key value

        /// <summary>
        /// Fallback address used by UsbCompatibilityUrl when the registry holds no override.
        /// </summary>
        private static string IntelUsbCompatibilityUrl = "http://support.example/docs/DOC-2675#USB_Provisioning";
        /// <summary>
        /// IntelITDWebLink uses IntelITDWeb as the link text and this field as the link target.
        /// </summary>
        private static string IntelITDUrl = "http://support.example/docs/DOC-2675";
        private static string IntelITDWeb = "http://support.example/docs/DOC-2675";
        private static string _AmtAdminAccount = "admin";
        public static string AmtAdminAccount
        {
            get { return CommonDef._AmtAdminAccount; }
        }
        private static string _ITDAccount = "ITDMonitor";
        public static string ITDAccount
        {
            get { return CommonDef._ITDAccount; }
        }

        public static string IntelAmtName
        {
            get
            {
                // Ultra, Standard and Moderate each map to their own resource string; any other
                // SKU gets the default name.
                AMTSKU sku = AmtProvisionWrapper.AmtInfo.amtsku;
                if (sku == AMTSKU.Ultra)
                {
                    return Properties.Resources.strIntelAmt;
                }
                else if (sku == AMTSKU.Standard)
                {
                    return Properties.Resources.strIntelStandardManageability;
                }
                else if (sku == AMTSKU.Moderate)
                {
                    return Properties.Resources.strIntelAmtLevel3Name;
                }

                return Properties.Resources.strDefaultAmtNameEx;
            }
        }

        public static string LaunchITDCmdline
        {
            // Joins the process name and its launch parameter with a single space.
            get { return String.Format("{0} {1}", 
                ITDUIConstants.ProcessName,
                ITDUIConstants.LaunchedByAmtConfigParam); }
        }

        public static string UsbCompatibilityUrl
        {
            get 
            {
                // A registry value overrides the built-in address. A missing, empty or non-string
                // value (the as cast yields null) falls back to the default.
                string url = RegistryWrapper.GetValue(RegCommon, KeyAPSettings, ValueUsbCompatibilityUrl) as String;
                if (String.IsNullOrEmpty(url))
                    url = IntelUsbCompatibilityUrl;

                return url;
            }
        }

        public static string UsbCompatibilityLink
        {
            get 
            {
                // Builds hyperlink text from the resource label and the resolved URL, passing null
                // as the third argument.
                return CommonRoutine.GenerateHyperlinkString(Properties.Resources.strUsbCompatibilityLink, UsbCompatibilityUrl, null);
            }
        }

        public static string IntelITDWebLink
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(IntelITDWeb, IntelITDUrl, null);
            }
        }

        /// <summary>
        /// Added to save by itd value into registry and load it
        /// </summary>
        public static bool AutoLaunchByITD
        {
            get
            {
                // A missing or empty value means true. Otherwise only "launch" in any letter case
                // counts as true, so "NoLaunch" or any other text is false. The setter writes
                // "Launch" or "NoLaunch", which read back as true and false.
                string sValue = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueByITD) as string;
                if (String.IsNullOrEmpty(sValue))
                {
                    return true;
                }
                else
                {
                    if (sValue.ToLower().Equals("launch"))
                        return true;
                    else
                        return false;
                }
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueByITD, value ? "Launch" : "NoLaunch");
            }
        }

        static AmtProvUtility.AmtNetworkSettings _AmtWiredNicSettings = null;
        static object m_objNicLock = new object();
        public static AmtProvUtility.AmtNetworkSettings AmtWiredNicSettings
        {
            get
            {
                // The lock makes concurrent first calls build a single shared instance. The wired
                // instance is built with true and the wireless one with false. Each has its own
                // lock object, so the two getters never wait on each other.
                lock (m_objNicLock)
                {
                    if (_AmtWiredNicSettings == null)
                    {
                        _AmtWiredNicSettings = new AmtProvUtility.AmtNetworkSettings(true);
                    }
                    return _AmtWiredNicSettings;
                }
            }
        }

        private static AmtProvUtility.AmtNetworkSettings _AmtWirelessNicSettings = null;
        static object m_objWirelessNicLock = new object();
        public static AmtProvUtility.AmtNetworkSettings AmtWirelessNicSettings
        {
            get
            {
                // APWrapperFactory calls Refresh on this instance after choosing an amtCalpella
                // wrapper, so that call may be what first creates it.
                lock (m_objWirelessNicLock)
                {
                    if (_AmtWirelessNicSettings == null)
                    {
                        _AmtWirelessNicSettings = new AmtProvUtility.AmtNetworkSettings(false);
                    }
                    return _AmtWirelessNicSettings;
                }
            }
        }

        /// <summary>
        /// Registry path and names for the system computer name. ActiveComputerName and
        /// ComputerName are separate key names under it, and ComputerName is also the value name
        /// read there.
        /// </summary>
        public static string RegComputerName = @"System\CurrentControlSet\Control\ComputerName\";
        public static string KeyActiveComputerName = @"ActiveComputerName";
        public static string KeyComputerName = "ComputerName";
        public static string ValueComputerName = "ComputerName";
    }
}

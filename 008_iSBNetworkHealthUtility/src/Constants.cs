/*
 * Shared constants for the utility: attribute names and values for USB alerts, users and updates,
 * USB device-type bit flags and their groups, discovery intervals, packed tray icon mode codes,
 * help topic numbers and short feature codes. Many are plain static fields rather than const, so
 * they are assigned at type initialization and could be reassigned at run time. TrayIconMode
 * values are built by ORing the byte fields of TrayIconModeElement, and HelpIndex copies its
 * numbers from the helper library.
 */
using System;
using Microsoft.Win32;
using MelsaVex.Helper.Constant;

namespace iSBNetworkHealthUtility
{
    class Constants
    {
        //for usb device conditional monitoring alert
        public const string USB_ALERT_ATRRIBUTE_TIME = "Time";
        public const string USB_ALERT_ATRRIBUTE_TYPE = "Type";
        public const string USB_ALERT_ATRRIBUTE_UID = "UID";
        public const string USB_ALERT_ATRRIBUTE_LEVEL = "Level";
        /// <summary>
        /// These are the level values paired with USB_ALERT_ATRRIBUTE_LEVEL.
        /// </summary>
        public const string USB_ALERT_VALUE_LEVEL_INFO = "INFOONLY";
        public const string USB_ALERT_VALUE_LEVEL_WARNING = "WARNING";
        public const string USB_ALERT_VALUE_LEVEL_CRITICAL = "CRITICAL";

        //usb device types
        public static uint AUDIO_DEVICE = 0x0001;
        /// <summary>
        /// Each device type is one distinct bit from 0x0001 to 0x2000, so a set of types fits in
        /// one uint as their OR and is tested with AND. POLICY_DISABLE uses the top bit,
        /// 0x80000000, apart from every device bit.
        /// </summary>
        public static uint COM_DEVICE = 0x0002;
        public static uint GAME_DEVICE = 0x0004;
        public static uint CAM_DEVICE = 0x0008;
        public static uint PRINTER_DEVICE = 0x0010;
        public static uint DISK_DEVICE = 0x0020;
        public static uint HUB_DEVICE = 0x0040;
        public static uint SMARTCARD_DEVICE = 0x0080;
        public static uint SECURITY_DEVICE = 0x0100;
        public static uint VIDEO_DEVICE = 0x0200;
        public static uint HEALTH_DEVICE = 0x0400;
        public static uint WIRELESS_DEVICE = 0x0800;
        public static uint SYNC_DEVICE = 0x1000;
        public static uint IRDA_DEVICE = 0x2000;
        public static uint POLICY_DISABLE = 0x80000000;

        /// <summary>
        /// Static initializers run in textual order, so the groups must stay below the device
        /// fields, or they would OR zeros. Their values are entertainment 0x020F, storage 0x00A0,
        /// office 0x2852 and other 0x1500.
        /// </summary>
        public static uint GROUP_ENTERTAINMENT = AUDIO_DEVICE | VIDEO_DEVICE | GAME_DEVICE | CAM_DEVICE;
        public static uint GROUP_STORAGE = DISK_DEVICE | SMARTCARD_DEVICE;
        public static uint GROUP_OFFICE = COM_DEVICE | PRINTER_DEVICE | HUB_DEVICE | WIRELESS_DEVICE | IRDA_DEVICE;
        public static uint GROUP_OTHER = SECURITY_DEVICE | HEALTH_DEVICE | SYNC_DEVICE;
        /// <summary>
        /// The four groups cover all 14 device bits without overlap, giving 0x3FFF. POLICY_DISABLE
        /// is not included.
        /// </summary>
        public static uint GROUP_ALL = GROUP_ENTERTAINMENT | GROUP_STORAGE | GROUP_OFFICE | GROUP_OTHER;

        /// <summary>
        /// These are separate bits, 0x10 and 0x01, so both can be set in one value as 0x11.
        /// </summary>
        public static uint USB_CONFIGURED = 0x10;
        public static uint USB_MONITORING = 0x01;

        /// <summary>
        /// This is read from resources when the class is first used, which is why it is a static
        /// field and not a const. GetSaveConfigDialog uses it as the default extension.
        /// </summary>
        public static string DefFileExtention = iSBNetworkHealthUtility.Properties.Resources.String_CV_DefaultFileExt;

        /// <summary>
        /// User types are the string codes "0" and "1", not integers.
        /// </summary>
        public static string AT_OPERATOR_USER = "0";
        public static string AT_ADMIN_USER = "1";
        public static string AT_USER_ATTRIBUTE_NAME = "Name";
        public static string AT_USER_ATTRIBUTE_USER_TYPE = "UserType";
        public static string AT_USER_ATTRIBUTE_HANDLE = "Handle";

        //AU feature
        public static string AU_ATTRIBUTE_URL = "URL";
        public static string AU_ATTRIBUTE_VERSION = "version";
        public static string AU_ATTRIBUTE_TYPE = "type";
        public static string AU_VALUE_TYPE_CRITICAL = "Critical";
        public static string AU_VALUE_TYPE_IMPORTANT = "Important";
        public static string AU_VALUE_TYPE_RECOMMENDED = "Recommended";

        //For discovery 
        public static int NORMAL_DISCOVERY_INTREVAL = 30; //30 seconds
        public static int BACKEND_DISCOVERY_INTREVAL = 180; //3 minutes

        //launch ITD message port
        public static uint USER_MSG_LAUNCH_ITD = 1025;
    }

    //tray icon mode element
    class TrayIconModeElement
    {
        //Use Up
        public const long IME_UP_MASK = 0xFFL << 24;
        /// <summary>
        /// A mode value packs four byte-wide fields into a long: bits 24-31 user privilege, 16-23
        /// local management, 8-15 dashboard mode and 0-7 health status. Each *_MASK keeps one field
        /// when ANDed.
        /// </summary>
        public const long IME_UP_ADMIN = 0x01 << 24;
        public const long IME_UP_NON_ADMIN = 0x02 << 24;
        public const long IME_UP_SECOND_ADMIN = 0x04 << 24;
        //Local Mngmt Mode
        public const long IME_LMM_MASK = 0xFF << 16;
        public const long IME_LMM_ENABLED = 0x01 << 16;
        public const long IME_LMM_DISABLED = 0x02 << 16;
        //Dashboard Mode
        public const long IME_DM_MASK = 0xFF << 8;
        public const long IME_DM_DASHBOARD = 0x01 << 8;
        public const long IME_DM_ENDPOINT = 0x02 << 8;
        //Health status mode
        public const long IME_NHM_MASK = 0xFF;
        /// <summary>
        /// Health values also carry their dashboard byte: IME_NHM_EP is 0x0201 and
        /// IME_NHM_DB_HEALTH is 0x0108. So ANDing a mode with IME_DM_MASK still separates endpoint
        /// from dashboard, while IME_NHM_MASK keeps only the low byte.
        /// </summary>
        public const long IME_NHM_EP = IME_DM_ENDPOINT | 0x01;
        public const long IME_NHM_DB_NO_WMI_CREDENTIAL = IME_DM_DASHBOARD | 0x02;
        public const long IME_NHM_DB_QUERYING = IME_DM_DASHBOARD | 0x4;
        public const long IME_NHM_DB_HEALTH = IME_DM_DASHBOARD | 0x08;
        public const long IME_NHM_DB_WARNING = IME_DM_DASHBOARD | 0x10;
        public const long IME_NHM_DB_UNHEALTH = IME_DM_DASHBOARD | 0x20;
    }

    /// <summary>
    /// Complete tray icon states, built by ORing one value per field. For example,
    /// IM_ENABLED_DASHBOARD_HEALTH is 0x01000000 | 0x00010000 | 0x0108 = 0x01010108. The non-admin
    /// and second-admin states set only the privilege byte, and IM_UNKNOWN is 0.
    /// </summary>
    class TrayIconMode
    {
        //Tray Icon State Defintion
        public const long IM_UNKNOWN = 0;
        public const long IM_NON_ADMIN_USER = (TrayIconModeElement.IME_UP_NON_ADMIN);
        public const long IM_SECOND_ADMIN_USER = (TrayIconModeElement.IME_UP_SECOND_ADMIN);
        /// <summary>
        /// This is 0x01020200. It differs from IM_DISABLED_ENDPOINT (0x01020201) only in the health
        /// byte, so telling them apart needs the whole value or IME_NHM_MASK.
        /// </summary>
        public const long IM_NON_ACTIVATED = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_DM_ENDPOINT);

        public const long IM_ENABLED_ENDPOINT = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_EP);
        public const long IM_ENABLED_DASHBOARD = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_DB_NO_WMI_CREDENTIAL);
        public const long IM_ENABLED_DASHBOARD_QUERYING = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_DB_QUERYING);
        public const long IM_ENABLED_DASHBOARD_HEALTH = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_DB_HEALTH);
        public const long IM_ENABLED_DASHBOARD_WARNING = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_DB_WARNING);
        public const long IM_ENABLED_DASHBOARD_UNHEALTH = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_ENABLED | TrayIconModeElement.IME_NHM_DB_UNHEALTH);

        public const long IM_DISABLED_ENDPOINT = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_EP);
        public const long IM_DISABLED_DASHBOARD = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_DB_NO_WMI_CREDENTIAL);
        public const long IM_DISABLED_DASHBOARD_QUERYING = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_DB_QUERYING);
        public const long IM_DISABLED_DASHBOARD_HEALTH = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_DB_HEALTH);
        public const long IM_DISABLED_DASHBOARD_WARNING = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_DB_WARNING);
        public const long IM_DISABLED_DASHBOARD_UNHEALTH = (TrayIconModeElement.IME_UP_ADMIN | TrayIconModeElement.IME_LMM_DISABLED | TrayIconModeElement.IME_NHM_DB_UNHEALTH);
        }

    /// <summary>
    /// Local copies of the helper library's help topic numbers, read once when this class is
    /// initialized. The library type is fully qualified because it shares the name HelpIndex.
    /// HELP_MyComputer_ManageabilitySetupTroubleshooting takes its value from
    /// HELP_AmtTroubleShooting, whose name differs.
    /// </summary>
    class HelpIndex
    {
        //My Network
        public static int HELP_MyNetwork_MainPage = MelsaVex.Helper.Constant.HelpIndex.HELP_MyNetwork_MainPage;
        public static int HELP_MyNetwork_SoftwareHealthMonitor = MelsaVex.Helper.Constant.HelpIndex.HELP_MyNetwork_SoftwareHealthMonitor;
        public static int HELP_MyNetwork_HDFreeSpace = MelsaVex.Helper.Constant.HelpIndex.HELP_MyNetwork_HDFreeSpace;

        //My Computer
        public static int HELP_MyComputer_HardDriveBackupRestore = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_HardDriveBackupRestore;
        public static int HELP_MyComputer_USBDeviceBlocking = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_USBDeviceBlocking;
        public static int HELP_MyComputer_HardDriveEncryption = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_HardDriveEncryption;
        public static int HELP_MyComputer_MainPage = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_MainPage;
        public static int HELP_MyComputer_PowerOnTracker = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_PowerOnTracker;
        public static int HELP_MyComputer_Firewall = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_Firewall;
        public static int HELP_MyComputer_SoftwareHealthMonitor = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_SoftwareHealthMonitor;
        public static int HELP_MyComputer_ManageabilitySetup = MelsaVex.Helper.Constant.HelpIndex.HELP_MyComputer_ManageabilitySetup;
        public static int HELP_MyComputer_ManageabilitySetupTroubleshooting = MelsaVex.Helper.Constant.HelpIndex.HELP_AmtTroubleShooting;

        //Settings
        public static int HELP_Settings_MainPage = MelsaVex.Helper.Constant.HelpIndex.HELP_Settings_MainPage;
        public static int HELP_Settings_UserPrivilegesSettings = MelsaVex.Helper.Constant.HelpIndex.HELP_Settings_UserPrivilegesSettings;
        public static int HELP_Settings_DisableMyComputerSettings = MelsaVex.Helper.Constant.HelpIndex.HELP_Settings_DisableMyComputerSettings;
        public static int HELP_Settings_MyNetworkSettings = MelsaVex.Helper.Constant.HelpIndex.HELP_Settings_MyNetworkSettings;
        public static int HELP_System_Details = MelsaVex.Helper.Constant.HelpIndex.HELP_System_Details;

        //System Information
        public static int HELP_Title_Page = MelsaVex.Helper.Constant.HelpIndex.HELP_Title_Page;
    }

    /// <summary>
    /// Subkey prefixes end with a backslash so a key name can be appended directly: USBBlocking +
    /// KeyForImage gives "USB\Image".
    /// </summary>
    class ISVRefSubkey
    {
        public static readonly string USBBlocking = @"USB\";
        public static readonly string BackupAndRestore = @"BNR\";
        public static readonly string SoftwareHealthMonitor = @"SHM\";
        public static readonly string PowerOnMonitor = @"POM\";
        public static readonly string HardDriveFreeSpace = @"HDS\";
        //key
        public static readonly string KeyForImage = @"Image";
        public static readonly string KeyForURL = @"URL";
        public static readonly string KeyForCycle = @"Cycle";
    }

    /// <summary>
    /// The same feature abbreviations as ISVRefSubkey, without the trailing backslash. It adds
    /// "MS", which has no ISVRefSubkey entry.
    /// </summary>
    class UsageCode
    {
        public static string USBBlocking = "USB";
        public static string BackupAndRestore = "BNR";
        public static string SoftwareHealthMonitor = "SHM";
        public static string PowerOnMonitor = "POM";
        public static string HardDriveFreeSpace = "HDS";
        public static string ManageabilitySetup = "MS";
    }
}

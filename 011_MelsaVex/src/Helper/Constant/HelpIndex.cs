/*
 * Fixes the integer topic ids of the user guide, grouped by hundreds: 1000 for the title page, the
 * 1100s for My Network, the 1200s for My Computer, the 1300s for Settings and 1400 for system
 * details.
 */
namespace MelsaVex.Helper.Constant
{
    /// <summary>
    /// Topic ids of the user guide (the help file's context ids).
    /// </summary>
    public static class HelpIndex
    {
        public const int HELP_Title_Page = 1000;

        public const int HELP_MyNetwork_MainPage = 1100;
        public const int HELP_MyNetwork_SoftwareHealthMonitor = 1101;
        public const int HELP_MyNetwork_HDFreeSpace = 1102;

        public const int HELP_MyComputer_MainPage = 1200;
        public const int HELP_MyComputer_HardDriveBackupRestore = 1201;
        public const int HELP_MyComputer_USBDeviceBlocking = 1202;
        public const int HELP_MyComputer_HardDriveEncryption = 1203;
        public const int HELP_MyComputer_PowerOnTracker = 1204;
        public const int HELP_MyComputer_Firewall = 1205;
        public const int HELP_MyComputer_SoftwareHealthMonitor = 1206;
        public const int HELP_MyComputer_ManageabilitySetup = 1207;
        /// <summary>
        /// AmtTroubleShooting and IsvFirewall continue the My Computer block after 1207, so the
        /// next free id in that block is 1210.
        /// </summary>
        public const int HELP_AmtTroubleShooting = 1208;
        public const int HELP_IsvFirewall = 1209;

        public const int HELP_Settings_MainPage = 1300;
        public const int HELP_Settings_UserPrivilegesSettings = 1301;
        public const int HELP_Settings_DisableMyComputerSettings = 1302;
        public const int HELP_Settings_MyNetworkSettings = 1303;

        public const int HELP_System_Details = 1400;
    }
}

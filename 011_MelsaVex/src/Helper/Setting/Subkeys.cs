namespace MelsaVex.Helper.Setting
{
    // Value names of the settings, shared with the settings export and import.

    public static class UserPrivilegeSubkey
    {
        public const string UserMode = "UserMode";
        public const string IsMyComputerChecked = "IsMyComputerChecked";
        public const string IsMyNetworkChecked = "IsMyNetworkChecked";
    }

    public static class UISubkey
    {
        public const string IsPrivilegeSettingDisabled = "IsPrivilegeSettingDisabled";
    }

    public static class DiscoveryScopeSubkey
    {
        public const string IsAdditionalScanEnabled = "IsAdditionalScanEnabled";
        public const string ScanRange = "ScanRange";
    }

    public static class ComplianceRuleSubkey
    {
        public const string BackupCheckEnabled = "BackupCheckEnabled";
        public const string AutoUpdate = "AutoUpdate";
        public const string Firewall = "Firewall";
        public const string AntiVirus = "AntiVirus";
        public const string AntiSpyware = "AntiSpyware";
        public const string PercentFreeSpace = "PercentFreeSpace";
    }

    public static class USBBlockingsSubkey
    {
        public const string BlockMask = "BlockMask";
    }

    public static class BusinessHoursSubkey
    {
        public const string HVBizHourDefStream = "HVBizHourDefStream";
    }
}

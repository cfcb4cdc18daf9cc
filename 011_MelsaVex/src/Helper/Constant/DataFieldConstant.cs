/*
 * Holds the string keys the inventory code shares: names of inventory types, keys of the inventory
 * value tables, names used in an exported settings file, and the id of a backup event. Each one is
 * a const string, so its value is copied into every assembly that uses it. A changed value
 * therefore reaches another assembly only after that assembly is rebuilt. Except for
 * MsBackupInfoId, each value spells its own member name exactly.
 */
namespace MelsaVex.Helper.Constant
{
    /// <summary>
    /// Inventory types a query provider answers for.
    /// </summary>
    public static class InventoryTypeConstant
    {
        /// <summary>
        /// Members are in ordinal, case-sensitive order, so upper case sorts before lower case:
        /// AMTWatchDogAgent comes before BasicInfo, and MSBackup comes before
        /// MicrosoftVolumeEncryption.
        /// </summary>
        public const string AMT3PDS = "AMT3PDS";
        public const string AMTEventLog = "AMTEventLog";
        public const string AMTGeneralInfo = "AMTGeneralInfo";
        public const string AMTHardwareAsset = "AMTHardwareAsset";
        public const string AMTSystem = "AMTSystem";
        public const string AMTWatchDogAgent = "AMTWatchDogAgent";
        public const string BasicInfo = "BasicInfo";
        public const string FakeAMTHardwareAsset = "FakeAMTHardwareAsset";
        public const string HDUsage = "HDUsage";
        public const string HWAsset = "HWAsset";
        /// <summary>
        /// This MSBackup names an inventory type, while DataFieldConstant.MSBackup is a value key
        /// with the same text "MSBackup", so comparing the two by value finds them equal.
        /// </summary>
        public const string MSBackup = "MSBackup";
        public const string MicrosoftVolumeEncryption = "MicrosoftVolumeEncryption";
        public const string SWAsset = "SWAsset";
        public const string SecurityCenter = "SecurityCenter";
        public const string VPRO = "VPRO";
    }

    /// <summary>
    /// Keys of the inventory values (the Hashtables the query providers fill).
    /// </summary>
    public static class DataFieldConstant
    {
        /// <summary>
        /// In a Hashtable built without a custom comparer, these keys match only by exact,
        /// case-sensitive text, so the code that fills a table and the code that reads it must use
        /// the same constant. The members keep the same ordinal order as above, e.g. MSBackup
        /// before MachineID and PercentFreeSpace before PowerState.
        /// </summary>
        public const string AMT_3PDS_DATA = "AMT_3PDS_DATA";
        public const string AMT_SKU = "AMT_SKU";
        public const string AMT_System_Log = "AMT_System_Log";
        public const string AMT_WatchDog_Log = "AMT_WatchDog_Log";
        public const string AntiSpyware = "AntiSpyware";
        public const string AntiVirus = "AntiVirus";
        public const string AutomaticUpdating = "AutomaticUpdating";
        public const string Backup = "Backup";
        public const string Battery = "Battery";
        public const string ChassisTypes = "ChassisTypes";
        public const string Details = "Details";
        public const string Firewall = "Firewall";
        public const string FreeMegabytes = "FreeMegabytes";
        public const string HDEncryption = "HDEncryption";
        public const string HostName = "HostName";
        public const string ITD_Advanced_Agent = "ITD_Advanced_Agent";
        public const string ITD_AntiSpyware_Agent = "ITD_AntiSpyware_Agent";
        public const string ITD_AntiVirus_Agent = "ITD_AntiVirus_Agent";
        public const string ITD_Firewall_Agent = "ITD_Firewall_Agent";
        public const string ITD_Service_Agent = "ITD_Service_Agent";
        public const string MACIPList = "MACIPList";
        public const string MSBackup = "MSBackup";
        public const string MachineID = "MachineID";
        public const string OS = "OS";
        public const string OS_Caption = "OS_Caption";
        public const string OS_Manufacturer = "OS_Manufacturer";
        public const string OS_Name = "OS_Name";
        public const string OS_ServicePackMajorVersion = "OS_ServicePackMajorVersion";
        public const string OS_ServicePackMinorVersion = "OS_ServicePackMinorVersion";
        public const string PT_AMT_INFORMATION_TABLE_AMTEnabled = "PT_AMT_INFORMATION_TABLE_AMTEnabled";
        public const string PT_COMPUTER_SYSTEM_Manufacture = "PT_COMPUTER_SYSTEM_Manufacture";
        public const string PT_COMPUTER_SYSTEM_Product = "PT_COMPUTER_SYSTEM_Product";
        public const string PT_COMPUTER_SYSTEM_UUID = "PT_COMPUTER_SYSTEM_UUID";
        public const string PT_MEDIA_DEVICE_MaxMediaSize = "PT_MEDIA_DEVICE_MaxMediaSize";
        public const string PT_MEDIA_SERIALNUMBERS = "PT_MEDIA_SERIALNUMBERS";
        public const string PT_MEMORY_DEVICE_Size = "PT_MEMORY_DEVICE_Size";
        public const string PT_PORTABLE_BATTERY_DeviceName = "PT_PORTABLE_BATTERY_DeviceName";
        public const string PT_PORTABLE_BATTERY_Manufacturer = "PT_PORTABLE_BATTERY_Manufacturer";
        public const string PT_PORTABLE_BATTERY_Present = "PT_PORTABLE_BATTERY_Present";
        public const string PT_PROCESSOR_ID = "PT_PROCESSOR_ID";
        public const string PT_PROCESSOR_Manufacture = "PT_PROCESSOR_Manufacture";
        public const string PT_PROCESSOR_Version = "PT_PROCESSOR_Version";
        public const string PT_VPRO_VERIFICATION_TABLE_vPro = "PT_VPRO_VERIFICATION_TABLE_vPro";
        public const string PercentFreeSpace = "PercentFreeSpace";
        public const string PowerState = "PowerState";
        public const string PowerUsage = "PowerUsage";
        public const string ProcessorManufacturer = "ProcessorManufacturer";
        public const string ProcessorName = "ProcessorName";
        public const string SPMajorVersion = "SPMajorVersion";
        public const string SPMinorVersion = "SPMinorVersion";
        public const string SecurityAppMonitor = "SecurityAppMonitor";
        /// <summary>
        /// The lower-case "in" is part of the value itself, so a key spelled
        /// "SecurityCenterInDomainDisabled" would not match this one.
        /// </summary>
        public const string SecurityCenterinDomainDisabled = "SecurityCenterinDomainDisabled";
        public const string SystemName = "SystemName";
        public const string SystemVendor = "SystemVendor";
        public const string USBBlocking = "USBBlocking";
    }

    /// <summary>
    /// Section and value names of an exported settings file.
    /// </summary>
    public static class ExportImportSettingsDataFieldConstant
    {
        /// <summary>
        /// A settings file stores these names as text, so if a value is changed, a file written
        /// with the old value no longer matches the new name.
        /// </summary>
        public const string HVPrivilegeSetting = "HVPrivilegeSetting";
        public const string MyComputer_PowerUsage = "MyComputer_PowerUsage";
        public const string MyComputer_SecurityAppMonitor = "MyComputer_SecurityAppMonitor";
        public const string MyComputer_USBBlocking = "MyComputer_USBBlocking";
        public const string SecurityCenterComplianceRule = "SecurityCenterComplianceRule";
        public const string Settings_MyComputer_DisableLocalMgmt = "Settings_MyComputer_DisableLocalMgmt";
        public const string Settings_MyNetwork_AdditionalSubnets = "Settings_MyNetwork_AdditionalSubnets";
        public const string Settings_MyNetwork_HDFreeSpaceThreshold = "Settings_MyNetwork_HDFreeSpaceThreshold";
        public const string Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled = "Settings_MyNetwork_MonitorMSBackupRestoreCheckEnabled";
        public const string Settings_MyNetwork_SecurityCenterList = "Settings_MyNetwork_SecurityCenterList";
        public const string Settings_UserPrivilege = "Settings_UserPrivilege";
    }

    /// <summary>
    /// Message ids of the backup events in a SystemBackupInfo.
    /// </summary>
    public static class MsBackupInfoId
    {
        /// <summary>
        /// The member name Success and its value differ; a message id has to equal the value
        /// MSBACKUP_SUCCESS, not the word Success.
        /// </summary>
        public const string Success = "MSBACKUP_SUCCESS";
    }
}

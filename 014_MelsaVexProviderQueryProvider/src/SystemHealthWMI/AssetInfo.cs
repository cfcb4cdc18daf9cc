namespace MelsaVex.Provider.QueryProvider.SystemHealthWMI
{
    /// <summary>
    /// The operating system of a host.
    /// </summary>
    public struct SWAsset
    {
        public string OS_Caption;
        public string OS_Manufacturer;
        public string OS_Name;
        public string OS_ServicePackMajorVersion;
        public string OS_ServicePackMinorVersion;
    }

    /// <summary>
    /// The computer model and processor of a host.
    /// </summary>
    public struct HWAsset
    {
        public string SystemVendor;
        public string SystemName;
        public string ProcessorManufacturer;
        public string ProcessorName;
    }

    /// <summary>
    /// Free space over all local disks; Details is a serialized HDUtilizationComplianceObject.
    /// </summary>
    public struct HDUtilization
    {
        public string PercentFreeSpace;
        public string FreeMegabytes;
        public string Details;
    }

    /// <summary>
    /// What identifies a host on the network.
    /// </summary>
    public struct BasicInfo
    {
        public string OS;
        public string SPMajorVersion;
        public string SPMinorVersion;
        public string MACIPList;
        public string MachineID;
        public string HostName;
        public string Battery;
        public string ChassisTypes;
    }

    /// <summary>
    /// The fields of the AMT hardware asset, read through WMI for hosts without AMT.
    /// </summary>
    public struct FakeAMTHWAsset
    {
        public string UUID;
        public string SystemManufacture;
        public string SystemProduct;
        public string ProcessorManufacturer;
        public string ProcessorVersion;
        public string ProcessorID;
        public string MaxMediaSize;
        public string MemorySize;
        public string BatteryPresent;
        public string BatteryManufacturer;
        public string BatteryDeviceName;
    }
}

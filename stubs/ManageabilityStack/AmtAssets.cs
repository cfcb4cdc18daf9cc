// Stand-in for the AMT SDK's read-side services and network settings: hardware asset, event log, power state,
// firmware versions and provisioning mode, and the wireless interface settings of the simulated AmtDevice.
using System;

namespace ManageabilityStack
{
    public class AmtHardwareComputerSystem
    {
        public Guid UUID { get; set; }
        public string Manufacturer { get; set; }
        public string Product { get; set; }
        public string ChassisPackageType { get; set; }
    }

    public class AmtHardwareProcessor
    {
        public string Manufacturer { get; set; }
        public string Version { get; set; }
        public string ID { get; set; }
    }

    public class AmtHardwareMediaDevice
    {
        public ulong MaxMediaSize { get; set; }
        public string SerialNumber { get; set; }
    }

    public class AmtHardwareMemoryModule
    {
        public ulong Size { get; set; }
    }

    public class AmtHardwareBattery
    {
        public string Manufacturer { get; set; }
        public string DeviceName { get; set; }
    }

    public class AmtHardwareAssets : AmtService
    {
        internal AmtHardwareAssets(AmtSystem system) : base(system)
        {
        }

        public AmtHardwareComputerSystem GetComputerSystem()
        {
            return System.Device.ComputerSystem;
        }

        public AmtHardwareProcessor[] GetProcessors()
        {
            return System.Device.Processors.ToArray();
        }

        public AmtHardwareMediaDevice[] GetMediaDevices()
        {
            return System.Device.MediaDevices.ToArray();
        }

        public AmtHardwareMemoryModule[] GetMemoryModules()
        {
            return System.Device.MemoryModules.ToArray();
        }

        public AmtHardwareBattery[] GetBatteries()
        {
            return System.Device.Batteries.ToArray();
        }
    }

    public class AmtEvent
    {
        public DateTime TimeStamp { get; set; }
        public string EventSensorTypeStr { get; set; }
        public string EventTypesStr { get; set; }
        public string EventDetailStr { get; set; }
        public string EventDataStr { get; set; }
    }

    public class AmtEventLog : AmtService
    {
        internal AmtEventLog(AmtSystem system) : base(system)
        {
        }

        /// <summary>The device's event log, oldest first; with clear set the log is emptied after it is read.</summary>
        public AmtEvent[] GetEventLog(bool clear)
        {
            AmtEvent[] events = System.Device.EventLog.ToArray();
            if (clear)
            {
                System.Device.EventLog.Clear();
            }
            return events;
        }

        /// <summary>Sets the firmware clock that stamps the events.</summary>
        public AmtCallStatus SetClock(DateTime time)
        {
            System.Device.ClockOffset = time - DateTime.Now;
            return AmtCallStatus.Success;
        }
    }

    public class AmtRemoteControl : AmtService
    {
        internal AmtRemoteControl(AmtSystem system) : base(system)
        {
        }

        public string GetSystemPowerState()
        {
            return System.Device.PowerState;
        }

        /// <summary>The power package (power policy) the firmware is active in.</summary>
        public AmtCallStatus GetActivePowerPackage(out Guid package)
        {
            package = System.Device.PowerPackage;
            return AmtCallStatus.Success;
        }

        public AmtCallStatus SetActivePowerPackage(Guid package)
        {
            System.Device.PowerPackage = package;
            return AmtCallStatus.Success;
        }
    }

    public class FirmwareVersionType
    {
        public string Description { get; set; }
        public string Version { get; set; }
    }

    public class AmtGeneralInfo : AmtService
    {
        public enum ProvisioningMode
        {
            AdminControl,
            ClientControl
        }

        internal AmtGeneralInfo(AmtSystem system) : base(system)
        {
        }

        /// <summary>The firmware version table: the AMT version and the SKU (as its number).</summary>
        public FirmwareVersionType[] GetVersions()
        {
            AmtDevice d = System.Device;
            // Only the AMT and Sku entries are given. The firmware's version table also lists
            // others, such as the flash and build versions, so a lookup of any other description
            // finds nothing here.
            return new[]
            {
                new FirmwareVersionType { Description = "AMT", Version = d.Version },
                new FirmwareVersionType { Description = "Sku", Version = Convert.ToInt32(d.Sku).ToString() }
            };
        }

        public ProvisioningMode GetProvisioningMode()
        {
            return System.Device.ControlMode;
        }
    }

    public enum InterfaceModeType
    {
        SeparateMAC
    }

    public class IPv4ParametersType
    {
    }

    public class InterfaceDescriptorGetType
    {
        public InterfaceModeType InterfaceMode { get; set; }
        public byte LinkPolicy { get; set; }
    }

    public class InterfaceDescriptorSetType
    {
        public InterfaceModeType InterfaceMode { get; set; }
        public byte LinkPolicy { get; set; }
        public IPv4ParametersType IPv4Parameters { get; set; }
    }

    public class EnvironmentDetectionType
    {
        public string[] LocalDomains { get; set; }
        public uint ExternalCircuitBreakerPolicy { get; set; }
        public bool ExternalCircuitBreakerPolicySpecified { get; set; }

        internal EnvironmentDetectionType Copy()
        {
            return new EnvironmentDetectionType
            {
                LocalDomains = (string[])LocalDomains?.Clone(),
                ExternalCircuitBreakerPolicy = ExternalCircuitBreakerPolicy,
                ExternalCircuitBreakerPolicySpecified = ExternalCircuitBreakerPolicySpecified
            };
        }
    }

    public class AmtNetwork : AmtService
    {
        internal AmtNetwork(AmtSystem system) : base(system)
        {
            Wireless = new AmtWirelessInterface(system);
        }

        public AmtWirelessInterface Wireless { get; private set; }

        /// <summary>Whether the firmware answers ping.</summary>
        public AmtCallStatus GetPingResponse(out bool enabled)
        {
            enabled = System.Device.PingResponse;
            return AmtCallStatus.Success;
        }

        public AmtCallStatus SetPingResponse(bool enabled)
        {
            System.Device.PingResponse = enabled;
            return AmtCallStatus.Success;
        }
    }

    public class AmtWirelessInterface : AmtService
    {
        internal AmtWirelessInterface(AmtSystem system) : base(system)
        {
        }

        public void ClearCache()
        {
        }

        public InterfaceDescriptorGetType GetInterfaceSettings()
        {
            AmtDevice d = System.Device;
            return new InterfaceDescriptorGetType { InterfaceMode = d.WirelessInterfaceMode, LinkPolicy = d.WirelessLinkPolicy };
        }

        public AmtCallStatus SetInterfaceSettings(InterfaceDescriptorSetType settings)
        {
            AmtDevice d = System.Device;
            d.WirelessInterfaceMode = settings.InterfaceMode;
            d.WirelessLinkPolicy = settings.LinkPolicy;
            return AmtCallStatus.Success;
        }
    }
}

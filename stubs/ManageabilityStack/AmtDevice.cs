// Stand-in for the Intel AMT device itself (the management engine firmware behind HECI, LMS and WS-Man):
// one plain simulated device held in memory. A test or run sets its state; the SDK stand-in classes of this
// project read and change it. The platform facts (chipset, OS support, driver) are read by PlatformDetection.
using System;
using System.Collections.Generic;
using ManageabilityStack.AmtSecurityAdmin;
using MelsaVex.Helper.Utility;

namespace ManageabilityStack
{
    public class AmtDevice
    {
        private static AmtDevice _current = new AmtDevice();

        /// <summary>The one device every AmtSystem and HeciHelper talks to.</summary>
        public static AmtDevice Current
        {
            get { return _current; }
        }

        /// <summary>Replaces the device by a fresh one (no AMT) and drops the HECI cache read from the old one.</summary>
        public static AmtDevice Reset()
        {
            _current = new AmtDevice();
            HeciHelper.Drop();
            return _current;
        }

        // platform
        public string Chipset = "unknown";
        public bool OsSupported = true;
        public bool DriverInstalled = false;

        // management engine
        public bool Present = false;
        public bool Enabled = false;
        public string Version = string.Empty;
        public AMTSKU Sku;
        public HeciMeInfo.ProvisioningStateEnum ProvisioningState = HeciMeInfo.ProvisioningStateEnum.PreProvisioning;
        public MeProvisioningMode.ProvisioningModeEnum ProvisioningMode = MeProvisioningMode.ProvisioningModeEnum.Disable;
        public bool LegacyMode = false;
        public string Pid = string.Empty;
        public TimeSpan ClockOffset = TimeSpan.Zero;
        public AmtGeneralInfo.ProvisioningMode ControlMode = AmtGeneralInfo.ProvisioningMode.AdminControl;

        // accounts
        public string AdminUser = "admin";
        public string AdminPassword = "admin";
        public List<AmtUserAcl> Users = new List<AmtUserAcl>();

        // third party data storage
        public List<AmtEnterprise> Enterprises = new List<AmtEnterprise>();
        public List<AmtStorageAlloc> Allocations = new List<AmtStorageAlloc>();
        public List<AmtApplication> Applications = new List<AmtApplication>();
        internal uint NextHandle = 1;

        // agent presence
        public List<AmtWatchdogAgent> Agents = new List<AmtWatchdogAgent>();
        public uint MaxAgents = 16;

        // event log, power, hardware asset
        public List<AmtEvent> EventLog = new List<AmtEvent>();
        public string PowerState = "S0";
        public Guid PowerPackage = Guid.Empty;
        public string HostName = "localhost";
        public AmtHardwareComputerSystem ComputerSystem = new AmtHardwareComputerSystem();
        public List<AmtHardwareProcessor> Processors = new List<AmtHardwareProcessor>();
        public List<AmtHardwareMediaDevice> MediaDevices = new List<AmtHardwareMediaDevice>();
        public List<AmtHardwareMemoryModule> MemoryModules = new List<AmtHardwareMemoryModule>();
        public List<AmtHardwareBattery> Batteries = new List<AmtHardwareBattery>();

        // network settings
        public EnabledInterfaces Interfaces = new EnabledInterfaces();
        public bool VpnRouting = false;
        public bool PingResponse = false;
        public EnvironmentDetectionType EnvironmentDetection = new EnvironmentDetectionType();
        public byte WirelessLinkPolicy = 0;
        public InterfaceModeType WirelessInterfaceMode = InterfaceModeType.SeparateMAC;

        /// <summary>Finds the user (admin or an ACL entry) the name and password log on as; null when they don't.</summary>
        internal string LogOn(string user, string password)
        {
            if (string.Equals(user, AdminUser, StringComparison.OrdinalIgnoreCase) && password == AdminPassword)
            {
                return AdminUser;
            }
            AmtUserAcl acl = FindUser(user);
            return (acl != null && acl.Password == password) ? acl.Username : null;
        }

        internal AmtUserAcl FindUser(string user)
        {
            return Users.Find(u => string.Equals(u.Username, user, StringComparison.OrdinalIgnoreCase));
        }

        internal bool IsAdmin(string user)
        {
            return string.Equals(user, AdminUser, StringComparison.OrdinalIgnoreCase);
        }
    }
}

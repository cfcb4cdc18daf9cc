/*
 * Collects the health and asset state of one Windows host, local or remote, through WMI queries
 * and registry reads, and fills provider data objects with the results. The constructors fix the
 * host and build one ManagementScope per namespace, and each Get method then queries the scope it
 * needs. Most Get methods catch their own failures and return a ProviderStatus instead of
 * throwing. GetBasicOSInfo stores the host's Windows major version in osMajorVersion.
 * GetSecurityCenterAsset needs that value and answers INVALID_STATE until it is set. The backup
 * query calls GetBasicOSInfo itself when the value is still 0.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Management;
using System.Net;
using System.Text;
using Microsoft.Win32;

using BelteTix.QueryProvider;
using MelsaVex.Helper.Backup;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.QueryProvider.SysRegistry;

namespace MelsaVex.Provider.QueryProvider.SystemHealthWMI
{
    /// <summary>
    /// Reads the health of one host through WMI: root\cimv2 for the assets and disks, the Security
    /// Center namespace for firewall and malware protection, the volume encryption namespace for
    /// BitLocker and the registry provider for the update and firewall policies.
    /// </summary>
    public class SystemHealth
    {
        /// <summary>
        /// The classic Windows namespace; all the asset, disk, network and battery queries go
        /// through cimv2Scope.
        /// </summary>
        private const string NS_CIMV2 = "root\\cimv2";
        /// <summary>
        /// Security Center namespace, used for firewall and anti-virus queries while osMajorVersion
        /// is below 6.
        /// </summary>
        private const string NS_SECURITYCENTER = "root\\SecurityCenter";
        /// <summary>
        /// Security Center namespace used from major version 6 on; it is the only one that holds
        /// AntiSpywareProduct.
        /// </summary>
        private const string NS_SECURITYCENTER2 = "root\\SecurityCenter2";
        /// <summary>
        /// Holds Win32_EncryptableVolume, whose GetProtectionStatus method GetBitlockerAsset calls
        /// once per volume.
        /// </summary>
        private const string NS_BITLOCKER = "root\\cimv2\\Security\\MicrosoftVolumeEncryption";
        /// <summary>
        /// The namespace given to RegistryRemote, so registry values are read on the target host
        /// through WMI.
        /// </summary>
        private const string NS_DEFAULT = "root\\default";

        /// <summary>
        /// Its AUOptions DWORD becomes SecurityCenter.AutomaticUpdating.
        /// </summary>
        private const string REGKEY_AUTOUPDATE = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\WindowsUpdate\\Auto Update";
        /// <summary>
        /// Its EnableFirewall DWORD sets the Windows Firewall status: "1" on, "0" off, anything
        /// else NA.
        /// </summary>
        private const string REGKEY_FIREWALL = "SYSTEM\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\StandardProfile";
        /// <summary>
        /// Its SecurityCenterInDomain DWORD marks Security Center as turned off in a domain only
        /// when it reads exactly "0".
        /// </summary>
        private const string REGKEY_SECURITYCENTER_POLICY = "SOFTWARE\\Policies\\Microsoft\\Windows NT\\Security Center";

        /// <summary>
        /// The host the scopes connect to; "." when it is this machine, which is then asked without
        /// credentials.
        /// </summary>
        private readonly string hostName;
        /// <summary>
        /// Each scope is made unconnected; WMI connects it when a query first runs on it, so bad
        /// credentials surface as an exception inside the Get methods.
        /// </summary>
        private readonly ManagementScope cimv2Scope;
        private readonly ManagementScope securityCenterScope;
        private readonly ManagementScope securityCenter2Scope;
        private readonly ManagementScope bitlockerScope;
        private readonly ManagementScope registryScope;

        /// <summary>
        /// The major version of the host's Windows, known after GetBasicOSInfo (which the backup
        /// query runs itself when needed); 6 and above keep Security Center in SecurityCenter2 and
        /// have Windows Backup.
        /// </summary>
        private int osMajorVersion = 0;

        /// <summary>
        /// An empty host name counts as local, so this builds credential-less scopes to this
        /// machine.
        /// </summary>
        public SystemHealth()
            : this(string.Empty)
        {
        }

        /// <summary>
        /// The scopes get no user or password, so a remote host is reached with the identity of the
        /// running process.
        /// </summary>
        public SystemHealth(string hostName)
        {
            // hostName must be assigned before the MakeScope calls below, because MakeScope builds
            // each path and decides on credentials from it.
            this.hostName = IsLocalHost(hostName) ? "." : hostName;
            cimv2Scope = MakeScope(NS_CIMV2, null, null);
            securityCenterScope = MakeScope(NS_SECURITYCENTER, null, null);
            securityCenter2Scope = MakeScope(NS_SECURITYCENTER2, null, null);
            bitlockerScope = MakeScope(NS_BITLOCKER, null, null);
            registryScope = MakeScope(NS_DEFAULT, null, null);
        }

        /// <summary>
        /// Uses the connections the caller put into the context, and makes the missing ones to the
        /// context's host with its credentials.
        /// </summary>
        public SystemHealth(InventoryQueryContext context)
        {
            // A missing host gives Convert.ToString(null) == "", which counts as local, so
            // host.ToString() is only reached when host is not null.
            object host = context.GetProperty(QueryContextContant.HostName);
            hostName = IsLocalHost(Convert.ToString(host)) ? "." : host.ToString();
            string user = context.GetProperty(QueryContextContant.UserName) as string;
            string password = context.GetProperty(QueryContextContant.Password) as string;
            // A scope the caller placed in the context is used as it is; only the missing ones are
            // built here with the context's user and password.
            cimv2Scope = (context.GetProperty(QueryContextContant.CIMV2Connection) as ManagementScope) ?? MakeScope(NS_CIMV2, user, password);
            securityCenterScope = (context.GetProperty(QueryContextContant.SecurityCenterConnection) as ManagementScope) ?? MakeScope(NS_SECURITYCENTER, user, password);
            securityCenter2Scope = (context.GetProperty(QueryContextContant.SecurityCenter2Connection) as ManagementScope) ?? MakeScope(NS_SECURITYCENTER2, user, password);
            bitlockerScope = (context.GetProperty(QueryContextContant.BitlockerConnection) as ManagementScope) ?? MakeScope(NS_BITLOCKER, user, password);
            registryScope = (context.GetProperty(QueryContextContant.RegistryConnection) as ManagementScope) ?? MakeScope(NS_DEFAULT, user, password);
        }

        /// <summary>
        /// True for an empty name, the loopback names, this machine's name and any name that
        /// resolves to one of this machine's addresses.
        /// </summary>
        public static bool IsLocalHost(string host)
        {
            // These checks need no network. Names are compared case-insensitively, so "LOCALHOST"
            // matches too.
            if (string.IsNullOrEmpty(host) || host == "." ||
                string.Compare(host, "localhost", true) == 0 ||
                string.Compare(host, Environment.MachineName, true) == 0)
            {
                return true;
            }
            try
            {
                // Resolves this machine's own addresses so that a name or address pointing back at
                // it is also treated as local.
                IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());
                foreach (IPAddress address in Dns.GetHostAddresses(host))
                {
                    // A single loopback or own address among the resolved ones is enough; a name
                    // resolving to a loopback address counts as local.
                    if (IPAddress.IsLoopback(address) || Array.IndexOf(local, address) >= 0)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            // A name that fails to resolve, or whose DNS lookup throws, is treated as remote.
            return false;
        }

        /// <summary>
        /// Reads the Windows version of the host; the Security Center and backup queries depend on it.
        /// </summary>
        public bool GetBasicOSInfo()
        {
            // On any failure osMajorVersion keeps its earlier value (0 on first use), and
            // dependent queries treat 0 as unknown.
            try
            {
                foreach (ManagementBaseObject os in Query(cimv2Scope, "SELECT Version FROM Win32_OperatingSystem"))
                {
                    string version = Text(os["Version"]);
                    // Only the part before the first dot is parsed: "10.0.19041" gives 10, and
                    // "6.1.7601" gives 6. An empty Version makes int.Parse throw, which ends in
                    // false.
                    osMajorVersion = int.Parse(version.Split('.')[0], CultureInfo.InvariantCulture);
                    // Stops after the first row.
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Takes only the first Win32_OperatingSystem row. No row gives ANALYSIS_ERROR, and a WMI
        /// failure gives COMMUNICATION_ERROR; in both cases info stays a fresh SWAsset.
        /// </summary>
        public ProviderStatus GetSWAssetInfo(out SWAsset info)
        {
            info = new SWAsset();
            try
            {
                foreach (ManagementBaseObject os in Query(cimv2Scope, "SELECT Caption, Manufacturer, Name, ServicePackMajorVersion, ServicePackMinorVersion FROM Win32_OperatingSystem"))
                {
                    info.OS_Caption = Text(os["Caption"]);
                    info.OS_Manufacturer = Text(os["Manufacturer"]);
                    // Name holds the caption, the Windows folder and the boot partition, split by '|'.
                    info.OS_Name = Text(os["Name"]).Split('|')[0];
                    info.OS_ServicePackMajorVersion = Text(os["ServicePackMajorVersion"]);
                    info.OS_ServicePackMinorVersion = Text(os["ServicePackMinorVersion"]);
                    return ProviderStatus.SUCCESS;
                }
                return ProviderStatus.ANALYSIS_ERROR;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// Returns SUCCESS even when no rows come back, leaving the fields at their defaults. With
        /// several computer-system rows the last one wins.
        /// </summary>
        public ProviderStatus GetHWAssetInfo(out HWAsset info)
        {
            info = new HWAsset();
            try
            {
                foreach (ManagementBaseObject cs in Query(cimv2Scope, "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    info.SystemVendor = Text(cs["Manufacturer"]);
                    info.SystemName = Text(cs["Model"]);
                }
                foreach (ManagementBaseObject cpu in Query(cimv2Scope, "SELECT Manufacturer, Name FROM Win32_Processor"))
                {
                    info.ProcessorManufacturer = Text(cpu["Manufacturer"]);
                    info.ProcessorName = Text(cpu["Name"]);
                    // Only the first processor row is used, so a multi-socket machine reports its
                    // first CPU.
                    break;
                }
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// Sums the free and total space of the local fixed disks; the percentage is a whole number.
        /// </summary>
        public ProviderStatus GetDiskUtilization(out HDUtilization info)
        {
            info = new HDUtilization();
            try
            {
                double free = 0;
                double total = 0;
                HDUtilizationComplianceObject details = new HDUtilizationComplianceObject();
                details.HDDetail = new ArrayList();
                // DriveType = 3 limits the sum to local fixed disks, leaving out removable,
                // network and optical drives.
                foreach (ManagementBaseObject disk in Query(cimv2Scope, "SELECT Name, FreeSpace, Size FROM Win32_LogicalDisk WHERE DriveType = 3"))
                {
                    PartitionDetail partition = new PartitionDetail();
                    partition.Name = Text(disk["Name"]);
                    // A null FreeSpace or Size counts as 0. Bytes are divided by 1024 * 1024 to
                    // give megabytes.
                    partition.FreeMegabytes = Convert.ToDouble(disk["FreeSpace"] ?? 0UL) / (1024 * 1024);
                    partition.TotalMegabytes = Convert.ToDouble(disk["Size"] ?? 0UL) / (1024 * 1024);
                    free += partition.FreeMegabytes;
                    total += partition.TotalMegabytes;
                    details.HDDetail.Add(partition);
                }
                // With no fixed disk, or only zero-sized ones, no percentage can be formed, so the
                // method stops before dividing by zero.
                if (total <= 0)
                {
                    return ProviderStatus.ANALYSIS_ERROR;
                }
                // The cast truncates. For example, C: 100000 MB total with 25000 MB free and D:
                // 400000 MB total with 75000 MB free give 100000 * 100 / 500000 = 20. A result of
                // 19.9 would give 19.
                info.PercentFreeSpace = ((int)(free * 100 / total)).ToString(CultureInfo.InvariantCulture);
                info.FreeMegabytes = ((long)free).ToString(CultureInfo.InvariantCulture);
                info.Details = ComplianceBaseObject.Serialize(details);
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// The Security Center state: serialized firewall, anti-virus and anti-spyware objects, the
        /// automatic update option (1 to 4, -1 when not configured) and whether the domain policy
        /// turned Security Center off.
        /// </summary>
        public ProviderStatus GetSecurityCenterAsset(out SecurityCenter info)
        {
            info = new SecurityCenter();
            // 0 means GetBasicOSInfo has not run or has failed, and without the version it is
            // unknown which Security Center namespace applies.
            if (osMajorVersion == 0)
            {
                return ProviderStatus.INVALID_STATE;
            }
            try
            {
                // The three product queries run before the registry connection is checked; an
                // exception in any of them ends in COMMUNICATION_ERROR with info only partly
                // filled.
                info.Firewall = GetSCFirewallAsset();
                info.AntiVirus = GetSCAntiVirusAsset();
                info.AntiSpyware = GetSCAntiSpywareAsset();
                RegistryRemote reg = new RegistryRemote(registryScope);
                if (!reg.IsConnected)
                {
                    return ProviderStatus.PROVIDER_INVALID_SCOPE;
                }
                string auOptions = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_AUTOUPDATE, "AUOptions", valueType.DWORD);
                // An absent value comes back as null or empty and is stored as "-1", meaning not
                // configured.
                info.AutomaticUpdating = string.IsNullOrEmpty(auOptions) ? "-1" : auOptions;
                string inDomain = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_SECURITYCENTER_POLICY, "SecurityCenterInDomain", valueType.DWORD);
                // Stores "True" only for a value of exactly "0". A missing value or any other
                // number gives "False".
                info.SecurityCenterinDomainDisabled = (inDomain == "0").ToString();
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// A serialized FirewallComplianceObject: the Windows Firewall state from its policy and the
        /// other firewalls Security Center knows.
        /// </summary>
        public string GetSCFirewallAsset()
        {
            FirewallComplianceObject firewall = new FirewallComplianceObject();
            firewall.FirewallList = new ArrayList();
            // This method has no try/catch, so WMI and registry exceptions reach the caller.
            // GetSecurityCenterAsset catches them.
            RegistryRemote reg = new RegistryRemote(registryScope);
            string enabled = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_FIREWALL, "EnableFirewall", valueType.DWORD);
            firewall.WindowsFirewallStatus = enabled == "1" ? WindowsFirewallStatus.ON : (enabled == "0" ? WindowsFirewallStatus.OFF : WindowsFirewallStatus.NA);
            foreach (ManagementBaseObject product in Query(SecurityCenterScope(), "SELECT * FROM FirewallProduct"))
            {
                ThirdPartyFirewallInfo item = new ThirdPartyFirewallInfo();
                item.displayName = Text(product["displayName"]);
                // SecurityCenter2 has no boolean enabled property, so the state is taken from the
                // bits of productState instead.
                item.enabled = IsSecurityCenter2() ? IsProductEnabled(product) : Flag(product, "enabled");
                firewall.FirewallList.Add(item);
            }
            return ComplianceBaseObject.Serialize(firewall);
        }

        /// <summary>
        /// A serialized AntiVirusComplianceObject listing the anti-virus products Security Center knows.
        /// </summary>
        public string GetSCAntiVirusAsset()
        {
            AntiVirusComplianceObject antiVirus = new AntiVirusComplianceObject();
            antiVirus.AntiViruseList = new ArrayList();
            // The namespace follows osMajorVersion, so this only gives the right list after
            // GetBasicOSInfo has run.
            foreach (ManagementBaseObject product in Query(SecurityCenterScope(), "SELECT * FROM AntiVirusProduct"))
            {
                AntiVirusInfo item = new AntiVirusInfo();
                item.displayName = Text(product["displayName"]);
                item.onAccessScanningEnabled = IsSecurityCenter2() ? IsProductEnabled(product) : Flag(product, "onAccessScanningEnabled");
                // The classic namespace has separate boolean properties, while SecurityCenter2
                // packs both values into productState.
                item.productUptoDate = IsSecurityCenter2() ? IsProductUpToDate(product) : Flag(product, "productUptoDate");
                antiVirus.AntiViruseList.Add(item);
            }
            return ComplianceBaseObject.Serialize(antiVirus);
        }

        /// <summary>
        /// A serialized AntiSpywareComplianceObject; Security Center before Windows 6 knows no
        /// anti-spyware, so its status is then NA.
        /// </summary>
        public string GetSCAntiSpywareAsset()
        {
            AntiSpywareComplianceObject antiSpyware = new AntiSpywareComplianceObject();
            antiSpyware.AntiSpywareList = new ArrayList();
            antiSpyware.Status = AntiSpywareStatus.NA;
            // Below version 6, or with an unknown version, no query is made and the status stays
            // NA with an empty list.
            if (IsSecurityCenter2())
            {
                // Starts at OFF and becomes ON as soon as one product reports itself enabled, so
                // any enabled product is enough for ON.
                antiSpyware.Status = AntiSpywareStatus.OFF;
                foreach (ManagementBaseObject product in Query(securityCenter2Scope, "SELECT * FROM AntiSpywareProduct"))
                {
                    AntiSpywareInfo item = new AntiSpywareInfo();
                    item.displayName = Text(product["displayName"]);
                    item.productEnabled = IsProductEnabled(product);
                    item.productUptoDate = IsProductUpToDate(product);
                    if (item.productEnabled)
                    {
                        antiSpyware.Status = AntiSpywareStatus.ON;
                    }
                    antiSpyware.AntiSpywareList.Add(item);
                }
            }
            return ComplianceBaseObject.Serialize(antiSpyware);
        }

        /// <summary>
        /// The BitLocker protection of each volume, as "drive:status" pairs split by ';' (status 0
        /// off, 1 on, 2 unknown).
        /// </summary>
        public ProviderStatus GetBitlockerAsset(out MicrosoftVolumeEncryption info)
        {
            info = new MicrosoftVolumeEncryption();
            try
            {
                StringBuilder sb = new StringBuilder();
                // The rows are read as ManagementObject because InvokeMethod is defined only on
                // that type.
                foreach (ManagementObject volume in Query(bitlockerScope, "SELECT * FROM Win32_EncryptableVolume"))
                {
                    ManagementBaseObject status = volume.InvokeMethod("GetProtectionStatus", null, null);
                    // For example, a DriveLetter of "C:" with a ProtectionStatus of 1 appends
                    // "C::1;". A volume without a letter gives ":1;".
                    sb.AppendFormat("{0}:{1};", Text(volume["DriveLetter"]), Text(status["ProtectionStatus"]));
                }
                // With no encryptable volumes this is an empty string, and the status is still
                // SUCCESS.
                info.HDEncryption = sb.ToString();
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// For each single-valued field, the last row returned wins, and none of the queries is
        /// required to return a row.
        /// </summary>
        public ProviderStatus GetBasicInfo(out BasicInfo info)
        {
            info = new BasicInfo();
            try
            {
                foreach (ManagementBaseObject os in Query(cimv2Scope, "SELECT Caption, ServicePackMajorVersion, ServicePackMinorVersion FROM Win32_OperatingSystem"))
                {
                    info.OS = Text(os["Caption"]);
                    info.SPMajorVersion = Text(os["ServicePackMajorVersion"]);
                    info.SPMinorVersion = Text(os["ServicePackMinorVersion"]);
                }
                foreach (ManagementBaseObject cs in Query(cimv2Scope, "SELECT Name FROM Win32_ComputerSystem"))
                {
                    info.HostName = Text(cs["Name"]);
                }
                info.MachineID = GetMachineID();
                // Each enabled adapter as "MAC=ip,ip", the adapters split by ';'.
                StringBuilder sb = new StringBuilder();
                foreach (ManagementBaseObject nic in Query(cimv2Scope, "SELECT MACAddress, IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
                {
                    string[] addresses = nic["IPAddress"] as string[];
                    // A null IPAddress array gives an adapter entry with nothing after "=", for
                    // example "M=;".
                    sb.AppendFormat("{0}={1};", Text(nic["MACAddress"]), addresses == null ? string.Empty : string.Join(",", addresses));
                }
                info.MACIPList = sb.ToString();
                info.Battery = HasBattery().ToString();
                info.ChassisTypes = string.Empty;
                foreach (ManagementBaseObject enclosure in Query(cimv2Scope, "SELECT ChassisTypes FROM Win32_SystemEnclosure"))
                {
                    ushort[] types = enclosure["ChassisTypes"] as ushort[];
                    if (types != null && types.Length > 0)
                    {
                        // Only the first entry of ChassisTypes is kept, and the string stays empty
                        // when no enclosure reports one.
                        info.ChassisTypes = types[0].ToString(CultureInfo.InvariantCulture);
                    }
                }
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// The AMT hardware asset fields from WMI; sizes are summed in bytes.
        /// </summary>
        public ProviderStatus GetFakeAMTHWAssetInfo(out FakeAMTHWAsset info)
        {
            info = new FakeAMTHWAsset();
            try
            {
                // An empty UUID stays empty; no Win32_ComputerSystemProduct row does not count as
                // a failure.
                info.UUID = GetMachineID().ToUpper().Trim();
                foreach (ManagementBaseObject cs in Query(cimv2Scope, "SELECT Manufacturer, Model FROM Win32_ComputerSystem"))
                {
                    info.SystemManufacture = Text(cs["Manufacturer"]);
                    info.SystemProduct = Text(cs["Model"]);
                }
                foreach (ManagementBaseObject cpu in Query(cimv2Scope, "SELECT Manufacturer, Name, ProcessorId FROM Win32_Processor"))
                {
                    info.ProcessorManufacturer = Text(cpu["Manufacturer"]);
                    info.ProcessorVersion = Text(cpu["Name"]);
                    info.ProcessorID = Text(cpu["ProcessorId"]);
                    break;
                }
                ulong mediaSize = 0;
                // Sums Size over all physical disks in bytes, with a missing Size counting as 0;
                // the result is the total capacity of all drives together.
                foreach (ManagementBaseObject disk in Query(cimv2Scope, "SELECT Size FROM Win32_DiskDrive"))
                {
                    mediaSize += Convert.ToUInt64(disk["Size"] ?? 0UL);
                }
                info.MaxMediaSize = mediaSize.ToString(CultureInfo.InvariantCulture);
                ulong memorySize = 0;
                // Sums the Capacity of each memory module in bytes to give the installed memory.
                foreach (ManagementBaseObject memory in Query(cimv2Scope, "SELECT Capacity FROM Win32_PhysicalMemory"))
                {
                    memorySize += Convert.ToUInt64(memory["Capacity"] ?? 0UL);
                }
                info.MemorySize = memorySize.ToString(CultureInfo.InvariantCulture);
                info.BatteryPresent = false.ToString();
                // The first portable battery, if any, sets the presence flag and the battery
                // fields; with no rows BatteryPresent stays "False".
                foreach (ManagementBaseObject battery in Query(cimv2Scope, "SELECT Manufacturer, Name FROM Win32_PortableBattery"))
                {
                    info.BatteryPresent = true.ToString();
                    info.BatteryManufacturer = Text(battery["Manufacturer"]);
                    info.BatteryDeviceName = Text(battery["Name"]);
                    break;
                }
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.COMMUNICATION_ERROR;
            }
        }

        /// <summary>
        /// The Windows Backup state of the logged-on user: supported from Windows 6 on, with one
        /// success event for the last file backup and one for the last system image backup.
        /// </summary>
        public ProviderStatus GetSystemBackupInfo(out SystemBackupInfo info)
        {
            info = new SystemBackupInfo();
            // curDate is set before any check, so even an unsupported answer carries the time of
            // the query.
            info.curDate = DateTime.Now;
            info.events = new ArrayList();
            if (osMajorVersion == 0)
            {
                // The version is read lazily here. If that read fails, osMajorVersion stays 0 and
                // the host is reported as not supported.
                GetBasicOSInfo();
            }
            info.isSupported = osMajorVersion >= 6;
            if (!info.isSupported)
            {
                // Not supported is a valid answer, so it returns SUCCESS with an empty events
                // list.
                return ProviderStatus.SUCCESS;
            }
            try
            {
                // File backup and system image backup are read from different keys and value
                // names; each adds at most one event.
                AddBackupEvent(info, WMIQueryProvider.REGKEY_FILEBACKUPKEY, WMIQueryProvider.REGKEY_LASTSUCCESS);
                AddBackupEvent(info, WMIQueryProvider.REGKEY_FULLBACKUPKEY, WMIQueryProvider.REGKEY_LASTSUCCESSTIME);
                return ProviderStatus.SUCCESS;
            }
            catch (Exception)
            {
                return ProviderStatus.INTERNAL_ERROR;
            }
        }

        /// <summary>
        /// Backup writes the time as a FILETIME (QWORD or 8 bytes); the newest success comes first.
        /// </summary>
        private static void AddBackupEvent(SystemBackupInfo info, string keyName, string valueName)
        {
            // Reads from the Registry.CurrentUser hive of the process's own user on this machine,
            // through Microsoft.Win32 rather than registryScope.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName))
            {
                object value = key == null ? null : key.GetValue(valueName);
                byte[] bytes = value as byte[];
                // A byte array of at least 8 bytes is read as a little-endian Int64. A QWORD
                // arrives as long. Anything else, and a missing key or value, gives 0.
                long fileTime = bytes != null && bytes.Length >= 8 ? BitConverter.ToInt64(bytes, 0) : (value is long ? (long)value : 0);
                // 0 or a negative time means no recorded success, so no event is added.
                if (fileTime <= 0)
                {
                    return;
                }
                ISBNHUMessageInfo msg = new ISBNHUMessageInfo();
                msg.datetime = DateTime.FromFileTime(fileTime);
                // The event id is the tick count of the local time, so two events at the same
                // instant would share an id.
                msg.id = msg.datetime.Ticks.ToString(CultureInfo.InvariantCulture);
                msg.messageInfoID = MsBackupInfoId.Success;
                msg.eventSeverity = enumEventSeverity.Information;
                int index = 0;
                // Moves past every event that is strictly newer. For example, inserting T1 into
                // [T2] with T2 > T1 gives [T2, T1]. An equal time is placed before the existing
                // event.
                while (index < info.events.Count && ((ISBNHUMessageInfo)info.events[index]).datetime > msg.datetime)
                {
                    index++;
                }
                info.events.Insert(index, msg);
            }
        }

        /// <summary>
        /// Returns the UUID of the first Win32_ComputerSystemProduct row, or "" when there is none.
        /// </summary>
        private string GetMachineID()
        {
            foreach (ManagementBaseObject product in Query(cimv2Scope, "SELECT UUID FROM Win32_ComputerSystemProduct"))
            {
                return Text(product["UUID"]);
            }
            return string.Empty;
        }

        /// <summary>
        /// Any single Win32_Battery row makes this true.
        /// </summary>
        private bool HasBattery()
        {
            foreach (ManagementBaseObject battery in Query(cimv2Scope, "SELECT DeviceID FROM Win32_Battery"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Major version 6 and above use SecurityCenter2. An unknown version (0) falls to the
        /// classic namespace.
        /// </summary>
        private bool IsSecurityCenter2()
        {
            return osMajorVersion >= 6;
        }

        private ManagementScope SecurityCenterScope()
        {
            return IsSecurityCenter2() ? securityCenter2Scope : securityCenterScope;
        }

        /// <summary>
        /// SecurityCenter2 packs the state into productState: 0x1000 is on, 0x10 is out of date.
        /// </summary>
        private static bool IsProductEnabled(ManagementBaseObject product)
        {
            // Takes bits 12 to 15 of productState. For example, 0x1010 >> 12 is 0x1, and 0x1 & 0xF
            // == 1, so the product is enabled. A null productState converts to 0, which means not
            // enabled.
            return ((Convert.ToUInt32(product["productState"]) >> 12) & 0xF) == 1;
        }

        private static bool IsProductUpToDate(ManagementBaseObject product)
        {
            // Takes bits 4 to 7. The same 0x1010 >> 4 is 0x101, and 0x101 & 0xF == 1, which is not
            // 0, so it is out of date. A null productState gives 0, which counts as up to date.
            return ((Convert.ToUInt32(product["productState"]) >> 4) & 0xF) == 0;
        }

        /// <summary>
        /// A missing or null property counts as false; any other value goes through
        /// Convert.ToBoolean.
        /// </summary>
        private static bool Flag(ManagementBaseObject product, string name)
        {
            object value = product[name];
            return value != null && Convert.ToBoolean(value);
        }

        private ManagementScope MakeScope(string ns, string user, string password)
        {
            ConnectionOptions options = new ConnectionOptions();
            // WMI does not accept explicit credentials on a local connection, so they are set only
            // for a remote host with a non-empty user.
            if (hostName != "." && !string.IsNullOrEmpty(user))
            {
                options.Username = user;
                options.Password = password;
            }
            // Builds a path such as \\.\root\cimv2 for the local machine, or \\server\root\cimv2
            // for a remote one.
            return new ManagementScope("\\\\" + hostName + "\\" + ns, options);
        }

        /// <summary>
        /// Returns the collection without caching; every call runs the query again, and connection
        /// or query errors are thrown to the Get method that called it.
        /// </summary>
        private static ManagementObjectCollection Query(ManagementScope scope, string wql)
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(wql));
            return searcher.Get();
        }

        private static string Text(object value)
        {
            // Null becomes ""; every other value is converted to text and trimmed, so WMI strings
            // with padding compare cleanly.
            return value == null ? string.Empty : value.ToString().Trim();
        }
    }
}

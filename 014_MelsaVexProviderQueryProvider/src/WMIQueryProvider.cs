/*
 * Answers inventory queries for a host by putting SystemHealth calls behind the
 * BaseInventoryQueryProvider interface. IsProviderAvailable decides whether a host can be queried.
 * A local context or local hostname is accepted without probing. A remote host is probed through a
 * WMI registry connection taken from the context. EnumerateInventoryTypes and EnumerateDataFields
 * report fixed names. QueryInventoryType fills a Hashtable with every field of one type, and
 * QueryDataField returns one field as a string. Each query builds a new SystemHealth, and the
 * class keeps no fields, so nothing carries over between calls. MSBackup is served only when the
 * context's Local property reads "true".
 */
using System;
using System.Management;
using System.Collections;
using System.Reflection;
using Microsoft.Win32;

using BelteTix.QueryProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.QueryProvider.SystemHealthWMI;
using MelsaVex.Provider.QueryProvider.SysRegistry;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper;
using MelsaVex.Helper.Backup;

namespace MelsaVex.Provider.QueryProvider
{
    public class WMIQueryProvider : BaseInventoryQueryProvider
    {
        #region Constant
        /// <summary>
        /// Registry key probed on a remote host. The Wow6432Node variant below is the 32-bit view
        /// on 64-bit Windows, so both locations are read and either one can satisfy the check.
        /// </summary>
        public const string REGKEY_LPWPCHECKED = "SOFTWARE\\Intel\\Intel(R) IT Director\\Common\\LPWPSettings";
        public const string REGKEY_LPWPCHECKED64 = "SOFTWARE\\Wow6432Node\\Intel\\Intel(R) IT Director\\Common\\LPWPSettings";
        /// <summary>
        /// DWORD value under both keys. "1" marks the host as accepted. IsProviderAvailable
        /// rewrites a "0" to "1".
        /// </summary>
        public const string REGKEY_LPWPCHECKSUCCESS = "Successful";

        /// <summary>
        /// Binary value under both keys. Any non-empty read at either location makes
        /// IsProviderAvailable report the host as available.
        /// </summary>
        public const string REGKEY_LPWPCHECKDCOM = "DcomSetting";
        public const string REGKEY_ISAMTSUPPORT = "IsAmtSupport";

        #endregion
        public const string REGKEY_FILEBACKUPKEY = @"Software\Microsoft\Windows\CurrentVersion\WindowsBackup\Status";
        public const string REGKEY_LASTSUCCESS = "LastSuccess";
        public const string REGKEY_FULLBACKUPKEY = @"Software\Microsoft\Windows\CurrentVersion\WindowsBackup\SystemImageBackup";
        public const string REGKEY_LASTSUCCESSTIME = "LastSuccessfulBackupTime";

        /// <summary>
        /// Registers with the base class as the WMI provider type. The class holds no instance
        /// fields, so every method works only from its arguments.
        /// </summary>
        public WMIQueryProvider()
            : base(ISBNHUQueryProviderType.WMI)
        {
        }

        #region QueryProvider methods

        // Checks whether or not the InventoryQueryProvider supports the given inventory type
        public override bool IsSupport(string inventoryType)
        {
            // Matching is plain string equality, so it is case-sensitive. Eight types are
            // accepted. Unlike the Enumerate and Query methods, MSBackup is accepted here without
            // checking the Local property.
            return ((inventoryType == InventoryTypeConstant.MicrosoftVolumeEncryption) ||
                    (inventoryType == InventoryTypeConstant.BasicInfo) ||
                    (inventoryType == InventoryTypeConstant.SWAsset) ||
                    (inventoryType == InventoryTypeConstant.HWAsset) ||
                    (inventoryType == InventoryTypeConstant.HDUsage) ||
                    (inventoryType == InventoryTypeConstant.SecurityCenter) ||
                    (inventoryType == InventoryTypeConstant.FakeAMTHardwareAsset) ||
                    (inventoryType == InventoryTypeConstant.MSBackup));
        }

        // Checks whether or not the InventoryQueryProvider matched with remote host
        public override bool IsProviderAvailable(InventoryQueryContext context)
        {
            // Result for the remote path. It starts false and becomes true only if the registry
            // probe finds a marker or the connection fails with LocalCredentials.
            bool flag = false;

            String hostname = String.Empty;

            Object tmpValue = context.GetProperty(QueryContextContant.HostName);
            // Both properties are plain objects compared through ToString. A boolean true ("True")
            // or the string "TRUE" both pass the Local test below, while "1" or "yes" fall through
            // to the hostname checks.
            Object local = context.GetProperty(QueryContextContant.Local);

            // A local context short-circuits everything: no hostname is needed and no registry is
            // touched.
            if (local != null && String.Compare(local.ToString(), "true", true) == 0)
            {
                return true;
            }

            // A missing or empty HostName leaves nothing to probe, so the provider is reported
            // unavailable.
            if (tmpValue != null)
            {
                hostname = tmpValue.ToString();
            }
            else
            {
                return false;
            }

            if (String.IsNullOrEmpty(hostname))
            {
                return false;
            }

            // A hostname that SystemHealth resolves to this machine needs no remote registry
            // check.
            if (SystemHealth.IsLocalHost(hostname))
            {
                return true;
            }

            try
            {
                //Judge if trust the target
                ManagementScope scope = context.GetProperty(QueryContextContant.RegistryConnection) as ManagementScope;

                // The probe reuses a ManagementScope that the caller stored under
                // RegistryConnection. Without one no remote check is possible, so the answer is
                // false.
                if (scope == null)
                    return false;

                // RegistryRemote works through that WMI scope, so the reads and writes below go to
                // the remote host over the same connection.
                RegistryRemote reg = new RegistryRemote(scope);

                reg.Connect();

                // When IsConnected is false nothing is read, and the method returns the initial
                // false.
                if (reg.IsConnected)
                {
                    // 32-bit installers on 64-bit Windows are redirected under Wow6432Node, so
                    // each value is read from both the native key and the redirected key.
                    String lpwpvalue; //32
                    String lpwpvalue64;
                    String dcomvalue;
                    String dcomvalue64;

                    lpwpvalue = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED, REGKEY_LPWPCHECKSUCCESS, valueType.DWORD);
                    lpwpvalue64 = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED64, REGKEY_LPWPCHECKSUCCESS, valueType.DWORD);
                    dcomvalue = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED, REGKEY_LPWPCHECKDCOM, valueType.BINARY);
                    dcomvalue64 = reg.GetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED64, REGKEY_LPWPCHECKDCOM, valueType.BINARY);

                    // The binary value at either location is enough on its own. The DWORD tests
                    // below can only set flag to true; they never clear it.
                    if (!String.IsNullOrEmpty(dcomvalue) ||
                        !String.IsNullOrEmpty(dcomvalue64))
                        flag = true;


                    // Worked cases: 32-bit "1" or 64-bit "1" gives true with no write. 32-bit "0"
                    // writes "1" to the 32-bit key and gives true. 32-bit with no match and 64-bit
                    // "0" writes "1" to the 64-bit key. Only one location is rewritten, and the
                    // 32-bit one is tried first.
                    if (lpwpvalue == "1" || lpwpvalue64 == "1")
                    {
                        flag = true;
                    }
                    else if (lpwpvalue == "0")
                    {
                        // This changes the remote host's registry, so a later call for the same
                        // host takes the "1" branch instead of this one.
                        reg.SetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED, REGKEY_LPWPCHECKSUCCESS, "1", valueType.DWORD);
                        flag = true;
                    }
                    else if (lpwpvalue64 == "0")
                    {
                        reg.SetValue(baseKey.HKEY_LOCAL_MACHINE, REGKEY_LPWPCHECKED64, REGKEY_LPWPCHECKSUCCESS, "1", valueType.DWORD);
                        flag = true;
                    }


                }

            }
            catch (ManagementException err)
            {
                // LocalCredentials is the one failure still treated as available: it is logged and
                // flag becomes true. WMI raises it when user credentials are supplied for a
                // connection to the local machine. Other ManagementException codes set flag to
                // false without logging.
                if (err.ErrorCode == ManagementStatus.LocalCredentials)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "IsProviderAvailable : + {0}", err.Message);
                    flag = true; 
                }
                else
                    flag = false;
            }
            catch (Exception ex)
            {
                // Any other exception, including one from SetValue, leaves the provider
                // unavailable and is logged with its message.
                flag = false;
                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.ERROR,
                    "WMI QueryProvider",
                    "IsProviderAvailable : + {0}", ex.Message);
            }

            return flag;
        }

        public override InventoryQueryResult EnumerateInventoryTypes(InventoryQueryContext context, ref ArrayList inventoryTypes)
        {
            // The ref list is replaced, not appended to, so whatever the caller passed in is
            // discarded. These four types are listed for every context.
            inventoryTypes = new ArrayList();
            inventoryTypes.Add(InventoryTypeConstant.SWAsset);
            inventoryTypes.Add(InventoryTypeConstant.HWAsset);
            inventoryTypes.Add(InventoryTypeConstant.HDUsage);
            inventoryTypes.Add(InventoryTypeConstant.SecurityCenter);

            Object local = context.GetProperty(QueryContextContant.Local);

            // Same case-insensitive "true" test as IsProviderAvailable, so a remote context is
            // never offered MSBackup.
            if (local != null && String.Compare(local.ToString(), "true", true) == 0)
            {
                inventoryTypes.Add(InventoryTypeConstant.MSBackup);
            }

            // There is no failing path: the method returns success for any context.
            return InventoryQueryResult.QUERY_CMD_SUCCESS;
        }

        public override InventoryQueryResult EnumerateDataFields(InventoryQueryContext context, string inventoryType, ref ArrayList dataFields)
        {
            // The ref list is replaced first. On a QUERY_PROVIDER_NOT_AVAILABLE return the caller
            // therefore gets an empty list, not its old one.
            dataFields = new ArrayList();

            // Each branch lists the same field names that QueryInventoryType writes as keys for
            // that type, though in a different order. FakeAMTHardwareAsset has no branch here and
            // falls to the final else.
            if (inventoryType == InventoryTypeConstant.SWAsset)
            {
                dataFields.Add(DataFieldConstant.OS_Manufacturer);
                dataFields.Add(DataFieldConstant.OS_Name);
                dataFields.Add(DataFieldConstant.OS_Caption);
                dataFields.Add(DataFieldConstant.OS_ServicePackMajorVersion);
                dataFields.Add(DataFieldConstant.OS_ServicePackMinorVersion);
            }
            else if (inventoryType == InventoryTypeConstant.HWAsset)
            {
                dataFields.Add(DataFieldConstant.SystemVendor);
                dataFields.Add(DataFieldConstant.SystemName);
                dataFields.Add(DataFieldConstant.ProcessorManufacturer);
                dataFields.Add(DataFieldConstant.ProcessorName);
            }
            else if (inventoryType == InventoryTypeConstant.HDUsage)
            {
                dataFields.Add(DataFieldConstant.PercentFreeSpace);
                dataFields.Add(DataFieldConstant.FreeMegabytes);
                dataFields.Add(DataFieldConstant.Details);
            }
            else if (inventoryType == InventoryTypeConstant.SecurityCenter)
            {
                dataFields.Add(DataFieldConstant.Firewall);
                dataFields.Add(DataFieldConstant.AutomaticUpdating);
                dataFields.Add(DataFieldConstant.AntiSpyware);
                dataFields.Add(DataFieldConstant.AntiVirus);
                dataFields.Add(DataFieldConstant.SecurityCenterinDomainDisabled);
            }
            else if (inventoryType == InventoryTypeConstant.MicrosoftVolumeEncryption)
            {
                dataFields.Add(DataFieldConstant.HDEncryption);
            }
            else if (inventoryType == InventoryTypeConstant.BasicInfo)
            {
                dataFields.Add(DataFieldConstant.MachineID);
                dataFields.Add(DataFieldConstant.MACIPList);
                dataFields.Add(DataFieldConstant.OS);
                dataFields.Add(DataFieldConstant.Battery);
                dataFields.Add(DataFieldConstant.HostName);
                dataFields.Add(DataFieldConstant.SPMajorVersion);
                dataFields.Add(DataFieldConstant.SPMinorVersion);
                dataFields.Add(DataFieldConstant.ChassisTypes);
            }
            else if (inventoryType == InventoryTypeConstant.MSBackup)
            {
                // Backup fields are offered only to a local context, matching QueryInventoryType
                // and QueryDataField. A remote context gets QUERY_PROVIDER_NOT_AVAILABLE with an
                // empty list.
                Object local = context.GetProperty(QueryContextContant.Local);

                if (local != null && String.Compare(local.ToString(), "true", true) == 0)
                {
                    dataFields.Add(DataFieldConstant.MSBackup);
                }
                else
                {
                    return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
                }
            }
            else
            {
                // Unrecognised type names return QUERY_PROVIDER_NOT_AVAILABLE, leaving dataFields
                // empty.
                return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
            }

            return InventoryQueryResult.QUERY_CMD_SUCCESS;
        }

        public override InventoryQueryResult QueryInventoryType(InventoryQueryContext context, string inventoryType, ref Hashtable inventoryValue)
        {
            // SystemHealth here is built from the whole context. The ref Hashtable is replaced
            // before any branch runs, so a failed query returns an empty table, never the caller's
            // previous contents.
            SystemHealth sh = new SystemHealth(context);
            inventoryValue = new Hashtable();

            // Every branch follows the same pattern. It calls SystemHealth inside try and turns a
            // non-success status or any exception into QUERY_CMD_FAIL. Only the exception case is
            // logged. Then it copies the result's fields into the table, keyed by
            // DataFieldConstant names.
            if (inventoryType == InventoryTypeConstant.SWAsset)
            {
                // The initial value is never read: the call either assigns status or throws into
                // the catch, which returns.
                ProviderStatus status = ProviderStatus.PROVIDER_INVALID_SCOPE;
                SWAsset info;

                try
                {
                    status = sh.GetSWAssetInfo(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                           ISBNHULogLevel.ERROR,
                           "WMI QueryProvider",
                           "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);


                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.OS_Caption, info.OS_Caption);
                inventoryValue.Add(DataFieldConstant.OS_Manufacturer, info.OS_Manufacturer);
                inventoryValue.Add(DataFieldConstant.OS_Name, info.OS_Name);
                inventoryValue.Add(DataFieldConstant.OS_ServicePackMajorVersion, info.OS_ServicePackMajorVersion);
                inventoryValue.Add(DataFieldConstant.OS_ServicePackMinorVersion, info.OS_ServicePackMinorVersion);
            }
            else if (inventoryType == InventoryTypeConstant.FakeAMTHardwareAsset)//Fake AMT
            {
                // This type is queried here although the Enumerate methods do not list it. Its
                // keys are the PT_ constants. QueryDataField has no branch for it.
                ProviderStatus status = ProviderStatus.PROVIDER_INVALID_SCOPE;
                FakeAMTHWAsset info;

                try
                {
                    status = sh.GetFakeAMTHWAssetInfo(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                         ISBNHULogLevel.ERROR,
                         "WMI QueryProvider",
                         "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);


                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_UUID, info.UUID);
                inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Manufacture, info.SystemManufacture);
                inventoryValue.Add(DataFieldConstant.PT_COMPUTER_SYSTEM_Product, info.SystemProduct);
                inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_Manufacture, info.ProcessorManufacturer);
                inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_Version, info.ProcessorVersion);
                inventoryValue.Add(DataFieldConstant.PT_PROCESSOR_ID, info.ProcessorID);
                inventoryValue.Add(DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize, info.MaxMediaSize);
                inventoryValue.Add(DataFieldConstant.PT_MEMORY_DEVICE_Size, info.MemorySize);
                inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Present, info.BatteryPresent);
                inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_Manufacturer, info.BatteryManufacturer);
                inventoryValue.Add(DataFieldConstant.PT_PORTABLE_BATTERY_DeviceName, info.BatteryDeviceName);
            }
            else if (inventoryType == InventoryTypeConstant.BasicInfo)
            {
                // Unlike HWAsset, BasicInfo is fetched without a prior GetBasicOSInfo call.
                ProviderStatus status = ProviderStatus.PROVIDER_INVALID_SCOPE;
                BasicInfo info;

                try
                {
                    status = sh.GetBasicInfo(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.OS, info.OS);
                inventoryValue.Add(DataFieldConstant.SPMinorVersion, info.SPMinorVersion);
                inventoryValue.Add(DataFieldConstant.SPMajorVersion, info.SPMajorVersion);
                inventoryValue.Add(DataFieldConstant.MACIPList, info.MACIPList);
                inventoryValue.Add(DataFieldConstant.MachineID, info.MachineID);
                inventoryValue.Add(DataFieldConstant.HostName, info.HostName);
                inventoryValue.Add(DataFieldConstant.Battery, info.Battery);
                inventoryValue.Add(DataFieldConstant.ChassisTypes, info.ChassisTypes);
            }
            else if (inventoryType == InventoryTypeConstant.HWAsset)
            {
                ProviderStatus status = ProviderStatus.PROVIDER_INVALID_SCOPE;
                HWAsset info;

                try
                {
                    // GetBasicOSInfo on the same SystemHealth instance must return true before
                    // GetHWAssetInfo runs. A false result fails the query without logging.
                    // SecurityCenter and MSBackup keep the same order.
                    if (!sh.GetBasicOSInfo())
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                    status = sh.GetHWAssetInfo(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);
                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.ProcessorManufacturer, info.ProcessorManufacturer);
                inventoryValue.Add(DataFieldConstant.ProcessorName, info.ProcessorName);
                inventoryValue.Add(DataFieldConstant.SystemName, info.SystemName);
                inventoryValue.Add(DataFieldConstant.SystemVendor, info.SystemVendor);
            }
            else if (inventoryType == InventoryTypeConstant.HDUsage)
            {
                // HDUsage needs no GetBasicOSInfo step, and its three fields are copied as
                // returned.
                ProviderStatus status;
                HDUtilization info;

                try
                {
                    status = sh.GetDiskUtilization(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.PercentFreeSpace, info.PercentFreeSpace);
                inventoryValue.Add(DataFieldConstant.FreeMegabytes, info.FreeMegabytes);
                inventoryValue.Add(DataFieldConstant.Details, info.Details);
            }
            else if (inventoryType == InventoryTypeConstant.SecurityCenter)
            {
                ProviderStatus status;
                SecurityCenter info;

                try
                {
                    // Same two-step order as HWAsset: GetBasicOSInfo first, then the
                    // security-center query.
                    if (!sh.GetBasicOSInfo())
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                    status = sh.GetSecurityCenterAsset(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.Firewall, info.Firewall);
                inventoryValue.Add(DataFieldConstant.AntiVirus, info.AntiVirus);
                inventoryValue.Add(DataFieldConstant.AntiSpyware, info.AntiSpyware);
                inventoryValue.Add(DataFieldConstant.AutomaticUpdating, info.AutomaticUpdating);
                inventoryValue.Add(DataFieldConstant.SecurityCenterinDomainDisabled, info.SecurityCenterinDomainDisabled);
            }
            else if (inventoryType == InventoryTypeConstant.MicrosoftVolumeEncryption)
            {
                ProviderStatus status;
                MicrosoftVolumeEncryption info;

                try
                {
                    // Volume encryption needs no prior OS step, and only HDEncryption is copied
                    // into the table.
                    status = sh.GetBitlockerAsset(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                inventoryValue.Add(DataFieldConstant.HDEncryption, info.HDEncryption);
            }
            else if (inventoryType == InventoryTypeConstant.MSBackup)
            {
                // IsSupport accepts MSBackup for any context, so this check is what keeps remote
                // contexts from the backup query. They get QUERY_PROVIDER_NOT_AVAILABLE rather
                // than QUERY_CMD_FAIL.
                Object local = context.GetProperty(QueryContextContant.Local);

                if (local != null && String.Compare(local.ToString(), "true", true) == 0)
                {
                    ProviderStatus status;

                    SystemBackupInfo info;

                    try
                    {
                        if (!sh.GetBasicOSInfo())
                            return InventoryQueryResult.QUERY_CMD_FAIL;

                        status = sh.GetSystemBackupInfo(out info);
                        if (status != ProviderStatus.PROVIDER_SUCCESS)
                            return InventoryQueryResult.QUERY_CMD_FAIL;
                    }
                    catch (Exception ex)
                    {
                        ISBNHULogger.GetLogger().Log(
                            ISBNHULogLevel.ERROR,
                            "WMI QueryProvider",
                            "QueryInventoryType {0} failed : {1}", inventoryType, ex.Message);

                        return InventoryQueryResult.QUERY_CMD_FAIL;
                    }

                    // The backup result is stored as the single string produced by
                    // SystemBackupInfo.Serialize, so the table holds one entry for it rather than
                    // separate fields.
                    inventoryValue.Add(DataFieldConstant.MSBackup, SystemBackupInfo.Serialize(info));
                }
                else
                {
                    return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
                }
            }
            else
            {
                // Unrecognised type names return QUERY_PROVIDER_NOT_AVAILABLE with the empty
                // table.
                return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
            }

            return InventoryQueryResult.QUERY_CMD_SUCCESS;
        }

        public override InventoryQueryResult QueryDataField(InventoryQueryContext context, string inventoryType, string dataField, ref string dataValue)
        {
            // Unlike QueryInventoryType, this builds SystemHealth from the HostName text alone,
            // using an empty string when the property is missing. dataValue is assigned only on
            // success, so on any failure it keeps whatever the caller passed in.
            Object tmpValue = context.GetProperty(QueryContextContant.HostName);
            String hostname = "";

            if (tmpValue != null)
            {
                hostname = tmpValue.ToString();
            }

            SystemHealth sh = new SystemHealth(hostname);
            // Each branch runs the full query for its type and then picks one field, so reading
            // several fields costs one query per field. An unknown field name returns
            // QUERY_INVENTORY_TYPE_NOT_AVAILABLE even though the query itself succeeded.
            if (inventoryType == InventoryTypeConstant.SWAsset)
            {
                ProviderStatus status;
                SWAsset info;

                try
                {
                    status = sh.GetSWAssetInfo(out info);

                    if (status != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                if (dataField == DataFieldConstant.OS_Manufacturer)
                {
                    dataValue = info.OS_Manufacturer;
                }
                else if (dataField == DataFieldConstant.OS_Caption)
                {
                    dataValue = info.OS_Caption;
                }
                else if (dataField == DataFieldConstant.OS_Name)
                {
                    dataValue = info.OS_Name;
                }
                else if (dataField == DataFieldConstant.OS_ServicePackMajorVersion)
                {
                    // Service pack numbers go through ToString, so a major version of 3 comes back
                    // as "3". The other SWAsset fields are assigned directly.
                    dataValue = info.OS_ServicePackMajorVersion.ToString();
                }
                else if (dataField == DataFieldConstant.OS_ServicePackMinorVersion)
                {
                    dataValue = info.OS_ServicePackMinorVersion.ToString();
                }
                else
                {
                    return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                }
            }
            else if (inventoryType == InventoryTypeConstant.HWAsset)
            {
                HWAsset info;

                try
                {
                    // Same GetBasicOSInfo-first order as the HWAsset branch of QueryInventoryType.
                    if (!sh.GetBasicOSInfo())
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                    if (sh.GetHWAssetInfo(out info) != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.ERROR,
                        "WMI QueryProvider",
                        "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                if (dataField == DataFieldConstant.ProcessorManufacturer)
                {
                    dataValue = info.ProcessorManufacturer;
                }
                else if (dataField == DataFieldConstant.ProcessorName)
                {
                    dataValue = info.ProcessorName;
                }
                else if (dataField == DataFieldConstant.SystemName) // Computer Model			
                {
                    dataValue = info.SystemName;
                }
                else if (dataField == DataFieldConstant.SystemVendor)	//manufacturer		
                {
                    dataValue = info.SystemVendor;
                }
                else
                {
                    return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                }
            }
            else if (inventoryType == InventoryTypeConstant.HDUsage)
            {
                HDUtilization info;

                try
                {
                    if (sh.GetDiskUtilization(out info) != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                      ISBNHULogLevel.ERROR,
                      "WMI QueryProvider",
                      "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                // The HDUsage fields are assigned straight to the string result, with no
                // conversion step.
                if (dataField == DataFieldConstant.PercentFreeSpace)
                {
                    dataValue = info.PercentFreeSpace;
                }
                else if (dataField == DataFieldConstant.Details)
                {
                    dataValue = info.Details;
                }
                else if (dataField == DataFieldConstant.FreeMegabytes)
                {
                    dataValue = info.FreeMegabytes;
                }
                else
                {
                    return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                }
            }
            else if (inventoryType == InventoryTypeConstant.SecurityCenter)
            {
                SecurityCenter info;

                try
                {
                    if (!sh.GetBasicOSInfo())
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                    if (sh.GetSecurityCenterAsset(out info) != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;

                    // Field selection here sits inside the try, so an exception while reading a
                    // field is logged and returned as QUERY_CMD_FAIL, like a query failure.
                    if (dataField == DataFieldConstant.Firewall)
                    {
                        dataValue = info.Firewall;
                    }
                    else if (dataField == DataFieldConstant.AntiSpyware)
                    {
                        dataValue = info.AntiSpyware;
                    }
                    else if (dataField == DataFieldConstant.AntiVirus)
                    {
                        dataValue = info.AntiVirus;
                    }
                    else if (dataField == DataFieldConstant.AutomaticUpdating)
                    {
                        dataValue = info.AutomaticUpdating;
                    }
                    else if (dataField == DataFieldConstant.SecurityCenterinDomainDisabled)
                    {
                        dataValue = info.SecurityCenterinDomainDisabled;
                    }
                    else
                    {
                        return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                    }
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                     ISBNHULogLevel.ERROR,
                     "WMI QueryProvider",
                     "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }
            }
            else if (inventoryType == InventoryTypeConstant.MicrosoftVolumeEncryption)
            {
                MicrosoftVolumeEncryption info;

                try
                {
                    if (sh.GetBitlockerAsset(out info) != ProviderStatus.PROVIDER_SUCCESS)
                        return InventoryQueryResult.QUERY_CMD_FAIL;
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(
                         ISBNHULogLevel.ERROR,
                         "WMI QueryProvider",
                         "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                    return InventoryQueryResult.QUERY_CMD_FAIL;
                }

                if (dataField == DataFieldConstant.HDEncryption)
                {
                    dataValue = info.HDEncryption;
                }
                else
                {
                    return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                }
            }
            else if (inventoryType == InventoryTypeConstant.MSBackup)
            {
                Object local = context.GetProperty(QueryContextContant.Local);

                // A remote context gets QUERY_PROVIDER_NOT_AVAILABLE, the same answer as for an
                // unrecognised type.
                if (local != null && String.Compare(local.ToString(), "true", true) == 0)
                {
                    SystemBackupInfo info;

                    try
                    {
                        if (!sh.GetBasicOSInfo())
                            return InventoryQueryResult.QUERY_CMD_FAIL;

                        if (sh.GetSystemBackupInfo(out info) != ProviderStatus.PROVIDER_SUCCESS)
                            return InventoryQueryResult.QUERY_CMD_FAIL;
                    }
                    catch (Exception ex)
                    {
                        ISBNHULogger.GetLogger().Log(
                            ISBNHULogLevel.ERROR,
                            "WMI QueryProvider",
                            "QueryDataField {0} failed : {1}", inventoryType, ex.Message);

                        return InventoryQueryResult.QUERY_CMD_FAIL;
                    }

                    if (dataField == DataFieldConstant.MSBackup)
                    {
                        // Returns the same serialized string that QueryInventoryType stores under
                        // DataFieldConstant.MSBackup.
                        dataValue = SystemBackupInfo.Serialize(info);
                    }
                    else
                    {
                        return InventoryQueryResult.QUERY_INVENTORY_TYPE_NOT_AVAILABLE;
                    }
                }
                else
                {
                    return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
                }
            }
            else
            {
                // BasicInfo and FakeAMTHardwareAsset have no branch in this method, so they land
                // here with QUERY_PROVIDER_NOT_AVAILABLE, as do unrecognised types.
                return InventoryQueryResult.QUERY_PROVIDER_NOT_AVAILABLE;
            }

            return InventoryQueryResult.QUERY_CMD_SUCCESS;
        }

        #endregion
    }
}

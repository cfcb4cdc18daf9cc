/*
 * Rates each machine the inventory engine lists against per-usage compliance rules, and keeps the
 * rule settings as integers in the registry. CheckRule walks the clients, gets one level per
 * machine from GetRuleLevel (USB, power, security app, disk space) or GetBackupLevel, sorts the
 * machines into violation, warning and unsupported lists, and folds those into one overall level.
 * Per-machine levels come from inventory fields that are deserialized into compliance objects;
 * Rate turns an object into Red, Yellow or Green, with Yellow when the message filter still leaves
 * messages. Callers share the one instance GetEngine returns, and the rule getters fall back to
 * defaults when no registry value is stored.
 */
using System;
using System.Collections;
using System.Xml;
using ISBNetworkHealthUtility.DataCache;
using ISBNetworkHealthUtility.Filter;
using iSBNetworkHealthUtility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Provider.QueryProvider;
using MelsaVex.Helper.Setting;

namespace ISBNetworkHealthUtility
{
    /// <summary>
    /// HdSpaceUtilize takes its own path in GetRuleLevel and reads the HDUsage inventory type. The
    /// other three read a serialized compliance object from the VPRO inventory type.
    /// </summary>
    public enum ComplianceRuleType
    {
        UsbBlocking,
        PowerUsage,
        SecurityApp,
        HdSpaceUtilize
    }

    /// <summary>
    /// Result of checking one usage over all clients: the overall level and the machines that break
    /// the rule, need attention or do not support it.
    /// </summary>
    public class ComplanceRuleCheckResult
    {
        /// <summary>
        /// Stays ComplianceLevelUnknown when no machine was rated Red, Yellow or Green, for example
        /// with no clients or with only unsupported ones.
        /// </summary>
        public ComplianceRuleLevel level = ComplianceRuleLevel.ComplianceLevelUnknown;
        /// <summary>
        /// The lists hold the MachineBaseInfo objects from GetAllClients. A machine goes into at
        /// most one list, and Green machines go into none.
        /// </summary>
        public ArrayList violationList = new ArrayList();
        public ArrayList warningList = new ArrayList();
        public ArrayList unsupportList = new ArrayList();
    }

    /// <summary>
    /// Rates the discovered machines against the compliance rules the user set on the Settings page
    /// (kept in the registry under ComplianceRule), from the inventory the query engine returns for them.
    /// </summary>
    public class ComplianceRuleEngine
    {
        /// <summary>
        /// The registry subkey under CommonSetting that holds every value ReadRule and WriteRule
        /// touch.
        /// </summary>
        private const string RuleKey = "ComplianceRule";
        /// <summary>
        /// Used when no threshold is stored. With it, a machine with 9% free space is Red and one
        /// with 10% is Green.
        /// </summary>
        private const int DefaultPercentFreeSpace = 10;

        /// <summary>
        /// Created lazily by GetEngine; the lock makes concurrent first calls share one instance.
        /// </summary>
        private static ComplianceRuleEngine s_engine;
        private static readonly object s_lock = new object();

        public static ComplianceRuleEngine GetEngine()
        {
            lock (s_lock)
            {
                if (s_engine == null)
                {
                    s_engine = new ComplianceRuleEngine();
                }
                return s_engine;
            }
        }

        /// <summary>
        /// The machines the rules apply to: every machine the inventory engine knows.
        /// </summary>
        public ArrayList GetAllClients()
        {
            return InventoryQueryEngine.GetInventoryQueryEngine().GetAllMachines();
        }

        /// <summary>
        /// Takes the monitoring account and rescans the network with it.
        /// </summary>
        public void Refresh(string userName, string password)
        {
            // The credential is stored before the scan starts, because StartScan(true) runs the
            // first scan at once on a timer thread.
            InventoryQueryEngine.GetInventoryQueryEngine().SetCredential(userName, password);
            DiscoveryEngine.GetManager().StartScan(true);
        }

        /// <summary>
        /// Rates every client for one usage and folds the per-machine levels into the overall level
        /// of the result.
        /// </summary>
        public ComplanceRuleCheckResult CheckRule(enumUsageListID usage)
        {
            ComplanceRuleCheckResult result = new ComplanceRuleCheckResult();
            // The backup check is opt-in. While BackupCheckEnabled is off (its default is 0), an
            // empty result with level Unknown is returned and the inventory is not queried.
            if (usage == enumUsageListID.Backup)
            {
                bool bEnabled = false;
                GetIMSCheckEnabled(ref bEnabled);
                if (!bEnabled)
                {
                    return result;
                }
            }
            // Records that at least one machine got Red, Yellow or Green. It tells "all Green"
            // apart from "nothing could be rated".
            bool bRated = false;
            foreach (MachineBaseInfo client in GetAllClients())
            {
                ComplianceRuleLevel level;
                switch (usage)
                {
                    case enumUsageListID.UsbBlocking: level = GetRuleLevel(client.machineId, ComplianceRuleType.UsbBlocking); break;
                    case enumUsageListID.PowerUsage: level = GetRuleLevel(client.machineId, ComplianceRuleType.PowerUsage); break;
                    case enumUsageListID.SecurityCenter: level = GetRuleLevel(client.machineId, ComplianceRuleType.SecurityApp); break;
                    case enumUsageListID.HDSpace: level = GetRuleLevel(client.machineId, ComplianceRuleType.HdSpaceUtilize); break;
                    case enumUsageListID.Backup: level = GetBackupLevel(client.machineId); break;
                    // An unhandled usage returns the result as it stands, still empty and with
                    // level Unknown.
                    default: return result;
                }
                switch (level)
                {
                    case ComplianceRuleLevel.Red: result.violationList.Add(client); bRated = true; break;
                    case ComplianceRuleLevel.Yellow: result.warningList.Add(client); bRated = true; break;
                    case ComplianceRuleLevel.Green: bRated = true; break;
                    // Anything else, such as NotSupported or ComplianceRuleNone, counts as
                    // unsupported and does not set bRated.
                    default: result.unsupportList.Add(client); break;
                }
            }
            // One Red outranks everything else. For example, three clients rated Green, Yellow and
            // Red give ComplianceLevelBad, with one machine in violationList and one in
            // warningList.
            if (result.violationList.Count > 0)
                result.level = ComplianceRuleLevel.ComplianceLevelBad;
            else if (result.warningList.Count > 0)
                result.level = ComplianceRuleLevel.ComplianceLevelWarning;
            else if (bRated)
                result.level = ComplianceRuleLevel.ComplianceLevelGood;
            return result;
        }

        /// <summary>
        /// A failed query or any exception gives NotSupported for this machine only, so one bad
        /// machine never stops the check of the others.
        /// </summary>
        public ComplianceRuleLevel GetRuleLevel(string machineId, ComplianceRuleType type)
        {
            InventoryQueryEngine engine = InventoryQueryEngine.GetInventoryQueryEngine();
            try
            {
                if (type == ComplianceRuleType.HdSpaceUtilize)
                {
                    Hashtable values = new Hashtable();
                    // A missing PercentFreeSpace field is treated the same as a failed query.
                    if (engine.QueryInventoryType(machineId, InventoryTypeConstant.HDUsage, ref values) != InventoryQueryResult.Success
                        || values[DataFieldConstant.PercentFreeSpace] == null)
                    {
                        return ComplianceRuleLevel.NotSupported;
                    }
                    // The value goes through ToString and then Convert.ToInt32. A non-numeric
                    // value throws and ends in the catch as NotSupported.
                    return RateFreeSpace(Convert.ToInt32(values[DataFieldConstant.PercentFreeSpace].ToString()));
                }
                // Any type other than USB or power reads the SecurityAppMonitor field.
                string field = type == ComplianceRuleType.UsbBlocking ? DataFieldConstant.USBBlocking
                             : type == ComplianceRuleType.PowerUsage ? DataFieldConstant.PowerUsage
                             : DataFieldConstant.SecurityAppMonitor;
                string value = string.Empty;
                if (engine.QueryDataField(machineId, InventoryTypeConstant.VPRO, field, ref value) != InventoryQueryResult.Success)
                {
                    return ComplianceRuleLevel.NotSupported;
                }
                // An object of an unexpected type, or null, falls through every as-cast in Rate
                // and gives ComplianceRuleNone.
                return Rate(machineId, ComplianceBaseObject.Deserialize(value));
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ComplianceRuleEngine", "GetRuleLevel {0}: {1}", type, e.Message);
                return ComplianceRuleLevel.NotSupported;
            }
        }

        /// <summary>
        /// The level of one compliance object of a machine: Red when the usage is switched off,
        /// Yellow while it has messages the user has not acknowledged, Green otherwise;
        /// ComplianceRuleNone when the usage is not configured or the object is unknown.
        /// </summary>
        internal ComplianceRuleLevel Rate(string machineId, ComplianceBaseObject obj)
        {
            // The checks run in the order USB, power, security app; the first type that matches
            // decides the level.
            UsbBlockingComplianceObject usb = obj as UsbBlockingComplianceObject;
            if (usb != null)
            {
                // Configuration is checked before enablement, so a disabled object that is not
                // configured rates None, not Red.
                if (!usb.bConfigured)
                    return ComplianceRuleLevel.ComplianceRuleNone;
                if (!usb.bEnabled)
                    return ComplianceRuleLevel.Red;
                return GetUsbAlertIds(machineId, usb).Count > 0 ? ComplianceRuleLevel.Yellow : ComplianceRuleLevel.Green;
            }
            PowerComplianceObject power = obj as PowerComplianceObject;
            if (power != null)
            {
                // A missing config or a missing bhDef both mean "not configured".
                if (power.powerUsageConfig == null || power.powerUsageConfig.bhDef == null)
                    return ComplianceRuleLevel.ComplianceRuleNone;
                if (!power.powerUsageConfig.bhDef.isEnabled)
                    return ComplianceRuleLevel.Red;
                return Unacknowledged(machineId, MessageType.PowerUsage, power.GetMessageList()).Count > 0 ? ComplianceRuleLevel.Yellow : ComplianceRuleLevel.Green;
            }
            SecurityAppMonitorComplianceObject sam = obj as SecurityAppMonitorComplianceObject;
            if (sam != null)
            {
                if (sam.appMonitorConfig == null || !sam.appMonitorConfig.bIsConfigured)
                    return ComplianceRuleLevel.ComplianceRuleNone;
                if (!sam.appMonitorConfig.bIsEnabled)
                    return ComplianceRuleLevel.Red;
                return Unacknowledged(machineId, MessageType.SecurityApp, sam.GetMessageList()).Count > 0 ? ComplianceRuleLevel.Yellow : ComplianceRuleLevel.Green;
            }
            return ComplianceRuleLevel.ComplianceRuleNone;
        }

        /// <summary>
        /// Red when the free space of the machine's disks is below the threshold set on the Settings page.
        /// </summary>
        internal ComplianceRuleLevel RateFreeSpace(int nPercentFree)
        {
            // The threshold is read from the registry on every call, so a changed setting applies
            // to the next check. The comparison is strict: at exactly the threshold the machine is
            // Green.
            int nThreshold = 0;
            GetHdSpaceUtilizeRule(ref nThreshold);
            return nPercentFree < nThreshold ? ComplianceRuleLevel.Red : ComplianceRuleLevel.Green;
        }

        /// <summary>
        /// Green when the last successful backup of the machine is less than a week older than the
        /// machine's own date, Red otherwise.
        /// </summary>
        private ComplianceRuleLevel GetBackupLevel(string machineId)
        {
            // A failed query, or info that is null or unsupported, gives NotSupported. Otherwise,
            // if no success event is found, the level is Red.
            string value = string.Empty;
            if (InventoryQueryEngine.GetInventoryQueryEngine().QueryDataField(machineId, InventoryTypeConstant.MSBackup, DataFieldConstant.MSBackup, ref value) != InventoryQueryResult.Success)
            {
                return ComplianceRuleLevel.NotSupported;
            }
            MelsaVex.Helper.Backup.SystemBackupInfo info = MelsaVex.Helper.Backup.SystemBackupInfo.Deserialize(value);
            if (info == null || !info.isSupported)
            {
                return ComplianceRuleLevel.NotSupported;
            }
            foreach (object item in info.events)
            {
                ISBNHUMessageInfo msg = item as ISBNHUMessageInfo;
                // The first success event in list order decides; any later events are not looked
                // at.
                if (msg != null && msg.messageInfoID.Equals(MsBackupInfoId.Success))
                {
                    // The age is measured against the machine's curDate, not the local clock. For
                    // example, with curDate on the 10th at noon the cutoff is the 3rd at noon: a
                    // success on the 5th is Green, and one at exactly the cutoff is Red.
                    return msg.datetime > info.curDate.AddDays(-7) ? ComplianceRuleLevel.Green : ComplianceRuleLevel.Red;
                }
            }
            return ComplianceRuleLevel.Red;
        }

        /// <summary>
        /// The messages that System Details shows: the filter drops the acknowledged and the out of date ones.
        /// </summary>
        private static ArrayList Unacknowledged(string machineId, MessageType type, ArrayList messages)
        {
            // The context carries the message type and the machine id. CheckMessage returns what
            // is left after the filter.
            FilterContext context = new FilterContext();
            context.AddProperty(FilterContext.MessageType, type);
            context.AddProperty(FilterContext.MachineID, machineId);
            return ITDFilterManager.GetManager().CheckMessage(context, messages);
        }

        /// <summary>
        /// The power or software health messages of a machine that are still shown.
        /// </summary>
        internal ArrayList GetMessages(string machineId, MessageType type)
        {
            string value = string.Empty;
            // Any type other than PowerUsage reads the SecurityAppMonitor field.
            string field = type == MessageType.PowerUsage ? DataFieldConstant.PowerUsage : DataFieldConstant.SecurityAppMonitor;
            if (InventoryQueryEngine.GetInventoryQueryEngine().QueryDataField(machineId, InventoryTypeConstant.VPRO, field, ref value) != InventoryQueryResult.Success)
            {
                return new ArrayList();
            }
            ComplianceBaseObject obj = ComplianceBaseObject.Deserialize(value);
            // An object of any other type, for example USB, gives an empty list.
            if (obj is PowerComplianceObject)
                return Unacknowledged(machineId, type, ((PowerComplianceObject)obj).GetMessageList());
            if (obj is SecurityAppMonitorComplianceObject)
                return Unacknowledged(machineId, type, ((SecurityAppMonitorComplianceObject)obj).GetMessageList());
            return new ArrayList();
        }

        /// <summary>
        /// Queries the USB field itself. A failed query or a non-USB object gives an empty list.
        /// </summary>
        internal ArrayList GetUsbAlertIds(string machineId)
        {
            string value = string.Empty;
            if (InventoryQueryEngine.GetInventoryQueryEngine().QueryDataField(machineId, InventoryTypeConstant.VPRO, DataFieldConstant.USBBlocking, ref value) != InventoryQueryResult.Success)
            {
                return new ArrayList();
            }
            UsbBlockingComplianceObject usb = ComplianceBaseObject.Deserialize(value) as UsbBlockingComplianceObject;
            return usb == null ? new ArrayList() : GetUsbAlertIds(machineId, usb);
        }

        /// <summary>
        /// The UIDs of the USB alerts (&lt;Alert UID Time Type&gt; in warningMessageList) that are
        /// neither acknowledged nor out of date.
        /// </summary>
        private static ArrayList GetUsbAlertIds(string machineId, UsbBlockingComplianceObject usb)
        {
            ArrayList ids = new ArrayList();
            // An empty or null list returns early without parsing.
            if (string.IsNullOrEmpty(usb.warningMessageList))
            {
                return ids;
            }
            InventoryQueryEngine engine = InventoryQueryEngine.GetInventoryQueryEngine();
            XmlDocument doc = new XmlDocument();
            // Malformed XML makes LoadXml throw; under GetRuleLevel that becomes NotSupported.
            doc.LoadXml(usb.warningMessageList);
            // GetElementsByTagName finds Alert elements at any depth.
            foreach (XmlElement alert in doc.GetElementsByTagName("Alert"))
            {
                ulong uid;
                DateTime time;
                // Short-circuit order: the engine is asked about acknowledgement and age only for
                // alerts whose UID and time both parse. Alerts that fail to parse are skipped.
                if (ulong.TryParse(alert.GetAttribute(Constants.USB_ALERT_ATRRIBUTE_UID), out uid)
                    && DateTime.TryParse(alert.GetAttribute(Constants.USB_ALERT_ATRRIBUTE_TIME), out time)
                    && !engine.IsMessageAcknowledged(machineId, MessageType.USB, uid) && !engine.IsMessageOutofDate(time))
                {
                    ids.Add(uid);
                }
            }
            return ids;
        }

        public void GetIMSCheckEnabled(ref bool bEnabled)
        {
            // An unset value means off.
            bEnabled = ReadRule(ComplianceRuleSubkey.BackupCheckEnabled, 0) != 0;
        }

        public void SetIMSCheckEnabled(bool bEnabled)
        {
            WriteRule(ComplianceRuleSubkey.BackupCheckEnabled, bEnabled ? 1 : 0);
        }

        public void GetSecurityRule(ref bool bAutoUpdates, ref bool bFirewall, ref bool bAntiVirus, ref bool bAntiSpyware)
        {
            // An unset security rule means on (1).
            bAutoUpdates = ReadRule(ComplianceRuleSubkey.AutoUpdate, 1) != 0;
            bFirewall = ReadRule(ComplianceRuleSubkey.Firewall, 1) != 0;
            bAntiVirus = ReadRule(ComplianceRuleSubkey.AntiVirus, 1) != 0;
            bAntiSpyware = ReadRule(ComplianceRuleSubkey.AntiSpyware, 1) != 0;
        }

        public void SetSecurityRule(bool bAutoUpdates, bool bFirewall, bool bAntiVirus, bool bAntiSpyware)
        {
            WriteRule(ComplianceRuleSubkey.AutoUpdate, bAutoUpdates ? 1 : 0);
            WriteRule(ComplianceRuleSubkey.Firewall, bFirewall ? 1 : 0);
            WriteRule(ComplianceRuleSubkey.AntiVirus, bAntiVirus ? 1 : 0);
            WriteRule(ComplianceRuleSubkey.AntiSpyware, bAntiSpyware ? 1 : 0);
        }

        public void GetHdSpaceUtilizeRule(ref int nPercentFree)
        {
            nPercentFree = ReadRule(ComplianceRuleSubkey.PercentFreeSpace, DefaultPercentFreeSpace);
        }

        public void SetHdSpaceUtilizeRule(int nPercentFree)
        {
            WriteRule(ComplianceRuleSubkey.PercentFreeSpace, nPercentFree);
        }

        private static int ReadRule(string name, int nDefault)
        {
            object value = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, RuleKey, name);
            // Any stored value, even 0, overrides the default.
            return value == null ? nDefault : Convert.ToInt32(value);
        }

        private static void WriteRule(string name, int value)
        {
            // Booleans are stored as 1 or 0.
            RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, RuleKey, name, value);
        }
    }
}

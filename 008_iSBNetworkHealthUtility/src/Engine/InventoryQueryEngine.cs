/*
 * Keeps one shared engine per process that holds the discovered machines, the acknowledged
 * messages, the query plug-ins it has created and the open AMT sessions, all in hashtables guarded
 * by one static lock. Both inventory queries go through FindProvider, which tries the plug-in
 * kinds in a fixed order and builds a per-kind context with the machine's address, the monitoring
 * account and, for AMT or remote WMI, a session or a management scope. Changes to machines, names
 * and acknowledgements raise the client update callback with the machine id. The scan level and
 * the local service state are reported only when they change between calls. Setting a new account
 * drops the cached AMT sessions, and disposing resets the singleton so the next
 * GetInventoryQueryEngine call starts empty.
 */
using System;
using System.Collections;
using System.Management;
using System.ServiceProcess;
using AmtProvHelper;
using BelteTix.QueryProvider;
using ISBNetworkHealthUtility.DataCache;
using ManageabilityStack;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using MelsaVex.Provider.Management;
using MelsaVex.Provider.QueryProvider;

namespace ISBNetworkHealthUtility
{
    /// <summary>
    /// Keeps the base information of the discovered machines and answers inventory queries for them
    /// through the query plug-ins (ISBNHUProviderFactory.CreateQueryProvider). It also keeps which
    /// messages the user acknowledged and tells the console and the tray about changes.
    /// </summary>
    public class InventoryQueryEngine
    {
        public enum InventoryEngineWorkingMode
        {
            ISVAnalysis
        }

        /// <summary>
        /// RemoveEndpointDataInfo also raises this after the machine has been removed, so a handler
        /// can find that GetBaseMachineInfo returns null for MachineID.
        /// </summary>
        public class ClientUpdateEventArgs : EventArgs
        {
            public string MachineID;
        }

        public class ComplianceRuleLevelChangeArgs : EventArgs
        {
            public ComplianceRuleLevel Level;
        }

        /// <summary>
        /// The bool results of these handlers are not read by RaiseClientUpdate or SetOverallLevel.
        /// </summary>
        public delegate bool ClientUpdateEventHandler(object sender, ClientUpdateEventArgs e);
        public delegate bool ComplianceRuleLevelChangeHandler(object sender, ComplianceRuleLevelChangeArgs e);
        /// <summary>
        /// Receives the string built by ISBNHUEventInfo.ToEventString in CheckServiceState.
        /// </summary>
        public delegate void ServiceStateChangeHandler(string eventInfo);

        /// <summary>Messages older than this many days are no longer shown.</summary>
        private const int MessageLifeDays = 30;
        /// <summary>
        /// Port passed to ConnectToAmt for every AMT session, local or remote.
        /// </summary>
        private const int AmtPort = 16992;

        private static InventoryQueryEngine s_engine;
        /// <summary>
        /// Guards singleton creation as well as every instance table and handler list below.
        /// </summary>
        private static readonly object s_lock = new object();
        private static string s_watchingMachine = string.Empty;

        /// <summary>
        /// Machine id to MachineBaseInfo.
        /// </summary>
        private readonly Hashtable m_machines = new Hashtable();
        /// <summary>
        /// Key from AckKey to the time of acknowledgement; only the presence of a key is checked.
        /// </summary>
        private readonly Hashtable m_acknowledged = new Hashtable();
        /// <summary>
        /// Plug-in kind to the instance made by the factory; a null result is cached as well, so
        /// the factory is not asked again until the engine is disposed.
        /// </summary>
        private readonly Hashtable m_providers = new Hashtable();
        /// <summary>
        /// Machine id to the AmtSystem session opened for it.
        /// </summary>
        private readonly Hashtable m_amtSystems = new Hashtable();
        private ClientUpdateEventHandler m_clientUpdate;
        private ComplianceRuleLevelChangeHandler m_levelChange;
        private ServiceStateChangeHandler m_serviceStateChange;
        /// <summary>
        /// Starting at Discovery means a first SetOverallLevel(Discovery) raises nothing.
        /// </summary>
        private ComplianceRuleLevel m_lastLevel = ComplianceRuleLevel.Discovery;
        /// <summary>
        /// Starting false means a service found stopped on the first check raises nothing; only a
        /// running-to-stopped change between two checks does.
        /// </summary>
        private bool m_bServiceRunning;
        private string m_userName = string.Empty;
        private string m_password = string.Empty;

        public InventoryEngineWorkingMode WorkingMode { get; set; }

        /// <summary>
        /// After DisposeInventoryQueryEngine sets s_engine to null, the next call builds a new
        /// engine with empty tables and no handlers.
        /// </summary>
        public static InventoryQueryEngine GetInventoryQueryEngine()
        {
            lock (s_lock)
            {
                if (s_engine == null)
                {
                    s_engine = new InventoryQueryEngine();
                }
                return s_engine;
            }
        }

        /// <summary>
        /// The AMT feature set (platform SKU) of this machine, as PlatformSKU reads it.
        /// </summary>
        public static int GetLocalAmtFeatureSet()
        {
            return ISBNHUUtility.GetPlatformCapability();
        }

        /// <summary>
        /// The machine whose details are on screen (System Details tells the engine).
        /// </summary>
        public static void SetWatchingMachine(string machineId)
        {
            // Null is stored as an empty string.
            s_watchingMachine = machineId ?? string.Empty;
        }

        /// <summary>
        /// Handlers are combined under the lock; the raise methods copy the field before invoking,
        /// so a concurrent unregister cannot make it null mid-call.
        /// </summary>
        public void RegisterClientUpdateEvent(ClientUpdateEventHandler handler) { lock (s_lock) { m_clientUpdate += handler; } }
        public void UnRegisterClientUpdateEvent(ClientUpdateEventHandler handler) { lock (s_lock) { m_clientUpdate -= handler; } }
        public void RegisterComplianceRuleLevelChangeEvent(ComplianceRuleLevelChangeHandler handler) { lock (s_lock) { m_levelChange += handler; } }
        public void UnRegisterComplianceRuleLevelChangeEvent(ComplianceRuleLevelChangeHandler handler) { lock (s_lock) { m_levelChange -= handler; } }
        public void RegisterServiceStateChangeEvent(ServiceStateChangeHandler handler) { lock (s_lock) { m_serviceStateChange += handler; } }
        public void UnRegisterServiceStateChangeEvent(ServiceStateChangeHandler handler) { lock (s_lock) { m_serviceStateChange -= handler; } }

        /// <summary>
        /// The account used to reach the monitored machines (set by ComplianceRuleEngine.Refresh).
        /// </summary>
        internal void SetCredential(string userName, string password)
        {
            // Sessions opened with the old account are disconnected and dropped; the next AMT
            // query reconnects with the new values through GetAmtSystem. Null user or password
            // becomes an empty string.
            lock (s_lock)
            {
                m_userName = userName ?? string.Empty;
                m_password = password ?? string.Empty;
                foreach (AmtSystem system in m_amtSystems.Values)
                {
                    AmtGeneralHelper.DisconnectAmt(system);
                }
                m_amtSystems.Clear();
            }
        }

        public MachineBaseInfo GetBaseMachineInfo(string machineId)
        {
            lock (s_lock)
            {
                // The null check matters because the Hashtable indexer throws on a null key; an
                // unknown id yields null.
                return machineId == null ? null : m_machines[machineId] as MachineBaseInfo;
            }
        }

        internal ArrayList GetAllMachines()
        {
            lock (s_lock)
            {
                // Returns a copy so callers can iterate without holding the lock while other
                // threads add or remove machines.
                return new ArrayList(m_machines.Values);
            }
        }

        /// <summary>
        /// Adds or replaces a machine found by discovery; a friendly name the user gave is kept.
        /// </summary>
        internal void UpdateMachine(MachineBaseInfo info)
        {
            lock (s_lock)
            {
                MachineBaseInfo old = m_machines[info.machineId] as MachineBaseInfo;
                // A non-empty stored name wins even over a name in the new info; e.g. stored name
                // "Lab PC" and new info without one leaves "Lab PC" on the new object.
                if (old != null && !string.IsNullOrEmpty(old.friendlyName))
                {
                    info.friendlyName = old.friendlyName;
                }
                m_machines[info.machineId] = info;
            }
            // Raised after the lock is released so handlers do not block other engine calls.
            RaiseClientUpdate(info.machineId);
        }

        public void SetFriendlyName(string machineId, string friendlyName)
        {
            MachineBaseInfo info = GetBaseMachineInfo(machineId);
            // An unknown id changes nothing and raises no event.
            if (info != null)
            {
                info.friendlyName = friendlyName;
                RaiseClientUpdate(machineId);
            }
        }

        public void RemoveEndpointDataInfo(string machineId)
        {
            lock (s_lock)
            {
                // Acknowledgements of the machine stay in m_acknowledged; only the machine, its
                // AMT session and the discovery record are dropped.
                m_machines.Remove(machineId);
                AmtSystem system = m_amtSystems[machineId] as AmtSystem;
                m_amtSystems.Remove(machineId);
                AmtGeneralHelper.DisconnectAmt(system);
            }
            DiscoveryEngine.GetManager().Forget(machineId);
            RaiseClientUpdate(machineId);
        }

        /// <summary>
        /// Returns NotSupportInventory when the machine is unknown or no plug-in both serves the
        /// type and is available; otherwise the plug-in's own result, with inventoryValue filled by
        /// the plug-in.
        /// </summary>
        public InventoryQueryResult QueryInventoryType(string machineId, string inventoryType, ref Hashtable inventoryValue)
        {
            InventoryQueryContext context;
            IInventoryQueryProvider provider = FindProvider(machineId, inventoryType, out context);
            if (provider == null)
            {
                return InventoryQueryResult.NotSupportInventory;
            }
            return provider.QueryInventoryType(context, inventoryType, ref inventoryValue);
        }

        /// <summary>
        /// Same lookup as QueryInventoryType, but the plug-in fills a single field value.
        /// </summary>
        public InventoryQueryResult QueryDataField(string machineId, string inventoryType, string dataField, ref string dataValue)
        {
            InventoryQueryContext context;
            IInventoryQueryProvider provider = FindProvider(machineId, inventoryType, out context);
            if (provider == null)
            {
                return InventoryQueryResult.NotSupportInventory;
            }
            return provider.QueryDataField(context, inventoryType, dataField, ref dataValue);
        }

        /// <summary>
        /// The first query plug-in that serves the inventory type and is available for the machine.
        /// </summary>
        private IInventoryQueryProvider FindProvider(string machineId, string inventoryType, out InventoryQueryContext context)
        {
            // Context stays null when no provider is returned.
            context = null;
            MachineBaseInfo info = GetBaseMachineInfo(machineId);
            if (info == null)
            {
                return null;
            }
            // The first kind that supports the type and reports itself available wins; e.g. if
            // VPro supports it but is unavailable and AMT does not support it, WMI is tried. A new
            // context is built per candidate because AMT and WMI add different extras, so an AMT
            // session may be opened even when AMT then reports unavailable.
            foreach (ISBNHUQueryProviderType type in new ISBNHUQueryProviderType[] { ISBNHUQueryProviderType.VPro, ISBNHUQueryProviderType.AMT, ISBNHUQueryProviderType.WMI })
            {
                IInventoryQueryProvider provider = GetQueryProvider(type);
                if (provider == null || !provider.IsSupport(inventoryType))
                {
                    continue;
                }
                context = CreateContext(info, type);
                if (provider.IsProviderAvailable(context))
                {
                    return provider;
                }
            }
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "InventoryQueryEngine", "No query provider for {0} on {1}", inventoryType, machineId);
            return null;
        }

        private IInventoryQueryProvider GetQueryProvider(ISBNHUQueryProviderType type)
        {
            lock (s_lock)
            {
                // ContainsKey rather than a null test is what keeps a null factory result cached.
                if (!m_providers.ContainsKey(type))
                {
                    m_providers[type] = ISBNHUProviderFactory.CreateQueryProvider(type);
                }
                return m_providers[type] as IInventoryQueryProvider;
            }
        }

        private InventoryQueryContext CreateContext(MachineBaseInfo info, ISBNHUQueryProviderType type)
        {
            // Local decides whether AMT connects locally and whether WMI gets a remote registry
            // scope; a local WMI context carries no scope.
            bool bLocal = IsLocalMachine(info);
            InventoryQueryContext context = new InventoryQueryContext();
            context.AddProperty(QueryContextContant.IP, info.ipAddress);
            context.AddProperty(QueryContextContant.HostName, info.hostName);
            context.AddProperty(QueryContextContant.Local, bLocal);
            context.AddProperty(QueryContextContant.ClientVersion, iSBNetworkHealthUtility.AuthorizationTest.ITDVersion);
            context.AddProperty(QueryContextContant.UserName, m_userName);
            context.AddProperty(QueryContextContant.Password, m_password);
            if (type == ISBNHUQueryProviderType.AMT)
            {
                context.AddProperty(QueryContextContant.AMTSystem, GetAmtSystem(info, bLocal));
            }
            else if (type == ISBNHUQueryProviderType.WMI && !bLocal)
            {
                // The WMI plug-in reads the remote registry through this scope, with the monitoring account.
                ConnectionOptions options = new ConnectionOptions();
                options.Username = m_userName;
                options.Password = m_password;
                // Path is \\host\root\default built from the host name, connected with the
                // monitoring account.
                context.AddProperty(QueryContextContant.RegistryConnection, new ManagementScope("\\\\" + info.hostName + "\\root\\default", options));
            }
            return context;
        }

        internal static bool IsLocalMachine(MachineBaseInfo info)
        {
            // A machine counts as local when either its id matches this machine's UUID or its IP
            // is one of this machine's addresses.
            return ISBNHUUtility.IsLocalUUID(info.machineId) || ISBNHUUtility.IsLocalIP(info.ipAddress);
        }

        /// <summary>
        /// A connected AMT session to the machine (through LMS for this machine), opened with the
        /// monitoring account and kept for later queries.
        /// </summary>
        private AmtSystem GetAmtSystem(MachineBaseInfo info, bool bLocal)
        {
            AmtSystem system;
            string user, password;
            lock (s_lock)
            {
                // A cached session is reused only while its state is Connected; any other state is
                // removed and replaced.
                system = m_amtSystems[info.machineId] as AmtSystem;
                if (system != null && system.State == AmtSystemObjState.Connected)
                {
                    return system;
                }
                m_amtSystems.Remove(info.machineId);
                user = m_userName;
                password = m_password;
            }
            // Connecting takes seconds, so it runs outside the lock.
            AmtGeneralHelper.DisconnectAmt(system);
            string address = string.IsNullOrEmpty(info.amtIPAddress) ? info.ipAddress : info.amtIPAddress;
            system = AmtGeneralHelper.ConnectToAmt(bLocal, address, AmtPort, user, password);
            // A failed connect (null) is not cached, so the next AMT query tries again; the null
            // still goes into the context.
            if (system != null)
            {
                lock (s_lock)
                {
                    m_amtSystems[info.machineId] = system;
                }
            }
            return system;
        }

        public bool IsMessageAcknowledged(string machineId, MessageType type, ulong messageId)
        {
            lock (s_lock)
            {
                // Matches on machine, message type and message id together; the same id under
                // another type is a separate message.
                return m_acknowledged.ContainsKey(AckKey(machineId, type, messageId));
            }
        }

        public bool IsMessageOutofDate(DateTime time)
        {
            // Compared with local time and strictly older: a message exactly 30 days old is still
            // shown, one a second older is not.
            return time < DateTime.Now.AddDays(-MessageLifeDays);
        }

        public void AcknowledgeMessage(string machineId, MessageType type, ulong messageId)
        {
            lock (s_lock)
            {
                // Acknowledging twice only overwrites the stored time; each call raises one client
                // update.
                m_acknowledged[AckKey(machineId, type, messageId)] = DateTime.Now;
            }
            RaiseClientUpdate(machineId);
        }

        /// <summary>
        /// Acknowledges every message of every known machine: the USB alerts, the power and the
        /// software health messages that the machines report now.
        /// </summary>
        public void AcknowledgeAllMessages()
        {
            // One client update is raised per acknowledged message. Ids here go through
            // Convert.ToUInt64, which throws FormatException on a non-numeric id, where
            // CheckMessage uses TryParse and skips such ids.
            foreach (MachineBaseInfo info in GetAllMachines())
            {
                foreach (ISBNHUMessageInfo message in ComplianceRuleEngine.GetEngine().GetMessages(info.machineId, MessageType.PowerUsage))
                {
                    AcknowledgeMessage(info.machineId, MessageType.PowerUsage, Convert.ToUInt64(message.id));
                }
                foreach (ISBNHUMessageInfo message in ComplianceRuleEngine.GetEngine().GetMessages(info.machineId, MessageType.SecurityApp))
                {
                    AcknowledgeMessage(info.machineId, MessageType.SecurityApp, Convert.ToUInt64(message.id));
                }
                foreach (ulong uid in ComplianceRuleEngine.GetEngine().GetUsbAlertIds(info.machineId))
                {
                    AcknowledgeMessage(info.machineId, MessageType.USB, uid);
                }
            }
        }

        private static string AckKey(string machineId, MessageType type, ulong messageId)
        {
            // E.g. machine "M1", type USB and id 42 give "M1|USB|42"; the type is written by its
            // enum name.
            return machineId + "|" + type.ToString() + "|" + messageId.ToString();
        }

        internal void RaiseClientUpdate(string machineId)
        {
            // Copied to a local so an unregister between the null test and the call cannot leave a
            // null delegate.
            ClientUpdateEventHandler handler = m_clientUpdate;
            if (handler != null)
            {
                ClientUpdateEventArgs e = new ClientUpdateEventArgs();
                e.MachineID = machineId;
                handler(this, e);
            }
        }

        /// <summary>
        /// Tells the tray the overall level after a scan, when it changed.
        /// </summary>
        internal void SetOverallLevel(ComplianceRuleLevel level)
        {
            ComplianceRuleLevelChangeHandler handler = m_levelChange;
            // Only a change is reported: level A after A raises nothing, a different level B after
            // A raises once and becomes the new last level, even when no handler is registered.
            if (level == m_lastLevel)
            {
                return;
            }
            m_lastLevel = level;
            if (handler != null)
            {
                ComplianceRuleLevelChangeArgs e = new ComplianceRuleLevelChangeArgs();
                e.Level = level;
                handler(this, e);
            }
        }

        /// <summary>
        /// Tells the tray (as a service event string) when the ITD service of this machine, which
        /// answers the inventory queries, has stopped since the last check.
        /// </summary>
        internal void CheckServiceState()
        {
            bool bRunning;
            try
            {
                // A missing service or one that cannot be queried throws; the catch logs it at
                // Debug and leaves the last known state unchanged.
                using (ServiceController service = new ServiceController(ITDServiceConstants.ProcessName))
                {
                    bRunning = service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "InventoryQueryEngine", "Service state: {0}", e.Message);
                return;
            }
            // E.g. checks finding running, running, stopped raise the event only on the third; a
            // further stopped check raises nothing until the service has been seen running again.
            bool bStopped = m_bServiceRunning && !bRunning;
            m_bServiceRunning = bRunning;
            ServiceStateChangeHandler handler = m_serviceStateChange;
            if (bStopped && handler != null)
            {
                ISBNHUEventInfo info = new ISBNHUEventInfo();
                info.eventType = ISBNHUEventType.ITDServiceEvent;
                info.eventInfoID = BalloonEventFormatID.ITDServiceStopped;
                info.eventSeverity = enumEventSeverity.Warning;
                // The only parameter is "ID:" followed by the event type name.
                info.eventInfoParameters.Add("ID:" + ISBNHUEventType.ITDServiceEvent.ToString());
                handler(ISBNHUEventInfo.ToEventString(ISBNHUEventType.ITDServiceEvent, info));
            }
        }

        public void DisposeInventoryQueryEngine()
        {
            lock (s_lock)
            {
                // Handlers are cleared too, so subscribers of the disposed engine receive nothing,
                // and s_engine is reset so GetInventoryQueryEngine creates a fresh instance.
                foreach (AmtSystem system in m_amtSystems.Values)
                {
                    AmtGeneralHelper.DisconnectAmt(system);
                }
                m_amtSystems.Clear();
                m_providers.Clear();
                m_clientUpdate = null;
                m_levelChange = null;
                m_serviceStateChange = null;
                s_engine = null;
            }
        }
    }
}

/*
 * Keeps three lists of MachineBaseInfo (success, pending, failed), filled by probing TCP port
 * 16992 on each address of the configured ranges, plus an entry for this machine. InitScan expands
 * the ranges into m_addresses and lists the local machine. StartScan arms a timer that runs Scan
 * every m_nInterval seconds, and InsertBalloonEvent rescans a subset on a thread-pool thread.
 * ScanAddresses marks addresses pending and probes up to 32 at once. Each Probe moves its address
 * into success or failed, or drops it; successes are passed to the inventory engine. Lists, scope,
 * timer and handler are guarded by the static s_lock, the getters return copies, and m_nScanning
 * allows one scan at a time.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ISBNetworkHealthUtility.DataCache;
using iSBNetworkHealthUtility;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.Event;

namespace ISBNetworkHealthUtility
{
    /// <summary>
    /// Scans the subnets set on the Settings page (DiscoveryScopeSettings) for managed machines: a
    /// machine whose AMT port answers is listed as a success, one that refuses the connection as not
    /// configured (failed); addresses being probed are pending. This machine is always listed; no
    /// traffic goes to an address the setting does not give.
    /// </summary>
    public class DiscoveryEngine
    {
        /// <summary>
        /// Carries no data; handlers read the current state back through the list getters.
        /// </summary>
        public class GUIUpdateEventArgs : EventArgs
        {
        }

        /// <summary>
        /// RaiseGUIUpdate does not look at the returned bool.
        /// </summary>
        public delegate bool GUIUpdateEventHandler(object sender, GUIUpdateEventArgs e);

        private const int AmtPort = 16992;
        /// <summary>
        /// In milliseconds. Poll takes microseconds, hence the multiplication by 1000 where it is
        /// called.
        /// </summary>
        private const int ProbeTimeoutMs = 1000;
        /// <summary>
        /// The upper bound on concurrent probes within one scan.
        /// </summary>
        private const int ParallelProbes = 32;
        /// <summary>Set by NCFG machines: not installed or not configured.</summary>
        private const int ErrNotConfigured = -1;

        /// <summary>
        /// s_lock guards both the creation of the singleton and all instance state below.
        /// </summary>
        private static DiscoveryEngine s_manager;
        private static readonly object s_lock = new object();

        private readonly ArrayList m_success = new ArrayList();
        private readonly ArrayList m_pending = new ArrayList();
        private readonly ArrayList m_failed = new ArrayList();
        /// <summary>
        /// Replaced as a whole by InitScan and copied by Scan, so a scan in progress keeps its own
        /// snapshot.
        /// </summary>
        private ArrayList m_addresses = new ArrayList();
        private Timer m_timer;
        /// <summary>
        /// In seconds; every timer call multiplies it by 1000.
        /// </summary>
        private int m_nInterval = Constants.NORMAL_DISCOVERY_INTREVAL;
        /// <summary>
        /// 0 while idle and 1 while a scan runs; it is switched only through Interlocked.
        /// </summary>
        private int m_nScanning;
        private GUIUpdateEventHandler m_guiUpdate;

        public static DiscoveryEngine GetManager()
        {
            lock (s_lock)
            {
                if (s_manager == null)
                {
                    s_manager = new DiscoveryEngine();
                }
                return s_manager;
            }
        }

        public void RegisterGUIUpdateEvent(GUIUpdateEventHandler handler)
        {
            lock (s_lock) { m_guiUpdate += handler; }
        }

        /// <summary>
        /// The copies let callers iterate while probes change the lists. The MachineBaseInfo
        /// objects themselves are shared, not copied.
        /// </summary>
        public ArrayList GetSuccessList() { lock (s_lock) { return new ArrayList(m_success); } }
        public ArrayList GetPendingList() { lock (s_lock) { return new ArrayList(m_pending); } }
        public ArrayList GetFailedList() { lock (s_lock) { return new ArrayList(m_failed); } }

        /// <summary>
        /// The addresses of the monitored machines, which carry the relay (reflector) of their AMT.
        /// </summary>
        public ArrayList GetReflectorIpList()
        {
            // Built from the success list, which includes the loopback entry that RefreshLocal
            // adds.
            ArrayList list = new ArrayList();
            foreach (MachineBaseInfo info in GetSuccessList())
            {
                list.Add(info.ipAddress);
            }
            return list;
        }

        /// <summary>
        /// Reads the scan scope from the settings and lists this machine.
        /// </summary>
        public void InitScan()
        {
            ArrayList addresses = new ArrayList();
            DiscoveryScopeSettings scopes = new DiscoveryScopeSettings();
            // With additional scanning off, the scope stays empty and only this machine is listed.
            if (scopes.IsAdditionalScanEnabled)
            {
                foreach (DiscoveryRange range in scopes.GetDiscoveryScopes())
                {
                    addresses.AddRange(ExpandRange(range.StartIP, range.EndIP));
                }
            }
            // Pending and failed are cleared with the swap, but success is kept, so known machines
            // stay listed until they are probed again.
            lock (s_lock)
            {
                m_addresses = addresses;
                m_failed.Clear();
                m_pending.Clear();
            }
            // Called after the lock is released, because AddSuccess takes it again and updates the
            // inventory.
            RefreshLocal();
        }

        /// <summary>
        /// All addresses from start to end (IPv4), both included.
        /// </summary>
        internal static ArrayList ExpandRange(string startIP, string endIP)
        {
            ArrayList list = new ArrayList();
            uint start = ToUInt(IPAddress.Parse(startIP));
            uint end = ToUInt(IPAddress.Parse(endIP));
            for (uint ip = start; ip <= end && ip >= start; ip++)
            {
                // Most significant byte first, which reverses ToUInt.
                list.Add(new IPAddress(new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip }).ToString());
            }
            return list;
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            // Network-order bytes become a big-endian integer, so consecutive addresses differ by
            // exactly 1.
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        /// <summary>
        /// Starts the periodic scan; bNow runs the first one at once.
        /// </summary>
        public void StartScan(bool bNow)
        {
            lock (s_lock)
            {
                // A due time of 0 fires at once; otherwise the first run waits one full interval.
                int due = bNow ? 0 : m_nInterval * 1000;
                // The first call creates the timer, and later calls reschedule it instead of
                // creating a second one.
                if (m_timer == null)
                {
                    m_timer = new Timer(delegate { Scan(); }, null, due, m_nInterval * 1000);
                }
                else
                {
                    m_timer.Change(due, m_nInterval * 1000);
                }
            }
        }

        public void StopScan()
        {
            lock (s_lock)
            {
                if (m_timer != null)
                {
                    // Only pauses the timer, so StartScan can resume it; FinalizeScan disposes it.
                    m_timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        public void FinalizeScan()
        {
            lock (s_lock)
            {
                if (m_timer != null)
                {
                    m_timer.Dispose();
                    // Nulled so that a later StartScan creates a fresh timer.
                    m_timer = null;
                }
                m_success.Clear();
                m_pending.Clear();
                m_failed.Clear();
            }
        }

        public void SetScanInterval(int nSeconds)
        {
            lock (s_lock)
            {
                m_nInterval = nSeconds;
                if (m_timer != null)
                {
                    // The next run comes one new interval from now. With no timer, the value is
                    // only stored for StartScan.
                    m_timer.Change(m_nInterval * 1000, m_nInterval * 1000);
                }
            }
        }

        /// <summary>
        /// Lists this machine again (after a local setting changed), without network traffic.
        /// </summary>
        public void RefreshLocal()
        {
            MachineBaseInfo info = new MachineBaseInfo();
            // This machine's id is its system UUID, while probed machines use their IP as id.
            // AddSuccess replaces entries by id.
            info.machineId = ISBNHUUtility.GetLocalSystemUUID().ToString();
            info.hostName = Environment.MachineName;
            info.ipAddress = IPAddress.Loopback.ToString();
            info.os = Environment.OSVersion.VersionString;
            info.platformSKU = ISBNHUUtility.GetPlatformCapability();
            info.isOnline = true;
            info.powerOn = true;
            info.isServiceConnected = true;
            info.amtPowerState = AMTPowerstate.S0;
            AddSuccess(info);
            RaiseGUIUpdate();
        }

        /// <summary>
        /// An event of the service named these machines: probe them again now.
        /// </summary>
        public void InsertBalloonEvent(ISBNHUEventType type, ArrayList srcIps)
        {
            // Logged before the null check, so a null list is logged as 0 machines.
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "DiscoveryEngine", "{0} from {1} machine(s)", type, srcIps == null ? 0 : srcIps.Count);
            if (srcIps == null)
            {
                return;
            }
            ArrayList addresses = new ArrayList();
            lock (s_lock)
            {
                foreach (string ip in srcIps)
                {
                    // Only addresses in the current scope are probed; others from the event are
                    // ignored.
                    if (m_addresses.Contains(ip))
                    {
                        addresses.Add(ip);
                    }
                }
            }
            // If a scan is already running, ScanAddresses returns at once and these addresses are
            // not probed.
            ThreadPool.QueueUserWorkItem(delegate { ScanAddresses(addresses); });
        }

        /// <summary>
        /// Internal: one scan of all addresses of the scope; skipped while another scan runs.
        /// </summary>
        internal void Scan()
        {
            ArrayList addresses;
            lock (s_lock)
            {
                // Copied under the lock so InitScan can replace the scope while this scan runs.
                addresses = new ArrayList(m_addresses);
            }
            ScanAddresses(addresses);
        }

        private void ScanAddresses(ArrayList addresses)
        {
            // Atomically moves 0 to 1; a concurrent call sees 1 and returns without work. The
            // finally block resets it even if a probe throws.
            if (Interlocked.CompareExchange(ref m_nScanning, 1, 0) != 0)
            {
                return;
            }
            try
            {
                ArrayList remote = new ArrayList();
                foreach (string ip in addresses)
                {
                    // This machine is listed by RefreshLocal, not probed.
                    if (!ISBNHUUtility.IsLocalIP(ip))
                    {
                        remote.Add(ip);
                    }
                }
                addresses = remote;
                lock (s_lock)
                {
                    foreach (string ip in addresses)
                    {
                        // One pending entry per address; Probe removes it by IP once that address
                        // has an outcome.
                        MachineBaseInfo pending = new MachineBaseInfo();
                        pending.ipAddress = ip;
                        m_pending.Add(pending);
                    }
                }
                RaiseGUIUpdate();
                ParallelOptions options = new ParallelOptions();
                options.MaxDegreeOfParallelism = ParallelProbes;
                // Blocks until every probe has finished. Each probe can take about a second plus
                // the time of a DNS lookup.
                Parallel.ForEach(addresses.ToArray(), options, delegate(object ip) { Probe((string)ip); });
                // Runs only after all probes, so it sees the final success list.
                UpdateOverallLevel();
                InventoryQueryEngine.GetInventoryQueryEngine().CheckServiceState();
            }
            finally
            {
                Interlocked.Exchange(ref m_nScanning, 0);
            }
        }

        /// <summary>
        /// Connects to the AMT port of the address: an answer lists a managed machine, a refusal a
        /// machine that is not configured; silence lists nothing.
        /// </summary>
        private void Probe(string ip)
        {
            SocketError result = SocketError.Success;
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                // A non-blocking connect throws WouldBlock or InProgress at once, and the outcome
                // is then read through Poll. Errors reported immediately, such as a refusal, keep
                // their own code.
                socket.Blocking = false;
                try
                {
                    socket.Connect(IPAddress.Parse(ip), AmtPort);
                }
                catch (SocketException e)
                {
                    result = e.SocketErrorCode;
                }
                if (result == SocketError.WouldBlock || result == SocketError.InProgress)
                {
                    // Stays TimedOut if neither poll reports anything within ProbeTimeoutMs.
                    result = SocketError.TimedOut;
                    // A writable socket means the connect finished. SO_ERROR then holds 0 on
                    // success or the failure code, for example ConnectionRefused.
                    if (socket.Poll(ProbeTimeoutMs * 1000, SelectMode.SelectWrite) || socket.Poll(0, SelectMode.SelectError))
                    {
                        result = (SocketError)(int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
                    }
                }
            }
            lock (s_lock)
            {
                // Clearing pending and failed first means that each address ends in at most one
                // list.
                RemoveByIp(m_pending, ip);
                RemoveByIp(m_failed, ip);
            }
            if (result == SocketError.Success)
            {
                MachineBaseInfo info = new MachineBaseInfo();
                info.ipAddress = ip;
                info.amtIPAddress = ip;
                // The IP serves as the id, so reprobing the same address replaces its entry
                // through RemoveById.
                info.machineId = ip;
                info.hostName = ResolveName(ip);
                info.isOnline = true;
                info.powerOn = true;
                info.amtPowerState = AMTPowerstate.S0;
                info.amtCapacity = AMTCapability.AMT_ENABLED;
                info.platform = EndpointPlatform.VPRO;
                AddSuccess(info);
            }
            else if (result == SocketError.ConnectionRefused)
            {
                MachineBaseInfo info = new MachineBaseInfo();
                info.ipAddress = ip;
                info.hostName = ResolveName(ip);
                // Marks the refusing machine as not installed or not configured.
                info.itdSvrErrorCode = ErrNotConfigured;
                lock (s_lock)
                {
                    // An address that answered before but now refuses leaves the success list.
                    RemoveByIp(m_success, ip);
                    m_failed.Add(info);
                }
            }
            else
            {
                // On a timeout or any other error, the address leaves success and is not added to
                // failed, so it drops out of every list.
                lock (s_lock)
                {
                    RemoveByIp(m_success, ip);
                }
            }
            RaiseGUIUpdate();
        }

        private static string ResolveName(string ip)
        {
            try
            {
                // Reverse lookup; a SocketException falls back to the IP as the name.
                return Dns.GetHostEntry(IPAddress.Parse(ip)).HostName;
            }
            catch (SocketException)
            {
                return ip;
            }
        }

        private void AddSuccess(MachineBaseInfo info)
        {
            lock (s_lock)
            {
                // Replacing by id keeps repeated probes and RefreshLocal calls from adding
                // duplicates.
                RemoveById(m_success, info.machineId);
                m_success.Add(info);
            }
            // The inventory is updated outside the lock.
            InventoryQueryEngine.GetInventoryQueryEngine().UpdateMachine(info);
        }

        private static void RemoveByIp(ArrayList list, string ip)
        {
            // Iterates backwards so RemoveAt does not skip the element that shifts down.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (((MachineBaseInfo)list[i]).ipAddress == ip)
                {
                    list.RemoveAt(i);
                }
            }
        }

        private static void RemoveById(ArrayList list, string machineId)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (((MachineBaseInfo)list[i]).machineId == machineId)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Drops a machine the user removed from the console.
        /// </summary>
        internal void Forget(string machineId)
        {
            lock (s_lock)
            {
                // Only the success list changes; the next probe of its address lists the machine
                // again.
                RemoveById(m_success, machineId);
            }
            RaiseGUIUpdate();
        }

        /// <summary>
        /// After a scan: Unreachable when the scope gave addresses and none of them answered,
        /// AllGood otherwise.
        /// </summary>
        private void UpdateOverallLevel()
        {
            bool bAnswered = false;
            lock (s_lock)
            {
                foreach (MachineBaseInfo info in m_success)
                {
                    // The local entry uses loopback, which is not in the scope, so it never counts
                    // as an answer.
                    bAnswered |= m_addresses.Contains(info.ipAddress);
                }
                // An empty scope counts as answered, so the level is AllGood.
                bAnswered |= m_addresses.Count == 0;
            }
            InventoryQueryEngine.GetInventoryQueryEngine().SetOverallLevel(bAnswered ? ComplianceRuleLevel.AllGood : ComplianceRuleLevel.Unreachable);
        }

        private void RaiseGUIUpdate()
        {
            // Copied to a local so that a handler registered concurrently cannot change it between
            // the null check and the call.
            GUIUpdateEventHandler handler = m_guiUpdate;
            if (handler != null)
            {
                handler(this, new GUIUpdateEventArgs());
            }
        }
    }
}

/*
 * Keeps one process-wide record of which discovered peer acts as reflector for a given target
 * address and port, using static state shared by the caller and two background threads. Init
 * starts network discovery and launches vProSeekProc, which polls the discovered client list every
 * 3 seconds. It drops local, loopback and link-local entries, splits the rest into same-subnet and
 * other-subnet lists under m_objLock, and clears the registration when discovery comes up empty
 * twice in a row or the registered peer disappears. StartRegisterReflector stores the target and
 * credentials and signals m_registerThreadEvent, waking RegisterReflectorProc. That thread
 * snapshots both lists, and DoRegisterReflector records the first successful candidate through
 * SetRegisteredReflector. Finalize sets Quit, wakes the register thread, joins both threads and
 * only then stops discovery.
 */
using System;
using System.Collections;
using System.Text;
using System.Threading;
using MelsaVex.Helper.Logger;
using ISBNetworkHealthUtilityClient.Client;
using AMTProvisionTool;

namespace AMTProvisionTool
{
    /// <summary>
    /// All members are static, so a single state serves the whole process; fields shared with the
    /// worker threads are read and written under m_objLock, directly or through the locked
    /// properties below.
    /// </summary>
    public class ReflectorSeekerWrapper
    {
        /// <summary>
        /// Address and port of the reflector that last registered; the port is the value the helper
        /// reports on success, and SetRegisteredReflector with registered false resets it to 17000.
        /// </summary>
        private static string m_reflectorUrl = string.Empty;
        private static int m_reflectorPort = 17001;

        /// <summary>
        /// Identifier and credentials passed to the helper on each attempt; only
        /// StartRegisterReflector sets them.
        /// </summary>
        private static string m_localUuid = string.Empty;
        private static string m_reflectorUser = string.Empty;
        private static string m_reflectorPswd = string.Empty;

        /// <summary>
        /// True while DoRegisterReflector runs; StartRegisterReflector reads it to decide whether a
        /// new request must differ from the current target to be accepted.
        /// </summary>
        private static bool m_bRegisteringReflector = false;
        /// <summary>
        /// Target address and port the reflector is registered for; DoRegisterReflector re-reads
        /// both before every candidate.
        /// </summary>
        private static string m_targedUrl = string.Empty;
        private static int m_targetPort = 16992;

        private static Thread m_seekingThread = null;
        private static Thread m_registerThread = null;

        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne in RegisterReflectorProc, and a Set made
        /// during a pass makes the next wait return at once.
        /// </summary>
        private static AutoResetEvent m_registerThreadEvent = null;
        

        private static readonly Object m_objLock = new Object();
        /// <summary>
        /// Candidates in the wired NIC subnet; m_vproLists2 holds the rest, and the seek thread
        /// replaces both lists wholesale on each successful poll.
        /// </summary>
        private static ArrayList m_vproLists = new ArrayList();
        private static ArrayList m_vproLists2 = new ArrayList();
        private static bool m_bReflectorRegistered = false;
        private static bool m_bToRegisterReflector = false;
        private static bool m_bInited = false;

        private static bool m_bQuit = false;
        /// <summary>
        /// Locked wrappers let the worker threads poll these flags while other threads change them.
        /// </summary>
        private static bool Quit
        {
            get
            {
                bool bQuit;
                lock (m_objLock)
                {
                    bQuit = m_bQuit;
                }
                return bQuit;
            }
            set
            {
                lock (m_objLock)
                {
                    m_bQuit = value;
                }
            }
        }

        private static bool ToRegisterReflector
        {
            get
            {
                bool bToRegisterReflector;
                lock (m_objLock)
                {
                    bToRegisterReflector = m_bToRegisterReflector;
                }
                return bToRegisterReflector;
            }
            set
            {
                lock (m_objLock)
                {
                    m_bToRegisterReflector = value;
                }
            }
        }

        private static bool RegisteringReflector
        {
            get
            {
                bool bRegisteringReflector;
                lock (m_objLock)
                {
                    bRegisteringReflector = m_bRegisteringReflector;
                }
                return bRegisteringReflector;
            }
            set
            {
                lock (m_objLock)
                {
                    m_bRegisteringReflector = value;
                }
            }
        }

        /// <summary>
        /// The flag, address and port are read under one lock, so the three values come from the
        /// same update.
        /// </summary>
        public static bool GetRegisteredReflector(out string url, out int port)
        {
            bool bReflectorRegistered = false;

            lock (m_objLock)
            {
                url = m_reflectorUrl;
                port = m_reflectorPort;
                bReflectorRegistered = m_bReflectorRegistered;
            }

            return bReflectorRegistered;
        }

        /// <summary>
        /// When registered is false the arguments are ignored: the address is emptied and the port
        /// set to 17000.
        /// </summary>
        public static void SetRegisteredReflector(string url, int port, bool registered)
        {
            lock (m_objLock)
            {
                m_bReflectorRegistered = registered;
                if (registered)
                {
                    m_reflectorUrl = url;
                    m_reflectorPort = port;
                }
                else
                {
                    m_reflectorUrl = string.Empty;
                    m_reflectorPort = 17000;
                }
            }
        }

        /// <summary>
        /// True if either candidate list has an entry; both loops in DoRegisterReflector stop once
        /// the seek thread has emptied both lists.
        /// </summary>
        private static bool IsPotentialReflectorsFound()
        {
            bool found;
            lock (m_objLock)
            {
                found = (m_vproLists.Count > 0 || m_vproLists2.Count > 0);
            }
            return found;
        }

        public static bool IsReflectorRegistered()
        {
            bool bReflectorRegistered;
            lock (m_objLock)
            {
                bReflectorRegistered = m_bReflectorRegistered;
            }
            return bReflectorRegistered;
        }

        /// <summary>
        /// Only clears the request flag; DoRegisterReflector sees it before its next candidate and
        /// stops, but an attempt already inside the helper runs to its end.
        /// </summary>
        public static bool StopRegisterReflector()
        {
            ToRegisterReflector = false;
            return true;
        }

        /// <summary>
        /// Returns true on every path, including when nothing is queued, so the result says nothing
        /// about registration; callers poll IsReflectorRegistered instead.
        /// </summary>
        public static bool StartRegisterReflector(
            string localUuid,
            string targetIp, int targetPort,
            string refUser, string refPswd)
        {
            // Empty targets and targets in the link-local 169.254. range are not queued.
            if (string.IsNullOrEmpty(targetIp)
              || targetIp.Contains("169.254.")
            )
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "StartRegisterReflector", "targetIp is empty!");
                return true;
            }

            lock (m_objLock)
            {
                // With no candidates yet nothing is stored, so the caller must call again after
                // discovery has found peers.
                if (m_vproLists.Count == 0 && m_vproLists2.Count == 0)
                {
                    return true;
                }


                // When idle, any request, even for the same target, is stored and signalled. While
                // a pass is running, only a different address or port replaces the target. The
                // running loop then uses the new values from its next candidate, and the still-set
                // event makes the thread run one more pass.
                if (!m_bRegisteringReflector)
                {
                    m_targedUrl = targetIp;
                    m_localUuid = localUuid;
                    m_reflectorPswd = refPswd;
                    m_reflectorUser = refUser;
                    m_targetPort = targetPort;

                    m_bToRegisterReflector = true;

                    m_registerThreadEvent.Set();
                }
                else if (!(m_targedUrl.Equals(targetIp) && m_targetPort == targetPort))
                {
                    m_targedUrl = targetIp;
                    m_localUuid = localUuid;
                    m_reflectorPswd = refPswd;
                    m_reflectorUser = refUser;
                    m_targetPort = targetPort;

                    m_bToRegisterReflector = true;

                    m_registerThreadEvent.Set();

                }
            }
            return true;
        }

        /// <summary>
        /// Not locked; once m_bInited is set, further calls do nothing until Finalize clears it.
        /// </summary>
        public static bool Init()
        {
            if (!m_bInited)
            {
                m_bQuit = false;
                m_bReflectorRegistered = false;
                m_bToRegisterReflector = false;
                m_reflectorUrl = string.Empty;
                m_targedUrl = string.Empty;
                m_vproLists.Clear();
                m_vproLists2.Clear();

                NetworkDiscover.NetDiscoveryGlobalInit();
                NetworkDiscover.InitScan();
                NetworkDiscover.StartScan(-1, true);

                m_seekingThread = new Thread(new ThreadStart(vProSeekProc));
                m_seekingThread.Start();

                m_registerThread = new Thread(new ThreadStart(RegisterReflectorProc));
                // Created after the thread object but before Start, so RegisterReflectorProc never
                // waits on a null event.
                m_registerThreadEvent = new AutoResetEvent(false);
                m_registerThread.Start();

                m_bInited = true;
            }
            return true;
        }

        /// <summary>
        /// Quit is set before the event, so the woken register thread sees it and exits; the seek
        /// thread notices it after at most one 3-second sleep.
        /// </summary>
        public static bool Finalize()
        {
            if (!m_bInited)
            {
                return true;
            }

            Quit = true;
            m_registerThreadEvent.Set();


            m_seekingThread.Join();
            m_registerThread.Join();


            // Discovery is stopped only after both joins, so no poll runs against a stopped scan.
            NetworkDiscover.StopScan();

            NetworkDiscover.FinalizeScan();

            // These resets are unlocked, because both worker threads have ended by this point.
            m_bReflectorRegistered = false;
            m_bToRegisterReflector = false;
            m_reflectorUrl = string.Empty;
            m_targedUrl = string.Empty;
            m_vproLists.Clear();
            m_vproLists2.Clear();

            m_bInited = false;
            return true;
        }

        /// <summary>
        /// Tries same-subnet candidates with RegisterReflector and stops at the first success.
        /// Other-subnet candidates are tried with RegisterReflectorWithChecker only if none
        /// succeeded. Empty input returns without logging.
        /// </summary>
        private static void DoRegisterReflector(ArrayList potentialReflectors1, ArrayList potentialReflectors2)
        {
            if (potentialReflectors1.Count == 0
              && potentialReflectors2.Count == 0
            )
            {
                return;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
              "DoRegisterReflector",
              "Now try to register reflectors...");
            ReflectorHelper rHelper = ReflectorHelper.GetHelper();

            string localUuid = string.Empty;
            string url = string.Empty;
            int port = 16992;

            string reflectorUser = string.Empty;
            string reflectorPswd = string.Empty;
            string selUrl = string.Empty;

            bool bRegistered = false;
            foreach (String reflector in potentialReflectors1)
            {
                // Before each candidate, a Quit, a StopRegisterReflector call or empty shared
                // lists end the pass.
                if (Quit || !ToRegisterReflector || !IsPotentialReflectorsFound())
                {
                    break;
                }
                lock (m_objLock)
                {
                    // The target itself is never tried as its own reflector. The continue leaves
                    // the lock as the block exits.
                    if (reflector.Equals(m_targedUrl))
                    {
                        continue;
                    }

                    localUuid = m_localUuid;
                    url = m_targedUrl;
                    port = m_targetPort;
                    reflectorUser = m_reflectorUser;
                    reflectorPswd = m_reflectorPswd;
                }
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                  "DoRegisterReflector",
                  "Try to register [reflector : {0}] for [target : {1}:{2}]",
                  reflector, url, port);

                int iRet = 0;
                // An exception is logged and counted as -1, so the loop moves on to the next
                // candidate.
                try
                {
                    iRet = rHelper.RegisterReflector(reflector, reflectorUser, reflectorPswd,
                      localUuid, "",
                      url, port.ToString(),
                      ref selUrl);
                }
                catch (Exception exp)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
                      "DoRegisterReflector",
                      "Exception : {0}",
                      exp.Message);
                    iRet = -1;
                }

                // Any result of zero or more is success; selUrl then holds the reflector port as
                // text, which is parsed and stored with the reflector address.
                if (iRet >= 0)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                      "DoRegisterReflector",
                      "Bingo!!! successfully register the reflector[{0}:{1}] for target[{2}:{3}]",
                      reflector, selUrl, url, port);

                    SetRegisteredReflector(reflector, int.Parse(selUrl), true);
                    bRegistered = true;
                    break;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                  "DoRegisterReflector",
                  "Error[{0}]!!! failed to register the reflector[{1}] for target[{2}:{3}]",
                  iRet, reflector, url, port);
            }

            // Other-subnet candidates are reached only when no same-subnet candidate succeeded.
            if (bRegistered)
            {
                return;
            }

            foreach (String reflector in potentialReflectors2)
            {
                // Same stop conditions and target skip as the first loop, so a request can also be
                // dropped between the two lists.
                if (Quit || !ToRegisterReflector || !IsPotentialReflectorsFound())
                {
                    break;
                }
                lock (m_objLock)
                {
                    if (reflector.Equals(m_targedUrl))
                    {
                        continue;
                    }

                    localUuid = m_localUuid;
                    url = m_targedUrl;
                    port = m_targetPort;
                    reflectorUser = m_reflectorUser;
                    reflectorPswd = m_reflectorPswd;
                }
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                  "DoRegisterReflector",
                  "Try to register with checker [reflector : {0}] for [target : {1}:{2}]",
                  reflector, url, port);

                int iRet = 0;
                try
                {
                    iRet = rHelper.RegisterReflectorWithChecker(reflector, reflectorUser, reflectorPswd,
                      localUuid, "",
                      url, port.ToString(),
                      ref selUrl);
                }
                catch (Exception exp)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
                      "DoRegisterReflector",
                      "RegisterReflectorWithChecker Exception : {0}",
                      exp.Message);
                    iRet = -1;
                }

                if (iRet >= 0)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                      "DoRegisterReflector",
                      "Bingo!!! successfully register the reflector[{0}:{1}] for target[{2}:{3}]",
                      reflector, selUrl, url, port);

                    SetRegisteredReflector(reflector, int.Parse(selUrl), true);
                    bRegistered = true;
                    break;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                  "DoRegisterReflector",
                  "Error[{0}]!!! failed to register the reflector[{1}] for target[{2}:{3}]",
                  iRet, reflector, url, port);
            }

        }

        /// <summary>
        /// Copies both shared lists under the lock, so DoRegisterReflector iterates private
        /// snapshots without holding m_objLock while the seek thread rewrites the originals.
        /// </summary>
        private static void RegisterReflectorProc()
        {
            ArrayList vproLists = new ArrayList();
            ArrayList vproLists2 = new ArrayList();
            while (!Quit)
            {
                // Waits with no timeout; only StartRegisterReflector or Finalize wake it, and Quit
                // is checked right after.
                if (!m_registerThreadEvent.WaitOne())
                {
                    break;

                }

                if (Quit)
                {
                    break;
                }

                if (!ToRegisterReflector)
                {
                    continue;
                }

                // With no candidates the request is dropped, not deferred; StartRegisterReflector
                // must be called again.
                if (!IsPotentialReflectorsFound())
                {
                    ToRegisterReflector = false;
                    continue;
                }

                lock (m_objLock)
                {
                    vproLists.Clear();
                    foreach (String vpro in m_vproLists)
                    {
                        vproLists.Add(vpro);
                    }
                    vproLists2.Clear();
                    foreach (String vpro in m_vproLists2)
                    {
                        vproLists2.Add(vpro);
                    }

                }

                // Set around the pass so StartRegisterReflector, when busy, accepts only a changed
                // target.
                RegisteringReflector = true;

                DoRegisterReflector(vproLists, vproLists2);

                RegisteringReflector = false;

            }
        }

        /// <summary>
        /// tryTimes gives one grace poll: the first empty result turns 1 into 0, and the second
        /// clears both lists and the registration and sets it back to 1. Any non-empty result also
        /// sets it back to 1.
        /// </summary>
        public static void vProSeekProc()
        {
            StringBuilder rawVProList = new StringBuilder(65535);
            char[] splitTag = { ' ' };
            int tryTimes = 1;
            ArrayList potentialReflectors1 = new ArrayList();
            ArrayList potentialReflectors2 = new ArrayList();

            while (!Quit)
            {
                Thread.Sleep(3000);
                if (Quit)
                {
                    break;
                }
                // A zero result is treated as no usable client list for this round and goes
                // through the grace count.
                if (0 == NetworkDiscover.GetValidVProClnts(rawVProList, rawVProList.Capacity))
                {
                    if (0 == tryTimes)
                    {
                        lock (m_objLock)
                        {
                            m_vproLists.Clear();
                            m_vproLists2.Clear();
                            m_bReflectorRegistered = false;
                            tryTimes = 1;
                        }
                    }
                    else
                    {
                        tryTimes--;
                    }
                    continue;
                }

                string vProList = rawVProList.ToString();
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "vProSeekProc", "vPros : {0}", vProList);
                string[] vPros = vProList.Split(splitTag, StringSplitOptions.RemoveEmptyEntries);


                CommonDef.AmtWiredNicSettings.Refresh();
                string mask = CommonDef.AmtWiredNicSettings.Netmask;
                // With no address on the wired NIC, the lists and registration are cleared at
                // once, without the grace poll.
                if (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.AmtIp))
                {
                    lock (m_objLock)
                    {
                        m_vproLists.Clear();
                        m_vproLists2.Clear();
                        m_bReflectorRegistered = false;
                        tryTimes = 1;
                    }
                    continue;
                }

                potentialReflectors1.Clear();
                potentialReflectors2.Clear();
                foreach (String vpro in vPros)
                {
                    // Own addresses, loopback and link-local 169.254. peers never become
                    // candidates.
                    if (CommonRoutine.IsLocalIP(vpro)
                      || CommonRoutine.IsLoopbackIp(vpro)
                      || vpro.Contains("169.254.")
                    )
                    {
                        continue;
                    }

                    // Peers that CommonRoutine.IsInSubnet accepts for the NIC address and mask go
                    // to the first list, which DoRegisterReflector tries first; all others go to
                    // the second.
                    if (CommonRoutine.IsInSubnet(vpro, mask, CommonDef.AmtWiredNicSettings.AmtIp))
                    {
                        potentialReflectors1.Add(vpro);
                    }
                    else
                    {
                        potentialReflectors2.Add(vpro);
                    }
                }

                // Every entry filtered out counts like a failed poll in the grace logic.
                if (0 == potentialReflectors1.Count
                  && 0 == potentialReflectors2.Count
                )
                {
                    if (0 == tryTimes)
                    {
                        lock (m_objLock)
                        {
                            m_vproLists.Clear();
                            m_vproLists2.Clear();
                            m_bReflectorRegistered = false;
                            tryTimes = 1;
                        }
                    }
                    else
                    {
                        tryTimes--;
                    }
                }
                else
                {
                    lock (m_objLock)
                    {
                        int i;
                        m_vproLists.Clear();
                        m_vproLists2.Clear();
                        tryTimes = 1;
                        for (i = 0; i < potentialReflectors1.Count; i++)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "vProSeekProc", "vPros in AMT Wired NIC subnet : {0}", potentialReflectors1[i]);
                            m_vproLists.Add(potentialReflectors1[i]);
                        }
                        for (i = 0; i < potentialReflectors2.Count; i++)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "vProSeekProc", "vPros NOT in AMT Wired NIC subnet : {0}", potentialReflectors2[i]);
                            m_vproLists2.Add(potentialReflectors2[i]);
                        }

                        // A registered reflector missing from both fresh lists is cleared, so
                        // IsReflectorRegistered reports false; the stored port is left as it was.
                        if (m_bReflectorRegistered)
                        {
                            bool foundRegisteredRef = false;
                            for (i = 0; i < potentialReflectors1.Count; i++)
                            {
                                if (potentialReflectors1[i].ToString().Equals(m_reflectorUrl))
                                {
                                    foundRegisteredRef = true;
                                    break;
                                }
                            }
                            if (!foundRegisteredRef)
                            {
                                for (i = 0; i < potentialReflectors2.Count; i++)
                                {
                                    if (potentialReflectors2[i].ToString().Equals(m_reflectorUrl))
                                    {
                                        foundRegisteredRef = true;
                                        break;
                                    }
                                }
                            }

                            if (!foundRegisteredRef)
                            {
                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                                  "vProSeekProc",
                                  "Error!!! {0} is NOT in the vPros list!",
                                  m_reflectorUrl);
                                m_bReflectorRegistered = false;
                                m_reflectorUrl = string.Empty;
                            }
                        }


                    }
                }


            }
        }

    }
}

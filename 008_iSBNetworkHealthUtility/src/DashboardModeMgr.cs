/*
 * Keeps one process-wide record of whether the app runs as an endpoint, as a dashboard, or is
 * exiting, and starts or stops the DiscoveryEngine scan to match. Mode changes go through
 * SwitchMode, which holds the same lock as instance creation, so two switches cannot interleave.
 */
using ISBNetworkHealthUtility;

namespace iSBNetworkHealthUtility
{
    public class DashboardModeMgr
    {
        #region singleton
        private static DashboardModeMgr m_DashboardModeMgr = null;  //ensure DashboardModeMgr could only exist one object
        private static object m_objLocker = new object();           //for lock instance
        //protect constructor, so this object could not be newed.
        private DashboardModeMgr()
        {
            // Because the instance starts as Endpoint, a first SwitchMode(Endpoint) returns early
            // without calling StopScan.
            m_eCurrentMode = enumDashboardMode.Endpoint;
        }

       
        public static DashboardModeMgr GetDashboardModeMgr()
        {
            //far lock instance critical section
            lock (m_objLocker)
            {
                if (m_DashboardModeMgr == null)
                {
                    m_DashboardModeMgr = new DashboardModeMgr();
                }
            }
            return m_DashboardModeMgr;
        }
        #endregion
        private DiscoveryEngine m_DiscoveryEngine;
        public enum enumDashboardMode
        {
            Endpoint = 0,
            Dashboard = 1,
            GoingToExit = 2
        }

        private bool m_bInitilized = false;
        private enumDashboardMode m_eCurrentMode;

        public enumDashboardMode GetDashboardMode()
        {
            return m_eCurrentMode;
        }

        /// <summary>
        /// A call with the current mode returns before touching the engine. m_bInitilized is never
        /// cleared, so InitScan runs only on the first switch to Dashboard, even after GoingToExit
        /// has called FinalizeScan. The new mode is stored after the engine calls, so if one of
        /// them throws, the old mode stays.
        /// </summary>
        public void SwitchMode(enumDashboardMode eNewMode)
        {
            lock (m_objLocker)
            {
                if (m_eCurrentMode == eNewMode)
                {
                    return;
                }

                switch (eNewMode)
                {
                    case enumDashboardMode.Endpoint:
                        m_DiscoveryEngine = DiscoveryEngine.GetManager();
                        m_DiscoveryEngine.StopScan();
                        break;
                    case enumDashboardMode.Dashboard:
                        m_DiscoveryEngine = DiscoveryEngine.GetManager();
                        if (!m_bInitilized)
                        {
                            m_DiscoveryEngine.InitScan();
                            m_bInitilized = true;
                        }

                        m_DiscoveryEngine.StartScan(false);
                        break;
                    case enumDashboardMode.GoingToExit:
                        m_DiscoveryEngine = DiscoveryEngine.GetManager();
                        m_DiscoveryEngine.StopScan();
                        m_DiscoveryEngine.FinalizeScan();
                        break;
                }
                m_eCurrentMode = eNewMode;
            }
        }

    }
}

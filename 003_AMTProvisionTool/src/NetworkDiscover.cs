/*
 * Declares static P/Invoke bindings to NetDiscoveryDLL.dll for starting, stopping and querying a
 * network scan for vPro clients. The class has no fields, so any scan state lives on the native
 * side, and callers reach it only through these calls.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace AMTProvisionTool
{
    static class NetworkDiscover
    {
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int InitScan();
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int FinalizeScan();
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern bool IsVProFound();

        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int StartScan(int nIterate, bool bPortDetect);
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int StopScan();
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern bool FinishFirstScan();
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern void SetInterval(int nSeconds);
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern void NetDiscoveryGlobalInit();
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int GetRepliedClnts([MarshalAs(UnmanagedType.LPStr)] 
            StringBuilder RepliedClnts, int RepliedClntsLen);
        [DllImport("NetDiscoveryDLL.dll")]
        public static extern int GetValidVProClnts([MarshalAs(UnmanagedType.LPStr)] 
            StringBuilder RepliedClnts, int RepliedClntsLen);
    }
}

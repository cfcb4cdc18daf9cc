using System;
using System.Runtime.InteropServices;
using MelsaVex.Helper.Logger;

namespace ISBNetworkHealthUtility
{
    public delegate void ShowMainUIDelegate();

    /// <summary>
    /// Receives the calls of the native RPC server: another start of the program asks this one to
    /// show its console (RPCClientDLL_ShowMainUI on the client side).
    /// </summary>
    public static class RPCSinkerHandler
    {
        public static event ShowMainUIDelegate ShowMainUIDelegateEvent;

        internal static void OnShowMainUI()
        {
            ShowMainUIDelegate handler = ShowMainUIDelegateEvent;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>
    /// Starts and stops the native RPC server of the tray (RPCServerDLL.dll, the counterpart of
    /// RPCClientDLL.dll), which calls back into RPCSinkerHandler.
    /// </summary>
    public static class RPCServerMgr
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void ShowMainUICallback();

        [DllImport("RPCServerDLL.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int RPCServerDLL_StartRPCServer(ShowMainUICallback callback);

        [DllImport("RPCServerDLL.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int RPCServerDLL_StopRPCServer();

        /// <summary>Kept alive while the native server may call it.</summary>
        private static ShowMainUICallback s_callback;

        public static bool StartRPCServer()
        {
            try
            {
                s_callback = new ShowMainUICallback(RPCSinkerHandler.OnShowMainUI);
                return RPCServerDLL_StartRPCServer(s_callback) == 0;
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RPCServerMgr", "StartRPCServer: {0}", e.Message);
                return false;
            }
        }

        public static void StopRPCServer()
        {
            try
            {
                RPCServerDLL_StopRPCServer();
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "RPCServerMgr", "StopRPCServer: {0}", e.Message);
            }
        }
    }
}

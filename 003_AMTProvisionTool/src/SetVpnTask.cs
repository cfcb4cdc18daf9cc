/*
 * Sets VPN routing on a connected AMT system as one step of a task run. PreExecute takes the AMT
 * object from the wrapper and fails the task unless that object is in the Ready state. Execute
 * relies on that stored object, so it must come after a successful PreExecute. Execute calls
 * EnableVpnRouting with the flag given to the constructor, tries once more on failure, and on
 * success enables the LMS service through the firewall manager. PostExecute then drops the stored
 * system reference.
 */
using System;
using System.Threading;
using ManageabilityStack;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

namespace AMTProvisionTool
{
    public class SetVpnTask : AmtTask
    {
        private AmtSystem m_computer;
        bool m_bEnableVpn = false;

        public SetVpnTask(object args)
            : base(args)
        {
            Mandotary = false;
            // The constructor argument must be a boxed bool; any other type makes this cast throw.
            m_bEnableVpn = (bool)args;
        }

        public override bool PreExecute()
        {
            bool bRet = false;
            if (base.PreExecute())
            {
                m_computer = m_wrapper.Amt;
                // A null or not-Ready system records the not-connected error and leaves bRet
                // false, so the task is marked failed below.
                if (m_computer == null || m_computer.State != AmtSystemObjState.Ready)
                {
                    LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else
                {
                    bRet = true;
                }
            }

            // This covers both a failed base check and a failed connection check.
            if (!bRet)
            {
                Status = enumTaskStatus.failed;
            }
            return bRet;
        }

        public override bool Execute()
        {
            Status = enumTaskStatus.inProgress;

            AmtCallStatus result = AmtCallStatus.Success;
            int retry = 0;

            while (true)
            {
                try
                {
                    result = m_computer.SecurityAdmin.EnableVpnRouting(m_bEnableVpn);
                }
                catch (Exception Ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "SecurityAdmin.EnableVpnRouting",
                        "Exception : {0}", Ex.Message);
                    // Mapping exceptions to RemoteAccessError sends them through the same retry
                    // and error path as a failed call.
                    result = AmtCallStatus.RemoteAccessError;
                }

                // The first attempt may fail while a second one succeeds,
                // so one retry is made while the network is available.

                if (result == AmtCallStatus.Success || retry == 1 || !CheckNetworkings())
                {
                    break;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "SecurityAdmin.EnableVpnRouting",
                    "Failed. Retry after 3 seconds...");

                // At most two calls are made. If the first fails while the network is up, retry
                // becomes 1 and the code waits 3 seconds. A second failure then breaks the loop
                // because retry equals 1.
                retry++;
                Thread.Sleep(3000);
            }

            if (result == AmtCallStatus.Success)
            {
                try
                {
                    // A failure here is only logged, and the task still reports success.
                    FirewallMgr fwMgr = FirewallMgr.GetFwMgr();
                    fwMgr.EnableLMSService();
                }
                catch (Exception Ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "FirewallMgr.EnableLMSService",
                        "Exception : {0}", Ex.Message);
                }
            }
            else
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAdmin.EnableVpnRouting",
                    "err : {0}", result.ToString());
                LastErrorMessage = Properties.Resources.strVpnErr;
                Error = enumTaskError.setVpnRoutingErr;
            }

            return (result == AmtCallStatus.Success);
        }

        public override bool PostExecute()
        {
            // Clearing the reference means Execute needs a fresh PreExecute before it can run
            // again.
            m_computer = null;
            base.PostExecute();
            return true;
        }

        public override string ToString()
        {
            return String.Format("Set VPN routing");
        }
    }
}

/*
 * Registers four agent-presence watchdogs on an attached AMT system through a WatchDogWrapper, as
 * a task run in PreExecute, Execute and PostExecute order. Execute creates the wrapper and then,
 * for each entry in _WatchdogAgents, creates the agent only if it is not already present. Each
 * remote step is retried once after a three-second pause. PostExecute asks the wrapper to roll
 * back when an error was recorded; otherwise it sets AddWatchdogsOk.
 */
using System;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using ManageabilityStack;

namespace AMTProvisionTool
{
    public class AddWatchdogTask : AmtTask
    {
        /// <summary>
        /// Agents are created in this order, and the first one that fails stops the rest. Each
        /// Description is also passed on as the agent's description. Only the entry described as
        /// "ITD" gets true for the last CreateWatchdogAgent argument.
        /// </summary>
        protected static WatchdogAgentParam[] _WatchdogAgents = new WatchdogAgentParam[] {
            new WatchdogAgentParam(AgentPresence.ItdServiceWatchdog, "ITD"),
            new WatchdogAgentParam(AgentPresence.ItdAntiVirusWatchdog, "AntiVirus"),
            new WatchdogAgentParam(AgentPresence.ItdAntiSpywareWatchdog, "AntiSpyware"),
            new WatchdogAgentParam(AgentPresence.ItdFirewallWatchdog, "Firewall")
        };

        /// <summary>
        /// Both values are cast to UInt16 when passed, so they must stay within 0 to 65535.
        /// </summary>
        protected static uint _Watchdog_Heartbeat = 60;
        protected static uint _Watchdog_Startuptime = 90;

        AmtSystem m_computer = null;
        WatchDogWrapper m_watchdog = null;

        public AddWatchdogTask(Object args) : base(args) 
        {
            Mandotary = false;
        }

        public override bool PreExecute()
        {
            bool ret = false;
            if (base.PreExecute() == true)
            {
                m_computer = m_wrapper.Amt;

                // Unlike AddUserTask, this also requires the Watchdog interface, because Execute
                // wraps it directly.
                if (m_computer == null || m_computer.State != AmtSystemObjState.Attached || m_computer.Watchdog == null)
                {
                    LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else
                {
                    ret = true;
                }
            }
            if (ret == false)
            {
                Status = enumTaskStatus.failed;
            }
            return ret;
        }

        public override bool Execute()
        {
            Status = enumTaskStatus.inProgress;

            // Same two-attempt pattern as the agent loop below. If both attempts fail, or
            // CheckNetworkings returns false, m_watchdog stays null and the task fails before any
            // agent is touched.
            int count = 0;
            while (true)
            {
                try
                {
                    m_watchdog = new WatchDogWrapper(m_computer.Watchdog);

                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "new WatchDogWrapper", "Exception : {0}", e.Message);
                    m_watchdog = null;
                }

                if (m_watchdog != null || count == 1 || !CheckNetworkings()) break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "new WatchDogWrapper", "Failed to new WatchDogWrapper. Retry after 3 seconds");
                count++;
                System.Threading.Thread.Sleep(3000);
            }

            if (m_watchdog == null)
            {
                Error = enumTaskError.addWatchdogErr;
                LastErrorMessage = String.Format(Properties.Resources.strAddWatchdogErr, CommonDef.IntelAmtName);
                return false;
            }

            bool ret = true;

            try
            {
                foreach (WatchdogAgentParam param in _WatchdogAgents)
                {
                    Guid id = new Guid(param.AgentId);
                    // ret is reset for each agent, so an agent that already exists counts as
                    // success, and ret only ends false when a creation fails.
                    ret = true;

                    if (!m_watchdog.IsWatchdogAgentExist(id))
                    {
                        // count is reused from the wrapper loop and must be reset here, or each
                        // agent after the first would get no retry.
                        count = 0;
                        while (true)
                        {
                            try
                            {
                                ret = m_watchdog.CreateWatchdogAgent(id, param.Description, (UInt16)_Watchdog_Heartbeat, (UInt16)_Watchdog_Startuptime, param.Description.Equals("ITD"));

                            }
                            catch (Exception e)
                            {
                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "m_watchdog.CreateWatchdogAgent", "Exception : {0}", e.Message);
                                ret = false;
                            }

                            if (ret || count == 1 || !CheckNetworkings()) break;

                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "m_watchdog.CreateWatchdogAgent", "Failed. Retry after 3 seconds...");
                            count++;
                            System.Threading.Thread.Sleep(3000);
                        }

                        // Stops at the first agent that cannot be created; agents created before
                        // it stay until PostExecute rolls back.
                        if (!ret) break;
                    }
                }
            }
            catch(Exception e)
            {
                // Also catches exceptions from the Guid constructor and IsWatchdogAgentExist,
                // which run outside the inner retry.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "m_watchdog.CreateWatchdogAgent", "Exception : {0}", e.Message);
                ret = false;
            }

            if (ret == false)
            {
                Error = enumTaskError.addWatchdogErr;
                LastErrorMessage = String.Format(Properties.Resources.strAddWatchdogErr, CommonDef.IntelAmtName);
            }

            return ret;
        }

        public override bool PostExecute()
        {
            // Rollback is skipped when the wrapper was never created, which covers failures in
            // PreExecute and in the wrapper loop.
            if (Error != enumTaskError.none)
            {
                if (m_watchdog != null)
                {
                    m_watchdog.Rollback();
                }
            }
            else
            {
                m_params.AddWatchdogsOk = true;
            }

            base.PostExecute();
            
            return true;
        }

        public override string ToString()
        {
            return String.Format(Properties.Resources.strAddWatchdogTaskName, CommonDef.IntelAmtName);
        }
    }
}

/*
 * Manages AMT watchdog agents through a remote watchdog object. The constructor takes a snapshot
 * of the agents already present and of the agent capabilities. CreateWatchdogAgent adds an agent
 * with its state-transition actions and records it both in that snapshot and in a list of agents
 * made by this instance. Lookups, deletion and slot counting use these local lists instead of
 * querying the device again, and Rollback deletes only the agents this instance created.
 */
using System;
using System.Collections;
using System.Management;
using System.Net.NetworkInformation;
using ManageabilityStack;
using MelsaVex.Helper.Logger;

namespace AMTProvisionTool
{
    internal class WatchDogWrapper
    {
        /// <summary>
        /// Values are distinct bits (1, 2, 4, 8, 16), so states can be combined as flags. allStates
        /// is 0xFF, which covers all five and fits the byte fields of an action.
        /// </summary>
        public enum enumAmtWatchdogState
        {
            /// <summary>
            /// Indicates the agent has never been started.
            /// </summary>
            notStarted = 1,

            /// <summary>
            /// Indicates the agent has been stopped.
            /// </summary>
            stopped = 2,

            /// <summary>
            /// Indicates the client has registered and the agent is running.
            /// </summary>
            running = 4,

            /// <summary>
            /// Indicates the agent has times out since the last heartbeat.
            /// </summary>
            expired = 8,

            /// <summary>
            /// Indicates the agent has been suspended.
            /// </summary>
            suspended = 16,

            /// <summary>
            /// All states.
            /// </summary>
            allStates = 0xFF
        };
		
        protected AmtWatchdogRemote m_watchdog;
        /// <summary>
        /// Holds the agents found at construction plus each agent CreateWatchdogAgent records, and
        /// GetValidAgentSlots counts this list.
        /// </summary>
        protected ArrayList m_agents;
        /// <summary>
        /// Only agents added through this instance, which Rollback deletes.
        /// </summary>
        protected ArrayList m_createdAgents;

        /// <summary>
        /// Queried once in the constructor, so later changes on the device are not seen.
        /// </summary>
        private AgentPresenceCapabilitiesType m_cap;

        public WatchDogWrapper(AmtWatchdogRemote wr)
        {
            if (wr == null)
            {
                throw new AmtProvisionException("watchdog is null!");
            }
            this.m_agents = new ArrayList(64);
            this.m_createdAgents = new ArrayList(64);
            this.m_watchdog = wr;
            AmtWatchdogAgent[] agents = m_watchdog.GetAgents();
            if (agents != null)
            {
                foreach (AmtWatchdogAgent agent in agents)
                {
                    m_agents.Add(agent);
                }
            }
            m_cap = m_watchdog.QueryCapabilities();
        }

        /// <summary>
        /// Builds one transition rule from oldState to newState with no callback, raising an event
        /// when the transition happens. The action is new, so NewState starts at 0 and the OR
        /// leaves exactly newState.
        /// </summary>
        protected ConsoleWatchdogActionType CreateAction(
            WatchDogWrapper.enumAmtWatchdogState oldState,
            WatchDogWrapper.enumAmtWatchdogState newState)
        {
            ConsoleWatchdogActionType action = new ConsoleWatchdogActionType();
            action.OldState = (byte)oldState;
            action.NewState |= (byte)newState;
            action.ActionCbSpecified = false;
            action.ActionCb = 0;
            action.ActionEventOnTransition = true;
            return action;
        }

        public bool CreateWatchdogAgent(
            Guid guid, string description,
            ushort heartbeatTime, ushort startTime, bool forItdService)
        {
            if (m_watchdog == null)
            {
                return false;
            }
            AmtWatchdogAgent agent = new AmtWatchdogAgent(
                guid, description, heartbeatTime, startTime);
            // If the device rejects the agent, nothing is recorded locally and false is returned.
            AmtCallStatus sa = m_watchdog.Add(agent);
            if (sa != AmtCallStatus.OK)
            {
                return false;
            }
            ConsoleWatchdogActionType[] acts = null;
            // Every agent gets an any-state-to-expired action, and an agent for the ITD service
            // also gets a stopped-to-running action, two in all.
            ConsoleWatchdogActionType cats =
                CreateAction(WatchDogWrapper.enumAmtWatchdogState.allStates,
                            WatchDogWrapper.enumAmtWatchdogState.expired);
            if (forItdService)
            {
                ConsoleWatchdogActionType cato =
                    CreateAction(WatchDogWrapper.enumAmtWatchdogState.stopped,
                                WatchDogWrapper.enumAmtWatchdogState.running);

                acts = new ConsoleWatchdogActionType[2] { cats, cato };
            }
            else
            {
                acts = new ConsoleWatchdogActionType[1] { cats };
            }
            // The agent is recorded even when SetActions fails, so the method can return false
            // while Rollback still deletes the agent.
            sa = m_watchdog.SetActions(agent, acts);
            this.m_agents.Add(agent);
            this.m_createdAgents.Add(agent);

            return (sa == AmtCallStatus.OK);
        }

        /// <summary>
        /// A missing watchdog or an agent not in m_agents counts as already deleted and returns
        /// true; only an exception from Delete gives false. The agent stays in m_agents and
        /// m_createdAgents, so slot counts and Rollback still include it.
        /// </summary>
        public bool DeleteWatchdogAgent(Guid guid)
        {
            if (m_watchdog == null)
            {
                return true;
            }
            AmtWatchdogAgent agent = GetWatchdogAgent(guid);
            if (agent == null)
            {
                return true;
            }
            bool r = true;
            try
            {
                m_watchdog.Delete(agent);
            }
            catch (Exception e1)
            {
                r = false;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning,
                    "DeleteWatchdog",
                    "[Watchdog : {0}] Exception : {1}",
                    agent.Description, e1.Message);
            }
            return r;
        }
        /// <summary>
        /// Maximum agents from the capabilities minus the agents in m_agents, for example a maximum
        /// of 8 with 3 found and 2 created gives 3.
        /// </summary>
        public int GetValidAgentSlots()
        {
            int t = (int) m_cap.MaxTotalAgents;
            int c = m_agents.Count;
            return (t-c);
        }
        /// <summary>
        /// Checks only the local list, not the device.
        /// </summary>
        public bool IsWatchdogAgentExist(Guid guid)
        {
            if (m_agents == null || m_agents.Count == 0)
            {
                return false;
            }
            bool r = false;
            foreach (AmtWatchdogAgent agent in m_agents)
            {
                if (agent.AgentId.Equals(guid))
                {
                    r = true;
                    break;
                }
            }
            return r;
        }
        private AmtWatchdogAgent GetWatchdogAgent(Guid guid)
        {
            if (m_agents == null || m_agents.Count == 0)
            {
                return null;
            }
            AmtWatchdogAgent dagent = null;
            foreach (AmtWatchdogAgent agent in m_agents)
            {
                if (agent.AgentId.Equals(guid))
                {
                    dagent = agent;
                    break;
                }
            }
            return dagent;
        }

        public bool Rollback()
        {
            if (m_createdAgents.Count == 0)
            {
                return true;
            }
            // Unlike DeleteWatchdogAgent, this does not catch exceptions from Delete, and an
            // exception leaves the list uncleared. After a full pass the list is emptied, so a
            // second call returns true at once.
            foreach(AmtWatchdogAgent agent in m_createdAgents)
            {
                m_watchdog.Delete(agent);
            }
            m_createdAgents.Clear();
            return true;
        }
    }
}

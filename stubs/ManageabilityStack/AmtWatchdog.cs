// Stand-in for the AMT SDK's agent presence: the watchdog agents defined in the simulated AmtDevice (remote
// administration, AmtWatchdogRemote) and the local agent that sends their heartbeats (AmtWatchdogLocal).
using System;
using System.Collections.Generic;
using System.Threading;

namespace ManageabilityStack
{
    public class AgentPresenceCapabilitiesType
    {
        public uint MaxTotalAgents { get; set; }
    }

    /// <summary>An action taken when an agent moves from OldState to NewState (state bit masks).</summary>
    public class ConsoleWatchdogActionType
    {
        public byte OldState { get; set; }
        public byte NewState { get; set; }
        public bool ActionCbSpecified { get; set; }
        public uint ActionCb { get; set; }
        public bool ActionEventOnTransition { get; set; }
    }

    public class AmtWatchdogAgent
    {
        /// <summary>Agent state as the firmware reports it.</summary>
        public enum AgentState : byte
        {
            Stopped = 1,
            Running = 2,
            Expired = 3
        }

        internal DateTime? LastHeartbeat;
        internal ConsoleWatchdogActionType[] Actions = new ConsoleWatchdogActionType[0];

        public AmtWatchdogAgent(Guid agentId, string description, ushort heartbeatTime, ushort startupTime)
        {
            AgentId = agentId;
            Description = description;
            HeartbeatTime = heartbeatTime;
            StartupTime = startupTime;
        }

        public Guid AgentId { get; private set; }
        public string Description { get; private set; }
        public ushort HeartbeatTime { get; private set; }
        public ushort StartupTime { get; private set; }

        /// <summary>Stopped until the first heartbeat, then Running while heartbeats come within HeartbeatTime seconds, else Expired.</summary>
        public AgentState State
        {
            get
            {
                if (LastHeartbeat == null)
                {
                    return AgentState.Stopped;
                }
                return (DateTime.Now - LastHeartbeat.Value).TotalSeconds <= HeartbeatTime ? AgentState.Running : AgentState.Expired;
            }
        }
    }

    public class AmtWatchdogRemote : AmtService
    {
        internal AmtWatchdogRemote(AmtSystem system) : base(system)
        {
        }

        public AmtWatchdogAgent[] GetAgents()
        {
            return System.Device.Agents.ToArray();
        }

        public AgentPresenceCapabilitiesType QueryCapabilities()
        {
            return new AgentPresenceCapabilitiesType { MaxTotalAgents = System.Device.MaxAgents };
        }

        public AmtCallStatus Add(AmtWatchdogAgent agent)
        {
            AmtDevice d = System.Device;
            if (d.Agents.Exists(a => a.AgentId == agent.AgentId))
            {
                return AmtCallStatus.DuplicateKeyEntry;
            }
            if (d.Agents.Count >= d.MaxAgents)
            {
                return AmtCallStatus.AMT_INVALID_REQUEST;
            }
            d.Agents.Add(agent);
            return AmtCallStatus.Success;
        }

        public AmtCallStatus SetActions(AmtWatchdogAgent agent, ConsoleWatchdogActionType[] actions)
        {
            AmtWatchdogAgent stored = System.Device.Agents.Find(a => a.AgentId == agent.AgentId);
            if (stored == null)
            {
                return AmtCallStatus.AMT_INVALID_REQUEST;
            }
            stored.Actions = actions ?? new ConsoleWatchdogActionType[0];
            return AmtCallStatus.Success;
        }

        public AmtCallStatus Delete(AmtWatchdogAgent agent)
        {
            return System.Device.Agents.RemoveAll(a => a.AgentId == agent.AgentId) > 0 ? AmtCallStatus.Success : AmtCallStatus.AMT_INVALID_REQUEST;
        }
    }

    public delegate void AmtWatchdogHeartbeatHandler(AmtSystem system, AmtWatchdogLocal localAgent, AmtWatchdogLocal.AmtWatchdog watchdog,
        uint sequenceNumber, AmtCallStatus result);
    public delegate void AmtWatchdogNotificationHandler(AmtSystem system, int notificationCode);

    /// <summary>The local agent: while started, it sends a heartbeat every second for each registered watchdog that beats.</summary>
    public class AmtWatchdogLocal : AmtService
    {
        public class AmtWatchdog
        {
            public AmtWatchdog(string name, Guid agentId)
            {
                Name = name;
                agentID = agentId;
                beat = true;
            }

            public string Name { get; private set; }
            public Guid agentID { get; private set; }
            public bool beat { get; set; }
            public bool Registered { get; internal set; }
        }

        private readonly List<AmtWatchdog> _watchdogs = new List<AmtWatchdog>();
        private Timer _timer;
        private uint _sequence;

        public event AmtWatchdogHeartbeatHandler WatchdogHeartbeat;
        public event AmtWatchdogNotificationHandler Notification;

        internal AmtWatchdogLocal(AmtSystem system) : base(system)
        {
        }

        public AmtWatchdog[] GetWatchdogs()
        {
            lock (_watchdogs)
            {
                return _watchdogs.ToArray();
            }
        }

        /// <summary>Adds a watchdog and registers it with the device agent of the same id.</summary>
        public AmtCallStatus AddWatchdog(AmtWatchdog watchdog)
        {
            lock (_watchdogs)
            {
                if (_watchdogs.Exists(w => w.agentID == watchdog.agentID))
                {
                    return AmtCallStatus.DuplicateKeyEntry;
                }
                if (!Register(watchdog))
                {
                    return AmtCallStatus.AMT_INVALID_REQUEST;
                }
                _watchdogs.Add(watchdog);
                return AmtCallStatus.Success;
            }
        }

        /// <summary>Registers again an added watchdog of this id; true when it is registered.</summary>
        public bool TryRegister(Guid agentId)
        {
            lock (_watchdogs)
            {
                AmtWatchdog w = _watchdogs.Find(x => x.agentID == agentId);
                return w != null && Register(w);
            }
        }

        public void RemoveWatchdog(Guid agentId)
        {
            lock (_watchdogs)
            {
                _watchdogs.RemoveAll(w => w.agentID == agentId);
            }
        }

        public void RemoveAllWatchdogs()
        {
            lock (_watchdogs)
            {
                _watchdogs.Clear();
            }
        }

        public void Start()
        {
            lock (_watchdogs)
            {
                if (_timer == null)
                {
                    _timer = new Timer(SendHeartbeats, null, 0, 1000);
                }
            }
        }

        public void Stop()
        {
            lock (_watchdogs)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        private bool Register(AmtWatchdog watchdog)
        {
            watchdog.Registered = System.State == AmtSystemObjState.Connected &&
                System.Device.Agents.Exists(a => a.AgentId == watchdog.agentID);
            return watchdog.Registered;
        }

        private void SendHeartbeats(object state)
        {
            foreach (AmtWatchdog w in GetWatchdogs())
            {
                if (!w.Registered || !w.beat)
                {
                    continue;
                }
                AmtCallStatus result = AmtCallStatus.RemoteAccessError;
                if (System.State == AmtSystemObjState.Connected)
                {
                    AmtWatchdogAgent agent = AmtDevice.Current.Agents.Find(a => a.AgentId == w.agentID);
                    if (agent != null)
                    {
                        agent.LastHeartbeat = DateTime.Now;
                        result = AmtCallStatus.Success;
                    }
                }
                if (WatchdogHeartbeat != null)
                {
                    WatchdogHeartbeat(System, this, w, ++_sequence, result);
                }
            }
        }
    }
}

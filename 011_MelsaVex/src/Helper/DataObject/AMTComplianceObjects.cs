using System;
using System.Collections;
using System.Xml.Serialization;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.MessageHistory;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// An agent presence watchdog as the firmware reports it. HeartbeatTime and StartupTime are
    /// the agent's heartbeat and startup intervals in seconds.
    /// </summary>
    public class ITDAgentComplianceObject : ComplianceBaseObject
    {
        public string AgentId;
        public string Description;
        public uint HeartbeatTime;
        public uint StartupTime;
        public WatchdogState State;
    }

    /// <summary>
    /// One entry of the firmware event log: a watchdog state change (weakUUID is a fragment of
    /// the agent id) or an OS critical stop (weakUUID "00000000-0000").
    /// </summary>
    public class ITDEventLogEntry
    {
        public long ID;
        public DateTime date;
        public string weakUUID;
        public string eventtype;
        public string eventdetail;
        public string eventdata;
        public WatchdogState statechange;
        public EventSeverity eventseverity;
    }

    public class AMTEventLogComplianceObject : ComplianceBaseObject
    {
        [XmlArrayItem(typeof(ITDEventLogEntry))]
        public ArrayList EventlogList;

        /// <summary>
        /// The entries that are not OK, as messages whose ID is the full agent id the entry's
        /// fragment belongs to (the empty GUID for a critical stop).
        /// </summary>
        public ArrayList GetMessageList()
        {
            ArrayList list = new ArrayList();
            if (EventlogList == null)
            {
                return list;
            }
            string[] knownIds = new string[] { AgentPresence.ItdServiceWatchdog, AgentPresence.ItdFirewallWatchdog,
                AgentPresence.ItdAntiVirusWatchdog, AgentPresence.ItdAntiSpywareWatchdog, Guid.Empty.ToString() };
            foreach (ITDEventLogEntry entry in EventlogList)
            {
                if (entry == null || entry.eventseverity == EventSeverity.OK)
                {
                    continue;
                }
                string infoId = entry.weakUUID;
                foreach (string id in knownIds)
                {
                    if (!string.IsNullOrEmpty(entry.weakUUID) && id.ToUpperInvariant().Contains(entry.weakUUID.ToUpperInvariant()))
                    {
                        infoId = id;
                        break;
                    }
                }
                list.Add(ISBNHUMessageInfo.Create(entry.ID, entry.date, infoId,
                    (entry.eventseverity == EventSeverity.Critical) ? enumEventSeverity.Critical : enumEventSeverity.Error));
            }
            return list;
        }
    }
}

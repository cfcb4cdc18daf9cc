using System;
using System.Collections;
using ISBNetworkHealthUtility.DataCache;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Utility;

namespace ISBNetworkHealthUtility.Filter
{
    public enum FilterType
    {
        EventFilter
    }

    /// <summary>
    /// The properties a filter decides on, under the key names below.
    /// </summary>
    public class FilterContext
    {
        public static string FilterKey = "FilterKey";
        public static string EventObj = "EventObj";
        public static string MessageType = "MessageType";
        public static string MachineID = "MachineID";
        /// <summary>Value of FilterKey for the software health monitor's messages.</summary>
        public static string SecurityAppMonitor = "SecurityAppMonitor";

        private readonly Hashtable m_properties = new Hashtable();

        public void AddProperty(string key, object value)
        {
            m_properties[key] = value;
        }

        public object GetProperty(string key)
        {
            return m_properties[key];
        }
    }

    /// <summary>
    /// Decides which service events become balloons and which messages of a machine are shown.
    /// </summary>
    public class ITDFilterManager
    {
        private static ITDFilterManager s_manager;
        private static readonly object s_lock = new object();

        public static ITDFilterManager GetManager()
        {
            lock (s_lock)
            {
                if (s_manager == null)
                {
                    s_manager = new ITDFilterManager();
                }
                return s_manager;
            }
        }

        /// <summary>
        /// An event is shown when it comes from this machine or from a machine that discovery lists
        /// as monitored; events that name no source machine are shown.
        /// </summary>
        public bool CheckInfo(FilterType type, FilterContext context)
        {
            ISBNHUEventInfo info = context.GetProperty(FilterContext.EventObj) as ISBNHUEventInfo;
            if (type != FilterType.EventFilter || info == null)
            {
                return false;
            }
            if (info.srcIps == null || info.srcIps.Count == 0)
            {
                return true;
            }
            ArrayList monitored = DiscoveryEngine.GetManager().GetSuccessList();
            foreach (object ip in info.srcIps)
            {
                string strIp = ip as string;
                if (ISBNHUUtility.IsLocalIP(strIp))
                {
                    return true;
                }
                foreach (MachineBaseInfo machine in monitored)
                {
                    if (machine.ipAddress == strIp || machine.amtIPAddress == strIp)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The messages of the machine in the context that are neither acknowledged nor out of date.
        /// </summary>
        public ArrayList CheckMessage(FilterContext context, ArrayList messages)
        {
            if (messages == null)
            {
                return null;
            }
            InventoryQueryEngine engine = InventoryQueryEngine.GetInventoryQueryEngine();
            string machineId = context.GetProperty(FilterContext.MachineID) as string;
            MessageType messageType = (MessageType)context.GetProperty(FilterContext.MessageType);
            ArrayList shown = new ArrayList();
            foreach (ISBNHUMessageInfo msg in messages)
            {
                ulong uid;
                if (ulong.TryParse(msg.id, out uid) && engine.IsMessageAcknowledged(machineId, messageType, uid))
                {
                    continue;
                }
                if (!engine.IsMessageOutofDate(msg.datetime))
                {
                    shown.Add(msg);
                }
            }
            return shown;
        }
    }
}

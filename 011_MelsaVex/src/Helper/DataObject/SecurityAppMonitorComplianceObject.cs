using System;
using System.Collections;
using System.Xml.Serialization;
using MelsaVex.Helper.MessageHistory;

namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// Ties an agent presence GUID to the application it watches.
    /// </summary>
    public class AppMonitorMapping
    {
        public string strGUID;
        public string strFriendlyName;
        public ApplicationType appType;
    }

    /// <summary>
    /// Software health monitor report: the configuration, the GUID-to-application table and the
    /// message history of the report period.
    /// </summary>
    public class SecurityAppMonitorComplianceObject : ComplianceBaseObject
    {
        public SecurityAppMonitorConfigDataObject appMonitorConfig;

        [XmlArrayItem(typeof(AppMonitorMapping))]
        public ArrayList appMonitorMappingTable;

        [XmlArrayItem(typeof(ISBNHUMessageInfo))]
        public ArrayList msgInfoList;

        /// <summary>
        /// Name and kind of the application watched under this GUID (compared without regard to
        /// case); false with an empty name and NONE when the table has no such GUID.
        /// </summary>
        public bool GetApplicationInfoFromUUID(string uuid, out string friendlyName, out ApplicationType appType)
        {
            friendlyName = string.Empty;
            appType = ApplicationType.NONE;
            if (appMonitorMappingTable == null || string.IsNullOrEmpty(uuid))
            {
                return false;
            }
            foreach (AppMonitorMapping mapping in appMonitorMappingTable)
            {
                if (mapping != null && string.Compare(mapping.strGUID, uuid, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    friendlyName = mapping.strFriendlyName;
                    appType = mapping.appType;
                    return true;
                }
            }
            return false;
        }

        public ArrayList GetMessageList()
        {
            return msgInfoList == null ? new ArrayList() : new ArrayList(msgInfoList);
        }
    }
}

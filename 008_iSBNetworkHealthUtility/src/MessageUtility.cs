/*
 * Turns event, balloon and message identifiers into localized text from the project's resources,
 * and severity names into enumEventSeverity values. Each text lookup first checks a few
 * identifiers that have fixed resource entries. Only if none of them matched does it build a
 * resource key by prefixing the id and pass it to GetStringByID, which looks the key up under
 * Resources.Culture and turns any exception into an empty string. All members are static and keep
 * no state, so they can be called in any order.
 */
using System.Text;
using MelsaVex.Provider.Event;
using iSBNetworkHealthUtility.Properties;

namespace iSBNetworkHealthUtility
{
    public class MessageUtility
    {
        /// <summary>
        /// Looks strID up in the resource table for Resources.Culture. ResourceManager.GetString
        /// returns null, not an empty string, for a key that is simply absent. Only a thrown
        /// exception, such as the one for a null key, becomes string.Empty, so callers may get
        /// either value.
        /// </summary>
        public static string GetStringByID(string strID)
        {
            try
            {
                return Resources.ResourceManager.GetString(strID, Resources.Culture);
            }
            catch
            {
                //if we cannot find the one, return empty.
                return string.Empty;
            }
        }

        public static MelsaVex.Helper.Constant.enumEventSeverity GetSeverity(string strSeverity)
        {
            // The comparison ignores case, so "warning" and "WARNING" both give Warning. Any other
            // text, including null or an empty string, falls through to Critical instead of
            // failing.
            if (string.Compare(MelsaVex.Helper.Constant.enumEventSeverity.Normal.ToString(), strSeverity, true) == 0)
            {
                return MelsaVex.Helper.Constant.enumEventSeverity.Normal;
            }
            else if (string.Compare(MelsaVex.Helper.Constant.enumEventSeverity.Warning.ToString(), strSeverity, true) == 0)
            {
                return MelsaVex.Helper.Constant.enumEventSeverity.Warning;
            }
            else
            {
                return MelsaVex.Helper.Constant.enumEventSeverity.Critical;
            }
        }

        #region Balloon Message Related
        public static string GetEventInfoFormatByID(string strID)
        {
            string strMessage = string.Empty;

            //first, try to find a 'exceptional' those can not directly map to resource
            if (MelsaVex.Helper.Constant.AgentPresence.ItdFirewallWatchdog.ToString() == strID)
            {
                strMessage = Resources.String_TI_Balloon_SAT_Firewall;
            }
            else if (MelsaVex.Helper.Constant.AgentPresence.ItdAntiVirusWatchdog.ToString() == strID)
            {
                strMessage = Resources.String_TI_Balloon_SAT_AntiVirus;
            }
            else if (MelsaVex.Helper.Constant.AgentPresence.ItdAntiSpywareWatchdog.ToString() == strID)
            {
                strMessage = Resources.String_TI_Balloon_SAT_AntiSpyware;
             }

            // This is a separate if, not part of the chain above. It is tested even after an
            // earlier match, and it would replace that message if strID equalled both.
            if (MelsaVex.Helper.Constant.BalloonEventFormatID.ITDServiceStopped == strID)
            {
                strMessage = Resources.String_TI_Balloon_ITDServiceStopped;
            }

            // The prefix lookup runs only when no fixed mapping set a message and strID has text;
            // for strID "Foo" the key becomes "String_TI_Balloon_InfoFormat_Foo". A fixed mapping
            // whose resource is itself empty also falls through to this lookup.
            if (string.Empty == strMessage && !string.IsNullOrEmpty(strID))
            {
                //try to find in resource.
                strMessage = GetStringByID("String_TI_Balloon_InfoFormat_" + strID);
            }

            return strMessage;
        }

        public static string GetEventParamByID(string strID)
        {
            string strPara = string.Empty;

            // first try to find in the 'exceptionals'
            if (ISBNHUEventType.AutoUpdateEvent.ToString() == strID)
            {
                strPara = Resources.String_Usage_AutoUpdate;
            }
            else if (ISBNHUEventType.ITDServiceEvent.ToString() == strID)
            {
                strPara = Resources.String_ProductName_ITDService;
            }
            else if (ISBNHUEventType.ITDUIEvent.ToString() == strID)
            {
                strPara = Resources.String_Usage_SoftwareHealthMonitor;
            }
            else if (ISBNHUEventType.USBBlockingEvent.ToString() == strID)
            {
                strPara = Resources.String_Usage_USBBlocking;
            }

            // Same fallback as for balloon formats, using the "String_TI_Balloon_Param_" prefix
            // when none of the four event types matched.
            if (string.Empty == strPara && !string.IsNullOrEmpty(strID))
            {
                //try to find in resource.
                strPara = GetStringByID("String_TI_Balloon_Param_" + strID);
            }

            return strPara;
        }
        #endregion

        #region Message Event Related

        public static string GetMessageInfoFormatByID(string strID)
        {
            string strMessage = string.Empty;

            //first, try to find a 'exceptional' those can not directly map to resource
            if (MelsaVex.Helper.Constant.AgentPresence.ItdServiceWatchdog == strID)
            {
                strMessage = Resources.String_SD_SC_ITDService_AgentExpired;
            }
            else if (MelsaVex.Helper.Constant.AgentPresence.ItdFirewallWatchdog == strID)
            {
                strMessage = Resources.String_SD_SC_Firewall_AgentExpired;
            }
            else if (MelsaVex.Helper.Constant.AgentPresence.ItdAntiVirusWatchdog == strID)
            {
                strMessage = Resources.String_SD_SC_AntiVirus_AgentExpired;
            }
            else if (MelsaVex.Helper.Constant.AgentPresence.ItdAntiSpywareWatchdog == strID)
            {
                strMessage = Resources.String_SD_SC_AntiSpyware_AgentExpired;
            }
            else if ("00000000-0000-0000-0000-000000000000" == strID)
            {
                strMessage = Resources.String_SD_SC_BlueScreen;
            }

            if (string.Empty == strMessage && !string.IsNullOrEmpty(strID))
            {
                //try to find in resource.
                strMessage = GetStringByID("String_SD_Message_InfoFormat_" + strID);
            }

            return strMessage;
        }

        public static string GetMessageParamByID(string strID)
        {
            string strPara = string.Empty;

            // Message parameters have no fixed mappings, so a non-empty strID goes straight to the
            // "String_SD_Message_Param_" lookup, and null or empty gives string.Empty.
            if (!string.IsNullOrEmpty(strID))
            {
                strPara = GetStringByID("String_SD_Message_Param_" + strID);
            }

            return strPara;
        }

        #endregion
    }
}

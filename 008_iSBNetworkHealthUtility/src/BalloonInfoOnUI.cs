using System.Windows.Forms;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Defines the notification balloon content and
    /// its severity.
    /// </summary>
    public class BalloonInfoOnUI
    {        
        /// <summary>
        /// Both fields are public and writable, so the icon can be changed after construction
        /// without going through the severity mapping.
        /// </summary>
        public string m_strBalloonContent = string.Empty;
        public ToolTipIcon m_iconToolTip = ToolTipIcon.None;

          /// <summary>
        /// Constructor defines the notification balloon 
        /// content & its severity.
        /// </summary>
        /// <param name="strBalloonContent">Notification 
        /// balloon content.</param>
        /// <param name="strSeverity">Notification balloon
        /// severity.</param>
        public BalloonInfoOnUI(string strBalloonContent,string strSeverity)
        {
            m_strBalloonContent = strBalloonContent;
            // The severity string is only used to pick the icon; it is not stored, so callers
            // cannot recover it later.
            m_iconToolTip = GetBalloonIcon(strSeverity);
        }


        /// <summary>
        /// Returns the severity in ToolTipIcon datatype.
        /// </summary>
        /// <param name="strSeverity">Severity.</param>
        /// <returns>ToolTipIcon.</returns>
        private ToolTipIcon GetBalloonIcon(string strSeverity)
        {
            ToolTipIcon retVal = ToolTipIcon.None;
            // Matching is exact and case-sensitive against the enum member names, so "Error" or
            // "error" falls through. Any unmatched or null severity keeps ToolTipIcon.None.
            if (strSeverity == MelsaVex.Helper.Constant.enumEventSeverity.ERROR.ToString())
                retVal = ToolTipIcon.Error;
            else if (strSeverity == MelsaVex.Helper.Constant.enumEventSeverity.WARNING.ToString())
                retVal = ToolTipIcon.Warning;
            else if (strSeverity == MelsaVex.Helper.Constant.enumEventSeverity.INFORMATIONAL.ToString())
                retVal = ToolTipIcon.Info;

            return retVal;
        }
    }
}

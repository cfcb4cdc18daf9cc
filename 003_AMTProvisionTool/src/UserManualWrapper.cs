/*
 * Supplies hyperlink strings into a user manual under the process's current directory, and opens
 * help files through Windows Forms Help. Each section property passes the manual name resource,
 * the file URL and a HelpIndex value to CommonRoutine.GenerateHyperlinkString. ShowHelp parents
 * the help window on a lazily created Form that is never shown.
 */
using System;
using System.Windows.Forms;         // for Help control, HelpNavigator
using MelsaVex.Helper.Constant;

namespace AMTProvisionTool
{
    /// <summary>
    /// Wrapper of the Microsoft help service.
    /// </summary>
    class UserManualWrapper
    {
        private static string _UserManual = Properties.Resources.strUserGuide;
        /// <summary>
        /// Template with two slots: the current directory with forward slashes, then the manual
        /// path from resources.
        /// </summary>
        private static string _UserManualUrl = "file://{0}/{1}";
        public static string UserManualUrl
        {
            get
            {
                string curDir = Environment.CurrentDirectory;
                curDir = curDir.Replace("\\", "/");
                return String.Format(_UserManualUrl, curDir, Properties.Resources.strUserManualUrl);
            }
        }
        private static Form _HelperHost = null;
        private static Form HelperHost
        {
            get
            {
                // Created on first use and reused for every later ShowHelp call.
                if (_HelperHost == null)
                {
                    _HelperHost = new Form();
                    _HelperHost.CreateControl();
                }
                return _HelperHost;
            }
        }

        /// <summary>
        /// Show the help file.
        /// </summary>
        /// <param name="manual">Help file path.</param>
        /// <param name="topicId">Topic ID in .cnt file. Null if non-context sensitive help. </param>
        public static void ShowHelp(string manual, object topicId)
        {
            // With no topic the help file opens at its default page; otherwise the topic's
            // ToString value is passed as a TopicId.
            if (null == topicId)
            {
                Help.ShowHelp(HelperHost, manual);
            }
            else
            {
                Help.ShowHelp(HelperHost, manual, HelpNavigator.TopicId, topicId.ToString());
            }
        }

        public static string IsvFirewallSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl, HelpIndex.HELP_IsvFirewall);
            }
        }

        /// <summary>
        /// This section and the unprovision, legacy-mode and user-guide sections all pass
        /// HELP_AmtTroubleShooting, so they return the same string.
        /// </summary>
        public static string AmtAdminPasswordSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl, HelpIndex.HELP_AmtTroubleShooting);
            }
        }

        public static string UnprovisionAmtSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl,
                    HelpIndex.HELP_AmtTroubleShooting);
            }
        }

        public static string AmtLegacyModeSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl,
                    HelpIndex.HELP_AmtTroubleShooting);
            }
        }

        public static string AmtBvtFailedSection
        {
            get
            {
                // Passes null where the other sections pass a HelpIndex value.
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl,
                    null);
            }
        }

        public static string AmtUserGuideSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl,
                    HelpIndex.HELP_AmtTroubleShooting);
            }
        }

        public static string UsbBlockedSection
        {
            get
            {
                return CommonRoutine.GenerateHyperlinkString(
                    _UserManual, UserManualUrl,
                    HelpIndex.HELP_MyComputer_USBDeviceBlocking);
            }
        }
    }
}

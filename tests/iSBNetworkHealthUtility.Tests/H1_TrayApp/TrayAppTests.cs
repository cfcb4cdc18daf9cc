using System.Reflection;
using iSBNetworkHealthUtility.Properties;
using MelsaVex.Helper.Constant;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.TrayApp
{
    public class TrayAppTests
    {
        /// <summary>
        /// SwitchTrayIconMode replaces the bits under a mask with the new element's; each merge
        /// must land on the full mode that ShowTrayIcon draws.
        /// </summary>
        [Theory]
        [InlineData(eTrayIconMode.TrayIconMode_EnabledDashboard, eTrayIconMode.TrayIconMode_DashboardAllGood, eTrayIconModeMask.EndpointSelectionMask, eTrayIconMode.TrayIconMode_EnabledDashboardHealth)]
        [InlineData(eTrayIconMode.TrayIconMode_DisabledDashboardQuering, eTrayIconMode.TrayIconMode_DashboardCommLost, eTrayIconModeMask.EndpointSelectionMask, eTrayIconMode.TrayIconMode_DisabledDashboardUnHealth)]
        [InlineData(eTrayIconMode.TrayIconMode_EnabledEndpoint, eTrayIconMode.TrayIconMode_DisabledLocalMgmt, eTrayIconModeMask.IconAnimationMask, eTrayIconMode.TrayIconMode_DisabledEndpoint)]
        [InlineData(eTrayIconMode.TrayIconMode_EnabledDashboardHealth, eTrayIconMode.TrayIconMode_IconBorderWarning, eTrayIconModeMask.IconBorderColorMask, eTrayIconMode.TrayIconMode_EnabledDashboardWarning)]
        public void MergingAModeElementGivesTheFullTrayMode(eTrayIconMode current, eTrayIconMode element, eTrayIconModeMask mask, eTrayIconMode expected)
        {
            long merged = ((long)current & ~(long)mask) | ((long)element & (long)mask);

            Assert.Equal((long)expected, merged);
        }

        [Theory]
        [InlineData("ITDServiceEvent", "String_ProductName_ITDService")]
        [InlineData("USBBlockingEvent", "String_Usage_USBBlocking")]
        [InlineData("APP_STOP", "String_TI_Balloon_Param_APP_STOP")]
        public void AnEventParameterIdIsResolvedToItsText(string id, string resource)
        {
            Assert.Equal(Resources.ResourceManager.GetString(resource), MessageUtility.GetEventParamByID(id));
            Assert.NotEmpty(MessageUtility.GetEventParamByID(id));
        }

        [Fact]
        public void MessageIdsOfTheWatchdogsAndServicesHaveTheirFormats()
        {
            Assert.Equal(Resources.String_SD_SC_ITDService_AgentExpired, MessageUtility.GetMessageInfoFormatByID(AgentPresence.ItdServiceWatchdog));
            Assert.Equal(Resources.String_TI_Balloon_SAT_Firewall, MessageUtility.GetEventInfoFormatByID(AgentPresence.ItdFirewallWatchdog));
            Assert.Contains("{1}", MessageUtility.GetEventInfoFormatByID("SHM_POLICY_ENABLED"));
            Assert.NotEmpty(MessageUtility.GetMessageInfoFormatByID("POWER_NONBIZ_ON"));
            Assert.Null(MessageUtility.GetMessageParamByID("NO_SUCH_ID"));
        }

        /// <summary>
        /// Application_Startup compares each argument in lower case with these switches.
        /// </summary>
        [Fact]
        public void TheStartupSwitchesMatchAnArgumentInAnyCase()
        {
            foreach (string name in new[] { "LaunchedByTaskScheduleParam", "LaunchedByInstallerParam", "LaunchedByITDConfigParam", "LaunchedByAmtConfigParam" })
            {
                string value = (string)typeof(ITDUIConstants).GetField(name, BindingFlags.Public | BindingFlags.Static).GetValue(null);
                Assert.Equal(value.ToUpper().ToLower(), value);
            }
        }
    }
}

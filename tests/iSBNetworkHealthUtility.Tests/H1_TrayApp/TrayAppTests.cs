/*
 * Checks that MessageUtility turns event and message IDs into the text held in the project
 * resources. It covers event parameters, the message and event formats of the watchdogs and
 * policies, and the null answer for an unknown ID.
 */
using iSBNetworkHealthUtility.Properties;
using MelsaVex.Helper.Constant;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.TrayApp
{
    public class TrayAppTests
    {
        [Theory]
        [InlineData("ITDServiceEvent", "String_ProductName_ITDService")]
        [InlineData("APP_STOP", "String_TI_Balloon_Param_APP_STOP")]
        public void AnEventParameterIdIsResolvedToItsText(string id, string resource)
        {
            // The expected text is read by resource name through the resource manager, so the test
            // follows the resource file rather than a fixed string.
            Assert.Equal(Resources.ResourceManager.GetString(resource), MessageUtility.GetEventParamByID(id));
            // A missing resource and a failed lookup would both give null and still pass the
            // equality check, so this also requires real text.
            Assert.NotEmpty(MessageUtility.GetEventParamByID(id));
        }

        [Fact]
        public void MessageIdsOfTheWatchdogsAndServicesHaveTheirFormats()
        {
            Assert.Equal(Resources.String_SD_SC_ITDService_AgentExpired, MessageUtility.GetMessageInfoFormatByID(AgentPresence.ItdServiceWatchdog));
            Assert.Equal(Resources.String_TI_Balloon_SAT_Firewall, MessageUtility.GetEventInfoFormatByID(AgentPresence.ItdFirewallWatchdog));
            // This event format needs at least a second placeholder, {1}.
            Assert.Contains("{1}", MessageUtility.GetEventInfoFormatByID("SHM_POLICY_ENABLED"));
            Assert.NotEmpty(MessageUtility.GetMessageInfoFormatByID("POWER_NONBIZ_ON"));
            // An unknown ID returns null rather than throwing.
            Assert.Null(MessageUtility.GetMessageParamByID("NO_SUCH_ID"));
        }
    }
}

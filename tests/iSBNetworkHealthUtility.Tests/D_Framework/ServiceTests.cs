/*
 * Tests two parts of the service assembly: the non-public filter that decides which incoming WCF
 * messages are accepted, and HVUserPrivilege, which derives the service working mode from the
 * privilege settings and the logged-on users. The privilege settings are kept as registry values
 * under UserPrivilege. The constructor saves the three values these tests touch, and Dispose
 * writes them back, deleting those that were null. xUnit creates a new instance for each test
 * case, so the save and restore happen around every case.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Setting;
using MelsaVex.Service.UserPrivilege;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Framework
{
    [Collection("D_Framework.Serial")]
    public class ServiceTests : IDisposable
    {
        // The privilege setting lives in the registry; the values written here are put back afterwards.
        private static readonly string[] TouchedValues = { UserPrivilegeSubkey.UserMode, "SB_Owner", UserPrivilegeSubkey.IsMyNetworkChecked };
        /// <summary>
        /// Parallel to TouchedValues by index; Dispose treats a null entry as a value to delete.
        /// </summary>
        private readonly object[] m_savedValues = new object[TouchedValues.Length];

        public ServiceTests()
        {
            for (int i = 0; i < TouchedValues.Length; i++)
            {
                m_savedValues[i] = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, "UserPrivilege", TouchedValues[i]);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < TouchedValues.Length; i++)
            {
                // A null saved value is deleted instead of written back as null.
                if (m_savedValues[i] == null)
                    RegistrySettingMethod.DeleteValue(RegistrySettingCatalog.CommonSetting, "UserPrivilege", TouchedValues[i]);
                else
                    RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, "UserPrivilege", TouchedValues[i], m_savedValues[i]);
            }
        }

        // 192.0.2.1 is a documentation address (RFC 5737); the message is built here and nothing is sent.
        [Theory]
        [InlineData("127.0.0.1", "http://localhost:8731/ITDService", true)]
        [InlineData("::1", "http://127.0.0.1/ITDService", true)]
        [InlineData("::ffff:127.0.0.1", "http://LOCALHOST/ITDService", true)]
        [InlineData("192.0.2.1", "http://localhost:8731/ITDService", false)]
        [InlineData("127.0.0.1", "http://192.0.2.1:8731/ITDService", false)]
        [InlineData("127.0.0.1", null, false)]
        public void MatchLocalAddressFilter_AcceptsOnlyLoopbackMessagesToThisMachine(string from, string to, bool expected)
        {
            // The filter type is not public, so it is looked up by name, and Activator is told to
            // accept a non-public constructor.
            Type filterType = typeof(HVUserPrivilege).Assembly.GetType("MelsaVex.Service.MatchLocalAddressFilter");
            MessageFilter filter = (MessageFilter)Activator.CreateInstance(filterType, true);
            // SOAP 1.2 with WS-Addressing allows a To header to be set; when to is null the header
            // stays unset, and that row expects a refusal.
            Message message = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:Query");
            if (to != null)
            {
                message.Headers.To = new Uri(to);
            }
            message.Properties.Add(RemoteEndpointMessageProperty.Name, new RemoteEndpointMessageProperty(from, 50000));

            Assert.Equal(expected, filter.Match(message));
        }

        [Theory]
        [InlineData(HVPUserMode.AdvanceMode, false, "bob", ServiceWorkingMode.Advance)]
        [InlineData(HVPUserMode.StandardMode, true, "bob", ServiceWorkingMode.Advance)]
        [InlineData(HVPUserMode.StandardMode, false, "ALICE", ServiceWorkingMode.Standard)]
        [InlineData(HVPUserMode.StandardMode, false, "bob", ServiceWorkingMode.Unknown)]
        public void HVUserPrivilege_WorkingModeFollowsTheLoggedOnUsers(HVPUserMode mode, bool myNetwork, string user, ServiceWorkingMode expected)
        {
            // The owner name is stored in lower case; the row that logs on the same name in upper
            // case expects Standard, so the owner match ignores case.
            HVPrivilegeSetting setting = new HVPrivilegeSetting();
            setting.UserMode = mode;
            setting.SB_Owner = "alice";
            setting.IsMyNetworkChecked = myNetwork;
            HVUserPrivilege privilege = new HVUserPrivilege();
            // No user has logged on yet, so every row starts from Unknown.
            Assert.Equal(ServiceWorkingMode.Unknown, privilege.UpdateServiceWorkingMode());

            // Expected modes: AdvanceMode gives Advance for any user; StandardMode gives Advance
            // with the network option checked, Standard for the owner, and Unknown for anyone
            // else.
            privilege.UpdateUserStatus(user, UserStatus.LoggedOn, 2);
            Assert.Equal(expected, privilege.UpdateServiceWorkingMode());

            // Marking the same user Stale returns the mode to Unknown, so only users in the
            // LoggedOn state count.
            privilege.UpdateUserStatus(user, UserStatus.Stale, 2);
            Assert.Equal(ServiceWorkingMode.Unknown, privilege.UpdateServiceWorkingMode());
        }
    }
}

using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MelsaVex.Helper.Backup;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Helper
{
    public class HelperTests : IDisposable
    {
        // The settings these tests write are put back afterwards, for the other tests that read them.
        private static readonly string[][] TouchedValues =
        {
            new[] { "APSettings", "ProvisionPhase" }, new[] { "APSettings", "AgentPresenceAccount" },
            new[] { "UserPrivilege", "UserMode" }, new[] { "UserPrivilege", "SB_Owner" }, new[] { "UserPrivilege", "IsMyComputerChecked" },
            new[] { "UI", "IsPrivilegeSettingDisabled" }, new[] { "UI", "ProvisionAmtPermissioin" }, new[] { "DiscoveryScope", "ScanRange" }
        };
        private readonly object[] m_savedValues = new object[TouchedValues.Length];

        public HelperTests()
        {
            for (int i = 0; i < TouchedValues.Length; i++)
            {
                m_savedValues[i] = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, TouchedValues[i][0], TouchedValues[i][1]);
            }
        }

        public void Dispose()
        {
            for (int i = 0; i < TouchedValues.Length; i++)
            {
                if (m_savedValues[i] == null)
                    RegistrySettingMethod.DeleteValue(RegistrySettingCatalog.CommonSetting, TouchedValues[i][0], TouchedValues[i][1]);
                else
                    RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, TouchedValues[i][0], TouchedValues[i][1], m_savedValues[i]);
            }
        }

        [Fact]
        public void LogLinesReachTheLogFileAndAFormatWithoutArgumentsIsWrittenAsIs()
        {
            string marker = Guid.NewGuid().ToString();
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.INFORM, "HelperTests", "value {0}", marker);
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.ERR, "HelperTests", "{0} " + marker);

            string logFile = Path.Combine(Path.GetDirectoryName(typeof(ISBNHULogger).Assembly.Location), "ISBNHU.log");
            string text = File.ReadAllText(logFile);
            Assert.Contains("[INFO]", text);
            Assert.Contains("HelperTests: value " + marker, text);
            Assert.Contains("[ERROR]", text);
            Assert.Contains("HelperTests: {0} " + marker, text);
        }

        [Fact]
        public void SettingsWrittenAreReadBackByNewObjects()
        {
            string permission = "cancel-" + Guid.NewGuid();
            new UISetting().ProvisionAmtPermissioin = permission;
            new UISetting().IsPrivilegeSettingDisabled = true;
            Assert.Equal(permission, new UISetting().ProvisionAmtPermissioin);
            Assert.True(new UISetting().IsPrivilegeSettingDisabled);

            HVPrivilegeSetting privilege = new HVPrivilegeSetting();
            privilege.UserMode = HVPUserMode.ePowerUserMode;
            privilege.SB_Owner = "owner";
            privilege.IsMyComputerChecked = true;
            HVPrivilegeSetting reread = new HVPrivilegeSetting();
            Assert.Equal(HVPUserMode.StandardMode, reread.UserMode);
            Assert.Equal("owner", reread.SB_Owner);
            Assert.True(reread.IsMyComputerChecked);
        }

        [Fact]
        public void DiscoveryScopesRoundTrip()
        {
            DiscoveryRange range = new DiscoveryRange();
            range.StartIP = "10.1.2.0";
            range.EndIP = "10.1.2.255";
            range.SourceIP = "0.0.0.0";
            new DiscoveryScopeSettings().SetDiscoveryScopes(new ArrayList { range });

            ArrayList ranges = new DiscoveryScopeSettings().GetDiscoveryScopes();
            DiscoveryRange read = Assert.IsType<DiscoveryRange>(Assert.Single(ranges));
            Assert.Equal("10.1.2.0", read.StartIP);
            Assert.Equal("10.1.2.255", read.EndIP);
            Assert.Equal("0.0.0.0", read.SourceIP);
        }

        [Fact]
        public void AWizardsSuccessIsKeptAsProvisionOkForTheService()
        {
            AmtProvUtility.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionSuccessful;

            // The security monitor waits for exactly this text.
            Assert.Equal("provisionok", new APSettings().ProvisionPhase.ToLower());
            Assert.Equal(AmtProvUtility.enumAPPhase.ClearState, AmtProvUtility.ProvisionPhase);
        }

        [Theory]
        [InlineData(AmtProvUtility.enumAPPhase.phase1End, "provisionStart")]
        [InlineData(AmtProvUtility.enumAPPhase.phase2Ok, "APPhase_Amt3InUsbPw")]
        [InlineData(AmtProvUtility.enumAPPhase.phase2Error, "provisionFail")]
        public void APhaseWrittenByOneWizardIsReadInAnothersWords(AmtProvUtility.enumAPPhase written, string readAs)
        {
            AmtProvUtility.ProvisionPhase = written;

            Assert.Equal((AmtProvUtility.enumAPPhase)Enum.Parse(typeof(AmtProvUtility.enumAPPhase), readAs), AmtProvUtility.ProvisionPhase);
        }

        [Fact]
        public void PhasesAreOrderedAsTheWizardsCompareThem()
        {
            // Once the admin password blob is kept, the password counts as protected.
            Assert.True(AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw > AmtProvUtility.enumAPPhase.ScheduleTask);
            Assert.True(AmtProvUtility.enumAPPhase.phase2Ok > AmtProvUtility.enumAPPhase.app_PreCheck);
            // Only a provisioning past the configuration server is resumed.
            Assert.True(AmtProvUtility.enumAPPhase.provisionReady < AmtProvUtility.enumAPPhase.apPhaseConfigServerOk);
            Assert.True(AmtProvUtility.enumAPPhase.provisionSuccessful > AmtProvUtility.enumAPPhase.apPhaseConfigServerOk);
        }

        [Fact]
        public void MachineAccountsAreTheSameOnEveryCallAndAcceptableToAmt()
        {
            string name1 = null, password1 = null, name2 = null, password2 = null, rmName = null, rmPassword = null;
            AmtProvUtility.GenerateAgentPresenceAccount(ref name1, ref password1);
            AmtProvUtility.GenerateAgentPresenceAccount(ref name2, ref password2);
            AmtProvUtility.GenerateRemediationAccount(ref rmName, ref rmPassword);

            Assert.Equal(name1, name2);
            Assert.Equal(password1, password2);
            Assert.NotEqual(name1, rmName);
            Assert.True(name1.Length <= 16);
            Assert.True(AmtProvUtility.CheckPasswordComplexity(password1));
            Assert.True(AmtProvUtility.CheckPasswordComplexity(rmPassword));
        }

        [Fact]
        public void CheckAmtAccountMakesAWeakAccountAcceptableTheSameWayEachTime()
        {
            string name = "a-monitor-account-name", password = "weak";
            string name2 = name, password2 = password;
            AmtProvUtility.CheckAmtAccount(ref name, ref password);
            AmtProvUtility.CheckAmtAccount(ref name2, ref password2);

            Assert.Equal(16, name.Length);
            Assert.True(AmtProvUtility.CheckPasswordComplexity(password));
            Assert.Equal(password, password2);

            string strong = "Str0ng!Pass";
            AmtProvUtility.CheckAmtAccount(ref name, ref strong);
            Assert.Equal("Str0ng!Pass", strong);
        }

        [Fact]
        public void AgentPresenceAccountIsFoundOnlyOnceTheWizardStoredIt()
        {
            RegistrySettingMethod.DeleteValue(RegistrySettingCatalog.CommonSetting, "APSettings", "AgentPresenceAccount");
            string name = null, password = null;
            Assert.False(AmtProvUtility.GetAgentPresenceAccount(ref name, ref password));

            // As the wizard stores it.
            byte[] blob = AmtProvUtility.ProtectData(Encoding.Unicode.GetBytes("ITD:agent:Pa55:word!"), DataProtectionScope.LocalMachine);
            RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, "APSettings", "AgentPresenceAccount", blob);

            Assert.True(AmtProvUtility.GetAgentPresenceAccount(ref name, ref password));
            Assert.Equal("agent", name);
            Assert.Equal("Pa55:word!", password);
        }

        [Fact]
        public void AdminPasswordBlobsOpenOnlyWithTheSameAnswers()
        {
            byte[] key = AmtProvUtility.Generate3PDSPassword("Blue", " cat ", "1999");
            byte[] sameKey = AmtProvUtility.Generate3PDSPassword("blue", "cat", "1999");
            byte[] otherKey = AmtProvUtility.Generate3PDSPassword("red", "cat", "1999");

            string password = null;
            byte[] blob = AmtProvUtility.GenerateAdminPasswordBlob("Adm1n!pw", key);
            Assert.True(AmtProvUtility.GetAdminPasswordStringFromBlob(blob, ref password, sameKey));
            Assert.Equal("Adm1n!pw", password);
            Assert.False(AmtProvUtility.GetAdminPasswordStringFromBlob(blob, ref password, otherKey));

            string backup = null;
            byte[] blobEx = AmtProvUtility.GenerateAdminPasswordBlobEx("Adm1n!pw", key);
            Assert.True(AmtProvUtility.GetAdminPasswordStringFromBlobEx(blobEx, ref backup, key));
            Assert.Equal("Adm1n!pw", backup);
            Assert.False(AmtProvUtility.GetAdminPasswordStringFromBlob(blobEx, ref backup, key));
        }

        [Theory]
        [InlineData(-1, ITDUsage.USBBlocking, PSkuErrorCode.ITDServiceNotStarted)]
        [InlineData(0x01, ITDUsage.USBBlock, PSkuErrorCode.NoError)]
        [InlineData(0x01, ITDUsage.SoftwareHealthMonitor, PSkuErrorCode.NOT_SUPPORTED)]
        [InlineData(0x0901, ITDUsage.SecurityMonitor, PSkuErrorCode.AMTError)]
        public void PlatformSkuTellsWhetherAUsageIsAvailable(int sku, ITDUsage usage, PSkuErrorCode expected)
        {
            Assert.Equal(expected, PlatformSKU.IsUsageAvailable(sku, usage));
        }

        [Theory]
        [InlineData("255", true)]
        [InlineData("256", false)]
        [InlineData("", false)]
        [InlineData("1a", false)]
        public void IpSegmentIsAnOctet(string text, bool valid)
        {
            Assert.Equal(valid, InputValidator.IsValidIPSegment(text));
        }

        [Fact]
        public void BackupInfoCrossesMachinesAsXml()
        {
            SystemBackupInfo info = new SystemBackupInfo();
            info.isSupported = true;
            info.curDate = new DateTime(2010, 5, 10, 12, 0, 0);
            ISBNHUMessageInfo msg = new ISBNHUMessageInfo();
            msg.messageInfoID = MsBackupInfoId.Success;
            msg.eventSeverity = enumEventSeverity.Information;
            msg.datetime = new DateTime(2010, 5, 9, 8, 0, 0);
            info.events.Add(msg);

            SystemBackupInfo read = SystemBackupInfo.Deserialize(SystemBackupInfo.Serialize(info));

            Assert.True(read.isSupported);
            Assert.Equal(info.curDate, read.curDate);
            ISBNHUMessageInfo readMsg = Assert.IsType<ISBNHUMessageInfo>(Assert.Single(read.events));
            Assert.Equal(MsBackupInfoId.Success, readMsg.messageInfoID);
            Assert.Equal(enumEventSeverity.INFORMATIONAL, readMsg.eventSeverity);
            Assert.Null(SystemBackupInfo.Deserialize("not xml"));
        }
    }
}

/*
 * Exercises the shared helper library: the file logger, registry-backed settings, the AMT account
 * and password utilities, the platform SKU check and the XML form of backup info. xUnit builds a
 * new HelperTests for each test and disposes it afterwards. The constructor therefore reads every
 * registry value in TouchedValues before a test runs, and Dispose writes each one back, or deletes
 * it where the saved value was null. Tests that write settings leave the registry as they found
 * it, with no order needed between them.
 */
using System;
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
            new[] { "UserPrivilege", "UserMode" }, new[] { "UserPrivilege", "SB_Owner" }, new[] { "UserPrivilege", "IsMyComputerChecked" }
        };
        /// <summary>
        /// Slot i holds the value named by TouchedValues[i], section then name, as read before the
        /// test.
        /// </summary>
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
                // A null read is taken as an absent value, so a value the test created is deleted
                // rather than written back as null.
                if (m_savedValues[i] == null)
                    RegistrySettingMethod.DeleteValue(RegistrySettingCatalog.CommonSetting, TouchedValues[i][0], TouchedValues[i][1]);
                else
                    RegistrySettingMethod.SetValue(RegistrySettingCatalog.CommonSetting, TouchedValues[i][0], TouchedValues[i][1], m_savedValues[i]);
            }
        }

        [Fact]
        public void LogLinesReachTheLogFileAndAFormatWithoutArgumentsIsWrittenAsIs()
        {
            // A fresh GUID makes the expected lines unique, so text left in the log by earlier
            // runs cannot satisfy the checks.
            string marker = Guid.NewGuid().ToString();
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.INFORM, "HelperTests", "value {0}", marker);
            // No arguments follow this format, and string.Format would throw on its {0}; the
            // assertion below expects the text written unchanged, braces included.
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.ERR, "HelperTests", "{0} " + marker);

            string logFile = Path.Combine(Path.GetDirectoryName(typeof(ISBNHULogger).Assembly.Location), "ISBNHU.log");
            string text = File.ReadAllText(logFile);
            // Levels appear in the file as [INFO] and [ERROR], not by their enum names INFORM and
            // ERR.
            Assert.Contains("[INFO]", text);
            Assert.Contains("HelperTests: value " + marker, text);
            Assert.Contains("[ERROR]", text);
            Assert.Contains("HelperTests: {0} " + marker, text);
        }

        [Fact]
        public void SettingsWrittenAreReadBackByNewObjects()
        {
            // No save call is made, so each property set must reach the registry at once for the
            // second object to read it.
            HVPrivilegeSetting privilege = new HVPrivilegeSetting();
            privilege.UserMode = HVPUserMode.StandardMode;
            privilege.SB_Owner = "owner";
            privilege.IsMyComputerChecked = true;
            HVPrivilegeSetting reread = new HVPrivilegeSetting();
            Assert.Equal(HVPUserMode.StandardMode, reread.UserMode);
            Assert.Equal("owner", reread.SB_Owner);
            Assert.True(reread.IsMyComputerChecked);
        }

        [Fact]
        public void AWizardsSuccessIsKeptAsProvisionOkForTheService()
        {
            AmtProvUtility.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionSuccessful;

            // The security monitor waits for exactly this text.
            Assert.Equal("provisionok", new APSettings().ProvisionPhase.ToLower());
            // Reading the phase back gives ClearState, not the provisionSuccessful just set, while
            // the stored text stays provisionok.
            Assert.Equal(AmtProvUtility.enumAPPhase.ClearState, AmtProvUtility.ProvisionPhase);
        }

        [Fact]
        public void MachineAccountsAreTheSameOnEveryCallAndAcceptableToAmt()
        {
            string name1 = null, password1 = null, name2 = null, password2 = null, rmName = null, rmPassword = null;
            // Two calls in a row must give the same name and password, and the remediation account
            // must differ from this one.
            AmtProvUtility.GenerateAgentPresenceAccount(ref name1, ref password1);
            AmtProvUtility.GenerateAgentPresenceAccount(ref name2, ref password2);
            AmtProvUtility.GenerateRemediationAccount(ref rmName, ref rmPassword);

            Assert.Equal(name1, name2);
            Assert.Equal(password1, password2);
            Assert.NotEqual(name1, rmName);
            // The agent presence account name is held to at most 16 characters.
            Assert.True(name1.Length <= 16);
            Assert.True(AmtProvUtility.CheckPasswordComplexity(password1));
            Assert.True(AmtProvUtility.CheckPasswordComplexity(rmPassword));
        }

        [Fact]
        public void CheckAmtAccountMakesAWeakAccountAcceptableTheSameWayEachTime()
        {
            // The 22-character name must come back as exactly 16 characters, and the weak password
            // must be replaced by one that passes CheckPasswordComplexity; two runs on the same
            // input must give the same password.
            string name = "a-monitor-account-name", password = "weak";
            string name2 = name, password2 = password;
            AmtProvUtility.CheckAmtAccount(ref name, ref password);
            AmtProvUtility.CheckAmtAccount(ref name2, ref password2);

            Assert.Equal(16, name.Length);
            Assert.True(AmtProvUtility.CheckPasswordComplexity(password));
            Assert.Equal(password, password2);

            // A password that already passes the check is kept unchanged.
            string strong = "Str0ng!Pass";
            AmtProvUtility.CheckAmtAccount(ref name, ref strong);
            Assert.Equal("Str0ng!Pass", strong);
        }

        [Fact]
        public void AgentPresenceAccountIsFoundOnlyOnceTheWizardStoredIt()
        {
            // Deleting first makes the not-found case independent of what earlier tests or the
            // machine left in the registry.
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
        public void TheAdminPasswordBlobKeptOnDiskOpensOnlyWithTheSameAnswers()
        {
            // Answers that differ only in case and surrounding spaces (Blue and blue, " cat " and
            // cat) open the blob, while a different first answer makes the call return false.
            byte[] blobEx = AmtProvUtility.GenerateAdminPasswordBlobEx("Adm1n!pw", AmtProvUtility.Generate3PDSPassword("Blue", " cat ", "1999"));

            string backup = null;
            Assert.True(AmtProvUtility.GetAdminPasswordStringFromBlobEx(blobEx, ref backup, AmtProvUtility.Generate3PDSPassword("blue", "cat", "1999")));
            Assert.Equal("Adm1n!pw", backup);
            Assert.False(AmtProvUtility.GetAdminPasswordStringFromBlobEx(blobEx, ref backup, AmtProvUtility.Generate3PDSPassword("red", "cat", "1999")));
        }

        /// <summary>
        /// Each row pairs a SKU value and a usage with the expected result; the same SKU 0x01
        /// allows USBBlock but not SoftwareHealthMonitor.
        /// </summary>
        [Theory]
        [InlineData(-1, ITDUsage.USBBlocking, PSkuErrorCode.ITDServiceNotStarted)]
        [InlineData(0x01, ITDUsage.USBBlock, PSkuErrorCode.NoError)]
        [InlineData(0x01, ITDUsage.SoftwareHealthMonitor, PSkuErrorCode.NOT_SUPPORTED)]
        [InlineData(0x0901, ITDUsage.SecurityMonitor, PSkuErrorCode.AMTError)]
        public void PlatformSkuTellsWhetherAUsageIsAvailable(int sku, ITDUsage usage, PSkuErrorCode expected)
        {
            Assert.Equal(expected, PlatformSKU.IsUsageAvailable(sku, usage));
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

            // Serialize gives a string that Deserialize turns back into an object; text that is
            // not XML gives null instead of an exception.
            SystemBackupInfo read = SystemBackupInfo.Deserialize(SystemBackupInfo.Serialize(info));

            Assert.True(read.isSupported);
            Assert.Equal(info.curDate, read.curDate);
            // events holds untyped items, so the single entry is checked for its type before use.
            ISBNHUMessageInfo readMsg = Assert.IsType<ISBNHUMessageInfo>(Assert.Single(read.events));
            Assert.Equal(MsBackupInfoId.Success, readMsg.messageInfoID);
            // Written as Information and compared with INFORMATIONAL: Assert.Equal on enums passes
            // only if both names carry the same value.
            Assert.Equal(enumEventSeverity.INFORMATIONAL, readMsg.eventSeverity);
            Assert.Null(SystemBackupInfo.Deserialize("not xml"));
        }
    }
}

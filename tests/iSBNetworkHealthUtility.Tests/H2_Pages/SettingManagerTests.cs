/*
 * Round-trips settings through SettingManager against stores that stay in place between tests: the
 * UI privilege flag, the compliance rule engine, the USB block policy and the power usage
 * configuration. The main test writes a known state A to each store and exports the chosen
 * sections. It enumerates the file, switches every store to state B, then imports. It then checks
 * that state A is back and that the backup file holds state B. A second test checks that files
 * without a settings root are refused.
 */
using System;
using System.Collections;
using System.IO;
using ISBNetworkHealthUtility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using MelsaVex.Provider.ConfigProvider;
using Xunit;
using Manager = ISBNetworkHealthUtility.SettingManager.SettingManager;

namespace iSBNetworkHealthUtility.Tests.Pages
{
    // The settings, rule store and USB driver are shared by the whole test run, so these tests run alone.
    [CollectionDefinition("SettingsStore", DisableParallelization = true)]
    public class SettingsStoreCollection
    {
    }

    [Collection("SettingsStore")]
    public class SettingManagerTests
    {
        /// <summary>
        /// GetSecurityRule fills four flags by ref. Index 0 to 3 matches the argument order of
        /// SetSecurityRule, so after SetSecurityRule(true, false, true, false), Rule(0) is true and
        /// Rule(1) is false.
        /// </summary>
        private static bool Rule(int index)
        {
            bool[] rule = new bool[4];
            ComplianceRuleEngine.GetEngine().GetSecurityRule(ref rule[0], ref rule[1], ref rule[2], ref rule[3]);
            return rule[index];
        }

        /// <summary>
        /// Only isEnabled varies. The business hour definition is always NormalBusinessHour with 1
        /// and 5.
        /// </summary>
        private static void SetPower(bool bEnabled)
        {
            PowerUsageConfigDataObject power = new PowerUsageConfigDataObject();
            power.bhDef = new HVBizHourDef(HVBizHourType.NormalBusinessHour, 1, 5);
            power.bhDef.isEnabled = bEnabled;
            new PowerUsageProvider().SetConfiguration(null, power);
        }

        [Fact]
        public void ChosenSectionsAreExportedEnumeratedAndImportedBackAfterTheCurrentOnesAreBackedUp()
        {
            // The backup file receives the settings that are current when the import runs.
            string file = Path.GetTempFileName(), backup = Path.GetTempFileName();
            try
            {
                UISetting ui = new UISetting();
                ComplianceRuleEngine engine = ComplianceRuleEngine.GetEngine();
                IntelUSBProvider usb = new IntelUSBProvider();
                ui.IsPrivilegeSettingDisabled = false;
                engine.SetSecurityRule(true, false, true, false);
                usb.SetBlockPolicy(0x80000021u, 1u);
                SetPower(true);

                // Each key picks one export section, with true as its value. Four sections here
                // give four entries on enumeration.
                Hashtable chosen = new Hashtable();
                chosen[ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt] = true;
                chosen[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList] = true;
                chosen[ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking] = true;
                chosen[ExportImportSettingsDataFieldConstant.MyComputer_PowerUsage] = true;
                Manager.ExportSettings(file, chosen);

                Hashtable map = new Hashtable();
                Assert.True(Manager.EnumerateSettingsFromFile(file, ref map));
                Assert.Equal(4, map.Count);
                // The security center section is looked up by its lower-cased key. Its rule values
                // are stored as strings such as "True".
                Hashtable rule = (Hashtable)((Hashtable)map[ExportImportSettingsDataFieldConstant.Settings_MyNetwork_SecurityCenterList.ToLower()])[ExportImportSettingsDataFieldConstant.SecurityCenterComplianceRule];
                Assert.Equal("True", rule[ComplianceRuleSubkey.AntiVirus]);
                // 0x80000021 is above int.MaxValue. The unchecked cast gives -2147483615, the int
                // that the enumerated map holds for this mask.
                Assert.Equal(unchecked((int)0x80000021u), (int)((Hashtable)map[ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking])[USBBlockingsSubkey.BlockMask]);

                // Every section moves to state B so that the import has something to undo in each
                // store.
                ui.IsPrivilegeSettingDisabled = true;
                engine.SetSecurityRule(false, true, false, true);
                usb.SetBlockPolicy(0x4u, 1u);
                SetPower(false);

                // The import applies state A from the map and writes the state B values to the
                // backup file.
                Manager.ImportSettings(ref map, backup);

                Assert.False(new UISetting().IsPrivilegeSettingDisabled);
                Assert.True(Rule(0) && !Rule(1) && Rule(2) && !Rule(3));
                // GetBlockPolicy returns the uint mask, so it compares directly with 0x80000021u.
                Assert.Equal(0x80000021u, new IntelUSBProvider().GetBlockPolicy());
                Assert.True(((PowerUsageConfigDataObject)new PowerUsageProvider().GetConfiguration(null)).bhDef.isEnabled);
                Hashtable saved = new Hashtable();
                // The backup is read back in the same format as an export, which shows what the
                // import replaced.
                Assert.True(Manager.EnumerateSettingsFromFile(backup, ref saved));
                Assert.Equal("True", ((Hashtable)saved[ExportImportSettingsDataFieldConstant.Settings_MyComputer_DisableLocalMgmt])[UISubkey.IsPrivilegeSettingDisabled]);
                Assert.Equal(4, (int)((Hashtable)saved[ExportImportSettingsDataFieldConstant.MyComputer_USBBlocking])[USBBlockingsSubkey.BlockMask]);
            }
            finally
            {
                // Runs even when an assertion fails, so the temp files never linger.
                File.Delete(file);
                File.Delete(backup);
            }
        }

        /// <summary>
        /// A well-formed XML file with another root and plain text are both refused. The call
        /// returns false and does not throw.
        /// </summary>
        [Theory]
        [InlineData("<OtherSettings />")]
        [InlineData("not a settings file")]
        public void AFileThatIsNotASettingsFileIsRefused(string content)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, content);
                Hashtable map = new Hashtable();
                Assert.False(Manager.EnumerateSettingsFromFile(file, ref map));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}

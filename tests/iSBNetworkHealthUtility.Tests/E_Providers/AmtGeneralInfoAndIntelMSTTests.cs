/*
 * Runs two providers through the manager against simulated hardware. AmtDevice.Reset yields a
 * fresh simulated management engine whose properties the general-info provider reports. A
 * storage-manager registry value and the USBObjCreator.RaidInstalled flag feed the IntelMST
 * provider. The AmtDevice collection keeps these tests from running beside others that reset the
 * same device.
 */
using BelteTix.QueryProvider;
using ManageabilityStack;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Utility;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Management;
using Microsoft.Win32;
using UDMService;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Providers
{
    [Collection("AmtDevice")]
    public class AmtGeneralInfoAndIntelMSTTests
    {
        [Theory]
        [InlineData(true, "True", "6.0", "True", "2")]
        [InlineData(false, "False", "0.0", null, null)]
        public void AmtGeneralInfoReportsTheSimulatedEngine(bool amt, string support, string version, string enabled, string state)
        {
            // Reset first so settings from an earlier test do not leak into this one.
            AmtDevice device = AmtDevice.Reset();
            device.Chipset = "QM57";
            // One flag drives presence, driver and enabled state together; with false the provider
            // is expected to report "False", version "0.0", and null enabled, provisioning and SKU
            // values.
            device.Present = device.DriverInstalled = device.Enabled = amt;
            device.Version = "6.0.30";
            device.Sku = AMTSKU.AMTSKUTYPE_AMT;
            device.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Provisioned;
            IBaseProvider provider = ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.AmtGeneralInfo);

            var info = (AmtGeneralInfoDataObject)provider.GetConfiguration(null);
            var compliance = (AmtGeneralInfoComplianceObject)provider.GetComplianceInfo(null, System.DateTime.Now, System.DateTime.Now);

            // Arrays are compared element by element, so one assert covers all four fields.
            Assert.Equal(new[] { support, version, enabled, state }, new[] { info.AmtSupport, info.AmtVersion, info.AmtEnabled, info.ProvisionState });
            Assert.Equal(amt ? AMTSKU.AMTSKUTYPE_AMT.ToString() : null, compliance.AmtSku);
        }

        [Theory]
        [InlineData("success", true)]
        [InlineData("success\0", true)]
        [InlineData("Success", false)]
        public void IntelMSTIsAvailableWhenTheStorageManagerRecordsASuccessfulInstall(string install, bool expected)
        {
            // CreateSubKey opens the key if it exists, so each row overwrites the same install
            // value.
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Intel\Intel Matrix Storage Manager"))
            {
                key.SetValue("install", install);
            }
            USBObjCreator.RaidInstalled = true;
            IBaseProvider provider = ISBNHUProviderManager.GetManager().GetProvider(ISBNHUProviderType.IntelMST);

            // The rows show a case-sensitive match: "success" and "success" followed by a NUL both
            // count, but "Success" does not.
            Assert.Equal(expected, provider.IsProviderAvailable());
            var backup = (BackupComplianceObject)provider.GetComplianceInfo(new InventoryQueryContext(), System.DateTime.Now, System.DateTime.Now);
            Assert.Equal(expected, backup.bIMSInstalled);
            // RAID capability follows RaidInstalled alone and is true in every row, whatever the
            // install value.
            Assert.True(backup.bRAIDCapable);
        }
    }
}

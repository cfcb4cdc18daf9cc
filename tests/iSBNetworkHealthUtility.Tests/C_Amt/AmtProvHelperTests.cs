/*
 * Drives the AMT helper classes against the simulated device in ManageabilityStack. Every test
 * first resets the device through AmtDevice.Reset, directly or through ProvisionedDevice, then
 * sets the chipset, driver, provisioning state or users for the case at hand. The helpers then
 * connect on port 16992 as admin or another account, read and write the user list and the MEBx
 * storage block, decide whether the AMT tool may be launched, and recover the admin password from
 * the stored blob using the three answers. The device is one shared object, so these tests and
 * AMTQueryProviderTests join the AmtDevice collection, which turns off parallel runs across them.
 */
using System;
using System.Linq;
using System.Threading;
using AmtProvHelper;
using ManageabilityStack;
using ManageabilityStack.AmtSecurityAdmin;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using PlatformDetectionWrapper;
using Xunit;
using LaunchResult = AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult;
using LaunchError = AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode;
using ProvState = ManageabilityStack.HeciMeInfo.ProvisioningStateEnum;
using Phase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase;

namespace iSBNetworkHealthUtility.Tests.Amt
{
    /// <summary>Tests that set the one simulated AMT device (ManageabilityStack.AmtDevice) join this collection.</summary>
    [CollectionDefinition("AmtDevice", DisableParallelization = true)]
    public class AmtDeviceCollection
    {
    }

    [Collection("AmtDevice")]
    public class AmtProvHelperTests
    {
        /// <summary>
        /// Also used in InlineData, so it must stay a compile-time constant.
        /// </summary>
        private const string AdminPassword = "P@ssw0rd1";

        /// <summary>A provisioned AMT 6 device on a QM57 platform with its driver, holding the remediation account.</summary>
        private static AmtDevice ProvisionedDevice()
        {
            AmtDevice d = AmtDevice.Reset();
            d.Chipset = "QM57";
            d.Present = true;
            d.DriverInstalled = true;
            d.Enabled = true;
            d.Version = "6.0.30";
            d.Sku = AMTSKU.AMT;
            d.ProvisioningState = ProvState.Provisioned;
            d.AdminPassword = AdminPassword;
            // The remediation account is generated by AmtProvUtility and gets every permission but
            // only the HwInfo realm.
            string name = string.Empty, password = string.Empty;
            AmtProvUtility.GenerateRemediationAccount(ref name, ref password);
            d.Users.Add(new AmtUserAcl(name, password, AccessPermissionType.All, new[] { AmtUserAclRealm.HwInfo }));
            return d;
        }

        /// <summary>Writes the MEBx block the way the wizard stores the admin password blob.</summary>
        private static void WriteMebxBlock(byte[] data)
        {
            // Needs the device from ProvisionedDevice, since it logs on as admin with
            // AdminPassword. The enterprise entry, FPACL entry and allocation must run in that
            // order, because the block to write only exists once AllocateBlock returns it.
            AmtSystem amt = AmtGeneralHelper.ConnectToAmt(true, string.Empty, 16992, "admin", AdminPassword);
            amt.Storage.AddEnterpriseEntry(Constant.Pds_enterprise);
            amt.Storage.AddStorageFpaclEntry(Constant.Pds_vendor, Constant.Pds_application, 0x30000u);
            AmtStorageBlock block;
            amt.Storage.AllocateBlock(Constant.Pds_enterprise, Constant.Pds_vendor, Constant.Pds_application, Guid.Empty,
                Constant.Pds_blockMEBx, (uint)Constant.Pds_maxBlockSize, out block);
            // A failed write stops the test here instead of surfacing later as a wrong read.
            Assert.Equal(AmtStorageWrapper.AmtStorageStatus.OK, block.WriteBlock(data));
            AmtGeneralHelper.DisconnectAmt(amt);
        }

        [Theory]
        [InlineData(AdminPassword, true)]
        [InlineData("wrong", false)]
        public void ConnectToAmt_ConnectsWithTheRightPasswordAndDisconnects(string password, bool connects)
        {
            // Only the device state matters here, so the returned device is not kept.
            ProvisionedDevice();
            AmtSystem amt = AmtGeneralHelper.ConnectToAmt(true, string.Empty, 16992, "admin", password);
            // A wrong password yields null, not an exception.
            Assert.Equal(connects, amt != null);
            if (amt != null)
            {
                AmtGeneralHelper.DisconnectAmt(amt);
                // DisconnectAmt must leave the object in the Disconnected state.
                Assert.Equal(AmtSystemObjState.Disconnected, amt.State);
            }
        }

        [Fact]
        public void UserAdded_IsReadBackAndLogsOn()
        {
            ProvisionedDevice();
            AmtSystem admin = AmtGeneralHelper.ConnectToAmt(true, string.Empty, 16992, "admin", AdminPassword);
            AmtUserAcl[] users;
            // The current list is read first and the new user appended, so the remediation account
            // from ProvisionedDevice is among the entries sent back.
            admin.SecurityAdmin.GetUserAclEntries(out users);
            AmtUserAcl monitor = new AmtUserAcl("ITDMonitor", "M0nitor!pw", AccessPermissionType.All, new[] { AmtUserAclRealm.HwInfo, AmtUserAclRealm.WatchDog });
            Assert.Equal(AmtCallStatus.Success, admin.SecurityAdmin.ResetUserAclEntriesEx(users.Concat(new[] { monitor }).ToArray()));

            admin.SecurityAdmin.GetUserAclEntries(out users);
            AmtGeneralHelper.DisconnectAmt(admin);
            // Realms must come back in the order given; Single fails if the user is missing or
            // listed twice.
            Assert.Equal(new[] { AmtUserAclRealm.HwInfo, AmtUserAclRealm.WatchDog }, users.Single(u => u.Username == "ITDMonitor").Realms);
            // The new account can log on with its own password.
            Assert.NotNull(AmtGeneralHelper.ConnectToAmt(true, string.Empty, 16992, "ITDMonitor", "M0nitor!pw"));
        }

        [Fact]
        public void GetITDBlob_ReadsBackTheBlockWrittenToStorage()
        {
            ProvisionedDevice();
            byte[] blob = { 1, 2, 3, 4, 5 };
            WriteMebxBlock(blob);
            // GetITDBlob takes no credentials and must return exactly the five bytes written to
            // the MEBx block.
            Assert.Equal(blob, AmtItdBlobHelper.GetITDBlob());
        }

        [Theory]
        [InlineData("B43", true, LaunchError.B43BeforeUpgrade, LaunchResult.noLaunch)]
        [InlineData("unknown", true, LaunchError.amtNotSupport, LaunchResult.noLaunch)]
        [InlineData("QM57", false, LaunchError.noAmtDriver, LaunchResult.notSure)]
        [InlineData("QM57", true, LaunchError.ok, LaunchResult.launch)]
        public void IsLaunchAmtTool_FollowsThePlatform(string chipset, bool driver, LaunchError error, LaunchResult result)
        {
            // Each row changes only the chipset and driver of a pre-provisioned device. A B43 or
            // unknown chipset gives noLaunch, a missing driver gives notSure, and QM57 with its
            // driver gives launch.
            AmtDevice d = ProvisionedDevice();
            d.Chipset = chipset;
            d.DriverInstalled = driver;
            d.ProvisioningState = ProvState.PreProvisioning;
            // Starting from others shows that IsLaunchAmtTool wrote the code instead of leaving it
            // untouched.
            LaunchError actual = LaunchError.others;
            Assert.Equal(result, AmtGeneralHelper.IsLaunchAmtTool(false, ref actual));
            Assert.Equal(error, actual);
        }

        [Theory]
        [InlineData(false, "QM57", HV_ERROR.OS_NOT_SUPPORTED)]
        [InlineData(true, "unknown", HV_ERROR.HARDWARE_NOT_SUPPORTED)]
        [InlineData(true, "Q45", HV_ERROR.HV_OK)]
        public void ValidateItdPlatform_RefusesAnUnsupportedSystem(bool osSupported, string chipset, HV_ERROR expected)
        {
            // Only Reset is called, so the other device fields keep their reset values. An
            // unsupported OS gives OS_NOT_SUPPORTED even on QM57, and Q45 passes.
            AmtDevice d = AmtDevice.Reset();
            d.OsSupported = osSupported;
            d.Chipset = chipset;
            Assert.Equal(expected, new PlatformDetection().ValidateItdPlatform());
        }

        [Theory]
        [InlineData(ProvState.Provisioned, Phase.ClearState, true)]
        [InlineData(ProvState.InProvisioning, Phase.ClearState, false)]
        [InlineData(ProvState.Provisioned, Phase.notStarted, false)]
        public void IsAdminpasswordProtected_WhenProvisionedByItd(ProvState state, Phase phase, bool expected)
        {
            AmtDevice d = ProvisionedDevice();
            d.ProvisioningState = state;
            APSettings settings = new APSettings();
            // Both settings are cleared so that only the device state and ProvisionPhase change
            // between rows; the result is true only for Provisioned with phase ClearState.
            settings.GeneralProvisionOk = false;
            settings.BakcupAdminPasswordBlob = null;
            AmtProvUtility.ProvisionPhase = phase;
            Assert.Equal(expected, AmtGeneralHelper.IsAdminpasswordProtected());
        }

        [Theory]
        [InlineData(true, "6.0")]
        [InlineData(false, "")]
        public void GetAmtVersion_IsMajorMinorOfEnabledAmt(bool enabled, string version)
        {
            // Version 6.0.30 gives 6.0, major and minor only; a disabled AMT gives an empty
            // string.
            ProvisionedDevice().Enabled = enabled;
            Assert.Equal(version, AmtGeneralHelper.GetAmtVersion());
        }

        [Fact]
        public void ResetPassword_SyncedToAmt_RefusesWithoutARelayOtherThanThisMachine()
        {
            ProvisionedDevice();
            AmtProvUtility.ProvisionPhase = Phase.ClearState;
            AmtResetPasswordHelper helper = new AmtResetPasswordHelper(new System.Collections.ArrayList { "127.0.0.1" }, "admin", AdminPassword);
            Assert.False(helper.Start("ITDUser", "Old!pw12", "New!pw34"));
            Assert.Equal(enumAmtProvError.noVproErr, helper.Error);
        }

        [Theory]
        [InlineData("Red", "blue ", "green", AdminPassword, enumAmtRetrievePasswordError.ok)]
        [InlineData("red", "blue", "yellow", "", enumAmtRetrievePasswordError.decryptPasswordErr)]
        public void RetrievePassword_DecryptsTheStoredBlobWithTheAnswers(string a1, string a2, string a3, string password, enumAmtRetrievePasswordError error)
        {
            ProvisionedDevice();
            new APSettings().GeneralProvisionOk = true;
            AmtProvUtility.ProvisionPhase = Phase.ClearState;
            // The blob is built from red, blue and green. The first row's answers differ only in
            // case and a trailing space and still open it, while yellow gives decryptPasswordErr
            // and an empty password.
            WriteMebxBlock(AmtProvUtility.GenerateAdminPasswordBlob(AdminPassword, AmtProvUtility.Generate3PDSPassword("red", "blue", "green")));

            AmtRetrievePasswordHelper helper = new AmtRetrievePasswordHelper();
            ManualResetEvent done = new ManualResetEvent(false);
            // Start returns before the work ends. Progress reaches 100 on failure too, and the
            // wait is capped at 30 seconds, so a stuck helper fails the test instead of hanging
            // it.
            helper.AmtRetrievePasswordStateChangedEvent += h => { if (h.Progress == 100) done.Set(); };
            Assert.True(helper.Start(a1, a2, a3));
            Assert.True(done.WaitOne(30000));
            Assert.Equal(error, helper.Error);
            Assert.Equal(password, helper.Password);
        }
    }
}

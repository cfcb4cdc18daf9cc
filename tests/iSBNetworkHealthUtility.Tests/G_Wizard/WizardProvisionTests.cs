/*
 * Tests of the provisioning wrapper against a simulated AMT device, checking which wrapper the
 * factory picks and how the phase-2 task list ends. NewDevice resets the simulated device and
 * clears the static wrapper state and the registry. Each test then points the reflector and AMT IP
 * at the loopback device, calls AmtProvisionWrapper.Init, and fills m_params with passwords.
 * RunToEnd starts the operation and polls it until it finishes. Assertions read TaskError and
 * OpOk, and then inspect the device's users, agents and 3PDS storage, partly over a direct
 * AmtSystem connection. The "AmtDevice" collection keeps these tests from running alongside others
 * that use the same device.
 */
using System;
using System.Linq;
using System.Threading;
using AMTProvisionTool;
using ManageabilityStack;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using Xunit;

namespace iSBNetworkHealthUtility.Tests.Wizard
{
    /// <summary>
    /// The wizard's provisioning logic on the simulated AMT device: the factory's choice of the
    /// wrapper and the phase-2 task list run end to end.
    /// </summary>
    [Collection("AmtDevice")]
    public class WizardProvisionTests
    {
        /// <summary>
        /// Marks the device present, enabled and with its driver installed, then sets its version,
        /// chipset and provisioning state. The wrapper's static AmtInfo and ProvisionedType are
        /// cleared because statics outlive each test, and Init would otherwise reuse a previous
        /// device's data.
        /// </summary>
        private static AmtDevice NewDevice(string version, HeciMeInfo.ProvisioningStateEnum state, string chipset)
        {
            AmtDevice d = AmtDevice.Reset();
            d.Present = d.Enabled = d.DriverInstalled = true;
            d.Version = version;
            d.Chipset = chipset;
            d.ProvisioningState = state;
            AmtProvisionWrapper.AmtInfo = null;
            CommonRoutine.ClearRegistry(); // no wizard state left by an earlier test
            AmtProvisionWrapper.ProvisionedType = enumProvisionedType.none;
            return d;
        }

        [Theory]
        [InlineData("QM57", AmtType.amtCalpella)]
        [InlineData("Q57", AmtType.amtPiketon)]
        public void FactoryPicksTheWrapperOfThePlatform(string chipset, AmtType expected)
        {
            // The version is the same in both cases and only the chipset differs: QM57 gives
            // amtCalpella and Q57 gives amtPiketon.
            NewDevice("6.0", HeciMeInfo.ProvisioningStateEnum.NotProvisioned, chipset);

            AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);

            Assert.Equal(expected, wrapper.AMTType);
        }

        /// <summary>
        /// Polls at most 600 times at 100 ms, about one minute; if the run is still going, the last
        /// assert fails the test.
        /// </summary>
        private static void RunToEnd(AmtProvisionWrapper wrapper)
        {
            Assert.True(wrapper.StartOperation());
            for (int i = 0; i < 600 && !wrapper.OperationFinished; i++)
                Thread.Sleep(100);
            Assert.True(wrapper.OperationFinished);
        }

        // AMT set up by another tool: settings this tool would change stop the run with the error
        // the provisioning page acts on (watchdog slots cannot be overwritten, ping response can).
        [Theory]
        [InlineData(false, 16u, enumTaskError.check3rdOverwritableParamsErr)]
        [InlineData(true, 3u, enumTaskError.check3rdWatchdogsErr)]
        public void ThirdPartySettingsInTheWayStopTheRun(bool pingResponse, uint maxAgents, enumTaskError expected)
        {
            // IsvProvisioned makes the device look as if another tool had already set it up.
            AmtDevice d = NewDevice("5.0", HeciMeInfo.ProvisioningStateEnum.IsvProvisioned, "Q45");
            d.PingResponse = pingResponse;
            d.MaxAgents = maxAgents;
            // Loopback on port 16992 points both the reflector and the wrapper at the simulated
            // device; Refresh re-reads the wired NIC settings after AmtIp is written.
            ReflectorSeekerWrapper.SetRegisteredReflector("127.0.0.1", 16992, true);
            new APSettings().AmtIp = "127.0.0.1";
            CommonDef.AmtWiredNicSettings.Refresh();

            AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);
            wrapper.m_params.SetITDAccountPasswordInMem("Itd!Pass1");
            wrapper.m_params.AdminPassword = "admin";

            RunToEnd(wrapper);

            Assert.Equal(expected, wrapper.TaskError);
            Assert.False(wrapper.OpOk);
            // No user was created on the device, so the run stopped before any account was added.
            Assert.Empty(d.Users);
        }

        // Restarted after phase 1: the device is in Post state and the stored phase is the one the
        // base wrapper leaves, so the Calpella wrapper itself resumes with phase 2, whose general
        // pass provisions the device.
        [Fact]
        public void CalpellaResumesPhaseTwoAfterPhaseOne()
        {
            const string mebx = "Ne3w!Pass";
            AmtDevice d = NewDevice("6.0", HeciMeInfo.ProvisioningStateEnum.Post, "QM57");
            d.AdminPassword = mebx;
            ReflectorSeekerWrapper.SetRegisteredReflector("127.0.0.1", 16992, true);
            new APSettings().AmtIp = "127.0.0.1";
            CommonDef.AmtWiredNicSettings.Refresh();
            // The stored provisioned type and phase make it look as if phase 1 had finished before
            // a restart; with these, Init returns the Calpella wrapper, as the next assert checks.
            AmtProvisionWrapper.ProvisionedType = enumProvisionedType.amtCalpellaProvision;
            AmtProvUtility.ProvisionPhase = AmtProvUtility.enumAPPhase.phase2_par1Ok;

            AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);
            Assert.Equal("AmtCalpellaProvisionWrapper", wrapper.GetType().Name);
            wrapper.m_params.SetITDAccountPasswordInMem("Itd!Pass1");
            wrapper.m_params.MePassword = mebx;
            wrapper.m_params.AdminPassword = mebx;
            // The 3PDS password is derived from the three security answers; the last test uses the
            // same inputs to read the stored blob back.
            wrapper.m_params.Amt3PDSPassword = AmtProvUtility.Generate3PDSPassword("school", "maiden", "1950");

            RunToEnd(wrapper);

            Assert.Equal(enumTaskError.none, wrapper.TaskError);
            Assert.True(wrapper.m_params.GeneralProvision);
            Assert.Contains(d.Users, u => u.Username.Equals(wrapper.m_params.ITDAccount.Name, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(4, d.Agents.Count);
        }

        // Another installation's enterprise, allocation and block fill the 3PDS, or an earlier MEBx
        // block is too small for the blob: storing the admin password fails, and its rollback
        // leaves the other program's storage.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AFailedAdminPasswordStoreKeepsTheStorageThatWasThereBefore(bool smallMebxBlock)
        {
            const string mebx = "Ne3w!Pass";
            AmtDevice d = NewDevice("5.0", HeciMeInfo.ProvisioningStateEnum.PreProvisioned, "Q45");
            d.AdminPassword = mebx;
            ReflectorSeekerWrapper.SetRegisteredReflector("127.0.0.1", 16992, true);
            new APSettings().AmtIp = "127.0.0.1";
            CommonDef.AmtWiredNicSettings.Refresh();
            // Before the run, a direct connection fills the 3PDS the way another installation
            // would, with an "Intel" enterprise, an FPACL entry of 0x1000 bytes and an "ITD"
            // block. In the small case the ITD block is 0xF00 and a 0x10-byte "MEBx" block is
            // added, 0xF10 bytes in all.
            using (AmtSystem amt = new AmtSystem("127.0.0.1", 16992, "admin", mebx, false, false))
            {
                amt.Connect();
                amt.Storage.AddEnterpriseEntry("Intel");
                amt.Storage.AddStorageFpaclEntry("Ssg", "ITDirector", 0x1000u);
                AmtStorageBlock other;
                // The out variable only receives the new block; the test never reads it.
                amt.Storage.AllocateBlock("Intel", "Ssg", "ITDirector", Guid.NewGuid(), "ITD", smallMebxBlock ? 0xF00u : 0x1000u, out other);
                if (smallMebxBlock)
                {
                    amt.Storage.AllocateBlock("Intel", "Ssg", "ITDirector", Guid.NewGuid(), "MEBx", 0x10u, out other);
                }
            }

            AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);
            wrapper.m_params.SetITDAccountPasswordInMem("Itd!Pass1");
            wrapper.m_params.MePassword = mebx;
            wrapper.m_params.AdminPassword = mebx;
            wrapper.m_params.Amt3PDSPassword = AmtProvUtility.Generate3PDSPassword("school", "maiden", "1950");

            RunToEnd(wrapper);

            // Both cases end with the store error. One enterprise and one allocation remain, so
            // the failed store left no extra entries behind.
            Assert.Equal(enumTaskError.storeMepasswordErr, wrapper.TaskError);
            Assert.Single(d.Enterprises);
            Assert.Single(d.Allocations);
            using (AmtSystem amt = new AmtSystem("127.0.0.1", 16992, "admin", mebx, false, false))
            {
                amt.Connect();
                AmtApplication app = amt.Storage.LocateApplication("Intel", "Ssg", "ITDirector");
                // In both cases, the application ends with a single block named "ITD".
                Assert.Equal("ITD", amt.Storage.GetStorageBlocks(app).Single().Name);
            }
        }

        [Fact]
        public void PhaseTwoTaskListProvisionsTheDevice()
        {
            const string mebx = "Ne3w!Pass";
            AmtDevice d = NewDevice("5.0", HeciMeInfo.ProvisioningStateEnum.PreProvisioned, "Q45");
            d.AdminPassword = mebx; // what Setup.bin set in phase 1
            ReflectorSeekerWrapper.SetRegisteredReflector("127.0.0.1", 16992, true);
            new APSettings().AmtIp = "127.0.0.1"; // AMT's address on a static wired NIC
            CommonDef.AmtWiredNicSettings.Refresh();

            AmtProvisionWrapper wrapper = AmtProvisionWrapper.Init(APWrapperFactory.APWrapperType.normal);
            // With version 5.0 and the Q45 chipset, the factory picks amt5.
            Assert.Equal(AmtType.amt5, wrapper.AMTType);
            wrapper.m_params.SetITDAccountPasswordInMem("Itd!Pass1");
            wrapper.m_params.MePassword = mebx;
            wrapper.m_params.AdminPassword = mebx;
            byte[] key = AmtProvUtility.Generate3PDSPassword("school", "maiden", "1950");
            wrapper.m_params.Amt3PDSPassword = key;

            RunToEnd(wrapper);

            Assert.Equal(enumTaskError.none, wrapper.TaskError);
            Assert.True(wrapper.OpOk);
            Assert.Contains(d.Users, u => u.Username.Equals(wrapper.m_params.ITDAccount.Name, StringComparison.OrdinalIgnoreCase));
            Assert.Equal(4, d.Agents.Count);
            // PingResponse was never set in NewDevice, so true here is the state the run left
            // behind.
            Assert.True(d.PingResponse);

            // The admin password lies in the 3PDS block, readable with the security answers.
            using (AmtSystem amt = new AmtSystem("127.0.0.1", 16992, "admin", mebx, false, false))
            {
                amt.Connect();
                AmtApplication app = amt.Storage.LocateApplication("Intel", "Ssg", "ITDirector");
                AmtStorageBlock block = amt.Storage.GetStorageBlocks(app).Single(b => b.Name == "MEBx");
                string stored = null;
                // Reading the MEBx blob with the key from the security answers gives back the
                // password through the ref argument, and the call reports true.
                Assert.True(AmtProvUtility.GetAdminPasswordStringFromBlob(block.ReadBlock(), ref stored, key));
                Assert.Equal(mebx, stored);
            }
        }
    }
}

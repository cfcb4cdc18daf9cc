/*
 * Provisions the Piketon AMT type in a single pass on top of Amt5ProvisionWrapper. After phase 1
 * the startup handler checks that AMT is enabled, runs the pre-condition check, rejects legacy
 * mode and moves to phase2Ok when the ME reports Post. GenerateUsbCollateral builds the setup.bin
 * command line and, on success, sets the ME and admin passwords that the task list later stores
 * and sets. InitProvisionTasks fills that list once, and InitPages un-hides wizard pages for the
 * stored phase.
 */
using System;
using System.Windows;
using AMTProvisionTool.Properties;
using MelsaVex.Helper.Utility;
using ManageabilityStack;

namespace AMTProvisionTool
{
    class AmtPiketonProvisionWrapper : Amt5ProvisionWrapper
    {

        /// <summary>
        /// Passes the AMT type straight to the base wrapper.
        /// </summary>
        public AmtPiketonProvisionWrapper(AmtType type)
            : base(type)
        {
        }

        /// <summary>
        /// Registry state from a different wrapper type is cleared unless that run had reached
        /// finished. Then the stored type becomes amtPiketonProvision.
        /// </summary>
        protected override void CheckPreviousTempStatus()
        {
            if (ProvisionedType != enumProvisionedType.none &&
                ProvisionedType != enumProvisionedType.amtPiketonProvision &&
                m_params.ProvisionPhase != MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished)
            {
                // if m_params.ProvisionPhane == finished but MISB tool not execute DoLastTask, it's an error.
                CommonRoutine.ClearRegistry();
            }

            ProvisionedType = enumProvisionedType.amtPiketonProvision;
        }

        override public bool GenerateUsbCollateral()
        {
            // Only DHCP on the wired NIC is handled; a static setup fails with strErrStaticIp. The
            // command line matches the Calpella one without "-pm 1".
            string parameter = string.Empty;
            if (m_params.WiredNicDhcpEnabled)
            {
                //wired nic is in dhcp mode
                parameter = string.Format("amtprovisiontool -create setup.bin {0} {1} -dhcp 1 -v 3 -conf 1 -hostname {2} -consume 1 ",
                    m_params.AmtMEBxPasswords.currentMePassword,
                    m_params.AmtMEBxPasswords.newMePassowrd,
                    m_params.AmtWiredNicSetting.AmtName);

            }
            else
            {
                LastErrorMessage = Resources.strErrStaticIp;
                return false;
            }

            // Example: domain "corp" appends " -domname corp"; an empty or null domain appends
            // nothing before " -amt".
            if (!string.IsNullOrEmpty(m_params.AmtWiredNicSetting.Domain))
            {
                parameter += string.Format(" -domname {0}", m_params.AmtWiredNicSetting.Domain);
            }
            parameter += " -amt";

            // A return of 0 means success; any other value fails with strUsbFailGenSetupbin and
            // leaves the passwords unchanged.
            int ret = AmtProvisionWrapper.GenerateSetupbinEx(parameter, null, 0, null, 0);

            if (ret == 0)
            {
                // update admin password
                m_params.MePassword = m_params.AmtMEBxPasswords.newMePassowrd;
                // The new MEBx password becomes the admin password when the old one was "admin" or
                // the build is 1153 or later; on build 1000 with old password "x", AdminPassword
                // stays "x".
                if (m_params.AmtMEBxPasswords.currentMePassword.Equals("admin"))
                {
                    m_params.AdminPassword = m_params.AmtMEBxPasswords.newMePassowrd;
                }
                else if (m_params.AMTVersion.build >= 1153)
                {
                    m_params.AdminPassword = m_params.AmtMEBxPasswords.newMePassowrd;
                }
                else
                {
                    m_params.AdminPassword = m_params.AmtMEBxPasswords.currentMePassword;
                }
            }
            else
            {
                LastErrorMessage = string.Format(Resources.strUsbFailGenSetupbin, CommonDef.IntelAmtName);
                return false;
            }

            return true;
        }

        // return false when original WIZARD process break, AmtProvisionWrapper will do nothing

        protected override bool OnStartupProcessPhase_phase1Ok()
        {
            bool ret = true;
            // Auto-launch is switched off and pages are built for the phase stored by the previous
            // run before anything changes it.
            SetAutoLaunch(false);
            InitPages();

            APAmtInfo info = AmtInfo;
            // The state flags are read once from the AmtInfo snapshot and used only after the
            // enabled and pre-condition checks pass.
            bool provState = (info.provState == HeciMeInfo.ProvisioningStateEnum.Post);
            bool legacyMode = (info.provMode.LegacyMode);

            if (!info.bEnabled)
            {
                // check if Amt is enabled
                GenericMsgBox disableAMTMsg = new GenericMsgBox(Resources.strAmtProvisionProductName,
                    string.Format(Resources.strAmtNotEnabledProvPhase1OkStartInfo, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink),
                    GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                // A false result (the quit choice) resets to notStarted and hands over to the
                // notStarted handler. A true result resets, rebuilds pages for the first page and
                // returns false with no error text.
                if (!disableAMTMsg.ShowDialog().Value)
                {
                    // clear registry and exit with some info
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                    return OnStartupProcessPhase_notStarted();
                }
                else
                {
                    // clear registry and goto page 1
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                    InitPages();
                    LastErrorMessage = string.Empty;
                    return false;
                }
            }

            // set pre-conditioned error status
            // if m_params.AmtLocalInterfaceInfo is not valid, 
            // goto failure exit
            if (PreConditionCheck(MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Ok) == false)
            {
                // A failed pre-condition check, such as a cancelled admin-password prompt, marks
                // the run phase2Error, and its error message is kept.
                m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Error;
                return false;
            }

            // Legacy mode is rejected even in the Post state: the registry and pages are reset and
            // false is returned with the legacy-mode message.
            if (legacyMode)
            {
                // check if Amt Provision Setting is LegacyMode

                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                InitPages();

                ret = false;
                LastErrorMessage = string.Format(Resources.strAmtLegacyModeErr,
                    CommonDef.IntelAmtName, UserManualWrapper.AmtLegacyModeSection);

            }
            else if (provState)
            {
                //phase 2 process
                m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Ok;
                // The backup blob is built from the ME password and the 3PDS password already held
                // in m_params.
                m_params.BakcupAdminPasswordBlob =
                    AmtProvUtility.GenerateAdminPasswordBlobEx(m_params.MePassword, m_params.Amt3PDSPassword);

            }
            else
            {
                // not in provisioning mode
                GenericMsgBox ret2 = new GenericMsgBox(Resources.strAmtProvisionProductName,
                string.Format(Resources.strPhase1OkFailedErr, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink),
                    GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                // Same two-way choice as the disabled-AMT prompt, shown with the phase-1 failure
                // message.
                if (!ret2.ShowDialog().Value)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                    return OnStartupProcessPhase_notStarted();
                }
                else
                {
                    // clear registry and goto page 1
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                    InitPages();
                    LastErrorMessage = string.Empty;
                    return false;
                }
            }
            return ret;
        }

        protected override void InitProvisionTasks()
        {
            // The list is filled only once; a non-empty list is left as it is, so repeated calls
            // do not add duplicates.
            if (m_provTaskList.Count != 0)
            {
                return;
            }

            // step 1. check net
            m_provTaskList.Add(new CheckReflectorTask(16992));

            // step 2. connect to AMT
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));

            // step 3. set AMT
            m_provTaskList.Add(new SetPingResponseTask(true));
            // Event-log time is always utc here, whatever the provisioning mode.
            m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.utc));

            // The user task is skipped when AddUserOk already reports it done.
            if (m_params.AddUserOk == false)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            // The power policy is added after the optional user task and before the admin password
            // is stored.
            m_provTaskList.Add(new SetPowerOnStatusTask(enumPowerOnStatus.OnInS0MeWolInS3S4S5));
            // The same MePassword is stored here and then set by SetAdminpasswordTask after the
            // optional watchdog task, with FinishTask last.
            m_provTaskList.Add(new StoreAdminpasswordTask(m_params.MePassword));

            if (m_params.AddWatchdogsOk == false)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new SetAdminpasswordTask(m_params.MePassword));


            m_provTaskList.Add(new FinishTask(null));
        }

        public override bool InitPages()
        {
            // Pages are un-hidden for the stored phase: notStarted shows the setup pages,
            // phase2_par1Ok shows pages 1, 9 and 5, and finished shows pages 1 and 5. Any other
            // phase changes nothing.
            AMTProvisionWizard wizard = AMTProvisionWizard.GetMainWindow();
            if (m_params.ProvisionPhase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted)
            {
                wizard.APPage1.Hidden = false;
                wizard.APPage14.Hidden = false;
                wizard.APPage13.Hidden = false;
                wizard.APPage6.Hidden = false;
                wizard.APPage8.Hidden = false;
                wizard.APPage2.Hidden = false;
                wizard.APPage3.Hidden = false;
            }
            else if (m_params.ProvisionPhase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2_par1Ok)
            {
                wizard.APPage1.Hidden = false;
                wizard.APPage9.Hidden = false;
                wizard.APPage5.Hidden = false;
            }
            else if (m_params.ProvisionPhase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished)
            {
                wizard.APPage1.Hidden = false;
                wizard.APPage5.Hidden = false;
            }
            return true;
        }
    }
}

/*
 * Drives provisioning for one AMT platform type in two passes that share state in m_params. After
 * phase 1, the startup handler checks that AMT is enabled. It then runs PreConditionCheck, which
 * may prompt for the admin password, rejects legacy mode, and moves to phase2Ok when the ME
 * reports the Post state. GenerateUsbCollateral builds a command line for GenerateSetupbinEx and
 * updates the stored passwords on success. InitProvisionTasks builds the general task list while
 * GeneralProvision is false and the Calpella list afterwards, and DoLastTask sets those flags
 * after each successful job. InitPages and GetEndInfo read the same flags to choose wizard pages
 * and the closing message.
 */
using System;
using System.Windows;
using AMTProvisionTool.Properties;
using MelsaVex.Helper.Utility;
using ManageabilityStack;

namespace AMTProvisionTool
{
    /// <summary>
    /// Specialises the Amt4ProvisionWrapper flow with the Calpella startup, USB collateral, task
    /// lists, pages and end messages.
    /// </summary>
    class AmtCalpellaProvisionWrapper : Amt4ProvisionWrapper
    {

        /// <summary>
        /// Passes the AMT type straight to the base wrapper.
        /// </summary>
        public AmtCalpellaProvisionWrapper(AmtType type)
            : base(type)
        {
        }

        // return false when original WIZARD process break, AmtProvisionWrapper will do nothing
        protected override bool OnStartupProcessPhase_phase1Ok()
        {
            // ret ends up false only on the legacy-mode path; every other outcome returns directly
            // from its own branch.
            bool ret = true;
            // Auto-launch is switched off and pages are built for the phase stored by the previous
            // run, before any check below changes that phase.
            SetAutoLaunch(false);
            InitPages();

            // A single snapshot of AmtInfo is used for all the checks below.
            APAmtInfo info = AmtInfo;

            if (!info.bEnabled)
            {
                // check if Amt is enabled
                GenericMsgBox disableAMTMsg = new GenericMsgBox(Resources.strAmtProvisionProductName,
                    string.Format(Resources.strAmtNotEnabledProvPhase1OkStartInfo, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink),
                    GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                // A false result (the quit choice) resets the phase to notStarted and hands over
                // to the notStarted startup handler. A true result resets the same way, rebuilds
                // the pages for the first page and returns false with an empty error message.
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
            if (PreConditionCheck(MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Ok) == false)
            {
                // When the pre-condition check fails, for example because the admin-password
                // dialog was cancelled, LastErrorMessage stays as that check set it and the run is
                // marked phase2Error.
                m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Error;
                return false;
            }

            // The flags are tested in this order: legacy mode wins even when the state is Post,
            // Post alone lets phase 2 proceed, and anything else is treated as not being in
            // provisioning mode.
            bool provState = (info.provState == HeciMeInfo.ProvisioningStateEnum.Post);
            bool legacyMode = (info.provMode.LegacyMode);
            bool enterprisePKIMode = (info.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.EntPKI);

            if (legacyMode)
            {
                // check if Amt Provision Setting is LegacyMode

                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.notStarted;
                InitPages();

                // Pages are already reset to the notStarted set, so returning false with this
                // message leaves the wizard at its start with the legacy-mode manual section
                // named.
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
                // Same two-way choice as the disabled-AMT prompt above, shown with the phase-1
                // failure message instead.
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
        /// <summary>
        /// Extends the base check only for phase2Ok with no admin password known: it asks for one
        /// through the manageability-admin logon dialog. A cancelled dialog (Result false) sets
        /// strAmtAdminpasswordMissing and fails; otherwise the entered password is kept in m_params
        /// for later tasks.
        /// </summary>
        override protected bool PreConditionCheck(MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase phase)
        {
            // The base check runs first, so the dialog is never shown when it already fails.
            if (!base.PreConditionCheck(phase))
            {
                return false;
            }
            if ((phase == MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.phase2Ok) &&
                (m_params.AdminPassword == null))
            {
                DialogLogOnEx dialog = new DialogLogOnEx(DialogLogOnEx.LogonType.manageabilityAdmin);
                dialog.ShowDialog();
                if (!dialog.Result)
                {
                    LastErrorMessage = Resources.strAmtAdminpasswordMissing;
                    return false;
                }
                m_params.AdminPassword = dialog.Password;
            }
            return true;
        }

        override public bool GenerateUsbCollateral()
        {
            // Only DHCP on the wired NIC is handled; a static setup fails with strErrStaticIp
            // before any file is generated.
            string parameter = string.Empty;
            if (m_params.WiredNicDhcpEnabled)
            {
                //wired nic is in dhcp mode
                parameter = string.Format("amtprovisiontool -create setup.bin {0} {1} -dhcp 1 -pm 1 -v 3 -conf 1 -hostname {2} -consume 1 ",
                    m_params.AmtMEBxPasswords.currentMePassword,
                    m_params.AmtMEBxPasswords.newMePassowrd,
                    m_params.AmtWiredNicSetting.AmtName);

            }
            else
            {
                LastErrorMessage = Resources.strErrStaticIp;
                return false;
            }

            // Example: current "admin", new "N3w", host name "pc1" and domain "corp" give
            // "amtprovisiontool -create setup.bin admin N3w -dhcp 1 -pm 1 -v 3 -conf 1 -hostname
            // pc1 -consume 1  -domname corp -amt", with two spaces before -domname because the
            // format string ends in a space.
            if (!string.IsNullOrEmpty(m_params.AmtWiredNicSetting.Domain))
            {
                parameter += string.Format(" -domname {0}", m_params.AmtWiredNicSetting.Domain);
            }
            parameter += " -amt";

            // Only the command line is passed; a return of 0 means success, and any other value
            // fails with strUsbFailGenSetupbin and leaves the stored passwords unchanged.
            int ret = AmtProvisionWrapper.GenerateSetupbinEx(parameter, null, 0, null, 0);

            if (ret == 0)
            {
                // update admin password
                m_params.MePassword = m_params.AmtMEBxPasswords.newMePassowrd;
                // The new MEBx password becomes the admin password when the old one was "admin" or
                // the build is 1153 or later. Otherwise the old one stays: old "x" on build 1152
                // keeps AdminPassword "x" while MePassword becomes the new value.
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

        /// <summary>
        /// Registry state left by another wrapper type is cleared unless that run had reached
        /// finished; state from none or from this same type is kept.
        /// </summary>
        protected override void CheckPreviousTempStatus()
        {
            if (ProvisionedType != enumProvisionedType.none &&
                ProvisionedType != enumProvisionedType.amtCalpellaProvision &&
                m_params.ProvisionPhase != MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished)
            {
                // if m_params.ProvisionPhane == finished but MISB tool not execute DoLastTask, it's an error.
                CommonRoutine.ClearRegistry();
            }

            // Claims the stored type for this wrapper so later checks compare against
            // amtCalpellaProvision.
            ProvisionedType = enumProvisionedType.amtCalpellaProvision;
        }

        //
        // Calpella provision stuffs
        //
        protected void InitGeneralProvisionTasks()
        {
            // Rebuilt from scratch on each call, and tasks keep insertion order: reflector check,
            // admin connection through the reflector, ping response, power policy, optional
            // event-log, user and watchdog tasks, storing then setting the admin password, and
            // FinishTask last.
            m_provTaskList.Clear();
            // add general provisioning tasks
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetPingResponseTask(true));
            m_provTaskList.Add(new SetPowerOnStatusTask(enumPowerOnStatus.MobileOnInS0_MEWAKEINS3S4S5AC));
            // The event-log time format follows the provisioning mode: EntACM gets utc, SMB gets
            // unspecified, and any other mode adds no event-log task.
            if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.EntACM)
            {
                // for PKI mode, it have to set event log time to utc format
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.utc));
            }
            else if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.SMB)
            {
                // for SMB mode, it have to set event log time to unspecified format
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.unspecified));
            }
            // Steps already recorded as done through AddUserOk or AddWatchdogsOk are left out, so
            // a rerun does not repeat them.
            if (m_params.AddUserOk == false)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            // The same MePassword is stored here and later set by SetAdminpasswordTask, with the
            // watchdog task in between.
            m_provTaskList.Add(new StoreAdminpasswordTask(m_params.MePassword));

            if (m_params.AddWatchdogsOk == false)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new SetAdminpasswordTask(m_params.MePassword));

            m_provTaskList.Add(new FinishTask(null));
        }

        //
        //  Calpella  Provisioning Tasks
        //
        protected void InitCalpellaProvisionTasks()
        {
            // Second pass: the same reflector check and connection, then WLAN environment
            // detection using the DNS list from MobileAmtHelper, VPN on, wireless management
            // enabled in Sx, and FinishTask.
            m_provTaskList.Clear();
            // add mobile provisioning tasks
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetWLANEnvironmentDetectionTask(MobileAmtHelper.GetDnsList()));
            m_provTaskList.Add(new SetVpnTask(true));
            m_provTaskList.Add(new SetWirelessManagementTask(SetWirelessManagementTask.WirelessLinkPolicyType.enabledInSx));

            m_provTaskList.Add(new FinishTask(null));
        }

        //
        // Amt 5.0 provision stuffs
        //
        protected override void InitProvisionTasks()
        {
            // The two flags pick the pass. When both are true nothing is added and m_provTaskList
            // keeps whatever it already held.
            if (m_params.GeneralProvision == false)
            {
                InitGeneralProvisionTasks();
            }
            else if (m_params.CalpellaProvision == false)
            {
                InitCalpellaProvisionTasks();
            }
        }

        public override string GetEndInfo(object args)
        {
            // args must be a boxed bool: true selects the phase-1 messages, false the messages for
            // the provisioning passes.
            bool firstPhase = (bool)args;
            string str = string.Empty;

            if (firstPhase)
            {
                if (OpOk)
                {
                    str = string.Format(Resources.strProvPhase1OkEnd, CommonRoutine.CurrentUserName());
                }
                else
                {
                    string amtName = CommonDef.IntelAmtName;
                    // If the configured AMT name equals strDefaultAmtNameEx, the phase-1 failure
                    // message shows strDefaultAmtName instead.
                    if (amtName.Equals(Resources.strDefaultAmtNameEx))
                        amtName = Resources.strDefaultAmtName;
                    str = string.Format(Resources.strProvPhase1FailEnd, amtName);
                }
            }
            else
            {
                // Checked in order: overall success, general pass not done, insecure wireless
                // after the general pass, then Calpella pass not done, where the text depends on
                // whether the wired NIC settings have a domain.
                if (OpOk)
                {
                    str = string.Format(Resources.str3rdProvisionedAmtOkEndInfo, CommonDef.IntelAmtName);

                }
                else if (m_params.GeneralProvision == false)
                {
                    str = string.Format(Resources.str3rdProvisionedAmtErrEndInfo, CommonDef.IntelAmtName);
                }
                else if (m_params.IsWirelessSecure == false)
                {
                    str = string.Format(Resources.strGeneralProvisionOk, Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                    str += "\n\n" + string.Format(Resources.strWirelessSecurityIssue, Resources.strAmtProvisionProductName);
                }
                else if (m_params.CalpellaProvision == false)
                {
                    if (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.Domain))
                    {
                        str = string.Format(Resources.strGeneralProvisionOk, Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                        str += "\n\n" + string.Format(Resources.strDomainAbsentInfo, Resources.strAmtProvisionProductName, Resources.strWirelessSettings);
                    }
                    else
                    {
                        str = string.Format(Resources.strGeneralProvisionOk, Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                        str += "\n\n" + string.Format(Resources.strSetEnvDetectionFailed,
                                                          Resources.strAmtProvisionProductName, Resources.strWirelessSettings, CommonDef.IntelAmtName);
                    }
                }
                else
                {
                    str = "Calpella GetEndInfo";
                }
            }

            return str;
        }

        /// <summary>
        /// Copies the SKU and provisioning mode from AmtInfo into the shared HeciHelper and forces
        /// it to report available, enabled and Post. The version string is "major.minor" only;
        /// major 6 and minor 0 give "6.0", and the build is dropped.
        /// </summary>
        public override void UpdateAmtCache()
        {
            HeciHelper hh = HeciHelper.GetHeciHelper();
            hh.IsAvailable = true;
            hh.AmtSku = AmtProvisionWrapper.AmtInfo.amtsku;
            hh.AmtState = true;
            hh.ProvisioningMode = AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode;
            hh.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Post;
            string ver = string.Format("{0}.{1}", AmtProvisionWrapper.AmtInfo.AMTVersion.major, AmtProvisionWrapper.AmtInfo.AMTVersion.minor);
            hh.VersionInString = ver;
        }

        public override void DoLastTask(bool provisionJobOk)
        {
            // Only a successful job advances anything. The first success marks the general pass
            // done and returns without touching OpOk. The second sets OpOk, marks the Calpella
            // pass done, records finished, clears the registry and calls DoActivation. Once both
            // flags are true, nothing more happens.
            if (provisionJobOk)
            {
                if (m_params.GeneralProvision == false)
                {
                    m_params.GeneralProvision = true;
                    return;
                }
                else
                {
                    if (m_params.CalpellaProvision == false)
                    {
                        OpOk = true;
                        m_params.CalpellaProvision = true;

                        m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished;

                        CommonRoutine.ClearRegistry();
                        DoActivation();
                    }
                }
            }
        }

        public override bool InitPages()
        {
            // Pages are un-hidden for the current phase: notStarted shows the setup pages,
            // phase2_par1Ok shows pages by pass flags and wireless security, finished shows only
            // pages 1 and 5. Any other phase changes nothing.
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
                // Page 9 shows only while the general pass is pending, and page 11 only while the
                // Calpella pass is pending.
                wizard.APPage9.Hidden = m_params.GeneralProvision;
                // Wireless security is evaluated here from the wireless NIC's device id: -1 counts
                // as not secure and shows page 12, any other value as secure. GetEndInfo later
                // reads this flag.
                m_params.IsWirelessSecure = (CommonRoutine.SystemHelper.IsWirelessSecure(m_params.AmtWirelessNicSetting.DeviceId) == -1) ? false : true;
                if (m_params.IsWirelessSecure == false)
                {
                    wizard.APPage12.Hidden = false;
                }
                wizard.APPage11.Hidden = m_params.CalpellaProvision;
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

/*
 * Runs the AMT5.0 provisioning wizard with the same startup checks, admin password prompt and
 * registry handling as the AMT4.1 wrapper, but with a single second-phase task run. USB collateral
 * is built only when the wired NIC uses DHCP; otherwise generation stops with strErrStaticIp. The
 * task list is built once and kept while it is not empty, and the second phase shows one settings
 * page.
 */
namespace AMTProvisionTool
{
    using System;
    using MelsaVex.Helper.Utility;
    using System.Windows;

    /// <summary>
    /// AMT5.0 Provision Wrapper
    /// </summary>
    class Amt5ProvisionWrapper : AmtProvisionWrapper
    {
        public Amt5ProvisionWrapper(AmtType type) : base(type)
        {
        }
        
        /// <summary>
        /// Event handler for StartupProcessPhase_phase1Ok condition
        /// </summary>
        /// 
        
        protected override bool OnStartupProcessPhase_phase1Ok()
        {
            // Apart from the hand-off to OnStartupProcessPhase_notStarted, this returns true only
            // when the ME reports pssPRE in CRA mode after a passed precondition check, with the
            // phase set to provisionReady. A failed check sets provisionFail; the other branches
            // reset the phase to none, clear the registry and rebuild the pages.
            bool bFlag = true;
            
            #region set Autolaunch in any case
            SetAutoLaunch(false);
            #endregion

            #region Init page stack
            // Pages are first built for the phase read at start; each branch that resets the phase
            // to none rebuilds them.
            InitPages();
            #endregion

            #region Start process
            APAmtInfo _info = AmtInfo;

            if (!_info.bEnabled)
            {
                #region AMTisdisabledincurrentconfiguration
                GenericMsgBox dlgInfo = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, string.Format(Properties.Resources.strAmtNotEnabledProvPhase1OkStartInfo, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink), GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                bool bContinue = (bool)dlgInfo.ShowDialog();

                // A false result resets the state and hands control to
                // OnStartupProcessPhase_notStarted; any other result resets it, rebuilds the pages
                // and returns false with an empty LastErrorMessage.
                if (!bContinue)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                    return OnStartupProcessPhase_notStarted();
                }

                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                InitPages();
                LastErrorMessage = string.Empty;
                return false;
                #endregion
            }

            //pre-condition check
            if (!PreConditionCheck(AmtProvUtility.enumAPPhase.provisionReady))
            {
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionFail;
                return false;
            }

            #region Detecting AMT ME status...
            ManageabilityStack.HeciMeInfo.ProvisioningStateEnum pState = _info.provState;
            bool bLegacyMode = _info.provMode.LegacyMode;
            ManageabilityStack.MeProvisioningMode.ProvisioningModeEnum pMode = _info.provMode.ProvisioningMode;

            // Legacy mode is checked before the state, and this branch returns false through bFlag
            // with the legacy-mode text in LastErrorMessage.
            if (bLegacyMode)
            {
                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                InitPages();
                bFlag = false;
                LastErrorMessage = string.Format(Properties.Resources.strAmtLegacyModeErr, CommonDef.IntelAmtName, UserManualWrapper.AmtLegacyModeSection);
            }
            else if ((ManageabilityStack.HeciMeInfo.ProvisioningStateEnum.pssPRE == pState)
                && ( ManageabilityStack.MeProvisioningMode.ProvisioningModeEnum.CRA == pMode))
            {
                #region Detecting CRA & AdminPSW ready, generate backup Admin password blob
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionReady;
                // The blob is derived from MePassword and Amt3PDSPassword in m_params; this is the
                // only branch that keeps bFlag true.
                m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(m_params.MePassword, m_params.Amt3PDSPassword);
                #endregion
            }
            else if (ManageabilityStack.HeciMeInfo.ProvisioningStateEnum.pssPRE == pState)
            {
                // pssPRE in any mode other than CRA: a Quit-only message, then the shared reset.
                GenericMsgBox dlgInfo = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, string.Format(Properties.Resources.strAmtProvisionedBy3rdBetweenItdProvision, CommonDef.IntelAmtName, CommonDef.IntelAmtName, UserManualWrapper.AmtUserGuideSection), GenericMsgBox.enumButtonStyle.Quit);
                dlgInfo.ShowDialog();

                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                InitPages();
                LastErrorMessage = string.Empty;
                return false;
            }
            else
            {
                #region AMT4.1 can't be in provisioned state
                // Reached for any provisioning state other than pssPRE.
                GenericMsgBox dlgInfo = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, string.Format(Properties.Resources.strPhase1OkFailedErr, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink), GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                bool bContinue = (bool)dlgInfo.ShowDialog();

                if (!bContinue)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                    return OnStartupProcessPhase_notStarted();
                }

                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                InitPages();
                LastErrorMessage = string.Empty;
                return false;
                #endregion
            }
            #endregion

            return bFlag;
            #endregion
        }

        /// <summary>
        /// Event handler for PreConditionCheck condition
        /// </summary>
        /// <returns>True/False</returns>
        protected override bool PreConditionCheck(AmtProvUtility.enumAPPhase phase)
        {
            // Base checks run first. For provisionReady the logon dialog appears only while
            // AdminPassword is null, and cancelling it sets LastErrorMessage and fails the check.
            if (!base.PreConditionCheck(phase))
            {
                return false;
            }
            
            #region Phase2: Admin Logon check
            if (phase == AmtProvUtility.enumAPPhase.provisionReady)
            {
                // Logon... & Set logon information
                if (m_params.AdminPassword == null)
                {
                    DialogLogOnEx dlg = new DialogLogOnEx(DialogLogOnEx.LogonType.manageabilityAdmin);
                    dlg.ShowDialog();
                    if (!dlg.Result)
                    {
                        LastErrorMessage = Properties.Resources.strAmtAdminpasswordMissing;
                        return false;
                    }

                    m_params.AdminPassword = dlg.Password;
                }
            }
            #endregion
            return true;
        }

        /// <summary>
        /// Generate collateral for USB provisioning
        /// </summary>
        /// <returns>True/False</returns>
        public override bool GenerateUsbCollateral()
        {
            string sProvtool = string.Empty;

            // A non-DHCP wired NIC stops generation before any command is built; only
            // LastErrorMessage changes.
            if (m_params.WiredNicDhcpEnabled)
            {
                // Example: current "P1", new "P2" and AmtName "host1" give "amtprovisiontool
                // -create setup.bin P1 P2 -dhcp 1 -v 2.1 -pm 1 -hostname host1 -consume 1 ", to
                // which the domain and amt switches may be added.
                sProvtool = string.Format("amtprovisiontool -create setup.bin {0} {1} -dhcp 1 -v 2.1 -pm 1 -hostname {2} -consume 1 ",
                m_params.AmtMEBxPasswords.currentMePassword,
                m_params.AmtMEBxPasswords.newMePassowrd,
                m_params.AmtWiredNicSetting.AmtName);
            }
            else
            {
                LastErrorMessage = Properties.Resources.strErrStaticIp;
                return false;
            }

            if (!string.IsNullOrEmpty(m_params.AmtWiredNicSetting.Domain))
            {
                sProvtool += string.Format(" -domname {0}", m_params.AmtWiredNicSetting.Domain);
            }

            if (!m_params.AmtEnabled)
            {
                sProvtool += " -amt";
            }

            // A result of 0 counts as success; any other value sets the failure message and leaves
            // both passwords unchanged.
            int iResult = AmtProvisionWrapper.GenerateSetupbinEx(sProvtool, null, 0, null, 0);

            if (0 == iResult)
            {
                m_params.MePassword = m_params.AmtMEBxPasswords.newMePassowrd;
                // currentMePassword must not be null. If it equals the literal "admin",
                // AdminPassword takes the new password; otherwise it keeps the current one.
                if (m_params.AmtMEBxPasswords.currentMePassword.Equals("admin"))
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
                LastErrorMessage = string.Format(Properties.Resources.strUsbFailGenSetupbin, CommonDef.IntelAmtName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Check if previous temporary status exists
        /// </summary>
        /// <returns>True/False</returns>
        protected override void CheckPreviousTempStatus()
        {
            #region check temp status in registry first, maybe from 2.x...
            // Clears registry state from another provisioning type unless that run reached
            // provisionSuccessful. For example, a stored amt4xProvision at provisionStart is
            // cleared. The type is then set to amt5xProvision.
            if (ProvisionedType != enumProvisionedType.none &&
                ProvisionedType != enumProvisionedType.amt5xProvision)
            {
                if (m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.provisionSuccessful)
                {
                    // Should be temporary status in registry...  
                    CommonRoutine.ClearRegistry();
                }
            }

            ProvisionedType = enumProvisionedType.amt5xProvision;
            #endregion
        }

        protected override void InitProvisionTasks()
        {
            // The list is built only once: while it holds any task, this returns without change.
            // So AddUserOk, AddWatchdogsOk and MePassword are read only on the first build, and
            // later changes do not reach the tasks.
            if (m_provTaskList.Count != 0)
            {
                return;
            }

            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetPingResponseTask(true));
            m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.unspecified));

            if (m_params.AddUserOk == false)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            m_provTaskList.Add(new SetPowerOnStatusTask(enumPowerOnStatus.OnInS0S3S4S5));
            m_provTaskList.Add(new StoreAdminpasswordTask(m_params.MePassword));

            if (m_params.AddWatchdogsOk == false)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new SetAdminpasswordTask(m_params.MePassword));
            m_provTaskList.Add(new FinishTask(null));
        }

        /// <summary>
        /// Update Amt cache using current AMT information
        /// </summary>
        public override void UpdateAmtCache()
        {
            // Writes fixed values (available, enabled, CRA, pssPRE) rather than values read back
            // from the ME. Only the SKU and version come from AmtInfo; major 5 and minor 0 give
            // "5.0".
            ManageabilityStack.HeciHelper hHelper = ManageabilityStack.HeciHelper.GetHeciHelper();

            hHelper.IsAvailable = true;
            hHelper.AmtSku = AmtInfo.amtsku;
            hHelper.AmtState = true;
            hHelper.ProvisioningMode = ManageabilityStack.MeProvisioningMode.ProvisioningModeEnum.CRA;
            hHelper.ProvisioningState = ManageabilityStack.HeciMeInfo.ProvisioningStateEnum.pssPRE;
            // Update Iamt Version & Sku
            string verStr = string.Format("{0}.{1}",
                                        AmtInfo.AMTVersion.major,
                                        AmtInfo.AMTVersion.minor);
            hHelper.VersionInString = verStr;
        }

        /// <summary>
        /// All kind of pages initilization
        /// </summary>
        /// <returns>True/False</returns>
        public override bool InitPages()
        {
            // Only sets Hidden to false, so pages already shown stay visible, and phases other
            // than these three change nothing. In provisionStart the single settings page is
            // always shown.
            AMTProvisionWizard win = AMTProvisionWizard.GetMainWindow();

            if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.none)
            {
                win.APPage1.Hidden = false;  //Welcome page
                win.APPage14.Hidden = false; // Amt4.1 Select AMT usage scenario page
                win.APPage6.Hidden = false; //AMT5.0 WiFi setting page
                win.APPage8.Hidden = false; //Iamt9 setting page
                win.APPage2.Hidden = false; //USB transfer page
                win.APPage3.Hidden = false; //USB setup page
            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.provisionStart)
            {
                win.APPage1.Hidden = false; //Welcome page
                win.APPage9.Hidden = false; //Iamt9 setting page
                win.APPage5.Hidden = false; //Progress page
            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.provisionSuccessful)
            {
                win.APPage1.Hidden = false; //Welcome page
                win.APPage5.Hidden = false; //Progress page
            }

            return true;
        }
    }
}

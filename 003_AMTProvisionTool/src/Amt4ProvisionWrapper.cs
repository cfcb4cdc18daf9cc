/*
 * Runs the AMT4.1 provisioning wizard. When the tool restarts after the first phase, it checks the
 * ME state reported by AmtInfo, builds the USB setup.bin command, chooses which wizard pages to
 * show from the stored phase, and lists the remote tasks for the second phase. All methods share
 * m_params: its ProvisionPhase selects the pages, and its GeneralProvision and MontevinaProvision
 * flags split the second phase into two task runs. DoLastTask sets GeneralProvision after the
 * first successful run, so the next InitProvisionTasks builds the Montevina list; after the second
 * run it sets MontevinaProvision, marks the phase successful and clears the registry.
 */
namespace AMTProvisionTool
{
    using System;
    using MelsaVex.Helper.Utility;
    using System.Windows;

    /// <summary>
    /// AMT4.1 Provision Wrapper
    /// </summary>
    class Amt4ProvisionWrapper : AmtProvisionWrapper
    {
        public Amt4ProvisionWrapper(AmtType type) : base(type)
        {
        }

        /// <summary>
        /// Event handler for StartupProcessPhase_phase1Ok condition
        /// </summary>
        /// 

        protected override bool OnStartupProcessPhase_phase1Ok()
        {
            // Apart from the hand-off to OnStartupProcessPhase_notStarted, whose result is
            // returned as is, this returns true only when the ME reports pssPRE in CRA mode and
            // the precondition check passed; the phase then becomes provisionReady. A failed
            // precondition check sets provisionFail and leaves the registry and pages as they are.
            // Every other branch resets the phase to none, clears the registry and rebuilds the
            // pages, so the wizard starts again from the first phase.
            bool bFlag = true;

            #region set Autolaunch in any case
            SetAutoLaunch(false);
            #endregion

            #region Init page stack
            // Pages are first built for the phase read at start, before any branch changes it;
            // each branch that resets the phase to none calls InitPages again so the page set
            // matches.
            InitPages();
            #endregion

            #region Start process
            APAmtInfo _info = AmtInfo;

            if (!_info.bEnabled)
            {
                #region AMTisdisabledincurrentconfiguration
                GenericMsgBox dlgInfo = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, string.Format(Properties.Resources.strAmtNotEnabledProvPhase1OkStartInfo, CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink), GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                bool bContinue = (bool)dlgInfo.ShowDialog();

                // A false dialog result resets the state and hands control to
                // OnStartupProcessPhase_notStarted; any other result falls through to the same
                // reset but stays in this handler.
                if (!bContinue)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                    return OnStartupProcessPhase_notStarted();
                }

                // Returns false with an empty LastErrorMessage, unlike the legacy-mode branch,
                // which sets an error text.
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
                // On a failed check the phase becomes provisionFail; the registry and the page set
                // are not reset here.
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionFail;
                return false;
            }

            #region Detecting AMT ME status...
            // Legacy mode is tested before the state and mode, so a legacy-mode ME is rejected
            // whatever its provisioning state.
            ManageabilityStack.HeciMeInfo.ProvisioningStateEnum pState = _info.provState;
            bool bLegacyMode = _info.provMode.LegacyMode;
            ManageabilityStack.MeProvisioningMode.ProvisioningModeEnum pMode = _info.provMode.ProvisioningMode;

            if (bLegacyMode)
            {
                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.none;
                InitPages();
                bFlag = false;
                // This branch does not return early: it falls through to the final return with
                // bFlag false and LastErrorMessage holding the legacy-mode text.
                LastErrorMessage = string.Format(Properties.Resources.strAmtLegacyModeErr, CommonDef.IntelAmtName, UserManualWrapper.AmtLegacyModeSection);
            }
            else if ((ManageabilityStack.HeciMeInfo.ProvisioningStateEnum.pssPRE == pState)
                && (ManageabilityStack.MeProvisioningMode.ProvisioningModeEnum.CRA == pMode))
            {
                #region Detecting CRA & AdminPSW ready, generate backup Admin password blob
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionReady;
                // The backup blob is derived from the MePassword and Amt3PDSPassword already held
                // in m_params; this is the only branch that leaves bFlag true.
                m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(m_params.MePassword, m_params.Amt3PDSPassword);
                #endregion
            }
            else if (ManageabilityStack.HeciMeInfo.ProvisioningStateEnum.pssPRE == pState)
            {
                // Reached for pssPRE in any mode other than CRA: a Quit-only message, then the
                // same reset as the other failure branches.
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
                // Reached for any provisioning state other than pssPRE; it offers the same two-way
                // choice as the disabled-AMT case.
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
            // True only when the CRA branch ran; false after the legacy-mode branch.
            return bFlag;
            #endregion
        }

        /// <summary>
        /// Event handler for PreConditionCheck condition
        /// </summary>
        /// <returns>True/False</returns>
        protected override bool PreConditionCheck(AmtProvUtility.enumAPPhase phase)
        {
            // The base checks run first, and their failure ends the check. For provisionReady an
            // admin password must then be known: DialogLogOnEx is shown only while AdminPassword
            // is null, so a password stored earlier by GenerateUsbCollateral or by a previous
            // prompt is reused. Any other phase passes as soon as the base check passes.
            if (!base.PreConditionCheck(phase))
            {
                return false;
            }
            // There is no check whether WiFi profile is ready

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
                        // Cancelling or failing the logon leaves AdminPassword null, so the next
                        // check prompts again.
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
            // Example: current "P1", new "P2", AmtName "host1", Domain "corp" and AmtEnabled false
            // give "amtprovisiontool -create setup.bin P1 P2 -dhcp 1 -v 2.1 -pm 1 -hostname host1
            // -consume 1  -domname corp -amt".
            string sProvtool = string.Format("amtprovisiontool -create setup.bin {0} {1} -dhcp 1 -v 2.1 -pm 1 -hostname {2} -consume 1 ",
                m_params.AmtMEBxPasswords.currentMePassword,
                m_params.AmtMEBxPasswords.newMePassowrd,
                m_params.AmtWiredNicSetting.AmtName); 

            if (!string.IsNullOrEmpty(m_params.AmtWiredNicSetting.Domain))
            {
                sProvtool += string.Format(" -domname {0}", m_params.AmtWiredNicSetting.Domain);
            }

            if (!m_params.AmtEnabled)
            {
                sProvtool += " -amt";
            }

            // A result of 0 counts as success; any other value leaves MePassword and AdminPassword
            // unchanged and sets the setup.bin failure message.
            int iResult = AmtProvisionWrapper.GenerateSetupbinEx(sProvtool, null, 0, null, 0);

            if (0 == iResult)
            {
                m_params.MePassword = m_params.AmtMEBxPasswords.newMePassowrd;
                // currentMePassword must not be null, or Equals throws. If it equals the literal
                // "admin", AdminPassword takes the new password; otherwise it keeps the current
                // one, so current "P1" gives AdminPassword "P1". In both cases MePassword becomes
                // the new password.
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
            // Registry state left by a different provisioning type is cleared unless that run
            // reached provisionSuccessful. For example, a stored amt5xProvision at provisionStart
            // is cleared, while one at provisionSuccessful is kept. In both cases the type is then
            // overwritten with amt4xProvision.
            if (ProvisionedType != enumProvisionedType.none &&
                ProvisionedType != enumProvisionedType.amt4xProvision)
            {
                if (m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.provisionSuccessful)
                {
                    // Should be temporary status in registry...  
                    CommonRoutine.ClearRegistry();
                }
            }

            ProvisionedType = enumProvisionedType.amt4xProvision;
            #endregion
        }

        /// <summary>
        /// Builds the general task list, first emptying any previous list. AddUserTask and
        /// AddWatchdogTask are added only while AddUserOk and AddWatchdogsOk are false.
        /// StoreAdminpasswordTask and SetAdminpasswordTask receive the value MePassword holds at
        /// build time, so MePassword must be set before this runs.
        /// </summary>
        protected void InitGeneralProvisionTasks()
        {
            m_provTaskList.Clear();

            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetPingResponseTask(true));
            m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.unspecified));

            if (m_params.AddUserOk == false)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            m_provTaskList.Add(new SetPowerOnStatusTask(enumPowerOnStatus.MobileOnInS0_S3S4S5AC));
            m_provTaskList.Add(new StoreAdminpasswordTask(m_params.MePassword));

            if (m_params.AddWatchdogsOk == false)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new SetAdminpasswordTask(m_params.MePassword));
            m_provTaskList.Add(new FinishTask(null));
        }

        /// <summary>
        /// Builds the Montevina list, first emptying the old one. After connecting through the
        /// reflector it sets WLAN environment detection with the DNS list read at build time, then
        /// enables VPN.
        /// </summary>
        protected void InitMontenivaProvisionTasks()
        {
            m_provTaskList.Clear();

            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetWLANEnvironmentDetectionTask(MobileAmtHelper.GetDnsList()));
            m_provTaskList.Add(new SetVpnTask(true));
            m_provTaskList.Add(new FinishTask(null));
        }

        /// <summary>
        /// Until GeneralProvision is set, the general list is built; after that, the Montevina list
        /// is built until MontevinaProvision is set. Once both flags are true, the existing list is
        /// left unchanged.
        /// </summary>
        protected override void InitProvisionTasks()
        {
            if (m_params.GeneralProvision == false)
            {
                InitGeneralProvisionTasks();
            }
            else
            {
                if (m_params.MontevinaProvision == false)
                {
                    InitMontenivaProvisionTasks();
                }
            }
        }

        /// <summary>
        /// Update Amt cache using current AMT information
        /// </summary>
        public override void UpdateAmtCache()
        {
            // Writes fixed values to the helper from GetHeciHelper, not values read back from the
            // ME: available, enabled, CRA mode and pssPRE. Only the SKU and version come from
            // AmtInfo; major 4 and minor 1 give "4.1".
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
            // Sets Hidden to false for the current phase's pages. The only pages this hides are
            // the two provisionStart settings pages, each hidden once its flag is true, so only
            // the stage still to run is shown. Pages already visible stay visible, and any phase
            // other than these three changes nothing.
            AMTProvisionWizard win = AMTProvisionWizard.GetMainWindow();

            if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.none)
            {
                win.APPage1.Hidden = false;  //Welcome page
                win.APPage14.Hidden = false; // Amt4.1 Select AMT usage scenario page
                win.APPage6.Hidden = false;  //AMT4.1 WiFi setting page
                win.APPage8.Hidden = false;  //Iamt9 setting page
                win.APPage2.Hidden = false;  //USB transfer page
                win.APPage3.Hidden = false;  //USB setup page
            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.provisionStart)
            {
                win.APPage1.Hidden = false;  //Welcome page
                win.APPage9.Hidden = m_params.GeneralProvision; //Amt4.1 General setting page
                win.APPage11.Hidden = m_params.MontevinaProvision; // Montevina Setting Page
                win.APPage5.Hidden = false;  //Progress page
            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.provisionSuccessful)
            {
                win.APPage1.Hidden = false;  //Welcome page
                win.APPage5.Hidden = false;  //Progress page
            }
            return true;
        }

        public override string GetEndInfo(object args)
        {
            // args must be a boxed bool; null or another type makes the cast throw. The value
            // chooses between the first-phase end texts and the second-phase texts.
            bool bOnPhase1 = (bool)args;
            string endInfo = string.Empty;

            if (bOnPhase1)
            {
                if (OpOk)
                {
                    endInfo = string.Format(Properties.Resources.strProvPhase1OkEnd, CommonRoutine.CurrentUserName());
                }
                else
                {
                    string sCurAmtName = CommonDef.IntelAmtName;

                    // When the AMT name equals strDefaultAmtNameEx, the failure text uses
                    // strDefaultAmtName instead.
                    if (sCurAmtName.Equals(Properties.Resources.strDefaultAmtNameEx))
                    {
                        sCurAmtName = Properties.Resources.strDefaultAmtName;
                    }
                    endInfo = string.Format(Properties.Resources.strProvPhase1FailEnd, sCurAmtName);
                }
            }
            else
            {
                if (OpOk)
                {
                    endInfo = string.Format(Properties.Resources.str3rdProvisionedAmtOkEndInfo, CommonDef.IntelAmtName);
                }
                else
                {
                    // On failure the text follows the stage reached. GeneralProvision false gives
                    // the error text. GeneralProvision true with MontevinaProvision false means
                    // the general run has succeeded but the Montevina stage has not; the text then
                    // reports general success and adds a note chosen by whether the wired NIC
                    // domain is empty.
                    if (!m_params.GeneralProvision)
                    {
                        endInfo = string.Format(Properties.Resources.str3rdProvisionedAmtErrEndInfo, CommonDef.IntelAmtName);
                    }
                    else if (!m_params.MontevinaProvision)
                    {
                        if (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.Domain))
                        {
                            endInfo = String.Format(Properties.Resources.strGeneralProvisionOk, Properties.Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                            endInfo = endInfo + "\n\n" + String.Format(Properties.Resources.strDomainAbsentInfo, Properties.Resources.strAmtProvisionProductName, Properties.Resources.strVpnSettings);
                        }
                        else
                        {
                            endInfo = String.Format(Properties.Resources.strGeneralProvisionOk, Properties.Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                            endInfo = endInfo + "\n\n" + String.Format(Properties.Resources.strSetEnvDetectionFailed, Properties.Resources.strAmtProvisionProductName, Properties.Resources.strVpnSettings, CommonDef.IntelAmtName);
                        }
                    }
                    else
                    {
                        endInfo = "Montevina GetEndInfo";
                    }
                }
            }
            return endInfo;
        }
        public override void DoLastTask(bool provisionJobOk)
        {
            // A failed run changes nothing. A successful general run only sets GeneralProvision
            // and returns, leaving OpOk and the phase unchanged, so InitProvisionTasks builds the
            // Montevina list next. A successful Montevina run sets OpOk and MontevinaProvision,
            // marks the phase provisionSuccessful, clears the registry and calls DoActivation.
            if (provisionJobOk)
            {
                if (m_params.GeneralProvision == false)
                {
                    m_params.GeneralProvision = true;
                    return;
                }

                // Update flags for Montevina Provision
                if (m_params.MontevinaProvision == false)
                {
                    OpOk = true;
                    m_params.MontevinaProvision = true;

                    // Clear APDute Phase and Config Params for Montevina Provision - this is different with AMT5Provisionwrapper's setting
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.provisionSuccessful;
                    CommonRoutine.ClearRegistry();

                    //Do Mobile Activation if needed
                    DoActivation();
                }
            }
        }

    }
}

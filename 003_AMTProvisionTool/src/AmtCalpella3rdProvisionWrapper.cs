/*
 * Drives a two-phase setup of an AMT device that already holds a third-party provisioning, using
 * the general phase first and the Calpella (wireless) phase second. InitProvisionTasks builds the
 * task list for whichever of the GeneralProvision and CalpellaProvision flags is still false.
 * DoLastTask sets that flag when the run succeeds, so the next InitProvisionTasks call builds the
 * following phase. InitPages uses the same flags to choose which wizard pages appear and records
 * IsWirelessSecure. GetEndInfo later reads that value with the flags and OpOk to pick the summary
 * text, and SetEndState records the phase to keep.
 */
using System.Net.NetworkInformation;
using System.Windows;

using Microsoft.Win32;

using MelsaVex.Helper.Utility;

using ManageabilityStack;

namespace AMTProvisionTool
{
    /// <summary>
    /// Every decision in this wrapper reads and writes the shared m_params object, so its flags
    /// carry progress between the two phases.
    /// </summary>
    internal class AmtCalpella3rdProvisionWrapper : Amt3rdProvisionedWrapper
    {
        public AmtCalpella3rdProvisionWrapper()
        {
        }

        /// <summary>
        /// The first false check in the chain decides the text, and args is not read. For example,
        /// with the general phase done, wireless not secure and Calpella not done, the result is
        /// the general-success text plus the wireless-security note, and the Calpella branch is
        /// never reached. The final else runs only when OpOk is false while both flags are already
        /// set.
        /// </summary>
        public override string GetEndInfo(object args)
        {
            string provInfo1 = string.Empty;

            // when summary page is shown, GeneralProvision and CalpellaProvision are all set.
            if (OpOk)
            {
                provInfo1 = string.Format(AMTProvisionTool.Properties.Resources.str3rdProvisionedAmtOkEndInfo, CommonDef.IntelAmtName);
            }
            else if (!this.m_params.GeneralProvision)
            {
                provInfo1 = string.Format(AMTProvisionTool.Properties.Resources.str3rdProvisionedAmtErrEndInfo, CommonDef.IntelAmtName);
            }
            else if (!this.m_params.IsWirelessSecure)
            {
                provInfo1 = string.Format(AMTProvisionTool.Properties.Resources.strGeneralProvisionOk,
                    AMTProvisionTool.Properties.Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                provInfo1 += "\n\n" + string.Format(AMTProvisionTool.Properties.Resources.strWirelessSecurityIssue,
                        AMTProvisionTool.Properties.Resources.strAmtProvisionProductName);
            }
            else if (!this.m_params.CalpellaProvision)
            {
                // With the general phase done and wireless secure, only the wired NIC domain is
                // examined. An empty domain gives the domain-absent note, and any other value
                // gives the environment-detection-failed note.
                if (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.Domain))
                {
                    provInfo1 = string.Format(AMTProvisionTool.Properties.Resources.strGeneralProvisionOk,
                        AMTProvisionTool.Properties.Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                    provInfo1 += "\n\n" + string.Format(AMTProvisionTool.Properties.Resources.strDomainAbsentInfo,
                            AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                            AMTProvisionTool.Properties.Resources.strWirelessSettings);
                }
                else
                {
                    provInfo1 = string.Format(AMTProvisionTool.Properties.Resources.strGeneralProvisionOk,
                        AMTProvisionTool.Properties.Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                    provInfo1 += "\n\n" + string.Format(AMTProvisionTool.Properties.Resources.strSetEnvDetectionFailed,
                        AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                        AMTProvisionTool.Properties.Resources.strWirelessSettings, CommonDef.IntelAmtName);
                }
            }
            else
            {
                provInfo1 = "Calpella GetEndInfo";
            }

            return provInfo1;
        }

        /// <summary>
        /// The end argument is ignored. Only OpOk decides between Finish and
        /// Calpella_3rd_Provisioing.
        /// </summary>
        public override void SetEndState(enumPhaseEndType end)
        {
            this.m_params.ProvisionPhase = OpOk ? AmtProvUtility.enumAPPhase.Finish : AmtProvUtility.enumAPPhase.Calpella_3rd_Provisioing;
        }

        /// <summary>
        /// Clears any earlier list first, so the result holds only general-phase tasks. The
        /// reflector check on port 16992 and the admin connection come first because every later
        /// task talks to the device. FinishTask is always last.
        /// </summary>
        protected void InitGeneralProvisionTasks()
        {
            m_provTaskList.Clear();
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            // Without overwrite, the current ping, power and watchdog settings are only checked,
            // and WLAN is skipped. With overwrite, ping response and power-on status are set
            // directly.
            if (!m_params.OverwriteCurrentAmtSettings)
            {
                Check3rdProvisionedParamsTask.ItdParams itdParams = new Check3rdProvisionedParamsTask.ItdParams();
                itdParams.checkPowerPolicy = true;
                itdParams.powerPolicy = GetPowerPolicy();
                itdParams.checkPingresponse = true;
                itdParams.checkWLANSettings = false;
                itdParams.checkWatchdogs = true;
                m_provTaskList.Add(new Check3rdProvisionedParamsTask(itdParams));
            }
            else
            {
                m_provTaskList.Add(new SetPingResponseTask(true));
                m_provTaskList.Add(new SetPowerOnStatusTask(GetPowerPolicy()));
            }

            // Enterprise mode logs events in UTC and SmallBusiness mode uses unspecified time. Any
            // other mode adds no event-log task.
            if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.Enterprise)
            {
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.utc));
            }
            else if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.SmallBusiness)
            {
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.unspecified));
            }

            // Steps already marked done in m_params are skipped. The admin password is stored only
            // when no existing ITD blob was kept by page 4.
            if (!m_params.AddUserOk)
                m_provTaskList.Add(new AddUserTask(null));
            if (m_params.ExistingITDBlob == null)
                m_provTaskList.Add(new StoreAdminpasswordTask(m_params.AdminPassword));
            if (!m_params.AddWatchdogsOk)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }
            m_provTaskList.Add(new FinishTask(null));
        }

        /// <summary>
        /// Clears the list and runs the same reflector check and admin connection first. Only WLAN
        /// settings are checked, and only when OverwriteCurrentCalpellaSettings is false.
        /// Environment detection with the DNS list, VPN and wireless management enabled in Sx are
        /// always set.
        /// </summary>
        protected void InitCalpellaProvisionTasks()
        {
            m_provTaskList.Clear();
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            if (!m_params.OverwriteCurrentCalpellaSettings)
            {
                Check3rdProvisionedParamsTask.ItdParams itdParams = new Check3rdProvisionedParamsTask.ItdParams();
                itdParams.checkPingresponse = false;
                itdParams.checkPowerPolicy = false;
                itdParams.checkWatchdogs = false;
                itdParams.checkWLANSettings = true;
                m_provTaskList.Add(new Check3rdProvisionedParamsTask(itdParams));
            }
            m_provTaskList.Add(new SetWLANEnvironmentDetectionTask(MobileAmtHelper.GetDnsList()));
            m_provTaskList.Add(new SetVpnTask(true));
            m_provTaskList.Add(new SetWirelessManagementTask(SetWirelessManagementTask.WirelessLinkPolicyType.enabledInSx));
            m_provTaskList.Add(new FinishTask(null));
        }

        /// <summary>
        /// When both flags are already true, neither branch runs and m_provTaskList is left as it
        /// was.
        /// </summary>
        protected override void InitProvisionTasks()
        {
            if (!m_params.GeneralProvision)
            {
                InitGeneralProvisionTasks();
            }
            else if (!m_params.CalpellaProvision)
            {
                InitCalpellaProvisionTasks();
            }
        }

        // Comment: Now be done means phase2 is done
        //                   if not be done, go to phase1. then to phase2 agin.
        public override void DoLastTask(bool provisionJobOk)
        {
            // A failed run changes nothing, so the same phase is built again next time. Success in
            // the general phase leaves OpOk unchanged. It also derives the backup blob from the
            // admin password and the 3PDS password that page 4 stored.
            if (provisionJobOk)
            {
                if (!m_params.GeneralProvision)
                {
                    m_params.GeneralProvision = true;
                    m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(
                        m_params.AdminPassword,
                        m_params.Amt3PDSPassword);
                }
                else if (!m_params.CalpellaProvision)
                {
                    // Only a successful Calpella phase sets OpOk. It also marks the phase Finish
                    // and clears the registry.
                    OpOk = true;
                    m_params.CalpellaProvision = true;
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.Finish;
                    CommonRoutine.ClearRegistry();
                }
            }
        }

        public override bool InitPages()
        {
            // Page1 and Page5 are shown in every case. The remaining pages are considered only
            // while the phase is not Finish.
            AMTProvisionWizard wizard = AMTProvisionWizard.GetMainWindow();
            wizard.APPage1.Hidden = false; // general welcome

            if (m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.Finish)
            {
                // Page 4
                if (m_params.ExistingITDBlob == null)
                {
                    // Page8 is shown only while the general phase is pending, and only when no ITD
                    // blob exists.
                    wizard.APPage4.Hidden = false;
                    wizard.APPage8.Hidden = m_params.GeneralProvision;
                }
                else
                {
                    wizard.APPage4.Hidden = false;
                }

                // Page 10
                wizard.APPage10.Hidden = m_params.GeneralProvision;

                // A return of -1 from IsWirelessSecure means not secure, and any other value
                // counts as secure.
                m_params.IsWirelessSecure =
                    (CommonRoutine.SystemHelper.IsWirelessSecure(m_params.AmtWirelessNicSetting.DeviceId) == -1) ? false : true;
                // Page 12
                if (!m_params.IsWirelessSecure)
                {
                    // This branch only unhides Page12 and never hides it again.
                    wizard.APPage12.Hidden = false;
                }

                // Page 11
                wizard.APPage11.Hidden = m_params.CalpellaProvision;
            }

            // Final
            wizard.APPage5.Hidden = false;

            // Returns true on every path.
            return true;
        }
    }
}

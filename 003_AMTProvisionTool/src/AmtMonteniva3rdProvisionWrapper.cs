/*
 * Handles a machine whose AMT was already provisioned by a third party, using two passes flagged
 * by GeneralProvision and MontevinaProvision in m_params. InitProvisionTasks builds either the
 * general list, which checks or overwrites existing settings depending on
 * OverwriteCurrentAmtSettings, or the Montevina list for WLAN environment detection and VPN.
 * DoLastTask advances the flags after each successful job. InitPages, GetEndInfo and SetEndState
 * read the same flags and OpOk to choose pages, message and final phase.
 */
using System.Windows;
using AMTProvisionTool.Properties;
using MelsaVex.Helper.Utility;
using ManageabilityStack;

namespace AMTProvisionTool
{
    class AmtMonteniva3rdProvisionWrapper : Amt3rdProvisionedWrapper
    {
        public AmtMonteniva3rdProvisionWrapper()
        {
        }

        /// <summary>
        /// args is not read. Messages are chosen in order: success, general pass not done,
        /// Montevina pass not done (split on whether the wired NIC settings have a domain, pointing
        /// to the VPN settings).
        /// </summary>
        public override string GetEndInfo(object args)
        {
            string str = string.Empty;

            if (OpOk)
            {
                str = string.Format(Resources.str3rdProvisionedAmtOkEndInfo, CommonDef.IntelAmtName);
            }
            else if (m_params.GeneralProvision == false)
            {
                str = string.Format(Resources.str3rdProvisionedAmtErrEndInfo, CommonDef.IntelAmtName);
            }
            else if (m_params.MontevinaProvision == false)
            {
                if (string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.Domain))
                {
                    str = string.Format(Resources.strGeneralProvisionOk, Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                    str += "\n\n" + string.Format(Resources.strDomainAbsentInfo, Resources.strAmtProvisionProductName, Resources.strVpnSettings);
                }
                else
                {
                    str = string.Format(Resources.strGeneralProvisionOk, Resources.strAmtProvisionProductName, CommonDef.IntelAmtName);
                    str += "\n\n" + string.Format(Resources.strSetEnvDetectionFailed,
                                                      Resources.strAmtProvisionProductName, Resources.strVpnSettings, CommonDef.IntelAmtName);
                }
            }
            else
            {
                str = "Montevina GetEndInfo";
            }

            return str;
        }

        /// <summary>
        /// The end type is not read; OpOk alone picks finished or phase2Error.
        /// </summary>
        public override void SetEndState(enumPhaseEndType end)
        {
            m_params.ProvisionPhase = OpOk ? AmtProvUtility.enumAPPhase.finished : AmtProvUtility.enumAPPhase.phase2Error;
        }

        //
        // general provisioning stuffs
        //

        protected void InitGeneralProvisionTasks()
        {
            // With OverwriteCurrentAmtSettings false, the existing power policy, watchdogs and
            // ping response are only checked, not WLAN. With it true, ping response and the
            // GetPowerPolicy value are written instead.
            m_provTaskList.Clear();

            // add general provisioning tasks
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            if (m_params.OverwriteCurrentAmtSettings == false)
            {
                Check3rdProvisionedParamsTask.ItdParams param = new Check3rdProvisionedParamsTask.ItdParams();
                param.checkPowerPolicy = true;
                param.powerPolicy = GetPowerPolicy();
                param.checkWLANSettings = false;
                param.checkWatchdogs = true;
                param.checkPingresponse = true;
                m_provTaskList.Add(new Check3rdProvisionedParamsTask(param));
            }
            else
            {
                m_provTaskList.Add(new SetPingResponseTask(true));
                m_provTaskList.Add(new SetPowerOnStatusTask(GetPowerPolicy()));
            }

            // EntACM gets utc event-log time, SMB gets unspecified, and other modes add no
            // event-log task.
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
            if (m_params.AddUserOk == false)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            // The admin password is stored only when no existing ITD blob was found, and this list
            // sets no admin password.
            if (m_params.ExistingITDBlob == null)
            {
                m_provTaskList.Add(new StoreAdminpasswordTask(m_params.AdminPassword));
            }

            if (m_params.AddWatchdogsOk == false)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new FinishTask(null));
        }

        //
        //  Montevina  Provisioning Tasks
        //
        protected void InitMontenivaProvisionTasks()
        {
            m_provTaskList.Clear();

            // add mobile provisioning tasks
            m_provTaskList.Add(new CheckReflectorTask(16992));
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            // Unless OverwriteCurrentMontenivaSettings is true, only the WLAN settings are checked
            // first; environment detection and VPN are set either way.
            if (m_params.OverwriteCurrentMontenivaSettings == false)
            {
                Check3rdProvisionedParamsTask.ItdParams param = new Check3rdProvisionedParamsTask.ItdParams();
                param.checkPingresponse = false;
                param.checkPowerPolicy = false;
                param.checkWatchdogs = false;
                param.checkWLANSettings = true;
                m_provTaskList.Add(new Check3rdProvisionedParamsTask(param));
            }
            m_provTaskList.Add(new SetWLANEnvironmentDetectionTask(MobileAmtHelper.GetDnsList()));
            m_provTaskList.Add(new SetVpnTask(true));

            m_provTaskList.Add(new FinishTask(null));
        }

        //
        // Amt 5.0 provisioning stuffs
        //

        protected override void InitProvisionTasks()
        {
            // When both passes are done nothing is added, and the list keeps its previous
            // contents.
            if (m_params.GeneralProvision == false)
            {
                InitGeneralProvisionTasks();
            }
            else if (m_params.MontevinaProvision == false)
            {
                InitMontenivaProvisionTasks();
            }
            // end of Montevina
        }

        public override void DoLastTask(bool provisionJobOk)
        {
            // The first success marks the general pass done and builds the backup admin-password
            // blob from AdminPassword and the 3PDS password, then returns. The second sets OpOk,
            // marks the Montevina pass done, records finished and clears the registry. A failed
            // job changes nothing.
            if (provisionJobOk)
            {
                if (m_params.GeneralProvision == false)
                {
                    // Montevina Provision is going to do
                    m_params.GeneralProvision = true;
                    m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(m_params.AdminPassword, m_params.Amt3PDSPassword);
                    return;
                }
                else if (m_params.MontevinaProvision == false)
                {
                    OpOk = true;
                    m_params.MontevinaProvision = true;
                    {
                        m_params.ProvisionPhase = MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished;
                        CommonRoutine.ClearRegistry();
                    }
                }
            }
        }

        public override bool InitPages()
        {
            AMTProvisionWizard wizard = AMTProvisionWizard.GetMainWindow();

            // Pages 1 and 5 are always shown. Until finished, page 4 is shown too; page 8 only
            // with no ITD blob and the general pass pending; page 10 while the general pass is
            // pending; page 11 while the Montevina pass is pending.
            wizard.APPage1.Hidden = false;
            if (m_params.ProvisionPhase != MelsaVex.Helper.Utility.AmtProvUtility.enumAPPhase.finished)
            {
                if (m_params.ExistingITDBlob == null)
                {
                    wizard.APPage4.Hidden = false;
                    wizard.APPage8.Hidden = m_params.GeneralProvision;
                }
                else
                {
                    wizard.APPage4.Hidden = false;
                }
                wizard.APPage10.Hidden = m_params.GeneralProvision;
                wizard.APPage11.Hidden = m_params.MontevinaProvision;
            }
            wizard.APPage5.Hidden = false;

            return true;
        }
    }
}

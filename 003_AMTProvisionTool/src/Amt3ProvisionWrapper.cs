/*
 * Two wizard back ends derived from AmtProvisionWrapper are defined here. Amt3ProvisionWrapper
 * runs a USB-based flow: GenerateUsbCollateral builds a setup.bin and records a PID/PPS pair, and
 * OnStartupProcessPhase_phase1Ok later checks that the firmware's provisioning state, mode and PID
 * match before tasks are queued. Amt3rdProvisionedWrapper handles firmware already set up by
 * another tool, picking an AmtType from the version and queuing tasks that connect through a
 * reflector and either check or overwrite settings. Both keep state in m_params, whose
 * ProvisionPhase decides which pages InitPages shows, and in static AmtProvisionWrapper fields
 * such as ProvisionedType, PushConfigOk and AmtInfo.
 */
using System;
using System.Text;
using System.Management; //WMI
using System.Xml; //XmlDocument, XmlElement
using System.Windows; //MessageBox
using System.Windows.Forms; //SaveFileDiaglog
using System.Windows.Controls; //TreeViewItem
using MelsaVex.Helper.Utility;
using ManageabilityStack;
using MelsaVex.Helper;
using PlatformDetectionWrapper;
using System.Net; //Socket endpoint
using System.Net.Sockets;
using Microsoft.Win32;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
	/// <summary>
	/// Wrapper for the USB-key flow, keyed on the APPhase_Amt3InUsbPw phase and the PidPps stored
	/// in m_params.
	/// </summary>
	class Amt3ProvisionWrapper : AmtProvisionWrapper
    {
        public Amt3ProvisionWrapper(AmtType type)
            : base(type)
        {
        }

        /// <summary>
        /// Works only when the wired NIC uses DHCP. It passes the current and new MEBx passwords to
        /// GenerateSetupbinEx, which fills the pid and pps buffers. A return code of 0 is the only
        /// success, and only then are the passwords and PID/PPS copied into m_params.
        /// </summary>
        public override bool GenerateUsbCollateral()
        {
            string argument = string.Empty;
            if (m_params.WiredNicDhcpEnabled)
            {
                // {0} is the current MEBx password and {1} the new one, both taken from
                // AmtMEBxPasswords.
                string cmd = "amtprovisiontool -create setup.bin {0} {1} -v 1 -rpsk";
                argument = string.Format(cmd, m_params.AmtMEBxPasswords.currentMePassword, m_params.AmtMEBxPasswords.newMePassowrd);
            }
            else
            {
                // A static IP makes the method return false before any setup.bin is generated,
                // with the reason left in LastErrorMessage.
                LastErrorMessage = Resources.strErrStaticIp;
                return false;
            }

            // The capacities are passed as the buffer sizes, so the callee can write up to 64
            // characters of PID and 128 of PPS.
            StringBuilder pid = new StringBuilder(64), pps = new StringBuilder(128);
            int ret = GenerateSetupbinEx(argument, pid, pid.Capacity, pps, pps.Capacity);
            if (0 == ret)
            {
                m_params.MePassword = m_params.AmtMEBxPasswords.newMePassowrd;
                // The admin password depends on the current one. If it is "admin", the new
                // password becomes AdminPassword; otherwise the current one is kept. For example,
                // current "admin" and new "Abc!1234" gives AdminPassword "Abc!1234", while current
                // "Xyz!9876" keeps "Xyz!9876".
                if (m_params.AmtMEBxPasswords.currentMePassword.Equals("admin"))
                {
                    m_params.AdminPassword = m_params.AmtMEBxPasswords.newMePassowrd;
                }
                else
                {

                    m_params.AdminPassword = m_params.AmtMEBxPasswords.currentMePassword;
                }

                // Only the first 8 PID characters and 32 PPS characters are kept. These are the
                // values OnStartupProcessPhase_phase1Ok later compares with the firmware's pid.
                m_params.PidPps = new AmtPidPpsParam(pid.ToString().Substring(0, 8), pps.ToString().Substring(0, 32));
               
            }
            else
            {
                LastErrorMessage = string.Format(Resources.strUsbFailGenSetupbin, CommonDef.IntelAmtName);
            }
            return ret == 0;
        }

        /// <summary>
        /// Runs the base checks first. It then adds one case: the USB-password phase with no PidPps
        /// in m_params, where there is nothing to compare against.
        /// </summary>
        protected override bool PreConditionCheck(AmtProvUtility.enumAPPhase phase)
        {
            if (!base.PreConditionCheck(phase))
            {
                return false;
            }

            if (phase == AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw && m_params.PidPps == null)
            {
                //AMT GO ahead pop the info dialog
                GenericMsgBox msgBox = new GenericMsgBox(
                            Resources.strAmtProvisionProductName,
                            string.Format(Resources.strPidPpsErr, CommonDef.IntelAmtName),
                            GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                
                // Both answers clear the registry and reset the phase to NotStarted. A false
                // answer reruns the not-started startup path and returns its result; any other
                // answer rebuilds the pages and returns false.
                bool restoreFactoryWizard = msgBox.ShowDialog().Value;
                if (!restoreFactoryWizard)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                    return OnStartupProcessPhase_notStarted();
                    
                }
                else
                {
                  
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                    InitPages();
                    // The empty message means no error text is carried out of this reset path.
                    LastErrorMessage = string.Empty;
                    return false;

                }
            }

            return true;
        }

        /// <summary>
        /// Startup handling after phase 1 has completed. It turns auto-launch off, shows the pages,
        /// requires the firmware to be enabled and pass PreConditionCheck, then classifies the
        /// firmware by provisioning state, mode and PID.
        /// </summary>
        protected override bool OnStartupProcessPhase_phase1Ok()
        {

            bool ret = true;

            
            SetAutoLaunch(false);

            InitPages();

            // This AmtInfo snapshot supplies every firmware field tested below.
            APAmtInfo amtInfo = AmtInfo;
     
            // Firmware that is not enabled gets the same two-way regenerate-or-quit reset used in
            // PreConditionCheck.
            if (!amtInfo.bEnabled)
            {
                //AMT GO ahead pop the info dialog
                GenericMsgBox msgBox = new GenericMsgBox(
                            Resources.strAmtProvisionProductName,
                            string.Format(Resources.strAmtNotEnabledProvPhase1OkStartInfo,
                            CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink),
                            GenericMsgBox.enumButtonStyle.Regenerate_Quit);

                bool restoreFactoryWizard = msgBox.ShowDialog().Value;
                if (!restoreFactoryWizard)
                {
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                    return OnStartupProcessPhase_notStarted();

                }
                else
                {

                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                    InitPages();
                    LastErrorMessage = string.Empty;
                    return false;

                }
            }



            // PreConditionCheck can itself run the not-started path and return true. That is why
            // PidPps is tested again right after.
            if (!PreConditionCheck(AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw))
            {
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPhase_PreConditionFailed;
                return false;
            }

            // No PID/PPS here means the not-started path has already run and succeeded.
            if (m_params.PidPps == null)
            {
                return true;
            }

            HeciMeInfo.ProvisioningStateEnum provisionState = amtInfo.provState;
            // The existing comment says nothing is done in legacy mode; the branch below resets
            // the wizard and reports an error pointing at the user-manual section.
            bool legacyMode = amtInfo.provMode.LegacyMode; //AMT-related. If (legacyMode), don't do anything
            MeProvisioningMode.ProvisioningModeEnum provisionMode = amtInfo.provMode.ProvisioningMode;
            string pid = amtInfo.pid;

            // The legacy check comes before any state or PID comparison, so a legacy-mode firmware
            // is reset even when its PID matches.
            if (legacyMode)//Legacy AMT 3.1, do nothing
            {
                CommonRoutine.ClearRegistry();
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                InitPages();
                ret = false;


                LastErrorMessage = string.Format(Resources.strAmtLegacyModeErr,
                    CommonDef.IntelAmtName, UserManualWrapper.AmtLegacyModeSection);
            }

            else if (provisionState == HeciMeInfo.ProvisioningStateEnum.Inactive_SPU
                    && (provisionMode == MeProvisioningMode.ProvisioningModeEnum.Amt3)
                    && pid.Equals(m_params.PidPps.Pid))//Pristine ME
            {
                // Inactive_SPU with Amt3 mode and a PID equal to the stored one is the expected
                // result of the USB step. The wizard moves to the USB-password phase and keeps a
                // backup admin-password blob built from MePassword and Amt3PDSPassword.
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw;
                m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(
                    m_params.MePassword, m_params.Amt3PDSPassword);
                ret = true;
            }

            else if (provisionState == HeciMeInfo.ProvisioningStateEnum.Inactive_SPU_IF_ISV
                    && (provisionMode == MeProvisioningMode.ProvisioningModeEnum.Amt3)
                    && pid.Equals(m_params.PidPps.Pid))//Already configured by pushconfig before
            {
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw;
                // Setting the static PushConfigOk makes InitProvisionTasks leave out the
                // CheckReflectorTask(16993) and PushConfigTask pair.
                AmtProvisionWrapper.PushConfigOk = true;
                m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(
                    m_params.MePassword, m_params.Amt3PDSPassword);
                ret = true;
            }

            else
            {
             
                // Reached when the mode is not Amt3, the PID differs, or the state is neither of
                // the two above.
                ret = false;
                // An ISV-configured state whose PID or mode does not match gets a Quit-only
                // dialog. The wizard is then reset with no error text.
                if (provisionState == HeciMeInfo.ProvisioningStateEnum.Inactive_SPU_IF_ISV)
                {
                    //This scenerio is: amt3 in pristine state but not via usb provision first(5xx/itd provisioned)

                    GenericMsgBox msgBox = new GenericMsgBox(
                            Resources.strAmtProvisionProductName,
                            string.Format(Resources.strAmtProvisionedBy3rdBetweenItdProvision,
                            CommonDef.IntelAmtName,CommonDef.IntelAmtName,
                            UserManualWrapper.AmtUserGuideSection),
                            GenericMsgBox.enumButtonStyle.Quit);
                    msgBox.ShowDialog();
                    CommonRoutine.ClearRegistry();
                    m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                    InitPages();
                    LastErrorMessage = string.Empty;
                    return false; 
                }
                else
                {
                    // Any other state gets the regenerate-or-quit choice, handled the same way as
                    // in PreConditionCheck.
                    GenericMsgBox msgBox = new GenericMsgBox(
                        Resources.strAmtProvisionProductName,
                        string.Format(Resources.strPhase1OkFailedErr,
                        CommonDef.IntelAmtName, CommonDef.UsbCompatibilityLink),
                        GenericMsgBox.enumButtonStyle.Regenerate_Quit);
                    
                    bool restoreFactoryWizard = msgBox.ShowDialog().Value;
                    if (!restoreFactoryWizard)
                    {
                        CommonRoutine.ClearRegistry();
                        m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                        return OnStartupProcessPhase_notStarted();
                      

                    }
                    else
                    {
                      
                        CommonRoutine.ClearRegistry();
                        m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
                        InitPages();
                        LastErrorMessage = string.Empty;
                        return false;
                     

                    }
                }
           
            }

            return ret;

        }

        /// <summary>
        /// Clears the registry only when it records a different provisioned type and the task is
        /// not finished. For example, IsvProvisioned with phase ProvisionPhase1Ok is cleared, but
        /// IsvProvisioned with TaskFinished is not. The type is then set to amt3xProvision in every
        /// case.
        /// </summary>
        protected override void CheckPreviousTempStatus()
        {
            //Reset if temp state is not done
            if ((AmtProvisionWrapper.ProvisionedType != enumProvisionedType.none)
                && (AmtProvisionWrapper.ProvisionedType != enumProvisionedType.amt3xProvision)
                && (m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.APPhase_TaskFinished))
            {
                CommonRoutine.ClearRegistry();
            }
            AmtProvisionWrapper.ProvisionedType = enumProvisionedType.amt3xProvision;
        }

        protected override void InitProvisionTasks()
        {

            // A non-empty list is kept as is, so calling this again does not queue the tasks
            // twice.
            if (m_provTaskList.Count != 0)
                return;

            // The push-config pair runs only when OnStartupProcessPhase_phase1Ok did not find the
            // firmware already configured.
            if (!AmtProvisionWrapper.PushConfigOk)
            {
                m_provTaskList.Add(new CheckReflectorTask(16993));
                m_provTaskList.Add(new PushConfigTask(null)); 
            }
            m_provTaskList.Add(new CheckReflectorTask(16992));
            // Every task after this uses the admin connection opened through the reflector checked
            // just above, so the order of these two must be kept.
            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));
            m_provTaskList.Add(new SetPingResponseTask((object)true));
            m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.utc));
            // AddUserOk and AddWatchdogsOk skip steps that earlier runs recorded as done.
            if (!m_params.AddUserOk)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }
           m_provTaskList.Add(new SetPowerOnStatusTask(enumPowerOnStatus.OnInS0S3S4S5));

            // Stores MePassword before SetAdminpasswordTask, which comes later and also uses
            // MePassword.
            m_provTaskList.Add(new StoreAdminpasswordTask(m_params.MePassword));

            if (!m_params.AddWatchdogsOk)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }

            m_provTaskList.Add(new SetAdminpasswordTask(m_params.MePassword));
            m_provTaskList.Add(new FinishTask(null));
            return;
        }

        /// <summary>
        /// Writes fixed values into the HeciHelper cache: available, Amt3 mode and the
        /// Inactive_SPU_IF_ISV state. Only the SKU and version come from AmtInfo, for example major
        /// 3 and minor 2 give "3.2".
        /// </summary>
        public override void UpdateAmtCache()
        {
            HeciHelper helper = HeciHelper.GetHeciHelper();
            helper.IsAvailable = true;
            helper.AmtSku = AmtProvisionWrapper.AmtInfo.amtsku;
            helper.AmtState = true;
            helper.ProvisioningMode = MeProvisioningMode.ProvisioningModeEnum.Amt3;
            helper.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Inactive_SPU_IF_ISV;
            string sVersion = string.Format("{0}.{1}", AmtProvisionWrapper.AmtInfo.AMTVersion.major, AmtProvisionWrapper.AmtInfo.AMTVersion.minor);
            helper.VersionInString = sVersion;
        }
        
        /// <summary>
        /// Only ever unhides pages and never hides any, so pages made visible by earlier calls stay
        /// visible. Phases other than the three listed change nothing, and the result is always
        /// true.
        /// </summary>
        public override bool InitPages()
        {
            AMTProvisionWizard win = AMTProvisionWizard.GetMainWindow();
            if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.APPahse_NotStarted)
            {
                win.APPage1.Hidden = false;
                win.APPage14.Hidden = false;
                win.APPage6.Hidden = false;
                win.APPage8.Hidden = false;
                win.APPage2.Hidden = false;
                win.APPage3.Hidden = false;

            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.APPhase_ProvisionPhase1Ok)
            {
                win.APPage1.Hidden = false;
                win.APPage9.Hidden = false;
                win.APPage5.Hidden = false;
            }
            else if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.APPhase_TaskFinished)
            {
                win.APPage1.Hidden = false;
                win.APPage5.Hidden = false;
            }
            return true;
        }

        
    }

    /// <summary>
    /// Wrapper for firmware already provisioned by another tool; the ProvisionedType it records is
    /// IsvProvisioned.
    /// </summary>
    class Amt3rdProvisionedWrapper : AmtProvisionWrapper
    {
        /// <summary>
        /// Derives m_amtType from the major version. Major 3, 4 and 5 map directly. Major 6 needs
        /// platform detection: Q57 gives amtPiketon, QM57 gives amtCalpella, and any other platform
        /// stays unknown, as do all other versions.
        /// </summary>
        public Amt3rdProvisionedWrapper()
        {
            AmtType type = AmtType.unknown;
            switch (m_params.AMTVersion.major)
            {
                case 3:
                    type = AmtType.amt3;
                    break;
                case 4:
                    type = AmtType.amt4;
                    break;
                case 5:
                    type = AmtType.amt5; 
                    break;
                case 6:
                    PlatformDetection pd = new PlatformDetection();
                    string msgDshow = string.Empty;
                    // msgDshow is filled by reference but not read afterwards.
                    PlatformType pfType = pd.QueryPlatfrom(ref msgDshow);
                    if (pfType == PlatformType.Q57)
                    {
                           type = AmtType.amtPiketon;
                    }
                    else if (pfType == PlatformType.QM57)
                    {
                            type = AmtType.amtCalpella;
                    }
                    break;
                    
                default:
                    break;
            }
            m_amtType = type;
        }

        public override bool NeedCheckUsbIsEnabled()
        {
            return false;
        }

        /// <summary>
        /// Ignores args and picks the ok or error end text from OpOk alone.
        /// </summary>
        public override string GetEndInfo(object args)
        {
            string strTitle = string.Empty;
            if (OpOk)
            {
                strTitle = string.Format(Resources.str3rdProvisionedAmtOkEndInfo, CommonDef.IntelAmtName);
            }
            else
            {
                strTitle = string.Format(Resources.str3rdProvisionedAmtErrEndInfo,
                     CommonDef.IntelAmtName);
            }
            return strTitle;
        }

        /// <summary>
        /// Ignores end. A success finishes the task and anything else returns the wizard to
        /// NotStarted.
        /// </summary>
        public override void SetEndState(enumPhaseEndType end)
        {
            m_params.ProvisionPhase = (OpOk) ? AmtProvUtility.enumAPPhase.APPhase_TaskFinished : AmtProvUtility.enumAPPhase.APPahse_NotStarted;
        }

        /// <summary>
        /// Unlike the Amt3 version, the phase is not considered: any recorded type other than none
        /// or IsvProvisioned clears the registry.
        /// </summary>
        protected override void CheckPreviousTempStatus()
        {
            if ((AmtProvisionWrapper.ProvisionedType != enumProvisionedType.none)
                && (AmtProvisionWrapper.ProvisionedType != enumProvisionedType.IsvProvisioned))
            {
                CommonRoutine.ClearRegistry();
            }
            AmtProvisionWrapper.ProvisionedType = enumProvisionedType.IsvProvisioned;
        }

        /// <summary>
        /// CheckPreviousTempStatus runs before the phase is read. A finished phase sets OpOk and
        /// returns false, with a message pointing at the unprovision section.
        /// </summary>
        public override bool CheckAmtStatusOnStartup()
        {
            CheckPreviousTempStatus();
            if (m_params.ProvisionPhase == AmtProvUtility.enumAPPhase.APPhase_TaskFinished)
            {
                OpOk = true;
                InitPages();
                LastErrorMessage = string.Format(Resources.strProvisionOkErr, CommonDef.IntelAmtName, 
                   UserManualWrapper.UnprovisionAmtSection, CommonDef.IntelAmtName);
                return false;
            }
            m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPahse_NotStarted;
            // Pages are built for the NotStarted phase before the precondition check, so they
            // exist even if the check fails.
            InitPages();
            if (!PreConditionCheck(AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw))
            {
                return false;
            }
            // The phase advances only after PreConditionCheck succeeds.
            m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPhase_Amt3InUsbPw;
            return true;
        }

        /// <summary>
        /// Clears and rebuilds the list on every call, unlike Amt3ProvisionWrapper. Existing
        /// settings are either checked or overwritten depending on OverwriteCurrentAmtSettings. The
        /// event-log time is UTC for Amt3 mode, unspecified for Amt4, and not set for any other
        /// mode.
        /// </summary>
        protected override void InitProvisionTasks()
        {
            m_provTaskList.Clear();
            m_provTaskList.Add(new CheckReflectorTask(16992));

            m_provTaskList.Add(new ConnectAmtTask(ConnectAmtTask.enumConnectAmtType.connectWithAdminViaReflector));

            if (!m_params.OverwriteCurrentAmtSettings)
            {
                Check3rdProvisionedParamsTask.ItdParams param = new Check3rdProvisionedParamsTask.ItdParams();
                // The expected power policy comes from GetPowerPolicy, so it follows the AmtType
                // chosen in the constructor. WLAN settings are left unchecked.
                param.checkPowerPolicy = true; param.powerPolicy = GetPowerPolicy();
                param.checkPingresponse = true;
                param.checkWatchdogs = true;
                param.checkWLANSettings = false;
                m_provTaskList.Add(new Check3rdProvisionedParamsTask(param));
            }
            else
            {
                m_provTaskList.Add(new SetPingResponseTask((object)true));
                m_provTaskList.Add(new SetPowerOnStatusTask(GetPowerPolicy()));
            }

            if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.Amt3)
            {
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.utc));
            }
            else if (AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode == MeProvisioningMode.ProvisioningModeEnum.Amt4)
            {
                m_provTaskList.Add(new SetEventLogTimeTask(SetEventLogTimeTask.EventLogTimeType.unspecified));
            }
            if (!m_params.AddUserOk)
            {
                m_provTaskList.Add(new AddUserTask(null));
            }

            // The admin password is stored only when there is no ExistingITDBlob. InitPages uses
            // the same test to decide whether APPage8 is shown.
            if (m_params.ExistingITDBlob == null)
            {
                m_provTaskList.Add(new StoreAdminpasswordTask(m_params.AdminPassword));
            }

            if (!m_params.AddWatchdogsOk)
            {
                m_provTaskList.Add(new AddWatchdogTask(null));
            }
            m_provTaskList.Add(new FinishTask(null));
        }

        protected override bool PreConditionCheck(AmtProvUtility.enumAPPhase phase)
        {
            if (!base.PreConditionCheck(phase))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Always true; this wrapper's task list begins with CheckReflectorTask(16992).
        /// </summary>
        public override bool NeedReflector()
        {
            return true;
        }

        /// <summary>
        /// APPage1 and APPage5 are always unhidden. Before the task is finished, APPage4 and
        /// APPage10 are added, and APPage8 only when there is no ExistingITDBlob.
        /// </summary>
        public override bool InitPages()
        {
            AMTProvisionWizard win = AMTProvisionWizard.GetMainWindow();
            win.APPage1.Hidden = false;
            if (m_params.ProvisionPhase != AmtProvUtility.enumAPPhase.APPhase_TaskFinished)
            {
                if (m_params.ExistingITDBlob == null)
                {
                    win.APPage4.Hidden = false;
                    win.APPage8.Hidden = false;
                }
                else
                {
                    win.APPage4.Hidden = false;
                }
                win.APPage10.Hidden = false;
            }
            //restore provisioned state
            win.APPage5.Hidden = false;
            return true; 
        }


        /// <summary>
        /// Same as the Amt3 version, except the provisioning mode comes from AmtInfo instead of
        /// being fixed to Amt3.
        /// </summary>
        public override void UpdateAmtCache()
        {
            HeciHelper helper = HeciHelper.GetHeciHelper();
            helper.IsAvailable = true;
            helper.AmtSku = AmtProvisionWrapper.AmtInfo.amtsku;
            helper.AmtState = true;
            helper.ProvisioningMode = AmtProvisionWrapper.AmtInfo.provMode.ProvisioningMode;
            helper.ProvisioningState = HeciMeInfo.ProvisioningStateEnum.Inactive_SPU_IF_ISV;

            string sVersion = string.Format("{0}.{1}", AmtProvisionWrapper.AmtInfo.AMTVersion.major, AmtProvisionWrapper.AmtInfo.AMTVersion.minor);
            helper.VersionInString = sVersion;
        }

        /// <summary>
        /// Acts only on success. It builds the backup blob from AdminPassword, marks the task
        /// finished and general, and refreshes the cache. The registry is cleared last; a failure
        /// leaves every field unchanged.
        /// </summary>
        public override void DoLastTask(bool provisionJobOk)
        {
            if (provisionJobOk)
            {
                m_params.BakcupAdminPasswordBlob = AmtProvUtility.GenerateAdminPasswordBlobEx(m_params.AdminPassword, m_params.Amt3PDSPassword);
                OpOk = true;
                m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.APPhase_TaskFinished;
                m_params.GeneralProvision = true;
                
                //Update AMT Cache
                UpdateAmtCache();
                CommonRoutine.ClearRegistry();
            }
        }

        public override void DoActivation()
        {
            // no need for 3rdProvision
        }
        /// <summary>
        /// Maps m_amtType to a power policy and falls back to OnInS0 for unknown. For example,
        /// major 6 on a platform other than Q57 or QM57 ends up with OnInS0.
        /// </summary>
        protected enumPowerOnStatus GetPowerPolicy()
        {
            enumPowerOnStatus powerPolicy = enumPowerOnStatus.OnInS0;
            if (m_amtType == AmtType.amt3)
            {
                powerPolicy = enumPowerOnStatus.OnInS0S3S4S5;
            }
            else if (m_amtType == AmtType.amt4)
            {
                powerPolicy = enumPowerOnStatus.MobileOnInS0_S3S4S5AC;
            }
            else if (m_amtType == AmtType.amt5)
            {
                powerPolicy = enumPowerOnStatus.OnInS0S3S4S5;
            }
            else if (m_amtType == AmtType.amtPiketon)
            {
                powerPolicy = enumPowerOnStatus.OnInS0MeWolInS3S4S5;
            }
            else if (m_amtType == AmtType.amtCalpella)
            {
                powerPolicy = enumPowerOnStatus.MobileOnInS0_MEWAKEINS3S4S5AC;
            }
            return powerPolicy;
        }
    }
}

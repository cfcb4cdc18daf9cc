/*
 * Runs and tracks the provisioning of the host's management firmware, keeping a saved phase in
 * settings and running an ordered list of tasks on a worker thread. Init builds one shared
 * instance through a factory and GetWrapper hands it out, while static properties cache firmware
 * info and read or write provisioning results in the registry. CheckAmtStatusOnStartup dispatches
 * on the saved phase to virtual per-phase handlers. StartOperation validates parameters, fills the
 * task list through InitProvisionTasks and starts ProvisionProc. ProvisionProc publishes the
 * current task and its counters under m_objLock, so other threads can read progress through
 * TotalTask, FinishedTask, CurrentTaskStatus and OperationFinished.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Management;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ManageabilityStack;
using static ManageabilityStack.HeciMeInfo;
using MelsaVex.Helper.Setting;
using static MelsaVex.Helper.Utility.AmtProvUtility;
using MelsaVex.Helper;
using MelsaVex.Helper.Logger;
using AMTProvisionTool.Properties;
using PlatformDetectionWrapper;
using MelsaVex.Helper.Utility;
using CommonDef = AMTProvisionTool.CommonDef;

namespace AMTProvisionTool
{
    /// <summary>
    /// Base wrapper whose virtual members return fixed defaults. Subclasses built by
    /// APWrapperFactory override them to supply pages, tasks, USB files and phase handling.
    /// </summary>
    public class AmtProvisionWrapper
    {
        /// <summary>
        /// Shared instance set by Init. GetWrapper returns null until Init has been called.
        /// </summary>
        private static AmtProvisionWrapper _AmtWrapper;
        /// <summary>
        /// Guards the error message, the current task and both task counters, which the
        /// provisioning thread writes while other threads read them.
        /// </summary>
        protected object m_objLock = new object();
        protected string m_strLastErrorMessage = string.Empty;
        /// <summary>
        /// Stays unknown when the parameterless constructor is used.
        /// </summary>
        protected AmtType m_amtType = AmtType.unknown;

        /// <summary>
        /// Firmware info loaded lazily by AmtInfo. Null means it has not been read yet, so
        /// assigning null forces a reload on the next read.
        /// </summary>
        private static APAmtInfo _amtInfo = null;
        public ProvisionParams m_params;

        protected AmtSystem m_computer;

        /// <summary>
        /// Filled by InitProvisionTasks and walked in order by ProvisionProc. ProvisionProc treats
        /// the last entry as the finishing task that must run even after a failure.
        /// </summary>
        protected ArrayList m_provTaskList;
        protected int m_totalTask;
        protected int m_finishedTask;
        protected AmtTask m_currentAmtTask;
        protected Thread m_provThread;

        /// <summary>
        /// Set to true by DoLastTask on success, or when startup finds the firmware already
        /// activated. GetEndInfo and SetEndState read it to pick success or failure results.
        /// </summary>
        protected bool m_opOk = false;

        /// <summary>
        /// Both StringBuilder buffers are marshalled as ANSI strings. The caller passes each
        /// buffer's capacity in the length argument that follows it.
        /// </summary>
        [DllImport("UsbFileDll.dll")]
        protected static extern int GenerateSetupbinEx(string cmdline,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder pid, int pidLen,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder pps, int ppsLen);

        #region Static Public Method

        static public bool AmtEnabled
        {
            // This reads through AmtInfo, which loads the firmware info on first use.
            get { return AmtInfo.bEnabled; }
        }

        static public AmtProvisionWrapper Init(APWrapperFactory.APWrapperType type)
        {
            // Replaces any earlier shared instance with the subclass the factory picks for this
            // type.
            _AmtWrapper = APWrapperFactory.Generate(type);
            return _AmtWrapper;
        }

        static public AmtProvisionWrapper GetWrapper()
        {
            return _AmtWrapper;
        }
        #endregion

        #region Constructor

        public AmtProvisionWrapper(AmtType type)
        {
            //Straight forward to initialize.

            m_params = new ProvisionParams();
            m_provTaskList = new ArrayList();
            m_amtType = type;
        }

        public AmtProvisionWrapper()
        {
            //Straight forward to initialize.
            m_params = new ProvisionParams();
            m_provTaskList = new ArrayList();
        }

        #endregion

        #region Public Method for Page

        public bool StopRegisterReflector()
        {
            return ReflectorSeekerWrapper.StopRegisterReflector();
        }

        /// <summary>
        /// Split this function into two to do additional operation
        /// </summary>
        public bool StartRegisterReflector()
        {
            // The ITD account must already be set; a null account throws at itd.Name. The call
            // returns true whatever the registration outcome, so CheckReflector is the way to
            // learn whether it worked.
            AmtAccountParam itd = m_params.ITDAccount;
            /// Initialized the reflector network settings
            ReflectorSeekerWrapper.StartRegisterReflector(m_params.LocalUuid,
                m_params.AmtWiredNicIp, m_params.AmtPort, itd.Name, itd.Password);

            return true;
        }

        public bool CheckReflector()
        {
            bool result = ReflectorSeekerWrapper.IsReflectorRegistered();
            return result;
        }

        /// <summary>
        /// Initialized all pages that will be used in provision process
        /// </summary>
        /// <returns>return false: initialized failed, else return true.</returns>
        public virtual bool InitPages()
        {
            // The base class has no pages. OnStartupProcessPhase_notStarted and
            // OnStartupProcessPhase_provisionOk call this without checking the result.
            return false;        
        }

        /// <summary>
        /// For wrapper, the properly is just used to pass the wrapper's own's error information
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                string ret = string.Empty;
                // The value is copied under the lock and returned after the lock is released, so
                // the provisioning thread can't change it mid-read.
                lock (m_objLock)
                {
                    ret = m_strLastErrorMessage;
                }
                return ret;
            }
            set
            {
                lock (m_objLock)
                {
                    m_strLastErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// if the operation ok?
        /// </summary>
        public bool OpOk
        {
            get { return m_opOk; }
            set { m_opOk = value; }
        }

        /// <summary>
        /// The AMT wrapper.
        /// </summary>
        public AmtSystem Amt
        {
            get { return m_computer; }
            set { m_computer = value; }
        }

        /// <summary>
        /// True when all AMT tasks are ocmpleted.
        /// </summary>
        public bool OperationFinished
        {
            get
            {
                // With no tasks loaded, for example before the first run or when a subclass adds
                // none, this reports not finished instead of a trivial 0 == 0 match. With 5 of 5
                // tasks counted it is true.
                if (TotalTask == 0)
                    return false;

                return TotalTask == FinishedTask;
            }
        }

        public enumTaskError TaskError
        {
            get
            {
                enumTaskError ret = enumTaskError.none;

                lock (m_objLock)
                {
                    // With no current task, either before a run or after a run that completed
                    // cleanly, this reports no error.
                    ret = (null == m_currentAmtTask) ? enumTaskError.none : m_currentAmtTask.Error;
                }

                return ret;
            }
        }

        public enumTaskStatus CurrentTaskStatus
        {
            get
            {
                enumTaskStatus ret = enumTaskStatus.ok;

                lock (m_objLock)
                {
                    // Reports ok when no task is current, which matches the state after
                    // ProvisionProc clears the current task on a clean run.
                    ret = (null == m_currentAmtTask) ? enumTaskStatus.ok : m_currentAmtTask.Status;
                }

                return ret;
            }
        }

        public string CurrentTaskName
        {
            get
            {
                string ret = string.Empty;

                lock (m_objLock)
                {
                    ret = (null == m_currentAmtTask) ?
                        string.Empty : m_currentAmtTask.ToString();
                }
                return ret;
            }
        }

        public AmtType AMTType
        {
            get
            {
                return m_amtType;
            }
        }

        #region Private Property

        private AmtTask CurrentAmtTask
        {
            get
            {
                AmtTask ret;

                lock (m_objLock)
                {
                    ret = m_currentAmtTask;
                }
                return ret;
            }
            set
            {
                lock (m_objLock)
                {
                    m_currentAmtTask = value;
                }
            }
        }

        /// <summary>
        /// Decides how many actions need to be performed to complete
        /// the operation: 1 per task.
        /// </summary>
        public int TotalTask
        {
            get
            {
                int ret = 0;

                lock (m_objLock)
                {
                    ret = m_totalTask;
                }
                return ret;
            }
            set
            {
                lock (m_objLock)
                {
                    m_totalTask = value;
                }
            }
        }

        /// <summary>
        /// Decidedf if operation is finished
        /// </summary>
        public int FinishedTask
        {
            get
            {
                int ret = 0;

                lock (m_objLock)
                {
                    ret = m_finishedTask;
                }
                return ret;
            }
            set
            {
                lock (m_objLock)
                {
                    m_finishedTask = value;
                }
            }
        }
        #endregion

        static public APAmtInfo AmtInfo
        {
            get
            {
                // The first read constructs MeInfoWrapper and keeps its Info. Later reads return
                // the cached object, even if the firmware state has changed since then.
                if (_amtInfo == null)
                {
                    MeInfoWrapper MeWrapper = new MeInfoWrapper();
                    _amtInfo = MeWrapper.Info;
                }

                return _amtInfo;
            }
            set
            {
                _amtInfo = value;
            }
        }

        static public enumProvisionedType ProvisionedType
        {
            get
            {
                // The value is read from the registry on every access. A missing value reads as
                // none.
                object provisioned_type = RegistryWrapper.GetValue(
                    CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueProvisionedType);

                if (null == provisioned_type)
                    return enumProvisionedType.none;

                enumProvisionedType ret = enumProvisionedType.none;

                try
                {
                    // An unboxing cast works only when the stored object is a boxed integer of the
                    // enum's underlying type. Any other stored type throws InvalidCastException,
                    // which the catch below turns into none.
                    ret = (enumProvisionedType)provisioned_type;

                    // Integers that are not among the listed kinds are treated as none, so an
                    // unexpected number never reaches callers.
                    if (ret != enumProvisionedType.amt3xProvision
                        && ret != enumProvisionedType.amt5xProvision
                        && ret != enumProvisionedType.amt4xProvision
                        && ret != enumProvisionedType.amtPiketonProvision
                        && ret != enumProvisionedType.amtCalpellaProvision
                        && ret != enumProvisionedType.IsvProvisioned
                        && ret != enumProvisionedType.none)
                    {
                        ret = enumProvisionedType.none;
                    }
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, string.Empty,
                        string.Empty, ex.Message);

                    ret = enumProvisionedType.none;
                }

                // Whenever the result is none, for a missing, unknown or unreadable value alike,
                // the registry value is deleted so the next read starts clean.
                if (ret == enumProvisionedType.none)
                    RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueProvisionedType);

                return ret;
            }
            set
            {
                // Stored as an integer, which is the form the getter's unboxing cast expects.
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings,
                    CommonDef.ValueProvisionedType, (int)value);
            }
        }

        static public bool PushConfigOk
        {
            get
            {
                string itd = RegistryWrapper.GetValue(CommonDef.RegCommon,
                    CommonDef.KeyAPSettings, CommonDef.ValuePushConfigOk) as string;

                // The setter stores bool.ToString(), which gives "True" or "False". Any non-empty
                // text other than "false" in any letter case reads as true; a missing or
                // non-string value reads as false.
                if (!string.IsNullOrEmpty(itd) && !itd.ToLower().Equals("false"))
                    return true;

                return false;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon,
                    CommonDef.KeyAPSettings, CommonDef.ValuePushConfigOk, value.ToString());
            }
        }

        /// <summary>
        /// Get startup info
        /// </summary>
        /// <param name="ok">whether the heci command is ok</param>
        /// <returns>return false: get info failed, else return true.</returns>
        public virtual string GetStartupInfo(bool ok)
        {
            if (!ok)
                return "Not Ok of Startup Info";

            return "Ok of Startup Info";
        }

        public virtual bool NeedCheckUsbIsEnabled()
        {
            return true;
        }

        public virtual string GetEndInfo(object args)
        {
            // args must be a boxed bool, or the cast throws InvalidCastException. True selects the
            // phase-1 messages and false the phase-2 messages.
            bool phase1 = (bool)args;

            string ret = string.Empty;

            if (phase1)
            {
                if (OpOk)
                {
                    ret = string.Format(Resources.strProvPhase1OkEnd,
                        CommonRoutine.CurrentUserName());
                }
                else
                {
                    string name = CommonDef.IntelAmtName;

                    // When the configured product name equals the extended default, the failure
                    // message uses the short default name instead.
                    if (name.Equals(Resources.strDefaultAmtNameEx))
                        name = Resources.strDefaultAmtName;

                    ret = string.Format(Resources.strProvPhase1FailEnd, name);
                }
            }
            else
            {
                if (OpOk)
                {
                    ret = string.Format(Resources.strProvPhase2OkEnd, CommonDef.IntelAmtName);
                }
                else
                {
                    string name = CommonDef.IntelAmtName;

                    if (name.Equals(Resources.strDefaultAmtNameEx))
                        name = Resources.strDefaultAmtName;

                    ret = string.Format(Resources.strProvPhase2FailEnd, name);
                }
            }

            return ret;
        }

        public virtual void SetEndState(enumPhaseEndType end)
        {
            if (end == enumPhaseEndType.phase1End)
            {
                // A phase-1 end saves phase1End on success or phase1Failed otherwise. A phase-2
                // end saves provisionOk or phase2Failed. Any other end type leaves the phase
                // unchanged.
                m_params.ProvisionPhase = OpOk ?
                    enumAPPhase.phase1End : enumAPPhase.phase1Failed;
            }
            else if (end == enumPhaseEndType.phase2End)
            {
                m_params.ProvisionPhase = OpOk ?
                    enumAPPhase.provisionOk : enumAPPhase.phase2Failed;
            }
        }

        public virtual bool NeedReflector()
        {
            // A reflector is needed only while the saved phase is inPhase2.
            return (m_params.ProvisionPhase == enumAPPhase.inPhase2);
        }

        /// <summary>
        /// Clean the collateral that puts in the USB other than the USB's own driver file.
        /// </summary>
        /// <returns>Return false if failed.</returns>
        public virtual bool ClearUsbCollateral()
        {
            string drive = m_params.UsbThumbDriveLetter;

            // An empty drive letter means nothing was written to a USB drive, so there is nothing
            // to remove and the method reports success.
            if (string.IsNullOrEmpty(drive))
                return true;

            bool bRet = true;

            try
            {
                // File.Delete does not throw when the file is absent, so a missing Setup.bin still
                // counts as cleared.
                File.Delete(drive + "\\Setup.bin");
                // The drive letter is cleared only after the delete succeeds, so a failed delete
                // keeps it for a later retry.
                m_params.UsbThumbDriveLetter = string.Empty;
            }
            catch (Exception e2)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ClearUsbCollateral",
                    "exception : {0}", e2.Message);

                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// Generate the USB collateral
        /// </summary>
        /// <returns>Return true if the USB collaterial has been successfuly generated</returns>
        public virtual bool GenerateUsbCollateral()
        {
            return false;
        }

        public virtual bool IsValid()
        {
            return true;
        }

        public virtual string QuitInfo
        {
            get
            {
                return Resources.strQuitSetup;
            }
        }
        /// <summary>
        /// Check the amt status and wether the provisioned type.
        /// </summary>
        /// <returns>if returns false, please quit the application.</returns>
        public virtual bool CheckAmtStatusOnStartup()
        {
            bool bRet = false;

            // Runs before the phase is read, so a subclass can adjust the saved phase before the
            // dispatch below.
            CheckPreviousTempStatus();

            enumAPPhase phase = m_params.ProvisionPhase;
            if (phase == enumAPPhase.notStarted)
            {
                bRet = OnStartupProcessPhase_notStarted();
            }
            else if (phase == enumAPPhase.inPhase1)
            {
                bRet = OnStartupProcessPhase_inPhase1();
            }
            else if (phase == enumAPPhase.phase1End)
            {
                bRet = OnStartupProcessPhase_phase1Ok();
            }
            else if (phase == enumAPPhase.inPhase2)
            {
                bRet = OnStartupProcessPhase_inPhase2();
            }
            else if (phase == enumAPPhase.provisionOk)
            {
                bRet = OnStartupProcessPhase_provisionOk();
            }
            else if (phase == enumAPPhase.phase2Failed)
            {
                bRet = OnStartupProcessPhase_phase2Failed();
            }
            else if (phase == enumAPPhase.phase1Failed)
            {
                bRet = OnStartupProcessPhase_phase1Failed();
            }
            else
            {
                // A saved phase that none of the branches match gives a general error, and the
                // caller is told to quit.
                LastErrorMessage = string.Format(Resources.strGeneralErrInfo,
                    Resources.strAmtProvisionProductName);

                bRet = false;
            }

            return bRet;
        }

        protected virtual bool OnStartupProcessPhase_notStarted()
        {
            bool bRet = true;

            InitPages();

            // The precondition check is passed inPhase1, so the phase-2 account handling in
            // PreConditionCheck does not run here.
            if (!PreConditionCheck(enumAPPhase.inPhase1))
            {
                m_params.ProvisionPhase = enumAPPhase.phase1Failed;
                return false;
            }

            APAmtInfo amtInfo = AmtInfo;
            //if amt is not legacy and not activted, then start provision....
            //make sure amt status is not changed to activted through second AMT tool
            ProvisioningStateEnum provState = ProvisioningStateEnum.Unprovisioned;
            bool legacyMode = false;
            if (amtInfo.bEnabled)
            {
                provState = amtInfo.provState;
                legacyMode = amtInfo.provMode.LegacyMode;
            }
            if (legacyMode)
            {
                // clear previous register info if any
                CommonRoutine.ClearRegistry();

                m_params.ProvisionPhase = enumAPPhase.phase1Failed;
                bRet = false;
                LastErrorMessage = string.Format(Resources.strAmtLegacyModeErr, CommonDef.IntelAmtName, UserManualWrapper.AmtLegacyModeSection);
            }
            else if (provState == ProvisioningStateEnum.Unprovisioned ||
                provState == ProvisioningStateEnum.InProvisioning)
            {
                // Phase 1 proceeds only from the unprovisioned or in-provisioning states.
                m_params.ProvisionPhase = enumAPPhase.inPhase1;

                if (string.IsNullOrEmpty(CmdlineWrapper.ItdPassword))
                {
                    //Reset the ITD verion...
                    if (null != m_params.ITDAccount)
                    {
                        // Assigning the account back to itself runs the ITDAccount setter again
                        // with the current value.
                        AmtAccountParam tmp = m_params.ITDAccount;
                        m_params.ITDAccount = tmp;
                    }
                }
                else
                {
                    // A password given on the command line takes precedence and builds a
                    // monitor-type account under the fixed ITD account name.
                    m_params.ITDAccount = new AmtAccountParam(enumAccountType.monitor,
                        CommonDef.ITDAccount, CmdlineWrapper.ItdPassword);
                }
            }
            else
            {
                // clear previous register info if any
                CommonRoutine.ClearRegistry();

                // Any other provisioning state, such as Activated, is not handled here. The
                // registry is cleared and the phase is marked as failed.
                m_params.ProvisionPhase = enumAPPhase.phase1Failed;
                bRet = false;
                LastErrorMessage = string.Format(Resources.strErrNotHandle,
                    Resources.strAmtProvisionProductName,UserManualWrapper.AmtUserGuideSection);
            }

            return bRet;
        }

        protected virtual bool OnStartupProcessPhase_inPhase1()
        {
            // An interrupted phase 1 is restarted from scratch by resetting the phase to
            // notStarted.
            m_params.ProvisionPhase = enumAPPhase.notStarted;
            return OnStartupProcessPhase_notStarted();
        }

        protected virtual bool OnStartupProcessPhase_phase1Ok()
        {
            // The base class has no phase-2 handling. inPhase2 and phase2Failed both route here,
            // so in the base class they end startup with false.
            return false;
        }

        protected virtual bool OnStartupProcessPhase_inPhase2()
        {
            m_params.ProvisionPhase = enumAPPhase.phase1End;
            return OnStartupProcessPhase_phase1Ok();
        }
 
        protected virtual bool OnStartupProcessPhase_phase1Failed()
        {
            m_params.ProvisionPhase = enumAPPhase.notStarted;
            return OnStartupProcessPhase_notStarted();
        }

        protected virtual bool OnStartupProcessPhase_phase2Failed()
        {
            m_params.ProvisionPhase = enumAPPhase.phase1End;
            return OnStartupProcessPhase_phase1Ok();
        }

        protected virtual bool OnStartupProcessPhase_provisionOk()
        {
            APAmtInfo amtInfo = AmtInfo;
            // Firmware that is still activated means provisioning already finished. The result is
            // marked ok and the pages are set up, but false is returned together with an
            // explanatory message.
            if (amtInfo.provState == ProvisioningStateEnum.Activated)
            {
                OpOk = true;
                InitPages();

                LastErrorMessage = string.Format(Resources.strProvisionOkErr,
                    CommonDef.IntelAmtName,
                    UserManualWrapper.UnprovisionAmtSection,
                    CommonDef.IntelAmtName);

                return false;
            }

            // clear previous register info if any
            CommonRoutine.ClearRegistry();

            m_params.ProvisionPhase = enumAPPhase.notStarted;
            return OnStartupProcessPhase_notStarted();
        }

        protected virtual void CheckPreviousTempStatus()
        {
        }

        /// <summary>
        /// Stops the provision thread.
        /// </summary>
        /// <returns>No meaning.</returns>
        public bool StopOperation()
        {
            if (null == m_provThread)
                return true;

            try
            {
                // Abort raises ThreadAbortException inside ProvisionProc, which clears the task
                // list. Join then waits for the thread to exit before the reference is dropped.
                m_provThread.Abort();
                m_provThread.Join();
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "APWrapper",
                    "error when abort the provision thread : {0}", e.Message);
            }

            m_provThread = null;
            return true;
        }

        /// <summary>
        /// Starts the provisioning process.
        /// </summary>
        public bool StartOperation()
        {
            bool success = true;

            // Parameter checks.
            if (!CheckOperationParams())
                return false;

            // The task list must be filled before the thread starts. The base class adds no tasks,
            // so ProvisionProc returns at once and OperationFinished stays false.
            InitProvisionTasks();

            // The method returns right after starting the thread. Progress has to be read
            // afterwards through the task properties.
            m_provThread = new Thread(new ThreadStart(this.ProvisionProc));
            m_provThread.Start();

            return success;
        }

        private void ProvisionProc()
        {
            // The counters are reset only when the thread begins, so a read made before this can
            // still see the previous run's counts.
            FinishedTask = 0;
            TotalTask = m_provTaskList.Count;

            bool bNeedExecute = false;
            CurrentAmtTask = null;

            if (0 == TotalTask)
                return;

            try
            {
                foreach (AmtTask task in m_provTaskList)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "APWrapper.ProvisionProc", "Begin to execute task [{0}]",
                        task.ToString());

                    CurrentAmtTask = task;

                    bNeedExecute = false;

                    // Tasks that have not started or have failed are run. A task already ok runs
                    // again only when it is mandatory. Any other status is skipped.
                    if (task.Status == enumTaskStatus.notStarted 
                        || task.Status == enumTaskStatus.failed)
                    //If the status is the last one, won't change to ok,
                    {
                        bNeedExecute = true;
                    }
                    else if (task.Status == enumTaskStatus.ok)
                    {
                        bNeedExecute = task.Mandotary ? true : false;
                    }
                    else
                    {
                        bNeedExecute = false;
                    }

                    if (!bNeedExecute)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "ProvisionProc",
                            "The task[{0}] is not going to be executed. [Status:{1}][Error:{2}][Mandotary:{3}]",
                            task.ToString(), task.Status.ToString() , task.Error.ToString() , task.Mandotary.ToString());

                        // Skipped tasks still count as finished, so the counters always reach the
                        // total on a clean pass.
                        FinishedTask++;
                        continue;
                    }


                    try
                    {
                        // PostExecute runs only when PreExecute succeeded, and it runs whether or
                        // not Execute succeeded. Exceptions are logged, and the task still counts
                        // as finished.
                        if (task.PreExecute())
                        {
                            if (!task.Execute())
                            {
                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "ProvisionProc",
                                    "{0}.Execute failed.", task.ToString());
                            }
                            task.PostExecute();
                        }
                        else
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "ProvisionProc",
                                "{0}.PreExecute failed.", task.ToString());
                        }
                    }
                    catch (Exception e)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "ProvisionProc",
                            "{0} Exception : {1}", task.ToString(), e.Message);
                    }

                    FinishedTask++;

                    // The first task that ends with an error stops the loop. For example, an error
                    // in task 2 of 5 leaves FinishedTask at 2, so the branch below runs.
                    if (task.Error != enumTaskError.none)
                        break;
                }

                // Force to the last AmtTask to finish. 
                // It has to be one action: AmtFinishTask, so in this tasklist
                // we do not need to sort out the task.
                if (FinishedTask != TotalTask)
                {
                    // The last entry is taken as the finishing task and run with no status check.
                    // CurrentAmtTask is left on the failed task, so TaskError keeps reporting its
                    // error. FinishedTask then jumps to the total, for example from 2 to 5.
                    AmtTask amtTask = m_provTaskList[TotalTask - 1] as AmtTask;

                    try
                    {
                        amtTask.PreExecute();
                        amtTask.Execute();
                        amtTask.PostExecute();
                    }
                    catch (Exception e)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "FinishTask",
                            "{0}.Exception : {1}", amtTask.ToString(), e.Message);
                    }

                    FinishedTask = TotalTask;
                }
                else
                {
                    // After a clean pass no task is current, so TaskError reads none and
                    // CurrentTaskStatus reads ok.
                    CurrentAmtTask = null;
                }
            }
            catch (ThreadAbortException)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,"ProvisionProc","Thread is aborted");

                // The runtime raises ThreadAbortException again at the end of this catch block,
                // but the finally block below still runs.
                m_provTaskList.Clear();
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ProvisionProc",
                    "Exception : {0}", e.Message);
            }
            finally
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,"ProvisionProc","Quit");
            }
        }

        protected virtual void InitProvisionTasks()
        {
        }


        /// <summary>
        /// Check that the operation params are valid
        /// </summary>
        public virtual bool CheckOperationParams()
        {
            bool bRet = true;

            // The only requirement here is that an ITD account exists.
            AmtAccountParam itd = m_params.ITDAccount;
            if (null == itd)
            {
                LastErrorMessage = Resources.strItdAccountErr;
                bRet = false;
            }

            return bRet;
        }

        protected virtual bool PreConditionCheck(enumAPPhase phase)
        {
            //The precondition is just in the Phase1, which is what we need to 
            //check.
            bool bRet = true;

            //Check the host NIC is set as DHCP mode or not
            if (!m_params.WiredNicDhcpEnabled)
            {
                LastErrorMessage = Resources.strErrStaticIp;
                return false;
            }

            //Check the AMT wired Ip valid or not.
            if (string.IsNullOrEmpty(m_params.AmtWiredNicIp))
            {
                LastErrorMessage = Resources.strAmtWiredNicDisconnected;
                return false;
            }

            if (phase == enumAPPhase.inPhase2)
            {
                //Need to ask for account.
                //if there is password in cmdline, we need to set ITD passwrod to 
                //AmtProvisionWrapper.CmdLine.ItdPassword.
                if (!string.IsNullOrEmpty(CmdlineWrapper.ItdPassword))
                {
                    // A command-line password is applied to the account in memory only.
                    m_params.SetITDAccountPasswordInMem(CmdlineWrapper.ItdPassword);
                }
                // if ITD account not found in registry, show UI to get it from USB
                else if (null == m_params.ITDAccount)
                {
                    // With no saved account, a modal logon dialog asks for it. If the dialog does
                    // not return a result, the check fails with the account error.
                    DialogLogOnEx dlgLogitdAcnt = new DialogLogOnEx(DialogLogOnEx.LogonType.itdAccount);
                    dlgLogitdAcnt.ShowDialog();

                    if (!dlgLogitdAcnt.Result)
                    {
                        LastErrorMessage = Resources.strItdAccountErr;
                        bRet = false;
                        return false;
                    }

                    // set password into memory, NEVER store password in disk
                    // for security reasons.
                    m_params.SetITDAccountPasswordInMem(dlgLogitdAcnt.Password);
                }
                else
                // CmdLine.ItdPassword is removed after the ME's password change.
                // So here, when there is no password in CmdLine (We have already 
                //verified the amount of the CmdLineParam ), user may start provision, quit, 
                //and start again. (not change amt status during the shut down). We need to remove
                //account for the next phase.
                {
                    // An account is already loaded and no command-line password was given. The
                    // stored ITD account value is deleted from the registry.
                    RegistryWrapper.DeleteValue(CommonDef.RegCommon,
                        CommonDef.KeyAPSettings, CommonDef.ValueITDAccount);
                }
            }

            return bRet;
        }

        /// <summary>
        /// Will update the AMT cache.
        /// </summary>
        public virtual void UpdateAmtCache()
        {
        }

        /// <summary>
        /// Will do the last task to finish all the operations.
        ///     For example: Will do the activation for the Robson AMT during the WinPET.
        /// </summary>
        /// <param name="provisionJobOk">If the last task is completed.</param>
        public virtual void DoLastTask(bool provisionJobOk)
        {
            // When false, nothing is recorded or activated.
            if (provisionJobOk)
            {
                OpOk = true;

                // Update the registry: if startup again we don't need to 
                // redo provision...
                m_params.ProvisionPhase = enumAPPhase.provisionOk;
                m_params.GeneralProvision = true;
                UpdateAmtCache();

                // Do this to refresh the registry!!!
                CommonRoutine.ClearRegistry();

                DoActivation();
            }
        }

        public virtual void DoActivation()
        {
            // The base class writes an activated flag of false to a new settings object.
            // Subclasses override this to perform the real activation.
            MelsaVex.Helper.Setting.ActivationSettings settings = new ActivationSettings();

            settings.IsAMTActivated = false;
        }

        #endregion

        #region Conditional Routine

        /// <summary>
        /// Set auto launch property.
        /// </summary>
        /// <param name="autoLaunch">True if setting is to launch provisioning
        /// when USB driver is inserted in key.</param>
        public void SetAutoLaunch(bool autoLaunch)
        {
            // Stores the setting in the shared CommonDef, not on this instance.
            CommonDef.AutoLaunchByITD = autoLaunch;
        }

        public bool IsAmtNicConnected()
        {
             // The NIC counts as connected whenever the cached AMT IP is non-empty.
             return !string.IsNullOrEmpty(CommonDef.AmtWiredNicSettings.AmtIp);
        }

        public bool IsReflectorConnected()
        {
            return ReflectorSeekerWrapper.IsReflectorRegistered();
        }

        /// <summary>
        /// Is mobileAMT
        /// </summary>
        public bool IsMobileAMT(AmtVersion version)
        {
            // Only major version 4 counts as mobile. For example, 4.x returns true and 5.x returns
            // false.
            return (version.major == 4);
        }
        #endregion
    }
}

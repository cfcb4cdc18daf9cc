/*
 * Base unit of provisioning work, run in the order PreExecute, Execute, PostExecute. PreExecute
 * resets status and error and checks that the provisioning wrapper exists and is valid and that
 * the AMT NIC and reflector are connected. Only then does it copy the wrapper's parameters into
 * m_params for the subclass. Execute returns false here, so subclasses supply the work and set
 * Error when it fails, and PostExecute turns Error into the final Status. Status, Error and
 * Mandotary share one lock so other threads can poll them while the task runs, and error text is
 * stored on the wrapper rather than on the task.
 */
using System;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Single task executed with the thread in TaskProcess 
    /// </summary>
    public class AmtTask
    {
        #region PrivateMembers
        protected enumTaskStatus m_status;
        protected enumTaskError m_err;
        /// <summary>
        /// Whether the task is the meanfull task which must be executed
        /// </summary>
        protected bool m_bMandotary;
        /// <summary>
        /// Global Wrapper which includes all other wrappers
        /// </summary>
        protected AmtProvisionWrapper m_wrapper;
        protected object m_args;
        /// <summary>
        /// Null until PreExecute passes every check, so subclasses should read it from Execute
        /// onward.
        /// </summary>
        protected ProvisionParams m_params;
        #endregion

        public enumTaskStatus Status
        {
            get
            {
                enumTaskStatus result;
                // Each accessor takes m_lock for a single read or write, so a read in one call
                // followed by a write in another is not atomic.
                lock (m_lock)
                {
                    result = m_status;
                }
                return result;
            }
            set
            {
                lock (m_lock)
                {
                    m_status = value;
                }
            }
        }
        public enumTaskError Error
        {
            get
            {
                enumTaskError r;
                lock (m_lock)
                {
                    r = m_err;
                }
                return r;
            }
            set
            {
                lock (m_lock)
                {
                    m_err = value;
                }
            }
        }
        public bool Mandotary
        {
            get
            {
                bool r;
                lock (m_lock)
                {
                    r = m_bMandotary;
                }
                return r;
            }
            set
            {
                lock (m_lock)
                {
                    m_bMandotary = value;
                }
            }
        }
        /// <summary>
        /// Not locked: the text lives on the wrapper, and with no wrapper a read gives an empty
        /// string and a write is dropped.
        /// </summary>
        public string LastErrorMessage
        {
            get
            {
                if (m_wrapper == null)
                {
                    return string.Empty;
                }
                return m_wrapper.LastErrorMessage;
            }
            set
            {
                if (m_wrapper != null)
                {
                    m_wrapper.LastErrorMessage = value;
                }
            }
        }

        /// <summary>
        /// A field initializer runs before the constructor body, so the property setters called in
        /// the constructor already have a lock object.
        /// </summary>
        protected object m_lock = new object();

        #region ConstructFunctions
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="args"></param>
        public AmtTask(object args)
        {
            // If GetWrapper yields null the task is still built, and PreExecute then reports
            // paramsErr.
            this.m_wrapper = AmtProvisionWrapper.GetWrapper();
            this.m_args = args;
            Error = enumTaskError.none;
            Status = enumTaskStatus.notStarted;
            Mandotary = false;
        }

        #endregion

        #region VirualFunctions
        /// <summary>
        /// Prepare the AmtTask, include simple verification
        /// </summary>
        /// <returns></returns>
        public virtual bool PreExecute()
        {
            // Resetting here lets the same task object run again after an earlier failure.
            Status = enumTaskStatus.notStarted;
            Error = enumTaskError.none;
            if (m_wrapper == null)
            {
                LastErrorMessage = string.Format(
                    Resources.strGeneralErrInfo, Resources.strAmtProvisionProductName);
                Error = enumTaskError.paramsErr;
                return false;
            }
            if (!m_wrapper.IsValid())
            {
                LastErrorMessage = string.Format(
                    Resources.strGeneralErrInfo, Resources.strAmtProvisionProductName);
                Error = enumTaskError.paramsErr;
                return false;
            }
            // CheckNetworkings sets Error and the message itself. The null check above matters
            // because CheckNetworkings calls the wrapper without checking it.
            if (!CheckNetworkings())
            {
                return false;
            }
            // Reached only when every check passed, so a failed PreExecute leaves m_params as it
            // was.
            m_params = m_wrapper.m_params;
            return true;
        }
        /// <summary>
        /// Execute the task
        /// </summary>
        /// <returns></returns>
        public virtual bool Execute()
        {
            return false;
        }
        /// <summary>
        /// Do postoutine works
        /// </summary>
        /// <returns></returns>
        public virtual bool PostExecute()
        {
            // Status becomes ok only when Error is still none, so any error set by PreExecute,
            // Execute or the connection checks yields failed.
            this.Status = (enumTaskError.none == this.Error) ?
                enumTaskStatus.ok : enumTaskStatus.failed;
            return true;
        }

        public virtual string ToString()
        {
            return "BaseAmtTask";
        }

        #endregion

        /// <summary>
        /// For tasks that work on the session ConnectAmtTask published: false, with the not-connected
        /// error set, when there is none.
        /// </summary>
        protected bool CheckAmtConnected()
        {
            // Unlike CheckNetworkings, a failure here also sets Status to failed directly.
            ManageabilityStack.AmtSystem amt = m_wrapper.Amt;
            if (amt != null && amt.State == ManageabilityStack.AmtSystemObjState.Connected)
                return true;
            LastErrorMessage = string.Format(Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
            Error = enumTaskError.amtNotConnectedErr;
            Status = enumTaskStatus.failed;
            return false;
        }

        /// <summary>
        /// Returns false with Error and the message set on the first failing check. The type tests
        /// compare exact runtime types, so a subclass of an exempt task is still checked.
        /// DelayTimeTask skips both checks, while CheckReflectorTask and FinishTask skip only the
        /// reflector check.
        /// </summary>
        protected bool CheckNetworkings()
        {
            // delaytime doesn't need the following conditions checking.
            if (GetType() != typeof(DelayTimeTask) &&
                m_wrapper.IsAmtNicConnected() == false)
            {
                LastErrorMessage = string.Format(
                    Resources.strAmtNicDisconnectedInProvision,
                    CommonDef.IntelAmtName);
                Error = enumTaskError.amtNicDisconnectedErr;
                return false;
            }
            if (GetType() != typeof(CheckReflectorTask) 
                && GetType() != typeof(FinishTask)
                && GetType() != typeof(DelayTimeTask)
                && m_wrapper.IsReflectorConnected() == false)
            {
                LastErrorMessage = Resources.strReflectorLostErr;
                Error = enumTaskError.reflectorLostErr;
                return false;
            }
            return true;
        }
    }
}

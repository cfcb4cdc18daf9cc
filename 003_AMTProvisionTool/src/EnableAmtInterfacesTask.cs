/*
 * Turns off IDE redirection and Serial over LAN on an AMT system that is already connected.
 * PreExecute takes the connection from m_wrapper.Amt and requires it to be active and to expose
 * SecurityAdmin. Execute reads the enabled-interfaces set, clears the two flags and writes the set
 * back, reporting enableAmtInterfacesErr if the read or the write fails. PostExecute drops the
 * local reference. Execute uses m_computer set by PreExecute, so the calls must run in that order.
 */
using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;
using AmtProvHelper;
namespace AMTProvisionTool
{
    public class EnableAmtInterfacesTask : AmtTask
    {
        AmtSystem m_computer = null;
        /// <summary>
        /// Holds the set read from the device; it is changed in place and sent back, so flags other
        /// than the two redirection ones keep their current values.
        /// </summary>
        ManageabilityStack.AmtSecurityAdmin.EnabledInterfaces m_EnabledInterfaces;

        public EnableAmtInterfacesTask(object args) : base(args) 
        {
            base.Mandotary = true;
        }

        public override bool PreExecute()
        {
            bool result = false;

            if (base.PreExecute())
            {
                m_computer = m_wrapper.Amt;
                // Any of three conditions means no usable connection: none published, a state
                // other than Active, or no SecurityAdmin.
                if ((m_computer == null) ||
                    (m_computer.State != AmtSystemObjState.Active) ||
                    (m_computer.SecurityAdmin == null))
                {
                    this.LastErrorMessage = String.Format(Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    this.Error = enumTaskError.amtNotConnectedErr;
                }
                else
                {
                    result = true;
                }
            }

            if (!result)
            {
                base.Status = enumTaskStatus.failed;
            }

            return result;
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;

            try
            {
                // A thrown exception and a null result are both handled below as a failed read.
                m_EnabledInterfaces = m_computer.SecurityAdmin.GetEnabledInterfaces();
            }
            catch (Exception exp)
            {
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                    MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                    "SecurityAdmin.GetEnabledInterfaces", 
                   "exception : {0}", exp.Message);

                m_EnabledInterfaces = null;
            }
            if (m_EnabledInterfaces == null)
            {
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                    MelsaVex.Helper.Logger.ISBNHULogLevel.Info,
                    "EnableAmtInterfaces", "Fail to get the current AMT interfaces");

                LastErrorMessage = String.Format(Resources.strGetSolIderErr, CommonDef.IntelAmtName);
                Error = enumTaskError.enableAmtInterfacesErr;

                return false;
            }

            // Starts as Success, so when neither flag is on no write is made and the task
            // succeeds.
            ManageabilityStack.AmtCallStatus err = 
                ManageabilityStack.AmtCallStatus.Success;

            //need to update SOL and IDER
            if (m_EnabledInterfaces.IdeRedirection ||
                m_EnabledInterfaces.SerialOverLAN)
            {
                // disable redirection services now
                m_EnabledInterfaces.IdeRedirection = false;
                m_EnabledInterfaces.SerialOverLAN = false;

                try
                {
                    err = m_computer.SecurityAdmin.SetEnabledInterfaces(m_EnabledInterfaces);
                }
                catch (Exception exp)
                {
                    MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                        MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                        "SecurityAdmin.SetEnabledInterfaces", "exception : {0}", exp.Message);

                    err = ManageabilityStack.AmtCallStatus.Failed; //the error code will be 1
                }
                // A returned failure status and a thrown exception are reported the same way.
                if (err != AmtCallStatus.Success)
                {
                    MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                        MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                        "EnableAmtInterfaces", "err : {0}", err.ToString());

                    this.LastErrorMessage = String.Format(Resources.strSetSolIderErr, CommonDef.IntelAmtName);
                    this.Error = enumTaskError.enableAmtInterfacesErr;
                }
            }

            return (err == AmtCallStatus.Success);
        }

        public override bool PostExecute()
        {
            // Only this task's reference is dropped; the connection itself stays in m_wrapper.Amt
            // for later tasks.
            m_computer = null;
            base.PostExecute();
            return true;
        }

        public override String ToString()
        {
            return Resources.strSolIderTaskName;
        }

    }
}

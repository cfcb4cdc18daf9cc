/*
 * Opens a new AMT connection for later tasks and places it in m_wrapper.Amt. It connects either
 * locally with the remediation account or remotely through a reflector as the fixed "admin" user.
 * PreExecute checks that the chosen mode has what it needs (a remediation account, or an admin
 * password plus a reflector) and caches the reflector. Execute drops any existing connection,
 * connects into m_computer and records a mode-specific error on failure. PostExecute copies
 * m_computer into m_wrapper.Amt only when Error is still none, and Execute relies on the reflector
 * cached by PreExecute, so the three must run in that order.
 */
using System;
using AMTProvisionTool.Properties;
using AmtProvHelper;
namespace AMTProvisionTool
{
    public class ConnectAmtTask : AmtTask
    {
        /// <summary>
        /// Selects the connection mode; the constructor receives it boxed in args, and unknown
        /// makes PreExecute fail with paramsErr.
        /// </summary>
        public enum enumConnectAmtType
        {
            unknown = 0,
            connectWithAdminViaReflector,
            connectWithRemediationLocally,
        }

        enumConnectAmtType m_connectType = ConnectAmtTask.enumConnectAmtType.unknown;
        ManageabilityStack.AmtSystem m_computer = null;
        /// <summary>
        /// Filled from m_params.Reflector by PreExecute in reflector mode only, and read only by
        /// ConnectAmtViaReflector.
        /// </summary>
        ReflectorParam m_reflector = null;

        public ConnectAmtTask(object args) : base(args) 
        {
            base.Mandotary = true;
            // Unboxing: args must hold an enumConnectAmtType value or its underlying int,
            // otherwise this throws; null also throws here.
            m_connectType = (ConnectAmtTask.enumConnectAmtType)args;
        }

        public override bool PreExecute()
        {
            bool check = false;

            if (base.PreExecute())
            {
                if (m_connectType == enumConnectAmtType.unknown)
                {
                    base.LastErrorMessage = String.Format(Resources.strGeneralErrInfo, Resources.strAmtProvisionProductName);
                    base.Error = enumTaskError.paramsErr;
                }
                else
                {
                    // Reflector mode needs both an admin password and a reflector; the password is
                    // checked first, so with both missing only adminAccountErr is reported.
                    if (m_connectType == enumConnectAmtType.connectWithAdminViaReflector)
                    {
                        if (m_params.AdminPassword == null)
                        {
                            LastErrorMessage = Resources.strAdminAccountErr;
                            Error = enumTaskError.adminAccountErr;
                        }
                        else
                        {
                            m_reflector = m_params.Reflector;
                            if (m_reflector == null)
                            {
                                LastErrorMessage = Resources.strReflectorNullErr;
                                Error = enumTaskError.reflectorErr;
                            }
                            else
                            {
                                check = true;
                            }
                        }
                    }
                    else if (m_connectType == enumConnectAmtType.connectWithRemediationLocally &&
                        m_params.RemediationAccount == null)
                    {
                        this.LastErrorMessage = String.Format(Resources.strRemediationAccountErr, CommonDef.IntelAmtName);
                        this.Error = enumTaskError.remediationAccountErr;
                    }
                    else
                    {
                        // Reached for remediation mode with an account present; both modes leave
                        // Error unchanged when their checks pass.
                        check = true;
                    }
                }
            }

            // Every failed check marks the task failed, including a failure reported by
            // base.PreExecute.
            if (!check)
            {
                base.Status = enumTaskStatus.failed;
            }

            return check;
        }

        private bool ConnectAmtLocally(AmtAccountParam account)
        {
            // Local connection: the first argument true and an empty host, with the remediation
            // account's credentials; a null result counts as failure.
            m_computer = AmtGeneralHelper.ConnectToAmt(true, string.Empty,
                16992,
                account.Name, account.Password);

            return (m_computer != null);
        }

        protected bool ConnectAmtViaReflector(AmtAccountParam account)
        {
            m_computer = AmtGeneralHelper.ConnectToAmt(false,
                m_reflector.Url, m_reflector.Port,
                account.Name, account.Password);

            return (m_computer != null);
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            
            //delete the current connection first
            try
            {
                // The old connection is dropped even if the new connect later fails, and a failing
                // disconnect is only logged so the new attempt still runs.
                AmtGeneralHelper.DisconnectAmt(m_wrapper.Amt);
            }
            catch (Exception exp)
            {
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                    MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                    "ConnectAMT", "exception : {0}", exp.Message);
            }
            // Cleared so no stale connection remains in the wrapper until PostExecute copies the
            // new one in.
            m_wrapper.Amt = null;

            bool retVal = false;
            try
            {
                if (m_connectType == enumConnectAmtType.connectWithRemediationLocally)
                {
                    retVal = ConnectAmtLocally(m_params.RemediationAccount);

                    if (!retVal)
                    {
                        base.Error = enumTaskError.connectAmtWithRemediationErr;
                    }
                }
                else if (m_connectType == enumConnectAmtType.connectWithAdminViaReflector)
                {
                    // The account name is fixed to "admin"; only the password comes from m_params.
                    retVal = ConnectAmtViaReflector(new AmtAccountParam(enumAccountType.admin,
                                                "admin", m_params.AdminPassword));

                    if (!retVal)
                    {
                        base.Error = enumTaskError.connectAmtWithAdminErr;
                    }
                }
                else
                {
                    //should not happen.

                    base.Error = enumTaskError.paramsErr;
                }
            }
            catch (Exception exp)
            {
                // An exception from either connect path is logged and turned into a false result,
                // the same as a null connection.
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(
                    MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                    "ConnectAMT", "exception : {0}", exp.Message);

                retVal = false;
            }

            if (!retVal)
            {
                // One message covers every failure; the Error value set above tells the cases
                // apart.
                LastErrorMessage = String.Format(Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
            }

            return retVal;
        }

        public override bool PostExecute()
        {
            // Only with no recorded error is the connection handed to m_wrapper, where
            // EnableAmtInterfacesTask's PreExecute reads it.
            if (Error == enumTaskError.none)
            {
                m_wrapper.Amt = m_computer;
            }

            base.PostExecute();
            return true;
        }

        public override String ToString()
        {
            return String.Format(Resources.strConnectAmtTaskName, CommonDef.IntelAmtName);
        }

    }
}

/*
 * Turns the AMT ping response on or off through Network.SetPingResponse, after PreExecute confirms
 * a connected AMT.
 */
using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Turns the AMT answer to ping on or off (the argument is a boxed bool).
    /// </summary>
    public class SetPingResponseTask : AmtTask
    {
        bool m_enabled;

        public SetPingResponseTask(object args) : base(args)
        {
            base.Mandotary = true;
            // Unboxing throws when args is null or not a bool, so the task cannot be built without
            // a value.
            m_enabled = (bool)args;
        }

        public override bool PreExecute()
        {
            return base.PreExecute() && CheckAmtConnected();
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            // Any status other than Success fails the task with setPingResponseErr.
            if (m_wrapper.Amt.Network.SetPingResponse(m_enabled) != AmtCallStatus.Success)
            {
                LastErrorMessage = Resources.strSetPingResponseErr;
                Error = enumTaskError.setPingResponseErr;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Resources.strSetPingResponseTaskName;
        }
    }
}

/*
 * Makes the power package that m_params maps to the given enumPowerOnStatus the active AMT power
 * policy, once PreExecute finds AMT connected.
 */
using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Makes the power package of the given enumPowerOnStatus the active AMT power policy.
    /// </summary>
    public class SetPowerOnStatusTask : AmtTask
    {
        enumPowerOnStatus m_status;

        public SetPowerOnStatusTask(object args) : base(args)
        {
            base.Mandotary = true;
            m_status = (enumPowerOnStatus)args;
        }

        public override bool PreExecute()
        {
            return base.PreExecute() && CheckAmtConnected();
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            // The GUID string comes from the same GetPowerOnStatusGuidString that
            // Check3rdProvisionedParamsTask compares against. A string that is not a GUID throws
            // FormatException here, outside any catch in this method.
            Guid package = new Guid(m_params.GetPowerOnStatusGuidString(m_status));
            // Any status other than Success fails the task with setPowerOnStatusErr.
            if (m_wrapper.Amt.Remote.SetActivePowerPackage(package) != AmtCallStatus.Success)
            {
                LastErrorMessage = Resources.strSetPowerPacksErr;
                Error = enumTaskError.setPowerOnStatusErr;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Resources.strSetPowerOnTaskName;
        }
    }
}

using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Gives the AMT admin account the password in the argument (the new MEBx password) and keeps
    /// it as the admin password of the run.
    /// </summary>
    public class SetAdminpasswordTask : AmtTask
    {
        string m_password;

        public SetAdminpasswordTask(object args) : base(args)
        {
            base.Mandotary = true;
            m_password = args as string;
        }

        public override bool PreExecute()
        {
            return base.PreExecute() && CheckAmtConnected();
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            if (string.IsNullOrEmpty(m_password) ||
                m_wrapper.Amt.SecurityAdmin.SetAdminAclEntry(CommonDef.AmtAdminAccount, m_password) != AmtCallStatus.Success)
            {
                LastErrorMessage = Resources.strSetAdminpasswordErr;
                Error = enumTaskError.setAdminPasswordErr;
                return false;
            }
            m_params.AdminPassword = m_password;
            return true;
        }

        public override string ToString()
        {
            return Resources.strSetAdminpasswordTaskName;
        }
    }
}

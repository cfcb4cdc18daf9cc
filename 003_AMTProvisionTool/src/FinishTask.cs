using System;
using AmtProvHelper;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// The last task of every list (ProvisionProc runs it even after a failure): closes the AMT
    /// session and lets the wrapper finish the job, as a success only when no task failed.
    /// </summary>
    public class FinishTask : AmtTask
    {
        public FinishTask(object args) : base(args)
        {
            base.Mandotary = true;
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            // After a failure the wrapper's current task is still the failed one.
            bool ok = (m_wrapper.TaskError == enumTaskError.none);
            try
            {
                AmtGeneralHelper.DisconnectAmt(m_wrapper.Amt);
            }
            catch (Exception exp)
            {
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                    "FinishTask", "exception : {0}", exp.Message);
            }
            m_wrapper.Amt = null;
            m_wrapper.DoLastTask(ok);
            return true;
        }

        public override string ToString()
        {
            return Resources.strFinishTaskName;
        }
    }
}

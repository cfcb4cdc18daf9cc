/*
 * Pauses the task sequence for m_params.DelayedSeconds seconds; PreExecute reads the value and
 * Execute blocks the calling thread for that long.
 */
using System;
namespace AMTProvisionTool
{
    public class DelayTimeTask : AmtTask
    {
        int m_delayedSeconds = 0;

        public DelayTimeTask(object args) : base(args) 
        {
            base.Mandotary = true;
        }

        public override bool PreExecute()
        {
            bool check = false;

            if (base.PreExecute())
            {
                m_delayedSeconds = m_params.DelayedSeconds;
                check = true;
            }

            if (!check)
            {
                base.Status = enumTaskStatus.failed;
            }

            return check;
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;

            if (m_delayedSeconds > 0)
            {
                // Seconds become milliseconds, e.g. 5 becomes 5000; zero or negative values skip
                // the sleep and the task still succeeds at once.
                System.Threading.Thread.Sleep(m_delayedSeconds * 1000);
            }

            return true;
        }

        public override bool PostExecute()
        {
            base.PostExecute();
            return true;
        }

        public override String ToString()
        {
            return "Delay Time task";
        }
    }
}

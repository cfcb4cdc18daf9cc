/*
 * Sets the AMT clock that stamps the event log. The argument picks UTC or this computer's local
 * time, and PreExecute requires a connected AMT.
 */
using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// Sets the AMT clock that stamps the event log: to UTC, or to the local time of this computer.
    /// </summary>
    public class SetEventLogTimeTask : AmtTask
    {
        /// <summary>
        /// utc takes DateTime.UtcNow; unspecified takes DateTime.Now.
        /// </summary>
        public enum EventLogTimeType
        {
            utc,
            unspecified
        }

        EventLogTimeType m_type;

        public SetEventLogTimeTask(object args) : base(args)
        {
            base.Mandotary = true;
            // The argument must be a boxed EventLogTimeType; any other type throws here.
            m_type = (EventLogTimeType)args;
        }

        public override bool PreExecute()
        {
            return base.PreExecute() && CheckAmtConnected();
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            // The time is read once, just before the call, so it carries no delay from earlier
            // tasks.
            DateTime now = (m_type == EventLogTimeType.utc) ? DateTime.UtcNow : DateTime.Now;
            if (m_wrapper.Amt.Events.SetClock(now) != AmtCallStatus.Success)
            {
                LastErrorMessage = Resources.strSetEventLogTimeErr;
                Error = enumTaskError.setEventLogTimeErr;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Resources.strSetEventLogTimeTaskName;
        }
    }
}

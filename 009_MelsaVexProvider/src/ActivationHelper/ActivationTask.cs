using System;

namespace MelsaVex.Provider.ActivationHelper
{
    /// <summary>
    /// One usage of one system to be reported to the activation server.
    /// </summary>
    public abstract class ActivationTask
    {
        public readonly string SystemUUID;
        public readonly REGTYPE Type;
        public object Argument;
        /// <summary>
        /// An inactive task stays in the list but is not reported.
        /// </summary>
        public bool IsActive = true;

        protected ActivationTask(string systemUUID, REGTYPE type, object argument)
        {
            SystemUUID = systemUUID;
            Type = type;
            Argument = argument;
        }

        /// <summary>
        /// Whether the task is to be reported at the given time.
        /// </summary>
        public abstract bool IsDue(DateTime now);

        /// <summary>
        /// Called when the server accepted the task; returns true when the task is done for good.
        /// </summary>
        public abstract bool Activated(DateTime now);
    }

    /// <summary>
    /// Reported once: the task leaves the list when the server accepts it.
    /// </summary>
    public class NormalActivationTask : ActivationTask
    {
        public NormalActivationTask(string systemUUID, REGTYPE type, object argument)
            : base(systemUUID, type, argument)
        {
        }

        public override bool IsDue(DateTime now)
        {
            return true;
        }

        public override bool Activated(DateTime now)
        {
            return true;
        }
    }

    /// <summary>
    /// Reported once a day: an accepted task waits for the next day.
    /// </summary>
    public class DailyActivationTask : ActivationTask
    {
        private DateTime lastActivated = DateTime.MinValue;

        public DailyActivationTask(string systemUUID, REGTYPE type, object argument)
            : base(systemUUID, type, argument)
        {
        }

        public override bool IsDue(DateTime now)
        {
            return lastActivated.Date < now.Date;
        }

        public override bool Activated(DateTime now)
        {
            lastActivated = now;
            return false;
        }
    }
}

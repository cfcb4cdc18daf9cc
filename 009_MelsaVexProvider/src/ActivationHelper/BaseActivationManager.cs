using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using MelsaVex.Helper.Logger;
using ActivationServer;

namespace MelsaVex.Provider.ActivationHelper
{
    /// <summary>
    /// Keeps the activation tasks of one program and reports the due ones to the activation server,
    /// on request and once an hour. A refused task stays in the list and is tried again.
    /// </summary>
    public abstract class BaseActivationManager
    {
        private static readonly TimeSpan Interval = TimeSpan.FromHours(1);
        private readonly string name;
        private readonly Hashtable managers;
        private readonly ArrayList tasks = new ArrayList();
        private readonly ActivationClient server = new ActivationClient();
        private Timer timer;

        protected BaseActivationManager(string name, Hashtable managers)
        {
            this.name = name;
            this.managers = managers;
            timer = new Timer(delegate { ActivationNow(); }, null, Interval, Interval);
        }

        /// <summary>
        /// The manager of this name in the program's table, created on the first request.
        /// </summary>
        protected static BaseActivationManager GetActivationManager(Hashtable managers, string name, Converter<string, BaseActivationManager> create)
        {
            lock (managers)
            {
                if (!managers.ContainsKey(name))
                {
                    managers.Add(name, create(name));
                }
                return (BaseActivationManager)managers[name];
            }
        }

        /// <summary>
        /// A task of the same system and usage replaces the one registered before.
        /// </summary>
        public void RegisterTask(ActivationTask task)
        {
            lock (tasks)
            {
                ActivationTask old = FindTask(task.SystemUUID, task.Type);
                if (old != null)
                {
                    tasks.Remove(old);
                }
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Marks the task of this system and usage active or inactive, registering it when missing.
        /// </summary>
        public void ActiveDeactiveTask(string systemUUID, REGTYPE type, bool active)
        {
            lock (tasks)
            {
                ActivationTask task = FindTask(systemUUID, type);
                if (task == null)
                {
                    task = new NormalActivationTask(systemUUID, type, null);
                    tasks.Add(task);
                }
                task.IsActive = active;
            }
        }

        /// <summary>
        /// Reports every active, due task; accepted one-time tasks leave the list.
        /// </summary>
        public void ActivationNow()
        {
            DateTime now = DateTime.Now;
            lock (tasks)
            {
                foreach (ActivationTask task in (ArrayList)tasks.Clone())
                {
                    if (!task.IsActive || !task.IsDue(now))
                    {
                        continue;
                    }
                    string argument = task.Argument == null ? string.Empty : Convert.ToString(task.Argument, CultureInfo.InvariantCulture);
                    if (server.Activate(task.SystemUUID, task.Type.ToString(), argument))
                    {
                        if (task.Activated(now))
                        {
                            tasks.Remove(task);
                        }
                    }
                    else
                    {
                        Log("Activation of {0} refused", task.Type);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and forgets the manager and its tasks, so the next request creates a new one.
        /// </summary>
        public void DeleteActivationManager()
        {
            lock (tasks)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
                tasks.Clear();
            }
            lock (managers)
            {
                managers.Remove(name);
            }
        }

        private ActivationTask FindTask(string systemUUID, REGTYPE type)
        {
            foreach (ActivationTask task in tasks)
            {
                if (task.Type == type && string.Compare(task.SystemUUID, systemUUID, true) == 0)
                {
                    return task;
                }
            }
            return null;
        }

        private void Log(string format, params object[] param)
        {
            ISBNHULogger logger = ISBNHULogger.GetLogger();
            if (logger != null)
            {
                logger.Log(ISBNHULogLevel.INFORM, GetType().Name + ":" + name, format, param);
            }
        }
    }
}

using System.Collections;

namespace MelsaVex.Provider.ActivationHelper
{
    /// <summary>
    /// The activation manager of the service and its providers, one per name.
    /// </summary>
    public class SlaveActivationManager : BaseActivationManager
    {
        private static readonly Hashtable managers = new Hashtable();

        private SlaveActivationManager(string name)
            : base(name)
        {
        }

        public static BaseActivationManager GetActivationManager(string name)
        {
            lock (managers)
            {
                if (!managers.ContainsKey(name))
                {
                    managers.Add(name, new SlaveActivationManager(name));
                }
                return (BaseActivationManager)managers[name];
            }
        }

        protected override void Forget()
        {
            lock (managers)
            {
                managers.Remove(Name);
            }
        }
    }
}

using System.Collections;

namespace MelsaVex.Provider.ActivationHelper
{
    /// <summary>
    /// The activation manager of the tray program, one per name.
    /// </summary>
    public class MasterActivationManager : BaseActivationManager
    {
        private static readonly Hashtable managers = new Hashtable();

        private MasterActivationManager(string name)
            : base(name)
        {
        }

        public static BaseActivationManager GetActivationManager(string name)
        {
            lock (managers)
            {
                if (!managers.ContainsKey(name))
                {
                    managers.Add(name, new MasterActivationManager(name));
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

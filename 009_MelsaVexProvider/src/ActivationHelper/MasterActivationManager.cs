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
            : base(name, managers)
        {
        }

        public static BaseActivationManager GetActivationManager(string name)
        {
            return GetActivationManager(managers, name, delegate(string n) { return new MasterActivationManager(n); });
        }
    }
}

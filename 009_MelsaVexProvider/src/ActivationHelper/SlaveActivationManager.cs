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
            : base(name, managers)
        {
        }

        public static BaseActivationManager GetActivationManager(string name)
        {
            return GetActivationManager(managers, name, delegate(string n) { return new SlaveActivationManager(n); });
        }
    }
}

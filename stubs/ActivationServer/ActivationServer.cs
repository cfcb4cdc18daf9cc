// Stand-in for the remote activation server that the activation helper of the provider framework
// reports a machine's usages to. The real server cannot be reached from here; this one refuses
// every request, so no usage is ever activated through it.
namespace ActivationServer
{
    public class ActivationClient
    {
        /// <summary>
        /// Asks the server to activate one usage of a system; always refused.
        /// </summary>
        public bool Activate(string systemUuid, string usage, string argument)
        {
            return false;
        }
    }
}

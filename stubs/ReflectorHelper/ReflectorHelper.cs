// Stand-in for the client of the relay (reflector) service that runs on a peer vPro machine: it registers the
// local AMT (uuid, target address and port) on a relay, which forwards a port of its own to it. The relays'
// registrations are held in memory.
using System.Collections.Generic;

namespace ISBNetworkHealthUtilityClient.Client
{
    public class ReflectorHelper
    {
        private class Registration
        {
            public string TargetIp;
            public string TargetPort;
            public int Port;
        }

        private static readonly ReflectorHelper _helper = new ReflectorHelper();
        private readonly Dictionary<string, Registration> _registrations = new Dictionary<string, Registration>();
        private int _nextPort = 17001;

        public static ReflectorHelper GetHelper()
        {
            return _helper;
        }

        /// <summary>
        /// Registers the target on the relay and returns 0 with the relay's forwarded port in outPort; -1 for a
        /// missing relay or target, -3 when the relay refuses the account. A target registered again keeps its port.
        /// </summary>
        public int RegisterReflector(string relayIp, string user, string password, string localUuid, string reserved,
            string targetIp, string targetPort, ref string outPort)
        {
            if (string.IsNullOrEmpty(relayIp) || string.IsNullOrEmpty(targetIp) || string.IsNullOrEmpty(targetPort))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password))
            {
                return -3;
            }
            lock (_registrations)
            {
                Registration r;
                if (!_registrations.TryGetValue(relayIp + "/" + localUuid, out r))
                {
                    r = new Registration { Port = _nextPort++ };
                    _registrations[relayIp + "/" + localUuid] = r;
                }
                r.TargetIp = targetIp;
                r.TargetPort = targetPort;
                outPort = r.Port.ToString();
            }
            return 0;
        }

        /// <summary>The same registration, on a relay outside the target's subnet.</summary>
        public int RegisterReflectorWithChecker(string relayIp, string user, string password, string localUuid, string reserved,
            string targetIp, string targetPort, ref string outPort)
        {
            return RegisterReflector(relayIp, user, password, localUuid, reserved, targetIp, targetPort, ref outPort);
        }

        /// <summary>Removes the registration of the uuid on the relay; -1 when there is none.</summary>
        public int UnRegisterReflector(string relayIp, string user, string password, string localUuid, string port)
        {
            lock (_registrations)
            {
                Registration r;
                if (!_registrations.TryGetValue(relayIp + "/" + localUuid, out r))
                {
                    return -1;
                }
                _registrations.Remove(relayIp + "/" + localUuid);
                return 0;
            }
        }
    }
}

// Stand-in for the AMT SDK's AmtSystem: a WS-Man/SOAP session to the AMT firmware (locally through LMS, or
// remotely through a relay), with its call status and state enums. It logs on to the simulated AmtDevice.
using System;
using ManageabilityStack.AmtSecurityAdmin;

namespace ManageabilityStack
{
    /// <summary>
    /// Session state. The spellings of one state share one value: not connected (Invalid, Disconnected,
    /// Disposed) and connected (Connected, Attached, Active, Ready, ready, AMT_SYSTEM_STATE_CONNECTED).
    /// </summary>
    public enum AmtSystemObjState
    {
        Invalid = 0,
        Disconnected = 0,
        Disposed = 0,
        Connecting = 1,
        Connected = 2,
        Attached = 2,
        Active = 2,
        Ready = 2,
        ready = 2,
        AMT_SYSTEM_STATE_CONNECTED = 2
    }

    /// <summary>Result of a firmware call; the spellings of success share one value, as do those of a failure.</summary>
    public enum AmtCallStatus
    {
        Success = 0,
        OK = 0,
        ok = 0,
        AMT_SUCCESS = 0,
        Failed = 1,
        genericFailure = 1,
        AMT_ERROR = 1,
        InternalError = 1,
        AMT_INVALID_REQUEST = 2,
        RemoteAccessError = 3,
        DuplicateKeyEntry = 4,
        NotPermitted = 5
    }

    public delegate void AmtSystemStateChangedHandler(AmtSystem system);

    public class AmtSystem : IDisposable
    {
        private string _user;
        private string _password;
        private string _loggedOnUser;
        private AmtSystemObjState _state = AmtSystemObjState.Disconnected;

        public event AmtSystemStateChangedHandler OnStateChanged;

        public AmtSystem(string host, int port, string user, string password, bool useTls, bool useKerberos)
        {
            _user = user;
            _password = password;
            UseTls = useTls;
            SecurityAdmin = new SecurityAdminService(this);
            Watchdog = new AmtWatchdogRemote(this);
            WatchdogLocal = new AmtWatchdogLocal(this);
            Storage = new AmtStorage(this);
            Network = new AmtNetwork(this);
            Assets = new AmtHardwareAssets(this);
            Events = new AmtEventLog(this);
            Remote = new AmtRemoteControl(this);
            Info = new AmtGeneralInfo(this);
        }

        public bool UseTls { get; set; }
        public bool LocalConnection { get; set; }
        public bool WsManSupport { get; set; }
        public bool AutoFetchCache { get; set; }

        public AmtSystemObjState State
        {
            get { return _state; }
        }

        public string HostName
        {
            get { return Device.HostName; }
        }

        public SecurityAdminService SecurityAdmin { get; private set; }
        public AmtWatchdogRemote Watchdog { get; private set; }
        public AmtWatchdogLocal WatchdogLocal { get; private set; }
        public AmtStorage Storage { get; private set; }
        public AmtNetwork Network { get; private set; }
        public AmtHardwareAssets Assets { get; private set; }
        public AmtEventLog Events { get; private set; }
        public AmtRemoteControl Remote { get; private set; }
        public AmtGeneralInfo Info { get; private set; }

        /// <summary>
        /// Logs on to the device: it must be present and enabled and past pre-provisioning, a local session
        /// needs the LMS/MEI driver, and the name and password must be the admin's or an ACL user's.
        /// </summary>
        public void Connect()
        {
            SetState(AmtSystemObjState.Connecting);
            AmtDevice d = AmtDevice.Current;
            _loggedOnUser = null;
            if (d.Present && d.Enabled && (!LocalConnection || d.DriverInstalled) &&
                d.ProvisioningState != HeciMeInfo.ProvisioningStateEnum.PreProvisioning)
            {
                _loggedOnUser = d.LogOn(_user, _password);
            }
            SetState(_loggedOnUser != null ? AmtSystemObjState.Connected : AmtSystemObjState.Invalid);
        }

        public void Disconnect()
        {
            WatchdogLocal.Stop();
            _loggedOnUser = null;
            SetState(AmtSystemObjState.Disconnected);
        }

        public void Dispose()
        {
            WatchdogLocal.Stop();
            _loggedOnUser = null;
            SetState(AmtSystemObjState.Disposed);
        }

        /// <summary>The device behind a connected session; calls on a session that is not connected throw.</summary>
        internal AmtDevice Device
        {
            get
            {
                if (_state != AmtSystemObjState.Connected)
                {
                    throw new InvalidOperationException("AMT session is not connected");
                }
                return AmtDevice.Current;
            }
        }

        internal bool IsAdmin
        {
            get { return Device.IsAdmin(_loggedOnUser); }
        }

        private void SetState(AmtSystemObjState state)
        {
            if (_state == state)
            {
                return;
            }
            _state = state;
            if (OnStateChanged != null)
            {
                OnStateChanged(this);
            }
        }
    }

    /// <summary>Base of the services an AmtSystem hands out.</summary>
    public abstract class AmtService
    {
        protected readonly AmtSystem System;

        internal AmtService(AmtSystem system)
        {
            System = system;
        }
    }
}

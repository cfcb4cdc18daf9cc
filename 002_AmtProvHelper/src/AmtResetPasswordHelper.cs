/*
 * Changes a local Windows account's password and, when AMT password sync is on, also changes the
 * same user's password on the local AMT, which it reaches through a reflector registered on a
 * neighbor vPro device. Start validates its inputs, resets the per-run fields, and starts a worker
 * thread running ResetPasswordProc. That procedure chains the Windows reset, SeekReflecotr,
 * ConnectAmt and ResetPasswordOnAmt, stopping at the first failure or at Quit. State, Error,
 * Progress and Quit are shared between the caller and the worker under m_objLock. Subscribers are
 * notified at progress points. A failed run restores the old Windows password.
 */
using System;
using System.DirectoryServices;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Setting;

using ISBNetworkHealthUtilityClient.Client;

using ManageabilityStack;

namespace AmtProvHelper
{
    /// <summary>
    /// This class is used to reset ITD and AMT password.
    /// </summary>
    public class AmtResetPasswordHelper
    {
        //the reference of eventhandler when the state is changed.
        private AmtResetPasswordStateChangedHandler StateChangedEvent = null;
        /// <summary>
        /// Add and remove are marked Synchronized, so subscription changes lock on this instance.
        /// Handlers are invoked from the worker thread inside ResetPasswordProc, not from the
        /// thread that called Start.
        /// </summary>
        public event AmtResetPasswordStateChangedHandler AmtResetPasswordStateChangedEvent 
        { 
            [MethodImpl(MethodImplOptions.Synchronized)]
            add 
            { 
                StateChangedEvent += value; 
            } 
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove 
            { 
                StateChangedEvent -= value; 
            } 
        }

        /// <summary>
        /// [inter lock] to read the current state of the object.
        /// </summary>
        public enumAmtProvState State
        {
            get
            {
                enumAmtProvState retVal = enumAmtProvState.notStarted;
                // State, Error, Progress and Quit all lock the same m_objLock, so the caller can
                // poll them while the worker thread writes them. Combined reads are not atomic:
                // State and Error are read under separate locks.
                lock (m_objLock)
                {
                    retVal = this.m_state;
                }

                return retVal;
            }

            set
            {
                lock (m_objLock)
                {
                    this.m_state = value;
                }
            }
        }

        /// <summary>
        /// [inter lock]To read the error of the object.
        /// </summary>
        public enumAmtProvError Error
        {
            get
            {
                enumAmtProvError retVal = enumAmtProvError.ok;
                lock (m_objLock)
                {
                    retVal = this.m_err;
                }

                return retVal;
            }

            set
            {
                lock (m_objLock)
                {
                    this.m_err = value;
                }
            }
        }

        /// <summary>
        /// Inter lock to read the progress
        /// </summary>
        public int Progress
        {
            get
            {
                int retVal = 0;
                lock (m_objLock)
                {
                    retVal = this.m_progress;
                }

                return retVal;
            }

            set
            {
                lock (m_objLock)
                {
                    this.m_progress = value;
                }
            }
        }

        /// <summary>
        /// Set the neighbor vPro device list.
        /// </summary>
        public ArrayList vProList
        {
            set
            {
                // The result of CheckVproList is discarded. A list that is empty, or that holds
                // only local or loopback addresses, leaves m_vProList empty, and Start then
                // rejects the run when sync is on.
                CheckVproList(value);
            }
        }

        /// <summary>
        /// A mutable name/password pair. Its fields are passed by ref in ResetPasswordOnAmt, which
        /// is why they are fields and not properties.
        /// </summary>
        internal class Account
        {
            public Account()
            {
                this.name = string.Empty;
                this.password = string.Empty;
            }

            public Account(string n, string p)
            {
                this.name = n;
                this.password = p;
            }

            public string name;

            public string password;
        }


        private ManageabilityStack.AmtSystem m_computer;

        private enumAmtProvState m_state;

        private enumAmtProvError m_err;

        private Object m_objLock = new Object();

        private APSettings m_apSettings = new APSettings();

        /// <summary>
        /// m_CurITDAccount holds the existing password: it is tried first when registering the
        /// reflector, and it is restored on rollback. m_NewITDAccount holds the password being
        /// applied.
        /// </summary>
        Account m_CurITDAccount;
        Account m_NewITDAccount;

        /// <summary>
        /// m_amtConfigAccount stays null unless both name and password were non-empty in the
        /// constructor. It supplies the credentials ConnectAmt uses, and m_validITDAccount records
        /// whichever ITD account succeeded in registering the reflector, for use at unregistration.
        /// </summary>
        Account m_amtConfigAccount;
        Account m_validITDAccount;

        ArrayList m_vProList = new ArrayList();

        string m_localuuid = string.Empty;

        /// <summary>
        /// The local AMT endpoint handed to the reflector. GetLocalAmtInfo fills the address, and
        /// the port is always reset to 16992.
        /// </summary>
        string m_targetUrl = string.Empty;
        int m_targetPort = 16992;

        string m_reflectorUrl = string.Empty;
        /// <summary>
        /// Filled from a successful registration. ConnectAmt feeds this string to int.Parse, which
        /// throws on a non-numeric value.
        /// </summary>
        string m_reflectorPort = string.Empty;

        /// <summary>
        /// Gates cleanup: AMT disconnect and reflector unregistration run only when this is true.
        /// </summary>
        bool m_bReflectorRegistered = false;

        /// <summary>
        /// Gates the rollback. If the Windows reset itself failed, there is nothing to restore.
        /// </summary>
        bool m_bPasswordOnWindowsReseted = false;

        int m_progress = 0;

        bool m_bQuit = false;

        /// <summary>
        /// Inter lock to read/Set the quit flag
        /// </summary>
        public bool Quit
        {
            get
            {
                bool bQuit = false;
                lock (m_objLock)
                {
                    bQuit = this.m_bQuit;
                }

                return bQuit;
            }

            set
            {
                lock (m_objLock)
                {
                    this.m_bQuit = value;
                }
            }
        }

        /// <summary>
        /// Unlike the public constructor, this leaves m_amtConfigAccount null.
        /// </summary>
        private AmtResetPasswordHelper()
        {
            m_vProList.Clear();
            m_localuuid = ISBNHUUtility.GetLocalSystemUUID().ToString();

            m_bReflectorRegistered = false;
        }

        /// <summary>
        /// Constructor to create the object.
        /// </summary>
        /// <param name="vProList">The neighbor vPro device list.</param>
        /// <param name="configAccountName">The user name to access ACUConfig.exe</param>
        /// <param name="configAccountPassword">The password to access ACUConfig.exe.</param>
        public AmtResetPasswordHelper
            (ArrayList vProList, 
            string configAccountName, string configAccountPassword)
        {
            // The result is ignored here. An empty list is only rejected later, in Start.
            CheckVproList(vProList);

            m_localuuid = ISBNHUUtility.GetLocalSystemUUID().ToString();

            if (!string.IsNullOrEmpty(configAccountName) &&
                !string.IsNullOrEmpty(configAccountPassword))
            {
                m_amtConfigAccount = new Account(configAccountName, configAccountPassword);
            }
            m_bReflectorRegistered = false;
        }

        /// <summary>
        /// Get local amt info by invoke acuconfig
        /// </summary>
        /// <returns>If succeed, return true.</returns>
        private bool GetLocalAmtInfo()
        {
            bool bPass = false;
            string ip = string.Empty;
            string setupPassword = string.Empty;
            string subnetMask = string.Empty;
            string dnsIp = string.Empty;
            string dnsSuffix = string.Empty;
            string domainName = string.Empty;
            string errMsg = string.Empty;

            m_targetUrl = string.Empty;
            // A return of -1 leaves m_targetUrl empty, so the method returns false. Otherwise the
            // target comes from the value written to setupPassword when bPass is set, and from
            // m_apSettings.AmtIp when it is not.
            if (AmtProvUtility.GetAmtNetworkSettings(true, -1, ref ip,
                ref bPass, ref setupPassword, ref subnetMask,
                ref dnsIp, ref dnsSuffix, ref domainName, ref errMsg) != -1)
            {
                if (bPass)
                {
                    m_targetUrl = setupPassword;
                }
                else
                {
                    m_targetUrl = m_apSettings.AmtIp;
                }
            }

            m_targetPort = 16992;

            return !string.IsNullOrEmpty(m_targetUrl);
        }
        

        /// <summary>
        /// Check the vpro lists.
        /// </summary>
        /// <param name="vPros">The vpro list to be checked</param>
        private bool CheckVproList(ArrayList vPros)
        {
            // The list is cleared first, so an empty or null input leaves no entries from an
            // earlier call behind.
            m_vProList.Clear();
            if (vPros == null || vPros.Count == 0)
            {
                return false;
            }

            // Each entry is cast to string, and an entry of another type throws here. Addresses
            // that IsLocalIP or IsLoopbackIp accept are skipped, so a list holding only such
            // addresses yields an empty list and false.
            foreach (string vpro in vPros)
            {
                if (AmtProvUtility.IsLocalIP(vpro) ||
                AmtProvUtility.IsLoopbackIp(vpro))
                {
                    continue;
                }

                m_vProList.Add(vpro);
            }

            return m_vProList.Count > 0;
        }

        /// <summary>
        /// invoke to stop connecting.
        /// </summary>
        public void Stop()
        {
            // Only raises the flag. The worker checks it between steps, so a call already in
            // progress runs to its end before the run stops.
            this.Quit = true;
        }

        /// <summary>
        /// Start to reset password
        /// </summary>
        public bool Start(string itdUsername, string currentItdPassword, string newItdPassword)
        {
            // Every per-run field is reset, so the same object can be started again after an
            // earlier run finishes.
            m_bReflectorRegistered = false;
            m_bPasswordOnWindowsReseted = false;

            this.State = enumAmtProvState.notStarted;
            this.Error = enumAmtProvError.ok;
            this.Progress = 0;
            m_validITDAccount = null;
            

            m_CurITDAccount = new Account(itdUsername, currentItdPassword);
            this.Quit = false;

            m_NewITDAccount = new Account(itdUsername, newItdPassword);

            // The precondition checks apply only when sync is on. Without sync, only the Windows
            // reset runs and no neighbor list or config account is needed.
            if (AmtGeneralHelper.IsSyncAmtPassword())
            {
                if (m_vProList == null || m_vProList.Count == 0)
                {
                    this.State = enumAmtProvState.finished;
                    this.Error = enumAmtProvError.noVproErr;

                    return false;
                }

                if (m_amtConfigAccount == null)
                {
                    this.State = enumAmtProvState.finished;
                    this.Error = enumAmtProvError.noConfigAccountErr;

                    return false;
                }

                if (!GetLocalAmtInfo())
                {
                    this.State = enumAmtProvState.finished;
                    this.Error = enumAmtProvError.noLocalAmtInfoErr;

                    return false;
                }
            }

            // Returning true means only that the worker started. The outcome arrives later through
            // State, Error and StateChangedEvent.
            this.Progress = 10;

            // The thread is created with the default IsBackground of false, so an unfinished run
            // keeps the process alive.
            Thread proThread = new Thread(new ThreadStart(ResetPasswordProc));

            proThread.Start();

            return true;
        }

        /// <summary>
        /// Unregister the reflector.
        /// </summary>
        private bool UnRegisterReflector()
        {
            // Calling this when nothing is registered is a no-op that reports success, so the
            // cleanup path can call it without checking.
            if (!m_bReflectorRegistered)
            {
                return true;
            }

            ReflectorHelper reflectorHelper =  ReflectorHelper.GetHelper();
            reflectorHelper.UnRegisterReflector(
                    m_reflectorUrl,
                    m_validITDAccount.name,
                    m_validITDAccount.password, 
                    m_localuuid.ToString(), 
                    m_targetPort.ToString());

            m_bReflectorRegistered = false;
            return true;
        }
        
        /// <summary>
        /// Register reflet to windows service
        /// </summary>
        private bool SeekReflecotr()
        {
            // Tries each neighbor in list order. A result of 0 or more is success and ends the
            // search. Only a result of -3 triggers a second attempt on the same device with the
            // new account; any other negative result moves on to the next device.
            this.State = enumAmtProvState.registeringReflector;
            this.Error = enumAmtProvError.ok;

            ReflectorHelper reflectorHelper = ReflectorHelper.GetHelper();
            string outPort = string.Empty;
            int ret = -1;
            foreach (string vproIp in m_vProList)
            {
                Account curAccount = m_CurITDAccount;
                outPort = string.Empty;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                "SeekReflector", "Try to register {0} for [{1}] {2}:{3} with the account[{4}:{5}]",
                vproIp, m_localuuid, m_targetUrl, m_targetPort, curAccount.name, "******");

                // Quit is checked before each device. Breaking here leaves m_bReflectorRegistered
                // false, so the error is set below.
                if (this.Quit)
                {
                    break;
                }

                ret = reflectorHelper.RegisterReflector(vproIp, curAccount.name,
                    curAccount.password, m_localuuid, string.Empty, m_targetUrl,
                    m_targetPort.ToString(), ref outPort);

                if (ret >= 0)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                    "SeekReflector", "Bingo!!! successfully register the reflector");

                    m_reflectorUrl = vproIp;
                    m_reflectorPort = outPort;
                    m_bReflectorRegistered = true;
                    // Remembers which account worked, so UnRegisterReflector later uses the same
                    // credentials.
                    m_validITDAccount = curAccount;
                    break;
                }

                if (ret == -3)
                {
                    if (this.Quit)
                    {
                        break;
                    }

                    // Example: device A answers -3 with the current password, then succeeds with
                    // the new one. m_validITDAccount becomes m_NewITDAccount and the search stops
                    // at A.
                    curAccount = m_NewITDAccount;
                    outPort = string.Empty;

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                    "SeekReflector", "Try again to register {0} for [{1}] {2}:{3} with the account[{4}:{5}]",
                    vproIp, m_localuuid, m_targetUrl, m_targetPort, curAccount.name, "******");

                    ret = reflectorHelper.RegisterReflector(vproIp, curAccount.name,
                        curAccount.password, m_localuuid, string.Empty, m_targetUrl,
                        m_targetPort.ToString(), ref outPort);

                    if (ret >= 0)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                        "SeekReflector", "Bingo!!! successfully register the reflector");

                        m_reflectorUrl = vproIp;
                        m_reflectorPort = outPort;
                        m_bReflectorRegistered = true;
                        m_validITDAccount = curAccount;
                        break;
                    }

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                    "SeekReflector", "err when try 2nd time to register reflector [{0}]", ret);
                }
                else
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
                    "SeekReflector", "err when try 1st time to register reflector [{0}]", ret);
                }
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug1,
            "ReflectorSeekerWrapper", "RegisterReflectorProc quit");

            // registeringReflectorErr is also set when the loop ended because of Quit.
            // ResetPasswordProc later replaces it with userCancel through DoQuit.
            if (!m_bReflectorRegistered)
            {
                this.Error = enumAmtProvError.registeringReflectorErr;
                this.State = enumAmtProvState.finished;
            }

            return m_bReflectorRegistered;
        }

        /// <summary>
        /// Connect to the AMT using amt config account
        /// </summary>
        /// <returns>If succeed, return true.</returns>
        private bool ConnectAmt()
        {
            this.State = enumAmtProvState.connectingAmt;
            this.Error = enumAmtProvError.ok;

            // Connects to the reflector's address and returned port instead of the AMT directly,
            // using the config account rather than the ITD account.
            m_computer = AmtGeneralHelper.ConnectToAmt(
                false, m_reflectorUrl,
                int.Parse(m_reflectorPort),
                m_amtConfigAccount.name,
                m_amtConfigAccount.password);

            if (m_computer == null)
            {
                this.State = enumAmtProvState.finished;
                this.Error = enumAmtProvError.connectingAmtErr;
            }

            return m_computer != null;
        }

        /// <summary>
        /// Reset Password on AMT
        /// </summary>
        /// <returns>If succeed, return true.</returns>
        private bool ResetPasswordOnAmt()
        {
            this.State = enumAmtProvState.resettingPassword;
            this.Error = enumAmtProvError.ok;

            bool bPass = false;

            // Works on a copy, so any rewrite CheckAmtAccount makes through its ref parameters
            // does not alter m_NewITDAccount.
            Account curAccount = new Account(m_NewITDAccount.name, m_NewITDAccount.password);
            // Every path through the body ends in break, so this runs at most once and acts as a
            // block that the Quit checks can leave early. If Quit is already set, bPass stays
            // false.
            while (!this.Quit)
            {
                // The lookup and the new password both use the name and password as left by this
                // call, which may differ from m_NewITDAccount.
                AmtProvUtility.CheckAmtAccount(ref curAccount.name, ref curAccount.password);

                ManageabilityStack.AmtSecurityAdmin.AmtUserAcl[] userList = null;
                ManageabilityStack.AmtCallStatus stt = ManageabilityStack.AmtCallStatus.genericFailure;
                try
                {
                    stt = m_computer.SecurityAdmin.GetUserAclEntries(out userList);
                }
                catch (Exception e)
                {
                    stt = ManageabilityStack.AmtCallStatus.genericFailure;

                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.Info, "m_computer.SecurityAdmin.GetUserAclEntries",
                        "exception : {0}", e.Message);
                }

                if (stt != ManageabilityStack.AmtCallStatus.ok)
                {
                    bPass = false;
                    break;
                }

                if (this.Quit)
                {
                    break;
                }

                //find the username
                ManageabilityStack.AmtSecurityAdmin.AmtUserAcl user = null;
                // Takes the first ACL entry whose Username equals the account name. If no entry
                // matches, the step fails without calling the update.
                foreach (ManageabilityStack.AmtSecurityAdmin.AmtUserAcl u in userList)
                {
                    if (u.Username.Equals(curAccount.name))
                    {
                        user = u;
                        break;
                    }
                }

                if (user == null)
                {
                    bPass = false;
                    break;
                }

                if (this.Quit)
                {
                    break;
                }

                //change the password
                user.Password = curAccount.password;
                user.PasswordDigest = null;

                try
                {
                    // The entry found above is sent back whole, with only its password fields
                    // changed.
                    stt = m_computer.SecurityAdmin.UpdateUserAclEntry(user);
                }
                catch (Exception e)
                {
                    stt = ManageabilityStack.AmtCallStatus.genericFailure;

                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.Info, "m_computer.SecurityAdmin.UpdateUserAclEntry",
                        "exception : {0}", e.Message);
                }

                bPass = (stt == ManageabilityStack.AmtCallStatus.ok);
                break;
            }

            if (!bPass)
            {
                this.Error = enumAmtProvError.resettingPasswordErr;
                this.State = enumAmtProvState.finished;
            }

            return bPass;
        }

        /// <summary>
        /// Reset ITD password on the local Windows account
        /// </summary>
        /// <param name="username">Account username.</param>
        /// <param name="password">Account password.</param>
        /// <param name="rollback">specify if it is a rollback operation</param>
        private bool ResetPasswordOnWindows(string username, string password, bool rollback)
        {
            bool bPass = false;

            // In rollback mode, State and Error are left untouched, so a rollback does not
            // overwrite the error recorded by the step that failed.
            if (!rollback)
            {
                this.State = enumAmtProvState.resettingItdPassword;
                this.Error = enumAmtProvError.ok;
            }

            DirectoryEntry uEntry = new System.DirectoryServices.DirectoryEntry
                (string.Format("WinNT://{0}/{1},user", Environment.MachineName, username));
            

            try
            {
                // SetPassword assigns the new value without requiring the old one, and
                // CommitChanges writes the entry.
                uEntry.Invoke("SetPassword", new object[] { password });
                uEntry.CommitChanges();

                bPass = true;
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log
                    (ISBNHULogLevel.Warning, "ResetPassword",
                    "Exception : {0}", e.Message);

                bPass = false;
            }
                

            if (!rollback && !bPass)
            {
                this.State = enumAmtProvState.finished;
                this.Error = enumAmtProvError.resettingItdPasswordErr;
            }

            return bPass;
        }
        /// <summary>
        /// Do 'Quit' logic.
        /// </summary>
        private void DoQuit()
        {
            // Overwrites whatever error the interrupted step recorded, so a cancelled run always
            // reports userCancel.
            this.Error = enumAmtProvError.userCancel;
            this.State = enumAmtProvState.finished;

            ISBNHULogger.GetLogger().Log(
                ISBNHULogLevel.Info, "ITD Reset password canceled",
                "time : {0}", DateTime.Now.ToLongTimeString());
        }

        /// <summary>
        /// The Procedure to reset amt password
        /// </summary>
        private void ResetPasswordProc()
        {
            // Runs on the worker thread that Start creates. Each step sets its own State and, on
            // failure, Error, and the nested checks stop the chain at the first failure or Quit.
            bool bPass = false;

            if (!this.Quit)
            {
                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.Debug1, "ResetPasswordProc",
                    "Begin to reset windows password...");

                // The Windows password is changed first, and its result drives the rollback at the
                // end of this method.
                m_bPasswordOnWindowsReseted = ResetPasswordOnWindows(
                    m_NewITDAccount.name, m_NewITDAccount.password, false);

                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.Debug1, "ResetPasswordProc",
                    "End of reset windows password [{0}]", m_bPasswordOnWindowsReseted.ToString());

                if (m_bPasswordOnWindowsReseted && !this.Quit)
                {
                    // Without sync the run is complete once Windows succeeds, so progress jumps to
                    // 90 and nothing else is contacted.
                    if (!AmtGeneralHelper.IsSyncAmtPassword())
                    {
                        this.Progress = 90;

                        bPass = true;
                    }
                    else
                    {
                        this.Progress = 30;
                        // Handlers run synchronously here, so the next step starts only after
                        // every handler returns.
                        if (this.StateChangedEvent != null)
                        {
                            this.StateChangedEvent(this);
                        }

                        if (!this.Quit)
                        {
                            ISBNHULogger.GetLogger().Log(
                                 ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                 "Begin to seek reflector...");

                            bool bRet = SeekReflecotr();

                            ISBNHULogger.GetLogger().Log(
                                 ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                 "End of seek reflector[{0}]", bRet ? "true" : "false");

                            if (bRet && !this.Quit)
                            {
                                this.Progress = 50;
                                if (this.StateChangedEvent != null)
                                {
                                    this.StateChangedEvent(this);
                                }

                                ISBNHULogger.GetLogger().Log(
                                     ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                     "Begin to connect to amt...");

                                bRet = ConnectAmt();

                                ISBNHULogger.GetLogger().Log(
                                     ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                     "End of connect to amt[{0}]", bRet ? "true" : "false");

                                if (bRet && !this.Quit)
                                {
                                    this.Progress = 70;
                                    if (this.StateChangedEvent != null)
                                    {
                                        this.StateChangedEvent(this);
                                    }

                                    if (!this.Quit)
                                    {
                                        ISBNHULogger.GetLogger().Log(
                                             ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                             "Begin to reset amt password]");

                                        bRet = ResetPasswordOnAmt();

                                        ISBNHULogger.GetLogger().Log(
                                             ISBNHULogLevel.Debug1, "ResetPasswordProc",
                                             "End of reset amt password[{0}]", bRet ? "true" : "false");

                                        if (bRet)
                                        {
                                            bPass = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //clean up 
            if (m_bReflectorRegistered)
            {
                AmtGeneralHelper.DisconnectAmt(m_computer);
                m_computer = null;

                UnRegisterReflector();
            }

            // Progress reaches 100 on success, on failure and on cancel, so callers must read
            // Error to tell the outcomes apart.
            this.Progress = 100;

            //do event notification
            if (bPass)
            {
                this.Error = enumAmtProvError.ok;
                this.State = enumAmtProvState.finished;

                if (this.StateChangedEvent != null)
                {
                    this.StateChangedEvent(this);
                }
            }
            else
            {
                // Quit wins over any other failure: a run that failed on its own and was then
                // stopped is still reported as userCancel.
                if (this.Quit)
                {
                    DoQuit();
                }

                // A cancelled run does not raise the event. Callers that stop a run must poll
                // State to see it finish.
                if (this.StateChangedEvent != null &&
                    this.Error != enumAmtProvError.userCancel)
                {
                    this.StateChangedEvent(this);
                }

                //roll back windows password
                if (m_bPasswordOnWindowsReseted)
                {
                    ResetPasswordOnWindows(
                    m_CurITDAccount.name, m_CurITDAccount.password, true);
                }
            }
        }
    }
}

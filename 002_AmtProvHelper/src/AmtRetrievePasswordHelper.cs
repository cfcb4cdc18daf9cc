/*
 * Recovers the AMT admin password, or only a raw storage block, in one of two ways. The first
 * connects to the local AMT with a generated remediation account, reads a named block from AMT
 * third-party storage and decrypts it with a key built from three answers. The second decrypts a
 * backup blob held in APSettings. Start chooses the path. The storage path and
 * StartRetrieveITDBlob run RetrievePasswordProc on a new thread, which chains ConnectAmt,
 * RetrievePasswordBlob (which uses GetITDBlock) and DecryptPasswordBlob, then cleans up and raises
 * the state-changed event. The caller and the worker share state, error, progress, the quit flag,
 * the password and the blob through properties guarded by one lock, and Stop only sets the quit
 * flag, which the worker checks between steps.
 */
using System;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using ManageabilityStack;
using System.Threading;

namespace AmtProvHelper
{
    public class AmtRetrievePasswordHelper
    {
        /// <summary>
        /// AMT connection opened by ConnectAmt; RetrievePasswordProc disconnects it and sets it
        /// back to null at the end of every run.
        /// </summary>
        private AmtSystem m_computer;
        private enumAmtRetrievePasswordState m_state;
        private enumAmtRetrievePasswordError m_err;
        private int m_progress;
        private bool m_bQuit;
        /// <summary>
        /// Key derived from the three answers by Generate3PDSPassword; both decryption paths use it
        /// to open the admin password blob.
        /// </summary>
        private byte[] m_3pdsPassword;
        /// <summary>
        /// Storage session created in RetrievePasswordBlob and disposed by CleanStorage once the
        /// worker finishes.
        /// </summary>
        private AmtStorageWrapper m_storage;
        /// <summary>
        /// Raw bytes read from the storage block; DecryptPasswordBlob decrypts them, and the
        /// ITDBlob property exposes them.
        /// </summary>
        private byte[] m_blob;
        /// <summary>
        /// When true, RetrievePasswordProc counts a run as successful once the block is read and
        /// skips decryption; StartRetrieveITDBlob sets it and RetrieveAdminPasswordFrom3PDS clears
        /// it.
        /// </summary>
        private bool m_bRetrieveITDBlobOnly;

        /// <summary>
        /// Single lock shared by every property below, so the worker thread and the caller read and
        /// write these fields one at a time.
        /// </summary>
        private object m_objLock = new object();
        /// <summary>
        /// Access GUID passed to every AmtStorageWrapper; it is taken once per instance from
        /// ISBNHUUtility.GetLocalSystemUUID when the object is built.
        /// </summary>
        private Guid m_access3PdsGuid = ISBNHUUtility.GetLocalSystemUUID();
        private string m_Password = string.Empty;

        /// <summary>
        /// Source of the backup admin password blob and the GeneralProvisionOk flag that Start uses
        /// to choose a path.
        /// </summary>
        private APSettings m_apSettings = new APSettings();

        /// <summary>
        /// event to notify the listener
        /// </summary>
        public event AmtRetrievePasswordStateChangedHandler AmtRetrievePasswordStateChangedEvent;

        #region properties, all thread-safe

        /// <summary>
        /// state of retrieve process
        /// </summary>
        public enumAmtRetrievePasswordState State
        {
            get
            {
                lock (m_objLock)
                {
                    return m_state;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_state = value;
                }
            }
        }

        /// <summary>
        /// the error of retrieve process
        /// </summary>
        public enumAmtRetrievePasswordError Error
        {
            get
            {
                lock (m_objLock)
                {
                    return m_err;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_err = value;
                }
            }
        }

        /// <summary>
        /// the percentage of retrieve process progress
        /// </summary>
        public int Progress
        {
            get
            {
                lock (m_objLock)
                {
                    return m_progress;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_progress = value;
                }
            }
        }

        /// <summary>
        /// Cancellation flag: Start and StartRetrieveITDBlob clear it and Stop sets it. The worker
        /// checks it only between steps, so a cancel does not cut short a 3-second retry wait or a
        /// call already running.
        /// </summary>
        public bool Quit
        {
            get
            {
                lock (m_objLock)
                {
                    return m_bQuit;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_bQuit = value;
                }
            }
        }

        /// <summary>
        /// Holds the decrypted admin password; only a successful decryption sets it, and the
        /// storage path clears it before each run.
        /// </summary>
        public string Password
        {
            get
            {
                lock (m_objLock)
                {
                    return m_Password;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_Password = value;
                }
            }
        }

        /// <summary>
        /// After a successful StartRetrieveITDBlob run, holds the bytes read from the storage
        /// block.
        /// </summary>
        public byte[] ITDBlob
        {
            get
            {
                lock (m_objLock)
                {
                    return m_blob;
                }
            }
            set
            {
                lock (m_objLock)
                {
                    m_blob = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds a fresh remediation user name and password on each call and connects with them; a
        /// null connection sets connectAmtErr and returns false.
        /// </summary>
        private bool ConnectAmt()
        {
            this.State = enumAmtRetrievePasswordState.connectingAmt;

            string remediationUserName = string.Empty;
            string remediationPassword = string.Empty;
            AmtProvUtility.GenerateRemediationAccount(ref remediationUserName, ref remediationPassword);

            m_computer = AmtGeneralHelper.ConnectToAmt(true, null, 0, remediationUserName, remediationPassword);
            if (m_computer == null)
                this.Error = enumAmtRetrievePasswordError.connectAmtErr;
            return (m_computer != null);
        }

        public AmtRetrievePasswordHelper()
        {

        }

        /// <summary>
        /// Returns at once without waiting; the worker reports the final outcome through State and
        /// Error.
        /// </summary>
        public void Stop()
        {
            this.Quit = true;
        }

        /// <summary>
        /// start the process of retrieve
        /// </summary>
        private bool RetrieveAdminPasswordFrom3PDS(string answer1, string answer2, string answer3)
        {
            // Both results are reset so a listener never sees the outcome of an earlier run.
            this.State = enumAmtRetrievePasswordState.notStarted;
            this.Error = enumAmtRetrievePasswordError.ok;

            // If any answer is null or empty, the run is refused before key derivation: State
            // becomes finished with parameterErr and no thread is started.
            if (String.IsNullOrEmpty(answer1) || String.IsNullOrEmpty(answer2) || String.IsNullOrEmpty(answer3))
            {
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.parameterErr;
                return false;
            }

            //// Get the 3PDSPassword with answers
            this.m_3pdsPassword = AmtProvUtility.Generate3PDSPassword(answer1, answer2, answer3);

            // A null derived key is reported the same way as a missing answer.
            if (m_3pdsPassword == null)
            {
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.parameterErr;

                return false;
            }

            // Clearing the password means a failed run leaves it empty; clearing the blob-only
            // flag makes the worker decrypt as well.
            m_Password = string.Empty;
            m_bRetrieveITDBlobOnly = false;

            // Progress goes 10 here, 30 after connecting, 60 after the block is read and 100 at
            // the end.
            this.Progress = 10;

            // Returning true only means the worker started; the outcome comes through the event
            // and through State and Error.
            Thread t = new Thread(new ThreadStart(RetrievePasswordProc));
            t.Start();

            return true;
        }

        /// <summary>
        /// retrieve the password from the backup blob in the settings
        /// </summary>
        private bool RetrieveAdminPasswordOnHd(string answer1, string answer2, string answer3)
        {
            // Runs synchronously without connecting to AMT. A missing backup blob is checked
            // first, so empty answers with no blob give amtBackupInfoErr, not parameterErr.
            this.State = enumAmtRetrievePasswordState.notStarted;
            this.Error = enumAmtRetrievePasswordError.ok;

            // Get backup AdminPassword blob
            byte[] blob = m_apSettings.BakcupAdminPasswordBlob;

            if (blob == null)
            {
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.amtBackupInfoErr;
                return false;
            }

            if (String.IsNullOrEmpty(answer1) || String.IsNullOrEmpty(answer2) || String.IsNullOrEmpty(answer3))
            {
                this.State = enumAmtRetrievePasswordState.finished;

                this.Error = enumAmtRetrievePasswordError.parameterErr;
                return false;
            }

            //// Get the 3PDSPassword with answers
            this.m_3pdsPassword = AmtProvUtility.Generate3PDSPassword(answer1, answer2, answer3);

            if (m_3pdsPassword == null)
            {
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.parameterErr;

                return false;
            }

            // Decryption here uses GetAdminPasswordStringFromBlobEx, while the storage path uses
            // GetAdminPasswordStringFromBlob.
            string adminPassword = string.Empty;

            // decrypt the AdminPassword blob
            if (!AmtProvUtility.GetAdminPasswordStringFromBlobEx(blob, ref adminPassword, m_3pdsPassword))
            {
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.decryptPasswordErr;

                return false;
            }
            else
            {
                // Error keeps the ok value set at the start of this method.
                this.Password = adminPassword;
                this.State = enumAmtRetrievePasswordState.finished;
                return true;
            }
        }

        /// <summary>
        /// Start retrieve admin password process
        /// </summary>
        public bool Start(string answer1, string answer2, string answer3)
        {
            // Clears any cancel or result left over from an earlier run on this instance.
            this.Quit = false;
            this.State = enumAmtRetrievePasswordState.notStarted;
            this.Error = enumAmtRetrievePasswordError.ok;

            //Not hav AMT AdminPass protected ? No need retrieve
            if (!AmtGeneralHelper.IsAdminpasswordProtected())
            {

                // With no admin password protection the call ends at once: finished, parameterErr,
                // return value true and no event, so callers must read Error.
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.parameterErr;
                return true;
            }

            // The condition holds when the phase is app_SetupAndConfigurationWithAuditing or
            // GeneralProvisionOk is set. For example, GeneralProvisionOk true with any phase takes
            // this branch, as does GeneralProvisionOk false with the auditing phase. If answer
            // validation fails in this branch, no event is raised.
            if ((AmtProvUtility.ProvisionPhase == AmtProvUtility.enumAPPhase.app_SetupAndConfigurationWithAuditing) || (m_apSettings.GeneralProvisionOk && (AmtProvUtility.ProvisionPhase != AmtProvUtility.enumAPPhase.app_SetupAndConfigurationWithAuditing)))
            {
                //It is already provisioned, retrieve Admin Password
                RetrieveAdminPasswordFrom3PDS(answer1, answer2, answer3);
            }
            else if (m_apSettings.BakcupAdminPasswordBlob != null && AmtProvUtility.ProvisionPhase > AmtProvUtility.enumAPPhase.app_PreCheck)
            {
                // Taken only when a backup blob exists and the phase is later than app_PreCheck in
                // the enum's order. It finishes before Start returns, then sets progress 100 and
                // raises the event once, whether it succeeded or not.
                RetrieveAdminPasswordOnHd(answer1, answer2, answer3);
                this.Progress = 100;
                if (AmtRetrievePasswordStateChangedEvent != null)
                {
                    this.AmtRetrievePasswordStateChangedEvent(this);
                }
            }
            else
            {
                // Neither provisioned nor backed up, so there is nothing to decrypt.
                this.State = enumAmtRetrievePasswordState.finished;
                this.Error = enumAmtRetrievePasswordError.parameterErr;
            }

            // Every path returns true; the real result is in State and Error.
            return true;
        }

        /// <summary>
        /// Start retrieve ITD account blob process
        /// </summary>
        public bool StartRetrieveITDBlob()
        {
            // Needs no answers, because the worker skips decryption in blob-only mode.
            this.Quit = false;
            this.State = enumAmtRetrievePasswordState.notStarted;
            this.Error = enumAmtRetrievePasswordError.ok;

            m_bRetrieveITDBlobOnly = true;

            this.Progress = 10;

            Thread t = new Thread(new ThreadStart(RetrievePasswordProc));
            t.Start();

            return true;
        }

        /// <summary>
        /// Called only by the worker after a failed step with Quit set. It overwrites any step
        /// error with userCancel, and that value later stops the event from being raised.
        /// </summary>
        private void DoQuit()
        {
            this.Error = enumAmtRetrievePasswordError.userCancel;
            this.State = enumAmtRetrievePasswordState.finished;
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ITD Retrieve password canceled", "time : {0}", DateTime.Now.ToLongTimeString());
        }

        /// <summary>
        /// Lists the applications registered in AMT storage and returns the first MEBx block found
        /// under an application matching the Constant names; it returns null on failure or cancel.
        /// </summary>
        private AmtStorageBlock GetITDBlock(AmtStorageWrapper storage)
        {
            AmtStorageApplication[] apps;
            
            AmtStorageWrapper.AmtStorageStatus result = AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS;

            int i = 0;
            // There are at most two attempts: i is 0 on the first, becomes 1 after a 3-second
            // pause, and the loop breaks after the second attempt whatever its result.
            while (true)
            {
                try
                {
                    result = storage.GetRegisteredApplications(out apps);
                }
                catch (Exception e)
                {
                    // Exceptions are turned into ERROR_HARDWARE so that they trigger the retry
                    // like a failed status.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "storage.GetRegisteredApplications", "Exception : {0}", e.Message);
                    result = AmtStorageWrapper.AmtStorageStatus.ERROR_HARDWARE;
                    apps = null;
                }
                if (result == AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS || i == 1)
                    break;

                i++;
                Thread.Sleep(3000);
            }
            // Cancel is checked only after both attempts, since the retry loop does not look at
            // Quit.
            if (this.Quit)
                return null;

            if (result != AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS || apps == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "storage.GetRegisteredApplications", "fail to get applications err : {0}", result.ToString());
                return null;
            }

            System.Collections.ArrayList appHandles = new System.Collections.ArrayList();

            // Several registered applications can match, so every matching handle is kept and
            // searched in order.
            foreach ( AmtStorageApplication app in apps )
            {
                if (app.Enterprise.Equals(Constant.Pds_enterprise) && app.Vendor.Equals(Constant.Pds_vendor) && app.Application.Equals(Constant.Pds_application))
                    appHandles.Add(app.Handle);
            }

            if(appHandles.Count == 0)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "storage.GetRegisteredApplications", "fail to find app in apps");
                return null;
            }

            AmtStorageBlock apBlock = null;

            try
            {
                // Handles whose block list is null or empty are skipped; the first block named
                // Pds_blockMEBx under any handle wins.
                foreach(uint handle in appHandles)
                {
                    if (this.Quit)
                        break;
                    AmtStorageBlock[] blocks = storage.GetBlockList(handle);

                    if (blocks == null || blocks.Length == 0)
                        continue;

                    foreach (AmtStorageBlock block in blocks)
                    {
                        if (block.Name.Equals(Constant.Pds_blockMEBx))
                        {
                            apBlock = block;
                            break;
                        }
                    }

                    // Ends the outer loop as well, once the inner loop has found a block.
                    if (apBlock != null)
                        break;
                }
            }
            catch(Exception e)
            {
                // Any exception while listing blocks discards a partial result and makes the
                // method return null.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "GetBlockList", "Exception : {0}", e.Message);
                apBlock = null;
            }
            // A cancel makes the method return null even when a block was found.
            if (this.Quit)
                return null;
            if (apBlock == null)
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "GetITDBlock", "fail to get MEBx block");

            return apBlock;
        }

        /// <summary>
        /// Three stages run in order (create the storage wrapper, connect, read the block), each
        /// with the same two-attempt, 3-second retry. Any failure sets retrievePasswordErr and
        /// returns false.
        /// </summary>
        private bool RetrievePasswordBlob()
        {
            this.State = enumAmtRetrievePasswordState.retrievingPassword;
            bool retVal = false;

            int i = 0;
            while (true)
            {
                try
                {
                    // The wrapper is scoped by the same enterprise, vendor and application names
                    // that GetITDBlock matches, plus the access GUID.
                    m_storage = new AmtStorageWrapper(m_computer, Constant.Pds_enterprise, Constant.Pds_vendor, Constant.Pds_application, m_access3PdsGuid);
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "RetrievePasswordBlob", "Fail to create the AmtStorageWrapper : [Exception : {0}]", e.Message);
                    m_storage = null;
                }
                if (m_storage != null || i == 1)
                {
                    break;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "RetrievePasswordBlob", "Failed. Retry after 3 seconds...");
                i++;
                Thread.Sleep(3000);
            }

            if (m_storage == null)
            {
                this.Error = enumAmtRetrievePasswordError.retrievePasswordErr;
                return false;
            }

            AmtStorageWrapper.AmtStorageStatus result = AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS;
            i = 0;
            while (true)
            {
                try
                {
                    result = m_storage.Connect();
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "RetrievePasswordBlob", "fail to connect to block : [Exception : {0}]", e.Message);
                    result = AmtStorageWrapper.AmtStorageStatus.ERROR_HARDWARE;
                }
                if (result == AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS || i == 1)
                {
                    break;
                }

                //Retry after 3 seconds
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "RetrievePasswordBlob", "Failed. Retry after 3 seconds...");
                i++;
                Thread.Sleep(3000);
            }

            // A cancel returns false without setting Error; RetrievePasswordProc then calls
            // DoQuit, which records userCancel.
            if (this.Quit)
                return false;

            if(result != AmtStorageWrapper.AmtStorageStatus.ERROR_SUCCESS)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "RetrievePasswordBlob", "fail to connect to block err : {0}", result.ToString());
                this.Error = enumAmtRetrievePasswordError.retrievePasswordErr;
                return false;
            }

            // GetITDBlock also returns null on cancel. The retrievePasswordErr set here is then
            // replaced by userCancel in DoQuit, because Quit is still true.
            AmtStorageBlock apBlock = GetITDBlock(m_storage);
            if (apBlock == null)
            {
                this.Error = enumAmtRetrievePasswordError.retrievePasswordErr;
                return false;
            }

            if (this.Quit)
                return false;

            this.m_blob = null;

            i = 0;
            while (true)
            {
                try
                {
                    // Reads 4096 bytes, the same value as Constant.Pds_maxBlockSize.
                    this.m_blob = m_storage.ReadBlock(apBlock.Handle, 4096);
                }
                catch(Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "m_storage.ReadBlock", "Exception : {0}", e.Message);
                    this.m_blob = null;
                }

                // Only a null result or an exception is retried; an empty array ends the loop and
                // is rejected below.
                if (this.m_blob != null || i == 1)
                {
                    break;
                }

                i++;
                Thread.Sleep(3000);
            }

            if (this.Quit)
                return false;

            // A null or empty block counts as a retrieval failure.
            if (m_blob == null || m_blob.Length == 0)
            {
                this.Error = enumAmtRetrievePasswordError.retrievePasswordErr;
                this.State = enumAmtRetrievePasswordState.finished;

                retVal = false;
            }
            else
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Needs both m_blob from RetrievePasswordBlob and m_3pdsPassword from
        /// RetrieveAdminPasswordFrom3PDS; the worker calls it only when not in blob-only mode.
        /// </summary>
        private bool DecryptPasswordBlob()
        {
            bool retVal = false;

            this.State = enumAmtRetrievePasswordState.decryptingPassword;

            string password = string.Empty;
            if (AmtProvUtility.GetAdminPasswordStringFromBlob(m_blob, ref password, m_3pdsPassword))
            {
                retVal = true;
                this.Password = password;
            }

            if (!retVal)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "DecryptPasswordBlob", "fail to decrypt blob in 3PDS");
                this.Error = enumAmtRetrievePasswordError.decryptPasswordErr;
            }

            return retVal;
        }

        /// <summary>
        /// Dispose errors are logged and ignored, so the AMT disconnect that follows always runs
        /// and m_storage is always cleared.
        /// </summary>
        private void CleanStorage()
        {
            if (m_storage != null)
            {
                try
                {
                    m_storage.Dispose();
                }
                catch( Exception e )
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "CleanStorage", "Exception : {0}", e.Message);
                }
                m_storage = null;
            }
        }

        /// <summary>
        /// the thread of do the retrieve process
        /// </summary>
        private void RetrievePasswordProc()
        {
            // The steps are chained so that a failure or a cancel skips everything after it; each
            // success raises the event with its progress value.
            bool retVal = false;

            if (!Quit && ConnectAmt())
            {
                this.Progress = 30;
                if (AmtRetrievePasswordStateChangedEvent != null)
                    AmtRetrievePasswordStateChangedEvent(this);

                if (!Quit && RetrievePasswordBlob())
                {
                    this.Progress = 60;
                    if (AmtRetrievePasswordStateChangedEvent != null)
                        AmtRetrievePasswordStateChangedEvent(this);

                    // In blob-only mode the run is complete once the block has been read.
                    if (m_bRetrieveITDBlobOnly)
                        retVal = true;
                    else if (!Quit && DecryptPasswordBlob())
                    {
                        retVal = true;
                    }
                }
            }

            // Cleanup and disconnect run on every path, including a failed connect.
            CleanStorage();
            AmtGeneralHelper.DisconnectAmt(m_computer);

            m_computer = null;

            // Final progress and state are set before the last event so listeners read final
            // values.
            this.Progress = 100;
            this.State = enumAmtRetrievePasswordState.finished;

            if (retVal)
            {
                // Error is set back to ok so that a successful run always reports ok.
                this.Error = enumAmtRetrievePasswordError.ok;
                if (AmtRetrievePasswordStateChangedEvent != null)
                    AmtRetrievePasswordStateChangedEvent(this);
            }
            else
            {
                // Example: Stop is called while the connection is being retried. The worker skips
                // the later steps, DoQuit records userCancel, and no event is raised, so the
                // caller must poll State and Error.
                if (Quit)
                    DoQuit();
                if (AmtRetrievePasswordStateChangedEvent != null && this.Error != enumAmtRetrievePasswordError.userCancel)
                    AmtRetrievePasswordStateChangedEvent(this);
            }
        }
    }
}

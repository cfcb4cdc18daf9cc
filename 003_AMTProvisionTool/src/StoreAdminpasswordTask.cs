/*
 * Builds a password blob from the admin password and m_params.Amt3PDSPassword and writes it into a
 * storage block on the connected firmware system. PreExecute checks the connection, the presence
 * of storage, and that both passwords are non-empty. Execute rejects blobs needing too large a
 * block, looks the block up by the Pds_* constants, creates it if absent, and then writes. Each of
 * the lookup, create and write steps gets up to two attempts, 3 seconds apart. PostExecute rolls
 * back the storage wrapper when an Error was recorded.
 */
using System;

using ManageabilityStack;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;

using AmtProvHelper;


namespace AMTProvisionTool
{
    public class StoreAdminpasswordTask : AmtTask
    {
        private AmtSystem m_computer = null;
        private StorageWrapper m_storage = null;

        /// <summary>
        /// Copied from m_params in PreExecute and passed with the admin password when the blob is
        /// built.
        /// </summary>
        private byte[] m_3PdsPassword;
        private String m_adminPassword = String.Empty;
        
        public StoreAdminpasswordTask(Object args)
            : base(args)
        {
            Mandotary = false;
            // Null for a non-string argument, which PreExecute rejects along with an empty string.
            m_adminPassword = args as String;
        }

        public override bool PreExecute()
        {
            bool ret = false;
            if (base.PreExecute())
            {
                this.m_computer = this.m_wrapper.Amt;
                if (m_computer == null || m_computer.State != AmtSystemObjState.AMT_SYSTEM_STATE_CONNECTED || m_computer.Storage == null)
                {
                    this.LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else
                {
                    m_3PdsPassword = m_params.Amt3PDSPassword;
                    if (m_3PdsPassword == null || m_3PdsPassword.Length == 0 || String.IsNullOrEmpty(m_adminPassword))
                    {
                        LastErrorMessage = String.Format(Properties.Resources.strGeneralErrInfo, Properties.Resources.strAmtProvisionProductName);
                        Error = enumTaskError.paramsErr;
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }
            if (!ret)
                Status = enumTaskStatus.failed;

            return ret;
        }

        public override bool Execute()
        {
            this.Status = enumTaskStatus.inProgress;

            // Generate blob to write into MEBx
            byte[] blob = AmtProvUtility.GenerateAdminPasswordBlob(m_adminPassword, m_3PdsPassword);

            // Rounds up to whole 4096-byte units and always adds one extra unit. Example: 100
            // bytes gives (0+1)*4096 = 4096, and exactly 4096 bytes gives (1+1)*4096 = 8192. The
            // value is used only for this limit check and its log message.
            int blockSize = ((blob.Length / 4096) + 1) * 4096;
            if (blockSize > Constant.Pds_maxBlockSize)
            {
                LastErrorMessage = String.Format(Properties.Resources.strGeneralErrInfo, Properties.Resources.strAmtProvisionProductName);
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Fatal, "StoreMeAdminPassword", "Too large block size needed [{0}]", blockSize);
                Error = enumTaskError.storeMepasswordErr;
                return false;
            }

            m_storage = new StorageWrapper(m_computer.Storage);
            AmtStorageBlock block = null;
            int retryTimes = 0;
            // Only an exception triggers a retry here; a normal null result ends the loop and
            // leads to block creation below. If the network check fails after an exception, the
            // method returns false at once.
            while (true)
            {
                try
                {
                    block = m_storage.GetBlock(Constant.Pds_enterprise, Constant.Pds_vendor, Constant.Pds_application, Constant.Pds_blockMEBx);
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.GetBlock", "Exception : {0}", e1.Message);
                    // Check network
                    if (CheckNetworkings() == false)
                    {
                        return false;
                    }

                    if (retryTimes == 1)
                    {
                        Error = enumTaskError.storeMepasswordErr;
                        LastErrorMessage = Properties.Resources.strStoreAdminPasswordErr;
                        return false;
                    }

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.GetBlock", "Failed. Retry after 3 seconds...");

                    retryTimes++;
                    System.Threading.Thread.Sleep(3000);
                    continue;
                }

                break;
            }

            // The counter is reset so the create and write loops each get their own two attempts.
            retryTimes = 0;
            if (block == null)
            {
                while (true)
                {
                    try
                    {
                        // A missing block is created with the maximum block size and the block
                        // GUID from m_params.
                        block = m_storage.CreateBlock(Constant.Pds_enterprise, Constant.Pds_vendor, Constant.Pds_application, Constant.Pds_blockMEBx, m_params.BlockGuidFor3PDS, Constant.Pds_maxBlockSize, false);
                    }
                    catch (Exception e1)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.CreateBlock", "Exception : {0}", e1.Message);
                        block = null;
                    }

                    if (block != null || retryTimes == 1 || CheckNetworkings() == false)
                        break;

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.CreateBlock", "Failed. Retry after 3 seconds...");

                    retryTimes++;
                    System.Threading.Thread.Sleep(3000);
                }
            }
            // This check covers both a create loop that never succeeded and a lookup that ended
            // without a block.
            if (block == null)
            {
                Error = enumTaskError.storeMepasswordErr;
                LastErrorMessage = Properties.Resources.strStoreAdminPasswordErr;
                return false;
            }

            bool ret = false;
            retryTimes = 0;
            while (true)
            {
                try
                {
                    // The write goes through m_storage, on which GetBlock or CreateBlock was just
                    // called.
                    ret = m_storage.WriteDataToBlock(blob);
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.WriteBlock", "Exception : {0}", e1.Message);
                    ret = false;
                }

                // A false return and an exception are both retried once, unless the network check
                // fails.
                if (ret || retryTimes == 1 || CheckNetworkings() == false)
                    break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "StoreAdminPasswordTask.WriteBlock", "Failed. Retry after 3 seconds...");

                retryTimes++;
                System.Threading.Thread.Sleep(3000);
            }

            if (!ret)
            {
                LastErrorMessage = Properties.Resources.strStoreAdminPasswordErr;
                Error = enumTaskError.storeMepasswordErr;
            }
            
            return ret;
        }

        /// <summary>
        /// On any recorded error, an existing storage wrapper is rolled back. Rollback exceptions
        /// are only logged, and the method still returns true.
        /// </summary>
        public override bool PostExecute()
        {
            if (Error != enumTaskError.none && m_storage != null)
            {
                try
                {
                    m_storage.RollBack();
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "m_storage.RollBack", "Exception : {0}", e1.Message);
                }
            }
            m_storage = null;

            this.m_computer = null;
            base.PostExecute();
            return true;
        }

        public override String ToString()
        {
            return Properties.Resources.strStoreAdminPasswordTaskName;
        }
    }
}

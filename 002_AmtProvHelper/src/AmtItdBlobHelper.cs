/*
 * Reads a stored data block out of an AMT device's storage area and returns it as bytes.
 * GetITDBlob() generates an account, connects to the local AMT with it, and passes the connection
 * to GetITDBlob(computer). That overload opens an AmtStorageWrapper scoped to the Pds enterprise,
 * vendor and application constants and the local system UUID, connects it, asks GetITDBlock for
 * the block named Constant.Pds_blockMEBx, and reads that block. Failures inside
 * GetITDBlob(computer)'s try block end in a null result rather than an exception reaching the
 * caller.
 */
using System;
using System.Collections;

using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;

using ManageabilityStack;

namespace AmtProvHelper
{
    /// <summary>
    /// This clss is used to get backup information from AMT.
    /// </summary>
    public class AmtItdBlobHelper
    {
        /// <summary>
        /// Get ITD block from storge magageability acount info block to get .
        /// </summary>
        /// <param name="storage">The storage interface </param>
        private static ManageabilityStack.AmtStorageBlock GetITDBlock(AmtStorageWrapper storage)
        {
            AmtStorageApplication[] apps = null;
            AmtStorageWrapper.AmtStorageStatus stt = AmtStorageWrapper.AmtStorageStatus.ok;

            try
            {
                stt = storage.GetRegisteredApplications(out apps);
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log
                    (ISBNHULogLevel.Info, "storage.GetRegisteredApplications",
                    "Exception : {0}", e.Message);

                // A thrown exception and a non-ok status end up on the same path: the catch forces
                // genericFailure so that the check below handles both.
                stt = AmtStorageWrapper.AmtStorageStatus.genericFailure;
                apps = null;
            }

            if (stt != AmtStorageWrapper.AmtStorageStatus.ok ||
                apps == null)
            {
                ISBNHULogger.GetLogger().Log
                    (ISBNHULogLevel.Warning, "storage.GetRegisteredApplications",
                    "fail to get applications err : {0}", stt.ToString());

                return null;
            }

            // Collects the handles of every registered application whose enterprise, vendor and
            // application all equal the Pds constants. More than one application can match, so the
            // search below walks the handles in order.
            ArrayList appList = new ArrayList();
            foreach (AmtStorageApplication app in apps)
            {
                if (app.Enterprise.Equals(Constant.Pds_enterprise) &&
                    app.Vendor.Equals(Constant.Pds_vendor) &&
                    app.Application.Equals(Constant.Pds_application))
                {
                    appList.Add(app.Handle);
                }
            }

            if (appList.Count == 0)
            {
                ISBNHULogger.GetLogger().Log
                    (ISBNHULogLevel.Warning, "storage.GetRegisteredApplications",
                    "fail to find app in apps");

                return null;
            }

            ManageabilityStack.AmtStorageBlock mebxBlock = null;
            try
            {
                // Walks each matching application's block list in turn and stops at the first
                // block named Constant.Pds_blockMEBx. A null or empty list is skipped. Example:
                // with handles [5, 9], where 5 has no blocks and 9 holds the MEBx block, the block
                // from 9 is returned.
                foreach (uint appHandle in appList)
                {

                    ManageabilityStack.AmtStorageBlock[] block = storage.GetBlockList(appHandle);
                    if (block == null ||
                        block.Length <= 0)
                    {
                        continue;
                    }

                    foreach (ManageabilityStack.AmtStorageBlock b in block)
                    {
                        if (b.Name.Equals(Constant.Pds_blockMEBx))
                        {
                            mebxBlock = b;
                            break;
                        }
                    }

                    if (mebxBlock != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.Info, "GetBlockList",
                    "Exception : {0}", e.Message);

                // An exception from any lookup abandons the whole search, even when later
                // applications were not yet tried, and the method returns null.
                mebxBlock = null;
            }

            if (mebxBlock == null)
            {
                ISBNHULogger.GetLogger().Log(
                    ISBNHULogLevel.Warning, "GetITDBlock", "fail to get MEBx block");
            }

            return mebxBlock;

        }




        /// <summary>
        /// Get Itd Object Blob from amt device
        /// Connet to local amt firstly using the remediation account.
        /// </summary>
        /// <returns>If succeed, the return value is the itd blob.</returns>
        public static byte[] GetITDBlob()
        {
            // The blob stays null unless a connection object comes back and reports the ready
            // state.
            byte[] blob = null;

            string username = string.Empty;
            string password = string.Empty;

            // Username and password are filled through the ref parameters and then used as the
            // credentials for the connection below.
            AmtProvUtility.GenerateRemediationAccount(ref username, ref password);
            //try connect AMT using random username/password
            ManageabilityStack.AmtSystem computer = AmtGeneralHelper.ConnectToAmt(true, string.Empty,
                16992, username, password);

            if (computer != null &&
                computer.State == AmtSystemObjState.ready)
            {
                blob = GetITDBlob(computer);
            }

            // Disconnect is called on both paths, including when computer is null or not ready.
            AmtGeneralHelper.DisconnectAmt(computer);

            return blob;
        }

        /// <summary>
        /// Get ITD Blob from the computer
        /// </summary>
        /// <param name="computer">The amt interface</param>
        /// <returns>If succeed, the return value is the itd blob.</returns>
        public static byte[] GetITDBlob(ManageabilityStack.AmtSystem computer)
        {
            AmtStorageWrapper m_storage = null;
            byte[] blob = null;

            try
            {
                // If construction throws, m_storage stays null, so the Dispose step below is
                // skipped.
                m_storage = new AmtStorageWrapper(
                    computer, Constant.Pds_enterprise, Constant.Pds_vendor, Constant.Pds_application,
                    ISBNHUUtility.GetLocalSystemUUID());

                AmtStorageWrapper.AmtStorageStatus stt = AmtStorageWrapper.AmtStorageStatus.ok;
                try
                {
                    stt = m_storage.Connect();
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.Warning, "GetITDBlob",
                        "fail to connect to block : [Exception : {0}]", e.Message);

                    // Each inner failure is logged and then rethrown as a plain Exception tagged
                    // with the failing step. The outer catch discards it and leaves blob null, so
                    // callers only ever see null.
                    throw new Exception("storage.Connect");
                }

                if (stt != AmtStorageWrapper.AmtStorageStatus.ok)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.Warning, "GetITDBlob",
                        "fail to connect to block err : {0}", stt.ToString());

                    throw new Exception("storage.Connect");
                }

                // The block lookup runs only after Connect has reported ok, because it queries the
                // same wrapper.
                ManageabilityStack.AmtStorageBlock block = GetITDBlock(m_storage);
                if (block == null)
                {
                    throw new Exception("GetITDBlock");
                }

                try
                {
                    blob = m_storage.ReadBlock(block.Handle, 4096u);
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(
                        ISBNHULogLevel.Info, "m_storage.ReadBlock",
                        "Exception : {0}", e.Message);

                    throw new Exception("storage.ReadBlock");
                }
            }
            catch (Exception)
            {
                blob = null;
            }

            // Dispose runs after both success and failure. An exception from it is logged and
            // swallowed, so it cannot replace a blob that was already read.
            if (m_storage != null)
            {
                try
                {
                    m_storage.Dispose();
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log
                        (ISBNHULogLevel.Info, "storage.Dispose()",
                        "Exception : {0}", e.Message);
                }
            }

            return blob;
        }
    }
}

/*
 * Finds or creates a named block in AMT third-party data storage and moves bytes in and out of it.
 * CreateBlock makes sure the enterprise entry and the vendor/application allocation exist, then
 * allocates the block and sets its visibility and permission groups. GetBlock only looks an
 * existing block up. Both leave the block in m_block, which WriteDataToBlock and ReadDataFromBlock
 * act on, so one of them must succeed first. ReadDataFromBlock keeps the bytes it reads for Data,
 * and the constructor clears the storage object's cache before any lookup.
 */
using System;
using System.Collections.Generic;
using ManageabilityStack;
using MelsaVex.Helper.Logger;

namespace AMTProvisionTool
{
    /// <summary>
    /// Holds at most one enterprise, storage allocation, application and block at a time, so that
    /// RollBack can undo the block the last CreateBlock or GetBlock reached and what CreateBlock
    /// added. A second call overwrites these fields, and only the latest set is rolled back.
    /// </summary>
    internal class StorageWrapper
    {
        private AmtStorage m_storage;
        /// <summary>
        /// Bytes from the last ReadDataFromBlock that reached a block; null before that, or if that
        /// block read returned null.
        /// </summary>
        private byte[] m_data;
        private AmtEnterprise m_enterprise;
        private AmtApplication m_application;
        private AmtStorageAlloc m_storageAlloc;
        private AmtStorageBlock m_block;

        public byte[] Data
        {
            get{return m_data;}
        }

        public StorageWrapper(AmtStorage storage)
        {
            this.m_storage = storage;
            this.m_storage.ClearCache();
            this.m_enterprise = null;
            this.m_application = null;
            this.m_storageAlloc = null;
            this.m_block = null;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name that returns the first match. It returns
        /// null, after logging, when the list is empty or holds no such name.
        /// </summary>
        private AmtEnterprise GetEnterprise(string enterprise)
        {
            AmtEnterprise e = null;
            AmtEnterprise[] enterprises = m_storage.GetEnterpriseEntries();
            if (enterprises == null || enterprises.Length == 0)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "No EnterpriseLists in 3PDS");
            }
            else
            {
                foreach (AmtEnterprise ent in enterprises)
                {
                    if (ent.Name.Equals(enterprise))
                    {
                        e = ent;
                        break;
                    }
                }
            }
            if (e == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "enterprise[{0}] does not exist in 3PDS", enterprise);
            }
            return e;
        }

        /// <summary>
        /// Both the application name and the vendor name must match exactly; the first such
        /// allocation wins, otherwise null is returned.
        /// </summary>
        private AmtStorageAlloc GetStorageAlloc(string vendor,
            string application)
        {
            AmtStorageAlloc apt = null;
            AmtStorageAlloc[] apts = m_storage.GetStorageAllocations();

            if (apts == null || apts.Length == 0)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "no faclEntry in AMT 3PDS");
            }
            else
            {
                String v, a;
                foreach (AmtStorageAlloc appts in apts)
                {
                    a = appts.SnrpEntryApplicationName;
                    v = appts.SnrpEntryVendorName;
                    if (a.Equals(application) && v.Equals(vendor))
                    {
                        apt = appts;
                        break;
                    }
                }
            }
            if (apt == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "vendor[{0}] application[{1}] does not exist in 3PDS",
                    vendor, application);
            }
            return apt;
        }

        public AmtStorageBlock CreateBlock(string enterprise,
            string vendor, string application,
            string blockname, Guid guid, int blockSize, bool hidden)
        {
            // Only a newly added enterprise is kept in m_enterprise, so RollBack does not
            // remove one that existed before this call.
            AmtEnterprise existingEnterprise = GetEnterprise(enterprise);
            m_enterprise = null;
            if (existingEnterprise == null)
            {
                m_enterprise = this.m_storage.AddEnterpriseEntry(enterprise);
            }
            // Fails only when the enterprise neither existed nor could be added, and in that case
            // no enterprise is held for rollback.
            if (existingEnterprise == null && m_enterprise == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "fail to add enterprise entry in 3PDS");
                return null;
            }
            AmtStorageAlloc existingAlloc = GetStorageAlloc(vendor, application);
            m_storageAlloc = null;
            if (existingAlloc == null)
            {
                // Newly added allocations are requested with a fixed size of 0x30000 (196608).
                // Like the enterprise, a reused allocation is not removed by RollBack.
                m_storageAlloc =  m_storage.AddStorageFpaclEntry(
                    vendor, application,
                    0x30000u);
            }
            // Returning here after adding a new enterprise leaves it in m_enterprise, so a
            // RollBack after this failed CreateBlock still removes that enterprise.
            if (existingAlloc == null && m_storageAlloc == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "Fail to add faclEntry of Ssg/ITDirector in 3PDS");
                return null;
            }

            // blockSize is cast to uint, so a negative size wraps, for example -1 becomes
            // 4294967295. AllocateBlock writes its result straight into m_block, replacing any
            // block held from an earlier call.
            AmtStorageWrapper.AmtStorageStatus s =  m_storage.AllocateBlock(
                enterprise, vendor, application, guid,
                blockname, (uint)blockSize, out m_block);
            // On failure the method only logs. Whatever AllocateBlock put in m_block, null or not,
            // is returned and kept for RollBack, and a non-null block returned with a non-OK
            // status gets no visibility or permission groups.
            if (m_block == null || s != AmtStorageWrapper.AmtStorageStatus.OK)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "fail to allocate block in 3PDS [{0}]",
                    s.ToString());
            }
            else
            {
                // A visibility failure is only logged as a warning, and the block is still
                // returned.
                s = m_block.SetVisibility(hidden);
                if (s != AmtStorageWrapper.AmtStorageStatus.OK)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning,
                        "StorageWrapper",
                        "fail to set the block visibility");
                }

                AmtStorageWrapper.AmtStoragePermissionsGroup rwGroup;
                AmtStorageWrapper.AmtStoragePermissionsGroup roGroup;
                // The statuses of both group additions are assigned but not checked, and only the
                // read-write group gets a member, so the read-only group is left empty.
                s = m_block.AddPermissionGroup(
                    AmtStorageWrapper.AmtStorageGroupPermission.ReadWrite,
                    "ReadWriteGroup", out rwGroup);
                s = m_block.AddPermissionGroup(
                    AmtStorageWrapper.AmtStorageGroupPermission.ReadOnly,
                    "ReadOnlyGroup", out roGroup);
                m_block.AddPermissionsGroupMembers(rwGroup,
                        new uint[] { 0xFFFFFFF1u });
            }
            return m_block;
        }

        /// <summary>
        /// The application is only looked up, so RollBack leaves it. If no block matches, m_block
        /// becomes null, so the result is never a block from an earlier call.
        /// </summary>
        public AmtStorageBlock GetBlock(string enterprise,
            string vendor, string application, string blockname)
        {
            // Returning here happens before m_block is cleared, so later writes, reads and
            // RollBack still act on the block held from an earlier call, if any.
            AmtApplication app = m_storage.LocateApplication(enterprise, vendor, application);
            if (app == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "No block in 3PDS");
                return null;
            }
            m_block = null;
            AmtStorageBlock[] blocks = m_storage.GetStorageBlocks(app);
            if (blocks == null || blocks.Length == 0)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "No block in 3PDS");
            }
            else
            {
                // The first block whose name matches exactly and case-sensitively is taken.
                foreach (AmtStorageBlock block in blocks)
                {
                    if (block.Name.Equals(blockname))
                    {
                        m_block = block;
                        break;
                    }
                }
            }
            return m_block;
        }
        /// <summary>
        /// Removes items in the reverse of the order CreateBlock adds them: block, then allocation,
        /// then application, then enterprise. Each field is set to null after removal, so a second
        /// RollBack removes nothing. Removal results are not checked, and the method returns true
        /// in every case.
        /// </summary>
        public bool RollBack()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                "StorageWrapper",
                "Try to rollback the 3PDS operations...");
            if (m_block != null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "Remove block {0}", m_block.Name);
                m_block.Remove();
                m_block = null;
            }
            if (m_storageAlloc != null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "Remove storageAlloc");
                m_storage.RemoveStorageFpaclEntry(m_storageAlloc);
                m_storageAlloc = null;
            }
            if (m_application != null)
            {
                // Remove The Application
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "Remove application {0}/{1}/{2}",
                    m_application.EnterpriseName,
                    m_application.ApplicationName,
                    m_application.VendorName);
                m_storage.RemoveApplication(m_application);
                m_application = null;
            }

            if (m_enterprise != null)
            {
                // Remove Enterprise Entry
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                    "StorageWrapper",
                    "Remove enterprise {0}",
                    m_enterprise.Name);
                m_storage.RemoveEnterpriseEntry(m_enterprise);
                m_enterprise = null;
            }
            return true;
        }
        /// <summary>
        /// Returns false without writing when no block is held. Otherwise it logs the status and
        /// returns true only for OK.
        /// </summary>
        public bool WriteDataToBlock(byte[] data)
        {
            if (m_block == null)
            {
                return false;
            }
            AmtStorageWrapper.AmtStorageStatus sta = m_block.WriteBlock(data);
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info,
                   "StorageWrapper",
                   "WriteDataToBlock [{0}]", sta.ToString());
            return (sta == AmtStorageWrapper.AmtStorageStatus.OK);
        }
        /// <summary>
        /// Returns the number of bytes read and keeps them in Data, for example 512 for a 512-byte
        /// block. It returns 0 with no block, for a null read or for an empty block, so 0 alone
        /// does not tell these apart. With no block, m_data keeps its earlier value.
        /// </summary>
        public int ReadDataFromBlock()
        {
            if (m_block == null)
            {
                return 0;
            }
            m_data = m_block.ReadBlock();
            if (m_data != null)
            {
                return m_data.Length;
            }
            return 0;
        }
    }
}

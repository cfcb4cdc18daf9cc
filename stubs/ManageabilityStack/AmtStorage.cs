// Stand-in for the AMT SDK's third party data storage (3PDS): enterprises, FPACL allocations, applications and
// their blocks, held by the simulated AmtDevice; the administration service (AmtStorage) and the application
// session (AmtStorageWrapper).
using System;
using System.Collections.Generic;

namespace ManageabilityStack
{
    public class AmtEnterprise
    {
        public string Name { get; internal set; }
    }

    public class AmtStorageAlloc
    {
        public string SnrpEntryVendorName { get; internal set; }
        public string SnrpEntryApplicationName { get; internal set; }
        public uint Size { get; internal set; }
    }

    public class AmtApplication
    {
        public string EnterpriseName { get; internal set; }
        public string VendorName { get; internal set; }
        public string ApplicationName { get; internal set; }
        internal uint Handle;
        internal List<AmtStorageBlock> Blocks = new List<AmtStorageBlock>();
    }

    public class AmtStorageApplication
    {
        public string Enterprise { get; internal set; }
        public string Vendor { get; internal set; }
        public string Application { get; internal set; }
        public uint Handle { get; internal set; }
    }

    public class AmtStorageBlock
    {
        internal AmtApplication Owner;
        internal Guid Access;
        internal uint Size;
        internal byte[] Data = new byte[0];
        internal bool Hidden;
        internal List<AmtStorageWrapper.AmtStoragePermissionsGroup> Groups = new List<AmtStorageWrapper.AmtStoragePermissionsGroup>();

        public string Name { get; internal set; }
        public uint Handle { get; internal set; }

        public AmtStorageWrapper.AmtStorageStatus SetVisibility(bool hidden)
        {
            Hidden = hidden;
            return AmtStorageWrapper.AmtStorageStatus.OK;
        }

        public AmtStorageWrapper.AmtStorageStatus AddPermissionGroup(AmtStorageWrapper.AmtStorageGroupPermission permission,
            string name, out AmtStorageWrapper.AmtStoragePermissionsGroup group)
        {
            group = new AmtStorageWrapper.AmtStoragePermissionsGroup { Name = name, Permission = permission };
            Groups.Add(group);
            return AmtStorageWrapper.AmtStorageStatus.OK;
        }

        public AmtStorageWrapper.AmtStorageStatus AddPermissionsGroupMembers(AmtStorageWrapper.AmtStoragePermissionsGroup group, uint[] members)
        {
            if (group == null || !Groups.Contains(group))
            {
                return AmtStorageWrapper.AmtStorageStatus.badArguments;
            }
            group.Members.AddRange(members);
            return AmtStorageWrapper.AmtStorageStatus.OK;
        }

        public void Remove()
        {
            Owner.Blocks.Remove(this);
        }

        /// <summary>Replaces the block's data; it must fit the block's size.</summary>
        public AmtStorageWrapper.AmtStorageStatus WriteBlock(byte[] data)
        {
            if (data == null || data.Length > Size)
            {
                return AmtStorageWrapper.AmtStorageStatus.badArguments;
            }
            Data = (byte[])data.Clone();
            return AmtStorageWrapper.AmtStorageStatus.OK;
        }

        public byte[] ReadBlock()
        {
            return (byte[])Data.Clone();
        }
    }

    /// <summary>The 3PDS administration of a session.</summary>
    public class AmtStorage : AmtService
    {
        internal AmtStorage(AmtSystem system) : base(system)
        {
        }

        public void ClearCache()
        {
        }

        public AmtEnterprise[] GetEnterpriseEntries()
        {
            return System.Device.Enterprises.ToArray();
        }

        public AmtEnterprise AddEnterpriseEntry(string name)
        {
            AmtEnterprise e = new AmtEnterprise { Name = name };
            System.Device.Enterprises.Add(e);
            return e;
        }

        public void RemoveEnterpriseEntry(AmtEnterprise enterprise)
        {
            System.Device.Enterprises.Remove(enterprise);
        }

        public AmtStorageAlloc[] GetStorageAllocations()
        {
            return System.Device.Allocations.ToArray();
        }

        public AmtStorageAlloc AddStorageFpaclEntry(string vendor, string application, uint size)
        {
            AmtStorageAlloc a = new AmtStorageAlloc { SnrpEntryVendorName = vendor, SnrpEntryApplicationName = application, Size = size };
            System.Device.Allocations.Add(a);
            return a;
        }

        public void RemoveStorageFpaclEntry(AmtStorageAlloc alloc)
        {
            System.Device.Allocations.Remove(alloc);
        }

        /// <summary>
        /// Allocates a named block for an application of a registered enterprise that has an allocation
        /// (FPACL entry) with room left; the application is registered with its first block.
        /// </summary>
        public AmtStorageWrapper.AmtStorageStatus AllocateBlock(string enterprise, string vendor, string application,
            Guid access, string blockName, uint size, out AmtStorageBlock block)
        {
            block = null;
            AmtDevice d = System.Device;
            AmtStorageAlloc alloc = d.Allocations.Find(a => a.SnrpEntryVendorName == vendor && a.SnrpEntryApplicationName == application);
            if (!d.Enterprises.Exists(e => e.Name == enterprise) || alloc == null)
            {
                return AmtStorageWrapper.AmtStorageStatus.notRegistered;
            }
            AmtApplication app = LocateApplication(enterprise, vendor, application);
            uint used = 0;
            if (app != null)
            {
                if (app.Blocks.Exists(b => b.Name == blockName))
                {
                    return AmtStorageWrapper.AmtStorageStatus.badArguments;
                }
                app.Blocks.ForEach(b => used += b.Size);
            }
            if (used + size > alloc.Size)
            {
                return AmtStorageWrapper.AmtStorageStatus.notEnoughStorage;
            }
            if (app == null)
            {
                app = new AmtApplication { EnterpriseName = enterprise, VendorName = vendor, ApplicationName = application, Handle = d.NextHandle++ };
                d.Applications.Add(app);
            }
            block = new AmtStorageBlock { Owner = app, Name = blockName, Access = access, Size = size, Handle = d.NextHandle++ };
            app.Blocks.Add(block);
            return AmtStorageWrapper.AmtStorageStatus.OK;
        }

        public AmtApplication LocateApplication(string enterprise, string vendor, string application)
        {
            return System.Device.Applications.Find(a => a.EnterpriseName == enterprise && a.VendorName == vendor && a.ApplicationName == application);
        }

        public AmtStorageBlock[] GetStorageBlocks(AmtApplication application)
        {
            return application.Blocks.ToArray();
        }

        public void RemoveApplication(AmtApplication application)
        {
            System.Device.Applications.Remove(application);
        }
    }

    /// <summary>A 3PDS session of one application (enterprise, vendor, application) over an AmtSystem.</summary>
    public class AmtStorageWrapper : IDisposable
    {
        /// <summary>Storage call result; OK, ok, success and ERROR_SUCCESS are one value.</summary>
        public enum AmtStorageStatus
        {
            OK = 0,
            ok = 0,
            success = 0,
            ERROR_SUCCESS = 0,
            genericFailure,
            badArguments,
            notRegistered,
            notEnoughStorage,
            ERROR_HARDWARE
        }

        public enum AmtStorageGroupPermission
        {
            ReadOnly,
            ReadWrite
        }

        public class AmtStoragePermissionsGroup
        {
            public string Name { get; internal set; }
            public AmtStorageGroupPermission Permission { get; internal set; }
            internal List<uint> Members = new List<uint>();
        }

        private AmtSystem _system;
        private bool _connected;

        /// <summary>
        /// This stub ignores the enterprise, vendor, application and access arguments and keeps
        /// only the system, so the session is bound to no application: GetRegisteredApplications,
        /// GetBlockList and ReadBlock reach the blocks of every application on the device, whereas
        /// a real third party storage session opens the storage as the one application it names.
        /// </summary>
        public AmtStorageWrapper(AmtSystem system, string enterprise, string vendor, string application, Guid access)
        {
            _system = system;
        }

        /// <summary>Opens the session; the AmtSystem must be connected.</summary>
        public AmtStorageStatus Connect()
        {
            _connected = _system != null && _system.State == AmtSystemObjState.Connected;
            return _connected ? AmtStorageStatus.OK : AmtStorageStatus.genericFailure;
        }

        public AmtStorageStatus GetRegisteredApplications(out AmtStorageApplication[] applications)
        {
            applications = null;
            if (!_connected)
            {
                return AmtStorageStatus.genericFailure;
            }
            applications = _system.Device.Applications.ConvertAll(a => new AmtStorageApplication
                { Enterprise = a.EnterpriseName, Vendor = a.VendorName, Application = a.ApplicationName, Handle = a.Handle }).ToArray();
            return AmtStorageStatus.OK;
        }

        public AmtStorageBlock[] GetBlockList(uint applicationHandle)
        {
            AmtApplication app = Session.Applications.Find(a => a.Handle == applicationHandle);
            if (app == null)
            {
                throw new ArgumentException("no application with handle " + applicationHandle);
            }
            return app.Blocks.ToArray();
        }

        /// <summary>Reads at most length bytes of the block's data.</summary>
        public byte[] ReadBlock(uint blockHandle, uint length)
        {
            foreach (AmtApplication app in Session.Applications)
            {
                AmtStorageBlock block = app.Blocks.Find(b => b.Handle == blockHandle);
                if (block != null)
                {
                    byte[] data = new byte[Math.Min(length, (uint)block.Data.Length)];
                    Array.Copy(block.Data, data, data.Length);
                    return data;
                }
            }
            throw new ArgumentException("no block with handle " + blockHandle);
        }

        public void Dispose()
        {
            _connected = false;
        }

        private AmtDevice Session
        {
            get
            {
                if (!_connected)
                {
                    throw new InvalidOperationException("storage session is not connected");
                }
                return _system.Device;
            }
        }
    }
}

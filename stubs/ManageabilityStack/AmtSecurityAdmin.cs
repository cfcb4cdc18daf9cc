// Stand-in for the AMT SDK's security administration service: the user ACL entries, the enabled redirection
// interfaces, VPN routing and environment detection of the simulated AmtDevice. Admin sessions only.
using System;
using System.Collections.Generic;

namespace ManageabilityStack.AmtSecurityAdmin
{
    public enum AmtUserAclRealm
    {
        HwInfo,
        RoundTripTime,
        FileMemoryInfo,
        Environment,
        OsNetworkState,
        WatchDog,
        PowerControl,
        ResetAndBoot,
        WatchDogHeartBeat
    }

    public enum AccessPermissionType
    {
        All
    }

    public enum AmtUserAclType
    {
        Digest,
        KerberosExplicitOrEnterprise
    }

    public class AmtUserAcl
    {
        public AmtUserAcl(string username, string password, AccessPermissionType permission, AmtUserAclRealm[] realms)
        {
            Username = username;
            Password = password;
            AccessPermission = permission;
            Realms = realms;
        }

        public string Username { get; set; }
        public string Password { get; set; }
        public string PasswordDigest { get; set; }
        public AmtUserAclType Type { get; set; }
        public AccessPermissionType AccessPermission { get; set; }
        public AmtUserAclRealm[] Realms { get; set; }

        /// <summary>The entry as the firmware reports it: no password.</summary>
        internal AmtUserAcl Reported()
        {
            AmtUserAcl copy = (AmtUserAcl)MemberwiseClone();
            copy.Password = null;
            copy.Realms = (AmtUserAclRealm[])Realms?.Clone();
            return copy;
        }
    }

    public class EnabledInterfaces
    {
        public bool SerialOverLAN { get; set; }
        public bool IdeRedirection { get; set; }
    }

    public class SecurityAdminService : AmtService
    {
        internal SecurityAdminService(AmtSystem system) : base(system)
        {
        }

        /// <summary>Lists the user entries (not the admin), without their passwords.</summary>
        public AmtCallStatus GetUserAclEntries(out AmtUserAcl[] entries)
        {
            entries = null;
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            entries = System.Device.Users.ConvertAll(u => u.Reported()).ToArray();
            return AmtCallStatus.Success;
        }

        /// <summary>
        /// Replaces all user entries. An entry without a password keeps the password of the user of that name;
        /// a new user needs one, and a name may occur once.
        /// </summary>
        public AmtCallStatus ResetUserAclEntriesEx(AmtUserAcl[] entries)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            AmtDevice d = System.Device;
            List<AmtUserAcl> users = new List<AmtUserAcl>();
            foreach (AmtUserAcl e in entries ?? new AmtUserAcl[0])
            {
                AmtUserAcl old = d.FindUser(e.Username);
                string password = e.Password ?? old?.Password;
                if (string.IsNullOrEmpty(e.Username) || d.IsAdmin(e.Username) || password == null)
                {
                    return AmtCallStatus.AMT_INVALID_REQUEST;
                }
                if (users.Exists(u => string.Equals(u.Username, e.Username, StringComparison.OrdinalIgnoreCase)))
                {
                    return AmtCallStatus.DuplicateKeyEntry;
                }
                AmtUserAcl stored = e.Reported();
                stored.Password = password;
                users.Add(stored);
            }
            d.Users = users;
            return AmtCallStatus.Success;
        }

        /// <summary>Changes an existing user entry (its password when one is given, its realms and type).</summary>
        public AmtCallStatus UpdateUserAclEntry(AmtUserAcl entry)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            AmtUserAcl stored = System.Device.FindUser(entry.Username);
            if (stored == null)
            {
                return AmtCallStatus.AMT_INVALID_REQUEST;
            }
            if (entry.Password != null)
            {
                stored.Password = entry.Password;
            }
            stored.Realms = (AmtUserAclRealm[])entry.Realms?.Clone();
            stored.AccessPermission = entry.AccessPermission;
            stored.Type = entry.Type;
            return AmtCallStatus.Success;
        }

        /// <summary>Sets the admin account's name and password.</summary>
        public AmtCallStatus SetAdminAclEntry(string username, string password)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            // Any non-empty name and password are accepted here, whereas Intel AMT firmware
            // requires the admin password to be a strong one (a minimum length, with upper and
            // lower case letters, digits and other characters) and refuses a weak one.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return AmtCallStatus.AMT_INVALID_REQUEST;
            }
            System.Device.AdminUser = username;
            System.Device.AdminPassword = password;
            return AmtCallStatus.Success;
        }

        public EnabledInterfaces GetEnabledInterfaces()
        {
            if (!System.IsAdmin)
            {
                throw new UnauthorizedAccessException("admin session needed");
            }
            EnabledInterfaces i = System.Device.Interfaces;
            return new EnabledInterfaces { SerialOverLAN = i.SerialOverLAN, IdeRedirection = i.IdeRedirection };
        }

        public AmtCallStatus SetEnabledInterfaces(EnabledInterfaces interfaces)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            System.Device.Interfaces = new EnabledInterfaces { SerialOverLAN = interfaces.SerialOverLAN, IdeRedirection = interfaces.IdeRedirection };
            return AmtCallStatus.Success;
        }

        public AmtCallStatus EnableVpnRouting(bool enable)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            System.Device.VpnRouting = enable;
            return AmtCallStatus.Success;
        }

        public AmtCallStatus GetEnvironmentDetection(out EnvironmentDetectionType environment)
        {
            environment = null;
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            environment = System.Device.EnvironmentDetection.Copy();
            return AmtCallStatus.Success;
        }

        public AmtCallStatus SetEnvironmentDetection(EnvironmentDetectionType environment)
        {
            if (!System.IsAdmin)
            {
                return AmtCallStatus.NotPermitted;
            }
            System.Device.EnvironmentDetection = environment.Copy();
            return AmtCallStatus.Success;
        }
    }
}

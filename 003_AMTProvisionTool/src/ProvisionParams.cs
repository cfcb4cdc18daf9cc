/*
 * Holds the state of a provisioning run: result flags, accounts, passwords and network details,
 * read and written through properties. Flags and secrets are kept under the single
 * CommonDef.RegCommon/KeyAPSettings registry key, so they outlive this object and are shared by
 * every instance. Secrets get an "ITD:" prefix, are encoded as UTF-16 and passed through
 * AmtProvUtility.ProtectData before storage, and getters undo these steps in reverse order. Other
 * members hold per-instance fields, some generated lazily on first read, or forward to static
 * sources such as CommonDef NIC settings and AmtProvisionWrapper. A secret getter finds something
 * only after a setter or another writer has stored that registry value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Management;

using MelsaVex.Helper.Logger;
using System.Security.Cryptography;
using MelsaVex.Helper.Client;
using MelsaVex.Helper.Utility;


namespace AMTProvisionTool
{
    /// <summary>
    /// Two instances see the same registry-backed and static values but keep separate cached
    /// fields, so an account or overwrite choice set on one instance is not seen by another.
    /// </summary>
    public class ProvisionParams
    {
        #region Provision results
        /// <summary>
        /// True only when the registry value holds a boxed int equal to 1. A missing value, any
        /// other number, or a value of another type reads as false.
        /// </summary>
        public bool GeneralProvision
        {
            get
            {
                bool bResult = false;

                try
                {
                    object objResult = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueGeneralProvisionJobResult);

                    if (null != objResult)
                    {
                        // The unboxing cast throws if the stored value is not an int, for example
                        // the string "1", and the catch turns that into false. Stored 1 gives
                        // true, stored 0 or 2 gives false.
                        bResult = (1 == (int)objResult);
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                }

                return bResult;
            }
            set
            {
                // Writes 1 or 0 as an int, which is the only form the getter's cast accepts, so a
                // set followed by a get returns the same flag.
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueGeneralProvisionJobResult, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Same int-flag pattern as GeneralProvision, but kept in its own registry value, so each
        /// result flag is read and written on its own.
        /// </summary>
        public bool MontevinaProvision
        {
            get
            {
                bool bResult = false;

                try
                {
                    object objResult = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueMontenivaProvisionJobResult);

                    if (null != objResult)
                    {
                        bResult = (1 == (int)objResult);
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                }

                return bResult;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueMontenivaProvisionJobResult, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Returns true only when ValueWirelessSecurityIssue holds the int 1, and false when the
        /// value is missing or unreadable.
        /// </summary>
        public bool IsWirelessSecure
        {
            get
            {
                bool bResult = false;            // has wireless security issue.

                try
                {
                    object objResult = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueWirelessSecurityIssue);

                    if (null != objResult)
                    {
                        bResult = (1 == (int)objResult);
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                }

                return bResult;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueWirelessSecurityIssue, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Same int-flag pattern, stored under ValueCalpellaProvisionJobResult.
        /// </summary>
        public bool CalpellaProvision
        {
            get
            {
                bool bResult = false;

                try
                {
                    object objResult = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueCalpellaProvisionJobResult);

                    if (null != objResult)
                    {
                        bResult = (1 == (int)objResult);
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                }

                return bResult;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueCalpellaProvisionJobResult, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Same int-flag pattern, stored under ValueIntelPROSetProvisionJobResult.
        /// </summary>
        public bool IntelPROSetProvision
        {
            get
            {
                bool bResult = false;

                try
                {
                    object objResult = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueIntelPROSetProvisionJobResult);

                    if (null != objResult)
                    {
                        bResult = (1 == (int)objResult);
                    }
                }
                catch (Exception ex)
                {
                    bResult = false;
                }

                return bResult;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueIntelPROSetProvisionJobResult, value ? 1 : 0);
            }
        }
        #endregion


        #region Provision parameters

        /// <summary>
        /// Kept in memory only and null until a caller assigns it. Nothing here reads or writes it
        /// to the registry.
        /// </summary>
        private byte[] m_existingITDBlob;
        /// <summary>
        /// Amt ITD blob currently available in ACU
        /// used for archival purpose only.
        /// </summary>
        public byte[] ExistingITDBlob
        {
            get
            {
                return m_existingITDBlob;
            }

            set
            {
                m_existingITDBlob = value;
            }
        }

        private string m_loggedOnAccountInPreviousSteps = string.Empty;
        /// <summary>
        /// Goes straight to the registry on every access, so the value survives restarts. Returns
        /// null when the value is absent or is not a string.
        /// </summary>
        public string LoggedOnAccountInPreviousSteps
        {
            get
            {
                return RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueLoggedOnAccountInPreviousSteps) as string;
            }
            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueLoggedOnAccountInPreviousSteps, value);
            }
        }


        /// <summary>
        /// Starts as a non-null default instance. The setter replaces the object as a whole and
        /// does not reject null.
        /// </summary>
        AmtCurrentSettingsParam m_amtCurrentSettings = new AmtCurrentSettingsParam();
        /// <summary>
        /// amt fw settings files are existing we archieve the settings file to Settings/<some times>
        /// </summary>
        public AmtCurrentSettingsParam AmtCurrentSettings
        {
            get
            {
                return m_amtCurrentSettings;
            }

            set
            {
                m_amtCurrentSettings = value;
            }
        }

        /// <summary>
        /// This flag and the two that follow live in memory only, default to false and are lost
        /// when the instance is discarded.
        /// </summary>
        bool m_bOverwriteCurrentAmtSettings = false;
        /// <summary>
        /// user chooses to overwrite the current AMT settings
        /// </summary>
        public bool OverwriteCurrentAmtSettings
        {
            get
            {
                return m_bOverwriteCurrentAmtSettings;
            }

            set
            {
                m_bOverwriteCurrentAmtSettings = value;
            }
        }

        bool m_bOverwriteCurrentMontenivaSettings = false;
        /// <summary>
        /// user chooses to overwrite the current Montediva settings
        /// </summary>
        public bool OverwriteCurrentMontenivaSettings
        {
            get
            {
                return m_bOverwriteCurrentMontenivaSettings;
            }

            set
            {
                m_bOverwriteCurrentMontenivaSettings = value;
            }
        }

        bool m_bOverwriteCurrentCalpellaSettings = false;
        /// <summary>
        /// user chooses to overwrite the current calpella settings
        /// </summary>
        public bool OverwriteCurrentCalpellaSettings
        {
            get
            {
                return m_bOverwriteCurrentCalpellaSettings;
            }

            set
            {
                m_bOverwriteCurrentCalpellaSettings = value;
            }
        }

        /// <summary>
        /// amt is enabled on the platform
        /// </summary>
        public bool AmtEnabled
        {
            get
            {
                // Read live from AmtProvisionWrapper on every call. There is no setter and no
                // caching.
                return AmtProvisionWrapper.AmtEnabled;
            }
        }

        /// <summary>
        /// Usb thumb drive letter
        /// </summary>
        public string UsbThumbDriveLetter
        {
            get
            {
                // Returns null when the registry value is missing or is not a string.
                return RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueUsbDriveLetter) as string;
            }

            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueUsbDriveLetter, value);
            }
        }

        /// <summary>
        /// Save Amt admin password to 3PDS, if not, it will be saved to registry (encrypted using DPAPI)
        /// </summary>
        public bool SaveAdminpasswordTo3PDS
        {
            // Stored as text, not as a bool. A missing or empty value reads as false and is left
            // in place.
            get
            {
                bool bRet = false;            // default is false.

                string strTemp = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueSaveAdminpasswordTo3PDS) as string;

                if (!string.IsNullOrEmpty(strTemp))
                {
                    // Compared in lower case because the setter writes bool.ToString(), which
                    // produces "True" or "False".
                    if (strTemp.ToLower().Equals("true"))
                    {
                        bRet = true;
                    }
                    else if (strTemp.ToLower().Equals("false"))
                    {
                        bRet = false;
                    }
                    else
                    {
                        // Any other text, such as "yes", is overwritten with "false" so the next
                        // read finds a known value. This read still returns false.
                        RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueSaveAdminpasswordTo3PDS, "false");
                    }
                }

                return bRet;
            }

            set
            {
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueSaveAdminpasswordTo3PDS, value.ToString());
            }
        }

        /// <summary>
        /// 3PDS AMT Admin Password
        /// </summary>
        public byte[] Amt3PDSPassword
        {
            // Stored blob flow: unprotect, check that it starts with the UTF-16 bytes of "ITD:",
            // then return the bytes after that prefix. For an unprotected buffer of 8 + n bytes
            // with a matching prefix, the result is the last n bytes. Every failure returns null.
            get
            {
                byte[] pdsPasswordArry = null;

                byte[] tempBlob = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.Value3PdsPassword) as byte[];
                // A missing value, or one that is not a byte array, stops here before any
                // unprotect call.
                if ((null == tempBlob) || (tempBlob.Length == 0))
                {
                    return null;
                }

                //unprotect it!
                byte[] unProtectedData = AmtProvUtility.UnprotectData(tempBlob, DataProtectionScope.CurrentUser);
                if ((null == unProtectedData) || (unProtectedData.Length == 0))
                {
                    return null;
                }

                UnicodeEncoding uEif = new UnicodeEncoding();
                // UnicodeEncoding writes UTF-16 little-endian with two bytes per character, so the
                // four-character tag is 8 bytes.
                byte[] tag = uEif.GetBytes("ITD:");               
                // The buffer must be strictly longer than the tag. A stored password of zero
                // bytes, which is exactly 8 bytes in total, reads back as null rather than as an
                // empty array.
                if (unProtectedData.Length <= tag.Length)
                {
                    return null;
                }

                // Compared byte by byte, so the tag match is case-sensitive here, unlike the
                // string-based getters further down.
                for (int index = 0; index < tag.Length; index++)
                {
                    if (tag[index] != unProtectedData[index])
                    {
                        return null;
                    }
                }

                // strip the "ITD:" from the decrypted array,
                pdsPasswordArry = new byte[unProtectedData.Length - tag.Length];
                // Copies the bytes after the tag, shifting each index down by the tag length. Byte
                // 8 becomes result byte 0.
                for (int index = tag.Length; index < unProtectedData.Length; index++)
                {
                    pdsPasswordArry[index - tag.Length] = unProtectedData[index];
                }

                return (pdsPasswordArry);
             }
            set
            {
                //add ITD tag here, so that we can use this to authenticate against AMT
                UnicodeEncoding uEif = new UnicodeEncoding();
                byte[] tag = uEif.GetBytes("ITD:");
                // The buffer is the tag followed by the raw password bytes. A null value throws on
                // value.Length before anything is written.
                byte[] strToBeEncrypted = new byte[tag.Length + value.Length];      
                tag.CopyTo(strToBeEncrypted, 0);
                value.CopyTo(strToBeEncrypted, tag.Length);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.CurrentUser);
                // Protected with CurrentUser scope, the same scope the getter passes to
                // UnprotectData.
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.Value3PdsPassword, ProtectedData);
            }
        }

        /// <summary>
        /// Generated lazily on the first read and then cached for this instance. It is not
        /// persisted here, so a new instance generates a different account.
        /// </summary>
        AmtAccountParam m_amtRemediationAccount = null;
        /// <summary>
        /// Remediation Account
        /// </summary>
        public AmtAccountParam RemediationAccount
        {
            get
            {
                if (null == m_amtRemediationAccount)
                {
                    // generate a random admin name and password
                    string strName = string.Empty;
                    string strPassword = string.Empty;

                    // GenerateRemediationAccount fills both strings through ref. The pair is
                    // wrapped with enumAccountType.remediation.
                    AmtProvUtility.GenerateRemediationAccount(ref strName, ref strPassword);

                    // Assigning null through the setter clears the cache, so the next read
                    // generates a new account.
                    m_amtRemediationAccount = new AmtAccountParam(enumAccountType.remediation, strName, strPassword);
                }

                return m_amtRemediationAccount;
            }

            set
            {
                m_amtRemediationAccount = value;
            }
        }

        /// <summary>
        /// AMT Agent Presence Account
        /// </summary>
        AmtAccountParam m_amtAgentPresenceAccount = null;
        /// <summary>
        /// The getter never reads the registry value that the setter writes. It returns the cached
        /// account, or generates one with enumAccountType.agentPresence if none is cached.
        /// </summary>
        public AmtAccountParam AgentPresenceAccount
        {
            get
            {
                if (null == m_amtAgentPresenceAccount)
                {
                    // generate a random admin name and password
                    string strName = string.Empty;
                    string strPassword = string.Empty;

                    AmtProvUtility.GenerateAgentPresenceAccount(ref strName, ref strPassword);
                    m_amtAgentPresenceAccount = new AmtAccountParam(enumAccountType.agentPresence, strName, strPassword);
                }

                return m_amtAgentPresenceAccount;
            }

            set
            {
                //add ITD tag here, so that we can use this to authenticate against AMT
                string tagAdminAccount = "ITD:" + value.Name + ":" + value.Password;

                UnicodeEncoding uEif = new UnicodeEncoding();
                byte[] strToBeEncrypted = uEif.GetBytes(tagAdminAccount);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.LocalMachine);
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAgentPresenceAccount, ProtectedData);

                // The cache is updated only after the registry write. If protection or the write
                // throws, the previously cached account stays in place.
                m_amtAgentPresenceAccount = value;   
            }
        }

        /// <summary>
        /// only save ITD password in memory, used for troubleshooting purpose after reboot
        /// </summary>
        /// <param name="password"></param>
        public void SetITDAccountPasswordInMem(string password)
        {
            // Builds a monitor-type account from the fixed CommonDef.ITDAccount name and the given
            // password, and caches it in this instance only.
            m_ITDAccount = new AmtAccountParam(enumAccountType.monitor, CommonDef.ITDAccount, password);
            // Deleting the persisted copy means a new instance's ITDAccount getter finds no
            // registry value and returns null. Only this instance keeps the account.
            RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueITDAccount);
        }

        /// <summary>
        /// ITD Admin Account
        /// </summary>
        AmtAccountParam m_ITDAccount = null;
        /// <summary>
        /// Reads the cache first. Otherwise it decodes a protected "ITD:name:password" string from
        /// the registry and caches the result. The setter writes the same format, with the name in
        /// lower case.
        /// </summary>
        public AmtAccountParam ITDAccount
        {
            get
            {             
                // A cached account, including one from SetITDAccountPasswordInMem, always wins,
                // and the registry is not reread.
                if (null != m_ITDAccount)
                {
                    return m_ITDAccount;
                }

                byte[] tempBlob = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueITDAccount) as byte[];
                if ((null == tempBlob) || (tempBlob.Length == 0))
                {
                    return null;
                }

                //unprotect it!
                byte[] unProtectedData = AmtProvUtility.UnprotectData(tempBlob, DataProtectionScope.CurrentUser);
                if ((null == unProtectedData) || (unProtectedData.Length == 0))
                {
                    return null;
                }

                UnicodeEncoding uEif = new UnicodeEncoding();
                string tempString = string.Empty;
                try
                {
                    // Decodes the unprotected bytes as UTF-16, the inverse of the GetBytes call in
                    // the setter.
                    tempString = uEif.GetString(unProtectedData);
                    if (string.IsNullOrEmpty(tempString))
                    {
                        return null;
                    }

                    // ITD:<admin name>:<password>;
                    char[] charSep = { ':' };
                    // Example: "ITD:Admin:pw" splits into ["ITD", "Admin", "pw"].
                    string[] tagAdminAccount = tempString.Split(charSep);
                    // Exactly three parts are required. A password containing a colon, such as
                    // "p:w", gives four parts and the getter returns null.
                    if (3 != tagAdminAccount.Length)
                    {
                        return null;
                    }

                    // The tag check ignores case, so "itd:admin:pw" is also accepted.
                    if (!tagAdminAccount[0].ToUpper().Equals("ITD"))
                    {
                        return null;
                    }

                    // The name is lower-cased, so the example above yields name "admin" and
                    // password "pw". Caching it here means later reads skip the registry.
                    m_ITDAccount = new AmtAccountParam(enumAccountType.monitor, tagAdminAccount[1].ToLower(), tagAdminAccount[2]);
                }
                catch (Exception excep)
                {
                    // After a logged exception m_ITDAccount is still null, so the getter returns
                    // null and the next call tries the registry again.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ITDAccount", "exception : {0}",excep.Message);
                }

                return m_ITDAccount;
            }

            set
            {
                // The cache is updated before persisting. If encoding, protection or the registry
                // write throws, the new account is still held in memory. A null value is cached
                // first and then throws on value.Name.
                m_ITDAccount = value;

                //add ITD tag here, so that we can use this to authenticate against AMT
                string tagAdminAccount = "ITD:" + string.Format("{0}:{1}",value.Name.ToLower(), value.Password);

                UnicodeEncoding uEif = new UnicodeEncoding();
                //unconvert to a byte stream so that the data can be encrypted
                byte[] strToBeEncrypted = uEif.GetBytes(tagAdminAccount);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.CurrentUser);
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueITDAccount, ProtectedData);
            }
        }

        /// <summary>
        /// Kept in memory only. Starts at 0 and has no range check, so negative values are
        /// accepted.
        /// </summary>
        int m_nDelayedSeconds = 0;
        /// <summary>
        /// number of seconds to wait before determine if amt provisioning is succeed or not.
        /// </summary>
        public int DelayedSeconds
        {
            get
            {
                return m_nDelayedSeconds;
            }
            set
            {
                m_nDelayedSeconds = value;
            }
        }

        /// <summary>
        /// Reflector server information.
        /// </summary>
        public ReflectorParam Reflector
        {
            // Queries ReflectorSeekerWrapper on every read and builds a new ReflectorParam each
            // time. Returns null when no reflector is registered.
            get
            {
                string strUrl = string.Empty;
                int nWait = 0;

                if (ReflectorSeekerWrapper.GetRegisteredReflector(out strUrl, out nWait))
                {
                    return new ReflectorParam(strUrl, nWait);
                }

                return null;
            }
        }

        /// <summary>
        /// Both NIC-setting properties return the current static CommonDef objects, so any change
        /// made there is seen through every instance.
        /// </summary>
        public AmtProvUtility.AmtNetworkSettings AmtWiredNicSetting
            {
            get { return CommonDef.AmtWiredNicSettings; }
        }

        public AmtProvUtility.AmtNetworkSettings AmtWirelessNicSetting
        {
            get { return CommonDef.AmtWirelessNicSettings; }
        }

        /// <summary>
        /// A default instance, held in memory only and replaced as a whole by the setter.
        /// </summary>
        AmtMEBxPasswordPair m_amtMEBxPasswords = new AmtMEBxPasswordPair();
        /// <summary>
        /// AMT AMT, ME and admin password
        /// </summary>
        public AmtMEBxPasswordPair AmtMEBxPasswords
        {
            get
            {
                return m_amtMEBxPasswords;
            }

            set
            {
                m_amtMEBxPasswords = value;
            }
        }

        /// <summary>
        /// Defaults to 16992 for each new instance. It is not persisted and not validated.
        /// </summary>
        private int m_AmtPort = 16992;
        public int AmtPort
        {
            get { return m_AmtPort; }
            set { m_AmtPort = value; }
        }

        /// <summary>
        /// wired NIC is dhcp enabled or not.
        /// </summary>
        public bool WiredNicDhcpEnabled
        {
            get {
                // Read from CommonDef at call time, not captured when the instance is created.
                return CommonDef.AmtWiredNicSettings.Dhcp;
            }
        }

        /// <summary>
        /// wireless NIC is dhcp enabled or not.
        /// </summary>
        public bool WirelessNicDhcpEnabled
        {
            get
            {
                return CommonDef.AmtWirelessNicSettings.Dhcp;
            }
        }

        /// <summary>
        /// amt ip for wired NIC
        /// </summary>
        public string AmtWiredNicIp
        {
            get {
                // Returns whatever AmtIp the shared wired settings hold when called. The wireless
                // getter below does the same for its own settings.
                return CommonDef.AmtWiredNicSettings.AmtIp;
            }
        }

        /// <summary>
        /// amt ip for wireless NIC
        /// </summary>
        public string AmtWirelessNicIp
        {
            get
            {
                return CommonDef.AmtWirelessNicSettings.AmtIp;
            }
        }

        private string m_localuuid = string.Empty;
        /// <summary>
        /// Cached after the first non-empty result. If ISBNHUClient.GetID returns null or empty,
        /// the next read asks again.
        /// </summary>
        public string LocalUuid
        {
            get
            {
                if (string.IsNullOrEmpty(m_localuuid))
                {
                    m_localuuid = ISBNHUClient.GetID();
                }

                return m_localuuid;
            }
        }

        public Guid AccessGuidFor3PDS
        {
            get
            {
                // Fetched on every read, not cached.
                return MelsaVex.Helper.Utility.ISBNHUUtility.GetLocalSystemUUID();
            }
        }

        public Guid BlockGuidFor3PDS
        {
            get
            {
                // Every read returns a different Guid, so a caller that needs the same block id
                // twice must store the first value.
                return Guid.NewGuid();            // always be new for each block.
            }
        } 

        AmtPidPpsParam m_amtPidPps = null;
        /// <summary>
        /// Same protected "ITD:a:b" format as ITDAccount, with the second and third parts taken as
        /// pid and pps, and with no change of case.
        /// </summary>
        public AmtPidPpsParam PidPps
        {
            get
            {
                // The registry is only consulted while nothing is cached. A failed parse caches
                // nothing, so each later read retries.
                if (null == m_amtPidPps)
                {
                    byte[] tempBlob = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValuePidPps) as byte[];
                    if ((null == tempBlob) || (tempBlob.Length == 0))
                    {
                        return null;
                    }

                    //unprotect it!
                    byte[] unProtectedData = AmtProvUtility.UnprotectData(tempBlob, DataProtectionScope.CurrentUser);
                    if ((null == unProtectedData) || (unProtectedData.Length == 0))
                    {
                        return null;
                    }

                    UnicodeEncoding uEif = new UnicodeEncoding();
                    string tempString = string.Empty;
                    try
                    {
                        tempString = uEif.GetString(unProtectedData);
                        if (string.IsNullOrEmpty(tempString))
                        {
                            return null;
                        }

                        // ITD:<pid>:<pps>;
                        char[] charSep = { ':' };
                        // Example: "ITD:abc:def" gives pid "abc" and pps "def". A colon inside
                        // either value makes more than three parts, and the getter returns null.
                        string[] tagAdminAccount = tempString.Split(charSep);
                        if (3 != tagAdminAccount.Length)
                        {
                            return null;
                        }

                        if (!tagAdminAccount[0].ToUpper().Equals("ITD"))
                        {
                            return null;
                        }

                        // Exceptions from decoding or parsing are swallowed without logging, and
                        // the getter then returns the still-null cache.
                        m_amtPidPps = new AmtPidPpsParam(tagAdminAccount[1], tagAdminAccount[2]);
                    }
                    catch (Exception)
                    {
                    }

                }

                return m_amtPidPps;
            }

            set
            {
                // The cache is set before persisting. A null value is cached and then throws when
                // value.Pid is read.
                m_amtPidPps = value;

                //add ITD tag here, so that we can use this to authenticate against AMT
                string tagAdminAccount = "ITD:" + value.Pid + ":" + value.Pps;

                UnicodeEncoding uEif = new UnicodeEncoding();
                //unconvert to a byte stream so that the data can be encrypted
                byte[] strToBeEncrypted = uEif.GetBytes(tagAdminAccount);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.CurrentUser);
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValuePidPps, ProtectedData);
            }
        }

        private string m_3PdsPassword = string.Empty;

        /// <summary>
        /// Me Password
        /// </summary>
        public string MePassword
        {
            // Stored as a protected "ITD:password" string. A missing value, a failed unprotect, a
            // bad tag or a wrong part count all return string.Empty.
            get
            {
                string strReturn = string.Empty;

                byte[] tempBlob = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueMePassword) as byte[];
                if ((null == tempBlob) || (tempBlob.Length == 0))
                {
                    return string.Empty;
                }

                //unprotect it!
                byte[] unProtectedData = AmtProvUtility.UnprotectData(tempBlob, DataProtectionScope.CurrentUser);
                if ((null == unProtectedData) || (unProtectedData.Length == 0))
                {
                    return string.Empty;
                }

                UnicodeEncoding uEif = new UnicodeEncoding();
                string tempString = string.Empty;
                try
                {
                    tempString = uEif.GetString(unProtectedData);
                    if (string.IsNullOrEmpty(tempString))
                    {
                        // This path returns null rather than string.Empty, so callers must handle
                        // both results.
                        return null;
                    }

                    // ITD:<Password>;
                    char[] charSep = { ':' };
                    // "ITD:secret" gives "secret". A password with a colon, such as "ITD:a:b", has
                    // three parts and reads back as empty.
                    string[] tagAdminAccount = tempString.Split(charSep);
                    if (2 != tagAdminAccount.Length)
                    {
                        return String.Empty;
                    }

                    if (!tagAdminAccount[0].ToUpper().Equals("ITD"))
                    {
                        return String.Empty;
                    }

                    strReturn = tagAdminAccount[1];
                }
                catch (Exception excep)
                {
                    // On an exception the result stays string.Empty.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtProvisionTool.ProvisionParams", "error when get me password from registry : {0}", excep.Message);
                }

                return strReturn;
            }

            set
            {
                //add ITD tag here, so that we can use this to authenticate against AMT
                string tagAdminAccount = "ITD:" + value;

                // A null or empty value stores just "ITD:", which splits into ["ITD", ""] and
                // reads back as an empty string.
                UnicodeEncoding uEif = new UnicodeEncoding();
                //unconvert to a byte stream so that the data can be encrypted
                byte[] strToBeEncrypted = uEif.GetBytes(tagAdminAccount);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.CurrentUser);
                // Protected with CurrentUser scope to match the getter.
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueMePassword, ProtectedData);
            }
        }

        /// <summary>
        /// Amt Admin Password
        /// </summary>
        public string AdminPassword
        {
            // Same format, edge cases and return values as MePassword, but kept in its own
            // ValueAdminPassword registry value.
            get
            {
                string strReturn = string.Empty;

                byte[] tempBlob = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAdminPassword) as byte[];
                if ((null == tempBlob) || (tempBlob.Length == 0))
                {
                    return string.Empty;
                }

                //unprotect it!
                byte[] unProtectedData = AmtProvUtility.UnprotectData(tempBlob, DataProtectionScope.CurrentUser);
                if ((null == unProtectedData) || (unProtectedData.Length == 0))
                {
                    return string.Empty;
                }

                UnicodeEncoding uEif = new UnicodeEncoding();
                string tempString = string.Empty;
                try
                {
                    tempString = uEif.GetString(unProtectedData);
                    if (string.IsNullOrEmpty(tempString))
                    {
                        return null;
                    }

                    // ITD:<Password>;
                    char[] charSep = { ':' };
                    string[] tagAdminAccount = tempString.Split(charSep);
                    if (2 != tagAdminAccount.Length)
                    {
                        return String.Empty;
                    }

                    if (!tagAdminAccount[0].ToUpper().Equals("ITD"))
                    {
                        return String.Empty;
                    }

                    // Everything after the single colon is the password. Example: "ITD:pw" gives
                    // "pw".
                    strReturn = tagAdminAccount[1];
                }
                catch (Exception excep)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtProvisionTool.ProvisionParams", "error when get me password from registry : {0}", excep.Message);
                }

                return strReturn;
            }

            set
            {
                //add ITD tag here, so that we can use this to authenticate against AMT
                string tagAdminAccount = "ITD:" + value;

                // As with MePassword, a null value is stored as a bare "ITD:" and reads back as an
                // empty string.
                UnicodeEncoding uEif = new UnicodeEncoding();
                //unconvert to a byte stream so that the data can be encrypted
                byte[] strToBeEncrypted = uEif.GetBytes(tagAdminAccount);

                //before any of the AMT settings are applied, we need to encrypt them using DPAPI as well.
                byte[] ProtectedData = AmtProvUtility.ProtectData(strToBeEncrypted, DataProtectionScope.CurrentUser);
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAdminPassword, ProtectedData);
            }
        }


        /// <summary>
        /// Amt Admin Password Backup Blob
        /// </summary>
        public byte[] BakcupAdminPasswordBlob
        {
            // Returns the stored bytes as they are, with no unprotect step or tag check. Returns
            // null when the value is absent or not a byte array.
            get
            {
                return RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueBackupAdminPassword) as byte[];
            }

            set
            {
                // A null value deletes the registry value instead of writing it, so the getter
                // returns null afterwards.
                if (null == value)
                {
                    RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueBackupAdminPassword);
                    return;
                }

                //then it is ok to set value under the registry key
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueBackupAdminPassword, value);
            }
        }


        /// <summary>
        /// passing the provision phase information to ISBNHU as it has to show different message between
        /// provision and deprovision.
        /// </summary>
        public AmtProvUtility.enumAPPhase ProvisionPhase
        {
            // Forwards to a static member of AmtProvUtility, so the phase is shared by every
            // instance.
            get
            {
                return MelsaVex.Helper.Utility.AmtProvUtility.ProvisionPhase;
            }

            set
            {
                MelsaVex.Helper.Utility.AmtProvUtility.ProvisionPhase = value;
            }
        }
        #endregion

        #region Phase 3

        /// <summary>
        /// If an action is taken to modify the AMT default settings (first time provisioning / rekey).  
        /// </summary>
        public bool ISVProvisionedParamsOk
        {
            // Stored as the text "1" or "0". Empty or missing reads as false. Text that cannot be
            // parsed is deleted and reads as false.
            get
            {
                bool bRet = false;

                string strTemp = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueISVProvisionedParamsOk) as string;
                if (string.IsNullOrEmpty(strTemp))
                {
                    bRet = false;
                }
                else
                {
                    try
                    {
                        // int.Parse accepts surrounding whitespace and a sign, so " 1 " is true.
                        // "0", "2" and "-1" are false.
                        bRet = (1 == int.Parse(strTemp));
                    }
                    catch (Exception)
                    {
                        bRet = false;
                        // Input such as "yes", or a number too large for an int, throws. The value
                        // is removed so the next read finds nothing and returns false without
                        // throwing.
                        RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueISVProvisionedParamsOk);
                    }
                }

                return bRet;
            }

            set
            {
                // These phase flags are stored as strings, unlike the int flags in the results
                // region. Each kind must be read with its own getter pattern.
                int nValue = value ? 1 : 0;
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueISVProvisionedParamsOk, nValue.ToString());
            }
        }


        /// <summary>
        /// If the system successfully adds Users 
        /// </summary>
        public bool AddUserOk
        {
            // Same string-flag pattern as ISVProvisionedParamsOk, stored under ValueAddUsersOk.
            get
            {
                bool bRet = false;

                string strTemp = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddUsersOk) as string;
                if (string.IsNullOrEmpty(strTemp))
                {
                    bRet = false;
                }
                else
                {
                    try
                    {
                        bRet = (1 == int.Parse(strTemp));
                    }
                    catch (Exception)
                    {
                        bRet = false;
                        // Removing the unreadable value turns a repeated parse failure into a
                        // plain false on the next read.
                        RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddUsersOk);
                    }
                }

                return bRet;
            }

            set
            {
                int nValue = value ? 1 : 0;
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddUsersOk, nValue.ToString());
            }
        }

        /// <summary>
        /// If the system successfully adds watchdogs 
        /// </summary>
        public bool AddWatchdogsOk
        {
            // Same string-flag pattern, stored under ValueAddWatchdogsOk.
            get
            {
                bool bRet = false;

                string strTemp = RegistryWrapper.GetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddWatchdogsOk) as string;
                if (string.IsNullOrEmpty(strTemp))
                {
                    bRet = false;
                }
                else
                {
                    try
                    {
                        bRet = (1 == int.Parse(strTemp));
                    }
                    catch (Exception)
                    {
                        bRet = false;
                        RegistryWrapper.DeleteValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddWatchdogsOk);
                    }
                }

                return bRet;
            }

            set
            {
                int nValue = value ? 1 : 0;
                RegistryWrapper.SetValue(CommonDef.RegCommon, CommonDef.KeyAPSettings, CommonDef.ValueAddWatchdogsOk, nValue.ToString());
            }
        }

        /// <summary>
        /// Amt version, used for client log
        /// </summary>
        public AmtVersion AMTVersion
        {
            get
            {
                // Read live from AmtProvisionWrapper.AmtInfo on every call.
                return AmtProvisionWrapper.AmtInfo.AMTVersion;
            }
        }

        #endregion

        #region get string
        /// <summary>
        /// Return the description from PowerOnStatusGuid
        /// </summary>
        /// <returns>Name of PowerOnStatusGuid</returns>
        public string GetPowerOnStatusGuidString(enumPowerOnStatus status)
        {
            // Any status without a case below, including future enum values, returns this empty
            // string.
            string strReturn = string.Empty;

            switch (status)
            {
                case (enumPowerOnStatus.OnInS0):
                    {
                        strReturn = _OnInS0;
                    } break;

                case (enumPowerOnStatus.OnInS0S3):
                    {
                        strReturn = _OnInS0S3;
                    } break;

                case (enumPowerOnStatus.OnInS0S3S4S5):
                    {
                        strReturn = _OnInS0S3S4S5;
                    } break;

                case (enumPowerOnStatus.OnInS0MeWolInS3):
                    {
                        strReturn = _OnInS0MeWolInS3;
                    } break;

                case (enumPowerOnStatus.OnInS0MeWolInS3S4S5):
                    {
                        strReturn = _OnInS0MeWolInS3S4S5;
                    } break;

                case (enumPowerOnStatus.OnInS0S3S4S5OffAfterPowerloss):
                    {
                        strReturn = _OnInS0S3S4S5OffAfterPowerloss;
                    } break;

                case (enumPowerOnStatus.OnInS0MeWolInS3S4S5OffAfterPowerloss):
                    {
                        strReturn = _OnInS0MeWolInS3S4S5OffAfterPowerloss;
                    } break;

                case (enumPowerOnStatus.MobileOnInS0):
                    {
                        strReturn = _MobileOnInS0;
                    }
                    break;

                // Enum names and constant names match one to one, so a new case needs both an enum
                // member and a constant.
                case (enumPowerOnStatus.MobileOnInS0_MEWAKEINS3AC):
                    {
                        strReturn = _MobileOnInS0_MEWAKEINS3AC;
                    }
                    break;

                case (enumPowerOnStatus.MobileOnInS0_MEWAKEINS3S4S5AC):
                    {
                        strReturn = _MobileOnInS0_MEWAKEINS3S4S5AC;
                    }
                    break;

                case (enumPowerOnStatus.MobileOnInS0_S3AC):
                    {
                        strReturn = _MobileOnInS0_S3AC;
                    }
                    break;

                case (enumPowerOnStatus.MobileOnInS0_S3S4S5AC):
                    {
                        strReturn = _MobileOnInS0_S3S4S5AC;
                    }
                    break;

                // Unmapped values fall through, so callers must treat an empty string as "no
                // GUID".
                default: break;

            }

            return strReturn;
        }

        #region AMT PowerOn StatusGuid

        // Guid String Values based upon MSFT endian format
        private static readonly string _OnInS0 = "12834f94-10fb-dc4f-968e-1e232b0c9065";
        /// <summary>
        /// Each string is returned verbatim by GetPowerOnStatusGuidString. Editing one changes what
        /// every caller receives for that status.
        /// </summary>
        private static readonly string _OnInS0S3 = "ab0086a1-7f9a-424c-a6e6-bb243a295d9e";
        private static readonly string _OnInS0S3S4S5 = "acab8672-b496-e248-9b9e-9b7df91c7fd4";
        private static readonly string _OnInS0MeWolInS3 = "4dcd327b-be6b-8943-a62a-4d7bd8dbd026";
        private static readonly string _OnInS0MeWolInS3S4S5 = "46732273-dc23-2f43-a98a-13d37982d855";
        private static readonly string _OnInS0S3S4S5OffAfterPowerloss = "baa419c5-6f6e-4d8d-b227-517f7e4595db";
        private static readonly string _OnInS0MeWolInS3S4S5OffAfterPowerloss = "ede30bd6-c504-462c-b772-d18018ee2fc4";

        // Mobile Power on Status Guids
        private static readonly string _MobileOnInS0 = "11973976-560b-4350-8870-9812f391b560";
        /// <summary>
        /// The mobile constants are selected by their own enum members and are never substituted
        /// for the desktop ones above.
        /// </summary>
        private static readonly string _MobileOnInS0_S3AC = "761cd326-0887-4bc7-bb5f-38744315a5ff";
        private static readonly string _MobileOnInS0_S3S4S5AC = "db080e53-0f6c-48d9-b2d2-8958d3f1156e";
        private static readonly string _MobileOnInS0_MEWAKEINS3AC = "b6d55d05-a44c-4d87-a5a8-b47c14deda5f";
        private static readonly string _MobileOnInS0_MEWAKEINS3S4S5AC = "ee0d8030-c009-4378-af28-7868a2dbbe3a";
        #endregion
        #endregion

    }
}

/*
 * Adds three Kerberos user ACL entries (monitor, remediation and agent presence) to an attached
 * AMT system, as a task whose PreExecute, Execute and PostExecute run in that order and share the
 * fields below. PreExecute takes the AMT system from the wrapper and checks that it is attached
 * and that an ITD account is configured. Execute builds the new entries from m_params, reads the
 * current list, merges the two so that a new entry replaces an existing one with the same user
 * name, and writes the whole list back. PostExecute writes the saved list back if an error was
 * recorded; otherwise it flags success.
 */
using System;
using System.Collections;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.Utility;
using ManageabilityStack;
using ManageabilityStack.AmtSecurityAdmin;

namespace AMTProvisionTool
{
    public class AddUserTask : AmtTask
    {
        /// <summary>
        /// Set in PreExecute and read by every later step, so PreExecute must run and succeed
        /// first.
        /// </summary>
        AmtSystem m_computer = null;

        /// <summary>
        /// Snapshot of the ACL list taken before any write. PostExecute writes it back on failure,
        /// so it must stay the list read from the device, never the merged one.
        /// </summary>
        AmtUserAcl[] m_existingUsers = null;
        AmtUserAcl[] m_newUsers = null;

        public AddUserTask(Object args)
            : base(args)
        {
            Mandotary = false;
        }
        /// <summary>
        /// Failure here always sets Status to failed. If the connection check fails, the ITD
        /// account is never checked, so only the first problem found is reported.
        /// </summary>
        public override bool PreExecute()
        {
            bool ret = false;
            if (base.PreExecute() == true)
            {
                m_computer = m_wrapper.Amt;

                if (m_computer == null || m_computer.State != AmtSystemObjState.Attached)
                {
                    LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else if (m_params.ITDAccount == null)
                {
                    LastErrorMessage = Properties.Resources.strItdAccountErr;
                    Error = enumTaskError.itdAccountErr;
                }
                else
                {
                    ret = true;
                }
            }
            if (ret == false)
            {
                Status = enumTaskStatus.failed;
            }
            return ret;
        }

        /// <summary>
        /// Builds the full list to write. Existing entries whose user name matches any new entry,
        /// ignoring case, are dropped, and then all new entries are appended. For example, currents
        /// [admin, Monitor] and news [monitor, rem, agent] give [admin, monitor, rem, agent]. Both
        /// arrays must be non-null; Execute checks this before calling.
        /// </summary>
        AmtUserAcl[] Merge(AmtUserAcl[] currents, AmtUserAcl[] news)
        {
            ArrayList rets = new ArrayList();

            foreach (AmtUserAcl acl in currents)
            {
                bool remove = false;
                foreach (AmtUserAcl n in news)
                {
                    if (acl.Username.ToLower().Equals(n.Username.ToLower()))
                    {
                        remove = true;
                        break;
                    }
                }
                if (remove == false)
                {
                    rets.Add(acl);
                }
            }
            foreach (AmtUserAcl acl in news)
            {
                rets.Add(acl);
            }

            return (AmtUserAcl[])rets.ToArray(typeof(AmtUserAcl));
        }

        /// <summary>
        /// Creates the new entries before reading the device, so a bad local configuration fails
        /// without any remote call. Each remote step returns false with Error and LastErrorMessage
        /// already set.
        /// </summary>
        public override bool Execute()
        {
            Status = enumTaskStatus.inProgress;

            m_newUsers = CreateNewUserAcls();

            if (m_newUsers == null)
            {
                return false;
            }

            m_existingUsers = GetExistingUsers();

            if (m_existingUsers == null)
            {
                return false;
            }

            // ResetUserAclEntriesEx replaces the whole list, so the existing users must be merged
            // in or they would be removed.
            AmtUserAcl[] users = Merge(m_existingUsers, m_newUsers);

            AmtCallStatus status = AmtCallStatus.Success;
            int count = 0;
            // At most two attempts. The first failure has count 0, so if CheckNetworkings returns
            // true the loop logs, sets count to 1 and waits 3000 ms. The second attempt then exits
            // on count == 1 whatever its result.
            while (true)
            {
                try
                {
                    status = m_computer.SecurityAdmin.ResetUserAclEntriesEx(users);

                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUserTask", "exception : {0}", e.Message);
                    // An exception counts as a failed call, so it goes through the same retry and
                    // error reporting.
                    status = AmtCallStatus.Failed;
                }

                if (status == AmtCallStatus.Success || count == 1 || !CheckNetworkings()) break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUserTask", "Fail to ResetUserAclEntriesEx. So retry after 3 seconds...");
                count++;
                System.Threading.Thread.Sleep(3000);
            }

            if (status != AmtCallStatus.Success)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "APWrapper", "Unable to add user [{0}]", status.ToString());
                LastErrorMessage = String.Format(Properties.Resources.strAddAccountErr, CommonDef.IntelAmtName);
                Error = enumTaskError.addUserErr;
            }

            return status == AmtCallStatus.Success;
        }

        /// <summary>
        /// Always returns true; the outcome is carried by Error. If PreExecute or GetExistingUsers
        /// failed, m_existingUsers is null, nothing was written, and no restore is attempted.
        /// </summary>
        public override bool PostExecute()
        {
            if (Error != enumTaskError.none)
            {
                // Restores the list read before the write. The device must still be attached with
                // a SecurityAdmin, and an exception is only logged, so a failed restore leaves the
                // device in whatever state the failed write left it.
                if (m_existingUsers != null && m_computer != null && m_computer.State == AmtSystemObjState.Attached
                    && m_computer.SecurityAdmin != null)
                {
                    try
                    {
                        m_computer.SecurityAdmin.ResetUserAclEntriesEx(m_existingUsers);
                    }
                    catch (Exception e)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUserTask", "exception : {0}", e.Message);
                    }
                }
            }
            else
            {
                m_params.AgentPresenceAccount = m_params.AgentPresenceAccount;
                m_params.AddUserOk = true;
            }

            // Drops the device and ACL references once the outcome has been handled, before the
            // base cleanup runs.
            m_computer = null;
            m_newUsers = null;
            m_existingUsers = null;

            base.PostExecute();

            return true;
        }

        /// <summary>
        /// Uses the same two-attempt retry as Execute. On final failure it sets Error and the
        /// message and returns null, even if the out parameter was partly filled, so Execute stops
        /// before writing anything.
        /// </summary>
        private AmtUserAcl[] GetExistingUsers()
        {
            AmtUserAcl[] users = null;

            AmtCallStatus ret = AmtCallStatus.Success;
            int count = 0;
            while (true)
            {
                try
                {
                    ret = m_computer.SecurityAdmin.GetUserAclEntries(out users);

                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUserTask", "exception : {0}", e.Message);
                    ret = AmtCallStatus.Failed;
                }

                if (ret == AmtCallStatus.Success || count == 1 || !CheckNetworkings()) break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUserTask", "Fail to GetUserAclEntries. So retry after 3 seconds...");
                count++;
                System.Threading.Thread.Sleep(3000);
            }

            if (ret != AmtCallStatus.Success)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "AddUser", "Fail to get existing users [err : {0}]", ret.ToString());
                LastErrorMessage = String.Format(Properties.Resources.strGetAccountsFromAmtErr, CommonDef.IntelAmtName);
                Error = enumTaskError.addUserErr;
                users = null;
            }

            return users;
        }

        /// <summary>
        /// Stops at the first new user whose name matches an existing one, ignoring case. It
        /// records an addUserErr that names that user and returns true.
        /// </summary>
        bool UserExistInAmtFw(AmtUserAcl[] newUsers, AmtUserAcl[] existingUsers)
        {
            bool ret = false;
            foreach (AmtUserAcl user in newUsers)
            {
                foreach (AmtUserAcl existingUser in existingUsers)
                {
                    if (user.Username.ToLower().Equals(existingUser.Username.ToLower()) == true)
                    {
                        ret = true;
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "AddUser", "[{0}] exists in AMT FW", user.Username);
                        LastErrorMessage = String.Format(Properties.Resources.strAccountExistsErr, user.Username, CommonDef.IntelAmtName);
                        Error = enumTaskError.addUserErr;
                        break;
                    }
                }
                if (ret == true)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Fails as a whole on the first entry that cannot be built, and returns either all three
        /// entries or null. The order monitor, remediation, agent presence becomes the order of the
        /// appended entries in Merge.
        /// </summary>
        private AmtUserAcl[] CreateNewUserAcls()
        {
            AmtUserAcl acl = CreateUserAcl(enumAccountType.monitor);
            if (acl == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUser", "Fail to create monitor user acl");
                Error = enumTaskError.addUserErr;
                LastErrorMessage = String.Format(Properties.Resources.strAddAccountErr, CommonDef.IntelAmtName);
                return null;
            }

            AmtUserAcl acl2 = CreateUserAcl(enumAccountType.remediation);
            if (acl2 == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUser", "Fail to create remediation user acl");
                Error = enumTaskError.addUserErr;
                LastErrorMessage = String.Format(Properties.Resources.strAddAccountErr, CommonDef.IntelAmtName);
                return null;
            }

            AmtUserAcl acl3 = CreateUserAcl(enumAccountType.agentPresence);
            if (acl3 == null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AddUser", "Fail to create agentPresence user acl");
                Error = enumTaskError.addUserErr;
                LastErrorMessage = String.Format(Properties.Resources.strAddAccountErr, CommonDef.IntelAmtName);
                return null;
            }

            ArrayList tmp = new ArrayList();
            tmp.Add(acl);
            tmp.Add(acl2);
            tmp.Add(acl3);

            AmtUserAcl[] ret = (AmtUserAcl[])tmp.ToArray(typeof(AmtUserAcl));
            return ret;
        }

        /// <summary>
        /// Returns null only when GenerateAclRealm rejects the type. Every entry gets permission
        /// All and the Kerberos type, and only the realms differ by account type. Name and password
        /// come from the matching m_params account, which must be non-null.
        /// </summary>
        AmtUserAcl CreateUserAcl(enumAccountType type)
        {
            ArrayList tmp = GenerateAclRealm(type);
            if (tmp == null) return null;

            AmtUserAcl acl = null;
            AmtUserAclRealm[] realm = (AmtUserAclRealm[])tmp.ToArray(typeof(AmtUserAclRealm));
            string userName = String.Empty;
            string userPassword = String.Empty;
            AccessPermissionType permission = AccessPermissionType.All;
            if (type == enumAccountType.monitor)
            {
                AmtAccountParam param = m_params.ITDAccount;

                userName = param.Name;
                userPassword = param.Password;

                // Only the monitor account is passed here. Because both values go by ref, the name
                // and password stored in the ACL can differ from those in m_params.ITDAccount.
                AmtProvUtility.CheckAmtAccount(ref userName,
                                               ref userPassword);

            }
            else if (type == enumAccountType.remediation)
            {
                AmtAccountParam param = m_params.RemediationAccount;

                userName = param.Name;
                userPassword = param.Password;
            }
            else if (type == enumAccountType.agentPresence)
            {
                AmtAccountParam param = m_params.AgentPresenceAccount;

                userName = param.Name;
                userPassword = param.Password;
            }

            acl = new AmtUserAcl(userName, userPassword, permission, realm);
            acl.Type = AmtUserAclType.KerberosExplicitOrEnterprise;

            return acl;
        }

        /// <summary>
        /// The realms depend on the account type, and for monitor also on the AMT major version.
        /// With major 5, for example, monitor gets HwInfo, RoundTripTime, FileMemoryInfo,
        /// OsNetworkState and WatchDog. Major 3 also adds Environment. Any major outside 3 to 6
        /// gets only the four realms added unconditionally.
        /// </summary>
        ArrayList GenerateAclRealm(enumAccountType type)
        {
            ArrayList tmp = new ArrayList();
            if (type == enumAccountType.monitor)
            {
                tmp.Add(AmtUserAclRealm.HwInfo);
                tmp.Add(AmtUserAclRealm.RoundTripTime);
                tmp.Add(AmtUserAclRealm.FileMemoryInfo);
                if (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 3)
                {
                    tmp.Add(AmtUserAclRealm.Environment);
                    tmp.Add(AmtUserAclRealm.OsNetworkState);

                }
                if ((AmtProvisionWrapper.AmtInfo.AMTVersion.major == 4) ||
                    (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 5) || 
                    (AmtProvisionWrapper.AmtInfo.AMTVersion.major == 6))
                {
                    tmp.Add(AmtUserAclRealm.OsNetworkState);
                }

                tmp.Add(AmtUserAclRealm.WatchDog);
            }
            else if (type == enumAccountType.remediation)
            {
                tmp.Add(AmtUserAclRealm.PowerControl);
                tmp.Add(AmtUserAclRealm.ResetAndBoot);
                tmp.Add(AmtUserAclRealm.RoundTripTime);
            }
            else if (type == enumAccountType.agentPresence)
            {
                tmp.Add(AmtUserAclRealm.WatchDogHeartBeat);
                tmp.Add(AmtUserAclRealm.RoundTripTime);
            }
            else
            {
                // Any other account type yields null, which CreateUserAcl passes on as a failed
                // entry.
                return null;
            }
            return tmp;
        }

        public override string ToString()
        {
            return String.Format(Properties.Resources.strAddAccountTaskName, CommonDef.IntelAmtName);
        }
    }
}

/*
 * Merges a list of domain suffixes, passed to the constructor, into the firmware's
 * environment-detection settings and writes the result back. PreExecute takes the connected system
 * from the wrapper and rejects a null or empty domain list. Execute then reads the current
 * settings, builds a merged copy with CheckEnvironmentDetectionSettings, and writes it with
 * SetNewEnvironmentDetectionSettings. Each firmware read or write is tried at most twice, 3
 * seconds apart. m_computer is set in PreExecute and cleared in PostExecute, so Execute relies on
 * PreExecute having succeeded first.
 */
using System;

using ManageabilityStack;
using MelsaVex.Helper.Logger;


namespace AMTProvisionTool
{
    public class SetWLANEnvironmentDetectionTask : AmtTask
    {
        /// <summary>
        /// Result of the merge step. Execute maps any value other than ok to a domain-list overflow
        /// error.
        /// </summary>
        enum SetWLANEnvironmentDetectionTaskError
        {
            ok = 0,
            domainOverflow = 1,
            otherError = 255,
        }

        private AmtSystem m_computer = null;
        /// <summary>
        /// Holds the constructor argument. It is null when that argument is not a string array, and
        /// PreExecute then fails the task.
        /// </summary>
        private string[] m_domains;
        /// <summary>
        /// Upper limit on the merged list, counted as the new domains that are not already stored
        /// plus all existing ones.
        /// </summary>
        readonly int m_maxDomainSuffix = 5;

        public SetWLANEnvironmentDetectionTask(Object args)
            : base(args)
        {
            Mandotary = false;
            // The `as` cast gives null rather than throwing for a wrong type, so the bad input is
            // reported later by PreExecute as domainSuffixErr.
            m_domains = args as String[];
        }
        /// <summary>
        /// Reads the current settings with up to two attempts. Defaults are assigned first so the
        /// out value is defined even when every call throws. Execute reads it only when this
        /// returns true.
        /// </summary>
        private bool GetExistingEnvironmentDetectionSettings(out EnvironmentDetectionType environment)
        {
            int retryTimes = 0;
            AmtCallStatus status = AmtCallStatus.AMT_INVALID_REQUEST;

            environment = new EnvironmentDetectionType();
            environment.ExternalCircuitBreakerPolicy = 0;
            environment.ExternalCircuitBreakerPolicySpecified = false;
            environment.LocalDomains = null;

            while (true)
            {
                try
                {
                    status = this.m_computer.SecurityAdmin.GetEnvironmentDetection(out environment);
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAdmin.GetEnvironmentDetection", "Exception : {0}", e.Message);
                    status = AmtCallStatus.AMT_ERROR;
                }

                // Stops on success, after the second attempt (retryTimes already 1), or when the
                // network check fails. Example: the first call throws, status becomes AMT_ERROR,
                // retryTimes goes 0→1, the code sleeps 3 s, and whatever the second call returns
                // ends the loop.
                if (status == AmtCallStatus.AMT_SUCCESS || retryTimes == 1 || CheckNetworkings() == false)
                    break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAdmin.GetEnvironmentDetection", "Failed. Retry after 3 seconds...");

                retryTimes++;
                System.Threading.Thread.Sleep(3000);
            }

            // Exceptions were turned into AMT_ERROR, so only a real AMT_SUCCESS gives true.
            return (status == AmtCallStatus.AMT_SUCCESS);
        }

        /// <summary>
        /// Writes the merged settings, using the same two-attempt, 3-second retry rule as the read.
        /// </summary>
        private bool SetNewEnvironmentDetectionSettings(EnvironmentDetectionType newEnv)
        {
            int retryTimes = 0;
            AmtCallStatus status = AmtCallStatus.AMT_INVALID_REQUEST;
            while (true)
            {
                try
                {
                    status = this.m_computer.SecurityAdmin.SetEnvironmentDetection(newEnv);
                }
                catch (Exception e1)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAdmin.SetEnvironmentDetection", "Exception : {0}", e1.Message);
                    status = AmtCallStatus.AMT_ERROR;
                }

                if (status == AmtCallStatus.AMT_SUCCESS || retryTimes == 1 || CheckNetworkings() == false)
                    break;

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAdmin.SetEnvironmentDetection", "Failed. Retry after 3 seconds...");
                
                retryTimes++;
                System.Threading.Thread.Sleep(3000);
            }

            return (status == AmtCallStatus.AMT_SUCCESS);
        }

        /// <summary>
        /// Builds the settings to write. It returns domainOverflow without a usable newEnv when the
        /// merged list would exceed m_maxDomainSuffix, and ok otherwise.
        /// </summary>
        private SetWLANEnvironmentDetectionTaskError CheckEnvironmentDetectionSettings(String[] domains, EnvironmentDetectionType existingEnv, out EnvironmentDetectionType newEnv)
        {
            newEnv = new EnvironmentDetectionType();
            newEnv.ExternalCircuitBreakerPolicy = 0;
            newEnv.ExternalCircuitBreakerPolicySpecified = false;
            
            // With nothing stored, the supplied array is used unchanged, the breaker policy is
            // reset to 0 and unspecified, and the length check below is not reached.
            if (existingEnv.LocalDomains == null || existingEnv.LocalDomains.Length == 0)
            {
                newEnv.LocalDomains = domains;
            }
            else
            {
                // When domains already exist, the stored breaker policy is kept, so only the
                // domain list changes.
                newEnv.ExternalCircuitBreakerPolicy = existingEnv.ExternalCircuitBreakerPolicy;
                newEnv.ExternalCircuitBreakerPolicySpecified = existingEnv.ExternalCircuitBreakerPolicySpecified;
                
                bool found = false;
                System.Collections.ArrayList arrayList = new System.Collections.ArrayList();
                foreach (String newDomain in domains)
                {
                    found = false;
                    foreach (String oldDomain in existingEnv.LocalDomains)
                    {
                        // The match ignores case, so "Corp.com" counts as already present when
                        // "corp.com" is stored. Repeats inside the supplied list are not merged
                        // with each other.
                        if (newDomain.ToLower().Equals(oldDomain.ToLower()))
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        arrayList.Add(newDomain);
                    }
                }

                // Stored domains follow the new ones, in their stored order. Example: stored
                // {a.com, B.com} plus supplied {b.com, c.com} gives {c.com, a.com, B.com}.
                foreach (String oldDomain in existingEnv.LocalDomains)
                {
                    arrayList.Add(oldDomain);
                }

                // Example: 4 new plus 2 stored makes 6, which is over 5, so nothing is written and
                // Execute reports an overflow.
                if (arrayList.Count <= m_maxDomainSuffix)
                {
                    newEnv.LocalDomains = (String[])arrayList.ToArray(typeof(System.String));
                }
                else
                {
                    return SetWLANEnvironmentDetectionTaskError.domainOverflow;
                }
            }

            return SetWLANEnvironmentDetectionTaskError.ok;
        }

        #region AmtTask 成员

        /// <summary>
        /// Requires the base checks, a connected system and at least one domain. Each failure sets
        /// its own Error and message.
        /// </summary>
        public override bool PreExecute()
        {
            bool ret = false;
            if (base.PreExecute())
            {
                this.m_computer = this.m_wrapper.Amt;
                if (m_computer == null || m_computer.State != AmtSystemObjState.AMT_SYSTEM_STATE_CONNECTED)
                {
                    this.LastErrorMessage = String.Format(Properties.Resources.strAmtNotConnectedErr, CommonDef.IntelAmtName, CommonDef.IntelAmtName);
                    Error = enumTaskError.amtNotConnectedErr;
                }
                else if (this.m_domains == null || this.m_domains.Length == 0)
                {
                    LastErrorMessage = Properties.Resources.strDomainSuffixErr;
                    Error = enumTaskError.domainSuffixErr;
                }
                else
                    ret = true;
            }
            // Marks the task failed on every false path, including a failed base.PreExecute.
            if (!ret)
                Status = enumTaskStatus.failed;

            return ret;
        }

        /// <summary>
        /// Runs read, merge, then write. Each step sets a distinct Error and message and stops at
        /// the first failure.
        /// </summary>
        public override bool Execute()
        {
            this.Status = enumTaskStatus.inProgress;
            bool ret = false;

            // 1 Get exsiting environment settings
            EnvironmentDetectionType environment;
            ret = GetExistingEnvironmentDetectionSettings(out environment);
            if (!ret)
            {
                LastErrorMessage = Properties.Resources.strGetEvnErr;
                Error = enumTaskError.getEnvironmentDetectionErr;
                return false;
            }

            // 2 Make new settings
            EnvironmentDetectionType newEnvironment;
            SetWLANEnvironmentDetectionTaskError externalRet = CheckEnvironmentDetectionSettings(m_domains, environment, out newEnvironment);
            if (externalRet != SetWLANEnvironmentDetectionTaskError.ok)
            {
                LastErrorMessage = Properties.Resources.strCheckEnvDnslistErr;
                Error = enumTaskError.domainSuffixListOverflow;
                return false;
            }

            // 3 Set settings
            ret = SetNewEnvironmentDetectionSettings(newEnvironment);
            if (!ret)
            {
                LastErrorMessage = Properties.Resources.strSetEvnErr;
                Error = enumTaskError.setEnvironmentDetectionErr;
            }

            return ret;
        }

        /// <summary>
        /// Drops the connection reference taken in PreExecute before the base cleanup runs. It
        /// returns true in every case.
        /// </summary>
        public override bool PostExecute()
        {
            this.m_computer = null;
            base.PostExecute();
            return true;
        }

        public override String ToString()
        {
            return String.Format("Set WLAN environment detection", CommonDef.IntelAmtName);
        }

        #endregion
    }
}

/*
 * Checks whether AMT, already set up by another tool, holds settings that clash with the ones this
 * run would write. The constructor takes an ItdParams that picks the groups to check. PreExecute
 * requires a connected AMT. CheckSettings stores a new AmtCurrentSettingsParam in m_params, then
 * checks watchdogs, ping response, power policy and the environment DNS list in that order,
 * stopping at the first conflict. Every failure, including an exception while reading, goes
 * through Fail, which sets LastErrorMessage and Error and returns false.
 */
using System;
using ManageabilityStack;
using AMTProvisionTool.Properties;

namespace AMTProvisionTool
{
    /// <summary>
    /// AMT set up by another tool: reads the settings this tool would change into
    /// ProvisionParams.AmtCurrentSettings and fails when they conflict with its own. Watchdog
    /// conflicts cannot be overwritten; ping response and power policy can (the page asks).
    /// </summary>
    public class Check3rdProvisionedParamsTask : AmtTask
    {
        /// <summary>
        /// Which setting groups to read, plus the power policy this run wants, which the active
        /// package is compared against.
        /// </summary>
        public class ItdParams
        {
            public bool checkPowerPolicy;
            public enumPowerOnStatus powerPolicy;
            public bool checkPingresponse;
            public bool checkWatchdogs;
            public bool checkWLANSettings;
        }

        ItdParams m_itd;

        public Check3rdProvisionedParamsTask(object args) : base(args)
        {
            base.Mandotary = true;
            // A null argument passes this cast, but CheckSettings then throws on m_itd, and
            // Execute reports that as the overwritable-params error.
            m_itd = (ItdParams)args;
        }

        public override bool PreExecute()
        {
            return base.PreExecute() && CheckAmtConnected();
        }

        public override bool Execute()
        {
            base.Status = enumTaskStatus.inProgress;
            try
            {
                return CheckSettings();
            }
            catch (Exception e)
            {
                // Settings that cannot be read are not taken as free: the page asks before overwriting.
                MelsaVex.Helper.Logger.ISBNHULogger.GetLogger().Log(MelsaVex.Helper.Logger.ISBNHULogLevel.Error,
                    "Check3rdProvisionedParams", "exception : {0}", e.Message);
                return Fail(Resources.strCheck3rdProvisionedParamErr, enumTaskError.check3rdOverwritableParamsErr);
            }
        }

        private bool CheckSettings()
        {
            AmtSystem amt = m_wrapper.Amt;
            AmtCurrentSettingsParam current = new AmtCurrentSettingsParam();
            // The settings object is stored before any check, so the readings gathered up to a
            // failure stay visible in m_params.
            m_params.AmtCurrentSettings = current;

            if (m_itd.checkWatchdogs)
            {
                WatchDogWrapper watchdogs = new WatchDogWrapper(amt.Watchdog);
                current.watchdogs.emptySlots = watchdogs.GetValidAgentSlots();
                current.watchdogs.valid = true;
                // A watchdog conflict returns here, before the ping and power policy are read.
                if (current.watchdogs.Conflict())
                    return Fail(Resources.strCheckWatchdogErr, enumTaskError.check3rdWatchdogsErr);
            }
            if (m_itd.checkPingresponse)
            {
                // valid is true only when the read succeeds; a failed read leaves valid false for
                // Conflict to judge.
                current.pingResponse.valid =
                    amt.Network.GetPingResponse(out current.pingResponse.pingResponse) == AmtCallStatus.Success;
            }
            if (m_itd.checkPowerPolicy)
            {
                Guid package;
                current.powerSetting.valid = amt.Remote.GetActivePowerPackage(out package) == AmtCallStatus.Success;
                current.powerSetting.powerSettingId = package.ToString();
            }
            // These two Conflict calls run even when their check flags are off, on the values of
            // the fresh settings object. Guid.ToString gives lowercase hex, so the expected GUID
            // string is lowered to match.
            if (current.pingResponse.Conflict() ||
                current.powerSetting.Conflict(m_params.GetPowerOnStatusGuidString(m_itd.powerPolicy).ToLower()))
            {
                return Fail(Resources.strCheck3rdProvisionedParamErr, enumTaskError.check3rdOverwritableParamsErr);
            }
            if (m_itd.checkWLANSettings)
            {
                EnvironmentDetectionType environment;
                if (amt.SecurityAdmin.GetEnvironmentDetection(out environment) == AmtCallStatus.Success && environment != null)
                {
                    current.environment.valid = true;
                    current.environment.dnsList = environment.LocalDomains;
                    // Detection counts as enabled only when at least one local domain is set; a
                    // null or empty list means disabled.
                    current.environment.enabled = (environment.LocalDomains != null && environment.LocalDomains.Length > 0);
                }
                // The comparison runs even when the read failed, with valid left false.
                if (current.environment.conflict(MobileAmtHelper.GetDnsList()))
                    return Fail(Resources.strCheckEnvDnslistErr, enumTaskError.checkEnvDnslistErr);
            }
            return true;
        }

        /// <summary>
        /// Returns false so that callers can write "return Fail(...)".
        /// </summary>
        private bool Fail(string message, enumTaskError error)
        {
            LastErrorMessage = message;
            Error = error;
            return false;
        }

        public override string ToString()
        {
            return Resources.strCheck3rdProvisionParamTaskName;
        }
    }
}

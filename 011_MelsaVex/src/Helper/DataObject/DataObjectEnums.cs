namespace MelsaVex.Helper.DataObject
{
    /// <summary>
    /// Kind of monitored security application. The upper-case names are the same values.
    /// </summary>
    public enum ApplicationType
    {
        NONE = 0,
        Firewall = 1,
        FIREWALL = Firewall,
        AntiVirus = 2,
        ANTIVIRUS = AntiVirus,
        AntiSpyware = 3,
        ANTISPYWARE = AntiSpyware
    }

    /// <summary>
    /// State of an agent presence watchdog, by the numeric code the firmware logs; the lower-case
    /// names also appear in the firmware's event text.
    /// </summary>
    public enum WatchdogState : byte
    {
        Unavailable = 0,
        Stopped = 1,
        Running = 2,
        Expired = 3,
        Disabled = 4
    }

    /// <summary>
    /// Severity of an entry of the firmware event log.
    /// </summary>
    public enum EventSeverity
    {
        OK = 0,
        Error = 1,
        Critical = 2
    }

    public enum AntiSpywareStatus
    {
        NA = 0,
        OFF = 1,
        ON = 2
    }

    public enum WindowsFirewallStatus
    {
        NA = 0,
        OFF = 1,
        ON = 2
    }

    /// <summary>
    /// Rating of a compliance rule, of a usage panel or of the whole network.
    /// </summary>
    public enum ComplianceRuleLevel
    {
        ComplianceRuleNone = 0,
        NA,
        Pass,
        Green,
        Yellow,
        Red,
        NotSupported,
        NotAvailable,
        NoViolations,
        SystemAsset,
        ComplianceLevelUnknown,
        ComplianceLevelGood,
        ComplianceLevelWarning,
        ComplianceLevelBad,
        AllGood,
        Discovery,
        LoginFailure,
        Unavailable,
        Unreachable
    }

    /// <summary>
    /// Predefined business-hour sets, and the custom one.
    /// </summary>
    public enum HVBizHourType
    {
        NormalBusinessHour = 0,
        ExtendedNormalBusinessHour,
        NormalWeekendBusinessHour,
        NormalWeekendExtendedBusinessHour,
        CustomHourType
    }
}

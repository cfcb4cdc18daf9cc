using System.Xml.Serialization;

namespace MelsaVex.Helper.Constant
{
    /// <summary>
    /// Names of the mutexes that mark a running instance. The Global\ ones are seen across
    /// sessions, the other one only in the session that created it.
    /// </summary>
    public static class AppGUID
    {
        public const string ITDirector = @"Global\{07BF6A0E-A71D-4EEA-97E9-CF5807CD79B0}";
        public const string ITDirectorInDiffSessioin = "{7B1BC128-3B80-4360-961D-EF23655EE33F}";
        public const string AMTProvisionTool = @"Global\{1FAF3B9B-413B-4A43-8657-9E7657D18D29}";
        public const string LegacyConfigTool = @"Global\{CC96C454-AB00-4152-9434-A87E8A4BE0AD}";
    }

    /// <summary>
    /// The tray program. Its switches are lower case because it lower-cases its arguments
    /// before comparing them.
    /// </summary>
    public static class ITDUIConstants
    {
        public const string ProcessName = "iSBNetworkHealthUtility.exe";
        public const string LaunchedByTaskScheduleParam = "-launchonlogin";
        public const string LaunchedByInstallerParam = "-launchedbyinstaller";
        public const string LaunchedByITDConfigParam = "-launchedbyitdconfig";
        public const string LaunchedByAmtConfigParam = "-launchedbyamtconfig";
    }

    /// <summary>
    /// The provisioning wizard and its switches.
    /// </summary>
    public static class AMTProvisionToolConstants
    {
        public const string ProcessName = "AMTProvisionTool.exe";
        public const string BySti = "-bysti";
        public const string ItdPassword = "-itdpassword";
    }

    /// <summary>
    /// The configuration tool and the files that are exported with it (names without extension
    /// where the caller adds one).
    /// </summary>
    public static class ITDConfigurationToolConstants
    {
        public const string ProcessName = "ITDConfigTool.exe";
        public const string ProcessMuiName = "ITDConfigTool.exe";
        public const string LaunchedByITDParam = "-launchedbyithv";
        public const string LaunchedByInstallerParam = "-launchedbyinstaller";
        public const string ITDMonitorAccountCache = "ITDMonitorAccount.cache";
        public const string PlatformDetectionLib = "PlatformDetectionWrapper";
        public const string CppHelperLib = "ISBNHUCppHelper";
        public const string ISBUesmLib = "ISBUesm";
        public const string msvcr90Lib = "msvcr90";
        public const string msvcp90Lib = "msvcp90";
        public const string msvcm90Lib = "msvcm90";
        public const string VC90Manifest = "Microsoft.VC90.CRT";
    }

    /// <summary>
    /// The Windows service.
    /// </summary>
    public static class ITDServiceConstants
    {
        public const string ProcessName = "ITDirectorService";
    }

    /// <summary>
    /// Ids of balloon messages that are not events of a provider.
    /// </summary>
    public static class BalloonEventFormatID
    {
        public const string ITDServiceStopped = "ITDServiceStopped";
    }

    /// <summary>
    /// Ids of the AMT agent-presence watchdogs that ITD registers (Guid text, "D" format).
    /// </summary>
    public static class AgentPresence
    {
        public const string ItdServiceWatchdog = "86FBD160-7D81-4B6D-A29B-5F9FEE4521F6";
        public const string ItdFirewallWatchdog = "75E602CD-583F-4739-A645-3E95CEC790C4";
        public const string ItdAntiVirusWatchdog = "A6281977-1C8F-4FF6-9BEE-FB3E60B9338D";
        public const string ItdAntiSpywareWatchdog = "3E2B5570-245B-4FFE-B2FE-1B75B64E117C";
    }

    /// <summary>
    /// Where the settings live: SettingRoot is a sub-key of HKEY_LOCAL_MACHINE, the catalogs are
    /// sub-keys of it.
    /// </summary>
    public static class RegistrySettingCatalog
    {
        public const string SettingRoot = @"SOFTWARE\Intel\Intel(R) IT Director";
        public const string CommonSetting = "Common";
    }

    /// <summary>
    /// Severity of an event or message. The other spellings share a value and are left out of
    /// XML, so a message is written with the first name.
    /// </summary>
    public enum enumEventSeverity
    {
        Normal = 0,
        [XmlIgnore] Information = Normal,
        [XmlIgnore] INFORMATIONAL = Normal,
        Warning = 1,
        [XmlIgnore] WARNING = Warning,
        Error = 2,
        [XmlIgnore] ERROR = Error,
        Critical = 3
    }

    /// <summary>
    /// Records of the power status log (stored as int).
    /// </summary>
    public enum HVPowerStatusType
    {
        INVALID = 0,
        POWERMONITOR_ON,
        POWERMONITOR_OFF,
        POWERCONFIG_CHANGED,
        CONFIGON_ON,
        CONFIGONON_OFF,
        SERVICE_STARTED,
        SERVICE_STOPPED,
        SYSTEM_STARTED,
        SYSTEM_STOPPED,
        SYSTEM_TIMEZONE_CHANGED00,
        SYSTEM_TIME_FORMER
    }
}

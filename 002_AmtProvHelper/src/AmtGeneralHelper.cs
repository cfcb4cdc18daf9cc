/*
 * Decides whether the AMT provisioning tool may be launched and answers related questions about
 * the local AMT state: its version, whether an admin password is in place, and whether passwords
 * should be synced. It also opens and closes AmtSystem connections. Each check reads the private
 * AmtInfo property, which resets one shared APAmtInfo object and refills it from HeciHelper on
 * every read. Those readings are combined with PlatformDetection results, the static APSettings
 * values and AmtProvUtility's provisioning phase. IsLaunchAmtTool runs its checks in a fixed
 * order, and the first one that matches decides both the result and the error code.
 */
using System;
using System.Threading;

using ManageabilityStack;

using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Utility;

using MelsaVex.Helper.Setting;

using MelsaVex.Helper.Logger;

using Microsoft.Win32;

using PlatformDetectionWrapper;

namespace AmtProvHelper
{
    /// <summary>
    /// Major and minor parts of the AMT version. The default constructor zeroes both, so a version
    /// that was never parsed reads as 0.0.
    /// </summary>
    internal class AmtVersion
    {
        public int major;
        public int minor;
        public  AmtVersion()
        {
            this.major = 0;
            this.minor = 0;
        }

        public AmtVersion(int ma, int mi)
        {
            this.major = ma;
            this.minor = mi;
        }
    }

    /// <summary>
    /// Snapshot of the ME/AMT state as read through HeciHelper. bAvailable is true only when every
    /// field below was actually read; otherwise the fields keep the defaults set by the constructor
    /// or by Reset.
    /// </summary>
    internal class APAmtInfo
    {
        public bool bAvailable;
        public bool bEnabled;

        public MeCoreVersions coreVersion;
        public MeProvisioningMode.ProvisioningModeEnum provMode;
        public HeciMeInfo.ProvisioningStateEnum provState;
        public AMTSKU amtsku;

        public AmtVersion m_amtVersion;

        public APAmtInfo()
        {
            this.bAvailable = false;
            this.bEnabled = false;
            this.coreVersion = null;
            this.provMode = MeProvisioningMode.ProvisioningModeEnum.Disable;
            this.provState = HeciMeInfo.ProvisioningStateEnum.PreProvisioning;
            this.amtsku = AMTSKU.CorporateManageable;
            this.m_amtVersion = new AmtVersion();
        }
        /// <summary>
        /// Restores the constructor defaults. m_amtVersion is replaced with a new instance rather
        /// than zeroed, so an AmtVersion reference taken before the reset keeps its old numbers.
        /// </summary>
        public void Reset()
        {
            this.bAvailable = false;
            this.bEnabled = false;
            this.coreVersion = null;
            this.provMode = MeProvisioningMode.ProvisioningModeEnum.Disable;
            this.provState = HeciMeInfo.ProvisioningStateEnum.PreProvisioning;
            this.amtsku = AMTSKU.CorporateManageable;
            this.m_amtVersion = new AmtVersion();
        }
        /// <summary>
        /// Splits on '.' and parses only the first two items, so "11.8.50" gives major 11 and minor
        /// 8. If "11.x" is passed, major is already set to 11 when the parse of "x" throws, so
        /// minor keeps its earlier value. The exception is logged as a warning and not rethrown.
        /// strVersion must be non-null, because Split runs before the try.
        /// </summary>
        public void ParseVersion(string strVersion)
        {
            string strTemp = strVersion;
            string[] items = strTemp.Split('.');
            try
            {
                if (items.Length >= 1)
                {
                    m_amtVersion.major = int.Parse(items[0]);
                }

                if (items.Length >= 2)
                {
                    m_amtVersion.minor = int.Parse(items[1]);
                }
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "ParseVersion", "Exception : {0}", e.Message);
            }

        }

        /// <summary>
        /// Returns the live AmtVersion object, not a copy, so a later Reset or ParseVersion on this
        /// instance changes what callers see through it.
        /// </summary>
        public AmtVersion AMTVersion
        {
            get
            {
                return m_amtVersion;
            }
        }
    }

    public class AmtGeneralHelper
    {
        
        public enum enumToLaunchAmtToolResult : int
        {
            /// <summary>
            /// IsLaunchAmtTool pairs each of these results with an enumToLaunchAmtToolErrorCode
            /// through its ref parameter.
            /// </summary>
            launch = 0,             //can launch amt provision tool
            noLaunch,               //can not launch amt tool 
            notSure,                //unknown.
            inProvisioning,        // if TaskScheduler's AdminPasswordBlob exist
        }

        /// <summary>
        /// Set by IsLaunchAmtTool to name the check that decided the result. It stays ok when the
        /// tool may be launched or when the decision came from the task-schedule setting.
        /// </summary>
        public enum enumToLaunchAmtToolErrorCode :int
        {
            ok = 0,
            amtInfoNoAvailable,
            amtNotSupport,
            B43BeforeUpgrade,
            amtNotEnable,
            amtVersionNotSupport,
            noAmtDriver,
            provisionedByItd,
            privisionedByIsv,
            amtToolIsRunning,
            generalProvisionOk,
            others = 255 ,
        }
        /// <summary>
        /// Classification returned by IsAmtCofiguredByITD. IsLaunchAmtTool acts only on
        /// amtConfiguredByItd and amtGeneralProvisioned; the other values let its checks continue.
        /// </summary>
        public enum enumCheckAmtConfigured:int
        {
            amtNotSupported = 0, //not supported
            amtConfiguredByItd,          //itd configured
            amtNotConfiguredByItd,       //no itd config found
            amtGeneralProvisioned,
            unknown = 255,
        }


        /// <summary>
        /// Shared settings read for ByITD, GeneralProvisionOk and BakcupAdminPasswordBlob. It is
        /// created once, when the class is first used.
        /// </summary>
        private static MelsaVex.Helper.Setting.APSettings _apSettings = new MelsaVex.Helper.Setting.APSettings();
        /// <summary>
        /// Created on first access to AmtInfo and then reused. Every caller gets the same instance
        /// back.
        /// </summary>
        private static APAmtInfo _meInfo = null;

        #region common
        /// <summary>
        /// Each read resets the shared object and queries HeciHelper again. A reference obtained
        /// earlier therefore changes whenever any method reads AmtInfo again. If HeciHelper is not
        /// available, the Reset defaults remain, with bAvailable and bEnabled both false. If any of
        /// the nullable values is null, or the version string is empty, only bAvailable is set to
        /// false.
        /// </summary>
        private static APAmtInfo AmtInfo
        {
            get
            {
                if (null == _meInfo)
                {
                    _meInfo = new APAmtInfo();
                }

                _meInfo.Reset();
                HeciHelper aa = HeciHelper.GetHeciHelper();
                if (aa.IsAvailable)
                {
                    if (aa.AmtSku!=null && aa.AmtState != null && aa.ProvisioningMode != null && aa.ProvisioningState != null &&
                        !String.IsNullOrEmpty(aa.VersionInString))
                    {
                            _meInfo.bAvailable = true;
                            _meInfo.amtsku = aa.AmtSku.Value;
                            _meInfo.bEnabled = aa.AmtState.Value;
                            _meInfo.provMode = aa.ProvisioningMode.Value;
                            _meInfo.provState = aa.ProvisioningState.Value;

                            _meInfo.ParseVersion(aa.VersionInString);
                    }
                    else
                    {
                        _meInfo.bAvailable = false;
                    }
                }
               

                return _meInfo;
            }
        }
        #endregion common

        /// <summary>
        /// Runs its checks in order and returns at the first one that decides: AMT support, a B43
        /// board without AMT, the driver, availability, enablement, version, ITD or general
        /// provisioning, and finally whether the tool is already running. Passing through every
        /// check gives launch.
        /// </summary>
        public static enumToLaunchAmtToolResult IsLaunchAmtTool(bool byTaskSchedule, ref enumToLaunchAmtToolErrorCode error)
        {
            error = enumToLaunchAmtToolErrorCode.ok;

            // A task-scheduled call skips every platform check and is decided only by the stored
            // ByITD setting.
            if(byTaskSchedule)
            {
                string launchByITD = _apSettings.ByITD;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "ByTaskSchedule : {0}", launchByITD);
                // Compared case-insensitively, so "Launch" gives launch and any other value gives
                // noLaunch. In both cases error stays ok.
                if (!launchByITD.ToLower().Equals("launch"))
                {
                    return enumToLaunchAmtToolResult.noLaunch;
                }
                return enumToLaunchAmtToolResult.launch;
                
            }


            //1.amt support
            PlatformDetection pd = new PlatformDetection();
            if (!pd.IsAmtSupport())
            {
                error = enumToLaunchAmtToolErrorCode.amtNotSupport;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,"AmtGeneralHelper.IsLaunchAmtTool","noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.noLaunch;
            }


            //2.B43 and no amt on board 

            if (pd.IsB43WithoutAmt() )
            {
                error = enumToLaunchAmtToolErrorCode.B43BeforeUpgrade;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.noLaunch;
            }

            //3. LMS Or MEI is not installed
            if (!pd.IsAmtDriverInstalled())
            {
                error = enumToLaunchAmtToolErrorCode.noAmtDriver;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.notSure;
            }


            //4、
            //call AmtInfo to get info.
            APAmtInfo amtInfo = AmtInfo;
            if (!amtInfo.bAvailable)
            {
                error = enumToLaunchAmtToolErrorCode.amtInfoNoAvailable;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "notSure : {0}", error.ToString());
                return enumToLaunchAmtToolResult.notSure;
            }

            // A disabled AMT returns notSure, not noLaunch, with error amtNotEnable.
            if (!amtInfo.bEnabled)
            {
                error = enumToLaunchAmtToolErrorCode.amtNotEnable;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.notSure;
            }

            //5.check support level
            if (!AmtProvUtility.IsSupportedAmtVersion(amtInfo.AMTVersion.major, amtInfo.AMTVersion.minor))
            {
                error = enumToLaunchAmtToolErrorCode.amtVersionNotSupport;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}[{1}.{2}]", error.ToString(),amtInfo.AMTVersion.major,amtInfo.AMTVersion.minor);
                return enumToLaunchAmtToolResult.noLaunch;
            }
           
            //5.2 probisionByItd
            enumCheckAmtConfigured checkConfigured = IsAmtCofiguredByITD();
            if (checkConfigured == enumCheckAmtConfigured.amtConfiguredByItd)
            {
                error = enumToLaunchAmtToolErrorCode.provisionedByItd;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.noLaunch;
            }

            //5.5 generalProvisionOk
            if(checkConfigured == enumCheckAmtConfigured.amtGeneralProvisioned)
            {
                error = enumToLaunchAmtToolErrorCode.generalProvisionOk;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "notSure : {0}", error.ToString());
                return enumToLaunchAmtToolResult.notSure;
            }

            // If another process already holds the tool's named mutex, the result is
            // inProvisioning and not noLaunch.
            if (IsAmtToolRunning())
            {
                error = enumToLaunchAmtToolErrorCode.amtToolIsRunning;
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "noLaunch : {0}", error.ToString());
                return enumToLaunchAmtToolResult.inProvisioning;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsLaunchAmtTool", "launch : {0}");
            return enumToLaunchAmtToolResult.launch;
        }

        /// <summary>
        /// Returns false unless AMT is available, enabled, has its driver installed and reports
        /// Provisioned. After that, the phase and the settings decide.
        /// </summary>
        public static bool IsAdminpasswordProtected()
        {
            APAmtInfo aa = AmtInfo;
            if (!aa.bAvailable)
            {
                return false;
            }

            if (!aa.bEnabled)
            {
                return false;
            }

            PlatformDetection pd = new PlatformDetection();
            if (!pd.IsAmtDriverInstalled())
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsAdminpasswordProtected", "No LMS or MEI");
                return false;
            }


            if (aa.provState != HeciMeInfo.ProvisioningStateEnum.Provisioned)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsAdminpasswordProtected", "no : amt status[{0}]",aa.provState.ToString());
                return false;
            }
            
            // The second part repeats the ClearState test in negated form, so in effect this is
            // true when the phase is ClearState or GeneralProvisionOk is set.
            if (AmtProvUtility.ProvisionPhase == AmtProvUtility.enumAPPhase.ClearState || ( _apSettings.GeneralProvisionOk && AmtProvUtility.ProvisionPhase != AmtProvUtility.enumAPPhase.ClearState))
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsAdminpasswordProtected", "yes : GeneralProvision[{0}]:provisionPhase[{1}]", _apSettings.GeneralProvisionOk.ToString(), AmtProvUtility.ProvisionPhase.ToString());
                return true;
            }
            
            //if apsettings not empty, it is provisioning by  operator.
            if (_apSettings.BakcupAdminPasswordBlob != null && (int)AmtProvUtility.ProvisionPhase > (int)AmtProvUtility.enumAPPhase.ScheduleTask)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "AmtGeneralHelper.IsAdminpasswordProtected", "yes : BakcupAdminPasswordBlob is not empty");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns "major.minor", for example "11.8". It returns an empty string when AMT is
        /// unavailable or disabled. A version string that failed to parse shows the defaults, such
        /// as "0.0".
        /// </summary>
        public static string GetAmtVersion()
        {
            APAmtInfo aa = AmtInfo;
            if (!aa.bAvailable)
            {
                return string.Empty;
            }

            if (!aa.bEnabled)
            {
                return string.Empty;
            }

            return String.Format("{0}.{1}", aa.AMTVersion.major, aa.AMTVersion.minor);
        }


        /// <summary>
        /// Reads AmtInfo several times, and each read queries HeciHelper again. When AMT is
        /// unavailable, bEnabled keeps its Reset value of false, so that case also returns false at
        /// the first check.
        /// </summary>
        public static bool IsSyncAmtPassword()
        {
            // version and provisioned
            if (!AmtInfo.bEnabled)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "IsSyncAmtPassword", "AMT not enabled");
                return false;
            }

            if (!AmtProvUtility.IsSupportedAmtVersion(AmtInfo.AMTVersion.major, AmtInfo.AMTVersion.minor))
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "IsSyncAmtPassword", "AMT version not supported by ITD");
                return false;
            }

            // True only for a supported, enabled AMT that reports Provisioned while the
            // provisioning phase is ClearState.
            if (AmtInfo.provState == HeciMeInfo.ProvisioningStateEnum.Provisioned &&
                AmtProvUtility.ProvisionPhase == AmtProvUtility.enumAPPhase.ClearState)
            {
                return true;
            }
            return false;
        }


        //mei only
        private static enumCheckAmtConfigured IsAmtCofiguredByITD()
        {
            PlatformDetection pd = new PlatformDetection();

            if (!pd.IsAmtSupport())
            {
                return enumCheckAmtConfigured.amtNotSupported;
            }

            if (!AmtInfo.bAvailable)
            {
                return enumCheckAmtConfigured.unknown;
            }

            //ProvisioningStateEnum
            if (AmtInfo.provState != HeciMeInfo.ProvisioningStateEnum.Provisioned)
            {
                return enumCheckAmtConfigured.amtNotConfiguredByItd;
            }
            
             
            if (AmtProvUtility.ProvisionPhase != AmtProvUtility.enumAPPhase.ClearState )
            {
                if (!_apSettings.GeneralProvisionOk)
                {
                    return enumCheckAmtConfigured.amtNotConfiguredByItd;
                }

                return enumCheckAmtConfigured.amtGeneralProvisioned;
                
            }

            string admin = String.Empty;
            string pass = String.Empty;

            // In the ClearState phase, the answer depends only on whether an agent presence
            // account can be retrieved. The admin and pass values it returns are not used here.
            if (!AmtProvUtility.GetAgentPresenceAccount(ref admin, ref pass))
            {
                return enumCheckAmtConfigured.amtNotConfiguredByItd;
            }
            
            return enumCheckAmtConfigured.amtConfiguredByItd;
        }
        /// <summary>
        /// A null argument is ignored, and a system that is not connected is disposed at once.
        /// Otherwise the method requests Disconnect, polls for Disposed or Invalid, and calls
        /// Dispose whether or not that state was reached.
        /// </summary>
        public static void DisconnectAmt(AmtSystem computer)
        {
            if (computer == null)
            {
                return;
            }

            if (computer.State != AmtSystemObjState.Connected)
            {
                computer.Dispose();
                return;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "DisconnectAmt", "Try to disconnect to AMT... ...");

            computer.Disconnect();
            // The post-increment test runs the body with i from 1 to 10, which allows up to ten
            // state checks one second apart. That is about 10 seconds before the method gives up
            // and disposes anyway.
            for (int i = 0; i++ < 10; )
            {
                if (computer.State == AmtSystemObjState.Disposed || computer.State == AmtSystemObjState.Invalid)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "DisconnectAmt", "Bingo!!! AMT dis-connected");
                        break;
                    }
                Thread.Sleep(1000);
            }

            computer.Dispose();
        }

        /// <summary>
        /// When local is true, url and port are ignored and the connection goes to localhost on
        /// port 16992. The connection uses WS-Man with no TLS and no automatic cache fetch. The
        /// method returns a connected AmtSystem for the caller to release with DisconnectAmt;
        /// otherwise it disposes the object and returns null. An exception also gives null.
        /// </summary>
        public static AmtSystem ConnectToAmt(bool local,string url,int port,string username,string password)
        {

            AmtSystem amtSystem = null;

            try
            {
                if (local)
                {
                    amtSystem = new AmtSystem("localhost", 16992, username, password, false, false);
                    amtSystem.LocalConnection = true;
                }
                else
                {
                    amtSystem = new AmtSystem(url, port, username, password, false, false);
                }
                amtSystem.WsManSupport = true;
                amtSystem.UseTls = false;

                amtSystem.AutoFetchCache = false;

                // Makes at most two attempts. The 3-second pause also follows a failed second
                // attempt, so the worst case is about 2 × (20 + 3) = 46 seconds.
                for (int j = 0; j < 2; j++)
                {
                    //try to connect to amt
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ConnectAmt", "Try to connect to AMT...");
                    amtSystem.Connect();
                    
                    // Sleeps before each check, for up to 20 checks. Any state other than
                    // Connected or Connecting ends the wait early, which is treated as a failed
                    // attempt.
                    for (int i = 0; i++ < 20; )
                    {
                        Thread.Sleep(1000);
                        if(amtSystem.State == AmtSystemObjState.Connected)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ConnectAmt", "Bingo!!! AMT connected");
                            break;
                        }

                        if (amtSystem.State != AmtSystemObjState.Connecting)
                        {
                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ConnectAmt", "state : {0}", amtSystem.State.ToString());
                            break;
                        }

                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ConnectAmt", "AMT connecting... ...");
                    }

                    if (amtSystem.State == AmtSystemObjState.Connected)
                    {
                        break;
                    }

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "ConnectAmt", "Failed to connect to amt. Sleep 3 seconds and try again ");
                    Thread.Sleep(3000);
                }
            }catch(Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "ConnectAmt", "Exception : {0} ", e.Message);

                return null;
            }

            if (amtSystem.State == AmtSystemObjState.Connected)
            {
                return amtSystem;
            }

            amtSystem.Dispose();
            return null;
        }


        /// <summary>
        /// Reports whether another process has already created the tool's named mutex. createdNew
        /// is false in that case, so bb becomes true. When this call created the mutex itself, it
        /// releases it before closing, so it does not keep the name held. Any exception is logged
        /// and returns false.
        /// </summary>
        public static bool IsAmtToolRunning()
        {
            Mutex mutex = null;
            bool aa = false;
            bool bb = false;
            try
            {
                mutex = new Mutex(true, AppGUID.AMTProvisionTool, out aa);
                bb = !aa;
                if (aa)
                {
                    mutex.ReleaseMutex();
                }
                mutex.Close();
            }catch(Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "IsAmtToolRunning", "Exception : {0} ", e.Message);
                bb = false;
            }
            return bb;

        }



    }
}

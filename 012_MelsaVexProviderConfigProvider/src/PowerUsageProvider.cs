/*
 * Records power-monitor events and business-hour settings, and builds a compliance report from two
 * XML logs stored beside the executing assembly. The business-hours definition is kept serialized
 * in BusinessHoursSettings. SetConfiguration compares a new definition with the stored one,
 * appends a matching event through UpdatePowerStatusLog, then saves. UpdatePowerStatusLog filters
 * events against the process-wide last status and appends to the status log; for start events
 * while monitoring is enabled, it also updates the per-day power-on-times log. GetComplianceInfo
 * reads both logs over a window of SavedDays days ending today. Every file access here runs while
 * LockObj is held, and the named mutex is taken inside that lock.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Threading;
using System.Reflection;
using MelsaVex.Provider.DataType;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Common;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Logger;
using BelteTix.QueryProvider;


namespace MelsaVex.Provider.ConfigProvider
{
    public class PowerUsageProvider : BaseProvider
    {
        /// <summary>
        /// In-process lock shared by all instances; it serializes configuration reads and writes,
        /// status updates and compliance reads.
        /// </summary>
        private static Object LockObj = new Object();
        /// <summary>
        /// Named system-wide mutex, so other processes opening a mutex with the same name are also
        /// serialized against reads and writes of both log files.
        /// </summary>
        private static Mutex globalFileMutex = new Mutex(false, "globalHVPowerMonitorFileMutext");
        /// <summary>
        /// Registry key under the common-setting catalog that holds the SavedDays and
        /// ToleranceHours values read below.
        /// </summary>
        private static string RegKeyPowerStatusLogReg = "PowerStatusLog";
        private static string RegValueSavedDays = "SavedDays";
        private static string RegValueToleranceHours = "ToleranceHours";
        /// <summary>
        /// Last status accepted by UpdatePowerStatusLog, static so every instance in the process
        /// shares it; starts as INVALID, so the first event is never suppressed.
        /// </summary>
        private static HVPowerStatusType m_currentStatus = HVPowerStatusType.INVALID;

        private static string SERVICE_NAME_INTELITDIRECTOR = "ITDirectorService";

        /// <summary>
        /// Initialises TimeZoneHelper's timezone info on construction; later UpdatePowerStatusLog
        /// calls ask TimeZoneHelper.UpdateTimezone whether a timezone change should be recorded.
        /// </summary>
        public PowerUsageProvider()
            : base(ISBNHUProviderType.PowerUsage)
        {
            TimeZoneHelper.InitTimezoneInfo();
        }

        /// <summary>    
        /// check if this provider is available    
        /// </summary>    
        /// <returns></returns> 
        public override bool IsProviderAvailable()
        {
            // Unconditionally reports the provider as available; no service or file check is made
            // here.
            return true;
        }


        /// <summary>
        /// File names only; GetLogAbsolutePath places them in the directory of the executing
        /// assembly.
        /// </summary>
        private static String _powerOnTimesLogFile = "HVPowerOnTimesLog.xml";
        private static String _powerOnStatusLogFile = "HVPowerStatusLog.xml";//default.


        /// <summary>
        /// Builds the full path by cutting the assembly location at its last slash or backslash and
        /// appending a backslash and the log name. For a location "C:\app\x.dll" and log "a.xml"
        /// the result is "C:\app\a.xml". If the location has no separator, the whole location is
        /// kept as the prefix.
        /// </summary>
        private string GetLogAbsolutePath(string log)
        {
            //working path.
            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            String path = asm.Location;
            int index = path.LastIndexOfAny(new char[] { '\\', '/' });
            {
                if (index != -1)
                {
                    path = path.Substring(0, index);
                }
            }
            return path + "\\" + log;
        }

        /// <summary>
        /// monitor log file
        /// </summary>
        private string CurrentPowerStatusLogFile
        {
            get{
                return _powerOnStatusLogFile;
            } 
        }

        #region config and runtime file
        /// <summary>
        /// get configuration file
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override BaseDataObject GetConfiguration(ConfigureContext context)
        {
            // Returns null when no definition is stored or it cannot be deserialized, otherwise a
            // fresh object whose bhDef came from the settings store.
            bool _ret = false;
            PowerUsageConfigDataObject obj = new PowerUsageConfigDataObject();
            lock (LockObj)
            {
                _ret = LoadConfiguration(ref obj);
            }
            if (!_ret)
            {
                return null;
            }
            else
            {
                return obj;
            }
        }

        /// <summary>
        /// async set policy
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dataobj"></param>
        /// <returns></returns>
        public override int SetConfiguration(ConfigureContext context, BaseDataObject dataobj)
        {
            // Rejects any data object that is not a PowerUsageConfigDataObject with -1 before
            // anything is loaded or logged.
            PowerUsageConfigDataObject obj = dataobj as PowerUsageConfigDataObject;
            if (obj == null)
            {
                return -1;
            }
            int _ret = 0;
            bool _isChanged = false;
            bool _flag = false;

            // Stays INVALID when nothing needs logging; only a non-INVALID value causes a status
            // record to be written.
            HVPowerStatusType newTog = HVPowerStatusType.INVALID;
            //load orgin configurate firstly.
            PowerUsageConfigDataObject oldObj = new PowerUsageConfigDataObject();
            lock (LockObj)
            {
                // The stored configuration is read under the lock, but the lock is released before
                // the comparison and the later save, so the save can overwrite another thread's
                // change made in between.
                _flag = LoadConfiguration(ref oldObj);
            }
            // No stored definition, or one that cannot be read: the new one is always saved, and
            // its enabled flag becomes a POWERMONITOR_ON or POWERMONITOR_OFF record.
            if (!_flag)//orgin configurate load failed. new Configration will store.
            {
                _isChanged = true;

                if (obj.bhDef.isEnabled)
                {
                    newTog = HVPowerStatusType.POWERMONITOR_ON;
                }
                else
                {
                    newTog = HVPowerStatusType.POWERMONITOR_OFF;
                }
            }
            else
            {
                //if true: comparing the configuration, we need configurate toggle of business-hour and time-changed.
                //if false:comparing the configuration.
                if (oldObj.Equals(obj))
                {
                    //compare powermotior enable toggle
                    if (obj.bhDef.isEnabled != oldObj.bhDef.isEnabled)
                    {
                        _isChanged = true;
                        if (obj.bhDef.isEnabled)
                        {
                            newTog = HVPowerStatusType.POWERMONITOR_ON;
                        }
                        else
                        {
                            newTog = HVPowerStatusType.POWERMONITOR_OFF;
                        }
                    }
                    else
                    {
                        _isChanged = false;
                    }
                }
                else
                {
                    // Unequal definitions are always saved. With old enabled true and new enabled
                    // false, CONFIGONON_OFF is logged; with both flags the same,
                    // POWERCONFIG_CHANGED is logged.
                    _isChanged = true;
                    //compare powermoitor configure and powermoinitor enable toggle
                    if (obj.bhDef.isEnabled == oldObj.bhDef.isEnabled)
                    {
                        //power monitor Config changed
                        newTog = HVPowerStatusType.POWERCONFIG_CHANGED;
                    }
                    else
                    {
                        //business-hour enable(configure on) or disable(configure off)
                        if (obj.bhDef.isEnabled)
                        {
                            newTog = HVPowerStatusType.CONFIGON_ON;
                        }
                        else
                        {
                            newTog = HVPowerStatusType.CONFIGONON_OFF;
                        }
                    }
                }
            }

            // The status record is written before the configuration save, so a failed save still
            // leaves the event in the status log while the method returns -1.
            if (_isChanged)
            {
                if (newTog != HVPowerStatusType.INVALID)
                {
                    //toggle changed we save Powermoniter StatusLog.
                    UpdatePowerStatusLog(DateTime.Now, newTog);
                }

                lock (LockObj)
                {
                    // Maps the save result to the provider convention: 0 on success, -1 on
                    // failure.
                    _ret = (SaveConfiguration(obj)) ? 0 : -1;
                }
            }
            return _ret;
        }

        /// <summary>
        /// we must check ZENLALIXNetwork Configuration manual tool(ITDirectorService) run or not.  if not,the binary don't start
        /// </summary>
        /// <returns></returns>
        public bool IsServiceAvailable()
        {
            // Reports true only when a service whose name matches ITDirectorService, ignoring
            // case, is found in Running state. A missing or stopped service gives false, and so
            // does any exception from the service enumeration, which is logged.
            bool _ret = false;
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController service in services)
                {
                    // Both names are lower-cased so the match ignores case; the loop stops at the
                    // first running match.
                    if (service.ServiceName.ToLower() == SERVICE_NAME_INTELITDIRECTOR.ToLower())
                    {
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            _ret = true;
                            break;
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "IsServiceAvailable", "Exception : {0}", ex.Message);
            }
            return _ret;
        }

        /// <summary>
        /// load configuration from file
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool LoadConfiguration(ref PowerUsageConfigDataObject obj)
        {
            // Fills obj.bhDef from the serialized definition held by BusinessHoursSettings. It
            // returns true only when a non-null definition results, so callers may use bhDef
            // without a null check after a true return.
            String def = String.Empty;
            BusinessHoursSettings bhSetting = new BusinessHoursSettings();
            // The try also covers reading the settings property, so a failure in the store itself
            // ends in false rather than an exception.
            try
            {
                def =  bhSetting.HVBizHourDefStream;
                if (String.IsNullOrEmpty(def))
                {
                    // An empty or missing stored string means no configuration has been saved yet;
                    // false is returned.
                    obj.bhDef = null;
                }
                else
                {
                    // The as-cast turns a deserialized object of another type into null, which is
                    // reported as a failed load.
                    obj.bhDef = HVBizHourDef.Deserialize(typeof(HVBizHourDef), def) as HVBizHourDef;
                }

            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "LoadConfiguration", "Exception : {0}", ex.Message);
                obj.bhDef = null;
            }
            if (obj.bhDef == null)
            {
                return false;
            }
            return true;
        }

        private void xs_LoadConfig_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }
        private void xs_LoadConfig_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }
        private void xs_LoadConfig_UnknownElement(object sender, XmlElementEventArgs e)
        {
        }

        /// <summary>
        /// save configuration as xml file
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool SaveConfiguration(PowerUsageConfigDataObject obj)
        {
            // A definition-less object is refused without touching the stored settings.
            if (obj.bhDef == null)
            {
                return false;
            }
            bool _ret = false;
            BusinessHoursSettings bhSetting = new BusinessHoursSettings();
            try
            {
                // Assigning the property persists the serialized definition; any serialization or
                // store exception is logged and reported as false.
                bhSetting.HVBizHourDefStream = HVBizHourDef.Serialize(obj.bhDef);
                _ret = true;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SaveConfiguration", "Exception : {0}", ex.Message);
            }
            return _ret;
        }

        #region power on times log
        //load xml file
        /// <summary>
        /// load power on times log
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool LoadPowerOnTimesLog(ref HVPowerOnTimesLogDataObject obj)
        {
            // Reads the whole power-on-times XML file into obj.m_PmtLog. It returns false when the
            // file is missing (FileMode.Open throws), cannot be parsed, or does not hold an
            // HVPowerOnTimesLog.
            XmlSerializer xs = new XmlSerializer(typeof(HVPowerOnTimesLog));
            // Handlers for XML content the serializer does not map; they do nothing, so such
            // content is passed over.
            xs.UnknownNode += new XmlNodeEventHandler(xs_LoadOnTimesLog_UnknownNode);
            xs.UnknownAttribute += new XmlAttributeEventHandler(xs_LoadOnTimesLog_UnknownAttribute);
            xs.UnknownElement += new XmlElementEventHandler(xs_LoadOnTimesLog_UnknownElement);

            FileStream fs = null;
            String wholePath = GetLogAbsolutePath(_powerOnTimesLogFile);
            try
            {
                // The mutex is taken inside try, and the finally releases it and closes the stream
                // whether opening or parsing succeeded or failed.
                globalFileMutex.WaitOne();
                fs = new FileStream(wholePath, FileMode.Open);
                
                obj.m_PmtLog = xs.Deserialize(fs) as HVPowerOnTimesLog;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "LoadPowerOnTimesLog", "Exception : {0}", ex.Message);
                // On failure the previous m_PmtLog value is replaced with null so the check below
                // reports false.
                obj.m_PmtLog = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                globalFileMutex.ReleaseMutex();
            }

            if (obj.m_PmtLog == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Intentionally empty: unknown nodes in the power-on-times file are ignored.
        /// </summary>
        private void xs_LoadOnTimesLog_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }
        private void xs_LoadOnTimesLog_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }
        private void xs_LoadOnTimesLog_UnknownElement(object sender, XmlElementEventArgs e)
        {
        }

        /// <summary>
        /// save power on times log
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool SavePowerOnTimesLog(HVPowerOnTimesLogDataObject obj)
        {
            // Overwrites the power-on-times file with the whole log; nothing is written when the
            // log is null.
            if (obj.m_PmtLog == null)
            {
                return false;
            }

            bool _ret = false;
            FileStream fs=null;
            XmlSerializer xss = new XmlSerializer(typeof(HVPowerOnTimesLog));
            String wholePath = GetLogAbsolutePath(_powerOnTimesLogFile);
            try
            {
                globalFileMutex.WaitOne();
                // FileMode.Create truncates an existing file, so the file always holds exactly the
                // serialized in-memory log.
                fs = new FileStream(wholePath, FileMode.Create);
                xss.Serialize(fs, obj.m_PmtLog);
                _ret = true;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SavePowerOnTimesLog", "Exception : {0}", ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                globalFileMutex.ReleaseMutex();
            }
            return _ret;
        }
        #endregion

        #region power Stauts and power on time day by day
        /// <summary>
        /// load power status log
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool LoadPowerStatusLog(ref HVPowerStatusLogDataObject obj, string log)
        {
            // Same pattern as LoadPowerOnTimesLog, but for the status log named by the log
            // argument; the result lands in obj.m_PmsLog, which is null on any failure.
            XmlSerializer xs = new XmlSerializer(typeof(HVPowerStatusLog));
            xs.UnknownNode += new XmlNodeEventHandler(xs_LoadStatusLog_UnknownNode);
            xs.UnknownAttribute += new XmlAttributeEventHandler(xs_LoadStatusLog_UnknownAttribute);
            xs.UnknownElement += new XmlElementEventHandler(xs_LoadStatusLog_UnknownElement);

            FileStream fs=null;
            String wholePath = GetLogAbsolutePath(log);
            try
            {
                // Taken inside try, so the finally below always releases it after a wait, even
                // when the open throws for a missing file.
                globalFileMutex.WaitOne();
                fs = new FileStream(wholePath, FileMode.Open);
                obj.m_PmsLog = xs.Deserialize(fs) as HVPowerStatusLog;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "LoadPowerStatusLog", "Exception : {0}", ex.Message);
                obj.m_PmsLog = null;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                globalFileMutex.ReleaseMutex();
            }
            if (obj.m_PmsLog == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Intentionally empty: unknown content in the status log file is ignored.
        /// </summary>
        private void xs_LoadStatusLog_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }
        private void xs_LoadStatusLog_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }
        private void xs_LoadStatusLog_UnknownElement(object sender, XmlElementEventArgs e)
        {
        }

        /// <summary>
        /// save power status log
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool SavePowerStatusLog(HVPowerStatusLogDataObject obj)
        {
            // Always writes to CurrentPowerStatusLogFile, whatever file name the matching load was
            // given.
            if (obj.m_PmsLog == null)
            {
                return false;
            }

            bool _ret = false;
            FileStream fs = null;
            XmlSerializer xss = new XmlSerializer(typeof(HVPowerStatusLog));
            String wholePath = GetLogAbsolutePath(CurrentPowerStatusLogFile);
            try
            {
                globalFileMutex.WaitOne();
                // Replaces the whole file; the in-memory log must already contain every earlier
                // record or they are lost.
                fs = new FileStream(wholePath, FileMode.Create);
                xss.Serialize(fs, obj.m_PmsLog);
                _ret = true;
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SavePowerStatusLog", "Exception : {0}", ex.Message);
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                globalFileMutex.ReleaseMutex();
            }
            return _ret;
        }

        /// <summary>
        /// Update PowerStatus log file when System time changed.
        /// No need record power on times at this time.
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool UpdatePowerStatusLogOnSystemTimeChanged(DateTime date)
        {
            // Writes the pre-change time as a SYSTEM_TIME_FORMER record, then the current time as
            // SERVICE_STARTED. If the last status is a stop, UpdatePowerStatusLog drops both. The
            // result is always true.
            UpdatePowerStatusLog(date, HVPowerStatusType.SYSTEM_TIME_FORMER);
            UpdatePowerStatusLog(System.DateTime.Now, HVPowerStatusType.SERVICE_STARTED);
            return true;
        }
        #endregion

        #region read registry setting

        /// <summary>
        /// Get saved days from registry
        /// </summary>
        private int SavedDays
        {
            // Number of calendar days the compliance report covers, read from the registry on
            // every access.
            get
            {
                // Read outside the try; a non-int registry value makes the cast throw
                // InvalidCastException, which is caught and falls back to 60.
                object regObj = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, RegKeyPowerStatusLogReg, RegValueSavedDays);
                int days = 60;
                try
                {
                    if (regObj != null)
                    {
                        days = (int)regObj;
                    }
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,  "SavedDays", "Exception : {0}", ex.Message);
                    days = 60;
                }
                
                // Zero is accepted and gives an empty per-day summary; negative values fall back
                // to 60.
                if (days >= 0)
                {
                    return days;
                }
                
                return 60;

            }
        }

        /// <summary>
        /// Get tolerance hours from registry
        /// </summary>
        private int ToleranceHours
        {
            // Hours value read from the registry on every access; values outside 0 to 23, or
            // values that are not int, fall back to 1.
            get
            {
                object regObj = RegistrySettingMethod.GetValue(RegistrySettingCatalog.CommonSetting, RegKeyPowerStatusLogReg, RegValueToleranceHours);
                int hours = 1;
                try
                {
                    if (regObj != null)
                    {
                        hours = (int)regObj;
                    }
                }
                catch (Exception ex)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "ToleranceHours", "Exception : {0}", ex.Message);
                    hours = 1;
                }

                // Example: a stored 5 is returned as is, while 24 or -2 both give 1.
                if (hours >= 0 && hours < 24)
                {
                    return hours;
                }
                
                return 1;// default: 1 hour
            }
        }
        #endregion



        /// <summary>
        /// update power-on-status log(LOCAL TIME if user not change his local time)
        /// </summary>
        /// <param name="status"></param>
        public bool UpdatePowerStatusLog(DateTime date, HVPowerStatusType status)
        {
   
            //updating Powermonitor.log file
            date = DateTime.SpecifyKind(date, DateTimeKind.Unspecified);
            // The date is made Unspecified so the XML serializer writes it without a UTC or local
            // offset.
            lock(LockObj)
            {
                //if last_status is stopped by service and current status is stopped. no need updating log file.(we must check service install is  automatic)
                //if last_status is stopped by system and current status is stopped. no need updating log file.(we must check service install is  automatic)
                if ((m_currentStatus == HVPowerStatusType.SERVICE_STOPPED) || (m_currentStatus == HVPowerStatusType.SYSTEM_STOPPED))
                {
                    if ((status != HVPowerStatusType.SYSTEM_STOPPED) && (status != HVPowerStatusType.SERVICE_STOPPED))
                    {
                        return true;
                    }
                }

                //real stopped by service
                if (status == HVPowerStatusType.SERVICE_STOPPED)
                {
                    // A service stop that follows a system stop is treated as part of the shutdown
                    // and not logged.
                    if (m_currentStatus == HVPowerStatusType.SYSTEM_STOPPED)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.DBG, "PowerUsageProvider.UpdatePowerStatusLog", "the stopped is launched by system shutdown. no need to record the status in log file");
                        return true;
                    }
                    else
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.DBG, "PowerUsageProvider.UpdatePowerStatusLog", "the stopped is launched by service. record the status in log file");
                    }
                }

                // The accepted status becomes the new filter state before the writes, so it holds
                // even if the file writes below fail.
                m_currentStatus = status;

                //record system time change event
                if (TimeZoneHelper.UpdateTimezone())
                {
                    UpdateHVPowerOnStatusLog(date, HVPowerStatusType.SYSTEM_TIMEZONE_CHANGED00);
                    //update date value.
                    date = DateTime.SpecifyKind(System.DateTime.Now, DateTimeKind.Unspecified);
                }
                UpdateHVPowerOnStatusLog(date, status);
                UpdateHVPowerOnTimesLog(date, status);
            }
           
            return true;
        }

        /// <summary>
        /// Loads the status log and appends one record, or starts a new log with that record when
        /// the file is missing or unreadable. The save result is ignored and the method always
        /// returns true.
        /// </summary>
        private bool UpdateHVPowerOnStatusLog(DateTime date, HVPowerStatusType status)
        {
            HVPowerStatusLogDataObject logObj = new HVPowerStatusLogDataObject();
            // A corrupt file is treated like a missing one, so the next save replaces it with a
            // log holding only this record.
            if (!LoadPowerStatusLog(ref logObj, CurrentPowerStatusLogFile))
            {
                logObj.InitPowerStatusLog(date, status);
            }
            else
            {
                logObj.UpdateRecord(date, status);
            }
            SavePowerStatusLog(logObj);
            return true;
        }

        /// <summary>
        /// Updates the per-day power-on-times log, but only for SYSTEM_STARTED or SERVICE_STARTED
        /// events while a configuration loads and has monitoring enabled; otherwise it returns true
        /// without writing.
        /// </summary>
        private bool UpdateHVPowerOnTimesLog(DateTime date, HVPowerStatusType status)
        {
            PowerUsageConfigDataObject cObj = new PowerUsageConfigDataObject();
            // A failed load returns before bhDef is read, so the enabled check below never sees a
            // null definition.
            if (!LoadConfiguration(ref cObj))
            {
                return true;
            }
            if (!cObj.bhDef.isEnabled)
            {
                return true;
            }

            if (status == HVPowerStatusType.SYSTEM_STARTED || status == HVPowerStatusType.SERVICE_STARTED)
            {
                HVPowerOnTimesLogDataObject logObj = new HVPowerOnTimesLogDataObject();
                // Unlike the status log, a new log is initialised and the same event is still
                // applied by UpdateRecord below, which receives the whole configuration.
                if (!LoadPowerOnTimesLog(ref logObj))
                {
                    logObj.InitPowerOnTimesLog(date);
                }
                logObj.UpdateRecord(date, cObj);
                SavePowerOnTimesLog(logObj);
            }

            return true;
        }

        #endregion

        #region compliance overview
        /// <summary>
        /// get compliance information from log file.
        /// </summary>
        /// <param name="context">query context</param>
        /// <param name="start">This date will be Orginal start day of monitor</param>
        /// <param name="end">This date will be today</param>
        /// <returns></returns>
        public override ComplianceBaseObject GetComplianceInfo(InventoryQueryContext context, DateTime start, DateTime end)
        {
            // The context, start and end arguments are ignored; the window comes from SavedDays
            // and the current time.
            return GetComplianceInfo();
        }

        /// <summary>
        /// Get all compliance information from log file.
        /// Except for policy setting, we will get the following 3 kinds of compliance conditions:
        /// 1. whether the service is down in Business hour or not -- need check with power status log
        /// 2. whether the power on times is over than the setting in Business hour or not -- need check with power making log
        /// 3. whether the configuration is changed or not within allowed days -- need check with power status log
        /// </summary>
        /// <returns></returns>
        private ComplianceBaseObject GetComplianceInfo()
        {
            // The window spans SavedDays calendar days ending today. With SavedDays 60, 59 days
            // are subtracted from now and the time is cut to midnight, so the report covers today
            // plus the 59 days before it. With SavedDays 0, the start is tomorrow at midnight and
            // nothing is in range.
            TimeSpan tte = new TimeSpan(SavedDays - 1, 0, 0, 0);
            DateTime end = DateTime.SpecifyKind(System.DateTime.Now, DateTimeKind.Unspecified);
            DateTime tmpDate = DateTime.SpecifyKind(end - tte, DateTimeKind.Unspecified);
            DateTime ymdStart = DateTime.SpecifyKind(new DateTime((tmpDate).Year, (tmpDate).Month, (tmpDate).Day), DateTimeKind.Unspecified);
            // Held for the whole report so no status update can rewrite either log between the two
            // reads.
            lock (LockObj)
            {
                PowerUsageConfigDataObject cObj = new PowerUsageConfigDataObject();
                if (!LoadConfiguration(ref cObj))
                {
                    // Without a stored configuration, no report is produced and the caller gets
                    // null.
                    return null;
                }

                PowerComplianceObject obj = new PowerComplianceObject();
                obj.powerUsageConfig = cObj;

                // The results of both helpers are ignored; each fills its own fields of obj.
                GetComplianceInfoFromHVPowerStatusLog(ref obj, ymdStart, end);
                GetComplianceInfoFromHVPowerOnTimesLog(ref obj, ymdStart);

                return obj;
            }
        }

        /// <summary>
        /// get compliance information from log file
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ymdStart"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private bool GetComplianceInfoFromHVPowerStatusLog(ref PowerComplianceObject obj, DateTime ymdStart, DateTime end)
        {
            // Scans the status log once and sorts records within the window into three lists that
            // become arrays on obj. If the log cannot be loaded, those fields are left as
            // PowerComplianceObject sets them, and the method still returns true.
            ArrayList serviceStatusList = new ArrayList();
            ArrayList configChangesList = new ArrayList();
            ArrayList powerStatusList = new ArrayList();

            HVPowerStatusLogDataObject pmsObj = new HVPowerStatusLogDataObject();
            if (LoadPowerStatusLog(ref pmsObj, CurrentPowerStatusLogFile))
            {
                foreach (HVPowerStatusRecord record in pmsObj.m_PmsLog.records)
                {
                    // Both bounds are inclusive: a record exactly at ymdStart or at end is kept.
                    if (record.date < ymdStart)
                    {
                        continue;
                    }
                    if (record.date > end)
                    {
                        continue;
                    }
         
                    // Builds the config-change and monitor on/off views; each record's ID is its
                    // date as DateTime.ToBinary, so records with the same timestamp share an ID.
                    switch (record.status)
                    {
                        case HVPowerStatusType.POWERCONFIG_CHANGED:
                            PowononConfigChanged configCompObj = new PowononConfigChanged();
                            configCompObj.changed = true;
                            configCompObj.date = record.date;
                            configCompObj.ID = record.date.ToBinary();
                            configChangesList.Add(configCompObj);
                            break;
                        case HVPowerStatusType.POWERMONITOR_ON:
                        case HVPowerStatusType.POWERMONITOR_OFF:
                            PowerMoniterServiceStatus serviceObj = new PowerMoniterServiceStatus();
                            serviceObj.date = record.date;
                            serviceObj.ID = record.date.ToBinary();
                            // started is true only for POWERMONITOR_ON; POWERMONITOR_OFF gives
                            // false.
                            serviceObj.started = (record.status == HVPowerStatusType.POWERMONITOR_ON) ? true : false;
                            serviceStatusList.Add(serviceObj);
                            break;
                        default:
                            break;
                    }


                    // Builds the combined status view over the five configuration-related types;
                    // the enum value is stored as StatusId, and Info is always empty.
                    switch (record.status)
                    {
                        case HVPowerStatusType.POWERCONFIG_CHANGED:
                        case HVPowerStatusType.POWERMONITOR_ON:
                        case HVPowerStatusType.POWERMONITOR_OFF:
                        case HVPowerStatusType.CONFIGON_ON:
                        case HVPowerStatusType.CONFIGONON_OFF:
                            PowerOnStatus powerstatus = new PowerOnStatus();
                            powerstatus.date = record.date;
                            powerstatus.ID = record.date.ToBinary();
                            powerstatus.StatusId = (int)record.status;
                            powerstatus.Info = String.Empty;
                            powerStatusList.Add(powerstatus);
                            break;
                        default:
                            break;
                    }

                }
                // serviceStatus is always cleared; service availability is not drawn from the
                // status log here.
                obj.serviceStatus = null;
                obj.powerMoniterServiceStatus = (PowerMoniterServiceStatus[])serviceStatusList.ToArray(typeof(PowerMoniterServiceStatus));
                obj.powerConfigChanges = (PowononConfigChanged[])configChangesList.ToArray(typeof(PowononConfigChanged));
                obj.m_powerOnStatus = (PowerOnStatus[])powerStatusList.ToArray(typeof(PowerOnStatus));
            }
            return true;
        }

        /// <summary>
        /// get compliance information from log file for power on times compliance
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ymdStart"></param>
        /// <returns></returns>
        private bool GetComplianceInfoFromHVPowerOnTimesLog(ref PowerComplianceObject obj, DateTime ymdStart)
        {
            // One entry per day of the window, pre-set to a satisfied business day with zero
            // minutes; days without a power-on-times record keep these values.
            PowerCompliancePerDay[] pcpd = new PowerCompliancePerDay[SavedDays];
            // SavedDays is read from the registry again on each loop test, so the loop bound
            // follows the stored value.
            for (int i = 0; i < SavedDays; i++)
            {
                pcpd[i] = new PowerCompliancePerDay();
                pcpd[i].date = ymdStart.AddDays(i);
                pcpd[i].ID = pcpd[i].date.ToBinary();
                pcpd[i].IsBizDay = true;
                pcpd[i].IsSatisfied = true;
                pcpd[i].NonBizPowerOnMinutes = 0;
                pcpd[i].BizPowerOnMinutes = 0;
            }

            int totalOnMinutes = 0;
            int totalOverMinutes = 0;
            HVPowerOnTimesLogDataObject pmtObj = new HVPowerOnTimesLogDataObject();
            if (LoadPowerOnTimesLog(ref pmtObj))
            {
                CheckPowerOnTimesPerDay(pmtObj, pcpd, ymdStart, ref totalOnMinutes, ref totalOverMinutes);
            }

            obj.powerComplianceSummary = pcpd;
            // Minutes become hours as floats, for example 150 total minutes gives 2.5.
            obj.fOnTime = (float)totalOnMinutes / 60;
            obj.fOverTime = (float)totalOverMinutes / 60;
            return true;
        }

        /// <summary>
        /// check the day is business day or not
        /// </summary>
        /// <param name="dow"></param>
        /// <param name="configObj"></param>
        /// <returns></returns>
        private bool IsBizDay(DayOfWeek dow, PowerUsageConfigDataObject configObj)
        {
            bool ret = false;
            foreach (HVBizDef day in configObj.bhDef.bizDays)
            {
                if (day.day == dow)
                {
                    ret = day.IsBizDay;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// calc the information of non-biz online time
        /// </summary>
        /// <param name="pmtObj"></param>
        /// <param name="pcpd"></param>
        /// <returns></returns>
        private bool CheckPowerOnTimesPerDay(HVPowerOnTimesLogDataObject pmtObj, PowerCompliancePerDay[] pcpd, DateTime ymdStart, ref int totalOnMinutes, ref int totalOverMinutes)
        {

            // Walks the days and the log records together, like a merge, and so relies on the
            // records being sorted by ascending date, with dates equal to the midnight values in
            // pcpd. objIndex never moves back, so a record dated before ymdStart is skipped and
            // never revisited.
            int objIndex = 0;
            int dayIndex = 0;
            bool found = false;
            for (dayIndex = 0; dayIndex < pcpd.Length; dayIndex++)
            {
                // The inner loop skips records older than the current day, stops on an exact
                // match, and stops without a match on the first record dated later. If the records
                // run out, found stays false for every remaining day.
                for (; objIndex < pmtObj.m_PmtLog.records.Length;objIndex++ )
                {

                    if (pcpd[dayIndex].date == pmtObj.m_PmtLog.records[objIndex].date)
                    {
                        found = true;
                        break;
                    }
                    else if (pcpd[dayIndex].date < pmtObj.m_PmtLog.records[objIndex].date)
                    {
                        found = false;
                        break;
                    }
                }


                if (found)
                {
                    // BizPowerOnMinutes holds the day's total: business plus non-business minutes.
                    // For a record with 300 business and 45 non-business minutes, it becomes 345
                    // and NonBizPowerOnMinutes 45; 345 is added to the on total and 45 to the over
                    // total.
                    pcpd[dayIndex].BizPowerOnMinutes = pmtObj.m_PmtLog.records[objIndex].bizOnMinutes
                        + pmtObj.m_PmtLog.records[objIndex].noneBizOnMinutes;
                    pcpd[dayIndex].NonBizPowerOnMinutes = pmtObj.m_PmtLog.records[objIndex].noneBizOnMinutes;
                    pcpd[dayIndex].IsSatisfied = pmtObj.m_PmtLog.records[objIndex].isSatisfied;

                    totalOnMinutes += pcpd[dayIndex].BizPowerOnMinutes;
                    totalOverMinutes += pcpd[dayIndex].NonBizPowerOnMinutes;
                    // The matched record is consumed, so it cannot be applied to the next day, and
                    // found is reset for the next search.
                    objIndex++;
                    found = false;
                }
            }

            return true;
        }

        #endregion //compliance overview
    }
}

/*
 * Watches whether the configured antivirus, antispyware and firewall programs are running, and
 * reports that to the local AMT agent-presence watchdogs. Initialize starts a heartbeat thread. It
 * loads a signed XML profile of known products once, then on each pass it takes a process
 * snapshot, rereads the policy from the registry value SoftwareHealthMonitor, and registers,
 * beats, stops or removes a watchdog for the service and for each application type. A second
 * thread waits for provisioning and an agent-presence account, then opens a local AMT connection;
 * state changes on that connection set the shared connected flag. SetConfiguration raises
 * policy-change events, then writes the new policy to the registry, and the getters hand out the
 * shared data object with the last status stamped in.
 */
using System;
using System.Collections;
using System.Text;
using BelteTix;
using MelsaVex.Provider.ActivationHelper;
using MelsaVex.Provider.DataType;
using MelsaVex.Provider.Event;
using MelsaVex.Helper.Logger;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.Event;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Utility;
using System.Runtime.Remoting;
using ManageabilityStack;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.Xml;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Setting;

namespace MelsaVex.Provider.ConfigProvider
{
  /// <summary>
  /// Both worker threads use this instance's fields. The profile document, the process snapshot and
  /// the last status are static, so every instance of this provider shares them.
  /// </summary>
  public class SecurityAppMonitorProvider : BaseProvider
  {
    /// <summary>
    /// The heartbeat loop keeps running while this field is non-null. Cleanup and a failed
    /// Initialize set it to null, and the loop then ends after its current sleep.
    /// </summary>
    private Thread _heartbeatThread;
    /// <summary>
    /// Only GetConfiguration takes this lock. SetConfiguration and the heartbeat pass take _lockObj
    /// instead.
    /// </summary>
    private object lockObj = new object();
    /// <summary>
    /// The account fields start empty, which is what makes Initialize start the connection thread.
    /// GetAgentPresenceAccount fills them by reference inside that thread.
    /// </summary>
    private string _userName;
    private string _password;

    /// <summary>
    /// Initialize creates this object with three empty process slots, and ReadSetting refills it on
    /// every heartbeat pass. SetConfiguration edits it, the getters return it, and Cleanup sets it
    /// to null.
    /// </summary>
    private SecurityAppMonitorConfigDataObject _securityAppData;
    /// <summary>
    /// These five flags mirror the attributes of the stored ShmData element. ReadSettingsFromXml
    /// resets them all to false before parsing, so a missing or empty registry value reads as all
    /// false.
    /// </summary>
    private bool _policyEnabled = false;
    private bool _policyConfigured = false;
    private bool _antiVirusSelected = false;
    private bool _antiSpywareSelected = false;
    private bool _firewallSelected = false;
    /// <summary>
    /// This is true once InitialWatchdog has done its register-and-remove pass. Suspend and
    /// Shutdown clear it so that the pass runs again.
    /// </summary>
    private bool _initialWatchdog = false;
    /// <summary>
    /// Only SystemStateChangedHandler sets this flag, through UpdateAmtConnection. Reads and writes
    /// both hold _objAmtConnectorLocker.
    /// </summary>
    private bool _connected = false;
    /// <summary>
    /// This lock is held around ReadSetting in the heartbeat loop and around the update in
    /// SetConfiguration, so a registry reread cannot interleave with a configuration change.
    /// </summary>
    private object _lockObj = new object();
    private object _lockLog = new object();
    /// <summary>
    /// This is the message-history store. Log adds entries, and GetComplianceInfo reads them back
    /// by date range.
    /// </summary>
    private LogAlert _logAlert = new LogAlert();
    /// <summary>
    /// The last status is static and is set by the constructor, LoadXml, QueryProcess and a failed
    /// Initialize. The getters copy it into validId so that callers can see profile problems.
    /// </summary>
    private static ProviderStatus _lastStatus;

    public SecurityAppMonitorProvider()
        : base( ISBNHUProviderType.SecurityAppMonitor )
    {
      _userName = String.Empty;
      _password = String.Empty;
      _lastStatus = ProviderStatus.SUCCESS;
    }

    public override bool IsProviderAvailable()
    {
      return true;
    }

    /// <summary>
    /// Registers for security events, builds the data object and only then starts the heartbeat
    /// thread, because that thread reads _securityAppData as soon as it runs. Exceptions for which
    /// LogAlert.Unhandled returns true are rethrown. Any other exception makes the method return
    /// false, records SECURITY_ISSUE_ERROR and clears the thread field, which stops the loop if it
    /// has already started.
    /// </summary>
    public override bool Initialize()
    {
      bool bResult = true;

      try
      {
        base.Log(ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider Initialize");
        base.AddEvent( ISBNHUEventType.SecurityEvent );
        // The start time is kept so that the later SHM_SERVICE_STARTED entry carries the time of
        // initialization rather than the time the connection came up.
        _dtStartTime = DateTime.Now;

        _securityAppData = new SecurityAppMonitorConfigDataObject();
        _securityAppData.AntiSpyware = new MonitoredProcessInfo();
        _securityAppData.AntiVirus = new MonitoredProcessInfo();
        _securityAppData.Firewall = new MonitoredProcessInfo();

        _heartbeatThread = new Thread(new ParameterizedThreadStart(HeartbeatThreadHandler));
        _heartbeatThread.Start(this);

        // Both account fields are empty on a fresh instance, so this branch starts the connection
        // thread. That thread keeps polling until AMT reports connected.
        if( (String.IsNullOrEmpty(_userName) == true) && (String.IsNullOrEmpty(_password) == true) )
        {
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "SecurityAppMonitor.Initialize", "GetAgentPresenceAccount failed");
          Thread connentAmtThreadHandle = new Thread(new ThreadStart(ConnentAmtThreadHandler));
          connentAmtThreadHandle.Start();
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:Initialize failed",
            "{0}", ex.Message);
        bResult = false;
        _lastStatus = ProviderStatus.SECURITY_ISSUE_ERROR;
        _heartbeatThread = null;
      }
      return bResult;
    }

    private DateTime _dtStartTime = new DateTime();

    public override void Uninitialize()
    {
      Cleanup();
    }

    /// <summary>
    /// Disconnects AMT first, which stops the local agent and removes every watchdog. It then
    /// clears the thread field so the heartbeat loop exits after its sleep, and drops the data
    /// object. The loop then does its own unsubscribe and dispose.
    /// </summary>
    private void Cleanup()
    {
      try
      {
        base.Log( ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider Uninitialize" );
        DisconnectAmt();

        _heartbeatThread = null;
        _securityAppData = null;
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:Uninitialize failed","{0}", ex.Message);
      }
    }

    /// <summary>
    /// Serializes AddWatchdog with the start of the local agent when the first watchdog is added.
    /// </summary>
    private object lockRegisterAgent = new object();

    /// <summary>
    /// On Suspend, Resume and Shutdown, all four watchdogs are removed so that none stays
    /// registered across the power transition. Resume then calls InitialWatchdog at once; that call
    /// does work only if the flag was cleared earlier, normally by Suspend. The heartbeat loop
    /// registers the needed agents again on its next connected pass.
    /// </summary>
    public override void OnSystemEvent(SystemEventType etype)
    {
      ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider", "SystemEvent: {0}", etype );
      Guid itdServiceGuid = new Guid(AgentPresence.ItdServiceWatchdog);
      Guid firewallGuid = new Guid(AgentPresence.ItdFirewallWatchdog);
      Guid antivirusGuid = new Guid(AgentPresence.ItdAntiVirusWatchdog);
      Guid antispywareGuid = new Guid(AgentPresence.ItdAntiSpywareWatchdog);

      switch( etype )
      {
        case SystemEventType.Suspend:
          UnregisterAgent( itdServiceGuid );
          UnregisterAgent( firewallGuid );
          UnregisterAgent( antivirusGuid );
          UnregisterAgent( antispywareGuid );
          _initialWatchdog=false;
          break;
        case SystemEventType.Resume:
          UnregisterAgent( itdServiceGuid );
          UnregisterAgent( firewallGuid );
          UnregisterAgent( antivirusGuid );
          UnregisterAgent( antispywareGuid );
          InitialWatchdog();
          break;
        case SystemEventType.Shutdown:
          UnregisterAgent( itdServiceGuid );
          UnregisterAgent( firewallGuid );
          UnregisterAgent( antivirusGuid );
          UnregisterAgent( antispywareGuid );
          _initialWatchdog=false;
          // The shutdown entry goes into message history only while AMT is connected.
          if (IsAmtConnented())
          {
            ISBNHUMessageInfo msgHistory = new ISBNHUMessageInfo();
            msgHistory.id = DateTime.Now.Ticks.ToString();
            msgHistory.datetime = DateTime.Now;
            msgHistory.eventSeverity = Helper.Constant.enumEventSeverity.Information;
            msgHistory.messageInfoID = "SHM_POWER_SHUTDOWN";
            _logAlert.Log(msgHistory);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Returns null while the data object is absent, that is, before Initialize or after Cleanup.
    /// The start and end arguments are replaced by the three months ending now. The mapping table
    /// gets one entry per non-null slot, pairing the watchdog GUID constant with the product's
    /// friendly name and the application type.
    /// </summary>
    public override Helper.DataObject.ComplianceBaseObject GetComplianceInfo( BelteTix.QueryProvider.InventoryQueryContext context, DateTime start, DateTime end )
    {
      SecurityAppMonitorComplianceObject complianceInfo = null;
      if (_securityAppData == null)
      {
        return complianceInfo;
      }
      try
      {
        lock (_lockLog)
        {
          complianceInfo = new SecurityAppMonitorComplianceObject();
          complianceInfo.appMonitorMappingTable = new ArrayList();
          _securityAppData.validId = (int)_lastStatus;
          complianceInfo.appMonitorConfig = _securityAppData;

          int lastMonth = -3;
          // A value of -3 months makes the window run from three months ago up to the moment of
          // the call, whatever the caller passed in.
          end = DateTime.Now;

          start = end.AddMonths(lastMonth);

          complianceInfo.msgInfoList = _logAlert.GetLog(start, end);

          // Initialize creates all three slots, so after a normal start the table holds three
          // mappings, and a slot with no running product has an empty friendly name.
          if (_securityAppData.Firewall != null)
          {
            AppMonitorMapping mapping = new AppMonitorMapping();
            mapping.strGUID = AgentPresence.ItdFirewallWatchdog;
            mapping.strFriendlyName = _securityAppData.Firewall.strFriendlyName;
            mapping.appType = ApplicationType.Firewall;
            complianceInfo.appMonitorMappingTable.Add(mapping);
          }
          if (_securityAppData.AntiVirus != null)
          {
            AppMonitorMapping mapping = new AppMonitorMapping();
            mapping.strGUID = AgentPresence.ItdAntiVirusWatchdog;
            mapping.strFriendlyName = _securityAppData.AntiVirus.strFriendlyName;
            mapping.appType = ApplicationType.AntiVirus;
            complianceInfo.appMonitorMappingTable.Add(mapping);
          }
          if (_securityAppData.AntiSpyware != null)
          {
            AppMonitorMapping mapping = new AppMonitorMapping();
            mapping.strGUID = AgentPresence.ItdAntiSpywareWatchdog;
            mapping.strFriendlyName = _securityAppData.AntiSpyware.strFriendlyName;
            mapping.appType = ApplicationType.AntiSpyware;
            complianceInfo.appMonitorMappingTable.Add(mapping);
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:SecurityAppMonitorComplianceObject failed",
            "{0}", ex.Message);
      }
      return complianceInfo;
    }

    /// <summary>
    /// Returns null to a client whose version property is missing or below 1.5. Otherwise it
    /// returns the shared data object with validId set from the last status.
    /// </summary>
    public override BaseDataObject GetConfiguration( ConfigureContext context )
    {
      BaseDataObject ret = null;
      try
      {
        if (VerifyVersion(context) != true)
        {
          return ret;
        }
        lock (lockObj)
        {
          _securityAppData.validId = (int)_lastStatus;
          ret = _securityAppData;
        }
      }
      catch( Exception ex )
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitorProvider:GetConfiguration failed",  "{0}", ex.Message );
      }
      return ret;
    }

    /// <summary>
    /// Returns ProfileInvalid when the client version check fails and GeneralError when dataobj is
    /// null or the update throws. Otherwise it returns VerifySuccess, even if the registry write
    /// fails, because that failure is only logged. The activation task for ITDService is registered
    /// before the data is applied, so this also happens when dataobj is null.
    /// </summary>
    public override int SetConfiguration( ConfigureContext context, BaseDataObject dataobj )
    {
      int ret = (int)ISBNHUWorkflowExecutor.VerifyFailCode.ProfileInvalid;
      try
      {
        if (VerifyVersion(context) != true)
        {
          return ret;
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        return ret;
      }
      // The task is keyed by the local system UUID and carries the Configuration registration
      // type.
      BaseActivationManager manager = SlaveActivationManager.GetActivationManager("ITDService");
      NormalActivationTask normalTask = new NormalActivationTask(
          Helper.Utility.ISBNHUUtility.GetLocalSystemUUID().ToString(),
          REGTYPE.Configuration,
          null);
      manager.RegisterTask(normalTask);

      ret = (int)ISBNHUWorkflowExecutor.VerifyFailCode.GeneralError;

      if (dataobj != null)
      {
        // A data object of another type gives null here. The next access then throws, and the
        // catch returns GeneralError.
        SecurityAppMonitorConfigDataObject configData = dataobj as SecurityAppMonitorConfigDataObject;
        try
        {
          lock (_lockObj)
          {
            // Only the enabled flag and the three selection flags come from the caller. A slot the
            // caller leaves null keeps its current selection.
            _securityAppData.bIsEnabled = configData.bIsEnabled;
            if (configData.AntiVirus != null)
            {
              _securityAppData.AntiVirus.bIsSelected = configData.AntiVirus.bIsSelected;
            }
            if (configData.AntiSpyware != null)
            {
              _securityAppData.AntiSpyware.bIsSelected = configData.AntiSpyware.bIsSelected;
            }
            if (configData.Firewall != null)
            {
              _securityAppData.Firewall.bIsSelected = configData.Firewall.bIsSelected;
            }
            // VerifyPolicy compares against the registry while it still holds the old values, so
            // it must run before WriteSetting. If the order were reversed, no change would ever be
            // detected.
            VerifyPolicy();
            bool bResult = WriteSetting();
            if (!bResult)
            {
              ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:WriteDataToRegistry ", "{0}", bResult.ToString());
            }
            ret = (int)ISBNHUWorkflowExecutor.VerifyFailCode.VerifySuccess;
          }
        }
        catch (Exception ex)
        {
          if (LogAlert.Unhandled(ex))
          {
            throw;
          }
          ret = (int)ISBNHUWorkflowExecutor.VerifyFailCode.GeneralError;
          ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitorProvider:SetConfiguration failed",  "{0}", ex.Message );
        }
      }
      return ret;
    }

    private String _itdService = "itdirectorservice";

    /// <summary>
    /// Compares the ClientVersion property with 1.5. For example, "1.4" compares as -1 and fails,
    /// while "1.5", "1.5.0" and "2.0" compare as 0 or 1 and pass. A missing property is treated as
    /// -1 and fails.
    /// </summary>
    private static bool VerifyVersion(ConfigureContext context)
    {
      bool verified = true;
      try
      {
        string version = context.GetProperty(ConfigureContextConstant.ClientVersion) as string;
        int ret = (version == null) ? -1 : new Version(version).CompareTo(new Version(1, 5));
        if (ret < 0)
        {
          verified = false;
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
      }
      return verified;
    }

    /// <summary>
    /// Parses the XML that WriteSetting stores and reads only the first ShmData element. Every one
    /// of the five attributes must be present and parse as a Boolean, such as the "True" or "False"
    /// that bool.ToString writes; otherwise the exception reaches the caller. A null resolver stops
    /// the parser from loading any external resources.
    /// </summary>
    private void ReadSettingsFromXml()
    {
      _policyEnabled = false;
      _policyConfigured = false;
      _antiVirusSelected = false;
      _antiSpywareSelected = false;
      _firewallSelected = false;
      string policyBlob = GetPolicyInfo();
      if (String.IsNullOrEmpty(policyBlob) == false)
      {
        XmlDocument xmlPolicy = new XmlDocument();
        xmlPolicy.XmlResolver = null;
        xmlPolicy.LoadXml(policyBlob);
        XmlNodeList shmData = xmlPolicy.DocumentElement.GetElementsByTagName("ShmData");
        XmlNode node = shmData.Item(0);
        if (node != null)
        {
          _policyEnabled = Boolean.Parse(node.Attributes.GetNamedItem("IsEnabled").InnerText);
          _policyConfigured = Boolean.Parse(node.Attributes.GetNamedItem("IsConfigured").InnerText);
          _antiVirusSelected = Boolean.Parse(node.Attributes.GetNamedItem("AntiVirusSelected").InnerText);
          _antiSpywareSelected = Boolean.Parse(node.Attributes.GetNamedItem("AntiSpywareSelected").InnerText);
          _firewallSelected = Boolean.Parse(node.Attributes.GetNamedItem("FirewallSelected").InnerText);
        }
      }
    }

    /// <summary>
    /// Copies the registry policy into the data object, then asks QueryProcess for the first
    /// profile product of each type whose processes are all running, and records its names and
    /// availability. The selection flags always come from the registry, so a value set by
    /// SetConfiguration survives these rereads only through the write in WriteSetting. Returns
    /// false if any step throws.
    /// </summary>
    private bool ReadSetting()
    {
      bool bResult = false;

      try
      {
        ReadSettingsFromXml();
        this._securityAppData.bIsConfigured = this._policyConfigured;
        this._securityAppData.bIsEnabled = this._policyEnabled;

        DateTime dt = DateTime.Now;
        // The elapsed time of each query is logged, because each query scans the profile and the
        // process snapshot.
        MonitoredProcessInfo avProcess = QueryProcess("AntiVirus");
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "ReadFromRegistry", "Query AntiVirus : {0}", DateTime.Now - dt );
        if( avProcess != null )
        {
          _securityAppData.AntiVirus.strGUID = AgentPresence.ItdAntiVirusWatchdog;
          _securityAppData.AntiVirus.strFriendlyName = avProcess.strFriendlyName;
          _securityAppData.AntiVirus.strImageName = avProcess.strImageName;
          _securityAppData.AntiVirus.bIsAvailable = avProcess.bIsAvailable;
          _securityAppData.AntiVirus.bIsCheckName = avProcess.bIsCheckName;
          // The selection flag comes from the registry attribute, not from the query, so a product
          // can be available but not selected.
          _securityAppData.AntiVirus.bIsSelected = this._antiVirusSelected;
          bResult = true;
          avProcess = null;
        }
        else
        {
          _securityAppData.AntiVirus.bIsAvailable = false;
          ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:QueryProcess failed", "{0}", "Not all AntiVirus apps are available " );
        }
        dt = DateTime.Now;
        MonitoredProcessInfo asProcess = QueryProcess("AntiSpyware");
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "ReadFromRegistry", "Query AntiSpyware : {0}", DateTime.Now - dt);
        if( asProcess != null)
        {
          _securityAppData.AntiSpyware.strFriendlyName = asProcess.strFriendlyName;
          _securityAppData.AntiSpyware.strImageName = asProcess.strImageName;
          _securityAppData.AntiSpyware.bIsAvailable = asProcess.bIsAvailable;
          _securityAppData.AntiSpyware.bIsCheckName = asProcess.bIsCheckName;
          _securityAppData.AntiSpyware.bIsSelected = this._antiSpywareSelected;
          _securityAppData.AntiSpyware.strGUID = AgentPresence.ItdAntiSpywareWatchdog;
          bResult = true;
          asProcess = null;
        }
        else
        {
          _securityAppData.AntiSpyware.bIsAvailable = false;
          ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:QueryProcess failed", "{0}", "Not all AntiSpyware apps are available " );
        }
        dt = DateTime.Now;
        MonitoredProcessInfo fwProcess = QueryProcess("Firewall");
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "ReadFromRegistry", "Query Firewall : {0}", DateTime.Now - dt);
        if( fwProcess != null )
        {
          _securityAppData.Firewall.strFriendlyName = fwProcess.strFriendlyName;
          _securityAppData.Firewall.strImageName = fwProcess.strImageName;
          _securityAppData.Firewall.bIsAvailable = fwProcess.bIsAvailable;
          _securityAppData.Firewall.bIsCheckName = fwProcess.bIsCheckName;
          _securityAppData.Firewall.bIsSelected = this._firewallSelected;
          _securityAppData.Firewall.strGUID = AgentPresence.ItdFirewallWatchdog;
          bResult = true;
          fwProcess = null;
        }
        else
        {
          _securityAppData.Firewall.bIsAvailable = false;
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitor:QueryProcess failed",  "{0}", "Not all Firewall apps are available ");
        }
      }
      catch( Exception ex )
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:ReadDataFromRegistry failed",
            "{0}", ex.Message );
        bResult = false;
      }
      return bResult;
    }

    /// <summary>
    /// Opens the policy key under the local machine hive for writing and returns false if the key
    /// is missing or the data object is null. A sample result is &lt;ShmSettings&gt;&lt;ShmData
    /// IsEnabled="True" IsConfigured="True" AntiVirusSelected="False" AntiSpywareSelected="True"
    /// FirewallSelected="True"/&gt;&lt;/ShmSettings&gt;.
    /// </summary>
    private bool WriteSetting()
    {
      bool bResult = false;
      if( _securityAppData == null )
      {
        return bResult;
      }

      try
      {
        RegistryKey regkey = Registry.LocalMachine.OpenSubKey( RegistrySettingCatalog.SettingRoot, true );
        if (regkey == null)
        {
          return bResult;
        }
        // IsConfigured is set before serializing, so the stored value is always True after any
        // successful write.
        _securityAppData.bIsConfigured = true;

        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<ShmSettings/>");
        XmlElement el = doc.CreateElement("ShmData");
        el.SetAttribute("IsEnabled", _securityAppData.bIsEnabled.ToString());
        el.SetAttribute("IsConfigured", _securityAppData.bIsConfigured.ToString());

        el.SetAttribute("AntiVirusSelected", _securityAppData.AntiVirus.bIsSelected.ToString());
        el.SetAttribute("AntiSpywareSelected", _securityAppData.AntiSpyware.bIsSelected.ToString());
        el.SetAttribute("FirewallSelected", _securityAppData.Firewall.bIsSelected.ToString());
        doc.DocumentElement.AppendChild(el);
        // This overwrites the same value that GetPolicyInfo reads, and the next ReadSetting pass
        // picks it up.
        regkey.SetValue( "SoftwareHealthMonitor", doc.InnerXml, RegistryValueKind.String );
        this._securityAppData.bIsConfigured = true;
        regkey.Close();
        bResult = true;
      }
      catch( Exception ex )
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:WriteDataToRegistry failed", "{0}", ex.Message );
      }
      return bResult;
    }

    /// <summary>
    /// Opens the key read-only. Returns an empty string when the key is missing and null when the
    /// value is absent, and callers test for both with IsNullOrEmpty. A non-string value makes the
    /// cast throw.
    /// </summary>
    private string GetPolicyInfo()
    {
      string policyInfo = string.Empty;

      try
      {
        RegistryKey policyInfoRegkey = Registry.LocalMachine.OpenSubKey( RegistrySettingCatalog.SettingRoot);
        if( policyInfoRegkey != null)
        {
          policyInfo = (string)policyInfoRegkey.GetValue("SoftwareHealthMonitor");
          policyInfoRegkey.Close();
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:IsPolicyInfoAvailable failed", "{0}", ex.Message);
      }
      return policyInfo;
    }

    /// <summary>
    /// Raises a security event whose two parameters are the name and the id, records the same id
    /// with its severity in message history, and logs the event text.
    /// </summary>
    private void SendPolicyEvent(String name, String id, int flag, enumEventSeverity severity)
    {
      ISBNHUEventInfo eventInfo = new ISBNHUEventInfo();
      eventInfo.eventType = ISBNHUEventType.SecurityEvent;
      eventInfo.eventInfoID = id;
      eventInfo.eventSeverity = severity;
      eventInfo.eventInfoParameters.Add(name);
      eventInfo.eventInfoParameters.Add(id);
      eventInfo.flag = flag;
      string strEvent = ISBNHUEventInfo.ToEventString(ISBNHUEventType.SecurityEvent, eventInfo);
      ISBNHUEventArgs eventArgs = new ISBNHUEventArgs( ISBNHUEventType.SecurityEvent, strEvent );
      OnEvent(ISBNHUEventType.SecurityEvent, eventArgs);
      ISBNHUMessageInfo msgHistory = new ISBNHUMessageInfo();
      // The message id is the current tick count written as a string, so entries made within one
      // tick would share an id.
      msgHistory.id = DateTime.Now.Ticks.ToString();
      msgHistory.datetime = DateTime.Now;
      msgHistory.eventSeverity = eventInfo.eventSeverity;
      msgHistory.messageInfoID = id;
      _logAlert.Log(msgHistory);
      ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:SendPolicyEvent", "{0}", strEvent );
    }

    /// <summary>
    /// Raises policy events by comparing the new data with the policy still in the registry. If any
    /// selection differs: an enable logs SHM_POLICY_ENABLE_CHANGE to history only, a disable raises
    /// a SHM_POLICY_DISABLE_CHANGE warning event, and neither raises SHM_POLICY_CHANGE. If the
    /// selections match: an enable logs SHM_POLICY_ENABLED, a disable raises SHM_POLICY_DISABLE,
    /// and neither does nothing. For example, registry enabled with antivirus selected, changed to
    /// disabled with antivirus unselected, gives SHM_POLICY_DISABLE_CHANGE.
    /// </summary>
    private void VerifyPolicy()
    {
      ReadSettingsFromXml();
      bool enabledChanged = false;
      bool disabledChanged = false;
      // Check the policy enabled/disabled value
      if (_securityAppData.bIsEnabled)
      {
        // With an empty registry the stored flags read as false, so the first save with enabled
        // set counts as an enable change.
        if (_policyEnabled != _securityAppData.bIsEnabled)
        {
          enabledChanged = true;
        }
      }
      else
      {
        if (_policyEnabled != _securityAppData.bIsEnabled)
        {
          disabledChanged = true;
        }
      }
      if ((_antiVirusSelected != _securityAppData.AntiVirus.bIsSelected) ||
          (_antiSpywareSelected != _securityAppData.AntiSpyware.bIsSelected) ||
          (_firewallSelected != _securityAppData.Firewall.bIsSelected))
      {
        if (enabledChanged)
        {
          ISBNHUMessageInfo msgHistory = new ISBNHUMessageInfo();
          msgHistory.id = DateTime.Now.Ticks.ToString();
          msgHistory.datetime = DateTime.Now;
          msgHistory.eventSeverity = Helper.Constant.enumEventSeverity.Information;
          msgHistory.messageInfoID = "SHM_POLICY_ENABLE_CHANGE";
          _logAlert.Log(msgHistory);
        }
        if (disabledChanged)
        {
          SendPolicyEvent("SoftwareHealthMonitor", "SHM_POLICY_DISABLE_CHANGE", 1, enumEventSeverity.Warning);
        }
        if ((enabledChanged == false) && (disabledChanged == false))
        {
          SendPolicyEvent("SoftwareHealthMonitor", "SHM_POLICY_CHANGE", 1, enumEventSeverity.Warning);
        }
      }
      else
      {
        if (enabledChanged)
        {
          ISBNHUMessageInfo msgHistory = new ISBNHUMessageInfo();
          msgHistory.id = DateTime.Now.Ticks.ToString();
          msgHistory.datetime = DateTime.Now;
          msgHistory.eventSeverity = Helper.Constant.enumEventSeverity.Information;
          msgHistory.messageInfoID = "SHM_POLICY_ENABLED";
          _logAlert.Log(msgHistory);
        }
        if (disabledChanged)
        {
          SendPolicyEvent("SoftwareHealthMonitor", "SHM_POLICY_DISABLE", 1, enumEventSeverity.Warning);
        }
      }
    }

    /// <summary>
    /// Acts only on the first watchdog with this agent id that is currently beating. It clears the
    /// beat and, when fireBalloon is set, raises an APP_STOP error event carrying the GUID. An
    /// already stopped watchdog is skipped, so the event fires once per transition rather than on
    /// every pass.
    /// </summary>
    private void StopHeartbeat(Guid id, bool fireBalloon)
    {
      try
      {
        AmtWatchdogLocal.AmtWatchdog[] wdList = system.WatchdogLocal.GetWatchdogs();
        foreach (AmtWatchdogLocal.AmtWatchdog wd in wdList)
        {
          if (wd.agentID == id && wd.beat)
          {
            wd.beat = false;
            if (fireBalloon)
            {
              ISBNHUEventInfo eventInfo = new ISBNHUEventInfo();
              eventInfo.eventType = ISBNHUEventType.SecurityEvent;
              eventInfo.eventInfoID = id.ToString();
              eventInfo.eventSeverity = enumEventSeverity.Error;
              eventInfo.eventInfoParameters.Add("ID:APP_STOP");
              String strEvent = ISBNHUEventInfo.ToEventString(ISBNHUEventType.SecurityEvent, eventInfo);
              ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:StopHeartbeat", "{0}", strEvent );
              ISBNHUEventArgs eventArgs = new ISBNHUEventArgs( ISBNHUEventType.SecurityEvent, strEvent );
              OnEvent(ISBNHUEventType.SecurityEvent, eventArgs);
              break;
            }
            break;
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:StopHeartbeat failed", "{0}", ex.Message);
      }
    }

    /// <summary>
    /// The counterpart of StopHeartbeat: it acts only when the matching watchdog is not beating. It
    /// sets the beat and raises an APP_START information event with flag 1, once per transition.
    /// </summary>
    private void StartHeartbeat(Guid id)
    {
      try
      {
        AmtWatchdogLocal.AmtWatchdog[] wdList = system.WatchdogLocal.GetWatchdogs();
        foreach (AmtWatchdogLocal.AmtWatchdog wd in wdList)
        {
          if (wd.agentID == id && wd.beat == false)
          {
            wd.beat = true;
            ISBNHUEventInfo eventInfo = new ISBNHUEventInfo();
            eventInfo.eventType = ISBNHUEventType.SecurityEvent;
            eventInfo.eventInfoID = id.ToString();
            eventInfo.eventSeverity = enumEventSeverity.Information;
            eventInfo.eventInfoParameters.Add("ID:APP_START");
            eventInfo.flag = 1;
            string strEvent = ISBNHUEventInfo.ToEventString(ISBNHUEventType.SecurityEvent, eventInfo);
            ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitor:StartHeartbeat", "{0}", strEvent );
            ISBNHUEventArgs eventArgs = new ISBNHUEventArgs( ISBNHUEventType.SecurityEvent, strEvent );
            OnEvent(ISBNHUEventType.SecurityEvent, eventArgs);
            break;
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:StartHeartbeat failed", "{0}", ex.Message);
      }
    }

    /// <summary>
    /// Returns the Registered flag of the first watchdog with this id, or false when the list holds
    /// none. GetWatchdogs is called outside the try, so a failure there reaches the caller.
    /// </summary>
    private bool IsRegistered(Guid id)
    {
      AmtWatchdogLocal.AmtWatchdog[] watchdogs = system.WatchdogLocal.GetWatchdogs();
      bool bIsRegistered = false;
      try
      {
        for( int i = 0; i < watchdogs.Length; i++ )
        {
          if( watchdogs[i].agentID == id )
          {
            bIsRegistered = watchdogs[i].Registered;
            break;
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
      }
      return bIsRegistered;
    }

    private bool TryRegister(Guid id)
    {
      return system.WatchdogLocal.TryRegister(id);
    }

    /// <summary>
    /// Registers all four agents and then removes them again, so the pass ends with none
    /// registered. Any agent already registered gets DuplicateKeyEntry from RegisterAgent and is
    /// still removed. The heartbeat loop then registers only what the current policy and processes
    /// call for.
    /// </summary>
    private void InitialWatchdog()
    {
      if (_initialWatchdog == false)
      {
        Guid itdserviceGuid = new Guid(AgentPresence.ItdServiceWatchdog);
        Guid firewallGuid = new Guid(AgentPresence.ItdFirewallWatchdog);
        Guid antivirusGuid = new Guid(AgentPresence.ItdAntiVirusWatchdog);
        Guid antispywareGuid = new Guid(AgentPresence.ItdAntiSpywareWatchdog);

        RegisterAgent(_itdService, itdserviceGuid);
        RegisterAgent("ItdFirewallWatchdog", firewallGuid);
        RegisterAgent("ItdAntiVirusWatchdog", antivirusGuid);
        RegisterAgent("ItdAntiSpywareWatchdog", antispywareGuid);
        UnregisterAgent(itdserviceGuid);
        UnregisterAgent(firewallGuid);
        UnregisterAgent(antivirusGuid);
        UnregisterAgent(antispywareGuid);

        _initialWatchdog = true;
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:InitialWatchdog", "completed");
      }
    }

    /// <summary>
    /// Builds a query such as /SecurityAppMonitor/Firewall/Product and tries the products in
    /// document order. The first product whose processes are all running supplies the friendly name
    /// and image list, and the loop stops there. A product that is not running clears those fields,
    /// so if none match, the result has empty names and is unavailable. Any exception, such as a
    /// null profile or a missing attribute, sets INVALID_XML_FILE.
    /// </summary>
    private static MonitoredProcessInfo QueryProcess(string app)
    {
      MonitoredProcessInfo processInfo = new MonitoredProcessInfo();
      processInfo.bIsAvailable = false;
      try
      {
        if (_docProfile == null)
        {
          _lastStatus = ProviderStatus.INVALID_XML_FILE;
        }
        XmlNode root = _docProfile.DocumentElement;
        StringBuilder sb = new StringBuilder ();
        sb.Append ("/SecurityAppMonitor/");
        sb.Append (app);
        sb.Append ("/Product");
        XmlNodeList productNameNodes = root.SelectNodes (sb.ToString ());
        ArrayList nameList = new ArrayList ();
        string imageNameList = string.Empty;
        string version = string.Empty;
        for (int i = 0; i < productNameNodes.Count; i++)
        {
          // Every child node of a Product must carry a version attribute. Children with texts svcA
          // and svcB give the image list "svcA,svcB". The profile is loaded without preserving
          // whitespace, so whitespace between elements does not become a child.
          XmlNode node = productNameNodes.Item (i).FirstChild;
          int xmlId = 0;
          do
          {
            // The post-increment makes this true only for the first child, which starts the list
            // without a leading comma.
            if (xmlId++ == 0)
            {
              imageNameList = node.InnerText;
              version = node.Attributes.GetNamedItem ("version").InnerText;
            }
            else
            {
              imageNameList = imageNameList + "," + node.InnerText;
              version = version + "," + node.Attributes.GetNamedItem ("version").InnerText;
            }
            nameList.Add (node.InnerText);
            node = node.NextSibling;
          }
          while (node != null);
          // The Name attribute is required; if it is missing, the exception goes to the outer
          // catch.
          processInfo.strFriendlyName = productNameNodes.Item (i).Attributes.GetNamedItem ("Name").InnerText;
          try
          {
            // The checkname attribute is optional. A value that is not a Boolean is logged here
            // and does not stop the scan.
            XmlNode namecheckNode = productNameNodes.Item (i).Attributes.GetNamedItem ("checkname");
            if (namecheckNode != null)
            {
              processInfo.bIsCheckName = System.Boolean.Parse(namecheckNode.InnerText);
            }
          }
          catch (Exception ex)
          {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
                "SecurityAppMonitorProvider:Check Name property parse error",
                "{0}", ex.Message);
          }
          processInfo.strImageName = imageNameList;
          bool process = FindProcessFromString(imageNameList);
          if (process)
          {
            processInfo.bIsAvailable = true;
            break;
          }
          else
          {
            processInfo.strFriendlyName = string.Empty;
            processInfo.strImageName = string.Empty;
            processInfo.bIsAvailable = false;
            nameList.Clear ();
          }
        }
      }
      catch (Exception ex)
      {
        _lastStatus = ProviderStatus.INVALID_XML_FILE;
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error,
            "SecurityAppMonitorProvider:QueryProcess failed",
            "{0}", ex.Message);
      }
      return processInfo;
    }

    /// <summary>
    /// This sets a static field, so it changes the profile for every instance.
    /// </summary>
    public XmlDocument DocProfile
    {
      get { return _docProfile; }
      set { _docProfile = value; }
    }

    /// <summary>
    /// This setter also writes a static field. The heartbeat loop refreshes the snapshot at the
    /// start of each pass.
    /// </summary>
    public Process[] ProcessList
    {
      get { return _processList; }
      set { _processList = value; }
    }

    /// <summary>
    /// Splits the list on commas and requires each entry to equal some snapshot process name,
    /// ignoring case. Process.ProcessName omits the file extension, and entries are not trimmed.
    /// For example, "svcA,svcB" reaches a match count of 2 only when both are seen, and the scan
    /// then stops early. A null or empty list gives false, as does an exception such as a missing
    /// snapshot.
    /// </summary>
    private static bool FindProcessFromString(string value)
    {
      bool bResult = false;
      if (string.IsNullOrEmpty(value))
      {
        return bResult;
      }
      try
      {
        string[] imageNameArray = value.Split( new char[]{','} );
        int match = 0;
        bool[] found = new bool[imageNameArray.Length];
        foreach (Process process in _processList)
        {
          for (int i = 0; i < imageNameArray.Length; i++)
          {
            // Each entry is marked at most once, but one process can satisfy two entries with the
            // same name.
            if (!found[i] && string.Compare(process.ProcessName, imageNameArray[i], StringComparison.OrdinalIgnoreCase) == 0)
            {
              found[i] = true;
              match++;
            }
          }
          if (imageNameArray.GetLength( 0 )==match)
          {
            break;
          }
        }
        // Assume all images should exist
        if (imageNameArray.GetLength(0) == match)
        {
          bResult = true;
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:FindProcessFromString failed", "{0}", ex.Message);
      }
      return bResult;
    }

    private static Process[] _processList;
    private bool _bLogStart = false;
    /// <summary>
    /// The fixed text that CheckXmlFile compares with the digits taken from the profile signature.
    /// </summary>
    private static string _myCertXML = "615615720815518623066213280881512141148123514910810126811421172199167119182126214180362102553950113832342181911422349170202292213101413116914619518425318045572302172541285650109502474913694329316832154852206390200200751971179253254106964624023260106197210218176214226240137144241412184145241198331941761932161411966245913418720615023";
    /// <summary>
    /// Set by LoadXml when the heartbeat thread starts, and null when the signature check fails.
    /// </summary>
    private static XmlDocument _docProfile;
    /// <summary>
    /// Created once by ConnectAmt under objSystemLocker. Every watchdog call goes through it, and
    /// the heartbeat loop disposes it when it ends.
    /// </summary>
    private AmtSystem system;

    /// <summary>
    /// Runs one pass, then sleeps 10 seconds. Each pass takes a process snapshot and rereads
    /// settings under _lockObj; while connected, it runs InitialWatchdog and makes sure the service
    /// watchdog is registered, or beating if already registered. With the policy enabled, each
    /// type's availability is recomputed from its stored image list. An available, selected type is
    /// registered on one pass and beats from the next. An available but unselected type is removed,
    /// and an unavailable type is stopped with an APP_STOP event.
    /// </summary>
    private void HeartbeatThreadHandler(Object value)
    {
      int interval = 10000;
      try
      {
        SecurityAppMonitorProvider self = (SecurityAppMonitorProvider)value;
        if (self._securityAppData == null)
        {
          self._securityAppData.validId = (int)ProviderStatus.SECURITY_ISSUE_ERROR;
          return;
        }
        // The loop works on this reference captured at the start, so the Cleanup step that sets
        // the field to null does not reach it.
        SecurityAppMonitorConfigDataObject securityData = self._securityAppData;
        Guid itdserviceGuid = new Guid(AgentPresence.ItdServiceWatchdog);
        Guid firewallGuid = new Guid(AgentPresence.ItdFirewallWatchdog);
        Guid antivirusGuid = new Guid(AgentPresence.ItdAntiVirusWatchdog);
        Guid antispywareGuid = new Guid(AgentPresence.ItdAntiSpywareWatchdog);
        // The profile is loaded once per thread, so a changed profile file is picked up only when
        // the thread starts again.
        self.DocProfile = LoadXml();

        do
        {
          self.ProcessList = Process.GetProcesses();
          lock (self._lockObj)
          {
            self.ReadSetting();
          }
          if (IsAmtConnented())
          {
            self.InitialWatchdog();
            Guid serviceGuid = new Guid(AgentPresence.ItdServiceWatchdog);

            if (IsRegistered(serviceGuid) == false)
            {
              self.RegisterAgent(_itdService, serviceGuid);
            }
            else
            {
              self.StartHeartbeat(itdserviceGuid);
            }
            if (securityData.bIsEnabled)
            {
              if (securityData.AntiVirus != null)
              {
                // Availability is rechecked against the image list that ReadSetting stored earlier
                // in this pass. For example, with "svcA,svcB" stored and only svcA running, the
                // result is false and the stop path runs.
                securityData.AntiVirus.bIsAvailable = FindProcessFromString(securityData.AntiVirus.strImageName);
                if (securityData.AntiVirus.bIsAvailable)
                {
                  if (securityData.AntiVirus.bIsSelected)
                  {
                    if (IsRegistered(antivirusGuid) == false)
                    {
                      self.RegisterAgent(securityData.AntiVirus.strFriendlyName, antivirusGuid);
                    }
                    else
                    {
                      self.StartHeartbeat(antivirusGuid);
                    }
                  }
                  else
                  {
                    Guid guidAntiVirus = new Guid(AgentPresence.ItdAntiVirusWatchdog);
                    UnregisterAgent(guidAntiVirus);
                  }
                }
                else
                {
                  self.StopHeartbeat(antivirusGuid, true);
                }
              }
              if (securityData.AntiSpyware != null)
              {
                securityData.AntiSpyware.bIsAvailable = FindProcessFromString(securityData.AntiSpyware.strImageName);
                if (securityData.AntiSpyware.bIsAvailable)
                {
                  if (securityData.AntiSpyware.bIsSelected)
                  {
                    if (IsRegistered(antispywareGuid) == false)
                    {
                      self.RegisterAgent(securityData.AntiSpyware.strFriendlyName, antispywareGuid);
                    }
                    else
                    {
                      self.StartHeartbeat(antispywareGuid);
                    }
                  }
                  else
                  {
                    Guid guidAntiSpyware = new Guid(AgentPresence.ItdAntiSpywareWatchdog);
                    UnregisterAgent(guidAntiSpyware);
                  }
                }
                else
                {
                  self.StopHeartbeat(antispywareGuid, true);
                }
              }
              if (securityData.Firewall != null)
              {
                securityData.Firewall.bIsAvailable = FindProcessFromString(securityData.Firewall.strImageName);
                if( securityData.Firewall.bIsAvailable )
                {
                  if( securityData.Firewall.bIsSelected )
                  {
                    if (IsRegistered(firewallGuid) == false)
                    {
                      self.RegisterAgent(securityData.Firewall.strFriendlyName, firewallGuid);
                    }
                    else
                    {
                      self.StartHeartbeat(firewallGuid);
                    }
                  }
                  else
                  {
                    Guid guidFirewall = new Guid(AgentPresence.ItdFirewallWatchdog);
                    UnregisterAgent(guidFirewall);
                  }
                }
                else
                {
                  self.StopHeartbeat(firewallGuid, true);
                }
              }
            }
            else
            {
              // With the policy disabled, the three application watchdogs are removed, but the
              // service watchdog stays registered and beating.
              UnregisterAgent(firewallGuid);
              UnregisterAgent(antivirusGuid);
              UnregisterAgent(antispywareGuid);
            }
          }
          else
          {
            ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Error, "SecurityAppMonitorProvider:HeartbeatThreadHandler", "AMT is not connected");
          }
          Thread.Sleep(interval);
        }
        while (self._heartbeatThread != null);
        // Cleanup work
        if (self.system != null)
        {
          if (self.system.WatchdogLocal != null)
          {
            self.system.WatchdogLocal.WatchdogHeartbeat -= HeartbeatSink;
            self.system.WatchdogLocal.Notification -= NotificationSink;
            self.system.WatchdogLocal.Stop();
          }
          self.system.Dispose();
          self.system = null;
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:HeartbeatThreadHandler failed", "{0}", ex.Message);
      }
    }

    private bool IsAmtConnented()
    {
      bool connected;

      lock (_objAmtConnectorLocker)
      {
        connected = _connected;
      }
      return connected;
    }

    private void UpdateAmtConnection(bool bConnected)
    {
      lock (_objAmtConnectorLocker)
      {
        _connected = bConnected;
      }
    }

    /// <summary>
    /// Subscribed in ConnectAmt. Only the Connected and Disconnected states change the flag, and
    /// any other state leaves its value as it is.
    /// </summary>
    private void SystemStateChangedHandler(AmtSystem computer)
    {
      try
      {
        switch (computer.State)
        {
          case AmtSystemObjState.Disconnected:
            UpdateAmtConnection(false);
            break;
          case AmtSystemObjState.Connected:
            UpdateAmtConnection(true);
            break;
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:SystemStateChangedHandler failed", "{0}", ex.Message);
      }
    }

    /// <summary>
    /// Creates the AmtSystem only once, without TLS and with WS-Management support, and subscribes
    /// the state handler. It then connects unless the object is already connected or connecting, so
    /// repeated calls reuse the same object.
    /// </summary>
    private void ConnectAmt(string user, string password, string address, int port, bool connection)
    {
      try
      {
        lock (objSystemLocker)
        {
          if (system == null)
          {
            system = new AmtSystem(address, port, user, password, false, false);
            system.UseTls = false;
            system.LocalConnection = connection;
            system.WsManSupport = true;
            system.OnStateChanged += SystemStateChangedHandler;
          }
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider:ConnectAmt" ,"{0}",system.State);
          if (system.State != AmtSystemObjState.Connected && system.State != AmtSystemObjState.Connecting)
          {
            system.Connect();
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:ConnectAmt failed", "{0}", ex.Message);
      }
    }

    /// <summary>
    /// Unsubscribes the sinks, stops the local agent and removes every watchdog before
    /// disconnecting, so that no registration remains after the connection closes.
    /// </summary>
    private void DisconnectAmt()
    {
      try
      {
        if (system.WatchdogLocal != null)
        {
          system.WatchdogLocal.WatchdogHeartbeat -= HeartbeatSink;
          system.WatchdogLocal.Notification -= NotificationSink;
          system.WatchdogLocal.Stop();
          system.WatchdogLocal.RemoveAllWatchdogs();
        }
        system.Disconnect();
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:DisconnectAmt failed", "{0}", ex.Message);
      }
    }

    /// <summary>
    /// Returns InternalError when there is no local watchdog service or a call throws, and
    /// DuplicateKeyEntry when the id is already registered. Otherwise it returns the AddWatchdog
    /// result. The first successful add, the one that leaves exactly one watchdog, hooks the sinks
    /// and starts the local agent. For example, adding the service watchdog to an empty list gives
    /// a length of 1 and starts the agent, while a second add gives 2 and starts nothing.
    /// </summary>
    private AmtCallStatus RegisterAgent(string agentName, Guid agentId)
    {
      ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "called{0}+", agentId.ToString());
      AmtCallStatus call = AmtCallStatus.InternalError;
      try
      {
        if (system.WatchdogLocal == null)
        {
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "WatchdogLocal empty");
          return AmtCallStatus.InternalError;
        }
        if( IsRegistered(agentId))
        {
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "IsRegistered is DUPLICATE");
          return AmtCallStatus.DuplicateKeyEntry;
        }
        lock (lockRegisterAgent)
        {
          AmtWatchdogLocal.AmtWatchdog watchdog = new AmtWatchdogLocal.AmtWatchdog(agentName, agentId);
          call = system.WatchdogLocal.AddWatchdog(watchdog);
          if (call == AmtCallStatus.Success)
          {
            AmtWatchdogLocal.AmtWatchdog[] watchdogs = system.WatchdogLocal.GetWatchdogs();
            int len = watchdogs.GetLength(0);
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider:RegisterAgent", "Success : {0}", len);
            if (len == 1)
            {
              system.WatchdogLocal.WatchdogHeartbeat += HeartbeatSink;
              system.WatchdogLocal.Notification += NotificationSink;
              system.WatchdogLocal.Start();
            }
          }
          else
          {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "SecurityAppMonitorProvider:RegisterAgent", "Failed as : {0}", call);
          }
        }
      }
      catch (Exception ex)
      {
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:RegisterAgent failed", "{0}", ex.Message);
      }
      ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent" , "called-");
      return call;
    }

    /// <summary>
    /// Returns quietly when the service is missing or the id is not registered. When this is the
    /// last watchdog, the sinks are unhooked and the agent is stopped before the removal, which
    /// mirrors the start in RegisterAgent. Exceptions are only logged here, never rethrown.
    /// </summary>
    private void UnregisterAgent(Guid agentId)
    {
      try
      {
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "called{0}+", agentId.ToString());
        if (system.WatchdogLocal == null)
        {
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "WatchdogLocal empty");
          return;
        }
        if( IsRegistered(agentId) == false)
        {
          ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "IsRegistered is false");
          return;
        }
        AmtWatchdogLocal.AmtWatchdog[] watchdogs = system.WatchdogLocal.GetWatchdogs();
        if (watchdogs.GetLength(0) == 1)
        {
          system.WatchdogLocal.WatchdogHeartbeat -= HeartbeatSink;
          system.WatchdogLocal.Notification -= NotificationSink;
          system.WatchdogLocal.Stop();
        }
        system.WatchdogLocal.RemoveWatchdog(agentId);
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent", "called-");
      }
      catch (Exception ex)
      {
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:UnregisterAgent failed", "{0}", ex.Message);
      }
    }

    private void HeartbeatSink(AmtSystem system, AmtWatchdogLocal localAgent, AmtWatchdogLocal.AmtWatchdog watchdog, uint sequenceNumber, AmtCallStatus result)
    {
      // ignore local heartbeat
    }

    /// <summary>
    /// Subscribed and removed together with HeartbeatSink. Every notification code, listed or not,
    /// leads to no action.
    /// </summary>
    private void NotificationSink(AmtSystem system, int notificationCode)
    {
      const Int32 unregisterSucceededQueryWithFilterReturned100Records = 100;
      const Int32 unregisterSucceededQueryWithoutFilterReturned1Record = 101;
      const Int32 unregisterFailedQueryWithFilterTimedOut = 102;
      const Int32 unregisterFailedQueryWithoutFilterTimedOut = 103;
      switch (notificationCode)
      {
        case unregisterSucceededQueryWithFilterReturned100Records:
          break;
        case unregisterSucceededQueryWithoutFilterReturned1Record:
          break;
        case unregisterFailedQueryWithFilterTimedOut:
          break;
        case unregisterFailedQueryWithoutFilterTimedOut:
          break;
      }
    }

    /// <summary>
    /// Resets the status to SUCCESS, then looks for SecurityAppMonitor.xml in the executing
    /// assembly's directory, falling back to the current directory. If the signature check fails,
    /// it records INVALID_XML_FILE and returns null, and every later QueryProcess then fails and
    /// keeps that status.
    /// </summary>
    private static XmlDocument LoadXml()
    {
      _lastStatus = ProviderStatus.SUCCESS;
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      Assembly assembly = Assembly.GetExecutingAssembly();
      string fileName = assembly.Location;
      // Cutting at the last separator keeps only the directory. For example, dir\x.dll becomes
      // dir, and then dir\SecurityAppMonitor.xml.
      int index = fileName.LastIndexOfAny(new char[] { '\\', '/' });
      if (index != -1)
      {
        fileName = fileName.Substring(0, index);
      }
      fileName += "\\SecurityAppMonitor.xml";
      if (!File.Exists(fileName))
      {
        fileName = Directory.GetCurrentDirectory();
        fileName += "\\SecurityAppMonitor.xml";
      }
      bool valid = CheckXmlFile(fileName);
      if (!valid)
      {
        _lastStatus = ProviderStatus.INVALID_XML_FILE;
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:CheckXmlFile invalid XML file", "{0}", valid);
        doc = null;
      }
      else
      {
        doc.Load(fileName);
      }
      return doc;
    }

    /// <summary>
    /// Loads the file with whitespace preserved, because the signature covers the exact text. It
    /// verifies the first Signature element with SignedXml.CheckSignature, then also requires the
    /// first 128 signature bytes, written as decimal numbers with no separator, to equal
    /// _myCertXML. A missing Signature element, a value shorter than 128 bytes or a load error all
    /// give false.
    /// </summary>
    public static bool CheckXmlFile(string fileName)
    {
      bool valid = false;
      try
      {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.PreserveWhitespace = true;
        doc.Load(fileName);
        SignedXml xp = new SignedXml(doc);
        XmlNodeList nodeList = doc.GetElementsByTagName("Signature");
        xp.LoadXml((XmlElement)nodeList[0]);
        if (xp.CheckSignature())
        {
          valid = false;
          string SigCheck = "";
          for (int i = 0; i < 128; i++)
          {
            // Each byte is appended as decimal text, so the bytes 200, 7 and 31 become "200731".
            SigCheck += xp.SignatureValue[i];
          }
          if (_myCertXML == SigCheck)
          {
            valid = true;
          }
        }
      }
      catch (Exception ex)
      {
        if (LogAlert.Unhandled(ex))
        {
          throw;
        }
        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "SecurityAppMonitorProvider:CheckXmlFile failed", "{0}", ex.Message);
        valid = false;
      }
      return valid;
    }

    /// <summary>
    /// Guards the creation of the AMT connection object and the connect call in ConnectAmt.
    /// </summary>
    private object objSystemLocker = new object();
    private object _objAmtConnectorLocker = new object();

    /// <summary>
    /// Every 10 seconds, checks whether the provisioning phase equals "provisionok", ignoring case.
    /// Once it does, it fetches the agent-presence account into the fields and starts a connection.
    /// The loop ends only when the state handler reports Connected, and then SHM_SERVICE_STARTED is
    /// logged once, stamped with the initialization time.
    /// </summary>
    private void ConnentAmtThreadHandler()
    {
      APSettings setting = new APSettings();
      while (IsAmtConnented() == false)
      {
        ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "SecurityAppMonitor.ConnentAmtThreadHandler", "checking provision state");
        if ("provisionok" == setting.ProvisionPhase.ToLower())
        {
          ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "SecurityAppMonitor.ConnentAmtThreadHandler", "provision success");
          if (AmtProvUtility.GetAgentPresenceAccount(ref _userName, ref _password) == true)
          {
            ISBNHULogger.GetLogger().Log( ISBNHULogLevel.Verbose, "SecurityAppMonitor.ConnentAmtThreadHandler", "Get Agent account success");
            ConnentAmt();
          }
        }
        Thread.Sleep(10 * 1000);
      }
      if (!_bLogStart)
      {
        _bLogStart = true;
        ISBNHUMessageInfo msgHistory = new ISBNHUMessageInfo();
        msgHistory.id = DateTime.Now.Ticks.ToString();
        msgHistory.datetime = _dtStartTime;
        msgHistory.eventSeverity = Helper.Constant.enumEventSeverity.Information;
        msgHistory.messageInfoID = "SHM_SERVICE_STARTED";
        _logAlert.Log(msgHistory);
      }
    }

    /// <summary>
    /// Connects to the local AMT interface at localhost on port 16992, the non-TLS port, which
    /// matches UseTls being false. Nothing happens when it is already connected.
    /// </summary>
    private void ConnentAmt()
    {
      if (IsAmtConnented() == false)
      {
        base.Log(ISBNHULogLevel.Verbose,"Going to connect to AMT");
        ConnectAmt(_userName, _password, "localhost", 16992, true);
      }
    }
  }
}

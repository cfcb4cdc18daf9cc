/*
 * Shows the health of one selected machine on a WPF page with six expander sections: USB blocking,
 * backup, software health monitor, system assets, power monitor and disk space. Each section is
 * bound to one part of a shared SystemDetailsSource. On load the page reads the selected ID from
 * the main window. An ID containing NCFG gets an explanation of why the machine could not be set
 * up; any other ID gets the configured view and a subscription to inventory updates. Each refresh
 * first recomputes the cached base info, client state and SKU, then runs one DataBinding method
 * per section, which queries the inventory and compliance engines, reads versioned compliance
 * objects and sets header colour, text and panel visibility. Update callbacks are queued onto the
 * UI thread and ignored for other machines, and close buttons on message items acknowledge and
 * remove the item under the same lock the section's binding uses.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using ISBNetworkHealthUtility;
using MelsaVex.Helper;
using MelsaVex.Helper.Constant;
using ISBNetworkHealthUtility.DataCache;
using MelsaVex.Helper.DataObject;
using MelsaVex.Provider.QueryProvider;
using MelsaVex.Helper.MessageHistory;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;
using ISBNetworkHealthUtility.Filter;
using ISBNetworkHealthUtility.Compliance;
using Helper = MelsaVex.Helper;
using Constant = MelsaVex.Helper.Constant;
using DataObject = MelsaVex.Helper.DataObject;
using Backup = MelsaVex.Helper.Backup;
using Event = MelsaVex.Helper.Event;
using FileSystem = MelsaVex.Helper.FileSystem;
using Provider = MelsaVex.Provider;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for SystemDetails.xaml
    /// </summary>
    public partial class SystemDetails : Page
    {
        #region Static members

        /// <summary>
        /// Holds the first SystemDetails page ever constructed. Later constructions leave it
        /// pointing at that first instance, so GetSystemDetailsPage keeps returning the first page.
        /// </summary>
        private static SystemDetails m_Instance = null;

        #endregion

        #region Member variables

        /// <summary>
        /// ID of the machine being shown, taken from the main window in the Loaded handler. The
        /// update filter, the message acknowledgement calls and the close-button header refreshes
        /// all use this value, so it must be set before any of them run.
        /// </summary>
        private string m_strSystemID = string.Empty;
        /// <summary>
        /// Created on the first Loaded and then reused, so the expanders' DataContext objects stay
        /// the same across reloads and machines. Each binding method only changes properties on
        /// these objects, which means a value not rewritten by a refresh keeps what the previous
        /// refresh put there.
        /// </summary>
        private SystemDetailsSource m_SystemDetailsDataSource = null;
        /// <summary>
        /// Supplies rule levels and rule settings (security checks, IMS check, disk threshold) that
        /// decide header colours and which items are checked.
        /// </summary>
        private ComplianceRuleEngine m_ComlianceRuleEngine = null;
        /// <summary>
        /// Supplies inventory fields, machine base info and message acknowledgement state, and
        /// raises the client-update events this page subscribes to.
        /// </summary>
        private InventoryQueryEngine m_InventoryQueryEngine = null;
        /// <summary>
        /// Last base info read for the shown machine, refreshed in ShowConfiguredDetailsInfo and on
        /// each matching update. When a refresh returns null the previous value is kept.
        /// </summary>
        private MachineBaseInfo m_baseInfo = null;
        /// <summary>
        /// Client state derived from m_baseInfo by GetITDClientState. Of all states, only
        /// SrvOff_AmtOn_AmtS0 makes the sections switch to their service-stopped view.
        /// </summary>
        private enumITDClientState m_eITDClientState = enumITDClientState.Unknown;
        /// <summary>
        /// Platform SKU copied from m_baseInfo and passed to PlatformSKU checks to decide USB
        /// blocking and security monitor availability and the AMT error for machines without AMT.
        /// It stays 0 until a base info has been read.
        /// </summary>
        private int m_nSku;

        /// <summary>
        /// One lock object per section that has dismissable messages. A section's binding method
        /// and its close-button handler take the same lock, so rebuilding a message collection and
        /// removing an item from it do not interleave.
        /// </summary>
        private object m_objUSBBlockingLocker;
        private object m_objSoftwareHealthMonitorLocker;
        private object m_objPowerOnMonitorLocker;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the page and resolves the compliance and inventory engines once. The data source
        /// is not created here but on the first Loaded event, because it must exist before the
        /// expanders' DataContexts are assigned there.
        /// </summary>
        public SystemDetails()
        {
            this.InitializeComponent();

            if (null == m_Instance)
            {
                m_Instance = this;
            }

            m_ComlianceRuleEngine = ComplianceRuleEngine.GetEngine();
            m_InventoryQueryEngine = InventoryQueryEngine.GetInventoryQueryEngine();

            m_objUSBBlockingLocker = new object();
            m_objSoftwareHealthMonitorLocker = new object();
            m_objPowerOnMonitorLocker = new object();

            // Data binding happens on Loaded rather than in the constructor, so each time the page
            // is shown it re-reads the selected machine. Unloaded removes the update subscription
            // that Loaded makes.
            this.Loaded += new RoutedEventHandler(SystemDetails_Loaded);
            this.Unloaded += new RoutedEventHandler(SystemDetails_Unloaded);
        }

        #endregion

        #region Static functions

        /// <summary>
        /// Returns the first constructed page, or null before any page has been built.
        /// </summary>
        public static SystemDetails GetSystemDetailsPage()
        {
            return m_Instance;
        }

        #endregion

        #region Loaded & Unloaded & InvalidInfo

        /// <summary>
        /// Headers are set from the localized resources on every load. The data source and
        /// DataContexts are set only on the first load, so later loads reuse the same bound
        /// objects.
        /// </summary>
        private void SystemDetails_Loaded(object sender, RoutedEventArgs e)
        {
            USBBlockingExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking;
            HDBackupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_BackupRestore;
            AmtSecurityCenterExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor;
            SystemAssetExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SystemAssets;
            PowerStateExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerMonitor;
            HDUtilizationExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_HDSpace;

            // This check keeps a second Loaded from replacing the bound objects, which would lose
            // the bindings' current values and message collections.
            if (null == m_SystemDetailsDataSource)
            {
                m_SystemDetailsDataSource = new SystemDetailsSource();

                USBBlockingExpander.DataContext = m_SystemDetailsDataSource.USBBlockingDSProperty;
                HDBackupExpander.DataContext = m_SystemDetailsDataSource.HDBackupRestoreDSProperty;
                AmtSecurityCenterExpander.DataContext = m_SystemDetailsDataSource.AmtSecurityCenterDSProperty;
                SystemAssetExpander.DataContext = m_SystemDetailsDataSource.SystemAssetDSProperty;
                PowerStateExpander.DataContext = m_SystemDetailsDataSource.PowerStatisticsDSProperty;
                HDUtilizationExpander.DataContext = m_SystemDetailsDataSource.HDUtilizationDSProperty;
            }

            // Without a main window or a selected ID there is nothing to show. The page returns
            // before registering for updates and leaves the panels as they were.
            WindowMain mainWin = WindowMain.GetMainWindow();
            if (null == mainWin)
            {
                return; // Something is REALLY wrong.
            }

            m_strSystemID = mainWin.SelectedSystemID();
            if (string.IsNullOrEmpty(m_strSystemID))
            {
                return; // Something is REALLY wrong.
            }

            // An ID containing NCFG, in any letter case because of ToUpper, marks a machine that
            // discovery could not configure; it gets the invalid-info panel and no update
            // subscription. Any other ID is bound, set as the watched machine and subscribed, so
            // later inventory changes refresh the page.
            if (!m_strSystemID.ToUpper().Contains("NCFG"))
            {
                ShowConfiguredDetailsInfo(m_strSystemID);
                // The watched machine is set after the first bind, so the initial view comes from
                // a direct query and later changes arrive through SystemDetailsUpdatedCallback.
                InventoryQueryEngine.SetWatchingMachine(m_strSystemID);

                m_InventoryQueryEngine.RegisterClientUpdateEvent(
                    new InventoryQueryEngine.ClientUpdateEventHandler(SystemDetailsUpdatedCallback));
            }
            else
            {
                ShowUnconfiguredDetailsInfo();
            }
        }

        /// <summary>
        /// Unregisters with a new delegate on the same method and instance. Delegates with the same
        /// target and method compare equal, so this names the handler registered in Loaded. It also
        /// runs for NCFG IDs, where nothing was registered.
        /// </summary>
        private void SystemDetails_Unloaded(object sender, RoutedEventArgs e)
        {
            m_InventoryQueryEngine.UnRegisterClientUpdateEvent(
                    new InventoryQueryEngine.ClientUpdateEventHandler(SystemDetailsUpdatedCallback));
        }

        /// <summary>
        /// Reads the machine's base info first, because every DataBinding method below reads
        /// m_eITDClientState, m_nSku or m_baseInfo. If GetBaseMachineInfo returns null, the state
        /// and SKU from before are kept: the previous machine's values, or Unknown and 0 on a fresh
        /// page.
        /// </summary>
        private void ShowConfiguredDetailsInfo(string strSystemID)
        {
            m_baseInfo = m_InventoryQueryEngine.GetBaseMachineInfo(strSystemID);
            if (null != m_baseInfo)
            {
                m_eITDClientState = GetITDClientState(m_baseInfo);
                m_nSku = m_baseInfo.platformSKU;
            }

            // Must follow the state update above, like every binding call after it.
            DataBindingToDT(strSystemID);

            // Each section method catches and logs its own exceptions, so a failure in one section
            // still lets the others refresh.
            DataBindingToUSBBlocking(strSystemID);
            DataBindingToBackupRestore(strSystemID);
            DataBindingToPowerOnMonitor(strSystemID);
            DataBindingToSecurityAppMonitor(strSystemID);
            DataBindingToSystemAsset(strSystemID);
            DataBindingToHDUsage(strSystemID);

            //Expand the selected usage
           enumUsageListID selectedUsageID = WindowMain.GetMainWindow().SelectedUsageID();
            // Opens only the expander matching the usage picked in the main window. Any other
            // value leaves every expander as it was; none is collapsed here.
            switch (selectedUsageID)
            {
                case enumUsageListID.UsbBlocking:
                    USBBlockingExpander.IsExpanded = true;
                    break;
                case enumUsageListID.Backup:
                    HDBackupExpander.IsExpanded = true;
                    break;
                case enumUsageListID.SecurityCenter:
                    AmtSecurityCenterExpander.IsExpanded = true;
                    break;
                case enumUsageListID.ComputerAsset:
                    SystemAssetExpander.IsExpanded = true;
                    break;
                case enumUsageListID.PowerUsage:
                    PowerStateExpander.IsExpanded = true;
                    break;
                case enumUsageListID.HDSpace:
                    HDUtilizationExpander.IsExpanded = true;
                    break;
                default:
                    break;
            }            

            // The valid panel is shown only after all bindings ran, so it appears with its data
            // already set.
            InvalidInfoPanel.Visibility = Visibility.Collapsed;
            ValidInfoPanel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Explains why an NCFG machine is unconfigured by looking it up in the discovery manager's
        /// failed list. Any exception, including one from the discovery manager, is swallowed
        /// silently, and the panels then stay as they were.
        /// </summary>
        private void ShowUnconfiguredDetailsInfo()
        {
            try
            {
                // Entries that are not MachineBaseInfo give null from the as-cast and are skipped
                // below.
                ArrayList failedList = DiscoveryEngine.GetManager().GetFailedList();

                MachineBaseInfo baseInfo;

                for (int i = 0; i < failedList.Count; i++)
                {
                    baseInfo = failedList[i] as MachineBaseInfo;
                    if (null != baseInfo)
                    {
                        // The entry is matched by comparing the whole ID, exactly and with case,
                        // against NCFG followed by the entry's ipAddress. An entry with ipAddress
                        // X matches only the ID NCFGX. If several entries match, the last one
                        // decides the text.
                        if (m_strSystemID == "NCFG" + baseInfo.ipAddress)
                        {
                            // Routers get a fixed reason, and the further description is hidden.
                            if (baseInfo.isRouter)
                            {
                                InvalidInfoReasons.Text = iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_Router;
                                InvalidInfoDes.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                // The server error code picks the reason text: -4 and -1 share one
                                // message, while -2 and -3 each have their own. Any other code
                                // leaves InvalidInfoReasons with whatever text it already had, yet
                                // the description is still made visible.
                                switch (baseInfo.itdSvrErrorCode)
                                {
                                    case -4:
                                    case -1:
                                        InvalidInfoReasons.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_ITDNotInstallOrNotConfig, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                        break;

                                    case -2:
                                        InvalidInfoReasons.Text = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_WrongWmiAccount, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                        break;

                                    case -3:
                                        InvalidInfoReasons.Text = iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_SystemTime;
                                        break;

                                    default:
                                        break;
                                }

                                InvalidInfoDes.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }

                // The invalid panel is shown even when no failed-list entry matched; the reason
                // text is then whatever it was before.
                ValidInfoPanel.Visibility = Visibility.Collapsed;
                InvalidInfoPanel.Visibility = Visibility.Visible;
            }
            catch
            {
            }
        }

        #endregion

        #region Query data in Inventory

        /// <summary>
        /// Delegate type used to queue SystemDetailsUpdatedOnUIThreadProc onto the dispatcher with
        /// the machine ID as its only argument.
        /// </summary>
        private delegate void SystemDetailsUpdatedOnUIThread(string strSystemID);
        /// <summary>
        /// Called by the inventory engine when a client's data changes, possibly on another thread.
        /// It only queues the refresh and returns at once: true once queued, false after logging if
        /// queueing threw. Whether the update concerns the shown machine is checked later, on the
        /// UI thread.
        /// </summary>
        public bool SystemDetailsUpdatedCallback(object sender, InventoryQueryEngine.ClientUpdateEventArgs e)
        {
            try
            {
                SystemDetailsUpdatedOnUIThread methodInvoker = new SystemDetailsUpdatedOnUIThread(SystemDetailsUpdatedOnUIThreadProc);
                // BeginInvoke is asynchronous, so the refresh runs after this callback has already
                // returned true. Any exception inside the refresh surfaces on the dispatcher, not
                // here.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, methodInvoker, e.MachineID);
            }
            catch(Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Normal, "UI-SystemTray", "{0}", exc.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes every section for the shown machine and ignores updates for any other. The
        /// comparison ignores letter case, so an update ID that differs only in case still triggers
        /// the refresh. The steps repeat ShowConfiguredDetailsInfo except for expanding a section
        /// and switching the valid and invalid panels.
        /// </summary>
        public void SystemDetailsUpdatedOnUIThreadProc(string strSystemID)
        {
            if (string.Compare(strSystemID, m_strSystemID, true) == 0)
            {
                m_baseInfo = m_InventoryQueryEngine.GetBaseMachineInfo(strSystemID);
                if (null != m_baseInfo)
                {
                    m_eITDClientState = GetITDClientState(m_baseInfo);
                    m_nSku = m_baseInfo.platformSKU;
                }

                DataBindingToDT(strSystemID);

                DataBindingToUSBBlocking(strSystemID);
                DataBindingToBackupRestore(strSystemID);
                DataBindingToPowerOnMonitor(strSystemID);
                DataBindingToSecurityAppMonitor(strSystemID);
                DataBindingToSystemAsset(strSystemID);
                DataBindingToHDUsage(strSystemID);
            }
        }

        private void DataBindingToDT(string strSystemID)
        {
            IsITDServiceReallyStopped(m_eITDClientState);
        }

        /// <summary>
        /// Fills the USB blocking section. Checks run in this order: the service-stopped view, then
        /// SKU support, then the compliance rule level; the inventory object is read only when the
        /// rule level is a real rating. Every branch that sets panels sets all three, so exactly
        /// one of not-supported, not-configured and configured is then visible.
        /// </summary>
        private void DataBindingToUSBBlocking(string strSystemID)
        {
            try
            {
                // With the service stopped, the header is forced red and the not-configured panel
                // carries the explanation from GetITDServiceReallyStoppedInfo.
                // CheckUSBComplianceRule is not called on this path.
                if (IsITDServiceReallyStopped(m_eITDClientState))
                {
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_RedRatingDes;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.NotConfiguredDescriptionProperty = GetITDServiceReallyStoppedInfo(m_baseInfo);

                    USBBlockingNotSupportPanel.Visibility = Visibility.Collapsed;
                    USBBlockingNotConfiguredPanel.Visibility = Visibility.Visible;
                    USBBlockingConfiguredPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Only NOT_SUPPORTED is rejected here; any other PSkuErrorCode goes on to the
                    // rule-level check.
                    if (Constant.PlatformSKU.IsUsageAvailable(m_nSku, Constant.ITDUsage.USBBlocking) ==
                        Constant.PSkuErrorCode.NOT_SUPPORTED)
                    {
                        m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                        m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MN_NotSupported;
                        m_SystemDetailsDataSource.USBBlockingDSProperty.NotSupportContentProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_Des_NotSupport_Platform, iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking);

                        USBBlockingNotSupportPanel.Visibility = Visibility.Visible;
                        USBBlockingNotConfiguredPanel.Visibility = Visibility.Collapsed;
                        USBBlockingConfiguredPanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Held across the whole rebuild, so USBWarningMsgItemCloseButton_Click
                        // cannot remove items or move the first flag while the message collection
                        // is cleared and refilled.
                        lock (m_objUSBBlockingLocker)
                        {
                            // Stays false unless a readable USB object reports itself not
                            // configured. CheckUSBComplianceRule then uses it to override the
                            // header.
                            bool bNotConfigured = false;

                            // NotSupported and ComplianceRuleNone show the not-supported panel.
                            // Every other level reads the USB inventory field to fill the
                            // configured or not-configured view.
                            ComplianceRuleLevel complianceRatingLevel = m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.UsbBlocking);
                            switch (complianceRatingLevel)
                            {
                                case DataObject.ComplianceRuleLevel.NotSupported:
                                case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MN_NotSupported;
                                    m_SystemDetailsDataSource.USBBlockingDSProperty.NotSupportContentProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_Des_NotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);

                                    USBBlockingNotSupportPanel.Visibility = Visibility.Visible;
                                    USBBlockingNotConfiguredPanel.Visibility = Visibility.Collapsed;
                                    USBBlockingConfiguredPanel.Visibility = Visibility.Collapsed;
                                    break;

                                default:
                                    string strUSBResult = string.Empty;
                                    // If the query fails, the object does not deserialize, or its
                                    // version is neither VERSION_1_0 nor VERSION_1_5, no panel
                                    // visibility changes and the previous panels stay. Only the
                                    // header is then set, by CheckUSBComplianceRule.
                                    if (m_InventoryQueryEngine.QueryDataField(strSystemID, Constant.InventoryTypeConstant.VPRO, Constant.DataFieldConstant.USBBlocking.ToString(), ref strUSBResult)
                                        == InventoryQueryResult.Success)
                                    {
                                        DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize(strUSBResult);
                                        if (null != CBO)
                                        {
                                            string strVersion = CBO.GetVersion();

                                            if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                            {
                                                // The as-cast yields null for any other compliance
                                                // object type, which skips the section body the same
                                                // way a failed query does.
                                                DataObject.UsbBlockingComplianceObject usbCO = CBO as DataObject.UsbBlockingComplianceObject;
                                                if (null != usbCO)
                                                {
                                                    // A USB object with bConfigured false shows the
                                                    // not-configured panel and later turns the header
                                                    // into the NoViolations not-configured rating.
                                                    bNotConfigured = !usbCO.bConfigured;

                                                    if (usbCO.bConfigured)
                                                    {
                                                        if (usbCO.bEnabled)
                                                        {
                                                            m_SystemDetailsDataSource.USBBlockingDSProperty.USBBlockingEnableDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_USBBlockingEnabled;
                                                            USBBlockingListPanel.Visibility = Visibility.Visible;

                                                            // The blocking-type value picks what is shown. Zero
                                                            // shows the empty-text element instead of the device
                                                            // list. Any other value rebuilds
                                                            // USBDeviceItemsProperty through
                                                            // USBBlockingUtility.AttachUSBBlockingDevice and
                                                            // shows the list.
                                                            uint nBlockingType = usbCO.nBlockingType;
                                                            if (0 == nBlockingType) //All devices are blocked
                                                            {
                                                                ShowUSBBlockingList(false);
                                                            }
                                                            else
                                                            {
                                                                // Cleared first, so the device list reflects only
                                                                // the current blocking type.
                                                                m_SystemDetailsDataSource.USBBlockingDSProperty.USBDeviceItemsProperty.Clear();

                                                                USBBlockingUtility.AttachUSBBlockingDevice(nBlockingType, m_SystemDetailsDataSource.USBBlockingDSProperty.USBDeviceItemsProperty);

                                                                ShowUSBBlockingList(true);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // When blocking is disabled the device list panel is
                                                            // collapsed, but alerts below are still processed.
                                                            m_SystemDetailsDataSource.USBBlockingDSProperty.USBBlockingEnableDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_USBBlockingDisabled;
                                                            USBBlockingListPanel.Visibility = Visibility.Collapsed;
                                                        }

                                                        // An empty or null warning list hides the alert
                                                        // panel; otherwise the XML is parsed into
                                                        // USBMessageItemsProperty.
                                                        if (!string.IsNullOrEmpty(usbCO.warningMessageList))
                                                        {
                                                            try
                                                            {
                                                                XmlDocument idoc = new XmlDocument();
                                                                // With a null resolver, LoadXml does not fetch
                                                                // external entities or DTDs referenced by the
                                                                // warning XML.
                                                                idoc.XmlResolver = null;
                                                                idoc.LoadXml(usbCO.warningMessageList);

                                                                // Cleared only after LoadXml succeeds. Malformed XML
                                                                // throws an XmlException that is caught below, so
                                                                // the previous alerts and panel visibility stay
                                                                // untouched.
                                                                m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Clear();

                                                                XmlNodeList AlertNodeList = idoc.GetElementsByTagName("Alert");

                                                                // Walks the Alert elements from last to first, so
                                                                // the last element in the document becomes the top
                                                                // item and carries the first flag. For alerts A, B
                                                                // and C that all pass the filters, the list becomes
                                                                // C, B, A, with only C flagged first.
                                                                for (int i = AlertNodeList.Count - 1; i >= 0; i--)
                                                                {
                                                                    XmlElement AlertElement = AlertNodeList[i] as XmlElement;

                                                                    // GetAttribute returns an empty string for a missing
                                                                    // UID, which Convert.ToUInt64 rejects; such alerts
                                                                    // are logged and skipped.
                                                                    string userIDAttribute = AlertElement.GetAttribute("UID");
                                                                    ulong uid = 0;

                                                                    try
                                                                    {
                                                                        uid = Convert.ToUInt64(userIDAttribute);
                                                                    }
                                                                    catch (Exception ee)
                                                                    {
                                                                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Normal, "UI -- System Details",
                                                                            "Converting usb message id throw exception -- {0}", ee.Message);
                                                                        continue;
                                                                    }

                                                                    // Alerts already dismissed through the close button
                                                                    // are kept out of the list by their UID.
                                                                    if (m_InventoryQueryEngine.IsMessageAcknowledged(m_strSystemID, MessageType.USB, uid))
                                                                        continue;

                                                                    string alertTime = AlertElement.GetAttribute("Time");
                                                                    DateTime dt = new DateTime();
                                                                    try
                                                                    {
                                                                        // An empty or unparsable Time attribute skips the
                                                                        // alert without logging. Parsing uses the current
                                                                        // culture, so the same text can parse differently on
                                                                        // machines with different regional settings.
                                                                        dt = Convert.ToDateTime(alertTime);
                                                                    }
                                                                    catch (FormatException)
                                                                    {
                                                                        continue;
                                                                    }

                                                                    // Alerts that the inventory engine judges out of
                                                                    // date are dropped as well. Only alerts passing all
                                                                    // three checks reach the list.
                                                                    if (m_InventoryQueryEngine.IsMessageOutofDate(dt))
                                                                        continue;

                                                                    string alertMessage = AlertElement.GetAttribute("Type");
                                                                    // The Type attribute serves as the message text
                                                                    // stored in the item and as the key for looking up
                                                                    // its severity.
                                                                    enumEventSeverity es = Event.ISBNHUEventInfo.GetEventSeverityByID(Provider.Event.ISBNHUEventType.USB, alertMessage);
                                                                    // The last argument is true only for the first item
                                                                    // added, marking the top row. The item keeps the raw
                                                                    // Time string rather than the parsed value.
                                                                    m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Add(new USBMessageItem(
                                                                        uid, alertTime, alertMessage, es, 0 == m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Count));
                                                                }

                                                                // The alert panel is shown only when at least one
                                                                // alert survived the filters.
                                                                ShowUSBWarningMsgList(0 != m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Count);
                                                            }
                                                            catch (XmlException) { }
                                                        }
                                                        else
                                                        {
                                                            // An empty warning list hides the panel but leaves
                                                            // the old items in the collection; a hidden panel
                                                            // makes them invisible.
                                                            ShowUSBWarningMsgList(false);
                                                        }

                                                        USBBlockingNotSupportPanel.Visibility = Visibility.Collapsed;
                                                        USBBlockingNotConfiguredPanel.Visibility = Visibility.Collapsed;
                                                        USBBlockingConfiguredPanel.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        // A USB object with bConfigured false shows the
                                                        // not-configured panel with its fixed text.
                                                        m_SystemDetailsDataSource.USBBlockingDSProperty.NotConfiguredDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_NotConfigured;
                                                        USBBlockingNotSupportPanel.Visibility = Visibility.Collapsed;
                                                        USBBlockingNotConfiguredPanel.Visibility = Visibility.Visible;
                                                        USBBlockingConfiguredPanel.Visibility = Visibility.Collapsed;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    break;
                            }

                            // Reached on every non-stopped, supported path, including the
                            // not-supported level. The header therefore always ends on the value
                            // CheckUSBComplianceRule chooses.
                            CheckUSBComplianceRule(complianceRatingLevel, bNotConfigured);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception ends the USB refresh with a log entry; properties set before it
                // keep their new values.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail", "DataBinding to USB Blocking exception: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Fills the backup section, but only when the rule engine's IMS check is enabled;
        /// otherwise the whole expander is collapsed and nothing else is touched. The header and
        /// description come from the service state, the backup object version and the MSBackup
        /// event history.
        /// </summary>
        private void DataBindingToBackupRestore(string strSystemID)
        {
            try
            {
                bool bEnabled = false;
                // The expander's visibility is decided on every refresh, so turning the IMS check
                // on or off takes effect on the next update without reloading the page.
                m_ComlianceRuleEngine.GetIMSCheckEnabled(ref bEnabled);
                if (!bEnabled)
                {
                    HDBackupExpander.Visibility = Visibility.Collapsed;
                    return;
                }

                HDBackupExpander.Visibility = Visibility.Visible;

                // Service-stopped view: red header and the stopped explanation. The panel
                // visibilities are left as they were on this path.
                if (IsITDServiceReallyStopped(m_eITDClientState))
                {
                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_Violations;
                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = GetITDServiceReallyStoppedInfo(m_baseInfo);
                }
                else
                {
                    string strResult = string.Empty;
                    // A successful VPRO backup query ends by showing the supported panel, even
                    // when the object cannot be read and the header keeps its previous values. A
                    // failed query shows the not-supported panel.
                    if (m_InventoryQueryEngine.QueryDataField(strSystemID, Constant.InventoryTypeConstant.VPRO, Constant.DataFieldConstant.Backup, ref strResult)
                        == InventoryQueryResult.Success)
                    {
                        // The target type is passed explicitly, so the result is either a
                        // BackupComplianceObject or null.
                        DataObject.BackupComplianceObject backupCO = DataObject.ComplianceBaseObject.Deserialize(typeof(DataObject.BackupComplianceObject), strResult) as DataObject.BackupComplianceObject;
                        if (null != backupCO)
                        {
                            string strVersion = backupCO.GetVersion();
                            // A VERSION_1_0 or VERSION_1_5 backup object leads to the old-version
                            // not-supported message. Any other version goes on to read MSBackup
                            // data; this check runs the other way round from the other sections.
                            if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                            {
                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_NotSupported;
                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_OldVersion, iSBNetworkHealthUtility.Properties.Resources.String_ProductName, m_baseInfo.hostName);
                            }
                            else
                            {
                                string strMSBackup = string.Empty;
                                // If the MSBackup query fails or its data does not deserialize,
                                // the header and description keep their previous values.
                                if (m_InventoryQueryEngine.QueryDataField(strSystemID, Constant.InventoryTypeConstant.MSBackup, Constant.DataFieldConstant.MSBackup, ref strMSBackup)
                                    == InventoryQueryResult.Success)
                                {
                                    Backup.SystemBackupInfo si = Backup.SystemBackupInfo.Deserialize(strMSBackup);
                                    if (null != si)
                                    {
                                        // A client reporting isSupported false gets the
                                        // not-available rating, named with the host.
                                        if (!si.isSupported)
                                        {
                                            m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                                            m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_NotAvailable;
                                            m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_NotAvailable, m_baseInfo.hostName);
                                        }
                                        else
                                        {
                                            bool bWithinWeek = false;
                                            bool bHasEverSucceed = false;
                                            // Only the first success event found in list order is
                                            // examined, and its date alone decides the colour;
                                            // later events are not looked at. With no success
                                            // event at all, bHasEverSucceed stays false and the
                                            // not-completed text is shown.
                                            for (int i = 0; i < si.events.Count; i++)
                                            {
                                                ISBNHUMessageInfo msgInfo = si.events[i] as ISBNHUMessageInfo;
                                                if (null != msgInfo && msgInfo.messageInfoID.Equals(Constant.MsBackupInfoId.Success))
                                                {
                                                    bHasEverSucceed = true;
                                                    // The cutoff is the client-reported curDate minus
                                                    // seven days, not the local clock. A success 5 days
                                                    // before curDate is after the cutoff and rates
                                                    // green; one 8 days before rates red with the
                                                    // out-of-date text. A success exactly seven days
                                                    // earlier is not later than the cutoff, so it counts
                                                    // as out of date.
                                                    DateTime minus1Week = si.curDate.Subtract(new TimeSpan(7, 0, 0, 0));
                                                    bWithinWeek = (msgInfo.datetime > minus1Week);
                                                    break;
                                                }
                                            }

                                            if (bWithinWeek)
                                            {
                                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Green;
                                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_CompletedAndUpdateToDate;
                                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_CompletedAndUpdateToDate, m_baseInfo.hostName);
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                                                if (bHasEverSucceed)
                                                {
                                                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_OutOfDate;
                                                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_OutOfDate, m_baseInfo.hostName);
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_NotCompleted;
                                                    m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_NotCompleted, m_baseInfo.hostName);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The supported panel is shown for every successful query, regardless of
                        // which header branch ran above.
                        DataBackupNotSupportedPanel.Visibility = Visibility.Collapsed;
                        DataBackupSupportedPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Without VPRO backup data the section is marked not supported and the
                        // matching panel is shown.
                        m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                        m_SystemDetailsDataSource.HDBackupRestoreDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Usage_KeyMsg_NotSupported;
                        m_SystemDetailsDataSource.HDBackupRestoreDSProperty.IMSMDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_BackupRestore_Des_NotSupport, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);

                        DataBackupSupportedPanel.Visibility = Visibility.Collapsed;
                        DataBackupNotSupportedPanel.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail", "DataBinding to Backup and Restore exception: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Fills the power monitor section: the stopped view, then the rule level, then the power
        /// object's configuration and its messages. The non-stopped part runs under the power lock,
        /// so PowerOnMonitorMsgItemCloseButton_Click cannot change the message collection during
        /// the rebuild.
        /// </summary>
        private void DataBindingToPowerOnMonitor(string strSystemID)
        {
            try
            {
                // With the service stopped, the header is red and the not-configured panel carries
                // the stopped explanation. The rule level is not consulted.
                if (IsITDServiceReallyStopped(m_eITDClientState))
                {
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_RedRatingDes;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.PowerMonitorNotConfigTextProperty = GetITDServiceReallyStoppedInfo(m_baseInfo);

                    PowerOnMonitorNotSupportPanel.Visibility = Visibility.Collapsed;
                    PowerMonitorNotConfiguredPanel.Visibility = Visibility.Visible;
                    PowerMonitorConfiguredPanel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    lock (m_objPowerOnMonitorLocker)
                    {
                        bool bNotConfigured = false;

                        // NotSupported and ComplianceRuleNone show the not-supported panel; any
                        // other level reads the power field from inventory.
                        ComplianceRuleLevel complianceRatingLevel = m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.PowerUsage);
                        switch (complianceRatingLevel)
                        {
                            case DataObject.ComplianceRuleLevel.NotSupported:
                            case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                                m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                                m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MN_NotSupported;
                                m_SystemDetailsDataSource.PowerStatisticsDSProperty.NotSupportContentProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_Des_NotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerMonitor, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);

                                PowerOnMonitorNotSupportPanel.Visibility = Visibility.Visible;
                                PowerMonitorNotConfiguredPanel.Visibility = Visibility.Collapsed;
                                PowerMonitorConfiguredPanel.Visibility = Visibility.Collapsed;
                                break;

                            default:
                                // The not-supported panel is hidden up front; the other two panels
                                // are set by whichever branch below applies.
                                PowerOnMonitorNotSupportPanel.Visibility = Visibility.Collapsed;

                                string strPowerUsageResult = string.Empty;
                                // When the query fails nothing else changes on this path: the two
                                // remaining panels keep their previous state and bNotConfigured
                                // stays false.
                                if (m_InventoryQueryEngine.QueryDataField(strSystemID, Constant.InventoryTypeConstant.VPRO, Constant.DataFieldConstant.PowerUsage.ToString(), ref strPowerUsageResult)
                                    == InventoryQueryResult.Success)
                                {
                                    DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize(strPowerUsageResult);
                                    // A null deserialization result is treated as not configured,
                                    // the same as a power object without powerUsageConfig.
                                    if (null != CBO)
                                    {
                                        string strVersion = CBO.GetVersion();

                                        // A readable object of another version, or of another
                                        // type, leaves the panels and messages unchanged.
                                        if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                        {
                                            DataObject.PowerComplianceObject powerCO = CBO as DataObject.PowerComplianceObject;
                                            if (null != powerCO)
                                            {
                                                // A missing powerUsageConfig is what marks the power
                                                // monitor as not configured.
                                                bNotConfigured = (null == powerCO.powerUsageConfig);

                                                if (bNotConfigured)
                                                {
                                                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.PowerMonitorNotConfigTextProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_NotConfigured;
                                                    PowerMonitorNotConfiguredPanel.Visibility = Visibility.Visible;
                                                    PowerMonitorConfiguredPanel.Visibility = Visibility.Collapsed;
                                                }
                                                else
                                                {
                                                    PowerMonitorNotConfiguredPanel.Visibility = Visibility.Collapsed;
                                                    PowerMonitorConfiguredPanel.Visibility = Visibility.Visible;

                                                    // The policy panel with working days and hours
                                                    // appears only when bhDef exists and its isEnabled
                                                    // is true; otherwise the disabled text replaces it.
                                                    if (null != powerCO.powerUsageConfig.bhDef
                                                        && powerCO.powerUsageConfig.bhDef.isEnabled)
                                                    {
                                                        m_SystemDetailsDataSource.PowerStatisticsDSProperty.PowerMonitorEnableStateDesProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_EnableStateDes;

                                                        DayOfWeek d1 = DayOfWeek.Monday;
                                                        DayOfWeek d2 = DayOfWeek.Monday;
                                                        string t1 = string.Empty;
                                                        string t2 = string.Empty;
                                                        // GetOfficeHour fills the start and end days and
                                                        // times. When it returns false, the previous
                                                        // working-day and working-hour texts stay.
                                                        if (CommonUtility.GetOfficeHour(powerCO.powerUsageConfig.bhDef, ref d1, ref d2, ref t1, ref t2))
                                                        {
                                                            // Day names come from the current UI culture, so
                                                            // each day appears under its localized name.
                                                            m_SystemDetailsDataSource.PowerStatisticsDSProperty.WorkingDaysDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_WorkingDays, CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(d1), CultureInfo.CurrentUICulture.DateTimeFormat.GetDayName(d2));
                                                            m_SystemDetailsDataSource.PowerStatisticsDSProperty.WorkingHoursDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_WorkingHours, t1, t2);
                                                        }

                                                        PowerPolicyPanel.Visibility = Visibility.Visible;
                                                    }
                                                    else
                                                    {
                                                        m_SystemDetailsDataSource.PowerStatisticsDSProperty.PowerMonitorEnableStateDesProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_DisableStateDes;
                                                        PowerPolicyPanel.Visibility = Visibility.Collapsed;
                                                    }
                                                }

                                                // The message list is rebuilt from scratch on every
                                                // refresh, even when the monitor is not configured.
                                                ObservableCollection<MessageItem> MessageItems = m_SystemDetailsDataSource.PowerStatisticsDSProperty.MessageItemsCollectionProperty;

                                                MessageItems.Clear();

                                                ArrayList alMessages = powerCO.GetMessageList();
                                                // The foreach casts each element to
                                                // ISBNHUMessageInfo; null entries are skipped just
                                                // below.
                                                foreach (ISBNHUMessageInfo message in alMessages)
                                                {
                                                    if (null != message)
                                                    {
                                                        try
                                                        {
                                                            // A failure anywhere in this block skips just that
                                                            // message after a warning: a non-numeric id, a
                                                            // missing format, or a format needing more arguments
                                                            // than alParam holds.
                                                            ulong uid = Convert.ToUInt64(message.id);

                                                            // Acknowledged and out-of-date messages are left
                                                            // out, matched by machine, the PowerUsage type and
                                                            // the id.
                                                            if (m_InventoryQueryEngine.IsMessageAcknowledged(m_strSystemID, MessageType.PowerUsage, uid))
                                                                continue;

                                                            if (m_InventoryQueryEngine.IsMessageOutofDate(message.datetime))
                                                                continue;

                                                            ArrayList alParam = new ArrayList();
                                                            // Builds the format arguments. An entry starting
                                                            // with ID: is replaced by the lookup of the text
                                                            // after those three characters, other non-empty
                                                            // entries are used as they are, and null or empty
                                                            // entries are dropped, which shifts later arguments
                                                            // down one place. For example, the parameters ID:X,
                                                            // empty, Y give the arguments lookup(X), Y.
                                                            if (null != message.messageInfoParameters)
                                                            {
                                                                for (int i = 0; i < message.messageInfoParameters.Count; i++)
                                                                {
                                                                    string strParam = (string)message.messageInfoParameters[i];
                                                                    if (!string.IsNullOrEmpty(strParam))
                                                                    {
                                                                        if (strParam.StartsWith("ID:"))
                                                                        {
                                                                            alParam.Add(MessageUtility.GetMessageParamByID(strParam.Substring(3)));
                                                                        }
                                                                        else
                                                                        {
                                                                            alParam.Add(strParam);
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            // The text is the format looked up by messageInfoID,
                                                            // filled with those arguments.
                                                            string strMessage = string.Format(MessageUtility.GetMessageInfoFormatByID(message.messageInfoID), alParam.ToArray());

                                                            // Messages are appended in list order, and the first
                                                            // one added is flagged as the top item.
                                                            MessageItems.Add(new MessageItem(uid, message.datetime, strMessage, message.eventSeverity, 0 == MessageItems.Count));
                                                        }
                                                        catch (Exception exc)
                                                        {
                                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetail", "Power message exception: {0}", exc.Message);
                                                            continue;
                                                        }
                                                    }
                                                }

                                                // The warning panel is shown only when a message
                                                // remains after filtering.
                                                ShowPowerWarningMsgList(0 != MessageItems.Count);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the inventory value does not deserialize:
                                        // shown as not configured, and the header follows suit.
                                        m_SystemDetailsDataSource.PowerStatisticsDSProperty.PowerMonitorNotConfigTextProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_NotConfigured;
                                        PowerMonitorNotConfiguredPanel.Visibility = Visibility.Visible;
                                        PowerMonitorConfiguredPanel.Visibility = Visibility.Collapsed;
                                        bNotConfigured = true;
                                    }
                                }
                                break;
                        }

                        // The header colour and text are settled last, from the rule level and the
                        // not-configured flag.
                        CheckPowerComplianceRule(complianceRatingLevel, bNotConfigured);
                    }
                }
            }
            catch (Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail", "DataBinding to Power-on Monitor exception: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Recomputes the USB header from the current rule level after an alert is dismissed. It
        /// passes false for bNotConfigured, so the header always follows the rule level here.
        /// </summary>
        private void CheckUSBComplianceRule(string strSystemID)
        {
            CheckUSBComplianceRule(m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.UsbBlocking),
                false);
        }

        /// <summary>
        /// Sets the USB header from a rule level. A true not-configured flag wins over any level.
        /// NotSupported and ComplianceRuleNone both display as NotSupported, and Green, Yellow and
        /// Red keep their level with matching text. Any other level leaves the header unchanged.
        /// </summary>
        private void CheckUSBComplianceRule(ComplianceRuleLevel complianceRatingLevel, bool bNotConfigured)
        {
            if (bNotConfigured)
            {
                m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NoViolations;
                m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_NotConfiguredDes;
                return;
            }

            switch (complianceRatingLevel)
            {
                case DataObject.ComplianceRuleLevel.NotSupported:
                case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MN_NotSupported;
                    break;
                case DataObject.ComplianceRuleLevel.Green:
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_GreenRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Yellow:
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_YellowRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Red:
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.USBBlockingDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_USB_RedRatingDes;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the security monitor header from its rule level and returns that level. Unlike the
        /// USB and power versions, NotSupported and ComplianceRuleNone are stored as they come and
        /// the header text is cleared. Levels outside these five leave the header unchanged.
        /// </summary>
        private ComplianceRuleLevel CheckSecurityAppComplianceRule(string strSystemID)
        {
            ComplianceRuleLevel complianceRatingLevel = m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.SecurityApp);
            switch (complianceRatingLevel)
            {
                case DataObject.ComplianceRuleLevel.NotSupported:
                case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderKeyInfoProperty = string.Empty;
                    break;
                case DataObject.ComplianceRuleLevel.Green:
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_GreenRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Yellow:
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_YellowRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Red:
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_RedRatingDes;
                    break;
                default:
                    break;
            }

            return complianceRatingLevel;
        }

        /// <summary>
        /// Power counterpart of the USB recompute: reads the PowerUsage rule level and passes false
        /// for bNotConfigured.
        /// </summary>
        private void CheckPowerComplianceRule(string strSystemID)
        {
            CheckPowerComplianceRule(m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.PowerUsage),
                                     false);
       }

        /// <summary>
        /// Same mapping as the USB header, with power texts. A true not-configured flag gives
        /// NoViolations with the not-configured text; otherwise the level decides.
        /// </summary>
        private void CheckPowerComplianceRule(ComplianceRuleLevel complianceRatingLevel, bool bNotConfigured)
        {
            if (bNotConfigured)
            {
                m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NoViolations;
                m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_NotConfiguredDes;
                return;
            }

            switch (complianceRatingLevel)
            {
                case DataObject.ComplianceRuleLevel.NotSupported:
                case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MN_NotSupported;
                    break;
                case DataObject.ComplianceRuleLevel.Green:
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_GreenRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Yellow:
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_YellowRatingDes;
                    break;
                case DataObject.ComplianceRuleLevel.Red:
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderColorRating = complianceRatingLevel;
                    m_SystemDetailsDataSource.PowerStatisticsDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_Power_RedRatingDes;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills the software health monitor section. It decides whether AMT monitoring applies,
        /// reads the monitor configuration and collects the SecurityCenter data for automatic
        /// updates, firewall, antivirus and antispyware. It then writes a summary from the
        /// machine's connection state, rates each of the four items and rebuilds the message list.
        /// Everything runs under the monitor lock shared with
        /// SecurityHealthMonitorMsgItemCloseButton_Click.
        /// </summary>
        private void DataBindingToSecurityAppMonitor(string strSystemID)
        {
            try
            {
                lock (m_objSoftwareHealthMonitorLocker)
                {
                    // The stopped view hides the grid and the message panel and puts the
                    // explanation into the summary.
                    if (IsITDServiceReallyStopped(m_eITDClientState))
                    {
                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_RedRatingDes;
                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty = GetITDServiceReallyStoppedInfo(m_baseInfo);
                        AmtSecurityCenterGrid.Visibility = Visibility.Collapsed;
                        SecurityAppMonitorMessagePanel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Each flag says whether the rule engine asks for that item to be checked.
                        // An unchecked item is shown as not monitored and its inventory data is
                        // skipped.
                        bool bCheckAutoUpdates = false;
                        bool bCheckFirewall = false;
                        bool bCheckAntiVirus = false;
                        bool bCheckAntiSpyware = false;

                        ComplianceRuleEngine ruleEngine = ComplianceRuleEngine.GetEngine();
                        ruleEngine.GetSecurityRule(ref bCheckAutoUpdates, ref bCheckFirewall, ref bCheckAntiVirus, ref bCheckAntiSpyware);

                        // AMT monitoring applies when the SKU reports the SecurityMonitor usage as
                        // SUPPORTED.
                        bool bAmtNeedbePresent = 
                            Constant.PlatformSKU.IsUsageAvailable(m_nSku, Constant.ITDUsage.SecurityMonitor) ==
                            Constant.PSkuErrorCode.SUPPORTED;

                        // It is dropped again when the client is online with a connected service
                        // but reports an AMT error other than E_NO_ERROR. When the client is
                        // offline or its service is disconnected, the SKU answer stands.
                        if (bAmtNeedbePresent && this.m_baseInfo.isOnline
                            && this.m_baseInfo.isServiceConnected && 
                            this.m_baseInfo.IsClientAmtWorkingProperly != AmtErrorCode.E_NO_ERROR)
                            bAmtNeedbePresent = false;
                        
                        // Stays true unless the monitor configuration is found with a nonzero
                        // validId on a working connection. Together with bAmtNeedbePresent it
                        // decides whether the message list is built.
                        bool bAppMonitorIsPaused = true;
                        DataObject.SecurityAppMonitorComplianceObject saMonitorCO = null;                            
                        // The monitor object is read only when AMT monitoring applies. A failed
                        // query, a null object, another type or another version leaves saMonitorCO
                        // null.
                        if (bAmtNeedbePresent)
                        {
                            string strSoftwareHealthResult = string.Empty;
                            if (m_InventoryQueryEngine.QueryDataField(strSystemID, Constant.InventoryTypeConstant.VPRO, Constant.DataFieldConstant.SecurityAppMonitor, ref strSoftwareHealthResult)
                                == InventoryQueryResult.Success)
                            {
                                DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize(strSoftwareHealthResult);
                                if (null != CBO)
                                {
                                    string strVersion = CBO.GetVersion();

                                    if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_5 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_0)
                                    {
                                        saMonitorCO = CBO as DataObject.SecurityAppMonitorComplianceObject;                                            
                                    }
                                }
                            }
                        }

                        // Each bX flag records that AMT monitoring covers item X because it is
                        // selected in the configuration. Each bAmtX flag records whether that
                        // monitored application reported itself available. The names come from
                        // GetApplicationInfoFromUUID and may stay empty.
                        bool bFirewall = false;
                        bool bAntiVirus = false;
                        bool bAntiSpyware = false;
                        bool bAmtFirewall = false;
                        bool bAmtAntiVirus = false;
                        bool bAmtAntiSpyware = false;
                        string AmtFirewallName = string.Empty;
                        string AmtAntiVirusName = string.Empty;
                        string AmtAntiSpywareName = string.Empty;

                        // The per-item AMT flags are set only when the monitor configuration
                        // exists, is enabled and has validId 0, and the item is both checked by
                        // the rule engine and selected.
                        if (bAmtNeedbePresent && null != saMonitorCO && null != saMonitorCO.appMonitorConfig
                            && saMonitorCO.appMonitorConfig.bIsEnabled
                            && saMonitorCO.appMonitorConfig.validId == 0)
                        {
                            if (bCheckFirewall)
                            {
                                DataObject.MonitoredProcessInfo mpInfo = saMonitorCO.appMonitorConfig.Firewall;
                                if (mpInfo.bIsSelected)
                                {
                                    bFirewall = true;
                                    DataObject.ApplicationType appType = ApplicationType.NONE;
                                    // The application type output is not used. Only the name is
                                    // kept, for the texts and for matching against the listed
                                    // products.
                                    saMonitorCO.GetApplicationInfoFromUUID(mpInfo.strGUID, out AmtFirewallName, out appType);
                                    bAmtFirewall = mpInfo.bIsAvailable;
                                }
                            }

                            if (bCheckAntiVirus)
                            {
                                DataObject.MonitoredProcessInfo mpInfo = saMonitorCO.appMonitorConfig.AntiVirus;
                                if (mpInfo.bIsSelected)
                                {
                                    bAntiVirus = true;
                                    DataObject.ApplicationType appType = ApplicationType.NONE;
                                    saMonitorCO.GetApplicationInfoFromUUID(mpInfo.strGUID, out AmtAntiVirusName, out appType);
                                    bAmtAntiVirus = mpInfo.bIsAvailable;
                                }
                            }

                            if (bCheckAntiSpyware)
                            {
                                DataObject.MonitoredProcessInfo mpInfo = saMonitorCO.appMonitorConfig.AntiSpyware;
                                if (mpInfo.bIsSelected)
                                {
                                    bAntiSpyware = true;
                                    DataObject.ApplicationType appType = ApplicationType.NONE;
                                    saMonitorCO.GetApplicationInfoFromUUID(mpInfo.strGUID, out AmtAntiSpywareName, out appType);
                                    bAmtAntiSpyware = mpInfo.bIsAvailable;
                                } 
                            }
                        }

                        // -255 means no reading. It stays when the key is absent or the value does
                        // not parse, and it falls to the default case below, giving the
                        // not-available rating.
                        int automaticUpdating = -255;
                        ArrayList thirdPartyFirewallList = new ArrayList();
                        ArrayList thirdPartyAntiVirusList = new ArrayList();
                        ArrayList thirdPartyAntiSpywareList = new ArrayList();
                        // Defaults to true, so with no antispyware data and an empty product list
                        // the item reads not installed rather than not supported.
                        bool bAntiSpywareActive = true;

                        // Holds every firewall seen: the Windows firewall entry first, then the
                        // third-party ones. thirdPartyFirewallList holds only the third-party
                        // entries. The AMT path matches against the third-party list; the non-AMT
                        // path rates from this one.
                        ArrayList wmiFirewallStatus = new ArrayList();
                        Hashtable results = new Hashtable();
                        // When this query fails, every list stays empty and automaticUpdating
                        // keeps -255. The items are still rated, mostly as not installed or not
                        // available.
                        if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.SecurityCenter, ref results)
                            == InventoryQueryResult.Success)
                        {
                            // Each key of the SecurityCenter result is examined once; keys not
                            // compared below are ignored.
                            foreach (string key in results.Keys)
                            {
                                // When automatic updates are checked, the value is parsed and the
                                // loop moves on. When they are not, the key falls through to the
                                // other comparisons, none of which match it.
                                if (key == Constant.DataFieldConstant.AutomaticUpdating)
                                {
                                    if (bCheckAutoUpdates)
                                    {
                                        try
                                        {
                                            if (null != results[key])
                                            {
                                                automaticUpdating = Int32.Parse(results[key].ToString());
                                            }
                                        }
                                        catch (Exception)
                                        { }

                                        continue;
                                    }
                                }

                                // Firewall, antivirus and antispyware data each arrive as a
                                // serialized compliance object; the same version rule as elsewhere
                                // applies.
                                if (key == Constant.DataFieldConstant.Firewall)
                                {
                                    if (bCheckFirewall == false)
                                        continue;

                                    DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize((string)(results[key]));
                                    if (null != CBO)
                                    {
                                        string strVersion = CBO.GetVersion();

                                        if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                        {
                                            DataObject.FirewallComplianceObject firewallCO = CBO as DataObject.FirewallComplianceObject;
                                            if (null != firewallCO)
                                            {
                                                try
                                                {
                                                    // One Windows firewall entry is added first for each
                                                    // readable firewall object, enabled only when its
                                                    // status is ON. wmiFirewallStatus therefore holds at
                                                    // least one entry once such an object has been read.
                                                    DataObject.ThirdPartyFirewallInfo windowsFirewall = new DataObject.ThirdPartyFirewallInfo();
                                                    windowsFirewall.displayName = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_WinFirewall;
                                                    windowsFirewall.enabled = (firewallCO.WindowsFirewallStatus == DataObject.WindowsFirewallStatus.ON);
                                                    wmiFirewallStatus.Add(windowsFirewall);
                                                }
                                                catch (Exception ee)
                                                {
                                                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "Adding Windows Filewall in WmiFirewallStatus array exception: {0}", ee.ToString());
                                                }

                                                // A failure on one third-party entry is logged and
                                                // the loop continues with the next.
                                                if (null != firewallCO.FirewallList)
                                                {
                                                    for (int i = 0; i < firewallCO.FirewallList.Count; i++)
                                                    {
                                                        try
                                                        {
                                                            DataObject.ThirdPartyFirewallInfo fi = firewallCO.FirewallList[i] as DataObject.ThirdPartyFirewallInfo;
                                                            if (null != fi)
                                                            {
                                                                // Only the name and the enabled state are copied
                                                                // into a new entry, which goes into both lists.
                                                                DataObject.ThirdPartyFirewallInfo ite = new DataObject.ThirdPartyFirewallInfo();
                                                                ite.displayName = fi.displayName;
                                                                ite.enabled = fi.enabled;
                                                                thirdPartyFirewallList.Add(ite);
                                                                wmiFirewallStatus.Add(ite);
                                                            }
                                                        }
                                                        catch (Exception ee)
                                                        {
                                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "Adding 3rd party Filewall in WmiFirewallStatus array exception: {0}", ee.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (key == Constant.DataFieldConstant.AntiVirus)
                                {
                                    if (bCheckAntiVirus == false)
                                        continue;

                                    DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize((string)(results[key]));
                                    if (null != CBO)
                                    {
                                        string strVersion = CBO.GetVersion();

                                        if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                        {
                                            DataObject.AntiVirusComplianceObject antiVirusCO = CBO as DataObject.AntiVirusComplianceObject;
                                            if (null != antiVirusCO)
                                            {
                                                // Antivirus entries are kept as read; the non-AMT
                                                // rating below works directly from their scanning
                                                // and up-to-date flags.
                                                if (null != antiVirusCO.AntiViruseList)
                                                {
                                                    foreach (DataObject.AntiVirusInfo avi in antiVirusCO.AntiViruseList)
                                                    {
                                                        try
                                                        {
                                                            thirdPartyAntiVirusList.Add(avi);
                                                        }
                                                        catch (Exception ee)
                                                        {
                                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "Adding anti-virus in WmiAntiVirusStatus array exception: {0}", ee.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (key == Constant.DataFieldConstant.AntiSpyware)
                                {
                                    if (bCheckAntiSpyware == false)
                                        continue;

                                    DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize((string)(results[key]));
                                    if (null != CBO)
                                    {
                                        string strVersion = CBO.GetVersion();

                                        if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                        {
                                            DataObject.AntiSpywareComplianceObject antiSpywareCO = CBO as DataObject.AntiSpywareComplianceObject;
                                            if (null != antiSpywareCO)
                                            {
                                                // OFF and NA mark antispyware as inactive; any other
                                                // status counts as active. This matters only when no
                                                // antispyware product is listed.
                                                bAntiSpywareActive = (antiSpywareCO.Status == DataObject.AntiSpywareStatus.OFF || antiSpywareCO.Status == DataObject.AntiSpywareStatus.NA) ? false : true;
                                                
                                                if (null != antiSpywareCO.AntiSpywareList)
                                                {
                                                    foreach (DataObject.AntiSpywareInfo asi in antiSpywareCO.AntiSpywareList)
                                                    {
                                                        try
                                                        {
                                                            thirdPartyAntiSpywareList.Add(asi);
                                                        }
                                                        catch (Exception ee)
                                                        {
                                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "Adding anti-spyware in WmiAntiSpywareStatus array exception: {0}", ee.ToString());
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The header is set from the rule level before the individual items are
                        // rated; the returned level is not needed here.
                        CheckSecurityAppComplianceRule(strSystemID);
                        AmtSecurityCenterGrid.Visibility = Visibility.Visible;

                        // The summary depends on connectivity. Offline gives the not-accessible
                        // text. Online with a connected service chooses by the AMT error code.
                        // Online without the service chooses by AMT capability, power state and
                        // platform.
                        if (m_baseInfo.isOnline)
                        {
                            if (m_baseInfo.isServiceConnected)
                            {
                                AmtErrorCode eAmtErrorCode = m_baseInfo.IsClientAmtWorkingProperly;
                                switch (eAmtErrorCode)
                                {
                                    case AmtErrorCode.E_NO_ERROR:
                                        if (null != saMonitorCO)
                                        {
                                            // A nonzero validId gives the corrupted-configuration
                                            // summary and clears bAppMonitorIsPaused, which
                                            // suppresses the message list below. Otherwise the
                                            // text reports not configured, disabled or enabled,
                                            // tested in that order.
                                            if (saMonitorCO.appMonitorConfig.validId != 0)
                                            {
                                                bAppMonitorIsPaused = false;

                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                                    string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_XMLCorrupted,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                                            }
                                            else if (!saMonitorCO.appMonitorConfig.bIsConfigured)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                                    string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_SHMNotConfigured,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);
                                            }
                                            else if (!saMonitorCO.appMonitorConfig.bIsEnabled)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                                    string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_SHMDisabled,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService);
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                                    string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_SHMEnabled,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor,
                                                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService);
                                            }
                                        }
                                        else
                                        {
                                            // Without a monitor object the summary keeps its
                                            // previous text, and only a warning is logged.
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetailsPage", "{0}", 
                                                "Client is Online, ITD Service is accessible, AMT & LME is enabled, BUT, SHM configure obj is null");
                                        }
                                        break;

                                    // Each AMT error code maps to its own summary.
                                    // E_AMT_NOT_ENABLED and any unlisted code share the
                                    // not-accessible text, which uses the official AMT name for
                                    // the machine's AMT SKU.
                                    case AmtErrorCode.E_AMT_NOT_ENABLED:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_AmtNotAccessible,
                                            AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, true));
                                        break;

                                    case AmtErrorCode.E_AMT_NOT_CONFIGURED:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_AmtNotConfigured,
                                            AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, true));
                                        break;

                                    case AmtErrorCode.E_AMT_MISSING:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_AmtNotPresent,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv,
                                            iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_IntelAMT);
                                        break;

                                    case AmtErrorCode.E_NO_LMS_EQUALTO9:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_NotITDSupportedAMT_ver1_0_ver2_0,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);
                                        break;

                                    case AmtErrorCode.E_B43_INTERNAL_WIRELESS_WITHOUT_AMT_FW:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_B43WithoutAmtFw,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);
                                        break;

                                    case AmtErrorCode.E_AMT_WIRELESS_NO_WORKING:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_AMTWirelessNotWork,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);
                                        break;

                                    default:
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_AmtNotAccessible,
                                            AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, true));
                                        break;
                                }
                            }
                            else
                            {
                                // Service not connected: an enabled AMT in power state S0 gets the
                                // same stopped explanation used elsewhere; any other power state
                                // gets the Sx text.
                                if (m_baseInfo.amtCapacity == AMTCapability.AMT_ENABLED)
                                {
                                    if (m_baseInfo.amtPowerState == AMTPowerstate.S0)
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            GetITDServiceReallyStoppedInfo(m_baseInfo);
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            iSBNetworkHealthUtility.Properties.Resources.String_SD_Info_Online_SrvOff_AmtOn_Sx;
                                    }
                                }
                                else if (m_baseInfo.platform == EndpointPlatform.NON_VPRO)
                                {
                                    // A non-vPro machine gets the legacy summary whatever its AMT
                                    // capability reads.
                                    if (m_baseInfo.amtCapacity == AMTCapability.AMT_UNKNOWN)
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_LegacyMachine,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv,
                                            iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                            iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_IntelAMT);
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                            string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_LegacyMachine,
                                            iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv,
                                            iSBNetworkHealthUtility.Properties.Resources.String_ProductName,
                                            iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_IntelAMT);
                                    }
                                }
                                else
                                {
                                    // Any other platform leaves the summary unchanged and logs a
                                    // warning.
                                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn,
                                        "UI-SystemDetailsPage", "{0}",
                                        "Client is Online, ITD Service is NOT accessible, Cannot connect to AMT, BUT, platform is NOT non-vPro");
                                }
                            }                                
                        }
                        else
                        {
                            // Offline machines get one fixed summary, whatever their AMT state.
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.SummaryInfoProperty =
                                iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_SummaryInfo_NotAccessible;
                        }

                        if (bCheckAutoUpdates)
                        {
                            // Values 2, 3 and 4 rate green and 1 rates red. -1 is the
                            // not-configured case with NoViolations. Anything else, including the
                            // -255 no-reading value, is not available.
                            switch (automaticUpdating)
                            {
                                case 1: // AUTOMATICUPDATESTATUS.DISABLED
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_WinAutoUpdates);
                                    break;

                                case 2: // AUTOMATICUPDATESTATUS.NO_CONRIG
                                case 3: // AUTOMATICUPDATESTATUS.MANUAL
                                case 4: // AUTOMATICUPDATESTATUS.NOTIFY
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                    break;

                                case -1:
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthProperty = DataObject.ComplianceRuleLevel.NoViolations;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotConfigured, iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_WinAutoUpdates);
                                    break;

                                default:
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthProperty = DataObject.ComplianceRuleLevel.NotAvailable;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotAvailable;
                                    break;
                            }
                        }
                        else
                        {
                            // Unchecked automatic updates get NotAvailable with the not-monitored
                            // text.
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthProperty = DataObject.ComplianceRuleLevel.NotAvailable;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AutoUpdateHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotMonitored;
                        }

                        // Firewall
                        if (bCheckFirewall)
                        {
                            // AMT present
                            if (bFirewall)
                            {
                                // When AMT monitors the firewall, the description cell uses the
                                // style with an icon, and the tooltip names the AMT that monitors
                                // or detected it.
                                FirewallDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Icon_Text"));

                                // AMT is available (present and in service)
                                if (bAmtFirewall)
                                {
                                    // With the AMT application available, the rating comes from
                                    // the listed firewall that best matches the AMT application
                                    // name. With no third-party firewall listed, it is green with
                                    // the AMT name or a default running text.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_MonitoredByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));

                                    // Found third party firewall
                                    if (thirdPartyFirewallList.Count > 0)
                                    {
                                        // GetMostMatchedApplicationName returns an index into
                                        // thirdPartyFirewallList; only an index inside the list is
                                        // used.
                                        int appN = SecurityCenterComplianceRule.GetMostMatchedApplicationName(AmtFirewallName, thirdPartyFirewallList, ApplicationType.FIREWALL);
                                        if (appN >= 0 && appN < thirdPartyFirewallList.Count)
                                        {
                                            DataObject.ThirdPartyFirewallInfo fi = thirdPartyFirewallList[appN] as DataObject.ThirdPartyFirewallInfo;

                                            if (fi.enabled)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = string.IsNullOrEmpty(fi.displayName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, fi.displayName);
                                            }
                                        }
                                        else
                                        {
                                            // for security, it should never happen.
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "{0}",
                                                "GetMostMatchedApplicationName for Firewall returns null");
                                            
                                            // An out-of-range index falls back to the first listed
                                            // firewall and uses the default disabled text, without
                                            // a name.
                                            DataObject.ThirdPartyFirewallInfo fi = thirdPartyFirewallList[0] as DataObject.ThirdPartyFirewallInfo;

                                            if (fi.enabled)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // no third party firewall
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = string.IsNullOrEmpty(AmtFirewallName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running, AmtFirewallName);
                                    }
                                }
                                else // AMT is not available (present but not in service)
                                {
                                    // An AMT-monitored firewall that is not available always rates
                                    // red, naming the AMT application when a name was found.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_DetectedByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));

                                    if (string.IsNullOrEmpty(AmtFirewallName))
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning_Default;
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning, AmtFirewallName);
                                    }
                                }
                            }
                            else // AMT not present
                            {
                                // Without AMT monitoring, the cell uses the text-only style, the
                                // tooltip is cleared, and the rating comes from wmiFirewallStatus.
                                FirewallDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Text"));
                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionTooltipProperty = null;
                                
                                int numberofEnabledFirewalls = 0;
                                ArrayList alOffFirewalls = new ArrayList();
                                // The loop stops at the first enabled firewall, so the count never
                                // exceeds 1, and alOffFirewalls holds only the disabled names seen
                                // before it. With no enabled firewall it holds every name, in
                                // order.
                                foreach (DataObject.ThirdPartyFirewallInfo thirdPartyfirewall in wmiFirewallStatus)
                                {
                                    if (thirdPartyfirewall.enabled)
                                    {
                                        numberofEnabledFirewalls++;
                                        break;
                                    }
                                    else
                                    {
                                        alOffFirewalls.Add(thirdPartyfirewall.displayName);
                                    }
                                }

                                // No entries means no firewall data: red, not installed. An
                                // enabled entry gives green. Otherwise all entries are disabled,
                                // and the text depends on how many there are.
                                if (0 == wmiFirewallStatus.Count)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall_NotInstalled;
                                }
                                else if (numberofEnabledFirewalls > 0)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                }
                                else
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.Red;

                                    // With exactly one entry, its name is used if present. With
                                    // exactly two, both names are used only if both are non-empty.
                                    // For example, a disabled Windows firewall plus one disabled
                                    // third-party firewall named A and B gives the two-disabled
                                    // text with A and B; three or more entries give the
                                    // all-disabled text.
                                    if (wmiFirewallStatus.Count == 1)
                                    {
                                        try
                                        {
                                            string displayName = alOffFirewalls[0] as string;
                                            if (string.IsNullOrEmpty(displayName))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, displayName);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 1 firewall software disabled exception: {0}",  ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                        }
                                    }
                                    else if (wmiFirewallStatus.Count == 2)
                                    {
                                        // For two entries, a missing name falls back to the
                                        // all-disabled text rather than naming only one of them.
                                        try
                                        {
                                            string displayName1 = alOffFirewalls[0] as string;
                                            string displayName2 = alOffFirewalls[1] as string;
                                            if (string.IsNullOrEmpty(displayName1) || string.IsNullOrEmpty(displayName2))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall_AllDisabled;
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_TwoDisabled, displayName1, displayName2);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 2 firewall softwares disabled exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall_AllDisabled;
                                        }
                                    }
                                    else
                                    {
                                        // Three or more disabled firewalls are summarised without
                                        // names.
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Firewall_AllDisabled;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unchecked firewall: NotAvailable, the not-monitored text, and no
                            // tooltip.
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthProperty = DataObject.ComplianceRuleLevel.NotAvailable;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotMonitored;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.FirewallHealthDescriptionTooltipProperty = null;
                        }

                        // AntiVirus
                        if (bCheckAntiVirus)
                        {
                            // AMT present
                            if (bAntiVirus)
                            {
                                // Same structure as the firewall item, but an enabled antivirus is
                                // also checked for being up to date: scanning on and up to date is
                                // green, scanning on but out of date is yellow, scanning off is
                                // red.
                                AntiVirusDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Icon_Text"));

                                // AMT is available
                                if (bAmtAntiVirus)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_MonitoredByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));
                                    
                                    // Found third party anti-virus
                                    if (thirdPartyAntiVirusList.Count > 0)
                                    {
                                        // The AMT antivirus name is matched against the listed
                                        // products; an index outside the list falls back to the
                                        // first entry.
                                        int appN = SecurityCenterComplianceRule.GetMostMatchedApplicationName(AmtAntiVirusName, thirdPartyAntiVirusList, ApplicationType.ANTIVIRUS);
                                        if (appN >= 0 && appN < thirdPartyAntiVirusList.Count)
                                        {
                                            DataObject.AntiVirusInfo avi = thirdPartyAntiVirusList[appN] as DataObject.AntiVirusInfo;
                                            if (avi.onAccessScanningEnabled)
                                            {
                                                if (avi.productUptoDate)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.IsNullOrEmpty(avi.displayName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate, avi.displayName);
                                                }
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.IsNullOrEmpty(avi.displayName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, avi.displayName);
                                            }
                                        }
                                        else
                                        {
                                            // for security, it should never happen.
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "{0}",
                                                "GetMostMatchedApplicationName for Anti-virus returns null");

                                            // The fallback rates the first listed product and uses
                                            // default texts without a name.
                                            DataObject.AntiVirusInfo avi = thirdPartyAntiVirusList[0] as DataObject.AntiVirusInfo;
                                            if (avi.onAccessScanningEnabled)
                                            {
                                                if (avi.productUptoDate)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                                }
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // no third party anti-virus
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                        // With no antivirus listed, a monitored and available AMT
                                        // application alone rates green.
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.IsNullOrEmpty(AmtAntiVirusName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running, AmtAntiVirusName);
                                    }
                                }
                                else // AMT not available
                                {
                                    // An AMT-monitored antivirus that is not available always
                                    // rates red.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_DetectedByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));

                                    if (string.IsNullOrEmpty(AmtAntiVirusName))
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning_Default;
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning, AmtAntiVirusName);
                                    }
                                }
                            }
                            else // AMT not present
                            {
                                // The non-AMT antivirus rating works over thirdPartyAntiVirusList
                                // only; unlike the firewall, no Windows entry is added here.
                                AntiVirusDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Text"));
                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionTooltipProperty = null;
                                
                                int numberofEnabledAntiVirusSoftwares = 0;
                                int numberofOutofDateAntiVirusSoftwares = 0;
                                ArrayList alOutOfDateAntiVirusSoftwares = new ArrayList();
                                ArrayList alDisabledAntiVirusSoftwares = new ArrayList();
                                // The loop stops at the first entry that is scanning and up to
                                // date. Before that, out-of-date entries are counted and named,
                                // and disabled ones are named. For the entries out-of-date A,
                                // disabled B, current C, it ends with one current and one out of
                                // date, and the item rates green.
                                foreach (DataObject.AntiVirusInfo antiVirus in thirdPartyAntiVirusList)
                                {
                                    if (antiVirus.onAccessScanningEnabled)
                                    {
                                        if (antiVirus.productUptoDate)
                                        {
                                            numberofEnabledAntiVirusSoftwares++;
                                            break;
                                        }
                                        else
                                        {
                                            numberofOutofDateAntiVirusSoftwares++;
                                            alOutOfDateAntiVirusSoftwares.Add(antiVirus.displayName);
                                            continue;
                                        }
                                    }
                                    else 
                                    {
                                        alDisabledAntiVirusSoftwares.Add(antiVirus.displayName);
                                        continue;
                                    }
                                }

                                // Priority: none listed is red, any current product is green, any
                                // out-of-date one is yellow; otherwise all are disabled and the
                                // item is red.
                                if ((thirdPartyAntiVirusList.Count == 0))
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_NotInstalled;
                                }
                                else if (numberofEnabledAntiVirusSoftwares > 0)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                }
                                else if (numberofOutofDateAntiVirusSoftwares > 0)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                    // One out-of-date product is named. Two are named only when
                                    // both names exist; otherwise, as for three or more, the text
                                    // says all or several are out of date, depending on whether
                                    // every listed product is out of date. For example, two
                                    // out-of-date products plus one disabled product with a
                                    // missing name give MultipleOutofDate.
                                    if (numberofOutofDateAntiVirusSoftwares == 1)
                                    {
                                        try
                                        {
                                            string displayName = alOutOfDateAntiVirusSoftwares[0] as string;
                                            if (string.IsNullOrEmpty(displayName))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate, displayName);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 1 anti-virus software out of date exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                        }
                                    }
                                    else if (numberofOutofDateAntiVirusSoftwares == 2)
                                    {
                                        try
                                        {
                                            string displayName1 = alOutOfDateAntiVirusSoftwares[0] as string;
                                            string displayName2 = alOutOfDateAntiVirusSoftwares[1] as string;
                                            if (string.IsNullOrEmpty(displayName1) || string.IsNullOrEmpty(displayName2))
                                            {
                                                // The all-out-of-date text is used only when the
                                                // out-of-date count equals the whole list size.
                                                if (numberofOutofDateAntiVirusSoftwares == thirdPartyAntiVirusList.Count)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllOutofDate;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_MultipleOutofDate;
                                                }
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_TwoOutofDate, displayName1, displayName2);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 2 anti-virus software out of date exception: {0}", ee.ToString());
                                            if (numberofOutofDateAntiVirusSoftwares == thirdPartyAntiVirusList.Count)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllOutofDate;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_MultipleOutofDate;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For three or more out-of-date products, only the all or
                                        // multiple text is used; no names are shown.
                                        if (numberofOutofDateAntiVirusSoftwares == thirdPartyAntiVirusList.Count)
                                        {
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllOutofDate;
                                        }
                                        else
                                        {
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_MultipleOutofDate;
                                        }
                                    }
                                }
                                else
                                {
                                    // Reached only when the loop found neither a current nor an
                                    // out-of-date product, so every entry is disabled and
                                    // alDisabledAntiVirusSoftwares matches the whole list.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    // The disabled texts are chosen by total list size, which here
                                    // equals the number of disabled products.
                                    if (thirdPartyAntiVirusList.Count == 1)
                                    {
                                        try
                                        {
                                            string displayName = alDisabledAntiVirusSoftwares[0] as string;
                                            if (string.IsNullOrEmpty(displayName))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, displayName);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 1 anti-virus software disabled exception: {0}", ee.ToString());
                                            // A failure in the one-product case falls back to the
                                            // all-disabled text.
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllDisabled;
                                        }
                                    }
                                    else if (thirdPartyAntiVirusList.Count == 2)
                                    {
                                        try
                                        {
                                            string displayName1 = alDisabledAntiVirusSoftwares[0] as string;
                                            string displayName2 = alDisabledAntiVirusSoftwares[1] as string;
                                            if (string.IsNullOrEmpty(displayName1) || string.IsNullOrEmpty(displayName2))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllDisabled;
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_TwoDisabled, displayName1, displayName2);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 2 anti-virus softwares disabled exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllDisabled;
                                        }
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiVirus_AllDisabled;
                                    }
                               }
                            }
                        }
                        else
                        {
                            // Unchecked antivirus: NotAvailable, the not-monitored text, and no
                            // tooltip.
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthProperty = DataObject.ComplianceRuleLevel.NotAvailable;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotMonitored;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiVirusHealthDescriptionTooltipProperty = null;
                        }

                        // AntiSpyware
                        if (bCheckAntiSpyware)
                        {
                            // AMT present
                            if (bAntiSpyware)
                            {
                                // Mirrors the antivirus rating, with productEnabled taking the
                                // place of onAccessScanningEnabled.
                                AntiSpywareDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Icon_Text"));

                                // AMT is available
                                if (bAmtAntiSpyware)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_MonitoredByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));
                                    
                                    // Found third party anti-spyware
                                    if (thirdPartyAntiSpywareList.Count > 0)
                                    {
                                        int appN = SecurityCenterComplianceRule.GetMostMatchedApplicationName(AmtAntiSpywareName, thirdPartyAntiSpywareList, ApplicationType.ANTISPYWARE);
                                        if (appN >= 0 && appN < thirdPartyAntiSpywareList.Count)
                                        {
                                            DataObject.AntiSpywareInfo asi = thirdPartyAntiSpywareList[appN] as DataObject.AntiSpywareInfo;
                                            // An enabled and up-to-date product is green, an
                                            // enabled but out-of-date product yellow, and a
                                            // disabled one red.
                                            if (asi.productEnabled)
                                            {
                                                if (asi.productUptoDate)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.IsNullOrEmpty(asi.displayName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate, asi.displayName);
                                                }
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.IsNullOrEmpty(asi.displayName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, asi.displayName);
                                            }
                                        }
                                        else
                                        {
                                            // for security, it should never happen.
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "{0}",
                                                "GetMostMatchedApplicationName for Anti-spyware returns null");

                                            // The out-of-range fallback rates the first listed
                                            // product, without naming it.
                                            DataObject.AntiSpywareInfo asi = thirdPartyAntiSpywareList[0] as DataObject.AntiSpywareInfo;
                                            if (asi.productEnabled)
                                            {
                                                if (asi.productUptoDate)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                                }
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // no third party anti-spyware
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                        // With no antispyware listed, a monitored and available
                                        // AMT application alone rates green.
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.IsNullOrEmpty(AmtAntiSpywareName) ? iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running_Default : string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Running, AmtAntiSpywareName);
                                    }
                                }
                                else  // AMT is not available
                                {
                                    // An AMT-monitored antispyware that is not available always
                                    // rates red.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionTooltipProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_DetectedByITD, AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, false));

                                    if (string.IsNullOrEmpty(AmtAntiSpywareName))
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning_Default;
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotRunning, AmtAntiSpywareName);
                                    }
                                }
                            }
                            else // AMT not present
                            {
                                // The non-AMT path uses the text-only style and rates from
                                // thirdPartyAntiSpywareList.
                                AntiSpywareDes.Style = (Style)(this.FindResource("ExpanderCellStyle_Text"));
                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionTooltipProperty = null;
                                
                                int numberofEnabledAntiSpywareSoftwares = 0;
                                int numberofOutofDateAntiSpywareSoftwares = 0;
                                ArrayList alOutOfDateAntiSpywareSoftwares = new ArrayList();
                                ArrayList alDisabledAntiSpywareSoftwares = new ArrayList();
                                // Same early stop as the antivirus loop: the first enabled and
                                // up-to-date product ends the scan.
                                foreach (DataObject.AntiSpywareInfo antiSpyware in thirdPartyAntiSpywareList)
                                {
                                    if (antiSpyware.productEnabled)
                                    {
                                        if (antiSpyware.productUptoDate)
                                        {
                                            numberofEnabledAntiSpywareSoftwares++;
                                            break;
                                        }
                                        else
                                        {
                                            numberofOutofDateAntiSpywareSoftwares++;
                                            alOutOfDateAntiSpywareSoftwares.Add(antiSpyware.displayName);
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        alDisabledAntiSpywareSoftwares.Add(antiSpyware.displayName);
                                        continue;
                                    }
                                }

                                // An empty product list reads not installed (red) when the status
                                // is active or was never reported, and NotSupported when the
                                // status was OFF or NA.
                                if ((thirdPartyAntiSpywareList.Count == 0) )
                                {
                                    if (bAntiSpywareActive)
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_NotInstalled;
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.NotSupported;
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_Common_NotSupport;
                                    }
                                }
                                else if (numberofEnabledAntiSpywareSoftwares > 0)
                                {
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Green;
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Enabled;
                                }
                                else if (numberofOutofDateAntiSpywareSoftwares > 0)
                                {
                                    // The out-of-date text rules match the antivirus ones: named
                                    // for one, named for two when both names exist, otherwise the
                                    // all or multiple text.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Yellow;
                                    if (numberofOutofDateAntiSpywareSoftwares == 1)
                                    {
                                        try
                                        {
                                            string displayName = alOutOfDateAntiSpywareSoftwares[0] as string;
                                            if (string.IsNullOrEmpty(displayName))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate, displayName);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 1 anti-spyware software out of date exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_OutofDate_Default;
                                        }
                                    }
                                    else if (numberofOutofDateAntiSpywareSoftwares == 2)
                                    {
                                        try
                                        {
                                            string displayName1 = alOutOfDateAntiSpywareSoftwares[0] as string;
                                            string displayName2 = alOutOfDateAntiSpywareSoftwares[1] as string;
                                            if (string.IsNullOrEmpty(displayName1) || string.IsNullOrEmpty(displayName2))
                                            {
                                                if (numberofOutofDateAntiSpywareSoftwares == thirdPartyAntiSpywareList.Count)
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllOutofDate;
                                                }
                                                else
                                                {
                                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_MultipleOutofDate;
                                                }
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_TwoOutofDate, displayName1, displayName2);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 2 anti-spyware software out of date exception: {0}", ee.ToString());
                                            if (numberofOutofDateAntiSpywareSoftwares == thirdPartyAntiSpywareList.Count)
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllOutofDate;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_MultipleOutofDate;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (numberofOutofDateAntiSpywareSoftwares == thirdPartyAntiSpywareList.Count)
                                        {
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllOutofDate;
                                        }
                                        else
                                        {
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_MultipleOutofDate;
                                        }
                                    }
                                }
                                else
                                {
                                    // All listed products are disabled here, so the text is chosen
                                    // by list size: one named, two named, or the all-disabled
                                    // text.
                                    m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.Red;
                                    if (thirdPartyAntiSpywareList.Count == 1)
                                    {
                                        try
                                        {
                                            string displayName = alDisabledAntiSpywareSoftwares[0] as string;
                                            if (string.IsNullOrEmpty(displayName))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                            }
                                            else
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled, displayName);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 1 anti-spyware software disabled exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_Disabled_Default;
                                        }
                                    }
                                    else if (thirdPartyAntiSpywareList.Count == 2)
                                    {
                                        try
                                        {
                                            string displayName1 = alDisabledAntiSpywareSoftwares[0] as string;
                                            string displayName2 = alDisabledAntiSpywareSoftwares[1] as string;
                                            if (string.IsNullOrEmpty(displayName1) || string.IsNullOrEmpty(displayName2))
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllDisabled;
                                            }
                                            else 
                                            {
                                                m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_TwoDisabled, displayName1, displayName2);
                                            }
                                        }
                                        catch (Exception ee)
                                        {
                                            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetails", "WMI - 2 anti-spyware softwares disabled exception: {0}", ee.ToString());
                                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllDisabled;
                                        }
                                    }
                                    else
                                    {
                                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_AntiSpyware_AllDisabled;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Unchecked antispyware: NotAvailable, the not-monitored text, and no
                            // tooltip.
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthProperty = DataObject.ComplianceRuleLevel.NotAvailable;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_SC_NotMonitored;
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.AntiSpywareHealthDescriptionTooltipProperty = null;
                        }

                        // The message list is built only when AMT monitoring applies and the
                        // configuration did not report a nonzero validId; otherwise the panel is
                        // hidden.
                        if (bAmtNeedbePresent && bAppMonitorIsPaused)
                        {
                            // Rebuilt from scratch: first the AMT watchdog log messages, then the
                            // monitor's own messages merged in by time.
                            ObservableCollection<MessageItem> MessageItems = m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty;
                            MessageItems.Clear();

                            Hashtable eventLogHT = new Hashtable();
                            // Watchdog messages are read only when the AMTEventLog query succeeds
                            // and contains the watchdog field.
                            if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.AMTEventLog, ref eventLogHT)
                                   == InventoryQueryResult.Success && eventLogHT.Contains(Constant.DataFieldConstant.AMT_WatchDog_Log))
                            {
                                DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize((string)eventLogHT[Constant.DataFieldConstant.AMT_WatchDog_Log]);
                                 if (null != CBO)
                                 {
                                    string strVersion = CBO.GetVersion();
                                    if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                    {
                                        DataObject.AMTEventLogComplianceObject amtEventLogCO = CBO as DataObject.AMTEventLogComplianceObject;
                                        if (null != amtEventLogCO)
                                        {
                                            ArrayList fResults = amtEventLogCO.GetMessageList();

                                            // The filter manager receives a SecurityApp context
                                            // for this machine and returns the messages to keep,
                                            // or null for none.
                                            ITDFilterManager filterManager = ITDFilterManager.GetManager();
                                            FilterContext context = new FilterContext();
                                            context.AddProperty(FilterContext.MessageType, MessageType.SecurityApp);
                                            context.AddProperty(FilterContext.FilterKey, FilterContext.SecurityAppMonitor);
                                            context.AddProperty(FilterContext.MachineID, m_strSystemID);

                                            ArrayList arrFilterResults = filterManager.CheckMessage(context, fResults);

                                            if (null != arrFilterResults)
                                            {
                                                // Each kept message is converted and formatted like
                                                // the power messages; a failing one is logged and
                                                // skipped.
                                                foreach (ISBNHUMessageInfo msgInfo in arrFilterResults)
                                                {
                                                    try
                                                    {
                                                        ulong uid = Convert.ToUInt64(msgInfo.id);

                                                        // The same ID: lookup and empty-entry dropping as in
                                                        // the power section.
                                                        ArrayList alParam = new ArrayList();
                                                        if (null != msgInfo.messageInfoParameters)
                                                        {
                                                            for (int i = 0; i < msgInfo.messageInfoParameters.Count; i++)
                                                            {
                                                                string strParam = (string)msgInfo.messageInfoParameters[i];
                                                                if (!string.IsNullOrEmpty(strParam))
                                                                {
                                                                    if (strParam.StartsWith("ID:"))
                                                                    {
                                                                        alParam.Add(MessageUtility.GetMessageParamByID(strParam.Substring(3)));
                                                                    }
                                                                    else
                                                                    {
                                                                        alParam.Add(strParam);
                                                                    }
                                                                }
                                                            }
                                                        }

                                                        string strMessage = string.Format(MessageUtility.GetMessageInfoFormatByID(msgInfo.messageInfoID), alParam.ToArray());

                                                        // Watchdog messages are appended in filter-result
                                                        // order, and the first one appended is flagged as
                                                        // the top item.
                                                        MessageItems.Add(new MessageItem(uid, msgInfo.datetime, strMessage, msgInfo.eventSeverity, 0 == MessageItems.Count));
                                                    }
                                                    catch (Exception exc)
                                                    {
                                                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetail", "Handle SHM AMT log exception: {0}", exc.Message);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The monitor's own messages go through the same filter. How they are
                            // added depends on whether watchdog messages are already present.
                            if (null != saMonitorCO)
                            {
                                ArrayList fResults = saMonitorCO.GetMessageList();

                                ITDFilterManager filterManager = ITDFilterManager.GetManager();
                                FilterContext context = new FilterContext();
                                context.AddProperty(FilterContext.MessageType, MessageType.SecurityApp);
                                context.AddProperty(FilterContext.FilterKey, FilterContext.SecurityAppMonitor);
                                context.AddProperty(FilterContext.MachineID, m_strSystemID);

                                ArrayList arrFilterResults = filterManager.CheckMessage(context, fResults);

                                if (null != arrFilterResults)
                                {
                                    if (MessageItems.Count > 0)
                                    {
                                        // Filter results are walked from last to first. Each is
                                        // inserted before the first existing item with an earlier
                                        // time, or appended when no item is earlier.
                                        for (int i = arrFilterResults.Count - 1; i >= 0; i--)
                                        {
                                            ISBNHUMessageInfo msgInfo = arrFilterResults[i] as ISBNHUMessageInfo;

                                            try
                                            {
                                                ulong uid = Convert.ToUInt64(msgInfo.id);

                                                // j starts at 0. If no existing item is earlier than
                                                // the message, j ends at Count and Insert appends.
                                                int j = 0;

                                                for (j = 0; j < MessageItems.Count; j++)
                                                {
                                                    // An earlier item found at index 0 puts the message
                                                    // on top, so the old top item loses its first flag;
                                                    // at any other index the flags stay. With existing
                                                    // times 10, 8, 5: a message at 7 stops at j 2 and
                                                    // sits between 8 and 5, one at 12 stops at j 0 and
                                                    // becomes the new top, one at 3 finds no earlier
                                                    // item and is appended at j 3. A message at 8 passes
                                                    // the equal item and lands after it.
                                                    if (msgInfo.datetime.CompareTo(MessageItems[j].DTDateTimeProperty) > 0)
                                                    {
                                                        if (j != 0)
                                                        {
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            MessageItems[j].FirstItemProperty = false;
                                                            break;
                                                        }
                                                    }
                                                }

                                                ArrayList alParam = new ArrayList();
                                                if (null != msgInfo.messageInfoParameters)
                                                {
                                                    for (int k = 0; k < msgInfo.messageInfoParameters.Count; k++)
                                                    {
                                                        string strParam = (string)msgInfo.messageInfoParameters[k];
                                                        if (!string.IsNullOrEmpty(strParam))
                                                        {
                                                            if (strParam.StartsWith("ID:"))
                                                            {
                                                                alParam.Add(MessageUtility.GetMessageParamByID(strParam.Substring(3)));
                                                            }
                                                            else
                                                            {
                                                                alParam.Add(strParam);
                                                            }
                                                        }
                                                    }
                                                }

                                                string strMessage = string.Format(MessageUtility.GetMessageInfoFormatByID(msgInfo.messageInfoID), alParam.ToArray());

                                                // The inserted item is flagged first only at index
                                                // 0.
                                                MessageItems.Insert(j, new MessageItem(uid, msgInfo.datetime, strMessage, msgInfo.eventSeverity, 0 == j));
                                            }
                                            catch (Exception exc)
                                            {
                                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetail", "Handle SHM provider msg list: {0}", exc.Message);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no watchdog messages, the monitor messages are
                                        // appended from last to first, so the last filter result
                                        // ends on top with the first flag.
                                        for (int i = arrFilterResults.Count - 1; i >= 0; i--)
                                        {
                                            ISBNHUMessageInfo msgInfo = arrFilterResults[i] as ISBNHUMessageInfo;

                                            try
                                            {
                                                ulong uid = Convert.ToUInt64(msgInfo.id);

                                                ArrayList alParam = new ArrayList();
                                                if (null != msgInfo.messageInfoParameters)
                                                {
                                                    for (int j = 0; j < msgInfo.messageInfoParameters.Count; j++)
                                                    {
                                                        string strParam = (string)msgInfo.messageInfoParameters[j];
                                                        if (!string.IsNullOrEmpty(strParam))
                                                        {
                                                            if (strParam.StartsWith("ID:"))
                                                            {
                                                                alParam.Add(MessageUtility.GetMessageParamByID(strParam.Substring(3)));
                                                            }
                                                            else
                                                            {
                                                                alParam.Add(strParam);
                                                            }
                                                        }
                                                    }
                                                }

                                                string strMessage = string.Format(MessageUtility.GetMessageInfoFormatByID(msgInfo.messageInfoID), alParam.ToArray());

                                                MessageItems.Add(new MessageItem(uid, msgInfo.datetime, strMessage, msgInfo.eventSeverity, 0 == MessageItems.Count));
                                            }
                                            catch (Exception exc)
                                            {
                                                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warn, "UI-SystemDetail", "Handle SHM provider msg list: {0}", exc.Message);
                                            }
                                        }
                                    }
                                }
                            }

                            // The panel is shown only when some message ended up in the
                            // collection.
                            ShowSecurityAppWarningMsgList(0 != m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty.Count);
                        }
                        else
                        {
                            // Hiding the panel leaves the collection as it was; it is cleared only
                            // when the list is rebuilt.
                            ShowSecurityAppWarningMsgList(false);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail","DataBinding to SHM exception: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Builds the explanation shown when the service is stopped. The checks read m_baseInfo.
        /// Null gives the generic text, server error codes -2 and -3 reuse the unconfigured-machine
        /// texts, and otherwise the text includes the machine's friendlyName when it has one.
        /// </summary>
        private string GetITDServiceReallyStoppedInfo(MachineBaseInfo baseInfo)
        {
            if (null == m_baseInfo)
            {
                return string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Info_Online_SrvOff_AmtOn_S0, 
                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, 
                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
            }

            if (m_baseInfo.itdSvrErrorCode == -2)
            {
                return string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_WrongWmiAccount, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
            }

            if (m_baseInfo.itdSvrErrorCode == -3)
            {
                return iSBNetworkHealthUtility.Properties.Resources.String_SD_UnConfiguredMachine_SystemTime;
            }

            // An empty friendly name falls back to the generic text, which has no name
            // placeholder.
            if (string.IsNullOrEmpty(m_baseInfo.friendlyName))
            {
                return string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Info_Online_SrvOff_AmtOn_S0,
                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService,
                    iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
            }

            return string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_Info_Online_SrvOff_AmtOn_S0_Name,
                iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, 
                m_baseInfo.friendlyName, 
                iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
        }

        /// <summary>
        /// Fills the system asset section from three inventory types: OS-side hardware info,
        /// software info and AMT hardware info. AMT values are preferred for computer system and
        /// processor when non-empty, with the OS-side values as fallback. Memory, disk size and
        /// battery come only from the AMT data. A field that ends up empty shows the not-available
        /// text with its IsSupport flag false.
        /// </summary>
        private void DataBindingToSystemAsset(string strSystemID)
        {
            try
            {
                // The header uses the SystemAsset rating and carries no key text.
                m_SystemDetailsDataSource.SystemAssetDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.SystemAsset;
                m_SystemDetailsDataSource.SystemAssetDSProperty.HeaderKeyInfoProperty = string.Empty;

                string strComputerSystem = string.Empty;
                string strProcessorPresent = string.Empty;

                // When this query fails, the OS-side computer system and processor stay empty and
                // only AMT values can fill those rows.
                Hashtable results = new Hashtable();
                if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.HWAsset, ref results)
                    == InventoryQueryResult.Success)
                {
                    string strManufacturer = string.Empty;
                    string strProduct = string.Empty;

                    // Values are cast to string, so only the three matching keys are read; every
                    // other key is ignored.
                    foreach (string key in results.Keys)
                    {
                        if (key == Constant.DataFieldConstant.SystemName)
                        {
                            strProduct = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.SystemVendor)
                        {
                            strManufacturer = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.ProcessorName)
                        {
                            strProcessorPresent = (string)results[key];
                            strProcessorPresent = strProcessorPresent.Trim();
                        }
                    }
                    // Manufacturer and product are joined by CombineComputerSystem, which drops an
                    // empty part.
                    strComputerSystem = CombineComputerSystem(strManufacturer, strProduct);
                }

                // The same hashtable is cleared and reused for each query, so values from the
                // previous type do not leak into the next.
                results.Clear();
                if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.SWAsset, ref results)
                    == InventoryQueryResult.Success)
                {
                    string strOSCaption = string.Empty;
                    string strOSMajorVer = string.Empty;

                    foreach (string key in results.Keys)
                    {
                        if (key == Constant.DataFieldConstant.OS_Caption)
                        {
                            strOSCaption = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.OS_ServicePackMajorVersion)
                        {
                            strOSMajorVer = (string)results[key];
                        }
                    }

                    // A service pack major version other than empty or 0 is merged into the
                    // caption using the OSinfo format; version 0 leaves the caption alone.
                    if (false == string.IsNullOrEmpty(strOSMajorVer) && strOSMajorVer != "0")
                    {
                        strOSCaption = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_OSinfo, strOSCaption, strOSMajorVer);
                    }

                    // Set only when the query succeeds, so a failed query keeps the OS text from
                    // the previous refresh.
                    m_SystemDetailsDataSource.SystemAssetDSProperty.OperatingSystemProperty = strOSCaption;
                }

                // These start empty for every refresh, so a failed AMT query leaves memory, disk
                // and battery empty and they show as not available.
                string strPtComputerSystem = string.Empty;
                string strPtProcessorPresent = string.Empty;
                string strMemory = string.Empty;
                string strMediaMaxSize = string.Empty;
                string strBatteryInfo = string.Empty;

                results.Clear();
                if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.AMTHardwareAsset, ref results)
                    == InventoryQueryResult.Success)
                {
                    string strPtManufacturer = string.Empty;
                    string strPtProduct = string.Empty;
                    string strPtProcessorID = string.Empty;
                    string strPtMemory = string.Empty;
                    string strPtMaxMediaSize = string.Empty;
                    string strPtBatteryInfoPresent = string.Empty;
                    string strPtBatteryInfoManufacturer = string.Empty;
                    string strPtBatteryInfoDevicename = string.Empty;


                    foreach (string key in results.Keys)
                    {
                        if (key == Constant.DataFieldConstant.PT_COMPUTER_SYSTEM_Manufacture)
                        {
                            strPtManufacturer = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_COMPUTER_SYSTEM_Product)
                        {
                            strPtProduct = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_PROCESSOR_Version)
                        {
                            strPtProcessorID = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_MEMORY_DEVICE_Size)
                        {
                            strPtMemory = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_MEDIA_DEVICE_MaxMediaSize)
                        {
                            strPtMaxMediaSize = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_PORTABLE_BATTERY_Present)
                        {
                            strPtBatteryInfoPresent = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_PORTABLE_BATTERY_Manufacturer)
                        {
                            strPtBatteryInfoManufacturer = (string)results[key];
                        }
                        else if (key == Constant.DataFieldConstant.PT_PORTABLE_BATTERY_DeviceName)
                        {
                            strPtBatteryInfoDevicename = (string)results[key];
                        }
                    }

                    // The AMT computer system name is built the same way and, when non-empty,
                    // takes precedence below.
                    strPtComputerSystem = CombineComputerSystem(strPtManufacturer, strPtProduct);

                    // For the local machine, the processor string from the OS-side query is used
                    // even when AMT reports one. For remote machines, a non-empty AMT processor
                    // version wins after trimming.
                    if (ISBNHUUtility.IsLocalUUID(strSystemID))
                    {
                        strPtProcessorPresent = strProcessorPresent;
                    }
                    else if (false == string.IsNullOrEmpty(strPtProcessorID))
                    {
                        strPtProcessorPresent = strPtProcessorID.Trim();
                    }

                    double nPtMemory = 0;
                    try
                    {
                        nPtMemory = Convert.ToDouble(strPtMemory);
                        nPtMemory = nPtMemory / 1024; // from kbytes to mbytes
                        if (nPtMemory < 1024)
                            strMemory = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Memory_MB, nPtMemory.ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture));
                        else
                        {
                            strMemory = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Memory_GB, (nPtMemory / 1024.0).ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture));
                        }
                    }
                    catch (Exception) { }

                    // Max media size is parsed as bytes and divided by 1024 three times to get
                    // gigabytes. 500107862016 bytes gives about 465.76 GB, and 2199023255552 bytes
                    // gives 2048 GB, shown as 2.00 TB. Zero gives the unknown text. An empty
                    // string throws and leaves strMediaMaxSize empty, while a null value converts
                    // to 0 and so reads unknown.
                    double nPtMaxMedia = 0;
                    try
                    {
                        nPtMaxMedia = Convert.ToDouble(strPtMaxMediaSize);
                        nPtMaxMedia = nPtMaxMedia / 1024 / 1024 / 1024; //bytes to gigabytes
                        if (nPtMaxMedia != 0)
                        {
                            if (nPtMaxMedia < 1024)
                                strMediaMaxSize = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_MaxHD_GB, nPtMaxMedia.ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture));
                            else
                                strMediaMaxSize = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_MaxHD_TB, (nPtMaxMedia / 1024.0).ToString("N2", System.Threading.Thread.CurrentThread.CurrentCulture));

                        }
                        else
                            strMediaMaxSize = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_MaxHD_Unknown;

                    }
                    catch (Exception) { }

                    // Battery presence is the text TRUE in any letter case; anything else,
                    // including an absent key, shows battery not present.
                    if (strPtBatteryInfoPresent.ToUpper() == "TRUE")
                    {
                        strBatteryInfo = CombineBatteryInfo(strPtBatteryInfoManufacturer, strPtBatteryInfoDevicename);
                    }
                    else
                    {
                        strBatteryInfo = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Battery_NotPresent;
                    }
                }

                // The wireless-not-working connection error shows the not-available panel with the
                // wireless text; any other code hides it.
                if (m_baseInfo.AmtConnectionErrorCode == AmtErrorCode.E_AMT_WIRELESS_NO_WORKING)
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.NotAvailableTextProperty =
                        string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_GeneralDes_WirelessNotWorking,
                        iSBNetworkHealthUtility.Properties.Resources.String_ProductName);

                    SystemAssetNotAvailablePanel.Visibility = Visibility.Visible;
                }
                else
                {
                    SystemAssetNotAvailablePanel.Visibility = Visibility.Collapsed;
                }
                
                // The UUID row shows the first 36 characters of the system ID.
                if (!string.IsNullOrEmpty(strSystemID))
                    strSystemID = strSystemID.Substring(0, 36);
                m_SystemDetailsDataSource.SystemAssetDSProperty.UUIDProperty = strSystemID;
                // A non-empty AMT value wins over the OS-side one for both computer system and
                // processor.
                m_SystemDetailsDataSource.SystemAssetDSProperty.ComputerSystemProperty = string.IsNullOrEmpty(strPtComputerSystem) ? strComputerSystem : strPtComputerSystem;

                m_SystemDetailsDataSource.SystemAssetDSProperty.ProcessorProperty = string.IsNullOrEmpty(strPtProcessorPresent) ? strProcessorPresent : strPtProcessorPresent;

                // With the service stopped, an empty OS caption becomes the not-available text and
                // the OS row is marked unsupported. Otherwise the row is marked supported, even
                // when the caption is empty.
                if (IsITDServiceReallyStopped(m_eITDClientState))
                {
                    if (string.IsNullOrEmpty(m_SystemDetailsDataSource.SystemAssetDSProperty.OperatingSystemProperty))
                    {
                        m_SystemDetailsDataSource.SystemAssetDSProperty.OperatingSystemProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_NotAvailable;
                    }

                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportOperatingSystemProperty = false;
                }
                else
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportOperatingSystemProperty = true;
                }

                // Legacy and 1.0 clients show an AMT name only when the capability is unknown, and
                // then use the official name for AMT 2.0. Any other capability shows not
                // available.
                if (IsLegacyMachine(m_eITDClientState) || IsITD1_0(m_eITDClientState))
                {
                    if (m_baseInfo.amtCapacity == AMTCapability.AMT_UNKNOWN)
                    {
                        m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty = AMTCommonUtility.GetOfficialAmtName(Helper.Utility.AMTSKU.AMT_VERSION_2_0, true);
                        m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportAmtPresentProperty = true;
                    }
                    else
                    {
                        m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_NotAvailable;
                        m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportAmtPresentProperty = false;
                    }
                }
                else
                {
                    AmtErrorCode eAmtError;
                    // For AMT_NOT_PRESENT, the SKU's AMT error decides between the
                    // wireless-without-firmware text and the generic not-present text; the
                    // IsSupport flag is not touched on this path.
                    if (m_baseInfo.amtCapacity == AMTCapability.AMT_NOT_PRESENT)
                    {
                        eAmtError = Constant.PlatformSKU.GetAmtErrorCode(m_nSku);
                        if (eAmtError == AmtErrorCode.E_B43_INTERNAL_WIRELESS_WITHOUT_AMT_FW)
                        {
                            m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty =
                                iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Amt_B43WithoutAmtFw;
                        }
                        else
                        {
                            m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty =
                                string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Amt_NotPresent,
                                iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_IntelAMT);
                        }   
                    }
                    else 
                    {
                        // Any other capability shows the official name for SKUs 2.0, 3.0 and 4.0
                        // and the unknown-SKU text for UNKNOWN; other SKUs keep the previous text.
                        // The row is then marked supported.
                        switch (m_baseInfo.amtSku)
                        {
                            case Helper.Utility.AMTSKU.AMT_VERSION_2_0:
                            case Helper.Utility.AMTSKU.AMT_VERSION_3_0:
                            case Helper.Utility.AMTSKU.AMT_VERSION_4_0:
                                m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty =AMTCommonUtility.GetOfficialAmtName(m_baseInfo.amtSku, true);
                                break;
                            case Helper.Utility.AMTSKU.UNKNOWN: // unknown
                                m_SystemDetailsDataSource.SystemAssetDSProperty.AmtPresentProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_Amt_Present_UnknownAmtSku;
                                break;
                            default:
                                break;
                        }

                        m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportAmtPresentProperty = true;
                    }
                }

                // Memory, disk and battery each fall back to not available with their IsSupport
                // flag false when the earlier steps left the string empty, for example after a
                // failed AMT hardware query.
                if (string.IsNullOrEmpty(strMemory))
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.MemoryProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_NotAvailable;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportMemoryProperty = false;
                }
                else
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.MemoryProperty = strMemory;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportMemoryProperty = true;
                }

                if (string.IsNullOrEmpty(strMediaMaxSize))
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.MediaMaxSizeProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_NotAvailable;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportHDProperty = false;
                }
                else
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.MediaMaxSizeProperty = strMediaMaxSize;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportHDProperty = true;
                }

                if (string.IsNullOrEmpty(strBatteryInfo))
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.BatteryInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HSA_NotAvailable;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportBatteryProperty = false;
                }
                else
                {
                    m_SystemDetailsDataSource.SystemAssetDSProperty.BatteryInfoProperty = strBatteryInfo;
                    m_SystemDetailsDataSource.SystemAssetDSProperty.IsSupportBatteryProperty = true;
                }

            }
            catch (Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail", "DataBinding to System Assets exception: {0}", exc.Message);
            }
        }

        #endregion

        #region Machine state

        /// <summary>
        /// Reduces base info to one client state. A 1.0 version comes first, then offline. Online
        /// with a connected service is classed by AMT capability; online without the service is
        /// classed by AMT being enabled and its power state, or as legacy on non-vPro platforms.
        /// Anything else is Unknown, as is a null input. For example, online, service not
        /// connected, AMT enabled and power S0 gives SrvOff_AmtOn_AmtS0.
        /// </summary>
        private enumITDClientState GetITDClientState(MachineBaseInfo baseInfo)
        {
            enumITDClientState eClientState = enumITDClientState.Unknown;

            if (null != baseInfo)
            {
                // itdVersion is compared as the exact string 1.0; this check comes before any
                // online test.
                if (baseInfo.itdVersion == "1.0")
                {
                    eClientState = enumITDClientState.ITD1_0;
                }
                else if (baseInfo.isOnline)
                {
                    // Only the three capabilities named below map to a service-on state; any other
                    // capability is Unknown.
                    if (baseInfo.isServiceConnected)
                    {
                        if (baseInfo.amtCapacity == AMTCapability.AMT_ENABLED)
                        {
                            eClientState = enumITDClientState.SrvOn_AmtOn;
                        }
                        else if (baseInfo.amtCapacity == AMTCapability.AMT_PRESENT_INACTIVATED)
                        {
                            eClientState = enumITDClientState.SrvOn_AmtOff_NotConfigured;
                        }
                        else if (baseInfo.amtCapacity == AMTCapability.AMT_NOT_PRESENT)
                        {
                            eClientState = enumITDClientState.SrvOn_AmtOff_NotSupport;
                        }
                        else
                        {
                            eClientState = enumITDClientState.Unknown;
                        }
                    }
                    else if (baseInfo.amtCapacity == AMTCapability.AMT_ENABLED)
                    {
                        // An enabled AMT without the service splits on power state: S0 gives the
                        // service-stopped state, any other state the Sx one.
                        if (baseInfo.amtPowerState == AMTPowerstate.S0)
                        {
                            eClientState = enumITDClientState.SrvOff_AmtOn_AmtS0;
                        }
                        else
                        {
                            eClientState = enumITDClientState.SrvOff_AmtOn_AmtSx;
                        }
                    }
                    else if (baseInfo.platform == EndpointPlatform.NON_VPRO)
                    {
                        // A non-vPro machine without the service is Legacy; other platforms end as
                        // Unknown.
                        eClientState = enumITDClientState.Legacy;
                    }
                    else
                    {
                        eClientState = enumITDClientState.Unknown;
                    }
                }
                else
                {
                    // An offline machine is Offline whatever else its base info says, unless its
                    // version is 1.0.
                    eClientState = enumITDClientState.Offline;
                }
            }

            return eClientState;
        }

        /// <summary>
        /// These predicates each compare a state against one enum value.
        /// </summary>
        private bool IsITD1_0(enumITDClientState eClientState)
        {
            return (eClientState == enumITDClientState.ITD1_0);
        }

        /// <summary>
        /// True for every state except Offline, including Unknown.
        /// </summary>
        private bool IsOnline(enumITDClientState eClientState)
        {
            return !(eClientState == enumITDClientState.Offline);
        }

        private bool IsLegacyMachine(enumITDClientState eClientState)
        {
            return (eClientState == enumITDClientState.Legacy);
        }

        /// <summary>
        /// Only SrvOff_AmtOn_AmtS0 counts as stopped; a service that is off while AMT is in another
        /// power state does not.
        /// </summary>
        private bool IsITDServiceReallyStopped(enumITDClientState eClientState)
        {
            return (eClientState == enumITDClientState.SrvOff_AmtOn_AmtS0);
        }

        /// <summary>
        /// Joins the two parts with one space and drops a part that is null or empty; both empty
        /// give an empty string. Manufacturer M with product P gives M P, and P alone gives P.
        /// </summary>
        private string CombineComputerSystem(string strManufacturer, string strProduct)
        {
            string strComputerSystem = string.Empty;

            if (string.IsNullOrEmpty(strManufacturer) && string.IsNullOrEmpty(strProduct))
            {
                strComputerSystem = string.Empty; 
            }
            else if (string.IsNullOrEmpty(strManufacturer))
            {
                strComputerSystem = strProduct;
            }
            else if (string.IsNullOrEmpty(strProduct))
            {
                strComputerSystem = strManufacturer;
            }
            else
            {
                strComputerSystem = strManufacturer + " " + strProduct;
            }

            return strComputerSystem;
        }

        /// <summary>
        /// Same joining rule for the battery: manufacturer, then device name, separated by one
        /// space when both are present.
        /// </summary>
        private string CombineBatteryInfo(string strManufacturer, string strDeviceName)
        {
            string strBatteryInfo = string.Empty;

            if (string.IsNullOrEmpty(strManufacturer) && string.IsNullOrEmpty(strDeviceName))
            {
                strBatteryInfo = string.Empty;
            }
            else if (string.IsNullOrEmpty(strManufacturer))
            {
                strBatteryInfo = strDeviceName;
            }
            else if (string.IsNullOrEmpty(strDeviceName))
            {
                strBatteryInfo = strManufacturer;
            }
            else
            {
                strBatteryInfo = strManufacturer + " " + strDeviceName;
            }

            return strBatteryInfo;
        }

        #endregion

        /// <summary>
        /// Fills the disk usage section. With the service stopped it shows the explanation and
        /// returns before any query. Otherwise the header comes from the HdSpaceUtilize rule, the
        /// detail panel is shown, and the overall free percentage and the per-partition rows come
        /// from the HDUsage inventory.
        /// </summary>
        private void DataBindingToHDUsage(string strSystemID)
        {
            try
            {
                if (IsITDServiceReallyStopped(m_eITDClientState))
                {
                    m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.Red;
                    m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_RedRatingDes2;
                    m_SystemDetailsDataSource.HDUtilizationDSProperty.NotAvailableTextProperty = GetITDServiceReallyStoppedInfo(m_baseInfo);
                    HDUtilizationDetailsPanel.Visibility = Visibility.Collapsed;
                    HDUtilizationNotAvailablePanel.Visibility = Visibility.Visible;

                    return;
                }

                ComplianceRuleLevel complianceRatingLevel = m_ComlianceRuleEngine.GetRuleLevel(strSystemID, ComplianceRuleType.HdSpaceUtilize);
                switch (complianceRatingLevel)
                {
                    case DataObject.ComplianceRuleLevel.ComplianceRuleNone:
                    case DataObject.ComplianceRuleLevel.NotSupported:
                    // Here Yellow is shown as NotSupported with no text, the same as None and
                    // NotSupported. Levels outside these five leave the header unchanged.
                    case DataObject.ComplianceRuleLevel.Yellow:
                        m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderColorRating = DataObject.ComplianceRuleLevel.NotSupported;
                        m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderKeyInfoProperty = string.Empty;
                        break;

                    case DataObject.ComplianceRuleLevel.Green:
                        m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderColorRating = complianceRatingLevel;
                        m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_GreenRatingDes;
                        break;

                    case DataObject.ComplianceRuleLevel.Red:
                        {
                            m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderColorRating = complianceRatingLevel;
                            // A red rating puts the threshold percentage from the rule engine into
                            // the text; if GetHdSpaceUtilizeRule leaves it untouched, it reads 0.
                            int nPercentage = 0;
                            m_ComlianceRuleEngine.GetHdSpaceUtilizeRule(ref nPercentage);
                            m_SystemDetailsDataSource.HDUtilizationDSProperty.HeaderKeyInfoProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_RedRatingDes, nPercentage.ToString());
                        }
                        break;

                    default:
                        break;
                }


                // The details panel is shown before the query, so it stays visible with old values
                // when the query fails.
                HDUtilizationNotAvailablePanel.Visibility = Visibility.Collapsed;
                HDUtilizationDetailsPanel.Visibility = Visibility.Visible;

                Hashtable hashTable = new Hashtable();
                // When the query fails, the previous free percentage and partition rows remain.
                if (m_InventoryQueryEngine.QueryInventoryType(strSystemID, Constant.InventoryTypeConstant.HDUsage, ref hashTable) == InventoryQueryResult.Success)
                {
                    foreach (string key in hashTable.Keys)
                    {
                        if (key == Constant.DataFieldConstant.PercentFreeSpace)
                        {
                            int nFreePercent = -1;

                            try
                            {
                                if (null != hashTable[key])
                                {
                                    // A numeric value such as 37 gives the overall text with 37. A
                                    // non-numeric value gives the unknown text, and a null value
                                    // leaves the previous text.
                                    nFreePercent = Int32.Parse(hashTable[key].ToString());
                                    m_SystemDetailsDataSource.HDUtilizationDSProperty.OverallFreePercentageDescriptionProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_OverallFreePercentage, nFreePercent.ToString());
                                }
                            }
                            catch (Exception)
                            {
                                m_SystemDetailsDataSource.HDUtilizationDSProperty.OverallFreePercentageDescriptionProperty = iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_OverallFreePercentage_Unknown;
                            }
                        }
                        else if (key == Constant.DataFieldConstant.Details)
                        {
                            // Partition details come from a compliance object of version 1.0 or
                            // 1.5.
                            DataObject.ComplianceBaseObject CBO = DataObject.ComplianceBaseObject.Deserialize((string)(hashTable[key]));

                            if (null != CBO)
                            {
                                string strVersion = CBO.GetVersion();

                                if (strVersion == DataObject.ComplianceBaseObject.VERSION_1_0 || strVersion == DataObject.ComplianceBaseObject.VERSION_1_5)
                                {
                                    DataObject.HDUtilizationComplianceObject hdUtilization = CBO as DataObject.HDUtilizationComplianceObject;
                                    if (null != hdUtilization && null != hdUtilization.HDDetail)
                                    {
                                        // The rows are cleared only when a readable detail list
                                        // exists; otherwise the previous rows stay.
                                        m_SystemDetailsDataSource.HDUtilizationDSProperty.HDUtilizationItemsProperty.Clear();
                                        foreach (DataObject.PartitionDetail pDetail in hdUtilization.HDDetail)
                                        {
                                            // Free and total megabytes are divided by 1024,
                                            // formatted by GetCultureNumberFormatForHDSize, and
                                            // combined as free of total for each partition.
                                            string strFreeSize = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_HDSize, GetCultureNumberFormatForHDSize(pDetail.FreeMegabytes / 1024));
                                            string strTotalSize = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_HDSize, GetCultureNumberFormatForHDSize(pDetail.TotalMegabytes / 1024));
                                            string strPercentage = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_SD_HD_PartitionPercentage, strFreeSize, strTotalSize);
                                            m_SystemDetailsDataSource.HDUtilizationDSProperty.HDUtilizationItemsProperty.Add(new HDUtilizationItem(pDetail.Name, strPercentage));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemDetail", "DataBinding to HD usage exception: {0}", exc.Message);
            }

            return;
        }
        
        #region Event handling

        /// <summary>
        /// Scrolls so that the expanded section's top edge lines up with the top of the scroll
        /// viewer. Both top-left corners are converted to screen coordinates, and their vertical
        /// difference is added to the current offset. An expander 300 pixels below the viewer's top
        /// at offset 120 scrolls to 420; one 50 pixels above scrolls to 70.
        /// </summary>
        private void SystemDetaisExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander expander = (Expander)sender;
            Point ZeroP = new Point(0, 0);
            Point expanderReferencePoint = expander.PointToScreen(ZeroP);
            Point scrollerReferencePoint = scrollViewer.PointToScreen(ZeroP); 
            double delta = expanderReferencePoint.Y - scrollerReferencePoint.Y;

            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + delta);
        }

        private void ShowHDEncryptionDeviceList(bool bShow)
        {
        }

        /// <summary>
        /// Shows either the device list or its empty text, never both.
        /// </summary>
        private void ShowUSBBlockingList(bool bShow)
        {
            if (bShow)
            {
                USBBlockingEmptyText.Visibility = Visibility.Collapsed;
                USBBlockingItemsControl.Visibility = Visibility.Visible;
            }
            else
            {
                USBBlockingEmptyText.Visibility = Visibility.Visible;
                USBBlockingItemsControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the USB alert panel only when asked to; the collection itself is not changed.
        /// </summary>
        private void ShowUSBWarningMsgList(bool bShow)
        {
            USBMessagePanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Enabling only turns the show-messages button on. Disabling also makes the button visible
        /// and collapses the message panel, returning the list to its closed state.
        /// </summary>
        private void EnableDisableSHMMessageHistory(bool bEnable)
        {
            if (bEnable)
            {
                ShowSecurityAppMonitorMessageButton.IsEnabled = true;
            }
            else
            {
                ShowSecurityAppMonitorMessageButton.IsEnabled = false;
                ShowSecurityAppMonitorMessageButton.Visibility = Visibility.Visible;
                SecurityAppWarningMsgPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows or collapses the whole monitor message area.
        /// </summary>
        private void ShowSecurityAppWarningMsgList(bool bShow)
        {
            SecurityAppMonitorMessagePanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows or collapses the power warning panel.
        /// </summary>
        private void ShowPowerWarningMsgList(bool bShow)
        {
            PowerWarningMsgPanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Formats with the N format under the current thread culture, which adds group separators
        /// and the culture's default decimals; 1234.5 gives 1,234.50 in en-US.
        /// </summary>
        private string GetCultureNumberFormat(double dbNumber)
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            return dbNumber.ToString("N", culture);
        }

        /// <summary>
        /// Uses fewer decimals as the number grows: two below 10, one below 100, none from 100 up.
        /// Under en-US, 5.5 gives 5.50, 45.27 gives 45.3 and 250.7 gives 251.
        /// </summary>
        private string GetCultureNumberFormatForHDSize(double dbNumber)
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            if (dbNumber < 10)
                return dbNumber.ToString("N2", culture);
            else if (dbNumber < 100)
                return dbNumber.ToString("N1", culture);
            else
                return dbNumber.ToString("N0", culture);
        }

        /// <summary>
        /// Integer overloads still show the culture's default decimals, so 1234 gives 1,234.00 in
        /// en-US.
        /// </summary>
        private string GetCultureNumberFormat(uint uNumber)
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            return uNumber.ToString("N", culture);
        }

        private string GetCultureNumberFormat(int nNumber)
        {
            CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            return nNumber.ToString("N", culture);
        }

        /// <summary>
        /// Dismisses one USB alert. It acknowledges the alert in the inventory engine so later
        /// refreshes skip it, removes it from the list, hands the first flag to the new top item,
        /// hides the panel when the list is empty, and recomputes the header. It runs under the USB
        /// lock shared with DataBindingToUSBBlocking.
        /// </summary>
        private void USBWarningMsgItemCloseButton_Click(object sender, RoutedEventArgs e)
        {
            lock (m_objUSBBlockingLocker)
            {
                try
                {
                    Button button = e.OriginalSource as Button;

                    if (null != button)
                    {
                        // The clicked button's DataContext is the item bound to its row.
                        USBMessageItem item = button.DataContext as USBMessageItem;

                        m_InventoryQueryEngine.AcknowledgeMessage(m_strSystemID, MessageType.USB, item.MessageIDProperty);

                        m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Remove(item);
                        // The next item becomes first only when the removed item was the top one;
                        // removing a lower item changes no flags.
                        if (item.FirstItemProperty && 0 != m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Count)
                        {
                            m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty[0].FirstItemProperty = true;
                        }
                    }

                    // Runs even when the click did not come from a button, so the panel also
                    // collapses whenever the list is already empty.
                    if (0 == m_SystemDetailsDataSource.USBBlockingDSProperty.USBMessageItemsProperty.Count)
                    {
                        ShowUSBWarningMsgList(false);
                    }
                }
                catch
                { }

                // Runs even after a swallowed exception, so the header is refreshed on every
                // click.
                CheckUSBComplianceRule(m_strSystemID);
            }
        }

        /// <summary>
        /// Monitor counterpart of the USB dismissal: acknowledges with the SecurityApp message
        /// type, removes the item, moves the first flag and hides the panel when empty, all under
        /// the monitor lock.
        /// </summary>
        private void SecurityHealthMonitorMsgItemCloseButton_Click(object sender, RoutedEventArgs e)
        {
            lock (m_objSoftwareHealthMonitorLocker)
            {
                try
                {
                    Button button = e.OriginalSource as Button;

                    if (null != button)
                    {
                        MessageItem item = button.DataContext as MessageItem;

                        m_InventoryQueryEngine.AcknowledgeMessage(m_strSystemID, MessageType.SecurityApp, item.MessageIDProperty);

                        m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty.Remove(item);
                        if (item.FirstItemProperty && 0 != m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty.Count)
                        {
                            m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty[0].FirstItemProperty = true;
                        }
                    }

                    if (0 == m_SystemDetailsDataSource.AmtSecurityCenterDSProperty.MessageItemsCollectionProperty.Count)
                    {
                        ShowSecurityAppWarningMsgList(false);
                    }
                }
                catch
                { }

                // Recomputes the monitor header from the rule level; the returned level is not
                // used.
                CheckSecurityAppComplianceRule(m_strSystemID);
            }
        }

        /// <summary>
        /// The show and hide buttons swap visibility with the message panel, so only one of button
        /// and panel is visible.
        /// </summary>
        private void ShowSecurityAppMonitorMessagesButton_Click(object sender, RoutedEventArgs e)
        {
            ShowSecurityAppMonitorMessageButton.Visibility = Visibility.Collapsed;
            SecurityAppWarningMsgPanel.Visibility = Visibility.Visible;
        }

        private void HideSecurityAppMonitorMessagesButton_Click(object sender, RoutedEventArgs e)
        {
            SecurityAppWarningMsgPanel.Visibility = Visibility.Collapsed;
            ShowSecurityAppMonitorMessageButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Power counterpart of the USB dismissal, acknowledging with the PowerUsage message type
        /// under the power lock.
        /// </summary>
        private void PowerOnMonitorMsgItemCloseButton_Click(object sender, RoutedEventArgs e)
        {
            lock (m_objPowerOnMonitorLocker)
            {
                try
                {
                    Button button = e.OriginalSource as Button;

                    if (null != button)
                    {
                        MessageItem item = button.DataContext as MessageItem;

                        m_InventoryQueryEngine.AcknowledgeMessage(m_strSystemID, MessageType.PowerUsage, item.MessageIDProperty);

                        m_SystemDetailsDataSource.PowerStatisticsDSProperty.MessageItemsCollectionProperty.Remove(item);
                        if (item.FirstItemProperty && 0 != m_SystemDetailsDataSource.PowerStatisticsDSProperty.MessageItemsCollectionProperty.Count)
                        {
                            m_SystemDetailsDataSource.PowerStatisticsDSProperty.MessageItemsCollectionProperty[0].FirstItemProperty = true;
                        }
                    }

                    if (0 == m_SystemDetailsDataSource.PowerStatisticsDSProperty.MessageItemsCollectionProperty.Count)
                    {
                        ShowPowerWarningMsgList(false);
                    }
                }
                catch
                { }

                // Passes false for the not-configured flag, so the header follows the rule level
                // after each dismissal.
                CheckPowerComplianceRule(m_strSystemID);
            }
        }

        /// <summary>
        /// Passes the button's own Content text to FileSystem.FsRedirector.StartProcess. Empty or
        /// non-string content does nothing, and any exception from starting it is ignored.
        /// </summary>
        private void NotSupportLearnMoreHyperLink_Click(object sender, RoutedEventArgs e)
        {
            Button hl = sender as Button;
            string strContent = hl.Content as string;

            if (false == string.IsNullOrEmpty(strContent))
            {
                try
                {
                    FileSystem.FsRedirector.StartProcess(strContent);
                }
                catch { }
            }
        }
        #endregion
    }
}

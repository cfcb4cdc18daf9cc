/*
 * Drives a WPF page of status panels for USB device blocking, backup, power-use monitoring and
 * security-application monitoring, plus a management setup panel fed by background polling. A
 * thread-pool timer raises a flag every five seconds; the per-frame CompositionTarget.Rendering
 * handler on the UI thread sees the flag, re-reads the SKU and refreshes each panel, so providers
 * are queried and controls touched only on the UI thread. Each panel keeps its last status in a
 * field and reloads its editable controls only when that status changes, so user edits survive the
 * periodic refresh; Apply buttons write the edited values back through the providers. Two worker
 * threads poll AMT tool state and provisioning preconditions, wait on AutoResetEvents that the
 * Stop methods set, and post results to the UI thread through the Dispatcher. InitializePage must
 * run before any refresh, because it creates the data sources and providers the refresh methods
 * use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Security.Principal;
using ISBNetworkHealthUtility;
using MelsaVex.Helper.Constant;
using MelsaVex.Helper.Setting;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.DataObject;
using MelsaVex.Helper.FileSystem;
using MelsaVex.Helper.Logger;
using ISBNetworkHealthUtility.Configuration;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Provider.ActivationHelper;
using MelsaVex.Provider.QueryProvider.SystemHealthWMI;
using ProviderStatus = MelsaVex.Provider.ConfigProvider.ProviderStatus;
using ISBNetworkHealthUtility.Compliance;
using ManageabilityStack;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for PageMyComputer.xaml
    /// </summary>
    public partial class PageMyComputer : System.Windows.Controls.Page
    {
        /// <summary>
        /// Device-class bits of the USB block policy. Each bit is shown by the check box named
        /// checkBoxUSB plus its decimal value, as RefreshUSBCheckBoxItemStatus builds those names,
        /// so 0x00000001 maps to checkBoxUSB1 and IRDA_DEVICE (0x2000) to checkBoxUSB8192.
        /// </summary>
        private const UInt32 AUDIO_DEVICE = 0x00000001;       
        private const UInt32 COM_DEVICE = 0x00000002;               
        private const UInt32 GAME_DEVICE = 0x00000004;              
        private const UInt32 CAM_DEVICE = 0x00000008;               
        private const UInt32 PRINTER_DEVICE = 0x00000010;           
        private const UInt32 DISK_DEVICE = 0x00000020;             
        private const UInt32 HUB_DEVICE = 0x00000040;          
        private const UInt32 SMARTCARD_DEVICE = 0x00000080;         
        private const UInt32 SECURITY_DEVICE = 0x00000100;            
        private const UInt32 VIDEO_DEVICE = 0x00000200;           
        private const UInt32 HEALTH_DEVICE = 0x00000400;              
        private const UInt32 WIRELESS_DEVICE = 0x00000800;                
        private const UInt32 SYNC_DEVICE = 0x00001000;                
        private const UInt32 IRDA_DEVICE = 0x00002000;                
        /// <summary>
        /// Top bit of the same policy word. When it is set, blocking is off but the chosen device
        /// bits are kept, so switching back on restores them. Example: 0x80000020 shows Disable
        /// checked with the disk box still ticked.
        /// </summary>
        private const UInt32 POLICY_DISABLE = 0x80000000;                  
        /// <summary>
        /// Group masks are unions of the device bits, and their decimal values name the group check
        /// boxes: checkBoxUSB525 and checkBoxRoot525 belong to this group, and checkBoxItem_Checked
        /// parses 525 back into this mask to set all four bits at once.
        /// </summary>
        private const UInt32 GROUP_ENTERTAINMENT = AUDIO_DEVICE | GAME_DEVICE | CAM_DEVICE | VIDEO_DEVICE;    // 525
        private const UInt32 GROUP_STORAGE = DISK_DEVICE | SMARTCARD_DEVICE;      // 160
        private const UInt32 GROUP_OFFICE = COM_DEVICE | PRINTER_DEVICE | HUB_DEVICE | WIRELESS_DEVICE | IRDA_DEVICE;      // 10322
        private const UInt32 GROUP_OTHER = SECURITY_DEVICE | HEALTH_DEVICE | SYNC_DEVICE;      // 5376
        /// <summary>
        /// Union of all fourteen device bits. It excludes POLICY_DISABLE, so the all-devices box
        /// reflects only the device selection and not the on/off state.
        /// </summary>
        private const UInt32 GROUP_ALL = GROUP_ENTERTAINMENT | GROUP_STORAGE | GROUP_OFFICE | GROUP_OTHER;  //0x3FFF, 16383
        /// <summary>
        /// Bits of the status word from IsMonitoringEnabled, not of the block policy, even though
        /// USB_CONFIGURED has the same value as PRINTER_DEVICE. RefreshUSBExpander needs CONFIGURED
        /// before it looks at MONITORING: status 0x11 shows green, 0x10 shows red, and 0x01 or 0x00
        /// shows yellow.
        /// </summary>
        private const UInt32 USB_CONFIGURED                = 0x00000010;
        private const UInt32 USB_MONITORING                = 0x00000001;
        /// <summary>
        /// Holds the first page that ran InitializePage and is returned by GetMyComputerPage, so
        /// other code can reach the public refresh methods. Later instances never replace it.
        /// </summary>
        private static PageMyComputer m_Instance;
        /// <summary>
        /// Header data sources, bound as the DataContext of each expander. The refresh methods set
        /// HeaderColorRating and HeaderKeyInfoProperty on these objects rather than on the
        /// controls.
        /// </summary>
        private ExpanderMPDataSource      m_dsMyAmtSetupExpanderHeader;
        private ExpanderMPDataSource      m_dsMyUSBExpanderHeader;
        private ExpanderMPDataSource      m_dsMyBckExpanderHeader;
        private ExpanderMPDataSource      m_dsMyPMExpanderHeader;
        private ExpanderMPDataSource      m_dsMySSTExpanderHeader;
        /// <summary>
        /// Last status seen for the security-application panel. InitializePage sets it to Error1, a
        /// value no refresh branch assigns, so the first refresh always counts as a change and
        /// loads the controls.
        /// </summary>
        private enumGenericStatus         m_statusSST;
        private SATConfiguration            m_configSST;
        /// <summary>
        /// Last security-application configuration read. RefreshSSTExpander compares each new read
        /// against it with IsEqual, the enable helpers take names and selections from it, and the
        /// Apply handler writes user choices into it before saving.
        /// </summary>
        private SecurityAppMonitorConfigDataObject m_cfgObjSST;
        private ComplianceRuleEngine        m_ComlianceRuleEngine;
        private IntelUSBProvider            m_USBIf;
        /// <summary>
        /// Working copy of the block policy. RefreshUSBConfiguration loads it from m_USBIf, the
        /// check-box and radio handlers edit it, and it goes back to the provider only when Apply
        /// is clicked.
        /// </summary>
        private UInt32                      m_dwUSBPolicy;
        /// <summary>
        /// Last status word that caused a policy reload. It starts at 0, so the first configured
        /// status always triggers a reload, and unchanged ticks leave unsaved user edits in place.
        /// </summary>
        private UInt32                      m_iUSBFlag;
        private IntelMSTProvider            m_IMSIf;
        /// <summary>
        /// Set by the timer thread and cleared on the UI thread after a refresh pass. A flag set
        /// during a pass is cleared at the end of that pass, so that tick folds into the pass
        /// already running.
        /// </summary>
        private bool                        m_bTimeToFresh;
        /// <summary>
        /// Null until RefreshBckExpander first runs; its HasValue works as the marker that the
        /// backup panel has already been drawn.
        /// </summary>
        private Nullable<bool>              m_bSupport = null;
        /// <summary>
        /// Thread-pool timer: the first tick comes after 500 ms and then one every 5000 ms. Its
        /// callback only sets m_bTimeToFresh.
        /// </summary>
        private System.Threading.Timer      m_MyRefreshTimer;
        private PowerUsageProvider          m_PSMIf;
        /// <summary>
        /// Last power-monitor status. It starts as Error1, which no refresh branch assigns, so the
        /// first RefreshPSMExpander call always reloads the controls.
        /// </summary>
        private enumGenericStatus           m_statusPSM;
        private ISBNHULogger                m_logger;
        /// <summary>
        /// Local feature set, read once per refresh pass and passed to PlatformSKU.IsUsageAvailable
        /// by the USB and security panels.
        /// </summary>
        private int                         m_nSku;
        bool                                m_bSupportAntiSpyware; // only Win7 or newer supports anti-spyware
        private                             bool m_bInitialized = false;
        /// <summary>
        /// Worker running CheckAMTSetupThreadProc; null means no poll is running. The Start and
        /// Stop methods change this field, m_bCheckAMTSetup and the event together under
        /// m_objCheckAMTSetupThreadLocker.
        /// </summary>
        private Thread m_CheckAMTSetupThread               = null; 
        private object m_objCheckAMTSetupThreadLocker      = new object();
        private bool m_bCheckAMTSetup                      = true;
        /// <summary>
        /// Written by the AMT setup worker thread, then read on the UI thread by
        /// UpdateConfigAmtGrid after the worker posts to the Dispatcher.
        /// </summary>
        private AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult m_eToLaunchAmtToolResult; 
        private AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode m_eToLaunchAmtToolErrorCode; 
        /// <summary>
        /// Created signalled, so the first WaitOne in the worker returns at once. Stop sets it
        /// again to cut the five-second wait short; because it auto-resets, each Set wakes only one
        /// wait.
        /// </summary>
        private AutoResetEvent m_ExitCheckAMTSetupEvent    = new AutoResetEvent(true);        
        /// <summary>
        /// Set by RefreshSSTConfiguration after an import. It makes the next RefreshSSTExpander
        /// pass reload the controls even when the configuration it reads looks unchanged, and
        /// disable Apply.
        /// </summary>
        private bool m_bChangedByImport                    = false;
        // Check AMT Provision Preconditions
        private Thread m_CheckAMTProvisionPreConditionsThread = null; 
        /// <summary>
        /// Same pattern as the AMT setup worker: the locker guards the thread field, the bool ends
        /// the loop, and the event wakes a pending wait.
        /// </summary>
        private object m_objCheckAMTProvisionPreConditionsThreadLocker = new object();
        private bool m_bCheckAMTProvisionPreConditions                 = true;        
        /// <summary>
        /// Backoff for the amtNotEnable case: the short interval doubles after each use while it is
        /// below the long one (600000 ms). Both are fields, so the grown interval carries over when
        /// the worker is stopped and started again.
        /// </summary>
        int m_nCheckAMTProvisionPreConditionsShortInterval = 5000;
        int m_nCheckAMTProvisionPreConditionsLongInterval = 600000;
        private AutoResetEvent m_ExitCheckAMTProvisionPreConditionsEvent = new AutoResetEvent(true);  
        // END: Check AMT Provision Preconditions

        public PageMyComputer()
        {
            // InitializeComponent must come first. It creates the named controls that
            // InitializePage and the handlers use, and it can already raise
            // comboBox_SelectionChanged, which is why that handler tests its controls for null.
            InitializeComponent();

            // If ME setup UI is disabled along with MyComputer, we should not init MyComputer
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-MyComputer", "{0}", "Instructor of PageMyComputer()");
            // The page is always constructed, but panels and workers start only when the My
            // Computer view is enabled; otherwise the Loaded handler checks again later.
            if (WindowMain.GetMainWindow().IsMyComputerEnabled())
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-MyComputer", "{0}", "Call InitializePage()");
                InitializePage();
                // Start code to check if AMT has been configured by ITD
                StartCheckAMTSetupThread();
                // Start code to check conditions to launch amt provision tool
                StartCheckAMTProvisionPreConditions();
            }

            // Hooked whatever the enabled check said, so Loaded can initialize a page that was
            // disabled at construction, and Unloaded stops the setup poll whenever the page leaves
            // the tree.
            this.Loaded += new System.Windows.RoutedEventHandler(PageMyComputer_Loaded);
            this.Unloaded += new System.Windows.RoutedEventHandler(PageMyComputer_Unloaded);
        }
        /// <summary>
        /// Starts the AMT setup poll only if none is running. The null test under the lock makes
        /// repeated calls from the constructor and from every Loaded event harmless. The flag is
        /// raised before Start so the new loop does not exit on its first test.
        /// </summary>
        private void StartCheckAMTSetupThread()
        {
            if (WindowMain.GetMainWindow().IsMyComputerEnabled())
            {
                lock (m_objCheckAMTSetupThreadLocker)
                {
                    if (m_CheckAMTSetupThread == null)
                    {
                        m_bCheckAMTSetup = true;
                        m_CheckAMTSetupThread = new Thread(new ThreadStart(CheckAMTSetupThreadProc));
                        m_CheckAMTSetupThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Asks the poll to end without waiting for it: it clears the flag, sets the event to wake
        /// a pending wait, and drops the thread reference so UpdateConfigAmtGrid ignores results
        /// still queued on the Dispatcher. The thread finishes its current query before it sees the
        /// flag.
        /// </summary>
        private void StopCheckAMTSetupThread()
        {
            lock (m_objCheckAMTSetupThreadLocker)
            {
                if (m_CheckAMTSetupThread != null)
                {
                    m_bCheckAMTSetup = false;
                    m_ExitCheckAMTSetupEvent.Set();
                    m_CheckAMTSetupThread = null;
                }
            }
        }

        /// <summary>
        /// Each pass asks whether the setup tool should launch, stores the result and error code in
        /// fields, posts AmtConfiguredByITDChangedOnUIThreadProc to the UI thread, then waits up to
        /// 5 s on the exit event. The event starts signalled, so the second query follows the first
        /// at once. An exception skips the wait, so the next query starts immediately.
        /// </summary>
        private void CheckAMTSetupThreadProc()
        {
            while (m_bCheckAMTSetup)
            {
                try
                {
                    m_eToLaunchAmtToolResult =  AmtProvHelper.AmtGeneralHelper.IsLaunchAmtTool(false, ref m_eToLaunchAmtToolErrorCode);
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-MyComputer.xaml.cs", "Current is ToLaunchAmtTool state: {0}", m_eToLaunchAmtToolResult.ToString());
                    AmtConfiguredByITDChangedOnUIThread dlg = new AmtConfiguredByITDChangedOnUIThread(AmtConfiguredByITDChangedOnUIThreadProc);
                    // BeginInvoke queues the UI update and returns, so the worker never blocks on
                    // the UI thread and the controls are touched only there.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, dlg);
                    m_ExitCheckAMTSetupEvent.WaitOne((Int32)5000, false);
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-MyComputer.xaml.cs", "CheckAmtStatusThreadProc check IsAmtCofiguredByITD exception: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Runs on every Loaded, for example when the user navigates back to the page.
        /// InitializePage is guarded by m_bInitialized, and the setup poll that Unloaded stopped is
        /// restarted here. The provisioning precondition worker is not restarted here.
        /// </summary>
        private void PageMyComputer_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (WindowMain.GetMainWindow().IsMyComputerEnabled())
            {
                InitializePage();
                StartCheckAMTSetupThread();
            }
        }

        /// <summary>
        /// Only the setup poll stops on unload. The precondition worker keeps running until
        /// OnITDExit or OnLocalSetupDisabled(true).
        /// </summary>
        private void PageMyComputer_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            StopCheckAMTSetupThread();
        }

        /// <summary>
        /// Stops both background workers; neither Stop method waits for its thread to end.
        /// </summary>
        public void OnITDExit()
        {
            StopCheckAMTSetupThread();
            // Stop code to check conditions to launch amt provision tool
            StopCheckAMTProvisionPreConditions();
        }
        /// <summary>
        /// Run when the main window is about to load for the first time
        /// </summary>
        private void InitializePage()
        {
            // One-time setup guarded by m_bInitialized, because both the constructor and Loaded
            // call it. The providers and data sources are created before the timer and the
            // Rendering hook, so no refresh can run against missing objects.
            if (!m_bInitialized)
            {
                if (m_Instance == null)
                {
                    m_Instance = this;
                }
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-MyComputer", "{0}", "m_Instance is available");

                // initialize components
                MyUSBBlockingExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking;
                MyHDBackupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_DataBackupRestore;
                MySSTExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv;
                MyPowerMonitorExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_Usage_PowerMonitor;
                // A major version of 6 or above enables the anti-spyware rows in
                // EnableDisableSSTComponents. Below that, the rows are shown but kept disabled and
                // unchecked.
                m_bSupportAntiSpyware = Environment.OSVersion.Version.Major >= 6; // only Win 7 or later can support anti-spyware
                m_ComlianceRuleEngine = ComplianceRuleEngine.GetEngine();
                // initialize table base
                m_dsMyAmtSetupExpanderHeader = new ExpanderMPDataSource();
                m_dsMyUSBExpanderHeader = new ExpanderMPDataSource();
                m_dsMyBckExpanderHeader = new ExpanderMPDataSource();
                m_dsMyPMExpanderHeader = new ExpanderMPDataSource();
                m_dsMySSTExpanderHeader = new ExpanderMPDataSource();
                // Only the AMT setup expander is bound here; the other four expanders get their
                // DataContext inside their own refresh methods.
                MyAmtSetupExpander.DataContext = m_dsMyAmtSetupExpanderHeader;


                // Configure Security application monitor
                buttonApplySST.IsEnabled = false;
                // Apply starts disabled, and Error1 marks that no status has been seen yet, which
                // forces the first RefreshSSTExpander pass to load the controls.
                m_statusSST = enumGenericStatus.Error1;
                // set up SST config
                m_configSST = SATConfiguration.GetConfiguration();

                // Configure USB blocking
                m_USBIf = WindowMain.GetMainWindow().GetUSBIf();
                // The four group root boxes start checked and the all-devices root unchecked. The
                // root handlers below collapse or show the stackPanel that has the same numeric
                // suffix, so the groups start folded.
                checkBoxRoot16383.IsChecked = false;
                checkBoxRoot525.IsChecked   = true;
                checkBoxRoot160.IsChecked   = true;
                checkBoxRoot10322.IsChecked = true;
                checkBoxRoot5376.IsChecked  = true;
                buttonApplyUSB.IsEnabled    = false;

                // Configure power monitor
                buttonApplyPSM.IsEnabled = false;
                m_IMSIf = new IntelMSTProvider();
                // m_PSMIf provides both the service test and the configuration for the power
                // panel. Error1 forces its first refresh to load the controls.
                m_PSMIf = new PowerUsageProvider();
                m_statusPSM = enumGenericStatus.Error1;
                m_bTimeToFresh = false;
                // The callback runs on a thread-pool thread, so it only sets a flag. The Rendering
                // hook that follows fires once per frame on the UI thread, and RefreshGraph
                // returns quickly unless that flag is up, so the heavy provider calls run about
                // every five seconds.
                m_MyRefreshTimer = new System.Threading.Timer(new TimerCallback(SetRefreshFlag), null, 500, 5000);
                m_logger = ISBNHULogger.GetLogger();
                // hook up the refresh event
                CompositionTarget.Rendering += RefreshGraph;

                // Set after the timer and Rendering hook exist, so Loaded and later calls skip
                // this whole block and never create a second timer or a second hook.
                m_bInitialized = true;
            }
        }
        public static PageMyComputer GetMyComputerPage()
        {
            return m_Instance;
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. It must not touch controls, which is why it only
        /// raises the flag. The state argument is always null here.
        /// </summary>
        public void SetRefreshFlag(object state)
        {
            m_logger.Log(ISBNHULogLevel.Verbose, "My Network Page", "Refresh Status Start");
            m_bTimeToFresh = true;
            m_logger.Log(ISBNHULogLevel.Verbose, "My Network Page", "Refresh Status End");
        }
        /// <summary>
        /// Per-frame handler. Before initialization it retries setup while the view is enabled.
        /// Afterwards, when the timer flag is up, it refreshes the four panels in order and then
        /// clears the flag.
        /// </summary>
        protected void RefreshGraph(object sender, EventArgs e)
        {
            if (!m_bInitialized)
            {
                if (WindowMain.GetMainWindow().IsMyComputerEnabled())
                {
                    InitializePage();
                }
            }
            else if (m_bTimeToFresh)
            {
                //To get better user experience, we have to separately to get local SKU. Two reasons:
                //1. Subsequent functions including other functions, but they are time consuming and affect MC UI
                //2. DM will return null when local SKU is zero because no local SKU information is available yet.
                m_nSku = InventoryQueryEngine.GetLocalAmtFeatureSet();
                // The SKU read just above is shared by the USB and security refreshes, so it must
                // be read before them.
                RefreshUSBExpander();
                RefreshBckExpander();
                RefreshPSMExpander();
                RefreshSSTExpander();
                m_bTimeToFresh = false;
            }
        }
        // USB blocking
        private void RefreshUSBExpander()
        {
             // Status rules: a usage error from the SKU check shows red (service not started) or
             // not supported. Otherwise the status word from m_USBIf picks green (configured and
             // monitoring), red (configured, not monitoring) or yellow (not configured). The
             // editable policy is reloaded only when that status word changes.
             MyUSBBlockingExpander.DataContext = m_dsMyUSBExpanderHeader;

             // if usage is disabled, do no configuration

            PSkuErrorCode psec = PlatformSKU.IsUsageAvailable(m_nSku, ITDUsage.USBBlocking);
            if ( psec != PSkuErrorCode.NoError)
            {
                if (psec == PSkuErrorCode.ITDServiceNotStarted)
                {
                    // A service that has not started is shown as not running, and all three detail
                    // elements are collapsed, including the text set just before.
                    m_dsMyUSBExpanderHeader.HeaderColorRating = enumGenericColorRating.Red;
                    m_dsMyUSBExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_NotRunning;
                    textUSBUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_Generic_WSNA;
                    textUSBUnsupported.Visibility = Visibility.Collapsed;
                    buttonMCLearnMoreNAUSB.Visibility = Visibility.Collapsed;
                    stackpanelUSBConfigUI.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_dsMyUSBExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                    m_dsMyUSBExpanderHeader.HeaderKeyInfoProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_USBBlocking);  

                    // Any other SKU error means the usage is unsupported here, so the explanation
                    // text and its learn-more button are shown and the config panel is hidden.
                    textUSBUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_NotSupport;
                    textUSBUnsupported.Visibility = Visibility.Visible;
                    buttonMCLearnMoreNAUSB.Visibility = Visibility.Visible;
                    stackpanelUSBConfigUI.Visibility = Visibility.Collapsed;
                }
            }
            else // Configure USB if it is available
            {
                MyUSBBlockingExpander.IsEnabled = true;

                if (m_USBIf != null)
                {
                    UInt32 dwUSBStatus = m_USBIf.IsMonitoringEnabled();

                     // Example: status 0x11 passes both tests and shows green; 0x10 passes only
                     // this one and shows red.
                     if ((dwUSBStatus & USB_CONFIGURED) == USB_CONFIGURED)  
                    {
                        if ((dwUSBStatus & USB_MONITORING) == USB_MONITORING)
                        {
                            m_dsMyUSBExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                            m_dsMyUSBExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_Running;
                            textUSBUnsupported.Visibility = Visibility.Collapsed;
                            buttonMCLearnMoreNAUSB.Visibility = Visibility.Collapsed;
                            stackpanelUSBConfigUI.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            m_dsMyUSBExpanderHeader.HeaderColorRating = enumGenericColorRating.Red;
                            m_dsMyUSBExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_NotRunning;
                            textUSBUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_Generic_WSNA;
                            textUSBUnsupported.Visibility = Visibility.Collapsed;
                            buttonMCLearnMoreNAUSB.Visibility = Visibility.Collapsed;
                            stackpanelUSBConfigUI.Visibility = Visibility.Collapsed;
                        }

                        // Reloads only when the status word has changed since the last reload, so
                        // the five-second refresh does not overwrite unsaved check-box edits.
                        // Without monitoring, the device panel and both radio buttons are locked.
                        // With monitoring, the radios are unlocked and the panel state follows
                        // POLICY_DISABLE as set by RefreshUSBConfiguration.
                        if (m_iUSBFlag != dwUSBStatus)
                        {
                            RefreshUSBConfiguration();
                            m_iUSBFlag = dwUSBStatus;
                            if ((dwUSBStatus & USB_MONITORING) != USB_MONITORING)
                            {
                                EnableDisableUSBComponents(false);
                                radioButtonUSBBlockingDisable.IsEnabled = false;
                                radioButtonUSBBlockingEnable.IsEnabled = false;
                            }
                            else
                            {
                                radioButtonUSBBlockingDisable.IsEnabled = true;
                                radioButtonUSBBlockingEnable.IsEnabled = true;
                            }
                        }
                    }
                    else
                    {
                        // Not configured: shown yellow with the config panel visible, but the
                        // policy is not read, so the check boxes keep whatever they held.
                        m_dsMyUSBExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                        m_dsMyUSBExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_NotConfigured;
                        textUSBUnsupported.Visibility = Visibility.Collapsed;
                        buttonMCLearnMoreNAUSB.Visibility = Visibility.Collapsed;
                        stackpanelUSBConfigUI.Visibility = Visibility.Visible;
                    }
                }

                {
                    textUSBUnsupported.Visibility = Visibility.Collapsed;
                    buttonMCLearnMoreNAUSB.Visibility = Visibility.Collapsed;
                    stackpanelUSBConfigUI.Visibility = Visibility.Visible;
                }
            } 
        }

        /// <summary>
        /// Public so other code can force a reload. It reads the policy, redraws every box and
        /// radio from it, then sets the panel state from POLICY_DISABLE. Apply is disabled last:
        /// setting IsChecked in code also raises Checked and Unchecked, and the item handlers
        /// enable Apply, so this order leaves it off.
        /// </summary>
        public void RefreshUSBConfiguration()
        {
            if (m_USBIf != null)
            {
                m_dwUSBPolicy = m_USBIf.GetBlockPolicy();
                RefreshUSBCheckBoxItemStatus();
                if ((m_dwUSBPolicy & POLICY_DISABLE) != 0)
                    EnableDisableUSBComponents(false);
                else
                    EnableDisableUSBComponents(true);
                buttonApplyUSB.IsEnabled = false;
            }

            return;
        }

        private void radioButtonUSBBlockingDisable_Checked(object sender, RoutedEventArgs e)
        {
            // Sets only the top bit, so the device selection survives and re-enabling restores it.
            // Apply is enabled because the local copy now differs from what was read.
            m_dwUSBPolicy |= POLICY_DISABLE;
            EnableDisableUSBComponents(false);
            buttonApplyUSB.IsEnabled = true;
        }

        private void radioButtonUSBBlockingEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Clears bit 31 and keeps the fourteen device bits unchanged.
            m_dwUSBPolicy &= ~POLICY_DISABLE;
            EnableDisableUSBComponents(true);
            buttonApplyUSB.IsEnabled = true;
        }
        /// <summary>
        /// True when all devices are selected (box true) or only some are (null, the indeterminate
        /// state set by RefreshUSBCheckBoxGroupStatusV2). False only when none are selected.
        /// </summary>
        private bool IsSelectUSBBlockingDevice()
        {
            if (checkBoxUSB16383.IsChecked == true || checkBoxUSB16383.IsChecked == null)
                return true;
            return false;
        }
        /// <summary>
        /// Derives the panel name from the sender's name: checkBoxRoot525 loses its 12-character
        /// prefix, leaving 525, and stackPanel525 is collapsed. A StackPanel with that name must
        /// exist, because FindName returns null when it finds no match.
        /// </summary>
        private void checkBoxRootNode_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string s = cb.Name;
            s = s.Remove(0, 12); //length of "checkBoxRoot".
            string s2 = "stackPanel" + s;
            StackPanel sp = (StackPanel)this.FindName(s2);
            sp.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Mirror of the Checked handler: unchecking a root box shows the same stackPanel again.
        /// RefreshUSBCheckBoxGroupStatusV2 unchecks a root when its group is mixed, which opens
        /// that group's panel.
        /// </summary>
        private void checkBoxRootNode_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string s = cb.Name;
            s = s.Remove(0, 12); //length of "checkBoxRoot".
            string s2 = "stackPanel" + s;
            StackPanel sp = (StackPanel)this.FindName(s2);
            sp.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// The sender's name carries its mask. Removing the 11-character prefix from checkBoxUSB32
        /// leaves 32, the DISK_DEVICE bit; checkBoxUSB525 yields the whole entertainment group, so
        /// one handler serves single devices and groups alike. The suffix must be a decimal number,
        /// or Convert.ToUInt32 throws FormatException. The redraw afterwards brings the group boxes
        /// into line.
        /// </summary>
        private void checkBoxItem_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string s = cb.Name;
            s = s.Remove(0, 11);    //length of "checkBoxUSB".
            UInt32 u = System.Convert.ToUInt32(s);
            m_dwUSBPolicy |= u;
            buttonApplyUSB.IsEnabled = true;
            RefreshUSBCheckBoxItemStatus();
        }
        /// <summary>
        /// Same decoding, but it clears the bits. Unchecking checkBoxUSB160 removes DISK_DEVICE and
        /// SMARTCARD_DEVICE in one step, so a policy of 0xA0 becomes 0.
        /// </summary>
        private void checkBoxItem_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            string s = cb.Name;
            s = s.Remove(0, 11);    //length of "checkBoxUSB".
            UInt32 u = System.Convert.ToUInt32(s);
            m_dwUSBPolicy &= ~u;
            buttonApplyUSB.IsEnabled = true;
            RefreshUSBCheckBoxItemStatus();
        }
        /// <summary>
        /// Redraws from m_dwUSBPolicy. The loop shifts u from 1 up to 0x2000 over fourteen steps
        /// and checks each checkBoxUSB box, named with the decimal value of u, whose bit is set.
        /// The groups are redrawn after the single boxes, and the radio pair follows the top bit.
        /// </summary>
        public void RefreshUSBCheckBoxItemStatus()
        {
            UInt32 u = 0x00000001;
            for (int i = 0; i < 14; i++)
            {
                string s = "checkBoxUSB" + u.ToString();
                CheckBox cb = (CheckBox)this.FindName(s);
                if (0x00 != (m_dwUSBPolicy & u))
                    cb.IsChecked = true;
                else
                    cb.IsChecked = false;
                u = u << 1;
            }
            // The group boxes must come after the item boxes, so that their three-state value
            // reflects the final per-device values.
            RefreshUSBCheckBoxGroupStatusAll();

            // Updates Disable/Enable radiobutton according to policy state
            if ((m_dwUSBPolicy & POLICY_DISABLE) == POLICY_DISABLE)
            {
                radioButtonUSBBlockingDisable.IsChecked = true;
                radioButtonUSBBlockingEnable.IsChecked = false;
            }
            else
            {
                radioButtonUSBBlockingDisable.IsChecked = false;
                radioButtonUSBBlockingEnable.IsChecked = true;
            }
        }

        private void RefreshUSBCheckBoxGroupStatusAll()
        {
            RefreshUSBCheckBoxGroupStatusV2(GROUP_ENTERTAINMENT, checkBoxUSB525, checkBoxRoot525);
            RefreshUSBCheckBoxGroupStatusV2(GROUP_STORAGE, checkBoxUSB160, checkBoxRoot160);
            RefreshUSBCheckBoxGroupStatusV2(GROUP_OFFICE, checkBoxUSB10322, checkBoxRoot10322);
            RefreshUSBCheckBoxGroupStatusV2(GROUP_OTHER, checkBoxUSB5376, checkBoxRoot5376);
            RefreshUSBCheckBoxGroupStatusV2(GROUP_ALL, checkBoxUSB16383, null);
        }

        /// <summary>
        /// Three outcomes per group. No bits of dwBitMask set gives false. All bits set, so that
        /// ~policy &amp; mask is zero, gives true. A mix gives null and unchecks the root, which
        /// reveals the member boxes. Example with the storage mask 0xA0: a policy of 0x20 sets only
        /// disk, so the box shows indeterminate. The all-devices group passes a null root.
        /// </summary>
        private void RefreshUSBCheckBoxGroupStatusV2(UInt32 dwBitMask, CheckBox cbUSB, CheckBox cbRoot)
        {
            if (0x00000000 == (m_dwUSBPolicy & dwBitMask))
                cbUSB.IsChecked = false;
            else if (0x00000000 == ((~m_dwUSBPolicy) & dwBitMask))
                cbUSB.IsChecked = true;
            else
            {
                if (null != cbRoot)
                    cbRoot.IsChecked = false;
                cbUSB.IsChecked = null;
            }
        }
        /// <summary>
        /// Disabling the panel greys every device box but keeps its checked state, so the selected
        /// bits stay visible while blocking is off.
        /// </summary>
        private void EnableDisableUSBComponents(bool bEnable)
        {
             USBBlockingDeviceConfigPanel.IsEnabled = bEnable;
        }
        /// <summary>
        /// Apply sequence: register the activation task, then call SetBlockPolicy with 0 as the
        /// second argument, repeating while the provider reports CsApiBusy and the user picks
        /// retry. On ignore, or when no busy status came back, the policy is sent again with 1 and
        /// the result is shown. Cancel skips the second call and leaves Apply enabled.
        /// </summary>
        private void ButtonUSBApply_Click(object sender, RoutedEventArgs e)
        {
            if (m_USBIf != null)
            {
                USBActivation();  // set runOnce to enable Master agent launch on ITD boot
                bool bTry = false;
                bool bIgnore = true;
                ProviderStatus RtnVal = ProviderStatus.Success;

                do
                {
                     // Only CsApiBusy is handled inside the loop; any other status ends the loop
                     // and leads to the second call.
                     RtnVal = m_USBIf.SetBlockPolicy(m_dwUSBPolicy, 0);
                    if (RtnVal == ProviderStatus.CsApiBusy)
                    {
                        DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedTitle
                                                                                                                , iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedWarning
                                                                                                                , iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedCancel
                                                                                                                , iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedIgnore
                                                                                                                , iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedRetry);
                        dlg.ShowDialog();
                        // DialogResultEx true is read as retry, DialogResult true as ignore, and
                        // false as cancel. If the dialog closes with neither set, bTry and bIgnore
                        // keep their earlier values: on the first pass that means go on to the
                        // second call, and after a retry it means try again.
                        if (dlg.DialogResultEx == true)
                        {
                            bTry = true;
                            bIgnore = false;
                        }
                        else if (dlg.DialogResult == true)
                        {
                            bTry = false;
                            bIgnore = true;
                        }
                        else if (dlg.DialogResult == false)
                        {
                            bTry = false;
                            bIgnore = false;
                        }
                    }
                    else
                    {
                        bTry    = false;
                        bIgnore = true;
                    }
                } while (bTry == true);

                if (bIgnore == true)
                {
                    // The second call passes 1. A sche_mask_in_use result is shown as an internal
                    // error; any other result is shown as success, after which Apply is disabled
                    // and the local discovery data is refreshed.
                    if (ProviderStatus.sche_mask_in_use == m_USBIf.SetBlockPolicy(m_dwUSBPolicy, 1))
                    {
                        DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_ConnectedTitle, iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_InternalError, false, false);
                        dlg.ShowDialog();
                    }
                    else
                    {
                        DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_MC_USB_Success, false, true);
                        dlg.ShowDialog();
                        buttonApplyUSB.IsEnabled = false;
                        //干掉缓存让它重新读
                        DiscoveryEngine.GetManager().RefreshLocal();
                    } 

                    // Forces the next rendered frame to refresh the panels instead of waiting for
                    // the timer.
                    m_bTimeToFresh = true;
                }
            }
        }
        /// <summary>
        /// If USB blocking is activated/deactivated, we need to quickly reflect to user
        /// </summary>
        public void USBActivation()
        {
            // Registers a USB-blocking activation task for this machine's UUID and runs activation
            // at once, but only when the Enable radio is checked; choosing Disable registers
            // nothing.
            if (m_USBIf != null)
            {
                if (this.radioButtonUSBBlockingEnable.IsChecked == true)
                {
                    BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");
                    NormalActivationTask task = new NormalActivationTask(ISBNHUUtility.GetLocalSystemUUID().ToString(), REGTYPE.REGTYPE_USBBLOCKING, null);
                    activationManager.RegisterTask(task);
                    activationManager.ActivationNow();
                }
            }
        }
        private void RefreshBckExpander()
        {
            // Same procedure for ME9 support transitional and ME9 support target. This page has been the same since DB1 to complete this quite smoothly.
            bool isNewValue = true;
            // isCallUITimes is true only on the first call, when m_bSupport gets its value. Later
            // calls skip the drawing below, so the backup panel is drawn once and the timer never
            // updates it.
            bool isCallUITimes = false;
            if (!m_bSupport.HasValue)
            {
                MyHDBackupExpander.DataContext = m_dsMyBckExpanderHeader;
                isCallUITimes = true;
                m_bSupport = isNewValue;
            }
            if (isCallUITimes)
            {
                if (m_bSupport.Value)
                {
                    m_dsMyBckExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                    m_dsMyBckExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_BackupRestore_KeyMsg_Ready, iSBNetworkHealthUtility.Properties.Resources.String_Usage_DataBackupRestore);
                    MyHDBackupUnsupportedText.Visibility = Visibility.Collapsed;
                    MyHDBackupSupportedPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    m_dsMyBckExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                    m_dsMyBckExpanderHeader.HeaderKeyInfoProperty = string.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_BackupRestore_KeyMsg_NotSupport, iSBNetworkHealthUtility.Properties.Resources.String_Usage_DataBackupRestore);

                    MyHDBackupSupportedPanel.Visibility = Visibility.Collapsed;
                    MyHDBackupUnsupportedText.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Starts the OS backup tool chosen by the major version: 5 runs ntbackup.exe, 6 runs
        /// sdclt.exe, and any other major version starts nothing. A Win32Exception, such as a
        /// missing executable, is shown in a message box; other exceptions are not caught here.
        /// </summary>
        private void ButtonBckLaunch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OperatingSystem OSInfo = System.Environment.OSVersion;
                long nMajor = OSInfo.Version.Major;
                switch (nMajor)
                {
                    case 5: /* XP */
                        FsRedirector.StartProcess("ntbackup.exe");
                        break;
                    case 6:
                        FsRedirector.StartProcess("sdclt.exe");
                        break;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                MessageBox.Show(ex.Message, iSBNetworkHealthUtility.Properties.Resources.String_MC_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
            }
        }
        // Power on control
        private void RefreshPSMExpander()
        {
            // Three states in order of priority: service unavailable (red, controls locked), no
            // configuration (yellow, controls open for a first setup), configuration present
            // (green). The configuration is read before the service test. bRefresh is raised only
            // when the state differs from m_statusPSM, so the controls are reloaded only on a
            // change of state.
            bool bRefresh = false;
            MyPowerMonitorExpander.DataContext = m_dsMyPMExpanderHeader;


             PowerUsageConfigDataObject psObj = (PowerUsageConfigDataObject)m_PSMIf.GetConfiguration(null);

             if (!m_PSMIf.IsServiceAvailable())
            {
                m_dsMyPMExpanderHeader.HeaderColorRating = enumGenericColorRating.Red;
                m_dsMyPMExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_NotRunning;
                textPOMUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_Generic_WSNA;
                textPOMUnsupported.Visibility = Visibility.Visible;
                stackPanelPOMConfigUI.Visibility = Visibility.Collapsed;
                
                if(m_statusPSM != enumGenericStatus.NotAvailable)
                    bRefresh = true;
                m_statusPSM = enumGenericStatus.NotAvailable;

                EnableDisablePSMComponents(false);
                radioButtonPOMDisable.IsEnabled = false;
                radioButtonPOMEnable.IsEnabled = false;
            }
             else if(psObj== null)
            {
                m_dsMyPMExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                m_dsMyPMExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_NotConfigured;
                textPOMUnsupported.Visibility = Visibility.Collapsed;
                stackPanelPOMConfigUI.Visibility = Visibility.Visible;
                
                if(m_statusPSM != enumGenericStatus.NotConfigured)
                    bRefresh = true;
                m_statusPSM = enumGenericStatus.NotConfigured;
            }
             else
            {
                if(m_statusPSM != enumGenericStatus.Running)
                    bRefresh = true;
                m_dsMyPMExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                m_dsMyPMExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_Running;
                textPOMUnsupported.Visibility = Visibility.Collapsed;
                stackPanelPOMConfigUI.Visibility = Visibility.Visible;
                
                m_statusPSM = enumGenericStatus.Running;
            }

             // On a state change the controls are reloaded from the configuration just read;
             // nothing is loaded when it is null. A second service check then locks or unlocks the
             // radio pair.
             if (bRefresh == true)
            {
                 RefreshPowerConfiguration(psObj);

                 if (!m_PSMIf.IsServiceAvailable())
                 {
                     EnableDisablePSMComponents(false);
                     radioButtonPOMDisable.IsEnabled = false;
                     radioButtonPOMEnable.IsEnabled = false;
                 }
                 else
                 {
                     radioButtonPOMDisable.IsEnabled = true;
                     radioButtonPOMEnable.IsEnabled = true;
                 }
            }
        }
        /// <summary>
        /// Loads the power controls from a configuration; a null configuration leaves them
        /// untouched. Apply ends enabled only when the panel is NotConfigured, so the user can save
        /// the shown defaults as a first configuration.
        /// </summary>
        private void RefreshPowerConfiguration(PowerUsageConfigDataObject pucdObj)
        {
            if (pucdObj != null)
            {
                if (pucdObj.bhDef.isEnabled)
                {
                    radioButtonPOMDisable.IsChecked = false;
                    radioButtonPOMEnable.IsChecked = true;
                    EnableDisablePSMComponents(true);
                }
                else
                {
                    radioButtonPOMDisable.IsChecked = true;
                    radioButtonPOMEnable.IsChecked = false;
                    EnableDisablePSMComponents(false);
                }
                // Predefined types only check their radio button; the custom type also derives the
                // day range and the half-hour slots.
                switch (pucdObj.bhDef.hourType)
                {
                    case HVBizHourType.NormalBusinessHour:
                        radioButtonNormalBusinessHour.IsChecked = true;
                        break;
                    case HVBizHourType.ExtendedNormalBusinessHour:
                        radioButtonExtendedNormalBusinessHour.IsChecked = true;
                        break;
                    case HVBizHourType.NormalWeekendBusinessHour:
                        radioButtonNormalWeekendBusinessHour.IsChecked = true;
                        break;
                    case HVBizHourType.NormalWeekendExtendedBusinessHour:
                        radioButtonNormalWeekendExtendedBusinessHour.IsChecked = true;
                        break;
                    case HVBizHourType.CustomHourType:
                        radioButtonCustomHour.IsChecked = true;
                        // The start day is the first business day and the stop day the last, found
                        // by scanning from each end of the seven entries. With no business day at
                        // all, the defaults leave start at 6 and stop at 0.
                        int nMinIndex = 6;  //MON to SUN
                        int nMaxIndex = 0;
                        int nLatestStart = 0;   // record the latest start time available
                        int nLatestStop = 0;    // record the latest stop time available
                        for (int i = 0; i < 7; i++)
                        {
                            if (pucdObj.bhDef.bizDays[i].IsBizDay == true)
                            {
                                nMinIndex = i;
                                break;
                            }
                        }
                        for (int i = 6; i >= 0; i--)
                        {
                            if (pucdObj.bhDef.bizDays[i].IsBizDay == true)
                            {
                                nMaxIndex = i;
                                break;
                            }
                        }
                        comboBoxStartDay.SelectedIndex = nMinIndex;
                        comboBoxStopDay.SelectedIndex   = nMaxIndex;
                        // Combo indexes are half-hour slots: twice the hour, plus 2 when the
                        // minutes exceed 45 or plus 1 when they exceed 15, clamped to 0..47.
                        // Example: Start 8 with StartMin 40 gives 16 + 1 = 17 (08:30); StartMin 50
                        // gives 18 (09:00).
                        nLatestStart = 2 * pucdObj.bhDef.bizDays[comboBoxStartDay.SelectedIndex].Start;                        
                        if (nLatestStart < 0)
                            nLatestStart = 0;
                        if (pucdObj.bhDef.bizDays[comboBoxStartDay.SelectedIndex].StartMin > 45)
                            nLatestStart += 2;
                        else if (pucdObj.bhDef.bizDays[comboBoxStartDay.SelectedIndex].StartMin > 15)
                            nLatestStart += 1;
                        if (nLatestStart > 47)
                            nLatestStart = 47;
                        comboBoxStartHour.SelectedIndex = nLatestStart;
                        // The stop slot uses the same rounding and clamp, then is raised to the
                        // start slot if it is lower. Example: End 23 with EndMin 50 gives 46 + 2 =
                        // 48, clamped to 47; a stop of 10 against a start of 17 becomes 17.
                        nLatestStop = 2 * pucdObj.bhDef.bizDays[comboBoxStopDay.SelectedIndex].End;                        
                        if (nLatestStop < 0)
                            nLatestStop = 0;
                        if (pucdObj.bhDef.bizDays[comboBoxStopDay.SelectedIndex].EndMin > 45)
                            nLatestStop += 2;
                        else if (pucdObj.bhDef.bizDays[comboBoxStopDay.SelectedIndex].EndMin > 15)
                            nLatestStop += 1;
                        if (nLatestStop > 47)
                            nLatestStop = 47;
                        if (nLatestStop < nLatestStart)
                            nLatestStop = nLatestStart;
                        comboBoxStopHour.SelectedIndex = nLatestStop;
                        break;
                }
                if (m_statusPSM == enumGenericStatus.NotConfigured)
                    buttonApplyPSM.IsEnabled = true;
                else
                    buttonApplyPSM.IsEnabled = false;
            }
        }

        /// <summary>
        /// Public wrapper that reads the current configuration from m_PSMIf and loads it into the
        /// controls, for callers outside the timer refresh.
        /// </summary>
        public void RefreshPowerConfiguration()
        {
            if (m_PSMIf != null)
            {
                 PowerUsageConfigDataObject pucdObj = (PowerUsageConfigDataObject)m_PSMIf.GetConfiguration(null);
                 RefreshPowerConfiguration(pucdObj);
            }
        }

        /// <summary>
        /// Custom hours unlock the day and hour combo boxes; any change of hour type enables Apply.
        /// </summary>
        private void radioButtonCustomHour_Checked(object sender, RoutedEventArgs e)
        {
            customOfficeHourSelectionPanel.IsEnabled = true;
            buttonApplyPSM.IsEnabled = true;
        }

        private void radioButtonPredefinedBusinessHour_Checked(object sender, RoutedEventArgs e)
        {
            customOfficeHourSelectionPanel.IsEnabled = false;
            buttonApplyPSM.IsEnabled = true;
        }

        /// <summary>
        /// Apply flow: read the stored configuration or build a default, copy the enable state and
        /// hour type from the radios, check and write custom ranges, then save, show success,
        /// refresh discovery and force the header green. Activation registration runs before the
        /// range checks, so it happens even when a check then returns early.
        /// </summary>
        private void ButtonPSMApply_Click(object sender, RoutedEventArgs e)
        {
            // NOTE:
            // 1. buttonApplyPSM.IsEnabled should always be TRUE if we reach inside this function
            // 2. If changes are made to PageMyComputer.xaml, the code in this function will likely need to be changed as well
             PowerUsageConfigDataObject psObj = (PowerUsageConfigDataObject)m_PSMIf.GetConfiguration(null);
             PSMActivation();  // set runOnce to enable Master agent launch on ITD boot
            if (psObj == null)
            {
                // Without a stored configuration, a NormalBusinessHour definition is built as the
                // base that the radio values are written onto.
                psObj = new PowerUsageConfigDataObject();
                psObj.bhDef = new HVBizHourDef(HVBizHourType.NormalBusinessHour, 1, 7);
            }

            // Set enable/disable
            if (radioButtonPOMDisable.IsChecked == true)
            {
                psObj.bhDef.isEnabled = false;
            }
            else
            {
                psObj.bhDef.isEnabled = true;
            }

            // Determine whether user has selected a predefined/custom business hour (business hour type)
            HVBizHourType bhType = HVBizHourType.NormalBusinessHour;

            if (radioButtonNormalBusinessHour.IsChecked == true)
            {
                bhType = HVBizHourType.NormalBusinessHour;
            }
            else if (radioButtonExtendedNormalBusinessHour.IsChecked == true)
            {
                bhType = HVBizHourType.ExtendedNormalBusinessHour;
            }
            else if (radioButtonNormalWeekendBusinessHour.IsChecked == true)
            {
                bhType = HVBizHourType.NormalWeekendBusinessHour;
            }
            else if (radioButtonNormalWeekendExtendedBusinessHour.IsChecked == true)
            {
                bhType = HVBizHourType.NormalWeekendExtendedBusinessHour;
            }
            else if (radioButtonCustomHour.IsChecked == true)
            {
                bhType = HVBizHourType.CustomHourType;
            }
            else
            {
                // predefined business hours as default
                bhType = HVBizHourType.NormalBusinessHour;
            }

            // Custom ranges: every day from the start index to the stop index is a business day,
            // and all seven days get the same times. Combo indexes convert back with /2 for the
            // hour and %2*30 for the minutes, so index 17 gives 8:30. This inverts the rounding in
            // RefreshPowerConfiguration, so 8:40 loaded and saved again becomes 8:30.
            if (bhType == HVBizHourType.CustomHourType) // Custom business hours
            {
                psObj.bhDef.hourType = HVBizHourType.CustomHourType;
                //Validation that Start < Stop
                if (comboBoxStartDay.SelectedIndex > comboBoxStopDay.SelectedIndex)
                {
                    MessageBox.Show(iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_ValidationDayError, iSBNetworkHealthUtility.Properties.Resources.String_MC_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                    return;
                }
                if (comboBoxStartHour.SelectedIndex > comboBoxStopHour.SelectedIndex)
                {
                    MessageBox.Show(iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_ValidationHourError, iSBNetworkHealthUtility.Properties.Resources.String_MC_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                    return;
                }

                int nStartDayIndex = comboBoxStartDay.SelectedIndex;
                int nStopDayIndex = comboBoxStopDay.SelectedIndex;
                int nStartHourIndex = comboBoxStartHour.SelectedIndex / 2;
                int nStartMinIndex = (comboBoxStartHour.SelectedIndex % 2) * 30;
                int nStopHourIndex = comboBoxStopHour.SelectedIndex / 2;
                int nStopMinIndex = (comboBoxStopHour.SelectedIndex % 2) * 30;
                for (int i = 0; i < 7; i++)
                {
                    if (i >= nStartDayIndex && i <= nStopDayIndex)
                    {
                        psObj.bhDef.bizDays[i].IsBizDay = true;
                        psObj.bhDef.bizDays[i].Start = nStartHourIndex;
                        psObj.bhDef.bizDays[i].StartMin = nStartMinIndex;
                        psObj.bhDef.bizDays[i].End = nStopHourIndex;
                        psObj.bhDef.bizDays[i].EndMin = nStopMinIndex;
                    }
                    else
                    {
                        // Days outside the range are flagged as not business days but still carry
                        // the chosen times.
                        psObj.bhDef.bizDays[i].IsBizDay = false;
                        psObj.bhDef.bizDays[i].Start = nStartHourIndex;
                        psObj.bhDef.bizDays[i].StartMin = nStartMinIndex;
                        psObj.bhDef.bizDays[i].End = nStopHourIndex;
                        psObj.bhDef.bizDays[i].EndMin = nStopMinIndex;
                    }
                }
            }
            else // Predefined business hours
            {
                // Predefined types let SetBizHourType fill the day table.
                psObj.bhDef.SetBizHourType(bhType);
            }

            // Set to policy and send to DM regardless
             m_PSMIf.SetConfiguration(null, psObj);

            // Always indicate success for now
            DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_MC_POM_Success, false, true);

            dlg.ShowDialog();
            //干掉缓存让它重新读
            DiscoveryEngine.GetManager().RefreshLocal();
            // The header is set green directly instead of waiting for RefreshPSMExpander.
            // m_statusPSM is left unchanged, so if it was not Running the next refresh sees a
            // state change and reloads the controls from the saved configuration.
            m_dsMyPMExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
            m_dsMyPMExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_Running;
            buttonApplyPSM.IsEnabled = false;
        }
        public void PSMActivation()  // to quickly activate powerusage monitoring 
        {
 
                // Same pattern as USBActivation, for the power-usage task: only the Enable radio
                // triggers registration.
                if (this.radioButtonPOMEnable.IsChecked == true)
                {
                    BaseActivationManager activationManager = MasterActivationManager.GetActivationManager("ITD");   // find current aciton manager
                    NormalActivationTask task = new NormalActivationTask(ISBNHUUtility.GetLocalSystemUUID().ToString(), REGTYPE.REGTYPE_POWERUSAGE, null);   // register power usage monitor task
                    activationManager.RegisterTask(task);   // update reg file
                    activationManager.ActivationNow();  // updating it now otherwise service won't fetch newly added task until next boot
                }
            }
        #region Expanders
        /// <summary>
        /// Scrolls the viewer so the top of the expanded expander meets the top of the viewer. Both
        /// points are converted to screen coordinates and their difference is added to the offset:
        /// an expander at screen Y 420, a viewer at 300 and an offset of 50 give 170. The
        /// expander's name then picks the reference banner subkey; unknown names pass an empty
        /// string.
        /// </summary>
        private void MyComputerUsageExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander me = (Expander)sender;
            Point ptCtrl = new Point(0, 0);
            Point ptSender = me.PointToScreen(ptCtrl);
            Point ptScreen = scrollViewer1.PointToScreen(ptCtrl);
            double diff_Y = ptSender.Y - ptScreen.Y;
            scrollViewer1.ScrollToVerticalOffset(scrollViewer1.VerticalOffset + diff_Y);
            string strSubKeyName = string.Empty;
            switch (me.Name)
            {
                case "MyUSBBlockingExpander":
                    strSubKeyName = ISVRefSubkey.USBBlocking;
                    break;
                case "MyHDBackupExpander":
                    strSubKeyName = ISVRefSubkey.BackupAndRestore;
                    break;
                case "MySSTExpander":
                    strSubKeyName = ISVRefSubkey.SoftwareHealthMonitor;
                    break;
                case "MyPowerMonitorExpander":
                    strSubKeyName = ISVRefSubkey.PowerOnMonitor;
                    break;
                default:
                    break;
            }
            WindowMain.GetMainWindow().UpdateISVReferenceBanner(strSubKeyName);
        }
        #endregion
        // Power Monitor Configuration
        private void radioButtonPOMDisable_Checked(object sender, RoutedEventArgs e)
        {
            // Disabling keeps the hour settings but greys them; Apply is enabled so the change can
            // be saved.
            buttonApplyPSM.IsEnabled = true;
            EnableDisablePSMComponents(false);
        }

        private void radioButtonPOMEnable_Checked(object sender, RoutedEventArgs e)
        {
            buttonApplyPSM.IsEnabled = true;
            EnableDisablePSMComponents(true);
            // Enabling with no hour type chosen selects normal business hours, so Apply always has
            // a type to save.
            if (IsSelectPOMPolicy() != true)
                radioButtonNormalBusinessHour.IsChecked = true;
        }

        /// <summary>
        /// True when any of the five hour-type radios is checked; the tests use != true, so a null
        /// value counts as unchecked.
        /// </summary>
        private bool IsSelectPOMPolicy()
        {
            bool bRtnVal = true;
            if (radioButtonNormalBusinessHour.IsChecked != true
                    && radioButtonExtendedNormalBusinessHour.IsChecked != true
                    && radioButtonNormalWeekendBusinessHour.IsChecked != true
                    && radioButtonNormalWeekendExtendedBusinessHour.IsChecked != true
                    && radioButtonCustomHour.IsChecked != true)
            {
                bRtnVal = false;
            }
            return bRtnVal;
        }

        /// <summary>
        /// Disabling greys only officeHourSelectionPanel and leaves the custom panel's own flag
        /// alone; enabling also sets the custom panel from the Custom radio. The cast of IsChecked
        /// to bool needs a non-null value.
        /// </summary>
        private void EnableDisablePSMComponents(bool bEnable)
        {
            //Disable/Enable the panel for naming first
            officeHourSelectionPanel.IsEnabled = bEnable;
            //But Disable/Enable the panel for office hour selection along with user inputs on Disable/Enable radiobuttons
            if (bEnable == true)
            {
                customOfficeHourSelectionPanel.IsEnabled = (bool)radioButtonCustomHour.IsChecked;
            }
        }
        
        /// <summary>
        /// Checks run only when the changed combo is a stop combo: stop day against start day, or
        /// stop hour against start hour. An invalid pair shows an error and returns without
        /// enabling Apply. Changing a start combo is never checked and just enables Apply.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            //Validation that Start < Stop
            if (comboBoxStartDay != null && comboBoxStopDay == cb) //Avoids error at course of calling InitializeComponent
            {
                if (comboBoxStartDay.SelectedIndex > comboBoxStopDay.SelectedIndex)
                {
                    MessageBox.Show(iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_ValidationDayError, iSBNetworkHealthUtility.Properties.Resources.String_MC_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                    return;
                }
                if(buttonApplyPSM != null)
                    buttonApplyPSM.IsEnabled = true;
            }            
            if (comboBoxStartHour != null && comboBoxStopHour == cb)
            {
                if (comboBoxStartHour.SelectedIndex > comboBoxStopHour.SelectedIndex)
                {
                    MessageBox.Show(iSBNetworkHealthUtility.Properties.Resources.String_MC_PSM_ValidationHourError, iSBNetworkHealthUtility.Properties.Resources.String_MC_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                    return;
                }
            }            
            if(buttonApplyPSM != null)
                buttonApplyPSM.IsEnabled = true;
        }

        // Software Security check
        private void checkBoxItem_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Runs before the click toggles the box. A checked box is first set to null, and the
            // ToggleButton toggle turns null into false, so a click takes a checked box straight
            // to unchecked and never to the indeterminate state.
            CheckBox cb = (CheckBox)sender;
            if (cb.IsChecked == true)
                cb.IsChecked = null;
        }

        /// <summary>
        /// Two-level decision. If the SKU check reports an error, the AMT error code or the service
        /// state picks an explanation and all controls are locked. Otherwise the stored
        /// configuration picks corrupted, not configured, running or not available. Each branch
        /// records m_statusSST, and the controls are reloaded only when that status changes, the
        /// configuration differs from m_cfgObjSST, or an import flagged a change.
        /// </summary>
        private void RefreshSSTExpander()
        {
            MySSTExpander.DataContext = m_dsMySSTExpanderHeader;
            PSkuErrorCode psec = PlatformSKU.IsUsageAvailable(m_nSku, ITDUsage.SoftwareHealthMonitor);
            if (psec != PSkuErrorCode.NoError)
            {
                if (psec == PSkuErrorCode.AMTError)
                {
                    AmtErrorCode amtErrorCode = PlatformSKU.GetAmtErrorCode(m_nSku);
                    // Every not-supported AMT error sets the same header and differs only in the
                    // explanation text and in whether the learn-more button shows. An unlisted
                    // code leaves the panel text as it was, while the lock-down after the switch
                    // still runs.
                    switch (amtErrorCode)
                    {
                        case AmtErrorCode.NoAMT:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_Unknown;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.AMTNotPresent:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_AMTNotPresent;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Visible;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.AMTOldVersion:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_AMTOldVersion;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Visible;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.NotB43:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_B43;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Visible;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.StaticIP:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_StaticIP;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.MEDriverNotPresent:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_MEDriverNotPresent;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.CouldNotConnectToLMS:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_LMS;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.AMTDisabled:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_AMTDisabled;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        case AmtErrorCode.NotConfigured:
                            {
                                m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                                m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_NotConfigured;

                                // Not configured is shown yellow rather than not supported. The
                                // text depends on the SKU read from HeciHelper, and the unknown
                                // text is used for a null SKU or an unlisted value.
                                HeciHelper hh = HeciHelper.GetHeciHelper();
                                if (hh.AmtSku != null)
                                {
                                    if (hh.AmtSku == AMTSKU.AMT)
                                    {
                                        textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_AMTNotConfigured;
                                    }
                                    else if (hh.AmtSku == AMTSKU.StdMgnt)
                                    {
                                        textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_StdMgntNotConfigured;
                                    }
                                    else if (hh.AmtSku == AMTSKU.Level3Upgrade)
                                    {
                                        textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_Level3UpgradeNotConfigured;
                                    }
                                    else
                                    {
                                        textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_UnknownNotConfigured;
                                    }
                                }
                                else
                                {
                                    textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_UnknownNotConfigured;
                                }
                                textSSTUnsupported.Visibility = Visibility.Visible;
                                buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                                stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                                m_statusSST = enumGenericStatus.NotConfigured;
                            }
                            break;
                        // A changed monitor password is also treated as not configured (yellow),
                        // with its own explanation.
                        case AmtErrorCode.MicrosoftAppMonPwdChanged:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_NotConfigured;

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_MonitorPwdChanged;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotConfigured;
                            break;
                        case AmtErrorCode.WirelessConnection:
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                            textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_NotSupport_WirelessConnection;
                            textSSTUnsupported.Visibility = Visibility.Visible;
                            buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                            stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                            m_statusSST = enumGenericStatus.NotAvailable;
                            break;
                        default:
                            break;
                    }
                }
                else if (psec == PSkuErrorCode.ITDServiceNotStarted)
                {
                    // A service that has not started reuses the not-supported header; its text is
                    // formatted with the service name and the product name.
                    m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                    m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                    textSSTUnsupported.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_ITDServiceNA, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITDService, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                    textSSTUnsupported.Visibility = Visibility.Visible;
                    buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                    stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                    m_statusSST = enumGenericStatus.NotAvailable;
                }

                // Runs for every SKU error, including codes that matched no branch above, so the
                // radios and rows stay locked while the usage is unavailable.
                radioButtonSHMDisable.IsEnabled = false;
                radioButtonSHMEnable.IsEnabled = false;
                EnableDisableSSTComponents(false);
            }
            else
            {
                // Reads the configuration from the shared SATConfiguration; a null result goes to
                // the final else and is shown as not available.
                SecurityAppMonitorConfigDataObject cfgObj = m_configSST.GetSecurityAppMonitorConfiguration() as SecurityAppMonitorConfigDataObject;
                bool bIsChanged = false;
                if (cfgObj != null)
                {
                    // A non-zero validId marks a configuration that cannot be used. It is shown as
                    // corrupted XML with everything locked, and m_cfgObjSST keeps its previous
                    // value.
                    if(cfgObj.validId != 0)
                    {
                        m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                        m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Usage_NotSupported, iSBNetworkHealthUtility.Properties.Resources.String_Usage_SoftwareHealthMonitor_Adv);

                        textSSTUnsupported.Text = iSBNetworkHealthUtility.Properties.Resources.String_Usage_SHM_Error_XMLCorrupted;
                        textSSTUnsupported.Visibility = Visibility.Visible;
                        buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                        stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                        m_statusSST = enumGenericStatus.NotAvailable;
                        radioButtonSHMDisable.IsEnabled = false;
                        radioButtonSHMEnable.IsEnabled = false;
                        EnableDisableSSTComponents(false);
                    }
                    else
                    {
                        // If the configuration object is null or the configuration object has been updated with newer configurations
                        if (m_cfgObjSST != null)
                            bIsChanged = !cfgObj.IsEqual(m_cfgObjSST);
                        else
                            bIsChanged = true;

                        // Update the backup configuration object
                        m_cfgObjSST = cfgObj;

                        // At this point m_cfgObjSST holds the new read and bIsChanged tells
                        // whether it differs from the previous one. The radios unlock for any
                        // usable configuration; whether the rows also unlock depends on
                        // bIsConfigured and bIsEnabled.
                        radioButtonSHMDisable.IsEnabled = true;
                        radioButtonSHMEnable.IsEnabled = true;
                        // update UI
                        if(m_cfgObjSST.bIsConfigured == false)
                        {
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_NotConfigured;
                            // Not configured clears both radios and locks the rows, but only when
                            // entering this state, so a radio the user picks is not reset by the
                            // next tick.
                            if( m_statusSST != enumGenericStatus.NotConfigured)
                            {
                                // set UI only once, whereby set False is like set True
                                // AKA no conflict at all
                                radioButtonSHMDisable.IsChecked = false;
                                radioButtonSHMEnable.IsChecked  = false;

                                EnableDisableSSTComponents(false);
                                // update member
                                m_statusSST = enumGenericStatus.NotConfigured;
                            }
                        }
                        else
                        {
                            m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                            m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_Running;
                            // Reloads when entering Running, when the stored configuration
                            // changed, or after an import; otherwise the user's unsaved choices
                            // stay. After an import Apply is disabled and the flag cleared, since
                            // the controls now match what was stored.
                            if( m_statusSST != enumGenericStatus.Running || bIsChanged == true || m_bChangedByImport == true)
                            {
                                // update member
                                m_statusSST = enumGenericStatus.Running;
                                if (m_cfgObjSST.bIsEnabled)
                                {
                                    radioButtonSHMDisable.IsChecked = false;
                                    radioButtonSHMEnable.IsChecked = true;
                                    EnableDisableSSTComponents(true);
                                }
                                else
                                {
                                    radioButtonSHMDisable.IsChecked = true;
                                    radioButtonSHMEnable.IsChecked = false;
                                    EnableDisableSSTComponents(false);
                                }

                                if (m_bChangedByImport == true)
                                {
                                    buttonApplySST.IsEnabled = false;
                                    m_bChangedByImport = false;
                                }
                             
                            }
                        }
                      
                        textSSTUnsupported.Visibility = Visibility.Collapsed;
                        buttonMCLearnMoreNASST.Visibility = Visibility.Collapsed;
                        stackpanelSSTConfigUI.Visibility = Visibility.Visible;
                    }

                }
                else
                {
                    // clear object
                    m_cfgObjSST = null;
                    // update UI
                    m_dsMySSTExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                    // With no configuration read, m_cfgObjSST is cleared first so the helpers show
                    // the not-available text, and the rows are reset only when entering
                    // NotAvailable.
                    m_dsMySSTExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_NotSupported;
                    if(m_statusSST != enumGenericStatus.NotAvailable)
                    {
                        radioButtonSHMDisable.IsChecked = true;
                        radioButtonSHMEnable.IsChecked  = false;

                        EnableDisableSSTComponents(false);
                        textSSTUnsupported.Visibility = Visibility.Visible;
                        buttonMCLearnMoreNASST.Visibility = Visibility.Visible;
                        stackpanelSSTConfigUI.Visibility = Visibility.Collapsed;
                        // update member
                        m_statusSST = enumGenericStatus.NotAvailable;
                    }
                }
            }
   
        }
        /// <summary>
        /// Does not refresh anything by itself; it marks the next RefreshSSTExpander pass to reload
        /// the controls even if the configuration it reads compares equal.
        /// </summary>
        public void RefreshSSTConfiguration()  // for import DCS 
        {
            m_bChangedByImport = true;
        }

        /// <summary>
        /// Any change to a row's check box enables Apply; nothing is written until Apply is
        /// clicked.
        /// </summary>
        private void checkBoxSST_Changed(object sender, RoutedEventArgs e)
        {
            buttonApplySST.IsEnabled = true;
        }

        /// <summary>
        /// Uses the ByUser variant, which changes only enabled state and names, so the row check
        /// marks the user set are kept.
        /// </summary>
        private void radioButtonSHMDisable_Checked(object sender, RoutedEventArgs e)
        {
            EnableDisableSSTComponentsByUser(false);
            buttonApplySST.IsEnabled = true;
        }

        private void radioButtonSHMEnable_Checked(object sender, RoutedEventArgs e)
        {
            EnableDisableSSTComponentsByUser(true);
            buttonApplySST.IsEnabled = true;
        }

        /// <summary>
        /// Draws the three rows from m_cfgObjSST, setting both their enabled state and their check
        /// marks. A row is live only when its entry exists, is available and IsReallyInstalled
        /// agrees. Otherwise its name shows the not-available text, it is locked, and its box shows
        /// the stored selection when an entry exists, else false. Anti-spyware also needs
        /// m_bSupportAntiSpyware; without it, an available entry shows its stored name but stays
        /// locked and unchecked.
        /// </summary>
        private void EnableDisableSSTComponents(bool bEnable)
        {
            if (m_cfgObjSST != null && m_cfgObjSST.Firewall != null && m_cfgObjSST.Firewall.bIsAvailable == true)
            {
                if (IsReallyInstalled(typeof(FirewallComplianceObject).ToString()) == true)
                {
                    textBlockSSTFirewallName.Text = m_cfgObjSST.Firewall.strFriendlyName;
                    textBlockSSTFirewallName.IsEnabled = bEnable;
                    checkBoxSSTFirewallEnable.IsEnabled = bEnable;
                    checkBoxSSTFirewallEnable.IsChecked = m_cfgObjSST.Firewall.bIsSelected;
                }
                else
                {
                    textBlockSSTFirewallName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                    textBlockSSTFirewallName.IsEnabled = false;
                    checkBoxSSTFirewallEnable.IsEnabled = false;
                    checkBoxSSTFirewallEnable.IsChecked = m_cfgObjSST.Firewall.bIsSelected;
                }
            }
            else
            {
                textBlockSSTFirewallName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                textBlockSSTFirewallName.IsEnabled = false;
                checkBoxSSTFirewallEnable.IsEnabled = false;
                if (m_cfgObjSST != null && m_cfgObjSST.Firewall != null)
                    checkBoxSSTFirewallEnable.IsChecked = m_cfgObjSST.Firewall.bIsSelected;
                else
                    checkBoxSSTFirewallEnable.IsChecked = false;
            }

            if (m_cfgObjSST != null && m_cfgObjSST.AntiVirus != null && m_cfgObjSST.AntiVirus.bIsAvailable == true)
            {
                if (IsReallyInstalled(typeof(AntiVirusComplianceObject).ToString()) == true)
                {
                    textBlockSSTAntiVirusName.Text = m_cfgObjSST.AntiVirus.strFriendlyName;
                    textBlockSSTAntiVirusName.IsEnabled = bEnable;
                    checkBoxSSTAntiVirusEnable.IsEnabled = bEnable;
                    checkBoxSSTAntiVirusEnable.IsChecked = m_cfgObjSST.AntiVirus.bIsSelected;
                }
                else
                {
                    textBlockSSTAntiVirusName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                    textBlockSSTAntiVirusName.IsEnabled = false;
                    checkBoxSSTAntiVirusEnable.IsEnabled = false;
                    checkBoxSSTAntiVirusEnable.IsChecked = m_cfgObjSST.AntiVirus.bIsSelected;
                }
            }
            else
            {
                textBlockSSTAntiVirusName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                textBlockSSTAntiVirusName.IsEnabled = false;
                checkBoxSSTAntiVirusEnable.IsEnabled = false;
                if (m_cfgObjSST != null && m_cfgObjSST.AntiVirus != null)
                    checkBoxSSTAntiVirusEnable.IsChecked = m_cfgObjSST.AntiVirus.bIsSelected;
                else
                    checkBoxSSTAntiVirusEnable.IsChecked = false;
            }

            if (m_cfgObjSST != null && m_cfgObjSST.AntiSpyware != null && m_cfgObjSST.AntiSpyware.bIsAvailable == true)
            {
                if (m_bSupportAntiSpyware == true)
                {
                    if (IsReallyInstalled(typeof(AntiSpywareComplianceObject).ToString()) == true)
                    {
                        textBlockSSTAntiSpywareName.Text = m_cfgObjSST.AntiSpyware.strFriendlyName;
                        textBlockSSTAntiSpywareName.IsEnabled = bEnable;
                        checkBoxSSTAntiSpywareEnable.IsEnabled = bEnable;
                        checkBoxSSTAntiSpywareEnable.IsChecked = m_cfgObjSST.AntiSpyware.bIsSelected;
                    }
                    else
                    {
                        textBlockSSTAntiSpywareName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                        textBlockSSTAntiSpywareName.IsEnabled = false;
                        checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                        checkBoxSSTAntiSpywareEnable.IsChecked = m_cfgObjSST.AntiSpyware.bIsSelected;
                    }
                }
                else
                {
                    textBlockSSTAntiSpywareName.Text = m_cfgObjSST.AntiSpyware.strFriendlyName;
                    textBlockSSTAntiSpywareName.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsChecked = false;
                }
            }
            else
            {
                textBlockSSTAntiSpywareName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                if (m_bSupportAntiSpyware == true)
                {
                    textBlockSSTAntiSpywareName.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                    if (m_cfgObjSST != null && m_cfgObjSST.AntiSpyware != null)
                        checkBoxSSTAntiSpywareEnable.IsChecked = m_cfgObjSST.AntiSpyware.bIsSelected;
                    else
                        checkBoxSSTAntiSpywareEnable.IsChecked = false;
                }
                else
                {
                    textBlockSSTAntiSpywareName.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Makes the same decisions as EnableDisableSSTComponents but never sets IsChecked, so
        /// switching the radios only greys or ungreys rows and keeps the user's marks.
        /// IsReallyInstalled runs again here, and each call makes a fresh SystemHealth query.
        /// </summary>
        private void EnableDisableSSTComponentsByUser(bool bEnable)
        {
            if (m_cfgObjSST != null && m_cfgObjSST.Firewall != null && m_cfgObjSST.Firewall.bIsAvailable == true)
            {
                if (IsReallyInstalled(typeof(FirewallComplianceObject).ToString()) == true)
                {
                    textBlockSSTFirewallName.Text = m_cfgObjSST.Firewall.strFriendlyName;
                    textBlockSSTFirewallName.IsEnabled = bEnable;
                    checkBoxSSTFirewallEnable.IsEnabled = bEnable;
                }
                else
                {
                    textBlockSSTFirewallName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                    textBlockSSTFirewallName.IsEnabled = false;
                    checkBoxSSTFirewallEnable.IsEnabled = false;
                }
            }
            else
            {
                textBlockSSTFirewallName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                textBlockSSTFirewallName.IsEnabled = false;
                checkBoxSSTFirewallEnable.IsEnabled = false;
            }

            if (m_cfgObjSST != null && m_cfgObjSST.AntiVirus != null && m_cfgObjSST.AntiVirus.bIsAvailable == true)
            {
                if (IsReallyInstalled(typeof(AntiVirusComplianceObject).ToString()) == true)
                {
                    textBlockSSTAntiVirusName.Text = m_cfgObjSST.AntiVirus.strFriendlyName;
                    textBlockSSTAntiVirusName.IsEnabled = bEnable;
                    checkBoxSSTAntiVirusEnable.IsEnabled = bEnable;
                }
                else
                {
                    textBlockSSTAntiVirusName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                    textBlockSSTAntiVirusName.IsEnabled = false;
                    checkBoxSSTAntiVirusEnable.IsEnabled = false;
                }
            }
            else
            {
                textBlockSSTAntiVirusName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                textBlockSSTAntiVirusName.IsEnabled = false;
                checkBoxSSTAntiVirusEnable.IsEnabled = false;
            }

            if (m_cfgObjSST != null && m_cfgObjSST.AntiSpyware != null && m_cfgObjSST.AntiSpyware.bIsAvailable == true)
            {
                if (m_bSupportAntiSpyware == true)
                {
                    if (IsReallyInstalled(typeof(AntiSpywareComplianceObject).ToString()) == true)
                    {
                        textBlockSSTAntiSpywareName.Text = m_cfgObjSST.AntiSpyware.strFriendlyName;
                        textBlockSSTAntiSpywareName.IsEnabled = bEnable;
                        checkBoxSSTAntiSpywareEnable.IsEnabled = bEnable;
                    }
                    else
                    {
                        textBlockSSTAntiSpywareName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                        textBlockSSTAntiSpywareName.IsEnabled = false;
                        checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                    }
                }
                else
                {
                    textBlockSSTAntiSpywareName.Text = m_cfgObjSST.AntiSpyware.strFriendlyName;
                    textBlockSSTAntiSpywareName.IsEnabled = false;
                    checkBoxSSTAntiSpywareEnable.IsEnabled = false;
                }
            }
            else
            {
                textBlockSSTAntiSpywareName.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_SWNA;
                textBlockSSTAntiSpywareName.IsEnabled = false;
                checkBoxSSTAntiSpywareEnable.IsEnabled = false;
            }
        }

        /// <summary>
        /// Defaults to true. The result turns false only when name checking is on, the OS query
        /// succeeds, the reported list parses at version 1.0 or 1.5, and that list is empty or has
        /// no entry matching the configured friendly name. Every other path, including an
        /// exception, returns true. Callers pass the type name and must already have a non-null
        /// m_cfgObjSST with the matching entry.
        /// </summary>
        private bool IsReallyInstalled(string strType)
        {
            bool bRtnVal = true;
            try
            {
                if (strType == (typeof(FirewallComplianceObject).ToString()))
                {
                    if (m_cfgObjSST.Firewall.bIsCheckName)
                    {
                        SystemHealth sh = new SystemHealth();
                        if (sh.GetBasicOSInfo() == true)
                        {
                            //exist securitycenter or not
                            string strSecurityCenterInfo = sh.GetSCFirewallAsset();
                            ComplianceBaseObject cboSecurity = ComplianceBaseObject.Deserialize(typeof(FirewallComplianceObject), strSecurityCenterInfo);
                            string strComplianceVersion = cboSecurity.GetVersion();
                            if (strComplianceVersion == "1.0" || strComplianceVersion == "1.5")
                            {
                                FirewallComplianceObject scCBase = cboSecurity as FirewallComplianceObject;

                                if (scCBase != null)
                                {
                                    if (scCBase.FirewallList != null && scCBase.FirewallList.Count > 0)
                                    {
                                        int nIndex = SecurityCenterComplianceRule.GetMostMatchedApplicationName(m_cfgObjSST.Firewall.strFriendlyName, scCBase.FirewallList, ApplicationType.Firewall);
                                        // The match result is an index into the reported list;
                                        // only an index inside 0..Count-1 counts as installed, and
                                        // any other value gives false.
                                        bRtnVal = (nIndex >= 0 && nIndex < scCBase.FirewallList.Count);
                                    }
                                    else
                                        bRtnVal = false;

                                }
                            }
                        }
                    }
                }
                else if (strType == typeof(AntiVirusComplianceObject).ToString())
                {
                    // Same sequence for antivirus, using the antivirus asset and its list.
                    if (m_cfgObjSST.AntiVirus.bIsCheckName)
                    {
                        // MSFT no longer counts of Windows Defender into compliance list
                        {
                            SystemHealth sh = new SystemHealth();

                            if (sh.GetBasicOSInfo() == true)
                            {
                                //exist securitycenter or not
                                string strSecurityCenterInfo = sh.GetSCAntiVirusAsset();
                                ComplianceBaseObject cboSecurity = ComplianceBaseObject.Deserialize(typeof(AntiVirusComplianceObject), strSecurityCenterInfo);
                                string strComplianceVersion = cboSecurity.GetVersion();

                                if (strComplianceVersion == "1.0" || strComplianceVersion == "1.5")
                                {
                                    AntiVirusComplianceObject scCBase = cboSecurity as AntiVirusComplianceObject;

                                    if (scCBase != null)
                                    {
                                        if (scCBase.AntiViruseList != null && scCBase.AntiViruseList.Count > 0)
                                        {
                                            int nIndex = SecurityCenterComplianceRule.GetMostMatchedApplicationName(m_cfgObjSST.AntiVirus.strFriendlyName, scCBase.AntiViruseList, ApplicationType.AntiVirus);
                                            bRtnVal = (nIndex >= 0 && nIndex < scCBase.AntiViruseList.Count);
                                        }
                                        else
                                            bRtnVal = false;

                                    }

                                }
                            }
                        }
                    }
                }
                else if (strType == typeof(AntiSpywareComplianceObject).ToString())
                {
                    // Same sequence for anti-spyware. The SST row helpers call this only when
                    // m_bSupportAntiSpyware is set.
                    if (m_cfgObjSST.AntiSpyware.bIsCheckName)
                    {
                        // MSFT no longer counts of Windows Defender into compliance list
                        {
                            SystemHealth sh = new SystemHealth();
                            if (sh.GetBasicOSInfo() == true)
                            {
                                //exist securitycenter or not
                                string strSecurityCenterInfo = sh.GetSCAntiSpywareAsset();
                                ComplianceBaseObject cboSecurity = ComplianceBaseObject.Deserialize(typeof(AntiSpywareComplianceObject), strSecurityCenterInfo);
                                string strComplianceVersion = cboSecurity.GetVersion();
                                if (strComplianceVersion == "1.0" || strComplianceVersion == "1.5")
                                {
                                    AntiSpywareComplianceObject scCBase = cboSecurity as AntiSpywareComplianceObject;
                                    if (scCBase != null)
                                    {
                                        if (scCBase.AntiSpywareList != null && scCBase.AntiSpywareList.Count > 0)
                                        {
                                            int nIndex = SecurityCenterComplianceRule.GetMostMatchedApplicationName(m_cfgObjSST.AntiSpyware.strFriendlyName, scCBase.AntiSpywareList, ApplicationType.AntiSpyware);
                                            bRtnVal = (nIndex >= 0 && nIndex < scCBase.AntiSpywareList.Count);
                                        }
                                        else
                                            bRtnVal = false;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return bRtnVal;
        }

        /// <summary>
        /// Copies the radio into bIsEnabled and the check mark of each available row into
        /// bIsSelected, then saves; rows with a missing or unavailable entry keep their stored
        /// selection. m_cfgObjSST is used without a null test, so a configuration loaded by
        /// RefreshSSTExpander is required. On failure Apply stays enabled, and the next refresh
        /// finds the stored configuration differs from the edited copy and reloads the controls
        /// from it.
        /// </summary>
        private void ButtonSSTApply_Click(object sender, RoutedEventArgs e)
        {
            m_cfgObjSST.bIsEnabled = radioButtonSHMEnable.IsChecked == true;
            //Firewall
            if (m_cfgObjSST.Firewall != null && m_cfgObjSST.Firewall.bIsAvailable == true)
            {
                m_cfgObjSST.Firewall.bIsSelected = checkBoxSSTFirewallEnable.IsChecked == true;
            }
            //Antivirus
            if (m_cfgObjSST.AntiVirus != null && m_cfgObjSST.AntiVirus.bIsAvailable == true)
            {
                m_cfgObjSST.AntiVirus.bIsSelected = checkBoxSSTAntiVirusEnable.IsChecked == true;
            }
            //AntiSpyware
            if (m_cfgObjSST.AntiSpyware != null && m_cfgObjSST.AntiSpyware.bIsAvailable == true)
            {
                m_cfgObjSST.AntiSpyware.bIsSelected = checkBoxSSTAntiSpywareEnable.IsChecked == true;
            }

            if (m_configSST.SetSecurityAppMonitorConfiguration(string.Empty, string.Empty, m_cfgObjSST) == ErrorCodeCS.Success)
            {
                DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_Success, false, true);
                dlg.ShowDialog();
                buttonApplySST.IsEnabled = false;
                //干掉缓存让它重新读
                DiscoveryEngine.GetManager().RefreshLocal();
            }
            else
            {
                DialogGenericMsgBox dlg = new DialogGenericMsgBox(iSBNetworkHealthUtility.Properties.Resources.String_ProductName, iSBNetworkHealthUtility.Properties.Resources.String_MC_SST_Failure, false, true);
                dlg.ShowDialog();
            }
        }
        /// <summary>
        /// Maps the button to a help topic. The setup troubleshooting button is matched by its full
        /// name; other buttons by the text after the 17-character buttonMCLearnMore prefix,
        /// compared with the UsageCode constants. For example, buttonMCLearnMoreMS leaves MS; with
        /// no match, the main-page topic is used.
        /// </summary>
        private void buttonMCLearnMore_Clicked(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            if (bt != null)
            {
                string strName = bt.Name;
                uint uHelpIndex = (uint)HelpIndex.HELP_MyComputer_MainPage;
                if (strName == "MyAmtSetupTroubleshooting")
                {
                    uHelpIndex = (uint)HelpIndex.HELP_MyComputer_ManageabilitySetupTroubleshooting;
                }
                else
                {
                    strName = strName.Remove(0, 17);    // "buttonMCLearnMore".Length
                    if (strName == UsageCode.USBBlocking)
                    {
                        uHelpIndex = (uint)HelpIndex.HELP_MyComputer_USBDeviceBlocking;
                    }
                    else if (strName == UsageCode.BackupAndRestore)
                    {
                        uHelpIndex = (uint)HelpIndex.HELP_MyComputer_HardDriveBackupRestore;
                    }
                    else if (strName == UsageCode.SoftwareHealthMonitor)
                    {
                        uHelpIndex = (uint)HelpIndex.HELP_MyComputer_SoftwareHealthMonitor;
                    }
                    else if (strName == UsageCode.PowerOnMonitor)
                    {
                        uHelpIndex = (uint)HelpIndex.HELP_MyComputer_PowerOnTracker;
                    }
                    else if (strName == UsageCode.ManageabilitySetup)
                    {
                        uHelpIndex = (uint)HelpIndex.HELP_MyComputer_ManageabilitySetup;
                    }

                }

                // WindowInteropHelper supplies the Win32 handle of the main window, which the help
                // call takes as the owner of the help window.
                IntPtr h = (new WindowInteropHelper(Application.Current.MainWindow)).Handle;
                
                // Pass the user guide file name only
                ISBNetworkHealthUtility.Help.ShowHtmlHelp(h, (uint)ISBNetworkHealthUtility.Help.IMSS_HELP_CONTEXT, uHelpIndex, iSBNetworkHealthUtility.Properties.Resources.String_UserGuideFilename);
            }
        }

        /// <summary>
        /// Runs the button's text as a process through FsRedirector, so each such button's Content
        /// must hold the command to start; an empty string starts nothing.
        /// </summary>
        private void buttonMCLearnMoreNA_Clicked(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            string strCommand = bt.Content as string;
            if (strCommand != string.Empty)
            {
                FsRedirector.StartProcess(strCommand);
            }
        }

        /// <summary>
        /// Launch failures are caught and dropped, so a failed start shows no message and writes no
        /// log entry.
        /// </summary>
        private void MyAmtSetupButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                CommonUtility.LanuchAmtProvWizard("");
            }
            catch
            {
            }
        }
        #region CheckAMTSetupThread
        /// <summary>
        /// Signature the setup worker uses to post AmtConfiguredByITDChangedOnUIThreadProc through
        /// the Dispatcher.
        /// </summary>
        public delegate void AmtConfiguredByITDChangedOnUIThread();
        /// <summary>
        /// Runs on the UI thread and wraps UpdateConfigAmtGrid, so a failure is logged at Debug
        /// level instead of escaping into the Dispatcher.
        /// </summary>
        public void AmtConfiguredByITDChangedOnUIThreadProc()
        {
            try
            {
                UpdateConfigAmtGrid();
            }
            catch (Exception e)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, "UI-MyComputer.xaml.cs", "UpdateConfigAmtGrid Exception: {0}", e.ToString());
            }

        }

        /// <summary>
        /// Ignores posted results once the poll has been stopped, because Stop nulls the thread
        /// field, so results queued before Stop are dropped here. Otherwise it maps the last result
        /// and error code onto the setup panel. The official AMT name becomes the header; when it
        /// equals the backup product name, a generic manageability header is used instead.
        /// </summary>
        private void UpdateConfigAmtGrid()
        {
            if (m_CheckAMTSetupThread != null)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-MyComputer.xaml.cs", "UpdateConfigAmtGrid -- m_eToLaunchAmtToolResult: {0}; m_eToLaunchAmtToolErrorCode: {1}", m_eToLaunchAmtToolResult, m_eToLaunchAmtToolErrorCode);
                buttonMCLearnMoreMS.ToolTip = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_LearMore_Tooltip, AMTCommonUtility.GetOfficialLocalAmtName(false));
                HeciHelper hh = HeciHelper.GetHeciHelper();
                string strThisAmtName = AMTCommonUtility.GetOfficialAmtName(hh.AmtSku, true);
                string strThisAmtNameLowerCase = strThisAmtName;
                // The lower-case variant goes inside description sentences. Only the backup name
                // has a separate lower-case resource; other names are used as they are.
                if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                {
                    strThisAmtNameLowerCase = iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup_LowerCase;
                }


                switch (m_eToLaunchAmtToolResult)
                {
                    // In provisioning: the button is shown but disabled, and the header is yellow.
                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.inProvisioning:
                        MyAmtSetupUsage.Visibility = Visibility.Visible;
                        MyAmtSetupButton.IsEnabled = false;
                        MyAmtSetupButton.Visibility = Visibility.Visible;
                        MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;
                        m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                        if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                        {
                            MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                            m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityBeforeProvision;
                        }
                        else
                        {
                            MyAmtSetupExpander.Header = strThisAmtName;
                            m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_BeforeProvision, strThisAmtName);
                        }
                        // Without access to My Network, the description switches to a privileges
                        // message and the poll stops, so this text stays until the page is loaded
                        // again.
                        if (WindowMain.GetMainWindow().IsMyNetworkEnabled() == true)
                        {
                            MyAmtSetupDes.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_InProvision, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITD_ProvisionTool, strThisAmtNameLowerCase);
                        }
                        else
                        {
                            MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_SP_UserPrivilege_AccessToBoth;
                            StopCheckAMTSetupThread();
                        }
                        break;
                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.launch:
                        MyAmtSetupUsage.Visibility = Visibility.Visible;
                        MyAmtSetupButton.Visibility = Visibility.Visible;
                        MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;
                        m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                        // Launch state: the button is enabled only when a reflector exists;
                        // without one the description switches to the no-reflector text. In both
                        // cases the poll stops when My Network is disabled.
                        if (AMTCommonUtility.IsReflectorExist())
                        {
                            MyAmtSetupButton.IsEnabled = true;
                            if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                            {
                                MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityBeforeProvision;
                            }
                            else
                            {
                                MyAmtSetupExpander.Header = strThisAmtName;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_BeforeProvision, strThisAmtName);
                            }
                            if (WindowMain.GetMainWindow().IsMyNetworkEnabled() == true)
                            {
                                MyAmtSetupDes.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_BeforeProvision, iSBNetworkHealthUtility.Properties.Resources.String_ProductName_ITD_ProvisionTool, strThisAmtNameLowerCase);
                            }
                            else
                            {
                                MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_SP_UserPrivilege_AccessToBoth;
                                StopCheckAMTSetupThread();
                            }
                        }
                        else // No reflector available yet
                        {
                            MyAmtSetupButton.IsEnabled = false;
                            if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                            {
                                MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityBeforeProvision;
                            }
                            else
                            {
                                MyAmtSetupExpander.Header = strThisAmtName;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_BeforeProvision, strThisAmtName);
                            }
                            if (WindowMain.GetMainWindow().IsMyNetworkEnabled() == true)
                            {
                                MyAmtSetupDes.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_BeforeProvisionNoReflector, strThisAmtNameLowerCase, iSBNetworkHealthUtility.Properties.Resources.String_ProductName);
                            }
                            else
                            {
                                MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_SP_UserPrivilege_AccessToBoth;
                                StopCheckAMTSetupThread();
                            }
                        }
                        break;
                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.notSure:
                        // Not sure: a generalProvisionOk code keeps the setup button available;
                        // any other code hides it and shows the troubleshooting element instead.
                        if (m_eToLaunchAmtToolErrorCode == AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.generalProvisionOk)
                        {
                            MyAmtSetupUsage.Visibility = Visibility.Visible;
                            MyAmtSetupButton.IsEnabled = true;
                            MyAmtSetupButton.Visibility = Visibility.Visible;
                            MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;
                            m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                            if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                            {
                                MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityGeneralProvisionOk;
                            }
                            else
                            {
                                MyAmtSetupExpander.Header = strThisAmtName;
                                m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_GeneralProvisionOk, strThisAmtName);
                            }
                            MyAmtSetupDes.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_GeneralProvisionOk, strThisAmtNameLowerCase);
                        }
                        else
                        {
                            MyAmtSetupUsage.Visibility = Visibility.Visible;
                            MyAmtSetupButton.Visibility = Visibility.Hidden;
                            MyAmtSetupTroubleshooting.Visibility = Visibility.Visible;
                            m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                            MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                            m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_Manageability;
                            MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_Manageability;
                        }
                        break;
                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.noLaunch:
                        {
                            // No launch: amtInfoNoAvailable and privisionedByIsv leave the panel
                            // as it was drawn before; provisionedByItd shows green; noAmtDriver
                            // hides the whole usage. B43BeforeUpgrade and amtVersionNotSupport
                            // show their text and stop the poll, so those states are final.
                            switch (m_eToLaunchAmtToolErrorCode)
                            {
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.amtInfoNoAvailable:
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.privisionedByIsv:
                                    break;
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.provisionedByItd:
                                    MyAmtSetupUsage.Visibility = Visibility.Visible;
                                    MyAmtSetupButton.IsEnabled = false;
                                    MyAmtSetupButton.Visibility = Visibility.Visible;
                                    MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;
                                    m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                                    if (strThisAmtName == iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_Backup)
                                    {
                                        MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                                        m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityAfterProvision;
                                        MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_ManageabilityAfterProvision;
                                    }
                                    else
                                    {
                                        MyAmtSetupExpander.Header = strThisAmtName;
                                        m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_AfterProvision, strThisAmtName);
                                        MyAmtSetupDes.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_AfterProvision, strThisAmtName);
                                    }
                                    break;
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.noAmtDriver:
                                    MyAmtSetupUsage.Visibility = Visibility.Collapsed;
                                    break;
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.B43BeforeUpgrade:
                                    MyAmtSetupUsage.Visibility = Visibility.Visible;
                                    MyAmtSetupButton.IsEnabled = false;
                                    MyAmtSetupButton.Visibility = Visibility.Visible;
                                    MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;
                                    m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                                    m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_KeyMsg_B43BeforeUpgrade;
                                    MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_ProductName_AMT_IntelLevelIIIManageability;
                                    MyAmtSetupDes.Text = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Des_B43BeforeUpgrade;
                                    StopCheckAMTSetupThread();
                                    break;
                                case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.amtVersionNotSupport:

                                    MyAmtSetupUsage.Visibility = Visibility.Visible;
                                    MyAmtSetupButton.IsEnabled = false;
                                    MyAmtSetupButton.Visibility = Visibility.Visible;
                                    MyAmtSetupTroubleshooting.Visibility = Visibility.Hidden;

                                    m_dsMyAmtSetupExpanderHeader.HeaderColorRating = enumGenericColorRating.NotSupport;
                                    m_dsMyAmtSetupExpanderHeader.HeaderKeyInfoProperty = "Not supported";

                                    MyAmtSetupExpander.Header = iSBNetworkHealthUtility.Properties.Resources.String_MC_AmtSetup_Header_Manageability;
                                    MyAmtSetupDes.Text = "Not supported AMT version";
                                    StopCheckAMTSetupThread();
                                    break;
                                default:
                                    break;
                            }

                        }
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion
        /// <summary>
        /// true stops the provisioning precondition worker; false starts it again, which still
        /// requires both views to be enabled and the permission setting not to be cancel.
        /// </summary>
        public void OnLocalSetupDisabled(bool bDisabled)
        {
            if (bDisabled == true)
            {
                StopCheckAMTProvisionPreConditions();
            }
            else
            {
                // Before ME SU adn provisioing is done, page my network will be greyed out. Need to restart check amt tool launch condition in the thread after the settings are applied tothe system
                StartCheckAMTProvisionPreConditions();
            }
        }

        #region CheckAMTProvisionPreConditions
        // refer OS Start
        private void StartCheckAMTProvisionPreConditions()
        {
            // Starts the precondition worker only when both My Computer and My Network are enabled
            // and the stored ProvisionAmtPermissioin is not cancel in any letter case. When the
            // worker ends by itself, its thread field stays set, so later Start calls do nothing
            // until Stop clears it.
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "{0}", "Start A routine thread to check if need to launch amt provision tool");
            if (WindowMain.GetMainWindow().IsMyComputerEnabled() == true && WindowMain.GetMainWindow().IsMyNetworkEnabled() == true)
            {
                UISetting sett = new UISetting();
                if (sett.ProvisionAmtPermissioin.ToLower() != "cancel") // if user cancelled provision last time, will not start  the thread to check the conditions
                {
                    lock (m_objCheckAMTProvisionPreConditionsThreadLocker)
                    {
                        if (m_CheckAMTProvisionPreConditionsThread == null)
                        {
                            m_bCheckAMTProvisionPreConditions = true;
                            m_CheckAMTProvisionPreConditionsThread = new Thread(new ThreadStart(CheckAMTProvisionPreConditionsThreadProc));
                            m_CheckAMTProvisionPreConditionsThread.Start();
                        }
                    }
                }


            }
        }

        /// <summary>
        /// Clears the flag, wakes any pending wait and forgets the thread without joining it. A
        /// check already in progress still completes and may still post to the UI thread.
        /// </summary>
        private void StopCheckAMTProvisionPreConditions()
        {
            lock (m_objCheckAMTProvisionPreConditionsThreadLocker)
            {
                if (m_CheckAMTProvisionPreConditionsThread != null)
                {
                    m_bCheckAMTProvisionPreConditions = false;
                    m_ExitCheckAMTProvisionPreConditionsEvent.Set();
                    m_CheckAMTProvisionPreConditionsThread = null;
                }
            }
        }
        /// <summary>
        /// State machine: each pass waits (0 ms at first, then the chosen timeout, or until Stop
        /// sets the event), then either queries the tool state or, once AMT has been found, only
        /// checks for the reflector every 5 s. Launch with a version and a reflector posts to the
        /// UI thread and ends; noLaunch, inProvisioning and provisioned states end; unknown states
        /// retry at the long interval of 600000 ms.
        /// </summary>
        private void CheckAMTProvisionPreConditionsThreadProc()
        {
            AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode eToLaunchAmtToolErrorCode = AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.ok;
            // The initial values matter only for the exit log, which reports ok if the loop ends
            // before any query.
            AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult eToLaunchAmtToolResult = AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.launch;
            int timeout = 0;
            string strAmtVerion = string.Empty;
            // Switches the loop from full queries to reflector-only polling once a launchable AMT
            // with a version has been seen.
            bool bFindAmtBefore = false;
            DiscoveryEngine eng = DiscoveryEngine.GetManager();

            while (m_bCheckAMTProvisionPreConditions)
            {
                try
                {
                    if (bFindAmtBefore == true)
                    {
                        timeout = 5000;
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "{0}", "Finding reflector ...");
                    }
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "CheckAMTProvisionPreConditionsOnUIThreadProc - Wait for m_ExitCheckAMTProvisionPreConditionsEvent, time out is: {0}", timeout.ToString());
                    // The event starts signalled and auto-resets on each wait, so a Stop issued
                    // during a query makes the next wait return at once, and the loop then sees
                    // the cleared flag.
                    m_ExitCheckAMTProvisionPreConditionsEvent.WaitOne((Int32)timeout, false);
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "{0}", "CheckAMTProvisionPreConditionsOnUIThreadProc - m_ExitCheckAMTProvisionPreConditionsEvent signaled");
                    if (bFindAmtBefore == false)
                    {
                        eToLaunchAmtToolResult = AmtProvHelper.AmtGeneralHelper.IsLaunchAmtTool(false /* just tool, not read UI agin*/, ref eToLaunchAmtToolErrorCode);
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "CheckAMTProvisionPreConditionsOnUIThreadProc - IsLaunchAmtTool: {0}; eToLaunchAmtToolErrorCode: {1}", eToLaunchAmtToolResult.ToString(), eToLaunchAmtToolErrorCode.ToString());

                        switch (eToLaunchAmtToolResult)
                        {
                            case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.launch:
                                // An empty version is treated as not ready and retried after the
                                // long interval. A non-empty one is kept for the UI call and
                                // switches the loop to reflector polling.
                                strAmtVerion = AmtProvHelper.AmtGeneralHelper.GetAmtVersion();
                                if (string.IsNullOrEmpty(strAmtVerion))
                                {
                                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "UI-SystemTray", "CheckAMTProvisionPreConditionsOnUIThreadProc - {0}", "AmtProvUtility.enumToLaunchAmtToolResult is launch, but AMT version is empty");
                                    timeout = m_nCheckAMTProvisionPreConditionsLongInterval;
                                }
                                else
                                {
                                    bFindAmtBefore = true;
                                    if (AMTCommonUtility.IsReflectorExist())
                                    {
                                        CheckAMTProvisionPreConditionsOnUIThread pdlg = new CheckAMTProvisionPreConditionsOnUIThread(CheckAMTProvisionPreConditionsOnUIThreadProc);
                                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, pdlg, strAmtVerion);
                                        m_bCheckAMTProvisionPreConditions = false;
                                    }
                                }
                                break;
                            // No launch ends the worker at once, whatever the error code.
                            case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.noLaunch:
                                m_bCheckAMTProvisionPreConditions = false;
                                break;
                            case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.notSure:
                                switch (eToLaunchAmtToolErrorCode)
                                {
                                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.amtInfoNoAvailable:
                                        timeout = m_nCheckAMTProvisionPreConditionsLongInterval;
                                        break;
                                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.amtNotEnable:
                                        // Backoff: the timeouts run 5000, 10000, 20000, 40000,
                                        // 80000, 160000, 320000 and 640000 ms, then stay at
                                        // 640000, because doubling stops once the short interval
                                        // is no longer below 600000.
                                        timeout = m_nCheckAMTProvisionPreConditionsShortInterval;
                                        if (m_nCheckAMTProvisionPreConditionsShortInterval < m_nCheckAMTProvisionPreConditionsLongInterval)
                                        {
                                            m_nCheckAMTProvisionPreConditionsShortInterval = m_nCheckAMTProvisionPreConditionsShortInterval + m_nCheckAMTProvisionPreConditionsShortInterval;
                                        }
                                        break;
                                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.privisionedByIsv:
                                    // Provisioned by ISV or general provision ok need no tool, so
                                    // the worker ends.
                                    case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolErrorCode.generalProvisionOk:
                                        m_bCheckAMTProvisionPreConditions = false;
                                        break;
                                    default:
                                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Warning, "UI-SystemTray", "CheckAMTProvisionPreConditionsOnUIThreadProc - {0}", "AmtProvUtility.enumToLaunchAmtToolResult is notsure, but enumToLaunchAmtToolErrorCode is not noAmtDriver & amtInfoNoAvailable & amtNotEnable");
                                        timeout = m_nCheckAMTProvisionPreConditionsLongInterval;
                                        break;
                                }
                                break;
                            case AmtProvHelper.AmtGeneralHelper.enumToLaunchAmtToolResult.inProvisioning:
                                m_bCheckAMTProvisionPreConditions = false;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // After AMT has been found, only the reflector is polled, every 5 s; the
                        // stored version goes along with the UI call.
                        if (AMTCommonUtility.IsReflectorExist())
                        {
                            CheckAMTProvisionPreConditionsOnUIThread pdlg = new CheckAMTProvisionPreConditionsOnUIThread(CheckAMTProvisionPreConditionsOnUIThreadProc);
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, pdlg, strAmtVerion);
                            m_bCheckAMTProvisionPreConditions = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI-SystemTray", "CheckAMTProvisionPreConditionsThreadProc exception {0}", e.ToString());
                    // An exception before any timeout was chosen would otherwise retry after 0 ms;
                    // setting 5000 ms stops failures from spinning. A timeout that was already set
                    // is kept.
                    if (timeout == 0)
                    {
                        timeout = 5000;
                    }
                }
            }
            // thread exits
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose, "UI-SystemTray", "CheckAMTProvisionPreConditionsThreadProc exited because {0}", eToLaunchAmtToolErrorCode.ToString());
        }

        /// <summary>
        /// Signature used to post the AMT version string to the UI thread.
        /// </summary>
        private delegate void CheckAMTProvisionPreConditionsOnUIThread(string strAmtVersion);
        /// <summary>
        /// Runs on the UI thread and hands the AMT version to the tray icon object of the App,
        /// which continues the precondition handling there.
        /// </summary>
        private void CheckAMTProvisionPreConditionsOnUIThreadProc(string strAmtVersion)
        {
            // we believed when flow goes here, the previous provision must have been finished/cancelled
            ((App)App.Current).GetTrayIcon().CheckAMTProvisionPreConditionsOnUIThreadProc(strAmtVersion);
        }

        // refer OS End

        #endregion
    }
}

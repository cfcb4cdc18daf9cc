/*
 * Shows the state of network endpoints as horizontal filmstrips of toggle-button icons. There is a
 * discovery section, with pending (WIP) machines and a combined list of found and failed ones
 * (NCFG), and five compliance panes, each with a warning strip and, for three of them, a
 * not-supported strip. Engine callbacks and menu actions only set dirty flags. RefreshGraph runs
 * on every rendered frame and does all the work: it initializes the page lazily, then advances a
 * scroll animation, otherwise rebuilds the discovery section, otherwise rebuilds the compliance
 * panes. Before each rebuild the selected icon's usage ID and system ID are saved, and the
 * builders check whichever new icon matches them.
 */
namespace iSBNetworkHealthUtility
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Interop;
    using System.Threading;
    using System.ServiceProcess;

    using ISBNetworkHealthUtility;
    using MelsaVex.Helper.DataObject;
    using MelsaVex.Helper.Logger;
    using ISBNetworkHealthUtility.DataCache;

    /// <summary>
    /// wpf page for my network page
    /// </summary>
    public partial class PageMyNetwork : Page
    {
        #region Define constant

        /// <summary>
        /// Maximum number of successfully discovered endpoints copied into the NCFG list. When the
        /// capped count reaches this value, the "limit 25" text is shown.
        /// </summary>
        private const int iEndpointLimit = 25;
        /// <summary>
        /// Horizontal pitch of one icon in pixels. Icon i sits at left margin i*74+5, and a strip
        /// of n icons gets a canvas width of n*74.
        /// </summary>
        private const int iIconGridWidth = 74;
        /// <summary>
        /// Period of the animation timer in milliseconds. One scroll step can run per tick, so
        /// about 50 steps per second at most.
        /// </summary>
        private const int m_nTimerInternal = 20;
        private const int m_nShiftPeriod = 200;
        /// <summary>
        /// Pixels per animation step before scaling by the direction multiplier of ±4. Each step
        /// therefore moves the offset 28 pixels.
        /// </summary>
        private const int m_nShiftStepWidth = 7;

        #endregion

        #region Define member

        /// <summary>
        /// Set by the first constructed page and returned by GetMyNetworkPage. Pages constructed
        /// later do not replace it.
        /// </summary>
        static PageMyNetwork m_Instance;

        /// <summary>
        /// Created fresh for each animation in InitializeAnimation and disposed by RefreshGraph
        /// once the end offset is reached.
        /// </summary>
        Timer m_MyAnimationTimer;
        /// <summary>
        /// True while a scroll animation runs. It makes further arrow clicks do nothing and holds
        /// back both list rebuilds in RefreshGraph until the animation finishes.
        /// </summary>
        bool m_bTimerInUse;
        /// <summary>
        /// Set on the timer's thread-pool thread and cleared by RefreshGraph on the UI thread. Each
        /// timer tick allows at most one scroll step.
        /// </summary>
        bool m_bTimeToRefresh;
        /// <summary>
        /// -4 for a left shift and +4 for a right shift. It sets the total distance (four icon
        /// widths) and the sign and size of every step.
        /// </summary>
        double m_DirectionMultiplier;
        double m_CurrentOffest;
        double m_EndOffest;
        /// <summary>
        /// The scroll viewer the running animation moves. It is set once per animation so
        /// RefreshGraph knows which strip to scroll.
        /// </summary>
        ScrollViewer m_CurrentScrollViewer;


        /// <summary>
        /// Pending discovery entries. They are drawn with the dummy style and get no click handler
        /// or context menu.
        /// </summary>
        List<FilmstripIconDataSource> m_dslWIPList;
        /// <summary>
        /// Holds the capped successful entries first, then every failed entry. RefreshFilmstripNCFG
        /// relies on this order to decide which icons get the full context menu.
        /// </summary>
        List<FilmstripIconDataSource> m_dslNCFGList;
        /// <summary>
        /// Raw pending count. When it is zero the WIP expander is hidden.
        /// </summary>
        int m_nWIPCount;
        int m_nNCFGCount;
        /// <summary>
        /// Successful endpoint count, capped at iEndpointLimit. It is also read by RefreshUsageData
        /// to decide whether headers get a colour rating.
        /// </summary>
        int m_nSuccessCount;


        /// <summary>
        /// Header data object set as the USB expander's DataContext. RefreshUsageData writes its
        /// colour rating and key-info text.
        /// </summary>
        ExpanderMPDataSource m_dsUSBExpanderHeader;
        /// <summary>
        /// Violation entries followed by warning entries for USB blocking, rebuilt on every
        /// compliance refresh.
        /// </summary>
        List<FilmstripIconDataSource> m_dslUSBWarningList;
        /// <summary>
        /// Entries reported as not supported for USB blocking. A non-empty list shows the NA
        /// expander.
        /// </summary>
        List<FilmstripIconDataSource> m_dslUSBNAList;

        ExpanderMPDataSource m_dsBckExpanderHeader;
        List<FilmstripIconDataSource> m_dslBckWarningList;
        List<FilmstripIconDataSource> m_dslBckNAList;

        /// <summary>
        /// The network protection pane has a warning list only. Its refresh passes null for the
        /// not-supported list.
        /// </summary>
        ExpanderMPDataSource m_dsNPExpanderHeader;
        List<FilmstripIconDataSource> m_dslNPWarningList;

        ExpanderMPDataSource m_dsPSMExpanderHeader;
        List<FilmstripIconDataSource> m_dslPSMWarningList;
        List<FilmstripIconDataSource> m_dslPSMNAList;

        /// <summary>
        /// The hard-drive space pane also has no not-supported list.
        /// </summary>
        ExpanderMPDataSource m_dsHSUExpanderHeader;
        List<FilmstripIconDataSource> m_dslHSUWarningList;

        /// <summary>
        /// Compliance engine used to check each usage rule and to count known clients.
        /// </summary>
        ComplianceRuleEngine m_QueryEngine;
        /// <summary>
        /// Dirty flag for the five compliance panes. It is set by the inventory callback, by a
        /// friendly-name change and by a tile removal, and cleared after the panes are rebuilt.
        /// While it is set, SizeChanged skips the arrow-button update.
        /// </summary>
        bool m_bRefreshList;
        /// <summary>
        /// Dirty flag for the discovery section. It is set only by the discovery engine callback
        /// and cleared after a rebuild.
        /// </summary>
        bool m_bRefreshDiscoveryWIP;

        // WIP and I&CFG Groups
        ToggleButton m_btnCurrentSelectedIcon;

        /// <summary>
        /// Usage ID and system ID of the last selected icon, captured just before a rebuild. The
        /// filmstrip builders compare every new icon with this pair to restore the checked state.
        /// </summary>
        enumUsageListID m_enumCurrentUsageID;
        string m_strCurrentSystemID;

        // logger
        ISBNHULogger m_logger;

        // Determines if my network page is initialized
        bool m_bInitialized;
        #endregion

        /// <summary>
        /// The page starts uninitialized. If My Network is disabled at construction, RefreshGraph
        /// keeps retrying InitializePage on each frame until it becomes enabled.
        /// </summary>
        public PageMyNetwork()
        {
            // Only the first instance is registered, so later instances still get their own
            // handlers but are not returned by GetMyNetworkPage.
            if (m_Instance == null)
                m_Instance = this;
            InitializeComponent();

            // first time won't initialize
            m_bInitialized = false;
            if (WindowMain.GetMainWindow().IsMyNetworkEnabled())
                InitializePage();

            // CompositionTarget.Rendering fires once per rendered frame on the UI thread. That
            // makes RefreshGraph the single place where lazy initialization, animation steps and
            // list rebuilds happen.
            CompositionTarget.Rendering += new EventHandler(this.RefreshGraph);

            // When this Page is loaded or left, show or hide the "Remove All Message" button
            Loaded += new RoutedEventHandler(PageMyNetwork_Loaded);
            Unloaded += new RoutedEventHandler(PageMyNetwork_Unloaded);
        }

        #region Event Handles
        /// <summary>
        /// Shows the main window's remove-all-messages button while this page is loaded. The
        /// Unloaded handler hides it again.
        /// </summary>
        void PageMyNetwork_Loaded(object sender, RoutedEventArgs e)
        {
            WindowMain mainWindow = WindowMain.GetMainWindow();
            if (mainWindow != null)
            {
                mainWindow.ShowRemoveAllMessageButton(true);
            }
        }

        void PageMyNetwork_Unloaded(object sender, RoutedEventArgs e)
        {
            WindowMain mainWindow = WindowMain.GetMainWindow();
            if (mainWindow != null)
            {
                mainWindow.ShowRemoveAllMessageButton(false);
            }
        }
        #endregion

        #region Initialization and Register
        /// <summary>
        /// Creates every list and header object the rest of the page reads, sets the initial
        /// visibility and registers the engine callbacks. The m_bInitialized guard lets the
        /// constructor and RefreshGraph both call it while the work runs only once, so callbacks
        /// are registered a single time.
        /// </summary>
        private void InitializePage()
        {
            // if my network page is not initialized yet
            if (!m_bInitialized)
            {

                // set header for all expander
                USBBlockingExpander.Header = Properties.Resources.String_Usage_USBBlocking;
                HDBackupExpander.Header = Properties.Resources.String_Usage_BackupRestore;
                NetworkProtectionExpander.Header = Properties.Resources.String_Usage_SoftwareHealthMonitor;
                PowerMonitorExpander.Header = Properties.Resources.String_Usage_PowerMonitor;
                HDSpaceExpander.Header = Properties.Resources.String_Usage_HDSpace;

                m_logger = ISBNHULogger.GetLogger();

                // Both engines are obtained through static getters, so this page shares their
                // state with the rest of the program.
                m_QueryEngine = ComplianceRuleEngine.GetEngine();
                InventoryQueryEngine.GetInventoryQueryEngine().WorkingMode = InventoryQueryEngine.InventoryEngineWorkingMode.ISVAnalysis;

                //Init the WIP and I&CFG Groups
                m_dslWIPList = new List<FilmstripIconDataSource>();
                m_dslNCFGList = new List<FilmstripIconDataSource>();
                m_nWIPCount = 0;
                m_nNCFGCount = 0;
                m_nSuccessCount = 0;



                // Init the USB Blocking Pane
                m_dsUSBExpanderHeader = new ExpanderMPDataSource();
                m_dslUSBWarningList = new List<FilmstripIconDataSource>();
                m_dslUSBNAList = new List<FilmstripIconDataSource>();
                // The header object becomes the expander's DataContext. Later changes made by
                // RefreshUsageData go to this same object, not to a replacement.
                USBBlockingExpander.DataContext = m_dsUSBExpanderHeader;

                // Init the HDBackup Pane
                m_dsBckExpanderHeader = new ExpanderMPDataSource();
                m_dslBckWarningList = new List<FilmstripIconDataSource>();
                m_dslBckNAList = new List<FilmstripIconDataSource>();
                HDBackupExpander.DataContext = m_dsBckExpanderHeader;

                // Init the Network Protection Pane
                m_dsNPExpanderHeader = new ExpanderMPDataSource();
                m_dslNPWarningList = new List<FilmstripIconDataSource>();
                NetworkProtectionExpander.DataContext = m_dsNPExpanderHeader;

                // Init the POM Pane
                m_dsPSMExpanderHeader = new ExpanderMPDataSource();
                m_dslPSMWarningList = new List<FilmstripIconDataSource>();
                m_dslPSMNAList = new List<FilmstripIconDataSource>();
                PowerMonitorExpander.DataContext = m_dsPSMExpanderHeader;

                // Init the HD USE Pane
                m_dsHSUExpanderHeader = new ExpanderMPDataSource();
                m_dslHSUWarningList = new List<FilmstripIconDataSource>();
                HDSpaceExpander.DataContext = m_dsHSUExpanderHeader;

                m_bTimerInUse = false;
                m_bTimeToRefresh = false;

                m_CurrentOffest = 0;
                m_EndOffest = 0;
                m_btnCurrentSelectedIcon = null;
                m_bRefreshDiscoveryWIP = false;

                //Init the Page
                textWIP.Visibility = Visibility.Visible;
                // Until the first discovery refresh, the WIP placeholder text is visible and the
                // NCFG expander is hidden. The discovery flag starts false, so this state lasts
                // until the discovery engine raises its callback.
                expanderWIP.Visibility = Visibility.Visible;
                expanderWIP.IsExpanded = false;
                expanderNCFG.Visibility = Visibility.Collapsed;
                textLimit25.Visibility = Visibility.Collapsed;
                expanderNCFG.IsExpanded = true;

                // register event
                InventoryQueryEngine.GetInventoryQueryEngine().RegisterClientUpdateEvent(new InventoryQueryEngine.ClientUpdateEventHandler(QueryEngineRefreshCallback));


                // Forces the compliance panes to be built on the first frame after initialization,
                // without waiting for an inventory update.
                m_bRefreshList = true;

                DiscoveryEngine.GetManager().RegisterGUIUpdateEvent(new DiscoveryEngine.GUIUpdateEventHandler(DiscoveryWIPRefreshCallback));

                // added to prevent re-initializing
                m_bInitialized = true;
            }
        }

        /// <summary>
        /// Returns the first page constructed, or null if none has been constructed yet.
        /// </summary>
        public static PageMyNetwork GetMyNetworkPage()
        {
            return m_Instance;
        }

        /// <summary>
        /// Only marks the compliance panes dirty. The rebuild happens on the next frame in which no
        /// animation is running.
        /// </summary>
        public bool QueryEngineRefreshCallback(object sender, InventoryQueryEngine.ClientUpdateEventArgs e)
        {
            m_bRefreshList = true;
            return true;
        }

        /// <summary>
        /// Only marks the discovery section dirty. RefreshGraph gives this flag priority over
        /// m_bRefreshList.
        /// </summary>
        public bool DiscoveryWIPRefreshCallback(object sender, DiscoveryEngine.GUIUpdateEventArgs e)
        {
            m_bRefreshDiscoveryWIP = true;
            return true;
        }
        #endregion

        #region Animation
        /// <summary>
        /// Starts a scroll of four icon widths on the given viewer, unless an animation is already
        /// running, in which case the click is ignored. The timer starts immediately (due time 0)
        /// and ticks every 20 ms. For a right shift from offset 100, the end offset is 100 + 4*74 =
        /// 396.
        /// </summary>
        void InitializeAnimation(bool bLeftShift, ScrollViewer currentScrollViewer)
        {
            if (!m_bTimerInUse)
            {
                m_MyAnimationTimer = new Timer(new TimerCallback(ScrollViewerAnimation), null, 0, m_nTimerInternal);

                m_bTimerInUse = true;
                m_bTimeToRefresh = false;

                if (bLeftShift)
                    m_DirectionMultiplier = -4;
                else
                    m_DirectionMultiplier = 4;

                m_CurrentOffest = currentScrollViewer.HorizontalOffset;
                // The total shift is the multiplier times the icon pitch: ±296 pixels.
                m_EndOffest = currentScrollViewer.HorizontalOffset + m_DirectionMultiplier * iIconGridWidth;
                //Let the end offset align with the end of each icon
                if (bLeftShift)
                {
                    int nOld = (int)(m_EndOffest / iIconGridWidth);
                    if (m_EndOffest > nOld * iIconGridWidth)
                        m_EndOffest = (nOld + 1) * iIconGridWidth;
                }
                m_CurrentScrollViewer = currentScrollViewer;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it only raises a flag. The scroll viewer is moved in
        /// RefreshGraph on the UI thread, which owns the WPF controls.
        /// </summary>
        public void ScrollViewerAnimation(Object state)
        {
            m_bTimeToRefresh = true;
        }

        /// <summary>
        /// Decides, once per frame, what to do in priority order. Before initialization it only
        /// retries InitializePage. Afterwards, a pending animation step wins. Otherwise a discovery
        /// rebuild runs if flagged, else a compliance rebuild runs if flagged. Because these are
        /// else-if branches, when both dirty flags are set only the discovery rebuild runs in that
        /// frame and the compliance panes follow on a later frame.
        /// </summary>
        protected void RefreshGraph(object sender, EventArgs e)
        {
            if (!m_bInitialized)
            {
                if (WindowMain.GetMainWindow().IsMyNetworkEnabled())
                    InitializePage();
            }

            else
            {
                // An animation step needs both a running animation and a fresh timer tick. Frames
                // between ticks fall through to the refresh branches, where both rebuilds check
                // m_bTimerInUse and do nothing.
                if (m_bTimerInUse && m_bTimeToRefresh)
                {
                    m_bTimeToRefresh = false;

                    // Moves 28 pixels toward the end while the scaled remaining distance exceeds
                    // 7. Once it does not, the offset is set exactly to the end, the timer is
                    // disposed and the animation is marked finished.
                    if ((m_DirectionMultiplier * (m_EndOffest - m_CurrentOffest)) > m_nShiftStepWidth)
                    {
                        m_CurrentOffest += (m_DirectionMultiplier * m_nShiftStepWidth);
                        m_CurrentScrollViewer.ScrollToHorizontalOffset(m_CurrentOffest);
                    }
                    else
                    {
                        m_CurrentOffest = m_EndOffest;
                        m_CurrentScrollViewer.ScrollToHorizontalOffset(m_CurrentOffest);
                        // Disposing here is the only place the timer stops. A later arrow click
                        // creates a new one.
                        m_MyAnimationTimer.Dispose();

                        m_bTimerInUse = false;
                    }
                }
                else
                {
                    if (m_bRefreshDiscoveryWIP)
                    {
                        if (!m_bTimerInUse)
                        {
                            // The discovery rebuild takes two frames. The first frame only sets
                            // the wait cursor. The next frame, seeing the wait cursor, rebuilds
                            // and restores the arrow. If the cursor is already Wait when the flag
                            // is seen, the rebuild runs in the same frame.
                            if (WindowMain.GetMainWindow().Cursor == Cursors.Wait)
                            {
                                // The selected button is about to be discarded when its canvas is
                                // cleared. Its usage and system IDs are saved so the builders can
                                // check the matching new icon.
                                if (m_btnCurrentSelectedIcon != null)
                                {
                                    FilmstripIconDataSource dataSource = (FilmstripIconDataSource)m_btnCurrentSelectedIcon.DataContext;
                                    m_enumCurrentUsageID = dataSource.UsageIDProperty;
                                    m_strCurrentSystemID = dataSource.SystemIDProperty;
                                }

                                // Pulls fresh pending, failed and success lists from the discovery
                                // engine before the canvases are rebuilt from them.
                                RefreshListData();

                                // Canvases are cleared and their widths reset before each build,
                                // because the builders only append children and position them by
                                // index.
                                canvasWIP.Children.Clear();
                                canvasWIP.Width = 0;
                                RefreshFilmstripWIP(stackPanel1.ActualWidth - 58);

                                canvasNCFG.Children.Clear();
                                canvasNCFG.Width = 0;
                                RefreshFilmstripNCFG(stackPanel1.ActualWidth - 58);
                                //Show WIP Groups
                                textWIP.Visibility = Visibility.Collapsed;
                                if (m_nWIPCount == 0)
                                {
                                    expanderWIP.Visibility = Visibility.Collapsed;
                                    expanderWIP.IsExpanded = false;
                                }
                                else
                                    expanderWIP.Visibility = Visibility.Visible;

                                // If no data available, hide data grid
                                if ((m_nNCFGCount + m_nSuccessCount) == 0)
                                {
                                    expanderNCFG.Visibility = Visibility.Collapsed;
                                    textLimit25.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    string strFormat = Properties.Resources.String_MN_TotalComputers;
                                    // The header receives the total and the capped success count.
                                    // For example, 3 failed and 30 found gives a capped count of
                                    // 25, so the arguments are 28 and 25, and the limit text shows
                                    // because 25 >= 25.
                                    expanderNCFG.Header = String.Format(strFormat, m_nNCFGCount + m_nSuccessCount, m_nSuccessCount);
                                    expanderNCFG.Visibility = Visibility.Visible;

                                    if (m_nSuccessCount >= iEndpointLimit)
                                    {
                                        textLimit25.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        textLimit25.Visibility = Visibility.Collapsed;
                                    }
                                }

                                // The flag is cleared only after the rebuild, in the same frame
                                // that restores the arrow cursor.
                                m_bRefreshDiscoveryWIP = false;
                                WindowMain.GetMainWindow().Cursor = Cursors.Arrow;
                            }
                            else
                            {
                                WindowMain.GetMainWindow().Cursor = Cursors.Wait;
                            }
                        }
                    }
                    else if (m_bRefreshList)
                    {
                        // The compliance rebuild is also held back while a scroll animation runs,
                        // so the strip being scrolled is not cleared mid-animation.
                        if (!m_bTimerInUse)
                        {
                            if (m_btnCurrentSelectedIcon != null)
                            {
                                FilmstripIconDataSource dataSource = (FilmstripIconDataSource)m_btnCurrentSelectedIcon.DataContext;
                                m_enumCurrentUsageID = dataSource.UsageIDProperty;
                                m_strCurrentSystemID = dataSource.SystemIDProperty;
                            }

                            // Refresh USB Blocking expander
                            RefreshUsageData(enumUsageListID.UsbBlocking, m_dslUSBWarningList, m_dslUSBNAList, m_dsUSBExpanderHeader);
                            // Refresh HD Backup expander
                            RefreshUsageData(enumUsageListID.Backup, m_dslBckWarningList, m_dslBckNAList, m_dsBckExpanderHeader);
                            // Refresh Network Protection expander
                            RefreshUsageData(enumUsageListID.SecurityCenter, m_dslNPWarningList, null, m_dsNPExpanderHeader);
                            // Refresh Power Usage expander
                            RefreshUsageData(enumUsageListID.PowerUsage, m_dslPSMWarningList, m_dslPSMNAList, m_dsPSMExpanderHeader);
                            // Refresh HD Space expander
                            RefreshUsageData(enumUsageListID.HDSpace, m_dslHSUWarningList, null, m_dsHSUExpanderHeader);


                            //Refresh USB Blocking Filmstrip
                            canvasUSBWarning.Children.Clear();
                            canvasUSBNA.Children.Clear();
                            canvasUSBWarning.Width = 0;
                            canvasUSBNA.Width = 0;
                            RefreshUSBList(stackPanel1.ActualWidth - 58);

                            //Refresh HD Backup Filmstrip
                            canvasBckWarning.Children.Clear();
                            canvasBckNA.Children.Clear();
                            canvasBckWarning.Width = 0;
                            canvasBckNA.Width = 0;
                            RefreshBckList(stackPanel1.ActualWidth - 58);

                            //Refresh Network Protection Filmstrip
                            canvasNPWarning.Children.Clear();
                            canvasNPWarning.Width = 0;
                            RefreshNPList(stackPanel1.ActualWidth - 58);

                            // Refresh Power Monitor Filmstrip
                            canvasPSMWarning.Children.Clear();
                            canvasPSMNA.Children.Clear();
                            canvasPSMWarning.Width = 0;
                            canvasPSMNA.Width = 0;
                            RefreshPSMList(stackPanel1.ActualWidth - 58);

                            // Refresh HD Space Usage Filmstrip
                            canvasHSUWarning.Children.Clear();
                            canvasHSUWarning.Width = 0;
                            RefreshHSUList(stackPanel1.ActualWidth - 58);
                            // Cleared only after every pane is rebuilt. Until then, SizeChanged
                            // does not touch the arrow buttons.
                            m_bRefreshList = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region Expander Handle
        /// <summary>
        /// Expanding rebuilds this pane's strips from the lists already held, without querying the
        /// engine again.
        /// </summary>
        private void USBBlockingExpander_Expanded(object sender, RoutedEventArgs e)
        {
            RefreshUSBList(stackPanel1.ActualWidth - 58);
        }

        /// <summary>
        /// Collapsing discards the pane's icons. Both canvases are sized to the warning viewer's
        /// viewport width, not to zero.
        /// </summary>
        private void USBBlockingExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            canvasUSBWarning.Children.Clear();
            canvasUSBNA.Children.Clear();
            canvasUSBWarning.Width = scrollViewerUSBWarning.ViewportWidth;
            canvasUSBNA.Width = scrollViewerUSBWarning.ViewportWidth;
        }

        private void HDBackupExpander_Expanded(object sender, RoutedEventArgs e)
        {
            RefreshBckList(stackPanel1.ActualWidth - 58);
        }

        private void HDBackupExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            canvasBckWarning.Children.Clear();
            canvasBckNA.Children.Clear();
            canvasBckWarning.Width = scrollViewerBckWarning.ViewportWidth;
            canvasBckNA.Width = scrollViewerBckWarning.ViewportWidth;
        }

        private void NetworkProtectionExpander_Expanded(object sender, RoutedEventArgs e)
        {
            RefreshNPList(stackPanel1.ActualWidth - 58);
        }

        private void NetworkProtectionExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            canvasNPWarning.Children.Clear();
            canvasNPWarning.Width = scrollViewerNPWarning.ViewportWidth;
        }

        private void PowerMonitorExpander_Expanded(object sender, RoutedEventArgs e)
        {
            RefreshPSMList(stackPanel1.ActualWidth - 58);
        }

        private void PowerMonitorExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            canvasPSMWarning.Children.Clear();
            canvasPSMNA.Children.Clear();
            canvasPSMWarning.Width = scrollViewerPSMWarning.ViewportWidth;
            canvasPSMNA.Width = scrollViewerPSMWarning.ViewportWidth;
        }

        private void HDSpaceExpander_Expanded(object sender, RoutedEventArgs e)
        {
            RefreshHSUList(stackPanel1.ActualWidth - 58);
        }

        private void HDSpaceExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            canvasHSUWarning.Children.Clear();
            canvasHSUWarning.Width = scrollViewerHSUWarning.ViewportWidth;
        }
        #endregion

        #region Icon Buttons Handle
        /// <summary>
        /// Keeps a single selection. The previously selected icon is unchecked and this one
        /// checked; setting IsChecked explicitly keeps a re-clicked icon checked after
        /// ToggleButton's own toggle. The icon's content holds its system ID, which is passed on as
        /// the screen ID together with a title and the icon's usage ID.
        /// </summary>
        private void ButtonComputerIcon_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tbComputerIcon = (ToggleButton)sender;

            string sScreenID = tbComputerIcon.Content.ToString();

            if (m_btnCurrentSelectedIcon != null)
                m_btnCurrentSelectedIcon.IsChecked = false;

            m_btnCurrentSelectedIcon = tbComputerIcon;
            m_btnCurrentSelectedIcon.IsChecked = true;

            //Show details
            if (WindowMain.GetMainWindow() != null)
            {
                FilmstripIconDataSource dataSource = (FilmstripIconDataSource)tbComputerIcon.DataContext;
                string sTitle;
                // When an IP address is present, the title is "friendly name (IP)", with the
                // parentheses coming from resources. Otherwise it is the friendly name alone.
                if (dataSource.IPAddressProperty != String.Empty)
                {
                    sTitle = dataSource.FiendlyNameProperty + Properties.Resources.String_MN_LeftParentheses + dataSource.IPAddressProperty + Properties.Resources.String_MN_RightParentheses;
                }
                else
                {
                    sTitle = dataSource.FiendlyNameProperty;
                }
                WindowMain.GetMainWindow().MyNetworkPage_LoadSystemDetailsPageEvent(sScreenID, sTitle, dataSource.UsageIDProperty);
            }

        }

        /// <summary>
        /// Builds one toggle-button icon per list entry on the given canvas, with per-icon context
        /// menus, tooltip and click handler. It then sizes the canvas and enables both arrow
        /// buttons only when the strip is wider than the viewport. For example, 5 icons give a
        /// width of 370; with a 300-pixel viewport the arrows are enabled. An empty list gives
        /// width 0 and disabled arrows.
        /// </summary>
        private void RefreshFilmstrip(List<FilmstripIconDataSource> dslSourceList, Canvas cvDrawingArea, Button btnLeft, Button btnRight, double ViewportWidth)
        {
            double dWidth = 0;

            for (int i = 0; i < dslSourceList.Count; i++)
            {
                ToggleButton tcbNewIcon = new ToggleButton();

                // Create a new ContextMenu and MenuItem for this new instance
                ContextMenu maNewContextMenu = new ContextMenu();
                tcbNewIcon.ContextMenu = maNewContextMenu;

                // Create the menu items for this context menu
                MenuItem contextMenuItemDetails = new MenuItem();
                contextMenuItemDetails.Header = Properties.Resources.String_MN_SeeDetails;
                contextMenuItemDetails.Click += new RoutedEventHandler(menuItemDetails_Click);

                MenuItem contextMenuItemChangeFriendlyName = new MenuItem();
                contextMenuItemChangeFriendlyName.Header = Properties.Resources.String_MN_SetFriendlyName;
                contextMenuItemChangeFriendlyName.Click += new RoutedEventHandler(menuItemChangeFriendlyName_Click);

                // Add these menu items into this new ContextMenu
                maNewContextMenu.Items.Add(contextMenuItemDetails);
                maNewContextMenu.Items.Add(contextMenuItemChangeFriendlyName);

                // The remove-tile entry is added only for the four off or disconnected icon types.
                if (dslSourceList[i].ComputerIconType == enumComputerIconType.LegacyDesktopOff
                    || dslSourceList[i].ComputerIconType == enumComputerIconType.LegacyLaptopOff
                    || dslSourceList[i].ComputerIconType == enumComputerIconType.vProDesktopDisconnected
                    || dslSourceList[i].ComputerIconType == enumComputerIconType.vProLaptopDisconnected)
                {

                    MenuItem contextMenuItemRemove = new MenuItem();
                    contextMenuItemRemove.Header = Properties.Resources.String_MN_RemoveTile;
                    contextMenuItemRemove.Click += new RoutedEventHandler(menuItemRemove_Click);

                    maNewContextMenu.Items.Add(contextMenuItemRemove);
                }

                tcbNewIcon.Style = FindResource("FilmstripIcon") as Style;
                tcbNewIcon.DataContext = dslSourceList[i];
                tcbNewIcon.Content = dslSourceList[i].SystemIDProperty;
                // Icons are placed by left margin, not by layout, which is why the canvas width
                // must be set explicitly afterwards.
                tcbNewIcon.Margin = new Thickness(i * iIconGridWidth + 5, 5, 0, 0);
                tcbNewIcon.ToolTip = dslSourceList[i].ToolTipProperty;

                // Record current opened device, so while updating list, 
                // the page can jump back to this device
                if (dslSourceList[i].UsageIDProperty == m_enumCurrentUsageID
                    && dslSourceList[i].SystemIDProperty == m_strCurrentSystemID)
                {
                    tcbNewIcon.IsChecked = true;
                    m_btnCurrentSelectedIcon = tcbNewIcon;
                }
                else
                {
                    tcbNewIcon.IsChecked = false;
                }
                tcbNewIcon.Click += new RoutedEventHandler(ButtonComputerIcon_Click);

                cvDrawingArea.Children.Add(tcbNewIcon);

                // Because (i+1)*74 grows with i, the width ends up as the entry count times 74.
                if (dWidth < (i + 1) * iIconGridWidth)
                    dWidth = (i + 1) * iIconGridWidth;
            }

            if (dslSourceList.Count == 0)
                dWidth = 0;

            if (dWidth <= ViewportWidth)
            {
                btnLeft.IsEnabled = false;
                btnRight.IsEnabled = false;
            }
            else
            {
                btnLeft.IsEnabled = true;
                btnRight.IsEnabled = true;
            }

            cvDrawingArea.Width = dWidth;
        }

        /// <summary>
        /// Builds the pending strip in the same way but with the dummy style, no context menu and
        /// no click handler. Its arrow buttons follow the same width-versus-viewport rule.
        /// </summary>
        private void RefreshFilmstripWIP(double ViewportWidth)
        {
            double dWidth = 0;

            for (int i = 0; i < m_dslWIPList.Count; i++)
            {
                ToggleButton tcbNewIcon = new ToggleButton();

                tcbNewIcon.Style = FindResource("FilmstripIcon_Dummy") as Style;
                tcbNewIcon.DataContext = m_dslWIPList[i];
                tcbNewIcon.Content = m_dslWIPList[i].SystemIDProperty;
                tcbNewIcon.Margin = new Thickness(i * iIconGridWidth + 5, 5, 0, 0);
                tcbNewIcon.ToolTip = m_dslWIPList[i].ToolTipProperty;

                // Record current opened device, so while updating list, 
                // the page can jump back to this device
                if (m_dslWIPList[i].UsageIDProperty == m_enumCurrentUsageID
                    && m_dslWIPList[i].SystemIDProperty == m_strCurrentSystemID)
                {
                    tcbNewIcon.IsChecked = true;
                    m_btnCurrentSelectedIcon = tcbNewIcon;
                }
                else
                {
                    tcbNewIcon.IsChecked = false;
                }

                canvasWIP.Children.Add(tcbNewIcon);

                if (dWidth < (i + 1) * iIconGridWidth)
                    dWidth = (i + 1) * iIconGridWidth;
            }

            if (m_dslWIPList.Count == 0)
                dWidth = 0;

            if (dWidth <= ViewportWidth)
            {
                buttonWIP_L.IsEnabled = false;
                buttonWIP_R.IsEnabled = false;
            }
            else
            {
                buttonWIP_L.IsEnabled = true;
                buttonWIP_R.IsEnabled = true;
            }

            canvasWIP.Width = dWidth;
        }

        /// <summary>
        /// Builds the NCFG strip. Icons with index below m_nSuccessCount are the successful
        /// entries, because RefreshListData adds them first, and they get the friendly-name and,
        /// for off or disconnected types, remove entries. Failed entries get only the details
        /// entry. For example, with 2 successes and 3 failures, icons 0 and 1 get the fuller menu
        /// and icons 2 to 4 get only details.
        /// </summary>
        private void RefreshFilmstripNCFG(double ViewportWidth)
        {
            double dWidth = 0;

            for (int i = 0; i < m_dslNCFGList.Count; i++)
            {
                ToggleButton tcbNewIcon = new ToggleButton();

                // Create a new ContextMenu and MenuItem for this new instance
                ContextMenu maNewContextMenu = new ContextMenu();
                tcbNewIcon.ContextMenu = maNewContextMenu;

                // Create the menu items for this context menu
                MenuItem contextMenuItemDetails = new MenuItem();
                contextMenuItemDetails.Header = Properties.Resources.String_MN_SeeDetails;
                contextMenuItemDetails.Click += new RoutedEventHandler(menuItemDetails_Click);
                maNewContextMenu.Items.Add(contextMenuItemDetails);

                if (i < m_nSuccessCount)
                {
                    MenuItem contextMenuItemChangeFriendlyName = new MenuItem();
                    contextMenuItemChangeFriendlyName.Header = Properties.Resources.String_MN_SetFriendlyName;
                    contextMenuItemChangeFriendlyName.Click += new RoutedEventHandler(menuItemChangeFriendlyName_Click);

                    // Add these menu items into this new ContextMenu
                    maNewContextMenu.Items.Add(contextMenuItemChangeFriendlyName);

                    if (m_dslNCFGList[i].ComputerIconType == enumComputerIconType.LegacyDesktopOff
                        || m_dslNCFGList[i].ComputerIconType == enumComputerIconType.LegacyLaptopOff
                        || m_dslNCFGList[i].ComputerIconType == enumComputerIconType.vProDesktopDisconnected
                        || m_dslNCFGList[i].ComputerIconType == enumComputerIconType.vProLaptopDisconnected)
                    {
                        MenuItem contextMenuItemRemove = new MenuItem();
                        contextMenuItemRemove.Header = Properties.Resources.String_MN_RemoveTile;
                        contextMenuItemRemove.Click += new RoutedEventHandler(menuItemRemove_Click);
                        maNewContextMenu.Items.Add(contextMenuItemRemove);
                    }
                }

                tcbNewIcon.Style = FindResource("FilmstripIcon") as Style;
                tcbNewIcon.DataContext = m_dslNCFGList[i];
                tcbNewIcon.Content = m_dslNCFGList[i].SystemIDProperty;
                tcbNewIcon.Margin = new Thickness(i * iIconGridWidth + 5, 5, 0, 0);
                tcbNewIcon.ToolTip = m_dslNCFGList[i].ToolTipProperty;

                // Record current opened device, so while updating list, 
                // the page can jump back to this device
                if (m_dslNCFGList[i].UsageIDProperty == m_enumCurrentUsageID
                    && m_dslNCFGList[i].SystemIDProperty == m_strCurrentSystemID)
                {
                    tcbNewIcon.IsChecked = true;
                    m_btnCurrentSelectedIcon = tcbNewIcon;
                }
                else
                {
                    tcbNewIcon.IsChecked = false;
                }
                tcbNewIcon.Click += new RoutedEventHandler(ButtonComputerIcon_Click);

                canvasNCFG.Children.Add(tcbNewIcon);

                if (dWidth < (i + 1) * iIconGridWidth)
                    dWidth = (i + 1) * iIconGridWidth;
            }

            if (m_dslNCFGList.Count == 0)
                dWidth = 0;

            if (dWidth <= ViewportWidth)
            {
                buttonNCFG_L.IsEnabled = false;
                buttonNCFG_R.IsEnabled = false;
            }
            else
            {
                buttonNCFG_L.IsEnabled = true;
                buttonNCFG_R.IsEnabled = true;
            }

            canvasNCFG.Width = dWidth;
        }

        /// <summary>
        /// Does the same as clicking the icon, but reaches it through the menu's PlacementTarget.
        /// </summary>
        private void menuItemDetails_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            ContextMenu maNewContextMenu = (ContextMenu)mi.Parent;

            ToggleButton tcbNewIcon = (ToggleButton)maNewContextMenu.PlacementTarget;
            // When another icon was selected, it is unchecked and this one checked. When nothing
            // was selected, this icon becomes current but its IsChecked is left as it is.
            if (m_btnCurrentSelectedIcon != null)
            {
                m_btnCurrentSelectedIcon.IsChecked = false;
                m_btnCurrentSelectedIcon = tcbNewIcon;
                m_btnCurrentSelectedIcon.IsChecked = true;
            }
            m_btnCurrentSelectedIcon = tcbNewIcon;

            string sScreenID = tcbNewIcon.Content.ToString();

            //Show details
            if (WindowMain.GetMainWindow() != null)
            {
                FilmstripIconDataSource dataSource = (FilmstripIconDataSource)tcbNewIcon.DataContext;
                string sTitle;
                if (dataSource.IPAddressProperty != String.Empty)
                {
                    sTitle = dataSource.FiendlyNameProperty + Properties.Resources.String_MN_LeftParentheses + dataSource.IPAddressProperty + Properties.Resources.String_MN_RightParentheses;
                }
                else
                {
                    sTitle = dataSource.FiendlyNameProperty;
                }
                WindowMain.GetMainWindow().MyNetworkPage_LoadSystemDetailsPageEvent(sScreenID, sTitle, dataSource.UsageIDProperty);
            }
        }

        /// <summary>
        /// Asks for a new friendly name in a DialogLogOn prefilled with the current name. It stores
        /// the name through the inventory engine under the icon's system ID and marks the
        /// compliance panes for rebuild so the new name appears.
        /// </summary>
        private void menuItemChangeFriendlyName_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            ContextMenu maNewContextMenu = (ContextMenu)mi.Parent;

            ToggleButton tcbNewIcon = (ToggleButton)maNewContextMenu.PlacementTarget;
            FilmstripIconDataSource dataSource = (FilmstripIconDataSource)tcbNewIcon.DataContext;

            string strMessage;
            string strInfo;
            strMessage = Properties.Resources.String_MN_PromptFriendlyName + dataSource.FiendlyNameProperty + Properties.Resources.String_MN_LeftParentheses + dataSource.IPAddressProperty + Properties.Resources.String_MN_RightParentheses;

            strInfo = dataSource.FiendlyNameProperty;

            DialogLogOn dialogFriendlyName = new DialogLogOn(true, Properties.Resources.String_MN_SetFriendlyName, strMessage, Properties.Resources.String_MN_NewName, strInfo);
            dialogFriendlyName.ShowDialog();

            // Returns only when DialogResult is explicitly false. A null result carries on and
            // uses whatever UserName returns.
            if (!dialogFriendlyName.DialogResult.GetValueOrDefault() && dialogFriendlyName.DialogResult.HasValue)
                return;

            string NewName = dialogFriendlyName.UserName();

            InventoryQueryEngine.GetInventoryQueryEngine().SetFriendlyName(dataSource.SystemIDProperty, NewName);

            m_bRefreshList = true;
        }

        /// <summary>
        /// Removes the endpoint's stored data by system ID and marks the compliance panes for
        /// rebuild. The discovery strips are not flagged here.
        /// </summary>
        private void menuItemRemove_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            ContextMenu maNewContextMenu = (ContextMenu)mi.Parent;

            ToggleButton tcbNewIcon = (ToggleButton)maNewContextMenu.PlacementTarget;
            FilmstripIconDataSource dataSource = (FilmstripIconDataSource)tcbNewIcon.DataContext;

            InventoryQueryEngine.GetInventoryQueryEngine().RemoveEndpointDataInfo(dataSource.SystemIDProperty);
            m_bRefreshList = true;
        }

        /// <summary>
        /// Applies the same arrow rule as the builders, but uses the canvas's current width instead
        /// of rebuilding it. This is used when the available width changes.
        /// </summary>
        private void RefreshSlidingButtons(Canvas cvDrawingArea, Button btnLeft, Button btnRight, double ViewportWidth)
        {
            if (cvDrawingArea.Width <= ViewportWidth)
            {
                btnLeft.IsEnabled = false;
                btnRight.IsEnabled = false;
            }
            else
            {
                btnLeft.IsEnabled = true;
                btnRight.IsEnabled = true;
            }
        }

        /// <summary>
        /// Refills the discovery lists from the engine's pending, failed and success lists. Pending
        /// entries become WIP items with no error. Up to 25 successes go into the NCFG list first,
        /// and every failed entry follows. For example, 4 pending, 2 failed and 30 found give 4 WIP
        /// items and an NCFG list of 25 successes followed by 2 failures.
        /// </summary>
        private void RefreshListData()
        {
            m_dslWIPList.Clear();
            m_dslNCFGList.Clear();

            ArrayList pendingList = DiscoveryEngine.GetManager().GetPendingList();
            ArrayList failedList = DiscoveryEngine.GetManager().GetFailedList();
            ArrayList successList = DiscoveryEngine.GetManager().GetSuccessList();

            m_nWIPCount = pendingList.Count;
            m_nNCFGCount = failedList.Count;
            m_nSuccessCount = successList.Count;

            if (m_nSuccessCount > iEndpointLimit)
            {
                // Limit number to 25 for now 
                m_nSuccessCount = iEndpointLimit;
            }

            if (m_nWIPCount > 0)
            {
                foreach (MachineBaseInfo minfo in pendingList)
                {
                    m_dslWIPList.Add(new FilmstripIconDataSource(minfo.ipAddress, enumComputerErrorType.errNone, enumUsageListID.WIPList, false));
                }
            }

            if (m_nSuccessCount > 0)
            {
                int count = m_nSuccessCount;

                // We need read all cache item from cache list to save to I&CFG list
                // Besides, we need limit the icon number to 25.
                foreach (MachineBaseInfo minfo in successList)
                {
                    if (count > 0)
                    {
                        m_dslNCFGList.Add(new FilmstripIconDataSource(minfo, enumComputerIconBackground.None, enumUsageListID.ComputerAsset));
                        count--;
                    }
                }
            }

            if (m_nNCFGCount > 0)
            {
                int count = m_nNCFGCount;
                // Declared outside the loop. A failed entry whose error code is not -1 to -4 keeps
                // the error type chosen for the previous failed entry, starting from
                // errGenericRed.
                enumComputerErrorType eRedGeneic = enumComputerErrorType.errGenericRed;

                foreach (MachineBaseInfo minfo in failedList)
                {
                    if (count > 0)
                    {
                        // Codes -1 and -4 map to the generic red error, -2 to a password mismatch
                        // and -3 to a time mismatch.
                        switch (minfo.itdSvrErrorCode)
                        {
                            case -4:
                            case -1:
                                eRedGeneic = enumComputerErrorType.errGenericRed;
                                break;
                            case -2:
                                eRedGeneic = enumComputerErrorType.errPasswordMismatch;
                                break;
                            case -3:
                                eRedGeneic = enumComputerErrorType.errTimeMismatch;
                                break;
                        }

                        m_dslNCFGList.Add(new FilmstripIconDataSource(minfo.ipAddress, eRedGeneic, enumUsageListID.NCFGList, minfo.isRouter));
                        count--;
                    }

                }
            }
        }

        /// <summary>
        /// Rebuilds one pane's lists and header from the compliance engine's result for the given
        /// usage. An unknown level leaves both lists empty. Otherwise the warning list holds
        /// violations followed by warnings, and the not-supported list, when one is passed, holds
        /// unsupported machines.
        /// </summary>
        private void RefreshUsageData(enumUsageListID usage, List<FilmstripIconDataSource> dslWarningList, List<FilmstripIconDataSource> dslNAList, ExpanderMPDataSource usageExpanderHeader)
        {
            dslWarningList.Clear();
            if (dslNAList != null)
            {
                dslNAList.Clear();
            }

            ComplanceRuleCheckResult result = m_QueryEngine.CheckRule(usage);
            if (result.level != ComplianceRuleLevel.ComplianceLevelUnknown)
            {
                foreach (MachineBaseInfo minfo in result.violationList)
                {
                    dslWarningList.Add(new FilmstripIconDataSource(minfo, enumComputerIconBackground.Violation, usage));
                }
                foreach (MachineBaseInfo minfo in result.warningList)
                {
                    dslWarningList.Add(new FilmstripIconDataSource(minfo, enumComputerIconBackground.Warning, usage));
                }
                if (dslNAList != null)
                {
                    foreach (MachineBaseInfo minfo in result.unsupportList)
                    {
                        dslNAList.Add(new FilmstripIconDataSource(minfo, enumComputerIconBackground.NotSupported, usage));
                    }
                }
            }


            // A header is coloured only when discovery found at least one endpoint or the engine
            // knows at least one client. m_nSuccessCount comes from the last discovery rebuild, so
            // a compliance refresh before any discovery relies on GetAllClients alone.
            if (m_nSuccessCount > 0 || m_QueryEngine.GetAllClients().Count > 0)
            {
                switch (result.level)
                {
                    case ComplianceRuleLevel.ComplianceLevelUnknown:
                        usageExpanderHeader.HeaderColorRating = enumGenericColorRating.Gray;
                        usageExpanderHeader.HeaderKeyInfoProperty = Properties.Resources.String_MN_NotSupported;

                        break;

                    case ComplianceRuleLevel.ComplianceLevelGood:
                        usageExpanderHeader.HeaderColorRating = enumGenericColorRating.Green;
                        usageExpanderHeader.HeaderKeyInfoProperty = Properties.Resources.String_MN_FullyCompliant;
                        break;

                    case ComplianceRuleLevel.ComplianceLevelWarning:
                        usageExpanderHeader.HeaderColorRating = enumGenericColorRating.Yellow;
                        // The key text is a resource prefix followed by the number of violations
                        // plus warnings. For example, 2 violations and 1 warning at level Warning
                        // give a yellow header ending in "3".
                        usageExpanderHeader.HeaderKeyInfoProperty = Properties.Resources.String_MN_ViolationsWarnings + dslWarningList.Count.ToString();
                        break;

                    case ComplianceRuleLevel.ComplianceLevelBad:
                        usageExpanderHeader.HeaderColorRating = enumGenericColorRating.Red;
                        usageExpanderHeader.HeaderKeyInfoProperty = Properties.Resources.String_MN_ViolationsWarnings + dslWarningList.Count.ToString();
                        break;
                }
            }
            else
            {
                // With no endpoints and no clients, only the colour is set to gray. The key-info
                // text keeps whatever value it had before.
                usageExpanderHeader.HeaderColorRating = enumGenericColorRating.Gray;
            }

        }
        #endregion

        #region Section: USB Blocking
        /// <summary>
        /// Builds both USB strips, then shows the warning border and the NA expander only when
        /// their lists are non-empty. The later Bck, NP, PSM and HSU methods do the same for their
        /// panes.
        /// </summary>
        private void RefreshUSBList(double ViewportWidth)
        {
            RefreshFilmstrip(m_dslUSBWarningList, canvasUSBWarning, buttonUSBWarning_L, buttonUSBWarning_R, ViewportWidth);
            RefreshFilmstrip(m_dslUSBNAList, canvasUSBNA, buttonUSBNA_L, buttonUSBNA_R, ViewportWidth);

            // display/hide the Warning or NA box
            if (m_dslUSBWarningList.Count == 0)
            {
                borderWarningUSB.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderWarningUSB.Visibility = Visibility.Visible;
            }

            if (m_dslUSBNAList.Count == 0)
            {
                expanderNAUSB.Visibility = Visibility.Collapsed;
            }
            else
            {
                expanderNAUSB.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Every arrow handler starts a four-icon scroll on its own strip's scroll viewer. Left
        /// moves toward offset 0. A click while another strip is animating is ignored.
        /// </summary>
        private void buttonUSBWarning_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerUSBWarning);
        }

        private void buttonUSBWarning_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerUSBWarning);
        }

        private void buttonUSBNA_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerUSBNA);
        }

        private void buttonUSBNA_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerUSBNA);
        }
        #endregion

        #region Section: Hard drive backup and restore
        /// <summary>
        /// Backup pane counterpart of RefreshUSBList, with both a warning strip and an NA strip.
        /// </summary>
        private void RefreshBckList(double ViewportWidth)
        {
            RefreshFilmstrip(m_dslBckWarningList, canvasBckWarning, buttonBckWarning_L, buttonBckWarning_R, ViewportWidth);
            RefreshFilmstrip(m_dslBckNAList, canvasBckNA, buttonBckNA_L, buttonBckNA_R, ViewportWidth);

            // display/hide the Warning or NA box
            if (m_dslBckWarningList.Count == 0)
            {
                borderWarningBNR.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderWarningBNR.Visibility = Visibility.Visible;
            }

            if (m_dslBckNAList.Count == 0)
            {
                expanderNABNR.Visibility = Visibility.Collapsed;
            }
            else
            {
                expanderNABNR.Visibility = Visibility.Visible;
            }
        }

        private void buttonBckWarning_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerBckWarning);
        }

        private void buttonBckWarning_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerBckWarning);
        }

        private void buttonBckNA_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerBckNA);
        }

        private void buttonBckNA_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerBckNA);
        }
        #endregion

        #region Section: Network Protection
        /// <summary>
        /// Only a warning strip exists here, so only the warning border is toggled.
        /// </summary>
        private void RefreshNPList(double ViewportWidth)
        {
            RefreshFilmstrip(m_dslNPWarningList, canvasNPWarning, buttonNPWarning_L, buttonNPWarning_R, ViewportWidth);

            // display/hide the Warning or NA box
            if (m_dslNPWarningList.Count == 0)
            {
                borderWarningSHM.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderWarningSHM.Visibility = Visibility.Visible;
            }
        }

        private void buttonNPWarning_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerNPWarning);
        }

        private void buttonNPWarning_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerNPWarning);
        }
        #endregion


        #region Section: Power Usage
        /// <summary>
        /// Power usage pane counterpart of RefreshUSBList, toggling its warning border and NA
        /// expander.
        /// </summary>
        private void RefreshPSMList(double ViewportWidth)
        {
            RefreshFilmstrip(m_dslPSMWarningList, canvasPSMWarning, buttonPSMWarning_L, buttonPSMWarning_R, ViewportWidth);
            RefreshFilmstrip(m_dslPSMNAList, canvasPSMNA, buttonPSMNA_L, buttonPSMNA_R, ViewportWidth);

            // display/hide the Warning or NA box
            if (m_dslPSMWarningList.Count == 0)
            {
                borderWarningPOM.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderWarningPOM.Visibility = Visibility.Visible;
            }

            if (m_dslPSMNAList.Count == 0)
            {
                expanderNAPOM.Visibility = Visibility.Collapsed;
            }
            else
            {
                expanderNAPOM.Visibility = Visibility.Visible;
            }
        }

        private void buttonPSMWarning_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerPSMWarning);
        }

        private void buttonPSMWarning_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerPSMWarning);
        }

        private void buttonPSMNA_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerPSMNA);
        }

        private void buttonPSMNA_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerPSMNA);
        }
        #endregion

        #region Section: HD Space Usage
        /// <summary>
        /// Hard-drive space pane with a single warning strip.
        /// </summary>
        private void RefreshHSUList(double ViewportWidth)
        {
            RefreshFilmstrip(m_dslHSUWarningList, canvasHSUWarning, buttonHSUWarning_L, buttonHSUWarning_R, ViewportWidth);

            // display/hide the Warning or NA box
            if (m_dslHSUWarningList.Count == 0)
            {
                borderWarningHDS.Visibility = Visibility.Collapsed;
            }
            else
            {
                borderWarningHDS.Visibility = Visibility.Visible;
            }
        }

        private void buttonHSUWarning_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerHSUWarning);
        }

        private void buttonHSUWarning_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerHSUWarning);
        }
        #endregion

        #region Discovery WIP and I&CFG
        /// <summary>
        /// The discovery strips use the same shared animation, so only one strip in the whole page
        /// can scroll at a time.
        /// </summary>
        private void buttonWIP_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerWIP);
        }

        private void buttonWIP_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerWIP);
        }

        private void buttonNCFG_L_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(true, scrollViewerNCFG);
        }

        private void buttonNCFG_R_Click(object sender, RoutedEventArgs e)
        {
            InitializeAnimation(false, scrollViewerNCFG);
        }
        #endregion

        // Refresh Arrow button enabled or not of all canvases
        private void stackPanel1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Skipped while a compliance rebuild is pending, because that rebuild sets every arrow
            // button again from freshly built canvases. Otherwise each pair of arrows is
            // re-evaluated against the new width using the canvas widths already set.
            if (!m_bRefreshList)
            {
                // Discovery WIP / I&CFG
                RefreshSlidingButtons(canvasWIP, buttonWIP_L, buttonWIP_R, stackPanel1.ActualWidth - 58);
                RefreshSlidingButtons(canvasNCFG, buttonNCFG_L, buttonNCFG_R, stackPanel1.ActualWidth - 58);

                // USB Blocking
                RefreshSlidingButtons(canvasUSBWarning, buttonUSBWarning_L, buttonUSBWarning_R, stackPanel1.ActualWidth - 58);
                RefreshSlidingButtons(canvasUSBNA, buttonUSBNA_L, buttonUSBNA_R, stackPanel1.ActualWidth - 58);

                // Hard Drive Backup and Restore
                RefreshSlidingButtons(canvasBckWarning, buttonBckWarning_L, buttonBckWarning_R, stackPanel1.ActualWidth - 58);
                RefreshSlidingButtons(canvasBckNA, buttonBckNA_L, buttonBckNA_R, stackPanel1.ActualWidth - 58);

                // Network Protection
                RefreshSlidingButtons(canvasNPWarning, buttonNPWarning_L, buttonNPWarning_R, stackPanel1.ActualWidth - 58);

                // Power Usage
                RefreshSlidingButtons(canvasPSMWarning, buttonPSMWarning_L, buttonPSMWarning_R, stackPanel1.ActualWidth - 58);
                RefreshSlidingButtons(canvasPSMNA, buttonPSMNA_L, buttonPSMNA_R, stackPanel1.ActualWidth - 58);

                // HD Space Usage
                RefreshSlidingButtons(canvasHSUWarning, buttonHSUWarning_L, buttonHSUWarning_R, stackPanel1.ActualWidth - 58);
            }
        }

        /// <summary>
        /// Scrolls the outer viewer so the expanded expander's top lines up with the viewer's top.
        /// It takes the difference of the two top-left corners in screen coordinates and adds it to
        /// the vertical offset; for example, an expander 150 pixels below the viewer top at offset
        /// 300 moves the offset to 450. It then tells the main window which reference banner to
        /// show.
        /// </summary>
        private void MyNetworkUsageExpander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander exp = (Expander)sender;

            // Set Expander to the top of the viewport
            Point relativePointRef = new Point(0, 0);
            Point screenPointRef = exp.PointToScreen(relativePointRef);
            Point scrollscreenPointRef = scrollViewer1.PointToScreen(relativePointRef);
            double dOffsetY = screenPointRef.Y - scrollscreenPointRef.Y;
            scrollViewer1.ScrollToVerticalOffset(scrollViewer1.VerticalOffset + dOffsetY);

            string sUsageCode = string.Empty;
            // The expander is identified by its Name. Any other name leaves the code empty, and
            // the empty string is still passed to UpdateISVReferenceBanner.
            switch (exp.Name)
            {
                case "USBBlockingExpander":
                    sUsageCode = ISVRefSubkey.USBBlocking;
                    break;
                case "HDBackupExpander":
                    sUsageCode = ISVRefSubkey.BackupAndRestore;
                    break;
                case "NetworkProtectionExpander":
                    sUsageCode = ISVRefSubkey.SoftwareHealthMonitor;
                    break;
                case "PowerMonitorExpander":
                    sUsageCode = ISVRefSubkey.PowerOnMonitor;
                    break;
                case "HDSpaceExpander":
                    sUsageCode = ISVRefSubkey.HardDriveFreeSpace;
                    break;

            }
            WindowMain.GetMainWindow().UpdateISVReferenceBanner(sUsageCode);
        }

        /// <summary>
        /// Queries the IMS check flag each time the page loads and shows the backup pane only when
        /// it is enabled.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bool bIMSCheckEnable = false;
            ComplianceRuleEngine.GetEngine().GetIMSCheckEnabled(ref bIMSCheckEnable);
            if (bIMSCheckEnable)
            {
                HDBackupExpander.Visibility = Visibility.Visible;
            }
            else
            {
                HDBackupExpander.Visibility = Visibility.Collapsed;
            }
        }

        #region Section: Learn More
        /// <summary>
        /// Derives the usage from the button's Name by dropping its first 17 characters and
        /// comparing the rest with the UsageCode constants. The name must be at least 17 characters
        /// long, because String.Remove throws otherwise. An unmatched remainder opens the main My
        /// Network help topic.
        /// </summary>
        private void buttonMNLearnMore_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = sender as Button;
            string sUsage = selectedButton.Name;
            sUsage = sUsage.Remove(0, 17);

            // The application's main window handle becomes the owner of the help window.
            IntPtr hWnd = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            uint helpIndex;
            helpIndex = (uint)HelpIndex.HELP_MyNetwork_MainPage;
            if (sUsage == UsageCode.USBBlocking)
            {
                helpIndex = (uint)HelpIndex.HELP_MyComputer_USBDeviceBlocking;
            }
            else if (sUsage == UsageCode.BackupAndRestore)
            {
                helpIndex = (uint)HelpIndex.HELP_MyComputer_HardDriveBackupRestore;
            }
            else if (sUsage == UsageCode.SoftwareHealthMonitor)
            {
                helpIndex = (uint)HelpIndex.HELP_MyNetwork_SoftwareHealthMonitor;
            }
            else if (sUsage == UsageCode.PowerOnMonitor)
            {
                helpIndex = (uint)HelpIndex.HELP_MyComputer_PowerOnTracker;
            }
            else if (sUsage == UsageCode.HardDriveFreeSpace)
            {
                helpIndex = (uint)HelpIndex.HELP_MyNetwork_HDFreeSpace;
            }

            Help.ShowHtmlHelp(hWnd, (uint)Help.IMSS_HELP_CONTEXT, helpIndex, Properties.Resources.String_UserGuideFilename);
        }

        /// <summary>
        /// Only the three named preference buttons react. Each marks the settings page, if it
        /// exists, as opened from network monitoring preferences and then switches the main tab
        /// control to index 2. Any other button name does nothing.
        /// </summary>
        private void buttonMNMonitoringPreferences_Click(object sender, RoutedEventArgs e)
        {
            Button selectedButton = sender as Button;
            if (selectedButton != null)
            {
                switch (selectedButton.Name)
                {
                    case "buttonMNMonitoringPreferencesBNR":
                    case "buttonMNMonitoringPreferencesSHM":
                    case "buttonMNMonitoringPreferencesHDS":
                        PageSettings pageSettings = PageSettings.GetSettingsPage();
                        if (pageSettings != null)
                        {
                            pageSettings.IsFromNetworkMonitoringPreferencesProperty = true;
                        }
                        WindowMain.GetMainWindow().tabControl1.SelectedIndex = 2;
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}

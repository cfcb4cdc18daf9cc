/*
 * Runs the application's main window: a tabbed shell with a details pane that slides out on the
 * right and a rotating image banner along the bottom. The window moves among four modes, banner on
 * or off and details on or off. ChangeMode switches modes instantly, while ChangeModeAni slides
 * the details pane. Both timers in this class only raise flags from thread-pool threads.
 * RefreshGraph, hooked to every rendered frame, consumes those flags on the UI thread to step the
 * slide or rotate the banner images read from the registry. A close request is always cancelled
 * and at most hides the window.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using MelsaVex.Helper.Setting;
using MelsaVex.Provider.ConfigProvider;
using MelsaVex.Helper.Logger;
using System.Windows.Interop;
using MelsaVex.Helper.FileSystem;
using ISBNetworkHealthUtility;
using System.Reflection;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : Window
    {
        /// <summary>
        /// Layout modes stored in m_iMode: "Ads" means the bottom banner is shown and "Detail"
        /// means the system details pane is open. ChangeMode and ChangeModeAni only move between
        /// two modes that differ in exactly one of these two features.
        /// </summary>
        const int iModeMainAds = 0;
        const int iModeMain = 1;
        const int iModeMainAdsDetail = 2;
        const int iModeMainDetail = 3;

        /// <summary>
        /// Minimum window widths without and with the details pane, plus the fixed minimum height.
        /// MinWidth is switched between the first two as the pane opens and closes.
        /// </summary>
        const int iMinWidthMain = 568;
        const int iMinWidthMainDetail = 860;
        const int iMinHeight = 680;
        /// <summary>
        /// Full height of the banner grid, and the duration in seconds of its show and hide
        /// animations.
        /// </summary>
        const int iHeightAdsBanner = 116;
        const double dShiftPeriodAdsBanner = 0.15;
        /// <summary>
        /// Pane width as a fraction of the main area width. Splitting a total T in the ratio 1:0.75
        /// gives the main area T/1.75, so for T = 1400 the main area gets 800 and the pane gets
        /// 600.
        /// </summary>
        const double dRatioDetailToMain = 0.75;

        /// <summary>
        /// Slide tick in ms and total slide time in ms. Each tick moves 20/100, one fifth, of the
        /// distance, so a slide takes about five ticks. The last value is the default banner
        /// rotation period of 30 seconds.
        /// </summary>
        const int m_nTimerInternal = 20;
        const int m_nShiftPeriod = 100;
        const int iIsvRefInterval = 30*1000;

        /// <summary>
        /// Timer that drives the pane slide. Its callback, ExpansionAnimation, runs on a
        /// thread-pool thread and only sets m_bTimeToRefresh.
        /// </summary>
        private System.Threading.Timer m_MyAnimationTimer;
        /// <summary>
        /// True while a slide runs. Dragging, maximise, minimise, size-driven relayout and a second
        /// animated expand are ignored while it is set.
        /// </summary>
        private bool m_bTimerInUse;
        private bool m_bTimeToRefresh;

        /// <summary>
        /// +1.0 while the pane grows and -1.0 while it shrinks. RefreshGraph multiplies by it so
        /// that one end test works in both directions.
        /// </summary>
        private double m_DirectionMultiplier;
        /// <summary>
        /// Per-tick step, current value and target for the window width during a slide. These are
        /// only applied while the window is in the Normal state.
        /// </summary>
        private double m_nShiftWindowStep;
        private double m_CurrentWindowWidth;
        private double m_EndWindowWidth;

        /// <summary>
        /// Per-tick step, current value and target for gridSystemDetails.Width during a slide.
        /// </summary>
        private double m_nShiftGridSDStep;
        private double m_CurrentGridSDWidth;
        private double m_EndGridSDWidth;

        private int m_iMode;

        /// <summary>
        /// The first WindowMain constructed. GetMainWindow returns it so that pages can reach the
        /// window.
        /// </summary>
        static WindowMain m_Instance;

	/// <summary>
	/// System chosen on the My Network page, read back through SelectedSystemID.
	/// </summary>
	private string m_strSelectedSystemID;

	private enumUsageListID m_enumUsageID;

	/// <summary>
	/// Window state saved on suspend and restored on resume.
	/// </summary>
	private WindowState m_eMainWindowState;

        /// <summary>
        /// USB provider set up as slave in the constructor, handed out by GetUSBIf and
        /// uninitialised in OnClosed.
        /// </summary>
        private IntelUSBProvider m_USBIf;

        #region Enum definition
        /// <summary>
        /// The values equal the tab indexes in tabControl1. SwtichToPage relies on this when it
        /// casts the enum straight to SelectedIndex.
        /// </summary>
        public enum enumITDPages
        {
            MyNetwork = 0,
            MyComputer = 1,
            Settings = 2
        }

        #endregion

        #region Constructor/Destructor
        /// <summary>
        /// The three flags enable or disable the three tabs, and nTabIndex selects the tab shown
        /// first.
        /// </summary>
        public WindowMain(bool bMyNetwork, bool bMyComputer, bool bSettings, int nTabIndex)
        {
            InitializeComponent();
            textBlockTitle.Text = Properties.Resources.String_ProductName;
            tabItemMyNetwork.IsEnabled = bMyNetwork;
            tabItemMyComputer.IsEnabled = bMyComputer;
            tabItemSettings.IsEnabled = bSettings;
            tabControl1.SelectedIndex = nTabIndex;

            // Only the first instance is recorded. Later windows leave GetMainWindow pointing at
            // the first.
            if (m_Instance == null)
                m_Instance = this;
            // Starting from iModeMainAdsDetail makes the ChangeMode(iModeMainAds) call below run
            // HideDetailPage. That sets gridSystemDetails.Width to 0, hides button7 and sets
            // MinWidth back to 568, so the window opens with the banner shown and the pane closed.
            m_iMode = iModeMainAdsDetail;
            this.MinWidth = iMinWidthMainDetail;

            Title = Properties.Resources.String_ProductName;
            button8.Visibility = Visibility.Visible;
            buttonRestoreAds.Visibility = Visibility.Collapsed;
            buttonRestore.Visibility = Visibility.Hidden;
            buttonMax.Visibility = Visibility.Visible;
            ChangeMode(iModeMainAds);
            // When the usable width is at most 1320 the window is placed by hand. Left = (W - 418
            // - 568) / 2 and Top = (H - 680) / 2, each floored at 0; with W = 1280 and H = 1024
            // this gives Left 147 and Top 172.
            if (SystemParameters.MaximumWindowTrackWidth <= 1320)            
            {
                double dLeft = (SystemParameters.MaximumWindowTrackWidth - 418 - iMinWidthMain) / 2;
                if (dLeft < 0)
                {
                    dLeft = 0;
                }
                Left = dLeft;
              
                double dTop = (SystemParameters.MaximumWindowTrackHeight - iMinHeight) / 2;
                if (dTop < 0)
                {
                    dTop = 0;
                }
                Top = dTop;
            }
            
            m_bTimerInUse = false;
            m_bTimeToRefresh = false;
            // RefreshGraph runs once per rendered frame on the UI thread. It is the only place
            // where the timer flags set on other threads become layout changes.
            CompositionTarget.Rendering += new EventHandler(RefreshGraph);
            m_USBIf = new IntelUSBProvider();
            m_USBIf.InitializeAsSlave();

            // Banner rotation state. The timer below has a due time of 0, so it fires at once and
            // then every 30 s, each time only setting m_bTimeToFreshAdv.
            m_bTimeToFreshAdv = false;
            m_nRefUrlIndex = 0;
            m_strCurrentUsageCode = "";
            m_alCurrentUsageImageList = new ArrayList();
            m_alCurrentUsageUrlList = new ArrayList();
            m_MyAdvTimer = new System.Threading.Timer(SetAdsRefreshFlag, null, 0, iIsvRefInterval);

            // The logo is logo.png in the folder of the executing assembly, taken as the location
            // up to and including its last backslash. Any exception while building the image
            // leaves imageLogo's background unchanged.
            BitmapImage bi3 = new BitmapImage();
            bool bLogoOK = true;
            try
            {
                bi3.BeginInit();
                String strLogoFilename = Assembly.GetExecutingAssembly().Location;
                int iPosition = strLogoFilename.LastIndexOf('\\');
                strLogoFilename = strLogoFilename.Substring(0, iPosition + 1);
                strLogoFilename += "logo.png";
                bi3.UriSource = new Uri(strLogoFilename);
                bi3.EndInit();
            }
            catch (Exception e)
            {
                bLogoOK = false;
            }
            if (bLogoOK)
            {
                ImageBrush myBrush = new ImageBrush(bi3);
                myBrush.Stretch = Stretch.Uniform;
                myBrush.AlignmentX = AlignmentX.Right;
                imageLogo.Background = myBrush;
            }
            // Loads the banner entries for the initial usage code and restarts the rotation timer.
            UpdateISVReferenceBanner("INI\\");

            frameMyNetwork.Navigate(new PageMyNetwork());
            frameMyComputer.Navigate(new PageMyComputer());
            frameSettings.Navigate(new PageSettings());
            frameSystemDetails.Navigate(new SystemDetails());

            // Closing is redirected to the hide logic, and power events minimise and restore the
            // window.
            StateChanged += WindowMain_StateChanged;
            Closing += WindowMain_Closing;
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

			this.Loaded += new RoutedEventHandler(WindowMain_Loaded);
        }

        /// <summary>
        /// A window created as Topmost keeps that only until it has loaded; after that it stacks
        /// like any other window.
        /// </summary>
        void WindowMain_Loaded(object sender, RoutedEventArgs e)
        {
			if (this.Topmost)
			{
				this.Topmost = false;
			}
        }

        /// <summary>
        /// On suspend the current window state is saved and the window is minimised. On resume the
        /// saved state is reapplied and the window is activated. Other power modes are only logged.
        /// If resume arrives with no earlier suspend, the field still holds its default enum value,
        /// Normal. Exceptions are logged at error level and not rethrown.
        /// </summary>
        void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            try
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Log_WARN, "UI-WindowMain.xaml.cs", "System power mode changed, it is going to: {0}", 
                        e.Mode.ToString());
                switch (e.Mode)
                {
                    case PowerModes.Suspend:
                    	m_eMainWindowState = this.WindowState;
						this.WindowState = WindowState.Minimized;
                        break;
                    case PowerModes.Resume:
						WindowState = m_eMainWindowState;
                        Activate();
                        break;
                }
            }
            catch (Exception ex)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Log_ERROR, "UI-WindowMain.xaml.cs", "System power mode changed exception: {0}",
                        ex.Message);
            }
        }

        /// <summary>
        /// Every close request is cancelled and passed to buttonClose_Click, which at most hides
        /// the window, so the window object stays alive.
        /// </summary>
        public void WindowMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            buttonClose_Click(null,null);
        }

		/// <summary>
		/// In Dashboard mode the discovery scan interval follows the window: a minimised window
		/// uses the background interval and any other state uses the normal one. In other dashboard
		/// modes the interval is left alone.
		/// </summary>
		void WindowMain_StateChanged(object sender, EventArgs e)
		{
			if (DashboardModeMgr.GetDashboardModeMgr().GetDashboardMode() == DashboardModeMgr.enumDashboardMode.Dashboard)
			{
				if (WindowState == WindowState.Minimized)
				{
					DiscoveryEngine.GetManager().SetScanInterval(Constants.BACKEND_DISCOVERY_INTREVAL);
				}
				else
				{
					DiscoveryEngine.GetManager().SetScanInterval(Constants.NORMAL_DISCOVERY_INTREVAL);
				}
			}
		}

        /// <summary>
        /// Called when a system is picked on My Network. The selection is stored before the pane
        /// opens, and the pane opens with animation only from iModeMain or iModeMainAds. The frame
        /// is refreshed in every case, so an already open pane reloads for the new selection.
        /// </summary>
        public void MyNetworkPage_LoadSystemDetailsPageEvent(String strSystemID, String strNameIP, enumUsageListID eUsageID)
        {
            m_enumUsageID = eUsageID;
            m_strSelectedSystemID = strSystemID;
            textBlockNameIP.Text = strNameIP;
            if (m_iMode == iModeMain)
            {
                ChangeModeAni(iModeMainDetail);
            }
            else if (m_iMode == iModeMainAds)
            {
                ChangeModeAni(iModeMainAdsDetail);
            }
            frameSystemDetails.Refresh();                                      
        }

        /// <summary>
        /// Returns the first constructed window, or null if none has been constructed yet.
        /// </summary>
        static public WindowMain GetMainWindow()
        {
            return m_Instance;
        }
#region SelectedSystemDetailsInterface
        public String SelectedSystemID()
        {
            return m_strSelectedSystemID;
        }
        public enumUsageListID SelectedUsageID()
        {
            return m_enumUsageID;
        }
#endregion
        public bool IsMyNetworkEnabled()
        {
            return tabItemMyNetwork.IsEnabled;
        }
        public bool IsMyComputerEnabled()
        {
            return tabItemMyComputer.IsEnabled;
        }
        public IntelUSBProvider GetUSBIf()
        {
            return m_USBIf;
        }
        #endregion

        /// <summary>
        /// A left press anywhere on the borderless window drags it, except during a slide.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!m_bTimerInUse)
                this.DragMove();
        }

        /// <summary>
        /// Unless the settings page returns ContinueSetting, the window is hidden rather than
        /// closed. It is minimised, removed from the taskbar and made fully transparent.
        /// IsVisibleWindow reports false afterwards because Opacity is 0.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            if (PageSettings.GetSettingsPage().OnLeavingSettingPage() != DialogGenericMsgBox2.enumButtons.ContinueSetting)
            {
                WindowState = WindowState.Minimized;
                ShowInTaskbar = false;
                Opacity = 0.0; 
            }
        }

        /// <summary>
        /// Normal becomes Maximized; any other state, Minimized included, becomes Normal. buttonMax
        /// and buttonRestore are swapped so only the button for the other state shows. Clicks are
        /// ignored during a slide.
        /// </summary>
        private void buttonMax_Click(object sender, RoutedEventArgs e)
        {
            if (!m_bTimerInUse)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    this.WindowState = WindowState.Maximized;
                    buttonRestore.Visibility = Visibility.Visible;
                    buttonMax.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                    buttonRestore.Visibility = Visibility.Hidden;
                    buttonMax.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Ignored during a slide.
        /// </summary>
        private void buttonMin_Click(object sender, RoutedEventArgs e)
        {
            if (!m_bTimerInUse)
            {
                WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Instant mode switch. Each target accepts only the two modes that differ from it in one
        /// feature; from any other mode, the target itself included, nothing happens. For example,
        /// from iModeMainAdsDetail the target iModeMainAds runs HideDetailPage, while iModeMain is
        /// ignored. m_iMode is set before the helper runs.
        /// </summary>
        private void ChangeMode(int iNewMode)
        {
            this.MinHeight = iMinHeight;
            switch (iNewMode)
            {
                case iModeMainAds:
                    if (m_iMode == iModeMain)
                    {
						m_iMode = iNewMode;
                        RestoreAdsBanner();
                    }
                    else if(m_iMode == iModeMainAdsDetail)
                    {
						m_iMode = iNewMode;
                        HideDetailPage();
                    }
                    break;
                case iModeMain:
                    if (m_iMode == iModeMainAds)
                    {
						m_iMode = iNewMode;
                        HideAdsBanner();
                    }
                    else if (m_iMode == iModeMainDetail)
                    {
						m_iMode = iNewMode;
                    	HideDetailPage();
                    }
                    break;
                case iModeMainAdsDetail:
                    if (m_iMode == iModeMainAds)
                    {
						m_iMode = iNewMode;
                        ExpandDetailPage();
                    }
                    else if (m_iMode == iModeMainDetail)
                    {
						m_iMode = iNewMode;
                        RestoreAdsBanner();
                    }
                    break;
                case iModeMainDetail:
                    if (m_iMode == iModeMain)
                    {
						m_iMode = iNewMode;
                        ExpandDetailPage();
                    }
                    else if (m_iMode == iModeMainAdsDetail)
                    {
						m_iMode = iNewMode;
                        HideAdsBanner();
                    }
                    break;
           }
        }

        /// <summary>
        /// Same transitions as ChangeMode, but opening or closing the pane goes through the
        /// animated ExpandDetailPageAni and HideDetailPageAni. Banner changes use the same
        /// HideAdsBanner and RestoreAdsBanner. m_iMode takes the new value at once, before the
        /// slide finishes.
        /// </summary>
        private void ChangeModeAni(int iNewMode)
        {
            this.MinHeight = iMinHeight;
            switch (iNewMode)
            {
                case iModeMainAds:
                    if (m_iMode == iModeMain)
                    {
						m_iMode = iNewMode;
                        RestoreAdsBanner();
                    }
                    else if (m_iMode == iModeMainAdsDetail)
                    {
						m_iMode = iNewMode;
                        HideDetailPageAni();
                    }
                    break;
                case iModeMain:
                    if (m_iMode == iModeMainAds)
                    {
						m_iMode = iNewMode;
                        HideAdsBanner();
                    }
                    else if (m_iMode == iModeMainDetail)
                    {
						m_iMode = iNewMode;
                        HideDetailPageAni();
                    }
                    break;
                case iModeMainAdsDetail:
                    if (m_iMode == iModeMainAds)
                    {
						m_iMode = iNewMode;
                        ExpandDetailPageAni();
                    }
                    else if (m_iMode == iModeMainDetail)
                    {
						m_iMode = iNewMode;
                        RestoreAdsBanner();
                    }
                    break;
                case iModeMainDetail:
                    if (m_iMode == iModeMain)
                    {
						m_iMode = iNewMode;
                        ExpandDetailPageAni();
                    }
                    else if (m_iMode == iModeMainAdsDetail)
                    {
						m_iMode = iNewMode;
                        HideAdsBanner();
                    }
                    break;
            }
        }

        /// <summary>
        /// Instant opening of the pane. In Normal the window widens by 0.75 × the main grid width,
        /// but to at least 860; with a main grid of 540 and a window of 568 it becomes 973. A
        /// maximised window cannot grow, so its width is split instead. A minimised window only
        /// gets button7 and MinWidth changed.
        /// </summary>
        private void ExpandDetailPage()
        {
            if(this.WindowState == WindowState.Normal)
            {
                double dWidthGridSd = dRatioDetailToMain * gridMain.ActualWidth;
                double dNewMainWindowWidth = this.ActualWidth + dWidthGridSd;
                if (dNewMainWindowWidth < iMinWidthMainDetail)
                {
                    dNewMainWindowWidth = iMinWidthMainDetail;
                }
                this.Width = dNewMainWindowWidth;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                // dWidthOfDist2GridBorders is the window width outside gridWindow, so the total
                // reduces to gridWindow's width minus both side images plus 3. That total is then
                // split 1:0.75, with each part truncated to whole pixels.
                double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                double dTotalWidth = this.ActualWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                double dAppWidth = (int)( dTotalWidth/(1 + dRatioDetailToMain));
                double dGridSdWidth = (int)(dTotalWidth - dAppWidth);
                gridSystemDetails.Width = dGridSdWidth;
                // The right margins of the main grid and the banner leave room for image7 plus the
                // new pane width.
                Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, image7.Width + dGridSdWidth - 5, gridMain.Margin.Bottom);
                Thickness ma = new Thickness(gridAds.Margin.Left, gridAds.Margin.Top, image7.Width + dGridSdWidth - 5, gridAds.Margin.Bottom);
                Thickness mic = new Thickness(imageBottonRightCorner.Margin.Left, imageBottonRightCorner.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, imageBottonRightCorner.Margin.Bottom);
                gridAds.Margin = ma;
                gridMain.Margin = mm;
                imageBottonRightCorner.Margin = mic;
            }
            button7.Visibility = Visibility.Visible;
            this.MinWidth = iMinWidthMainDetail;
        }

        /// <summary>
        /// Sets up an animated opening and starts the tick timer, doing nothing while another slide
        /// runs. Example in Normal: main grid 540 and window 568 give a pane of 405, a target of
        /// 973 and steps of 81. The pane goes 0, 81, 162, 243, 324 and snaps to 405 on the fifth
        /// tick.
        /// </summary>
        private void ExpandDetailPageAni()
        {
            if (!m_bTimerInUse)
            {
                if (this.WindowState == WindowState.Normal)
                {
                    double dGridSDWidth = (int)(dRatioDetailToMain * gridMain.ActualWidth);
                    double dNewMainWindowWidth = (int)(this.ActualWidth + dGridSDWidth);
                    // If the target width falls below 860, or above the largest window the system
                    // allows, the width is clamped. The pane width is then recomputed as the 0.75
                    // share of the clamped width's 1:0.75 split.
                    if (dNewMainWindowWidth < iMinWidthMainDetail)
                    {
                        dNewMainWindowWidth = iMinWidthMainDetail;
                        double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                        double dTotalWidth = dNewMainWindowWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                        double dAppWidth = (int)(dTotalWidth / (1 + dRatioDetailToMain));
                        dGridSDWidth = (int)(dTotalWidth - dAppWidth);
                    }
                    else if (dNewMainWindowWidth > SystemParameters.MaximumWindowTrackWidth)
                    {
                        dNewMainWindowWidth = SystemParameters.MaximumWindowTrackWidth;
                        double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                        double dTotalWidth = dNewMainWindowWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                        double dAppWidth = (int)(dTotalWidth / (1 + dRatioDetailToMain));
                        dGridSDWidth = (int)(dTotalWidth - dAppWidth);
                    }
                    m_EndWindowWidth = dNewMainWindowWidth;
                    m_CurrentWindowWidth = this.ActualWidth;
                    m_nShiftWindowStep = (m_EndWindowWidth - m_CurrentWindowWidth) * m_nTimerInternal / m_nShiftPeriod;
                    m_EndGridSDWidth = dGridSDWidth;
                    m_CurrentGridSDWidth = 0;
                    m_nShiftGridSDStep = (m_EndGridSDWidth - m_CurrentGridSDWidth) * m_nTimerInternal / m_nShiftPeriod;
                }
                else if (this.WindowState == WindowState.Maximized)
                {
                    double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                    double dTotalWidth = this.ActualWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                    double dAppWidth = (int)(dTotalWidth / (1 + dRatioDetailToMain));
                    double dGridSdWidth = (int)(dTotalWidth - dAppWidth);
                    m_EndWindowWidth = this.ActualWidth;
                    m_CurrentWindowWidth = this.ActualWidth;
                    m_nShiftWindowStep = 0;
                    m_EndGridSDWidth = dGridSdWidth;
                    m_CurrentGridSDWidth = 0;
                    m_nShiftGridSDStep = (m_EndGridSDWidth - m_CurrentGridSDWidth) * m_nTimerInternal / m_nShiftPeriod;
                }
                m_MyAnimationTimer = new System.Threading.Timer(ExpansionAnimation, null, 0, m_nTimerInternal);
                m_bTimerInUse = true;
                m_bTimeToRefresh = false;
                m_DirectionMultiplier = 1.0;
            }
        }
        /// <summary>
        /// Animated closing. In Normal the target window width is the current width minus the
        /// pane's actual width, floored at 568, and the pane slides to 0. When maximised the window
        /// stays fixed and the pane slides from its split share to 0. button7 is hidden and
        /// MinWidth lowered at the start, not when the slide ends.
        /// </summary>
        private void HideDetailPageAni()
        {
            if (this.WindowState == WindowState.Normal)
            {
                double dNewMainWindowWidth = (int)(this.ActualWidth - gridSystemDetails.ActualWidth);
                if (dNewMainWindowWidth < iMinWidthMain)
                {
                    dNewMainWindowWidth = iMinWidthMain;
                }
                m_EndWindowWidth = dNewMainWindowWidth;
                m_CurrentWindowWidth = this.ActualWidth;
                m_nShiftWindowStep = (m_EndWindowWidth - m_CurrentWindowWidth) * m_nTimerInternal / m_nShiftPeriod;
                m_EndGridSDWidth = 0.0;
                m_CurrentGridSDWidth = gridSystemDetails.ActualWidth;
                m_nShiftGridSDStep = (m_EndGridSDWidth - m_CurrentGridSDWidth) * m_nTimerInternal / m_nShiftPeriod;
            }
            else if (this.WindowState == WindowState.Maximized)
            {
                double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                double dTotalWidth = this.ActualWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                double dAppWidth = (int)(dTotalWidth / (1 + dRatioDetailToMain));
                double dGridSdWidth = (int)(dTotalWidth - dAppWidth);
                m_EndWindowWidth = this.ActualWidth;
                m_CurrentWindowWidth = this.ActualWidth;
                m_nShiftWindowStep = 0;
                m_EndGridSDWidth = 0;
                m_CurrentGridSDWidth = dGridSdWidth;
                m_nShiftGridSDStep = (m_EndGridSDWidth - m_CurrentGridSDWidth) * m_nTimerInternal / m_nShiftPeriod;
            }
            m_MyAnimationTimer = new System.Threading.Timer(ExpansionAnimation, null, 0, m_nTimerInternal);
            m_bTimerInUse = true;
            m_bTimeToRefresh = false;
            m_DirectionMultiplier = -1.0;
            button7.Visibility = Visibility.Hidden;
            this.MinWidth = iMinWidthMain;
        }

        /// <summary>
        /// Runs on a thread-pool thread and touches no UI, only raising the flag. If several ticks
        /// pass between rendered frames, they add up to a single step in RefreshGraph.
        /// </summary>
        public void ExpansionAnimation(object state)
        {
            m_bTimeToRefresh = true;
        }

        /// <summary>
        /// Per-frame handler on the UI thread. Each pending tick moves the pane one step. The test
        /// direction × (current + step - end) &gt;= 0 is true when the next step would reach or
        /// pass the target, and then both widths snap to their targets. Example, closing 405 to 0
        /// with step -81: at 81 the test gives -1 × 0 &gt;= 0, so the pane ends at 0.
        /// </summary>
        protected void RefreshGraph(object sender, EventArgs e)
        {
            if (m_bTimerInUse)
            {
                if (m_bTimeToRefresh)
                {
                    m_bTimeToRefresh = false;
                    bool bAnimationEnd = false;
                    if (WindowState == WindowState.Normal)
                    {
                        if (m_DirectionMultiplier * (m_CurrentGridSDWidth + m_nShiftGridSDStep - m_EndGridSDWidth) >= 0)
                        {
                            m_CurrentGridSDWidth = m_EndGridSDWidth;
                            m_CurrentWindowWidth = m_EndWindowWidth;
                            bAnimationEnd = true;
                        }
                        else
                        {
                            // In Normal the steps are truncated to whole pixels before being
                            // added. The end test above uses the untruncated step.
                            m_CurrentGridSDWidth += (int)m_nShiftGridSDStep;
                            m_CurrentWindowWidth += (int)m_nShiftWindowStep;
                        }
                        
                        // The right margin of the main grid, banner and corner image is image7's
                        // width plus the current pane width minus 3, so they stay left of the pane
                        // as it moves.
                        Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, gridMain.Margin.Bottom);
                        Thickness ma = new Thickness(gridAds.Margin.Left, gridAds.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, gridAds.Margin.Bottom );
                        Thickness mi = new Thickness(imageBottonRightCorner.Margin.Left, imageBottonRightCorner.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, imageBottonRightCorner.Margin.Bottom );
                        gridAds.Margin = ma;
                        gridMain.Margin = mm;                       
                        imageBottonRightCorner.Margin = mi;
                        gridSystemDetails.Width = m_CurrentGridSDWidth;
                        this.Width = m_CurrentWindowWidth;
                    }
                    else if (WindowState == WindowState.Maximized)
                    {
                        if (m_DirectionMultiplier * (m_CurrentGridSDWidth + m_nShiftGridSDStep - m_EndGridSDWidth) >= 0)
                        {
                            m_CurrentGridSDWidth = m_EndGridSDWidth;
                            m_CurrentWindowWidth = m_EndWindowWidth;
                            bAnimationEnd = true;
                        }
                        else
                        {
                            m_CurrentGridSDWidth += m_nShiftGridSDStep;
                        }
                        Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, gridMain.Margin.Bottom);
                        Thickness ma = new Thickness(gridAds.Margin.Left, gridAds.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, gridAds.Margin.Bottom );
                        Thickness mi = new Thickness(imageBottonRightCorner.Margin.Left, imageBottonRightCorner.Margin.Top, image7.Width + m_CurrentGridSDWidth - 3, imageBottonRightCorner.Margin.Bottom );
                        gridSystemDetails.Width = m_CurrentGridSDWidth;

                        gridAds.Margin = ma;
                        gridMain.Margin = mm;
                        imageBottonRightCorner.Margin = mi;
                    }
                    // The timer is disposed and the lock is released. An opening slide shows
                    // button7 and raises MinWidth to 860 only now. A closing slide already did its
                    // part in HideDetailPageAni.
                    if (bAnimationEnd)
                    {
                        m_MyAnimationTimer.Dispose();
                        m_bTimerInUse = false;
                        if (m_DirectionMultiplier > 0.0)
                        {
                            button7.Visibility = Visibility.Visible;
                            this.MinWidth = iMinWidthMainDetail;
                        }
                    }
                }
            }
            // Banner rotation runs on the same frame handler, using the flag set by m_MyAdvTimer.
            if (m_bTimeToFreshAdv)
            {
                RefreshIsvRefBanner();
                m_bTimeToFreshAdv = false;
            }
        }

        /// <summary>
        /// Instant closing of the pane. The window shrinks by the pane width, but not below 568.
        /// The margins drop back to image7's width minus 2, and the pane width becomes 0.
        /// </summary>
        private void HideDetailPage()
        {
            this.MinWidth = iMinWidthMain;
            double dNewWidth;
            if ((this.ActualWidth - gridSystemDetails.Width) >= iMinWidthMain)
                dNewWidth = this.ActualWidth - gridSystemDetails.Width;
            else
                dNewWidth = iMinWidthMain;
            Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, image7.Width - 2, gridMain.Margin.Bottom);
            Thickness ma = new Thickness(gridAds.Margin.Left, gridAds.Margin.Top, image7.Width - 2, gridAds.Margin.Bottom );
            Thickness mi = new Thickness(imageBottonRightCorner.Margin.Left, imageBottonRightCorner.Margin.Top, image7.Width - 2, imageBottonRightCorner.Margin.Bottom );
            gridMain.Margin = mm;
            gridAds.Margin = ma;
            imageBottonRightCorner.Margin = mi;
            gridSystemDetails.Width = 0;
            this.Width = dNewWidth;
            button7.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Collapses the banner by animating gridAds height to 0 over 0.15 s and reducing
        /// gridMain's bottom margin by 114 (116 - 2). The height animation keeps holding 0
        /// afterwards because its fill behaviour is left at the default. The margin animation uses
        /// FillBehavior.Stop, so once it ends the base value set on gridMain.Margin applies.
        /// </summary>
        private void HideAdsBanner()
        {
            Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, gridMain.Margin.Right, gridMain.Margin.Bottom - iHeightAdsBanner + 2);
            DoubleAnimation myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = gridAds.Height;
            myDoubleAnimation.To = 0;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(dShiftPeriodAdsBanner));
            myDoubleAnimation.AutoReverse = false;
            gridAds.BeginAnimation(Grid.HeightProperty, myDoubleAnimation);
            gridMain.Margin = mm;
            ThicknessAnimation myThicknessAnimation = new ThicknessAnimation();
            myThicknessAnimation.From = gridMain.Margin;
            myThicknessAnimation.To = mm;
            myThicknessAnimation.Duration = new Duration(TimeSpan.FromSeconds(dShiftPeriodAdsBanner));
            myThicknessAnimation.AutoReverse = false;
            myThicknessAnimation.FillBehavior = FillBehavior.Stop;
            gridMain.BeginAnimation(Grid.MarginProperty, myThicknessAnimation);
            button8.Visibility = Visibility.Hidden;
            buttonRestoreAds.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Reverse of HideAdsBanner: height goes from 0 to 116 and the bottom margin grows by 114.
        /// From is read before the base margin is set to the target, so the animation runs from the
        /// old margin to the new one and then gives way to a base value equal to its end.
        /// </summary>
        private void RestoreAdsBanner()
        {
            Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, gridMain.Margin.Right, gridMain.Margin.Bottom + iHeightAdsBanner - 2);
            DoubleAnimation myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = iHeightAdsBanner;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(dShiftPeriodAdsBanner));
            myDoubleAnimation.AutoReverse = false;
            gridAds.BeginAnimation(Grid.HeightProperty, myDoubleAnimation);
            ThicknessAnimation myThicknessAnimation = new ThicknessAnimation();
            myThicknessAnimation.From = gridMain.Margin;
            gridMain.Margin = mm;
            myThicknessAnimation.To = mm;
            myThicknessAnimation.Duration = new Duration(TimeSpan.FromSeconds(dShiftPeriodAdsBanner));
            myThicknessAnimation.AutoReverse = false;
            myThicknessAnimation.FillBehavior = FillBehavior.Stop;
            gridMain.BeginAnimation(Grid.MarginProperty, myThicknessAnimation);
            button8.Visibility = Visibility.Visible;
            buttonRestoreAds.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Closes the pane with animation from either detail mode and keeps the banner state.
        /// </summary>
        private void buttonHideRight_Click(object sender, RoutedEventArgs e)
        {
            if (m_iMode == iModeMainDetail)
            {
                ChangeModeAni(iModeMain);
            }
            else if (m_iMode == iModeMainAdsDetail)
            {
                ChangeModeAni(iModeMainAds);
            }
        }

        /// <summary>
        /// Toggles the banner in any of the four modes without touching the pane.
        /// buttonRestoreAds_Click has the same four transitions.
        /// </summary>
        private void buttonHideAdsBanner_Click(object sender, RoutedEventArgs e)
        {
            if (m_iMode == iModeMainAdsDetail)
            {
                ChangeMode(iModeMainDetail);
            }
            else if (m_iMode == iModeMain)
            {
                ChangeMode(iModeMainAds);
            }
            else if (m_iMode == iModeMainAds)
            {
                ChangeMode(iModeMain);
            }
            else if (m_iMode == iModeMainDetail)
            {
                ChangeMode(iModeMainAdsDetail);
            }
        }

        /// <summary>
        /// While no slide runs and the pane is open, each resize re-splits the width. The pane gets
        /// T minus floor(T/1.75), truncated, where T is gridWindow's width minus the side images
        /// plus 3; T = 1400 gives a pane of 600. During a slide RefreshGraph sets these values
        /// instead.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!m_bTimerInUse)
            {
                if (m_iMode == iModeMainAdsDetail || m_iMode == iModeMainDetail )
                {
                    double dWidthOfDist2GridBorders = this.ActualWidth - gridWindow.ActualWidth;
                    double dTotalWidth = this.ActualWidth - dWidthOfDist2GridBorders - image6.Width - image7.Width + 3;
                    double dAppWidth = (int)(dTotalWidth / (1 + dRatioDetailToMain));
                    int dGridSdWidth = (int)(dTotalWidth - dAppWidth);
                    gridSystemDetails.Width = dGridSdWidth;
                    Thickness mm = new Thickness(gridMain.Margin.Left, gridMain.Margin.Top, image7.Width + dGridSdWidth - 5, gridMain.Margin.Bottom);
                    Thickness ma = new Thickness(gridAds.Margin.Left, gridAds.Margin.Top, image7.Width + dGridSdWidth - 5 , gridAds.Margin.Bottom );
                    Thickness mi = new Thickness(imageBottonRightCorner.Margin.Left, imageBottonRightCorner.Margin.Top, image7.Width + dGridSdWidth - 5 , imageBottonRightCorner.Margin.Bottom );
                    gridAds.Margin = ma;
                    gridMain.Margin = mm;
                    imageBottonRightCorner.Margin = mi;
                }
            }
        }

        /// <summary>
        /// Same banner toggle as buttonHideAdsBanner_Click.
        /// </summary>
        private void buttonRestoreAds_Click(object sender, RoutedEventArgs e)
        {
            if (m_iMode == iModeMainDetail)
            {
                ChangeMode(iModeMainAdsDetail);
            }
            else if (m_iMode == iModeMain)
            {
                ChangeMode(iModeMainAds);
            }
            else if (m_iMode == iModeMainAds)
            {
                ChangeMode(iModeMain);
            }
            else if (m_iMode == iModeMainAdsDetail)
            {
                ChangeMode(iModeMainDetail);
            }
        }


        /// <summary>
        /// Asks for confirmation and, on OK, acknowledges all messages. Whether or not the user
        /// confirmed, an open pane is told to redraw for the selected system.
        /// </summary>
        private void buttonRemoveAllMessages_Click(object sender, RoutedEventArgs e)
        {
            DialogGenericMsgBox dlg = new DialogGenericMsgBox(Properties.Resources.String_ProductName, Properties.Resources.String_SP_RemoveAllMessageContent,
                true, false);
            if (dlg.ShowDialog() == true)
            {
                InventoryQueryEngine.GetInventoryQueryEngine().AcknowledgeAllMessages();
            }
            if (m_iMode == iModeMainDetail || m_iMode == iModeMainAdsDetail)
            {
				SystemDetails pageSystemDetails = SystemDetails.GetSystemDetailsPage();
                if (pageSystemDetails != null)
                {
                    pageSystemDetails.SystemDetailsUpdatedOnUIThreadProc(m_strSelectedSystemID);
                }
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the button keeps its layout space.
        /// </summary>
        public void ShowRemoveAllMessageButton(bool bShow)
        {
            if (bShow == true)
                buttonRemoveAllMessages.Visibility = Visibility.Visible;
            else
                buttonRemoveAllMessages.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fades the newly selected frame in from transparent over 0.5 s. Selecting My Computer or
        /// Settings also closes the pane with animation and keeps the banner state.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;

            DoubleAnimation myDoubleAnimation = new DoubleAnimation();
            myDoubleAnimation.From = 0;
            myDoubleAnimation.To = 1;
            myDoubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.5));
            myDoubleAnimation.AutoReverse = false;
            switch (tabControl.SelectedIndex)
            {
                case 0:
                    frameMyNetwork.BeginAnimation(Frame.OpacityProperty, myDoubleAnimation);
                    break;
                case 1:
                    frameMyComputer.BeginAnimation(Frame.OpacityProperty, myDoubleAnimation);
                    if (m_iMode == iModeMainDetail)
                        ChangeModeAni(iModeMain);
                    else if (m_iMode == iModeMainAdsDetail)
                        ChangeModeAni(iModeMainAds);
                    break;
                case 2:
                    frameSettings.BeginAnimation(Frame.OpacityProperty, myDoubleAnimation);
                    if (m_iMode == iModeMainDetail)
                        ChangeModeAni(iModeMain);
                    else if (m_iMode == iModeMainAdsDetail)
                        ChangeModeAni(iModeMainAds);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Uninitialises the USB provider if it exists and tells the tray icon before the base
        /// handler runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (m_USBIf != null)
            {
                m_USBIf.Uninitialize();
            }
            (System.Windows.Application.Current as App).GetTrayIcon().OnMainWindowClosed();
            base.OnClosed(e);
        }

        /// <summary>
        /// Opens the help topic that matches the current tab. The index starts at the My Network
        /// topic, so any other tab index falls back to it. The owner handle comes from
        /// Application.Current.MainWindow.
        /// </summary>
        private void buttonMoreInfoMain_Click(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper winHandle = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr hWnd = winHandle.Handle;
            uint iHelpIndex = (uint)HelpIndex.HELP_MyNetwork_MainPage;
            switch (tabControl1.SelectedIndex)
            {
                case 0:
                    iHelpIndex = (uint)HelpIndex.HELP_MyNetwork_MainPage;
                    break;
                case 1:
                    iHelpIndex = (uint)HelpIndex.HELP_MyComputer_MainPage;
                    break;
                case 2:
                    iHelpIndex = (uint)HelpIndex.HELP_Settings_MainPage;
                    break;
            }
            Help.ShowHtmlHelp(hWnd, Help.IMSS_HELP_CONTEXT, iHelpIndex, Properties.Resources.String_UserGuideFilename);
        }

        /// <summary>
        /// Opens the help topic for the system details pane.
        /// </summary>
        private void buttonMoreInfoSD_Click(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper winHandle = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr hWnd = winHandle.Handle;
            Help.ShowHtmlHelp(hWnd, Help.IMSS_HELP_CONTEXT, (uint)HelpIndex.HELP_System_Details, Properties.Resources.String_UserGuideFilename);
        }

        /// <summary>
        /// Opens the help table of contents, the same as pressing F1.
        /// </summary>
        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            WindowInteropHelper winHandle = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr hWnd = winHandle.Handle;
            Help.ShowHtmlHelp(hWnd, Help.IMSS_HELP_TOC, 0, Properties.Resources.String_UserGuideFilename);
        }

        /// <summary>
        /// Selects the My Computer tab and disables My Network. After that, SwtichToPage refuses
        /// MyNetwork and IsMyNetworkEnabled returns false.
        /// </summary>
        public void BrowseToMyComputerPage()
        {
            tabControl1.SelectedIndex = 1;
            tabItemMyNetwork.IsEnabled = false;
        }

        /// <summary>
        /// Selects the tab whose index equals the enum value. If that tab is disabled, the current
        /// tab stays. Values outside the enum skip the checks and are written to SelectedIndex as
        /// they are.
        /// </summary>
        public void SwtichToPage(enumITDPages eITDPages)
        {
            switch (eITDPages)
            {
                case enumITDPages.MyNetwork:
                    if (tabItemMyNetwork.IsEnabled == false)
                        return;
                    break;
                case enumITDPages.MyComputer:
                    if (tabItemMyComputer.IsEnabled == false)
                        return;
                    break;
                case enumITDPages.Settings:
                    if (tabItemSettings.IsEnabled == false)
                        return;
                    break;
                default:
                    break;
            }
            tabControl1.SelectedIndex = (int)eITDPages;
        }

        /// <summary>
        /// Opens the About dialog through the tray icon. Any exception is ignored.
        /// </summary>
        private void buttonAbout_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (System.Windows.Application.Current as App).m_TrayIcon.LaunchAboutDialog();
            }
            catch
            { 
            }
        }

        /// <summary>
        /// True only when Visibility is Visible and Opacity is not 0. A window hidden by
        /// buttonClose_Click counts as not visible even though its Visibility is unchanged.
        /// </summary>
        public Boolean IsVisibleWindow()
        {
            if (this.Visibility == Visibility.Visible && this.Opacity != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reloads the banner entries for a usage code from the registry subkeys under that code.
        /// The same code as last time returns at once, so rotation is not reset, and an empty code
        /// is ignored entirely.
        /// </summary>
        public void UpdateISVReferenceBanner(String strUsageCode)
        {
            if (m_strCurrentUsageCode == strUsageCode)
            {
                return;
            }
            if (strUsageCode != "")
            {
                BitmapImage bi3;
                m_alCurrentUsageImageList.Clear();
                m_alCurrentUsageUrlList.Clear();
                String[] KeyList = RegistrySettingMethod.EnumKeys(Properties.Resources.String_Registry_Root_ISVRef, strUsageCode);
                // With no subkey list, or an empty one, the code is reset to "" so that a later
                // call with the same code tries again. The lists are already cleared, so the next
                // rotation shows the default image.
                if (KeyList == null)
                {
                    m_strCurrentUsageCode = "";
                    m_nRefUrlIndex = 0;
                    RestartTimer();
                    return;
                }
                int iCount = KeyList.GetLength(0);
                if (iCount == 0)
                {
                    m_strCurrentUsageCode = "";
                    m_nRefUrlIndex = 0;
                    RestartTimer();
                    return;
                }
                // Each subkey supplies one image path and one URL. An entry whose image value is
                // missing or fails to load is skipped as a whole, so both lists keep the same
                // length and matching indexes.
                foreach (String strNIC_Guid in KeyList)
                {
                    bool bImageOK = true;
                    bi3 = new BitmapImage();
                    try
                    {
                        String strValue = (String)RegistrySettingMethod.GetValue(Properties.Resources.String_Registry_Root_ISVRef + strUsageCode,
                            strNIC_Guid, ISVRefSubkey.KeyForImage);
                        if (strValue == null)
                        {
                            bImageOK = false;
                        }
                        else
                        {
                            bi3.BeginInit();
                            bi3.UriSource = new Uri(strValue);
                            bi3.EndInit();
                        }
                    }
                    catch (Exception e)
                    {
                        bImageOK = false;
                    }
                    if (bImageOK)
                    {
                        m_alCurrentUsageImageList.Add(bi3);
                        String strValue = RegistrySettingMethod.GetValue(Properties.Resources.String_Registry_Root_ISVRef + strUsageCode,
                            strNIC_Guid, ISVRefSubkey.KeyForURL) as String;
                        if (strValue != null)
                        {
                            if (strValue.Contains("http://") || strValue.Contains("https://"))
                                m_alCurrentUsageUrlList.Add(strValue);
                            else
                                m_alCurrentUsageUrlList.Add(String.Empty);
                        }
                        else
                        {
                            m_alCurrentUsageUrlList.Add(String.Empty);
                        }
                    }
                }
                // The index starts at the last entry so that the first increment in
                // RefreshIsvRefBanner wraps to 0. With 3 images the index goes 2, then 3, then
                // wraps to 0, showing the first image.
                if (m_alCurrentUsageImageList.Count > 0)
                {
                    m_nRefUrlIndex = m_alCurrentUsageImageList.Count - 1;
                }
                else
                {
                    m_nRefUrlIndex = 0;
                }
				// The code is recorded only when the subkey list was not empty. RestartTimer uses
				// a due time of 0, so the new images appear on the next frame.
				m_strCurrentUsageCode = strUsageCode;
                RestartTimer();
            }
        }

        /// <summary>
        /// Applies the rotation period from the cycle value under the root key. A null value means
        /// 30000 ms, and a value that cannot be converted also falls back to 30000. Otherwise the
        /// converted value is floored at 1000 ms, so 500 becomes 1000. Every path restarts the
        /// timer with a due time of 0.
        /// </summary>
        private void RestartTimer()
        {
            object cycle = RegistrySettingMethod.GetValue(Properties.Resources.String_Registry_Root_ISVRef, "", ISVRefSubkey.KeyForCycle);
            if (cycle == null)
            {
                m_MyAdvTimer.Change(0, iIsvRefInterval);
                return;
            }
            int iInterval;
            try
            {
                iInterval = Convert.ToInt32(cycle);
                if (iInterval < 1000)
                    iInterval = 1000;
            }
            catch (Exception e)
            {
                iInterval = iIsvRefInterval;
            }
            m_MyAdvTimer.Change(0, iInterval);
        }

        /// <summary>
        /// Runs on a thread-pool thread and only raises the flag that RefreshGraph consumes.
        /// </summary>
        public void SetAdsRefreshFlag(object state)
        {
            m_bTimeToFreshAdv = true;
        }

        /// <summary>
        /// Advances cyclically to the next image and sets it as the banner background. The tooltip
        /// and hand cursor appear only when that image has a URL. With no entries the default image
        /// shows, with no tooltip and an arrow cursor.
        /// </summary>
        private void RefreshIsvRefBanner()
        {
            if (m_alCurrentUsageImageList.Count > 0)
            {
                m_nRefUrlIndex++;
                if (m_nRefUrlIndex >= m_alCurrentUsageImageList.Count)
                {
                    m_nRefUrlIndex = 0;
                }

                imageDefaultAdv.Visibility = Visibility.Hidden;
                ImageBrush myBrush = new ImageBrush(m_alCurrentUsageImageList[m_nRefUrlIndex] as BitmapImage);
                myBrush.Stretch = Stretch.Uniform;
                gridAdsHolder.Background = myBrush;
                if ((m_alCurrentUsageUrlList[m_nRefUrlIndex] as String) == string.Empty)
                {
                    gridAdsHolder.ToolTip = null;
                    gridAdsHolder.Cursor = Cursors.Arrow;
                }
                else
                {
                    gridAdsHolder.ToolTip = String.Format(Properties.Resources.String_MW_IsvRefTooltip, (m_alCurrentUsageUrlList[m_nRefUrlIndex] as String));
                    gridAdsHolder.Cursor = Cursors.Hand;
                }
            }
            else
            {
                imageDefaultAdv.Visibility = Visibility.Visible;
                gridAdsHolder.ToolTip = null;
                gridAdsHolder.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Opens the link of the image currently shown. The bounds check handles an empty list,
        /// where the index is 0 and the count is 0, and entries with an empty URL do nothing.
        /// </summary>
        private void gridAdsHolder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((m_nRefUrlIndex >= 0) && (m_alCurrentUsageUrlList.Count > m_nRefUrlIndex) && ((m_alCurrentUsageUrlList[m_nRefUrlIndex] as String) != string.Empty))
            {
                FsRedirector.StartProcess(m_alCurrentUsageUrlList[m_nRefUrlIndex] as String);
            }
        }

        /// <summary>
        /// F1 opens the help table of contents, like buttonHelp_Click.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.F1)
            {
                WindowInteropHelper winHandle = new WindowInteropHelper(Application.Current.MainWindow);
                IntPtr hWnd = winHandle.Handle;
                Help.ShowHtmlHelp(hWnd, Help.IMSS_HELP_TOC, 0, Properties.Resources.String_UserGuideFilename);
            }
        }

        #region Private Field
        /// <summary>
        /// Parallel lists: image i and URL i come from the same registry subkey, and the URL is an
        /// empty string when there is no link.
        /// </summary>
        private System.Collections.ArrayList m_alCurrentUsageImageList;
        private System.Collections.ArrayList m_alCurrentUsageUrlList;
        /// <summary>
        /// Usage code whose entries are loaded, or "" when none are.
        /// </summary>
        private String m_strCurrentUsageCode;
        private System.Threading.Timer m_MyAdvTimer;
        private bool m_bTimeToFreshAdv;
        /// <summary>
        /// Index of the banner image shown, shared by RefreshIsvRefBanner and the click handler.
        /// </summary>
        private int m_nRefUrlIndex;
        #endregion
    }
}

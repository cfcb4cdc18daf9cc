/*
 * Shows a topmost splash window and, three seconds after it loads, fades it out with a copy of a
 * storyboard resource and then closes it. When it closes, it runs the follow-up job chosen at
 * construction. That job either opens the main GUI, possibly after a power-source prompt, or
 * starts the provisioning wizard and shuts the application down. A static reference to the loaded
 * window is exposed for other code.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MelsaVex.Helper.Constant;

namespace iSBNetworkHealthUtility
{
    public partial class WindowSplash : Window
    {
        /// <summary>
        /// This stays null until Loaded fires, and nothing here resets it when the window closes.
        /// </summary>
        private static WindowSplash m_Instance;
        private enumNextJob m_eNextJob;
        private DispatcherTimer m_ExitSplashTimer;

        public enum enumNextJob { LaunchGUI, LaunchAMTProvisionTool };

        public WindowSplash(enumNextJob eNextJob)
        {
            InitializeComponent();
            this.Topmost = true;
            m_eNextJob = eNextJob;
            // The timer starts only in the Loaded handler, so the three seconds count from
            // loading, not from construction.
            m_ExitSplashTimer = new DispatcherTimer();
            m_ExitSplashTimer.Interval = TimeSpan.FromSeconds(3);
            m_ExitSplashTimer.Tick += new EventHandler(m_ExitSplashTimer_Tick);
            this.Loaded += new RoutedEventHandler(WindowSplash_Loaded);
            
        }

        void WindowSplash_Loaded(object sender, RoutedEventArgs e)
        {
            m_Instance = this;//set value..
            m_ExitSplashTimer.Start();
        }

        public static WindowSplash GetITDSplashWindow()
        {
            return m_Instance;
        }

        void m_ExitSplashTimer_Tick(object sender, EventArgs e)
        {
            m_ExitSplashTimer.Stop();
            // Cloning gives the storyboard its own instance, so the Completed handler is attached
            // to that copy rather than to the shared resource.
            System.Windows.Media.Animation.Storyboard sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("FadeOutStoryboard");
            sb = sb.Clone();
            sb.Completed += new EventHandler(sbFadeOut_Completed);
            this.BeginStoryboard(sb);
        }

        private void sbFadeOut_Completed(object sender, EventArgs e)
        {
            // Closing triggers OnClosed, which carries out the chosen follow-up job.
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            switch (this.m_eNextJob)
            {
                case enumNextJob.LaunchGUI:
                    MelsaVex.Helper.Setting.MobileSettings setting = new MelsaVex.Helper.Setting.MobileSettings();
                    // The prompt appears only if the reminder setting, the application flag and a
                    // DC power state all hold. The flag is cleared before the dialog, so later
                    // closes skip the prompt.
                    if (setting.ExitAppReminder
                        && ((App)System.Windows.Application.Current).StartCheckDCACStateProperty
                    && MelsaVex.Helper.Utility.ISBNHUSystemStateUtility.PowerState == MelsaVex.Helper.Utility.SystemPowerState.DC)
                    {
                        ((App)System.Windows.Application.Current).StartCheckDCACStateProperty = false;
                        DialogDCDetected dlgTemp = new DialogDCDetected();
                        dlgTemp.ShowDialog();
                        // If the user picks ExitITD, the method returns before launching the GUI
                        // and before the base close handling.
                        if (dlgTemp.RetValueProperty == DialogDCDetected.enumReturnValue.ExitITD)
                        {
                            return;
                        }
                    }
                    ((App)System.Windows.Application.Current).GetTrayIcon().LaunchGUI(false);
                    // This raises the window's Closed event only after the GUI launch call has
                    // returned.
                    base.OnClosed(e);
                    break;
                case enumNextJob.LaunchAMTProvisionTool:
                    {
                        // The two launch parameters are joined with a single space into one
                        // argument string.
                        string launchedByIsbnhu = ITDConfigurationToolConstants.LaunchedByITDParam
                             + " " + ITDUIConstants.LaunchedByTaskScheduleParam;

                        CommonUtility.LanuchAmtProvWizard(launchedByIsbnhu);

                        ((App)System.Windows.Application.Current).Shutdown();
                        break;
                    }
            }
        } 
    }
}

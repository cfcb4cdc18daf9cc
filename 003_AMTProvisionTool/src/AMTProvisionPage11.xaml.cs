/*
 * Runs the wizard step that either starts AMT activation at once or runs a provisioning operation
 * and reacts to how it ends. All state goes through the shared AmtProvisionWrapper returned by
 * GetWrapper(). If the wired NIC has no domain, OnActive starts activation and jumps to the last
 * page. Otherwise it shows the detected domains, and Next calls DoProvision, which starts the
 * operation and a background thread that polls it. That thread posts the outcome to UpdateUI
 * through the page Dispatcher, so every control change happens on the UI thread. UpdateUI turns
 * the wrapper's TaskError into a message box whose answer either reruns DoProvision or records
 * failure and jumps to the last page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Threading;
using System.Management;
using MelsaVex.Helper.Utility;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage11.xaml
    /// </summary>
    public partial class AMTProvisionPage11 : BasePage
    {
        #region member variable
        /// <summary>
        /// Checked against elapsed TotalSeconds in MonitorProvisionThreadProc; once exceeded, the
        /// run is reported as a timeout.
        /// </summary>
        private const double TIMEOUT = 120; //seconds = 2 min
        /// <summary>
        /// Lets the one-time setup in OnActive run only on the first visit; later visits only reset
        /// the wizard buttons.
        /// </summary>
        private bool m_bPageInited = false;
        private bool m_bActive = false;
        private bool m_bHidden = true;
        /// <summary>
        /// A new thread is created on every DoProvision call, including each retry started from
        /// UpdateUI.
        /// </summary>
        private Thread m_MonitorProvisionThread;
        /// <summary>
        /// Set once the monitor thread has been started, and cleared by UpdateUI in the branches
        /// that retry or leave the page.
        /// </summary>
        private bool m_bInProvisioning = false;

        #endregion member variable

        #region BasePage properties
        public override bool Hidden
        {
            get
            {
                return m_bHidden;
            }
            set
            {
                m_bHidden = value;
            }
        }

        public override string Name
        {
            get
            {
                return "Page11";
            }
        }

        public override bool Active
        {
            get
            {
                return m_bActive;
            }

            set
            {
                m_bActive = value;
            }
        }
        #endregion BasePage properties

        #region BasePage methods override
        public AMTProvisionPage11()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Button states are reset on every visit, with Back disabled. The domain text and the
        /// no-domain activation path run only on the first visit.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = Properties.Resources.strBack;

            Wizard.NextButton.IsEnabled = true;
            Wizard.NextButton.Content = Properties.Resources.strNext;

            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;
            Wizard.NextButton.Focus();

            // Returning here on later visits keeps activation from being started twice and the
            // info text from being rebuilt.
            if (m_bPageInited)
            {
                return true;
            }
            m_bPageInited = true;

            AmtProvisionWrapper w = AmtProvisionWrapper.GetWrapper();

            // With no wired domain, no provisioning happens on this page: the wrapper is marked
            // OK, its phase is set to StartActivationPollingThread, registry state is cleared and
            // activation starts before the jump to the last page.
            if (string.IsNullOrEmpty(w.m_params.AmtWiredNicSetting.Domain))
            {
                w.OpOk = true;
                w.m_params.ProvisionPhase = AmtProvUtility.enumAPPhase.StartActivationPollingThread;
                CommonRoutine.ClearRegistry();
                w.DoActivation();
                Wizard.GotoLastPage();
            }
            else
            {
                string strDomain = string.Format(Properties.Resources.strWiredNicDomain, w.m_params.AmtWiredNicSetting.Domain);
                // The wireless setting is refreshed before its Domain is read, while the wired
                // setting is read as already held.
                w.m_params.AmtWirelessNicSetting.Refresh();
                if (!string.IsNullOrEmpty(w.m_params.AmtWirelessNicSetting.Domain))
                {
                    // With wired domain "a" and wireless domain "b", the text becomes the
                    // formatted wired string, a space, then the formatted wireless string. An
                    // empty wireless domain leaves only the wired part.
                    strDomain = strDomain + " " + string.Format(Properties.Resources.strWirelessNicDomain, w.m_params.AmtWirelessNicSetting.Domain);
                }
                // The domain text is wrapped in ITD_Bold tags and then placed into
                // strSetEnvDetectionInfo. ParseContentEx fills tbInfo from the result.
                string strDomainDisplay = "<ITD_Bold>" + strDomain + "</ITD_Bold>";
                string strInfo = string.Format(Properties.Resources.strSetEnvDetectionInfo,
                      strDomainDisplay,
                      CommonDef.IntelAmtName,
                      Properties.Resources.strAmtProvisionProductName);

                ParseContentEx(strInfo, this.tbInfo);
            }

            // Reached only on the first visit; in the no-domain path this runs after the jump to
            // the last page has been requested.
            this.tbInfo.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// If StartOperation fails, the wrapper's error is shown and the wizard goes to the last
        /// page, with no thread started. Otherwise all three buttons are disabled so the user
        /// cannot navigate while the run is tracked.
        /// </summary>
        private void DoProvision()
        {
            AmtProvisionWrapper w = AmtProvisionWrapper.GetWrapper();
            if (!w.StartOperation())
            {
                Wizard.ShowErrorMessageBox(w.LastErrorMessage);
                Wizard.GotoLastPage();
                return;
            }
            Wizard.NextButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = false;
            Wizard.BackButton.IsEnabled = false;
            // The progress display starts before the thread, so the indicator is already running
            // when polling begins.
            this.ShowProgressInfo(true);
            m_MonitorProvisionThread = new Thread(MonitorProvisionThreadProc);
            m_MonitorProvisionThread.Start();
            m_bInProvisioning = true;
        }

        /// <summary>
        /// Runs off the UI thread, so it touches no controls and only reads the wrapper's
        /// OperationFinished flag.
        /// </summary>
        private void MonitorProvisionThreadProc()
        {
            AmtProvisionWrapper w = AmtProvisionWrapper.GetWrapper();

            // do sync on UI thread
            SyncOnUIThread sync = new SyncOnUIThread(UpdateUI);

            // Traced: each pass sleeps one second, checks OperationFinished, then checks elapsed
            // time. A run still unfinished at about 121 seconds gives timeout, while one that
            // finishes in the last second still counts as finished.
            DateTime startTime = DateTime.Now;
            // The initial value is always replaced, because both loop exits assign ret.
            ProvisionEventType ret = ProvisionEventType.finished;
            while (true)
            {
                // Sleeping before the first check means even an operation that is already finished
                // is reported about one second later.
                Thread.Sleep(1000);
                if (w.OperationFinished)
                {
                    ret = ProvisionEventType.finished;
                    break;
                }
                TimeSpan ts = DateTime.Now - startTime;
                if (ts.TotalSeconds > TIMEOUT)
                {
                    ret = ProvisionEventType.timeout;
                    break;
                }
            }

            // now notify UI thread to refresh
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, sync, ret);
        }

        /// <summary>
        /// The monitor thread produces finished or timeout. UpdateUI handles timeout and nicBroken
        /// the same way, except for the message text.
        /// </summary>
        private enum ProvisionEventType
        {
            finished,
            timeout,
            nicBroken,
        };

        /// <summary>
        /// When shown, the bar animates from 0 to 100 every 5 seconds, repeating without end, so it
        /// moves regardless of real progress. Hiding sets Value to 0, clears the text and hides
        /// both controls.
        /// </summary>
        private void ShowProgressInfo(bool show)
        {
            if (show)
            {
                this.tbProvInfo.Visibility = Visibility.Visible;
                this.tbProvInfo.Text = string.Format(Properties.Resources.strProvisionProgress, CommonDef.IntelAmtName);
                this.progressBar1.Value = 0;
                this.progressBar1.Visibility = Visibility.Visible;

                System.Windows.Duration duration = new Duration(TimeSpan.FromSeconds(5));
                DoubleAnimation doubleanimation = new DoubleAnimation(0, 100, duration);
                doubleanimation.RepeatBehavior = RepeatBehavior.Forever;
                this.progressBar1.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
            }
            else
            {
                this.progressBar1.Value = 0;
                this.tbProvInfo.Text = string.Empty;
                this.progressBar1.Visibility = Visibility.Hidden;
                this.tbProvInfo.Visibility = Visibility.Hidden;
            }
        }

        // true - succeed, false - failed
        private void SetProvisionResult(AmtProvisionWrapper w, bool ok)
        {
            // Only amt4 and amtCalpella are mapped; any other AMTType leaves both provision flags
            // unchanged.
            switch (w.AMTType)
            {
                case AmtType.amt4:
                    w.m_params.MontevinaProvision = ok;
                    break;

                case AmtType.amtCalpella:
                    w.m_params.CalpellaProvision = ok;
                    break;
            }
        }

        /// <summary>
        /// Uses the same AMTType mapping as SetProvisionResult. It is called only when the user
        /// confirms the overwrite warning, just before DoProvision reruns.
        /// </summary>
        private void SetOverwriteResult(AmtProvisionWrapper w, bool overwrite)
        {
            switch (w.AMTType)
            {
                case AmtType.amt4:
                    w.m_params.OverwriteCurrentMontenivaSettings = overwrite;
                    break;

                case AmtType.amtCalpella:
                    w.m_params.OverwriteCurrentCalpellaSettings = overwrite;
                    break;
            }
        }

        /// <summary>
        /// Matches UpdateUI's signature so Dispatcher.BeginInvoke can pass the ProvisionEventType
        /// to it on the UI thread.
        /// </summary>
        private delegate void SyncOnUIThread(ProvisionEventType type);
        /// <summary>
        /// DelayedSeconds is reset to 0 first, so the 10-second value set by some retry branches
        /// applies only to that one retry. The progress display is hidden before any message box
        /// appears.
        /// </summary>
        private void UpdateUI(ProvisionEventType type)
        {
            string strMessage;
            AmtProvisionWrapper w = AmtProvisionWrapper.GetWrapper();
            w.m_params.DelayedSeconds = 0;
            ShowProgressInfo(false);

            // The operation is stopped before the user is asked, so a retry starts from a stopped
            // operation.
            if (type == ProvisionEventType.timeout || type == ProvisionEventType.nicBroken)
            {
                w.StopOperation();

                if (type == ProvisionEventType.nicBroken)
                {
                    strMessage = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
                }
                else
                {
                    strMessage = string.Format(Properties.Resources.strTimeoutInProvision, CommonDef.IntelAmtName);
                }
                GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Retry_Cancel);
                // ShowDialog returns true for Retry. Retry waits 10 seconds via DelayedSeconds;
                // Cancel marks OpOk false, records failure and goes to the last page.
                if (msgBox.ShowDialog().Value)
                {
                    m_bInProvisioning = false;
                    w.m_params.DelayedSeconds = 10;
                    this.DoProvision();
                }
                else
                {
                    m_bInProvisioning = false;
                    w.OpOk = false;
                    SetProvisionResult(w, false);
                    Wizard.GotoLastPage();
                }
                return;
            }

            // The operation ended, so TaskError selects the outcome. Only enumTaskError.none moves
            // the wizard forward.
            if (type == ProvisionEventType.finished)
            {
                if (w.TaskError == enumTaskError.none)
                {
                    m_bInProvisioning = false;
                    Wizard.MoveNextPage();
                }
                else if (w.TaskError == enumTaskError.amtNicDisconnectedErr)
                {

                    strMessage = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
                    GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Retry_Cancel);
                    if (msgBox.ShowDialog().Value)
                    {
                        m_bInProvisioning = false;
                        w.m_params.DelayedSeconds = 10;
                        this.DoProvision();
                    }
                    else
                    {
                        m_bInProvisioning = false;
                        w.OpOk = false;
                        SetProvisionResult(w, false);
                        Wizard.GotoLastPage();
                    }
                }
                else if (w.TaskError == enumTaskError.checkEnvDnslistErr)
                {
                    m_bInProvisioning = false;
                    strMessage = Properties.Resources.strCheckEnvDnslistErr 
                                     + "\n\n"
                                     + string.Format(Properties.Resources.strCheckWatchdogErrOptions, UserManualWrapper.AmtUserGuideSection);

                    GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Quit);
                    msgBox.ShowDialog();

                    w.OpOk = false;
                    SetProvisionResult(w, false);
                    Wizard.GotoLastPage();
                }
                else if (w.TaskError == enumTaskError.check3rdOverwritableParamsErr)
                {
                    // The user decides whether existing settings may be replaced. Confirming sets
                    // the overwrite flag for the current AMTType and reruns with no added delay.
                    strMessage = string.Format(Properties.Resources.strOverwriteWarning, CommonDef.IntelAmtName);

                    GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Overwrite_Cancel);
                    if (msgBox.ShowDialog().Value)
                    {
                        SetOverwriteResult(w, true);
                        this.DoProvision();
                    }
                    else
                    {
                        m_bInProvisioning = false;
                        w.OpOk = false;
                        SetProvisionResult(w, false);
                        Wizard.GotoLastPage();
                    }
                }
                else if (w.TaskError == enumTaskError.connectAmtWithAdminErr)
                {
                    // An admin connection failure appends the wrapper's last error text, and a
                    // retry waits 10 seconds.
                    strMessage = string.Format(Properties.Resources.strProvisionFail, CommonDef.IntelAmtName);
                    strMessage = strMessage + "\n\n" + w.LastErrorMessage;

                    GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Retry_Cancel);
                    if (msgBox.ShowDialog().Value)
                   {
                       m_bInProvisioning = false;
                       w.m_params.DelayedSeconds = 10;
                       this.DoProvision();
                   }
                   else
                   {
                       m_bInProvisioning = false;
                       w.OpOk = false;
                       SetProvisionResult(w, false);
                       Wizard.GotoLastPage();
                   }
                }
                else
                {
                    strMessage = string.Format(Properties.Resources.strProvisionFail, CommonDef.IntelAmtName);
                    strMessage = strMessage + "\n\n" + w.LastErrorMessage;

                    GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMessage, GenericMsgBox.enumButtonStyle.Retry_Cancel);
                    if (msgBox.ShowDialog().Value)
                    {
                        this.progressBar1.Value = 0;
                        m_bInProvisioning = false;
                        this.DoProvision();
                    }
                    else
                    {
                        m_bInProvisioning = false;
                        w.OpOk = false;
                        SetProvisionResult(w, false);
                        Wizard.GotoLastPage();
                    }
                }
            }
        }

        /// <summary>
        /// Next only starts provisioning here. Moving forward happens later through MoveNextPage in
        /// UpdateUI, once TaskError is none.
        /// </summary>
        public override bool OnExecute()
        {
            DoProvision();

            return false;   // don't continue NextButton.Click handling
        }

        /// <summary>
        /// Asks whether to quit using the wrapper's QuitInfo. Confirming goes straight to the last
        /// page, and false is returned either way.
        /// </summary>
        public override bool OnFinishCancel()
        {
            GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                AmtProvisionWrapper.GetWrapper().QuitInfo,
                GenericMsgBox.enumButtonStyle.Return_Quit);

            bool? ret = msgBox.ShowDialog();
            if (ret.Value)
            {
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }

            return false;
        }
        #endregion BasePage methods override
    }
}

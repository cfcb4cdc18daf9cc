/*
 * Runs one provisioning attempt as soon as the page becomes active, and handles what happens after
 * it. The operation is started through the shared AmtProvisionWrapper. The wizard buttons are then
 * disabled, a repeating progress animation starts, and a worker thread polls the wrapper once a
 * second until it reports completion or TIMEOUT seconds pass. The worker posts the outcome to the
 * UI thread, where UpdateUI stops the animation and branches on the outcome and the wrapper's
 * TaskError. From there it moves to the next page, retries through DoProvision, returns to
 * APPage4, or jumps to the last page. m_bInProvisioning makes cancel requests do nothing while an
 * attempt is in flight.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Threading;

namespace AMTProvisionTool
{
	public partial class AMTProvisionPage10 : BasePage
	{
        /// <summary>
        /// Outcome handed from the monitor thread to UpdateUI; timeout and nicBroken share the
        /// stop-and-offer-retry branch there, differing only in the message shown.
        /// </summary>
        private enum ProvisionEventType
        {
            finished,
            timeout,
            nicBroken
        }

        /// <summary>
        /// Seconds of wall-clock time before the monitor gives up. The check runs after each
        /// one-second sleep and needs elapsed time strictly greater than 120, so a timeout is
        /// reported after roughly 121 seconds.
        /// </summary>
        private const double TIMEOUT = 120;

        bool m_bPageInited = false;

        /// <summary>
        /// Signature used to marshal the outcome to UpdateUI through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void SyncOnUIThread(ProvisionEventType type);

        bool m_bHidden = true;
        bool m_bActive = false;

        Thread m_MonitorProvisionThread = null;
        /// <summary>
        /// Raised only after a monitor thread has started, and cleared by UpdateUI before it
        /// retries or leaves; OnFinishCancel returns immediately while it is true.
        /// </summary>
        bool m_bInProvisioning = false;
                
        public AMTProvisionPage10()
		{
            this.InitializeComponent();
		}
 
        /// <summary>
        /// Sets the button captions, keeps Back, Next and Cancel disabled and starts provisioning
        /// at once, so this page does not wait for a Next click.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = Properties.Resources.strBack;
            Wizard.NextButton.IsEnabled = false;
            Wizard.NextButton.Content = Properties.Resources.strProvision;
            Wizard.CancelButton.IsEnabled = false;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;

            tbInfo.Text = string.Format(Properties.Resources.strProvisionPageInfo, CommonDef.IntelAmtName, Properties.Resources.strAmtProvisionProductName);
            tbInfo.Visibility = Visibility.Visible;
            
            DoProvision();
            
            if (m_bPageInited)
            {
                return true;
            }
            else
            {
                m_bPageInited = true;
                return true;
            }           
        }       

        /// <summary>
        /// Starts one attempt, and is also called for retries from UpdateUI and from OnExecute. If
        /// the wrapper's StartOperation fails, its LastErrorMessage is shown and the wizard jumps
        /// to the last page. In that case no thread starts and m_bInProvisioning is left as it was.
        /// </summary>
        private void DoProvision()
        {
            AmtProvisionWrapper ap = AmtProvisionWrapper.GetWrapper();

            // start provisioning
            if (!ap.StartOperation())
            {
                Wizard.ShowErrorMessageBox(ap.LastErrorMessage);

                // cannot provision, go to last page to quit
                Wizard.GotoLastPage();                
                return;
            }

            // Disabled again here because this method is also reached from OnExecute and from
            // retry paths, not only from OnActive.
            Wizard.NextButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = false;
            Wizard.BackButton.IsEnabled = false;

            ShowProgressInfo(true);
                        
            m_MonitorProvisionThread = new Thread(new ThreadStart(MonitorProvisionThreadProc));
            m_MonitorProvisionThread.Start();
            m_bInProvisioning = true;
        }

        /// <summary>
        /// Runs on the worker thread and touches no control. OperationFinished is tested before
        /// elapsed time, so an attempt that completes on the same poll as the deadline still counts
        /// as finished. Exactly one UpdateUI call is posted when the loop ends.
        /// </summary>
        private void MonitorProvisionThreadProc()
        {
            AmtProvisionWrapper ap = AmtProvisionWrapper.GetWrapper();
            
            SyncOnUIThread updateUi = new SyncOnUIThread(UpdateUI);

            DateTime startTime = DateTime.Now;
            ProvisionEventType type = ProvisionEventType.finished;
            while (true)
            {
                Thread.Sleep(1000);

                if(ap.OperationFinished)
                {
                    type = ProvisionEventType.finished;
                    break;
                }

                TimeSpan span = DateTime.Now - startTime;
                if(span.TotalSeconds > TIMEOUT)
                {
                    type = ProvisionEventType.timeout;
                    break;
                }
            }

            // BeginInvoke queues UpdateUI on the thread that owns the page's controls and returns
            // without waiting, so this thread ends right after posting. WPF controls may only be
            // used from their owning thread, which is why the outcome is posted rather than
            // handled here.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, updateUi, type);
        }

        /// <summary>
        /// The bar is not tied to real progress. It is animated from 0 to 100 over 5 seconds and
        /// repeats until hidden, while the status text names the operation.
        /// </summary>
        private void ShowProgressInfo(bool show)
        {
            if (show)
            {
                tbProvInfo.Visibility = Visibility.Visible;
                tbProvInfo.Text = string.Format(Properties.Resources.strProvisionProgress, CommonDef.IntelAmtName);

                progressBar1.Value = 0;
                progressBar1.Visibility = Visibility.Visible;

                Duration duration = new Duration(TimeSpan.FromSeconds(5));
                DoubleAnimation doubleanimation = new DoubleAnimation(0, 100, duration);
                doubleanimation.RepeatBehavior = RepeatBehavior.Forever;
                // While this animation is applied, its value takes precedence over a locally set
                // Value. The zero assignments elsewhere therefore do not stop it; hiding only
                // makes the bar invisible.
                progressBar1.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
            }
            else
            {
                progressBar1.Value = 0;
                tbProvInfo.Text = string.Empty;
                progressBar1.Visibility = Visibility.Hidden;
                tbProvInfo.Visibility = Visibility.Hidden;
            }
        }
               
        /// <summary>
        /// Runs on the UI thread once for each monitor thread. Timeout or nicBroken stops the
        /// operation and offers retry or cancel. finished with TaskError none moves to the next
        /// page. Each listed TaskError gets its own dialog, and any other error falls through to a
        /// generic retry or cancel dialog. The overwrite retry does not clear m_bInProvisioning
        /// before rerunning DoProvision.
        /// </summary>
        private void UpdateUI(ProvisionEventType type)
        {
            string strMsg = string.Empty;

            AmtProvisionWrapper ap = AmtProvisionWrapper.GetWrapper();
            // Reset on every outcome, so a delay applies only when a branch below sets 10 before
            // retrying; the overwrite and generic retries start with 0.
            ap.m_params.DelayedSeconds = 0;

            ShowProgressInfo(false);

            if (type == ProvisionEventType.timeout
                || type == ProvisionEventType.nicBroken)
            {
                // time out or nic broken. stop.                
                ap.StopOperation();

                if(type == ProvisionEventType.nicBroken)
                {
                    strMsg = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
                }
                else
                {
                    strMsg = string.Format(Properties.Resources.strTimeoutInProvision, CommonDef.IntelAmtName);
                }
                
                GenericMsgBox msg = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,                    
                    strMsg,
                    GenericMsgBox.enumButtonStyle.Retry_Cancel);
                // A true dialog result is taken as Retry; any other result falls to the cancel
                // branch.
                if (msg.ShowDialog().Value)
                {
                    // retry
                    m_bInProvisioning = false;
                    // Asks the wrapper for a 10-second delay on the next attempt; the next
                    // UpdateUI call resets it to 0.
                    ap.m_params.DelayedSeconds = 10;
                    DoProvision();
                }
                else
                {
                    m_bInProvisioning = false;

                    // cancel
                    ap.OpOk = false;
                    // Cancel marks the operation as not OK and clears GeneralProvision before
                    // jumping to the last page; every cancel path in this method sets the same two
                    // values.
                    ap.m_params.GeneralProvision = false;
                    Wizard.GotoLastPage();
                }
                                    
            }
            else if (type == ProvisionEventType.finished)
            {
                // Operation finished and Success.
                if (ap.TaskError == enumTaskError.none)
                {
                    // go to next page
                    m_bInProvisioning = false;
                    // Success is judged by TaskError, not by OperationFinished alone; only none
                    // advances the wizard.
                    Wizard.MoveNextPage();
                    return;
                }
                
                // Fail reason-1, nic disable
                if (ap.TaskError == enumTaskError.amtNicDisconnectedErr)
                {
                    strMsg = string.Format(Properties.Resources.strAmtNicDisconnectedInProvision, CommonDef.IntelAmtName);
                    GenericMsgBox msg = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, 
                        strMsg, 
                        GenericMsgBox.enumButtonStyle.Retry_Cancel);
                    if (msg.ShowDialog().Value)
                    {
                        // retry
                        m_bInProvisioning = false;
                        ap.m_params.DelayedSeconds = 10;
                        DoProvision();
                    }
                    else
                    {
                        m_bInProvisioning = false;

                        // cancel
                        ap.OpOk = false;
                        ap.m_params.GeneralProvision = false;
                        Wizard.GotoLastPage();
                    }

                    return;
                }

                // Fail reason-2, 3rd Overwrite flag issue.
                if (ap.TaskError == enumTaskError.check3rdOverwritableParamsErr)
                {
                    strMsg = string.Format(Properties.Resources.strOverwriteWarning, CommonDef.IntelAmtName);
                    GenericMsgBox msg = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                        strMsg,
                        GenericMsgBox.enumButtonStyle.Overwrite_Cancel);
                    if (msg.ShowDialog().Value)
                    {
                        // overwrite
                        ap.m_params.OverwriteCurrentAmtSettings = true;
                        // Reruns with OverwriteCurrentAmtSettings set and m_bInProvisioning still
                        // true; the next UpdateUI call clears it.
                        DoProvision();
                    }
                    else
                    {
                        // cancel
                        m_bInProvisioning = false;
                        ap.OpOk = false;
                        ap.m_params.GeneralProvision = false;
                        Wizard.GotoLastPage();
                    }

                    return;
                }

                // Fail reason-3, 3rd Software enabled watchdog.
                if (ap.TaskError == enumTaskError.check3rdWatchdogsErr)
                {
                    // The watchdogs configuration issue is very high risk issue.
                    // Do not forece allow it.
                    m_bInProvisioning = false;

                    strMsg = Properties.Resources.strCheckWatchdogErr + "\n\n"
                        + string.Format(Properties.Resources.strCheckWatchdogErrOptions,
                        UserManualWrapper.AmtUserGuideSection);                    

                    GenericMsgBox msg = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, 
                        strMsg, 
                        GenericMsgBox.enumButtonStyle.Quit);
                    // The Quit dialog's result is not read, so this error ends on the last page
                    // whatever the user clicks.
                    msg.ShowDialog();
                    
                    // cancel
                    ap.OpOk = false;
                    ap.m_params.GeneralProvision = false;
                    Wizard.GotoLastPage();
                    return;
                }

                // Fail reason-4, 5, ConnectAMTService service with password
                if (ap.TaskError == enumTaskError.connectAmtWithAdminErr)
                {
                    strMsg = string.Format(
                        Properties.Resources.strProvisionFail,
                        CommonDef.IntelAmtName);
                    // LastErrorMessage is appended after a blank line to the generic failure text.
                    strMsg += "\n\n"+ap.LastErrorMessage;

                    GenericMsgBox msg = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, 
                        strMsg, 
                        GenericMsgBox.enumButtonStyle.Retry_Cancel);

                    // Retry here does not call DoProvision. It re-enables the three buttons, drops
                    // BakcupAdminPasswordBlob and sends the wizard back to APPage4.
                    if (msg.ShowDialog().Value)
                    {
                        // retry
                        Wizard.NextButton.IsEnabled = true;
                        Wizard.CancelButton.IsEnabled = true;
                        Wizard.BackButton.IsEnabled = true;

                        Wizard.NextButton.Focus();

                        m_bInProvisioning = false;

                        ap.m_params.BakcupAdminPasswordBlob = null;

                        Wizard.GotoPage(Wizard.APPage4);
                    }
                    else
                    {
                        // cancel
                        m_bInProvisioning = false;
                        ap.OpOk = false;
                        ap.m_params.GeneralProvision = false;
                        Wizard.GotoLastPage();
                    }

                    return;
                }
                
                // any other issue, retry or cancel/quit
                strMsg = string.Format(Properties.Resources.strProvisionFail, CommonDef.IntelAmtName);
                strMsg += "\n\n" + ap.LastErrorMessage;
                GenericMsgBox box = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, 
                    strMsg,
                    GenericMsgBox.enumButtonStyle.Retry_Cancel);
                // Generic retry reruns at once with DelayedSeconds left at 0.
                if (box.ShowDialog().Value)
                {
                    // retry
                    progressBar1.Value = 0;

                    m_bInProvisioning = false;
                    DoProvision();
                }
                else
                {
                    m_bInProvisioning = false;

                    // cancel
                    ap.OpOk = false;
                    ap.m_params.GeneralProvision = false;
                    Wizard.GotoLastPage();
                }
            }
        }
                       
        /// <summary>
        /// Starts another attempt and returns false whatever the outcome.
        /// </summary>
        public override bool OnExecute()
        {
            DoProvision();
            return false;
        }
        /// <summary>
        /// Does nothing while an attempt runs. Otherwise it shows the wrapper's QuitInfo, and a
        /// true result clears the registry through CommonRoutine and moves to the last page. It
        /// returns false in every case.
        /// </summary>
        public override bool OnFinishCancel()
        {
            if (m_bInProvisioning) return false;

            GenericMsgBox msg = new GenericMsgBox(
                        Properties.Resources.strAmtProvisionProductName,
                        AmtProvisionWrapper.GetWrapper().QuitInfo, 
                        GenericMsgBox.enumButtonStyle.Return_Quit);
            if (msg.ShowDialog().Value)
            {
                // clear registry
                CommonRoutine.ClearRegistry();    

                // quit                
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }

            return false;
        }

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
                return "Page10";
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
	}
}

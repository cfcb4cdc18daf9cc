/*
 * Implements a wizard page that derives a password from three answers, stores it on the shared
 * AmtProvisionWrapper and starts the wrapper's operation. A background thread polls the wrapper
 * once a second and posts progress to the UI thread through the Dispatcher. OnExecute always
 * returns false, so the wizard stays on this page. UpdateUI takes the final step once the wrapper
 * reports it has finished. On success it shows the admin password, clears the registry and moves
 * to the next page. On failure the user can retry on this page or go to the last page. While
 * m_bInUncover is true, cancel requests are ignored.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

using AMTProvisionTool;

namespace AMTProvisionTool
{
    /// <summary>
    /// Capture AMTAdmin && MEBx password use answers to 3pds questions
    /// </summary>
    public partial class AMTProvisionPage7 : BasePage
    {
        /// <summary>
        /// Guards one-time setup. Because of it, later activations keep the entered answers and the
        /// info text.
        /// </summary>
        private bool m_bPageInited = false;

        /// <summary>
        /// Holds the polling thread started by DoUncover.
        /// </summary>
        private Thread m_MonitorProvisionThread = null;

        public AMTProvisionPage7()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize the page
        /// </summary>
        /// <returns></returns>
        public override bool OnActive()
        {
            //initial buttons
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = Properties.Resources.strBack;

            Wizard.NextButton.IsEnabled = true;
            Wizard.NextButton.Content = Properties.Resources.strNext;

            // Overwrites the label set two lines above, so Next reads as the retrieve action on
            // this page.
            Wizard.NextButton.Content = Properties.Resources.strRetrieve;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;

            //One page initiate once in the wizard.
            if (m_bPageInited == true)
            {
                return true;
            }

            m_bPageInited = true;

            question1.Text = Properties.Resources.strQuestion1;
            question2.Text = Properties.Resources.strQuestion2;
            question3.Text = Properties.Resources.strQuestion3;

            string info = string.Format(Properties.Resources.strWelcom3rd, Properties.Resources.strAmtProvisionProductName);

            info += "\n\n";
            info += Properties.Resources.strRetrieveInfo;

            tbInfo.Text = info;

            // Reset only on first activation. Afterwards UpdateUI clears it when the operation
            // ends.
            m_bInUncover = false;
            return true;
        }

        /// <summary>
        /// Returns a message for the first blank answer in order 1 to 3, or an empty string when
        /// all three are filled. For example, if answers 2 and 3 are both blank, the message
        /// carries 2.
        /// </summary>
        private string CheckUserInputs()
        {
            string strMsg = string.Empty;

            if (string.IsNullOrEmpty(Answer1.Text.Trim()))
            {
                strMsg = string.Format(Properties.Resources.strAnswersEmpty, 1);
            }
            else if (string.IsNullOrEmpty(Answer2.Text.Trim()))
            {
                strMsg = string.Format(Properties.Resources.strAnswersEmpty, 2);
            }
            else if (string.IsNullOrEmpty(Answer3.Text.Trim()))
            {
                strMsg = string.Format(Properties.Resources.strAnswersEmpty, 3);
            }
            else
            {
                strMsg = string.Empty;
            }
            return strMsg;
        }

        /// <summary>
        /// goto the next page
        /// </summary>
        /// <returns></returns>
        public override bool OnExecute()
        {
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();
            string strMsg = CheckUserInputs();

            if (!string.IsNullOrEmpty(strMsg))
            {
                Wizard.ShowErrorMessageBox(strMsg);
                return false;
            }

            // The answers are trimmed before the password is derived, so the same answers with
            // extra spaces give the same result.
            AmtWrapper.m_params.Amt3PDSPassword = CommonRoutine.Generate3PDSPassword(Answer1.Text.Trim(), Answer2.Text.Trim(), Answer3.Text.Trim());

            DoUncover();

            // Always false. Moving forward happens later, from UpdateUI, after the operation
            // succeeds.
            return false;// false : stay here.
        }

        private void DoUncover()
        {
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();

            progressBar1.Value = 0;
            tbProvInfo.Text = string.Empty;
            progressBar1.Visibility = Visibility.Visible;

            // All three buttons stay disabled until UpdateUI's retry branch turns them back on or
            // the wizard leaves the page.
            Wizard.NextButton.IsEnabled = false;
            Wizard.BackButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = false;

            // If the operation cannot start, no polling thread is created and the wizard goes
            // straight to its last page.
            if (!AmtWrapper.StartOperation())
            {
                Wizard.ShowErrorMessageBox(AmtWrapper.LastErrorMessage);
                Wizard.GotoLastPage();
                return;
            }

            tbProvInfo.Visibility = Visibility.Visible;

            m_MonitorProvisionThread = new Thread(new ThreadStart(MonitorProvisionThreadProc));
            m_MonitorProvisionThread.Start();

            // Set only after the thread starts, so a failed start leaves cancel handling
            // unchanged.
            m_bInUncover = true;
        }

        private bool m_bInUncover = false;

        /// <summary>
        /// Carries the status text and the percentage computed by the polling thread to UpdateUI.
        /// </summary>
        private class ProvProgress
        {
            public string taskName;
            public double progress;
        }

        private delegate void SyncOnUIThread(ProvProgress progress);

        private void MonitorProvisionThreadProc()
        {
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();
            SyncOnUIThread syncFunc = new SyncOnUIThread(UpdateUI);
            // One instance is created and reused for every update the loop posts.
            ProvProgress provProgress = new ProvProgress();
            while (true)
            {
                // Finished is checked before progress is recomputed. The final post carries the
                // previous values, and UpdateUI then reads the outcome from the wrapper itself.
                if (AmtWrapper.OperationFinished)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, syncFunc, provProgress);
                    break;
                }
                provProgress.taskName = string.Format(Properties.Resources.strRetrievePasswordProgress, CommonDef.IntelAmtName);
                // Both counts are cast to double, so the ratio is not truncated. For example, 3 of
                // 12 tasks gives 25.
                provProgress.progress = (double)AmtWrapper.FinishedTask / (double)AmtWrapper.TotalTask * 100;

                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, syncFunc, provProgress);

                // Sets the polling interval to one second between UI updates.
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void UpdateUI(ProvProgress progress)
        {
            tbProvInfo.Text = string.Format(Properties.Resources.strRetrievePasswordProgress, CommonDef.IntelAmtName);
            // The bar is shown 10 above the computed value, so 25 displays as 35. On success it is
            // set to exactly 100.
            progressBar1.Value = progress.progress + 10;
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();

            // Updates posted while the operation is still running only refresh the text and the
            // bar.
            if (AmtWrapper.OperationFinished == false)
            {
                return;
            }
            string strMsg = string.Empty;

            if (AmtWrapper.TaskError == enumTaskError.none)
            {
                m_bInUncover = false;
                progressBar1.Value = 100;

                AmtWrapper.OpOk = true;
                //Message Box
                strMsg = string.Format(Properties.Resources.strUncoverOk, AmtWrapper.m_params.AdminPassword);
                GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName, strMsg, GenericMsgBox.enumButtonStyle.OK);
                msgBox.ShowDialog();

                //clear registry
                CommonRoutine.ClearRegistry();

                Wizard.MoveNextPage();
            }
            else
            {
                m_bInUncover = false;

                strMsg = Properties.Resources.strUncoverFail;
                strMsg = strMsg + "\n\n" + AmtWrapper.LastErrorMessage;
                GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                    strMsg,
                    GenericMsgBox.enumButtonStyle.Retry_Cancel);

                // Retry puts the page back as it was before DoUncover, so pressing Next runs the
                // whole sequence again.
                if (msgBox.ShowDialog().Value)
                {
                    Wizard.NextButton.IsEnabled = true;
                    Wizard.BackButton.IsEnabled = true;
                    Wizard.CancelButton.IsEnabled = true;

                    progressBar1.Value = 0;
                    tbProvInfo.Text = string.Empty;
                    progressBar1.Visibility = Visibility.Hidden;
                }
                else
                {
                    // Marks the operation as not successful before jumping to the last page.
                    AmtWrapper.OpOk = false;
                    Wizard.GotoLastPage();
                }
            }
        }

        /// <summary>
        /// Qeury user to quit app
        /// </summary>
        /// <returns></returns>
        public override bool OnFinishCancel()
        {
            // While the operation is running, a cancel request returns false at once without
            // asking the user.
            if (m_bInUncover == true)
            {
                return false;
            }

            GenericMsgBox m_msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                    AmtProvisionWrapper.GetWrapper().QuitInfo,
                    GenericMsgBox.enumButtonStyle.Return_Quit);

            bool bResult = m_msgBox.ShowDialog().Value;
            if (bResult)
            {
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }

            //Quit
            return false;
        }

        private bool m_bHidden = true;
        /// <summary>
        /// hidden page
        /// </summary>
        public override bool Hidden
        {
            get { return m_bHidden; }
            set { this.m_bHidden = value; }
        }

        /// <summary>
        /// name page
        /// </summary>
        public override string Name
        {
            get { return "Page7"; }
        }
        /// <summary>
        /// acive page
        /// </summary>
        private bool m_bActive;
        public override bool Active
        {
            get { return m_bActive; }
            set { m_bActive = value; }
        }
    }
}

/*
 * Asks the user for security-question answers, runs an AmtRetrievePasswordHelper with them, and
 * shows either the recovered password or a failure view. The Retrieve click starts the helper and
 * a background thread. That thread waits on m_RetrievePasswordFinishedEvent, which the helper's
 * state event or a user cancel sets, with a 30-second limit. It then posts the helper's error code
 * back to the UI thread, and that thread picks the panel and buttons. m_bCanceledByUser and
 * m_eCurPanels are shared between these steps: the flag stops a late "finished" state from
 * signalling and turns the UI callback into a return to the question panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using PlatformDetectionWrapper;
using MelsaVex.Helper.Logger;
using AmtProvHelper;
using iSBNetworkHealthUtility.Properties;
using System.Threading;
using System.Diagnostics;

namespace iSBNetworkHealthUtility
{
    public partial class DialogRetrievePassword : Window
    {
        #region Definition
        enum enumPanels
        {
            SecurityQuestionPanel,
            ChangingPasswordPanel,
            ResultPanel,
        }
        public enum enumButtons
        {
            /// <summary>
            /// Bit flags so several buttons can be passed in one int mask to UpdateButtons and
            /// EnableDisableButtons.
            /// </summary>
            RetrievePassword = 1 << 0,
            Retry = 1 << 1,
            Cancel = 1 << 2,
            OK = 1 << 3
        }

        private const String c_strLogCategory = "UI - Retrieve AMT password";
        /// <summary>
        /// Milliseconds, so the result thread waits at most 30 seconds before reporting whatever
        /// error the helper holds.
        /// </summary>
        private const int c_nRetrievePasswordTimeout = 30000;
        #endregion

        #region Members
        /// <summary>
        /// Read by the Cancel handler and the input-validity handler to decide what to do, so it
        /// must match the panel actually shown.
        /// </summary>
        enumPanels m_eCurPanels = enumPanels.SecurityQuestionPanel;

        protected bool m_bRequireAmtAdminPwd = false;
        protected String m_strUsername = String.Empty;
        protected String m_strPassword = String.Empty;
        protected String m_strConfirmPassword = String.Empty;
        protected String m_strAmtAdminPassword = String.Empty;

        private AutoResetEvent m_ExitChangingPasswordThreadEvent = new AutoResetEvent(false);
        private AutoResetEvent m_ChangingPasswordSuccessEvent = new AutoResetEvent(false);
        private AmtRetrievePasswordHelper m_RetrievePwdHelper = null;
        private AutoResetEvent m_RetrievePasswordFinishedEvent = new AutoResetEvent(false);
        private Boolean m_bCanceledByUser = false;
        #endregion

        #region Init
        public DialogRetrievePassword(WindowMain mainWindow)
        {
            InitializeComponent();

            if (mainWindow != null)
                Owner = mainWindow;

            ShowInTaskbar = false;

            TitleText.Text = iSBNetworkHealthUtility.Properties.Resources.String_ProductName;
            ProgressBarInfo.Text = String.Format(iSBNetworkHealthUtility.Properties.Resources.String_Dlg_RetrievePwd_ProgressInfo, AMTCommonUtility.GetOfficialLocalAmtName(true));

            SwitchToPanel(enumPanels.SecurityQuestionPanel);
            // Initial state shows Retrieve and Cancel. Retrieve is enabled only when the question
            // grid already reports every input valid.
            UpdateButtons((int)(enumButtons.RetrievePassword | enumButtons.Cancel), enumButtons.RetrievePassword);
            EnableDisableButtons((int)enumButtons.RetrievePassword, SecurityQuestionGrid.IsAllInputValid());
            EnableDisableButtons((int)enumButtons.Cancel, true);

            Loaded += new RoutedEventHandler(DialogRetrievePassword_Loaded);
        }
        #endregion

        #region Panel Events
        void DialogRetrievePassword_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribed on Loaded, so validity and Enter-key notifications only reach this dialog
            // once it is on screen.
            SecurityQuestionGrid.m_InputValidChangedEvent += new PanelSecurityQuestion.InputValidChanged(SecurityQuestionGrid_m_InputValidChangedEvent);
            SecurityQuestionGrid.m_EnterButtonPressedEvent += new PanelSecurityQuestion.EnterButtonPressed(SecurityQuestionGrid_m_EnterButtonPressedEvent);

            DialogThumb.DragDelta += new DragDeltaEventHandler(DialogThumb_DragDelta);
        }

        void DialogThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Moves the window by the thumb's drag offsets, which stand in for a title bar.
            Left += e.HorizontalChange;
            Top += e.VerticalChange;
        }

        void SecurityQuestionGrid_m_EnterButtonPressedEvent()
        {
            // Enter acts like clicking Retrieve, but only while that button is enabled, so invalid
            // input or a retrieval in progress cannot start another attempt.
            if(RetrievePasswordButton.IsEnabled == true)
                RetrievePasswordButton_Click(null, null);
        }

        void SecurityQuestionGrid_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            // Validity changes are ignored outside the question panel, so typing cannot re-enable
            // Retrieve during retrieval or on the result view.
            if (m_eCurPanels == enumPanels.SecurityQuestionPanel)
                EnableDisableButtons((int)enumButtons.RetrievePassword, bAllInputsValid);
        }

        /// <summary>
        /// Buttons in the mask become visible and all others collapse. For example, mask
        /// RetrievePassword|Cancel = 1|4 = 5 shows those two, while Retry (2 &amp; 5 = 0) and OK (8
        /// &amp; 5 = 0) collapse. Focus moves only if the requested button ended up visible.
        /// </summary>
        private void UpdateButtons(int nButtonMask, enumButtons eFocusedButton)
        {
            RetrievePasswordButton.Visibility = ((nButtonMask & (int)enumButtons.RetrievePassword) == (int)enumButtons.RetrievePassword) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            RetryButton.Visibility = ((nButtonMask & (int)enumButtons.Retry) == (int)enumButtons.Retry) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            CancelButton.Visibility = ((nButtonMask & (int)enumButtons.Cancel) == (int)enumButtons.Cancel) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            OKButton.Visibility = ((nButtonMask & (int)enumButtons.OK) == (int)enumButtons.OK) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            if (RetrievePasswordButton.Visibility == System.Windows.Visibility.Visible && eFocusedButton == enumButtons.RetrievePassword)
                RetrievePasswordButton.Focus();
            if (RetryButton.Visibility == System.Windows.Visibility.Visible && eFocusedButton == enumButtons.Retry)
                RetryButton.Focus();
            if (CancelButton.Visibility == System.Windows.Visibility.Visible && eFocusedButton == enumButtons.Cancel)
                CancelButton.Focus();
            if (OKButton.Visibility == System.Windows.Visibility.Visible && eFocusedButton == enumButtons.OK)
                OKButton.Focus();
        }

        /// <summary>
        /// Only buttons named in the mask are touched, and buttons outside it keep their current
        /// enabled state.
        /// </summary>
        private void EnableDisableButtons(int nButtonMask, Boolean bEnable)
        {
            if ((nButtonMask & (int)enumButtons.RetrievePassword) == (int)enumButtons.RetrievePassword)
                RetrievePasswordButton.IsEnabled = bEnable;
            if ((nButtonMask & (int)enumButtons.Retry) == (int)enumButtons.Retry)
                RetryButton.IsEnabled = bEnable;
            if ((nButtonMask & (int)enumButtons.Cancel) == (int)enumButtons.Cancel)
                CancelButton.IsEnabled = bEnable;
            if ((nButtonMask & (int)enumButtons.OK) == (int)enumButtons.OK)
                OKButton.IsEnabled = bEnable;
        }
        #endregion

        #region Panel Events
        private void SwitchToPanel(enumPanels eCurPanels)
        {
            switch (eCurPanels)
            {
                case enumPanels.SecurityQuestionPanel:
                    ResultPanel.Visibility = System.Windows.Visibility.Collapsed;
                    SecurityQuestionPanel.Visibility = System.Windows.Visibility.Visible;

                    InitializeProgressBar(false);

                    break;
                // The retrieving state keeps the question panel visible, with Retrieve disabled
                // and the progress bar running; only the result state swaps panels.
                case enumPanels.ChangingPasswordPanel:
                    ResultPanel.Visibility = System.Windows.Visibility.Collapsed;
                    SecurityQuestionPanel.Visibility = System.Windows.Visibility.Visible;

                    UpdateButtons((int)(enumButtons.RetrievePassword | enumButtons.Cancel), enumButtons.RetrievePassword);
                    EnableDisableButtons((int)enumButtons.RetrievePassword, false);
                    EnableDisableButtons((int)enumButtons.Cancel, true);

                    InitializeProgressBar(true);

                    break;
                case enumPanels.ResultPanel:
                    SecurityQuestionPanel.Visibility = System.Windows.Visibility.Collapsed;
                    ResultPanel.Visibility = System.Windows.Visibility.Visible;

                    InitializeProgressBar(false);

                    break;
                default:
                    break;
            }
            
            // Recorded after the visibility changes; cancelButton_Click and the validity handler
            // read it to decide their behaviour.
            m_eCurPanels = eCurPanels;
        }

        private void InitializeProgressBar(Boolean bShowProgressBar)
        {
            if (bShowProgressBar == true)
            {
                // Sweeps the bar from 0 to 100 every 5 seconds and repeats forever, so it shows
                // activity rather than real progress.
                Duration duration = new Duration(TimeSpan.FromSeconds(5));
                DoubleAnimation doubleanimation = new DoubleAnimation(0, 100, duration);
                doubleanimation.RepeatBehavior = RepeatBehavior.Forever;
                progressBar.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
            }

            // Hidden rather than Collapsed keeps the progress area's space, so the layout does not
            // jump between states.
            ProgressBarPanel.Visibility = (bShowProgressBar == true) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Manipulate System
        private void RetrievePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            String strQ1 = String.Empty;
            String strQ2 = String.Empty;
            String strAnswers = String.Empty;
            // The grid fills the two questions and the answers through the ref arguments.
            SecurityQuestionGrid.GetSecurityQuestionAnswers(ref strQ1, ref strQ2, ref strAnswers);

            // The previous helper is unsubscribed before being dropped, so its late state changes
            // cannot signal this attempt's finished event.
            if (m_RetrievePwdHelper != null)
            {
                m_RetrievePwdHelper.AmtRetrievePasswordStateChangedEvent -= m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent;
                m_RetrievePwdHelper = null;
            }
            m_RetrievePwdHelper = new AmtRetrievePasswordHelper();
            m_RetrievePwdHelper.AmtRetrievePasswordStateChangedEvent += new AmtRetrievePasswordStateChangedHandler(m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent);

            // Both are reset before Start, so a cancel or signal left over from an earlier attempt
            // cannot end this attempt's wait at once.
            m_bCanceledByUser = false;
            m_RetrievePasswordFinishedEvent.Reset();

            // If Start fails, the error is logged and the result panel is shown without launching
            // the waiting thread.
            if (m_RetrievePwdHelper.Start(strQ1, strQ2, strAnswers) == false)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "Failed to start retrieving AMT password: {0}", m_RetrievePwdHelper.Error.ToString());

                SwitchToPanel(enumPanels.ResultPanel);

                return;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "{0}", "Started to retrieve AMT password");

            SwitchToPanel(enumPanels.ChangingPasswordPanel);

            UpdateButtons((int)(enumButtons.RetrievePassword | enumButtons.Cancel), enumButtons.RetrievePassword);
            EnableDisableButtons((int)enumButtons.RetrievePassword, false);
            EnableDisableButtons((int)enumButtons.Cancel, true);

            // The wait runs off the UI thread so the dialog stays responsive, and Cancel can still
            // signal the event.
            Thread thHelperChecking = new Thread(CheckingRetrievePassowrdResultProc);
            thHelperChecking.Start();
        }

        private void m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent(AmtRetrievePasswordHelper helper)
        {
            // A finished state after a user cancel is ignored; the cancel has already signalled
            // the event itself.
            if (helper.State == enumAmtRetrievePasswordState.finished && m_bCanceledByUser == false)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, c_strLogCategory, "Retrieve password finished: {0}", helper.State.ToString());

                m_RetrievePasswordFinishedEvent.Set();
            }
        }

        private void CheckingRetrievePassowrdResultProc()
        {
            // The return value is ignored, so a timeout goes down the same path as a real finish,
            // and the UI then reports the helper's current error code.
            m_RetrievePasswordFinishedEvent.WaitOne(c_nRetrievePasswordTimeout);

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "{0}", "m_RetrievePasswordFinishedEvent signaled");

            RetrievePassowrdFinishedOnUIThread finishedEvent = new RetrievePassowrdFinishedOnUIThread(RetrievePassowrdFinishedOnUIThreadProc);
            // The error is read here on the worker thread and passed along. The UI thread then
            // acts on it, because only the dispatcher thread may touch the controls.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, finishedEvent, m_RetrievePwdHelper.Error);
        }

        private delegate void RetrievePassowrdFinishedOnUIThread(enumAmtRetrievePasswordError eAmtRetrievePasswordError);
        private void RetrievePassowrdFinishedOnUIThreadProc(enumAmtRetrievePasswordError eAmtRetrievePasswordError)
        {
            // A user cancel wins over any error code, and the dialog returns to the editable
            // question panel instead of showing a result.
            if (m_bCanceledByUser == true)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "RetrievePassowrdFinishedOnUIThreadProc -- {0}", "Canceled by user");

                SwitchToPanel(enumPanels.SecurityQuestionPanel);

                EnableDisableButtons((int)enumButtons.RetrievePassword, SecurityQuestionGrid.IsAllInputValid());
                EnableDisableButtons((int)enumButtons.Cancel, true);
                UpdateButtons((int)(enumButtons.RetrievePassword | enumButtons.Cancel), enumButtons.RetrievePassword);

                return;
            }

            // On success the retrieved password goes into the text box, and only OK remains
            // visible and focused.
            if (eAmtRetrievePasswordError == enumAmtRetrievePasswordError.ok)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "RetrievePassowrdFinishedOnUIThreadProc -- {0}", "Successful");

                RetrievePasswordFailurePanel.Visibility = System.Windows.Visibility.Collapsed;
                RetrievePasswordSuccessPanel.Visibility = System.Windows.Visibility.Visible;
                AmtAdminPasswordTextBox.Text = m_RetrievePwdHelper.Password;

                SwitchToPanel(enumPanels.ResultPanel);

                EnableDisableButtons((int)enumButtons.OK, true);
                UpdateButtons((int)enumButtons.OK, enumButtons.OK);
            }
            else
            {
                // Any other error code shows the failure view and offers Retry (focused) and
                // Cancel.
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, c_strLogCategory, "RetrievePassowrdFinishedOnUIThreadProc -- Failed: {0}", eAmtRetrievePasswordError.ToString());

                RetrievePasswordSuccessPanel.Visibility = System.Windows.Visibility.Collapsed;
                RetrievePasswordFailurePanel.Visibility = System.Windows.Visibility.Visible;

                SwitchToPanel(enumPanels.ResultPanel);

                EnableDisableButtons((int)(enumButtons.Retry | enumButtons.Cancel), true);
                UpdateButtons((int)(enumButtons.Retry | enumButtons.Cancel), enumButtons.Retry);
            }
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Goes back to the question panel with the previous answers still in the grid;
            // Retrieve is enabled only if they are still valid.
            SwitchToPanel(enumPanels.SecurityQuestionPanel);

            EnableDisableButtons((int)enumButtons.RetrievePassword, SecurityQuestionGrid.IsAllInputValid());
            EnableDisableButtons((int)enumButtons.Cancel, true);
            UpdateButtons((int)(enumButtons.RetrievePassword | enumButtons.Cancel), enumButtons.RetrievePassword);
        }
        #endregion


        #region Common Button
        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // During retrieval Cancel does not close the dialog. It signals the waiting thread,
            // and that thread's UI callback returns to the question panel.
            if (m_eCurPanels == enumPanels.ChangingPasswordPanel)
                CancelPasswordChange();
            else
                Close();
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling first wakes any waiting thread and stops the helper before the window
            // closes.
            CancelPasswordChange();

            Close();
        }

        private void CancelPasswordChange()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Debug, c_strLogCategory, "{0}", "Canceled during retrieving password");

            m_bCanceledByUser = true;
            // The event is set directly so the waiting thread wakes at once, without waiting for
            // the helper or the 30-second limit.
            m_RetrievePasswordFinishedEvent.Set();

            if (m_RetrievePwdHelper != null)
                m_RetrievePwdHelper.Stop();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion
    }
}

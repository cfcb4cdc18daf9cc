/*
 * Collects a new password for the account shown in the user-name box and applies it through the
 * AmtProvHelper helpers, first retrieving an admin password from security-question answers when
 * needed. When IsSyncAmtPassword reports true, the change runs in three stages: an
 * AmtRetrievePasswordHelper fetches the admin password, FindReflectorProc polls for a reflector
 * list, and an AmtResetPasswordHelper performs the change; otherwise only the last stage runs.
 * Worker threads wait on AutoResetEvents for each stage and hand results back to the UI thread
 * through Dispatcher.BeginInvoke. m_bCanceledByUser is shared across threads and is checked by the
 * completion handlers before they act. SwitchToPanel and UpdateButtons decide which panel and
 * buttons are shown at each step.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Text;
using System.Runtime.InteropServices;

using System.Threading;
using System.Windows.Threading;
using System.Security.Principal;

using MelsaVex.Helper.Logger;
using AmtProvHelper;

namespace iSBNetworkHealthUtility
{
    public partial class DialogConfigITD : Window
    {
        /// <summary>
        /// Signatures used with Dispatcher.BeginInvoke so that results gathered on worker threads
        /// are handled on the UI thread, where the panels and buttons may be touched.
        /// </summary>
        private delegate void ChangedPassowrdFinishedOnUIThread(enumAmtProvError eAmtProvError);
        private delegate void RetrievePassowrdFinishedOnUIThread(enumAmtRetrievePasswordError eAmtRetrievePasswordError);

        /// <summary>
        /// Lets FindReflectorProc start the change stage on the UI thread once a reflector list is
        /// found.
        /// </summary>
        private delegate void StartChangePasswordOnUIThread();

        #region Properties
        /// <summary>
        /// Set once when the Loaded handler runs, from the user-name box, and not re-read
        /// afterwards.
        /// </summary>
        public string UsernameProperty
        {
            get { return m_strUsername; }
        }

        /// <summary>
        /// Holds the latest text typed into either password field, whether or not a change later
        /// succeeds.
        /// </summary>
        public string PasswordProperty
        {
            get { return m_strPassword; }
        }

        /// <summary>
        /// Becomes true only in the success branch of ChangedPassowrdFinishedOnUIThreadProc, and
        /// nothing resets it.
        /// </summary>
        public bool PwdChangedSuccessfullyProperty
        {
            get { return m_bPwdChangedSuccessfully; }
        }
        #endregion

        #region UI Button, Panel related
        /// <summary>
        /// Powers of two, so buttons can be OR-ed into one int mask. For example, ChangePassword |
        /// Cancel is 0x12, and UpdateButtons tests each bit of that mask separately.
        /// </summary>
        public enum enumButtons
        {
            Back = 0x0001,
            ChangePassword = 0x0002,
            Next = 0x0004,
            Retry = 0x0008,
            Cancel = 0x0010,
            OK = 0x0020
        }

        /// <summary>
        /// Plain sequential values, not flags, so they are only compared for equality. Unknown is
        /// 0, the default of m_eCurPanels, which keeps the first SwitchToPanel call in the
        /// constructor from returning early.
        /// </summary>
        private enum enumPanels
        {
            Unknown = 0x0000,
            WmiPasswordPanel = 0x0001,
            AmtPasswordPanel = 0x0002,
            ChangingPasswordPanel = 0x0003,
            ResultPanel = 0x0004
        }

        /// <summary>
        /// Read by PwdChangedSuccessfullyProperty.
        /// </summary>
        private bool                        m_bPwdChangedSuccessfully = false;
        /// <summary>
        /// The panel now on screen. cancelButton_Click and the security-question validity handler
        /// both depend on it being accurate.
        /// </summary>
        private enumPanels                  m_eCurPanels;
        #endregion

        protected string m_strUsername = string.Empty;
        protected string m_strPassword = string.Empty;
        /// <summary>
        /// Compared with m_strPassword to decide whether the two entries match.
        /// </summary>
        protected string m_strConfirmPassword = string.Empty;
        /// <summary>
        /// Stays empty unless the retrieve stage succeeds, and is passed to AmtResetPasswordHelper
        /// as the "admin" password.
        /// </summary>
        protected string m_strAmtAdminPassword = string.Empty;

        /// <summary>
        /// Chooses the flow. When true, the security-question panel comes first and the admin
        /// password is retrieved before the change.
        /// </summary>
        protected bool              m_bRequireAmtAdminPwd = false;

        private AmtRetrievePasswordHelper
                                    m_RetrievePwdHelper = null;
        /// <summary>
        /// Released by the retrieve helper's finished event or by a cancel, and awaited by
        /// CheckingRetrievePassowrdResultProc.
        /// </summary>
        private AutoResetEvent      m_RetrievePasswordFinishedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written on the UI thread and read by worker threads and helper callbacks.
        /// ChangePasswordButton_Click clears it at the start of each attempt.
        /// </summary>
        private bool                m_bCanceledByUser = false;

        private AmtResetPasswordHelper
                                    m_ChangePwdHelper = null;
        /// <summary>
        /// Starts as an empty list and is replaced only by FindReflectorProc, so a change without
        /// the retrieve stage passes an empty list to AmtResetPasswordHelper.
        /// </summary>
        private ArrayList           m_vProList = new ArrayList();

        /// <summary>
        /// Released by the change helper's finished event or by a cancel. FindReflectorProc also
        /// waits on it as a sleep that a cancel can cut short.
        /// </summary>
        private AutoResetEvent      m_ChangePasswordFinishedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Start time of the reflector poll, used for its roughly 30-second limit.
        /// </summary>
        private DateTime            m_dtSyncAmtPwdStartDateTime;

        public DialogConfigITD(WindowMain mainWindow, int nButtonMask, enumButtons eFocusedButton)
        {
            // InitializeComponent must run first so that the named controls used below exist.
            InitializeComponent();

            if (null != mainWindow)
            {
                this.Owner = mainWindow;
            }
            
            this.ShowInTaskbar = false;

            TitleText.Text = Properties.Resources.String_ProductName;
            // Both format strings are filled at run time: one with the local name from
            // AMTCommonUtility, the other with the product name.
            textAmtAdminPasswordDes.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_AmtAdminPwdDes, AMTCommonUtility.GetOfficialLocalAmtName(false));
            DialogInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_Des, Properties.Resources.String_ProductName);
            ProgressBarInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_InProgress, Properties.Resources.String_ProductName);

            // Load current ITD account name
            StringBuilder szITDAccount = new StringBuilder(1024);
            // Capacity is passed as the buffer length. The code treats a return of 0 as success;
            // any other value leaves the user-name box as it was.
            if (GetITDAccount(szITDAccount, szITDAccount.Capacity) == 0)
            {
                textBoxUserName.Text = szITDAccount.ToString();
            }

            // Check if AMT password is same as WMI
            m_bRequireAmtAdminPwd = AmtGeneralHelper.IsSyncAmtPassword();
            if (m_bRequireAmtAdminPwd)
            {
                // Back, ChangePassword, Next and Cancel are visible, but SwitchToPanel then
                // disables Back and ChangePassword and enables Next only if every answer is valid.
                UpdateButtons((int)(enumButtons.Back | enumButtons.ChangePassword | enumButtons.Next | enumButtons.Cancel), enumButtons.Next);
                SwitchToPanel(enumPanels.AmtPasswordPanel);
            }
            else
            {
                UpdateButtons((int)(enumButtons.ChangePassword | enumButtons.Cancel), enumButtons.ChangePassword);
                SwitchToPanel(enumPanels.WmiPasswordPanel);
            }

            // Set focus
            this.Loaded += new RoutedEventHandler(DialogConfigITD_Loaded);
        }

        void DialogConfigITD_Loaded(object sender, RoutedEventArgs e)
        {
            // Done here rather than in the constructor because ActualHeight is known only after
            // layout has run.
            if (m_bRequireAmtAdminPwd)
            {
                // The security-question panel needs a wider window. Moving Left by 50 keeps the
                // window from growing only to the right.
                this.Width = 550;
                this.Left -= 50;

                // Giving every panel the security-question panel's height keeps the dialog from
                // resizing as panels are switched.
                WmiEditPasswordPanel.Height = AmtAdminPasswordPanel.ActualHeight;
                ChangingPasswordPanel.Height = AmtAdminPasswordPanel.ActualHeight;
                ResultPanel.Height = AmtAdminPasswordPanel.ActualHeight;

                DialogInfo.Margin = new Thickness(0, 20, 0, 35);
                ProgressBarPanel.Margin = new Thickness(5, 60, 5, 5);
                ChangePasswordResultInfo.Margin = new Thickness(0, 60, 0, 0);

                SecurityQuestionGrid.AnswerTextBox1.Focus();
            }
            else
            {
                passwordBox.Focus();
            }

            m_strUsername = textBoxUserName.Text;

            // Handlers are attached here, after the initial panel is chosen, so validation and
            // Enter-key events start only once the window is up.
            SecurityQuestionGrid.m_InputValidChangedEvent += new PanelSecurityQuestion.InputValidChanged(SecurityQuestionGrid_m_InputValidChangedEvent);
            SecurityQuestionGrid.m_EnterButtonPressedEvent += new PanelSecurityQuestion.EnterButtonPressed(SecurityQuestionGrid_m_EnterButtonPressedEvent);

            ShowPasswordCheckBox.Checked += new RoutedEventHandler(ShowPasswordCheckBox_Checked);
            ShowPasswordCheckBox.Unchecked += new RoutedEventHandler(ShowPasswordCheckBox_Unchecked);

            // One handler serves both masked boxes and both plain-text boxes, so Enter works in
            // whichever pair is visible.
            passwordBox.KeyDown += new KeyEventHandler(passwordBox_KeyDown);
            confirmPasswordBox.KeyDown += new KeyEventHandler(passwordBox_KeyDown);
            textPlainTextPassword.KeyDown += new KeyEventHandler(passwordBox_KeyDown);
            textPlainTextConfirmPassword.KeyDown += new KeyEventHandler(passwordBox_KeyDown);

            DialogThumb.DragDelta += new DragDeltaEventHandler(DialogThumb_DragDelta);
        }

        void passwordBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                // Clicking only when the button is enabled keeps Enter from starting a change
                // while the input is invalid or a change is already running. The handler ignores
                // its arguments, so nulls are passed.
                if (ChangePasswordButton.IsEnabled)
                {
                    ChangePasswordButton_Click(null, null);
                }
            }
        }

        void DialogThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Applies the thumb's drag offsets to the window position, so dragging the thumb moves
            // the dialog.
            this.Left += e.HorizontalChange;
            this.Top += e.VerticalChange;
        }

        void SecurityQuestionGrid_m_EnterButtonPressedEvent()
        {
            // Goes only as far as the button's state allows, the same way the password boxes
            // handle Enter.
            if (NextButton.IsEnabled)
            {
                NextButton_Click(null, null);
            }
        }

        private void SecurityQuestionGrid_m_InputValidChangedEvent(bool bAllInputsValid)
        {
            // Ignores validity changes while another panel is showing, so Next is not re-enabled
            // during a change.
            if (enumPanels.AmtPasswordPanel == m_eCurPanels)
            {
                EnableDisableButtons((int)enumButtons.Next, bAllInputsValid);
            }
        }

        [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int GetITDAccount([MarshalAs(UnmanagedType.LPWStr)] StringBuilder account,
                                                int nLen);

        [DllImport("ISBNHUCppHelper.dll", CharSet = CharSet.Unicode)]
        public static extern int CheckPasswordComplexity(string strUsername, string strPassword);

        #region Panels
        /// <summary>
        /// Sets visibility only. Every button whose bit is missing from the mask is collapsed;
        /// enabled state is left to EnableDisableButtons. For example, mask 0x12 shows only
        /// ChangePassword and Cancel.
        /// </summary>
        private void UpdateButtons(int nButtonMask, enumButtons eFocusedButton)
        {
            BackButton.Visibility = (((nButtonMask & (int)enumButtons.Back) == (int)enumButtons.Back) ? Visibility.Visible : Visibility.Collapsed);
            ChangePasswordButton.Visibility = (((nButtonMask & (int)enumButtons.ChangePassword) == (int)enumButtons.ChangePassword) ? Visibility.Visible : Visibility.Collapsed);
            NextButton.Visibility = (((nButtonMask & (int)enumButtons.Next) == (int)enumButtons.Next) ? Visibility.Visible : Visibility.Collapsed);
            RetryButton.Visibility = (((nButtonMask & (int)enumButtons.Retry) == (int)enumButtons.Retry) ? Visibility.Visible : Visibility.Collapsed);
            CancelButton.Visibility = (((nButtonMask & (int)enumButtons.Cancel) == (int)enumButtons.Cancel) ? Visibility.Visible : Visibility.Collapsed);
            OKButton.Visibility = (((nButtonMask & (int)enumButtons.OK) == (int)enumButtons.OK) ? Visibility.Visible : Visibility.Collapsed);
            // Focus goes to the chosen button only if it is visible. A hidden or disabled button
            // cannot take focus, which is why callers enable a button before naming it here.
            if ((Visibility.Visible == BackButton.Visibility) && (enumButtons.Back == eFocusedButton))
            {
                BackButton.Focus();
            }
            if ((Visibility.Visible == ChangePasswordButton.Visibility) && (enumButtons.ChangePassword == eFocusedButton))
            {
                ChangePasswordButton.Focus();
            }
            if ((Visibility.Visible == NextButton.Visibility) && (enumButtons.Next == eFocusedButton))
            {
                NextButton.Focus();
            }
            if ((Visibility.Visible == RetryButton.Visibility) && (enumButtons.Retry == eFocusedButton))
            {
                RetryButton.Focus();
            }
            if ((Visibility.Visible == CancelButton.Visibility) && (enumButtons.Cancel == eFocusedButton))
            {
                CancelButton.Focus();
            }
            if ((Visibility.Visible == OKButton.Visibility) && (enumButtons.OK == eFocusedButton))
            {
                OKButton.Focus();
            }
        }

        /// <summary>
        /// Unlike UpdateButtons, this changes only the buttons whose bits are set. All other
        /// buttons keep their current enabled state.
        /// </summary>
        private void EnableDisableButtons(int nButtonMask, bool bEnable)
        {
            if ((nButtonMask & (int)enumButtons.Back) == (int)enumButtons.Back)
            {
                BackButton.IsEnabled = bEnable;
            }
            if ((nButtonMask & (int)enumButtons.ChangePassword) == (int)enumButtons.ChangePassword)
            {
                ChangePasswordButton.IsEnabled = bEnable;
            }
            if ((nButtonMask & (int)enumButtons.Next) == (int)enumButtons.Next)
            {
                NextButton.IsEnabled = bEnable;
            }
            if ((nButtonMask & (int)enumButtons.Retry) == (int)enumButtons.Retry)
            {
                RetryButton.IsEnabled = bEnable;
            }
            if ((nButtonMask & (int)enumButtons.Cancel) == (int)enumButtons.Cancel)
            {
                CancelButton.IsEnabled = bEnable;
            }
            if ((nButtonMask & (int)enumButtons.OK) == (int)enumButtons.OK)
            {
                OKButton.IsEnabled = bEnable;
            }
        }

        /// <summary>
        /// Shows exactly one panel and sets the buttons' enabled state for it. Asking for the panel
        /// already shown does nothing, so the enabled state is not recomputed.
        /// </summary>
        private void SwitchToPanel(enumPanels eCurPanels)
        {
            if (eCurPanels == m_eCurPanels)
            {
                return;
            }
            switch (eCurPanels)
            {
                case enumPanels.AmtPasswordPanel:
                    WmiEditPasswordPanel.Visibility = Visibility.Collapsed;
                    ChangingPasswordPanel.Visibility = Visibility.Collapsed;
                    ResultPanel.Visibility = Visibility.Collapsed;
                    AmtAdminPasswordPanel.Visibility = Visibility.Visible;
                    // On the first panel, Next depends on the security answers, and ChangePassword
                    // and Back stay disabled until the password panel is reached.
                    if (m_bRequireAmtAdminPwd)
                    {
                        EnableDisableButtons((int)enumButtons.Next, SecurityQuestionGrid.IsAllInputValid());
                        EnableDisableButtons((int)enumButtons.Cancel, true);
                        EnableDisableButtons((int)(enumButtons.Back | enumButtons.ChangePassword), false);
                    }
                    else
                    {
                        EnableDisableButtons((int)(enumButtons.ChangePassword | enumButtons.Cancel), true);
                    }
                    InitializeProgressBar(false);
                    SecurityQuestionGrid.AnswerTextBox1.Focus();
                    break;
                case enumPanels.WmiPasswordPanel:
                    AmtAdminPasswordPanel.Visibility = Visibility.Collapsed;
                    ChangingPasswordPanel.Visibility = Visibility.Collapsed;
                    ResultPanel.Visibility = Visibility.Collapsed;
                    WmiEditPasswordPanel.Visibility = Visibility.Visible;
                    EnableDisableButtons((int)(enumButtons.Back | enumButtons.Cancel), true);
                    // ChangePassword is enabled only when the user name is set and the two
                    // password entries match and are not empty.
                    EnableDisableButtons((int)enumButtons.ChangePassword, IsAllInputValidOnWmiPasswordPanel());
                    EnableDisableButtons((int)enumButtons.Next, false);
                    InitializeProgressBar(false);
                    passwordBox.Focus();
                    break;
                case enumPanels.ChangingPasswordPanel:
                    WmiEditPasswordPanel.Visibility = Visibility.Collapsed;
                    AmtAdminPasswordPanel.Visibility = Visibility.Collapsed;
                    ResultPanel.Visibility = Visibility.Collapsed;
                    ChangingPasswordPanel.Visibility = Visibility.Visible;
                    // Only Cancel stays usable while work runs in the background, and
                    // cancelButton_Click treats this panel as the signal to cancel rather than
                    // close.
                    EnableDisableButtons((int)enumButtons.Cancel, true);
                    EnableDisableButtons((int)(enumButtons.Back | enumButtons.ChangePassword | enumButtons.Next), false);
                    InitializeProgressBar(true);
                    CancelButton.Focus();
                    break;
                case enumPanels.ResultPanel:
                    // Changes no buttons here. Every caller sets the result buttons itself right
                    // after this switch.
                    WmiEditPasswordPanel.Visibility = Visibility.Collapsed;
                    AmtAdminPasswordPanel.Visibility = Visibility.Collapsed;
                    ChangingPasswordPanel.Visibility = Visibility.Collapsed;
                    ResultPanel.Visibility = Visibility.Visible;
                    InitializeProgressBar(false);
                    break;
            }

            m_eCurPanels = eCurPanels;
        }

        private void InitializeProgressBar(bool bShowProgressBar)
        {
            if (bShowProgressBar)
            {
                // With true, the bar animates from 0 to 100 every 5 seconds and repeats until
                // replaced. With false, the bar is left as it is.
                Duration _Duration = new Duration(TimeSpan.FromSeconds(5));
                System.Windows.Media.Animation.DoubleAnimation _DoubleAnimation = new System.Windows.Media.Animation.DoubleAnimation(0, 100, _Duration);
                _DoubleAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
                progressBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, _DoubleAnimation);
            }
        }

        private void ShowPasswordCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Copies the plain-text values back into the masked boxes, so both controls hold the
            // same entries when the visible pair changes.
            textPlainTextPassword.Visibility = Visibility.Hidden;
            textPlainTextConfirmPassword.Visibility = Visibility.Hidden;

            passwordBox.Password = textPlainTextPassword.Text;
            confirmPasswordBox.Password = textPlainTextConfirmPassword.Text;

            passwordBox.Visibility = Visibility.Visible;
            confirmPasswordBox.Visibility = Visibility.Visible;
        }

        private void ShowPasswordCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The reverse of the unchecked handler: the masked values are copied into the
            // plain-text boxes before they are shown.
            passwordBox.Visibility = Visibility.Hidden;
            confirmPasswordBox.Visibility = Visibility.Hidden;

            textPlainTextPassword.Text = passwordBox.Password;
            textPlainTextConfirmPassword.Text = confirmPasswordBox.Password;

            textPlainTextPassword.Visibility = Visibility.Visible;
            textPlainTextConfirmPassword.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The four change handlers below follow the same pattern: record the edited value, refresh
        /// the match hint, then recompute whether ChangePassword may be enabled.
        /// </summary>
        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            m_strPassword = passwordBox.Password;
            CheckPassword();
            EnableDisableButtons((int)enumButtons.ChangePassword, IsAllInputValidOnWmiPasswordPanel());
        }

        private void confirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            m_strConfirmPassword = confirmPasswordBox.Password;
            CheckPassword();
            EnableDisableButtons((int)enumButtons.ChangePassword, IsAllInputValidOnWmiPasswordPanel());
        }

        private void textPlainTextPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_strPassword = textPlainTextPassword.Text;
            CheckPassword();
            EnableDisableButtons((int)enumButtons.ChangePassword, IsAllInputValidOnWmiPasswordPanel());
        }

        private void textPlainTextConfirmPassword_TextChanged(object sender, TextChangedEventArgs e)
        {
            m_strConfirmPassword = textPlainTextConfirmPassword.Text;
            CheckPassword();
            EnableDisableButtons((int)enumButtons.ChangePassword, IsAllInputValidOnWmiPasswordPanel());
        }

        private bool IsAllInputValidOnWmiPasswordPanel()
        {
            bool bIsAllInputValid = false;
            // The user name is read from the box rather than from m_strUsername.
            if (!string.IsNullOrEmpty(textBoxUserName.Text)
                && !string.IsNullOrEmpty(m_strPassword)
                && (m_strPassword == m_strConfirmPassword)
                )
            {
                bIsAllInputValid = true;
            }

            return bIsAllInputValid;
        }

        private void CheckPassword()
        {
            // Neither hint shows while either field is empty. For example, "abc" and "" shows
            // nothing, "abc" and "abc" shows the matched text, and "abc" and "abd" shows the
            // unmatched text.
            if ((m_strPassword == string.Empty) || (m_strConfirmPassword == string.Empty))
            {
                textPasswordUnmatched.Visibility = Visibility.Hidden;
                textPasswordMatched.Visibility = Visibility.Hidden;
            }
            else if (m_strPassword == m_strConfirmPassword)
            {
                textPasswordUnmatched.Visibility = Visibility.Hidden;
                textPasswordMatched.Visibility = Visibility.Visible;
            }
            else
            {
                textPasswordMatched.Visibility = Visibility.Hidden;
                textPasswordUnmatched.Visibility = Visibility.Visible;
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Next and Back move only between the two input panels. SwitchToPanel sets the enabled
            // buttons for each.
            SwitchToPanel(enumPanels.WmiPasswordPanel);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            SwitchToPanel(enumPanels.AmtPasswordPanel);
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            // Restores the same buttons and first panel that the constructor chose, so a retry
            // starts from the beginning of the flow.
            if (m_bRequireAmtAdminPwd)
            {
                UpdateButtons((int)(enumButtons.Back | enumButtons.ChangePassword | enumButtons.Next | enumButtons.Cancel), enumButtons.Next);
                SwitchToPanel(enumPanels.AmtPasswordPanel);
            }
            else
            {
                UpdateButtons((int)(enumButtons.ChangePassword | enumButtons.Cancel), enumButtons.ChangePassword);
                SwitchToPanel(enumPanels.WmiPasswordPanel);
            }

        }

        private void ChangePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            #region If AMT password stored in WMI is same as WMI
            /// If AMT password stored in WMI is same as WMI,
            /// we need firstly to get proper AMT admin password
            m_bCanceledByUser = false;
            // Switching first disables input and starts the progress bar before any background
            // work begins.
            SwitchToPanel(enumPanels.ChangingPasswordPanel);
            if (m_bRequireAmtAdminPwd)
            {
                string strOSAdminUsername = string.Empty;
                string strOSAdminPassword = string.Empty;
                string strOSAdminDomain = string.Empty;
                SecurityQuestionGrid.GetSecurityQuestionAnswers(ref strOSAdminUsername, ref strOSAdminPassword, ref strOSAdminDomain);

                // Detaching the old helper keeps a late finished event from an earlier attempt
                // from signaling this one.
                if (null != m_RetrievePwdHelper)
                {
                    m_RetrievePwdHelper.AmtRetrievePasswordStateChangedEvent -= new AmtRetrievePasswordStateChangedHandler(m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent);
                    m_RetrievePwdHelper = null;
                }
                m_RetrievePwdHelper = new AmtRetrievePasswordHelper();
                m_RetrievePwdHelper.AmtRetrievePasswordStateChangedEvent += new AmtRetrievePasswordStateChangedHandler(m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent);
                if (!m_RetrievePwdHelper.Start(strOSAdminUsername, strOSAdminPassword, strOSAdminDomain))
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI - Change Password", "Failed to start retrieving AMT password: {0}", m_RetrievePwdHelper.Error.ToString());
                    ChangePasswordResultInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_GeneralFailure, Properties.Resources.String_ProductName);
                    SwitchToPanel(enumPanels.ResultPanel);
                    // Retry is enabled before UpdateButtons so that it can take focus.
                    EnableDisableButtons((int)(enumButtons.Retry | enumButtons.Cancel), true);
                    UpdateButtons((int)(enumButtons.Retry | enumButtons.Cancel), enumButtons.Retry);
                    return;
                }

                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Started to retrieve AMT password");
                // Clears any signal left by an earlier cancel or attempt before the waiting thread
                // starts, so the wait is not released at once.
                m_RetrievePasswordFinishedEvent.Reset();
                // The wait blocks for up to 30 seconds, so it runs off the UI thread, which stays
                // free for Cancel.
                Thread _Thread = new Thread(CheckingRetrievePassowrdResultProc);
                _Thread.Start();
                return;
            }
            #endregion

            StartChangePassword();
        }

        /// <summary>
        /// Target of the StartChangePasswordOnUIThread delegate posted by FindReflectorProc.
        /// </summary>
        private void StartChangePasswordOnUIThreadProc()
        {
            StartChangePassword();
        }

        private void StartChangePassword()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Started to perform password change");

            if (null != m_ChangePwdHelper)
            {
                m_ChangePwdHelper.AmtResetPasswordStateChangedEvent -= new AmtResetPasswordStateChangedHandler(m_ChangePwdHelper_AmtResetPasswordStateChangedEvent);
                m_ChangePwdHelper = null;
            }
            // Uses the reflector list and admin password from the earlier stages when they ran, or
            // the empty initial list and empty password when they did not.
            m_ChangePwdHelper = new AmtResetPasswordHelper(m_vProList, "admin", m_strAmtAdminPassword);
            m_ChangePwdHelper.AmtResetPasswordStateChangedEvent += new AmtResetPasswordStateChangedHandler(m_ChangePwdHelper_AmtResetPasswordStateChangedEvent);
            // Start receives the user name captured at load, the tray icon's
            // MonitoringAccountPassword and the new password.
            if (!m_ChangePwdHelper.Start(m_strUsername, ((App)App.Current).GetTrayIcon().MonitoringAccountPassword, m_strPassword))
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI - Change Password", "Failed to start changing password: {0}", m_ChangePwdHelper.Error.ToString());
                ChangePasswordResultInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_GeneralFailure, Properties.Resources.String_ProductName);
                SwitchToPanel(enumPanels.ResultPanel);
                EnableDisableButtons((int)(enumButtons.Retry | enumButtons.Cancel), true);
                UpdateButtons((int)(enumButtons.Retry | enumButtons.Cancel), enumButtons.Retry);
                return;
            }

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Started to change password");

            // Clears a stale signal before the waiting thread starts. This matters because
            // FindReflectorProc and cancels also act on this event.
            m_ChangePasswordFinishedEvent.Reset();
            Thread _Thread = new Thread(CheckingChangePassowrdResultProc);
            _Thread.Start();
        }

        private void m_RetrievePwdHelper_AmtRetrievePasswordStateChangedEvent(AmtRetrievePasswordHelper helper)
        {
            // Only the finished state signals, and never after a cancel. The cancel path has
            // already set the event itself.
            if ((enumAmtRetrievePasswordState.finished == helper.State)
                && (!m_bCanceledByUser)
                )
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "Retrieving password finished: {0}", helper.Error.ToString());
                m_RetrievePasswordFinishedEvent.Set();
            }
        }

        private void CheckingRetrievePassowrdResultProc()
        {
            // Whether the event is signaled or the 30 seconds run out, the helper's current Error
            // is posted to the UI thread. A timeout is not treated as a separate case here.
            m_RetrievePasswordFinishedEvent.WaitOne(30000, false);

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "m_RetrievePasswordFinishedEvent signaled");
            RetrievePassowrdFinishedOnUIThread delg = new RetrievePassowrdFinishedOnUIThread(RetrievePassowrdFinishedOnUIThreadProc);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, delg, m_RetrievePwdHelper.Error);
        }

        private void RetrievePassowrdFinishedOnUIThreadProc(enumAmtRetrievePasswordError eAmtRetrievePasswordError)
        {
            // After a cancel, the dialog returns to the security-question panel whatever error was
            // posted.
            if (m_bCanceledByUser)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "RetrievePassowrdFinishedOnUIThreadProc -- {0}", "Canceled by user");
                SwitchToPanel(enumPanels.AmtPasswordPanel);
                return;
            }

            if (enumAmtRetrievePasswordError.ok == eAmtRetrievePasswordError)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "RetrievePassowrdFinishedOnUIThreadProc -- {0}", "Successful");

                // Saved for StartChangePassword, which hands it to AmtResetPasswordHelper.
                m_strAmtAdminPassword = m_RetrievePwdHelper.Password;

                // Reflector polling can take about 30 seconds, so it runs on its own thread.
                Thread _Thread = new Thread(FindReflectorProc);
                _Thread.Start();
            }
            else
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "RetrievePassowrdFinishedOnUIThreadProc -- Failed: {0}", eAmtRetrievePasswordError.ToString());
                ChangePasswordResultInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_GeneralFailure, Properties.Resources.String_ProductName);
                SwitchToPanel(enumPanels.ResultPanel);
                EnableDisableButtons((int)(enumButtons.Retry | enumButtons.Cancel), true);
                UpdateButtons((int)(enumButtons.Retry | enumButtons.Cancel), enumButtons.Retry);
            }
        }

        /// <summary>
        /// Polls for managed devices until one is found, the user cancels, or about 30 seconds
        /// pass. Each exit path posts exactly one UI callback, including cancel, whose callback
        /// returns the dialog to the first input panel.
        /// </summary>
        public void FindReflectorProc()
        {
            // Each run of the loop checks for a cancel, then the time limit, then polls for
            // reflectors, and exits through exactly one posted callback.
            m_dtSyncAmtPwdStartDateTime = DateTime.Now;
            while (true)
            {
                if (m_bCanceledByUser)
                {
                    ChangedPassowrdFinishedOnUIThread delgCancel = new ChangedPassowrdFinishedOnUIThread(ChangedPassowrdFinishedOnUIThreadProc);
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, delgCancel, enumAmtProvError.userCancel);
                    break;
                }
                #region Check timeout
                try
                {
                    // Builds a DateTime from the elapsed ticks and reads its time of day as
                    // elapsed seconds. For example, 31 seconds elapsed gives 31, which is over 30
                    // and ends the poll with noVproErr. If the clock goes back, the tick
                    // difference is negative, the constructor throws, and the catch logs the
                    // exception and polling continues.
                    DateTime _TempDateTime = new DateTime(DateTime.Now.Ticks - m_dtSyncAmtPwdStartDateTime.Ticks);
                    if (30 < _TempDateTime.TimeOfDay.TotalSeconds)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Find reflector timeout");
                        ChangedPassowrdFinishedOnUIThread delg0 = new ChangedPassowrdFinishedOnUIThread(ChangedPassowrdFinishedOnUIThreadProc);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, delg0, enumAmtProvError.noVproErr);
                        break;
                    }
                }
                catch (Exception exception)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Exception, "UI - Change Password", "Begin invoke ChangePwdUpdateOnUIThreadProc exception: {0}", exception.Message);
                }
                #endregion

                #region Try to find vPro list
                try
                {
                    // Replaces the shared list on this worker thread. StartChangePassword reads it
                    // later on the UI thread, after the callback posted below.
                    m_vProList = AMTCommonUtility.GetReflectorList();
                    if (m_vProList.Count > 0)
                    {
                        ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Found reflector");
                        StartChangePasswordOnUIThread delg0 = new StartChangePasswordOnUIThread(StartChangePasswordOnUIThreadProc);
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, delg0);
                        break;
                    }

                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Error, "UI - Change Password", "{0}", "vPro list is empty");
                    // Waits 3 seconds before the next poll. A cancel sets this event, so the wait
                    // ends early and the next pass sees the cancel flag.
                    m_ChangePasswordFinishedEvent.WaitOne(3000, false);
                }
                catch (Exception exception)
                {
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Exception, "UI - Change Password", "Sync AMT monitoring password exception: {0}", exception.Message);
                    // After an exception the wait is doubled to 6 seconds before retrying, and it
                    // can still be cut short by a cancel.
                    m_ChangePasswordFinishedEvent.WaitOne(6000, false);
                }
                #endregion
            }
        }

        private void m_ChangePwdHelper_AmtResetPasswordStateChangedEvent(AmtResetPasswordHelper helper)
        {
            // Same rule as the retrieve handler: signal only on finished, and only when not
            // cancelled.
            if ((enumAmtProvState.finished == helper.State)
                && (!m_bCanceledByUser)
                )
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "Changing password finished: {0}", helper.Error.ToString());
                m_ChangePasswordFinishedEvent.Set();
            }
        }

        private void CheckingChangePassowrdResultProc()
        {
            // Allows the change up to 150 seconds. On timeout the helper's current Error is posted
            // just as on completion.
            m_ChangePasswordFinishedEvent.WaitOne(150000, false);

            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "m_ChangePasswordFinishedEvent signaled");
            ChangedPassowrdFinishedOnUIThread delg = new ChangedPassowrdFinishedOnUIThread(ChangedPassowrdFinishedOnUIThreadProc);
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, delg, m_ChangePwdHelper.Error);
        }

        private void ChangedPassowrdFinishedOnUIThreadProc(enumAmtProvError eAmtProvError)
        {
            // Handles a cancel from either the reflector poll or the change stage by restoring the
            // starting buttons and panel, as RetryButton_Click does.
            if (m_bCanceledByUser)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "ChangedPassowrdFinishedOnUIThreadProc -- {0}", "Canceled by user");
                if (m_bRequireAmtAdminPwd)
                {
                    UpdateButtons((int)(enumButtons.Back | enumButtons.ChangePassword | enumButtons.Next | enumButtons.Cancel), enumButtons.Next);
                    SwitchToPanel(enumPanels.AmtPasswordPanel);
                }
                else
                {
                    UpdateButtons((int)(enumButtons.ChangePassword | enumButtons.Cancel), enumButtons.ChangePassword);
                    SwitchToPanel(enumPanels.WmiPasswordPanel);
                }
                return;
            }

            if (enumAmtProvError.ok == eAmtProvError)
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "ChangedPassowrdFinishedOnUIThreadProc -- {0}", "Successful");
                ChangePasswordResultInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_Success, Properties.Resources.String_ProductName);
                SwitchToPanel(enumPanels.ResultPanel);
                // Only OK is offered after success, and it is enabled before it is focused.
                EnableDisableButtons((int)enumButtons.OK, true);
                UpdateButtons((int)enumButtons.OK, enumButtons.OK);
                m_bPwdChangedSuccessfully = true;
            }
            else
            {
                ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "ChangedPassowrdFinishedOnUIThreadProc -- Failed: {0}", eAmtProvError.ToString());
                ChangePasswordResultInfo.Text = string.Format(Properties.Resources.String_Dlg_ChangeWmiPwd_GeneralFailure, Properties.Resources.String_ProductName);
                SwitchToPanel(enumPanels.ResultPanel);
                EnableDisableButtons((int)(enumButtons.Retry | enumButtons.Cancel), true);
                UpdateButtons((int)(enumButtons.Retry | enumButtons.Cancel), enumButtons.Retry);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // During a change, Cancel stops the work without closing. The posted callbacks then
            // return the dialog to an input panel.
            if (enumPanels.ChangingPasswordPanel == m_eCurPanels)
            {
                CancelPasswordChange();
            }
            else
            {
                this.Close();
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancels unconditionally, so any background stage is told to stop even when the
            // dialog closes from an input panel.
            CancelPasswordChange();
            this.Close();
        }

        private void CancelPasswordChange()
        {
            ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Info, "UI - Change Password", "{0}", "Canceled during changing password");

            // The flag is set before the events are released, so every waiter woken by them sees
            // the cancel. Both events are set because only one stage may be waiting.
            m_bCanceledByUser = true;
            m_ChangePasswordFinishedEvent.Set();
            m_RetrievePasswordFinishedEvent.Set();

            if (null != m_RetrievePwdHelper)
            {
                // Each helper is stopped only if it has been created.
                m_RetrievePwdHelper.Stop();
            }

            if (null != m_ChangePwdHelper)
            {
                m_ChangePwdHelper.Stop();
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // By this point PwdChangedSuccessfullyProperty is already true, because OK is shown
            // only after a successful change.
            this.Close();
        }
        #endregion
    }
}

/*
 * Wizard page that gets the AMT admin password, either typed by the user or recovered from stored
 * blobs with the answers to security questions. OnActive picks which input to show, once for the
 * page's lifetime. OnExecute validates the input, fills m_ExistingAmtPasswords and starts a worker
 * thread. The thread tests the candidates against the local AMT as "admin" and hands the object to
 * UpdateUI through the Dispatcher. UpdateUI writes the working password into the wrapper's params
 * and advances, or offers retry or quit. m_bInTest blocks cancel while a test runs.
 */
using System.Threading;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Media.Animation;
using ManageabilityStack;
using System.Windows.Threading;
using MelsaVex.Helper.Utility;
using MelsaVex.Helper.Logger;


namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage4.xaml
    /// </summary>
    /// 
    public partial class AMTProvisionPage4 : BasePage
    {
        /// <summary>
        /// Starts hidden and is shown only when the wrapper's InitPages sets Hidden to false.
        /// </summary>
        bool m_bHidden = true;
        /// <summary>
        /// Lets OnActive set up the questions or the password box only on the first activation.
        /// </summary>
        bool m_bPageInited = false;
        bool m_bActive = false;
        Thread m_TestThread = null;
        /// <summary>
        /// Set just before the test thread starts and cleared in UpdateUI. While it is set,
        /// OnFinishCancel ignores cancel.
        /// </summary>
        bool m_bInTest = false;

        private ExistingAmtPasswords m_ExistingAmtPasswords = new ExistingAmtPasswords();
        /// <summary>
        /// Candidate passwords and their test results. One instance is shared by every attempt.
        /// OnExecute fills it on the UI thread, the test thread sets the Valid flags, and UpdateUI
        /// reads them. Each OnExecute path resets only the fields it uses.
        /// </summary>
        private class ExistingAmtPasswords
        {
            public bool passwordIn3PDSValid = false;
            public bool passwordInRegistryValid = false;
            public bool passwordInputValid = false;
            public string passwordIn3PDS = string.Empty;
            public string passwordInRegistry = string.Empty;
            public string passwordInput = string.Empty;
        };
        /// <summary>
        /// Lets the test thread queue UpdateUI on the UI thread through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void SyncOnUIThread(ExistingAmtPasswords passwords);

        public AMTProvisionPage4()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The buttons are reset on every activation, with Back disabled. The choice between
        /// questions and password box is made only once.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = AMTProvisionTool.Properties.Resources.strBack;
            Wizard.NextButton.IsEnabled = true;
            Wizard.NextButton.Content = AMTProvisionTool.Properties.Resources.strNext;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = AMTProvisionTool.Properties.Resources.strCancel;
            Wizard.NextButton.Focus();
            if (m_bPageInited)
            {
                return true;
            }

            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            m_bPageInited = true;

            // The questions are shown when either stored blob exists. Otherwise the user types the
            // current password.
            ShowQuestions(amtWrapper.m_params.ExistingITDBlob != null ||
                amtWrapper.m_params.BakcupAdminPasswordBlob != null);
            return true;
        }

        /// <summary>
        /// True shows the security-question panel and hides the password box, and false does the
        /// opposite. The welcome text is set either way.
        /// </summary>
        void ShowQuestions(bool showQuestions)
        {
            string welcome = string.Format(AMTProvisionTool.Properties.Resources.strWelcom3rd,
                AMTProvisionTool.Properties.Resources.strAmtProvisionProductName);
            this.tbWelcomeInfo.Text = welcome;

            string info = string.Empty;
            if (showQuestions)
            {
                info += string.Format(AMTProvisionTool.Properties.Resources.strAmtProvisionedBefore,
                    CommonDef.IntelAmtName);
                info += "\n\n" + AMTProvisionTool.Properties.Resources.strRetrieveInfo;
                this.StackPanel_Questions.Visibility = System.Windows.Visibility.Visible;
                this.StackPanel_2.Visibility = System.Windows.Visibility.Hidden;
                this.SecurityQuestionGrid.SetFocus();
            }
            else
            {
                info += string.Format(AMTProvisionTool.Properties.Resources.str3rdProvisionedAdminPasswordInfo,
                    CommonDef.IntelAmtName);
                this.StackPanel_2.Visibility = System.Windows.Visibility.Visible;
                this.m_curPassword.password.Focus();
                this.StackPanel_Questions.Visibility = System.Windows.Visibility.Hidden;
            }
            this.tbInfo.Text = info;
        }

        /// <summary>
        /// Returns false on every path, so the wizard never advances from here directly. Advancing
        /// happens later in UpdateUI after the background test.
        /// </summary>
        public override bool OnExecute()
        {
            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            string strAdminPasswordIn3PDS = string.Empty;
            string strAdminPasswordInRegistry = string.Empty;
            string password = string.Empty;
            bool adminPasswordIn3PDSGotten = false;
            bool adminPasswordInRegistryGotten = false;

            // With no stored blobs, only a non-empty typed password is accepted. Its Valid flag is
            // reset to false until tested.
            if (amtWrapper.m_params.ExistingITDBlob == null && amtWrapper.m_params.BakcupAdminPasswordBlob == null)
            {
                password = this.m_curPassword.Password;
                if (String.IsNullOrEmpty(password))
                {
                    Wizard.ShowErrorMessageBox(AMTProvisionTool.Properties.Resources.strAmtAdminPasswordEmpty);
                    return false;
                }
                this.m_ExistingAmtPasswords.passwordInput = password;
                this.m_ExistingAmtPasswords.passwordInputValid = false;
            }
            else
            {
                string error = SecurityQuestionGrid.CheckInputInvalid();
                if (!String.IsNullOrEmpty(error))
                {
                    Wizard.ShowErrorMessageBox(error);
                    return false;
                }

                string answer1 = string.Empty;
                string answer2 = string.Empty;
                string answer3 = string.Empty;
                SecurityQuestionGrid.GetSecurityQuestionAnswers(ref answer1, ref answer2, ref answer3);
                // The derived 3PDS password is kept in params because DoLastTask later uses it to
                // build the backup blob. Here it decrypts both the ITD blob and the backup blob.
                amtWrapper.m_params.Amt3PDSPassword = CommonRoutine.Generate3PDSPassword(answer1, answer2, answer3);

                adminPasswordIn3PDSGotten = AmtProvUtility.GetAdminPasswordStringFromBlob(
                    amtWrapper.m_params.ExistingITDBlob, ref strAdminPasswordIn3PDS, amtWrapper.m_params.Amt3PDSPassword);

                adminPasswordInRegistryGotten = AmtProvUtility.GetAdminPasswordStringFromBlobEx(
                    amtWrapper.m_params.BakcupAdminPasswordBlob, ref strAdminPasswordInRegistry, amtWrapper.m_params.Amt3PDSPassword);

                // If neither blob decrypts, Retry keeps the user on this page. Cancel marks the
                // operation failed and jumps to the last page.
                if (!adminPasswordIn3PDSGotten && !adminPasswordInRegistryGotten)
                {
                    GenericMsgBox msg = new GenericMsgBox(AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                        AMTProvisionTool.Properties.Resources.strAnswersNotCorrect,
                        GenericMsgBox.enumButtonStyle.Retry_Cancel);
                    bool retry = msg.ShowDialog().Value;
                    if (retry)
                    {
                        return false;
                    }
                    amtWrapper.OpOk = false;
                    Wizard.GotoLastPage();
                    return false;
                }

                this.m_ExistingAmtPasswords.passwordIn3PDSValid = false;
                this.m_ExistingAmtPasswords.passwordInRegistryValid = false;
                // A blob that failed to decrypt leaves an empty string, which the test thread
                // treats as nothing to test.
                this.m_ExistingAmtPasswords.passwordIn3PDS = adminPasswordIn3PDSGotten ? strAdminPasswordIn3PDS : string.Empty;
                this.m_ExistingAmtPasswords.passwordInRegistry = adminPasswordInRegistryGotten ? strAdminPasswordInRegistry : string.Empty;
            }

            DoTestAdminPassword();
            return false;
        }

        /// <summary>
        /// Disables all three buttons so nothing can navigate during the test. The progress bar
        /// repeats a 0-to-100 animation every 5 seconds as a busy sign.
        /// </summary>
        private void DoTestAdminPassword()
        {
            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            this.progressBar1.Value = 0;
            this.tbProvInfo.Text = AMTProvisionTool.Properties.Resources.strTestingAdminPassword;
            this.progressBar1.Visibility = System.Windows.Visibility.Visible;
            this.tbProvInfo.Visibility = System.Windows.Visibility.Visible;
            Wizard.NextButton.IsEnabled = false;
            Wizard.BackButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = false;

            Duration duration = new Duration(TimeSpan.FromSeconds(5));
            DoubleAnimation progressAnimation = new DoubleAnimation(0, 100, duration);
            progressAnimation.RepeatBehavior = RepeatBehavior.Forever;
            this.progressBar1.BeginAnimation(ProgressBar.ValueProperty, progressAnimation);

            m_bInTest = true;
            m_TestThread = new Thread(TestAdminPasswordProc);
            // The shared password object is passed as the thread argument.
            m_TestThread.Start(m_ExistingAmtPasswords);
        }

        /// <summary>
        /// Runs on the worker thread. A typed password takes precedence, and only it is tested.
        /// Otherwise the 3PDS password is tried first. The registry password is tried only if the
        /// 3PDS one failed and differs from it, which avoids a second test of the same value. Each
        /// test can take about 33 seconds of waiting.
        /// </summary>
        private void TestAdminPasswordProc(object args)
        {
            SyncOnUIThread uiTask = new SyncOnUIThread(UpdateUI);
            ExistingAmtPasswords passwords = args as ExistingAmtPasswords;
            if (passwords == null)
            {
                // Should never go here
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, uiTask, string.Empty);
                return;
            }

            string username = "admin";
            if (!String.IsNullOrEmpty(passwords.passwordInput))
            {
                passwords.passwordInputValid = TestAmtPassword(username, passwords.passwordInput);
            }
            else
            {
                if (!string.IsNullOrEmpty(passwords.passwordIn3PDS))
                {
                    passwords.passwordIn3PDSValid = TestAmtPassword(username, passwords.passwordIn3PDS);
                }
                if (!passwords.passwordIn3PDSValid && !string.IsNullOrEmpty(passwords.passwordInRegistry) &&
                    !passwords.passwordInRegistry.Equals(passwords.passwordIn3PDS))
                {
                    passwords.passwordInRegistryValid = TestAmtPassword(username, passwords.passwordInRegistry);
                }
            }

            // UpdateUI touches controls, so it is queued on the UI thread instead of being called
            // here.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, uiTask, passwords);
        }

        /// <summary>
        /// Success requires the connection to reach Connected. A wrong password usually ends in an
        /// unauthorized state instead. There are at most two attempts: after the first failure it
        /// waits 3 seconds and tries again, and after the second failure it returns false. Worst
        /// case is roughly 15 + 3 + 15 = 33 seconds of sleeping.
        /// </summary>
        private bool TestAmtPassword(string username, string password)
        {
            //Usually, testing password when WS-MAN is supported will not cause systemObj.State to be unConnected.
            //Normally will cause systemObj.State to be unauthorized when password error.
            int retry = 0;
            bool pwdTestSuc = false;

            bool done = false;
            while (!done)
            {
                int second = 15;
                pwdTestSuc = false;		//clear state to unauthorized.
                try
                {
                    // Connects to the local AMT on port 16992 without TLS, using WS-Man and
                    // without fetching the cache.
                    AmtSystem systemObj = new AmtSystem("localhost", 16992, username, password, false, false);
                    systemObj.UseTls = false;
                    systemObj.WsManSupport = true;
                    systemObj.LocalConnection = true;
                    systemObj.AutoFetchCache = false;
                    systemObj.Connect();
                    // The post-decrement runs the body 15 times, once per second. It stops early
                    // as soon as the state leaves Connecting.
                    while (second-- > 0)
                    {
                        Thread.Sleep(1000);
                        if (systemObj.State != AmtSystemObjState.Connecting)
                        {
                            break;
                        }
                    }
                    //Normally will cause systemObj.State to be unauthorized when password error.
                    pwdTestSuc = (systemObj.State == AmtSystemObjState.Connected);
                    systemObj.Dispose();
                }
                catch (Exception exp)
                {
                    // Any exception counts as a failed attempt and is retried like one.
                    ISBNHULogger.GetLogger().Log(ISBNHULogLevel.Verbose,
                        "TestAdminPasswordProc", "Exception : {0}", exp.Message);
                    pwdTestSuc = false;
                }

                if (pwdTestSuc)
                {
                    Debug.WriteLine("password test ok");
                    done = true;
                    continue;
                }
                else if (++retry == 2)
                {
                    Debug.WriteLine("password test retried 2 times, quit");
                    done = true;
                    continue;
                }
                Debug.WriteLine("password test failed, retry later");
                Thread.Sleep(3000);
                done = false;
            }

            return pwdTestSuc;
        }

        /// <summary>
        /// Runs on the UI thread. It re-enables Next and Cancel, keeps Back disabled, and ends the
        /// test state.
        /// </summary>
        private void UpdateUI(ExistingAmtPasswords passwords)
        {
            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            this.progressBar1.Value = 0;
            this.progressBar1.Visibility = System.Windows.Visibility.Hidden;
            this.tbProvInfo.Visibility = System.Windows.Visibility.Hidden;
            Wizard.NextButton.IsEnabled = true;
            Wizard.BackButton.IsEnabled = false;
            Wizard.CancelButton.IsEnabled = true;
            Wizard.NextButton.Focus();
            m_bInTest = false;

            // Checks results in the order typed, 3PDS, then registry. A typed password clears both
            // blobs. A 3PDS success keeps ExistingITDBlob, so the general phase skips storing the
            // admin password. A registry success clears ExistingITDBlob, so that store task is
            // added.
            if (passwords.passwordInputValid)
            {
                amtWrapper.m_params.BakcupAdminPasswordBlob = null;
                amtWrapper.m_params.ExistingITDBlob = null;
                amtWrapper.m_params.AdminPassword = passwords.passwordInput;
                Wizard.MoveNextPage();
            }
            else if (passwords.passwordIn3PDSValid)
            {
                amtWrapper.m_params.BakcupAdminPasswordBlob = null;
                amtWrapper.m_params.AdminPassword = passwords.passwordIn3PDS;
                Wizard.MoveNextPage();
            }
            else if (passwords.passwordInRegistryValid)
            {
                amtWrapper.m_params.ExistingITDBlob = null;
                amtWrapper.m_params.AdminPassword = passwords.passwordInRegistry;
                Wizard.MoveNextPage();
            }
            else
            {
                string err = string.Empty;
                // A non-empty typed password means the typed password was wrong. Otherwise the
                // stored passwords were wrong.
                if (!string.IsNullOrEmpty(passwords.passwordInput))
                {
                    err = AMTProvisionTool.Properties.Resources.strExistingPasswordError;
                }
                else
                {
                    err = string.Format(AMTProvisionTool.Properties.Resources.strPasswordIn3PDSError,
                        CommonDef.IntelAmtName);
                }

                GenericMsgBox msg = new GenericMsgBox(AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                    err, GenericMsgBox.enumButtonStyle.Retry_Cancel);
                bool retry = msg.ShowDialog().Value;
                if (retry)
                {
                    // Retry clears both blobs so the next OnExecute takes the typed-password path.
                    // InitPages recomputes page visibility for the blob-less state, and
                    // ShowQuestions(false) shows the password box.
                    amtWrapper.m_params.ExistingITDBlob = null;
                    amtWrapper.m_params.BakcupAdminPasswordBlob = null;
                    amtWrapper.InitPages();
                    ShowQuestions(false);
                }
                else
                {
                    // Declining retry clears the registry and ends the wizard at the last page.
                    CommonRoutine.ClearRegistry();
                    Wizard.GotoLastPage();
                }
            }
        }

        /// <summary>
        /// Cancel is ignored while a test runs. Otherwise the user chooses between returning and
        /// quitting, and quitting clears the registry and jumps to the last page. Returns false in
        /// every case.
        /// </summary>
        public override bool OnFinishCancel()
        {
            if (m_bInTest)
            {
                return false;
            }

            AmtProvisionWrapper amtWrapper = AmtProvisionWrapper.GetWrapper();
            GenericMsgBox msg = new GenericMsgBox(AMTProvisionTool.Properties.Resources.strAmtProvisionProductName,
                amtWrapper.QuitInfo,
                GenericMsgBox.enumButtonStyle.Return_Quit);
            bool quit = msg.ShowDialog().Value;
            if (quit)
            {
                CommonRoutine.ClearRegistry();
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }
            return false;
        }

        /// <summary>
        /// Toggled by the wrapper's InitPages to include or skip this page.
        /// </summary>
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
                return "Page4";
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

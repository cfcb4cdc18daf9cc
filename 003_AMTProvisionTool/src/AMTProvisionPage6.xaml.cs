/*
 * Implements a wizard page that asks which case fits the current admin password, using three radio
 * buttons. On Next it sends that password and a newly generated random one to the shared
 * AmtProvisionWrapper, which then generates USB collateral. OnActive sets the wizard buttons on
 * every activation, but does the rest of its setup only on the first, guarded by m_bPageInited.
 * Next starts disabled, and the radio handlers enable it. Two choices fill the password with a
 * fixed value, and the third clears it and shows the entry panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;

using AMTProvisionTool;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage6.xaml
    /// </summary>
    public partial class AMTProvisionPage6 : BasePage
    {
        /// <summary>
        /// Set on first activation and never cleared, so returning to this page keeps the chosen
        /// radio button, panels and Next state.
        /// </summary>
        private bool m_bPageInited = false;

        public AMTProvisionPage6()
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
            Wizard.BackButton.IsEnabled = true;
            Wizard.BackButton.Content = Properties.Resources.strBack;

            Wizard.NextButton.Content = Properties.Resources.strNext;

            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;
            Wizard.CancelButton.Focus();

            //cross tit buddy pointers
            m_newPassword.Buddy = m_confirmPassword;
            // Each password box is pointed at the other on every activation, before the one-time
            // guard.
            m_confirmPassword.Buddy = m_newPassword;

            //One page initiate once in the wizard.
            if (m_bPageInited == true)
            {
                return true;
            }

            m_bPageInited = true;
            // Stays disabled until a radio button handler enables it.
            Wizard.NextButton.IsEnabled = false;

            string info = string.Empty;
            info += string.Format(Properties.Resources.strPage6TbInfoEx, CommonDef.IntelAmtName);
            tbInfo.Text = info;
            tbInfo.Visibility = Visibility.Visible;

            ParseContent( string.Format(Properties.Resources.strUnknowConfigInfo, Properties.Resources.strAmtProvisionProductName,
                        CommonDef.IntelAmtName), tbUnknowInfo);
            // All three password panels start collapsed. Only radioButton0_Checked shows one, the
            // existing-password panel.
            ExistingAmtAdminPwdPanel.Visibility = Visibility.Collapsed;
            NewAmtAdminPwdPanel.Visibility = Visibility.Collapsed;
            ConfirmAmtAdminPwdPanel.Visibility = Visibility.Collapsed;

            radioButton0.Visibility = Visibility.Visible;
            radioButton1.Visibility = Visibility.Visible;
            radioButton2.Visibility = Visibility.Visible;
            return true;
        }

        /// <summary>
        /// goto the next page
        /// </summary>
        /// <returns></returns>
        public override bool OnExecute()
        {
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();

            string strMsg = string.Empty;

            // Trim is used only for the emptiness test, so a whitespace-only entry such as "   "
            // is rejected. The untrimmed text is what gets stored.
            if (string.IsNullOrEmpty(m_curPassword.Password.Trim()))
            {
                strMsg = Properties.Resources.strCurrentAdminPasswordEmpty;
            }
            else
            {
                strMsg = string.Empty;
            }

            if (!string.IsNullOrEmpty(strMsg))
            {
                Wizard.ShowErrorMessageBox(strMsg);
                return false;
            }

            AmtMEBxPasswordPair PasswordPair = new AmtMEBxPasswordPair();
            PasswordPair.currentMePassword = m_curPassword.Password;
            // The new password is generated here rather than typed by the user.
            PasswordPair.newMePassowrd = CommonRoutine.GenerateRandomPassword();

            // The pair is placed on the shared wrapper before GenerateUsbCollateral runs. If that
            // call fails, its LastErrorMessage is shown and false keeps the wizard on this page.
            AmtWrapper.m_params.AmtMEBxPasswords = PasswordPair;
            if(!AmtWrapper.GenerateUsbCollateral())
            {
                Wizard.ShowErrorMessageBox(AmtWrapper.LastErrorMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Qeury user to quit app
        /// </summary>
        /// <returns></returns>
        public override bool OnFinishCancel()
        {
            GenericMsgBox m_msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                    AmtProvisionWrapper.GetWrapper().QuitInfo,
                    GenericMsgBox.enumButtonStyle.Return_Quit);

            // A true dialog result sends the wizard to its last page. Either way the method
            // returns false.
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
            get { return m_bHidden;}
            set { this.m_bHidden = value;}
        }

        /// <summary>
        /// name page
        /// </summary>
        public override string Name
        {
            get { return "Page6";}
        }

        /// <summary>
        /// acive page
        /// </summary>
        private bool m_bActive;
        public override bool Active
        {
            get{return m_bActive;}
            set{m_bActive = value;}
        }

        /// <summary>
        /// Left empty. The work for this option is done in radioButton0_Checked.
        /// </summary>
        private void radioButton0_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radioButton1_Click(object sender, RoutedEventArgs e)
        {
            if (radioButton1.IsChecked.Value)
            {
                // A fixed password is filled in so that OnExecute's emptiness check passes without
                // the panel being shown.
                m_curPassword.Password = "admin";

                tbUnknowInfo.Visibility = Visibility.Hidden;
                ExistingAmtAdminPwdPanel.Visibility = Visibility.Collapsed;
                Wizard.NextButton.IsEnabled = true;
                Wizard.NextButton.Focus();
            }
        }

        private void radioButton2_Click(object sender, RoutedEventArgs e)
        {
            if (radioButton2.IsChecked.Value)
            {
                m_curPassword.Password = "admin";

                // Differs from radioButton1 only in showing tbUnknowInfo instead of hiding it.
                tbUnknowInfo.Visibility = Visibility.Visible;
                ExistingAmtAdminPwdPanel.Visibility = Visibility.Collapsed;
                Wizard.NextButton.IsEnabled = true;
                Wizard.NextButton.Focus();
            }
        }

        private void radioButton0_Checked(object sender, RoutedEventArgs e)
        {
            // Next is enabled while the password is cleared. OnExecute then rejects an empty or
            // whitespace entry.
            Wizard.NextButton.IsEnabled = true;  //special
            tbUnknowInfo.Visibility = Visibility.Hidden;
            ExistingAmtAdminPwdPanel.Visibility = Visibility.Visible;
            m_curPassword.Password = string.Empty;
            m_curPassword.password.Focus();
        }
    }
}

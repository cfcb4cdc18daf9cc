using System.Windows;
using System.Windows.Controls;

using AMTProvisionTool;

namespace AMTProvisionTool
{
    /// <summary>
    /// Capture AMTAdmin && MEBx password use answers to 3pds questions
    /// </summary>
    public partial class AMTProvisionPage8 : BasePage
    {
        private bool m_bPageInited = false;

        public AMTProvisionPage8()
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

            Wizard.NextButton.IsEnabled = true;
            Wizard.NextButton.Content = Properties.Resources.strNext;

            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;
            Wizard.NextButton.Focus();

            //One page initiate once in the wizard.
            if (m_bPageInited == true)
            {
                return true;
            }
            m_bPageInited = true;

            tbInfo.Text = Properties.Resources.strQuestionListInfo;


            SecurityQuestionGrid.Visibility = Visibility.Visible;
            SecurityQuestionGrid.SetFocus();
            return true;
        }


        /// <summary>
        /// goto the next page
        /// </summary>
        /// <returns></returns>
        public override bool OnExecute()
        {
            AmtProvisionWrapper AmtWrapper = AmtProvisionWrapper.GetWrapper();
            // Skipped questions leave the hidden grid unchecked and unused.
            if (m_chkSkipQuestions.IsChecked == true)
            {
                return true;
            }
            // A non-empty message means the grid's input is invalid, and the page stays here.
            string strMsgBox = SecurityQuestionGrid.CheckInputInvalid();
            if(!string.IsNullOrEmpty(strMsgBox))
            {
                Wizard.ShowErrorMessageBox(strMsgBox);
                return false;
            }

            string Q1 = string.Empty, Q2 = string.Empty, Q3 = string.Empty;

            SecurityQuestionGrid.GetSecurityQuestionAnswers(ref Q1, ref Q2, ref Q3);

            // Built by the same routine as Page7's recovery, so the answers set here are the ones
            // that must be entered there.
            AmtWrapper.m_params.Amt3PDSPassword = CommonRoutine.Generate3PDSPassword(Q1, Q2, Q3);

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
            get { return "Page8"; }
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

        /// <summary>
        /// Checking this box hides the grid; OnExecute then neither validates it nor uses its
        /// answers.
        /// </summary>
        private void m_chkSkipQuestions_Checked(object sender, RoutedEventArgs e)
        {
            SecurityQuestionGrid.Visibility = Visibility.Hidden;
        }

        private void m_chkSkipQuestions_Unchecked(object sender, RoutedEventArgs e)
        {
            SecurityQuestionGrid.Visibility = Visibility.Visible;
        }
    }
}

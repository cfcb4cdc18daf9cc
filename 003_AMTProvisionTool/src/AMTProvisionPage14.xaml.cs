/*
 * Fills the welcome and setup texts on the first activation, and shows them with Back disabled and
 * Next focused on every visit. Next changes no state and always lets the wizard continue. Cancel
 * asks to confirm quitting; if confirmed, it clears the registry and jumps to the last page.
 */
using System.Windows;
using System.Windows.Controls;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage14.xaml
    /// </summary>
    public partial class AMTProvisionPage14 : BasePage 
    {
        #region member variable
        private bool m_bPageInited = false;
        private bool m_bActive = false;
        private bool m_bHidden = true;
       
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
                return "Page14";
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
        public AMTProvisionPage14()
        {
          InitializeComponent();
        }

        /// <summary>
        /// Button states are reset on every visit, but the text blocks are filled only once because
        /// of m_bPageInited.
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

            if (m_bPageInited)
            {
                return true;
            }
            m_bPageInited = true;

            string strInfo = string.Format(Properties.Resources.strWelcom3rd, Properties.Resources.strAmtProvisionProductName);
            // A newline is added after the welcome text, followed by the AMT name formatted into
            // the setup text.
            tbWelcomeInfo.Text = strInfo + "\n";
            tbSetupInfo.Text = string.Format(Properties.Resources.strSetupInfo, CommonDef.IntelAmtName);
            return true;
        }

        /// <summary>
        /// Always returns true, so Next simply advances.
        /// </summary>
        public override bool OnExecute()
        {
            return true;
        }

        /// <summary>
        /// Registry state is cleared only after the user confirms quitting, and returning false
        /// stops the wizard's own cancel handling.
        /// </summary>
        public override bool OnFinishCancel()
        {
            GenericMsgBox msgBox = new GenericMsgBox(Properties.Resources.strAmtProvisionProductName,
                AmtProvisionWrapper.GetWrapper().QuitInfo,
                GenericMsgBox.enumButtonStyle.Return_Quit);

            bool? ret = msgBox.ShowDialog();
            if (ret.Value)
            {
                CommonRoutine.ClearRegistry();
                AMTProvisionWizard.GetMainWindow().GotoLastPage();
            }
            return false;
        }
      
        #endregion BasePage methods override
    }
}

/*
 * Shows a warning that contains a hyperlink built from the strRPATUrl resource; the text is built
 * only on the first activation. This is the only one of these pages that enables Back. Next
 * changes no state. A confirmed Cancel clears the registry before jumping to the last page.
 */
using System.Windows;
using System.Windows.Controls;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage13.xaml
    /// </summary>
    public partial class AMTProvisionPage13 : BasePage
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
                return "Page13";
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
        public AMTProvisionPage13()
        {
            InitializeComponent();
        }

        public override bool OnActive()
        {
            // Back is enabled here, while the other pages in this group disable it.
            Wizard.BackButton.IsEnabled = true;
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

            // The same URL resource serves as both the link target and the shown text, with null
            // as the third argument.
            string strLink = CommonRoutine.GenerateHyperlinkString(Properties.Resources.strRPATUrl, Properties.Resources.strRPATUrl, null);
            // The link is placed into the warning along with the strRPAT name, the AMT name and
            // the product name, then passed to ParseContent to fill RPATWarningInfo.
            string strInfo = string.Format(Properties.Resources.strRPATWarningInfo, Properties.Resources.strRPAT, CommonDef.IntelAmtName, Properties.Resources.strAmtProvisionProductName, strLink);
            ParseContent(strInfo, RPATWarningInfo);
            return true;
        }

        /// <summary>
        /// Always returns true, so Next advances with no state change.
        /// </summary>
        public override bool OnExecute()
        {
            return true;
        }

        /// <summary>
        /// Registry state is cleared only when quitting is confirmed, and only then does the wizard
        /// go to the last page; false is returned either way.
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

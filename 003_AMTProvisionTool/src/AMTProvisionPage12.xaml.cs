/*
 * Shows a wireless security notice and, on Next, sets IsWirelessSecure on the shared
 * AmtProvisionWrapper parameters before the wizard continues. The notice text is filled only on
 * the first activation, while the button states are reset on every visit with Back disabled.
 * Cancel asks to confirm quitting and, if confirmed, jumps to the last page without clearing the
 * registry.
 */
using System.Windows;
using System.Windows.Controls;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for AMTProvisionPage12.xaml
    /// </summary>
    public partial class AMTProvisionPage12 : BasePage
    {
        #region member variable
        /// <summary>
        /// Keeps the notice text from being rebuilt on later visits.
        /// </summary>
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
                return "Page12";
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
        public AMTProvisionPage12()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the neighbouring pages, this one does not give Next the focus.
        /// </summary>
        public override bool OnActive()
        {
            Wizard.BackButton.IsEnabled = false;
            Wizard.BackButton.Content = Properties.Resources.strBack;

            Wizard.NextButton.IsEnabled = true;
            Wizard.NextButton.Content = Properties.Resources.strNext;

            Wizard.CancelButton.IsEnabled = true;
            Wizard.CancelButton.Content = Properties.Resources.strCancel;

            if (m_bPageInited)
            {
                return true;
            }
            m_bPageInited = true;

            // Formats the notice with the product name only once, on the first visit.
            wirelessSecInfo.Text = string.Format(Properties.Resources.strWirelessSecInfo, Properties.Resources.strAmtProvisionProductName);
            return true;
        }

        /// <summary>
        /// Sets the flag to true on every Next press; nothing on this page sets it false. Returning
        /// true lets the wizard advance.
        /// </summary>
        public override bool OnExecute()
        {
            AmtProvisionWrapper w = AmtProvisionWrapper.GetWrapper();
            w.m_params.IsWirelessSecure = true;
            return true;
        }

        /// <summary>
        /// Confirming quit jumps to the last page. Returning false stops the wizard's own cancel
        /// handling.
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

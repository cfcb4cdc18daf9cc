using System;
using System.Windows;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Base of the modal wizards (export and import of settings): owned by the main window,
    /// shown modally by DoIt, which returns whether the wizard finished with OK.
    /// </summary>
    public class ModelDialogBase : Window
    {
        protected bool m_bOKButtonClicked;

        public ModelDialogBase(WindowMain owner)
        {
            Owner = owner;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public virtual bool DoIt()
        {
            m_bOKButtonClicked = false;
            ShowDialog();
            return m_bOKButtonClicked;
        }
    }
}

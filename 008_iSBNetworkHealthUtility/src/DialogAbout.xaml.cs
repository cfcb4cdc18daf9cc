/*
 * Shows the about box. The version line is built from two resource strings plus the file version
 * of the running assembly, and the title comes from the product name. The OK button takes focus
 * once the window loads. Both the OK and close buttons set DialogResult true, so a caller of
 * ShowDialog sees the same result either way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Reflection;

namespace iSBNetworkHealthUtility
{
    public partial class DialogAbout : Window
    {
       
        public DialogAbout()
        {
            InitializeComponent();
            textBlockVersionInfo.Text = iSBNetworkHealthUtility.Properties.Resources.String_ProductName + iSBNetworkHealthUtility.Properties.Resources.String_AboutVersion;
            // Reads FileVersion from the executable's version resource, which is a separate value
            // from the assembly version.
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            textBlockVersionInfo.Text += fileVersionInfo.FileVersion;
            Title = iSBNetworkHealthUtility.Properties.Resources.String_ProductName;

            Loaded += new RoutedEventHandler(DialogAbout_Loaded);
        }

        private void DialogAbout_Loaded(object sender, RoutedEventArgs e)
        {
            OKButton.Focus();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        // When press the close button -> Same as OK.
        void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
            return;
        }

        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

    }
}

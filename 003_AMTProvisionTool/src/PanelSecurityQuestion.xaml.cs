/*
 * A grid panel that shows three security questions, taken from resources when it loads, with an
 * answer box for each. A caller can call SetFocus to start at the first answer. It calls
 * CheckInputInvalid, and only if that returns an empty string does it read the answers with
 * GetSecurityQuestionAnswers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AMTProvisionTool
{
    /// <summary>
    /// Interaction logic for PanelSecurityQuestion.xaml
    /// </summary>
    public partial class PanelSecurityQuestion : Grid
    {
        public PanelSecurityQuestion()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PanelSecurityQuestion_Loaded);
        }

        /// <summary>
        /// The question text is set at Loaded, not in the constructor.
        /// </summary>
        void PanelSecurityQuestion_Loaded(object sender, RoutedEventArgs e)
        {
            Question1.Text = AMTProvisionTool.Properties.Resources.strQuestion1;
            Question2.Text = AMTProvisionTool.Properties.Resources.strQuestion2;
            Question3.Text = AMTProvisionTool.Properties.Resources.strQuestion3;
        }

        public void OnExit()
        {
        }
        public void SetFocus()
        {
            AnswerTextBox1.Focus();
        }

        /// <summary>
        /// check for empty answer
        /// </summary>
        /// <returns></returns>
        public String CheckInputInvalid()
        { string strMsg = String.Empty;

            // Checks run in order and the first failure wins. A whitespace-only answer counts as
            // empty, and the message is filled with that answer's number, 1 to 3. An empty return
            // means every check passed.
            if (String.IsNullOrEmpty(AnswerTextBox1.Text.Trim()))
            {
                strMsg = String.Format(AMTProvisionTool.Properties.Resources.strAnswersEmpty, 1);
            }
            else if (String.IsNullOrEmpty(AnswerTextBox2.Text.Trim()))
            {
                strMsg = String.Format(AMTProvisionTool.Properties.Resources.strAnswersEmpty, 2);
            }
            else if (String.IsNullOrEmpty(AnswerTextBox3.Text.Trim()))
            {
                strMsg = String.Format(AMTProvisionTool.Properties.Resources.strAnswersEmpty, 3);
            }
            else if( !this.isValidYear(AnswerTextBox3.Text.Trim()) )
            {
                // The third answer must also be a year. This is the only failure that moves focus,
                // to the third box.
                strMsg = AMTProvisionTool.Properties.Resources.strQuestion3FormatErr;
                AnswerTextBox3.Focus();
            }
            else
            {
                strMsg = string.Empty;
            }
            return strMsg;
        }
        /// <summary>
        /// int.Parse failures return false, and the value must lie in 1000 to 9999. "1985" passes;
        /// "985" and "abc" fail.
        /// </summary>
        private bool isValidYear( String year )
        {
            int x = 0;
            try
            {
                x = int.Parse(year);
            }
            catch (Exception)
            {
                return false;
            }
            return (x > 999) && (x < 10000);
        }

        /// <summary>
        /// Returns the raw text, untrimmed, even though validation trimmed it.
        /// </summary>
        public void GetSecurityQuestionAnswers(ref string rStrAnswer1, ref string rStrAnswer2, ref string rStrAnswer3)
        {
            rStrAnswer1 = AnswerTextBox1.Text;
            rStrAnswer2 = AnswerTextBox2.Text;
            rStrAnswer3 = AnswerTextBox3.Text;
        }
    }
}

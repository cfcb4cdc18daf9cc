using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace iSBNetworkHealthUtility
{
    /// <summary>
    /// Interaction logic for PanelSecurityQuestion.xaml
    /// </summary>
    public partial class PanelSecurityQuestion : Grid
    {
        public delegate void InputValidChanged(bool bAllInputsValid);
        public delegate void EnterButtonPressed();

        public event InputValidChanged m_InputValidChangedEvent;
        public event EnterButtonPressed m_EnterButtonPressedEvent;

        public PanelSecurityQuestion()
        {
            InitializeComponent();
            ThirdQestion.Text = iSBNetworkHealthUtility.Properties.Resources.String_RPP_3rdQestion; //set message once localized strings work in Initialize()
            this.Loaded += new RoutedEventHandler(PanelSecurityQuestion_Loaded);
        }

        void PanelSecurityQuestion_Loaded(object sender, RoutedEventArgs e)
        {
            //Register for these events only after the panel finishes loading. We don't care about the events before the panel shows up onscreen.
            //Register for events
            AnswerTextBox1.TextChanged += new TextChangedEventHandler(AnswerTextBox_TextChanged);
            AnswerTextBox2.TextChanged += new TextChangedEventHandler(AnswerTextBox_TextChanged);
            AnswerTextBox3.TextChanged += new TextChangedEventHandler(AnswerTextBox_TextChanged);
            AnswerTextBox1.KeyDown += new KeyEventHandler(AnswerTextBox_KeyDown);
            AnswerTextBox2.KeyDown += new KeyEventHandler(AnswerTextBox_KeyDown);
            AnswerTextBox3.KeyDown += new KeyEventHandler(AnswerTextBox_KeyDown);

            // Putting focus in the first box lets the user start typing as soon as the panel
            // shows.
            AnswerTextBox1.Focus();
        }

        void AnswerTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter raises the event whether or not all answers are filled, so the parent has to
            // check IsAllInputValid itself before moving on.
            if (e.Key == Key.Return)
            {
                //user presses enter to go to next panel

                if (this.m_EnterButtonPressedEvent != null)
                {
                    //Tell parent they can go to next panel
                    this.m_EnterButtonPressedEvent();
                }
            }
        }

        void AnswerTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {            
            UpdateInputValid();
        }

        public void OnExit()
        {
        }

        private void UpdateInputValid()
        {
            if (this.m_InputValidChangedEvent != null)
            {
                // This fires on every keystroke, not only when validity flips, so the parent may
                // get the same value many times in a row.
                this.m_InputValidChangedEvent(this.IsAllInputValid());
            }
        }

        public bool IsAllInputValid()
        {
            // A box holding only spaces counts as filled, because only Length is checked; an
            // answer of "  " makes this return true.
            return  !(AnswerTextBox1.Text.Length == 0 || AnswerTextBox2.Text.Length == 0 || AnswerTextBox3.Text.Length == 0);
        }

        /// <summary>
        /// The answers are handed back exactly as typed, without trimming, and any earlier values
        /// in the ref arguments are overwritten.
        /// </summary>
        public void GetSecurityQuestionAnswers(ref string rStrAnswer1, ref string rStrAnswer2, ref string rStrAnswer3)
        {
            rStrAnswer1 = AnswerTextBox1.Text;
            rStrAnswer2 = AnswerTextBox2.Text;
            rStrAnswer3 = AnswerTextBox3.Text;
        }
    }
}

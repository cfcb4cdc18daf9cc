/*
 * Implements a password entry control with a strength or match indicator and short-lived tooltips.
 * The type decides the behaviour. A newPassword control rates each change through
 * CommonRoutine.CheckPasswordComplexity and pushes its text to its buddy. A confirmPassword
 * control compares its own text with the buddy's, so a new and confirm pair point at each other.
 * The Caps Lock and maximum-length tooltips are built in code on Loaded and share one
 * DispatcherTimer ticking each second. Both close after three ticks, and opening either tooltip
 * closes the other. Title and Type are read when Loaded fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace AMTProvisionTool
{
    /// <summary>
    /// Selects the control's reaction to input; defaultPassword shows neither state text nor state
    /// tooltip.
    /// </summary>
    public enum AmtPasswordCtrlType
    {
        defaultPassword = 0,
        newPassword,
        confirmPassword       
    }


/// <summary>
/// Interaction logic for AmtPasswordCtrl.xaml
/// </summary>
public partial class AmtPasswordCtrl : UserControl
{
    /// <summary>
    /// Write-only. It is copied to the title text only on Loaded and only when non-empty.
    /// </summary>
    public string Title
        {
            set
            {
                m_title = value;
            }
        }

        /// <summary>
        /// Partner control: a newPassword control calls its UpdateFromBuddy on every change, and a
        /// confirmPassword control reads its Password for comparison. When null, neither happens.
        /// </summary>
        public AmtPasswordCtrl Buddy
        {
            set
            {
                m_buddy = value;
            }
        }

        public AmtPasswordCtrlType Type
        {
            set
            {
                m_type = value;
            }
        }

        /// <summary>
        /// Reads and writes the inner PasswordBox; assigning it raises PasswordChanged, so the
        /// indicator and buddy update as they would for typing.
        /// </summary>
        public string Password
        {
            get
            {
                return password.Password;
            }
            set
            {
                password.Password = value;
            }
        }


        private string m_title = string.Empty;
        private string m_state = string.Empty;
        private string m_password = string.Empty;

        AmtPasswordCtrlType m_type = AmtPasswordCtrlType.defaultPassword;

        /// <summary>
        /// Both tooltips stay null until Loaded builds them.
        /// </summary>
        ToolTip m_ttCapsOn = null;
        /// <summary>
        /// Last seen Caps Lock toggle state and whether the latest key press changed it; KeyDown
        /// compares Console.CapsLock with m_capsLockOn to detect a toggle.
        /// </summary>
        bool m_capsLockChanged = false;
        bool m_capsLockOn = false;
        ToolTip m_ttMaxLength = null;

        AmtPasswordCtrl m_buddy = null;

        /// <summary>
        /// Created on Loaded; one tick per second.
        /// </summary>
        DispatcherTimer m_timer = null;
        /// <summary>
        /// Ticks since a tooltip was shown; both tooltips close when it reaches m_tooltipDuration,
        /// so each stays open about 3 seconds.
        /// </summary>
        int m_tooltipCount = 0;
        int m_tooltipDuration = 3;

        public AmtPasswordCtrl()
        {
            InitializeComponent();

            this.Focusable = true;
            this.Loaded += new RoutedEventHandler(AmtPasswordCtrl_Loaded);
        }

        /// <summary>
        /// The count must equal 3 exactly; StartTooltipTimer(false) then stops the timer and resets
        /// the count to 0.
        /// </summary>
        private void m_timer_Tick(object sender, EventArgs e)
        {
            m_tooltipCount++;
            if (m_tooltipCount == m_tooltipDuration)
            {
                m_ttCapsOn.IsOpen = false;
                m_ttMaxLength.IsOpen = false;
                StartTooltipTimer(false);
            }
        }

        /// <summary>
        /// With type all, open false closes both tooltips and stops the timer, and open true does
        /// nothing. For a single tooltip, IsOpen is set and the shared timer is started or stopped
        /// to match.
        /// </summary>
        private void ShowToolTip(AmtPasswordCtrlToolTipType type, bool open)
        {
            if(type == AmtPasswordCtrlToolTipType.all)
            {
                if(!open)
                {
                    m_ttCapsOn.IsOpen = false;
                    m_ttMaxLength.IsOpen = false;
                    StartTooltipTimer(false);
                }
                return;
            }

            if(type == AmtPasswordCtrlToolTipType.capsOn)
            {
                m_ttCapsOn.IsOpen = open;
            }
            else if(type == AmtPasswordCtrlToolTipType.maxLength)
            {
                m_ttMaxLength.IsOpen = open;
            }

            StartTooltipTimer(open);
        }

        /// <summary>
        /// Does nothing before Loaded creates the timer. Every call resets the tick count, so
        /// reopening a tooltip gives it a full three seconds again.
        /// </summary>
        private void StartTooltipTimer(bool start)
        {
            if(m_timer == null) return;

            m_tooltipCount = 0;
            m_timer.IsEnabled = start;
            if(start)
            {
                m_timer.Start();
            }
            else
            {
                m_timer.Stop();
            }
        }

        /// <summary>
        /// Timer and tooltips are built here rather than in the constructor, after Title and Type
        /// have been assigned; the two tooltip builders return early if already built.
        /// </summary>
        void AmtPasswordCtrl_Loaded(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrEmpty(m_title))
            {
                title.Text = m_title;
            }           
            title.Visibility = Visibility.Visible;

            InitTooltipTimer();

            InitCapsOnTooltip();
            InitStateTooltip();
            InitMaxLengthTooltip();
        }

        /// <summary>
        /// Passes focus from the focusable outer control to the inner PasswordBox.
        /// </summary>
        void AmtPasswordCtrl_GotFocus(object sender, RoutedEventArgs e)
        {
            password.Focus();
        }

        private void InitTooltipTimer()
        {
            m_timer = new DispatcherTimer();
            m_timer.Interval = new TimeSpan(0, 0, 1);
            m_timer.Tick += new EventHandler(m_timer_Tick);
        }

        /// <summary>
        /// The newPassword type gets the password policy tooltip and confirmPassword gets the match
        /// tooltip.
        /// </summary>
        private void InitStateTooltip()
        {
            if(m_type == AmtPasswordCtrlType.defaultPassword)
                return;

            if(m_type == AmtPasswordCtrlType.newPassword)
            {
                ttState.Content = Properties.Resources.strAmtPasswordPolicy;
            }
            else
            {
                ttState.Content = Properties.Resources.strPasswordMatchTooltip;
            }
            ttState.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds a text tooltip with a 25-pixel bullet image, placed relative to the PasswordBox.
        /// If the image fails to load, the exception is swallowed and the tooltip shows text
        /// without a bullet.
        /// </summary>
        private void InitMaxLengthTooltip()
        {
            if (m_ttMaxLength != null) return;

            BulletDecorator decorator = new BulletDecorator();
            decorator.Height = 25;

            TextBlock text = new TextBlock();
            text.Text = Properties.Resources.strMaxPasswordLengthTooltip;
            text.VerticalAlignment = VerticalAlignment.Center;
            decorator.Child = text;

            Image image = new Image();
            image.Height = 25;
            image.Width = 25;

            BitmapImage bmpImage = new BitmapImage();
            try
            {
                bmpImage.BeginInit();
                bmpImage.UriSource = new Uri("images/yellow.png", UriKind.Relative);
                bmpImage.EndInit();
            }
            catch (Exception)
            {
                bmpImage = null;
            }


            if (bmpImage != null)
            {
                image.Stretch = Stretch.Uniform;
                image.Source = bmpImage;
                decorator.Bullet = image;
            }

            m_ttMaxLength = new ToolTip();
            m_ttMaxLength.Placement = PlacementMode.Top;
            m_ttMaxLength.VerticalOffset = 60;
            m_ttMaxLength.HorizontalOffset = 20;

            m_ttMaxLength.PlacementTarget = password;
            m_ttMaxLength.Content = decorator;
            // Opening it closes the Caps Lock tooltip and restarts the timer.
            m_ttMaxLength.Opened += new RoutedEventHandler(m_ttMaxLength_Opened);
        }

        void m_ttMaxLength_Opened(object sender, RoutedEventArgs e)
        {
            m_ttCapsOn.IsOpen = false;
            StartTooltipTimer(true);
        }

        /// <summary>
        /// Same layout as the maximum-length tooltip with different text; its Opened handler closes
        /// the other tooltip.
        /// </summary>
        private void InitCapsOnTooltip()
        {
            if (m_ttCapsOn != null) return;

            BulletDecorator decorator = new BulletDecorator();
            decorator.Height = 25;

            TextBlock text = new TextBlock();
            text.Text = Properties.Resources.strCapslockOnTooltip;
            text.VerticalAlignment = VerticalAlignment.Center;
            decorator.Child = text;

            Image image = new Image();
            image.Height = 25;
            image.Width = 25;

            BitmapImage bmpImage = new BitmapImage();
            try
            {
                bmpImage.BeginInit();
                bmpImage.UriSource = new Uri("images/yellow.png", UriKind.Relative);
                bmpImage.EndInit();
            }
            catch (Exception)
            {
                bmpImage = null;
            }


            if (bmpImage != null)
            {
                image.Stretch = Stretch.Uniform;
                image.Source = bmpImage;
                decorator.Bullet = image;
            }

            m_ttCapsOn = new ToolTip();
            m_ttCapsOn.Placement = PlacementMode.Top;
            m_ttCapsOn.VerticalOffset = 60;
            m_ttCapsOn.HorizontalOffset = 20;

            m_ttCapsOn.PlacementTarget = password;
            m_ttCapsOn.Content = decorator;
            m_ttCapsOn.Opened += new RoutedEventHandler(m_ttCapsOn_Opened);
        }

        void m_ttCapsOn_Opened(object sender, RoutedEventArgs e)
        {
            m_ttMaxLength.IsOpen = false;
            StartTooltipTimer(true);
        }

        /// <summary>
        /// Shows the tooltip if Caps Lock is already on at focus time, then stores the current
        /// state so KeyDown reacts only to later toggles.
        /// </summary>
        private void password_GotFocus(object sender, RoutedEventArgs e)
        {
            if(Console.CapsLock)
            {
                ShowToolTip(AmtPasswordCtrlToolTipType.capsOn, true);
            }
            m_capsLockOn = Console.CapsLock;
            m_capsLockChanged = false;
        }

        /// <summary>
        /// Leaving the box closes both tooltips and resynchronises the stored Caps Lock state.
        /// </summary>
        private void password_LostFocus(object sender, RoutedEventArgs e)
        {
            m_capsLockOn = Console.CapsLock;
            m_capsLockChanged = false;
            ShowToolTip(AmtPasswordCtrlToolTipType.all, false);
        }

        /// <summary>
        /// Runs for every key. If m_capsLockOn was false and Console.CapsLock now reads true, the
        /// Caps Lock tooltip opens; a toggle to off closes it. A key press with no toggle closes
        /// both tooltips, including the length tooltip.
        /// </summary>
        private void password_KeyDown(object sender, KeyEventArgs e)
        {
            if (Console.CapsLock != m_capsLockOn)
            {
                m_capsLockChanged = true;
                m_capsLockOn = Console.CapsLock;
            }
            else
            {
                m_capsLockChanged = false;
            }

            if(m_capsLockChanged)
            {
                ShowToolTip(AmtPasswordCtrlToolTipType.capsOn, m_capsLockOn);
            }
            else
            {
                ShowToolTip(AmtPasswordCtrlToolTipType.all, false);
            }
        }

        /// <summary>
        /// At 16 characters or more the length tooltip opens on each change, and below 16 an open
        /// one closes. Typing the sixteenth character shows it and deleting back to 15 hides it.
        /// This code itself does not cap the length.
        /// </summary>
        private void password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (m_ttMaxLength != null && password.Password.Length >= 16)
            {
                ShowToolTip(AmtPasswordCtrlToolTipType.maxLength, true);
            }
            else if(m_ttMaxLength != null && m_ttMaxLength.IsOpen )
            {
                ShowToolTip(AmtPasswordCtrlToolTipType.maxLength, false);
            }

            if (m_type == AmtPasswordCtrlType.defaultPassword)
                return;
           
            if (m_type == AmtPasswordCtrlType.newPassword)
            {
                state.Visibility = Visibility.Visible;

                // The newPassword indicator stays visible even when the box is empty, coloured by
                // this check's result.
                bool bCompliance = CommonRoutine.CheckPasswordComplexity(password.Password);
                if (bCompliance)
                {
                    state.Text = Properties.Resources.strStrong;
                    state.Foreground = Brushes.Green;
                }
                else
                {
                    state.Text = Properties.Resources.strWeak;                    
                    state.Foreground = Brushes.Red;
                }
                                
                if(m_buddy != null)
                {
                    // Keeps the confirm control's Matched or Unmatched state current when the
                    // first password changes, not only when the confirm box is edited.
                    m_buddy.UpdateFromBuddy(password.Password);
                }
            }
            else if(m_type== AmtPasswordCtrlType.confirmPassword)
            {
                // Without a buddy the confirm control shows no state. An empty confirm box hides
                // the state instead of showing Unmatched.
                if(m_buddy != null)
                {
                    if (password.Password.Length == 0)
                    {
                        state.Visibility = Visibility.Hidden;           
                        return;
                    }
                    else
                    {
                        state.Visibility = Visibility.Visible;
                    }

                    if (password.Password.Equals(m_buddy.Password))
                    {
                        state.Text = Properties.Resources.strMatched;
                        state.Foreground = Brushes.Green;
                    }
                    else
                    {
                        state.Text = Properties.Resources.strUnmatched;
                        state.Foreground = Brushes.Red;
                    }
                }
            }

        }

        /// <summary>
        /// Called by the paired newPassword control, and only a confirmPassword control reacts. The
        /// parameter hides the PasswordBox field, so the box is reached as this.password. Equals is
        /// ordinal and case-sensitive, so "Abc" against "abc" shows Unmatched.
        /// </summary>
        public void UpdateFromBuddy(string password)
        {
            if (m_type != AmtPasswordCtrlType.confirmPassword)
                return;

            if (this.password.Password.Length == 0)
            {
                state.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                state.Visibility = Visibility.Visible;
            }

            if (this.password.Password.Equals(password))
            {
                state.Text = Properties.Resources.strMatched;
                state.Foreground = Brushes.Green;
            }
            else
            {
                state.Text = Properties.Resources.strUnmatched;
                state.Foreground = Brushes.Red;
            }
        }

        /// <summary>
        /// Opening the state tooltip closes both transient tooltips and stops their timer.
        /// </summary>
        private void ttState_Opened(object sender, RoutedEventArgs e)
        {
            ShowToolTip(AmtPasswordCtrlToolTipType.all, false);
        }

    }
}

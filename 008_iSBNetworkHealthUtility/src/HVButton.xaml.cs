/*
 * Extends Button with two bool dependency properties, IsAvailable defaulting to true and IsChecked
 * defaulting to false, so markup, styles and bindings can set them.
 */
using System.Windows;
using System.Windows.Controls;

namespace iSBNetworkHealthUtility
{
     public partial class HVButton : Button
    {
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool),typeof(HVButton), new PropertyMetadata(true));

        

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(HVButton), new PropertyMetadata(false));

        public HVButton()
		{
		    InitializeComponent();
		}


        /// <summary>
        /// The wrappers only forward to GetValue and SetValue. WPF bindings and styles reach the
        /// dependency property directly, so any logic added here would be skipped for them.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (bool)GetValue(IsAvailableProperty);
            }
            set
            {
                SetValue(IsAvailableProperty, value);
            }
        }

        public bool IsChecked
        {
            get
            {
                return (bool)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }
	}
}

/*
 * A XAML behavior that turns a ComboBox's DropDownClosed event into a bindable flag. On attach it
 * subscribes to the ComboBox held in its ComboBox property, and each close sets
 * IsDropDownClosedChanged to true so a binding can pass the event on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace AICameraClient.Behaviors
{
    public class DropDownClosedBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty ComboBoxProperty =
            DependencyProperty.Register("ComboBox", typeof(ComboBox), typeof(DropDownClosedBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDropDownClosedChangedProperty = DependencyProperty.Register("IsDropDownClosedChanged", typeof(bool), typeof(DropDownClosedBehavior), new PropertyMetadata(false));

        public ComboBox ComboBox
        {
            get { return (ComboBox)GetValue(ComboBoxProperty); }
            set { SetValue(ComboBoxProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsDropDownClosedChanged
        {
            get { return (bool)GetValue(IsDropDownClosedChangedProperty); }
            set { SetValue(IsDropDownClosedChangedProperty, value); }
        }

        /// <summary>
        /// ComboBox is read only here, so it must already be set when the behavior attaches; if it
        /// is null at that moment, no handler is ever hooked.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (ComboBox != null)
            {
                ComboBox.DropDownClosed += ComboBox_DropDownClosed;
            }
        }

        /// <summary>
        /// Only ever writes true and nothing in this class resets it, so a repeated close changes
        /// nothing unless the flag was set back to false elsewhere.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            IsDropDownClosedChanged = true;
        }
    }
}

/*
 * A XAML behavior that turns a TextBox's TextChanged event into a bindable flag. On attach it
 * subscribes to the TextBox held in its TextBox property, and every edit sets IsTextBoxChanged to
 * true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace AICameraClient.Behaviors
{

    public class TextChangedBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty TextBoxProperty =
            DependencyProperty.Register("TextBox", typeof(TextBox), typeof(TextChangedBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty IsTextBoxChangedProperty = DependencyProperty.Register("IsTextBoxChanged", typeof(bool), typeof(TextChangedBehavior), new PropertyMetadata(false));

        public TextBox TextBox
        {
            get { return (TextBox)GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        [System.ComponentModel.Bindable(true)]
        public bool IsTextBoxChanged
        {
            get { return (bool)GetValue(IsTextBoxChangedProperty); }
            set { SetValue(IsTextBoxChangedProperty, value); }
        }

        /// <summary>
        /// TextBox is read only at attach time, so it must be assigned before the behavior
        /// attaches; a null TextBox at that point means no subscription.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (TextBox != null)
            {
                TextBox.TextChanged += TextChanged;

            }
        }

        /// <summary>
        /// Sets the flag to true on every change; this class never sets it back to false.
        /// </summary>
        public void TextChanged(object sender, TextChangedEventArgs e)
        {
            IsTextBoxChanged = true;
        }
    }
}

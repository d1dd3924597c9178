/*
 * WPF value converter that maps a bool to one of two configurable Visibility values, Visible for
 * true and Collapsed for false unless changed, and maps those values back to bool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace AICameraClient.Controls
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityPropConverter : IValueConverter
    {
        public BoolToVisibilityPropConverter()
        {
            // set up the default values
            this.TrueValue = Visibility.Visible;
            this.FalseValue = Visibility.Collapsed;
        }

        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        #region IValueConverter Members

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "Method defined by framework")]
        public object Convert(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any input that is not a bool, null included, converts to null.
            if ((value is bool) == false)
                return null;

            return ((bool)value) ? this.TrueValue : this.FalseValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "Method defined by framework")]
        public object ConvertBack(
            object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // TrueValue is tested first, so if both properties hold the same Visibility,
            // ConvertBack returns true; any other value returns null.
            if (object.Equals(value, TrueValue))
                return true;
            else if (object.Equals(value, FalseValue))
                return false;
            else
                return null;
        }


        #endregion
    }
}

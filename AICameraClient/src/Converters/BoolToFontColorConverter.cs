using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace AICameraClient.Converters
{
    /// <summary>
    /// Convert True and False to White and Orange
    /// </summary>
    /// <seealso cref="IValueConverter" />
    public class BoolToFontColorConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a false or true to White or Orange color
        /// </summary>
        /// <param name="value">The value that is produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or on any non-bool source, so the bound property
            // must always be a bool. False maps to white and true maps to orange.
            return (bool)value == false ? Brushes.White : Brushes.Orange;
        }

        /// <summary>
        /// Converts a White or an Orange color to true or false
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This compares references to the shared frozen Brushes.Orange instance. A new orange
            // SolidColorBrush gives false, and a null value gives false instead of throwing.
            return (Brush)value == Brushes.Orange;
        }

        #endregion IValueConverter Members
    }
}

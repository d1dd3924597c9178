using System;
using System.Globalization;
using System.Windows.Data;

namespace AICameraClient.Converters
{
    /// <summary>
    /// Abstract class for one-way value converters.
    /// </summary>
    /// <seealso cref="IValueConverter" />
    public abstract class AOneWayValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns <see langword="null" />, the valid null value is used.
        /// </returns>
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        /// <summary>
        /// Converts a value back to bind.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns <see langword="null" />, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Throwing here means a TwoWay or OneWayToSource binding to a derived converter fails
            // when the target pushes a value back. Only OneWay or OneTime bindings should use
            // these converters.
            throw new NotImplementedException("This is a one-way value converter. ConvertBack method is not supported.");
        }
    }
}

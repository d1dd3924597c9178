using System;
using System.Globalization;
using System.Windows.Data;
using AICameraClient.Localization;
using AICameraClient.Model;

namespace AICameraClient.Converters
{
    /// <summary>
    /// Convert a CameraConnectionStatus enum to a string
    /// </summary>
    /// <seealso cref="IValueConverter" />
    public class CameraConnectionStatusToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Converts a value.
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
            string result = String.Empty;
            // The direct cast throws on null or on a value of another enum type. An unboxed int
            // would still be accepted and would fall to the default case.
            switch ((CameraConnectionStatus)value)
            {
                case CameraConnectionStatus.Registered:
                    // Each case looks up its text through the Language singleton on every
                    // conversion, so the displayed string follows whatever language is active when
                    // the binding refreshes.
                    result = Language.GetInstance().GetText("IDS_CMS_REGISTERED");
                    break;

                case CameraConnectionStatus.Succeeded:
                    result = Language.GetInstance().GetText("IDS_CMS_SUCCEED");
                    break;

                case CameraConnectionStatus.Failed:
                    result = Language.GetInstance().GetText("IDS_CMS_FAILURE");
                    break;

                case CameraConnectionStatus.Disconnected:
                    result = Language.GetInstance().GetText("IDS_CMS_DISCONNECTED");
                    break;

                case CameraConnectionStatus.None:
                    // None deliberately shows no text. It is kept as its own case so the intent
                    // stays visible even though the result matches the default.
                    result = String.Empty;
                    break;

                default:
                    // Any value outside the known states also shows no text, so no exception is
                    // raised for unknown values.
                    result = String.Empty;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts a value back to bind.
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
            // This always returns Disconnected whatever the input is, so a two-way binding would
            // write Disconnected back to the source.
            return CameraConnectionStatus.Disconnected;
        }

        #endregion IValueConverter Members
    }
}

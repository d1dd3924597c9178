using System;
using System.Globalization;
using System.Windows;

namespace AICameraClient.Converters
{
    /// <summary>
    /// Convert not Enum value to Visibility.Visible if the value is not in the string list separated by comma,
    /// otherwise it is Visibility.Collapsed. Used to hide some elements in our window.
    /// </summary>
    /// <seealso cref="AOneWayValueConverter" />
    public class NotEnumToVisibilityConverter : AOneWayValueConverter
    {
        #region AOneWayValueConverter Members

        /// <summary>
        /// Converts the specified value to a visibility according to the string list comparison.
        /// </summary>
        /// <param name="value">The value that is produced by the binding source (Enum).</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter (string list separated by comma).</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A visibility according to the string list comparison.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-enum values, including strings, and a missing parameter are always collapsed.
            // This is the opposite of the not-listed rule below, so a missing parameter hides the
            // element.
            if (value == null || parameter == null || !(value is Enum))
                return Visibility.Collapsed;

            string source = value.ToString();

            // The parameter is a comma-separated list of enum names, for example "Error, Stop".
            // The entries are trimmed, and the comparison is ordinal and case-sensitive against
            // the enum's ToString().
            string[] parameters = parameter.ToString().Split(',');
            bool visible = false;

            foreach (string p in parameters)
            {
                visible = (source == p.Trim());
                if (visible == true)
                    break;
            }

            // The result is inverted. The element is visible only when the value matches none of
            // the listed names. With value Warning and parameter "Error,Stop" it is Visible, and
            // with value Stop it is Collapsed.
            return visible == false ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion AOneWayValueConverter Members
    }
}

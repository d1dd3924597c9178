/*
 * Converts a byte count into that many "X" characters, so 3 gives "XXX" and 0 gives an empty
 * string; non-byte input and every ConvertBack call return Binding.DoNothing, leaving the target
 * unchanged.
 */
using System;
using System.Windows.Data;

namespace AICameraClient.Controls
{
    [ValueConversion(typeof(byte), typeof(string))]
    public sealed class ByteToPlaceHolderStringConverter : IValueConverter
    {
        #region Interface Implementations

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is byte))
            {
                return Binding.DoNothing;
            }

            var x = (byte)value;

            var ph = string.Empty;
            for (int i = 0; i < x; i++)
            {
                ph += "X";
            }
            return ph; 
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        #endregion
    }
}

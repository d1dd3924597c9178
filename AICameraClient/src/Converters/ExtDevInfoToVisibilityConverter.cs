/*
 * Value converter that hides an item whose runtime type is exactly HierachicalExternalDeviceInfo
 * and shows every other ExternalDeviceInfo.
 */
using System;





using System.Windows.Data;

using AICameraClient.Controls;

 

namespace AICameraClient.Converters

{
    public class ExtDevInfoToVisibilityConverter : IValueConverter

    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {

            // This is an exact type test, so subclasses of that type stay visible. A value that is
            // not an ExternalDeviceInfo fails at the cast.
            if (((AICameraCommon.ExternalDeviceInfo)value).GetType() == typeof(HierachicalExternalDeviceInfo))

            {

                return System.Windows.Visibility.Collapsed;

            }

            return System.Windows.Visibility.Visible;

        }

 

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)

        {

            return System.Windows.Visibility.Collapsed;

        }

    }

 

}

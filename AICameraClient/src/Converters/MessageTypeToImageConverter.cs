using System;
using System.Globalization;
using AICameraClient.Helper;
using AICameraClient.Model;

namespace AICameraClient.Converters
{
    /// <summary>
    /// Convert EMessageType (Error, Warning, Stop, Question, Information, Success) to an image, which will be
    /// combined with the images that correspond to each type of command (Add, Edit, Remove).
    /// </summary>
    /// <seealso cref="AOneWayValueConverter" />
    public class MessageTypeToImageConverter : AOneWayValueConverter
    {
        #region AOneWayValueConverter Members

        /// <summary>
        /// Converts the specified value to an image corresponding to the message type.
        /// </summary>
        /// <param name="value">The value that is produced by the binding source (string).</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>An image corresponding to the message type in the binding source.</returns>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            EMessageType messageType;

            // Parsing the string form means the source can be an EMessageType value, another enum,
            // or a string with a matching name. It can also be a number string such as "2", which
            // Enum.TryParse accepts even when it is undefined; that case ends in the default
            // branch. Parsing is case-sensitive here.
            if (!Enum.TryParse(value.ToString(), out messageType))
                return null;

            switch (messageType)
            {
                case EMessageType.None:
                    // None gives no image, so the bound Image shows nothing.
                    return null;

                case EMessageType.Error:
                    return ResourceImageProvider.FailedIcon;

                case EMessageType.Warning:
                    // Warning and Question use the large and standard image resources, while the
                    // other types use icons. Changing these properties changes the size of what is
                    // shown for those types.
                    return ResourceImageProvider.WarningLargeImage;

                case EMessageType.Stop:
                    return ResourceImageProvider.AbortedIcon;

                case EMessageType.Question:
                    return ResourceImageProvider.QuestionImage;

                case EMessageType.Information:
                    return ResourceImageProvider.InformationImage;

                case EMessageType.Success:
                    return ResourceImageProvider.SucceededIcon;

                // This catches numeric strings that parse but are not defined members, for example
                // "99".
                default:
                    return null;
            }
        }

        #endregion AOneWayValueConverter Members
    }
}

/*
 * Declares enums for the direction of a mouse drag and for which drag axes (vertical, horizontal
 * or both) are allowed.
 */
using System.Windows;
using System.Windows.Controls;
using AICameraClient.Helper;

namespace AICameraClient.Controls
{
    public enum MouseDirections
    {
        None,
        LeftRight,
        UpDown,
    }

    public enum CanIncDecMouseDrag
    {
        VerticalOnly,
        HorizontalOnly,
        VerticalHorizontal,
    }
}

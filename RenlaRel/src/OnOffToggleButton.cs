/*
 * A ToggleButton whose only added behavior is looking up its default style by its own type, so a
 * theme style for it applies.
 */
namespace RenlaRel
{
    using System.Windows;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Represents a button with two states.
    /// </summary>
    public class OnOffToggleButton : ToggleButton
    {
        static OnOffToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OnOffToggleButton),
                new FrameworkPropertyMetadata(typeof(OnOffToggleButton)));

        }
    }
}

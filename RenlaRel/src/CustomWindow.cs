/*
 * Provides a borderless, transparent dialog window whose look comes from its default style, plus
 * the enum it reports as its result. The static constructor fixes the window defaults and binds
 * the system close, maximize, minimize and restore commands to static handlers. OnApplyTemplate
 * then finds named template parts and hooks up the title bar for dragging and double-click
 * maximize, two buttons that set Result and close, and eight edge thumbs that resize. Closing sets
 * m_closed and calls Dispose, which unhooks the same parts, and setting a positive TimeOut hides
 * all three option buttons.
 */
namespace RenlaRel
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>Result of the CustomWindow.</summary>
    public enum EWindowResult
    {
        /// <summary>Closed and cancelled.</summary>
        Cancel = 0,

        /// <summary>Closed by action button.</summary>
        Action = 1,

        /// <summary>Closed by alternate button.</summary>
        Alternate,
    }

    /// <summary>
    /// Custom window.
    /// </summary>
    [TemplatePart(Name = "PART_WindowFrame", Type = typeof(Border))]
    [TemplatePart(Name = "PART_edgeNW", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeN", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeNE", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeW", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeE", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeSW", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeS", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_edgeSE", Type = typeof(Thumb))]
    public class CustomWindow : Window, IDisposable
    {
        #region Public Fields

        public static readonly DependencyProperty ActionLabelProperty = DependencyProperty.Register("ActionLabel", typeof(string), typeof(CustomWindow), new PropertyMetadata("OK"));

        public static readonly DependencyProperty ActionPredicateProperty = DependencyProperty.Register("ActionPredicate", typeof(bool), typeof(CustomWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty AlternateLabelProperty = DependencyProperty.Register("AlternateLabel", typeof(string), typeof(CustomWindow), new PropertyMetadata("Alternate"));

        public static readonly DependencyProperty AlternatePredicateProperty = DependencyProperty.Register("AlternatePredicate", typeof(bool), typeof(CustomWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty CancelLabelProperty = DependencyProperty.Register("CancelLabel", typeof(string), typeof(CustomWindow), new PropertyMetadata("Cancel"));

        /// <summary>
        /// Read by CanCloseWindow, so setting it to false disables the close command for this
        /// window.
        /// </summary>
        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool), typeof(CustomWindow), new PropertyMetadata(true));

        /// <summary>
        /// Stays Cancel unless the save or alternate button handler runs, so a window closed by the
        /// close command or from code reports Cancel.
        /// </summary>
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result", typeof(EWindowResult), typeof(CustomWindow), new PropertyMetadata(EWindowResult.Cancel));

        /// <summary>
        /// False by default; OnTimeOutChanged also forces this flag and the other two Show flags to
        /// false.
        /// </summary>
        public static readonly DependencyProperty ShowActionOptionProperty = DependencyProperty.Register("ShowActionOption", typeof(bool), typeof(CustomWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowAlternateOptionProperty = DependencyProperty.Register("ShowAlternateOption", typeof(bool), typeof(CustomWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowCancelOptionProperty = DependencyProperty.Register("ShowCancelOption", typeof(bool), typeof(CustomWindow), new PropertyMetadata(false));

        /// <summary>
        /// The change callback runs on every new value, including when the value is set back to
        /// zero.
        /// </summary>
        public static readonly DependencyProperty TimeOutProperty = DependencyProperty.Register("TimeOut", typeof(TimeSpan), typeof(CustomWindow), new PropertyMetadata(default(TimeSpan), OnTimeOutChanged));

        #endregion Public Fields

        #region Fields

        /// <summary>
        /// Suffixes that are joined to "PART_edge" to look up the resize thumbs in OnApplyTemplate
        /// and Unsubscribe; EdgeOnDragDelta reads the same letters back from the thumb's name.
        /// </summary>
        private readonly IEnumerable<string> m_positions = new List<string> { "NW", "N", "NE", "W", "E", "SW", "S", "SE" };

        /// <summary>
        /// Set in OnClosed so that the Dispose call made from there does not call Close on a window
        /// that is already closing.
        /// </summary>
        private bool m_closed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Overrides the defaults once for the type, so every instance starts borderless,
        /// transparent and hidden from the taskbar. Its look comes from the style keyed to
        /// CustomWindow.
        /// </summary>
        static CustomWindow()
        {
            WindowStyleProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(WindowStyle.None));
            // WPF only accepts AllowsTransparency when WindowStyle is None, which the line above
            // sets.
            AllowsTransparencyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(true));
            ShowInTaskbarProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomWindow), new FrameworkPropertyMetadata(typeof(CustomWindow)));
            // Class-level bindings apply to every instance, so template buttons that raise these
            // system commands reach the static handlers below without per-instance wiring.
            CommandManager.RegisterClassCommandBinding(typeof(CustomWindow), new CommandBinding(SystemCommands.CloseWindowCommand, OnCloseWindow, CanCloseWindow));
            CommandManager.RegisterClassCommandBinding(typeof(CustomWindow), new CommandBinding(SystemCommands.MaximizeWindowCommand, OnMaximizeWindow, CanResizeWindow));
            CommandManager.RegisterClassCommandBinding(typeof(CustomWindow), new CommandBinding(SystemCommands.MinimizeWindowCommand, OnMinimizeWindow, CanMinimizeWindow));
            CommandManager.RegisterClassCommandBinding(typeof(CustomWindow), new CommandBinding(SystemCommands.RestoreWindowCommand, OnRestoreWindow, CanResizeWindow));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomWindow"/> class.
        /// </summary>
        public CustomWindow()
        {
            // With CenterOwner, the window opens centered over the application's main window.
            Owner = Application.Current.MainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        ~CustomWindow()
        {
            // Dispose(false) does no work, because all cleanup sits in the disposing branch.
            Dispose(false);
        }

        #endregion Constructors

        #region Public Properties

        public string ActionLabel
        {
            get => (string)GetValue(ActionLabelProperty);
            set => SetValue(ActionLabelProperty, value);
        }

        public bool ActionPredicate
        {
            get => (bool)GetValue(ActionPredicateProperty);
            set => SetValue(ActionPredicateProperty, value);
        }

        public string AlternateLabel
        {
            get => (string)GetValue(AlternateLabelProperty);
            set => SetValue(AlternateLabelProperty, value);
        }

        public bool AlternatePredicate
        {
            get => (bool)GetValue(AlternatePredicateProperty);
            set => SetValue(AlternatePredicateProperty, value);
        }

        public string CancelLabel
        {
            get => (string)GetValue(CancelLabelProperty);
            set => SetValue(CancelLabelProperty, value);
        }

        public bool CanClose
        {
            get => (bool)GetValue(CanCloseProperty);
            set => SetValue(CanCloseProperty, value);
        }

        public EWindowResult Result
        {
            get => (EWindowResult)GetValue(ResultProperty);
            // The protected setter keeps outside code from setting the result; here only the
            // button handlers assign it.
            protected set => SetValue(ResultProperty, value);
        }

        public bool ShowActionOption
        {
            get => (bool)GetValue(ShowActionOptionProperty);
            set => SetValue(ShowActionOptionProperty, value);
        }

        public bool ShowAlternateOption
        {
            get => (bool)GetValue(ShowAlternateOptionProperty);
            set => SetValue(ShowAlternateOptionProperty, value);
        }

        public bool ShowCancelOption
        {
            get => (bool)GetValue(ShowCancelOptionProperty);
            set => SetValue(ShowCancelOptionProperty, value);
        }

        public TimeSpan TimeOut
        {
            get => (TimeSpan)GetValue(TimeOutProperty);
            set => SetValue(TimeOutProperty, value);
        }

        #endregion Public Properties

        #region Call Methods

        /// <summary>
        /// Disposes the current object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done the cleanup, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        #endregion Call Methods

        #region Methods

        /// <summary>
        /// Called from layout system when applying the new style.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // With no template there are no parts to look up, so no handlers are attached.
            if (Template == null)
            {
                return;
            }

            if (Template.FindName("PART_TitleBar", this) is Border titleBar)
            {
                // Removing before adding keeps exactly one subscription when the template is
                // applied more than once on the same element.
                titleBar.MouseLeftButtonDown -= OnTitleBarMouseLeftButtonDown;
                titleBar.MouseLeftButtonDown += OnTitleBarMouseLeftButtonDown;
            }

            if (Template.FindName("PART_SaveButton", this) is Button saveButton)
            {
                saveButton.Click -= OnSaveButtonClick;
                saveButton.Click += OnSaveButtonClick;
            }

            if (Template.FindName("PART_AlternateButton", this) is Button alternateButton)
            {
                alternateButton.Click -= OnAlternateButtonClick;
                alternateButton.Click += OnAlternateButtonClick;
            }

            // A thumb that is missing from the template is skipped, so that edge simply cannot
            // resize.
            foreach (string position in m_positions)
            {
                string name = "PART_edge" + position;
                if (Template.FindName(name, this) is Thumb element)
                {
                    element.DragDelta -= EdgeOnDragDelta;
                    element.DragDelta += EdgeOnDragDelta;
                }
            }
        }

        /// <summary>
        /// Unsubscribe from all events.
        /// </summary>
        private void Unsubscribe()
        {
            // Undoes OnApplyTemplate for the same part names and does nothing when there is no
            // template.
            if (Template == null)
            {
                return;
            }

            if (Template.FindName("PART_TitleBar", this) is Border titleBar)
            {
                titleBar.MouseLeftButtonDown -= OnTitleBarMouseLeftButtonDown;
            }

            if (Template.FindName("PART_SaveButton", this) is Button saveButton)
            {
                saveButton.Click -= OnSaveButtonClick;
            }

            if (Template.FindName("PART_AlternateButton", this) is Button alternateButton)
            {
                alternateButton.Click -= OnAlternateButtonClick;
            }

            foreach (string position in m_positions)
            {
                string name = "PART_edge" + position;
                if (Template.FindName(name, this) is Thumb element)
                {
                    element.DragDelta -= EdgeOnDragDelta;
                }
            }
        }

        /// <summary>
        /// Frees both managed and unmanaged resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Handlers are removed first, so a button click or thumb drag cannot reach this
                // object during or after the close.
                Unsubscribe();

                // A window that has already closed, as when OnClosed disposes it, is not closed
                // again: Close would throw while the window is closing.
                if (!m_closed) Close();
            }
        }

        /// <summary>Raises the System.Windows.Window.Closed event.</summary>
        protected override void OnClosed(EventArgs e)
        {
            // The flag is set before Dispose runs below, so Dispose skips Close.
            m_closed = true;
            base.OnClosed(e);

            // Ties cleanup to closing, so callers do not need to dispose a window they have
            // closed.
            Dispose();
        }

        #endregion Methods

        #region Eventhandlers

        private static void CanCloseWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            var window = (CustomWindow)sender;
            // The close command is enabled only while CanClose is true, and it is true by default.
            e.CanExecute = window.CanClose;
        }

        private static void CanMinimizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            var window = (CustomWindow)sender;
            // Minimizing is allowed for CanMinimize and both resizable modes; only NoResize blocks
            // it.
            e.CanExecute = window.ResizeMode != ResizeMode.NoResize;
        }

        private static void CanResizeWindow(object sender, CanExecuteRoutedEventArgs e)
        {
            var window = (CustomWindow)sender;
            // Maximize and restore need a fully resizable mode; CanMinimize is not enough.
            e.CanExecute = (window.ResizeMode == ResizeMode.CanResize) || (window.ResizeMode == ResizeMode.CanResizeWithGrip);
        }

        private static void OnCloseWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow((CustomWindow)sender);
        }

        private static void OnMaximizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow((CustomWindow)sender);
        }

        private static void OnMinimizeWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow((CustomWindow)sender);
        }

        private static void OnRestoreWindow(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow((CustomWindow)sender);
        }

        private static void OnTimeOutChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var window = (CustomWindow)dependencyObject;
            if (window == null)
            {
                return;
            }

            // Zero, the default, and negative spans leave the buttons alone. For example, TimeOut
            // = 5 s gives TotalSeconds 5 and hides all three. Setting TimeOut back to zero does
            // not show the buttons again.
            if (window.TimeOut != default(TimeSpan))
            {
                if (window.TimeOut.TotalSeconds > 0)
                {
                    window.ShowActionOption = false;
                    window.ShowCancelOption = false;
                    window.ShowAlternateOption = false;
                }
            }
        }

        private void EdgeOnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (sender is Thumb thumb)
            {
                // The direction comes from the thumb's name. For example, "PART_edgeNE" becomes
                // "NE", which runs both the N and the E branches below.
                string direction = thumb.Name.Replace("PART_edge", string.Empty);
                if (direction.Contains("N"))
                {
                    // Clamps the drag so the height stays within MinHeight and MaxHeight. For
                    // example, Height 300, MinHeight 100 and a drag of 250 down gives Min(200,
                    // 250) = 200. MaxHeight is infinite by default, so the Max does not limit it,
                    // and the result is Height 100.
                    double delta = Math.Max(Math.Min(Height - MinHeight, e.VerticalChange), Height - MaxHeight);
                    Height -= delta;
                    // Moving Top by the same delta keeps the bottom edge fixed while the top edge
                    // follows the pointer.
                    Top += delta;
                }

                if (direction.Contains("S"))
                {
                    // The bottom edge only changes Height, clamped directly; Top stays where it
                    // is.
                    Height = Math.Min(Math.Max(Height + e.VerticalChange, MinHeight), MaxHeight);
                }

                if (direction.Contains("W"))
                {
                    double delta = Math.Max(Math.Min(Width - MinWidth, e.HorizontalChange), Width - MaxWidth);
                    Width -= delta;
                    // Mirrors the N case: Left moves by the amount Width shrinks, so the right
                    // edge stays put.
                    Left += delta;
                }

                if (direction.Contains("E"))
                {
                    Width = Math.Min(Math.Max(Width + e.HorizontalChange, MinWidth), MaxWidth);
                }
            }
        }

        private void OnAlternateButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Result is set before the window closes, so code that reads Result after ShowDialog
            // returns sees Alternate. DialogResult alone is true for both buttons.
            Result = EWindowResult.Alternate;
            // IsThreadModal is true whenever any modal loop runs on this thread, even if this
            // window was not shown with ShowDialog.
            if (ComponentDispatcher.IsThreadModal)
            {
                try
                {
                    DialogResult = true;
                }
                catch (InvalidOperationException)
                {
                    // Setting DialogResult throws InvalidOperationException when this window was
                    // not opened with ShowDialog, so it falls back to a plain Close.
                    Close();
                }
            }
            else
            {
                Close();
            }
        }

        private void OnSaveButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Same flow as the alternate handler, except the result is Action.
            Result = EWindowResult.Action;
            if (ComponentDispatcher.IsThreadModal)
            {
                try
                {
                    DialogResult = true;
                }
                catch (InvalidOperationException)
                {
                    Close();
                }
            }
            else
            {
                Close();
            }
        }

        private void OnTitleBarMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click toggles between maximized and restored, but only in a resizable mode.
            // In other modes the double-click does nothing and does not start a drag.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount == 2)
            {
                if ((ResizeMode == ResizeMode.CanResize) || (ResizeMode == ResizeMode.CanResizeWithGrip))
                {
                    if (WindowState == WindowState.Maximized)
                    {
                        SystemCommands.RestoreWindow(this);
                    }
                    else
                    {
                        SystemCommands.MaximizeWindow(this);
                    }
                }
            }
            else if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove needs the left button to be down, which the check above ensures; it
                // returns when the button is released.
                DragMove();
            }
        }

        #endregion Eventhandlers
    }
}

/*
 * Defines a modal message dialog built on RenlaRel.CustomWindow. Each dialog holds its main and
 * informative text, message type and optional exception in dependency properties, which styles and
 * bindings can read. Every public Show overload funnels into ShowWindow. ShowWindow fills those
 * properties and the button labels, decides which buttons to show from whether each label has
 * text, runs the dialog modally and maps the outcome to an EWindowResult.
 */
using AICameraClient.Helper;
using AICameraClient.Model;
using System;
using System.Reflection;
using System.Windows;

namespace AICameraClient.Dialogs
{
    public class CustomMessageWindow : RenlaRel.CustomWindow
    {
        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style keyed by
        /// CustomMessageWindow rather than inheriting the base window type's key.
        /// </summary>
        static CustomMessageWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                                                     typeof (CustomMessageWindow),
                                                     new FrameworkPropertyMetadata(typeof(CustomMessageWindow))
                                                    );
        }

        public CustomMessageWindow()
        {
            ResizeMode = ResizeMode.NoResize;
            CanClose = false;
            ActionPredicate = true;

            // The ResourceDictionary is created and its Source loaded once, in the static
            // initializer, and every dialog merges that same instance.
            Resources.MergedDictionaries.Add(s_resourceDict);
        }

        /// <summary>
        /// Exception defaults to null; only the exception overload of Show passes one through.
        /// </summary>
        public static readonly DependencyProperty ExceptionProperty =
            DependencyProperty.Register(
                nameof(Exception),
                typeof(Exception),
                typeof(CustomMessageWindow),
                new PropertyMetadata(null)
            );

        public static readonly DependencyProperty InformativeMessageProperty =
            DependencyProperty.Register(
                nameof(InformativeMessage),
                typeof(string),
                typeof(CustomMessageWindow),
                new PropertyMetadata(null)
            );

        public static readonly DependencyProperty MainMessageProperty =
            DependencyProperty.Register(
                nameof(MainMessage),
                typeof(string),
                typeof(CustomMessageWindow),
                new PropertyMetadata(null)
            );

        /// <summary>
        /// MessageType stays EMessageType.None until ShowWindow assigns the caller's value.
        /// </summary>
        public static readonly DependencyProperty MessageTypeProperty =
            DependencyProperty.Register(
                nameof(MessageType),
                typeof(EMessageType),
                typeof(CustomMessageWindow),
                new PropertyMetadata(EMessageType.None)
            );

        /// <summary>
        /// s_appName must stay declared above s_resourceDict. Static fields initialize in text
        /// order, so moving it below would build the URI from a null name. The simple name, not
        /// the full display name, goes before ";component".
        /// </summary>
        private static readonly string s_appName = Assembly.GetExecutingAssembly() != null ? Assembly.GetExecutingAssembly().GetName().Name : "AICameraClient";

        /// <summary>
        /// This is a relative component URI. With s_appName "AICameraClient" it becomes
        /// "/AICameraClient;component/Resource/CustomMessageWindowStyle.xaml", resolved inside that
        /// assembly.
        /// </summary>
        private static readonly ResourceDictionary s_resourceDict = new ResourceDictionary
        {
            Source = new Uri("/" + s_appName + ";component/Resource/CustomMessageWindowStyle.xaml", UriKind.Relative)
        };

        public Exception Exception
        {
            get { return (Exception)GetValue(ExceptionProperty); }
            set { SetValue(ExceptionProperty, value); }
        }

        public string InformativeMessage
        {
            get { return (string)GetValue(InformativeMessageProperty); }
            set { SetValue(InformativeMessageProperty, value); }
        }

        public string MainMessage
        {
            get { return (string)GetValue(MainMessageProperty); }
            set { SetValue(MainMessageProperty, value); }
        }

        public EMessageType MessageType
        {
            get { return (EMessageType)GetValue(MessageTypeProperty); }
            set { SetValue(MessageTypeProperty, value); }
        }

        /// <summary>
        /// The action label falls back to ShowWindow's default "OK", so the action button is shown
        /// and the cancel and alternate buttons are hidden.
        /// </summary>
        public static EWindowResult Show(string mainMessage, string informativeMessage, EMessageType messageType)
        {
            return ShowWindow(mainMessage, informativeMessage, messageType);
        }

        public static EWindowResult Show(string mainMessage, string informativeMessage, EMessageType messageType, string actionLabel, string cancelLabel = null, string alternateLabel = null)
        {
            return ShowWindow(mainMessage, informativeMessage, messageType, actionLabel, cancelLabel, alternateLabel);
        }

        public static EWindowResult Show(string mainMessage, Exception exception, EMessageType messageType, string actionLabel, string cancelLabel, string alternateLabel)
        {
            // Passes string.Empty as the informative message and 0 as the timeout, with the
            // exception as the only extra content.
            return ShowWindow(mainMessage, string.Empty, messageType, actionLabel, cancelLabel, alternateLabel, 0, exception);
        }

        private static EWindowResult ShowWindow(
            string mainMessage,
            string informativeMessage,
            EMessageType messageType,
            string actionLabel = "OK",
            string cancelLabel = null,
            string alternateLabel = null,
            int timeoutInSeconds = 0,
            Exception exception = null)
        {
            // Each Show*Option flag is true only when its label is not null, empty or whitespace.
            // For example, actionLabel "OK" with cancelLabel null shows just the action button.
            // TimeOut comes from timeoutInSeconds, which every Show overload leaves at 0.
            using (var dialog = new CustomMessageWindow
            {
                MainMessage = mainMessage,
                InformativeMessage = informativeMessage,
                MessageType = messageType,
                ActionLabel = actionLabel,
                CancelLabel = cancelLabel,
                AlternateLabel = alternateLabel,
                ShowActionOption = !string.IsNullOrWhiteSpace(actionLabel),
                ShowCancelOption = !string.IsNullOrWhiteSpace(cancelLabel),
                ShowAlternateOption = !string.IsNullOrWhiteSpace(alternateLabel),
                TimeOut = TimeSpan.FromSeconds(timeoutInSeconds),
                Exception = exception
            })
            {
                // ShowDialog returns bool?, and only true yields the window's Result cast through
                // int. False or null maps to (EWindowResult)0. The using block disposes the dialog
                // once it has closed.
                return (EWindowResult)(dialog.ShowDialog() == true ? (int)dialog.Result : 0);
            }
        }
    }
}

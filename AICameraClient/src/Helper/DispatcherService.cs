/*
 * Runs an action on the application's UI thread. It runs inline when there is no current
 * application or the caller already has dispatcher access, otherwise it uses a blocking
 * Dispatcher.Invoke.
 */
using System.Windows;
using System.Windows.Threading;

namespace AICameraClient.Helper
{
    public static class DispatcherService
    {
        public static void Invoke(System.Action action)
        {
            Dispatcher dispatchObject = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatchObject == null || dispatchObject.CheckAccess())
            {
                action();
            }
            else
            {
                dispatchObject.Invoke(action);
            }
        }
    }
}

/*
 * Camera connection outcomes; None is 0 and so the default of an unset value.
 */
namespace AICameraClient.Model
{
    public enum CameraConnectionStatus
    {
        None,
        Succeeded,
        Disconnected,
        Failed,
        Registered,
        AnotherServerLaunching,
        AnotherServerCommunicationError
    }
}

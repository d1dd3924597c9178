/*
 * The two view model modes; Add is 0 and so is the default.
 */
namespace AICameraClient.Model
{
    public enum AddCameraViewModelMode
    {
        Add,
        Edit
    }
}

/*
 * Window outcome choices; Cancel is 0 and so the default when no result is assigned.
 */
namespace AICameraClient.Model
{
    public enum EWindowResult
    {
        Cancel,
        Action,
        Alternate
    }
}

namespace AICameraCommon.Network
{
    /// <summary>
    /// How the body of a CGI answer is asked for: Json sends "Accept: application/json".
    /// </summary>
    public enum ContentsFormat
    {
        Raw,
        Json
    }

    /// <summary>
    /// Why a CGI call failed; None when it succeeded.
    /// </summary>
    public enum CgiErrorType
    {
        None,
        Unauthorized,
        Timeout,
        ConnectionFailed,
        Cancelled,
        HttpError
    }

    public enum MessageType
    {
        Cgi
    }

    public interface IMessageProcessor
    {
    }
}

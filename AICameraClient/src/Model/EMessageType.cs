namespace AICameraClient.Model
{
    /// <summary>
    /// Numbers are explicit, so reordering members keeps their values. None (0) is the default.
    /// </summary>
    public enum EMessageType
    {
        None = 0,

        /// <summary>
        /// Success
        /// </summary>
        Success = 1,

        /// <summary>
        /// Information
        /// </summary>
        Information = 2,

        /// <summary>
        /// Question
        /// </summary>
        Question = 3,

        /// <summary>
        /// Warning
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Error
        /// </summary>
        Error = 5,

        /// <summary>
        /// Stop
        /// </summary>
        Stop = 6
    }
}

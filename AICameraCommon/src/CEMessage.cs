using System;

namespace AICameraCommon
{
    /// <summary>
    /// One detection as the plugin announces it to the clients in a custom event.
    /// </summary>
    public class CEMessage
    {
        public Guid CameraGuid { get; set; }
        public string EventType { get; set; }
        public DateTime EventTime { get; set; }
        public string CustomTag { get; set; }
    }
}

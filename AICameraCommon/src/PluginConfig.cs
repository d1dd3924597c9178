using System.Collections.Generic;

namespace AICameraCommon
{
    /// <summary>
    /// The plugin role's configuration: the cameras whose metadata is read, the IP speakers, and the
    /// id of the custom event that carries detections to the clients.
    /// </summary>
    public class PluginConfig
    {
        public List<CameraInfo> lstActivateCamera { get; set; } = new List<CameraInfo>();
        public List<ExternalDeviceInfo> lstExternalDevice { get; set; } = new List<ExternalDeviceInfo>();
        public int CustomEventId { get; set; }

        public static PluginConfig GetDefaultConfig()
        {
            return new PluginConfig { CustomEventId = 1000 };
        }
    }
}

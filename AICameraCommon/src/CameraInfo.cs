/*
 * Plain data holder for one camera: its Guid, login credentials, RTSP port and command string.
 */
using System;

namespace AICameraCommon
{
    public class CameraInfo
    {
        public Guid Guid { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public UInt32 RtspPort { get; set; }
        public string AuxCommands { get; set; }
    }
}

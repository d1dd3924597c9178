/*
 * Plain property bag for one camera event: a Guid identifier, event type and time, a custom tag,
 * and snapshot and hitmap strings.
 */
using AICameraCommon.Log;
using System;

namespace AICameraServer
{
    public class AICameraMetadata
    {
        public Guid CameraName { get; set; }

        public string EventType { get; set; }

        public DateTime EventTime { get; set; }

        public string CustomTag { get; set; }

        public string Snapshot { get; set; }

        public string Hitmap { get; set; }
    }
}

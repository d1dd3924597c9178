// Stand-in for the camera media library SdkWrapper.SsmSdkWrapper (a device library, not rebuilt
// here). It hands out media ids, opens and closes streams, and reports Connected (event 0) when a
// stream opens. No network stream is read: whoever plays the camera's part delivers metadata
// bytes and snapshot images to an open stream with SendMeta and SendMetaImage, and they reach the
// callbacks given to the constructor, as a camera's would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace SdkWrapper
{
    public class SsmSdkWrapper
    {
        public delegate void ResponseCallback(uint commandID, uint errorCode, uint sequenceID, string info);
        public delegate void EventCallback(uint eventId);
        public delegate void VideoCallback(uint mediaID, uint codecType, UInt16 frameType, UInt16 sequence, String recTime, uint utcTime, bool useDst, uint timeStamp, uint width, uint height, uint videoSize, byte[] videoData);
        public delegate void AudioCallback(uint mediaID, uint codecType, uint timeStamp, int bitPerSample, int bitrate, int channel, int sampleRate, uint audioSize, byte[] audioData);
        public delegate void MetaCallback(uint mediaID, uint streamID, ushort sequence, string recTime, uint utcTime, uint timeStamp, uint metaSize, byte[] meta);
        public delegate void MetaImageCallback(uint mediaID, uint codecType, ushort frameType, uint objectId, string recTime, uint utcTimeMillisec, uint width, uint height, uint imageSize, byte[] image);

        private const uint Connected = 0;
        private const uint JpegCodec = 3;

        private static readonly object s_lock = new object();
        private static uint s_lastMediaId;
        /// <summary>Open streams by media id, with the wrapper and the URL they were opened on.</summary>
        private static readonly Dictionary<uint, Tuple<SsmSdkWrapper, string>> s_openStreams = new Dictionary<uint, Tuple<SsmSdkWrapper, string>>();

        private readonly EventCallback m_onEvent;
        private readonly MetaCallback m_onMeta;
        private readonly MetaImageCallback m_onMetaImage;
        private ushort m_sequence;

        public SsmSdkWrapper(ResponseCallback onResponse, EventCallback onEvent, VideoCallback onVideo, AudioCallback onAudio, MetaCallback onMeta, MetaImageCallback onMetaImage)
        {
            m_onEvent = onEvent;
            m_onMeta = onMeta;
            m_onMetaImage = onMetaImage;
        }

        /// <summary>The URLs of the streams open now.</summary>
        public static List<string> OpenStreamUrls
        {
            get
            {
                lock (s_lock)
                {
                    return s_openStreams.Values.Select(v => v.Item2).ToList();
                }
            }
        }

        public void InitializeMedia(IntPtr windowHandle, int mediaType, ref uint mediaId)
        {
            lock (s_lock)
            {
                mediaId = ++s_lastMediaId;
            }
        }

        public void MediaOpen(uint mediaId, string url, string id, string password, string title, int processingMode, string startTime, bool backward)
        {
            lock (s_lock)
            {
                s_openStreams[mediaId] = Tuple.Create(this, url);
            }
            m_onEvent(Connected);
        }

        public void MediaClose(uint mediaId)
        {
            lock (s_lock)
            {
                s_openStreams.Remove(mediaId);
            }
        }

        public void ReleaseMedia(uint mediaId)
        {
            MediaClose(mediaId);
        }

        /// <summary>Delivers one metadata frame to every stream open on the URL; false when none is.</summary>
        public static bool SendMeta(string url, string metadataXml)
        {
            var meta = Encoding.UTF8.GetBytes(metadataXml);
            return ForEachStream(url, (mediaId, wrapper) =>
                wrapper.m_onMeta(mediaId, 0, wrapper.m_sequence++, DateTime.UtcNow.ToString("o"), Now(), Now(), (uint)meta.Length, meta));
        }

        /// <summary>Delivers one JPEG snapshot of an object to every stream open on the URL; false when none is.</summary>
        public static bool SendMetaImage(string url, uint objectId, byte[] jpeg)
        {
            Size size;
            using (var image = Image.FromStream(new MemoryStream(jpeg)))
            {
                size = image.Size;
            }
            return ForEachStream(url, (mediaId, wrapper) =>
                wrapper.m_onMetaImage(mediaId, JpegCodec, 0, objectId, DateTime.UtcNow.ToString("o"), Now(), (uint)size.Width, (uint)size.Height, (uint)jpeg.Length, jpeg));
        }

        private static bool ForEachStream(string url, Action<uint, SsmSdkWrapper> deliver)
        {
            List<KeyValuePair<uint, Tuple<SsmSdkWrapper, string>>> streams;
            lock (s_lock)
            {
                streams = s_openStreams.Where(s => s.Value.Item2 == url).ToList();
            }
            foreach (var stream in streams)
            {
                deliver(stream.Key, stream.Value.Item1);
            }
            return streams.Count > 0;
        }

        private static uint Now()
        {
            return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}

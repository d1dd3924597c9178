/*
 * Shapes for the JSON answers of an IP speaker. The audio clip list, the TTS list, the speakers
 * and the groups each sit inside the wrapper object the answer uses. WholeIpSpeakerInfoList holds
 * the four unwrapped lists together.
 */
using System.Collections.Generic;

namespace AICameraCommon.Models
{
    /// <summary>
    /// The JSON answers of an IP speaker's CGI, as GetIpSpeakerInfoHelper reads them.
    /// </summary>
    public class IpSpeakerAudioFiles
    {
        public AudioOutFileList AudioOutFiles { get; set; }

        public class AudioOutFileList
        {
            public List<AudioFile> AudioClips { get; set; }
        }
    }

    public class IpSpeakerTtsFiles
    {
        public TtsFileList TTSFiles { get; set; }

        public class TtsFileList
        {
            public List<TtsFile> TTSList { get; set; }
        }
    }

    public class IpSpeakerSpeakers
    {
        public List<IpSpeakerSpeaker> Device { get; set; }
    }

    public class IpSpeakerGroups
    {
        public List<IpSpeakerGroup> Group { get; set; }
    }

    /// <summary>
    /// Audio clips and TTS entries both carry only a name, so either kind can be handled through
    /// this base.
    /// </summary>
    public abstract class SoundFile
    {
        public string Name { get; set; }
    }

    public class AudioFile : SoundFile
    {
    }

    public class TtsFile : SoundFile
    {
    }

    public class IpSpeakerSpeaker
    {
        /// <summary>
        /// Speaker ids are numbers here, while IpSpeakerGroup.Id and the entries of DeviceIds are
        /// strings, so matching a group's members to speakers needs a conversion.
        /// </summary>
        public int Id { get; set; }
        public string Ip { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// DeviceIds lists the group's speaker ids separated by commas.
    /// </summary>
    public class IpSpeakerGroup
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeviceIds { get; set; }
    }

    public class WholeIpSpeakerInfoList
    {
        public List<AudioFile> AudioFiles { get; set; }
        public List<TtsFile> TtsFiles { get; set; }
        public List<IpSpeakerSpeaker> Speakers { get; set; }
        public List<IpSpeakerGroup> Groups { get; set; }
    }
}

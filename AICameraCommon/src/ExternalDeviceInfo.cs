using System;
using System.Collections.Generic;

namespace AICameraCommon
{
    /// <summary>
    /// An IP speaker kept in the plugin configuration; UserId and Password are stored encrypted.
    /// </summary>
    public class ExternalDeviceInfo
    {
        public Guid Guid { get; set; }
        public string IpAddr { get; set; }
        public string MACAddr { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Description { get; set; }
        public List<OutputTargetItem> OutputTargets { get; set; } = new List<OutputTargetItem>();
        public List<SoundItem> Sounds { get; set; } = new List<SoundItem>();
    }

    public class SoundItem
    {
        public string Name { get; set; }
        public SoundSourceKind SoundSourceKind { get; set; }
    }

    /// <summary>
    /// A speaker, or a group whose Children are the ids of its speakers.
    /// </summary>
    public class OutputTargetItem
    {
        public string Ip { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public OutputTargetKind OutputTargetKind { get; set; }
        public List<string> Children { get; set; } = new List<string>();
    }

    public enum SoundSourceKind
    {
        SoundSourceKindFile,
        SoundSourceKindTTS,
        Audio = SoundSourceKindFile,
        Tts = SoundSourceKindTTS
    }

    public enum OutputTargetKind
    {
        OutputTargetKindSpeaker,
        OutputTargetKindGroup,
        Single = OutputTargetKindSpeaker,
        Group = OutputTargetKindGroup
    }
}

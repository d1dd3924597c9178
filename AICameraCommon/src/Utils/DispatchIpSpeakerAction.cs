using System;
using Newtonsoft.Json;

namespace AICameraCommon.Utils
{
    /// <summary>
    /// The IP-speaker custom action's payload: which speaker plays which sound on which target, and
    /// the plugin role that receives the action.
    /// </summary>
    public class DispatchIpSpeakerAction
    {
        public string IpSpeakerMacAddress { get; set; }
        public OutputTargetItem OutputTargetItem { get; set; }
        public SoundItem SoundItem { get; set; }
        public Guid RecipientGuid { get; set; }

        public DispatchIpSpeakerAction(string ipSpeakerMacAddress, OutputTargetItem outputTargetItem, SoundItem soundItem, Guid recipientGuid)
        {
            IpSpeakerMacAddress = ipSpeakerMacAddress;
            OutputTargetItem = outputTargetItem;
            SoundItem = soundItem;
            RecipientGuid = recipientGuid;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns null for an empty or unreadable payload.
        /// </summary>
        public static DispatchIpSpeakerAction Deserialize(string payload)
        {
            try
            {
                return JsonConvert.DeserializeObject<DispatchIpSpeakerAction>(payload ?? string.Empty);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}

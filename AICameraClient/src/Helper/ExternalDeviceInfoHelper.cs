/*
 * Builds the common device, output-target and sound items from IP speaker listings and from UI
 * models. A full device gets a new Guid and an encrypted user name and password. Its targets list
 * the speakers first, then the groups, and its sounds list the audio files first, then the TTS
 * entries. The overloads that take UI models copy only the identifying fields that saved actions
 * store.
 */
using System;
using System.Collections.Generic;

using System.Linq;


 

using Genetec.Sdk.Entities.Utilities;


using Newtonsoft.Json.Linq;

using AICameraClient.Controls;

using AICameraCommon;

using AICameraCommon.Models;

using AICameraClient.Model;

 

namespace AICameraClient.Helper

{
    public class ExternalDeviceInfoHelper

    {

        /// <summary>
        /// A new Guid is generated on every call, so building the same device twice gives two
        /// different identities.
        /// </summary>
        public static ExternalDeviceInfo CreateNew(string macAddress, string addr, string userName, string password, WholeIpSpeakerInfoList wholeIpSpeakerInfoList)

        {

            return new ExternalDeviceInfo

            {

                Guid = Guid.NewGuid(),

                IpAddr = addr,

                UserId = AICameraCommon.Utils.StrongPW.EncryptPassword(userName),

                Password = AICameraCommon.Utils.StrongPW.EncryptPassword(password),

                MACAddr = macAddress,

                Description = "Elmebex Vision IP Audio - " + addr,

                OutputTargets = CreateOutputTargetList(wholeIpSpeakerInfoList.Speakers, wholeIpSpeakerInfoList.Groups),

                Sounds = CreateSoundList(wholeIpSpeakerInfoList.AudioFiles, wholeIpSpeakerInfoList.TtsFiles)

            };

        }

 

        public static OutputTargetItem CreateNew(IpSpeakerSpeaker speaker)

        {

            return new OutputTargetItem

            {

                Ip = speaker.Ip,

                Id = speaker.Id.ToString(),

                Name = speaker.Name,

                OutputTargetKind = OutputTargetKind.OutputTargetKindSpeaker,

            };

        }

 

        public static OutputTargetItem CreateNew(List<IpSpeakerSpeaker> speakerList, IpSpeakerGroup group)

        {

            return new OutputTargetItem

            {

                Ip = string.Empty,

                Id = group.Id,

                Name = group.Name,

                OutputTargetKind = OutputTargetKind.OutputTargetKindGroup,

                Children = CreateChildrenIdList(speakerList, group)

            };

        }

 

        /// <summary>
        /// Keeps only ids that name a speaker in the list, in the order DeviceIds gives them, and
        /// keeps duplicates. For example, "3,,7,9" with speakers 3 and 9 yields ["3","9"]. Ids are
        /// compared as strings, so "03" does not match speaker 3.
        /// </summary>
        public static List<string> CreateChildrenIdList(List<IpSpeakerSpeaker> speakerList, IpSpeakerGroup group)

        {

            var children = new List<string>(0);

            var childrenIds = group.DeviceIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList<string>();

            foreach (var id in childrenIds)

            {

                var speaker = speakerList.FirstOrDefault(x => x.Id.ToString() == id);

                if (speaker != null)

                {

                    children.Capacity++;

                    children.Add(speaker.Id.ToString());

                }

            }

            return children;

        }

 

        /// <summary>
        /// Children are not copied, so a target built from a UI model carries no child list, even
        /// for a group.
        /// </summary>
        public static OutputTargetItem CreateNew(OutputTargetModel uiModel)

        {

            return new OutputTargetItem

            {

                Ip = uiModel.Ip,

                Id = uiModel.Id,

                Name = uiModel.Name,

                OutputTargetKind = uiModel.OutputTargetKind,

            };

        }

 

        public static SoundItem CreateNew(string name, SoundSourceKind soundSourceKind)

        {

            return new SoundItem

            {

                Name = name,

                SoundSourceKind = soundSourceKind,

            };

        }

 

        public static SoundItem CreateNew(SoundFileModel uiModel)

        {

            return new SoundItem

            {

                Name = uiModel.Name,

                SoundSourceKind = uiModel.SoundSourceKind,

            };

        }

 

        static List<OutputTargetItem> CreateOutputTargetList(List<IpSpeakerSpeaker> speakerList, List<IpSpeakerGroup> groupList)

        {

            // The list is sized up front to hold all speakers plus all groups.
            var outputTargets = new List<OutputTargetItem>(speakerList.Count + groupList.Count);

            foreach (var speaker in speakerList)

            {

                outputTargets.Add(CreateNew(speaker));

            }

            foreach(var group in groupList)

            {

                outputTargets.Add(CreateNew(speakerList, group));

            }

            return outputTargets;

        }

 

        static List<SoundItem> CreateSoundList(List<AudioFile> audioFileList, List<TtsFile> ttsFileList)

        {

            var sounds = new List<SoundItem>(audioFileList.Count + ttsFileList.Count);

            foreach (var audio in audioFileList)

            {

                // Audio files are tagged with the file kind and TTS entries with the TTS kind. A
                // saved sound is later matched on this kind together with its name.
                sounds.Add(CreateNew(audio.Name, SoundSourceKind.SoundSourceKindFile));

            }

            foreach (var tts in ttsFileList)

            {

                sounds.Add(CreateNew(tts.Name, SoundSourceKind.SoundSourceKindTTS));

            }

            return sounds;

        }

    }

}

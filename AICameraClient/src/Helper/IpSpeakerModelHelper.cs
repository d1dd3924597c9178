/*
 * Turns a stored ExternalDeviceInfo and its parts into bindable view models, with every IsChecked
 * starting false. The CreateNew overloads each map one source type, and the list builders apply
 * them across collections. Output targets arrive as a flat list in which an item names its
 * children by Id; CreateTargetList turns every item into a top-level model and resolves children
 * by looking them up in that same list, building them without children of their own, so nesting
 * goes only one level deep.
 */
using AICameraClient.Model;
using AICameraCommon;
using AICameraCommon.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AICameraClient.Helper
{
    public class IpSpeakerModelHelper
    {
        public static IpSpeakerModel CreateNew(ExternalDeviceInfo ipSpeaker)
        {
            return new IpSpeakerModel
            {
                Guid = ipSpeaker.Guid,
                IpAddr = ipSpeaker.IpAddr,
                MACAddr = ipSpeaker.MACAddr,
                UserId = ipSpeaker.UserId,
                Password = ipSpeaker.Password,
                Description = ipSpeaker.Description,
                OutputTargets = CreateTargetList(ipSpeaker.OutputTargets),
                Sounds = CreateSoundList(ipSpeaker.Sounds)
            };
        }

        /// <summary>
        /// Only AudioFile and TtsFile map to a kind; any other SoundFile yields null rather than
        /// throwing.
        /// </summary>
        public static SoundFileModel CreateNew(SoundFile soundFile)
        {
            SoundSourceKind soundSourceKind;

            if (soundFile is AudioFile)
                soundSourceKind = SoundSourceKind.Audio;
            else if (soundFile is TtsFile)
                soundSourceKind = SoundSourceKind.Tts;
            else
                return null;

            return new SoundFileModel
            {
                SoundSourceKind = soundSourceKind,
                Name = soundFile.Name,
                IsChecked = false
            };
        }

        /// <summary>
        /// The speaker's Id is converted with ToString because OutputTargetModel.Id is a string;
        /// groups get an empty Ip.
        /// </summary>
        public static OutputTargetModel CreateNew(IpSpeakerSpeaker speaker)
        {
            return new OutputTargetModel
            {
                Ip = speaker.Ip,
                Id = speaker.Id.ToString(),
                OutputTargetKind = OutputTargetKind.Single,
                IsChecked = false,
                Name = speaker.Name
            };
        }

        public static OutputTargetModel CreateNew(IpSpeakerGroup group)
        {
            return new OutputTargetModel
            {
                Ip = string.Empty,
                Id = group.Id,
                OutputTargetKind = OutputTargetKind.Group,
                IsChecked = false,
                Name = group.Name
            };
        }

        public static SoundFileModel CreateNew(SoundItem sound)
        {
            return new SoundFileModel
            {
                SoundSourceKind = sound.SoundSourceKind,
                IsChecked = false,
                Name = sound.Name
            };
        }

        /// <summary>
        /// targetList is the whole flat list, used only to resolve the Ids in target.Children.
        /// </summary>
        public static OutputTargetModel CreateNew(List<OutputTargetItem> targetList, OutputTargetItem target)
        {
            return new OutputTargetModel
            {
                Ip = target.Ip,
                Id = target.Id,
                OutputTargetKind = target.OutputTargetKind,
                IsChecked = false,
                Name = target.Name,
                Children = CreateChildrenTargetList(targetList, target.Children)
            };
        }

        public static OutputTargetModel CreateNewWithoutChildren(OutputTargetItem target)
        {
            return new OutputTargetModel
            {
                Ip = target.Ip,
                Id = target.Id,
                OutputTargetKind = target.OutputTargetKind,
                IsChecked = false,
                Name = target.Name
            };
        }

        public static ObservableCollection<SoundFileModel> CreateSoundList(List<SoundItem> soundList)
        {
            var result = new ObservableCollection<SoundFileModel>();

            // A null soundList throws NullReferenceException when foreach starts; an empty one
            // gives an empty collection.
            foreach (var sound in soundList)
            {
                result.Add(CreateNew(sound));
            }

            return result;
        }

        public static ObservableCollection<OutputTargetModel> CreateTargetList(List<OutputTargetItem> outputTargetList)
        {
            var result = new ObservableCollection<OutputTargetModel>();

            // Every item becomes top level, including items also named as children: for [speaker
            // "1", group G with Children ["1"]] the result holds two top-level models, and G gets
            // its own separate copy of speaker 1, so checking one copy does not check the other.
            foreach (var target in outputTargetList)
            {
                result.Add(CreateNew(outputTargetList, target));
            }

            return result;
        }

        public static ObservableCollection<OutputTargetModel> CreateChildrenTargetList(List<OutputTargetItem> targetList, List<string> children)
        {
            var result = new ObservableCollection<OutputTargetModel>();

            if (0 == children.Count)
                return result;

            foreach (var id in children)
            {
                // An Id with no match is skipped silently; if Ids repeat, FirstOrDefault takes the
                // first match.
                var targetItem = targetList.FirstOrDefault<OutputTargetItem>(x => x.Id == id);
                if (targetItem != null)
                    result.Add(CreateNewWithoutChildren(targetItem));
            }
            return result;

        }
    }
}

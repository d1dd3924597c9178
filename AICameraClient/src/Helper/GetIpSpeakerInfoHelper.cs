/*
 * Fetches an IP speaker's device info, audio clip list, TTS file list, registered speakers and
 * speaker groups in one bulk CGI batch, then hands the five responses to a behavior object that
 * parses them into an ExternalDeviceInfo. GetInfo builds the requests, sends them through one
 * shared CameraCgiService, and in a continuation passes the results to OnConnectTestResponse
 * together with a dictionary that maps fixed keys to the same request objects.
 * OnConnectTestResponse tells responses apart by comparing each response's CgiRequest with those
 * stored requests, so the dictionary must hold the objects that were actually sent. Subclasses
 * decide what a failure does: the adding behavior shows a localized message on the UI dispatcher,
 * the viewing behavior stays silent, and both build the result through
 * ExternalDeviceInfoHelper.CreateNew.
 */
using AICameraClient.Dialogs;
using AICameraClient.Model;
using AICameraCommon;
using AICameraCommon.Log;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AICameraClient.Localization;
using AICameraCommon.Models;
using AICameraCommon.Network;
using Newtonsoft.Json;

namespace AICameraClient.Helper
{
    public static class GetIpSpeakerInfoHelper
    {
        /// <summary>
        /// One static instance, shared by every GetInfo call.
        /// </summary>
        private static readonly CameraCgiService m_cameraCgiService = new CameraCgiService();

        /// <summary>
        /// The returned task's result is whatever the behavior returns, which is null on any
        /// failure path. If the bulk send fails or is cancelled, reading responseListTask.Result
        /// inside the continuation rethrows, so the returned task fails instead of yielding null.
        /// </summary>
        public static Task<ExternalDeviceInfo> GetInfo(string addr, string userName, string password, CancellationTokenSource cancelToken, GetIpSpeakerInfoBehavior getIpSpeakerInfoBehavior)
        {
            // Order matters: the continuation indexes this list by position 0 to 4 to fill the
            // lookup dictionary, so a request added or reordered here must be mirrored there.
            var cgiRequestList = new List<CgiRequest>
            {
                GetDeviceInfoRequest(addr, userName, password),
                GetAudioFileRequest(addr, userName, password),
                GetTTSFileRequest(addr, userName, password),
                GetSpeakerRequest(addr, userName, password),
                GetGroupRequest(addr, userName, password)
            };

            return Task.Run(async () =>
            {
                // CGI 요청 벌크 전송
                return await m_cameraCgiService.GetCgiStringListBulk(cgiRequestList, cancelToken.Token, 5000);

            }).ContinueWith((responseListTask) =>
            {
                // These key strings are the ones OnConnectTestResponse looks up; a missing key
                // would throw KeyNotFoundException there.
                return getIpSpeakerInfoBehavior.OnConnectTestResponse(
                    responseListTask.Result, 
                    cancelToken.Token,
                    new Dictionary<string, CgiRequest>
                    {
                        ["DeviceInfoReq"] = cgiRequestList[0],
                        ["AudioFileReq"] = cgiRequestList[1],
                        ["TTSFileReq"] = cgiRequestList[2],
                        ["SpeakerReq"] = cgiRequestList[3],
                        ["GroupReq"] = cgiRequestList[4]
                    });

            }, TaskContinuationOptions.RunContinuationsAsynchronously);
        }

        /// <summary>
        /// ContentsFormat is left at its default here, unlike the other four requests, because its
        /// body is read as text lines of key=value pairs rather than deserialized as JSON.
        /// </summary>
        private static CgiRequest GetDeviceInfoRequest(string addr, string userName, string password)
        {
            return new CgiRequest
            {
                Ip = addr,
                Url = $"http://{addr}/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view",
                AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } },
            };
        }

        /// <summary>
        /// Audio, TTS, speaker and group requests ask for JSON, matching the JsonConvert
        /// deserialization applied to their bodies in OnConnectTestResponse.
        /// </summary>
        private static CgiRequest GetAudioFileRequest(string addr, string userName, string password)
        {
            return new CgiRequest
            {
                Ip = addr,
                Url = $"http://{addr}/stw-cgi/eventrules.cgi?msubmenu=audiooutfiles&action=view",
                AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } },
                ContentsFormat = ContentsFormat.Json
            };
        }

        private static CgiRequest GetTTSFileRequest(string addr, string userName, string password)
        {
            return new CgiRequest
            {
                Ip = addr,
                Url = $"http://{addr}/stw-cgi/eventrules.cgi?msubmenu=ttsfiles&action=view",
                AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } },
                ContentsFormat = ContentsFormat.Json
            };
        }

        private static CgiRequest GetSpeakerRequest(string addr, string userName, string password)
        {
            return new CgiRequest
            {
                Ip = addr,
                Url = $"http://{addr}/stw-cgi/system.cgi?msubmenu=registeredsubdevices&action=view",
                AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } },
                ContentsFormat = ContentsFormat.Json
            };
        }

        private static CgiRequest GetGroupRequest(string addr, string userName, string password)
        {
            return new CgiRequest
            {
                Ip = addr,
                Url = $"http://{addr}/stw-cgi/system.cgi?msubmenu=speakergroups&action=view",
                AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } },
                ContentsFormat = ContentsFormat.Json
            };
        }
    }

    /// <summary>
    /// Template for handling the bulk response: OnConnectTestResponse does all parsing and
    /// validation, while subclasses supply the failure hooks and the final construction step.
    /// </summary>
    public abstract class GetIpSpeakerInfoBehavior
    {
        protected abstract void WhenFailedGettingSuccessResponse();
        protected abstract void WhenFailedGettingAudioFileList();
        protected abstract void WhenFailedGettingTtsFileList();
        protected abstract ExternalDeviceInfo WhenAllProcessSuccessful(string macAddress, string addr, string userName, string password, WholeIpSpeakerInfoList wholeIpSpeakerInfoList);

        /// <summary>
        /// Returns null for a null or empty list, a null response, cancellation, an unsuccessful
        /// response, a missing MAC address, a null deserialized payload, or a response that matches
        /// none of the five requests. Exceptions from malformed JSON are not caught here. A list
        /// whose payload holds no items stays empty.
        /// </summary>
        public ExternalDeviceInfo OnConnectTestResponse(List<CgiResponse> cgiResponseList, CancellationToken ct, Dictionary<string, CgiRequest> reqRefDictionary)
        {

            if (cgiResponseList == null || cgiResponseList.Count == 0)
                return null;

            var strMacAddress = string.Empty;
            var ttsFiles = new List<TtsFile>(0);
            var audioFiles = new List<AudioFile>(0);
            var speakers = new List<IpSpeakerSpeaker>(0);
            var groups = new List<IpSpeakerGroup>(0);

            foreach (var cgiResponse in cgiResponseList)
            {
                // Cancellation is checked per response, so a cancel during the loop stops it
                // before any hook runs.
                if (cgiResponse == null || ct.IsCancellationRequested)
                    return null;

                if (!cgiResponse.Success)
                {
                    GenetecLogger.WriteLine($"Conection test failed {cgiResponse.Ip}" +
                                       $" 이유: {cgiResponse.ErrorStatus}");
                    // Checked again after logging, so a cancelled test never shows a failure
                    // message.
                    if (ct.IsCancellationRequested)
                        return null;

                    WhenFailedGettingSuccessResponse();
                    return null;
                }

                if(reqRefDictionary["DeviceInfoReq"] == cgiResponse.CgiRequest)
                {
                    // Substring skips the key's length from the start of the line, so the key is
                    // expected at the line's start: the line "ConnectedMACAddress=AB" gives "AB".
                    // The first matching line wins.
                    var lines = cgiResponse.Contents.Split(new[] { Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var line in lines)
                    {
                        if (line.Contains("ConnectedMACAddress="))
                        {
                            strMacAddress = line.Substring("ConnectedMACAddress=".Length);
                            break;
                        }
                    }

                    // A device-info body without the key, or with an empty value after it, ends
                    // with null and no hook is called.
                    if (string.Empty == strMacAddress)
                    {
                        return null;
                    }
                        
                }
                else if(reqRefDictionary["AudioFileReq"] == cgiResponse.CgiRequest)
                {
                    var audioFilesRes = JsonConvert.DeserializeObject<IpSpeakerAudioFiles>(cgiResponse.Contents);
                    if (audioFilesRes == null || audioFilesRes.AudioOutFiles == null)
                    {
                        WhenFailedGettingAudioFileList();
                        return null;
                    }
                    // A payload whose clip list is null is not a failure; audioFiles simply stays
                    // the empty list.
                    if (audioFilesRes.AudioOutFiles.AudioClips != null)
                        audioFiles = audioFilesRes.AudioOutFiles.AudioClips;
                }
                else if(reqRefDictionary["TTSFileReq"] == cgiResponse.CgiRequest)
                {
                    var ttsFilesRes = JsonConvert.DeserializeObject<IpSpeakerTtsFiles>(cgiResponse.Contents);
                    if (ttsFilesRes == null || ttsFilesRes.TTSFiles == null)
                    {
                        WhenFailedGettingTtsFileList();
                        return null;
                    }
                    if (ttsFilesRes.TTSFiles.TTSList != null)
                        ttsFiles = ttsFilesRes.TTSFiles.TTSList;
                }
                else if(reqRefDictionary["SpeakerReq"] == cgiResponse.CgiRequest)
                {
                    var speakerRes = JsonConvert.DeserializeObject<IpSpeakerSpeakers>(cgiResponse.Contents);
                    if (speakerRes == null || speakerRes.Device == null)
                    {
                        // Speaker and group parse failures also go through
                        // WhenFailedGettingTtsFileList, the same hook the TTS branch uses.
                        WhenFailedGettingTtsFileList();
                        return null;
                    }
                    speakers = speakerRes.Device;
                }
                else if(reqRefDictionary["GroupReq"] == cgiResponse.CgiRequest)
                {
                    var groupRes = JsonConvert.DeserializeObject<IpSpeakerGroups>(cgiResponse.Contents);
                    if (groupRes == null || groupRes.Group == null)
                    {
                        WhenFailedGettingTtsFileList();
                        return null;
                    }
                    groups = groupRes.Group;
                }
                else
                {
                    // A response whose request matches none of the five stored requests ends with
                    // null and no hook.
                    return null;
                }
            }

            // All five requests were built with the same address and account, so the first
            // response stands for all of them.
            var addr = cgiResponseList[0].Ip;
            var userName = cgiResponseList[0].AccountInfo.Id;
            var password = cgiResponseList[0].AccountInfo.Password;
            var wholeIpSpeakerInfoList = new WholeIpSpeakerInfoList { AudioFiles = audioFiles, TtsFiles = ttsFiles, Speakers = speakers, Groups = groups };
            return WhenAllProcessSuccessful(strMacAddress, addr, userName, password, wholeIpSpeakerInfoList);
        }
    }
    /// <summary>
    /// Behavior for adding a speaker: each of the three failure hooks shows the same localized
    /// failure message, marshalled onto the UI thread through DispatcherService.
    /// </summary>
    public class WhenAddingIpSpeakerBehavior: GetIpSpeakerInfoBehavior
    {
        /// <summary>
        /// Static initializer, so the text is resolved once, in the language active when the type
        /// is first used.
        /// </summary>
        private static string m_msgFailAddUnit = Language.GetInstance().GetText("IDS_CMS_FAIL_ADD_UNIT");

        protected override void WhenFailedGettingSuccessResponse()
        {
            DispatcherService.Invoke(() =>
            {
                CustomMessageWindow.Show(m_msgFailAddUnit, string.Empty, EMessageType.Information, null);
            });
        }

        protected override void WhenFailedGettingAudioFileList()
        {
            DispatcherService.Invoke(() =>
            {
                CustomMessageWindow.Show(m_msgFailAddUnit, string.Empty, EMessageType.Information, null);
            });
        }

        protected override void WhenFailedGettingTtsFileList()
        {
            DispatcherService.Invoke(() =>
            {
                CustomMessageWindow.Show(m_msgFailAddUnit, string.Empty, EMessageType.Information, null);
            });
        }

        protected override ExternalDeviceInfo WhenAllProcessSuccessful(string macAddress, string addr, string userName, string password, WholeIpSpeakerInfoList wholeIpSpeakerInfoList)
        {
            return ExternalDeviceInfoHelper.CreateNew(macAddress, addr, userName, password, wholeIpSpeakerInfoList);
        }
    }

    /// <summary>
    /// Behavior for viewing a speaker: failures show nothing, and the caller sees only the null
    /// result.
    /// </summary>
    public class WhenViewingIpSpeakerBehavior : GetIpSpeakerInfoBehavior
    {
        protected override void WhenFailedGettingSuccessResponse()
        {
            // nothing
        }

        protected override void WhenFailedGettingAudioFileList()
        {
            // nothing
        }

        protected override void WhenFailedGettingTtsFileList()
        {
            // nothing
        }

        protected override ExternalDeviceInfo WhenAllProcessSuccessful(string macAddress, string addr, string userName, string password, WholeIpSpeakerInfoList wholeIpSpeakerInfoList)
        {
            return ExternalDeviceInfoHelper.CreateNew(macAddress, addr, userName, password, wholeIpSpeakerInfoList);
        }
    }
    
}

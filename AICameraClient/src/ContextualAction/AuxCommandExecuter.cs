/*
 * Turns a resolved AuxRequestInfo into one HTTP CGI call to the camera and runs it on the thread
 * pool. Each method reads the address, credentials and channel on the calling thread. It then
 * builds a CgiRequest with a fresh Guid and a URL whose query values come from
 * BehaviorCategory.BehaviorKind, and sends it through one shared CameraCgiService.
 * RequestEventSourceCgi and RequestMediaCgi choose a builder or a value from the kind. For a kind
 * they do not handle, they return an already completed Task and send nothing. Callers get a Task
 * that completes when the send does; the return type exposes no response text.
 */
using AICameraClient.Model;
using AICameraCommon.Network;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace AICameraClient.ContextualAction
{
    public static class AuxCommandExecuter
    {
        /// <summary>
        /// One instance is shared by every request below, including requests that run at the same
        /// time on pool threads.
        /// </summary>
        private static CameraCgiService m_cameraCgiService = new CameraCgiService();

        /// <summary>
        /// Sends the kind's enum name as the aux Command, e.g. HeaterOn gives
        /// "...&amp;Command=HeaterOn".
        /// </summary>
        public static Task RequestPtzControlCgi(AuxRequestInfo auxRequestInfo)
        {
            var addr = auxRequestInfo.Address;
            var userName = auxRequestInfo.UserName;
            var password = auxRequestInfo.Password;
            // Parsed before Task.Run, so a malformed DeviceId throws from this call itself rather
            // than faulting the returned Task; the same holds in every method below.
            uint channel = GetChannel(auxRequestInfo);

            return Task.Run(async () =>
            {
                var cgiRequest = new CgiRequest
                {
                    Guid = System.Guid.NewGuid(),
                    Ip = addr,
                    Url = $"http://{addr}/stw-cgi/ptzcontrol.cgi?msubmenu=aux&action=control&Channel={channel}&Command={auxRequestInfo.BehaviorCategory.BehaviorKind.ToString()}",
                    AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } }
                };
                // The async lambda awaits the send, so the Task from Task.Run completes only after
                // the request finishes or fails. new CancellationToken() is the default token,
                // which can never be cancelled.
                await m_cameraCgiService.GetCgiString(cgiRequest, new System.Threading.CancellationToken(), 2000);

            });
        }
        /// <summary>
        /// Sends the kind's enum name as the focus Mode, e.g. SimpleFocus gives
        /// "...&amp;Mode=SimpleFocus".
        /// </summary>
        public static Task RequestImageCgi(AuxRequestInfo auxRequestInfo)
        {
            var addr = auxRequestInfo.Address;
            var userName = auxRequestInfo.UserName;
            var password = auxRequestInfo.Password;
            uint channel = GetChannel(auxRequestInfo);

            return Task.Run(() =>
            {
                var cgiRequest = new CgiRequest
                {
                    Guid = System.Guid.NewGuid(),
                    Ip = addr,
                    Url = $"http://{addr}/stw-cgi/image.cgi?msubmenu=focus&action=control&Channel={channel}&Mode={auxRequestInfo.BehaviorCategory.BehaviorKind.ToString()}",
                    AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } }
                };
                // Returning the inner Task lets Task.Run unwrap it, so the result tracks the
                // request in the same way as the awaited form above.
                return m_cameraCgiService.GetCgiString(cgiRequest, new System.Threading.CancellationToken(), 2000);
            });
        }

        /// <summary>
        /// Both tracking kinds go to RequestTrackingCgi and both temperature overlay kinds go to
        /// RequestTemperatureOverlayCgi.
        /// </summary>
        public static Task RequestEventSourceCgi(AuxRequestInfo auxRequestInfo)
        {
            // This is the result for every other kind: a Task that has already completed, with no
            // request sent.
            var cgiRequestTask = Task.CompletedTask;
            switch (auxRequestInfo.BehaviorCategory.BehaviorKind)
            {
                case BehaviorKind.AutoTrackingOff:
                case BehaviorKind.AutoTrackingOn:
                    cgiRequestTask = RequestTrackingCgi(auxRequestInfo);
                    break;
                case BehaviorKind.TemperatureOverlayOff:
                case BehaviorKind.TemperatureOverlayOn:
                    cgiRequestTask = RequestTemperatureOverlayCgi(auxRequestInfo);
                    break;
            }

            return cgiRequestTask;
        }

        public static Task RequestMediaCgi(AuxRequestInfo auxRequestInfo)
        {
            var addr = auxRequestInfo.Address;
            var userName = auxRequestInfo.UserName;
            var password = auxRequestInfo.Password;
            uint channel = GetChannel(auxRequestInfo);

            // MetadataShareOn maps to Mode=All and MetadataShareOff maps to Mode=Off; any other
            // kind returns a completed Task and sends nothing.
            string metadataShareEnable = "";
            if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.MetadataShareOn)
            {
                metadataShareEnable = "All";
            }
            else if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.MetadataShareOff)
            {
                metadataShareEnable = "Off";
            }
            else return Task.CompletedTask;

            return Task.Run(() =>
            {
                var cgiRequest = new CgiRequest
                {
                    Guid = System.Guid.NewGuid(),
                    Ip = addr,
                    Url = $"http://{addr}/stw-cgi/media.cgi?msubmenu=metadatashare&action=set&Mode={metadataShareEnable}",
                    AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } }
                };
                return m_cameraCgiService.GetCgiString(cgiRequest, new System.Threading.CancellationToken(), 2000);
            });
        }

        private static Task RequestTrackingCgi(AuxRequestInfo auxRequestInfo)
        {
            var addr = auxRequestInfo.Address;
            var userName = auxRequestInfo.UserName;
            var password = auxRequestInfo.Password;
            uint channel = GetChannel(auxRequestInfo);

            // AutoTrackingOn maps to Enable=True and AutoTrackingOff to Enable=False for the
            // parsed Channel. The fallback branch cannot be reached through
            // RequestEventSourceCgi's switch, the only caller of this private method.
            string trackingEnable = "";
            if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.AutoTrackingOn)
            {
                trackingEnable = "True";
            }
            else if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.AutoTrackingOff)
            {
                trackingEnable = "False";
            }
            else return Task.CompletedTask;

            return Task.Run(() =>
            {
                var cgiRequest = new CgiRequest
                {
                    Guid = System.Guid.NewGuid(),
                    Ip = addr,
                    Url = $"http://{addr}/stw-cgi/eventsources.cgi?msubmenu=autotracking&action=set&Channel={channel}&Enable={trackingEnable}",
                    AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } }
                };
                return m_cameraCgiService.GetCgiString(cgiRequest, new System.Threading.CancellationToken(), 2000);
            });
        }

        private static Task RequestTemperatureOverlayCgi(AuxRequestInfo auxRequestInfo)
        {
            var addr = auxRequestInfo.Address;
            var userName = auxRequestInfo.UserName;
            var password = auxRequestInfo.Password;
            uint channel = GetChannel(auxRequestInfo);

            string temperatureOverlayEnable = "";
            // TemperatureOverlayOn sets EnableOverlay=True and TemperatureOverlayOff sets it to
            // False on the bodytemperaturedetection submenu.
            if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.TemperatureOverlayOn)
            {
                temperatureOverlayEnable = "True";
            }
            else if (auxRequestInfo.BehaviorCategory.BehaviorKind == BehaviorKind.TemperatureOverlayOff)
            {
                temperatureOverlayEnable = "False";
            }
            else return Task.CompletedTask;

            return Task.Run(() =>
            {
                var cgiRequest = new CgiRequest
                {
                    Guid = System.Guid.NewGuid(),
                    Ip = addr,
                    Url = $"http://{addr}/stw-cgi/eventsources.cgi?msubmenu=bodytemperaturedetection&action=set&EnableOverlay={temperatureOverlayEnable}",
                    AccountInfoList = new List<AccountInfo> { new AccountInfo { Id = userName, Password = password } }
                };
                return m_cameraCgiService.GetCgiString(cgiRequest, new System.Threading.CancellationToken(), 2000);
            });
        }

        /// <summary>
        /// Reads characters 6 and 7 of DeviceId's string form as a two-digit hex number. For
        /// example, "12345603-..." gives "03" and channel 3, while "1234560A-..." gives 10. A
        /// string shorter than 8 characters throws ArgumentOutOfRangeException, and non-hex
        /// characters throw FormatException.
        /// </summary>
        private static uint GetChannel(AuxRequestInfo auxRequestInfo)
        {
            return uint.Parse(auxRequestInfo.DeviceId.ToString().Substring(6, 2), NumberStyles.HexNumber);
        }
    }
}

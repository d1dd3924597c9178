using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AICameraClient.AICameraReport.Filter;
using AICameraClient.ConfigPage;
using AICameraClient.ContextualAction;
using AICameraClient.Helper;
using AICameraClient.Model;
using AICameraClient.Service;
using AICameraCommon;
using AICameraCommon.Filters;
using AICameraCommon.Utils;
using CameraStandIn;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.ContextualAction;
using Genetec.Sdk.Workspace.Pages.Contents;
using Xunit;
using static AICamera.Tests.CameraData;

namespace AICamera.Tests
{
    /// <summary>
    /// The client's logic that runs without WPF, on the SDK stand-in and the camera stand-in.
    /// </summary>
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// The tests pass admin and secret as credentials. The add-camera test relies on the
        /// password "wrong" failing against this camera.
        /// </summary>
        private readonly StandInCamera m_camera = new StandInCamera("admin", "secret");
        private readonly Engine m_engine = new Engine();
        private readonly Camera m_cameraEntity;
        private readonly Role m_role;

        public ClientTests()
        {
            var unit = m_engine.AddEntity(new VideoUnit(Guid.NewGuid(), "unit", m_camera.Address));
            m_cameraEntity = m_engine.AddEntity(new Camera(new Guid("1234560a-0000-4000-8000-000000000000"), "Gate", unit.Guid));
            // The role's SpecificConfiguration, set by some tests, holds a serialized
            // PluginConfig. Setting it notifies the engine through the Role stub.
            m_role = m_engine.AddEntity(new Role(Guid.NewGuid(), "AI", RoleType.Plugin, Globals.AICameraPluginGuid));
        }

        public void Dispose()
        {
            m_camera.Dispose();
        }

        [Fact]
        public void AuxCommandsSendTheirCgiOnTheDevicesChannel()
        {
            AuxRequestInfo Request(IBehaviorCategory category) => new AuxRequestInfo
            {
                DeviceId = m_cameraEntity.Guid,
                Address = m_camera.Address,
                UserName = "admin",
                Password = "secret",
                BehaviorCategory = category
            };

            // It notes how many requests the camera has already recorded, starts the command and
            // returns the first request recorded after that point. The assertion is therefore on
            // the path this command sent, not on an earlier one.
            string Sent(Func<AuxRequestInfo, Task> request, IBehaviorCategory category)
            {
                var count = m_camera.Requests.Count;
                // The returned task is not awaited; WaitFor covers the time the request takes to
                // arrive.
                request(Request(category));
                return WaitFor(() => m_camera.Requests.Skip(count).FirstOrDefault());
            }

            // The PTZ and image commands carry Channel=10. The metadata share commands carry no
            // channel and map On to Mode=All and Off to Mode=Off.
            Assert.Equal("/stw-cgi/ptzcontrol.cgi?msubmenu=aux&action=control&Channel=10&Command=HeaterOn",
                Sent(AuxCommandExecuter.RequestPtzControlCgi, new PTZSupportGroup { BehaviorKind = BehaviorKind.HeaterOn }));
            Assert.Equal("/stw-cgi/image.cgi?msubmenu=focus&action=control&Channel=10&Mode=SimpleFocus",
                Sent(AuxCommandExecuter.RequestImageCgi, new ImageGroup { BehaviorKind = BehaviorKind.SimpleFocus }));
            Assert.Equal("/stw-cgi/media.cgi?msubmenu=metadatashare&action=set&Mode=All",
                Sent(AuxCommandExecuter.RequestMediaCgi, new MediaGroup { BehaviorKind = BehaviorKind.MetadataShareOn }));
            Assert.Equal("/stw-cgi/media.cgi?msubmenu=metadatashare&action=set&Mode=Off",
                Sent(AuxCommandExecuter.RequestMediaCgi, new MediaGroup { BehaviorKind = BehaviorKind.MetadataShareOff }));
        }

        [Fact]
        public void AuxLabelsJoinTheCommandAndItsState()
        {
            // The heater label joins command and state, while the wiper label is only "Wiper", and
            // an undefined kind gives an empty string.
            Assert.Equal("Heater On", BehaviorKind.HeaterOn.GetMultiLangText());
            Assert.Equal("Wiper", BehaviorKind.WiperOn.GetMultiLangText());
            Assert.Equal(string.Empty, BehaviorKind.UnDefined.GetMultiLangText());
        }

        [Fact]
        public async Task IpSpeakerAnswersMakeADeviceAndOneFailureMakesNone()
        {
            // The device info answer is line-based Key=Value text, while the other four answers
            // are JSON.
            m_camera.SetContents("/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view", "Model=Speaker" + Environment.NewLine + "ConnectedMACAddress=00:11:22:33:44:55");
            m_camera.SetContents("/stw-cgi/eventrules.cgi?msubmenu=audiooutfiles&action=view", "{\"AudioOutFiles\":{\"AudioClips\":[{\"Name\":\"chime\"}]}}");
            m_camera.SetContents("/stw-cgi/eventrules.cgi?msubmenu=ttsfiles&action=view", "{\"TTSFiles\":{\"TTSList\":[{\"Name\":\"welcome\"}]}}");
            m_camera.SetContents("/stw-cgi/system.cgi?msubmenu=registeredsubdevices&action=view", "{\"Device\":[{\"Id\":1,\"Ip\":\"10.0.0.5\",\"Name\":\"Hall\"},{\"Id\":2,\"Ip\":\"10.0.0.6\",\"Name\":\"Door\"}]}");
            // DeviceIds ends with a comma. The check below expects exactly "1" and "2" as the
            // group's children, so the empty entry after the comma is dropped.
            m_camera.SetContents("/stw-cgi/system.cgi?msubmenu=speakergroups&action=view", "{\"Group\":[{\"Id\":\"g1\",\"Name\":\"All\",\"DeviceIds\":\"1,2,\"}]}");

            var device = await GetIpSpeakerInfoHelper.GetInfo(m_camera.Address, "admin", "secret", new CancellationTokenSource(), new WhenViewingIpSpeakerBehavior());

            Assert.Equal("00:11:22:33:44:55", device.MACAddr);
            // The device keeps the account encrypted; DecryptPassword recovers "admin".
            Assert.Equal("admin", StrongPW.DecryptPassword(device.UserId));
            // The targets list the two speakers in the answer's order, then the group, which is
            // why the group sits at index 2.
            Assert.Equal(new[] { "Hall", "Door", "All" }, device.OutputTargets.Select(t => t.Name));
            Assert.Equal(new[] { "1", "2" }, device.OutputTargets[2].Children);
            Assert.Equal(new[] { SoundSourceKind.SoundSourceKindFile, SoundSourceKind.SoundSourceKindTTS }, device.Sounds.Select(s => s.SoundSourceKind).ToArray());

            // An answer with no Group makes GetInfo give null, so one failed request yields no
            // device rather than a partial one.
            m_camera.SetContents("/stw-cgi/system.cgi?msubmenu=speakergroups&action=view", "{}");
            Assert.Null(await GetIpSpeakerInfoHelper.GetInfo(m_camera.Address, "admin", "secret", new CancellationTokenSource(), new WhenViewingIpSpeakerBehavior()));
        }

        [Fact]
        public void KeywordShowsMatchingRowsAndChecksFollowManufacturers()
        {
            var hyundai = new FFManufacturerItem { Name = "Hyundai" };
            hyundai.LstFFModel.AddRange(new[] { new FFModelItem { Name = "Sonata", Manufacturer = "Hyundai" }, new FFModelItem { Name = "Avante", Manufacturer = "Hyundai" } });
            var kia = new FFManufacturerItem { Name = "Kia" };
            // Setting IsViewOnlyManufacturer on the view model before SetListItem passes it on to
            // each manufacturer, as the next assertion checks.
            var vm = new KeywordItemSelectionPopupViewModel { IsViewOnlyManufacturer = true };
            vm.SetListItem(new List<FFManufacturerItem> { hyundai, kia });
            Assert.True(hyundai.IsViewOnlyManufacturer && kia.IsViewOnlyManufacturer);

            // "SON" finds "Sonata" regardless of case. Hyundai stays visible through that model,
            // while Kia, which has no model, is hidden.
            vm.Keyword = "SON";
            Assert.True(hyundai.IsVisible);
            Assert.False(kia.IsVisible);
            Assert.Equal(new[] { true, false }, hyundai.LstFFModel.Select(m => m.IsVisible));

            // Checking one of Hyundai's two models leaves Hyundai indeterminate (null). Only the
            // checked model is listed, and Kia is listed as a manufacturer because it has no
            // models.
            hyundai.LstFFModel[1].IsChecked = true;
            kia.IsChecked = true;
            Assert.Null(hyundai.IsChecked);
            Assert.Equal(new[] { "Avante" }, vm.LstCheckedFFModel.Select(m => m.Name));
            Assert.Equal(new[] { "Kia" }, vm.LstCheckedManufacturer.Select(m => m.Name));

            // Checking a manufacturer checks all of its models, in list order.
            hyundai.IsChecked = true;
            Assert.Equal(new[] { "Sonata", "Avante" }, vm.LstCheckedFFModel.Select(m => m.Name));
            vm.ClearExecute();
            Assert.Empty(vm.LstCheckedFFModel);
            Assert.Empty(vm.LstCheckedManufacturer);
        }

        [Fact]
        public void FilterSetThroughTheViewModelComesBackFromItsSerializedForm()
        {
            var vm = new AICameraReportFilterViewModel();
            var changed = new List<string>();
            // This records the name of every property change the setters raise.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            vm.IsCheckedVehicle = true;
            vm.IsCheckedVehicleTruck = true;
            // The vehicle color is a bit mask: 1 << 2 is 4, which comes back as 4UL.
            vm.IsCheckedVehicleColor = 1 << 2;
            // The plate list comes back as "12GA3456, 34NA": the space after 34NA and the empty
            // entry after the last comma are dropped.
            vm.FFPlates = "12GA3456, 34NA ,";
            vm.FFCountries = "KR";
            vm.FFModelPicker.LstDisplayItem.Single(m => m.Name == "Kia").LstFFModel.Single(m => m.Name == "K5").IsChecked = true;
            vm.LstCameraGuid = new List<Guid> { m_cameraEntity.Guid };
            // Hitmaps are kept per camera and come back as two parallel lists, camera Guid strings
            // and hitmap strings.
            vm.SetHitmaps(new Dictionary<Guid, string> { [m_cameraEntity.Guid] = "AAAA" });
            Assert.Contains(nameof(vm.IsCheckedVehicleTruck), changed);

            // Only AICameraReportFilter survives the XmlSerializer round trip, so every restored
            // property below is rebuilt from that object alone.
            var restored = new AICameraReportFilterViewModel
            {
                AICameraReportFilter = SerializationHelper.DeserializeFromString<AICameraReportFilter>(SerializationHelper.SerializeToString(vm.AICameraReportFilter))
            };

            Assert.True(restored.IsCheckedVehicle && restored.IsCheckedVehicleTruck && !restored.IsCheckedVehicleBus);
            Assert.Equal(4UL, restored.IsCheckedVehicleColor);
            Assert.Equal("12GA3456, 34NA", restored.FFPlates);
            Assert.Equal("KR", restored.FFCountries);
            // The picker shows the restored models only after CheckFFModelPicker;
            // FFManufacturerModels then gives "K5".
            restored.CheckFFModelPicker();
            Assert.Equal(new[] { "K5" }, restored.FFModelPicker.LstCheckedFFModel.Select(m => m.Name));
            Assert.Equal("K5", restored.FFManufacturerModels);
            Assert.Equal(new[] { m_cameraEntity.Guid }, restored.LstCameraGuid);
            Assert.Equal(new[] { m_cameraEntity.Guid.ToString() }, restored.AICameraReportFilter.lstCamGuidForHitmap);
            Assert.Equal(new[] { "AAAA" }, restored.AICameraReportFilter.lstHitmap);
        }

        [Fact]
        public void TileActionsFindTheActivatedCamerasAuxCommands()
        {
            // AuxCommands ends with a comma, and the expected list has two entries, so the empty
            // entry is dropped.
            var config = PluginConfig.GetDefaultConfig();
            config.lstActivateCamera.Add(new CameraInfo
            {
                Guid = m_cameraEntity.Guid,
                UserId = StrongPW.EncryptPassword("admin"),
                Password = StrongPW.EncryptPassword("secret"),
                AuxCommands = "HeaterOn,HeaterOff,"
            });
            m_role.SpecificConfiguration = SerializationHelper.SerializeToString(config);
            var workspace = new Workspace(m_engine);
            // The context is a tile whose current content is video of the given camera.
            TileContextualActionContext Tile(Guid camera) => new TileContextualActionContext(new TileState { Content = new ContentGroup { Current = new VideoContent(camera) } });

            Assert.True(AuxInfomationProvider.GetAuxCommands(Tile(m_cameraEntity.Guid), workspace, out var auxCommands));
            Assert.Equal(new[] { "HeaterOn", "HeaterOff" }, auxCommands);
            // The password comes back as plain "secret", although the configuration stores it
            // encrypted with EncryptPassword.
            Assert.True(AuxInfomationProvider.GetAuxRequestInfo(new PTZSupportGroup(), Tile(m_cameraEntity.Guid), out var requestInfo));
            Assert.Equal(m_camera.Address, requestInfo.Address);
            Assert.Equal("secret", requestInfo.Password);
            // A camera not in lstActivateCamera gives false.
            Assert.False(AuxInfomationProvider.GetAuxCommands(Tile(Guid.NewGuid()), workspace, out _));
        }

        [Fact]
        public async Task AddCameraTestGivesAnEncryptedAccountOnlyWhenTheCameraAcceptsIt()
        {
            m_camera.SetContents("/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view", "Model=AI");
            // Of the four true attributes, only HeaterOn and MetadataShareOn reach AuxCommands
            // below. WiperOn is false, and ObjectDetection, though true, is not among them.
            m_camera.SetContents("/stw-cgi/attributes.cgi/attributes",
                "<attributes><channel><attribute name=\"HeaterOn\" value=\"True\"/><attribute name=\"WiperOn\" value=\"False\"/>" +
                "<attribute name=\"MetadataShareOn\" value=\"True\"/><attribute name=\"ObjectDetection\" value=\"True\"/></channel></attributes>");
            var tested = new List<CameraInfo>();
            var vm = new AddCameraViewModel(m_engine);
            // The completion callback collects each camera that passes the test. The view model
            // lists the engine's one camera, which is then checked for testing.
            vm.Init(new AddCameraViewModelInitModel { Mode = AddCameraViewModelMode.Add, RegisteredCameras = new List<CameraInfo>(), CameraConnectionTestCompleted = tested.Add });
            vm.Cameras.Single().IsChecked = true;
            vm.InputUserName = "admin";
            vm.InputPassword = "wrong";

            // With the wrong password the callback is never called, and the camera is marked
            // Failed.
            await vm.TestConnectionAsync();
            Assert.Empty(tested);
            Assert.Equal(CameraConnectionStatus.Failed, vm.Cameras.Single().ConnectionStatus);

            vm.InputPassword = "secret";
            // The RTSP port text "8554" becomes 8554u in the camera info.
            vm.InputRtspPort = "8554";
            await vm.TestConnectionAsync();
            var cameraInfo = tested.Single();
            Assert.Equal(m_cameraEntity.Guid, cameraInfo.Guid);
            // The account is encrypted in the client's scheme, read back with
            // DecryptPasswordForClient rather than the DecryptPassword used for the speaker's
            // account.
            Assert.Equal("admin", StrongPW.DecryptPasswordForClient(cameraInfo.UserId));
            Assert.Equal("secret", StrongPW.DecryptPasswordForClient(cameraInfo.Password));
            Assert.Equal(8554u, cameraInfo.RtspPort);
            Assert.Equal("HeaterOn,MetadataShareOn", cameraInfo.AuxCommands);
            Assert.True(vm.CanClose);
        }

        [Fact]
        public void ClientServiceForwardsOnlyThePluginsCustomEvents()
        {
            var config = PluginConfig.GetDefaultConfig();
            config.CustomEventId = 4242;
            m_role.SpecificConfiguration = SerializationHelper.SerializeToString(config);
            var workspace = new Workspace(m_engine);
            var service = new GenetecClientService();
            // Registering calls the service's Initialize with this workspace.
            workspace.Services.Register(service);
            var forwarded = new List<CEMessage>();
            service.NotificationCustomEvent += (s, e) => forwarded.Add(e.Message);

            m_engine.LogOn(new User(Guid.NewGuid(), "operator"));
            var message = SerializationHelper.SerializeToString(new CEMessage { EventType = "Person", CameraGuid = m_cameraEntity.Guid });
            // Raising the event inside the waited condition repeats it until the service has
            // forwarded one. A raise that comes before the service is listening therefore does not
            // leave the test waiting.
            WaitFor(() =>
            {
                m_engine.ActionManager.RaiseCustomEvent(4242, m_cameraEntity.Guid, message);
                return forwarded.Count > 0;
            });
            // Id 7 is not the configured 4242. The count check below shows that such an event adds
            // nothing.
            m_engine.ActionManager.RaiseCustomEvent(7, m_cameraEntity.Guid, message);

            Assert.Equal("Person", forwarded.First().EventType);
            Assert.Equal(m_cameraEntity.Guid, forwarded.First().CameraGuid);
            var count = forwarded.Count;
            m_engine.ActionManager.RaiseCustomEvent(7, m_cameraEntity.Guid, message);
            Assert.Equal(count, forwarded.Count);
        }
    }
}

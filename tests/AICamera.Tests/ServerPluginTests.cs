using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AICameraClient.AICameraReport.Filter;
using AICameraCommon;
using AICameraCommon.Filters;
using AICameraCommon.Models;
using AICameraCommon.Utils;
using AICameraServer;
using AICameraServer.Persistence;
using CameraStandIn;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Queries;
using SdkWrapper;
using Xunit;
using static AICamera.Tests.CameraData;

namespace AICamera.Tests
{
    /// <summary>
    /// The plugin as the host runs it: started on a stand-in engine for its role.
    /// </summary>
    public class ServerPluginTests : IDisposable
    {
        private readonly StandInCamera m_camera = new StandInCamera("admin", "secret");
        private readonly Engine m_engine = new Engine();
        private readonly AICameraPlugin m_plugin = new AICameraPlugin();
        private readonly Role m_role;
        private readonly Camera m_cameraEntity;
        /// <summary>
        /// A random port per test instance gives each test its own stream URL in
        /// SsmSdkWrapper.OpenStreamUrls, a static list every test reads.
        /// </summary>
        private readonly uint m_rtspPort = (uint)new Random().Next(20000, 30000);

        public ServerPluginTests()
        {
            m_camera.SetContents(EventSourceSupport, ObjectDetection("True"));
            m_camera.SetContents(ImageTypeSupport, "ImageType=Object");
            var unit = m_engine.AddEntity(new VideoUnit(Guid.NewGuid(), "unit", m_camera.Address));
            m_cameraEntity = m_engine.AddEntity(new Camera(Guid.NewGuid(), "Gate", unit.Guid));
            m_role = m_engine.AddEntity(new Role(Guid.NewGuid(), "AI", RoleType.Plugin, Globals.AICameraPluginGuid));
        }

        public void Dispose()
        {
            m_engine.StopPlugin(m_plugin);
            m_camera.Dispose();
        }

        private string Url => $"rtsp://127.0.0.1:{m_rtspPort}/";

        /// <summary>
        /// Creates a fresh store on each access, over the folder Events/&lt;role GUID&gt; beside
        /// the plugin assembly. The role GUID is new for each test, so no test sees another test's
        /// events.
        /// </summary>
        private EventStore Store => new EventStore(Path.Combine(Path.GetDirectoryName(typeof(AICameraPlugin).Assembly.Location), "Events", m_role.Guid.ToString()));

        private void Configure(params Camera[] cameras)
        {
            // Each call starts from the default config, so Configure() with no cameras leaves the
            // activated list empty.
            var config = PluginConfig.GetDefaultConfig();
            config.lstActivateCamera.AddRange(cameras.Select(c => new CameraInfo
            {
                Guid = c.Guid,
                UserId = StrongPW.EncryptPassword("admin"),
                Password = StrongPW.EncryptPassword("secret"),
                RtspPort = m_rtspPort
            }));
            // Setting SpecificConfiguration hands the plugin its configuration. This also works
            // while the plugin is running, as the first test's second Configure call shows.
            m_role.SpecificConfiguration = SerializationHelper.SerializeToString(config);
        }

        [Fact]
        public void StartedPluginStoresAndAnnouncesEventsAndClosesRemovedCameras()
        {
            Configure(m_cameraEntity);
            var announced = new List<CustomEventReceivedEventArgs>();
            m_engine.AddToEventFilter(new List<EventType> { EventType.CustomEvent });
            m_engine.EventReceived += (s, e) => announced.Add((CustomEventReceivedEventArgs)e);

            m_engine.StartPlugin(m_plugin, m_role.Guid);
            Assert.Contains(Url, SsmSdkWrapper.OpenStreamUrls);

            SsmSdkWrapper.SendMetaImage(Url, 4, Jpeg(200, 100));
            // A fixed pause lets the snapshot be stored before its metadata arrives.
            System.Threading.Thread.Sleep(300);
            SsmSdkWrapper.SendMeta(Url, Frame(DateTime.UtcNow, CameraData.Object(4, "Human", WomanWithBag, 1700000000000)));

            // Loads the whole time range and expects at most one stored event.
            var stored = WaitFor(() => Store.Load(DateTime.MinValue, DateTime.MaxValue).SingleOrDefault());
            Assert.Equal("Person", stored.EventType);
            Assert.Equal(m_cameraEntity.Guid, stored.CameraName);
            var announcement = WaitFor(() => announced.SingleOrDefault());
            // The announcement uses the default config's CustomEventId. Its Message is a
            // serialized CEMessage that carries the stored event's CustomTag.
            Assert.Equal(PluginConfig.GetDefaultConfig().CustomEventId, announcement.CustomEventId);
            var message = SerializationHelper.DeserializeFromString<CEMessage>(announcement.Message);
            Assert.Equal(stored.CustomTag, message.CustomTag);

            // Reconfiguring the running plugin without the camera must close that camera's stream.
            Configure();
            Assert.DoesNotContain(Url, SsmSdkWrapper.OpenStreamUrls);
        }

        [Fact]
        public void ActivatedCameraThatIsNotAnAICameraGetsNoStream()
        {
            // With detection reported off, the camera is activated in the config but must get no
            // stream.
            m_camera.SetContents(EventSourceSupport, ObjectDetection("False"));
            Configure(m_cameraEntity);

            m_engine.StartPlugin(m_plugin, m_role.Guid);

            Assert.DoesNotContain(Url, SsmSdkWrapper.OpenStreamUrls);
        }

        #region Report

        private static readonly DateTime Noon = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Writes an event straight to the store, bypassing the stream and the module. The camera
        /// defaults to the test camera, the time to Noon and the path to an empty hitmap.
        /// </summary>
        private AICameraMetadata Seed(string type, string tag, Guid? camera = null, DateTime? time = null, ObjHitmap path = null)
        {
            var aiMeta = new AICameraMetadata
            {
                CameraName = camera ?? m_cameraEntity.Guid,
                EventType = type,
                EventTime = time ?? Noon,
                CustomTag = tag,
                Hitmap = (path ?? new ObjHitmap()).GetBase64(),
                Snapshot = Convert.ToBase64String(Jpeg(20, 10))
            };
            Store.Save(aiMeta);
            return aiMeta;
        }

        private List<string> Report(AICameraReportFilter filter, DateTime? from = null, DateTime? to = null)
        {
            // The rows' CustomTag column holds readable text, not the hex tag that was saved. For
            // example, PersonTag(1, 4) reads "Person: Male, top Red".
            var query = (CustomQuery)m_engine.ReportManager.CreateReportQuery(ReportType.Custom);
            query.CustomReportId = Globals.AICameraReportGUID;
            // A null filter is sent as no filter data, and it returns every stored event in the
            // time range.
            query.FilterData = filter == null ? null : SerializationHelper.SerializeToString(filter);
            query.StartTimeUtc = from ?? DateTime.MinValue;
            query.EndTimeUtc = to ?? DateTime.MaxValue;
            return query.Query().Data.Rows.Cast<DataRow>().Select(r => (string)r["CustomTag"]).ToList();
        }

        /// <summary>
        /// Only Gender and UpColor1 are set; every other person_v1 field keeps its default. A
        /// colour of 0 adds no colour text, as the area test's "Person: Male" shows.
        /// </summary>
        private static string PersonTag(ulong gender, ulong upColor) =>
            new person_v1 { Gender = gender, UpColor1 = upColor }.GetUInt64().ToString("X");

        [Fact]
        public void ReportSelectsByTimeCameraAndClass()
        {
            Configure();
            m_engine.StartPlugin(m_plugin, m_role.Guid);
            Seed("Person", PersonTag(1, 4));
            Seed("Vehicle", new vehicle_v1 { Type = 3 }.GetUInt64().ToString("X"), time: Noon.AddHours(1));
            Seed("Face", new face_v1 { Age = 2 }.GetUInt64().ToString("X"), camera: Guid.NewGuid());

            // Without a filter all three events come back in the order they were saved, not by
            // event time. Vehicle Type 3 reads Truck and face Age 2 reads Adult.
            Assert.Equal(new[] { "Person: Male, top Red", "Vehicle: Truck", "Face: Adult" }, Report(null));
            // The two-minute window around Noon drops the vehicle seeded an hour later, and the
            // empty filter narrows nothing further.
            Assert.Equal(new[] { "Person: Male, top Red", "Face: Adult" }, Report(new AICameraReportFilter(), Noon.AddMinutes(-1), Noon.AddMinutes(1)));
            // The camera list drops the face seeded on another camera.
            Assert.Equal(2, Report(new AICameraReportFilter { lstCameraGuid = new List<Guid> { m_cameraEntity.Guid } }).Count);
            // Checking only the vehicle class leaves the person and face out.
            Assert.Equal(new[] { "Vehicle: Truck" }, Report(new AICameraReportFilter { IsCheckedVehicle = true }));
        }

        [Fact]
        public void ReportNarrowsAClassByAttributesColoursAndPlates()
        {
            Configure();
            m_engine.StartPlugin(m_plugin, m_role.Guid);
            Seed("Person", PersonTag(1, 4));
            // Gender 1 reads Male and 2 reads Female. Top colour 4 reads Red and 8 reads Blue, so
            // colour value v maps to filter bit v - 1.
            Seed("Person", PersonTag(2, 8));
            Seed("WisenetRoadAI Vehicle", "12GA3456;KR;Seoul;White;Sedan;Hyundai;Sonata;");

            // Checking both genders keeps both persons. The Road AI vehicle is left out because
            // only the person class is checked.
            Assert.Equal(2, Report(new AICameraReportFilter { IsCheckedPerson = true, IsCheckedPersonMale = true, IsCheckedPersonFemale = true }).Count);
            Assert.Equal(new[] { "Person: Female, top Blue" }, Report(new AICameraReportFilter { IsCheckedPerson = true, IsCheckedPersonFemale = true }));
            // Red is the fourth colour of the table: bit 3.
            Assert.Equal(new[] { "Person: Male, top Red" }, Report(new AICameraReportFilter { IsCheckedPerson = true, IsCheckedPersonUpperColor = 1 << 3 }));
            // Plate matching ignores case and matches any part of the plate, so "ga34" finds
            // 12GA3456 while "99" finds nothing.
            Assert.Single(Report(new AICameraReportFilter { IsCheckedFFGroup = true, lstFFPlate = new List<string> { "ga34" } }));
            Assert.Empty(Report(new AICameraReportFilter { IsCheckedFFGroup = true, lstFFPlate = new List<string> { "99" } }));
        }

        [Fact]
        public void RoadAIPickerChoicesGoIntoTheFilterAndNarrowTheReport()
        {
            Configure();
            m_engine.StartPlugin(m_plugin, m_role.Guid);
            Seed("WisenetRoadAI Vehicle", "12GA3456;KR;Seoul;White;Sedan;Hyundai;Sonata;");
            Seed("WisenetRoadAI Vehicle", "34NA5678;KR;Seoul;Black;SUV;BMW;X5;");
            Seed("WisenetRoadAI Vehicle", "56DA7890;KR;Busan;Gray;Sedan;Kia;K5;");

            var vm = new AICameraReportFilterViewModel { IsCheckedFFGroup = true };
            // Checking a model under Hyundai adds only the model name. Checking the BMW entry
            // itself adds the manufacturer name.
            vm.FFModelPicker.LstDisplayItem.Single(m => m.Name == "Hyundai").LstFFModel.Single(m => m.Name == "Sonata").IsChecked = true;
            vm.FFModelPicker.LstDisplayItem.Single(m => m.Name == "BMW").IsChecked = true;

            // The picker writes into the view model's filter at once, so the lists can be read
            // right after the checks.
            Assert.Equal(new[] { "BMW" }, vm.AICameraReportFilter.lstFFManufacturer);
            Assert.Equal(new[] { "Sonata" }, vm.AICameraReportFilter.lstFFModel);
            var rows = Report(vm.AICameraReportFilter);
            Assert.Equal(2, rows.Count);
            // Either choice keeps a row: Sonata matches by model and the BMW by manufacturer,
            // while the Kia matches neither.
            Assert.Contains(rows, r => r.EndsWith("Hyundai, Sonata"));
            Assert.DoesNotContain(rows, r => r.Contains("Kia"));
        }

        [Fact]
        public void ReportAreaKeepsOnlyEventsWhosePathCrossesIt()
        {
            Configure();
            m_engine.StartPlugin(m_plugin, m_role.Guid);
            var path = new ObjHitmap();
            // The seeded path covers the top-left quarter of the frame.
            path.SetBox(0.0, 0.0, 0.25, 0.25);
            Seed("Person", PersonTag(1, 0), path: path);
            // This person comes from a camera that is not in lstCamGuidForHitmap, and it carries
            // an empty path.
            Seed("Person", PersonTag(2, 0), camera: Guid.NewGuid());

            AICameraReportFilter AreaAt(int x, int y)
            {
                var area = new ObjHitmap();
                // A one-unit box from (x, y), applied only to the test camera through
                // lstCamGuidForHitmap.
                area.SetBoxForClient(x, y, x + 1, y + 1);
                return new AICameraReportFilter { lstCamGuidForHitmap = new List<string> { m_cameraEntity.Guid.ToString() }, lstHitmap = new List<string> { area.GetBase64() } };
            }

            // At (2, 1) the area lies on the seeded path, so the male event stays. The female
            // event stays in both cases because the area applies only to the listed camera.
            Assert.Equal(new[] { "Person: Male", "Person: Female" }, Report(AreaAt(2, 1)));
            // At (20, 10) the area misses the path, so the male event is dropped.
            Assert.Equal(new[] { "Person: Female" }, Report(AreaAt(20, 10)));
        }

        #endregion
    }
}

using System;
using AICameraCommon.Models;
using AICameraServer;
using CameraStandIn;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using SdkWrapper;
using Xunit;
using static AICamera.Tests.CameraData;

namespace AICamera.Tests
{
    public class ServerPipelineTests : IDisposable
    {
        /// <summary>
        /// 1700000000000 ms after the Unix epoch is 2023-11-14 22:13:20 UTC, the event time the
        /// first test expects back.
        /// </summary>
        private const long ImageTimeMs = 1700000000000;
        private readonly StandInCamera m_camera = new StandInCamera("admin", "secret");
        private readonly OscarSdkService m_service = new OscarSdkService();
        private readonly Camera m_cameraEntity = new Camera(Guid.NewGuid(), "Gate", Guid.NewGuid());
        private readonly string m_url;
        private AICameraMetadataModule m_module;

        public ServerPipelineTests()
        {
            m_url = $"rtsp://{m_camera.Address}/";
            // Default answers are object detection reported on and object snapshots only. A test
            // changes them before calling Open when it needs another kind of camera, as the
            // cropping test does.
            m_camera.SetContents(EventSourceSupport, ObjectDetection("True"));
            m_camera.SetContents(ImageTypeSupport, "ImageType=Object");
        }

        public void Dispose()
        {
            // Null-conditional because only Open sets m_module.
            m_module?.Dispose();
            m_camera.Dispose();
        }

        private AICameraMetadataModule Open()
        {
            // The shared OscarSdkService is assigned before OpenRtsp runs.
            m_module = new AICameraMetadataModule(new Engine(), m_cameraEntity, m_camera.Address) { OscarSdkService = m_service };
            m_module.OpenRtsp(new RtspInfo { RtspUrl = m_url, Id = "admin", Password = "secret", Title = "Gate" });
            return m_module;
        }

        /// <summary>
        /// Hands WaitFor a probe that yields null until an event can be dequeued, and then that
        /// event.
        /// </summary>
        private AICameraMetadata NextEvent() => WaitFor(() => m_module._queueEvent.TryDequeue(out var e) ? e : null);

        [Fact]
        public void BestShotObjectWithSnapshotBecomesAPersonEvent()
        {
            Open();
            Assert.Contains(m_url, SsmSdkWrapper.OpenStreamUrls);

            SsmSdkWrapper.SendMetaImage(m_url, 7, Jpeg(400, 200));
            // Waiting until the image repository holds the snapshot makes it arrive before its
            // metadata, which is the order this test covers. The late-snapshot test covers the
            // reverse order.
            WaitFor(() => m_module.GetCountMetaImageRepo() > 0);
            SsmSdkWrapper.SendMeta(m_url, Frame(DateTime.UtcNow, CameraData.Object(7, "Human", WomanWithBag, ImageTimeMs)));

            var aiMeta = NextEvent();
            Assert.Equal("Person", aiMeta.EventType);
            Assert.Equal(m_cameraEntity.Guid, aiMeta.CameraName);
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), aiMeta.EventTime);
            // The snapshot sent is 400 x 200, but the event's snapshot is expected at 180 x 90.
            Assert.Equal(new System.Drawing.Size(180, 90), SizeOf(Convert.FromBase64String(aiMeta.Snapshot)));

            var person = new person_v1();
            // CustomTag carries the person attributes as a hexadecimal 64-bit value. Unpacking it
            // with person_v1 must give back the attributes of the WomanWithBag sample.
            person.SetUInt64(Convert.ToUInt64(aiMeta.CustomTag, 16));
            Assert.Equal(new ulong[] { 1, 9, 2, 1, 4, 3, 8, 0 },
                new[] { person.Version, person.Likelihood, person.Gender, person.Bag, person.UpColor1, person.UpColor2, person.LowColor1, person.LowColor2 });

            // A root that also declares a default namespace is read the same way.
            SsmSdkWrapper.SendMetaImage(m_url, 8, Jpeg(400, 200));
            WaitFor(() => m_module.GetCountMetaImageRepo() > 0);
            // The Replace adds a default namespace to the root element, and the same kind of
            // object must still yield a Person event.
            SsmSdkWrapper.SendMeta(m_url, Frame(DateTime.UtcNow, CameraData.Object(8, "Human", "", ImageTimeMs))
                .Replace("<tt:MetadataStream ", "<tt:MetadataStream xmlns=\"http://www.onvif.org/ver10/schema\" "));
            Assert.Equal("Person", NextEvent()?.EventType);
        }

        [Fact]
        public void DetectionShotIsCroppedToTheObjectBox()
        {
            // With Scene listed as well, the snapshot is expected to be cut down to the object box
            // rather than used whole.
            m_camera.SetContents(ImageTypeSupport, "ImageType=Scene,Object");
            Open();

            // The box spans 200 x 100 of 800 x 480 units: on a 800 x 480 snapshot, a 2:1 crop.
            SsmSdkWrapper.SendMetaImage(m_url, 3, Jpeg(800, 480));
            WaitFor(() => m_module.GetCountMetaImageRepo() > 0);
            SsmSdkWrapper.SendMeta(m_url, Frame(DateTime.UtcNow, CameraData.Object(3, "Human", "", ImageTimeMs)));

            Assert.Equal(new System.Drawing.Size(180, 90), SizeOf(Convert.FromBase64String(NextEvent().Snapshot)));
        }

        [Fact]
        public void SnapshotArrivingAfterItsMetadataStillMakesTheEvent()
        {
            Open();

            SsmSdkWrapper.SendMeta(m_url, Frame(DateTime.UtcNow, CameraData.Object(5, "Vehicle", "", ImageTimeMs)));
            // The metadata has no snapshot yet, so it waits in the image-not-found repository. The
            // image that arrives later with the same id 5 must complete it into an event.
            WaitFor(() => m_module.GetCountImageNotFoundMetaRepo() > 0);
            SsmSdkWrapper.SendMetaImage(m_url, 5, Jpeg(300, 300));

            Assert.Equal("Vehicle", NextEvent().EventType);
        }

        [Fact]
        public void ObjectsWithoutSnapshotsFeedTheMovementMapOfTheLaterEvent()
        {
            Open();
            var now = DateTime.UtcNow;

            // Units 600-800 across and 0-48 down are the right quarter of the top row band.
            SsmSdkWrapper.SendMeta(m_url, Frame(now, CameraData.Object(9, "Human", "", null, 600, 0, 800, 48)));
            // Each probe runs one parse pass. It succeeds once the queued frames are consumed and
            // the metadata repository is empty, which means the snapshot-less object has been
            // taken into the movement map.
            WaitFor(() => { m_module.ParseXmlObjForHitmap(); return m_module._queueXmlForHitmap.IsEmpty && m_module.GetCountMetaRepo() == 0; });
            System.Threading.Thread.Sleep(200);
            m_module.ParseXmlObjForHitmap();

            // An empty list (a frame whose objects all have snapshots) keeps the stored box, also
            // in a time zone ahead of UTC.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Seoul");
            // ClearCachedData drops the cached local zone so the new TZ takes effect. The finally
            // block restores both because the variable is process-wide and shared with other
            // tests.
            TimeZoneInfo.ClearCachedData();
            try
            {
                m_module._queueXmlForHitmap.Enqueue(new System.Collections.Generic.List<XmlObjectEnv>());
                m_module.ParseXmlObjForHitmap();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            SsmSdkWrapper.SendMetaImage(m_url, 9, Jpeg(100, 200));
            WaitFor(() => m_module.GetCountMetaImageRepo() > 0);
            // This event's object sits at 0-200 across and 432-480 down, the bottom-left corner,
            // yet the map checked below holds only the earlier box.
            SsmSdkWrapper.SendMeta(m_url, Frame(now.AddSeconds(1), CameraData.Object(9, "Human", "", ImageTimeMs, 0, 432, 200, 480)));

            var hitmap = new ObjHitmap();
            hitmap.SetBase64(NextEvent().Hitmap);
            // Across, 600-800 of 800 units is columns 24-31 of 32, which is the low 8 bits, 0xFF.
            // Down, 0-48 of 480 is rows 0 to 1.6 of 16, so rows 0 and 1 are marked.
            Assert.Equal(0x000000FFu, hitmap.lstHitmap[0]);
            Assert.Equal(0x000000FFu, hitmap.lstHitmap[1]);
            Assert.All(hitmap.lstHitmap.GetRange(2, 14), row => Assert.Equal(0u, row));
        }

        [Fact]
        public void CameraTypeIsDecidedByTheCamerasAnswers()
        {
            var module = Open();

            var result = module.CheckCameraType("admin", "secret");
            // With object detection reported on and ImageType=Object, the camera counts as an AI
            // camera that sends best shots.
            Assert.Equal(AiCameraType.Yes, result.CameraType.IsAICamera);
            Assert.Equal(MetaImageType.BestShot, result.CameraType.MetaImageType);

            m_camera.SetContents(EventSourceSupport, ObjectDetection("False"));
            Assert.Equal(AiCameraType.No, module.CheckCameraType("admin", "secret").CameraType.IsAICamera);

            // An event-source answer with no object-detection entry sends the check on to the
            // installed apps, where one running WiseAI app is enough for Yes.
            m_camera.SetContents(EventSourceSupport, "<attributes><channel/></attributes>");
            m_camera.SetContents(OpenSdkAppsView, "{\"InstalledApps\":1,\"Apps\":[{\"AppId\":\"WiseAI\",\"Status\":\"Running\"}]}");
            result = module.CheckCameraType("admin", "secret");
            Assert.Equal(AiCameraType.Yes, result.CameraType.IsAICamera);
            Assert.Equal(MetaImageType.BestShot, result.CameraType.MetaImageType);

            m_camera.SetContents(OpenSdkAppsView, "{\"InstalledApps\":0,\"Apps\":[]}");
            // With no apps installed, the same event-source answer gives No.
            Assert.Equal(AiCameraType.No, module.CheckCameraType("admin", "secret").CameraType.IsAICamera);

            // Bad credentials make the whole check fail instead of answering No.
            Assert.False(module.CheckCameraType("admin", "wrong").Success);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using AICameraCommon;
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

namespace ServerHost
{
    /// <summary>
    /// Does the host's part for the server plugin on the stand-ins: a camera, its unit, the plugin
    /// role; starts AICameraPlugin, plays the camera with the files named on the command line,
    /// prints what was stored and announced, and, given --filter, the report's answer.
    ///
    /// usage: ServerHost.exe METADATA.xml... SNAPSHOT.jpg... [--filter FILTER.xml]
    /// </summary>
    public static class Program
    {
        private const uint RtspPort = 554;
        private static readonly Guid CameraGuid = new Guid("0a1b2c3d-0000-4000-8000-000000000001");

        public static int Main(string[] args)
        {
            var filterIndex = Array.IndexOf(args, "--filter");
            var filterData = filterIndex >= 0 ? File.ReadAllText(args[filterIndex + 1]) : null;
            // && binds tighter than ||, so an argument is kept when it is neither --filter nor the
            // argument after it, or when there is no --filter. Without the last test, a missing
            // --filter gives filterIndex -1, and the argument at index 0 (filterIndex + 1) would
            // be dropped.
            var files = args.Where((a, i) => i != filterIndex && i != filterIndex + 1 || filterIndex < 0).ToList();
            var metadataFiles = files.Where(f => f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList();
            // Every kept argument that does not end in .xml is read as snapshot bytes, in
            // command-line order.
            var snapshots = files.Where(f => !metadataFiles.Contains(f)).Select(File.ReadAllBytes).ToList();
            if (metadataFiles.Count == 0 || snapshots.Count == 0)
            {
                Console.Error.WriteLine("usage: ServerHost.exe METADATA.xml... SNAPSHOT.jpg... [--filter FILTER.xml]");
                return 2;
            }

            using (var camera = new StandInCamera("admin", "4dm1n!"))
            {
                camera.SetContents("/stw-cgi/attributes.cgi/attributes/Eventsource/Support",
                    "<attributes><channel><attribute name=\"ObjectDetection\" value=\"True\"/></channel></attributes>");
                camera.SetContents("/stw-cgi/attributes.cgi/attributes/Media/Support/Metadata.ImageType", "ImageType=Object");

                var engine = new Engine();
                var unit = engine.AddEntity(new VideoUnit(Guid.NewGuid(), "AI camera unit", camera.Address));
                var cameraEntity = engine.AddEntity(new Camera(CameraGuid, "AI camera", unit.Guid));
                var descriptor = new AICameraPluginDescriptor();
                var role = engine.AddEntity(new Role(Guid.NewGuid(), descriptor.Name, RoleType.Plugin, descriptor.PluginGuid));
                var config = SerializationHelper.DeserializeFromString<PluginConfig>(descriptor.SpecificDefaultConfig);
                config.lstActivateCamera.Add(new CameraInfo
                {
                    Guid = cameraEntity.Guid,
                    UserId = StrongPW.EncryptPassword("admin"),
                    Password = StrongPW.EncryptPassword("4dm1n!"),
                    RtspPort = RtspPort
                });
                // The role carries this configuration before StartPlugin is called below.
                role.SpecificConfiguration = SerializationHelper.SerializeToString(config);

                engine.AddToEventFilter(new List<EventType> { EventType.CustomEvent });
                engine.EventReceived += (s, e) =>
                {
                    // The cast holds because CustomEvent is the only type added to the filter.
                    var customEvent = (CustomEventReceivedEventArgs)e;
                    var message = SerializationHelper.DeserializeFromString<CEMessage>(customEvent.Message);
                    Console.WriteLine($"custom event {customEvent.CustomEventId}: {message.EventType} on {message.CameraGuid} at {message.EventTime:o}, tag {message.CustomTag}");
                };

                var plugin = new AICameraPlugin();
                engine.StartPlugin(plugin, role.Guid);

                // Port 554 matches the RtspPort given to the camera in the configuration.
                var url = $"rtsp://127.0.0.1:{RtspPort}/";
                var expected = 0;
                foreach (var metadataFile in metadataFiles)
                {
                    var xml = File.ReadAllText(metadataFile);
                    // Only objects whose Appearance has an ImageRef get a snapshot. The snapshots
                    // go out before the frame that refers to them.
                    foreach (var objectId in ObjectsWithSnapshots(xml))
                    {
                        // expected counts snapshot-bearing objects across all files and also picks
                        // the snapshot. Once the snapshots run out, the last one is reused: three
                        // objects and two files give indexes 0, 1, 1.
                        SsmSdkWrapper.SendMetaImage(url, objectId, snapshots[Math.Min(expected, snapshots.Count - 1)]);
                        expected++;
                    }
                    Thread.Sleep(500);
                    SsmSdkWrapper.SendMeta(url, xml);
                }

                // Reads events from Events\<role guid> beside the plugin assembly.
                var store = new EventStore(Path.Combine(Path.GetDirectoryName(typeof(AICameraPlugin).Assembly.Location), "Events", role.Guid.ToString()));
                var stored = new List<AICameraMetadata>();
                // Polls every 200 ms for up to 15 s, stopping once expected events are stored. The
                // MinValue to MaxValue range takes every stored event.
                for (var waited = 0; waited < 15000 && stored.Count < expected; waited += 200)
                {
                    Thread.Sleep(200);
                    stored = store.Load(DateTime.MinValue, DateTime.MaxValue);
                }
                Thread.Sleep(300);

                foreach (var aiMeta in stored)
                {
                    var hitmap = new ObjHitmap();
                    // The event's Hitmap is base64. It is printed as "set" when any decoded entry
                    // is nonzero.
                    hitmap.SetBase64(aiMeta.Hitmap);
                    var thumbnail = "none";
                    if (aiMeta.Snapshot != null)
                    {
                        // The snapshot is base64 JPEG bytes, decoded only to report the image
                        // size.
                        using (var image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(aiMeta.Snapshot))))
                        {
                            thumbnail = $"{image.Width}x{image.Height} JPEG";
                        }
                    }
                    Console.WriteLine($"stored event: camera {aiMeta.CameraName}, {aiMeta.EventType} at {aiMeta.EventTime:o}, tag {aiMeta.CustomTag}, " +
                                      $"hitmap {(hitmap.lstHitmap.Any(r => r != 0) ? "set" : "empty")}, thumbnail {thumbnail}");
                }

                if (filterData != null)
                {
                    // The custom report is chosen by its GUID, and the filter file's text is
                    // passed unchanged as FilterData.
                    var query = (CustomQuery)engine.ReportManager.CreateReportQuery(ReportType.Custom);
                    query.CustomReportId = Globals.AICameraReportGUID;
                    query.FilterData = filterData;
                    var rows = query.Query().Data.Rows.Cast<DataRow>().ToList();
                    Console.WriteLine($"report: {rows.Count} row(s)");
                    foreach (var row in rows)
                    {
                        Console.WriteLine($"  {row["CameraName"]} | {(DateTime)row["EventTime"]:o} | {row["CustomTag"]}");
                    }
                }

                engine.StopPlugin(plugin);
                // A run that stored more or fewer events than snapshot-bearing objects fails with
                // 1.
                return stored.Count == expected ? 0 : 1;
            }
        }

        private static IEnumerable<uint> ObjectsWithSnapshots(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // local-name() matches the elements whatever namespace the metadata uses.
            foreach (XmlElement obj in doc.SelectNodes("//*[local-name()='Object'][*[local-name()='Appearance']/*[local-name()='ImageRef']]"))
            {
                // The method runs lazily, so the XML is parsed when the foreach above starts.
                // uint.Parse throws if an Object has no numeric ObjectId.
                yield return uint.Parse(obj.GetAttribute("ObjectId"));
            }
        }
    }
}

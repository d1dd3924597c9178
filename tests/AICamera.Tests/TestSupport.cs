/*
 * Builds the XML, images and polling that tests use to play the part of a camera: attribute
 * replies, metadata stream frames holding detected objects, and solid-colour JPEG snapshots. Frame
 * wraps the strings made by Object, and WomanWithBag can be passed as an object's attributes. Jpeg
 * and SizeOf let a test make a snapshot of known size and read back the size of any image it gets.
 * WaitFor lets a test wait for work done on other threads.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AICamera.Tests
{
    /// <summary>
    /// Builds what a camera sends: metadata frames, objects and JPEG snapshots.
    /// </summary>
    internal static class CameraData
    {
        /// <summary>
        /// Request paths as constants, so tests and the stubbed camera use the same strings.
        /// </summary>
        public const string EventSourceSupport = "/stw-cgi/attributes.cgi/attributes/Eventsource/Support";
        public const string ImageTypeSupport = "/stw-cgi/attributes.cgi/attributes/Media/Support/Metadata.ImageType";
        public const string OpenSdkAppsView = "/stw-cgi/opensdk.cgi?msubmenu=apps&action=view";

        /// <summary>
        /// The value is put into the attribute as given, with no XML escaping.
        /// </summary>
        public static string ObjectDetection(string value) =>
            $"<attributes><channel><attribute name=\"ObjectDetection\" value=\"{value}\"/></channel></attributes>";

        /// <summary>A frame with translate (-1, 1) and scale (1/400, -1/240): boxes are in 800 x 480 units.</summary>
        public static string Frame(DateTime utc, params string[] objects) =>
            "<tt:MetadataStream xmlns:tt=\"http://www.onvif.org/ver10/schema\" xmlns:bd=\"urn:test:body\" xmlns:fc=\"urn:test:face\">" +
            $"<tt:VideoAnalytics><tt:Frame UtcTime=\"{utc:yyyy-MM-ddTHH:mm:ss.fffZ}\">" +
            "<tt:Transformation><tt:Translate x=\"-1\" y=\"1\"/><tt:Scale x=\"0.0025\" y=\"-0.00416666667\"/></tt:Transformation>" +
            string.Concat(objects) + "</tt:Frame></tt:VideoAnalytics></tt:MetadataStream>";

        /// <summary>An object; imageTimeMs null gives one without a snapshot reference.</summary>
        public static string Object(uint id, string type, string attributes, long? imageTimeMs, int left = 100, int top = 120, int right = 300, int bottom = 220) =>
            $"<tt:Object ObjectId=\"{id}\"><tt:Appearance>" +
            $"<tt:Shape><tt:BoundingBox left=\"{left}\" top=\"{top}\" right=\"{right}\" bottom=\"{bottom}\"/></tt:Shape>" +
            $"<tt:Class><tt:Type Likelihood=\"0.9\">{type}</tt:Type></tt:Class>{attributes}" +
            (imageTimeMs == null ? "" : $"<tt:ImageRef>http://camera/meta/obj_{id}_{imageTimeMs}.jpg</tt:ImageRef>") +
            "</tt:Appearance></tt:Object>";

        /// <summary>
        /// Body attributes for a female person: a backpack, tops with two colour clusters (red and
        /// white) and blue bottoms.
        /// </summary>
        public const string WomanWithBag =
            "<tt:HumanBody><bd:Gender>Female</bd:Gender><bd:Belonging><bd:Bag><bd:Category>Backpack</bd:Category></bd:Bag></bd:Belonging>" +
            "<bd:Clothing><bd:Tops><tt:Color><tt:ColorCluster><tt:ColorString>Red</tt:ColorString></tt:ColorCluster>" +
            "<tt:ColorCluster><tt:ColorString>White</tt:ColorString></tt:ColorCluster></tt:Color></bd:Tops>" +
            "<bd:Bottoms><tt:Color><tt:ColorCluster><tt:ColorString>Blue</tt:ColorString></tt:ColorCluster></tt:Color></bd:Bottoms></bd:Clothing></tt:HumanBody>";

        public static byte[] Jpeg(int width, int height)
        {
            // The bitmap and stream are disposed on return, but ToArray has already copied the
            // bytes out.
            using (var bitmap = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    // A solid fill gives a valid image whose only known property is its size.
                    g.Clear(Color.SteelBlue);
                }
                bitmap.Save(ms, ImageFormat.Jpeg);
                return ms.ToArray();
            }
        }

        public static Size SizeOf(byte[] jpeg)
        {
            // The stream is not disposed here; the image owns it while it is read.
            using (var image = Image.FromStream(new MemoryStream(jpeg)))
            {
                return image.Size;
            }
        }

        /// <summary>Polls until the value is not default, or fails after the timeout.</summary>
        public static T WaitFor<T>(Func<T> probe, int timeoutMs = 10000)
        {
            // The deadline is fixed once, so a slow probe still counts against the timeout.
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                var value = probe();
                // Past the deadline the last value is returned even if it is still default, so the
                // caller must check it.
                if (!Equals(value, default(T)) || DateTime.UtcNow > end)
                {
                    return value;
                }
                // Polls about 20 times a second.
                Thread.Sleep(50);
            }
        }
    }
}

/*
 * Two checks on the client's resources. The first climbs from the test assembly's folder to the
 * folder holding AICamera.sln. It collects every quoted IDS_ identifier in the client's source
 * files, leaving out two files, and requires each to have a text other than the "NO TEXT" marker.
 * The second reads the embedded icon through reflection and checks that it is a 32 by 32 bitmap.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AICameraClient;
using AICameraClient.Localization;
using Xunit;

namespace AICamera.Tests
{
    public class ClientResourceTests
    {
        [Fact]
        public void EveryTextIdTheClientAsksForHasAnEnglishText()
        {
            var folder = new DirectoryInfo(Path.GetDirectoryName(typeof(ClientResourceTests).Assembly.Location));
            // Each pass moves one folder up. If no ancestor holds AICamera.sln, Parent becomes
            // null and the next FullName throws, so the test fails rather than looping.
            while (!File.Exists(Path.Combine(folder.FullName, "AICamera.sln")))
            {
                folder = folder.Parent;
            }
            var ids = Directory.GetFiles(Path.Combine(folder.FullName, "AICameraClient", "src"), "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith("ConfigIpSpeakerViewModel.cs") && !f.EndsWith("NumericUpDown.cs"))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "\"(IDS_[A-Z0-9_]+)\"").Cast<Match>().Select(m => m.Groups[1].Value))
                .Distinct().ToList();

            // This guards against the regex matching nothing, which would let the DoesNotContain
            // check pass on an empty list.
            Assert.True(ids.Count > 80);
            Assert.DoesNotContain(ids, id => Language.GetInstance().GetText(id) == "NO TEXT");
            // This confirms that an unknown id really gives the "NO TEXT" marker that the check
            // above looks for, so that check tests something.
            Assert.Equal("NO TEXT", Language.GetInstance().GetText("IDS_NOT_THERE"));
        }

        [Fact]
        public void EmbeddedIconLoadsAsABitmap()
        {
            var resource1 = typeof(AICameraModule).Assembly.GetType("AICameraClient.Properties.Resource1");
            // The generated Resource1 class and its icon property are not public, hence the type
            // lookup by name and the NonPublic static binding flags.
            using (var icon = (Bitmap)resource1.GetProperty("icon", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
            {
                Assert.Equal(new Size(32, 32), icon.Size);
            }
        }
    }
}

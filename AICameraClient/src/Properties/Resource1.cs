using System.Drawing;

namespace AICameraClient.Properties
{
    /// <summary>
    /// Bitmaps embedded in this assembly; each read gives a new Bitmap for the caller to dispose.
    /// </summary>
    internal static class Resource1
    {
        internal static Bitmap icon => Load("icon.png");

        internal static Bitmap img_disconnect => Load("img_disconnect.png");

        private static Bitmap Load(string name)
        {
            return new Bitmap(typeof(Resource1).Assembly.GetManifestResourceStream("AICameraClient.Properties." + name));
        }
    }
}

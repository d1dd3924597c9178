using System;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AICameraClient.Helper
{
    /// <summary>
    /// Each icon is built once, when the type is first used. A failing path surfaces as a
    /// TypeInitializationException on first access.
    /// </summary>
    public static class ResourceImageProvider
    {
        private const string Component = "component";
        private const string Slash     = "/";

        /// <summary>
        /// makeAbsolute must stay true here because Uri(string) accepts only an absolute URI. A
        /// null assembly makes GetCallingAssembly pick the assembly that calls GetResourceString,
        /// which is this one.
        /// </summary>
        public static readonly ImageSource AbortedIcon =
            new BitmapImage(new Uri(GetResourceString("Image/Stop.png", null, true)));

        public static readonly ImageSource FailedIcon =
            new BitmapImage(new Uri(GetResourceString("Image/Error.png", null, true)));

        public static readonly ImageSource InformationImage =
            new BitmapImage(new Uri(GetResourceString("Image/Information.png", null, true)));

        public static readonly ImageSource QuestionImage =
            new BitmapImage(new Uri(GetResourceString("Image/Question.png", null, true)));

        public static readonly ImageSource SucceededIcon =
            new BitmapImage(new Uri(GetResourceString("Image/Success.png", null, true)));

        public static readonly ImageSource WarningLargeImage =
            new BitmapImage(new Uri(GetResourceString("Image/Warning.png", null, true)));

        public static readonly ImageSource FaviconImage =
            new BitmapImage(new Uri(GetResourceString("Image/Favicon.png", null, true)));

        public static readonly ImageSource UnitVideoImage =
            new BitmapImage(new Uri(GetResourceString("Image/UnitVideo.png", null, true)));

        /// <summary>
        /// Returns a formatted URL (or part of an URL) arguments to access an embedded resource.
        /// </summary>
        /// <example>
        /// <![CDATA[
        /// A resource named "pack://application:,,,/WpfApp;v1.0.0.0;component/Themes/Generic.xaml"
        /// will be returned as "/WpfApp;v1.0.0.0;component/Themes/Generic.xaml" if "makeAbsolute" is false.
        /// Otherwise it will be returned an as absolute path as in the example above.
        /// Such path can be sent to specific functions that need to access an embedded resources.E.g.: new Uri(path, UriKind.Relative)
        /// ]]>
        /// </example>
        /// <param name="relativePath">
        /// Caller should pass a path relative to the embedded component's root with no leading forward slash.
        /// E.g.: Themes/Generic.xaml. Or it can start with a component name. E.g.: /component/Themes/Generic.xaml.
        /// </param>
        /// <param name="sourceAssembly">Optional, uses the Calling Assembly if not provided.</param>
        /// <param name="makeAbsolute">Makes the URL absolute and not relative to the root.</param>
        /// <returns>Uri string format:  {ABSOLUTE}{COMPONENT_NAME};v{COMPONENT_VERSION};{RELATIVE_PATH_FROM_ROOT}</returns>
        private static string GetResourceString(string relativePath, Assembly sourceAssembly = null, bool makeAbsolute = false)
        {
            if (relativePath == null)
                throw new ArgumentNullException(nameof(relativePath));

            var assembly = sourceAssembly ??
                           Assembly.GetCallingAssembly();
            // An empty result passed to Uri(string) throws.
            if (assembly == null)
                return string.Empty;

            var assemblyName = assembly.GetName();
            string componentPart;

            // For "Image/Stop.png" and "/Image/Stop.png" the result is "component/Image/Stop.png".
            // A path already starting with "/component" is used unchanged.
            if (relativePath.StartsWith(Slash + Component, StringComparison.Ordinal))
                componentPart = relativePath;
            else if (relativePath.StartsWith(Slash, StringComparison.Ordinal))
                componentPart = Component + relativePath;
            else
                componentPart = Component + Slash + relativePath;

            string absolutePath = makeAbsolute ? "pack://application:,,," + Slash : Slash;
            return absolutePath + assemblyName.Name + ";v" + assemblyName.Version + ";" + componentPart;
        }
    }
}

using System.Collections.Generic;

namespace AICameraServer
{
    public enum AiCameraType
    {
        Undefined,
        Yes,
        No
    }

    public class CameraType
    {
        public AiCameraType IsAICamera { get; set; }
        public MetaImageType MetaImageType { get; set; }
    }

    /// <summary>
    /// Success false: the camera could not be asked; otherwise CameraType tells what it is.
    /// </summary>
    public class CameraTypeGetResult
    {
        public bool Success { get; set; }
        public CameraType CameraType { get; set; }
    }

    public delegate CameraTypeGetResult OnCheckCameraType(string id, string pw);

    public class AiCameraCheckModel
    {
        public AiCameraType IsAICamera { get; set; }
        public bool IsWiseAiVerified { get; set; }
    }

    public enum WiseAiStatus
    {
        NotInstalled,
        Installed
    }

    /// <summary>
    /// The camera's answer listing its installed open-platform apps (JSON).
    /// </summary>
    public class OpenSdkApps
    {
        public enum Status
        {
            NotInstalled,
            Installed,
            Running,
            Stopped
        }

        public class App
        {
            public string AppId { get; set; }
            public Status Status { get; set; }
        }

        public int InstalledApps { get; set; }
        public List<App> Apps { get; set; } = new List<App>();
    }

    /// <summary>
    /// The Road-AI schema (RoadAISchema.json): the app's name and the XPath of each field its
    /// metadata carries, in the order the custom tag lists them.
    /// </summary>
    public class clOpenApp
    {
        public class Item
        {
            public string xPath { get; set; }
        }

        public string appName { get; set; }
        public List<Item> items { get; set; } = new List<Item>();
    }
}

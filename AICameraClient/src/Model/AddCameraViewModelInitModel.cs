using System;
using System.Collections.Generic;
using AICameraCommon;

namespace AICameraClient.Model
{
    /// <summary>
    /// What the add-camera dialog starts from: in Add mode the cameras already registered, in Edit
    /// mode the cameras to edit; CameraConnectionTestCompleted gets each camera that passed the test.
    /// </summary>
    public class AddCameraViewModelInitModel
    {
        public AddCameraViewModelMode Mode { get; set; }
        public List<CameraInfo> Cameras { get; set; }
        public List<CameraInfo> RegisteredCameras { get; set; }
        public Action<CameraInfo> CameraConnectionTestCompleted { get; set; }
    }
}

/*
 * Drives the add and edit camera dialog. Init fills the list from the init model: in Add mode
 * every system camera not already registered, unchecked; in Edit mode the given cameras, checked,
 * with the port taken from the first one. TestConnectionAsync calls the device-info CGI on each
 * checked camera that has an IP address and sets each row's status. For each success it also asks
 * the attributes CGI for supported aux commands and passes a CameraInfo with encrypted credentials
 * to the init model's callback. A counter of running tests feeds CanClose, which the view checks
 * when closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using AICameraClient.Dialogs;
using AICameraClient.Localization;
using AICameraClient.Model;
using AICameraClient.Properties;
using AICameraCommon;
using AICameraCommon.Network;
using AICameraCommon.Utils;
using GalaSoft.MvvmLight.Command;
using Genetec.Sdk;
using Genetec.Sdk.Entities;

namespace AICameraClient.ConfigPage
{
    /// <summary>
    /// One camera of the add-camera dialog's list.
    /// </summary>
    public class AddCameraItem : INotifyPropertyChanged
    {
        private bool m_isChecked;
        private CameraConnectionStatus m_connectionStatus;

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string IpAddress { get; set; }

        public bool IsChecked
        {
            get => m_isChecked;
            set
            {
                m_isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }

        public CameraConnectionStatus ConnectionStatus
        {
            get => m_connectionStatus;
            set
            {
                m_connectionStatus = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ConnectionStatus)));
            }
        }
    }

    /// <summary>
    /// View model of the add-camera dialog: in Add mode it lists the system's cameras not yet
    /// registered, in Edit mode the cameras given. The account and RTSP port typed are tested on
    /// each checked camera; a camera that answers is handed on as a CameraInfo, one that does not
    /// shows its failure as its status. The dialog cannot close while a test runs.
    /// </summary>
    public class AddCameraViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Timeout in milliseconds (5 seconds) for each CGI request, used for both the device-info
        /// and attributes calls.
        /// </summary>
        private const int TimeoutMs = 5000;

        private readonly CameraCgiService m_cameraCgiService = new CameraCgiService();
        private readonly IEngine m_sdkEngine;
        private AddCameraViewModelInitModel m_initModel;
        /// <summary>
        /// A counter rather than a flag, because the command can start a test while another is
        /// still awaiting. Each run adds one and removes it in finally.
        /// </summary>
        private int m_runningTests;
        private string m_inputUserName = string.Empty;
        private RelayCommand m_addCameraCommand;

        public AddCameraViewModel(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<AddCameraItem> Cameras { get; } = new ObservableCollection<AddCameraItem>();

        public string InputUserName
        {
            get => m_inputUserName;
            set
            {
                m_inputUserName = value;
                OnPropertyChanged();
            }
        }

        public string InputPassword { get; set; } = string.Empty;
        public string InputRtspPort { get; set; } = "554";

        public bool CanClose => m_runningTests == 0;

        /// <summary>
        /// Starts the test without awaiting it, so the command returns at the first await.
        /// </summary>
        public RelayCommand AddCameraCommand => m_addCameraCommand ?? (m_addCameraCommand = new RelayCommand(() => TestConnectionAsync()));

        public void Init(AddCameraViewModelInitModel initModel)
        {
            m_initModel = initModel;

            // Add mode excludes cameras whose GUID is already registered; Edit mode uses the given
            // list as it is.
            var cameraGuids = initModel.Mode == AddCameraViewModelMode.Add
                ? m_sdkEngine.GetEntities(EntityType.Camera).Select(e => e.Guid).Where(g => !initModel.RegisteredCameras.Exists(c => c.Guid == g))
                : initModel.Cameras.Select(c => c.Guid);
            // GUIDs that no longer resolve to a Camera are skipped.
            foreach (var camera in cameraGuids.Select(g => m_sdkEngine.GetEntity(g) as Camera).Where(c => c != null))
            {
                // The IP comes from the camera's video unit. A camera whose unit cannot be found
                // gets a null address and is later left out of the test.
                var unit = m_sdkEngine.GetEntity(camera.Unit) as VideoUnit;
                Cameras.Add(new AddCameraItem
                {
                    Guid = camera.Guid,
                    Name = camera.Name,
                    IpAddress = unit?.IPAddress,
                    IsChecked = initModel.Mode == AddCameraViewModelMode.Edit
                });
            }

            if (initModel.Mode == AddCameraViewModelMode.Edit && initModel.Cameras.Count > 0)
            {
                // All edited cameras are shown with the first camera's RTSP port.
                InputRtspPort = initModel.Cameras[0].RtspPort.ToString();
            }
        }

        /// <summary>
        /// Tests the account on each checked camera with the device-info CGI, the one the config
        /// page's status check uses.
        /// </summary>
        public async Task TestConnectionAsync()
        {
            // An empty user name and a port that is not an unsigned integer both show the
            // empty-user-name message; for example "55a" or "-1" fails TryParse.
            if (InputUserName == string.Empty || !uint.TryParse(InputRtspPort, out var rtspPort))
            {
                ShowMessage(StrEmptyUserName);
                return;
            }

            // Counted and announced before the first await, so the window cannot close once a test
            // has begun.
            m_runningTests++;
            OnPropertyChanged(nameof(CanClose));
            try
            {
                var accounts = new List<AccountInfo> { new AccountInfo { Id = InputUserName, Password = InputPassword } };
                // ToList fixes which rows this run tests, so changing checks while it awaits does
                // not alter the run.
                foreach (var item in Cameras.Where(c => c.IsChecked && c.IpAddress != null).ToList())
                {
                    var response = await m_cameraCgiService.GetCgiString(new CgiRequest
                    {
                        Guid = item.Guid,
                        Ip = item.IpAddress,
                        Url = "http://" + item.IpAddress + "/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view",
                        AccountInfoList = accounts
                    }, default, TimeoutMs);

                    if (!response.Success)
                    {
                        // A timeout shows as Disconnected; any other failure shows as Failed.
                        item.ConnectionStatus = response.ErrorStatus == CgiErrorType.Timeout ? CameraConnectionStatus.Disconnected : CameraConnectionStatus.Failed;
                        continue;
                    }

                    item.ConnectionStatus = CameraConnectionStatus.Succeeded;
                    // The callback fires only for cameras that answered. The typed name and
                    // password are encrypted with StrongPW in the CameraInfo, while the plain
                    // values stay in accounts for the CGI calls.
                    m_initModel.CameraConnectionTestCompleted?.Invoke(new CameraInfo
                    {
                        Guid = item.Guid,
                        UserId = StrongPW.EncryptPassword(InputUserName),
                        Password = StrongPW.EncryptPassword(InputPassword),
                        RtspPort = rtspPort,
                        AuxCommands = await GetAuxCommands(item.IpAddress, accounts)
                    });
                }
            }
            finally
            {
                // Runs even if a CGI call throws, so the counter comes back down and CanClose can
                // become true again.
                m_runningTests--;
                OnPropertyChanged(nameof(CanClose));
            }
        }

        private static void ShowMessage(string message)
        {
            CustomMessageWindow.Show(message, string.Empty, EMessageType.Information);
        }

        /// <summary>
        /// The aux commands the camera reports supporting: the attributes it lists with the value
        /// True whose names are BehaviorKind names, comma separated.
        /// </summary>
        private async Task<string> GetAuxCommands(string ipAddress, List<AccountInfo> accounts)
        {
            var response = await m_cameraCgiService.GetCgiString(new CgiRequest
            {
                Ip = ipAddress,
                Url = "http://" + ipAddress + "/stw-cgi/attributes.cgi/attributes",
                AccountInfoList = accounts
            }, default, TimeoutMs);

            var doc = new XmlDocument();
            try
            {
                // A null body is treated as empty, which LoadXml rejects with XmlException, so an
                // unreadable attributes response gives an empty command list.
                doc.LoadXml(response.Contents ?? string.Empty);
            }
            catch (XmlException)
            {
                return string.Empty;
            }

            // Selects every attribute element anywhere in the document whose value is exactly
            // True, then keeps only names that are BehaviorKind members other than UnDefined.
            // Enum.IsDefined matches names case-sensitively.
            var names = doc.SelectNodes("//attribute[@value='True']").Cast<XmlElement>().Select(a => a.GetAttribute("name"))
                .Where(n => n != nameof(BehaviorKind.UnDefined) && Enum.IsDefined(typeof(BehaviorKind), n));
            // Distinct drops repeats, so an attribute listed twice appears once; when nothing
            // matches, the result is an empty string.
            return string.Join(",", names.Distinct());
        }

        /// <summary>
        /// Before Init, m_initModel is null and the title falls back to the Add text.
        /// </summary>
        public string StrTitleText => Language.GetInstance().GetText(m_initModel?.Mode == AddCameraViewModelMode.Edit ? "IDS_CMS_EDIT" : "IDS_CMS_ADD");
        public string StrCameraList => Language.GetInstance().GetText("IDS_CMS_CAMERA_LIST");
        public string StrIPAddress => Language.GetInstance().GetText("IDS_CMS_IP_ADDRESS");
        public string StrStatus => Language.GetInstance().GetText("IDS_CMS_STATUS");
        public string StrUserName => Language.GetInstance().GetText("IDS_CMS_USER_NAME");
        public string StrPassword => Language.GetInstance().GetText("IDS_CMS_PASSWORD");
        public string StrRtspPort => Language.GetInstance().GetText("IDS_CMS_RTSP_PORT");
        public string StrApply => Language.GetInstance().GetText("IDS_CMS_APPLY");
        public string StrClose => Language.GetInstance().GetText("IDS_CMS_CLOSE");
        /// <summary>
        /// Shown both for an empty user name and for an invalid RTSP port.
        /// </summary>
        public string StrEmptyUserName => Language.GetInstance().GetText("IDS_CMS_MSG_EMPTY_ID");

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

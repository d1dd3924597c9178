/*
 * Backs the plugin role's configuration page: it keeps the role's camera list in m_pluginConfig,
 * shows it in the view's tree, and lets the user add, edit and delete entries. When the Entity
 * setter receives a role of this plugin's subtype, Invalidate deserializes the role's
 * SpecificConfiguration into m_pluginConfig and reloads the tree; the commands change that list in
 * memory and set IsDirty, and Save serializes it back. StartConnectionCheck polls each listed
 * camera's video unit over HTTP every 15 seconds, and OnConnectTestResponse writes each result
 * onto the matching tree item. Callbacks that can run off the UI thread reach m_pluginConfig and
 * the tree through DispatcherService.Invoke.
 */
using AICameraClient.Behaviors;
using Genetec.Sdk;
using GalaSoft.MvvmLight.Command;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.WeakEventManagers;
using Genetec.Sdk.Workspace.Pages;
using AICameraClient.Model;
using AICameraClient.Localization;
using AICameraClient.Helper;
using AICameraClient.Dialogs;
using AICameraCommon;
using AICameraCommon.Log;
using AICameraCommon.Network;
using AICameraCommon.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Net;
using System.Windows;
using GalaSoft.MvvmLight;
using System.ComponentModel;
using static AICameraClient.Controls.EntityTree;

namespace AICameraClient.ConfigPage
{
    /// <summary>
    /// Plugin configuration page in Security Center Config Tool.
    /// It's used to manage the cameras configured for the plugin role.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ConfigPageViewModel : Genetec.Sdk.Workspace.Pages.ConfigPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Guid of the role this page is showing; set by the Entity setter and used by Invalidate,
        /// Save and the connection check to look the role up again.
        /// </summary>
        private Guid m_pluginGuid = Guid.Empty;
        /// <summary>
        /// In-memory camera list; replaced wholesale by Invalidate, edited by the commands, written
        /// to the role by Save.
        /// </summary>
        private AICameraCommon.PluginConfig m_pluginConfig = new PluginConfig();
        private Genetec.Sdk.Diagnostics.Logging.Core.Logger m_logger = Logger.CreateClassLogger(typeof(ConfigPageViewModel));
        private readonly CameraCgiService m_cameraCgiService = new CameraCgiService();
        /// <summary>
        /// Token of the current connection-test batch; replaced under m_timerLock each time a new
        /// batch is sent, cancelling the previous one.
        /// </summary>
        private CancellationTokenSource m_connectionTestCancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Placeholder timer that is never started; StartConnectionCheck stops, disposes and
        /// replaces it.
        /// </summary>
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        /// <summary>
        /// Guards both the timer swap and the cancellation-source swap.
        /// </summary>
        private readonly object m_timerLock = new object();

        /// <summary>
        /// Allows you to specify to the Workspace, which type of entity we are interested in.
        /// The "Entity" property on this object will be set once the SDK CLient connect.
        /// </summary>
        protected override EntityType EntityType
        {
            get
            {
                return EntityType.Role;
            }
        }

        /// <summary>
        /// This Name property defines the displayed name of the tabbed pane in the Config Tool
        /// </summary>
        protected override string Name
        {
            get { return Language.GetInstance().GetText("IDS_CMS_PROPERTIES"); }
        }

        /// <summary>
        /// Initializes a new instance of the ConfigPageViewModel class.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ConfigPageViewModel() : base()
        {
            // The view is created here with this object as its DataContext, so the view's bindings
            // and commands resolve against this class.
            View = new ConfigPageView()
            {
                DataContext = this
            };
        }

        public override void Initialize(Genetec.Sdk.Workspace.Workspace workspace)
        {
            base.Initialize(workspace);
            // Runs after the base initialization; InitTree returns without subscribing anything if
            // no SDK is available.
            InitTree();
        }

        public void InitTree()
        {
            if (Workspace.Sdk == null)
            {
                return;
            }

            (View as ConfigPageView).Initialize(Workspace.Sdk);

            //Activate events
            ((INotifyEntityInvalidated)Workspace.Sdk).EntitiesInvalidated += EngineOnEntitiesInvalidated;
            ((INotifyEntityRemoved)Workspace.Sdk).EntitiesRemoved += Sdk_EntitiesRemoved;
            // A new logon reloads the configuration from the role.
            Workspace.Sdk.LoginManager.LoggedOn += LoginManager_LoggedOn;
        }

        #region RelayCommand

        /// <summary>
        /// Each read returns a fresh RelayCommand bound to AddCameraExecute.
        /// </summary>
        public RelayCommand AddCameraCommand
        {
            get
            {
                return new RelayCommand(AddCameraExecute);
            }
        }

        private void AddCameraExecute()
        {
            // Callback the add dialog calls with a tested camera; list and tree changes are
            // marshalled to the UI thread.
            Action<CameraInfo> actionCameraConnectionTestCompleted = new Action<CameraInfo>((camInfo) =>
            {
                DispatcherService.Invoke(() =>
                {
                    // Upsert by Guid: a camera already listed is replaced in place, otherwise it
                    // is appended, so testing the same camera twice leaves one entry.
                    int index = m_pluginConfig.lstActivateCamera.FindIndex(cam => cam.Guid == camInfo.Guid);
                    if (index != -1)
                    {
                        m_pluginConfig.lstActivateCamera[index] = camInfo;
                    }
                    else
                    {
                        m_pluginConfig.lstActivateCamera.Add(camInfo);
                    }

                    (View as ConfigPageView).m_tree.LoadTree(m_pluginConfig);

                    // The change only lives in memory until Save writes it to the role.
                    IsDirty = true;
                    OnPropertyChanged("AddCameraExecute");
                });
            });

            var addCameraViewModel = new AddCameraViewModel(Workspace.Sdk);
            // Add mode passes the current list as RegisteredCameras and no preselected cameras.
            addCameraViewModel.Init(new Model.AddCameraViewModelInitModel
            {
                Mode = Model.AddCameraViewModelMode.Add,
                Cameras = null,
                RegisteredCameras = m_pluginConfig.lstActivateCamera,
                CameraConnectionTestCompleted = actionCameraConnectionTestCompleted
            });

            // ShowDialog blocks until the dialog closes; the callback above can run while it is
            // still open.
            new AddCameraView
            {
                DataContext = addCameraViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            }.ShowDialog();
        }

        public RelayCommand DeleteCameraCommand
        {
            get
            {
                return new RelayCommand(DeleteCameraExecute);
            }
        }

        private void DeleteCameraExecute()
        {
            // The selection is copied so reloading the tree later does not disturb this list.
            List<Guid> selectedItemGuidList = ((ConfigPageView)View).m_tree.SelectedItemGuidList.ToList();

            if (selectedItemGuidList == null || selectedItemGuidList.Count == 0)
            {
                CustomMessageWindow.Show(StrNoItemSelected, string.Empty, EMessageType.Information);
                return;
            }

            // Selected Guids with no matching camera entry are skipped, so only configured cameras
            // are removed.
            var selectedItemInfoList = new List<CameraInfo>(selectedItemGuidList.Count);
            foreach (var selectedItem in selectedItemGuidList)
            {
                var entityInfo = m_pluginConfig.lstActivateCamera.Find(x => x.Guid == selectedItem);
                if (entityInfo != null)
                {
                    selectedItemInfoList.Add(entityInfo);
                }
            }

            // A selection made only of nodes that are not configured cameras gets the same message
            // as an empty selection.
            if (selectedItemInfoList.Count == 0)
            {
                CustomMessageWindow.Show(StrNoItemSelected, string.Empty, EMessageType.Information);
                return;
            }

            // Removal happens after all lookups so the list is not changed while it is being
            // searched.
            foreach (var selectedItemInfo in selectedItemInfoList)
            {
                m_pluginConfig.lstActivateCamera.Remove(selectedItemInfo);
            }

            ((ConfigPageView)View).m_tree.LoadTree(m_pluginConfig);


            IsDirty = true;
            OnPropertyChanged("DeleteCameraExecute");
        }


        public RelayCommand EditCameraCommand
        {
            get
            {
                return new RelayCommand(EditCameraExecute);
            }
        }

        /// <summary>
        /// Same selection rules as DeleteCameraExecute; the selected cameras are then handed to the
        /// dialog in Edit mode.
        /// </summary>
        private void EditCameraExecute()
        {
            List<Guid> selectedItemGuidList = ((ConfigPageView)View).m_tree.SelectedItemGuidList.ToList();

            if (selectedItemGuidList == null || selectedItemGuidList.Count == 0)
            {
                CustomMessageWindow.Show(StrNoItemSelected, string.Empty, EMessageType.Information);
                return;
            }

            var selectedItemInfoList = new List<CameraInfo>(selectedItemGuidList.Count);
            foreach (var selectedItem in selectedItemGuidList)
            {
                var entityInfo = m_pluginConfig.lstActivateCamera.Find(x => x.Guid == selectedItem);
                if (entityInfo != null)
                {
                    selectedItemInfoList.Add(entityInfo);
                }
            }

            if (selectedItemInfoList.Count == 0)
            {
                CustomMessageWindow.Show(StrNoItemSelected, string.Empty, EMessageType.Information);
                return;
            }

            // Edit only replaces existing entries; a result for a camera no longer in the list
            // (index -1) is dropped.
            Action<CameraInfo> actionCameraConnectionTestCompleted = new Action<CameraInfo>((camInfo) =>
            {
                DispatcherService.Invoke(() =>
                {
                    int index = m_pluginConfig.lstActivateCamera.FindIndex(cam => cam.Guid == camInfo.Guid);
                    if (index == -1)
                    {
                        return;
                    }

                    m_pluginConfig.lstActivateCamera[index] = camInfo;
                    ((ConfigPageView)View).m_tree.LoadTree(m_pluginConfig);
                    IsDirty = true;
                    OnPropertyChanged("EditCameraExecute");
                });
            });

            var addCameraViewModel = new AddCameraViewModel(Workspace.Sdk);
            addCameraViewModel.Init(new Model.AddCameraViewModelInitModel
            {
                Mode = Model.AddCameraViewModelMode.Edit,
                Cameras = selectedItemInfoList,
                RegisteredCameras = null,
                CameraConnectionTestCompleted = actionCameraConnectionTestCompleted
            });

            new AddCameraView
            {
                DataContext = addCameraViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            }.ShowDialog();
        } 
        #endregion

        /// <summary>
        /// Called with the Guid of the role selected in the Config Tool.
        /// </summary>
        protected override Guid Entity
        {
            set
            {
                if (Workspace.Sdk == null)
                {
                    return;
                }

                var roleEntity = Workspace.Sdk.GetEntity(value) as Genetec.Sdk.Entities.Role;
                if (roleEntity == null)
                {
                    return;
                }

                // Any non-plugin role hides the page; a plugin role shows it only when its subtype
                // is this plugin's Guid.
                if (roleEntity.Type != RoleType.Plugin)
                {
                    IsVisible = false;
                    return;
                }

                IsVisible = roleEntity.SubType == AICameraCommon.Globals.AICameraPluginGuid;

                // Reloads only when the Guid changes; for example, a first call with role G sets
                // m_pluginGuid to G and invalidates, and a second call with G keeps the in-memory
                // edits.
                if (m_pluginGuid == default(Guid) || m_pluginGuid != value)
                {
                    m_pluginGuid = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Removes deleted cameras from the plugin configuration.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="e"></param>
        private void Sdk_EntitiesRemoved(object sender, EntitiesRemovedEventArgs e)
        {
            // Drops every listed camera whose Guid is among the removed entities and, if any were
            // dropped, writes the list straight back with Save instead of waiting for the user.
            if (e.Entities.Count > 0)
            {
                DispatcherService.Invoke(() =>
                {
                    int removed = m_pluginConfig.lstActivateCamera.RemoveAll(s => e.Entities.Any(entity => entity.EntityGuid == s.Guid));
                    if (removed > 0)
                    {
                        OnPropertyChanged("Sdk_EntitiesRemoved");
                        Save();
                    }
                });
            }
        }

        /// <summary>
        /// Event handler for entities invalidation.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="entitiesInvalidated">The entities for which the state has changed.</param>
        private void EngineOnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs entitiesInvalidated)
        {
            // Changes made by this client (IsLocalUpdate) are ignored; only users, cameras and
            // this plugin's own role trigger a reload.
            foreach (EntityUpdateInfo info in entitiesInvalidated.Entities)
            {
                if (entitiesInvalidated.IsLocalUpdate)
                {
                    continue;
                }

                if (info.EntityType != EntityType.Role && info.EntityType != EntityType.User && info.EntityType != EntityType.Camera)
                {
                    continue;
                }

                if (info.EntityType == EntityType.Role && info.EntityGuid != m_pluginGuid)
                {
                    continue;
                }

                // Runs once per qualifying entity, so an event carrying several matches reloads
                // and restarts polling several times.
                Invalidate();
                StartConnectionCheck();
            }
        }

        /// <summary>
        /// Method that will called when loggedon.
        /// </summary>
        /// <param name="sender">The object that raised this event.</param>
        /// <param name="e"></param>
        private void LoginManager_LoggedOn(object sender, LoggedOnEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// When IsDirty is set, the in-memory list is replaced by the role's saved configuration;
        /// polling is restarted either way.
        /// </summary>
        protected override void Refresh()
        {
            if (IsDirty)
            {
                Invalidate();
            }
            StartConnectionCheck();
        }

        /// <summary>
        /// 전담 Role로부터 settings들을 읽어온다
        /// </summary>
        private void Invalidate()
        {
            // Same role checks as the Entity setter, so a role of another type or subtype leaves
            // m_pluginConfig unchanged.
            if (Workspace.Sdk == null)
            {
                return;
            }

            var pluginRole = Workspace.Sdk.GetEntity(m_pluginGuid) as Genetec.Sdk.Entities.Role;

            if (pluginRole == null || pluginRole.Type != RoleType.Plugin || pluginRole.SubType != AICameraCommon.Globals.AICameraPluginGuid)
            {
                return;
            }

            DispatcherService.Invoke(() =>
                {
                    // An empty or whitespace configuration falls back to
                    // PluginConfig.GetDefaultConfig.
                    if (string.IsNullOrWhiteSpace(pluginRole.SpecificConfiguration))
                    {
                        m_pluginConfig = PluginConfig.GetDefaultConfig();
                    }
                    else
                    {
                        m_pluginConfig = SerializationHelper.DeserializeFromString<PluginConfig>(pluginRole.SpecificConfiguration);
                    }

                    ((ConfigPageView)View).m_tree.LoadTree(m_pluginConfig);

                    // An empty property name tells WPF bindings that every property may have
                    // changed.
                    OnPropertyChanged(string.Empty);
                });
        }

        /// <summary>
        /// 창설계에서 저장했을때 settings들을 저장한 후 SdkEngine에게 널어준다
        /// </summary>
        protected override void Save()
        {
            // Writes the whole camera list, serialized, into the role's SpecificConfiguration;
            // does nothing without an SDK or a resolvable role.
            if (Workspace.Sdk == null)
            {
                return;
            }

            var pluginRole = Workspace.Sdk.GetEntity(m_pluginGuid) as Genetec.Sdk.Entities.Role;

            if (pluginRole == null)
            {
                return;
            }

            pluginRole.SpecificConfiguration = SerializationHelper.SerializeToString<PluginConfig>(m_pluginConfig);
        }

        private void StartConnectionCheck()
        {
            // One check runs immediately on the calling thread, then a new timer repeats it every
            // 1000 * 15 = 15000 ms. The lock taken again inside CheckAllCamerasConnectionStatus is
            // re-entered by the same thread, which Monitor allows.
            lock (m_timerLock)
            {
                m_timer.Stop();
                m_timer.Dispose();
                this.CheckAllCamerasConnectionStatus();
                this.m_timer = new System.Timers.Timer(1000 * 15);
                this.m_timer.Elapsed += OnTimedEvent;
                this.m_timer.Start();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so this check runs off the
        /// UI thread.
        /// </summary>
        private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
        {
            this.CheckAllCamerasConnectionStatus();
        }

        private void CheckAllCamerasConnectionStatus()
        {
            if (Workspace.Sdk == null)
            {
                return;
            }

            var pluginRole = Workspace.Sdk.GetEntity(m_pluginGuid) as Genetec.Sdk.Entities.Role;

            if (pluginRole == null || pluginRole.Type != RoleType.Plugin || pluginRole.SubType != AICameraCommon.Globals.AICameraPluginGuid)
            {
                return;
            }
            // The list is copied on the UI thread so the rest of the check works on a snapshot
            // that later edits cannot change.
            List<CameraInfo> locActivateCameraList = null;
            DispatcherService.Invoke(() =>
            {
                locActivateCameraList = m_pluginConfig.lstActivateCamera.ToList();
            });

            if (locActivateCameraList == null)
                return;

            // Cameras whose camera or video unit entity cannot be resolved get no request and keep
            // their current status.
            var cgiRequestList = GetCgiRequestList(locActivateCameraList);
            // Cancelling the previous token makes late responses from the earlier batch return
            // without touching the tree. The swap is locked, so overlapping checks from the timer
            // and from a refresh each cancel the batch before them.
            lock (m_timerLock)
            {
                this.m_connectionTestCancellationSource.Cancel();
                this.m_connectionTestCancellationSource = new CancellationTokenSource();
                m_cameraCgiService.GetCgiStringBulk(cgiRequestList, OnConnectTestResponse, m_connectionTestCancellationSource.Token);
            }
        }

        private List<CgiRequest> GetCgiRequestList(List<CameraInfo> connectionTestCameras)
        {

            var requestList = new List<CgiRequest>(connectionTestCameras.Count());
            foreach (var camInfo in connectionTestCameras)
            {
                var request = GetCgiRequest(camInfo);
                if (request != null)
                    requestList.Add(request);
            }

            return requestList;
        }

        /// <summary>
        /// Builds a device-info request to the camera's video unit IP, carrying the camera Guid so
        /// the response can be matched to its tree item.
        /// </summary>
        private CgiRequest GetCgiRequest(CameraInfo camInfo)
        {
            if (Workspace.Sdk == null)
                return null;

            var camera = Workspace.Sdk.EntityManager.GetEntity(camInfo.Guid) as Camera;

            if (camera == null)
                return null;

            var unit = Workspace.Sdk.EntityManager.GetEntity(camera.Unit) as VideoUnit;

            if (unit == null)
                return null;

            return new CgiRequest
            {
                Guid = camInfo.Guid,
                Ip = unit.IPAddress,
                Url = "http://" + unit.IPAddress + "/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view",

                AccountInfoList = new List<AccountInfo>
                                    {
                                        new AccountInfo
                                        {
                                            // Stored credentials are decrypted with StrongPW
                                            // before being sent.
                                            Id = StrongPW.DecryptPasswordForClient(camInfo.UserId),
                                            Password = StrongPW.DecryptPasswordForClient(camInfo.Password)
                                        }
                                    }
            };
        }

        /// <summary>
        /// Called for each response of a batch; results from a cancelled batch are discarded.
        /// </summary>
        private void OnConnectTestResponse(CgiResponse cgiResponse, CancellationToken ct)
        {
            if (cgiResponse == null || ct.IsCancellationRequested)
            {
                return;
            }
            List<EntityItem> uiFounds = null;

            DispatcherService.Invoke(() =>
            {
                // The tree is read on the UI thread; if several items match the Guid, the last one
                // is updated.
                uiFounds = ((ConfigPageView)View).m_tree.GetItem(cgiResponse.Guid);
            });

            if (uiFounds == null || uiFounds.Count == 0)
            {
                return;
            }
            var uiFound = uiFounds[uiFounds.Count - 1];
            // A failed response is logged, then its error status is converted to an ErrorType and
            // mapped to a tree status.
            if (cgiResponse.Success == false)
            {
                GenetecLogger.WriteLine("Conection test failed " + cgiResponse.Ip + " 이유: " + cgiResponse.ErrorStatus.ToString());
                // Cancellation is checked again before each UI write because a newer batch may
                // have started while this response was handled.
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                CameraConnectionStatus status = GetCameraConnectionStatus(ConnectionTestResult.ConvertToErrorTypeFrom(cgiResponse.ErrorStatus));
                DispatcherService.Invoke(() =>
                {
                    uiFound.ConnectionStatus = status;
                });
                return;
            }
            if (ct.IsCancellationRequested)
            {
                return;
            }
            
            DispatcherService.Invoke(() =>
            {
                uiFound.ConnectionStatus = CameraConnectionStatus.Succeeded;
            });
        }

        /// <summary>
        /// Timeout maps to Disconnected; Unauthorized and every other error type map to Failed.
        /// </summary>
        private CameraConnectionStatus GetCameraConnectionStatus(ConnectionTestResult.ErrorType errorType)
        {
            CameraConnectionStatus resultStatus = CameraConnectionStatus.Failed;
            switch (errorType)
            {
                case ConnectionTestResult.ErrorType.Unauthorized:
                    resultStatus = CameraConnectionStatus.Failed;
                    break;
                case ConnectionTestResult.ErrorType.Timeout:
                    resultStatus = CameraConnectionStatus.Disconnected;
                    break;
                default:
                    resultStatus = CameraConnectionStatus.Failed;
                    break;
            }
            return resultStatus;
        }

        #region UI Strings

        /// <summary>
        /// Localized labels are looked up from Language on each read.
        /// </summary>
        public string StrAdd { get { return Language.GetInstance().GetText("IDS_CMS_ADD"); } }
        public string StrDelete { get { return Language.GetInstance().GetText("IDS_CMS_DELETE"); } }
        public string StrEdit { get { return Language.GetInstance().GetText("IDS_CMS_EDIT"); } }
        public string StrNoItemSelected { get { return Language.GetInstance().GetText("IDS_CMS_MSG_NOITEM_SELECT"); } }

        #endregion
    }
}

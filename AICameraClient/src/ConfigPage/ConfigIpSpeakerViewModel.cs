/*
 * Backs the IP speaker part of the configuration page. It shows the sound sources and output
 * targets of the speaker chosen in the parent's tree, adds, deletes and refreshes speakers, and
 * polls whether each speaker can be reached. The speaker list lives in the parent's
 * PluginConfig.lstExternalDevice and is never edited in place. Each change builds a copy and swaps
 * it in only if the list reference is still the one captured at the start, otherwise the change is
 * dropped. Connection checks run on a 15-second timer, send a CGI request per speaker, and write
 * each answer back as a status on the matching tree item.
 */
using AICameraClient.Controls.GenetecTree;
using AICameraClient.Dialogs;
using AICameraClient.Helper;
using AICameraClient.Model;
using AICameraClient.Views;
using AICameraCommon;
using AICameraCommon.Localization;
using AICameraCommon.Network;
using AICameraCommon.Utils;
using Genetec.Sdk.Entities;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;

namespace AICameraClient.ConfigPage
{
    public class ConfigIpSpeakerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private RelayCommand m_addIpSpeakerCommand;
        public RelayCommand AddIpSpeakerCommand
        {
            get
            {
                // The command is created on first access and reused afterwards. It has no
                // CanExecute predicate, so its enabled state is not decided here.
                return m_addIpSpeakerCommand ?? (m_addIpSpeakerCommand = new RelayCommand(AddIpSpeakerExecute, false));
            }
        }

        private RelayCommand m_deleteIpSpeakerCommand;
        public RelayCommand DeleteIpSpeakerCommand
        {
            get
            {
                return m_deleteIpSpeakerCommand ?? (m_deleteIpSpeakerCommand = new RelayCommand(DeleteIpSpeakerExecute, false));
            }
        }

        private RelayCommand m_refreshIpSpeakerCommand;
        public RelayCommand RefreshIpSpeakerCommand
        {
            get
            {
                return m_refreshIpSpeakerCommand ?? (m_refreshIpSpeakerCommand = new RelayCommand(RefreshIpSpeakerExecute, false));
            }
        }

        /// <summary>
        /// These localized captions are read once, when the view model is built, and are not
        /// fetched again.
        /// </summary>
        public string StrBgmSource { get; } = Language.GetInstance().GetText("IDS_CMS_BGM_SOURCE");
        public string StrTtsSource { get; } = Language.GetInstance().GetText("IDS_CMS_TTS_SOURCE");
        public string StrTarget { get; } = Language.GetInstance().GetText("IDS_CMS_TARGET");
        public string StrNoInformationToDisplay { get; } = Language.GetInstance().GetText("IDS_CMS_NO_INFORMATION_TO_DISPLAY");

        /// <summary>
        /// The setter replaces the whole collection and notifies, while SetSoundList clears and
        /// refills the existing instance so bindings keep the same object.
        /// </summary>
        private ObservableCollection<SoundFileModel> m_audioFileList = new ObservableCollection<SoundFileModel>();
        public ObservableCollection<SoundFileModel> AudioFileList
        {
            get
            {
                return m_audioFileList;
            }

            set
            {
                m_audioFileList = value;
                OnPropertyChanged(nameof(AudioFileList));
            }
        }

        private ObservableCollection<SoundFileModel> m_ttsFileList = new ObservableCollection<SoundFileModel>();
        public ObservableCollection<SoundFileModel> TtsFileList
        {
            get
            {
                return m_ttsFileList;
            }

            set
            {
                m_ttsFileList = value;
                OnPropertyChanged(nameof(TtsFileList));
            }
        }

        private ObservableCollection<OutputTargetModel> m_targetList = new ObservableCollection<OutputTargetModel>();
        public ObservableCollection<OutputTargetModel> TargetList
        {
            get
            {
                return m_targetList;
            }

            set
            {
                m_targetList = value;
                OnPropertyChanged(nameof(TargetList));
            }
        }

        /// <summary>
        /// Starts true. DeleteIpSpeakerExecute turns it off for as long as a delete is running.
        /// </summary>
        private bool m_deleteIpSpeakerEnable = true;
        public bool DeleteIpSpeakerEnable
        {
            get
            {
                return m_deleteIpSpeakerEnable;
            }

            set
            {
                m_deleteIpSpeakerEnable = value;
                OnPropertyChanged(nameof(DeleteIpSpeakerEnable));
            }
        }

        /// <summary>
        /// Off until a speaker is shown. SetIsEnableToAll switches this flag and the two that
        /// follow together.
        /// </summary>
        private bool m_audioListEnable;
        public bool AudioListEnable
        {
            get
            {
                return m_audioListEnable;
            }

            set
            {
                m_audioListEnable = value;
                OnPropertyChanged(nameof(AudioListEnable));
            }
        }

        private bool m_ttsListEnable;
        public bool TtsListEnable
        {
            get
            {
                return m_ttsListEnable;
            }

            set
            {
                m_ttsListEnable = value;
                OnPropertyChanged(nameof(TtsListEnable));
            }
        }

        private bool m_targetListEnable;
        public bool TargetListEnable
        {
            get
            {
                return m_targetListEnable;
            }

            set
            {
                m_targetListEnable = value;
                OnPropertyChanged(nameof(TargetListEnable));
            }
        }

        /// <summary>
        /// Guid of the speaker last shown by SetSoundList(Guid). It stays Guid.Empty until a
        /// matching speaker is found.
        /// </summary>
        Guid m_currentSelectedItem = Guid.Empty;

        private readonly ConfigPageViewModel m_parent;
        private readonly CameraCgiService m_cameraCgiService = new CameraCgiService();
        /// <summary>
        /// Replaced on each connection check. Cancelling the old source makes responses from the
        /// previous round return without touching the tree.
        /// </summary>
        private System.Threading.CancellationTokenSource m_connectionTestCancellationSource = new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Initial timer that StartConnectionCheck stops, disposes and replaces with the 15-second
        /// polling timer.
        /// </summary>
        private System.Timers.Timer m_timer = new System.Timers.Timer();
        /// <summary>
        /// Serializes StartConnectionCheck so two callers cannot both replace the timer and leave
        /// an extra one running.
        /// </summary>
        private readonly object m_timerLock = new object();

        /// <summary>
        /// Replaced on each refresh. Cancelling it stops the earlier refresh from applying its
        /// results.
        /// </summary>
        private System.Threading.CancellationTokenSource m_refreshCancellationSource = new System.Threading.CancellationTokenSource();

        public ConfigIpSpeakerViewModel(ConfigPageViewModel parent)
        {
            this.m_parent = parent;
        }

        public void InvalidateIpSpeaker()
        {
            // Clears and disables the detail lists before the tree reloads, because the selection
            // they described may no longer exist.
            SetSoundList(false);

            m_parent.LoadIpSpeakerTree();
        }

        public void SetSoundList(bool enable)
        {
            // Only disabling clears the lists. Enabling keeps whatever they already hold.
            if (enable == false)
            {
                AudioFileList.Clear();
                TtsFileList.Clear();
                TargetList.Clear();
            }

            SetIsEnableToAll(enable);
        }

        public void SetSoundList(Guid selectedItem)
        {
            // An unknown Guid returns early and leaves the selection, the lists and the enabled
            // flags unchanged.
            var locDevice = m_parent.PluginConfig.lstExternalDevice.FirstOrDefault(ipSpeaker => ipSpeaker.Guid == selectedItem);
            if (locDevice == null)
            {
                return;
            }

            m_currentSelectedItem = selectedItem;

            AudioFileList.Clear();
            TtsFileList.Clear();
            // Sounds are split by kind: Local goes to the audio list and Tts goes to the TTS list.
            // Any other kind is not shown.
            foreach (var item in locDevice.Sounds)
            {
                if (item.SoundSourceKind == SoundSourceKind.Local)
                {
                    AudioFileList.Add(IpSpeakerModelHelper.CreateNew(item));
                }
                else if (item.SoundSourceKind == SoundSourceKind.Tts)
                {
                    TtsFileList.Add(IpSpeakerModelHelper.CreateNew(item));
                }
            }

            TargetList.Clear();
            foreach (var item in locDevice.OutputTargets)
            {
                // Each target model is built from the device's whole OutputTargets collection as
                // well as from the target itself.
                TargetList.Add(IpSpeakerModelHelper.CreateNew(locDevice.OutputTargets, item));
            }

            SetIsEnableToAll(true);
        }

        public void SaveIpSpeaker()
        {

        }

        /// <summary>
        /// 업데이트 타이머 시작 (15초마다 CGI 실행)
        /// </summary>
        public void StartConnectionCheck()
        {
            // Under the lock, the old timer is stopped and disposed, and one check runs
            // immediately so statuses appear without a 15-second wait. A new 15000 ms timer then
            // takes over.
            lock (m_timerLock)
            {
                m_timer.Stop();
                m_timer.Dispose();

                CheckAllIpSpeakerConnectionStatus();

                m_timer = new Timer(15000);
                // Elapsed is raised on a thread-pool thread, which is why the check reads the
                // speaker list through DispatcherService.
                m_timer.Elapsed += OnTimedEvent;
                m_timer.Start();
            }
        }

        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            CheckAllIpSpeakerConnectionStatus();
        }

        #region Commands handler functions
        private void AddIpSpeakerExecute()
        {
            // The dialog is modal. AddIpSpeakerAfterExecute is handed to its view model as the
            // callback that receives the speaker to add.
            using (var dlg = new AddIpSpeakerView())
            {
                var vm = new AddIpSpeakerViewModel(m_parent.Workspace.Sdk);
                vm.Init(AddIpSpeakerAfterExecute);

                dlg.DataContext = vm;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// May run off the UI thread, so the config list is read and written only inside
        /// DispatcherService.Invoke. The copy is edited between those two calls.
        /// </summary>
        private void AddIpSpeakerAfterExecute(ExternalDeviceInfo devInfo)
        {
            List<ExternalDeviceInfo> curLstExternalDevice = null;
            List<ExternalDeviceInfo> newLstExternalDevice = null;

            DispatcherService.Invoke(() =>
            {
                curLstExternalDevice = m_parent.PluginConfig.lstExternalDevice;
                newLstExternalDevice = new List<ExternalDeviceInfo>(m_parent.PluginConfig.lstExternalDevice);
            });

            if (newLstExternalDevice == null)
            {
                return;
            }

            // Speakers are matched by MAC address. Adding one whose MAC is already listed replaces
            // that entry, for example with a new IP or new credentials; otherwise the speaker is
            // appended.
            var index = newLstExternalDevice.FindIndex(ipSpeaker => ipSpeaker.MACAddr == devInfo.MACAddr);
            if (index != -1)
            {
                newLstExternalDevice[index] = devInfo;
            }
            else
            {
                newLstExternalDevice.Add(devInfo);
            }

            DispatcherService.Invoke(() =>
            {
                // If another operation swapped the list since it was copied, this addition is
                // dropped rather than overwriting that change.
                if (curLstExternalDevice != m_parent.PluginConfig.lstExternalDevice)
                {
                    return;
                }

                m_parent.PluginConfig.lstExternalDevice = newLstExternalDevice;
                m_parent.LoadIpSpeakerTree();

                m_parent.SetDirty(true);
                m_parent.InvokeOnPropertyChanged();  // need to refresh
            });
        }

        /// <summary>
        /// This is an async void command handler. The lookup runs on the thread pool, and the
        /// config list is replaced only after the await, back on the calling context.
        /// </summary>
        private async void DeleteIpSpeakerExecute()
        {
            //  get selected IP speakers
            List<Guid> selectedItems = m_parent.GetSelectedItemGuidList_IpSpeakerTree();
            // If nothing is selected in the tree, an information message is shown and the list
            // stays unchanged.
            if (selectedItems == null || selectedItems.Count == 0)
            {
                CustomMessageWindow.Show(m_parent.StrNoItemSelected
                , string.Empty
                , EMessageType.Information);

                return;
            }

            // Kept off for the whole delete and restored in finally, including on every early
            // return below.
            DeleteIpSpeakerEnable = false;

            try
            {
                var curLstExternalDevice = m_parent.PluginConfig.lstExternalDevice;
                var newLstExternalDevice = new List<ExternalDeviceInfo>(m_parent.PluginConfig.lstExternalDevice);

                var extDeviceInfoList = new List<ExternalDeviceInfo>(selectedItems.Count);
                await System.Threading.Tasks.Task.Run(() =>
                {
                    foreach (var selectedItem in selectedItems)
                    {
                        // Selected Guids with no matching speaker are skipped.
                        var extDevInfo = newLstExternalDevice.FirstOrDefault(x => x.Guid == selectedItem);
                        if (extDevInfo != null)
                        {
                            extDeviceInfoList.Add(extDevInfo);
                        }
                    }

                    if (extDeviceInfoList.Count == 0)
                    {
                        return;
                    }

                    foreach (var extDevInfo in extDeviceInfoList)
                    {
                        newLstExternalDevice.Remove(extDevInfo);
                    }
                });

                // If none of the selected Guids matched a speaker, this is reported the same way
                // as an empty selection.
                if (extDeviceInfoList.Count == 0)
                {
                    CustomMessageWindow.Show(m_parent.StrNoItemSelected
                    , string.Empty
                    , EMessageType.Information);

                    return;
                }

                // If the list was swapped during the await, another change has already been
                // applied and this delete is dropped.
                if (curLstExternalDevice != m_parent.PluginConfig.lstExternalDevice)
                {
                    return;
                }

                m_parent.PluginConfig.lstExternalDevice = newLstExternalDevice;
                m_parent.LoadIpSpeakerTree();
                // The detail lists are cleared because the speaker they show may just have been
                // removed.
                SetSoundList(false);

                m_parent.SetDirty(true);
                m_parent.InvokeOnPropertyChanged();  // need to refresh
            }
            finally
            {
                DeleteIpSpeakerEnable = true;
            }
        }

        #endregion

        #region Connection test

        private void CheckAllIpSpeakerConnectionStatus()
        {
            // 로컬에서 플러그인 실행은 되었으나, SDK의 Connect() 진행이 되지 않고, GetServerProperty()가 반환되지 않는 상황일 수 있으므로,
            // Connect()가 진행될 때까지 과도하게 상태체크를 시도하지 않도록 한다.
            if (m_parent.Workspace.Sdk == null)
            {
                return;
            }

            // Only a unit plugin role whose subtype is this plugin's Guid is polled. Any other
            // entity, or no entity at all, ends the check.
            var locRole = m_parent.Workspace.Sdk.GetEntity(m_parent.PluginGuid) as Role;
            if (locRole == null || locRole.Type != RoleType.UnitPlugin || locRole.SubType != Globals.AICameraPluginGuid)
            {
                return;
            }

            List<ExternalDeviceInfo> locExtDevList = null;
            DispatcherService.Invoke(() =>
            {
                // A copy is taken on the UI thread so this method can walk the list without racing
                // edits.
                locExtDevList = m_parent.PluginConfig.lstExternalDevice.ToList();
            });

            if (locExtDevList == null)
            {
                return;
            }

            var request = GetCgiRequestList(locExtDevList);

            // Cancelling the previous token makes that round's pending responses return early in
            // OnConnectTestResponse_IpSpeaker, so an older round cannot overwrite newer statuses.
            m_connectionTestCancellationSource.Cancel();
            m_connectionTestCancellationSource = new System.Threading.CancellationTokenSource();
            // IpSpeaker는 Connection test에 시간이 좀 더 걸림
            m_cameraCgiService.GetCgiStringBulk(request, OnConnectTestResponse_IpSpeaker, m_connectionTestCancellationSource.Token, 5000);
        }

        private List<CgiRequest> GetCgiRequestList(List<ExternalDeviceInfo> connectionTestIpSpeaker)
        {
            var list = new List<CgiRequest>(connectionTestIpSpeaker.Count);
            foreach (var item in connectionTestIpSpeaker)
            {
                var cgiRequest = GetCgiRequest(item);
                if (cgiRequest == null)
                {
                    continue;
                }

                list.Add(cgiRequest);
            }

            return list;
        }

        private CgiRequest GetCgiRequest(ExternalDeviceInfo extDevInfo)
        {
            // The stored user id and password are both decrypted only into this request. The URL
            // asks the device at its stored IP for its device info.
            return new CgiRequest()
            {
                Guid = extDevInfo.Guid,
                Ip = extDevInfo.IpAddr,
                Url = $@"http://{extDevInfo.IpAddr}/stw-cgi/system.cgi?msubmenu=deviceinfo&action=view",
                AccountInfoList = new List<AccountInfo>()
                {    
                    new AccountInfo(){ Id = StrongPW.DecryptPassword(extDevInfo.UserId),
                                       Password = StrongPW.DecryptPassword(extDevInfo.Password) },
                }
            };
        }

        private async System.Threading.Tasks.Task OnConnectTestResponse_IpSpeaker(CgiResponse cgiResponse, System.Threading.CancellationToken ct)
        {
            // A null response, or a response from a round that has been superseded, is ignored.
            if (cgiResponse == null || ct.IsCancellationRequested)
            {
                return;
            }

            List<GenetecTreeItem> uiFounds = null;
            // The tree is searched on the UI thread. When several items share the Guid, only the
            // last one found receives the status.
            DispatcherService.Invoke(() =>
            {
                uiFounds = m_parent.FindItems_IpSpeakerTree(cgiResponse.Guid);
            });
            if (uiFounds == null || uiFounds.Count == 0)
            {
                return;
            }

            var uiFound = uiFounds[uiFounds.Count - 1];

            // 연결 상태 올바르지 않음.
            if (cgiResponse.Success == false)
            {
                DebugLog.WriteLine($"Conection test failed {cgiResponse.Ip} 이유: {cgiResponse.ErrorStatus}");

                // Cancellation is checked again right before each status write, so a round
                // cancelled in the meantime changes nothing.
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                // The CGI error status is mapped first to an error type, and then by the parent to
                // the status shown on the tree item.
                var status = m_parent.GetCameraConnectionStatus(ConnectionTestResult.ConvertToErrorTypeFrom(cgiResponse.ErrorStatus));

                DispatcherService.Invoke(() =>
                {
                    uiFound.ConnectionStatus = status;
                });

                return;
            }

            // 연결 상태 올바름.
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                DispatcherService.Invoke(() =>
                {
                    uiFound.ConnectionStatus = CameraConnectionStatus.Succeeded;
                });
            }
        }

        #endregion

        /// <summary>
        /// The three detail lists are always enabled or disabled together.
        /// </summary>
        private void SetIsEnableToAll(bool enable)
        {
            AudioListEnable = enable;
            TtsListEnable = enable;
            TargetListEnable = enable;
        }

        #region Refresh Execute

        // Refresh 버튼 동작시 호출 됨
        private async void RefreshIpSpeakerExecute()
        {
            // 자동 Refresh는 Dirty 상태이면 pass
            if (m_parent.GetDirty()) return;

            // Because dirty pages were already skipped above, the InvokeSave at the end never
            // stores edits the user has not saved. A missing config or a missing list also ends
            // the refresh.
            if (m_parent.PluginConfig == null || m_parent.PluginConfig.lstExternalDevice == null)
            {
                return;
            }

            // 목록에 등록된 장치가 없으면
            if (m_parent.PluginConfig.lstExternalDevice.Count == 0)
            {
                // Refresh.
                m_parent.InvokeRefresh();
                return;
            }

            // The previous refresh is cancelled, and the new source is also kept in a local
            // variable. This run therefore keeps checking its own source even after a later
            // refresh replaces the field.
            m_refreshCancellationSource.Cancel();
            var refreshCancellationSource = m_refreshCancellationSource = new System.Threading.CancellationTokenSource();

            // 원본 객체는 UI에 바인딩되어 있고, LoadSetting() 함수에서 새롭게 데이터를 받아오지 않았기에, 리스트 객체 원본이 아닌 새로운 객체를 이용해 CGI 응답을 처리한다.
            List<ExternalDeviceInfo> newLstExternalDevInfo = null;

            var curLstExternalDevice = m_parent.PluginConfig.lstExternalDevice;
            foreach (var ipSpeaker in m_parent.PluginConfig.lstExternalDevice)
            {
                // Speakers are queried one after another, and each GetInfo is awaited before the
                // next one starts.
                var nowViewing = await GetIpSpeakerInfoHelper.GetInfo(ipSpeaker.IpAddr,
                     StrongPW.DecryptPassword(ipSpeaker.UserId),
                     StrongPW.DecryptPassword(ipSpeaker.Password),
                     refreshCancellationSource,
                     new WhenViewingIpSpeakerBehavior());

                // A newer refresh cancelled this one, so its results are discarded.
                if (refreshCancellationSource.IsCancellationRequested)
                {
                    return;
                }

                if (nowViewing != null)
                {
                    // Results accumulate. The first success copies the config list and later
                    // successes copy the previous result, so every refreshed speaker ends up in
                    // one list. For example, with speakers A and B where only B answers, the list
                    // becomes A plus the new B; if no speaker answers, nothing is saved.
                    var refreshedList = MakeListAfterRefreshIpSpeakerExecution(newLstExternalDevInfo ?? m_parent.PluginConfig.lstExternalDevice, ipSpeaker, nowViewing);
                    if (refreshedList != null)
                    {
                        newLstExternalDevInfo = refreshedList;
                    }
                }
            }

            if (newLstExternalDevInfo == null)
            {
                return;
            }

            // If the list was swapped during the awaits, the refreshed list is dropped.
            if (curLstExternalDevice != m_parent.PluginConfig.lstExternalDevice)
            {
                return;
            }

            m_parent.PluginConfig.lstExternalDevice = newLstExternalDevInfo;

            // Unlike add and delete, which only mark the page dirty, a refresh is saved at once
            // and the page is then reloaded.
            m_parent.InvokeSave();
            m_parent.InvokeRefresh();
        }

        /// <summary>
        /// Returns a copy of sourceList in which the entry whose MAC matches nowViewing (the
        /// configured speaker) is replaced by newDevice (the info just read). It returns null when
        /// the list is empty or no MAC matches, and the caller then keeps its previous list.
        /// </summary>
        private List<ExternalDeviceInfo> MakeListAfterRefreshIpSpeakerExecution(List<ExternalDeviceInfo> sourceList, ExternalDeviceInfo nowViewing, ExternalDeviceInfo newDevice)
        {
            // you must refresh the retrieved list separately. Do not refresh the original list.
            var newLstExternalDevInfo = new List<ExternalDeviceInfo>(sourceList);
            if (newLstExternalDevInfo.Count == 0)
            {
                return null;
            }

            var index = newLstExternalDevInfo.FindIndex(ipSpeaker => ipSpeaker.MACAddr == nowViewing.MACAddr);
            if (index != -1)
            {
                newLstExternalDevInfo[index] = newDevice;
            }
            else
            {
                return null;
            }

            return newLstExternalDevInfo;
        }

        #endregion

        #region INotifyPropertyChanged Members
        //** method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        [Properties.NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}

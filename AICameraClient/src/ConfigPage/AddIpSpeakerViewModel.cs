/*
 * View model for a dialog that adds an IP speaker. The dialog binds the address, user name and
 * password inputs; the add command validates them, queries the device through
 * GetIpSpeakerInfoHelper, and hands the result to the callback given to Init. While that query
 * runs, closing and cancelling are turned off and then restored. Call Init after construction and
 * before the command runs, or a successful result reaches no callback.
 */
using AICameraClient.Dialogs;
using AICameraClient.Helper;
using AICameraClient.Model;
using AICameraClient.Properties;
using AICameraCommon;
using AICameraClient.Localization;
using GalaSoft.MvvmLight.Command;
using Genetec.Sdk;
using System;
using System.ComponentModel;
using System.Threading;

namespace AICameraClient.ConfigPage
{
    public class AddIpSpeakerViewModel : INotifyPropertyChanged
    {
        // ip 스피커 연결 시도 완료 완료 액션
        Action<ExternalDeviceInfo> m_ipSpeakerConnectionTestCompleted;
        private IEngine m_sdkEngine { get; set; }

        // ip 카메라 연결 확인 test를 수행하고 있는지 확인하는 cancellation Token source
        private CancellationTokenSource m_connectionTestCancellationSource = new CancellationTokenSource();
        
        private string inputIpAddr = string.Empty;
        private string inputUserName = string.Empty;
        private string inputPassword = string.Empty;

        // iparm camera 연결 종료 가능 여부
        private bool m_canClose = true;

        // canClose false 설정 시 카운트하는 값.
        // close dialog 중에 dialog의 close 기능을 막게 되면 close count가 계속 증가할 수 있는데.. 이를 방지하기 위함
        // dialog 는 마지막에 연결하고나 취소한 상태일 테니.. 그때 값을 재설정해줄 예정
        private uint m_disableCloseCount;

        private bool m_cancelEnable = true;

        private RelayCommand m_addCameraCommand;
        public AddIpSpeakerViewModel(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;
        }

        public void Init(Action<ExternalDeviceInfo> connectionTestCompleted)
        {
            m_ipSpeakerConnectionTestCompleted = connectionTestCompleted;
        }

        public string InputIpAddr
        {
            get => inputIpAddr;
            set
            {
                inputIpAddr = value;
                OnPropertyChanged();
            }
        }

        public string InputUserName
        {
            get => inputUserName;
            set
            {
                inputUserName = value;
                OnPropertyChanged();
            }
        }

        public string InputPassword
        {
            get => inputPassword;
            set
            {
                inputPassword = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Created lazily on first read, so every binding shares one instance.
        /// </summary>
        public RelayCommand AddCameraCommand => m_addCameraCommand ?? (m_addCameraCommand = new RelayCommand(AddCameraExecute, false));



        /// <summary>
        /// Works like a counter: each false adds one and each true removes one, and the value reads
        /// true only at zero. Setting false twice and then true once leaves the count at 1, so
        /// closing stays blocked until a second true arrives.
        /// </summary>
        public bool CanClose
        {
            get => m_canClose;
            set
            {
                CalculateDisableCloseCount(value);

                if (m_disableCloseCount > 0)
                {
                    m_canClose = false;
                }
                else
                {
                    m_canClose = true; 
                }

                OnPropertyChanged();
                
                // 여기서 currently m_canClose 값은 이 값을 설정하려던 함수에서 설정하는 값과 같다.
                CancelEnable = m_canClose;
            }
        }

        public bool CancelEnable
        {
            get => m_cancelEnable;
            set
            {
                m_cancelEnable = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Read once when the object is built, unlike the Str properties, which look up their text
        /// on every read.
        /// </summary>
        private string m_msgOkAddUnit = Language.GetInstance().GetText("IDS_CMS_OK_ADD_UNIT");

        private async void AddCameraExecute()
        {
            if (ValidateUserInputAccountInfo() == false)
            {
                return;
            }

            // Cancels any query still running before the new one starts.
            m_connectionTestCancellationSource.Cancel();
            m_connectionTestCancellationSource = new CancellationTokenSource();
            // Blocks closing while the query is awaited; the finally block restores it on every
            // exit, including the early return on a null result.
            CanClose = false;

            try
            {
                var ipSpeakerInfo =
                    await GetIpSpeakerInfoHelper.GetInfo(InputIpAddr, InputUserName, InputPassword, m_connectionTestCancellationSource, new WhenAddingIpSpeakerBehavior());

                // A null result skips both the callback and the success message.
                if (ipSpeakerInfo == null)
                {
                    return;
                }

                this.m_ipSpeakerConnectionTestCompleted?.Invoke(ipSpeakerInfo);
                CustomMessageWindow.Show(m_msgOkAddUnit, string.Empty, EMessageType.Information);
            }
            finally
            {
                CanClose = true;
            }
        }

        /// <summary>
        /// Returns false and shows a message if the address or the user name equals string.Empty.
        /// The password is not checked. Because it compares against string.Empty, a null value
        /// passes the check.
        /// </summary>
        private bool ValidateUserInputAccountInfo()
        {
            if (InputIpAddr == string.Empty)
            {
                CustomMessageWindow.Show(StrEmptyUserName, string.Empty, EMessageType.Information);
                return false;
            }

            if (InputUserName == string.Empty)
            {
                CustomMessageWindow.Show(StrEmptyUserName, string.Empty, EMessageType.Information);
                return false;
            }

            return true;
        }

        private void CalculateDisableCloseCount(bool canClose)
        {
            if (canClose)
            {
                // Stops at zero because the field is unsigned: decrementing 0 would wrap around to
                // uint.MaxValue and block closing for good.
                m_disableCloseCount = m_disableCloseCount > 0 ? m_disableCloseCount - 1 : m_disableCloseCount;
            }
            else
            {
                m_disableCloseCount++;
            }
        }

        /// <summary>
        /// Each Str property asks Language for its text on every read, so the text follows whatever
        /// Language returns at that moment.
        /// </summary>
        public string StrTitleText => Language.GetInstance().GetText("IDS_CMS_ADD_IP_AUDIO");
        public string StrCameraList => Language.GetInstance().GetText("IDS_CMS_CAMERA_LIST");
        public string StrIPAddress => Language.GetInstance().GetText("IDS_CMS_IP_ADDRESS");
        public string StrStatus => Language.GetInstance().GetText("IDS_CMS_STATUS");
        public string StrUserName => Language.GetInstance().GetText("IDS_CMS_USER_NAME");
        public string StrPassword => Language.GetInstance().GetText("IDS_CMS_PASSWORD");
        public string StrShowPW => Language.GetInstance().GetText("IDS_CMS_VIEW_PASSWORD");
        public string StrApply => Language.GetInstance().GetText("IDS_CMS_APPLY");
        public string StrClose => Language.GetInstance().GetText("IDS_CMS_CLOSE");
        public string StrEmptyUserName => Language.GetInstance().GetText("IDS_CMS_MSG_EMPTY_ID");

        public event PropertyChangedEventHandler PropertyChanged;


        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

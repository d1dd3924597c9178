/*
 * Lets a user set up an action that plays a chosen sound on a chosen output target of an IP
 * speaker, and saves or restores that choice as a string. The view forwards Initialize, Serialize
 * and Deserialize to its view model, and copies every change of the view model's Recipients into
 * its own Recipients list. FillIpSpeakerSource starts an asynchronous role query. Its callback
 * finds the plugin role, reads its configuration and, on the UI dispatcher, fills IpSpeakerSource.
 * A saved choice kept by Deserialize is applied either at once, if the list is already filled, or
 * when the callback finishes, so the two may run in either order.
 */
using System;

using System.Collections.Specialized;

using System.ComponentModel;

using System.Linq;

 

using Genetec.Sdk.Diagnostics.Logging.Core;


using System.Windows.Controls;

using Genetec.Sdk.Queries;

using Genetec.Sdk.Entities;

using Genetec.Sdk.Entities.Utilities;

using Genetec.Sdk.Workspace.Components.CustomAction;

using Genetec.Sdk.Workspace;

using AICameraClient.Model;
using AICameraCommon.Log;

using System.Collections.ObjectModel;


using System.Windows;

using System.Windows.Controls.Primitives;

 

namespace AICameraClient.Controls
{
    public partial class DispatchIpSpeakerActionView : CustomActionView
    {
        /// <summary>
        /// Created per view instance and disposed together with the view.
        /// </summary>
        private readonly Logger m_logger;

        private readonly DispatchIpSpeakerActionViewModel m_vm = new DispatchIpSpeakerActionViewModel();

        public DispatchIpSpeakerActionView()
        {

            // Setting DataContext before InitializeComponent lets the XAML bindings resolve
            // against the view model as soon as they are created.
            DataContext = m_vm;
            m_logger = Logger.CreateInstanceLogger(this);
            InitializeComponent();
        }

        /// <summary>
        /// Must run before FillIpSpeakerSource, because the view model reads Workspace and uses the
        /// dispatcher, and both stay unset until this call.
        /// </summary>
        public override void Initialize(Workspace workspace)
        {
            base.Initialize(workspace);
            m_vm.Initialize(workspace, Dispatcher);
            m_vm.Recipients.CollectionChanged += Recipients_CollectionChanged;
        }

        public override void Dispose()
        {
            m_logger.Dispose();
            // Detaches the handler added in Initialize, so the view model no longer calls back
            // into a disposed view.
            m_vm.Recipients.CollectionChanged -= Recipients_CollectionChanged;
            base.Dispose();
        }

        public void FillIpSpeakerSource()
        {
            m_vm.FillIpSpeakerSource();
        }

        protected override string Serialize()
        {
            return m_vm.Serialize();
        }

        protected override void Deserialize(string payload)
        {
            m_vm.Deserialize(payload);
        }

        /// <summary>
        /// Copies changes of the view model's Recipients into the view's list. For example,
        /// SetRecipient's Clear then Add(roleGuid) arrives as a Reset that empties the list, then
        /// an add with NewStartingIndex 0 that inserts the role Guid at position 0.
        /// </summary>
        private void Recipients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                Recipients.Clear();
            }

            if (e.OldItems != null)
            {
                Recipients.RemoveAt(e.OldStartingIndex);
            }

            if (e.NewItems != null)
            {
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    Recipients.Insert(e.NewStartingIndex + i, (Guid)e.NewItems[i]);
                }
            }
        }
    }

    /// <summary>
    /// Holds the speaker, sound and target chosen in the action editor, plus the loaded speaker
    /// list. Recipients holds the plugin role's Guid only while a sound, a target and the role are
    /// all known.
    /// </summary>
    public class DispatchIpSpeakerActionViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        private IpSpeakerModel m_selectedIpSpeaker;
        public IpSpeakerModel SelectedIpSpeaker
        {
            get { return m_selectedIpSpeaker; }
            set
            {
                m_selectedIpSpeaker = value;
                NotifyPropertyChanged("SelectedIpSpeaker");
            }
        }

        private SoundFileModel m_selectedSound;
        public SoundFileModel SelectedSound
        {
            get { return m_selectedSound; }
            set
            {
                m_selectedSound = value;
                // Recomputes Recipients before raising the change, so listeners of this property
                // already see the updated recipient list.
                SetRecipient();
                NotifyPropertyChanged("SelectedSound");
            }
        }

        private OutputTargetModel m_selectedTarget;
        public OutputTargetModel SelectedTarget
        {
            get { return m_selectedTarget; }
            set
            {
                m_selectedTarget = value;
                SetRecipient();
                NotifyPropertyChanged("SelectedTarget");
            }
        }

        public ObservableCollection<IpSpeakerModel> IpSpeakerSource
        { get; set; } = new ObservableCollection<IpSpeakerModel>();

        public ObservableCollection<Guid> Recipients
        { get; set; } = new ObservableCollection<Guid>();
        /// <summary>
        /// Restored from the payload and only compared with Guid.Empty. A saved action without a
        /// recipient restores no selection.
        /// </summary>
        private Guid m_preSelectedRecipient = Guid.Empty;

        /// <summary>
        /// The localized labels are read once, when the view model is constructed.
        /// </summary>
        public string StrAudio { get; set; } = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_AUDIO");
        public string StrSoundSource { get; set; } = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_SOUND_SOURCE");
        public string StrTarget { get; set; } = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_TARGET");

        public Workspace Workspace { get; private set; }
        private System.Windows.Threading.Dispatcher m_dispatcher;
        public void Initialize(Workspace workspace, System.Windows.Threading.Dispatcher dispatcher)
        {
            Workspace = workspace;
            m_dispatcher = dispatcher;
        }

        /// <summary>
        /// The saved choice is held here until the speaker list exists, because a selection can
        /// only be matched against loaded items.
        /// </summary>
        private string m_preSelectedIpSpeakerMacAddress;
        private AICameraCommon.SoundItem m_preSelectedSound;
        private AICameraCommon.OutputTargetItem m_preSelectedTarget;

        public void FillIpSpeakerSource()
        {
            if (Workspace.Sdk == null) return;
            var query = Workspace.Sdk.ReportManager.CreateReportQuery(Genetec.Sdk.ReportType.EntityConfiguration) as EntityConfigurationQuery;
            query.EntityTypeFilter.Add(Genetec.Sdk.EntityType.Role, new byte[0]);
            query.DownloadAllRelatedData = true;
            // The query object is passed as the async state, so the callback can call EndQuery on
            // it.
            query.BeginQuery(OnLoadRolesQueryCompleted, query);
        }

        /// <summary>
        /// Set only inside the dispatcher callback, once a plugin role with a device list is found.
        /// Serialize and SetRecipient both depend on it.
        /// </summary>
        private Role m_pluginRole = null;
        public string Serialize()
        {
            // Until the plugin role has been found, the action saves as an empty string. A speaker,
            // target or sound not chosen yet saves as null and is restored as not chosen.
            if (m_pluginRole == null) return string.Empty;

            return new AICameraCommon.Utils.DispatchIpSpeakerAction(
                SelectedIpSpeaker?.MACAddr,
                SelectedTarget == null ? null : AICameraClient.Helper.ExternalDeviceInfoHelper.CreateNew(SelectedTarget),
                SelectedSound == null ? null : AICameraClient.Helper.ExternalDeviceInfoHelper.CreateNew(SelectedSound),
                m_pluginRole.Guid
            ).Serialize();
        }

        public void Deserialize(string payload)
        {
            var saveItem = AICameraCommon.Utils.DispatchIpSpeakerAction.Deserialize(payload);
            // A payload that does not deserialize leaves any earlier saved choice unchanged.
            if (saveItem == null) return;
            m_preSelectedIpSpeakerMacAddress = saveItem.IpSpeakerMacAddress;
            m_preSelectedSound = saveItem.SoundItem;
            m_preSelectedTarget = saveItem.OutputTargetItem;
            m_preSelectedRecipient = saveItem.RecipientGuid;

            // An empty list also occurs when the plugin role has no usable device. In that case
            // the saved choice is stored but not applied.
            if (IpSpeakerSource.Count != 0)  // query에 대한 콜백이 완료된 후면...
            {
                SetPropertiesAfterQuery();
            }
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Recipients ends up either empty or holding only the role Guid. Clearing before Add keeps
        /// the Guid from appearing twice.
        /// </summary>
        private void SetRecipient()
        {
            if (SelectedSound == null || SelectedTarget == null || m_pluginRole == null)
            {
                Recipients.Clear();
                return;
            }

            Recipients.Clear();
            Recipients.Add(m_pluginRole.Guid);
        }

        /// <summary>
        /// Scans the query result for the plugin role. All changes to the bound collections are
        /// then moved onto the view's dispatcher.
        /// </summary>
        private void OnLoadRolesQueryCompleted(IAsyncResult ar)
        {
            var query = ar.AsyncState as EntityConfigurationQuery;
            if (query == null || Workspace.Sdk == null) return;

            var queryResult = query.EndQuery(ar);
            Role pluginRole = null;
            AICameraCommon.PluginConfig pluginConfig = null;
            foreach (System.Data.DataRow row in queryResult.Data.Rows)
            {
                // The first column is parsed as a Guid, and a value that is not a Guid throws
                // FormatException.
                var role = Workspace.Sdk.GetEntity<Role>(new Guid(row[0].ToString()));
                if (role == null) continue;
                // Only roles whose SubType equals the plugin GUID and that have a specific
                // configuration count. The first such role wins, and the loop stops there.
                if (role.SubType != AICameraCommon.Globals.AICameraPluginGuid) continue;

                if (role.SpecificConfiguration == null) continue;
                pluginRole = role;
                pluginConfig = SerializationHelper.DeserializeFromString<AICameraCommon.PluginConfig>(role.SpecificConfiguration);

                break;
            }

            void FillIpSpeakerSourceFromQuery()
            {
                IpSpeakerSource.Clear();
                // Clearing first stops a repeated FillIpSpeakerSource from adding devices twice.
                // If no role or device list was found, m_pluginRole keeps its earlier value.
                if (pluginRole == null || pluginConfig == null || pluginConfig.lstExternalDevice == null) return;

                m_pluginRole = pluginRole;
                foreach (var item in pluginConfig.lstExternalDevice)
                {
                    // A device without any sound or any target offers nothing to choose, so it is
                    // left out of the list.
                    if (item.Sounds.Count == 0 || item.OutputTargets.Count == 0) continue;
                    IpSpeakerSource.Add(AICameraClient.Helper.IpSpeakerModelHelper.CreateNew(item));
                }
                SetPropertiesAfterQuery();
            };
            m_dispatcher.BeginInvoke((Action)FillIpSpeakerSourceFromQuery, new object[0]);
        }

        /// <summary>
        /// Applies the saved choice in the order speaker, sound, target, because sound and target
        /// are searched in the chosen speaker's lists. The sound is matched by kind and name, the
        /// target by kind and Id. At the first item that cannot be found, it logs, sends a
        /// localized message to the logged-in user and stops, leaving the later selections as they
        /// were. Recipients fills only after SelectedTarget is set.
        /// </summary>
        private void SetPropertiesAfterQuery()
        {
            Recipients.Clear();
            if ((m_preSelectedIpSpeakerMacAddress == null) ||
                (m_preSelectedSound == null) ||
                (m_preSelectedTarget == null) ||
                (m_preSelectedRecipient == Guid.Empty) ||
                (Workspace.Sdk == null))
            {
                return;
            }

            SelectedIpSpeaker = IpSpeakerSource.FirstOrDefault(x => x.MACAddr == m_preSelectedIpSpeakerMacAddress);

            if (SelectedIpSpeaker == null)
            {
                var msg = "IpSpeaker with macaddress " + m_preSelectedIpSpeakerMacAddress + " no longer exists.";
                GenetecLogger.WriteLine("Data does not exist : " + msg);
                msg = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_NO_IP_AUDIO");
                Workspace.Sdk.ActionManager.SendMessage(Workspace.Sdk.LoggedUser.Guid, msg, 10);
                return;
            }

            SelectedSound = SelectedIpSpeaker.Sounds.FirstOrDefault(x => x.SoundSourceKind == m_preSelectedSound.SoundSourceKind && x.Name == m_preSelectedSound.Name);
            if (SelectedSound == null)
            {
                var msg = "Sound with Name " + m_preSelectedSound.Name + " no longer exists.";
                GenetecLogger.WriteLine("Data does not exist : " + msg);
                msg = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_NO_SOURCE");

                Workspace.Sdk.ActionManager.SendMessage(Workspace.Sdk.LoggedUser.Guid, msg, 10);
                return;
            }

            SelectedTarget = SelectedIpSpeaker.OutputTargets.FirstOrDefault(x => x.OutputTargetKind == m_preSelectedTarget.OutputTargetKind && x.Id == m_preSelectedTarget.Id);
            if (SelectedTarget == null)
            {
                var msg = "Target with Name " + m_preSelectedTarget.Name + " no longer exists.";
                GenetecLogger.WriteLine("Data does not exist : " + msg);
                msg = AICameraClient.Localization.Language.GetInstance().GetText("IDS_CMS_NO_TARGET");

                Workspace.Sdk.ActionManager.SendMessage(Workspace.Sdk.LoggedUser.Guid, msg, 10);
                return;
            }
        }
    }
}

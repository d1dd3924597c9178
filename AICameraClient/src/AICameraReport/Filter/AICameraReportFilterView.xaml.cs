/*
 * Code-behind for the filter panel: it binds to the filter view model, fills a checkable entity
 * tree with cameras, camera groups and areas, and turns tree checks and popup choices into view
 * model updates. When the panel loads, it builds the tree from the plugin role's configuration,
 * restores checks from the view model's camera list and starts listening for entity invalidations.
 * Unloading stops that listening. A remote change to the plugin role reloads the tree on the
 * dispatcher, and labels are filled once from the localization lookup in the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using AICameraClient.Controls;
using AICameraClient.Helper;
using AICameraClient.Localization;

using AICameraCommon;

using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;

using Colors = AICameraClient.AICameraCommonLib.Colors;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// Interaction logic for AICameraReportFilterView.xaml
    /// </summary>
    public partial class AICameraReportFilterView : UserControl
    {
        /// <summary>
        /// GUID of the plugin role found by GetPluginConfig; the invalidation handler compares
        /// against it to know when to reload the tree.
        /// </summary>
        private Guid m_pluginGuid;
        private Language LanguageInstance;

        public AICameraReportFilterView(AICameraReportFilterViewModel aicameraReportFilterViewModel)
        {
            InitializeComponent();

            // Set before anything reads ViewModel, which casts DataContext back to the view model
            // type.
            DataContext = aicameraReportFilterViewModel;

            LanguageInstance = AICameraClient.Localization.Language.GetInstance();

            SetLanguage();

            Loaded += AICameraReportFilterView_Loaded;
            Unloaded += AICameraReportFilterView_Unloaded;
        }

        private void AICameraReportFilterView_Loaded(object sender, RoutedEventArgs e)
        {
            // Person is preselected each time the panel loads.
            rdoPerson.IsChecked = true;
            // Tree options are set before Initialize and LoadTree, and saved checks are restored
            // only after LoadTree so the items exist to be checked.
            m_tree.IsCheckable = true;
            m_tree.EntityFilter = new System.Collections.Generic.List<EntityType> { EntityType.Camera, EntityType.CameraGroup, EntityType.Area };
            m_tree.Initialize(ViewModel.SdkEngine);
            m_tree.LoadTree(GetPluginConfig());
            ShowCheckedCameras();

            // Paired with the unsubscribe in Unloaded so repeated loads do not stack handlers.
            SubscribeSdk();
        }

        private void AICameraReportFilterView_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeSdk();
        }

        /// <summary>
        /// Starts from the default config and scans every role; for each plugin role of the AI
        /// camera subtype, it records the role GUID and takes the role's stored configuration, or
        /// the default when that is blank. If several roles match, the last one scanned wins; if
        /// none match, the default is returned and m_pluginGuid keeps its earlier value.
        /// </summary>
        private PluginConfig GetPluginConfig()
        {
            var sdkEngine = ViewModel.SdkEngine;

            var retVal = PluginConfig.GetDefaultConfig();

            var pluginList = sdkEngine.GetEntities(EntityType.Role);
            if (pluginList == null) return retVal;

            foreach (Role plugin in pluginList)
            {
                if (plugin == null) continue;

                if (plugin.Type != RoleType.Plugin) continue;
                if (plugin.SubType != Globals.AICameraPluginGuid) continue;

                m_pluginGuid = plugin.Guid;
                retVal = string.IsNullOrWhiteSpace(plugin.SpecificConfiguration)
                        ? PluginConfig.GetDefaultConfig()
                        : SerializationHelper.DeserializeFromString<PluginConfig>(plugin.SpecificConfiguration);
            }

            return retVal;
        }

        private AICameraReportFilterViewModel ViewModel => (AICameraReportFilterViewModel)DataContext;

        /// <summary>
        /// Checks the tree's cameras that the filter lists, as when a saved filter is shown again.
        /// </summary>
        private void ShowCheckedCameras()
        {
            // A null camera list is treated as empty, and every tree item that GetItem returns for
            // a GUID is checked, not just the first.
            foreach (var cameraGuid in ViewModel.LstCameraGuid ?? new System.Collections.Generic.List<Guid>())
            {
                m_tree.GetItem(cameraGuid).ForEach(item => item.IsChecked = true);
            }
        }

        private void M_tree_ItemCheckedChanged(object sender, EventArgs e)
        {
            // Replaces the view model's camera list with every checked GUID except the system
            // configuration entity, e.g. checked items {camera A, camera B, system configuration}
            // give [A, B].
            ViewModel.LstCameraGuid = m_tree.CheckedItems.Where(g => g != SdkGuids.SystemConfiguration).ToList();
        }

        /// <summary>
        /// Selects the class chosen in the popup: 0 person, 1 face, 2 vehicle, 3 licence plate, 4 group.
        /// </summary>
        private void BtnSelectClass_Click(object sender, RoutedEventArgs e)
        {
            var popup = new SelectClassPopup { Owner = Window.GetWindow(this) };
            popup.ShowDialog();
            // numSelectedMenu indexes this five-element array directly, so it must be 0 to 4 when
            // the popup closes.
            new[] { rdoPerson, rdoFace, rdoVehicle, rdoLicensePlate, rdoFFGroup }[popup.numSelectedMenu].IsChecked = true;
        }

        private void BtnAreaSetting_Click(object sender, RoutedEventArgs e)
        {
            var filter = ViewModel.AICameraReportFilter;
            var popup = new AreaSettingPopup(ViewModel.SdkEngine) { Owner = Window.GetWindow(this) };
            // The popup starts from the filter's current camera list and hitmaps; only a true
            // dialog result writes its dictionary back, so cancelling leaves the filter unchanged.
            popup.SetDicHitmap(filter.lstCamGuidForHitmap, filter.lstHitmap);
            if (popup.ShowDialog() == true)
            {
                ViewModel.SetHitmaps(popup.dicHitmap);
            }
        }

        /// <summary>
        /// Opens the manufacturer and model picker with the filter's choices checked; its checks
        /// go into the filter as they change.
        /// </summary>
        private void BtnFFManufacturer_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CheckFFModelPicker();
            new FFModelListPopup { Owner = Window.GetWindow(this), DataContext = ViewModel.FFModelPicker }.ShowDialog();
        }

        private void SubscribeSdk()
        {
            ViewModel.SdkEngine.EntitiesInvalidated += SdkEngine_EntitiesInvalidated;
        }

        private void UnsubscribeSdk()
        {
            ViewModel.SdkEngine.EntitiesInvalidated -= SdkEngine_EntitiesInvalidated;
        }

        private void SdkEngine_EntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs entitiesInvalidated)
        {
            foreach (var entityUpdateInfo in entitiesInvalidated.Entities)
            {
                // Updates made by this client are skipped; only remote changes to the recorded
                // plugin role reload the tree.
                if (entitiesInvalidated.IsLocalUpdate) continue;

                if (entityUpdateInfo.EntityType == EntityType.Role && entityUpdateInfo.EntityGuid == m_pluginGuid)
                {
                    // Runs the reload through DispatcherService so the tree, a UI control, is
                    // touched on the UI thread.
                    DispatcherService.Invoke(() => m_tree.LoadTree(GetPluginConfig()));
                }
            }
        }

        /// <summary>
        /// Fills every label, group header and button caption from the localization lookup; it runs
        /// once in the constructor, so the shown text changes later only if this is called again.
        /// </summary>
        public void SetLanguage()
        {
            lblPerson.Content = LanguageInstance.GetText("IDS_CMS_HUMAN");
            lblFace.Content = LanguageInstance.GetText("IDS_CMS_FACE");
            lblVehicle.Content = LanguageInstance.GetText("IDS_CMS_VEHICLE");
            lblLicensePlate.Content = LanguageInstance.GetText("IDS_CMS_LICENSE_PLATE");
            lblFFGroup.Content = LanguageInstance.GetText("IDS_CMS_ROAD_AI");
            btnSelectClass.Content = LanguageInstance.GetText("IDS_CMS_SELECT_CLASS");

            grpPersonGender.Header = LanguageInstance.GetText("IDS_CMS_GENDER");
            chkPersonMale.Content = LanguageInstance.GetText("IDS_CMS_MALE");
            chkPersonFemale.Content = LanguageInstance.GetText("IDS_CMS_FEMALE");
            grpPersonUpperColor.Header = LanguageInstance.GetText("IDS_CMS_CLOTH_TOP");
            grpPersonLowerColor.Header = LanguageInstance.GetText("IDS_CMS_CLOTH_BOTTOM");
            grpPersonBag.Header = LanguageInstance.GetText("IDS_CMS_BAG");
            chkPersonBag.Content = LanguageInstance.GetText("IDS_CMS_BAG");
            chkPersonNoBag.Content = LanguageInstance.GetText("IDS_CMS_NO_BAG");

            grpFaceGender.Header = LanguageInstance.GetText("IDS_CMS_GENDER");
            chkFaceMale.Content = LanguageInstance.GetText("IDS_CMS_MALE");
            chkFaceFemale.Content = LanguageInstance.GetText("IDS_CMS_FEMALE");
            grpFaceAge.Header = LanguageInstance.GetText("IDS_CMS_AGE");
            chkFaceYoung.Content = LanguageInstance.GetText("IDS_CMS_YOUNG");
            chkFaceAdult.Content = LanguageInstance.GetText("IDS_CMS_ADULT");
            chkFaceMiddle.Content = LanguageInstance.GetText("IDS_CMS_MIDDLE");
            chkFaceSenior.Content = LanguageInstance.GetText("IDS_CMS_SENIOR");
            grpFaceGlasses.Header = LanguageInstance.GetText("IDS_CMS_GLASSES");
            chkFaceGlasses.Content = LanguageInstance.GetText("IDS_CMS_GLASSES");
            chkFaceNoGlasses.Content = LanguageInstance.GetText("IDS_CMS_NO_GLASSES");
            grpFaceMask.Header = LanguageInstance.GetText("IDS_CMS_MASK");
            chkFaceMask.Content = LanguageInstance.GetText("IDS_CMS_MASK");
            chkFaceNoMask.Content = LanguageInstance.GetText("IDS_CMS_NO_MASK");

            grpVehicleType.Header = LanguageInstance.GetText("IDS_CMS_TYPE2");
            chkVehicleCar.Content = LanguageInstance.GetText("IDS_CMS_CAR");
            chkVehicleBus.Content = LanguageInstance.GetText("IDS_CMS_BUS");
            chkVehicleTruck.Content = LanguageInstance.GetText("IDS_CMS_TRUCK");
            chkVehicleMotorcycle.Content = LanguageInstance.GetText("IDS_CMS_MOTORCYCLE");
            chkVehicleBicycle.Content = LanguageInstance.GetText("IDS_CMS_BICYCLE");
            grpVehicleColor.Header = LanguageInstance.GetText("IDS_CMS_COLOR_COLOR");
            chkLicensePlate.Content = LanguageInstance.GetText("IDS_CMS_LICENSE_PLATE");

            grpFFPlate.Header = LanguageInstance.GetText("IDS_CMS_LICENSE_PLATE");
            tblPlate1.Text = LanguageInstance.GetText("IDS_CMS_COMMA");
            tblPlate2.Text = LanguageInstance.GetText("IDS_CMS_EXAMPLE");
            grpFFCountry.Header = LanguageInstance.GetText("IDS_CMS_COUNTRY");
            grpFFType.Header = LanguageInstance.GetText("IDS_CMS_TYPE2");
            grpFFColor.Header = LanguageInstance.GetText("IDS_CMS_COLOR_COLOR");
            // Joins the manufacturer and model texts with a slash into one header.
            grpFFManufacturer.Header = $@"{LanguageInstance.GetText("IDS_CMS_MANUFACTURER")} / {LanguageInstance.GetText("IDS_CMS_MODEL")}";
            btnFFManufacturer.Content = LanguageInstance.GetText("IDS_CMS_EDIT");
            btnAreaSetting.Content = LanguageInstance.GetText("IDS_CMS_AREA_SETTING");
        }

    }
}

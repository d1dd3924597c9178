/*
 * Binds the report's filter view to one AICameraReportFilter, field by field. Each bound property
 * reads straight from the current filter and writes through Set, which runs the assignment and
 * then raises PropertyChanged under the caller's property name. Comma-separated text boxes go to
 * and from string lists through Join and Split. The constructor fills the manufacturer and model
 * picker once from a JSON resource and copies its check changes into the filter's manufacturer and
 * model lists; CheckFFModelPicker copies them back the other way when a filter is restored.
 * Replacing the whole filter raises a change for every binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using AICameraClient.Properties;
using AICameraCommon.Filters;
using Genetec.Sdk;
using Newtonsoft.Json;

namespace AICameraClient.AICameraReport.Filter
{
    /// <summary>
    /// Keeps the report filter current with the filter view's controls: each control binds to the
    /// property of the filter field it stands for, and every change raises PropertyChanged.
    /// </summary>
    public class AICameraReportFilterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every property here dereferences this field, so it must not be null; only assigning null
        /// through AICameraReportFilter would make it so.
        /// </summary>
        private AICameraReportFilter m_filter = new AICameraReportFilter();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gives the manufacturer and model picker the shipped list, each manufacturer with its
        /// models, and keeps the filter's manufacturers and models in step with its checks.
        /// </summary>
        public AICameraReportFilterViewModel()
        {
            // The name must match the embedded JSON file's resource name.
            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws.
            using (var stream = typeof(AICameraReportFilterViewModel).Assembly.GetManifestResourceStream("AICameraClient.AICameraReport.Filter.FFModelList.json"))
            using (var reader = new StreamReader(stream))
            {
                // The JSON maps each manufacturer name to an array of model names. For example
                // {"M": ["A", "B"]} becomes one manufacturer M with models A and B, each model
                // carrying M as its Manufacturer.
                var models = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(reader.ReadToEnd());
                FFModelPicker.SetListItem(models.Select(m => new FFManufacturerItem
                {
                    Name = m.Key,
                    LstFFModel = m.Value.Select(model => new FFModelItem { Name = model, Manufacturer = m.Key }).ToList()
                }).ToList());
            }
            // Both lists are rebuilt in full from the picker on each check change, so the filter
            // mirrors the picker's current checks rather than accumulating them. Only
            // FFManufacturerModels is announced, because it is the bound text built from these
            // lists.
            FFModelPicker.CheckedModelChanged += (s, e) =>
            {
                m_filter.lstFFManufacturer = FFModelPicker.LstCheckedManufacturer.Select(m => m.Name).ToList();
                m_filter.lstFFModel = FFModelPicker.LstCheckedFFModel.Select(m => m.Name).ToList();
                OnPropertyChanged(nameof(FFManufacturerModels));
            };
        }

        public KeywordItemSelectionPopupViewModel FFModelPicker { get; } = new KeywordItemSelectionPopupViewModel();

        public IEngine SdkEngine { get; private set; }

        /// <summary>Setting a whole filter, as a saved one, refreshes every binding.</summary>
        public AICameraReportFilter AICameraReportFilter
        {
            get => m_filter;
            set
            {
                m_filter = value;
                // An empty property name tells WPF bindings that every property of this object
                // changed, so each control rereads from the new filter.
                OnPropertyChanged(string.Empty);
            }
        }

        public void Initialize(IEngine sdkEngine)
        {
            SdkEngine = sdkEngine;
        }

        public bool IsCheckedPerson { get => m_filter.IsCheckedPerson; set => Set(() => m_filter.IsCheckedPerson = value); }
        public bool IsCheckedPersonMale { get => m_filter.IsCheckedPersonMale; set => Set(() => m_filter.IsCheckedPersonMale = value); }
        public bool IsCheckedPersonFemale { get => m_filter.IsCheckedPersonFemale; set => Set(() => m_filter.IsCheckedPersonFemale = value); }
        public ulong IsCheckedPersonUpperColor { get => m_filter.IsCheckedPersonUpperColor; set => Set(() => m_filter.IsCheckedPersonUpperColor = value); }
        public ulong IsCheckedPersonLowerColor { get => m_filter.IsCheckedPersonLowerColor; set => Set(() => m_filter.IsCheckedPersonLowerColor = value); }
        public bool IsCheckedPersonBag { get => m_filter.IsCheckedPersonBag; set => Set(() => m_filter.IsCheckedPersonBag = value); }
        public bool IsCheckedPersonNoBag { get => m_filter.IsCheckedPersonNoBag; set => Set(() => m_filter.IsCheckedPersonNoBag = value); }
        public bool IsCheckedFace { get => m_filter.IsCheckedFace; set => Set(() => m_filter.IsCheckedFace = value); }
        public bool IsCheckedFaceMale { get => m_filter.IsCheckedFaceMale; set => Set(() => m_filter.IsCheckedFaceMale = value); }
        public bool IsCheckedFaceFemale { get => m_filter.IsCheckedFaceFemale; set => Set(() => m_filter.IsCheckedFaceFemale = value); }
        public bool IsCheckedFaceYoung { get => m_filter.IsCheckedFaceYoung; set => Set(() => m_filter.IsCheckedFaceYoung = value); }
        public bool IsCheckedFaceAdult { get => m_filter.IsCheckedFaceAdult; set => Set(() => m_filter.IsCheckedFaceAdult = value); }
        public bool IsCheckedFaceMiddle { get => m_filter.IsCheckedFaceMiddle; set => Set(() => m_filter.IsCheckedFaceMiddle = value); }
        public bool IsCheckedFaceSenior { get => m_filter.IsCheckedFaceSenior; set => Set(() => m_filter.IsCheckedFaceSenior = value); }
        public bool IsCheckedFaceGlasses { get => m_filter.IsCheckedFaceGlasses; set => Set(() => m_filter.IsCheckedFaceGlasses = value); }
        public bool IsCheckedFaceNoGlasses { get => m_filter.IsCheckedFaceNoGlasses; set => Set(() => m_filter.IsCheckedFaceNoGlasses = value); }
        public bool IsCheckedFaceMask { get => m_filter.IsCheckedFaceMask; set => Set(() => m_filter.IsCheckedFaceMask = value); }
        public bool IsCheckedFaceNoMask { get => m_filter.IsCheckedFaceNoMask; set => Set(() => m_filter.IsCheckedFaceNoMask = value); }
        public bool IsCheckedVehicle { get => m_filter.IsCheckedVehicle; set => Set(() => m_filter.IsCheckedVehicle = value); }
        public bool IsCheckedVehicleCar { get => m_filter.IsCheckedVehicleCar; set => Set(() => m_filter.IsCheckedVehicleCar = value); }
        public bool IsCheckedVehicleBus { get => m_filter.IsCheckedVehicleBus; set => Set(() => m_filter.IsCheckedVehicleBus = value); }
        public bool IsCheckedVehicleTruck { get => m_filter.IsCheckedVehicleTruck; set => Set(() => m_filter.IsCheckedVehicleTruck = value); }
        public bool IsCheckedVehicleMotorcycle { get => m_filter.IsCheckedVehicleMotorcycle; set => Set(() => m_filter.IsCheckedVehicleMotorcycle = value); }
        public bool IsCheckedVehicleBicycle { get => m_filter.IsCheckedVehicleBicycle; set => Set(() => m_filter.IsCheckedVehicleBicycle = value); }
        /// <summary>
        /// In an unchecked context the cast keeps only the low 32 bits, so 0x100000001 is stored as
        /// 1, and the getter widens the stored value back to ulong.
        /// </summary>
        public ulong IsCheckedVehicleColor { get => m_filter.IsCheckedVehicleColor; set => Set(() => m_filter.IsCheckedVehicleColor = (uint)value); }
        public bool IsCheckedLicensePlate { get => m_filter.IsCheckedLicensePlate; set => Set(() => m_filter.IsCheckedLicensePlate = value); }
        public bool IsCheckedFFGroup { get => m_filter.IsCheckedFFGroup; set => Set(() => m_filter.IsCheckedFFGroup = value); }

        /// <summary>The plates of lstFFPlate as the text box shows them, separated by commas.</summary>
        public string FFPlates { get => Join(m_filter.lstFFPlate); set => Set(() => m_filter.lstFFPlate = Split(value)); }
        /// <summary>
        /// Same round trip as FFPlates: typing " KR , ,US" stores ["KR", "US"], which reads back as
        /// "KR, US".
        /// </summary>
        public string FFCountries { get => Join(m_filter.lstFFCountry); set => Set(() => m_filter.lstFFCountry = Split(value)); }
        public string FFTypes { get => Join(m_filter.lstFFType); set => Set(() => m_filter.lstFFType = Split(value)); }
        public string FFColors { get => Join(m_filter.lstFFColor); set => Set(() => m_filter.lstFFColor = Split(value)); }

        /// <summary>The manufacturers and models chosen in the picker, as the filter view shows them.</summary>
        public string FFManufacturerModels => Join((m_filter.lstFFManufacturer ?? new List<string>()).Concat(m_filter.lstFFModel ?? new List<string>()).ToList());

        /// <summary>
        /// Checks in the picker the manufacturers and models of the filter, as a restored one,
        /// before the picker is shown.
        /// </summary>
        public void CheckFFModelPicker()
        {
            // A null list in a restored filter counts as nothing checked.
            var manufacturers = m_filter.lstFFManufacturer ?? new List<string>();
            var models = m_filter.lstFFModel ?? new List<string>();
            FFModelPicker.ClearExecute();
            foreach (var item in FFModelPicker.LstDisplayItem)
            {
                // A manufacturer is checked by name only when it has no models, because setting
                // IsChecked true on one with models would check all of them. A manufacturer with
                // models is checked through its models instead.
                if (item.LstFFModel.Count == 0 && manufacturers.Contains(item.Name)) item.IsChecked = true;
                // Models are matched by name alone, so a model name listed under two manufacturers
                // is checked under both.
                item.LstFFModel.Where(m => models.Contains(m.Name)).ToList().ForEach(m => m.IsChecked = true);
            }
        }

        /// <summary>
        /// A null list shows as an empty string.
        /// </summary>
        private static string Join(List<string> values) => string.Join(", ", values ?? new List<string>());

        /// <summary>
        /// Splits on commas, trims each part and drops empty parts, so "a, ,b" gives ["a", "b"] and
        /// ",," gives an empty list. The text must not be null.
        /// </summary>
        private static List<string> Split(string text) => text.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();

        /// <summary>
        /// The getter returns the filter's own list, so edits made to it in place raise no
        /// PropertyChanged; only assigning a new list does.
        /// </summary>
        public List<Guid> LstCameraGuid
        {
            get => m_filter.lstCameraGuid;
            set => Set(() => m_filter.lstCameraGuid = value);
        }

        /// <summary>Keeps the areas set in the area popup, one movement map per camera.</summary>
        public void SetHitmaps(Dictionary<Guid, string> hitmaps)
        {
            // Keys and Values of the same unmodified dictionary enumerate in matching order, so
            // the i-th camera GUID string pairs with the i-th map.
            m_filter.lstCamGuidForHitmap = hitmaps.Keys.Select(g => g.ToString()).ToList();
            m_filter.lstHitmap = hitmaps.Values.ToList();
            // The change is raised under the name lstHitmap, which is not a property of this view
            // model.
            OnPropertyChanged(nameof(AICameraReportFilter.lstHitmap));
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. For example, setting
        /// IsCheckedFace writes the filter field and then raises PropertyChanged("IsCheckedFace").
        /// It raises the event even when the value is unchanged.
        /// </summary>
        private void Set(Action assign, [CallerMemberName] string propertyName = null)
        {
            assign();
            OnPropertyChanged(propertyName);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

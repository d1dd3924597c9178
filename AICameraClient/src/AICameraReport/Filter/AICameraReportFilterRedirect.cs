/*
 * Wraps the filter view model as a mandatory report filter whose state round-trips as a string.
 * The constructor builds the view model, hooks its property changes to OnModified and shows a view
 * bound to that same view model; Initialize later hands the view model the SDK engine. FilterData
 * serializes the view model's filter object, and FilterDataProxy exposes that string publicly for
 * the report page.
 */
using System.Windows.Controls;

using AICameraClient.Localization;

using AICameraCommon.Filters;

using Genetec.Sdk;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace.Pages;

using Colors = AICameraClient.AICameraCommonLib.Colors;

namespace AICameraClient.AICameraReport.Filter
{
    public class AICameraReportFilterRedirect : ReportFilter
    {
        protected override string FilterName { get { return Language.GetInstance().GetText("IDS_CMS_CAMERA") + " / " + Language.GetInstance().GetText("IDS_CMS_OBJECT_PROPERTIES"); } }
        protected override bool IsMandatory { get { return true; } }
        private IEngine m_sdkEngine { get; set; }

        public AICameraReportFilterViewModel AICameraReportFilterViewModel { get; set; }

        public AICameraReportFilterRedirect(IEngine sdkEngine)
        {
            m_sdkEngine = sdkEngine;

            AICameraReportFilterViewModel = new AICameraReportFilterViewModel();
            // Any property change in the view model marks the filter modified, so the report sees
            // edits made in the view.
            AICameraReportFilterViewModel.PropertyChanged += (s, e) => OnModified();

            Content = new AICameraReportFilterView(AICameraReportFilterViewModel);
            OnModified();
        }

        protected override void Initialize()
        {
            AICameraReportFilterViewModel.Initialize(m_sdkEngine);
        }

        public string FilterDataProxy
        {
            get
            {
                return FilterData;
            }
            set
            {
                FilterData = value;
            }
        }
        protected override string FilterData
        {
            get
            {
                return SerializationHelper.SerializeToString(AICameraReportFilterViewModel.AICameraReportFilter);
            }

            set
            {
                // Blank text, or text that does not deserialize, leaves the current filter in
                // place instead of replacing it with null.
                if (string.IsNullOrWhiteSpace(value)) return;

                var aicameraReportFilter = SerializationHelper.DeserializeFromString<AICameraReportFilter>(value);
                if (aicameraReportFilter == null) return;

                AICameraReportFilterViewModel.AICameraReportFilter = aicameraReportFilter;
            }
        }
    }
}

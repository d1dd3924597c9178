/*
 * Defines a report page that lists AI camera events in four columns and hides the built-in entity
 * filter in favour of a custom camera and object filter. The filter object is created the first
 * time CustomFilter is read and then cached. Serialize and Deserialize pass that filter's state
 * through as a text string encoded to bytes. Column headings come from the localization lookup
 * each time Fields is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

using AICameraClient.Helper;

using AICameraCommon;

using Genetec.Sdk;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;

namespace AICameraClient.AICameraReport
{
    using AICameraClient.Localization;
    using AICameraReport.Filter;
    [Genetec.Sdk.Workspace.Pages.Page(typeof(AICameraReportPageDescriptor))]
    public class AICameraReportPage : ReportPage
    {
        /// <summary>
        /// Largest size, in pixels, that a snapshot image may be drawn at in its cell; only the
        /// Snapshot column uses these two limits.
        /// </summary>
        private const int ImageMaxWidth = 180;
        private const int ImageMaxHeight = 180;
        private const int ColumnInitWidth = 240;
        private const int ThumbnailColumnInitWidth = 70;

        private AICameraReportFilterRedirect m_filter;

        /// <summary>
        /// Cameras are chosen in the custom filter's tree instead, so the stock entity filter is
        /// hidden while the time range filter stays.
        /// </summary>
        protected override bool DisplayEntityFilter => false;

        protected override bool DisplayTimeRangeFilter => true;

        protected override List<EntityType> EntityTypes => new List<EntityType>() {
            EntityType.Camera
        };

        /// <summary>
        /// Builds a new list with freshly looked-up headings on every read; only CameraName and
        /// EventTime are flagged IsSource.
        /// </summary>
        public override List<ReportField> Fields
        {
            get
            {
                return new List<ReportField>() 
                {
                    new ReportField()
                    {
                        Name = "Snapshot",
                        DisplayName = Language.GetInstance().GetText("IDS_CMS_THUMBNAIL"),
                        Type = ReportFieldType.Image,
                        ImageMaxWidth = ImageMaxWidth,
                        ImageMaxHeight = ImageMaxHeight,
                        InitialWidth = ThumbnailColumnInitWidth
                    },
                    new ReportField()
                    {
                        Name = "CameraName",
                        DisplayName = Language.GetInstance().GetText("IDS_CMS_CAMERA"),
                        Type = ReportFieldType.Text,
                        IsSource = true,
                        InitialWidth = ColumnInitWidth
                    },
                    new ReportField()
                    {
                        Name = "EventTime",
                        DisplayName = Language.GetInstance().GetText("IDS_CMS_EVENT_TIME"),
                        Type = ReportFieldType.DateTime,
                        IsSource = true,
                        InitialWidth = ColumnInitWidth
                    },
                    new ReportField()
                    {
                        Name = "CustomTag",
                        DisplayName = Language.GetInstance().GetText("IDS_CMS_DESCRIPTION"),
                        Type = ReportFieldType.ImageAndText,
                        InitialWidth = ColumnInitWidth
                    }
                };
            }
        }

        /// <summary>
        /// Creates the filter on first read and keeps it in m_filter, so later reads and
        /// Serialize/Deserialize share one instance.
        /// </summary>
        protected override ReportFilter CustomFilter => m_filter ?? (m_filter = new AICameraReportFilterRedirect(Workspace.Sdk)); 
        /// <summary>
        /// Decodes with the same default encoding that Serialize uses, so bytes saved by this page
        /// turn back into the same filter text.
        /// </summary>
        protected override void Deserialize(byte[] data)
        {
            m_filter.FilterDataProxy = Encoding.Default.GetString(data);
        }

        protected override byte[] Serialize()
        {
            return Encoding.Default.GetBytes(m_filter.FilterDataProxy);
        }
    }
}

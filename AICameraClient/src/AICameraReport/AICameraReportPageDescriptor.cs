/*
 * Describes the AI camera report to the workspace so the report page can be listed and opened: its
 * display name, type and category GUIDs, description and images. Access is granted only when the
 * privilege check on the current SDK engine passes.
 */
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;

using AICameraClient.Helper;

using AICameraCommon;

using Genetec.Sdk;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Services;

namespace AICameraClient.AICameraReport
{
    using System.Windows.Media;

    public class AICameraReportPageDescriptor : PageDescriptor
    {
        /// <summary>
        /// Read through on each access, so the privilege check uses the workspace's engine as it is
        /// at that moment.
        /// </summary>
        private IEngine m_sdk => Workspace.Sdk;

        public override string Name
        {
            get { return "Elmebex AI camera report"; }
        }

        public override Guid Type
        {
            get { return Globals.AICameraReportGUID; }
        }

        public override Guid CategoryId
        {
            get { return new Guid("{789E8929-5211-47bc-B834-2F27513D332C}"); }
        }

        /// <summary>
        /// must have the privilege to produce report
        /// </summary>
        /// <returns></returns>
        public override bool HasPrivilege()
        {
            return SdkHelper.CheckPrivilege(m_sdk);
        }
        /// <summary>
        /// Thumbnail and Icon return the same image.
        /// </summary>
        public override ImageSource Thumbnail
        {
            get { return SdkHelper.GetIconImageSource(); }
        }
        public override string Description
        {
            get { return @"Search the AI analytics events"; }
        }
        public override ImageSource Icon
        {
            get { return SdkHelper.GetIconImageSource(); }
        }
    }
}

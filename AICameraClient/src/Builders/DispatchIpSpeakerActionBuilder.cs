/*
 * Registers the IP speaker dispatch custom action with the workspace, keyed by the descriptor Guid
 * from the common Globals, and builds its editor view.
 */
using AICameraClient.Controls;
using AICameraClient.Helper;
using AICameraCommon;
using Genetec.Sdk.Workspace.Components.CustomAction;
using System;

namespace AICameraClient.Builders
{
    /// <summary>
    /// The CustomActionBuilder is in charge of declaring a custom
    /// action and managing its view.
    /// </summary>
    public class DispatchIpSpeakerActionBuilder : CustomActionBuilder
    {
        public override Guid CustomActionType
        {
            get
            {
                return Globals.IpSpeakerCustomActionDescriptorGuid;
            }
        }

        public override int Priority
        {
            get
            {
                return 1;
            }
        }

        public override CustomActionView CreateView()
        {
            var retView = new DispatchIpSpeakerActionView();
            // Each call builds a fresh view, initializes it with the builder's workspace, and then
            // fills its IP speaker sources before returning it.
            retView.Initialize(Workspace);

            retView.FillIpSpeakerSource();

            return retView;
        }
    }
}

/*
 * Declares the menu group that all seven contextual actions name through their Group Guid, with a
 * fixed display name and the favicon as its icon.
 */
using AICameraClient.Helper;
using Genetec.Sdk.Workspace.ContextualAction;
using System;

namespace AICameraClient.ContextualAction
{
    class AuxsContextualActionGroup : ContextualActionGroup
    {
        public override Guid Id => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");

        public AuxsContextualActionGroup() 
        {
            Name = "Elmebex Vision Plug-in";
            Icon = ResourceImageProvider.FaviconImage;
        }
    }
}

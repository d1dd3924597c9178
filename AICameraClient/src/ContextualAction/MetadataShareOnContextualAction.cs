/*
 * Adds a contextual command that turns metadata sharing on for a camera through media.cgi. It is
 * offered only when the aux commands found for the context include MetadataShareOn. Execute
 * resolves request info for a MediaGroup of that kind and passes it to
 * AuxCommandExecuter.RequestMediaCgi.
 */
using AICameraClient.Model;
using Genetec.Sdk.Workspace.ContextualAction;
using System;
using System.Linq;

namespace AICameraClient.ContextualAction
{
    class MetadataShareOnContextualAction : Genetec.Sdk.Workspace.ContextualAction.ContextualAction
    {
        private static readonly string s_appName = System.Reflection.Assembly.GetExecutingAssembly() == null 
            ? "AICameraClient" : System.Reflection.Assembly.GetExecutingAssembly().FullName;

        /// <summary>
        /// Equals AuxsContextualActionGroup.Id, so the command appears in that group alongside its
        /// siblings.
        /// </summary>
        public override Guid Group => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");
        public override Guid Id => new Guid("{C0C085CC-2A84-40D8-9D27-9013FA4E03D5}");
        public override int Priority => 10;

        public MetadataShareOnContextualAction()
        {
            Name = AuxLanguage.GetMultiLangText(BehaviorKind.MetadataShareOn);
            Icon = null;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            try
            {
                if (!AuxInfomationProvider.GetAuxCommands(context, Workspace, out var auxCommands))
                    return false;
                // Exact match on the enum name "MetadataShareOn"; a failed lookup or an exception
                // leaves the command unavailable.
                return auxCommands.Any(x => x == BehaviorKind.MetadataShareOn.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool Execute(ContextualActionContext context)
        {
            if (!AuxInfomationProvider.GetAuxRequestInfo(new MediaGroup { BehaviorKind = BehaviorKind.MetadataShareOn }, context, out var auxRequestInfo))
                return false;

            // RequestMediaCgi maps MetadataShareOn to Mode=All; the returned Task is not awaited,
            // so true only means the send has started.
            AuxCommandExecuter.RequestMediaCgi(auxRequestInfo);

            return true;
        }
    }
}

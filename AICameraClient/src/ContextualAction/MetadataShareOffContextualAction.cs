/*
 * Adds a contextual command that turns metadata sharing off on a camera through media.cgi.
 * CanExecute offers it only when the aux commands found for the context include MetadataShareOff.
 * Execute resolves request info for a MediaGroup of that kind and hands it to
 * AuxCommandExecuter.RequestMediaCgi.
 */
using AICameraClient.Model;
using Genetec.Sdk.Workspace.ContextualAction;
using System;
using System.Linq;

namespace AICameraClient.ContextualAction
{
    class MetadataShareOffContextualAction : Genetec.Sdk.Workspace.ContextualAction.ContextualAction
    {
        private static readonly string s_appName = System.Reflection.Assembly.GetExecutingAssembly() == null 
            ? "AICameraClient" : System.Reflection.Assembly.GetExecutingAssembly().FullName;

        public override Guid Group => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");
        /// <summary>
        /// Must stay distinct from the sibling Ids, which differ from this one only in the final
        /// digit.
        /// </summary>
        public override Guid Id => new Guid("{C0C085CC-2A84-40D8-9D27-9013FA4E03D6}");
        public override int Priority => 10;

        public MetadataShareOffContextualAction()
        {
            Name = AuxLanguage.GetMultiLangText(BehaviorKind.MetadataShareOff);
            Icon = null;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            try
            {
                if (!AuxInfomationProvider.GetAuxCommands(context, Workspace, out var auxCommands))
                    return false;
                // Exact match on the enum name "MetadataShareOff"; any exception in the lookup is
                // caught and yields false.
                return auxCommands.Any(x => x == BehaviorKind.MetadataShareOff.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool Execute(ContextualActionContext context)
        {
            if (!AuxInfomationProvider.GetAuxRequestInfo(new MediaGroup { BehaviorKind = BehaviorKind.MetadataShareOff }, context, out var auxRequestInfo))
                return false;

            // RequestMediaCgi maps MetadataShareOff to Mode=Off; the returned Task is not awaited,
            // so true is returned as soon as the send starts.
            AuxCommandExecuter.RequestMediaCgi(auxRequestInfo);

            return true;
        }
    }
}

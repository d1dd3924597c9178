/*
 * Adds a contextual command that sends a SimpleFocus request to a camera. CanExecute offers it
 * only when the aux commands found for the context include SimpleFocus. Execute resolves request
 * info for an ImageGroup of that kind and passes it to AuxCommandExecuter.RequestImageCgi, which
 * is the only request builder that calls the image.cgi focus endpoint.
 */
using AICameraClient.Model;
using Genetec.Sdk.Workspace.ContextualAction;
using System;
using System.Linq;

namespace AICameraClient.ContextualAction
{
    class AutoFocusContextualAction : Genetec.Sdk.Workspace.ContextualAction.ContextualAction
    {
        private static readonly string s_appName = System.Reflection.Assembly.GetExecutingAssembly() == null 
            ? "AICameraClient" : System.Reflection.Assembly.GetExecutingAssembly().FullName;

        /// <summary>
        /// Must equal AuxsContextualActionGroup.Id so the action is listed under that group.
        /// </summary>
        public override Guid Group => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");
        public override Guid Id => new Guid("{C0C085CC-2A84-40D8-9D27-9013FA4E03D7}");
        public override int Priority => 10;

        public AutoFocusContextualAction()
        {
            Name = AuxLanguage.GetMultiLangText(BehaviorKind.SimpleFocus);
            Icon = null;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            try
            {
                if (!AuxInfomationProvider.GetAuxCommands(context, Workspace, out var auxCommands))
                    return false;
                // Exact, case-sensitive match on the enum name "SimpleFocus"; any exception in the
                // lookup falls to the catch and yields false.
                return auxCommands.Any(x => x == BehaviorKind.SimpleFocus.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool Execute(ContextualActionContext context)
        {
            if (!AuxInfomationProvider.GetAuxRequestInfo(new ImageGroup { BehaviorKind = BehaviorKind.SimpleFocus }, context, out var auxRequestInfo))
                return false;
            // The returned Task is not awaited, so Execute returns true once the request has
            // started, whatever its outcome.
            AuxCommandExecuter.RequestImageCgi(auxRequestInfo);
            return true;
        }
    }
}

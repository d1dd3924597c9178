/*
 * Adds a contextual command that sends the HeaterOn aux command to a camera through the ptzcontrol
 * CGI. It is offered only when the aux commands found for the context include HeaterOn. Execute
 * resolves request info for a PTZSupportGroup of that kind and passes it to
 * AuxCommandExecuter.RequestPtzControlCgi.
 */
using AICameraClient.Model;
using Genetec.Sdk.Workspace.ContextualAction;
using System;
using System.Linq;

namespace AICameraClient.ContextualAction
{
    class HeaterOnContextualAction : Genetec.Sdk.Workspace.ContextualAction.ContextualAction
    {
        private static readonly string s_appName = System.Reflection.Assembly.GetExecutingAssembly() == null 
            ? "AICameraClient" : System.Reflection.Assembly.GetExecutingAssembly().FullName;

        /// <summary>
        /// Shared with every sibling action and equal to AuxsContextualActionGroup.Id, which places
        /// the command in that group.
        /// </summary>
        public override Guid Group => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");
        public override Guid Id => new Guid("{C0C085CC-2A84-40D8-9D27-9013FA4E03D1}");
        public override int Priority => 10;

        public HeaterOnContextualAction()
        {
            Name = AuxLanguage.GetMultiLangText(BehaviorKind.HeaterOn);
            Icon = null;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            try
            {
                if (!AuxInfomationProvider.GetAuxCommands(context, Workspace, out var auxCommands))
                    return false;
                // Exact match on "HeaterOn"; a failed lookup or any exception leaves the command
                // unavailable.
                return auxCommands.Any(x => x == BehaviorKind.HeaterOn.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool Execute(ContextualActionContext context)
        {
            if (!AuxInfomationProvider.GetAuxRequestInfo(new PTZSupportGroup { BehaviorKind = BehaviorKind.HeaterOn }, context, out var auxRequestInfo))
                return false;

            // Builds "...&Command=HeaterOn" and returns without waiting for the camera.
            AuxCommandExecuter.RequestPtzControlCgi(auxRequestInfo);
            return true;
        }
    }
}

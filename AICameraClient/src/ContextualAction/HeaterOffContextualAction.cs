/*
 * Adds a contextual command that sends the HeaterOff aux command to a camera through the
 * ptzcontrol CGI. CanExecute offers it only when the aux commands found for the context include
 * HeaterOff. Execute resolves request info for a PTZSupportGroup of that kind and hands it to
 * AuxCommandExecuter.RequestPtzControlCgi.
 */
using AICameraClient.Model;
using Genetec.Sdk.Workspace.ContextualAction;
using System;
using System.Linq;

namespace AICameraClient.ContextualAction
{
    class HeaterOffContextualAction : Genetec.Sdk.Workspace.ContextualAction.ContextualAction
    {
        private static readonly string s_appName = System.Reflection.Assembly.GetExecutingAssembly() == null 
            ? "AICameraClient" : System.Reflection.Assembly.GetExecutingAssembly().FullName ;

        public override Guid Group => new Guid("{50617DE1-FCFD-4CF1-9153-6CF940867C7E}");
        /// <summary>
        /// The Ids of the seven actions differ only in their final digit; this one ends in D2.
        /// </summary>
        public override Guid Id => new Guid("{C0C085CC-2A84-40D8-9D27-9013FA4E03D2}");
        public override int Priority => 10;

        public HeaterOffContextualAction()
        {
            Name = AuxLanguage.GetMultiLangText(BehaviorKind.HeaterOff);
            Icon = null;
        }

        public override bool CanExecute(ContextualActionContext context)
        {
            try
            {
                if (!AuxInfomationProvider.GetAuxCommands(context, Workspace, out var auxCommands))
                    return false;
                // Compares against the enum name "HeaterOff"; any exception in the lookup falls to
                // the catch and returns false.
                return auxCommands.Any(x => x == BehaviorKind.HeaterOff.ToString());
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public override bool Execute(ContextualActionContext context)
        {
            if (!AuxInfomationProvider.GetAuxRequestInfo(new PTZSupportGroup { BehaviorKind = BehaviorKind.HeaterOff }, context, out var auxRequestInfo))
                return false;

            // Not awaited; true only means the request info was resolved and the send has started.
            AuxCommandExecuter.RequestPtzControlCgi(auxRequestInfo);
            return true;
        }
    }
}

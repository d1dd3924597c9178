/*
 * Registers the plugin's parts with the host workspace when loaded and removes them when unloaded.
 * Load first points the logger at a Log folder beside the assembly. It then creates and registers,
 * in turn, the report page, the config page, the contextual actions repository's group and
 * actions, the client service and the IP-speaker action builder. Unload undoes these in the same
 * order, also unloading the repository and disposing the client service. The fields keep each
 * instance so that Unload hands back the same objects Load registered.
 */
using System.IO;
using AICameraClient.AICameraReport;
using AICameraClient.Builders;
using AICameraClient.ConfigPage;
using AICameraClient.ContextualAction;
using AICameraClient.Service;
using AICameraCommon.Log;
using Genetec.Sdk.Workspace.Modules;

namespace AICameraClient
{
    /// <summary>
    /// The module the host's desktop apps load: registers the AI camera report page, the plugin's
    /// config page, the camera-tile actions, the client service and the IP-speaker custom action.
    /// </summary>
    public class AICameraModule : Module
    {
        /// <summary>
        /// Created with the module rather than in Load. Its Load(Workspace) must run before
        /// AuxsGroup and ContextualActions are read, because those are what get registered.
        /// </summary>
        private readonly ContextualActionsRepository m_contextualActionsRepository = new ContextualActionsRepository();
        private AICameraReportPageDescriptor m_reportPageDescriptor;
        private ConfigPageViewModel m_configPage;
        private GenetecClientService m_clientService;
        private DispatchIpSpeakerActionBuilder m_ipSpeakerActionBuilder;

        public override void Load()
        {
            // Location is the assembly's full file path, and its directory becomes the log
            // folder's parent; for example C:\X\AICameraClient.dll logs to C:\X\Log with the
            // AICameraClient_ prefix.
            var folder = Path.GetDirectoryName(typeof(AICameraModule).Assembly.Location);
            GenetecLogger.SetEnv(Path.Combine(folder, "Log"), "AICameraClient_");

            m_reportPageDescriptor = new AICameraReportPageDescriptor();
            Workspace.Pages.Register(m_reportPageDescriptor);

            m_configPage = new ConfigPageViewModel();
            Workspace.Components.Register(m_configPage);

            m_contextualActionsRepository.Load(Workspace);
            Workspace.Components.Register(m_contextualActionsRepository.AuxsGroup);
            m_contextualActionsRepository.ContextualActions.ForEach(Workspace.Components.Register);

            m_clientService = new GenetecClientService();
            Workspace.Services.Register(m_clientService);

            m_ipSpeakerActionBuilder = new DispatchIpSpeakerActionBuilder();
            Workspace.Components.Register(m_ipSpeakerActionBuilder);
        }

        public override void Unload()
        {
            Workspace.Pages.Unregister(m_reportPageDescriptor);
            Workspace.Components.Unregister(m_configPage);
            Workspace.Components.Unregister(m_contextualActionsRepository.AuxsGroup);
            m_contextualActionsRepository.ContextualActions.ForEach(Workspace.Components.Unregister);
            m_contextualActionsRepository.Unload();
            Workspace.Services.Unregister(m_clientService);
            // Unregistered from the workspace first, then disposed, since the module created it
            // and owns it.
            m_clientService.Dispose();
            Workspace.Components.Unregister(m_ipSpeakerActionBuilder);
        }
    }
}

/*
 * Creates the action group and seven contextual actions, initializes each of them with the
 * workspace, and exposes them. Load must run before ContextualActions or AuxsGroup are read; until
 * then the list is empty and AuxsGroup is null. Unload only forwards to
 * AuxInfomationProvider.Unload.
 */
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.ContextualAction;
using System.Collections.Generic;

namespace AICameraClient.ContextualAction
{
    public class ContextualActionsRepository
    {
        /// <summary>
        /// Holds only the actions, not the group; 16 is just the starting capacity.
        /// </summary>
        private readonly List<Genetec.Sdk.Workspace.ContextualAction.ContextualAction> m_contextualActions
            = new List<Genetec.Sdk.Workspace.ContextualAction.ContextualAction>(16);
        private AuxsContextualActionGroup m_auxsGroup;
        private HeaterOnContextualAction m_heaterOnContextual;
        private HeaterOffContextualAction m_heaterOffContextual;
        private WiperOnContextualAction m_wiperOnContextual;
        private SpinningDryOnContextualAction m_spinningDryOnContextual;
        private AutoFocusContextualAction m_autoFocusContextual;
        private MetadataShareOnContextualAction m_metadataShareOnContextual;
        private MetadataShareOffContextualAction m_metadataShareOffContextual;

        /// <summary>
        /// Exposed separately because the group is never added to ContextualActions.
        /// </summary>
        internal AuxsContextualActionGroup AuxsGroup => m_auxsGroup;
        public List<Genetec.Sdk.Workspace.ContextualAction.ContextualAction> ContextualActions => m_contextualActions;

        public void Load(Genetec.Sdk.Workspace.Workspace workspace)
        {
            // Each call creates fresh instances and appends them, so the list gains seven entries
            // on every call.
            m_auxsGroup = new AuxsContextualActionGroup();
            m_heaterOnContextual = new HeaterOnContextualAction();
            m_heaterOffContextual = new HeaterOffContextualAction();
            m_wiperOnContextual = new WiperOnContextualAction();
            m_spinningDryOnContextual = new SpinningDryOnContextualAction();
            m_autoFocusContextual = new AutoFocusContextualAction();
            m_metadataShareOnContextual = new MetadataShareOnContextualAction();
            m_metadataShareOffContextual = new MetadataShareOffContextualAction();

            // Every object is initialized with the workspace before any action is added to the
            // list.
            m_auxsGroup.Initialize(workspace);
            m_heaterOnContextual.Initialize(workspace);
            m_heaterOffContextual.Initialize(workspace);
            m_wiperOnContextual.Initialize(workspace);
            m_spinningDryOnContextual.Initialize(workspace);
            m_autoFocusContextual.Initialize(workspace);
            m_metadataShareOnContextual.Initialize(workspace);
            m_metadataShareOffContextual.Initialize(workspace);

            // List order follows these Add calls; all seven actions share Priority 10.
            m_contextualActions.Add(m_heaterOnContextual);
            m_contextualActions.Add(m_heaterOffContextual);
            m_contextualActions.Add(m_wiperOnContextual);
            m_contextualActions.Add(m_spinningDryOnContextual);
            m_contextualActions.Add(m_autoFocusContextual);
            m_contextualActions.Add(m_metadataShareOnContextual);
            m_contextualActions.Add(m_metadataShareOffContextual);
        }

        public void Unload()
        {
            // m_contextualActions and the action objects stay in place.
            AuxInfomationProvider.Unload();
        }
    }
}

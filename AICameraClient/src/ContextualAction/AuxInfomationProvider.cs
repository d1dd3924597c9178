/*
 * Supplies the auxiliary command list and the camera connection details that contextual actions on
 * a camera tile need. The first GetAuxCommands call runs Load, which stores the workspace, queries
 * role configuration, reads the plugin role's SpecificConfiguration into a PluginConfig, and
 * subscribes to entity invalidation so that a change to that role reloads the configuration. Both
 * public methods copy the shared workspace and configuration under m_lock and then look up the
 * tile's camera in lstActivateCamera by its entity GUID. Unload detaches the handler and clears
 * the shared state, so the next GetAuxCommands call loads again.
 */
namespace AICameraClient.ContextualAction
{
    using System.Linq;
    using Genetec.Sdk;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Queries;
    using Genetec.Sdk.Workspace;
    using Genetec.Sdk.Workspace.ContextualAction;
    using Genetec.Sdk.Workspace.Pages;
    using Genetec.Sdk.Workspace.Pages.Contents;
    using Genetec.Sdk.WeakEventManagers;
    using System;
    using Genetec.Sdk.Entities.Utilities;
    using AICameraCommon;
    using AICameraCommon.Log;
    using AICameraCommon.Network;
    using Model;
    using AICameraCommon.Utils;

    public static class AuxInfomationProvider
    {
        /// <summary>
        /// Set by GetAuxCommands after Load and cleared by Unload; GetAuxRequestInfo does not check
        /// it, but it returns false while no workspace or configuration is stored.
        /// </summary>
        private static bool m_loaded = false;
        /// <summary>
        /// Guards m_pluginConfig, m_pluginRole and m_workspace; readers copy them to locals under
        /// the lock and work on the copies outside it.
        /// </summary>
        private static readonly object m_lock = new object();
        private static PluginConfig m_pluginConfig;
        private static CameraCgiService m_cameraCgiService = new CameraCgiService();

        /// <summary>
        /// Role of current plugin
        /// </summary>
        private static Role m_pluginRole;
        private static Workspace m_workspace;

        /// <summary>
        /// The workspace is stored before the other steps because FetchRoles and
        /// LoadPluginConfiguration both read m_workspace; if Sdk is null, no configuration is read,
        /// yet the caller still marks the provider as loaded.
        /// </summary>
        private static void Load(Workspace workspace)
        {
            m_workspace = workspace;
            FetchRoles();
            LoadPluginConfiguration();

            if (workspace.Sdk == null)
            {
                GenetecLogger.WriteLine("AuxInfomationProvider::Load Sdk is null");
                return;
            }
            ((INotifyEntityInvalidated)workspace.Sdk).EntitiesInvalidated += Sdk_EntitiesInvalidated;
        }

        /// <summary>
        /// Called when SDK singleton destroyed
        /// </summary>
        public static void Unload()
        {
            // Nothing was subscribed or stored, so there is nothing to release.
            if (!m_loaded)
            {
                return;
            }

            lock (m_lock)
            {
                // Returning here leaves the state in place and m_loaded still true.
                if (m_workspace.Sdk == null)
                {
                    GenetecLogger.WriteLine("AuxInfomationProvider::Unload Sdk is null");
                    return;
                }
                ((INotifyEntityInvalidated)m_workspace.Sdk).EntitiesInvalidated -= Sdk_EntitiesInvalidated;

                // Unloading
                m_pluginConfig = null;
                m_pluginRole = null;
                m_workspace = null;
            }

            // Clearing the flag makes the next GetAuxCommands call run Load again with the
            // workspace it is given.
            m_loaded = false;
        }

        #region Public Methods

        /// <summary>
        /// Returns true with the comma-separated AuxCommands of the camera shown in the tile; empty
        /// entries are dropped, so "A,,B" gives ["A","B"], and an empty string gives an empty array
        /// while still returning true.
        /// </summary>
        public static bool GetAuxCommands(ContextualActionContext context, Workspace workspace, out string[] auxCommands)
        {
            auxCommands = null;
            if (!m_loaded)
            {
                Load(workspace);
                m_loaded = true;
            }

            //Only allow in tile context
            if (!(context is TileContextualActionContext tileContext))
            {
                return false;
            }

            // The configuration can be replaced at any time by an invalidation event, so one
            // snapshot is used for the whole lookup.
            PluginConfig localPluginConfig;
            lock (m_lock)
            {
                localPluginConfig = m_pluginConfig;
            }
            
            if (localPluginConfig == null)
            {
                return false;
            }

            if (tileContext.State.Content == null)
            {
                return false;
            }

            if (!(tileContext.State.Content.Current is VideoContent videoContent))
            {
                return false;
            }

            // The tile's video entity GUID must match an activated camera entry; cameras not in
            // the list get no commands.
            CameraInfo cameraInfo = localPluginConfig.lstActivateCamera.FirstOrDefault(x => x.Guid == videoContent.EntityId);

            if (cameraInfo == null || cameraInfo.AuxCommands == null)
            {
                return false;
            }

            auxCommands = cameraInfo.AuxCommands.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (auxCommands == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gathers what a request to the camera needs: its GUID, the IP address of its video unit
        /// and its credentials; this method never triggers Load.
        /// </summary>
        public static bool GetAuxRequestInfo(IBehaviorCategory behaviorCategory, ContextualActionContext context, out AuxRequestInfo requestInfo)
        {
            requestInfo = null;

            if (!(context is TileContextualActionContext tileContext) || tileContext.State.Content == null)
            {
                return false;
            }

            if (!(tileContext.State.Content.Current is VideoContent videoContent))
            {
                return false;
            }
            Workspace localWorkspace;
            PluginConfig localPluginConfig;

            lock (m_lock)
            {
                localWorkspace = m_workspace;
                localPluginConfig = m_pluginConfig;
            }

            if (localWorkspace==null || localPluginConfig==null || localWorkspace.Sdk==null)
            {
                return false;
            }

            // The address comes from the camera's video unit, so both entities must resolve or the
            // method fails.
            Camera camera = localWorkspace.Sdk.GetEntity<Camera>(videoContent.EntityId);
            if (camera == null)
            {
                return false;
            }

            var videoUnit = localWorkspace.Sdk.EntityManager.GetEntity<VideoUnit>(camera.Unit);
            if (videoUnit == null)
            {
                return false;
            }

            string strIpAddress = videoUnit.IPAddress;
            // The camera must also appear in the activated list, because the credentials are
            // stored there.
            CameraInfo cameraInfo = localPluginConfig.lstActivateCamera.FirstOrDefault(x => x.Guid == videoContent.EntityId);

            if (cameraInfo == null)
            {
                return false;
            }

            // The stored UserId and Password are passed through StrongPW.DecryptPassword before
            // being placed in the request.
            requestInfo = new AuxRequestInfo
            {
                DeviceId = cameraInfo.Guid,
                Address = strIpAddress,
                UserName = StrongPW.DecryptPassword(cameraInfo.UserId),
                Password = StrongPW.DecryptPassword(cameraInfo.Password),
                BehaviorCategory = behaviorCategory
            };

            return true;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Fetch roles
        /// </summary>
        private static void FetchRoles()
        {
            // Runs an EntityConfiguration query for Role entities with related data, before
            // LoadPluginConfiguration lists the roles with GetEntities.
            if (m_workspace == null || m_workspace.Sdk==null)
            {
                return;
            }

            var query = m_workspace.Sdk.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) as EntityConfigurationQuery;
            if (query != null)
            {
                query.EntityTypeFilter.Add(EntityType.Role);
                query.DownloadAllRelatedData = true;
                query.StrictResults = true;
                query.Query();
            }
        }

        /// <summary>
        /// Reloads only when the invalidated batch contains the stored plugin role's GUID; until a
        /// configuration has loaded, m_pluginRole is null and every invalidation is ignored.
        /// </summary>
        private static void Sdk_EntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            Role localPluginRole;
            lock (m_lock)
            {
                localPluginRole = m_pluginRole;
            }
            
            if (localPluginRole == null)
            {
                return;
            }

            // Check whether plugin role has been changed.
            if (e.Entities.FirstOrDefault(x => x.EntityType == EntityType.Role && x.EntityGuid == localPluginRole.Guid) == null)
            {
                return;
            }

            LoadPluginConfiguration();
        }

 
        /// <summary>
        /// Picks the first plugin-type role whose SubType equals Globals.AICameraPluginGuid; when
        /// none is found or it has no SpecificConfiguration, the configuration already stored stays
        /// in place.
        /// </summary>
        private static void LoadPluginConfiguration()
        {
            Workspace localWorkspace;
            lock (m_lock)
            {
                localWorkspace = m_workspace;
            }
            

            if (localWorkspace==null || localWorkspace.Sdk == null)
            {
                return;
            }

            var roles = localWorkspace.Sdk.GetEntities(EntityType.Role);
            if (roles == null)
            {
                return;
            }

            //Get pluginRole from role list
            Role pluginRole = roles.FirstOrDefault(x => x is Role role && role.Type == Genetec.Sdk.RoleType.Plugin
            && role.SubType == Globals.AICameraPluginGuid) as Role;

            
            if (pluginRole?.SpecificConfiguration==null)
            {
                return;
            }

            //Deserialize PluginConfig
            lock (m_lock)
            {
                // Configuration and role are assigned together under the lock, so readers never
                // see one without the other.
                m_pluginConfig = pluginRole.SpecificConfiguration.DeserializeFromString<PluginConfig>();
                m_pluginRole = pluginRole;
            }
        }
        #endregion
    }
}

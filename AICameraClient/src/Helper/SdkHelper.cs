/*
 * Static helpers over an SDK workspace. PluginGuids maps the Guid of every Role entity whose
 * SubType matches a given identifier to its Name, using GetEntitiesGuid for the candidate Role
 * ids. Both methods return empty collections when the workspace has no Sdk. The class also turns
 * an embedded bitmap resource into a WPF image source and reports the engine's connection state.
 */
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Workspace;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AICameraClient.Helper
{
    public static class SdkHelper
    {
        /// <summary>
        /// Get all the Guid and LocalizedName of a plugin.
        /// </summary>
        public static IDictionary<Guid, string> PluginGuids(Workspace workspace, Guid pluginIdentifier)
        {
            IDictionary<Guid, string> pluginList = new Dictionary<Guid, string>();
            if (workspace.Sdk == null)
            {
                return pluginList;
            }

            var pluginIds = GetEntitiesGuid(workspace, EntityType.Role);
            foreach (Guid pluginId in pluginIds)
            {
                // Entities that are not Roles cast to null and are skipped, like roles of another
                // SubType.
                var entity = workspace.Sdk.GetEntity(pluginId) as Role;
                if (entity == null || entity.SubType != pluginIdentifier)
                {
                    continue;
                }

                pluginList.Add(pluginId, entity.Name);
            }

            return pluginList;
        }

        /// <summary>
        /// Get all the Guid of an entity type.
        /// </summary>
        private static IList<Guid> GetEntitiesGuid(Workspace workspace, EntityType entityType)
        {
            // An ArgumentNullException raised while listing entities also yields an empty list
            // instead of propagating.
            try
            {
                if (workspace.Sdk == null)
                {
                    return new List<Guid>();
                }

                return workspace.Sdk.GetEntities(entityType).Select(x => x.Guid).ToList();
            }
            catch (ArgumentNullException)
            {
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Get the icon as an image source.
        /// </summary>
        public static ImageSource GetIconImageSource()
        {
            Bitmap bitmap = Properties.Resource1.icon;
            
            MemoryStream memoryStream = new MemoryStream();
            bitmap.Save(memoryStream, ImageFormat.Png);
            // Save leaves the stream positioned at its end; rewinding lets BitmapFrame.Create
            // decode the PNG from the first byte.
            memoryStream.Seek(0, SeekOrigin.Begin);
            return BitmapFrame.Create(memoryStream);
        }

        /// <summary>
        /// Check if the SDK is connected.
        /// </summary>
        public static bool CheckPrivilege(IEngine sdk)
        {
            // Only IsConnected is read; no privilege is queried.
            return sdk.IsConnected;
        }
    }
}

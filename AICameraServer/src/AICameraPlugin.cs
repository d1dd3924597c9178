/*
 * Runs the plugin role. On load it sets up logging and the event store, opens one metadata module
 * per configured camera and starts a one-shot timer that re-arms itself after each processing
 * pass. Each pass drains the modules' event queues into the store and raises a custom event per
 * detection. A change to the role's entity closes and reopens every module under the same lock, so
 * the new configuration takes effect without a restart. Report queries are answered from the
 * stored events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AICameraCommon;
using AICameraCommon.Filters;
using AICameraCommon.Log;
using AICameraCommon.Utils;
using AICameraServer.Persistence;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Plugin;

namespace AICameraServer
{
    /// <summary>
    /// The plugin role: reads the AI metadata stream of each activated camera, stores every
    /// detection event and announces it to the clients as a custom event.
    /// </summary>
    public class AICameraPlugin : Plugin
    {
        /// <summary>
        /// AutoReset is off and the timer is restarted only after a pass returns, so passes never
        /// overlap and each starts 200 ms after the last one ends.
        /// </summary>
        private const int ProcessIntervalMs = 200;

        private readonly OscarSdkService m_oscarSdkService = new OscarSdkService();
        private readonly List<AICameraMetadataModule> m_modules = new List<AICameraMetadataModule>();
        /// <summary>
        /// Held by OpenModules, CloseModules and ProcessModules, so a pass never sees the module
        /// list or config while they are being rebuilt.
        /// </summary>
        private readonly object m_lock = new object();
        private PluginConfig m_pluginConfig;
        private EventStore m_eventStore;
        private System.Timers.Timer m_timer;

        protected override void OnPluginLoaded()
        {
            var folder = Path.GetDirectoryName(typeof(AICameraPlugin).Assembly.Location);
            GenetecLogger.SetEnv(Path.Combine(folder, "Log"), "AICameraServer_");
            // Events are kept in a folder beside the assembly, one per role Guid.
            m_eventStore = new EventStore(Path.Combine(folder, "Events", PluginGuid.ToString()));

            Engine.EntitiesInvalidated += OnEntitiesInvalidated;
            OpenModules();

            m_timer = new System.Timers.Timer(ProcessIntervalMs) { AutoReset = false };
            m_timer.Elapsed += (s, e) =>
            {
                ProcessModules();
                // After Dispose sets m_timer to null, a pass that is already running does not
                // re-arm the timer.
                m_timer?.Start();
            };
            m_timer.Start();
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            Engine.EntitiesInvalidated -= OnEntitiesInvalidated;
            var timer = m_timer;
            // Cleared before Stop so that a pass still in progress sees null and stops the cycle.
            m_timer = null;
            timer?.Stop();
            CloseModules();
        }

        /// <summary>
        /// Answers the AI camera report from the stored events of the query's time range.
        /// </summary>
        protected override void OnQueryReceived(ReportQueryReceivedEventArgs e)
        {
            if (e.CustomReportId != Globals.AICameraReportGUID)
            {
                return;
            }

            // A blank filter, or one that deserializes to null, becomes a default filter.
            var filter = (string.IsNullOrWhiteSpace(e.FilterData) ? null : SerializationHelper.DeserializeFromString<AICameraReportFilter>(e.FilterData))
                ?? new AICameraReportFilter();
            AICameraReportQuery.FillRows(e.Results, m_eventStore.Load(e.StartTimeUtc, e.EndTimeUtc), filter);
        }

        /// <summary>
        /// Opens one module per activated camera whose unit address is known, all sharing one
        /// stream service.
        /// </summary>
        private void OpenModules()
        {
            var role = Engine.GetEntity(PluginGuid) as Role;
            // A role with no configuration gets the default, whose custom event id is 1000.
            var pluginConfig = string.IsNullOrWhiteSpace(role?.SpecificConfiguration)
                ? PluginConfig.GetDefaultConfig()
                : SerializationHelper.DeserializeFromString<PluginConfig>(role.SpecificConfiguration);

            lock (m_lock)
            {
                m_pluginConfig = pluginConfig;
                foreach (var cameraInfo in pluginConfig.lstActivateCamera)
                {
                    var camera = Engine.GetEntity(cameraInfo.Guid) as Camera;
                    // A camera that is missing, or whose unit is not a VideoUnit, is logged and
                    // skipped rather than stopping the others.
                    var unit = camera == null ? null : Engine.GetEntity(camera.Unit) as VideoUnit;
                    if (unit == null)
                    {
                        GenetecLogger.WriteLine($"AICameraPlugin::OpenModules camera {cameraInfo.Guid} or its unit not found");
                        continue;
                    }

                    // All modules share one OscarSdkService instance.
                    var module = new AICameraMetadataModule(Engine, camera, unit.IPAddress) { OscarSdkService = m_oscarSdkService };
                    // Parsing the unit address through Uri keeps only its host, so an address with
                    // a port still gives a valid RTSP URL with the configured RtspPort. The stored
                    // credentials are decrypted here with StrongPW.
                    module.OpenRtsp(new RtspInfo
                    {
                        RtspUrl = $"rtsp://{new Uri("http://" + unit.IPAddress).Host}:{cameraInfo.RtspPort}/",
                        Id = StrongPW.DecryptPassword(cameraInfo.UserId),
                        Password = StrongPW.DecryptPassword(cameraInfo.Password),
                        Title = camera.Name
                    });
                    m_modules.Add(module);
                }
            }
        }

        private void CloseModules()
        {
            lock (m_lock)
            {
                foreach (var module in m_modules)
                {
                    module.Dispose();
                }
                // Cleared after disposing so OpenModules starts from an empty list.
                m_modules.Clear();
            }
        }

        /// <summary>
        /// Feeds each module's movement map and stores and announces the events it has made.
        /// </summary>
        private void ProcessModules()
        {
            lock (m_lock)
            {
                foreach (var module in m_modules)
                {
                    try
                    {
                        // The movement map is updated before the queue is drained.
                        module.ParseXmlObjForHitmap();
                        // Drains every queued event in this pass, not just one.
                        while (module._queueEvent.TryDequeue(out var aiMeta))
                        {
                            m_eventStore.Save(aiMeta);
                            // Uses the event id from the current config, with the camera Guid as
                            // the source entity; the CEMessage payload is what clients read.
                            Engine.ActionManager.RaiseCustomEvent(m_pluginConfig.CustomEventId, aiMeta.CameraName,
                                SerializationHelper.SerializeToString(new CEMessage
                                {
                                    CameraGuid = aiMeta.CameraName,
                                    EventType = aiMeta.EventType,
                                    EventTime = aiMeta.EventTime,
                                    CustomTag = aiMeta.CustomTag
                                }));
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception in one module is logged, and the loop continues with the
                        // remaining modules.
                        GenetecLogger.WriteLine($"AICameraPlugin::ProcessModules exception {e}");
                    }
                }
            }
        }

        /// <summary>
        /// A change to this plugin's role reopens the modules with its new configuration.
        /// </summary>
        private void OnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // Only an invalidation of this plugin's own role triggers a reopen; other entity
            // changes are ignored.
            if (e.Entities.Any(x => x.EntityType == EntityType.Role && x.EntityGuid == PluginGuid))
            {
                CloseModules();
                OpenModules();
            }
        }
    }
}

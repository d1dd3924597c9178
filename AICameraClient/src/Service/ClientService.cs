/*
 * Connects the client workspace to the AI camera plugin role on the SDK engine. On logon it adds
 * custom events to the event filter, searches the role entities for the plugin role matching
 * Globals.AICameraPluginGuid, stores that role's guid and configured custom event id, and then
 * subscribes to engine events. Custom events carrying that id are deserialized into CEMessage and
 * raised through NotificationCustomEvent; Process raises the same event for messages handed in
 * directly. SendMessage sends requests to the stored role guid; logoff and Dispose remove the
 * subscriptions.
 */
using System;
using System.Threading.Tasks;
using AICameraCommon;
using AICameraCommon.Network;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Entities.Utilities;
using Genetec.Sdk.Workspace;
using Genetec.Sdk.Workspace.Services;
using System.Collections.Generic;
using System.Linq;

namespace AICameraClient.Service
{
    public class GenetecClientServiceCeEventArgs : EventArgs
    {
        public GenetecClientServiceCeEventArgs(CEMessage message)
        {
            Message = message;
        }

        public CEMessage Message { get; set; }
    }

    public class GenetecClientService : IGenetecClientService, IService, IDisposable
    {
        private static readonly Logger m_logger = Logger.CreateClassLogger(typeof(GenetecClientService));
    
        private IEngine m_engine;
        /// <summary>
        /// Stays 0 until a plugin configuration is loaded, so until then only custom events with id
        /// 0 pass IsPluginCustomEvent.
        /// </summary>
        private int m_customEvent;
        /// <summary>
        /// Guid.Empty until LoadPluginConfiguration finds the plugin role; SendMessage uses
        /// whatever value is stored when it is called.
        /// </summary>
        private Guid m_pluginGuid;
    
        public event EventHandler<GenetecClientServiceCeEventArgs> NotificationCustomEvent;

        public void Initialize(Workspace workspace)
        {
            m_engine = workspace.Sdk;
            // Without an engine no handlers are attached, so the service never receives events.
            if (null == m_engine)
            {
                return;
            }
    
            m_engine.LoggedOn += LoggedOn;
            m_engine.LoggedOff += LoggedOff;
        }

        public void Process(CEMessage message)
        {
            try
            {
                // Subscriber exceptions are logged and swallowed here, while the same event raised
                // from EventReceived has no such guard.
                NotificationCustomEvent?.Invoke(this, new GenetecClientServiceCeEventArgs(message));
            }
            catch (Exception ex)
            {
                m_logger.TraceError(ex, "An error occured while trying process request");
            }
        }
    
        public async Task<TResponse> SendMessage<TRequest, TResponse>(TRequest request, TimeSpan timeout)
        {
            return await m_engine.RequestManager.SendRequestAsync<TRequest, TResponse>(m_pluginGuid, request, timeout);
        }
    
        private void LoggedOn(object sender, LoggedOnEventArgs e)
        {
            m_engine.AddToEventFilter(new List<EventType> { EventType.CustomEvent });
            // StartService runs once FindPlugin completes, whatever its result, so events are
            // subscribed even when no plugin role was found.
            FindPlugin().ContinueWith(_ => StartService());
        }
    
        private async Task<bool> FindPlugin()
        {
            var roles = await
                m_engine.ReportManager.PreFetchEntitiesAsync(EntityType.Role);
    
            if (roles == null)
            {
                return false;
            }
    
            foreach (var roleGuid in roles)
            {
                // The first role that passes the checks wins, and the search stops there.
                if (LoadPluginConfiguration(roleGuid))
                {
                    return true;
                }
            }
            return false;
        }
    
        private bool LoadPluginConfiguration(Guid roleGuid)
        {
            var pluginRole = m_engine.GetEntity(roleGuid) as Role;
            if (null == pluginRole || RoleType.Plugin != pluginRole.Type ||
                Globals.AICameraPluginGuid != pluginRole.SubType)
            {
                return false;
            }
    
            // An empty or whitespace configuration falls back to the default config instead of
            // deserializing.
            var config = string.IsNullOrWhiteSpace(pluginRole.SpecificConfiguration) 
                ? PluginConfig.GetDefaultConfig() 
                : SerializationHelper.DeserializeFromString<PluginConfig>(pluginRole.SpecificConfiguration);
    
            m_pluginGuid = roleGuid;
            m_customEvent = config.CustomEventId;
            return true;
        }
    
        private void StartService()
        {
            // Each logon adds these handlers and each logoff removes them, so a logon without a
            // matching logoff would attach them twice.
            m_engine.EventReceived += EventReceived;
            m_engine.EntitiesInvalidated += EntitiesInvalidated;
        }
    
        private void LoggedOff(object sender, LoggedOffEventArgs e)
        {
            m_engine.EventReceived -= EventReceived;
            m_engine.EntitiesInvalidated -= EntitiesInvalidated;
        }
    
        private void EntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            // An invalidated role is read again so a changed configuration updates the stored guid
            // and event id; roles that fail the plugin checks leave both fields untouched.
            e.Entities.ToList().ForEach(x =>
            {
                if (x.EntityType == EntityType.Role)
                {
                    LoadPluginConfiguration(x.EntityGuid);
                }
            });
        }
    
        private void EventReceived(object sender, EventReceivedEventArgs e)
        {
            if (IsPluginCustomEvent(e))
            {
                var message = e as CustomEventReceivedEventArgs;
                if (null == message)
                    return;
    
                // The message text is deserialized and raised even when the result is null.
                var ceMsg = SerializationHelper.DeserializeFromString<CEMessage>(message.Message);
                NotificationCustomEvent?.Invoke(this, new GenetecClientServiceCeEventArgs(ceMsg));
            }
        }

        private bool IsPluginCustomEvent(EventReceivedEventArgs e)
        {
            var customEvent = e as CustomEventReceivedEventArgs;
            return null != customEvent && m_customEvent == customEvent.CustomEventId;
        }

        #region IDisposable Support

        private bool m_disposed = false;

        /// <summary>
        /// Standard dispose pattern: the finalizer passes false, so it never touches the engine,
        /// and m_disposed keeps a second call from doing anything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;

            // A service initialized without an engine has nothing to unsubscribe.
            if (disposing && m_engine != null)
            {
                m_engine.LoggedOn -= LoggedOn;
                m_engine.LoggedOff -= LoggedOff;
                m_engine.EventReceived -= EventReceived;
                m_engine.EntitiesInvalidated -= EntitiesInvalidated;
            }

            m_disposed = true;
        }

        ~GenetecClientService()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}

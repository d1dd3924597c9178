// Stand-in for the host's SDK engine (the host program itself is not rebuilt): one Engine holds
// the system's entities in memory and raises the events the project's code subscribes to (log-off
// and entity removal stay declared for its subscribers, but nothing here raises them).
// Written from the project's calls; only the members it calls exist.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.WeakEventManagers;

namespace Genetec.Sdk
{
    public enum EntityType
    {
        Camera,
        CameraGroup,
        CameraSequence,
        Area,
        Role,
        User,
        Unit,
        SystemConfiguration
    }

    public enum RoleType
    {
        Plugin
    }

    public enum EventType
    {
        CustomEvent
    }

    public interface IEngine
    {
        event EventHandler<LoggedOnEventArgs> LoggedOn;
        event EventHandler<LoggedOffEventArgs> LoggedOff;
        event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
        event EventHandler<EventReceivedEventArgs> EventReceived;

        bool IsConnected { get; }
        User LoggedUser { get; }
        EntityManager EntityManager { get; }
        LoginManager LoginManager { get; }
        ActionManager ActionManager { get; }
        ReportManager ReportManager { get; }
        RequestManager RequestManager { get; }

        Entity GetEntity(Guid guid);
        T GetEntity<T>(Guid guid) where T : Entity;
        List<Entity> GetEntities(EntityType entityType);
        void AddToEventFilter(List<EventType> eventTypes);
    }

    /// <summary>
    /// The stand-in engine. AddEntity, LogOn, StartPlugin and StopPlugin do the host's part.
    /// </summary>
    public class Engine : IEngine, INotifyEntityInvalidated, INotifyEntityRemoved
    {
        private readonly Dictionary<Guid, Entity> m_entities = new Dictionary<Guid, Entity>();
        private readonly HashSet<EventType> m_eventFilter = new HashSet<EventType>();
        internal readonly List<Plugin.Plugin> Plugins = new List<Plugin.Plugin>();

        public Engine()
        {
            EntityManager = new EntityManager(this);
            LoginManager = new LoginManager();
            ActionManager = new ActionManager(this);
            ReportManager = new ReportManager(this);
            RequestManager = new RequestManager();
            AddEntity(new Entity(EntityType.SystemConfiguration, SdkGuids.SystemConfiguration, "System"));
        }

        public event EventHandler<LoggedOnEventArgs> LoggedOn;
        public event EventHandler<LoggedOffEventArgs> LoggedOff;
        public event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
        public event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;
        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public bool IsConnected => LoggedUser != null;
        public User LoggedUser { get; private set; }
        public EntityManager EntityManager { get; }
        public LoginManager LoginManager { get; }
        public ActionManager ActionManager { get; }
        public ReportManager ReportManager { get; }
        public RequestManager RequestManager { get; }

        public T AddEntity<T>(T entity) where T : Entity
        {
            lock (m_entities)
            {
                m_entities[entity.Guid] = entity;
            }
            entity.Engine = this;
            return entity;
        }

        public void LogOn(User user)
        {
            LoggedUser = AddEntity(user);
            var args = new LoggedOnEventArgs();
            LoggedOn?.Invoke(this, args);
            LoginManager.RaiseLoggedOn(this, args);
        }

        /// <summary>The host starting a plugin for its role.</summary>
        public void StartPlugin(Plugin.Plugin plugin, Guid roleGuid)
        {
            lock (Plugins)
            {
                Plugins.Add(plugin);
            }
            plugin.Start(this, roleGuid);
        }

        /// <summary>The host stopping a plugin.</summary>
        public void StopPlugin(Plugin.Plugin plugin)
        {
            lock (Plugins)
            {
                Plugins.Remove(plugin);
            }
            plugin.Dispose();
        }

        public Entity GetEntity(Guid guid)
        {
            lock (m_entities)
            {
                return m_entities.TryGetValue(guid, out var entity) ? entity : null;
            }
        }

        public T GetEntity<T>(Guid guid) where T : Entity
        {
            return GetEntity(guid) as T;
        }

        public List<Entity> GetEntities(EntityType entityType)
        {
            lock (m_entities)
            {
                return m_entities.Values.Where(e => e.EntityType == entityType).ToList();
            }
        }

        public void AddToEventFilter(List<EventType> eventTypes)
        {
            lock (m_eventFilter)
            {
                m_eventFilter.UnionWith(eventTypes);
            }
        }

        internal void OnEntityChanged(Entity entity)
        {
            EntitiesInvalidated?.Invoke(this, new EntitiesInvalidatedEventArgs(new List<EntityUpdateInfo> { new EntityUpdateInfo(entity) }, false));
        }

        internal void OnEvent(EventReceivedEventArgs args, EventType eventType)
        {
            bool listening;
            lock (m_eventFilter)
            {
                listening = m_eventFilter.Contains(eventType);
            }
            if (listening)
            {
                EventReceived?.Invoke(this, args);
            }
        }
    }

    public class EntityManager
    {
        private readonly Engine m_engine;

        internal EntityManager(Engine engine)
        {
            m_engine = engine;
        }

        public Entity GetEntity(Guid guid) => m_engine.GetEntity(guid);

        public T GetEntity<T>(Guid guid) where T : Entity => m_engine.GetEntity<T>(guid);
    }

    public class LoginManager
    {
        public event EventHandler<LoggedOnEventArgs> LoggedOn;
        public event EventHandler<LoggedOffEventArgs> LoggedOff;

        internal void RaiseLoggedOn(object sender, LoggedOnEventArgs e) => LoggedOn?.Invoke(sender, e);
    }

    /// <summary>
    /// Custom events raised here reach the engine's EventReceived when its filter takes custom
    /// events; messages sent to users go to the trace.
    /// </summary>
    public class ActionManager
    {
        private readonly Engine m_engine;

        internal ActionManager(Engine engine)
        {
            m_engine = engine;
        }

        public void RaiseCustomEvent(int customEventId, Guid sourceGuid, string message)
        {
            // sourceGuid is ignored here, so the delivered args carry only the event id and the
            // message. In the SDK, received custom events also carry the entity they came from.
            // Delivery is also limited to this engine: handlers run at once, on the thread that
            // raised the event.
            m_engine.OnEvent(new CustomEventReceivedEventArgs(customEventId, message), EventType.CustomEvent);
        }

        /// <summary>The host shows the message to the recipient; the stand-in writes it to the trace.</summary>
        public void SendMessage(Guid recipient, string message, int durationInSeconds)
        {
            System.Diagnostics.Trace.WriteLine($"message to {recipient} for {durationInSeconds} s: {message}");
        }
    }

    /// <summary>
    /// Requests go to a role's request handler; no role of this system registers one, so a request
    /// is never answered and fails when its timeout runs out.
    /// </summary>
    public class RequestManager
    {
        public async Task<TResponse> SendRequestAsync<TRequest, TResponse>(Guid recipient, TRequest request, TimeSpan timeout)
        {
            await Task.Delay(timeout);
            throw new TimeoutException($"No answer from {recipient} within {timeout}.");
        }
    }

    public class LoggedOnEventArgs : EventArgs
    {
    }

    public class LoggedOffEventArgs : EventArgs
    {
    }

    public class EntityUpdateInfo
    {
        internal EntityUpdateInfo(Entity entity)
        {
            EntityGuid = entity.Guid;
            EntityType = entity.EntityType;
        }

        public Guid EntityGuid { get; }
        public EntityType EntityType { get; }
    }

    public class EntitiesInvalidatedEventArgs : EventArgs
    {
        internal EntitiesInvalidatedEventArgs(List<EntityUpdateInfo> entities, bool isLocalUpdate)
        {
            Entities = entities;
            IsLocalUpdate = isLocalUpdate;
        }

        public List<EntityUpdateInfo> Entities { get; }
        public bool IsLocalUpdate { get; }
    }

    public class EntitiesRemovedEventArgs : EventArgs
    {
        public List<EntityUpdateInfo> Entities { get; }
    }

    public class EventReceivedEventArgs : EventArgs
    {
    }

    public class CustomEventReceivedEventArgs : EventReceivedEventArgs
    {
        internal CustomEventReceivedEventArgs(int customEventId, string message)
        {
            CustomEventId = customEventId;
            Message = message;
        }

        public int CustomEventId { get; }
        public string Message { get; }
    }

    public static class SdkGuids
    {
        public static readonly Guid SystemConfiguration = new Guid("00000000-0000-0000-0000-000000000007");
    }
}

namespace Genetec.Sdk.WeakEventManagers
{
    public interface INotifyEntityInvalidated
    {
        event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
    }

    public interface INotifyEntityRemoved
    {
        event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;
    }
}

// Stand-in for the host SDK's workspace side (see Engine.cs; the host's desktop apps are not
// rebuilt): the workspace with its engine and its registries of pages, components and services,
// the module the host loads, and the base types of pages, contextual actions and custom actions.
// Registering initializes a component or service with the workspace; the host would then show it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Genetec.Sdk.Workspace.Components;
using Genetec.Sdk.Workspace.Pages;
using Genetec.Sdk.Workspace.Pages.Contents;
using Genetec.Sdk.Workspace.Services;

namespace Genetec.Sdk.Workspace
{
    public class Workspace
    {
        public Workspace(IEngine sdk)
        {
            Sdk = sdk;
            Pages = new Registry<PageDescriptor>(p => p.Initialize(this));
            Components = new Registry<Component>(c => c.Initialize(this));
            Services = new Registry<IService>(s => s.Initialize(this));
        }

        public IEngine Sdk { get; }
        public Registry<PageDescriptor> Pages { get; }
        public Registry<Component> Components { get; }
        public Registry<IService> Services { get; }
    }

    /// <summary>What the workspace holds of one kind; each item registered is initialized with it.</summary>
    public class Registry<T>
    {
        private readonly Action<T> m_initialize;
        private readonly List<T> m_items = new List<T>();

        internal Registry(Action<T> initialize)
        {
            m_initialize = initialize;
        }

        public void Register(T item)
        {
            m_items.Add(item);
            m_initialize(item);
        }

        public void Unregister(T item)
        {
            m_items.Remove(item);
        }
    }
}

namespace Genetec.Sdk.Workspace.Modules
{
    /// <summary>The host sets Workspace, then calls Load; Unload when the module is unloaded.</summary>
    public abstract class Module
    {
        public Workspace Workspace { get; set; }

        public abstract void Load();

        public abstract void Unload();
    }
}

namespace Genetec.Sdk.Workspace.Services
{
    public interface IService
    {
        void Initialize(Workspace workspace);
    }
}

namespace Genetec.Sdk.Workspace.Components
{
    public abstract class Component
    {
        public Workspace Workspace { get; private set; }

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }
}

namespace Genetec.Sdk.Workspace.Components.CustomAction
{
    /// <summary>Declares a custom action type and makes its view.</summary>
    public abstract class CustomActionBuilder : Component
    {
        public abstract Guid CustomActionType { get; }
        public abstract int Priority { get; }

        public abstract CustomActionView CreateView();
    }

    /// <summary>
    /// The view that edits one custom action: the host keeps what it serializes with the action
    /// and sends it to the Recipients.
    /// </summary>
    public abstract class CustomActionView : UserControl, IDisposable
    {
        public Workspace Workspace { get; private set; }
        public ObservableCollection<Guid> Recipients { get; } = new ObservableCollection<Guid>();

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }

        protected abstract string Serialize();

        protected abstract void Deserialize(string payload);

        public virtual void Dispose()
        {
        }
    }
}

namespace Genetec.Sdk.Workspace.ContextualAction
{
    public abstract class ContextualActionContext
    {
    }

    /// <summary>The context of an action on a monitoring tile: the tile's state and content.</summary>
    public class TileContextualActionContext : ContextualActionContext
    {
        public TileContextualActionContext(TileState state)
        {
            State = state;
        }

        public TileState State { get; }
    }

    public class TileState
    {
        public ContentGroup Content { get; set; }
    }

    public abstract class ContextualActionGroup : Component
    {
        public abstract Guid Id { get; }
        public string Name { get; set; }
        public ImageSource Icon { get; set; }
    }

    public abstract class ContextualAction : Component
    {
        public abstract Guid Group { get; }
        public abstract Guid Id { get; }
        public abstract int Priority { get; }
        public string Name { get; set; }
        public ImageSource Icon { get; set; }

        public abstract bool CanExecute(ContextualActionContext context);

        public abstract bool Execute(ContextualActionContext context);
    }
}

namespace Genetec.Sdk.Workspace.Pages.Contents
{
    public abstract class Content
    {
    }

    public class VideoContent : Content
    {
        public VideoContent(Guid entityId)
        {
            EntityId = entityId;
        }

        public Guid EntityId { get; }
    }

    public class ContentGroup
    {
        public Content Current { get; set; }
    }
}

namespace Genetec.Sdk.Workspace.Pages
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PageAttribute : Attribute
    {
        public PageAttribute(Type descriptorType)
        {
        }
    }

    public abstract class PageDescriptor
    {
        public Workspace Workspace { get; private set; }
        public abstract string Name { get; }
        public abstract Guid Type { get; }
        public abstract Guid CategoryId { get; }
        public abstract string Description { get; }
        public abstract ImageSource Icon { get; }
        public abstract ImageSource Thumbnail { get; }

        public abstract bool HasPrivilege();

        internal void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }

    public abstract class Page
    {
        public Workspace Workspace { get; private set; }

        public virtual void Initialize(Workspace workspace)
        {
            Workspace = workspace;
        }
    }

    public enum ReportFieldType
    {
        Text,
        DateTime,
        Image,
        ImageAndText
    }

    public class ReportField
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public ReportFieldType Type { get; set; }
        public bool IsSource { get; set; }
        public int ImageMaxWidth { get; set; }
        public int ImageMaxHeight { get; set; }
        public int InitialWidth { get; set; }
    }

    /// <summary>A custom filter shown in a report page; the host keeps its FilterData with the report.</summary>
    public abstract class ReportFilter
    {
        public object Content { get; protected set; }
        protected abstract string FilterName { get; }
        protected virtual bool IsMandatory => false;
        protected abstract string FilterData { get; set; }

        protected virtual void Initialize()
        {
        }

        /// <summary>Tells the host the filter changed; the stand-in host shows no report to refresh.</summary>
        protected void OnModified()
        {
        }
    }

    /// <summary>A report page: the host shows its fields, filters and rows.</summary>
    public abstract class ReportPage : Page
    {
        protected virtual bool DisplayEntityFilter => true;
        protected virtual bool DisplayTimeRangeFilter => true;
        protected virtual List<EntityType> EntityTypes => new List<EntityType>();
        public abstract List<ReportField> Fields { get; }
        protected virtual ReportFilter CustomFilter => null;

        protected abstract void Deserialize(byte[] data);

        protected abstract byte[] Serialize();
    }

    /// <summary>A page of a role's configuration in the config tool.</summary>
    public abstract class ConfigPage : Component, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public UIElement View { get; protected set; }
        public bool IsVisible { get; protected set; } = true;
        public bool IsDirty { get; protected set; }
        protected abstract EntityType EntityType { get; }
        protected abstract string Name { get; }

        /// <summary>The entity whose configuration the page shows.</summary>
        protected abstract Guid Entity { set; }

        protected abstract void Refresh();

        protected abstract void Save();

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Genetec.Sdk.Diagnostics.Logging.Core
{
    /// <summary>Writes traces to the debug output, named by class or instance.</summary>
    public class Logger : IDisposable
    {
        private readonly string m_name;

        private Logger(string name)
        {
            m_name = name;
        }

        public static Logger CreateClassLogger(Type type) => new Logger(type.FullName);

        public static Logger CreateInstanceLogger(object instance) => new Logger(instance.GetType().FullName + "#" + instance.GetHashCode());

        public void TraceError(Exception exception, string message)
        {
            System.Diagnostics.Trace.WriteLine($"{m_name}: {message}: {exception}");
        }

        public void Dispose()
        {
        }
    }
}

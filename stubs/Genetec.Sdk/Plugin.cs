// Stand-in for the host SDK's plugin types (see Engine.cs). The host describes a plugin by its
// PluginDescriptor and runs it through Engine.StartPlugin and Engine.StopPlugin.
using System;
using System.Data;

namespace Genetec.Sdk.Plugin
{
    public abstract class PluginDescriptor
    {
        public abstract string Description { get; }
        public abstract string Name { get; }
        public abstract Guid PluginGuid { get; }
        public abstract string SpecificDefaultConfig { get; }
    }

    public abstract class Plugin : IDisposable
    {
        /// <summary>The engine the host runs the plugin in.</summary>
        protected IEngine Engine { get; private set; }

        /// <summary>The Guid of the plugin's role.</summary>
        protected Guid PluginGuid { get; private set; }

        internal void Start(IEngine engine, Guid roleGuid)
        {
            Engine = engine;
            PluginGuid = roleGuid;
            OnPluginLoaded();
        }

        protected abstract void OnPluginLoaded();

        /// <summary>A report query sent to this plugin's role; rows go into e.Results.</summary>
        protected internal virtual void OnQueryReceived(ReportQueryReceivedEventArgs e)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected abstract void Dispose(bool disposing);
    }

    public class ReportQueryReceivedEventArgs : EventArgs
    {
        internal ReportQueryReceivedEventArgs(Guid customReportId, string filterData, DateTime startTimeUtc, DateTime endTimeUtc)
        {
            CustomReportId = customReportId;
            FilterData = filterData;
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
        }

        public Guid CustomReportId { get; }
        public string FilterData { get; }
        public DateTime StartTimeUtc { get; }
        public DateTime EndTimeUtc { get; }
        public DataTable Results { get; } = new DataTable();
    }
}

// Stand-in for the host SDK's report queries (see Engine.cs). Entity configuration queries are
// answered from the engine's entities, custom report queries by the running plugins through
// Plugin.OnQueryReceived; the host's video archive is not rebuilt, so thumbnail queries find no rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Queries.Video;

namespace Genetec.Sdk
{
    public enum ReportType
    {
        EntityConfiguration,
        VideoThumbnail,
        Custom
    }

    public class QueryCompletedEventArgs : EventArgs
    {
        internal QueryCompletedEventArgs(DataTable data)
        {
            Data = data;
        }

        public DataTable Data { get; }
    }

    public class ReportManager
    {
        private readonly Engine m_engine;

        internal ReportManager(Engine engine)
        {
            m_engine = engine;
        }

        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            switch (reportType)
            {
                case ReportType.EntityConfiguration:
                    return new EntityConfigurationQuery(m_engine);
                case ReportType.VideoThumbnail:
                    return new VideoThumbnailQuery(m_engine);
                default:
                    return new CustomQuery(m_engine);
            }
        }

        public Task<List<Guid>> PreFetchEntitiesAsync(EntityType entityType)
        {
            return Task.Run(() => m_engine.GetEntities(entityType).Select(e => e.Guid).ToList());
        }
    }
}

namespace Genetec.Sdk.Queries
{
    public abstract class ReportQuery
    {
        protected ReportQuery(Engine engine)
        {
            Engine = engine;
        }

        protected Engine Engine { get; }

        public int QueryTimeout { get; set; }

        public QueryCompletedEventArgs Query()
        {
            return new QueryCompletedEventArgs(Execute());
        }

        public IAsyncResult BeginQuery(AsyncCallback callback, object state)
        {
            var task = Task.Factory.StartNew(s => Query(), state);
            task.ContinueWith(t => callback?.Invoke(t));
            return task;
        }

        public QueryCompletedEventArgs EndQuery(IAsyncResult asyncResult)
        {
            return ((Task<QueryCompletedEventArgs>)asyncResult).Result;
        }

        protected abstract DataTable Execute();
    }

    /// <summary>One row per entity of the filtered types; column 0 is the entity's Guid.</summary>
    public class EntityConfigurationQuery : ReportQuery
    {
        internal EntityConfigurationQuery(Engine engine) : base(engine)
        {
        }

        public EntityTypeFilter EntityTypeFilter { get; } = new EntityTypeFilter();
        public bool DownloadAllRelatedData { get; set; }
        public bool StrictResults { get; set; }

        protected override DataTable Execute()
        {
            var table = new DataTable();
            table.Columns.Add("Guid", typeof(Guid));
            foreach (var entity in EntityTypeFilter.EntityTypes.SelectMany(Engine.GetEntities))
            {
                table.Rows.Add(entity.Guid);
            }
            return table;
        }
    }

    public class EntityTypeFilter
    {
        internal List<EntityType> EntityTypes { get; } = new List<EntityType>();

        public void Add(EntityType entityType, params byte[] subTypes)
        {
            EntityTypes.Add(entityType);
        }
    }

    /// <summary>A custom report's query, answered by the running plugins.</summary>
    public class CustomQuery : ReportQuery
    {
        internal CustomQuery(Engine engine) : base(engine)
        {
        }

        public Guid CustomReportId { get; set; }
        public string FilterData { get; set; }
        public DateTime StartTimeUtc { get; set; } = DateTime.MinValue;
        public DateTime EndTimeUtc { get; set; } = DateTime.MaxValue;

        protected override DataTable Execute()
        {
            List<Plugin.Plugin> plugins;
            lock (Engine.Plugins)
            {
                plugins = Engine.Plugins.ToList();
            }

            DataTable rows = null;
            foreach (var plugin in plugins)
            {
                var args = new Plugin.ReportQueryReceivedEventArgs(CustomReportId, FilterData, StartTimeUtc, EndTimeUtc);
                plugin.OnQueryReceived(args);
                if (rows == null)
                {
                    rows = args.Results;
                }
                else
                {
                    rows.Merge(args.Results);
                }
            }
            return rows ?? new DataTable();
        }
    }
}

namespace Genetec.Sdk.Queries.Video
{
    public class VideoThumbnailQuery : ReportQuery
    {
        internal VideoThumbnailQuery(Engine engine) : base(engine)
        {
        }

        public void AddTimestampRange(Guid camera, DateTime start, DateTime end, int count, int width)
        {
        }

        protected override DataTable Execute()
        {
            var table = new DataTable();
            table.Columns.Add("Thumbnail", typeof(byte[]));
            return table;
        }
    }
}

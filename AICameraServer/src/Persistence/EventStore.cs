using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AICameraServer.Persistence
{
    /// <summary>
    /// Keeps detection events on disk, one JSON line per event in events.jsonl inside the folder.
    /// </summary>
    public class EventStore
    {
        private readonly string m_filePath;
        private readonly object m_lock = new object();

        public EventStore(string folder)
        {
            Directory.CreateDirectory(folder);
            m_filePath = Path.Combine(folder, "events.jsonl");
        }

        public void Save(AICameraMetadata metadata)
        {
            lock (m_lock)
            {
                File.AppendAllText(m_filePath, JsonConvert.SerializeObject(metadata) + Environment.NewLine);
            }
        }

        /// <summary>
        /// The events whose EventTime (UTC) lies in [startTimeUtc, endTimeUtc], in the order stored.
        /// </summary>
        public List<AICameraMetadata> Load(DateTime startTimeUtc, DateTime endTimeUtc)
        {
            lock (m_lock)
            {
                if (!File.Exists(m_filePath))
                {
                    return new List<AICameraMetadata>();
                }

                return File.ReadLines(m_filePath)
                    .Where(line => line.Length > 0)
                    .Select(JsonConvert.DeserializeObject<AICameraMetadata>)
                    .Where(e => e.EventTime >= startTimeUtc && e.EventTime <= endTimeUtc)
                    .ToList();
            }
        }
    }
}

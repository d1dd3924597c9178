/*
 * Tracks entries reported as not found or found and reconciles them once a second on a timer
 * thread. Add methods only append to two staging lists, and each timer pass takes those lists out
 * under their own locks, so producers never wait on the dictionary work. In each pass, not-found
 * reports raise a per-entry count, entries past the threshold are dropped, and found reports
 * remove entries. Every remaining entry is then pushed to the MetaRepo. Init must be called to
 * start the timer, and Clear stops it and empties everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AICameraCommon.Log;

namespace AICameraServer
{
    public class ImageNotFoundMetaRepo
    {
        /// <summary>
        /// An entry's first report sets its count to 1 and each later report adds one, so the
        /// report that meets a count of 30, the 31st, removes it.
        /// </summary>
        private const int DeleteThreshold = 30;

        private readonly string m_ipAddress = String.Empty;

        private readonly MetaRepo m_metaRepo;
        /// <summary>
        /// Maps each tracked entry to how many reports it has received; its keys are what each pass
        /// pushes.
        /// </summary>
        private readonly Dictionary<XmlObjectEnv, int> m_notFoundDict;
        /// <summary>
        /// Staging lists filled by the Add methods and emptied at the start of every timer pass.
        /// </summary>
        private readonly List<XmlObjectEnv> m_notFoundList;
        private readonly List<XmlObjectEnv> m_foundList;

        /// <summary>
        /// Replaced on each start; a pass restarts the timer only if it is still this same
        /// instance.
        /// </summary>
        private System.Timers.Timer m_timer;

        /// <summary>
        /// Separate locks are each taken alone and never nested, so no lock-order deadlock can
        /// arise between them.
        /// </summary>
        private readonly object m_notFoundDictLock = new object();
        private readonly object m_notFoundListLock = new object();
        private readonly object m_foundListLock = new object();

        private readonly object m_timerLock = new object();

        /// <summary>
        /// Capacity only sizes the three collections up front; it does not bound them.
        /// </summary>
        public ImageNotFoundMetaRepo(string ipAddress, MetaRepo metaRepo, int capacity)
        {
            m_ipAddress = ipAddress;

            m_metaRepo = metaRepo;
            m_notFoundDict = new Dictionary<XmlObjectEnv, int>(capacity);
            m_notFoundList = new List<XmlObjectEnv>(capacity);
            m_foundList = new List<XmlObjectEnv>(capacity);
        }

        #region Public Methods

        /// <summary>
        /// Calling Init again discards all state and starts a fresh timer.
        /// </summary>
        public void Init()
        {
            Clear();
            StartOldMetaTaskTimer();
        }

        public void Clear()
        {
            // The timer is released first so a pass that is running now sees a different m_timer
            // and does not restart it.
            lock (m_timerLock)
            {
                ClearTimer();
            }

            lock (m_notFoundDictLock)
            {
                m_notFoundDict?.Clear();
            }

            lock (m_notFoundListLock)
            {
                m_notFoundList?.Clear();
            }

            lock (m_foundListLock)
            {
                m_foundList?.Clear();
            }
        }

        /// <summary>
        /// Duplicates are not checked; the same entry added twice in one pass is counted twice.
        /// </summary>
        public void AddNotFoundMeta(XmlObjectEnv notFoundMeta)
        {
            lock (m_notFoundListLock)
            {
                m_notFoundList.Add(notFoundMeta);
            }
        }

        /// <summary>
        /// A found report removes the entry at the next pass, whatever its count.
        /// </summary>
        public void AddFoundMeta(XmlObjectEnv foundMeta)
        {
            lock (m_foundListLock)
            {
                m_foundList.Add(foundMeta);
            }
        }

        /// <summary>
        /// Counts only entries already reconciled into the dictionary, not those still staged.
        /// </summary>
        public int GetCountSavedMeta()
        {
            lock (m_notFoundDictLock)
            {
                return m_notFoundDict.Count;
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Callers must hold m_timerLock.
        /// </summary>
        private void ClearTimer()
        {
            if (m_timer == null) return;

            m_timer.Stop();
            m_timer.Dispose();
            m_timer = null;
        }

        private void StartOldMetaTaskTimer()
        {
            lock (m_timerLock)
            {
                ClearTimer();
                m_timer = new System.Timers.Timer(1000) ;
                m_timer.Elapsed += DoOldMetaTask;
                m_timer.Start();

            }
        }

        /// <summary>
        /// The timer is stopped first and restarted in finally, so passes never overlap and the
        /// next one begins a second after this one ends, even after an exception; once Clear has
        /// released the timer, it is not restarted.
        /// </summary>
        private void DoOldMetaTask(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                lock (m_timerLock)
                {
                    ((System.Timers.Timer)sender).Stop();
                }
                List<XmlObjectEnv> notFoundList = null;
                List<XmlObjectEnv> foundList = null;

                // Copy then clear, so adds arriving during the dictionary work land in the next
                // pass.
                lock (m_notFoundListLock)
                {
                    notFoundList = new List<XmlObjectEnv>(m_notFoundList); 
                    m_notFoundList.Clear();
                }

                lock (m_foundListLock)
                {
                    foundList = new List<XmlObjectEnv>(m_foundList);
                    m_foundList.Clear();
                }

                XmlObjectEnvLists lists = null;

                lock (m_notFoundDictLock)
                {
                    // Not-found reports are applied before found ones, so an entry in both lists
                    // in one pass ends up removed.
                    foreach(var keyNotFound in notFoundList)
                    {
                        if (m_notFoundDict.ContainsKey(keyNotFound))
                        {
                            if(m_notFoundDict[keyNotFound] >= DeleteThreshold)
                            {
                                
                                m_notFoundDict.Remove(keyNotFound);
                                GenetecLogger.WriteLine("[ImageNotFoundMetaRepo] Remove Meta as exceeding threshold " 
                                    + $"Ip : {m_ipAddress}, ObjectId : {keyNotFound.Key.ObjectId}");
                            }
                            else
                            {
                                m_notFoundDict[keyNotFound] += 1;
                            }
                        }
                        else
                        {
                            // First report of this entry.
                            m_notFoundDict[keyNotFound] = 1;
                        }
                    }

                    foreach (var foundKey in foundList)
                    {
                        if (m_notFoundDict.ContainsKey(foundKey))
                        {
                            m_notFoundDict.Remove(foundKey);
                        }
                    }

                    // Every tracked key is pushed on every pass until it is found or reaches the
                    // threshold; the other list is always empty.
                    lists = new XmlObjectEnvLists()
                    {
                        NoHasMetaImageList = new List<XmlObjectEnv>(),
                        HasMetaImageList = m_notFoundDict.Keys.ToList()
                    };
                }

                // Nothing is pushed when no entries are tracked.
                if (lists.HasMetaImageList.Count > 0)
                {
                    m_metaRepo.Push(lists);
                }

            }
            catch(Exception exc)
            {
                // The error is logged and the finally block still restarts the timer.
                GenetecLogger.WriteLine(exc.ToString());
            }
            finally
            {
                lock (m_timerLock)
                {
                    if (m_timer == sender) m_timer.Start();
                }
            }
        }

        #endregion Private Methods
    }
}

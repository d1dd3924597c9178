/*
 * Receives camera metadata and object images from a native media SDK and stages them for later
 * matching. OscarSdkService keeps one OscarSdkCore per media id, opens its RTSP stream once a
 * camera-type check passes, and every 30 seconds asks cores that are not connected to reconnect.
 * Each core's callbacks turn raw XML metadata into MetaInfo and image bytes into MetaImageInfo,
 * then pass them to delegates supplied at Init. MetaRepo parses the XML into per-object lists and
 * hands them to its own delegate. MetaImageRepo stores images by object id until Search takes them
 * or a timer drops them. Both repos rest on AicsConcurrentQueue, a bounded blocking queue drained
 * by its own thread, and Init must run on each before Push.
 */
namespace AICameraServer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Caching;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Xml;
    using AICameraClient;
    using AICameraCommon;
    using AICameraCommon.Log;
    using AICameraServer.Persistence;
    using Genetec.Sdk.Entities;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Plugin;
    using Newtonsoft.Json;

    using Path = System.IO.Path;

    #region Repo for meta

    /// <summary>
    /// Two-stage pipeline. PushRawMeta feeds a queue whose thread parses the XML. Each parse that
    /// yields at least one object entry goes onto a second queue, whose thread calls the OnMeta
    /// delegate. Parsing and delegate calls therefore run on separate threads, each in push order.
    /// </summary>
    public class MetaRepo
    {
        public delegate void OnMeta(List<XmlObjectEnv> noHasMetaImageList, List<XmlObjectEnv> hasMetaImageList);

        private OnMeta m_onMetaDele;

        private AicsConcurrentQueue<MetaInfo> m_metaQueue;
        private AicsConcurrentQueue<XmlObjectEnvLists> m_xmlObjEnvListsQueue;

        /// <summary>
        /// Clear runs first, so a repeated Init stops the consumer threads of the earlier queues
        /// before new ones start. Both queues get the same bound, and a push blocks while its queue
        /// already holds that many items.
        /// </summary>
        public void Init(OnMeta metaDele, int capacity)
        {
            Clear();
            m_onMetaDele = metaDele;

            m_metaQueue = new AicsConcurrentQueue<MetaInfo>();
            m_metaQueue.Init(OnTakeMeta, capacity);

            m_xmlObjEnvListsQueue = new AicsConcurrentQueue<XmlObjectEnvLists>();
            m_xmlObjEnvListsQueue.Init(OnTakeXmlObjectEnvLists, capacity);
        }

        /// <summary>
        /// Cancels and joins both consumer threads. Items still queued are never delivered. Later
        /// pushes are dropped, because the cancelled token makes TryAdd throw inside
        /// AicsConcurrentQueue.Push.
        /// </summary>
        public void Clear()
        {
            if (m_metaQueue != null)
            {
                m_metaQueue.Clear();
            }

            if (m_xmlObjEnvListsQueue != null)
            {
                m_xmlObjEnvListsQueue.Clear();
            }
        }

        public void PushRawMeta(MetaInfo metaInfo)
        {
            // Precondition: Init has run; before that m_metaQueue is null.
            m_metaQueue.Push(metaInfo);
        }

        public void Push(XmlObjectEnvLists xmlObjectEnvLists)
        {
            m_xmlObjEnvListsQueue.Push(xmlObjectEnvLists);
        }

        /// <summary>
        /// Counts only parsed results waiting for the delegate, not raw messages still waiting to
        /// be parsed; it returns 0 before Init.
        /// </summary>
        public int GetCountSavedMeta()
        {
            if (m_xmlObjEnvListsQueue == null)
            {
                return 0;
            }

            return m_xmlObjEnvListsQueue.Count();
        }

        /// <summary>
        /// Runs on the raw-meta consumer thread. A message with no object that yields a key is
        /// discarded here and never reaches the delegate.
        /// </summary>
        private void OnTakeMeta(MetaInfo metaInfo)
        {
            if (!CheckHasObjects(metaInfo, out var noHasMetaImageList, out var hasMetaImageList))
            {
                return;
            }

            Push(new XmlObjectEnvLists
            {
                NoHasMetaImageList = noHasMetaImageList,
                HasMetaImageList = hasMetaImageList
            });
        }

        private void OnTakeXmlObjectEnvLists(XmlObjectEnvLists xmlObjectEnvLists)
        {
            m_onMetaDele?.Invoke(xmlObjectEnvLists.NoHasMetaImageList, xmlObjectEnvLists.HasMetaImageList);
        }

        /// <summary>
        /// Sorts each tt:Object of the message into one of two lists. Objects with an ObjectId but
        /// no tt:Appearance/tt:ImageRef go to noHasMetaImageList; objects with both go to
        /// hasMetaImageList. Objects whose ObjectId is missing or not an unsigned integer are
        /// skipped. Both out lists are created before the try, so they are non-null on every false
        /// return. Returns true when either list has an entry.
        /// </summary>
        private bool CheckHasObjects(MetaInfo metaInfo, out List<XmlObjectEnv> noHasMetaImageList, out List<XmlObjectEnv> hasMetaImageList)
        {
            noHasMetaImageList = new List<XmlObjectEnv>();
            hasMetaImageList = new List<XmlObjectEnv>();

            try
            {
                XmlDocument doc = new XmlDocument();

                // Malformed XML throws here; the general catch below logs it and the message
                // yields false.
                doc.LoadXml(metaInfo.Meta);

                XmlNode root = doc.DocumentElement;

                if (root == null)
                {
                    GenetecLogger.WriteLine("[MetaRepo::CheckHasObjects] root is null");
                    return false;
                }

                // Each root attribute but a default namespace declaration is registered as a prefix
                // mapped to its value, so the "tt" prefix resolves only if the root declares it as
                // xmlns:tt.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);

                XmlAttributeCollection attrCollection = root.Attributes;

                if (attrCollection == null)
                {
                    GenetecLogger.WriteLine("[MetaRepo::CheckHasObjects] attrCollection is null");
                    return false;
                }

                try
                {
                    foreach (XmlAttribute at in attrCollection)
                    {
                        if (at.Name != "xmlns")
                            nsmgr.AddNamespace(at.LocalName, at.Value);
                    }
                }
                catch (Exception ex2)
                {
                    string exceptionError = $"{System.Reflection.MethodBase.GetCurrentMethod()}::{ex2}";
                    GenetecLogger.WriteLine($"AddNamespace exception {exceptionError}");
                    // Any failure while registering a prefix drops the whole message.
                    return false;
                }

                // tt:VideoAnalytics
                XmlNode videoAnalyticsNode = root.SelectSingleNode("//tt:VideoAnalytics", nsmgr);

                if (videoAnalyticsNode == null)
                    return false;

                // tt:Frame
                XmlNode Frame_VideoAnalytics = videoAnalyticsNode.SelectSingleNode("//tt:Frame", nsmgr);

                if (Frame_VideoAnalytics == null)
                    return false;

                // tt:Object List
                XmlNodeList objList_VideoAnalytics = Frame_VideoAnalytics.SelectNodes("tt:Object", nsmgr);

                if (objList_VideoAnalytics.Count == 0)
                    return false;

                noHasMetaImageList = new List<XmlObjectEnv>(objList_VideoAnalytics.Count);
                hasMetaImageList = new List<XmlObjectEnv>(objList_VideoAnalytics.Count);

                foreach (XmlNode obj in objList_VideoAnalytics)
                {
                    if (obj == null)
                    {
                        continue;
                    }

                    // A false result with a non-null key means the ObjectId parsed but no image
                    // reference exists. A null key means the object had no usable ObjectId, and
                    // the object is skipped.
                    if (!CheckHasMetaImage(nsmgr, obj, out var metaImageKey))
                    {
                        if (metaImageKey != null)
                        {
                            noHasMetaImageList.Add(new XmlObjectEnv
                            {
                                Key = metaImageKey,
                                HasMetaImage = false,
                                MetaImageType = MetaImageType.None,
                                DetectionShotInfo = null,
                                Nsmgr = nsmgr,
                                ObjectNode = obj,
                                FrameNode = Frame_VideoAnalytics,
                                Source = metaInfo.Meta
                            });
                        }
                        continue;
                    }

                    DetectionShotInfo detectionShotInfo = null;

                    // For detection-shot cameras each object also needs crop geometry. An object
                    // whose geometry cannot be built is left out of both lists.
                    if (metaInfo.CameraType.MetaImageType == MetaImageType.DetectionShot)
                    {
                        detectionShotInfo = GetDetectionShotInfo(obj, Frame_VideoAnalytics, nsmgr);
                        if (detectionShotInfo == null)
                        {
                            continue;
                        }
                    }

                    // Every entry from one message shares the same namespace manager, frame node
                    // and source string.
                    hasMetaImageList.Add(new XmlObjectEnv
                    {
                        Key = metaImageKey,
                        HasMetaImage = true,
                        MetaImageType = metaInfo.CameraType.MetaImageType,
                        DetectionShotInfo = detectionShotInfo,
                        Nsmgr = nsmgr,
                        ObjectNode = obj,
                        FrameNode = Frame_VideoAnalytics,
                        Source = metaInfo.Meta
                    });
                }
            }
            catch (System.Xml.XPath.XPathException)
            {
                // ... do nothing
                return false;
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"{System.Reflection.MethodBase.GetCurrentMethod()}::{e}");
                return false;
            }

            // Example: a frame has three objects, one without ObjectId, one without ImageRef and
            // one with both. That gives one entry in each list and returns true.
            return noHasMetaImageList.Count > 0 || hasMetaImageList.Count > 0;
        }

        /// <summary>
        /// Sets metaImageKey as soon as ObjectId parses, before the ImageRef lookup, so the caller
        /// can tell no image (key set, false) from no id (key null, false). A missing ObjectId
        /// attribute makes the indexer return null and the .Value access throw. That, like a parse
        /// failure, is logged and leaves the key null.
        /// </summary>
        private bool CheckHasMetaImage(XmlNamespaceManager nsmgr, XmlNode xmlObj, out MetaImageKey metaImageKey)
        {
            metaImageKey = null;

            try
            {
                if (xmlObj.Attributes == null)
                {
                    GenetecLogger.WriteLine("[MetaRepo::CheckHasMetaImage] Attributes is null");
                    return false;
                }

                metaImageKey = new MetaImageKey()
                {
                    ObjectId = uint.Parse(xmlObj.Attributes["ObjectId"].Value, CultureInfo.InvariantCulture)
                };

                // Only the presence of the ImageRef element counts; its content is not read here.
                if (xmlObj.SelectSingleNode("tt:Appearance/tt:ImageRef", nsmgr) != null)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"{System.Reflection.MethodBase.GetCurrentMethod()}::{e}");
            }

            return false;
        }

        /// <summary>
        /// Builds crop geometry for one object: frame-level scale and translate pairs plus an
        /// integer bounding box. Returns null when a lookup for Scale, Translate or the Shape box
        /// throws, or when the Shape box is missing. Otherwise it returns a result, even when the
        /// fallback box is zero-sized.
        /// </summary>
        private DetectionShotInfo GetDetectionShotInfo(XmlNode objNode, XmlNode frameNode, XmlNamespaceManager nsmgr)
        {
            #region Get Scale and Translate

            XmlNode scaleNode = null;

            try
            {
                // The // searches the whole document, not just frameNode. A missing Scale node
                // leaves both scale values at 0.
                scaleNode = frameNode.SelectSingleNode(@"//tt:Transformation/tt:Scale", nsmgr);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("ParseMetadata : tt:Transformation/tt:Scale exception " + e.ToString());
                return null;
            }

            string xScale_value = "", yScale_value = "";
            double xScale = 0, yScale = 0;

            try
            {
                // The ?. guards only a null node or a null attribute collection. A node lacking x
                // or y throws on .Value; the catch below logs it, keeps any value already parsed
                // and leaves the rest at 0.
                xScale_value = scaleNode?.Attributes?["x"].Value;
                yScale_value = scaleNode?.Attributes?["y"].Value;

                if (!string.IsNullOrEmpty(xScale_value))
                {
                    xScale = Double.Parse(xScale_value, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrEmpty(yScale_value))
                {
                    yScale = Double.Parse(yScale_value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("ParseMetadata : scaleNode Parse exception " + e.ToString());
            }

            XmlNode transNode = null;

            try
            {
                // Same lookup and defaults as for Scale, applied to the Translate element.
                transNode = frameNode.SelectSingleNode(@"//tt:Transformation/tt:Translate", nsmgr);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("ParseMetadata : tt:Transformation/tt:Translate exception " + e.ToString());
                return null;
            }

            string xTran_value = "", yTran_value = "";
            double xTran = 0, yTran = 0;

            try
            {
                xTran_value = transNode?.Attributes?["x"].Value;
                yTran_value = transNode?.Attributes?["y"].Value;

                if (!string.IsNullOrEmpty(xTran_value))
                {
                    xTran = Double.Parse(xTran_value, CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrEmpty(yTran_value))
                {
                    yTran = Double.Parse(yTran_value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("ParseMetadata : transNode Parse exception " + e.ToString());
            }

            #endregion

            #region Get Object rect size

            double left = 0, top = 0, right = 0, bottom = 0;

            // tt:VideoAnalytics/tt:Frame/tt:Object/"tt:Appearance/tt:Shape/tt:BoundingBox 추출 (override)
            XmlNode appBoxNode = null;

            try
            {
                appBoxNode = objNode.SelectSingleNode(@"tt:Appearance/tt:Shape/tt:BoundingBox", nsmgr);

                if (appBoxNode == null)
                {
                    GenetecLogger.WriteLine($"parseXmlObj::SelectSingleNode tt:Appearance/tt:Shape/tt:BoundingBox return null");
                    return null;
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"parseXmlObj : tt:Appearance/tt:Shape/tt:BoundingBox exception " + e.ToString());
                return null;
            }

            // Unlike the scale and translate reads, these parses have no local catch. A missing
            // attribute or a non-numeric value throws out of this method to CheckHasObjects, which
            // logs it and drops the whole message.
            var strLeft = appBoxNode.Attributes?["left"].Value;
            if (!string.IsNullOrEmpty(strLeft))
            {
                left = Double.Parse(strLeft, CultureInfo.InvariantCulture);
            }

            var strTop = appBoxNode.Attributes?["top"].Value;
            if (!string.IsNullOrEmpty(strTop))
            {
                top = Double.Parse(strTop, CultureInfo.InvariantCulture);
            }

            var strRight = appBoxNode.Attributes?["right"].Value;
            if (!string.IsNullOrEmpty(strRight))
            {
                right = Double.Parse(strRight, CultureInfo.InvariantCulture);
            }

            var strBottom = appBoxNode.Attributes?["bottom"].Value;
            if (!string.IsNullOrEmpty(strBottom))
            {
                bottom = Double.Parse(strBottom, CultureInfo.InvariantCulture);
            }

            // Width and height are truncated to int before the test, so the box must be at least 1
            // by 1 after truncation. Example: left 10.5 and right 11.4 give (int)0.9 = 0, so the
            // code falls through to the ImageRefShape box.
            if ((int)(right - left) > 0 && (int)(bottom - top) > 0)
            {
                return new DetectionShotInfo
                {
                    Scale = new Float2() { X = (float)xScale, Y = (float)yScale },
                    Translation = new Float2() { X = (float)xTran, Y = (float)yTran },
                    ObjectRectLeft = (int)left,
                    ObjectRectTop = (int)top,
                    ObjectRectRight = (int)right,
                    ObjectRectBottom = (int)bottom
                };
            }

            // tt:Appearance/tt:Shape/tt:BoundingBox 크기가 0이면
            // tt:Appearance/tt:ImageRefShape/tt:BoundingBox 추출
            XmlNode imgBoxNode = null;

            try
            {
                // The fallback is the ImageRefShape box, or the Shape box again when that box is
                // absent or its lookup throws. This box is not size-checked, so a zero-sized
                // rectangle can be returned.
                imgBoxNode = objNode.SelectSingleNode(@"tt:Appearance/tt:ImageRefShape/tt:BoundingBox", nsmgr);

                if (imgBoxNode == null)
                {
                    imgBoxNode = appBoxNode;
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"parseXmlObj : tt:Appearance/tt:Shape/tt:ImageRefShape exception " + e.ToString());
                imgBoxNode = appBoxNode;
            }

            // Reset so that an empty attribute on the fallback box reads as 0 rather than keeping
            // the Shape box value.
            left = 0; top = 0; right = 0; bottom = 0;

            strLeft = imgBoxNode.Attributes?["left"].Value;
            if (!string.IsNullOrEmpty(strLeft))
            {
                left = Double.Parse(strLeft, CultureInfo.InvariantCulture);
            }

            strTop = imgBoxNode.Attributes?["top"].Value;
            if (!string.IsNullOrEmpty(strTop))
            {
                top = Double.Parse(strTop, CultureInfo.InvariantCulture);
            }

            strRight = imgBoxNode.Attributes?["right"].Value;
            if (!string.IsNullOrEmpty(strRight))
            {
                right = Double.Parse(strRight, CultureInfo.InvariantCulture);
            }

            strBottom = imgBoxNode.Attributes?["bottom"].Value;
            if (!string.IsNullOrEmpty(strBottom))
            {
                bottom = Double.Parse(strBottom, CultureInfo.InvariantCulture);
            }

            return new DetectionShotInfo
            {
                Scale = new Float2() { X = (float)xScale, Y = (float)yScale },
                Translation = new Float2() { X = (float)xTran, Y = (float)yTran },
                ObjectRectLeft = (int)left,
                ObjectRectTop = (int)top,
                ObjectRectRight = (int)right,
                ObjectRectBottom = (int)bottom
            };

            #endregion
        }
    }

    #endregion

    #region Repo for meta image

    /// <summary>
    /// Holds object images keyed by MetaImageKey until Search takes them or the expiry timer
    /// removes them. Push goes through a queue bounded at 3, whose thread inserts into the
    /// dictionary. An image is not searchable until that thread has run, and Push blocks while
    /// three images are waiting.
    /// </summary>
    public class MetaImageRepo
    {
        private ConcurrentDictionary<MetaImageKey, MetaImageInfo> m_metaImageDictionary;

        private AicsConcurrentQueue<MetaImageInfo> m_metaQueue;

        private System.Timers.Timer m_timer;

        /// <summary>
        /// Keys recorded at the previous timer tick; any of them still present at the next tick are
        /// removed.
        /// </summary>
        private List<MetaImageKey> m_oldList;

        private string m_ipAddress = string.Empty;

        /// <summary>
        /// Serializes creating, stopping, disposing and restarting m_timer across Clear, Init and
        /// the timer callback.
        /// </summary>
        private readonly object m_timerLock = new object();

        /// <summary>
        /// capacity only sizes the dictionary and m_oldList initially; it does not bound them. Init
        /// must run before Push or Search.
        /// </summary>
        public void Init(string ipAddress, int capacity)
        {
            Clear();

            m_ipAddress = ipAddress;
            m_metaImageDictionary = new ConcurrentDictionary<MetaImageKey, MetaImageInfo>(3, capacity);

            m_metaQueue = new AicsConcurrentQueue<MetaImageInfo>();
            m_metaQueue.Init(OnTakeItem, 3);

            m_oldList = new List<MetaImageKey>(capacity);

            StartOldImageDeletionTimer();
        }

        /// <summary>
        /// Stops the hand-off thread, empties the dictionary and releases the timer. Pushes made
        /// after this are dropped by the cancelled queue.
        /// </summary>
        public void Clear()
        {
            if (m_metaQueue != null)
            {
                m_metaQueue.Clear();
            }

            if (m_metaImageDictionary != null)
            {
                m_metaImageDictionary.Clear();
            }

            lock (m_timerLock)
            {
                ClearTimer();
            }
        }

        #region Set MetaImage

        public void Push(MetaImageInfo metaImageInfo)
        {
            m_metaQueue.Push(metaImageInfo);
        }

        #endregion

        #region Get MetaImage

        /// <summary>
        /// The lookup consumes the entry: a found image is removed and returned, so each image is
        /// handed out at most once. If the timer removes the entry between ContainsKey and
        /// TryRemove, null is returned.
        /// </summary>
        public MetaImageInfo Search(MetaImageKey key)
        {
            if (m_metaImageDictionary.ContainsKey(key))
            {
                MetaImageInfo metaImageInfo = null;
                m_metaImageDictionary.TryRemove(key, out metaImageInfo);
                return metaImageInfo;
            }

            return null;
        }

        #endregion

        public int GetCountSavedImage()
        {
            if (m_metaImageDictionary == null)
            {
                return 0;
            }

            return m_metaImageDictionary.Count;
        }

        /// <summary>
        /// TryAdd keeps the first image for a key; a later image with an equal key is discarded.
        /// </summary>
        private void OnTakeItem(MetaImageInfo metaImageInfo)
        {
            m_metaImageDictionary.TryAdd(metaImageInfo.Key, metaImageInfo);
        }

        private void ClearTimer()
        {
            if (m_timer == null)
            {
                return;
            }

            m_timer.Stop();
            m_timer.Dispose();
            m_timer = null;
        }

        /// <summary>
        /// The interval is 30000 ms with the default AutoReset. DeleteOldImages stops the timer and
        /// restarts it around each tick.
        /// </summary>
        private void StartOldImageDeletionTimer()
        {
            lock (m_timerLock)
            {
                ClearTimer();

                m_timer = new System.Timers.Timer(30000);
                m_timer.Elapsed += DeleteOldImages;
                m_timer.Start();
            }
        }

        /// <summary>
        /// Two-pass expiry: keys recorded at one tick are removed at the next if Search has not
        /// taken them, then the current keys are recorded. Example with 30 s ticks: an image added
        /// at 10 s is recorded at 30 s and removed at 60 s. One added at 31 s is recorded at 60 s
        /// and removed at 90 s. Untaken images thus live between about one and two periods.
        /// </summary>
        private void DeleteOldImages(Object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The timer is stopped on each tick and started again after it, so ticks never
                // overlap even when deletion runs long.
                lock (m_timerLock)
                {
                    ((System.Timers.Timer)sender).Stop();
                }

                if (m_oldList == null)
                {
                    return;
                }

                foreach (MetaImageKey metaImageKey in m_oldList)
                {
                    if (m_metaImageDictionary.ContainsKey(metaImageKey))
                    {
                        MetaImageInfo metaImageInfo = null;
                        m_metaImageDictionary.TryRemove(metaImageKey, out metaImageInfo);

                        GenetecLogger.WriteLine($@"[MetaImageRepo::DeleteOldImages] " + $"Remove old image Ip : {m_ipAddress}, Id : {metaImageKey.ObjectId}");
                    }
                }

                // The snapshot is taken after the removals, so the next candidates are the keys
                // that arrived since the previous snapshot.
                m_oldList.Clear();
                m_oldList.AddRange(m_metaImageDictionary.Keys);
            }
            catch (Exception ex)
            {
                GenetecLogger.WriteLine(ex.ToString());
            }
            finally
            {
                // Restarting in finally keeps expiry running after an exception; it runs even when
                // m_oldList is null, but not once Clear has released this timer.
                lock (m_timerLock)
                {
                    if (m_timer == sender) m_timer.Start();
                }
            }
        }
    }

    #endregion

    #region Consumer-Producer pattern queue

    /// <summary>
    /// Bounded producer-consumer queue. Push blocks while capacity items wait, and one dedicated
    /// thread takes items in FIFO order and passes each to the delegate given to Init. Clear
    /// cancels the token that both Push and the consumer wait on, which unblocks and ends them.
    /// </summary>
    public class AicsConcurrentQueue<T> where T : class
    {
        public delegate void OnTakeItem(T item);

        private OnTakeItem m_onTakeItem;

        private BlockingCollection<T> m_queue;

        private Thread m_consumer;

        private CancellationTokenSource m_cancelSource;

        /// <summary>
        /// Clear runs first, so a repeated Init stops the old thread before the queue is replaced.
        /// Capacity must be at least 1, since BlockingCollection rejects smaller bounds. The
        /// consumer is a foreground thread, so it keeps the process alive until Clear cancels it.
        /// </summary>
        public void Init(OnTakeItem onTakeItem, int capacity)
        {
            Clear();

            m_onTakeItem = onTakeItem;

            m_queue = new BlockingCollection<T>(new ConcurrentQueue<T>(), capacity);

            m_cancelSource = new CancellationTokenSource();

            m_consumer = new Thread(ConsumeJob);
            m_consumer.Start();
        }

        /// <summary>
        /// Blocks until the consumer thread exits. Calling it from inside the delegate, which runs
        /// on that thread, would make the thread wait on itself.
        /// </summary>
        public void Clear()
        {
            if (m_cancelSource != null)
            {
                m_cancelSource.Cancel();
            }

            if (m_consumer != null && m_consumer.IsAlive)
            {
                m_consumer.Join();
            }
        }

        public void Push(T item)
        {
            try
            {
                // A timeout of -1 waits without limit for free space. If the token is or becomes
                // cancelled, the exception is swallowed below and the item is dropped.
                m_queue.TryAdd(item, -1, m_cancelSource.Token);
            }
            catch (OperationCanceledException)
            {

            }
        }

        public int Count()
        {
            if (m_queue == null)
            {
                return 0;
            }

            return m_queue.Count;
        }

        /// <summary>
        /// Checks for cancellation on each loop. TryTake waits without limit and throws once Clear
        /// cancels, which ends the thread. The delegate runs on this thread, so a slow delegate
        /// delays every later item and, once the queue is full, every Push.
        /// </summary>
        private void ConsumeJob()
        {
            while (true)
            {
                if (m_cancelSource.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    m_queue.TryTake(out var item, -1, m_cancelSource.Token);
                    m_onTakeItem?.Invoke(item);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Bundles what OscarSdkCore.Init needs: the two data callbacks, the stream address and
    /// credentials, and the camera-type check.
    /// </summary>
    public class OscarCoreInitInfo
    {
        public OscarSdkCore.OnRawMeta OnRawMeta { get; set; }
        public OscarSdkCore.OnRawMetaImage OnRawMetaImage { get; set; }
        public RtspInfo RtspInfo { get; set; }
        public OnCheckCameraType OnCheckCameraType { get; set; }
    }

    public class RtspInfo
    {
        public string RtspUrl { get; set; }
        public string Id { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
    }

    /// <summary>
    /// Pair of counters for received metadata packets and received images.
    /// </summary>
    public class StatusInfo
    {
        public int MetaReceiveCount { get; set; }
        public int MetaImageReceiveCount { get; set; }

        public StatusInfo(int metaReceiveCount, int metaImageReceiveCount)
        {
            MetaReceiveCount = metaReceiveCount;
            MetaImageReceiveCount = metaImageReceiveCount;
        }

        /// <summary>
        /// At int.MaxValue the count restarts at 1 instead of overflowing to a negative value.
        /// </summary>
        public void AddMetaCount()
        {
            if (MetaReceiveCount < int.MaxValue)
            {
                ++MetaReceiveCount;
            }
            else
            {
                MetaReceiveCount = 1;
            }
        }

        public void AddMetaImageCount()
        {
            if (MetaImageReceiveCount < int.MaxValue)
            {
                ++MetaImageReceiveCount;
            }
            else
            {
                MetaImageReceiveCount = 1;
            }
        }

        public void Update(int newMetaCount, int newMetaImageCount)
        {
            MetaReceiveCount = newMetaCount;
            MetaImageReceiveCount = newMetaImageCount;
        }
    }

    /// <summary>
    /// Wraps one media session of SdkWrapper.SsmSdkWrapper. The call order is Init, then
    /// CheckCameraType, then OpenRtsp. The wrapper's callbacks update Connected and the counters
    /// and forward metadata and images to the delegates given at Init.
    /// </summary>
    public class OscarSdkCore
    {
        /// <summary>
        /// Numeric command values exchanged with the wrapper; only GetRtspUrl responses are acted
        /// on.
        /// </summary>
        private enum CommandID : uint{
            GetRtspUrl = 0x00002713u
        }

        /// <summary>
        /// The members take the implicit values 0 to 3 in declaration order, which are matched
        /// against event ids from the wrapper. Reordering them changes which event is which.
        /// </summary>
        private enum EventID : uint
        {
            Connected,
            ConnectFailed,
            LoginFailed,
            Disconnected
        }

        private enum MediaProcessingMode : int
        {
            Forwarding = 1
        }

        private enum MediaType : uint
        {
            Live = 1
        }

        private enum VideoCodecType : uint
        {
            UNKNOWN_VIDEO_CODEC = 0,
            H265,
            H264,
            MJPEG,
            MPEG4,
            VP8
        }

        SdkWrapper.SsmSdkWrapper m_ssmSdkWrapper;
        uint m_mediaId;
        OnRawMeta m_onRawMeta;
        OnRawMetaImage m_onRawMetaImage;
        OnCheckCameraType m_onCheckCameraType;

        /// <summary>
        /// Set only by a successful CheckCameraType and stamped on every MetaInfo; until then it
        /// holds its default value.
        /// </summary>
        CameraType m_cameraType;

        /// <summary>
        /// m_currentStatusInfo counts since the last StatusInfo read; m_lastStatusInfo holds the
        /// counts captured at that read.
        /// </summary>
        StatusInfo m_lastStatusInfo;
        StatusInfo m_currentStatusInfo;

        public delegate void OnRawMeta(MetaInfo metaInfo);
        public delegate void OnRawMetaImage(MetaImageInfo metaImageInfo);

        public RtspInfo RtspInfo { get; private set; }
        public bool Connected { get; private set; }

        /// <summary>
        /// Reading this property moves the running counts into the snapshot and zeroes them.
        /// Example: after 5 metadata packets and 2 images, a read returns 5 and 2, and an immediate
        /// second read returns 0 and 0. The same snapshot object is returned each time, so a held
        /// reference changes at the next read.
        /// </summary>
        public StatusInfo StatusInfo
        {
            get
            {
                UpdateStatus();
                return m_lastStatusInfo;
            }
        }

        public OscarSdkCore()
        {
            RtspInfo = null;
            Connected = false;
            m_ssmSdkWrapper = null;
            m_mediaId = 0;
            m_onRawMeta = null;
            m_onRawMetaImage = null;
            m_lastStatusInfo = null;
            m_currentStatusInfo = null;
        }

        /// <summary>
        /// Creates the wrapper with this instance's callbacks, and InitializeMedia writes the
        /// session id into m_mediaId. That id is returned and becomes the key under which
        /// OscarSdkService stores this core.
        /// </summary>
        public uint Init(OscarCoreInitInfo initInfo)
        {
            m_onRawMeta = initInfo.OnRawMeta;
            m_onRawMetaImage = initInfo.OnRawMetaImage;
            RtspInfo = initInfo.RtspInfo;
            m_onCheckCameraType = initInfo.OnCheckCameraType;

            m_lastStatusInfo = new StatusInfo(0, 0);
            m_currentStatusInfo = new StatusInfo(0, 0);

            m_ssmSdkWrapper =
                new SdkWrapper.SsmSdkWrapper(OnResponse, OnEventFromMedia, OnVideo, OnAudio, OnMeta, OnMetaImage);
            m_ssmSdkWrapper.InitializeMedia(IntPtr.Zero, (int)MediaType.Live, ref m_mediaId);

            return m_mediaId;
        }

        /// <summary>
        /// Precondition: Init has run, since RtspInfo and the wrapper come from it. Connected
        /// changes only when a later media event arrives.
        /// </summary>
        public void OpenRtsp()
        {
            // Call Media_Open api
            m_ssmSdkWrapper.MediaOpen(m_mediaId, RtspInfo.RtspUrl, RtspInfo.Id, RtspInfo.Password,
                                      RtspInfo.Title, (int)MediaProcessingMode.Forwarding, "0", false);
        }

        /// <summary>
        /// Unlike Reconnect, which only closes the stream, this also releases the media session.
        /// </summary>
        public void CloseRtsp()
        {
            GenetecLogger.WriteLine($@"OscarSdkCore.CloseRtsp() Enter");
            m_ssmSdkWrapper.MediaClose(m_mediaId);
            m_ssmSdkWrapper.ReleaseMedia(m_mediaId);
            GenetecLogger.WriteLine($@"OscarSdkCore.CloseRtsp() Leave");
        }

        /// <summary>
        /// Asks the OnCheckCameraType delegate using the stream credentials. A failed check or a
        /// non-AI camera returns false and leaves any earlier m_cameraType in place.
        /// </summary>
        public bool CheckCameraType()
        {
            var result = m_onCheckCameraType(RtspInfo.Id, RtspInfo.Password);

            if (!result.Success)
            {
                return false;
            }

            if (result.CameraType.IsAICamera == AiCameraType.No)
            {
                return false;
            }

            m_cameraType = result.CameraType;

            return true;
        }

        /// <summary>
        /// Runs on the thread pool and returns at once. It re-checks the camera type, then closes
        /// and reopens the stream on the same m_mediaId without releasing it, so the id stays valid
        /// as a map key. Connected stays false until the next Connected event.
        /// </summary>
        public void Reconnect()
        {
            Task.Run(() =>
            {
                if (!CheckCameraType())
                {
                    return;
                }

                GenetecLogger.WriteLine($@"OscarSdkCore.Reconnect():: Start reconnect");

                m_ssmSdkWrapper.MediaClose(m_mediaId);
                Connected = false;

                OpenRtsp();

                GenetecLogger.WriteLine($@"OscarSdkCore.Reconnect():: End reconnect");
            });
        }

        #region Callback

        /// <summary>
        /// A GetRtspUrl response replaces RtspUrl with the returned text, which the next OpenRtsp
        /// call uses.
        /// </summary>
        private void OnResponse(uint commandID, uint errorCode, uint sequenceID, string info)
        {
            if ((CommandID)commandID == CommandID.GetRtspUrl)
            {
                RtspInfo.RtspUrl = info;
            }
        }

        /// <summary>
        /// Ids outside EventID are logged and ignored. Every defined event sets Connected, which
        /// OscarSdkService polls.
        /// </summary>
        private void OnEventFromMedia(uint eventId)
        {
            string traceHead = $@"OnEventFromMedia()::{RtspInfo.RtspUrl} - ";

            if (!Enum.IsDefined(typeof(EventID), eventId))
            {
                GenetecLogger.WriteLine($@"{traceHead}EventId not defined.");
                return;
            }

            switch ((EventID)eventId)
            {
                case EventID.Connected:
                    GenetecLogger.WriteLine($@"{traceHead}Connected");
                    Connected = true;
                    break;
                case EventID.ConnectFailed:
                    GenetecLogger.WriteLine($@"{traceHead}ConnectFailed");
                    Connected = false;
                    break;
                case EventID.LoginFailed:
                    GenetecLogger.WriteLine($@"{traceHead}LoginFailed");
                    Connected = false;
                    break;
                case EventID.Disconnected:
                    GenetecLogger.WriteLine($@"{traceHead}Disconnected");
                    Connected = false;
                    break;
            }
        }

        private void OnVideo(uint mediaID, uint codecType, UInt16 frameType, UInt16 sequence,
            String recTime, uint utcTime, bool useDst, uint timeStamp,
            uint width, uint height, uint videoSize, byte[] videoData)
        {
            string traceMessage = DateTime.Now.ToString("hh:mm:ss.fff") + ' ' +
                                  $@"Video " +
                                  $@"MediaID : {mediaID}, " +
                                  $@"CodecType : {codecType}, " +
                                  $@"FrameType : {frameType}, " +
                                  $@"Sequence : {sequence}, " +
                                  $@"RecTime : {recTime}, " +
                                  $@"UtcTime : {utcTime}, " +
                                  $@"UseDst : {useDst}, " +
                                  $@"TimeStamp : {timeStamp}, " +
                                  $@"Width : {width}, " +
                                  $@"Height : {height}, " +
                                  $@"VideoSize : {videoSize}";
        }

        private void OnAudio(uint mediaID, uint codecType, uint timeStamp,
            int bitPerSample, int bitrate, int channel, int sampleRate,
            uint audioSize, byte[] audioData)
        {
            var timestampString = DateTime.Now.ToString("hh:mm:ss.fff");

            string traceMessage = $@"{timestampString} Audio " +
                                  $@"MediaID : {mediaID}, " +
                                  $@"CodecType : {codecType}, " +
                                  $@"TimeStamp : {timeStamp}, " +
                                  $@"BitPerSample : {bitPerSample}, " +
                                  $@"Bitrate : {bitrate}, " +
                                  $@"Channel : {channel}, " +
                                  $@"SampleRate : {sampleRate}, " +
                                  $@"audioSize : {audioSize}";
        }

        /// <summary>
        /// Called by the wrapper for each metadata packet. The bytes are decoded as UTF-8 XML and
        /// tagged with the camera type from the last successful check. m_onRawMeta is invoked
        /// without a null check, so OnRawMeta must be supplied in Init.
        /// </summary>
        private void OnMeta(uint mediaID, uint streamID, ushort sequence,
            string recTime, uint utcTime, uint timeStamp, uint metaSize, byte[] meta)
        {
            m_currentStatusInfo.AddMetaCount();

            string xmlString = System.Text.Encoding.UTF8.GetString(meta);
            m_onRawMeta(new MetaInfo
            {
                Meta = xmlString,
                CameraType = m_cameraType
            });
        }

        /// <summary>
        /// The image key carries only objectId, just as the key MetaRepo builds from an object's
        /// ObjectId attribute. Unlike OnRawMeta, OnRawMetaImage may be left null.
        /// </summary>
        private void OnMetaImage(uint mediaID,
            uint codecType, ushort frameType,
            uint objectId, string recTime, uint utcTimeMillisec,
            uint width, uint height, uint imageSize, byte[] image)
        {
            m_currentStatusInfo.AddMetaImageCount();

            m_onRawMetaImage?.Invoke(new MetaImageInfo
            {
                Key = new MetaImageKey() { ObjectId = objectId },
                Width = (int)width,
                Height = (int)height,
                MetaImage = image
            });
        }

        private void UpdateStatus()
        {
            m_lastStatusInfo.Update(m_currentStatusInfo.MetaReceiveCount, m_currentStatusInfo.MetaImageReceiveCount);
            m_currentStatusInfo.Update(0, 0);
        }

        #endregion
    }

    /// <summary>
    /// Registry of cores keyed by media id, guarded by m_lock. A 30-second auto-reset timer,
    /// started in the constructor, asks each core that is not connected to reconnect.
    /// </summary>
    public class OscarSdkService
    {
        private readonly Dictionary<uint, OscarSdkCore> m_idCoreMap;

        private object m_lock;
        private System.Timers.Timer m_timer;

        public OscarSdkService()
        {
            m_idCoreMap = new Dictionary<uint, OscarSdkCore>();

            m_lock = new object();

            m_timer = new System.Timers.Timer();
            m_timer.Interval = 30000; // 30 sec
            m_timer.Elapsed += OnElapsed;
            m_timer.AutoReset = true;
            m_timer.Start();
        }

        /// <summary>
        /// The core is stored before the camera check, so a core for an unreachable or non-AI
        /// camera is still tracked and its id is returned either way. The timer then calls
        /// Reconnect on that core every 30 seconds, and Reconnect opens the stream only once the
        /// check passes.
        /// </summary>
        public uint OpenRtsp(OscarCoreInitInfo initInfo)
        {
            lock (m_lock)
            {
                var core = new OscarSdkCore();
                var ret = core.Init(initInfo);
                m_idCoreMap[ret] = core;

                if (!core.CheckCameraType())
                {
                    return ret;
                }

                core.OpenRtsp();

                return ret;
            }
        }

        /// <summary>
        /// Unknown ids are logged and ignored. A known core is closed and released before its entry
        /// is removed.
        /// </summary>
        public void CloseRtsp(uint mediaId)
        {
            lock (m_lock)
            {
                if (!m_idCoreMap.ContainsKey(mediaId))
                {
                    GenetecLogger.WriteLine(System.Reflection.MethodBase.GetCurrentMethod().Name + $@": key(${mediaId}) not found!");
                    return;
                }

                m_idCoreMap[mediaId].CloseRtsp();
                m_idCoreMap.Remove(mediaId);
            }
        }

        /// <summary>
        /// Closes every core under the lock, then empties the map, so later timer passes find
        /// nothing to reconnect.
        /// </summary>
        public void CloseAllRtsp()
        {
            lock (m_lock)
            {
                foreach (var pair in m_idCoreMap)
                {
                    pair.Value.CloseRtsp();
                }

                m_idCoreMap.Clear();
            }
        }

        public bool IsConnected(uint mediaId)
        {
            lock(m_lock)
            {
                return IsConnected_(mediaId);
            }
        }

        /// <summary>
        /// Returns null for an unknown id. For a known id, the read also resets that core's running
        /// counters.
        /// </summary>
        public StatusInfo GetStatusInfo(uint mediaId)
        {
            lock(m_lock)
            {
                if (!m_idCoreMap.ContainsKey(mediaId))
                {
                    return null;
                }

                return m_idCoreMap[mediaId].StatusInfo;
            }
        }

        // m_lock 호출 환경에서 부를 것
        private bool IsConnected_(uint mediaId)
        {
            if (!m_idCoreMap.ContainsKey(mediaId))
            {
                return false;
            }

            return m_idCoreMap[mediaId].Connected;
        }

        /// <summary>
        /// Holds m_lock for the whole pass. IsConnected takes the same lock again, which Monitor
        /// allows on the owning thread. Reconnect only queues work, so the lock is not held while
        /// the stream is reopened.
        /// </summary>
        private void OnElapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            lock(m_lock)
            {
                // Skips the pass if the timer was stopped before this tick obtained the lock.
                if (!m_timer.Enabled)
                {
                    return;
                }

                foreach (var pair in m_idCoreMap)
                {
                    if (!IsConnected(pair.Key))
                    {
                        pair.Value.Reconnect();
                    }
                }
            }
        }
    }
}

/*
 * Turns one camera's RTSP metadata stream into AICameraMetadata events carrying a hitmap and a
 * thumbnail, and probes the camera over HTTP CGI to decide whether it is an AI camera and which
 * image kind it sends. OpenRtsp registers callbacks that push raw metadata and images into
 * repositories. OnMeta, handed to the metadata repository at construction, receives object nodes
 * split by whether they reference an image. Image-less nodes are queued for ParseXmlObjForHitmap,
 * which an outside caller drains into a lock-guarded list of normalized boxes keyed by ObjectId.
 * Nodes with a matching image go to parseXmlObj, which decodes the object's attributes, folds that
 * object's stored boxes into a hitmap, crops or shrinks the image and enqueues the event on
 * _queueEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using AICameraCommon.Models;
using AICameraCommon.Network;
using AICameraCommon.Log;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Newtonsoft.Json;

namespace AICameraServer
{
    /// <summary>
    /// One instance serves one camera: the constructor builds its repositories, OpenRtsp starts the
    /// session, and Dispose closes the session and clears the repositories.
    /// </summary>
    public class AICameraMetadataModule
    {
        /// <summary>
        /// Its Guid becomes CameraName on every event built in parseXmlObj.
        /// </summary>
        public readonly Genetec.Sdk.Entities.Camera m_camera;

        /// <summary>
        /// Host used by every CGI probe started from CheckCameraType; fixed at construction.
        /// </summary>
        private readonly string m_ipAddress = "";

        private readonly Genetec.Sdk.IEngine m_engine;
        /// <summary>
        /// Must be assigned before OpenRtsp, and before Dispose, IsRtspSessionConnected or
        /// GetRtspStatusInfo once a session id is stored, since each of them dereferences it.
        /// </summary>
        public OscarSdkService OscarSdkService { get; set; }

        /// <summary>
        /// Holds -1 until OpenRtsp returns. Any negative value means no session, and Dispose,
        /// IsRtspSessionConnected and GetRtspStatusInfo check for that before calling
        /// OscarSdkService.
        /// </summary>
        private int m_rtspSessionId;
        
        private bool bDebugLog = false;

        /// <summary>
        /// Batches of image-less object nodes, filled by OnMeta and drained one batch per
        /// ParseXmlObjForHitmap call; the concurrent queue lets producer and consumer work without
        /// a shared lock.
        /// </summary>
        public ConcurrentQueue<List<XmlObjectEnv>> _queueXmlForHitmap = new ConcurrentQueue<List<XmlObjectEnv>>();
        /// <summary>
        /// Finished events from parseXmlObj; nothing in this class dequeues them.
        /// </summary>
        public ConcurrentQueue<AICameraMetadata> _queueEvent = new ConcurrentQueue<AICameraMetadata>();
        /// <summary>
        /// Normalized boxes keyed by ObjectId. ParseXmlObjForHitmap adds them, and they leave
        /// either when parseXmlObj folds them into a hitmap or when they fall 10 seconds behind the
        /// latest frame time. Every access locks on the list itself.
        /// </summary>
        private List<ObjBoundingBox> lstObjBoundingBox = new List<ObjBoundingBox>();

        private MetaRepo m_metaRepo;
        private MetaImageRepo m_metaImageRepo;
        /// <summary>
        /// Receives image-bearing nodes whose image has not arrived yet and is told when one is
        /// found; it is built around m_metaRepo.
        /// </summary>
        private ImageNotFoundMetaRepo m_imgNotFoundMetaRepo;

        private CameraCgiService m_cameraCgiService = new CameraCgiService();


        /// <summary>
        /// XPath expressions read by GetFFPath whose node texts form the road-vehicle info string;
        /// empty when the schema file names another app.
        /// </summary>
        private List<string> lstFFMetaPath;

        /// <summary>
        /// GetFFPath reads a file first, so a missing or unreadable schema throws out of the
        /// constructor before any repository exists. m_metaRepo must be built before the not-found
        /// repository, which takes it as an argument.
        /// </summary>
        public AICameraMetadataModule(Genetec.Sdk.IEngine engine, Genetec.Sdk.Entities.Camera camera, string ipAddress)
        {
            m_engine = engine;
            m_camera = camera;
            m_ipAddress = ipAddress;

            m_rtspSessionId = -1;

            // ff meta path
            GetFFPath();

            m_metaRepo = new MetaRepo();
            const int META_RESENT_TIME_LIMIT = 10; // 10s
            // Registers OnMeta as the repository's callback; the same 10-second limit goes to all
            // three repositories.
            m_metaRepo.Init(OnMeta, META_RESENT_TIME_LIMIT);

            m_metaImageRepo = new MetaImageRepo();
            m_metaImageRepo.Init(ipAddress, META_RESENT_TIME_LIMIT);

            m_imgNotFoundMetaRepo = new ImageNotFoundMetaRepo(ipAddress, m_metaRepo, META_RESENT_TIME_LIMIT);
            m_imgNotFoundMetaRepo.Init();
        }

        public void OpenRtsp(RtspInfo rtspInfo)
        {
            // The SDK returns a uint session id that is stored as int. The raw-metadata and
            // raw-image callbacks feed the repositories, and CheckCameraType lets the SDK ask for
            // the camera type with credentials.
            m_rtspSessionId = (int)OscarSdkService.OpenRtsp(new OscarCoreInitInfo
                {
                    OnRawMeta = OnRawMeta,
                    OnRawMetaImage = OnRawMetaImage,
                    RtspInfo = rtspInfo,
                    OnCheckCameraType = this.CheckCameraType
                });
        }
        
        /// <summary>
        /// Called by m_metaRepo with one frame's object nodes, already split by whether each node
        /// references an image.
        /// </summary>
        private void OnMeta(List<XmlObjectEnv> noHasMetaImageList, List<XmlObjectEnv> hasMetaImageList)
        {
            // The whole image-less list is queued as one batch, even when it is empty.
            _queueXmlForHitmap.Enqueue(noHasMetaImageList);

            foreach (XmlObjectEnv objNode in hasMetaImageList)
            {
                // The node's Key links it to its image; null means that image has not been
                // received yet.
                MetaImageInfo metaImageInfo = m_metaImageRepo.Search(objNode.Key);

                if (metaImageInfo == null)
                {
                    // The not-found repository keeps the node, and no event is built for it here.
                    m_imgNotFoundMetaRepo.AddNotFoundMeta(objNode);
                    continue;
                }

                // Reported as found before parsing, so a parse that returns early still counts as
                // found.
                m_imgNotFoundMetaRepo.AddFoundMeta(objNode);

                parseXmlObj(objNode, metaImageInfo);
            }
        }

        /// <summary>
        /// Only stores the raw metadata; pairing and the later OnMeta call are left to m_metaRepo.
        /// </summary>
        private void OnRawMeta(MetaInfo metaInfo)
        {
            m_metaRepo.PushRawMeta(metaInfo);
        }


        private void OnRawMetaImage(MetaImageInfo metaImageInfo)
        {
            m_metaImageRepo.Push(metaImageInfo);
        }

        
        /// <summary>
        /// Closes the session only if OpenRtsp stored a non-negative id, then clears the three
        /// repositories.
        /// </summary>
        public void Dispose()
        {
            if (m_rtspSessionId > -1)
                OscarSdkService.CloseRtsp((uint)m_rtspSessionId);

            m_imgNotFoundMetaRepo.Clear();
            m_metaRepo.Clear();
            m_metaImageRepo.Clear();
        }

        /// <summary>
        /// Returns true only when the text parses as XML and its root element carries an attribute
        /// with one specific local name. Every root attribute is registered as a namespace along
        /// the way. Any parse or registration exception is logged and yields false.
        /// </summary>
        private bool CheckMetadata(string meta)
        {
            XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.LoadXml(meta);
            }
            catch (Exception e)
            {
                // Newlines are flattened so the rejected document is logged on one line.
                string cleanedMetaLog = meta.Replace("\n", " ");

                GenetecLogger.WriteLine("CheckMetadata: LoadXml exception " + e.ToString());
                GenetecLogger.WriteLine("CheckMetadata LoadXml exception MetaLog : " + cleanedMetaLog);

                return false;
            }

            XmlNode root = xDoc.DocumentElement;
            if (root == null)
            {
                return false;
            }

            XmlNamespaceManager ns = null; // SRT_A120DVP
            try
            {
                ns = new XmlNamespaceManager(xDoc.NameTable);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("CheckMetadata: init XmlNamespaceManager exception " + e.ToString());

                return false;
            }

            bool find = false;
            XmlAttributeCollection attributeCollection = root.Attributes;
            if (attributeCollection == null)
            {
                return false;
            }

            try
            {
                foreach (XmlAttribute attribute in attributeCollection)
                {
                    // AddNamespace throws for the reserved prefixes xml and xmlns, so a root
                    // carrying a plain xmlns declaration ends in the catch below and returns
                    // false.
                    ns.AddNamespace(attribute.LocalName, attribute.Value);
                    // The loop keeps going after a match, so the remaining attributes are still
                    // registered.
                    if (attribute.LocalName.Equals("tnssamsung"))
                    {
                        find = true;
                    }
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("CheckMetadata: AddNamespace exception " + e.ToString());

                return false;
            }

            return find;
        }

        /// <summary>
        /// Scales the image so its longer side becomes 180 pixels, keeping the aspect ratio, and
        /// re-encodes it as JPEG. Smaller images are scaled up the same way. For 1920x1080 the
        /// ratio is about 1.78, giving 180x101; 1080x1920 gives 101x180; a square gives 180x180.
        /// Any decode or encode exception is logged and returns null.
        /// </summary>
        private byte[] ResizeBestshot(int imageWidth, int imageHeight, byte[] imgArray)
        {
            const float resizedRatio = 1.0f;
            try
            {
                const float MAX_MAIN_AXIS_THUMBNAIL = 180.0f;
                float originRatio = (float)imageWidth / imageHeight;

                int thumbnailWidth = 0, thumbnailHeight = 0;
                if (originRatio > resizedRatio)
                {
                    thumbnailWidth = (int)MAX_MAIN_AXIS_THUMBNAIL;
                    // Truncates rather than rounds: 180 / 1.777 = 101.25 becomes 101.
                    thumbnailHeight = (int)(MAX_MAIN_AXIS_THUMBNAIL / originRatio);
                }
                else if (originRatio < resizedRatio)
                {
                    thumbnailHeight = (int)MAX_MAIN_AXIS_THUMBNAIL;
                    thumbnailWidth = (int)(MAX_MAIN_AXIS_THUMBNAIL * originRatio);
                }
                else
                {
                    thumbnailWidth = (int)MAX_MAIN_AXIS_THUMBNAIL;
                    thumbnailHeight = (int)MAX_MAIN_AXIS_THUMBNAIL;
                }

                using (var ms = new MemoryStream(imgArray))
                {
                    using (var img = Image.FromStream(ms))
                    {
                        using (var thumbnailImg = img.GetThumbnailImage(thumbnailWidth, thumbnailHeight, null, IntPtr.Zero))
                        {
                            using (var outMS = new MemoryStream())
                            {
                                thumbnailImg.Save(outMS, ImageFormat.Jpeg);
                                return outMS.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("ResizeBestshot exception " + e.ToString());
                return null;
            }
        }


        /// <summary>
        /// Drains at most one batch per call and does nothing when the queue is empty. Each
        /// object's BoundingBox is converted to 0..1 image coordinates with y pointing down and
        /// appended to lstObjBoundingBox. Boxes older than 10 seconds before the last frame time
        /// read are then pruned.
        /// </summary>
        public void ParseXmlObjForHitmap()
        {
            // This starts as UTC now and is only replaced by a parsed UTC value once an object
            // is read. If no object parses, expiry is measured from UTC now.
            DateTime utcTime = DateTime.UtcNow;

            if (_queueXmlForHitmap.TryDequeue(out var objNodeList))
            {
                foreach (XmlObjectEnv objNodeEnv in objNodeList)
                {
                    var objBox = new ObjBoundingBox();

                    try
                    {
                        // Nodes without a usable ObjectId are skipped, because boxes are matched
                        // to images only by this id.
                        if (objNodeEnv.ObjectNode.Attributes == null || objNodeEnv.ObjectNode.Attributes["ObjectId"] == null)
                        {
                            continue;
                        }

                        string strObjectId = objNodeEnv.ObjectNode.Attributes["ObjectId"].Value;
                        if (!String.IsNullOrEmpty(strObjectId))
                        {
                            objBox.ObjectId = long.Parse(strObjectId, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            continue;
                        }

                        // The frame's UtcTime string is parsed with the current culture and
                        // converted to UTC; its ticks date the box for expiry.
                        utcTime = DateTime.Parse(objNodeEnv.FrameNode.Attributes["UtcTime"].Value);
                        utcTime = utcTime.ToUniversalTime();

                        objBox.Ticks = utcTime.Ticks;

                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("parseXmlObj : Attributes ObjectId exception " + e.ToString());
                        // A failure here ends the whole call, so later nodes in the
                        // already-dequeued batch and the pruning step are skipped.
                        return;
                    }


                    XmlNode bndBoxNode = null;
                    try
                    {
                        // The path is relative to the object node. The envelope's Nsmgr must
                        // define the tt prefix, or SelectSingleNode throws.
                        bndBoxNode = objNodeEnv.ObjectNode.SelectSingleNode("tt:Appearance/tt:Shape/tt:BoundingBox", objNodeEnv.Nsmgr);
                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("parseXmlObj : tt:Appearance/tt:Shape/tt:BoundingBox exception " + e.ToString());
                        return;
                    }

                    string strLeft = bndBoxNode.Attributes["left"].Value;
                    // Coordinates are parsed with the invariant culture, so a decimal point reads
                    // the same on any locale.
                    objBox.left = double.Parse(strLeft, CultureInfo.InvariantCulture);

                    string strTop = bndBoxNode.Attributes["top"].Value;
                    objBox.top = double.Parse(strTop, CultureInfo.InvariantCulture);

                    string strRight = bndBoxNode.Attributes["right"].Value;
                    objBox.right = double.Parse(strRight, CultureInfo.InvariantCulture);

                    string strBottom = bndBoxNode.Attributes["bottom"].Value;
                    objBox.bottom = double.Parse(strBottom, CultureInfo.InvariantCulture);


                    XmlNode scaleNode = null;
                    try
                    {
                        // The leading // searches the whole document that owns the frame node and
                        // returns the first Scale anywhere in it, not only under FrameNode.
                        scaleNode = objNodeEnv.FrameNode.SelectSingleNode("//tt:Transformation/tt:Scale", objNodeEnv.Nsmgr);
                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("ParseMetadata : tt:Transformation/tt:Scale exception " + e.ToString());
                        return;
                    }

                    string strScaleX = "";
                    double scaleX = 1.0;
                    double scaleY = 1.0;
                    try
                    {
                        // A null node or missing attribute lands in the catch below and leaves the
                        // defaults, without ending the call. If only y fails to parse, x keeps its
                        // parsed value.
                        strScaleX = scaleNode.Attributes["x"].Value;
                        var strScaleY = scaleNode.Attributes["y"].Value;
                        scaleX = double.Parse(strScaleX, CultureInfo.InvariantCulture);
                        scaleY = double.Parse(strScaleY, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("ParseMetadata : scaleNode Parse exception " + e.ToString());
                    }


                    XmlNode transNode = null;
                    try
                    {
                        // Uses the same whole-document search as Scale, here for the first
                        // Translate.
                        transNode = objNodeEnv.FrameNode.SelectSingleNode("//tt:Transformation/tt:Translate", objNodeEnv.Nsmgr);
                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("ParseMetadata : tt:Transformation/tt:Translate exception " + e.ToString());
                        return;
                    }

                    string strTransX = "";
                    double transX = 0.0f;
                    double transY = 0.0f;
                    try
                    {
                        strTransX = transNode.Attributes["x"].Value;
                        var strTransY = transNode.Attributes["y"].Value;
                        transX = double.Parse(strTransX, CultureInfo.InvariantCulture);
                        transY = double.Parse(strTransY, CultureInfo.InvariantCulture);
                    }
                    catch (Exception e)
                    {
                        GenetecLogger.WriteLine("ParseMetadata : transNode Parse exception " + e.ToString());
                    }

                    // The box is first moved into view space with the frame's Scale and then its
                    // Translate. A missing or unparsable Scale stays 1.0 and Translate 0.0, the
                    // identity, so the box is taken as already in view space.
                    objBox.left *= scaleX;
                    objBox.top *= scaleY;
                    objBox.right *= scaleX;
                    objBox.bottom *= scaleY;

                    objBox.left += transX;
                    objBox.top += transY;
                    objBox.right += transX;
                    objBox.bottom += transY;

                    // Halving and then adding 0.5 maps -1..1 onto 0..1: -1 becomes 0, 0 becomes
                    // 0.5 and 1 becomes 1. For example, left 0.4 with scale 0.5 and translate 0.2
                    // becomes 0.4, then 0.2, then 0.7.
                    objBox.left /= 2.0f;
                    objBox.top /= 2.0f;
                    objBox.right /= 2.0f;
                    objBox.bottom /= 2.0f;


                    objBox.left += 0.5f;
                    objBox.top += 0.5f;
                    objBox.right += 0.5f;
                    objBox.bottom += 0.5f;


                    // y축
                    objBox.top = 1 - objBox.top;
                    // With top flipped the same way, an upward axis becomes the image's downward
                    // one: a view-space value of 1 ends at 0 and -1 ends at 1.
                    objBox.bottom = 1 - objBox.bottom;

                    lock (lstObjBoundingBox)
                    {
                        // Boxes accumulate per ObjectId across frames until parseXmlObj consumes
                        // them or they expire.
                        lstObjBoundingBox.Add(objBox);
                    }
                }

                lock (lstObjBoundingBox)
                {
                    // Expiry counts from the last parsed frame time, not from the clock. With
                    // utcTime 12:00:30, boxes stamped before 12:00:20 are removed. This step runs
                    // only when the batch finished without an early return.
                    DateTime expireTime = utcTime.AddSeconds(-10);
                    long expireTicks = expireTime.Ticks;
                    lstObjBoundingBox.RemoveAll(x => x.Ticks < expireTicks);
                }
            }
        }

        /// <summary>
        /// Builds one event for an object whose image is at hand: its class type, an attribute
        /// summary, the time from the image reference, a hitmap from stored boxes and a thumbnail.
        /// A lookup exception or a missing type, image reference or ObjectId ends the method
        /// without an event.
        /// </summary>
        private void parseXmlObj(XmlObjectEnv xmlObjectEnv, MetaImageInfo metaImageInfo)
        {
            XmlNamespaceManager nsmgr = xmlObjectEnv.Nsmgr;
            XmlNode objNode = xmlObjectEnv.ObjectNode;


            XmlNode attributeType = null;
            try
            {
                attributeType = objNode.SelectSingleNode("tt:Appearance/tt:Class/tt:Type", nsmgr);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("parseXmlObj : tt:Appearance/tt:Class/tt:Type exception " + e.ToString());
                return;
            }

            if (attributeType == null)
            {
                return;
            }

            string strEventType = attributeType.InnerText;
            // Human is renamed so it uses the Person decoder and event type.
            if (strEventType == "Human")
            {
                strEventType = "Person";
            }


            string objectInfo = "";

            XmlNode appearanceNode = null;
            try
            {
                // Appearance node
                appearanceNode = objNode.SelectSingleNode("tt:Appearance", nsmgr);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("parseXmlObj : tt:Appearance exception " + e.ToString());
                return;
            }

            try
            {
                // This vehicle type alone yields a semicolon-separated text string; every other
                // type yields a packed number in hex.
                if (strEventType == "WisenetRoadAI Vehicle")
                {
                    // Appearance node
                    objectInfo = parseXmlObjFFVehicleInfo(appearanceNode, nsmgr);
                }
                else
                {
                    UInt64 customTag = 0;
                    if (strEventType == "Person")
                    {
                        customTag = parseXmlObjPersonInfo(appearanceNode, nsmgr);
                    }
                    else if (strEventType == "Vehicle")
                    {
                        customTag = parseXmlObjVehicleInfo(appearanceNode, nsmgr);
                    }
                    else if (strEventType == "Face")
                    {
                        customTag = parseXmlObjFaceInfo(appearanceNode, nsmgr);
                    }
                    else if (strEventType == "LicensePlate")
                    {
                        customTag = parseXmlObjLicensePlateInfo(appearanceNode, nsmgr);
                    }
                    // Types without a decoder keep 0 and give "0". A packed value of 0x1A2B gives
                    // "1A2B", with no prefix or padding.
                    objectInfo = customTag.ToString("X");
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("parseXmlObj : parseXmlObjInfo exception " + e.ToString());
                return;
            }


            XmlNode imgNode = null;
            try
            {
                imgNode = objNode.SelectSingleNode("tt:Appearance/tt:ImageRef", nsmgr); // SRT_A120
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("parseXmlObj : tt:Appearance/tt:ImageRef exception " + e.ToString());
                return;
            }

            if (imgNode == null)
            {
                return;
            }


            if (imgNode.InnerText == null)
            {
                return;
            }

            // The event time comes from the image file name, not the frame; GetUtcDateTime falls
            // back to the current time.
            DateTime utcTime = GetUtcDateTime(imgNode.InnerText);

            if (objNode.Attributes == null || objNode.Attributes["ObjectId"] == null)
            {
                return;
            }

            string strObjectId = objNode.Attributes["ObjectId"].Value;

            long objId = 0;
            // An empty id leaves objId at 0, which matches only boxes whose ObjectId parsed as 0.
            if (!String.IsNullOrEmpty(strObjectId))
            {
                objId = long.Parse(strObjectId, CultureInfo.InvariantCulture);
            }

            var objHitmap = new ObjHitmap();
            lock (lstObjBoundingBox)
            {
                // Every stored box for this object goes into the hitmap. All of them are then
                // removed, so a later image for the same id starts from new boxes.
                var hitBoxes = lstObjBoundingBox.Where(hitBox => hitBox.ObjectId == objId);
                foreach (var box in hitBoxes)
                {
                    objHitmap.SetBox(box.left, box.top, box.right, box.bottom);
                }

                lstObjBoundingBox.RemoveAll(x => x.ObjectId == objId);
            }

            AICameraMetadata aiMeta = new AICameraMetadata();
            aiMeta.CameraName = m_camera.Guid;
            aiMeta.EventTime = utcTime;
            aiMeta.EventType = strEventType;
            aiMeta.CustomTag = objectInfo;
            aiMeta.Hitmap = objHitmap.GetBase64();

            MetaImageInfo target = metaImageInfo;
            // Detection shots are first cut to the object's rectangle; other image types are used
            // as delivered.
            if (xmlObjectEnv.MetaImageType == MetaImageType.DetectionShot)
                target = CropImage(xmlObjectEnv, metaImageInfo);

            // A null result leaves Snapshot unset, but the event is still queued.
            byte[] resizedImg = ResizeBestshot(target.Width, target.Height, target.MetaImage);

            if (resizedImg != null)
            {
                aiMeta.Snapshot = Convert.ToBase64String(resizedImg);
            }

            _queueEvent.Enqueue(aiMeta);
        }

        /// <summary>
        /// One Channel only
        /// - Detection Shot : Aspect Ratio 9:16
        /// - Object 별 xml data가 아닌, Frame 단위 xml data 안에 각 Object 별 Transformation/ object rect가 tag에 적용됨.
        ///
        ///
        /// 원본 이미지 좌표계 0~1
        /// view rect 좌표계 -1~1
        ///
        /// reference : http://ip/stw-cgi/attributes.cgi/cgis/MetaData/Attributes/supportMetadata.Frame
        /// reference : http://ip/stw-cgi/attributes.cgi/cgis/Media/Attributes/supportImageType
        /// </summary>
        private MetaImageInfo CropImage(XmlObjectEnv xmlObjectEnv, MetaImageInfo metaImageInfo)
        {
            int originWidth = metaImageInfo.Width;
            int originHeight = metaImageInfo.Height;

            // rect left,top 및, xml scale translation은 [-1,1] 범위 좌표계임.
            float translateX = xmlObjectEnv.DetectionShotInfo.Translation.X;
            float translateY = xmlObjectEnv.DetectionShotInfo.Translation.Y;
            float scaleX = xmlObjectEnv.DetectionShotInfo.Scale.X;
            float scaleY = xmlObjectEnv.DetectionShotInfo.Scale.Y;

            // Example: translateX -1 and scaleX 0.5 give ceil(2 / 0.5) = 4, so w is a quarter of
            // the image width. The height uses -1 minus translateY, so translateY 1 with scaleY
            // -0.5 also gives ceil(4) = 4.
            float w = originWidth / (float)Math.Ceiling((1.0f - translateX) / scaleX);
            float h = originHeight / (float)Math.Ceiling(((-1.0f) - translateY) / scaleY);

            // The object rectangle is scaled by w and h. With a 1920-pixel width, w is 480, and
            // left 0.25 and right 0.75 give x 120 and x2 360, a 240-pixel-wide crop.
            var x = xmlObjectEnv.DetectionShotInfo.ObjectRectLeft * w;
            var y = xmlObjectEnv.DetectionShotInfo.ObjectRectTop * h;
            var x2 = xmlObjectEnv.DetectionShotInfo.ObjectRectRight * w;
            var y2 = xmlObjectEnv.DetectionShotInfo.ObjectRectBottom * h;

            // The casts truncate toward zero, and Abs keeps the size positive if the edges arrive
            // reversed; x and y are not clamped to the image.
            Rectangle rect = new Rectangle((int)(x), (int)(y), Math.Abs((int)(x2 - x)), Math.Abs((int)(y2 - y)));
            // A zero-size rectangle returns the uncropped image, which ResizeBestshot then shrinks
            // as it is.
            if (rect.Width == 0 || rect.Height == 0)
                return metaImageInfo;

            byte[] imgArray = null;
            using (MemoryStream ms = new MemoryStream(metaImageInfo.MetaImage, 0, metaImageInfo.MetaImage.Length)) {
                using (Image image = Image.FromStream(ms))
                {
                    using (Bitmap sourceBitmap = new Bitmap(rect.Width, rect.Height))
                    {
                        using (Graphics g = Graphics.FromImage(sourceBitmap))
                        {
                            using (MemoryStream s = new MemoryStream())
                            {
                                // Copies the source rectangle pixel for pixel into a bitmap of the
                                // same size, which is then saved as JPEG.
                                g.DrawImage(image, new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height), rect,
                                    GraphicsUnit.Pixel);

                                sourceBitmap.Save(s, ImageFormat.Jpeg);

                                s.Position = 0;
                                // ToArray ignores Position, so resetting it does not affect the
                                // bytes copied.
                                imgArray = s.ToArray();
                            }
                        }
                    }
                }
            }

            // Keeps the original Key so the cropped image stays tied to the same metadata.
            return new MetaImageInfo()
            {
                Key = metaImageInfo.Key,
                Width = rect.Width,
                Height = rect.Height,
                MetaImage = imgArray
            };
        }

        /// <summary>
        /// Splits the reference on '/' and takes the last segment, then splits that on '_'. The
        /// third piece, stripped to digits, is read as milliseconds since the Unix epoch in UTC.
        /// For "path/a_b_1234567.jpg" the piece "1234567.jpg" gives 1234567 ms. An empty string,
        /// fewer than three pieces, or a number that fails to parse or is out of range logs and
        /// returns the current UTC time.
        /// </summary>
        private DateTime GetUtcDateTime(string strImgRef)
        {
            DateTime date;
            try
            {
                if (strImgRef == "")
                {
                    GenetecLogger.WriteLine("strImgRef empty ");
                    return DateTime.UtcNow;
                }

                var strArray = strImgRef.Split('/');
                var filename = strArray[strArray.Length - 1];

                var strArrayForFileName = filename.Split('_');

                var strTimestamp = strArrayForFileName[2];

                string res = System.Text.RegularExpressions.Regex.Replace(strTimestamp, @"[^0-9]", "");
                var ticks = long.Parse(res, CultureInfo.InvariantCulture);
                
                // Clearing the split arrays does not touch res or ticks, which are already
                // computed.
                Array.Clear(strArray, 0, strArray.Length);
                Array.Clear(strArrayForFileName, 0, strArrayForFileName.Length);
                
                date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(ticks);
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine("GetUtcDateTime exception " + e.ToString());
                return DateTime.UtcNow;
            }

            return date;
        }
        /// <summary>
        /// objNode here is the Appearance node, so the paths are relative to it. Each attribute is
        /// tried first with the bd prefix on the outer element and then with tt, and it stays at
        /// its default when neither path matches.
        /// </summary>
        private UInt64 parseXmlObjPersonInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            person_v1 personInfo = new person_v1();

            XmlNode classType = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr);
            if (classType != null && classType.Attributes != null && classType.Attributes["Likelihood"] != null)
            {
                string strLikelihood = classType.Attributes["Likelihood"].Value;
                if (!String.IsNullOrEmpty(strLikelihood))
                {
                    // Likelihood is scaled by ten and truncated, so "0.87" gives 8. A non-numeric
                    // value throws; parseXmlObj catches that and builds no event.
                    personInfo.Likelihood = (UInt64)(float.Parse(strLikelihood, CultureInfo.InvariantCulture) * 10);
                }
            }


            XmlNode body = objNode.SelectSingleNode("bd:HumanBody/bd:Gender", nsmgr);
            if (body == null)
            {
                body = objNode.SelectSingleNode("tt:HumanBody/bd:Gender", nsmgr);
            }

            if (body != null)
            {
                string strBody = body.InnerText;
                personInfo.Gender = personInfo.GetGenderIdx(strBody);
            }

            XmlNode bag = objNode.SelectSingleNode("bd:HumanBody/bd:Belonging/bd:Bag/bd:Category", nsmgr);
            if (bag == null)
            {
                bag = objNode.SelectSingleNode("tt:HumanBody/bd:Belonging/bd:Bag/bd:Category", nsmgr);
            }

            if (bag != null)
            {
                // Only the presence of a bag category counts; its text is not read.
                personInfo.Bag = 1;
            }

            XmlNode upper = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Tops/tt:Color", nsmgr);
            if (upper == null)
            {
                upper = objNode.SelectSingleNode("tt:HumanBody/bd:Clothing/bd:Tops/tt:Color", nsmgr);
            }

            if (upper != null)
            {
                // The first ColorString goes to UpColor1 and every later one overwrites UpColor2,
                // so clusters red, blue and white give red and white.
                int cnt = 0;
                var colorClusterNodes = upper.SelectNodes("tt:ColorCluster", nsmgr);
                if (colorClusterNodes != null)
                {
                    foreach (XmlNode node in colorClusterNodes)
                    {
                        XmlNode color = node.SelectSingleNode("tt:ColorString", nsmgr);
                        if (color != null)
                        {
                            string strUpper = color.InnerText;

                            if (cnt == 0)
                            {
                                personInfo.UpColor1 = personInfo.GetColorIdx(strUpper);
                                cnt++;
                            }
                            else
                            {
                                personInfo.UpColor2 = personInfo.GetColorIdx(strUpper);
                            }
                        }
                    }
                }
            }

            XmlNode lower = objNode.SelectSingleNode("bd:HumanBody/bd:Clothing/bd:Bottoms/tt:Color", nsmgr);
            if (lower == null)
            {
                lower = objNode.SelectSingleNode("tt:HumanBody/bd:Clothing/bd:Bottoms/tt:Color", nsmgr);
            }

            if (lower != null)
            {
                // Applies the same first-then-last rule as the tops.
                int cnt = 0;
                var colorClusterNodes = lower.SelectNodes("tt:ColorCluster", nsmgr);
                if (colorClusterNodes != null)
                {
                    foreach (XmlNode node in colorClusterNodes)
                    {
                        XmlNode color = node.SelectSingleNode("tt:ColorString", nsmgr);
                        if (color != null)
                        {
                            string strLower = color.InnerText;

                            if (cnt == 0)
                            {
                                personInfo.LowColor1 = personInfo.GetColorIdx(strLower);
                                cnt++;
                            }
                            else
                            {
                                personInfo.LowColor2 = personInfo.GetColorIdx(strLower);
                            }
                        }
                    }
                }
            }


            return personInfo.GetUInt64();
        }
        /// <summary>
        /// Packs likelihood, vehicle type and up to two colors into vehicle_v1's 64-bit form; all
        /// paths sit under the Appearance node and use only the tt prefix.
        /// </summary>
        private UInt64 parseXmlObjVehicleInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            vehicle_v1 vehicleInfo = new vehicle_v1();
            
            XmlNode classType = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr);
            if (classType != null && classType.Attributes != null && classType.Attributes["Likelihood"] != null)
            {
                string strLikelihood = classType.Attributes["Likelihood"].Value;
                if (!String.IsNullOrEmpty(strLikelihood))
                {
                    vehicleInfo.Likelihood = (UInt64)(float.Parse(strLikelihood, CultureInfo.InvariantCulture) * 10);
                }
            }

            XmlNode type = objNode.SelectSingleNode("tt:VehicleInfo/tt:Type", nsmgr);
            if (type != null)
            {
                string strType = type.InnerText;
                vehicleInfo.Type = vehicleInfo.GetVehicleTypeIdx(strType);
            }

            XmlNode color = objNode.SelectSingleNode("tt:VehicleInfo/tt:Color", nsmgr);
            if (color != null)
            {
                // The first color goes to Color1 and the last of the rest to Color2, as in the
                // person decoder.
                int cnt = 0;
                var colorClusterNodes = color.SelectNodes("tt:ColorCluster", nsmgr);
                if (colorClusterNodes != null)
                {
                    foreach (XmlNode node in colorClusterNodes)
                    {
                        XmlNode colorString = node.SelectSingleNode("tt:ColorString", nsmgr);
                        if (colorString != null)
                        {
                            string strColor = colorString.InnerText;

                            if (cnt == 0)
                            {
                                vehicleInfo.Color1 = vehicleInfo.GetColorIdx(strColor);
                                cnt++;
                            }
                            else
                            {
                                vehicleInfo.Color2 = vehicleInfo.GetColorIdx(strColor);
                            }
                        }
                    }
                }
            }

            return vehicleInfo.GetUInt64();
        }
        /// <summary>
        /// Packs likelihood, gender, age type, glasses and mask into face_v1's 64-bit form, trying
        /// the fc prefix and then tt for the outer HumanFace element.
        /// </summary>
        private UInt64 parseXmlObjFaceInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            face_v1 faceInfo = new face_v1();

            XmlNode classType = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr);
            if (classType != null && classType.Attributes != null && classType.Attributes["Likelihood"] != null)
            {
                string strLikelihood = classType.Attributes["Likelihood"].Value;
                // This decoder has no empty-string check, so an empty Likelihood throws and
                // parseXmlObj builds no event for the face.
                faceInfo.Likelihood = (UInt64)(float.Parse(strLikelihood, CultureInfo.InvariantCulture) * 10);
            }

            XmlNode gender = objNode.SelectSingleNode("fc:HumanFace/fc:Gender", nsmgr);
            if (gender == null)
            {
                gender = objNode.SelectSingleNode("tt:HumanFace/fc:Gender", nsmgr);
            }

            if (gender != null)
            {
                string strGender = gender.InnerText;
                faceInfo.Gender = faceInfo.GetGenderIdx(strGender);
            }

            XmlNode age = objNode.SelectSingleNode("fc:HumanFace/fc:AgeType", nsmgr);
            if (age == null)
            {
                age = objNode.SelectSingleNode("tt:HumanFace/fc:AgeType", nsmgr);
            }

            if (age != null)
            {
                string strAge = age.InnerText;
                faceInfo.Age = faceInfo.GetAgeIdx(strAge);
            }

            XmlNode opticalWearNode = objNode.SelectSingleNode("fc:HumanFace/fc:Accessory/fc:Opticals/fc:Wear", nsmgr);
            if (opticalWearNode == null)
            {
                opticalWearNode = objNode.SelectSingleNode("tt:HumanFace/fc:Accessory/fc:Opticals/fc:Wear", nsmgr);
            }

            if (opticalWearNode != null)
            {
                string strOptical = opticalWearNode.InnerText;
                // Glass is 1 for "True" or "true", 2 for any other text including "TRUE", and
                // keeps its default when the node is absent.
                if (strOptical == "True" || strOptical == "true")
                {
                    faceInfo.Glass = 1;
                }
                else
                {
                    faceInfo.Glass = 2;
                }
            }


            XmlNode maskWearNode = objNode.SelectSingleNode("fc:HumanFace/fc:Accessory/fc:Mask/fc:Wear", nsmgr);
            if (maskWearNode == null)
            {
                maskWearNode = objNode.SelectSingleNode("tt:HumanFace/fc:Accessory/fc:Mask/fc:Wear", nsmgr);
            }

            if (maskWearNode != null)
            {
                string strMask = maskWearNode.InnerText;

                // Mask uses the same three-way coding as Glass.
                if (strMask == "True" || strMask == "true")
                {
                    faceInfo.Mask = 1;
                }
                else
                {
                    faceInfo.Mask = 2;
                }
            }

            return faceInfo.GetUInt64();
        }
        /// <summary>
        /// Decodes only Likelihood; every other field of licenseplate_v1 keeps its default.
        /// </summary>
        private UInt64 parseXmlObjLicensePlateInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            licenseplate_v1 licensePlateInfo = new licenseplate_v1();

            XmlNode classType = objNode.SelectSingleNode("tt:Class/tt:Type", nsmgr);
            if (classType != null && classType.Attributes != null && classType.Attributes["Likelihood"] != null)
            {
                string strLikelihood = classType.Attributes["Likelihood"].Value;
                if (!String.IsNullOrEmpty(strLikelihood))
                {
                    licensePlateInfo.Likelihood = (UInt64)(float.Parse(strLikelihood, CultureInfo.InvariantCulture) * 10);
                }
            }

            return licensePlateInfo.GetUInt64();
        }
        /// <summary>
        /// Appends the text of each configured XPath followed by ';', and a missing node gives an
        /// empty field: paths A, B and C with B absent give "a;;c;". Returns an empty string when
        /// no paths are loaded.
        /// </summary>
        private string parseXmlObjFFVehicleInfo(XmlNode objNode, XmlNamespaceManager nsmgr)
        {
            if (lstFFMetaPath == null)
                return "";

            StringBuilder builder = new StringBuilder();
            builder.Clear();
            foreach (var path in lstFFMetaPath)
            {
                XmlNode attributeNode = objNode.SelectSingleNode(path, nsmgr);
                
                if (attributeNode != null)
                {
                    builder.Append(attributeNode.InnerText);
                }

                builder.Append(";");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Reads the schema JSON from the assembly's directory and keeps its items' xPath values
        /// only when appName matches one specific name; otherwise the list stays empty. Calling it
        /// again replaces the list.
        /// </summary>
        public void GetFFPath()
        {
            lstFFMetaPath = new List<string>();

            var jsonRead = File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(AICameraMetadataModule).Assembly.Location), "RoadAISchema.json"));
            var jsonData = JsonConvert.DeserializeObject<clOpenApp>(jsonRead);

            if (jsonData.appName == "FF_RoadWatch")
            {
                foreach (var item in jsonData.items)
                {
                    lstFFMetaPath.Add(item.xPath);
                }
            }
        }

        /// <summary>
        /// Each of these diagnostic counts returns 0 when its repository is null.
        /// </summary>
        public int GetCountMetaRepo()
        {
            if (m_metaRepo == null)
                return 0;

            return m_metaRepo.GetCountSavedMeta();
        }

        public int GetCountMetaImageRepo()
        {
            if (m_metaImageRepo == null)
                return 0;

            return m_metaImageRepo.GetCountSavedImage();
        }

        public int GetCountImageNotFoundMetaRepo()
        {
            if (m_imgNotFoundMetaRepo == null)
                return 0;

            return m_imgNotFoundMetaRepo.GetCountSavedMeta();
        }

        /// <summary>
        /// Returns false before OpenRtsp; otherwise the SDK reports the session state.
        /// </summary>
        public bool IsRtspSessionConnected()
        {
            if(m_rtspSessionId < 0)
                return false;
            
            return OscarSdkService.IsConnected((uint)m_rtspSessionId);
        }

        /// <summary>
        /// Returns null when no session id is stored.
        /// </summary>
        public StatusInfo GetRtspStatusInfo()
        {
            if(m_rtspSessionId < 0)
                return null;
            
            return OscarSdkService.GetStatusInfo((uint)m_rtspSessionId);
        }

        /// <summary>
        /// Success false means a probe could not reach the camera. A camera confirmed through its
        /// installed app is reported as Yes with BestShot, without asking for the image type. Any
        /// other AI camera gets its image type from GetMetaImageType.
        /// </summary>
        public CameraTypeGetResult CheckCameraType(string id, string pw)
        {
            if (IsAICamera(m_ipAddress, id, pw, out var aiCameraCheckModel) == false)
            {
                GenetecLogger.WriteLine($"AICameraMetadataModule::CheckCameraType() {m_ipAddress} is not connected when IsAICamera");
                return new CameraTypeGetResult { Success = false };
            }

            if (aiCameraCheckModel.IsAICamera == AiCameraType.No)
            {
                GenetecLogger.WriteLine($"AICameraMetadataModule::CheckCameraType() {m_ipAddress} is not ai camera");
                return new CameraTypeGetResult { Success = true, CameraType = new CameraType { IsAICamera = AiCameraType.No } };
            }

            if (aiCameraCheckModel.IsWiseAiVerified)
            {
                // wise ai verified is aiCamera
                return new CameraTypeGetResult { Success = true, CameraType = new CameraType { IsAICamera = AiCameraType.Yes, MetaImageType = MetaImageType.BestShot } };
            }

            if (GetMetaImageType(m_ipAddress, id, pw, out var metaImageType) == false)
            {
                GenetecLogger.WriteLine($"AICameraMetadataModule::CheckCameraType() {m_ipAddress} is not connected when GetMetaImageType");
                return new CameraTypeGetResult { Success = false };
            }

            return new CameraTypeGetResult { Success = true, CameraType = new CameraType { IsAICamera = AiCameraType.Yes, MetaImageType = metaImageType } };
        }

        /// <summary>
        /// App ids that count as AI support in the camera's installed-app list.
        /// </summary>
        private static readonly string[] OpenPlatformAiSupportStrings = new string[] { "WiseAI", "WisenetRoadAI" };

        /// <summary>
        /// Returns false only when a request fails or throws; true means aiCameraCheckModel is set.
        /// An ObjectDetection entry in the event-source attributes decides directly. Only when that
        /// entry is absent is the app list fetched, where an installed matching app gives Yes
        /// verified and anything else gives No.
        /// </summary>
        public bool IsAICamera(string ipAddr, string id, string pw, out AiCameraCheckModel aiCameraCheckModel)
        {
            aiCameraCheckModel = null;
            try
            {
                var accountInfoList = new List<AccountInfo>
                {
                    new AccountInfo
                    {
                        Id = id,
                        Password = pw
                    }
                };

                var url = $"http://{ipAddr}/stw-cgi/attributes.cgi/attributes/Eventsource/Support";
                var cgiRequest = new CgiRequest
                {
                    Url = url,
                    AccountInfoList = accountInfoList
                };
                var response = m_cameraCgiService.GetCgiString(cgiRequest, default, ContentsFormat.Raw);
                if (response == null || response.Success == false)
                {
                    return false;
                }

                // Malformed XML throws inside CheckIfAICamera and reaches the catch below,
                // returning false.
                var aiType = CheckIfAICamera(response.Contents);
                if (aiType != AiCameraType.Undefined)
                {
                    aiCameraCheckModel = new AiCameraCheckModel { IsAICamera = aiType, IsWiseAiVerified = false };
                    return true;
                }

                url = $"http://{ipAddr}/stw-cgi/opensdk.cgi?msubmenu=apps&action=view";
                cgiRequest = new CgiRequest
                {
                    Url = url,
                    AccountInfoList = accountInfoList
                };
                response = m_cameraCgiService.GetCgiString(cgiRequest, default, ContentsFormat.Json);
                if (response == null || response.Success == false)
                {
                    return false;
                }

                var wiseAiStatus = this.CheckWiseAiStatus(response.Contents);
                if (wiseAiStatus != WiseAiStatus.Installed)
                {
                    aiCameraCheckModel = new AiCameraCheckModel { IsAICamera = AiCameraType.No, IsWiseAiVerified = false };
                    return true;
                }

                aiCameraCheckModel = new AiCameraCheckModel { IsAICamera = AiCameraType.Yes, IsWiseAiVerified = true };
                return true;
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"[IsAICamera] Get Camera Attributes exception : {e}{ipAddr}");
                return false;
            }
        }

        /// <summary>
        /// Scans attribute elements under the root's channel children. The first one named
        /// ObjectDetection decides: the value exactly "True" gives Yes and any other value gives
        /// No. Undefined means no such attribute was found.
        /// </summary>
        private AiCameraType CheckIfAICamera(string xmlString)
        {
            var type = AiCameraType.Undefined;

            var doc = new XmlDocument();
            doc.LoadXml(xmlString);

            var root = doc.DocumentElement;
            if (root == null)
                return type;

            foreach (XmlNode eventsourceNode in root.SelectNodes("channel/attribute"))
            {
                if (eventsourceNode.Attributes != null && eventsourceNode.Attributes["name"].Value == "ObjectDetection")
                {
                    type = eventsourceNode.Attributes["value"].Value == "True" ? AiCameraType.Yes : AiCameraType.No;
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// Fewer than one installed app, no matching app id, or any exception gives NotInstalled.
        /// Otherwise the first matching app decides, and every status other than NotInstalled
        /// counts as Installed.
        /// </summary>
        public WiseAiStatus CheckWiseAiStatus(string contents)
        {
            try
            {
                var apps = JsonConvert.DeserializeObject<OpenSdkApps>(contents);
                if (apps.InstalledApps < 1)
                    return WiseAiStatus.NotInstalled;

                foreach (var app in apps.Apps)
                {
                    if (OpenPlatformAiSupportStrings.Any(appId => appId == app.AppId))
                    {
                        var status = app.Status;
                        if (status == OpenSdkApps.Status.NotInstalled)
                            return WiseAiStatus.NotInstalled;
                        else
                            return WiseAiStatus.Installed;
                    }
                }
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"[CheckWiseAiStatus] exception : {e}");
            }
            return WiseAiStatus.NotInstalled;
        }

        /// <summary>
        /// Returns false only when the request fails or throws; otherwise metaImageType comes from
        /// CheckMetaImageType and may still be None.
        /// </summary>
        public bool GetMetaImageType(string ipAddr, string id, string pw, out MetaImageType metaImageType)
        {
            metaImageType = MetaImageType.None;

            string url = $"http://{ipAddr}/stw-cgi/attributes.cgi/attributes/Media/Support/Metadata.ImageType";

            try
            {
                var cgiRequest = new CgiRequest
                {
                    Url = url,
                    AccountInfoList = new List<AccountInfo>
                    {
                        new AccountInfo
                        {
                            Id = id,
                            Password = pw
                        }
                    }
                };
                var response = m_cameraCgiService.GetCgiString(cgiRequest, default, ContentsFormat.Raw);
                if (response == null || response.Success == false)
                {
                    return false;
                }

                metaImageType = CheckMetaImageType(response.Contents);
                return true;
            }
            catch (Exception e)
            {
                GenetecLogger.WriteLine($"[SupportDetectionShot] Get Camera Attributes exception : {e}{ipAddr}");
                return false;
            }
        }

        /// <summary>
        /// Plain substring tests on the raw reply, in order. Any "Scene" wins, so a reply listing
        /// both Scene and Object gives DetectionShot. "Object" or the error-code text gives
        /// BestShot, and anything else gives None.
        /// </summary>
        private MetaImageType CheckMetaImageType(string xmlString)
        {
            if (xmlString.Contains("Scene"))
            {
                return MetaImageType.DetectionShot;
            }
            if (xmlString.Contains("Object") || xmlString.Contains("Error Code: 700"))
            {
                return MetaImageType.BestShot;
            }

            return MetaImageType.None;
        }
    }
}

using System.Collections.Generic;
using System.Xml;

namespace AICameraServer
{
    /// <summary>
    /// One object of a metadata frame, with what is needed to parse it later; ObjectNode and
    /// FrameNode belong to the document held by Nsmgr.
    /// </summary>
    public class XmlObjectEnv
    {
        public MetaImageKey Key { get; set; }
        public bool HasMetaImage { get; set; }
        public MetaImageType MetaImageType { get; set; }
        public DetectionShotInfo DetectionShotInfo { get; set; }
        public XmlNamespaceManager Nsmgr { get; set; }
        public XmlNode ObjectNode { get; set; }
        public XmlNode FrameNode { get; set; }
        public string Source { get; set; }
    }

    public class XmlObjectEnvLists
    {
        public List<XmlObjectEnv> NoHasMetaImageList { get; set; }
        public List<XmlObjectEnv> HasMetaImageList { get; set; }
    }

    /// <summary>
    /// One metadata frame as received, stamped with the type of the camera that sent it.
    /// </summary>
    public class MetaInfo
    {
        public string Meta { get; set; }
        public CameraType CameraType { get; set; }
    }

    /// <summary>
    /// A snapshot of one object, as JPEG bytes.
    /// </summary>
    public class MetaImageInfo
    {
        public MetaImageKey Key { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public byte[] MetaImage { get; set; }
    }

    /// <summary>
    /// Matches a snapshot to its metadata object: two keys are equal when their ObjectIds are.
    /// </summary>
    public class MetaImageKey
    {
        public uint ObjectId { get; set; }

        public override bool Equals(object obj)
        {
            return obj is MetaImageKey other && other.ObjectId == ObjectId;
        }

        public override int GetHashCode()
        {
            return ObjectId.GetHashCode();
        }
    }

    /// <summary>
    /// BestShot: the snapshot shows the object. DetectionShot: the snapshot is the whole scene and
    /// is cropped to the object's box.
    /// </summary>
    public enum MetaImageType
    {
        None,
        BestShot,
        DetectionShot
    }

    /// <summary>
    /// The frame's transformation and the object's box, used to crop a detection shot.
    /// </summary>
    public class DetectionShotInfo
    {
        public Float2 Scale { get; set; }
        public Float2 Translation { get; set; }
        public int ObjectRectLeft { get; set; }
        public int ObjectRectTop { get; set; }
        public int ObjectRectRight { get; set; }
        public int ObjectRectBottom { get; set; }
    }

    public class Float2
    {
        public float X { get; set; }
        public float Y { get; set; }
    }
}

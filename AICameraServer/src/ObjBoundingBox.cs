/*
 * Holds an object identifier, a tick count and the left, top, right and bottom edges of a box.
 */
namespace AICameraServer
{
    public class ObjBoundingBox
    {
        public long ObjectId { get; set; }
        public long Ticks { get; set; }

        public double left { get; set; }

        public double top { get; set; }

        public double right { get; set; }

        public double bottom { get; set; }
    }
}

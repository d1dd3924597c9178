using System;

namespace AICameraClient.AICameraCommonLib
{
    /// <summary>
    /// The colour table shared by the tag codecs and the report filter: the colours of
    /// ColorFilterView in its order. A colour's index is its position plus one (0 is unknown) and
    /// its bit in a filter's colour mask is 1 &lt;&lt; (index - 1).
    /// </summary>
    public static class Colors
    {
        public static readonly string[] Names = { "Black", "Gray", "White", "Red", "Orange", "Yellow", "Green", "Blue", "Purple" };

        public static ulong GetIndex(string name)
        {
            return (ulong)(Array.FindIndex(Names, n => string.Equals(n, name?.Trim(), StringComparison.OrdinalIgnoreCase)) + 1);
        }

        public static ulong ToMaskBit(ulong index)
        {
            return index == 0 ? 0 : 1UL << (int)(index - 1);
        }
    }
}

using System;
using System.Collections.Generic;

namespace AICameraCommon.Models
{
    /// <summary>
    /// Movement map of a 32 x 16 grid over the image: one 32-bit word per row, column x at bit
    /// 0x80000000 >> x.
    /// </summary>
    public class ObjHitmap
    {
        private const int Columns = 32;
        private const int Rows = 16;

        public List<uint> lstHitmap { get; set; } = new List<uint>(new uint[Rows]);

        /// <summary>
        /// Marks every cell the box touches; edges are normalized image coordinates in [0,1], in
        /// either order.
        /// </summary>
        public void SetBox(double left, double top, double right, double bottom)
        {
            SetCells(ToCell(Math.Min(left, right), Columns, false), ToCell(Math.Max(left, right), Columns, true),
                     ToCell(Math.Min(top, bottom), Rows, false), ToCell(Math.Max(top, bottom), Rows, true));
        }

        /// <summary>
        /// Marks the cells from (x1, y1) up to, not including, (x2, y2).
        /// </summary>
        public void SetBoxForClient(int x1, int y1, int x2, int y2)
        {
            SetCells(x1, x2 - 1, y1, y2 - 1);
        }

        public string GetBase64()
        {
            var bytes = new byte[Rows * 4];
            for (int row = 0; row < Rows; row++)
            {
                for (int b = 0; b < 4; b++)
                {
                    bytes[row * 4 + b] = (byte)(lstHitmap[row] >> (24 - 8 * b));
                }
            }
            return Convert.ToBase64String(bytes);
        }

        public void SetBase64(string base64)
        {
            var bytes = Convert.FromBase64String(base64);
            for (int row = 0; row < Rows; row++)
            {
                lstHitmap[row] = (uint)(bytes[row * 4] << 24 | bytes[row * 4 + 1] << 16 | bytes[row * 4 + 2] << 8 | bytes[row * 4 + 3]);
            }
        }

        private static int ToCell(double edge, int count, bool isEnd)
        {
            var cell = isEnd ? (int)Math.Ceiling(edge * count) - 1 : (int)Math.Floor(edge * count);
            return Math.Max(0, Math.Min(count - 1, cell));
        }

        private void SetCells(int x1, int x2, int y1, int y2)
        {
            for (int y = Math.Max(0, y1); y <= Math.Min(Rows - 1, y2); y++)
            {
                for (int x = Math.Max(0, x1); x <= Math.Min(Columns - 1, x2); x++)
                {
                    lstHitmap[y] |= 0x80000000u >> x;
                }
            }
        }
    }
}

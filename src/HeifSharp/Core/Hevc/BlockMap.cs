/*
 * Keeps per-picture side information on a grid of 4x4 pixel units: an intra mode, a depth, a QP
 * and a lossless flag for each unit, plus flags for units that start a vertical or horizontal
 * transform edge. Setters take a block's top-left pixel position and side length, and write the
 * value into every unit of that square. Units past the right or bottom of the grid are dropped.
 * Getters take any pixel position and read the unit that contains it. Edge flags are only ever
 * OR-ed in, so marks from successive transform blocks accumulate.
 */
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Records, on a 4x4 grid, the intra mode, depth, QP and lossless flag of each coded block,
    /// plus where the transform block edges lie.
    /// </summary>
    internal sealed class BlockMap
    {
        public const int Log2Granularity = 2;
        /// <summary>
        /// Side of one grid unit in pixels; every pixel coordinate is reduced to a unit by shifting
        /// right by Log2Granularity.
        /// </summary>
        public const int Granularity = 1 << Log2Granularity;

        // Edge flags.
        private const byte VerticalEdge = 1;
        /// <summary>
        /// Bit values OR-ed into one byte per unit, so a unit can carry both edges at once.
        /// </summary>
        private const byte HorizontalEdge = 2;

        private readonly byte[] _intraMode;
        private readonly byte[] _depth;
        private readonly sbyte[] _qp;
        private readonly bool[] _lossless;
        private readonly byte[] _edges;
        /// <summary>
        /// _width and _height count units; the picture size in pixels is kept separately for the
        /// bounds test in HasEdge.
        /// </summary>
        private readonly int _width;
        private readonly int _height;
        private readonly int _pictureWidth;
        private readonly int _pictureHeight;

        public BlockMap(int pictureWidth, int pictureHeight)
        {
            _pictureWidth = pictureWidth;
            _pictureHeight = pictureHeight;
            // Rounded up so a partial unit at the right or bottom still gets an entry: a 1922x1080
            // picture gives (1925 >> 2) = 481 by (1083 >> 2) = 270 units.
            _width = (pictureWidth + Granularity - 1) >> Log2Granularity;
            _height = (pictureHeight + Granularity - 1) >> Log2Granularity;

            // All five arrays share one row-major layout, so a single index addresses the same
            // unit in each.
            int units = _width * _height;
            _intraMode = new byte[units];
            _depth = new byte[units];
            _qp = new sbyte[units];
            _lossless = new bool[units];
            _edges = new byte[units];
        }

        private int Index(int x, int y)
        {
            // With a 480-unit-wide grid, pixel (13, 9) falls in unit column 3, row 2, so the index
            // is 2 * 480 + 3 = 963.
            return ((y >> Log2Granularity) * _width) + (x >> Log2Granularity);
        }

        public int ModeAt(int x, int y) { return _intraMode[Index(x, y)]; }

        public int DepthAt(int x, int y) { return _depth[Index(x, y)]; }

        public int QpAt(int x, int y) { return _qp[Index(x, y)]; }

        public bool IsLossless(int x, int y) { return _lossless[Index(x, y)]; }

        public bool HasEdge(int x, int y, bool vertical)
        {
            // Positions outside the picture report no edge, so callers can ask about the left of
            // column 0 or above row 0 without checking first.
            if (x < 0 || y < 0 || x >= _pictureWidth || y >= _pictureHeight)
            {
                return false;
            }
            return (_edges[Index(x, y)] & (vertical ? VerticalEdge : HorizontalEdge)) != 0;
        }

        public void SetMode(int x, int y, int size, int mode)
        {
            Fill(x, y, size, (byte)mode, _intraMode);
        }

        public void SetDepth(int x, int y, int size, int depth)
        {
            Fill(x, y, size, (byte)depth, _depth);
        }

        /// <summary>
        /// Same square walk as Fill, written out for the sbyte array; the QP is cast to sbyte
        /// before it is stored.
        /// </summary>
        public void SetQp(int x, int y, int size, int qp)
        {
            int blocks = Blocks(size);
            for (int row = 0; row < blocks; row++)
            {
                for (int column = 0; column < blocks; column++)
                {
                    int index = IndexOfBlock(x, y, column, row);
                    if (index >= 0)
                    {
                        _qp[index] = (sbyte)qp;
                    }
                }
            }
        }

        public void SetLossless(int x, int y, int size, bool lossless)
        {
            int blocks = Blocks(size);
            for (int row = 0; row < blocks; row++)
            {
                for (int column = 0; column < blocks; column++)
                {
                    int index = IndexOfBlock(x, y, column, row);
                    if (index >= 0)
                    {
                        _lossless[index] = lossless;
                    }
                }
            }
        }

        /// <summary>Marks the left and top transform edges of a block.</summary>
        public void MarkTransformEdges(int x, int y, int size)
        {
            // Only the left column and top row of units are flagged: a 16-pixel block at (32, 8)
            // covers 4 units, so column 8, rows 2 to 5 get the vertical flag and row 2, columns 8
            // to 11 get the horizontal flag.
            int blocks = Blocks(size);
            for (int i = 0; i < blocks; i++)
            {
                int vertical = IndexOfBlock(x, y, 0, i);
                if (vertical >= 0)
                {
                    _edges[vertical] |= VerticalEdge;
                }
                int horizontal = IndexOfBlock(x, y, i, 0);
                if (horizontal >= 0)
                {
                    _edges[horizontal] |= HorizontalEdge;
                }
            }
        }

        /// <summary>
        /// A block smaller than one unit, such as 2 pixels, still covers one unit; otherwise the
        /// count is size / 4, so a size of 8 gives 2.
        /// </summary>
        private static int Blocks(int size) { return size >= Granularity ? size >> Log2Granularity : 1; }

        private int IndexOfBlock(int x, int y, int column, int row)
        {
            int gridX = (x >> Log2Granularity) + column;
            int gridY = (y >> Log2Granularity) + row;
            // Returns -1 for a unit past the right or bottom of the grid, which every caller
            // skips, so a block overhanging the picture never wraps into the next row or runs off
            // the array.
            return gridX < _width && gridY < _height ? (gridY * _width) + gridX : -1;
        }

        private void Fill(int x, int y, int size, byte value, byte[] target)
        {
            // Writes the value into every unit of the size x size square whose top-left unit holds
            // pixel (x, y).
            int blocks = Blocks(size);
            for (int row = 0; row < blocks; row++)
            {
                for (int column = 0; column < blocks; column++)
                {
                    int index = IndexOfBlock(x, y, column, row);
                    if (index >= 0)
                    {
                        target[index] = value;
                    }
                }
            }
        }
    }
}

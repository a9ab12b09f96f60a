/*
 * Position of one tile in the grid and its coded bytes.
 */
namespace AvifSharp.Core.Av1
{
    internal struct TileData
    {
        public int TileRow;
        public int TileCol;
        public int Offset;
        public int Length;
    }
}

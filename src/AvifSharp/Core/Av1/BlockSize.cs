namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Block sizes in the AV1 BLOCK_* order, width before height; the geometry tables and the
    /// partition contexts are indexed by these values.
    /// </summary>
    internal enum BlockSize
    {
        Block4x4 = 0,
        Block4x8 = 1,
        Block8x4 = 2,
        Block8x8 = 3,
        Block8x16 = 4,
        Block16x8 = 5,
        Block16x16 = 6,
        Block16x32 = 7,
        Block32x16 = 8,
        Block32x32 = 9,
        Block32x64 = 10,
        Block64x32 = 11,
        Block64x64 = 12,
        Block64x128 = 13,
        Block128x64 = 14,
        Block128x128 = 15,
        Block4x16 = 16,
        Block16x4 = 17,
        Block8x32 = 18,
        Block32x8 = 19,
        Block16x64 = 20,
        Block64x16 = 21,
        Invalid = 22
    }
}

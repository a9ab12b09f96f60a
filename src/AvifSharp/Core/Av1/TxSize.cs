namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Transform sizes in the AV1 TX_* order: the squares first, then the rectangles. Tables are
    /// indexed by these values.
    /// </summary>
    internal enum TxSize
    {
        Tx4x4 = 0,
        Tx8x8 = 1,
        Tx16x16 = 2,
        Tx32x32 = 3,
        Tx64x64 = 4,
        Tx4x8 = 5,
        Tx8x4 = 6,
        Tx8x16 = 7,
        Tx16x8 = 8,
        Tx16x32 = 9,
        Tx32x16 = 10,
        Tx32x64 = 11,
        Tx64x32 = 12,
        Tx4x16 = 13,
        Tx16x4 = 14,
        Tx8x32 = 15,
        Tx32x8 = 16,
        Tx16x64 = 17,
        Tx64x16 = 18
    }
}

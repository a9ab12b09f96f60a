/*
 * Enums for AV1 transform selection: 1D kernels, transform classes, frame transform modes, allowed
 * sets and 2D types.
 */
namespace AvifSharp.Core.Av1
{
    internal enum Tx1dType
    {
        Dct = 0,
        Adst = 1,
        FlipAdst = 2,
        Identity = 3
    }

    /// <summary>
    /// Groups transform types by the directions that use a non-identity kernel.
    /// </summary>
    internal enum TxClass
    {
        TwoDimensional = 0,
        Horizontal = 1,
        Vertical = 2
    }

    /// <summary>
    /// Frame-level rule for choosing the transform size.
    /// </summary>
    internal enum TxMode
    {
        Only4x4 = 0,
        Largest = 1,
        Select = 2
    }

    internal enum TxSet
    {
        DctOnly = 0,
        IntraTxSet1 = 1,
        IntraTxSet2 = 2
    }

    /// <summary>
    /// Numbered as in AV1; each 2D type pairs a vertical kernel with a horizontal one.
    /// </summary>
    internal enum TxType
    {
        DctDct = 0,
        AdstDct = 1,
        DctAdst = 2,
        AdstAdst = 3,
        FlipadstDct = 4,
        DctFlipadst = 5,
        FlipadstFlipadst = 6,
        AdstFlipadst = 7,
        FlipadstAdst = 8,
        Identity = 9,
        /// <summary>
        /// The V and H types apply the named kernel in only one direction and use identity in the
        /// other.
        /// </summary>
        VDct = 10,
        HDct = 11,
        VAdst = 12,
        HAdst = 13,
        VFlipadst = 14,
        HFlipadst = 15
    }
}

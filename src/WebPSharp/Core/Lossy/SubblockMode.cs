namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// Prediction modes of the 4x4 luma sub-blocks of a B_PRED macroblock, in RFC 6386 order
    /// (the values are tree leaves and table indices).
    /// </summary>
    internal enum SubblockMode
    {
        BDcPred = 0,
        BTmPred = 1,
        BVePred = 2,
        BHePred = 3,
        BLdPred = 4,
        BRdPred = 5,
        BVrPred = 6,
        BVlPred = 7,
        BHdPred = 8,
        BHuPred = 9
    }
}

/*
 * VP8 macroblock luma prediction modes; BPred predicts each subblock separately.
 */
namespace WebPSharp.Core.Lossy
{
    internal enum MacroblockMode
    {
        DcPred = 0,
        VPred,
        HPred,
        TmPred,
        BPred
    }
}

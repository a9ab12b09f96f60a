namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Intra prediction modes in the AV1 order, so a decoded y or uv mode symbol casts straight to
    /// this enum. UvCflPred exists for chroma only.
    /// </summary>
    internal enum PredictionMode
    {
        DcPred = 0,
        VPred = 1,
        HPred = 2,
        D45Pred = 3,
        D135Pred = 4,
        D113Pred = 5,
        D157Pred = 6,
        D203Pred = 7,
        D67Pred = 8,
        SmoothPred = 9,
        SmoothVPred = 10,
        SmoothHPred = 11,
        PaethPred = 12,
        UvCflPred = 13
    }
}

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Segment features in the AV1 SEG_LVL_* order, the index into the per-segment feature arrays.
    /// </summary>
    internal enum SegmentFeature
    {
        AlternativeQuantizer = 0,
        AltLoopFilterYVertical = 1,
        AltLoopFilterYHorizontal = 2,
        AltLoopFilterU = 3,
        AltLoopFilterV = 4,
        ReferenceFrame = 5,
        Skip = 6,
        GlobalMv = 7
    }
}

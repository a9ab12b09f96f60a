namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Values follow the AV1 obu_type codes; the reserved codes have no name.
    /// </summary>
    internal enum ObuType
    {
        SequenceHeader = 1,
        TemporalDelimiter = 2,
        FrameHeader = 3,
        TileGroup = 4,
        Metadata = 5,
        Frame = 6,
        RedundantFrameHeader = 7,
        TileList = 8,
        Padding = 15
    }
}

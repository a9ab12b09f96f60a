namespace WebPSharp.Core.Lossy
{
    /// <summary>The dequantisation factors of one segment (RFC 6386 section 14.1).</summary>
    internal sealed class Vp8DequantFactors
    {
        public int Y1Dc { get; set; }
        public int Y1Ac { get; set; }
        public int Y2Dc { get; set; }
        public int Y2Ac { get; set; }
        public int UvDc { get; set; }
        public int UvAc { get; set; }
    }

    /// <summary>The segmentation header (RFC 6386 section 9.3); a new one is disabled.</summary>
    internal sealed class Vp8SegmentHeader
    {
        public bool Enabled;
        public bool UpdateMap;
        public bool UpdateData;

        /// <summary>The segment values replace the frame values instead of adjusting them.</summary>
        public bool AbsoluteValues;

        public readonly int[] QuantIndex = new int[4];
        public readonly int[] FilterLevel = new int[4];

        /// <summary>Probabilities of the segment id tree.</summary>
        public readonly byte[] TreeProbs = { 255, 255, 255 };
    }

    /// <summary>The quantiser indices of a frame (RFC 6386 section 9.6).</summary>
    internal sealed class Vp8QuantHeader
    {
        public int QIndex { get; set; }
        public int Y1DcDelta { get; set; }
        public int Y2DcDelta { get; set; }
        public int Y2AcDelta { get; set; }
        public int UvDcDelta { get; set; }
        public int UvAcDelta { get; set; }
    }

    /// <summary>The loop filter header (RFC 6386 sections 9.4 and 9.6).</summary>
    internal sealed class Vp8LoopFilterHeader
    {
        public bool UseSimple;
        public int Level;
        public int Sharpness;

        /// <summary>Whether the reference frame and mode deltas adjust each macroblock's level.</summary>
        public bool DeltaEnabled;

        public readonly int[] RefDelta = new int[4];
        public readonly int[] ModeDelta = new int[4];
    }
}

namespace WebPSharp.Core.Common
{
    /// <summary>VP8 bitstream limits.</summary>
    internal static class Vp8Constants
    {
        /// <summary>The number of 4x4 luma sub-block modes.</summary>
        public const int NumBModes = 10;

        /// <summary>The largest quantised coefficient magnitude the encoder writes.</summary>
        public const int MaxLevel = 2047;
    }
}

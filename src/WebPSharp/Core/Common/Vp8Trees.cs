namespace WebPSharp.Core.Common
{
    /// <summary>
    /// The VP8 key-frame mode trees and their fixed probabilities (RFC 6386 sections 9.3 and 11.2).
    /// A positive entry is the index of the next node pair; a leaf is stored as the negated value,
    /// so 0 is the leaf of value 0. Node pair i is decided with probability [i / 2].
    /// </summary>
    internal static class Vp8Trees
    {
        /// <summary>Leaves are MacroblockMode values.</summary>
        public static readonly int[] KeyFrameYModeTree = { -4, 2, 4, 6, -0, -1, -2, -3 };

        /// <summary>Leaves are MacroblockMode values (DC, V, H, TM).</summary>
        public static readonly int[] UvModeTree = { -0, 2, -1, 4, -2, -3 };

        /// <summary>Leaves are SubblockMode values.</summary>
        public static readonly int[] BModeTree =
        {
            -0, 2,      // B_DC
            -1, 4,      // B_TM
            -2, 6,      // B_VE
            8, 12,
            -3, 10,     // B_HE
            -5, -6,     // B_RD, B_VR
            -4, 14,     // B_LD
            -7, 16,     // B_VL
            -8, -9      // B_HD, B_HU
        };

        /// <summary>Leaves are segment ids 0..3.</summary>
        public static readonly int[] SegmentTree = { 2, 4, -0, -1, -2, -3 };

        public static readonly byte[] KeyFrameYModeProb = { 145, 156, 163, 128 };

        public static readonly byte[] KeyFrameUvModeProb = { 142, 114, 183 };
    }
}

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Fixed tables of the AV1 intra predictors (spec "Additional tables").
    /// </summary>
    internal static class Av1IntraTables
    {
        /// <summary>
        /// The smooth predictor weights (Sm_Weights_Tx_4x4 to Sm_Weights_Tx_64x64) one after another;
        /// SmoothWeightOffset gives where the weights of one block side start.
        /// </summary>
        public static readonly byte[] SmoothWeights =
        {
            // 4
            255, 149, 85, 64,
            // 8
            255, 197, 146, 105, 73, 50, 37, 32,
            // 16
            255, 225, 196, 170, 145, 123, 102, 84, 68, 54, 43, 33, 26, 20, 17, 16,
            // 32
            255, 240, 225, 210, 196, 182, 169, 157, 145, 133, 122, 111, 101, 92, 83, 74,
            66, 59, 52, 45, 39, 34, 29, 25, 21, 17, 14, 12, 10, 9, 8, 8,
            // 64
            255, 248, 240, 233, 225, 218, 210, 203, 196, 189, 182, 176, 169, 163, 156, 150,
            144, 138, 133, 127, 121, 116, 111, 106, 101, 96, 91, 86, 82, 77, 73, 69,
            65, 61, 57, 54, 50, 47, 44, 41, 38, 35, 32, 29, 27, 25, 22, 20,
            18, 16, 15, 13, 12, 10, 9, 8, 7, 6, 6, 5, 5, 4, 4, 4,
        };

        /// <summary>
        /// Start of the weights for a block side of 4, 8, 16, 32 or 64 samples in SmoothWeights.
        /// </summary>
        public static int SmoothWeightOffset(int size)
        {
            // The sides before this one take 4 + 8 + ... + size / 2 = size - 4 entries.
            return size - 4;
        }

        /// <summary>
        /// Filter-intra taps (Intra_Filter_Taps), indexed [filter mode][position in the 4x2 cell]
        /// [neighbour]: the neighbours are the top-left sample, the four above and the two left.
        /// </summary>
        public static readonly sbyte[][][] FilterIntraTaps =
        {
            new sbyte[][]
            {
                new sbyte[] { -6, 10, 0, 0, 0, 12, 0 },
                new sbyte[] { -5, 2, 10, 0, 0, 9, 0 },
                new sbyte[] { -3, 1, 1, 10, 0, 7, 0 },
                new sbyte[] { -3, 1, 1, 2, 10, 5, 0 },
                new sbyte[] { -4, 6, 0, 0, 0, 2, 12 },
                new sbyte[] { -3, 2, 6, 0, 0, 2, 9 },
                new sbyte[] { -3, 2, 2, 6, 0, 2, 7 },
                new sbyte[] { -3, 1, 2, 2, 6, 3, 5 },
            },
            new sbyte[][]
            {
                new sbyte[] { -10, 16, 0, 0, 0, 10, 0 },
                new sbyte[] { -6, 0, 16, 0, 0, 6, 0 },
                new sbyte[] { -4, 0, 0, 16, 0, 4, 0 },
                new sbyte[] { -2, 0, 0, 0, 16, 2, 0 },
                new sbyte[] { -10, 16, 0, 0, 0, 0, 10 },
                new sbyte[] { -6, 0, 16, 0, 0, 0, 6 },
                new sbyte[] { -4, 0, 0, 16, 0, 0, 4 },
                new sbyte[] { -2, 0, 0, 0, 16, 0, 2 },
            },
            new sbyte[][]
            {
                new sbyte[] { -8, 8, 0, 0, 0, 16, 0 },
                new sbyte[] { -8, 0, 8, 0, 0, 16, 0 },
                new sbyte[] { -8, 0, 0, 8, 0, 16, 0 },
                new sbyte[] { -8, 0, 0, 0, 8, 16, 0 },
                new sbyte[] { -4, 4, 0, 0, 0, 0, 16 },
                new sbyte[] { -4, 0, 4, 0, 0, 0, 16 },
                new sbyte[] { -4, 0, 0, 4, 0, 0, 16 },
                new sbyte[] { -4, 0, 0, 0, 4, 0, 16 },
            },
            new sbyte[][]
            {
                new sbyte[] { -2, 8, 0, 0, 0, 10, 0 },
                new sbyte[] { -1, 3, 8, 0, 0, 6, 0 },
                new sbyte[] { -1, 2, 3, 8, 0, 4, 0 },
                new sbyte[] { 0, 1, 2, 3, 8, 2, 0 },
                new sbyte[] { -1, 4, 0, 0, 0, 3, 10 },
                new sbyte[] { -1, 3, 4, 0, 0, 4, 6 },
                new sbyte[] { -1, 2, 3, 4, 0, 4, 4 },
                new sbyte[] { -1, 2, 2, 3, 4, 3, 3 },
            },
            new sbyte[][]
            {
                new sbyte[] { -12, 14, 0, 0, 0, 14, 0 },
                new sbyte[] { -10, 0, 14, 0, 0, 12, 0 },
                new sbyte[] { -9, 0, 0, 14, 0, 11, 0 },
                new sbyte[] { -8, 0, 0, 0, 14, 10, 0 },
                new sbyte[] { -10, 12, 0, 0, 0, 0, 14 },
                new sbyte[] { -9, 1, 12, 0, 0, 0, 12 },
                new sbyte[] { -8, 0, 0, 12, 0, 1, 11 },
                new sbyte[] { -7, 0, 0, 1, 12, 1, 9 },
            },
        };

        /// <summary>
        /// Step of a directional prediction per sample (Dr_Intra_Derivative), indexed by the angle in
        /// degrees; only the angles a mode and delta can give are non-zero.
        /// </summary>
        public static readonly int[] DrIntraDerivative =
        {
            0, 0, 0, 1023, 0, 0, 547, 0, 0, 372, 0, 0, 0, 0, 273,
            0, 0, 215, 0, 0, 178, 0, 0, 151, 0, 0, 132, 0, 0, 116,
            0, 0, 102, 0, 0, 0, 90, 0, 0, 80, 0, 0, 71, 0, 0,
            64, 0, 0, 57, 0, 0, 51, 0, 0, 45, 0, 0, 0, 40, 0,
            0, 35, 0, 0, 31, 0, 0, 27, 0, 0, 23, 0, 0, 19, 0,
            0, 15, 0, 0, 0, 0, 11, 0, 0, 7, 0, 0, 3, 0, 0,
        };
    }
}

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Size lookups of the AV1 block and transform sizes (spec "Conversion tables"). Block tables
    /// are indexed by BlockSize, transform tables by TxSize.
    /// </summary>
    internal static class Av1Geometry
    {
        /// <summary>Luma samples along one side of a mode-info unit.</summary>
        public const int MiSize = 4;

        /// <summary>Width of each block size in samples.</summary>
        public static readonly int[] BlockSizeWide =
        {
            4, 4, 8, 8, 8, 16, 16, 16, 32, 32, 32, 64, 64, 64, 128, 128, 4, 16, 8, 32, 16, 64
        };

        /// <summary>Height of each block size in samples.</summary>
        public static readonly int[] BlockSizeHigh =
        {
            4, 8, 4, 8, 16, 8, 16, 32, 16, 32, 64, 32, 64, 128, 64, 128, 16, 4, 32, 8, 64, 16
        };

        /// <summary>Width of each block size in 4x4 mode-info units.</summary>
        public static readonly int[] MiSizeWide =
        {
            1, 1, 2, 2, 2, 4, 4, 4, 8, 8, 8, 16, 16, 16, 32, 32, 1, 4, 2, 8, 4, 16
        };

        /// <summary>Height of each block size in 4x4 mode-info units.</summary>
        public static readonly int[] MiSizeHigh =
        {
            1, 2, 1, 2, 4, 2, 4, 8, 4, 8, 16, 8, 16, 32, 16, 32, 4, 1, 8, 2, 16, 4
        };

        /// <summary>Base 2 logarithm of MiSizeWide (Mi_Width_Log2): 8x8 gives 1.</summary>
        public static readonly int[] MiSizeWideLog2 =
        {
            0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3, 4, 4, 4, 5, 5, 0, 2, 1, 3, 2, 4
        };

        /// <summary>Base 2 logarithm of the number of samples in each block size.</summary>
        public static readonly int[] NumPelsLog2 =
        {
            4, 5, 5, 6, 7, 7, 8, 9, 9, 10, 11, 11, 12, 13, 13, 14, 6, 6, 8, 8, 10, 10
        };

        /// <summary>Largest transform of each block size, square or rectangular (Max_Tx_Size_Rect), as TxSize values.</summary>
        public static readonly int[] MaxTxsizeRect =
        {
            0, 5, 6, 1, 7, 8, 2, 9, 10, 3, 11, 12, 4, 4, 4, 4, 13, 14, 15, 16, 17, 18
        };

        /// <summary>
        /// Sub-block size of each partition type (Partition_Subsize) for the square block sizes,
        /// indexed by the partition, then by the square size from 4x4 (0) to 128x128 (5); Invalid
        /// where the partition is not allowed. Rectangular sizes are never partitioned.
        /// </summary>
        public static readonly byte[][] Subsize =
        {
            new byte[] { 0, 3, 6, 9, 12, 15 },
            new byte[] { 22, 2, 5, 8, 11, 14 },
            new byte[] { 22, 1, 4, 7, 10, 13 },
            new byte[] { 22, 0, 3, 6, 9, 12 },
            new byte[] { 22, 2, 5, 8, 11, 14 },
            new byte[] { 22, 2, 5, 8, 11, 14 },
            new byte[] { 22, 1, 4, 7, 10, 13 },
            new byte[] { 22, 1, 4, 7, 10, 13 },
            new byte[] { 22, 22, 17, 19, 21, 22 },
            new byte[] { 22, 22, 16, 18, 20, 22 },
        };

        /// <summary>Width of each transform size in samples.</summary>
        public static readonly int[] TxSizeWide =
        {
            4, 8, 16, 32, 64, 4, 8, 8, 16, 16, 32, 32, 64, 4, 16, 8, 32, 16, 64
        };

        /// <summary>Height of each transform size in samples.</summary>
        public static readonly int[] TxSizeHigh =
        {
            4, 8, 16, 32, 64, 8, 4, 16, 8, 32, 16, 64, 32, 16, 4, 32, 8, 64, 16
        };

        /// <summary>Width of each transform size in 4-sample units.</summary>
        public static readonly int[] TxSizeWideUnit =
        {
            1, 2, 4, 8, 16, 1, 2, 2, 4, 4, 8, 8, 16, 1, 4, 2, 8, 4, 16
        };

        /// <summary>Height of each transform size in 4-sample units.</summary>
        public static readonly int[] TxSizeHighUnit =
        {
            1, 2, 4, 8, 16, 2, 1, 4, 2, 8, 4, 16, 8, 4, 1, 8, 2, 16, 4
        };

        /// <summary>Base 2 logarithm of TxSizeWide.</summary>
        public static readonly int[] TxSizeWideLog2 =
        {
            2, 3, 4, 5, 6, 2, 3, 3, 4, 4, 5, 5, 6, 2, 4, 3, 5, 4, 6
        };

        /// <summary>Base 2 logarithm of TxSizeHigh.</summary>
        public static readonly int[] TxSizeHighLog2 =
        {
            2, 3, 4, 5, 6, 3, 2, 4, 3, 5, 4, 6, 5, 4, 2, 5, 3, 6, 4
        };

        /// <summary>Number of samples in each transform size.</summary>
        public static readonly int[] TxSize2d =
        {
            16, 64, 256, 1024, 4096, 32, 32, 128, 128, 512, 512, 2048, 2048, 64, 64, 256, 256, 1024, 1024
        };

        /// <summary>Min(log2 width, 5) + Min(log2 height, 5) - 4: which end-of-block table a transform size reads.</summary>
        public static readonly int[] TxsizeLog2Minus4 =
        {
            0, 2, 4, 6, 6, 1, 1, 3, 3, 5, 5, 6, 6, 2, 2, 4, 4, 5, 5
        };

        /// <summary>Square transform whose side is the smaller side (Tx_Size_Sqr).</summary>
        public static readonly int[] TxsizeSqrMap =
        {
            0, 1, 2, 3, 4, 0, 0, 1, 1, 2, 2, 3, 3, 0, 0, 1, 1, 2, 2
        };

        /// <summary>Square transform whose side is the larger side (Tx_Size_Sqr_Up).</summary>
        public static readonly int[] TxsizeSqrUpMap =
        {
            0, 1, 2, 3, 4, 1, 1, 2, 2, 3, 3, 4, 4, 2, 2, 3, 3, 4, 4
        };

        /// <summary>Transform size one split depth down (Split_Tx_Size).</summary>
        public static readonly int[] SubTxSizeMap =
        {
            0, 0, 1, 2, 3, 0, 0, 1, 1, 2, 2, 3, 3, 5, 6, 7, 8, 9, 10
        };

        /// <summary>Square transform with the same width.</summary>
        public static readonly int[] TxsizeHorzMap =
        {
            0, 1, 2, 3, 4, 0, 1, 1, 2, 2, 3, 3, 4, 0, 2, 1, 3, 2, 4
        };

        /// <summary>Square transform with the same height.</summary>
        public static readonly int[] TxsizeVertMap =
        {
            0, 1, 2, 3, 4, 1, 0, 2, 1, 3, 2, 4, 3, 2, 0, 3, 1, 4, 2
        };

        /// <summary>Block size with the same dimensions as each transform size, as BlockSize values.</summary>
        public static readonly int[] TxsizeToBsize =
        {
            0, 3, 6, 9, 12, 1, 2, 4, 5, 7, 8, 10, 11, 16, 17, 18, 19, 20, 21
        };

        /// <summary>One-dimensional kernel of the column pass of each TxType (vtx_tab), as Tx1dType values.</summary>
        public static readonly int[] Vtx =
        {
            0, 1, 0, 1, 2, 0, 2, 1, 2, 3, 0, 3, 1, 3, 2, 3
        };

        /// <summary>One-dimensional kernel of the row pass of each TxType (htx_tab), as Tx1dType values.</summary>
        public static readonly int[] Htx =
        {
            0, 0, 1, 1, 0, 2, 2, 2, 1, 3, 3, 0, 3, 1, 3, 2
        };

        /// <summary>Context class of a neighbouring luma mode for the key-frame y mode (Intra_Mode_Context).</summary>
        public static readonly int[] IntraModeContext =
        {
            0, 1, 2, 3, 4, 4, 4, 4, 3, 0, 1, 2, 0
        };
    }
}

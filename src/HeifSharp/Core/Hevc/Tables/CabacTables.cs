namespace HeifSharp.Core.Hevc.Tables
{
    /// <summary>
    /// The tables of the arithmetic coding engine (Section 9.3.4.3) and the initial values of the
    /// context variables of I slices (initType 0, Section 9.3.2.2), as given by the standard.
    /// </summary>
    internal static class CabacTables
    {
        /// <summary>rangeTabLps (Table 9-46), indexed (pStateIdx &lt;&lt; 2) | qRangeIdx.</summary>
        public static readonly byte[] RangeLps =
        {
            128, 176, 208, 240, 128, 167, 197, 227, 128, 158, 187, 216, 123, 150, 178, 205,
            116, 142, 169, 195, 111, 135, 160, 185, 105, 128, 152, 175, 100, 122, 144, 166,
            95, 116, 137, 158, 90, 110, 130, 150, 85, 104, 123, 142, 81, 99, 117, 135,
            77, 94, 111, 128, 73, 89, 105, 122, 69, 85, 100, 116, 66, 80, 95, 110,
            62, 76, 90, 104, 59, 72, 86, 99, 56, 69, 81, 94, 53, 65, 77, 89,
            51, 62, 73, 85, 48, 59, 69, 80, 46, 56, 66, 76, 43, 53, 63, 72,
            41, 50, 59, 69, 39, 48, 56, 65, 37, 45, 54, 62, 35, 43, 51, 59,
            33, 41, 48, 56, 32, 39, 46, 53, 30, 37, 43, 50, 29, 35, 41, 48,
            27, 33, 39, 45, 26, 31, 37, 43, 24, 30, 35, 41, 23, 28, 33, 39,
            22, 27, 32, 37, 21, 26, 30, 35, 20, 24, 29, 33, 19, 23, 27, 31,
            18, 22, 26, 30, 17, 21, 25, 28, 16, 20, 23, 27, 15, 19, 22, 25,
            14, 18, 21, 24, 14, 17, 20, 23, 13, 16, 19, 22, 12, 15, 18, 21,
            12, 14, 17, 20, 11, 14, 16, 19, 11, 13, 15, 18, 10, 12, 15, 17,
            10, 12, 14, 16, 9, 11, 13, 15, 9, 11, 12, 14, 8, 10, 12, 14,
            8, 9, 11, 13, 7, 9, 11, 12, 7, 9, 10, 12, 7, 8, 10, 11,
            6, 8, 9, 11, 6, 7, 9, 10, 6, 7, 8, 9, 2, 2, 2, 2
        };

        /// <summary>transIdxMps (Table 9-47).</summary>
        public static readonly byte[] TransitionMps =
        {
            1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16,
            17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32,
            33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48,
            49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 62, 63
        };

        /// <summary>transIdxLps (Table 9-47).</summary>
        public static readonly byte[] TransitionLps =
        {
            0, 0, 1, 2, 2, 4, 4, 5, 6, 7, 8, 9, 9, 11, 11, 12,
            13, 13, 15, 15, 16, 16, 18, 18, 19, 19, 21, 21, 22, 22, 23, 24,
            24, 25, 26, 26, 27, 27, 28, 29, 29, 30, 30, 30, 31, 32, 32, 33,
            33, 33, 34, 34, 35, 35, 35, 36, 36, 36, 37, 37, 37, 38, 38, 63
        };

        /// <summary>
        /// Each value is an initValue, which the slice QP turns into a context's pStateIdx and
        /// valMps. There is one entry per context, in ctxInc order.
        /// </summary>
        public static readonly byte[] InitSaoMergeFlag = { 153 };
        public static readonly byte[] InitSaoTypeIdx = { 200 };
        /// <summary>
        /// There are three contexts, chosen by how many of the left and above neighbours are split
        /// deeper.
        /// </summary>
        public static readonly byte[] InitSplitCuFlag = { 139, 141, 157 };
        public static readonly byte[] InitCuTransquantBypassFlag = { 154 };
        public static readonly byte[] InitPartMode = { 184 };
        public static readonly byte[] InitPrevIntraLumaPredFlag = { 184 };
        public static readonly byte[] InitIntraChromaPredMode = { 63 };
        /// <summary>
        /// The context is chosen by 5 - log2TrafoSize, so 32x32 uses the first and 8x8 the last.
        /// </summary>
        public static readonly byte[] InitSplitTransformFlag = { 153, 138, 138 };
        /// <summary>
        /// The second context is for trafoDepth 0, the first for any deeper level.
        /// </summary>
        public static readonly byte[] InitCbfLuma = { 111, 141 };
        /// <summary>
        /// The array is indexed by trafoDepth.
        /// </summary>
        public static readonly byte[] InitCbfChroma = { 94, 138, 182, 154 };
        /// <summary>
        /// The first bin uses the first context, and the later prefix bins use the second.
        /// </summary>
        public static readonly byte[] InitCuQpDeltaAbs = { 154, 154 };
        /// <summary>
        /// Luma comes first, then chroma.
        /// </summary>
        public static readonly byte[] InitTransformSkipFlag = { 139, 139 };

        /// <summary>
        /// These are 15 luma contexts, then 3 chroma contexts.
        /// </summary>
        public static readonly byte[] InitLastSigCoeffXPrefix =
        {
            110, 110, 124, 125, 140, 153, 125, 127, 140, 109, 111, 143, 127, 111, 79, 108, 123, 63
        };

        /// <summary>
        /// It holds the same values as the X prefix, kept as a separate array.
        /// </summary>
        public static readonly byte[] InitLastSigCoeffYPrefix =
        {
            110, 110, 124, 125, 140, 153, 125, 127, 140, 109, 111, 143, 127, 111, 79, 108, 123, 63
        };

        /// <summary>
        /// Two luma contexts come first, then two chroma.
        /// </summary>
        public static readonly byte[] InitCodedSubBlockFlag = { 91, 171, 134, 141 };

        /// <summary>27 luma contexts, then 15 chroma contexts.</summary>
        public static readonly byte[] InitSigCoeffFlag =
        {
            111, 111, 125, 110, 110, 94, 124, 108, 124, 107, 125, 141, 179, 153, 125, 107,
            125, 141, 179, 153, 125, 107, 125, 141, 179, 153, 125, 140, 139, 182, 182, 152,
            136, 152, 136, 153, 136, 139, 111, 136, 139, 111
        };

        /// <summary>The transform_skip_context_enabled_flag contexts, luma then chroma.</summary>
        public static readonly byte[] InitSigCoeffFlagSkip = { 141, 111 };

        /// <summary>16 luma contexts, then 8 chroma contexts.</summary>
        public static readonly byte[] InitCoeffAbsLevelGreater1Flag =
        {
            140, 92, 137, 138, 140, 152, 138, 139, 153, 74, 149, 92, 139, 107, 122, 152,
            140, 179, 166, 182, 140, 227, 122, 197
        };

        /// <summary>
        /// Four luma contexts come first, then two chroma.
        /// </summary>
        public static readonly byte[] InitCoeffAbsLevelGreater2Flag = { 138, 153, 136, 167, 152, 152 };
    }
}

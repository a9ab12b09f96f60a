namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Prediction direction numbers. Modes 2 to 34 are the 33 angular directions, of which only
    /// the horizontal and vertical ones have dedicated cases in the prediction sample process.
    /// </summary>
    internal static class IntraMode
    {
        /// <summary>
        /// These fields hold the mode numbers defined for HEVC intra prediction.
        /// </summary>
        public static int Planar = 0;
        public static int Dc = 1;
        public static int Horizontal = 10;
        public static int Vertical = 26;
        public static int AngularFirst = 2;
        public static int AngularLast = 34;

        /// <summary>
        /// Table 8-2: for 4:2:2 the mode coded in the syntax and the direction used for
        /// prediction differ, because a chroma block there is twice as tall as it is wide.
        /// </summary>
        private static readonly byte[] Chroma422 =
        {
            0, 1, 2, 2, 2, 2, 3, 5, 7, 8, 10, 12, 13, 15, 17, 18, 19,
            20, 21, 22, 23, 23, 24, 24, 25, 25, 26, 27, 27, 28, 28, 29, 29, 30, 31
        };

        public static int ForChromaFormat(int mode, int chromaFormatIdc)
        {
            // The table is indexed by mode 0 to 34 and applies only to 4:2:2; other formats pass
            // the mode through.
            return chromaFormatIdc == 2 ? Chroma422[mode] : mode;
        }
    }
}

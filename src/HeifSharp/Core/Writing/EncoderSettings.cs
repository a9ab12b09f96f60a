namespace HeifSharp.Core.Writing {
    /// <summary>
    /// What the emitted SPS and PPS must say, and what the encoder will then produce.
    /// </summary>
    internal sealed class EncoderSettings {
        /// <summary>
        /// The three tables run in parallel by index: a level_idc, its largest luma picture and its
        /// tile-row cap.
        /// </summary>
        private static readonly int[] LevelIdcs = { 30, 60, 63, 90, 93, 120, 123, 150, 153, 156, 180 };
        private static readonly int[] LevelMaxLumaSamples = {
            36864, 122880, 245760, 552960, 983040, 2228224, 2228224,
            8912896, 8912896, 8912896, 35651584
        };
        private static readonly int[] LevelMaxTileRows = { 1, 1, 1, 2, 3, 5, 5, 11, 11, 11, 22 };

        public bool UsesTiles { get { return TileRows > 1 || TileColumns > 1; } }

        /// <summary>The level_idc to declare: the declared level, or - when none is
        /// declared (LevelIdc == 0) - the smallest level whose luma sample limit covers
        /// the coded picture.</summary>
        public int Level {
            get {
                if (LevelIdc > 0)
                    return LevelIdc;
                
                // default when level is unset
                return LevelFor(CodedWidth, CodedHeight);
            }
        }

        /// <summary>
        /// Smallest defined level whose luma sample limit covers width*height, or the
        /// highest level when none does.
        /// </summary>
        private static int LevelFor(int width, int height) {
            // The multiply is done in long so large dimensions cannot overflow int; a 4000 x 3000
            // picture gives 12,000,000 samples and level 180.
            long samples = (long)width * height;
            for (int index = 0; index < LevelIdcs.Length; index++) {
                if (samples <= LevelMaxLumaSamples[index])
                    return LevelIdcs[index];
            }
            return LevelIdcs[LevelIdcs.Length - 1];
        }

        /// <summary>
        /// Tile-row cap for <see cref="Level"/>; 1 for a level the table does not list.
        /// </summary>
        public int MaxTileRows {
            get {
                int level = Level;
                for (int index = 0; index < LevelIdcs.Length; index++) {
                    if (LevelIdcs[index] == level)
                        return LevelMaxTileRows[index];
                }
                // A declared LevelIdc missing from the table falls back to a single tile row.
                return 1;
            }
        }

        public int Width;
        public int Height;
        public int BitDepth = 8;
        public int ChromaFormat = 1;
        public bool Sao;
        public int Qp = 26;

        public int Log2CtbSize = 6;
        public int Log2MinCbSize = 3;
        public int Log2MinTrafoSize = 2;
        public int Log2MaxTrafoSize = 5;
        public int MaxTransformHierarchyDepthIntra = 3;
        public bool StrongIntraSmoothing = true;
        /// <summary>The largest CU size coding decisions may actually produce.</summary>
        public int Log2MaxCodingBlockUsed = 5;
        /// <summary>The smallest CU size coding decisions may actually produce.</summary>
        public int Log2MinCodingBlockUsed = 3;
        public bool Deblocking = true;
        public int TileRows = 1;
        public int TileColumns = 1;
        /// <summary>
        /// Colour description of the intended image, for <c>colr nclx</c> and the SPS VUI:
        /// BT.709 primaries, sRGB transfer, BT.601 matrix, full range.
        /// </summary>
        public int ColourPrimaries = 1;
        public int TransferCharacteristics = 13;
        public int MatrixCoefficients = 6;
        public bool FullRange = true;
        public int ProfileIdc = 3;
        /// <summary>0 makes the encoder pick the ordinary level for the coded size.</summary>
        public int LevelIdc;

        public int CtbSize { get { return 1 << Log2CtbSize; } }
        public int MinCbSize { get { return 1 << Log2MinCbSize; } }

        /// <summary>The picture rounded up to whole minimum coding blocks.</summary>
        public int CodedWidth { get { return RoundUp(Width, MinCbSize); } }
        public int CodedHeight { get { return RoundUp(Height, MinCbSize); } }

        public int WidthInCtbs { get { return (CodedWidth + CtbSize - 1) / CtbSize; } }
        public int HeightInCtbs { get { return (CodedHeight + CtbSize - 1) / CtbSize; } }
        public int CtbCount { get { return WidthInCtbs * HeightInCtbs; } }

        public int SubWidthC {
            // Chroma formats 1 and 2 halve the width; only format 1 halves the height too.
            get { return ChromaFormat == 1 || ChromaFormat == 2 ? 2 : 1; }
        }

        public int SubHeightC {
            get { return ChromaFormat == 1 ? 2 : 1; }
        }

        public bool IsMonochrome { get { return ChromaFormat == 0; } }

        private static int RoundUp(int value, int multiple) {
            return (value + multiple - 1) / multiple * multiple;
        }
    }
}

/*
 * Parses HEVC parameter-set and slice-header syntax from a bit reader into objects that later
 * decoding reads. SequenceParameterSet.Parse drives most of it: it calls ProfileTierLevel.Parse,
 * then ScalingListData.Parse or one of its factories, then ShortTermRefPicSet.Parse once per set
 * in coding order. It skips the VUI and HRD fields it does not keep, and it finishes by computing
 * derived sizes and checking them. SliceHeader.Parse opens a NAL payload and looks up the PPS and
 * its SPS in a store, so those sets must be stored before their slices are parsed. It rejects
 * predicted slices and long-term references, and it records the byte where the slice data begins.
 * Scaling lists are expanded up front, so each block position has its own factor.
 */
using System;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    // The scaling lists of an HEVC stream, expanded to one factor per sample position of each block size.
    internal sealed class ScalingListData
    {
        /// <summary>
        /// Side length in samples for each sizeId from 0 to 3. GetFactor, Expand and FillDefault
        /// all index the factor arrays with it, so sizeId must stay in 0 to 3.
        /// </summary>
        private static readonly int[] SizeOf = new int[] { 4, 8, 16, 32 };

        /// <summary>
        /// The default intra list, laid out as an 8x8 matrix in row-major order. FillDefault reads
        /// it with x + y * 8 rather than through the diagonal scan, and upsamples it for 16x16 and
        /// 32x32.
        /// </summary>
        private static readonly byte[] DefaultIntra8x8 = new byte[]
        {
            16, 16, 16, 16, 17, 18, 21, 24,
            16, 16, 16, 16, 17, 19, 22, 25,
            16, 16, 17, 18, 20, 22, 25, 29,
            16, 16, 18, 21, 24, 27, 31, 36,
            17, 17, 20, 24, 30, 35, 41, 47,
            18, 19, 22, 27, 35, 44, 54, 65,
            21, 22, 25, 31, 41, 54, 70, 88,
            24, 25, 29, 36, 47, 65, 88, 115
        };

        /// <summary>
        /// The inter counterpart of the table above, which FillDefault uses for matrixId 3 to 5.
        /// </summary>
        private static readonly byte[] DefaultInter8x8 = new byte[]
        {
            16, 16, 16, 16, 17, 18, 20, 24,
            16, 16, 16, 17, 18, 20, 24, 25,
            16, 16, 17, 18, 20, 24, 25, 28,
            16, 17, 18, 20, 24, 25, 28, 33,
            17, 18, 20, 24, 25, 28, 33, 41,
            18, 20, 24, 25, 28, 33, 41, 54,
            20, 24, 25, 28, 33, 41, 54, 71,
            24, 25, 28, 33, 41, 54, 71, 91
        };

        /// <summary>
        /// Column and row of each position in up-right diagonal scan order: entry i of a coded list
        /// lands at (X[i], Y[i]). The static constructor fills these tables once.
        /// </summary>
        private static readonly byte[] DiagonalScan4X = new byte[16];
        private static readonly byte[] DiagonalScan4Y = new byte[16];
        private static readonly byte[] DiagonalScan8X = new byte[64];
        private static readonly byte[] DiagonalScan8Y = new byte[64];

        /// <summary>
        /// Indexed [sizeId][matrixId]; each entry is a row-major array of size * size factors.
        /// Every instance allocates all 4 by 6 arrays, including 32x32 chroma matrices that the
        /// stream never codes.
        /// </summary>
        private readonly byte[][][] _factors = new byte[4][][];

        static ScalingListData()
        {
            // Expand reads these tables, and the static constructor guarantees they are built
            // before any instance exists.
            BuildDiagonalScan(4, DiagonalScan4X, DiagonalScan4Y);
            BuildDiagonalScan(8, DiagonalScan8X, DiagonalScan8Y);
        }

        /// <summary>
        /// Leaves every factor at zero. Only the factory methods create instances, and each one
        /// fills every matrix it returns.
        /// </summary>
        private ScalingListData()
        {
            for (int sizeId = 0; sizeId < 4; sizeId++)
            {
                _factors[sizeId] = new byte[6][];
                int size = SizeOf[sizeId];
                for (int matrixId = 0; matrixId < 6; matrixId++)
                {
                    _factors[sizeId][matrixId] = new byte[size * size];
                }
            }
        }

        public int GetFactor(int sizeId, int matrixId, int x, int y)
        {
            // Row-major lookup. For sizeId 1 (8x8), x = 3 and y = 2 read index 3 + 2 * 8 = 19.
            return _factors[sizeId][matrixId][x + y * SizeOf[sizeId]];
        }

        /// <summary>
        /// Gives every position the factor 16. ComputeDerivedValues uses this list when the SPS
        /// disables scaling lists.
        /// </summary>
        public static ScalingListData CreateFlat()
        {
            ScalingListData result = new ScalingListData();
            for (int sizeId = 0; sizeId < 4; sizeId++)
            {
                for (int matrixId = 0; matrixId < 6; matrixId++)
                {
                    for (int i = 0; i < result._factors[sizeId][matrixId].Length; i++)
                    {
                        result._factors[sizeId][matrixId][i] = 16;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Used when scaling lists are enabled but the SPS codes none. It fills every sizeId and
        /// matrixId pair, 32x32 chroma included, so no derivation step has to follow.
        /// </summary>
        public static ScalingListData CreateDefault()
        {
            ScalingListData result = new ScalingListData();
            for (int sizeId = 0; sizeId < 4; sizeId++)
            {
                for (int matrixId = 0; matrixId < 6; matrixId++)
                {
                    result.FillDefault(sizeId, matrixId);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads scaling_list_data in sizeId-major order. A predicted list copies one already
        /// filled at the same size, and the 32x32 chroma lists are derived from the 16x16 ones only
        /// after everything has been read.
        /// </summary>
        public static ScalingListData Parse(HevcBitReader reader)
        {
            ScalingListData result = new ScalingListData();
            // A scratch list reused for each explicitly coded matrix. Only the first count entries
            // are written, and Expand reads exactly 16 of them for 4x4 and 64 otherwise, which
            // matches count.
            int[] coefficients = new int[64];
            for (int sizeId = 0; sizeId < 4; sizeId++)
            {
                // At 32x32 only matrixId 0 and 3 are coded, so the loop steps by 3 at that size.
                for (int matrixId = 0; matrixId < 6; matrixId += sizeId == 3 ? 3 : 1)
                {
                    // A clear flag means the list is not coded; it is taken from the defaults or
                    // from an earlier matrix.
                    if (!reader.ReadFlag())
                    {
                        // A delta of 0 selects the default list. Otherwise the delta counts back
                        // over coded matrices, scaled by 3 at 32x32: for example, sizeId 3,
                        // matrixId 3 and delta 1 give referenceId 0.
                        int predMatrixIdDelta = reader.ReadUnsignedExpGolomb();
                        if (predMatrixIdDelta == 0)
                        {
                            result.FillDefault(sizeId, matrixId);
                        }
                        else
                        {
                            int referenceId = matrixId - predMatrixIdDelta * (sizeId == 3 ? 3 : 1);
                            result.CopyFrom(sizeId, matrixId, referenceId);
                        }
                    }
                    else
                    {
                        // Gives 16 coefficients for 4x4 (1 << 4) and caps the larger sizes at 64,
                        // because 16x16 and 32x32 lists are coded at 8x8 resolution and then
                        // upsampled.
                        int count = Math.Min(64, 1 << (4 + (sizeId << 1)));
                        int nextCoefficient = 8;
                        int dc = 8;
                        // Only 16x16 and 32x32 carry a separate DC value. It is coded as an offset
                        // from 8 and also seeds the delta chain.
                        if (sizeId > 1)
                        {
                            dc = reader.ReadSignedExpGolomb() + 8;
                            nextCoefficient = dc;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            int delta = reader.ReadSignedExpGolomb();
                            // Adding 256 before the modulo wraps small negative steps into the
                            // byte range. Example: starting from 8, a delta of -10 gives (8 - 10 +
                            // 256) % 256 = 254.
                            nextCoefficient = (nextCoefficient + delta + 256) % 256;
                            coefficients[i] = nextCoefficient;
                        }
                        // Expand moves the list from scan order into positions. For sizes above
                        // 8x8, the DC value then overwrites position 0.
                        result.Expand(sizeId, matrixId, coefficients, dc);
                    }
                }
            }
            // Runs after every list has been read, so the 16x16 sources it copies from are final.
            result.DeriveChroma32x32();
            return result;
        }

        // The 32x32 chroma matrices are not coded; they follow the 16x16 lists of the same matrixId.
        private void DeriveChroma32x32()
        {
            // Visits matrixId 1, 2, 4 and 5; matrixId 0 and 3 are the coded 32x32 luma lists.
            for (int matrixId = 1; matrixId < 6; matrixId++)
            {
                if (matrixId == 3)
                {
                    continue;
                }
                byte[] source = _factors[2][matrixId];
                byte[] target = _factors[3][matrixId];
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        // Each 4x4 area of the 32x32 target takes a single entry of the 16x16
                        // source.
                        target[x + y * 32] = source[(x / 4) * 2 + 1 + (y / 4) * 2 * 16];
                    }
                }
                // Position 0 takes the 16x16 list's DC factor, which Expand or FillDefault stored
                // at source[0].
                target[0] = source[0];
            }
        }

        /// <summary>
        /// Places a coded list, given in diagonal scan order, into the row-major factors. For 4x4,
        /// each of the 16 entries fills one position; otherwise the 64 entries form an 8x8 matrix
        /// that is upsampled by a ratio of 1, 2 or 4.
        /// </summary>
        private void Expand(int sizeId, int matrixId, int[] list, int dc)
        {
            int size = SizeOf[sizeId];
            byte[] factors = _factors[sizeId][matrixId];
            if (sizeId == 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    int x = DiagonalScan4X[i];
                    int y = DiagonalScan4Y[i];
                    factors[x + y * 4] = (byte)list[i];
                }
                return;
            }
            // Example: 16x16 gives ratio 2, so the list entry at scan position (x, y) fills the
            // 2x2 block whose top-left corner is (2x, 2y).
            int ratio = size / 8;
            for (int i = 0; i < 64; i++)
            {
                int x = DiagonalScan8X[i];
                int y = DiagonalScan8Y[i];
                byte value = (byte)list[i];
                for (int dy = 0; dy < ratio; dy++)
                {
                    for (int dx = 0; dx < ratio; dx++)
                    {
                        factors[x * ratio + dx + (y * ratio + dy) * size] = value;
                    }
                }
            }
            // The DC value replaces the top-left factor, which the upsampling had just filled from
            // list[0].
            if (sizeId > 1)
            {
                factors[0] = (byte)dc;
            }
        }

        /// <summary>
        /// Copies a whole matrix of the same size, DC included. The reference has to be filled
        /// already, which the coding order in Parse gives for backward references.
        /// </summary>
        private void CopyFrom(int sizeId, int matrixId, int referenceId)
        {
            // An out-of-range reference gets the default list instead of raising an exception.
            if (referenceId < 0 || referenceId > 5)
            {
                FillDefault(sizeId, matrixId);
                return;
            }
            Array.Copy(_factors[sizeId][referenceId], _factors[sizeId][matrixId], _factors[sizeId][matrixId].Length);
        }

        /// <summary>
        /// 4x4 defaults are flat 16. Larger sizes upsample the 8x8 intra table (matrixId 0 to 2) or
        /// the inter table (3 to 5), and 16x16 and 32x32 get a DC of 16.
        /// </summary>
        private void FillDefault(int sizeId, int matrixId)
        {
            int size = SizeOf[sizeId];
            byte[] factors = _factors[sizeId][matrixId];
            if (sizeId == 0)
            {
                for (int i = 0; i < 16; i++)
                {
                    factors[i] = 16;
                }
                return;
            }
            byte[] defaults = matrixId < 3 ? DefaultIntra8x8 : DefaultInter8x8;
            int ratio = size / 8;
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    byte value = defaults[x + y * 8];
                    for (int dy = 0; dy < ratio; dy++)
                    {
                        for (int dx = 0; dx < ratio; dx++)
                        {
                            factors[x * ratio + dx + (y * ratio + dy) * size] = value;
                        }
                    }
                }
            }
            if (sizeId > 1)
            {
                factors[0] = 16;
            }
        }

        // Fills the up-right diagonal scan order of a square block.
        internal static void BuildDiagonalScan(int size, byte[] xs, byte[] ys)
        {
            // Walks each anti-diagonal x + y = d from its bottom-left end (0, d) up to the
            // top-right, until size * size positions are recorded. For size 4 the order starts
            // (0,0), (0,1), (1,0), (0,2), (1,1), (2,0).
            int index = 0;
            int x = 0;
            int y = 0;
            while (index < size * size)
            {
                while (y >= 0)
                {
                    // Diagonals past the main anti-diagonal start below the block, so their first
                    // positions are skipped; for size 4 the last diagonal, d = 6, records only
                    // (3,3).
                    if (x < size && y < size)
                    {
                        xs[index] = (byte)x;
                        ys[index] = (byte)y;
                        index++;
                    }
                    y--;
                    x++;
                }
                // The inner loop leaves x = d + 1 and y = -1, so the next diagonal starts at (0, d
                // + 1).
                y = x;
                x = 0;
            }
        }
    }

    // The general profile, tier and level of a stream; sub-layer information is skipped.
    internal sealed class ProfileTierLevel
    {
        public int GeneralProfileSpace;
        public bool GeneralTierFlag;
        public int GeneralProfileIdc;
        public int GeneralLevelIdc;
        public bool[] GeneralProfileCompatibility = new bool[32];

        public bool IsRangeExtension
        {
            get
            {
                // True for general profile indicator 4, whether it is set directly or through its
                // compatibility flag.
                return GeneralProfileIdc == 4 || GeneralProfileCompatibility[4];
            }
        }

        /// <summary>
        /// Reads profile_tier_level in bitstream order and keeps only the general fields. Each
        /// sub-layer's fields are skipped by fixed bit counts, so the reader ends exactly after the
        /// structure.
        /// </summary>
        public static ProfileTierLevel Parse(HevcBitReader reader, bool profilePresent, int maxSubLayersMinus1)
        {
            ProfileTierLevel result = new ProfileTierLevel();
            if (profilePresent)
            {
                result.GeneralProfileSpace = (int)reader.ReadBits(2);
                result.GeneralTierFlag = reader.ReadFlag();
                result.GeneralProfileIdc = (int)reader.ReadBits(5);
                for (int i = 0; i < 32; i++)
                {
                    result.GeneralProfileCompatibility[i] = reader.ReadFlag();
                }
                // The 4 source flags, then 43 bits of constraint flags, then 1 more bit, complete
                // the 48 bits that follow the compatibility flags.
                reader.SkipBits(4);
                reader.SkipBits(43);
                reader.SkipBits(1);
            }
            result.GeneralLevelIdc = (int)reader.ReadBits(8);
            // One entry per sub-layer above the lowest. When maxSubLayersMinus1 is 0 these arrays
            // are empty and both later loops read nothing.
            bool[] subLayerProfilePresent = new bool[maxSubLayersMinus1];
            bool[] subLayerLevelPresent = new bool[maxSubLayersMinus1];
            for (int i = 0; i < maxSubLayersMinus1; i++)
            {
                subLayerProfilePresent[i] = reader.ReadFlag();
                subLayerLevelPresent[i] = reader.ReadFlag();
            }
            if (maxSubLayersMinus1 > 0)
            {
                // Pads the flag pairs out to eight entries: with 3 sub-layers above the lowest, (8
                // - 3) * 2 = 10 bits are skipped. The SPS reads this count from 3 bits, so it is
                // at most 7 and the skip stays positive.
                reader.SkipBits((8 - maxSubLayersMinus1) * 2);
            }
            for (int i = 0; i < maxSubLayersMinus1; i++)
            {
                if (subLayerProfilePresent[i])
                {
                    // 88 bits of sub-layer profile fields, then 8 bits of level; each is present
                    // only when its own flag was set.
                    reader.SkipBits(88);
                }
                if (subLayerLevelPresent[i])
                {
                    reader.SkipBits(8);
                }
            }
            return result;
        }
    }

    // A sequence parameter set with the values derived from it.
    internal sealed class SequenceParameterSet
    {
        public int Id;
        public int VpsId;
        public int MaxSubLayersMinus1;
        public ProfileTierLevel Ptl;
        public int ChromaFormatIdc;
        public bool SeparateColourPlaneFlag;
        public int PicWidthInLumaSamples;
        public int PicHeightInLumaSamples;
        public int ConfWinLeftOffset;
        public int ConfWinRightOffset;
        public int ConfWinTopOffset;
        public int ConfWinBottomOffset;
        public int BitDepthY;
        public int BitDepthC;
        public int Log2MaxPicOrderCntLsb;
        public int Log2MinCbSizeY;
        public int Log2CtbSizeY;
        public int Log2MinTrafoSize;
        public int Log2MaxTrafoSize;
        public int MaxTransformHierarchyDepthInter;
        public int MaxTransformHierarchyDepthIntra;
        public bool ScalingListEnabled;
        /// <summary>
        /// Stays null while Parse reads a stream with scaling lists disabled, until
        /// ComputeDerivedValues gives it the flat list. An SPS returned by Parse always has it set.
        /// </summary>
        public ScalingListData ScalingList;
        public bool AmpEnabled;
        public bool SampleAdaptiveOffsetEnabled;
        public bool PcmEnabled;
        public int PcmBitDepthY;
        public int PcmBitDepthC;
        public int Log2MinPcmCbSizeY;
        public int Log2MaxPcmCbSizeY;
        public bool PcmLoopFilterDisabled;
        public bool LongTermRefPicsPresent;
        public bool TemporalMvpEnabled;
        public bool StrongIntraSmoothingEnabled;
        public bool HasVideoSignalType;
        public bool VideoFullRange;
        public bool HasColourDescription;
        public bool TransformSkipRotationEnabled;
        public bool TransformSkipContextEnabled;
        public bool ImplicitRdpcmEnabled;
        public bool ExplicitRdpcmEnabled;
        public bool ExtendedPrecisionProcessing;
        public bool IntraSmoothingDisabled;
        public bool HighPrecisionOffsetsEnabled;
        public bool PersistentRiceAdaptationEnabled;
        public bool CabacBypassAlignmentEnabled;
        public int CtbSizeY;
        public int MinCbSizeY;
        public int PicWidthInCtbsY;
        public int PicHeightInCtbsY;
        public int PicSizeInCtbsY;
        public int PicWidthInMinCbsY;
        public int PicHeightInMinCbsY;
        /// <summary>
        /// Filled by Parse in coding order; slice headers index into it and predict from it.
        /// </summary>
        public ShortTermRefPicSet[] ShortTermRefPicSets = new ShortTermRefPicSet[0];
        /// <summary>
        /// 2 is the "unspecified" code for these colour fields. It stays unless the VUI carries a
        /// colour description.
        /// </summary>
        public int ColourPrimaries = 2;
        public int TransferCharacteristics = 2;
        public int MatrixCoefficients = 2;

        public int MinTbLog2SizeY
        {
            get
            {
                return Log2MinTrafoSize;
            }
        }

        public int SubWidthC
        {
            get
            {
                // Returns 2 for 4:2:0 (1) and 4:2:2 (2); returns 1 for monochrome and 4:4:4.
                if (ChromaFormatIdc != 1 && ChromaFormatIdc != 2)
                {
                    return 1;
                }
                return 2;
            }
        }

        public int SubHeightC
        {
            get
            {
                // Only 4:2:0 halves the chroma height.
                if (ChromaFormatIdc != 1)
                {
                    return 1;
                }
                return 2;
            }
        }

        public bool IsMonochrome
        {
            get
            {
                return ChromaFormatIdc == 0;
            }
        }

        public int QpBdOffsetY
        {
            get
            {
                // Example: 10-bit luma gives 6 * 2 = 12, and 8-bit gives 0.
                return 6 * (BitDepthY - 8);
            }
        }

        public int QpBdOffsetC
        {
            get
            {
                return 6 * (BitDepthC - 8);
            }
        }

        public int CroppedWidth
        {
            get
            {
                // Conformance window offsets count chroma samples, so they are scaled. Example:
                // 4:2:0 at 1920 wide with a right offset of 4 gives 1920 - 2 * 4 = 1912.
                return PicWidthInLumaSamples - SubWidthC * (ConfWinLeftOffset + ConfWinRightOffset);
            }
        }

        public int CroppedHeight
        {
            get
            {
                // Example: 4:2:0 at 1088 high with a bottom offset of 4 gives 1088 - 8 = 1080.
                return PicHeightInLumaSamples - SubHeightC * (ConfWinTopOffset + ConfWinBottomOffset);
            }
        }

        /// <summary>
        /// Reads the SPS fields in bitstream order, starting at the VPS id, so every read relies on
        /// the earlier ones consuming exactly their bits. It rejects separate colour planes and the
        /// multilayer, 3D and screen-content extensions.
        /// </summary>
        public static SequenceParameterSet Parse(HevcBitReader reader)
        {
            SequenceParameterSet sps = new SequenceParameterSet();
            sps.VpsId = (int)reader.ReadBits(4);
            sps.MaxSubLayersMinus1 = (int)reader.ReadBits(3);
            // The temporal id nesting flag, read only to advance the reader.
            reader.ReadFlag();
            sps.Ptl = ProfileTierLevel.Parse(reader, true, sps.MaxSubLayersMinus1);
            sps.Id = reader.ReadUnsignedExpGolomb();
            sps.ChromaFormatIdc = reader.ReadUnsignedExpGolomb();
            // The separate colour plane flag exists only for 4:4:4. Rejecting it here means slice
            // headers never have to read a colour plane id.
            if (sps.ChromaFormatIdc == 3)
            {
                sps.SeparateColourPlaneFlag = reader.ReadFlag();
            }
            if (sps.SeparateColourPlaneFlag)
            {
                throw new HeifFormatException("Separately coded colour planes are not supported.");
            }
            sps.PicWidthInLumaSamples = reader.ReadUnsignedExpGolomb();
            sps.PicHeightInLumaSamples = reader.ReadUnsignedExpGolomb();
            if (reader.ReadFlag())
            {
                sps.ConfWinLeftOffset = reader.ReadUnsignedExpGolomb();
                sps.ConfWinRightOffset = reader.ReadUnsignedExpGolomb();
                sps.ConfWinTopOffset = reader.ReadUnsignedExpGolomb();
                sps.ConfWinBottomOffset = reader.ReadUnsignedExpGolomb();
            }
            sps.BitDepthY = reader.ReadUnsignedExpGolomb() + 8;
            sps.BitDepthC = reader.ReadUnsignedExpGolomb() + 8;
            sps.Log2MaxPicOrderCntLsb = reader.ReadUnsignedExpGolomb() + 4;
            // The ordering-info flag is read in the loop initializer. If it is set, every
            // sub-layer from 0 to the maximum carries three values; otherwise only the highest
            // does. All of these values are discarded.
            for (int i = reader.ReadFlag() ? 0 : sps.MaxSubLayersMinus1; i <= sps.MaxSubLayersMinus1; i++)
            {
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
            }
            // Sizes are coded as offsets: the minimum CB is at least 8 (log2 3), the CTB is the
            // minimum CB plus a difference, and the minimum transform starts at log2 2.
            sps.Log2MinCbSizeY = reader.ReadUnsignedExpGolomb() + 3;
            sps.Log2CtbSizeY = sps.Log2MinCbSizeY + reader.ReadUnsignedExpGolomb();
            sps.Log2MinTrafoSize = reader.ReadUnsignedExpGolomb() + 2;
            sps.Log2MaxTrafoSize = sps.Log2MinTrafoSize + reader.ReadUnsignedExpGolomb();
            sps.MaxTransformHierarchyDepthInter = reader.ReadUnsignedExpGolomb();
            sps.MaxTransformHierarchyDepthIntra = reader.ReadUnsignedExpGolomb();
            sps.ScalingListEnabled = reader.ReadFlag();
            if (sps.ScalingListEnabled)
            {
                // With the data-present flag set, the lists come from the stream; otherwise the
                // default lists apply.
                sps.ScalingList = reader.ReadFlag() ? ScalingListData.Parse(reader) : ScalingListData.CreateDefault();
            }
            sps.AmpEnabled = reader.ReadFlag();
            sps.SampleAdaptiveOffsetEnabled = reader.ReadFlag();
            sps.PcmEnabled = reader.ReadFlag();
            if (sps.PcmEnabled)
            {
                // Each PCM bit depth is coded minus 1 in 4 bits, giving a range of 1 to 16.
                sps.PcmBitDepthY = (int)reader.ReadBits(4) + 1;
                sps.PcmBitDepthC = (int)reader.ReadBits(4) + 1;
                sps.Log2MinPcmCbSizeY = reader.ReadUnsignedExpGolomb() + 3;
                sps.Log2MaxPcmCbSizeY = sps.Log2MinPcmCbSizeY + reader.ReadUnsignedExpGolomb();
                sps.PcmLoopFilterDisabled = reader.ReadFlag();
            }
            int numShortTermRefPicSets = reader.ReadUnsignedExpGolomb();
            // Checked before allocating, so a corrupt count never sizes the array.
            if (numShortTermRefPicSets < 0 || numShortTermRefPicSets > 64)
            {
                throw new HeifFormatException("The sequence parameter set declares " + numShortTermRefPicSets.ToString() + " reference picture sets; HEVC allows at most 64.");
            }
            sps.ShortTermRefPicSets = new ShortTermRefPicSet[numShortTermRefPicSets];
            for (int i = 0; i < numShortTermRefPicSets; i++)
            {
                // Each set receives the array that holds the earlier sets, because prediction
                // refers back to them. The index stays below the total, so no set here reads a
                // delta index.
                sps.ShortTermRefPicSets[i] = ShortTermRefPicSet.Parse(reader, sps.ShortTermRefPicSets, i, numShortTermRefPicSets);
            }
            sps.LongTermRefPicsPresent = reader.ReadFlag();
            if (sps.LongTermRefPicsPresent)
            {
                // Long-term POC LSBs and their used flags are skipped. Slice headers reject any
                // stream that sets this flag.
                int numLongTermRefPics = reader.ReadUnsignedExpGolomb();
                for (int i = 0; i < numLongTermRefPics; i++)
                {
                    reader.SkipBits(sps.Log2MaxPicOrderCntLsb);
                    reader.ReadFlag();
                }
            }
            sps.TemporalMvpEnabled = reader.ReadFlag();
            sps.StrongIntraSmoothingEnabled = reader.ReadFlag();
            if (reader.ReadFlag())
            {
                ReadVuiParameters(reader, sps);
            }
            // The extension-present flag is followed by four extension flags and 4 further bits of
            // flags.
            if (reader.ReadFlag())
            {
                bool rangeExtension = reader.ReadFlag();
                bool multilayerExtension = reader.ReadFlag();
                bool extension3d = reader.ReadFlag();
                bool sccExtension = reader.ReadFlag();
                reader.SkipBits(4);
                if (rangeExtension)
                {
                    sps.TransformSkipRotationEnabled = reader.ReadFlag();
                    sps.TransformSkipContextEnabled = reader.ReadFlag();
                    sps.ImplicitRdpcmEnabled = reader.ReadFlag();
                    sps.ExplicitRdpcmEnabled = reader.ReadFlag();
                    sps.ExtendedPrecisionProcessing = reader.ReadFlag();
                    sps.IntraSmoothingDisabled = reader.ReadFlag();
                    sps.HighPrecisionOffsetsEnabled = reader.ReadFlag();
                    sps.PersistentRiceAdaptationEnabled = reader.ReadFlag();
                    sps.CabacBypassAlignmentEnabled = reader.ReadFlag();
                }
                if (multilayerExtension | extension3d | sccExtension)
                {
                    throw new HeifFormatException("This stream uses an SPS extension (multilayer, 3D or screen content) that is not supported.");
                }
            }
            // Must come last: it reads the sizes parsed above and supplies the flat scaling list
            // when none was set.
            sps.ComputeDerivedValues();
            return sps;
        }

        private void ComputeDerivedValues()
        {
            CtbSizeY = 1 << Log2CtbSizeY;
            MinCbSizeY = 1 << Log2MinCbSizeY;
            // Ceiling division counts partial CTBs: 1000 samples with 64-sample CTBs give (1000 +
            // 63) / 64 = 16 columns. The minimum-CB counts below use floor division instead, so
            // 1000 / 8 = 125.
            PicWidthInCtbsY = (PicWidthInLumaSamples + CtbSizeY - 1) / CtbSizeY;
            PicHeightInCtbsY = (PicHeightInLumaSamples + CtbSizeY - 1) / CtbSizeY;
            PicSizeInCtbsY = PicWidthInCtbsY * PicHeightInCtbsY;
            PicWidthInMinCbsY = PicWidthInLumaSamples / MinCbSizeY;
            PicHeightInMinCbsY = PicHeightInLumaSamples / MinCbSizeY;
            if (ScalingList == null)
            {
                ScalingList = ScalingListData.CreateFlat();
            }
            if (PicWidthInLumaSamples <= 0 || PicHeightInLumaSamples <= 0)
            {
                throw new HeifFormatException("The sequence parameter set gives an empty picture size.");
            }
            // Limits CTBs to 16, 32 or 64 samples.
            if (Log2CtbSizeY < 4 || Log2CtbSizeY > 6)
            {
                throw new HeifFormatException("A coding tree block of " + CtbSizeY.ToString() + " samples is outside the range HEVC allows.");
            }
        }

        // Keeps the colour information of the VUI and skips the rest.
        private static void ReadVuiParameters(HevcBitReader reader, SequenceParameterSet sps)
        {
            int maxSubLayersMinus1 = sps.MaxSubLayersMinus1;
            // An aspect ratio code of 255 is followed by a 16-bit width and height.
            // Short-circuiting means the 8-bit code is read only when the aspect ratio flag is
            // set.
            if (reader.ReadFlag() && reader.ReadBits(8) == 255u)
            {
                reader.SkipBits(32);
            }
            // When overscan info is present, the overscan-appropriate flag is read and discarded.
            if (reader.ReadFlag())
            {
                reader.ReadFlag();
            }
            // Skips the 3-bit video format, keeps the full-range flag, and reads the three 8-bit
            // colour codes only when a colour description follows.
            if (reader.ReadFlag())
            {
                sps.HasVideoSignalType = true;
                reader.SkipBits(3);
                sps.VideoFullRange = reader.ReadFlag();
                if (reader.ReadFlag())
                {
                    sps.HasColourDescription = true;
                    sps.ColourPrimaries = (int)reader.ReadBits(8);
                    sps.TransferCharacteristics = (int)reader.ReadBits(8);
                    sps.MatrixCoefficients = (int)reader.ReadBits(8);
                }
            }
            // Chroma sample locations for the top and bottom fields, both discarded.
            if (reader.ReadFlag())
            {
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
            }
            // The neutral chroma, field sequence and frame-field info flags.
            reader.SkipBits(3);
            // The default display window's four offsets are skipped, so CroppedWidth and
            // CroppedHeight reflect only the conformance window.
            if (reader.ReadFlag())
            {
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
            }
            // Timing info: a 32-bit units-per-tick and a 32-bit time scale, then an optional
            // POC-proportional value and optional HRD parameters.
            if (reader.ReadFlag())
            {
                reader.SkipBits(64);
                if (reader.ReadFlag())
                {
                    reader.ReadUnsignedExpGolomb();
                }
                if (reader.ReadFlag())
                {
                    SkipHrdParameters(reader, true, maxSubLayersMinus1);
                }
            }
            // Bitstream restrictions: three flags followed by five Exp-Golomb values.
            if (reader.ReadFlag())
            {
                reader.SkipBits(3);
                for (int i = 0; i < 5; i++)
                {
                    reader.ReadUnsignedExpGolomb();
                }
            }
        }

        /// <summary>
        /// Consumes hrd_parameters without keeping any values. The common part decides whether NAL
        /// and VCL sub-layer parameters follow and whether they carry sub-picture fields; when
        /// commonInfPresent is false, all three flags stay false.
        /// </summary>
        private static void SkipHrdParameters(HevcBitReader reader, bool commonInfPresent, int maxSubLayersMinus1)
        {
            bool nalHrdPresent = false;
            bool vclHrdPresent = false;
            bool subPicHrdPresent = false;
            if (commonInfPresent)
            {
                nalHrdPresent = reader.ReadFlag();
                vclHrdPresent = reader.ReadFlag();
                if (nalHrdPresent | vclHrdPresent)
                {
                    subPicHrdPresent = reader.ReadFlag();
                    if (subPicHrdPresent)
                    {
                        // An 8-bit tick divisor, a 5-bit length, 1 flag and another 5-bit length
                        // make 19 bits.
                        reader.SkipBits(19);
                    }
                    // The bit rate and CPB size scales, 4 bits each.
                    reader.SkipBits(8);
                    if (subPicHrdPresent)
                    {
                        reader.SkipBits(4);
                    }
                    // Three 5-bit length fields.
                    reader.SkipBits(15);
                }
            }
            for (int i = 0; i <= maxSubLayersMinus1; i++)
            {
                // The within-CVS flag is read only when the general fixed-rate flag is clear; a
                // set general flag implies it.
                bool fixedPicRateWithinCvs = reader.ReadFlag() || reader.ReadFlag();
                bool lowDelayHrd = false;
                if (fixedPicRateWithinCvs)
                {
                    reader.ReadUnsignedExpGolomb();
                }
                else
                {
                    lowDelayHrd = reader.ReadFlag();
                }
                // Stays 1 when low delay is set, because the CPB count is coded only otherwise.
                int cpbCount = 1;
                if (!lowDelayHrd)
                {
                    cpbCount = reader.ReadUnsignedExpGolomb() + 1;
                }
                if (nalHrdPresent)
                {
                    SkipSubLayerHrd(reader, cpbCount, subPicHrdPresent);
                }
                if (vclHrdPresent)
                {
                    SkipSubLayerHrd(reader, cpbCount, subPicHrdPresent);
                }
            }
        }

        private static void SkipSubLayerHrd(HevcBitReader reader, int cpbCount, bool subPicHrd)
        {
            // For each CPB: the bit rate and size values, two more values when sub-picture
            // parameters are present, then the CBR flag.
            for (int i = 0; i < cpbCount; i++)
            {
                reader.ReadUnsignedExpGolomb();
                reader.ReadUnsignedExpGolomb();
                if (subPicHrd)
                {
                    reader.ReadUnsignedExpGolomb();
                    reader.ReadUnsignedExpGolomb();
                }
                reader.ReadFlag();
            }
        }
    }

    // A short-term reference picture set, coded explicitly or predicted from an earlier set.
    internal sealed class ShortTermRefPicSet
    {
        public int NumNegativePics;
        public int NumPositivePics;
        /// <summary>
        /// Deltas are relative to the current picture. S0 holds negative deltas from nearest to
        /// farthest, and S1 holds positive deltas from nearest upward.
        /// </summary>
        public int[] DeltaPocS0 = new int[0];
        public int[] DeltaPocS1 = new int[0];
        public bool[] UsedByCurrPicS0 = new bool[0];
        public bool[] UsedByCurrPicS1 = new bool[0];

        public int NumDeltaPocs
        {
            get
            {
                return NumNegativePics + NumPositivePics;
            }
        }

        /// <summary>
        /// index is the set's position. An index equal to totalCount marks a set coded in a slice
        /// header, the only case that reads a delta index. sets must hold every earlier set,
        /// because prediction copies from one of them.
        /// </summary>
        public static ShortTermRefPicSet Parse(HevcBitReader reader, ShortTermRefPicSet[] sets, int index, int totalCount)
        {
            ShortTermRefPicSet result = new ShortTermRefPicSet();
            // Set 0 cannot be predicted, so its prediction flag is absent.
            bool interRefPicSetPrediction = index != 0 && reader.ReadFlag();
            if (!interRefPicSetPrediction)
            {
                result.NumNegativePics = reader.ReadUnsignedExpGolomb();
                result.NumPositivePics = reader.ReadUnsignedExpGolomb();
                if (result.NumNegativePics < 0 || result.NumNegativePics > 16 || result.NumPositivePics < 0 || result.NumPositivePics > 16)
                {
                    throw new HeifFormatException("A reference picture set lists more pictures than the decoded picture buffer can hold.");
                }
                result.DeltaPocS0 = new int[result.NumNegativePics];
                result.UsedByCurrPicS0 = new bool[result.NumNegativePics];
                result.DeltaPocS1 = new int[result.NumPositivePics];
                result.UsedByCurrPicS1 = new bool[result.NumPositivePics];
                int poc = 0;
                for (int i = 0; i < result.NumNegativePics; i++)
                {
                    // Gaps are coded minus 1 and accumulate: coded gaps of 0 then 1 give -1 then
                    // -3.
                    poc -= reader.ReadUnsignedExpGolomb() + 1;
                    result.DeltaPocS0[i] = poc;
                    result.UsedByCurrPicS0[i] = reader.ReadFlag();
                }
                poc = 0;
                for (int i = 0; i < result.NumPositivePics; i++)
                {
                    poc += reader.ReadUnsignedExpGolomb() + 1;
                    result.DeltaPocS1[i] = poc;
                    result.UsedByCurrPicS1[i] = reader.ReadFlag();
                }
                return result;
            }
            // Sets inside the SPS always predict from the immediately previous set.
            int deltaIdx = index == totalCount ? reader.ReadUnsignedExpGolomb() + 1 : 1;
            int referenceIndex = index - deltaIdx;
            if (referenceIndex < 0 || referenceIndex >= sets.Length || sets[referenceIndex] == null)
            {
                throw new HeifFormatException("A reference picture set predicts from set " + referenceIndex.ToString() + ", which does not exist.");
            }
            ShortTermRefPicSet reference = sets[referenceIndex];
            // The sign flag comes first, then the magnitude minus 1: a set sign with a coded
            // magnitude of 1 gives -2.
            int deltaRps = (reader.ReadFlag() ? -1 : 1) * (reader.ReadUnsignedExpGolomb() + 1);
            int referenceCount = reference.NumDeltaPocs;
            // One entry per reference delta, plus a final entry for deltaRps itself.
            bool[] usedByCurrPic = new bool[referenceCount + 1];
            bool[] useDelta = new bool[referenceCount + 1];
            for (int i = 0; i <= referenceCount; i++)
            {
                usedByCurrPic[i] = reader.ReadFlag();
                // use_delta is coded only when the used flag is clear; otherwise it is taken as
                // true.
                useDelta[i] = usedByCurrPic[i] || reader.ReadFlag();
            }
            // Sized referenceCount + 1, the most entries either list can receive, and trimmed at
            // the end.
            int[] negativePocs = new int[referenceCount + 1];
            bool[] negativeUsed = new bool[referenceCount + 1];
            int[] positivePocs = new int[referenceCount + 1];
            bool[] positiveUsed = new bool[referenceCount + 1];
            int negativeCount = 0;
            // Builds the negative list from the reference's positives (farthest first, shifted by
            // deltaRps), then deltaRps itself, then the reference's negatives (nearest first).
            // With sorted inputs, S0 stays ordered from nearest to farthest. Example: reference S0
            // = {-1}, S1 empty, deltaRps = -1, all flags set gives S0 = {-1, -2}.
            for (int i = reference.NumPositivePics - 1; i >= 0; i--)
            {
                int deltaPoc = reference.DeltaPocS1[i] + deltaRps;
                if (deltaPoc < 0 && useDelta[reference.NumNegativePics + i])
                {
                    negativePocs[negativeCount] = deltaPoc;
                    negativeUsed[negativeCount++] = usedByCurrPic[reference.NumNegativePics + i];
                }
            }
            if (deltaRps < 0 && useDelta[referenceCount])
            {
                negativePocs[negativeCount] = deltaRps;
                negativeUsed[negativeCount++] = usedByCurrPic[referenceCount];
            }
            for (int i = 0; i < reference.NumNegativePics; i++)
            {
                int deltaPoc = reference.DeltaPocS0[i] + deltaRps;
                if (deltaPoc < 0 && useDelta[i])
                {
                    negativePocs[negativeCount] = deltaPoc;
                    negativeUsed[negativeCount++] = usedByCurrPic[i];
                }
            }
            int positiveCount = 0;
            // The positive list mirrors this: reversed shifted negatives, then deltaRps, then
            // shifted positives. A shifted delta of exactly 0 enters neither list.
            for (int i = reference.NumNegativePics - 1; i >= 0; i--)
            {
                int deltaPoc = reference.DeltaPocS0[i] + deltaRps;
                if (deltaPoc > 0 && useDelta[i])
                {
                    positivePocs[positiveCount] = deltaPoc;
                    positiveUsed[positiveCount++] = usedByCurrPic[i];
                }
            }
            if (deltaRps > 0 && useDelta[referenceCount])
            {
                positivePocs[positiveCount] = deltaRps;
                positiveUsed[positiveCount++] = usedByCurrPic[referenceCount];
            }
            for (int i = 0; i < reference.NumPositivePics; i++)
            {
                int deltaPoc = reference.DeltaPocS1[i] + deltaRps;
                if (deltaPoc > 0 && useDelta[reference.NumNegativePics + i])
                {
                    positivePocs[positiveCount] = deltaPoc;
                    positiveUsed[positiveCount++] = usedByCurrPic[reference.NumNegativePics + i];
                }
            }
            result.NumNegativePics = negativeCount;
            result.NumPositivePics = positiveCount;
            result.DeltaPocS0 = Trim<int>(negativePocs, negativeCount);
            result.UsedByCurrPicS0 = Trim<bool>(negativeUsed, negativeCount);
            result.DeltaPocS1 = Trim<int>(positivePocs, positiveCount);
            result.UsedByCurrPicS1 = Trim<bool>(positiveUsed, positiveCount);
            return result;
        }

        private static T[] Trim<T>(T[] values, int count)
        {
            // Copies the first count entries into an exact-length array.
            T[] result = new T[count];
            Array.Copy(values, result, count);
            return result;
        }
    }

    // The header of one slice segment of an intra-coded picture.
    internal sealed class SliceHeader
    {
        public bool FirstSliceSegmentInPic;
        public bool DependentSliceSegment;
        public int SegmentAddress;
        public int PpsId;
        public bool SaoLuma;
        public bool SaoChroma;
        public int SliceQpDelta;
        public int SliceQpY;
        public int CbQpOffset;
        public int CrQpOffset;
        public bool CuChromaQpOffsetEnabled;
        public bool DeblockingFilterDisabled;
        public int BetaOffsetDiv2;
        public int TcOffsetDiv2;
        public bool LoopFilterAcrossSlicesEnabled;
        // The byte position in the NAL unit's payload where the slice data begins.
        public int DataOffset;
        /// <summary>
        /// Resolved from the store during Parse and kept for the slice data decoder.
        /// </summary>
        public PictureParameterSet Pps;
        public SequenceParameterSet Sps;
        /// <summary>
        /// Starts at 2, the intra slice type. Dependent segments do not code a type, so they keep
        /// this value.
        /// </summary>
        public int SliceType = 2;
        public bool PicOutputFlag = true;
        /// <summary>
        /// Byte sizes of the substreams, each coded minus 1. The array stays empty without tiles or
        /// wavefront parallel processing.
        /// </summary>
        public int[] EntryPointOffsets = new int[0];

        public bool IsIntra
        {
            get
            {
                return this.SliceType == 2;
            }
        }

        /// <summary>
        /// Reads slice_segment_header from the NAL payload, resolving the PPS and then its SPS
        /// through the store. Dependent segments read only their address and the entry points, and
        /// keep the PPS-derived filter settings.
        /// </summary>
        public static SliceHeader Parse(NalUnit nal, ParameterSetStore sets)
        {
            HevcBitReader reader = nal.OpenPayload();
            SliceHeader header = new SliceHeader();
            header.FirstSliceSegmentInPic = reader.ReadFlag();
            if (NalUnitType.IsIrap(nal.Type))
            {
                // The no-output-of-prior-pictures flag, read only to advance the reader.
                reader.ReadFlag();
            }
            header.PpsId = reader.ReadUnsignedExpGolomb();
            PictureParameterSet pps = sets.RequirePps(header.PpsId);
            SequenceParameterSet sps = sets.RequireSps(pps.SpsId);
            header.Pps = pps;
            header.Sps = sps;
            if (!header.FirstSliceSegmentInPic)
            {
                if (pps.DependentSliceSegmentsEnabled)
                {
                    header.DependentSliceSegment = reader.ReadFlag();
                }
                // The address uses ceil(log2(CTB count)) bits: 510 CTBs need 9 bits.
                header.SegmentAddress = (int)reader.ReadBits(CeilLog2(sps.PicSizeInCtbsY));
            }
            // PPS values act as defaults that the slice can override below.
            header.LoopFilterAcrossSlicesEnabled = pps.LoopFilterAcrossSlicesEnabled;
            header.DeblockingFilterDisabled = pps.DeblockingFilterDisabled;
            header.BetaOffsetDiv2 = pps.BetaOffsetDiv2;
            header.TcOffsetDiv2 = pps.TcOffsetDiv2;
            if (!header.DependentSliceSegment)
            {
                reader.SkipBits(pps.NumExtraSliceHeaderBits);
                header.SliceType = reader.ReadUnsignedExpGolomb();
                if (pps.OutputFlagPresent)
                {
                    header.PicOutputFlag = reader.ReadFlag();
                }
                // IDR pictures carry no reference picture information.
                if (nal.Type != 19 && nal.Type != 20)
                {
                    ReadReferencePictureInfo(reader, sps, header);
                }
                if (sps.SampleAdaptiveOffsetEnabled)
                {
                    header.SaoLuma = reader.ReadFlag();
                    if (!sps.IsMonochrome)
                    {
                        header.SaoChroma = reader.ReadFlag();
                    }
                }
                // Any type other than intra throws here, before the QP fields are read.
                if (header.SliceType != 2)
                {
                    throw new HeifFormatException("This item codes a predicted slice, which a still image cannot use.");
                }
                header.SliceQpDelta = reader.ReadSignedExpGolomb();
                // The slice QP is the PPS initial QP plus the coded delta.
                header.SliceQpY = pps.InitQp + header.SliceQpDelta;
                if (pps.SliceChromaQpOffsetsPresent)
                {
                    header.CbQpOffset = reader.ReadSignedExpGolomb();
                    header.CrQpOffset = reader.ReadSignedExpGolomb();
                }
                if (pps.ChromaQpOffsetListEnabled)
                {
                    header.CuChromaQpOffsetEnabled = reader.ReadFlag();
                }
                // The override flag is read only when the PPS allows overrides; when it is absent
                // or clear, the PPS deblocking values stay.
                if (pps.DeblockingFilterOverrideEnabled && reader.ReadFlag())
                {
                    header.DeblockingFilterDisabled = reader.ReadFlag();
                    if (!header.DeblockingFilterDisabled)
                    {
                        header.BetaOffsetDiv2 = reader.ReadSignedExpGolomb();
                        header.TcOffsetDiv2 = reader.ReadSignedExpGolomb();
                    }
                }
                if (pps.LoopFilterAcrossSlicesEnabled)
                {
                    // The flag is coded only when SAO or deblocking is active; otherwise the PPS
                    // value copied earlier stays.
                    if (header.SaoLuma || header.SaoChroma || !header.DeblockingFilterDisabled)
                    {
                        header.LoopFilterAcrossSlicesEnabled = reader.ReadFlag();
                    }
                }
            }
            if (pps.TilesEnabled || pps.EntropyCodingSyncEnabled)
            {
                int numEntryPoints = reader.ReadUnsignedExpGolomb();
                // The entry point count is bounded by the CTB count before anything is allocated.
                if (numEntryPoints < 0 || numEntryPoints > sps.PicSizeInCtbsY)
                {
                    throw new HeifFormatException("The slice header declares " + numEntryPoints.ToString() + " entry points, more than the picture has coding tree blocks.");
                }
                if (numEntryPoints > 0)
                {
                    int offsetLength = reader.ReadUnsignedExpGolomb() + 1;
                    if (offsetLength < 1 || offsetLength > 32)
                    {
                        throw new HeifFormatException("The slice header gives an entry point offset length of " + offsetLength.ToString() + " bits; HEVC allows 1 to 32.");
                    }
                    header.EntryPointOffsets = new int[numEntryPoints];
                    for (int i = 0; i < numEntryPoints; i++)
                    {
                        // Each offset is coded minus 1 in offsetLength bits.
                        header.EntryPointOffsets[i] = (int)reader.ReadBits(offsetLength) + 1;
                    }
                }
            }
            if (pps.SliceSegmentHeaderExtensionPresent)
            {
                int extensionLength = reader.ReadUnsignedExpGolomb();
                // Extension bytes are skipped by their coded length.
                reader.SkipBits(extensionLength * 8);
            }
            // Byte alignment is one bit followed by zero bits up to the byte boundary. After it,
            // DataOffset points at the first byte of slice data.
            reader.ReadBit();
            reader.ByteAlign();
            header.DataOffset = reader.BytePosition;
            return header;
        }

        /// <summary>
        /// Reads the POC LSB and the reference picture set choice of a non-IDR slice, keeping
        /// nothing; only the bit position advances.
        /// </summary>
        private static void ReadReferencePictureInfo(HevcBitReader reader, SequenceParameterSet sps, SliceHeader header)
        {
            reader.SkipBits(sps.Log2MaxPicOrderCntLsb);
            if (!reader.ReadFlag())
            {
                // A set coded in the slice passes index = Length, so Parse reads a delta index and
                // predicts only from the SPS sets. The resulting set is discarded.
                ShortTermRefPicSet.Parse(reader, sps.ShortTermRefPicSets, sps.ShortTermRefPicSets.Length, sps.ShortTermRefPicSets.Length);
            }
            else if (sps.ShortTermRefPicSets.Length > 1)
            {
                // The index uses ceil(log2(count)) bits: 5 sets need 3 bits. With a single set,
                // nothing is coded.
                reader.SkipBits(CeilLog2(sps.ShortTermRefPicSets.Length));
            }
            if (sps.LongTermRefPicsPresent)
            {
                // Throws whenever the SPS allows long-term pictures, whether or not this slice
                // uses them.
                throw new HeifFormatException("This item codes long-term reference pictures, which a still image cannot use.");
            }
            if (sps.TemporalMvpEnabled)
            {
                // The slice temporal MVP flag, read only to advance the reader.
                reader.ReadFlag();
            }
        }

        internal static int CeilLog2(int value)
        {
            // Finds the smallest r with 1 << r >= value: 0 and 1 give 0, 5 gives 3, and 8 gives 3.
            int result = 0;
            while (1 << result < value)
            {
                result++;
            }
            return result;
        }
    }
}

/*
 * Reads a picture parameter set from an HEVC bit reader into public fields, in the fixed order of
 * the syntax, including the optional range extension, and turns the tile layout into CTB boundary
 * arrays. Parse must run first. BuildTileGrid then needs the matching SPS, because tile sizes can
 * only be checked against the picture's width and height in CTBs there. Fields the stream may
 * leave out keep their initialisers, so a PPS without tiles or a range extension still describes
 * one tile and a 4x4 transform-skip limit.
 */
using System.Collections.Generic;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Picture parameter set (Section 7.3.2.3): the per-picture decoding flags.
    /// </summary>
    internal sealed class PictureParameterSet
    {
        public int  Id;
        public int  SpsId;
        public bool DependentSliceSegmentsEnabled;
        public bool OutputFlagPresent;
        public int  NumExtraSliceHeaderBits;
        public bool SignDataHidingEnabled;
        public bool CabacInitPresent;
        /// <summary>
        /// Both reference counts are stored with the syntax's minus-one removed, so a coded 0 reads
        /// as 1.
        /// </summary>
        public int  NumRefIdxL0DefaultActive;
        public int  NumRefIdxL1DefaultActive;
        /// <summary>
        /// Holds the initial QP already offset by 26, so a coded -4 gives 22.
        /// </summary>
        public int  InitQp;
        public bool ConstrainedIntraPred;
        public bool TransformSkipEnabled;
        public bool CuQpDeltaEnabled;
        /// <summary>
        /// Stays 0 unless CuQpDeltaEnabled, since the depth is only present in the stream when that
        /// flag is set.
        /// </summary>
        public int  DiffCuQpDeltaDepth;
        public int  CbQpOffset;
        public int  CrQpOffset;
        public bool SliceChromaQpOffsetsPresent;
        public bool WeightedPred;
        public bool WeightedBipred;
        public bool TransquantBypassEnabled;
        public bool TilesEnabled;
        public bool EntropyCodingSyncEnabled;
        /// <summary>
        /// Tile counts default to a single tile covering the picture, which is what BuildTileGrid
        /// produces when TilesEnabled is false.
        /// </summary>
        public int  NumTileColumns = 1;
        public int  NumTileRows = 1;
        public bool UniformSpacing = true;
        /// <summary>
        /// Null unless tiles are enabled with non-uniform spacing. Each array then has one slot
        /// more than the coded entries, and that last slot stays 0, because BuildTileGrid takes the
        /// final column and row from the picture edge instead.
        /// </summary>
        public int[] ColumnWidths;
        public int[] RowHeights;
        /// <summary>
        /// Defaults to true because the flag is only read inside the tiles branch.
        /// </summary>
        public bool LoopFilterAcrossTilesEnabled = true;
        public bool LoopFilterAcrossSlicesEnabled;
        public bool DeblockingFilterControlPresent;
        public bool DeblockingFilterOverrideEnabled;
        public bool DeblockingFilterDisabled;
        /// <summary>
        /// Beta and tc offsets stay in the coded halved form, and remain 0 when deblocking control
        /// is absent or deblocking is disabled.
        /// </summary>
        public int  BetaOffsetDiv2;
        public int  TcOffsetDiv2;
        public bool ScalingListDataPresent;
        /// <summary>
        /// Scaling lists from this PPS, when it carries its own.
        /// </summary>
        public ScalingListData ScalingList;
        public bool ListsModificationPresent;
        public int  Log2ParallelMergeLevel;
        public bool SliceSegmentHeaderExtensionPresent;

        // Range-extension fields (Section 7.3.2.3.2).
        public int  Log2MaxTransformSkipBlockSize = 2;
        public bool CrossComponentPredictionEnabled;
        public bool ChromaQpOffsetListEnabled;
        public int  DiffCuChromaQpOffsetDepth;
        /// <summary>
        /// Empty rather than null, so code reading the lists sees length 0 when the chroma QP
        /// offset list is disabled.
        /// </summary>
        public int[] CbQpOffsetList = new int[0];
        public int[] CrQpOffsetList = new int[0];
        public int  Log2SaoOffsetScaleLuma;
        public int  Log2SaoOffsetScaleChroma;

        /// <summary>
        /// Each read consumes bits in syntax order, so a field read out of turn shifts every later
        /// field. Each conditional read follows the presence flag read just before it.
        /// </summary>
        public static PictureParameterSet Parse(HevcBitReader reader)
        {
            PictureParameterSet pps = new PictureParameterSet();

            pps.Id = reader.ReadUnsignedExpGolomb();
            pps.SpsId = reader.ReadUnsignedExpGolomb();
            pps.DependentSliceSegmentsEnabled = reader.ReadFlag();
            pps.OutputFlagPresent = reader.ReadFlag();
            pps.NumExtraSliceHeaderBits = (int)reader.ReadBits(3);
            pps.SignDataHidingEnabled = reader.ReadFlag();
            pps.CabacInitPresent = reader.ReadFlag();
            pps.NumRefIdxL0DefaultActive = reader.ReadUnsignedExpGolomb() + 1;
            pps.NumRefIdxL1DefaultActive = reader.ReadUnsignedExpGolomb() + 1;
            pps.InitQp = reader.ReadSignedExpGolomb() + 26;
            pps.ConstrainedIntraPred = reader.ReadFlag();
            pps.TransformSkipEnabled = reader.ReadFlag();
            pps.CuQpDeltaEnabled = reader.ReadFlag();
            if (pps.CuQpDeltaEnabled)
            {
                pps.DiffCuQpDeltaDepth = reader.ReadUnsignedExpGolomb();
            }
            pps.CbQpOffset = reader.ReadSignedExpGolomb();
            pps.CrQpOffset = reader.ReadSignedExpGolomb();
            pps.SliceChromaQpOffsetsPresent = reader.ReadFlag();
            pps.WeightedPred = reader.ReadFlag();
            pps.WeightedBipred = reader.ReadFlag();
            pps.TransquantBypassEnabled = reader.ReadFlag();
            pps.TilesEnabled = reader.ReadFlag();
            pps.EntropyCodingSyncEnabled = reader.ReadFlag();

            if (pps.TilesEnabled)
            {
                pps.NumTileColumns = reader.ReadUnsignedExpGolomb() + 1;
                pps.NumTileRows = reader.ReadUnsignedExpGolomb() + 1;
                // Counts below one are rejected here. Whether the counts fit the picture is
                // checked later in BuildTileGrid, once the SPS is known.
                if (pps.NumTileColumns < 1 || pps.NumTileRows < 1)
                {
                    throw new HeifFormatException("The PPS signals an invalid number of tiles.");
                }
                pps.UniformSpacing = reader.ReadFlag();
                if (!pps.UniformSpacing)
                {
                    // The sizes are gathered as they are read, so storage follows the data present.
                    List<int> widths = new List<int>();
                    List<int> heights = new List<int>();
                    // Only NumTileColumns - 1 widths and NumTileRows - 1 heights are coded; the
                    // last column and row take whatever is left of the picture.
                    for (int i = 0; i < pps.NumTileColumns - 1; i++)
                    {
                        widths.Add(reader.ReadUnsignedExpGolomb() + 1);
                    }
                    for (int i = 0; i < pps.NumTileRows - 1; i++)
                    {
                        heights.Add(reader.ReadUnsignedExpGolomb() + 1);
                    }
                    pps.ColumnWidths = new int[widths.Count + 1];
                    pps.RowHeights = new int[heights.Count + 1];
                    widths.CopyTo(pps.ColumnWidths);
                    heights.CopyTo(pps.RowHeights);
                }
                pps.LoopFilterAcrossTilesEnabled = reader.ReadFlag();
            }

            pps.LoopFilterAcrossSlicesEnabled = reader.ReadFlag();
            pps.DeblockingFilterControlPresent = reader.ReadFlag();
            if (pps.DeblockingFilterControlPresent)
            {
                pps.DeblockingFilterOverrideEnabled = reader.ReadFlag();
                pps.DeblockingFilterDisabled = reader.ReadFlag();
                if (!pps.DeblockingFilterDisabled)
                {
                    pps.BetaOffsetDiv2 = reader.ReadSignedExpGolomb();
                    pps.TcOffsetDiv2 = reader.ReadSignedExpGolomb();
                }
            }
            pps.ScalingListDataPresent = reader.ReadFlag();
            if (pps.ScalingListDataPresent)
            {
                pps.ScalingList = ScalingListData.Parse(reader);
            }
            pps.ListsModificationPresent = reader.ReadFlag();
            // Stored with the minus-two offset removed, so a coded 0 gives 2.
            pps.Log2ParallelMergeLevel = reader.ReadUnsignedExpGolomb() + 2;
            pps.SliceSegmentHeaderExtensionPresent = reader.ReadFlag();

            // When this flag is set, four extension flags follow, then four bits that are skipped
            // unread.
            if (reader.ReadFlag())
            {
                bool rangeExtension = reader.ReadFlag();
                bool multilayer = reader.ReadFlag();
                bool threeD = reader.ReadFlag();
                bool screenContent = reader.ReadFlag();
                reader.SkipBits(4);

                // The range extension is parsed before the other flags are checked, so its fields
                // are already set when an unsupported extension then makes Parse throw.
                if (rangeExtension)
                {
                    ParseRangeExtension(reader, pps);
                }
                if (multilayer || threeD || screenContent)
                {
                    throw new HeifFormatException(
                        "This stream uses a PPS extension (multilayer, 3D or screen content) that is not supported.");
                }
            }

            return pps;
        }

        /// <summary>
        /// The range extension - the transform-skip block size, the cross-component prediction
        /// flag, the chroma QP offset lists and the SAO offset shifts.
        /// </summary>
        private static void ParseRangeExtension(HevcBitReader reader, PictureParameterSet pps)
        {
            // The maximum transform-skip size is only coded when transform skip is on; otherwise
            // the default of 2 stays.
            if (pps.TransformSkipEnabled)
            {
                pps.Log2MaxTransformSkipBlockSize = reader.ReadUnsignedExpGolomb() + 2;
            }
            pps.CrossComponentPredictionEnabled = reader.ReadFlag();
            pps.ChromaQpOffsetListEnabled = reader.ReadFlag();
            if (pps.ChromaQpOffsetListEnabled)
            {
                pps.DiffCuChromaQpOffsetDepth = reader.ReadUnsignedExpGolomb();
                int lengthMinusOne = reader.ReadUnsignedExpGolomb();
                // chroma_qp_offset_list_len_minus1 lies in the range 0 to 5.
                if (lengthMinusOne < 0 || lengthMinusOne > 5)
                {
                    throw new HeifFormatException("The PPS chroma QP offset list length is out of range.");
                }
                // Cb and Cr offsets alternate in the stream, one pair per list entry, so both
                // arrays fill in a single loop.
                int length = lengthMinusOne + 1;
                pps.CbQpOffsetList = new int[length];
                pps.CrQpOffsetList = new int[length];
                for (int i = 0; i < length; i++)
                {
                    pps.CbQpOffsetList[i] = reader.ReadSignedExpGolomb();
                    pps.CrQpOffsetList[i] = reader.ReadSignedExpGolomb();
                }
            }
            // The two SAO offset scale shifts close the range extension and are read
            // unconditionally.
            pps.Log2SaoOffsetScaleLuma = reader.ReadUnsignedExpGolomb();
            pps.Log2SaoOffsetScaleChroma = reader.ReadUnsignedExpGolomb();
        }

        /// <summary>
        /// Builds the CTB-sized tile grid from the (possibly non-uniform) column widths and
        /// row heights, or derives it from a uniform spacing.
        /// </summary>
        public void BuildTileGrid(SequenceParameterSet sps, out int[] columnBoundaries, out int[] rowBoundaries)
        {
            // Validates the tile counts against the SPS before any array is sized. Each dimension
            // needs at least one tile and at most one tile per CTB.
            if (NumTileColumns < 1 || NumTileColumns > sps.PicWidthInCtbsY
                || NumTileRows < 1 || NumTileRows > sps.PicHeightInCtbsY)
            {
                throw new HeifFormatException("The PPS tile grid does not fit the picture.");
            }
            columnBoundaries = new int[NumTileColumns + 1];
            rowBoundaries = new int[NumTileRows + 1];
            // Each uniform boundary is i times the size in CTBs divided by the count, using
            // integer division. Example: 10 CTBs across in 3 columns gives boundaries 0, 3, 6 and
            // 10, and the last boundary always lands on the picture edge.
            if (UniformSpacing)
            {
                for (int i = 0; i <= NumTileColumns; i++)
                {
                    columnBoundaries[i] = (i * sps.PicWidthInCtbsY) / NumTileColumns;
                }
                for (int i = 0; i <= NumTileRows; i++)
                {
                    rowBoundaries[i] = (i * sps.PicHeightInCtbsY) / NumTileRows;
                }
                return;
            }
            for (int i = 0; i < NumTileColumns - 1; i++)
            {
                // Each width must be at least one and must leave at least one CTB for the columns
                // to its right. In a picture 10 CTBs wide with two columns, a first width of 9
                // gives boundaries 0, 9 and 10, while a width of 10 is rejected.
                if (ColumnWidths[i] < 1 || ColumnWidths[i] >= sps.PicWidthInCtbsY - columnBoundaries[i])
                {
                    throw new HeifFormatException("The PPS tile columns do not fit the picture.");
                }
                columnBoundaries[i + 1] = columnBoundaries[i] + ColumnWidths[i];
            }
            // The final boundary is pinned to the picture edge, so the last column is the
            // remainder and needs no coded width.
            columnBoundaries[NumTileColumns] = sps.PicWidthInCtbsY;
            for (int i = 0; i < NumTileRows - 1; i++)
            {
                // Rows follow the same rule as columns, measured against the picture height in
                // CTBs.
                if (RowHeights[i] < 1 || RowHeights[i] >= sps.PicHeightInCtbsY - rowBoundaries[i])
                {
                    throw new HeifFormatException("The PPS tile rows do not fit the picture.");
                }
                rowBoundaries[i + 1] = rowBoundaries[i] + RowHeights[i];
            }
            rowBoundaries[NumTileRows] = sps.PicHeightInCtbsY;
        }
    }
}

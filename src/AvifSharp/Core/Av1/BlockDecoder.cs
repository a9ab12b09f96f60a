/*
 * Decodes one tile of an intra-coded AV1 frame into the frame's sample planes. DecodeTile walks
 * the superblocks in raster order and hands each one to DecodePartition, which reads the partition
 * tree and calls DecodeBlock on every leaf block. DecodeBlock reads the mode info, palette colour
 * maps and transform size, then Residual cuts the block into chunks of at most 64x64 and transform
 * blocks. TransformBlock predicts each transform block, reads its coefficients, dequantises them
 * and inverse transforms them into the YuvFrame. The per-block fields carry the current block's
 * decisions between these calls. At the end of DecodeBlock they are copied into the Av1FrameState
 * grids, where later blocks read them back as neighbour context, while the TileState holds the
 * symbol reader, the adaptive CDFs and the above and left contexts shared by every block of the
 * tile.
 */
using System;
using System.Globalization;
using System.IO;

namespace AvifSharp.Core.Av1
{
    /// <summary>Decodes mode info and residuals for the blocks in one tile.</summary>
    internal sealed partial class BlockDecoder
    {
        /// <summary>
        /// Number of partition CDF contexts at each block-size level; the partition CDF list is
        /// indexed as bsl * 4 + context, where PartitionContext yields a context from 0 to 3.
        /// </summary>
        private const int PartitionContexts = 4;
        /// <summary>
        /// Segmentation feature index checked in ReadSkip; when that feature is active and the
        /// segment id is read before skip, skip is forced on without reading a symbol.
        /// </summary>
        private const int SegLvlSkip = 6;
        /// <summary>
        /// Number of loop-filter deltas read when delta_lf_multi is on and the stream has chroma;
        /// monochrome streams read 2 and single-delta mode reads 1.
        /// </summary>
        private const int FrameLfCount = 4;
        /// <summary>
        /// Accumulated loop-filter deltas are clamped to the range -63..63.
        /// </summary>
        private const int MaxLoopFilterValue = 63;
        /// <summary>
        /// The joint CFL sign symbol is split in base 3 into a U sign and a V sign, each 0 for
        /// zero, 1 for negative or 2 for positive.
        /// </summary>
        private const int CflSigns = 3;
        /// <summary>
        /// Sign value that makes a CFL alpha negative.
        /// </summary>
        private const int CflSignNegative = 1;
        /// <summary>
        /// Samples along one side of a mode-info unit; multiplying a unit count by it gives sample
        /// positions, so MiCols * 4 is the frame width in luma samples.
        /// </summary>
        private const int MiSize = 4;
        /// <summary>
        /// Count of BlockSize values scanned by ChunkBlockSize and PlaneBlockSizeOf when looking up
        /// a size by its dimensions.
        /// </summary>
        private const int BlockSizes = 22;

        /// <summary>
        /// Tile-wide mutable state: symbol reader, adaptive CDFs, above and left contexts, running
        /// q index and loop-filter deltas.
        /// </summary>
        private readonly TileState _tile;
        /// <summary>
        /// Frame-wide per-unit grids that DecodeBlock fills and later blocks read as neighbour
        /// context, plus the CDEF indices and the decoded flags.
        /// </summary>
        private readonly Av1FrameState _state;
        private readonly FrameHeader _header;
        private readonly SequenceHeader _sequence;
        /// <summary>
        /// Destination for predicted and reconstructed samples of every plane.
        /// </summary>
        private readonly YuvFrame _frame;

        // Per-block state, reset by DecodeBlock.
        private int _miRow, _miCol;
        /// <summary>
        /// Size of the block being decoded; the CDEF, delta, palette, filter-intra and
        /// transform-size reads all depend on it.
        /// </summary>
        private BlockSize _miSize;
        /// <summary>
        /// Neighbour availability is measured against the tile start, so a block on the tile's
        /// first row or column sees no neighbour even inside the frame.
        /// </summary>
        private bool _availableUp, _availableLeft;
        /// <summary>
        /// Chroma availability differs from luma only for 4-sample-wide or 4-sample-high blocks
        /// with subsampling, whose chroma area also covers the preceding unit.
        /// </summary>
        private bool _availableUpChroma, _availableLeftChroma;
        /// <summary>
        /// False for monochrome streams and for the first block of a subsampled 4-sample pair; such
        /// blocks decode luma only.
        /// </summary>
        private bool _hasChroma;
        /// <summary>
        /// Segment id of the current block; zero whenever segmentation is disabled.
        /// </summary>
        private int _segmentId;
        private bool _skip;
        /// <summary>
        /// First taken from segment 0 and then refreshed once the segment id is known, because the
        /// lossless flag is per segment.
        /// </summary>
        private bool _lossless;
        /// <summary>
        /// Luma transform size of the block; chroma sizes are derived separately in PlaneTxSize.
        /// </summary>
        private TxSize _txSize;
        private PredictionMode _yMode, _uvMode;
        private int _angleDeltaY, _angleDeltaUv;
        private bool _useFilterIntra;
        private int _filterIntraMode;
        /// <summary>
        /// Zero when the plane has no palette, otherwise the size symbol plus 2; the colour arrays
        /// below hold up to 8 entries.
        /// </summary>
        private int _paletteSizeY, _paletteSizeUv;
        /// <summary>
        /// Signed CFL scale factors, set only when the chroma mode is CFL.
        /// </summary>
        private int _cflAlphaU, _cflAlphaV;
        /// <summary>
        /// Right and bottom edges, in luma samples, of the most recent luma transform block; CFL
        /// uses them to bound the luma it samples.
        /// </summary>
        private int _maxLumaWidth, _maxLumaHeight;
        /// <summary>
        /// Scratch for the CFL luma signal, grown on demand and reused across blocks.
        /// </summary>
        private int[] _cflSignal;

        /// <summary>
        /// Palette colours of the current block, one array per plane.
        /// </summary>
        private readonly int[] _paletteY = new int[8];
        private readonly int[] _paletteU = new int[8];
        private readonly int[] _paletteV = new int[8];
        /// <summary>
        /// Scratch list of neighbour palette colours (up to 16) gathered before palette colours are
        /// read.
        /// </summary>
        private readonly int[] _paletteCache = new int[2 * 8];
        /// <summary>
        /// Palette index per sample, addressed [row, column] in the plane's samples relative to the
        /// block's top-left corner.
        /// </summary>
        private readonly byte[,] _colorMapY = new byte[128, 128];
        private readonly byte[,] _colorMapUv = new byte[128, 128];
        /// <summary>Scratch for the coefficients of the transform block being decoded.</summary>
        private readonly int[] _coefficients = new int[64 * 64];
        /// <summary>
        /// Per-BlockSize context value written into the above partition context, one entry for each
        /// of the 22 sizes; PartitionContext later tests bit bsl of it.
        /// </summary>
        private static readonly byte[] PartitionContextAbove = {
            31, 31, 30, 30, 30, 28, 28, 28, 24, 24, 24, 16, 16, 16, 0, 0, 31, 28, 30, 24, 28, 16
        };
        /// <summary>
        /// Left counterpart of PartitionContextAbove, indexed the same way.
        /// </summary>
        private static readonly byte[] PartitionContextLeft = {
            31, 30, 31, 30, 28, 30, 28, 24, 28, 24, 16, 24, 16, 0, 16, 0, 28, 31, 24, 30, 16, 28
        };
        /// <summary>Writer for the libaom-style symbol trace, null when tracing is off.</summary>
        public static TextWriter Trace;
        /// <summary>Diagnostic switches, inert unless the matching environment variables are set.</summary>
        private static readonly bool NoEdgeFilter =
            Environment.GetEnvironmentVariable("AVIF_NO_EDGE_FILTER") == "1";
        /// <summary>
        /// Read once when the type is initialised; when set to "1", TransformBlock zeroes the
        /// coefficients of every transform block before dequantisation, so only the prediction
        /// reaches the frame.
        /// </summary>
        private static readonly bool NoResidual =
            Environment.GetEnvironmentVariable("AVIF_NO_RESIDUAL") == "1";
        /// <summary>
        /// A "x,y" luma sample position compared with the invariant-culture text of startX and
        /// startY; only the luma transform block starting there has its coefficients cleared.
        /// </summary>
        private static readonly string NoResidualAt =
            Environment.GetEnvironmentVariable("AVIF_NO_RESIDUAL_AT");
        /// <summary>
        /// Handed to CoefficientDecoder.Read so the transform type is read at the point where the
        /// coefficient reader calls it; it reads _txTypePlane and _txTypeSize, which TransformBlock
        /// sets just before that call.
        /// </summary>
        private readonly Func<TxType> _readTxType;
        private int _txTypePlane;
        private TxSize _txTypeSize;
        /// <summary>
        /// Incremented per decoded block and stored in every unit the block covers, so units of one
        /// block share a number that differs from their neighbours'.
        /// </summary>
        private int _blockId;
        /// <summary>Optional per-transform-block quantiser matrix filter (diagnostics).</summary>
        public static Func<TxSize, bool> QmProbe;
        /// <summary>Diagnostic override forcing the are-above-right-unchecked availability.</summary>
        public static bool? ForceAboveRight;
        /// <summary>Diagnostic override forcing the are-below-left-unchecked availability.</summary>
        public static bool? ForceBelowLeft;

        /// <summary>
        /// Caches the headers and frame from the tile and builds the transform-type delegate once;
        /// lossless blocks get DctDct from it without reading a symbol.
        /// </summary>
        public BlockDecoder(TileState tile, Av1FrameState state)
        {
            _tile = tile;
            _state = state;
            _header = tile.Header;
            _sequence = tile.Sequence;
            _frame = tile.Frame;
            _readTxType = () => _lossless ? TxType.DctDct
                : ReadTransformType(_txTypePlane, _txTypeSize);
        }

        /// <summary>Decodes every superblock in the tile.</summary>
        public void DecodeTile()
        {
            // Tracing writes one summary line of the tile's header settings before any block is
            // decoded.
            if (Trace != null)
            {
                Trace.WriteLine("tile rows=" + _tile.MiRowStart + "-" + _tile.MiRowEnd +
                    " cols=" + _tile.MiColStart + "-" + _tile.MiColEnd +
                    " txMode=" + _header.TxMode + " qidx=" + _header.Quantization.BaseQIdx +
                    " qm=" + (_header.Quantization.UsingQMatrix
                        ? _header.Quantization.QmY + "/" + _header.Quantization.QmU + "/" +
                          _header.Quantization.QmV : "off") +
                    " dq=" + _header.Quantization.DeltaQYDc + "/" +
                    _header.Quantization.DeltaQUDc + "," + _header.Quantization.DeltaQUAc +
                    "/" + _header.Quantization.DeltaQVDc + "," + _header.Quantization.DeltaQVAc +
                    " cdefBits=" + _header.Cdef.Bits + " cdefY=" + _header.Cdef.YPriStrength[0] +
                    "/" + _header.Cdef.YSecStrength[0] + " cdefUV=" + _header.Cdef.UvPriStrength[0] +
                    "/" + _header.Cdef.UvSecStrength[0] + " enableCdef=" + _sequence.EnableCdef +
                    " lr=" + _header.LoopRestoration.UsesLr +
                    " lf=" + _header.LoopFilter.Level[0] + "," + _header.LoopFilter.Level[1] +
                    " dq=" + _header.DeltaQPresent + "/" + _header.DeltaQRes +
                    " reducedTx=" + _header.ReducedTxSet);
            }
            // Above contexts are cleared once per tile, so blocks on the tile's top row read no
            // context from the tile above.
            _tile.ClearAboveContext();
            // Superblock step in 4-sample units; both loops advance by it, so a tile of 10
            // superblock columns takes 10 iterations per row.
            int sbSize = _sequence.SuperblockSizeMi;
            BlockSize superblockSize = _sequence.Use128x128Superblock
                ? BlockSize.Block128x128 : BlockSize.Block64x64;
            for (int miRow = _tile.MiRowStart; miRow < _tile.MiRowEnd; miRow += sbSize)
            {
                // Left contexts are indexed relative to the superblock row, so they are cleared at
                // the start of each superblock row.
                _tile.ClearLeftContext();
                for (int miCol = _tile.MiColStart; miCol < _tile.MiColEnd; miCol += sbSize)
                {
                    // Re-arms delta q and delta lf reading for the superblock; ReadModeInfo clears
                    // the flag after the first block, so only that block can read them.
                    _tile.ReadDeltas = _header.DeltaQPresent;
                    // Resets the superblock's CDEF indices; ReadCdef reads an index only where
                    // GetCdef reports -1.
                    _state.ClearCdef(_sequence, miRow, miCol);
                    // Resets the decoded flags that give above-right and below-left availability,
                    // bounded by the tile's end.
                    _state.ClearBlockDecoded(_sequence, miRow, miCol,
                        sbSize, _tile.MiRowEnd, _tile.MiColEnd);
                    // Loop-restoration data for the superblock is read before its partition tree,
                    // matching the bitstream order.
                    LoopRestoration.ReadForSuperblock(_tile, _header, _state,
                        miRow, miCol, sbSize);
                    // The recursion starts at the full superblock size; sub-blocks outside the
                    // frame are dropped inside DecodePartition.
                    DecodePartition(miRow, miCol, superblockSize);
                }
            }
        }

        // ------------------------------------------------------- partitions

        private void DecodePartition(int row, int column, BlockSize blockSize)
        {
            // A block starting outside the frame reads nothing; this happens to split children of
            // superblocks on the bottom or right frame edge.
            if (row >= _header.MiRows || column >= _header.MiCols)
            {
                return;
            }
            // Half and quarter of the block width in 4-sample units; a 64x64 block is 16 units
            // wide, so half is 8 and quarter is 4.
            int halfBlock4x4 = Av1Constants.BlockWidth4x4(blockSize) >> 1;
            int quarterBlock4x4 = halfBlock4x4 >> 1;
            // Whether the lower and right halves start inside the frame; at row 8 with MiRows 12,
            // a 64x64 block gives 8 + 8 = 16, not below 12, so hasRows is false.
            bool hasRows = row + halfBlock4x4 < _header.MiRows;
            bool hasColumns = column + halfBlock4x4 < _header.MiCols;

            PartitionType partition;
            // Sizes ordered before 8x8 carry no partition symbol and are decoded as one block.
            if (blockSize < BlockSize.Block8x8)
            {
                partition = PartitionType.None;
            }
            else
            {
                // bsl is one less than log2 of the width in units, so 8x8 (2 units) gives 0; it
                // picks both the CDF group and the context bit.
                int bsl = Av1Geometry.MiSizeWideLog2[(int)blockSize] - 1;
                int context = PartitionContext(row, column, bsl);
                // With both halves inside the frame, the full partition symbol is read.
                if (hasRows && hasColumns)
                {
                    partition = (PartitionType)_tile.Reader.ReadSymbol(
                        _tile.Cdf.Partition[bsl * PartitionContexts + context]);
                }
                else if (hasColumns)
                {
                    // With only the right half inside, the lower half is off-frame and a binary
                    // symbol chooses between split and horizontal.
                    partition = ReadSplitOrRectangular(bsl, context, horizontal: true, blockSize)
                        ? PartitionType.Split : PartitionType.Horizontal;
                }
                else if (hasRows)
                {
                    // With only the lower half inside, the right half is off-frame and a binary
                    // symbol chooses between split and vertical.
                    partition = ReadSplitOrRectangular(bsl, context, horizontal: false, blockSize)
                        ? PartitionType.Split : PartitionType.Vertical;
                }
                else
                {
                    // With neither half inside, split is implied and no symbol is read.
                    partition = PartitionType.Split;
                }
            }

            // subSize is the child size of the chosen partition; splitSize is the quarter size
            // used by the A and B shapes for their two small blocks.
            BlockSize subSize = Av1Constants.Subsize(partition, blockSize);
            BlockSize splitSize = Av1Constants.Subsize(PartitionType.Split, blockSize);
            if (Trace != null)
            {
                Trace.WriteLine("partition r=" + row + " c=" + column + " " + blockSize +
                    " -> " + partition + " sub=" + subSize);
            }
            // Children are decoded in bitstream order, so mode-info contexts set by earlier
            // children are visible to later ones.
            switch (partition)
            {
                case PartitionType.None:
                    DecodeBlock(row, column, subSize);
                    break;
                case PartitionType.Horizontal:
                    DecodeBlock(row, column, subSize);
                    // The second half is decoded only if it starts inside the frame.
                    if (hasRows) DecodeBlock(row + halfBlock4x4, column, subSize);
                    break;
                case PartitionType.Vertical:
                    DecodeBlock(row, column, subSize);
                    if (hasColumns) DecodeBlock(row, column + halfBlock4x4, subSize);
                    break;
                case PartitionType.Split:
                    // Split recurses; children outside the frame return at the top of
                    // DecodePartition.
                    DecodePartition(row, column, subSize);
                    DecodePartition(row, column + halfBlock4x4, subSize);
                    DecodePartition(row + halfBlock4x4, column, subSize);
                    DecodePartition(row + halfBlock4x4, column + halfBlock4x4, subSize);
                    break;
                // HorizontalA: two quarter blocks across the top, then one half-height block
                // across the bottom.
                case PartitionType.HorizontalA:
                    DecodeBlock(row, column, splitSize);
                    DecodeBlock(row, column + halfBlock4x4, splitSize);
                    DecodeBlock(row + halfBlock4x4, column, subSize);
                    break;
                // HorizontalB: one half-height block on top, then two quarter blocks underneath.
                case PartitionType.HorizontalB:
                    DecodeBlock(row, column, subSize);
                    DecodeBlock(row + halfBlock4x4, column, splitSize);
                    DecodeBlock(row + halfBlock4x4, column + halfBlock4x4, splitSize);
                    break;
                // VerticalA: two quarter blocks down the left, then one half-width block on the
                // right.
                case PartitionType.VerticalA:
                    DecodeBlock(row, column, splitSize);
                    DecodeBlock(row + halfBlock4x4, column, splitSize);
                    DecodeBlock(row, column + halfBlock4x4, subSize);
                    break;
                // VerticalB: one half-width block on the left, then two quarter blocks down the
                // right.
                case PartitionType.VerticalB:
                    DecodeBlock(row, column, subSize);
                    DecodeBlock(row, column + halfBlock4x4, splitSize);
                    DecodeBlock(row + halfBlock4x4, column + halfBlock4x4, splitSize);
                    break;
                // Four strips a quarter of the height each; the first strip is always decoded and
                // the loop stops at the first later strip that starts below the frame.
                case PartitionType.Horizontal4:
                    for (int i = 0; i < 4; i++)
                    {
                        int sr = row + i * quarterBlock4x4;
                        if (i > 0 && sr >= _header.MiRows)
                        {
                            break;
                        }
                        DecodeBlock(sr, column, subSize);
                    }
                    break;
                // Four columns a quarter of the width each, cut off at the frame's right edge in
                // the same way as Horizontal4.
                case PartitionType.Vertical4:
                    for (int i = 0; i < 4; i++)
                    {
                        int sc = column + i * quarterBlock4x4;
                        if (i > 0 && sc >= _header.MiCols)
                        {
                            break;
                        }
                        DecodeBlock(row, sc, subSize);
                    }
                    break;
            }
            // Partition contexts are updated after all children, so the children read the context
            // as it was before this partition.
            FinishPartition(row, column, blockSize, subSize, partition);
        }

        /// <summary>Reads when only one of split / rectangular is possible.</summary>
        private bool ReadSplitOrRectangular(
            int bsl, int context, bool horizontal, BlockSize blockSize)
        {
            // Folds the full partition CDF into a two-symbol CDF whose symbol 1 (split) carries
            // the summed probability of every partition type that would become a split when
            // truncated.
            ushort[] cdf = _tile.Cdf.Partition[bsl * PartitionContexts + context];
            // When a rectangular (HORZ_A/B, VERT_A/B or the matching 4-way)
            // split is truncated the block is coded as SPLIT.
            PartitionType[] splitAlike = horizontal
                ? SplitAlikeWhenTruncatedBelow : SplitAlikeWhenTruncatedRight;
            // The last CDF entry is not a symbol, so types whose value is at or beyond cdf.Length
            // - 1 have no probability here and add nothing.
            int totalProbability = 0;
            int lastSymbol = cdf.Length - 1;
            foreach (PartitionType type in splitAlike)
            {
                if ((int)type < lastSymbol)
                {
                    totalProbability += SymbolProbability(cdf, (int)type);
                }
            }
            // Split mass is 32768 minus the summed mass, kept in 1..32767 so both outcomes stay
            // possible; a sum of 20000 gives 12768, and a sum of 0 gives 32767 instead of 32768.
            int split = Av1Constants.Clip3(1, (1 << 15) - 1, (1 << 15) - totalProbability);
            // Symbol 0 (not split) spans 0..split and symbol 1 spans split..32768, so split is
            // chosen with probability totalProbability / 32768.
            ushort[] cdfArray = { (ushort)split, 1 << 15, 0 };
            return _tile.Reader.ReadSymbol(cdfArray) != 0;
        }

        /// <summary>Probability mass of one symbol in a cumulative distribution.</summary>
        private static int SymbolProbability(ushort[] cdf, int symbol)
        {
            // Symbol 0 owns cdf[0]; any other symbol owns the gap from the previous entry, so
            // cdf[1] = 6000 and cdf[2] = 9000 give symbol 2 a mass of 3000.
            int previous = symbol != 0 ? cdf[symbol - 1] : 0;
            return cdf[symbol] - previous;
        }

        /// <summary>Partition context from the above and left partition contexts.</summary>
        private int PartitionContext(int row, int column, int bsl)
        {
            // The left array is indexed within the superblock, so row & sbMask turns an absolute
            // row into a superblock-relative one.
            int sbMask = _sequence.SuperblockSizeMi - 1;
            // Each neighbour contributes bit bsl of its stored context value; left counts 2 and
            // above counts 1, giving a context from 0 to 3.
            int above = (_tile.AbovePartitionContext[column] >> bsl) & 1;
            int left = (_tile.LeftPartitionContext[row & sbMask] >> bsl) & 1;
            return left * 2 + above;
        }

        /// <summary>
        /// Types counted toward split when the lower half is off-frame and the choice is split
        /// against horizontal.
        /// </summary>
        private static readonly PartitionType[] SplitAlikeWhenTruncatedBelow =
        {
            PartitionType.Vertical, PartitionType.Split, PartitionType.HorizontalA,
            PartitionType.VerticalA, PartitionType.VerticalB, PartitionType.Vertical4
        };
        /// <summary>
        /// Types counted toward split when the right half is off-frame and the choice is split
        /// against vertical.
        /// </summary>
        private static readonly PartitionType[] SplitAlikeWhenTruncatedRight =
        {
            PartitionType.Horizontal, PartitionType.Split, PartitionType.HorizontalA,
            PartitionType.HorizontalB, PartitionType.VerticalA, PartitionType.Horizontal4
        };

        // ------------------------------------------------------- blocks

        private void DecodeBlock(int row, int column, BlockSize blockSize)
        {
            // The per-block fields are set before any read, because every read helper takes
            // position, size and availability from them.
            _miRow = row;
            _miCol = column;
            _miSize = blockSize;
            _blockId++;
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            // Unlike the frame's edges, a tile's top row and left column see no neighbour, since
            // the comparison is with the tile start.
            _availableUp = row > _tile.MiRowStart;
            _availableLeft = column > _tile.MiColStart;
            _hasChroma = HasChroma(row, column, blockSize);
            _availableUpChroma = _availableUp;
            _availableLeftChroma = _availableLeft;
            if (_hasChroma)
            {
                // A 4-high block with vertical subsampling shares chroma with the row above it, so
                // chroma above needs row - 1 beyond the tile start; with row 5 and MiRowStart 4,
                // _availableUp is true but this is false.
                if (_sequence.SubsamplingY != 0 && height4 == 1)
                {
                    _availableUpChroma = (row - 1) > _tile.MiRowStart;
                }
                // The same rule for 4-wide blocks with horizontal subsampling, using column - 1.
                if (_sequence.SubsamplingX != 0 && width4 == 1)
                {
                    _availableLeftChroma = (column - 1) > _tile.MiColStart;
                }
            }
            // Segment 0's lossless flag is in force until ReadIntraSegmentId reads the real
            // segment id.
            _lossless = _header.LosslessArray[0];

            ReadModeInfo();
            if (Trace != null)
            {
                Trace.WriteLine("  block r=" + row + " c=" + column + " " + blockSize +
                    " y=" + _yMode + " uv=" + _uvMode + " skip=" + _skip +
                    " fi=" + _useFilterIntra + " angY=" + _angleDeltaY +
                    " angUv=" + _angleDeltaUv + " cfl=" + (_uvMode == PredictionMode.UvCflPred) +
                    " palY=" + _paletteSizeY + " curQ=" + _tile.CurrentQIndex);
            }
            // After mode info the segment id is final, so the lossless flag is taken again from
            // that segment before the transform size is read.
            _lossless = _header.LosslessArray[_segmentId];
            // Order matters: palette maps, then transform size, then transform contexts, then the
            // residual, as each step reads state set by the previous one.
            ReadPaletteTokens(blockSize);
            ReadBlockTxSize();
            SetTxfmContexts(width4, height4);
            // A skipped block codes no coefficients, so its coefficient contexts are zeroed here
            // instead of being written by Residual.
            if (_skip)
            {
                ResetBlockContext(width4, height4);
            }
            Residual();
            // Copies the block's decisions into every unit it covers inside the frame; units past
            // the frame edge are not stored.
            for (int y = 0; y < height4; y++)
            {
                for (int x = 0; x < width4; x++)
                {
                    int r = row + y;
                    int c = column + x;
                    if (r < _header.MiRows && c < _header.MiCols)
                    {
                        _state.MiSizes[r, c] = blockSize;
                        _state.YModes[r, c] = _yMode;
                        _state.UvModes[r, c] = _uvMode;
                        _state.SegmentIds[r, c] = (sbyte)_segmentId;
                        _state.Skips[r, c] = _skip;
                        _state.TxSizes[r, c] = _txSize;
                        _state.AngleDeltaY[r, c] = (sbyte)_angleDeltaY;
                        _state.AngleDeltaUv[r, c] = (sbyte)_angleDeltaUv;
                        _state.PaletteSizeY[r, c] = (byte)_paletteSizeY;
                        _state.PaletteSizeUv[r, c] = (byte)_paletteSizeUv;
                        if (_paletteSizeY > 0)
                        {
                            // Palette colours are stored per unit so later blocks can build their
                            // colour cache from above and left neighbours.
                            _state.SetPaletteColors(0, r, c, _paletteY, _paletteSizeY);
                        }
                        if (_paletteSizeUv > 0)
                        {
                            _state.SetPaletteColors(1, r, c, _paletteU, _paletteSizeUv);
                            _state.SetPaletteColors(2, r, c, _paletteV, _paletteSizeUv);
                        }
                        _state.UseFilterIntra[r, c] = _useFilterIntra;
                        _state.FilterIntraModes[r, c] = (byte)_filterIntraMode;
                        _state.BlockIds[r, c] = _blockId;
                        // All four running loop-filter deltas of the tile are stored, including
                        // those not updated by this block.
                        for (int j = 0; j < 4; j++)
                        {
                            _state.DeltaLfs[j][r, c] = (sbyte)_tile.DeltaLf[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decides whether this block codes chroma; for a subsampled 4-wide or 4-high pair only the
        /// odd-position block does, so with 4:2:0 4x4 blocks at columns 6 and 7 only column 7
        /// carries chroma.
        /// </summary>
        private bool HasChroma(int row, int column, BlockSize blockSize)
        {
            // Monochrome streams have no chroma planes.
            if (_sequence.NumPlanes == 1)
            {
                return false;
            }
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            if (_sequence.SubsamplingX != 0 && width4 == 1 && (column & 1) == 0)
            {
                return false;
            }
            if (_sequence.SubsamplingY != 0 && height4 == 1 && (row & 1) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes subSize's context value across the width of blockSize in the above array and down
        /// its height in the left array; the above writes stop at the array's end and the left rows
        /// wrap within the superblock.
        /// </summary>
        private void UpdatePartitionContext(
            int row, int column, BlockSize subSize, BlockSize blockSize)
        {
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            int sbMask = _sequence.SuperblockSizeMi - 1;
            for (int i = 0; i < width4 && column + i < _tile.AbovePartitionContext.Length; i++)
            {
                _tile.AbovePartitionContext[column + i] = PartitionContextAbove[(int)subSize];
            }
            for (int i = 0; i < height4; i++)
            {
                _tile.LeftPartitionContext[(row + i) & sbMask] =
                    PartitionContextLeft[(int)subSize];
            }
        }

        /// <summary>Partition context update after finishing a partition.</summary>
        private void FinishPartition(
            int row, int column, BlockSize blockSize, BlockSize subSize,
            PartitionType partition)
        {
            // Sizes below 8x8 read no partition symbol and leave the context alone.
            if (blockSize < BlockSize.Block8x8)
            {
                return;
            }
            int halfBlock4x4 = Av1Constants.BlockWidth4x4(blockSize) >> 1;
            BlockSize splitSize = Av1Constants.Subsize(PartitionType.Split, blockSize);
            switch (partition)
            {
                case PartitionType.Split:
                    // Larger splits leave context updates to their children; an 8x8 split has
                    // sub-8x8 children that return early, so it records the context itself.
                    if (blockSize == BlockSize.Block8x8)
                    {
                        UpdatePartitionContext(row, column, subSize, blockSize);
                    }
                    break;
                case PartitionType.None:
                case PartitionType.Horizontal:
                case PartitionType.Vertical:
                case PartitionType.Horizontal4:
                case PartitionType.Vertical4:
                    // Whole-block and strip partitions store subSize's value over the full block.
                    UpdatePartitionContext(row, column, subSize, blockSize);
                    break;
                // HorizontalA stores the quarter size's value over the top half and subSize's
                // value over the bottom half; the second call covers the same columns, so the
                // above array ends up holding subSize's value.
                case PartitionType.HorizontalA:
                    UpdatePartitionContext(row, column, splitSize, subSize);
                    UpdatePartitionContext(row + halfBlock4x4, column, subSize, subSize);
                    break;
                // HorizontalB is the mirror image: subSize's value on top, then the quarter size's
                // value on the bottom half, which is what the above array keeps.
                case PartitionType.HorizontalB:
                    UpdatePartitionContext(row, column, subSize, subSize);
                    UpdatePartitionContext(row + halfBlock4x4, column, splitSize, subSize);
                    break;
                // VerticalA stores the quarter size's value over the left half and subSize's value
                // over the right half; rows are shared, so the left array keeps subSize's value.
                case PartitionType.VerticalA:
                    UpdatePartitionContext(row, column, splitSize, subSize);
                    UpdatePartitionContext(row, column + halfBlock4x4, subSize, subSize);
                    break;
                // VerticalB stores subSize's value on the left half, then the quarter size's value
                // on the right, which the left array keeps.
                case PartitionType.VerticalB:
                    UpdatePartitionContext(row, column, subSize, subSize);
                    UpdatePartitionContext(row, column + halfBlock4x4, splitSize, subSize);
                    break;
            }
        }

        /// <summary>
        /// Zeroes the coefficient level and DC-sign contexts under a skipped block so later blocks
        /// see it as having no coefficients.
        /// </summary>
        private void ResetBlockContext(int width4, int height4)
        {
            // Chroma contexts are reset only for blocks that carry chroma.
            for (int plane = 0; plane < (_hasChroma ? _sequence.NumPlanes : 1); plane++)
            {
                // Chroma contexts count positions in chroma units, so block coordinates are
                // shifted down by the subsampling.
                int subX = plane > 0 ? _sequence.SubsamplingX : 0;
                int subY = plane > 0 ? _sequence.SubsamplingY : 0;
                byte[] aboveLevel = _tile.AboveLevelContext[plane];
                sbyte[] aboveDc = _tile.AboveDcContext[plane];
                byte[] leftLevel = _tile.LeftLevelContext[plane];
                sbyte[] leftDc = _tile.LeftDcContext[plane];
                // The entries covered are those from the block's first to its last unit in the
                // plane, so a 4-wide block carrying 4:2:0 chroma still resets one.
                for (int above = _miCol >> subX; above < (_miCol + width4) >> subX; above++)
                {
                    // Stops at the end of the above arrays so blocks reaching past them do not
                    // write out of range.
                    if (above >= aboveLevel.Length)
                    {
                        break;
                    }
                    aboveLevel[above] = 0;
                    aboveDc[above] = 0;
                }
                for (int row = _miRow >> subY; row < (_miRow + height4) >> subY; row++)
                {
                    // Left contexts are indexed as the coefficient reads index them: in the
                    // plane's own units, counted from the 32-unit row above the block.
                    int left = row - ((_miRow & ~31) >> subY);
                    // With _miRow 37, height 1 and 4:2:0, row runs from 18 to 18 and left = 18 -
                    // (32 >> 1) = 2.
                    if (left >= leftLevel.Length)
                    {
                        break;
                    }
                    leftLevel[left] = 0;
                    leftDc[left] = 0;
                }
            }
        }

        // ------------------------------------------------------- mode info

        private void ReadModeInfo()
        {
            // Clears the previous block's decisions, since the reads below only set the fields
            // they apply to.
            _segmentId = 0;
            _skip = false;
            _useFilterIntra = false;
            _filterIntraMode = 0;
            _paletteSizeY = 0;
            _paletteSizeUv = 0;
            _angleDeltaY = 0;
            _angleDeltaUv = 0;
            // When the segment id comes before skip it may force skip through the segmentation
            // feature; otherwise skip is read first and may suppress the segment symbol.
            if (_header.Segmentation.SegIdPreSkip)
            {
                ReadIntraSegmentId();
            }
            _skip = ReadSkip();
            if (!_header.Segmentation.SegIdPreSkip)
            {
                ReadIntraSegmentId();
            }
            // CDEF, delta q and delta lf are read after skip, because a skipped block reads
            // neither a CDEF index nor, at superblock size, the deltas.
            ReadCdef();
            ReadDeltaQIndex();
            ReadDeltaLoopFilter();
            // Cleared after the first block of the superblock, so later blocks in it read no
            // deltas.
            _tile.ReadDeltas = false;
            _yMode = ReadIntraFrameYMode();
            _angleDeltaY = ReadAngleDelta(_yMode, _tile.Cdf.AngleDelta);
            if (_hasChroma)
            {
                _uvMode = ReadUvMode();
                _angleDeltaUv = ReadAngleDelta(_uvMode, _tile.Cdf.AngleDelta);
                if (_uvMode == PredictionMode.UvCflPred)
                {
                    ReadCflAlphas();
                }
            }
            else
            {
                // Blocks without chroma store DC as their chroma mode, which later neighbours may
                // read.
                _uvMode = PredictionMode.DcPred;
            }
            // Palette comes after the modes because it needs DC prediction; filter intra comes
            // after palette because a luma palette rules it out.
            ReadPaletteModeInfo();
            ReadFilterIntraMode();
        }

        private void ReadIntraSegmentId()
        {
            // With segmentation off the segment id is 0 and no symbol is read.
            _segmentId = _header.Segmentation.Enabled ? ReadSegmentId() : 0;
            _lossless = _header.LosslessArray[_segmentId];
        }

        /// <summary>Decodes seg_id (libaom read_intra_segment_id).</summary>
        private int ReadSegmentId()
        {
            // Neighbour segment ids, or -1 where a neighbour is outside the tile.
            int aboveSegPredContext = _availableUp ? _state.SegmentIds[_miRow - 1, _miCol] : -1;
            int leftSegPredContext = _availableLeft ? _state.SegmentIds[_miRow, _miCol - 1] : -1;
            int upLeftSegPredContext = _availableUp && _availableLeft
                ? _state.SegmentIds[_miRow - 1, _miCol - 1] : -1;

            // Prediction prefers left when above is missing, above when left is missing, and
            // otherwise above only if the above-left neighbour agrees with it; with above 2, left
            // 3 and above-left 2 the prediction is 2.
            int predictedSegmentId;
            if (aboveSegPredContext == -1)
            {
                predictedSegmentId = leftSegPredContext == -1 ? 0 : leftSegPredContext;
            }
            else if (leftSegPredContext == -1)
            {
                predictedSegmentId = aboveSegPredContext;
            }
            else
            {
                predictedSegmentId = upLeftSegPredContext == aboveSegPredContext
                    ? aboveSegPredContext : leftSegPredContext;
            }
            // When skip was read first and is set, the predicted id is used and no symbol is read.
            if (_skip)
            {
                return predictedSegmentId;
            }
            // Context counts neighbour agreement: 2 when all three match, 1 when any two match, 0
            // otherwise or when above-left is missing.
            int ctx;
            if (upLeftSegPredContext < 0)
            {
                ctx = 0;
            }
            else if (upLeftSegPredContext == aboveSegPredContext
                && upLeftSegPredContext == leftSegPredContext)
            {
                ctx = 2;
            }
            else if (upLeftSegPredContext == aboveSegPredContext
                || upLeftSegPredContext == leftSegPredContext
                || aboveSegPredContext == leftSegPredContext)
            {
                ctx = 1;
            }
            else
            {
                ctx = 0;
            }
            int diff = _tile.Reader.ReadSymbol(_tile.Cdf.SpatialPredSegTree[ctx]);
            // The decoded difference is mapped around the prediction within the active segment
            // range.
            return NegativeDeinterleave(diff, predictedSegmentId,
                _header.Segmentation.LastActiveSegId + 1);
        }

        /// <summary>
        /// Maps a coded difference back to a value near the reference, alternating above and below
        /// it; with max 8 and reference 2, diff 0..5 give 2, 3, 1, 4, 0, 5.
        /// </summary>
        private static int NegativeDeinterleave(int diff, int reference, int max)
        {
            if (reference == 0)
            {
                return diff;
            }
            // At the top of the range only lower values remain, so with max 8 and reference 7,
            // diff 0 gives 7 and diff 2 gives 5.
            if (reference >= max - 1)
            {
                return max - diff - 1;
            }
            // In the lower half the alternation runs until the values below run out, after which
            // diff is the value itself.
            if (2 * reference < max)
            {
                if (diff <= 2 * reference)
                {
                    return (diff & 1) != 0 ? reference + ((diff + 1) >> 1) : reference - (diff >> 1);
                }
                return diff;
            }
            // In the upper half the alternation runs until the values above run out; with max 8
            // and reference 5, diff 0..4 give 5, 6, 4, 7, 3 and diff 5 gives 2.
            if (diff <= 2 * (max - reference - 1))
            {
                return (diff & 1) != 0 ? reference + ((diff + 1) >> 1) : reference - (diff >> 1);
            }
            return max - (diff + 1);
        }

        private bool ReadSkip()
        {
            // Relies on the segment id already being read, which is the case only when the segment
            // id precedes skip.
            if (_header.Segmentation.SegIdPreSkip
                && _header.Segmentation.IsFeatureActive(_segmentId, SegLvlSkip))
            {
                return true;
            }
            // Context is the number of available neighbours that were skipped, 0 to 2.
            int above = _availableUp && _state.Skips[_miRow - 1, _miCol] ? 1 : 0;
            int left = _availableLeft && _state.Skips[_miRow, _miCol - 1] ? 1 : 0;
            int ctx = above + left;
            return _tile.Reader.ReadSymbol(_tile.Cdf.SkipTxfm[ctx]) != 0;
        }

        private void ReadCdef()
        {
            // Nothing is read for skipped blocks, coded-lossless frames, streams without CDEF or
            // frames using intra block copy.
            if (_skip || _header.CodedLossless || !_sequence.EnableCdef || _header.AllowIntrabc)
            {
                return;
            }
            // CDEF units are 16 mode-info units (64 samples) square; masking rounds the position
            // down, so miRow 21 maps to 16.
            int cdefSize4 = 1 << 4;
            int mask = ~(cdefSize4 - 1);
            int row = _miRow & mask;
            int column = _miCol & mask;
            // Only the first non-skipped block in a CDEF unit reads the index; later blocks in
            // that unit keep it.
            if (_state.GetCdef(row, column) != -1)
            {
                return;
            }
            // The index is a raw literal of Cdef.Bits bits.
            int index = (int)_tile.Reader.ReadLiteral(_header.Cdef.Bits);
            _state.SetCdef(row, column, index);
            // Blocks spanning several CDEF units set them all.
            int width4 = Av1Constants.BlockWidth4x4(_miSize);
            int height4 = Av1Constants.BlockHeight4x4(_miSize);
            // A 128-wide or 128-high block covers several CDEF units and gives them all the same
            // index; a 128x128 block at (0,0) sets (0,0), (0,16), (16,0) and (16,16).
            for (int r = row; r < row + height4; r += cdefSize4)
            {
                for (int c = column; c < column + width4; c += cdefSize4)
                {
                    _state.SetCdef(r, c, index);
                }
            }
        }

        /// <summary>
        /// Trace-only summary of a transform block's coefficients: the sum of magnitudes and the
        /// six largest by magnitude.
        /// </summary>
        private void TraceCoefficients(TxSize txSize, int dcStep, int acStep)
        {
            int w = Av1Constants.TxWidth(txSize);
            int h = Av1Constants.TxHeight(txSize);
            int n = w * h;
            long sumAbs = 0;
            for (int i = 0; i < n; i++)
            {
                sumAbs += Math.Abs(_coefficients[i]);
            }
            // Top six coefficients by |value|.
            bool[] taken = new bool[n];
            var sb = new System.Text.StringBuilder();
            // Each pass picks the largest magnitude not yet taken; ties keep the lowest index, and
            // zeros are never picked because the comparison is strictly greater than 0.
            for (int pick = 0; pick < 6; pick++)
            {
                int best = -1; int bestVal = 0;
                for (int i = 0; i < n; i++)
                {
                    if (!taken[i] && Math.Abs(_coefficients[i]) > Math.Abs(bestVal))
                    {
                        bestVal = _coefficients[i]; best = i;
                    }
                }
                if (best < 0) break;
                taken[best] = true;
                sb.Append("[" + best + "]=" + bestVal + " ");
            }
            Trace.WriteLine("      dq sumabs=" + sumAbs + " step=" + dcStep + "/" + acStep +
                " biggest " + sb);
        }

        /// <summary>Decodes delta_qindex and updates the per-block quantization
        /// index (libaom read_delta_qindex).</summary>
        private void ReadDeltaQIndex()
        {
            // A skipped block the size of a whole superblock reads no delta q.
            if (_miSize == (_sequence.Use128x128Superblock
                    ? BlockSize.Block128x128 : BlockSize.Block64x64) && _skip)
            {
                return;
            }
            if (!_tile.ReadDeltas)
            {
                return;
            }
            // Symbols 0 to 2 are the magnitude itself and 3 escapes to a longer code.
            int abs = _tile.Reader.ReadSymbol(_tile.Cdf.DeltaQ);
            const int DeltaQSmall = 3;
            if (abs == DeltaQSmall)
            {
                // Three bits give a length of 1 to 8 bits, and the magnitude is that literal + 1 +
                // 2^length; length 2 with literal 3 gives 3 + 1 + 4 = 8, and the smallest escape
                // value is 3.
                int extraBits = (int)_tile.Reader.ReadLiteral(3) + 1;
                abs = (int)_tile.Reader.ReadLiteral(extraBits) + 1 + (1 << extraBits);
            }
            if (abs != 0)
            {
                int sign = _tile.Reader.ReadBool();
                int scaled = sign != 0 ? -abs : abs;
                // The signed delta is scaled by DeltaQRes and added to the running q index,
                // clamped to 1..255; q 100 with delta -3 and DeltaQRes 2 becomes 100 - 12 = 88.
                _tile.CurrentQIndex = Av1Constants.Clip3(
                    1, 255, _tile.CurrentQIndex + (scaled << _header.DeltaQRes));
            }
        }

        /// <summary>Decodes delta_lf (libaom read_delta_lf).</summary>
        private void ReadDeltaLoopFilter()
        {
            // As for delta q, a skipped block the size of a whole superblock reads no delta lf.
            if (_miSize == (_sequence.Use128x128Superblock
                    ? BlockSize.Block128x128 : BlockSize.Block64x64) && _skip)
            {
                return;
            }
            if (!_tile.ReadDeltas || !_header.DeltaLfPresent)
            {
                return;
            }
            bool deltaLfMulti = _header.DeltaLfMulti;
            // Multi mode reads one delta per loop-filter edge type (4 with chroma, 2 monochrome)
            // with one CDF each; otherwise one delta is read with a single shared CDF.
            int lfCount = deltaLfMulti
                ? (_sequence.NumPlanes > 1 ? FrameLfCount : 2) : 1;
            for (int i = 0; i < lfCount; i++)
            {
                ushort[] cdf = deltaLfMulti ? _tile.Cdf.DeltaLfMulti[i] : _tile.Cdf.DeltaLf;
                int abs = _tile.Reader.ReadSymbol(cdf);
                const int DeltaLfSmall = 3;
                // The same escape coding as delta q: a length of 1 to 8 bits, then literal + 1 +
                // 2^length.
                if (abs == DeltaLfSmall)
                {
                    int extraBits = (int)_tile.Reader.ReadLiteral(3) + 1;
                    abs = (int)_tile.Reader.ReadLiteral(extraBits) + 1 + (1 << extraBits);
                }
                if (abs != 0)
                {
                    int sign = _tile.Reader.ReadBool();
                    int scaled = sign != 0 ? -abs : abs;
                    // Each delta accumulates into its own running value, scaled by DeltaLfRes and
                    // clamped to -63..63.
                    _tile.DeltaLf[i] = Av1Constants.Clip3(-MaxLoopFilterValue, MaxLoopFilterValue,
                        _tile.DeltaLf[i] + (scaled << _header.DeltaLfRes));
                }
            }
        }

        /// <summary>Reads the intra luma mode using the above / left neighbours.</summary>
        private PredictionMode ReadIntraFrameYMode()
        {
            // Missing neighbours count as DC prediction; each neighbour's mode is reduced to a
            // context class before indexing the CDF.
            PredictionMode above = _availableUp
                ? (PredictionMode)_state.YModes[_miRow - 1, _miCol] : PredictionMode.DcPred;
            PredictionMode left = _availableLeft
                ? (PredictionMode)_state.YModes[_miRow, _miCol - 1] : PredictionMode.DcPred;
            int aboveContext = Av1Geometry.IntraModeContext[(int)above];
            int leftContext = Av1Geometry.IntraModeContext[(int)left];
            return (PredictionMode)_tile.Reader.ReadSymbol(_tile.Cdf.KfYMode[aboveContext][leftContext]);
        }

        /// <summary>Decodes cfl_alpha_signs / cfl_alpha_u / cfl_alpha_v.</summary>
        private void ReadCflAlphas()
        {
            // The symbol excludes the case where both signs are zero, hence the + 1; symbol 4
            // gives jointSign 5, so U is negative (5 / 3 = 1) and V is positive (5 % 3 = 2).
            int jointSign = _tile.Reader.ReadSymbol(_tile.Cdf.CflSign) + 1;
            int signU = jointSign / CflSigns;            // 0 zero, 1 negative, 2 positive
            int signV = jointSign % CflSigns;
            _cflAlphaU = 0;
            _cflAlphaV = 0;
            if (signU != 0)
            {
                // The U context pairs its own sign with V's sign; with U negative and V positive
                // it is 0 * 3 + 2 = 2.
                int ctx = (signU - 1) * CflSigns + signV;
                // Magnitudes are coded minus one, since a zero alpha is signalled through the
                // sign.
                _cflAlphaU = 1 + _tile.Reader.ReadSymbol(_tile.Cdf.CflAlpha[ctx]);
                if (signU == CflSignNegative)
                {
                    _cflAlphaU = -_cflAlphaU;
                }
            }
            if (signV != 0)
            {
                // The V context swaps the roles; with V positive and U negative it is 1 * 3 + 1 =
                // 4.
                int ctx = (signV - 1) * CflSigns + signU;
                _cflAlphaV = 1 + _tile.Reader.ReadSymbol(_tile.Cdf.CflAlpha[ctx]);
                if (signV == CflSignNegative)
                {
                    _cflAlphaV = -_cflAlphaV;
                }
            }
        }

        /// <summary>Adds the scaled luma AC term to a chroma prediction.</summary>
        private void PredictChromaFromLuma(int plane, int startX, int startY, TxSize txSize)
        {
            // The signal buffer grows to the largest transform seen and is reused afterwards.
            int count = Av1Constants.TxWidth(txSize) * Av1Constants.TxHeight(txSize);
            if (_cflSignal == null || _cflSignal.Length < count)
            {
                _cflSignal = new int[count];
            }
            // The luma signal is taken from already reconstructed luma, bounded by the last luma
            // transform extent recorded in TransformBlock, so luma of the chunk must be decoded
            // before its chroma.
            ChromaFromLuma.Signal(_frame, startX, startY, txSize,
                _sequence.SubsamplingX, _sequence.SubsamplingY,
                _maxLumaWidth, _maxLumaHeight, _cflSignal);
            ChromaFromLuma.Apply(_frame, plane, startX, startY, txSize,
                plane == 1 ? _cflAlphaU : _cflAlphaV, _cflSignal, _sequence.BitDepth);
        }

        /// <summary>Symmetric rounding shift as used by get_scaled_luma_q0.</summary>
        private static int RoundShiftSigned(int value, int bits)
        {
            // Negative values are rounded on their magnitude, so the result is symmetric: f(-v)
            // equals -f(v).
            return value < 0
                ? -Av1Constants.RoundShift(-value, bits)
                : Av1Constants.RoundShift(value, bits);
        }

        /// <summary>Decodes the angle delta symbol for a directional mode.</summary>
        private int ReadAngleDelta(PredictionMode mode, ushort[][] cdf)
        {
            // Only directional modes carry an angle delta.
            if (!Av1Constants.IsDirectional(mode))
            {
                return 0;
            }
            // Block sizes below 8x8 have no angle delta symbol.
            if (_miSize < BlockSize.Block8x8)
            {
                return 0;
            }
            // Directional modes index the CDF from VPred onwards, so VPred uses context 0.
            int context = (int)mode - (int)PredictionMode.VPred;
            // MAX_ANGLE_DELTA is 3, so the symbol has 7 alternatives.
            return _tile.Reader.ReadSymbol(cdf[context]) - 3;
        }

        /// <summary>Decodes the palette mode info for the current block.</summary>
        private void ReadPaletteModeInfo()
        {
            // Palette needs screen-content tools and a block from 8x8 up to 64 samples on each
            // side.
            if (!_header.AllowScreenContentTools)
            {
                return;
            }
            if (_miSize < BlockSize.Block8x8)
            {
                return;
            }
            if (Av1Constants.BlockWidth(_miSize) > 64 || Av1Constants.BlockHeight(_miSize) > 64)
            {
                return;
            }
            // Size context is log2 of width plus log2 of height in units, minus 2; 8x8 gives 0,
            // 16x8 gives 1 and 64x64 gives 6.
            int ctx = Log2(Av1Constants.BlockWidth4x4(_miSize)) +
                      Log2(Av1Constants.BlockHeight4x4(_miSize)) - 2;
            // A luma palette is possible only with DC prediction; its context counts neighbours
            // that used one, 0 to 2.
            if (_yMode == PredictionMode.DcPred)
            {
                int modeCtx = 0;
                if (_availableUp && _state.PaletteSizeY[_miRow - 1, _miCol] > 0)
                {
                    modeCtx += 1;
                }
                if (_availableLeft && _state.PaletteSizeY[_miRow, _miCol - 1] > 0)
                {
                    modeCtx += 1;
                }
                if (_tile.Reader.ReadSymbol(_tile.Cdf.PaletteYMode[ctx][modeCtx]) != 0)
                {
                    // The size is the symbol plus 2, and the colours are read against a cache
                    // built from the above and left neighbours' palettes.
                    _paletteSizeY = _tile.Reader.ReadSymbol(_tile.Cdf.PaletteYSize[ctx]) + 2;
                    int cache = PaletteCoding.GetCache(_state, 0, _miRow, _miCol,
                        _availableLeft, _paletteCache);
                    PaletteCoding.ReadColors(_tile.Reader, _paletteCache, cache,
                        _paletteY, _paletteSizeY, _sequence.BitDepth, true);
                }
            }
            // A chroma palette is possible only with chroma DC prediction; its context is whether
            // the luma used a palette.
            if (_hasChroma && _uvMode == PredictionMode.DcPred)
            {
                int modeCtx = _paletteSizeY > 0 ? 1 : 0;
                if (_tile.Reader.ReadSymbol(_tile.Cdf.PaletteUvMode[modeCtx]) != 0)
                {
                    _paletteSizeUv = _tile.Reader.ReadSymbol(_tile.Cdf.PaletteUvSize[ctx]) + 2;
                    int cache = PaletteCoding.GetCache(_state, 1, _miRow, _miCol,
                        _availableLeft, _paletteCache);
                    PaletteCoding.ReadColors(_tile.Reader, _paletteCache, cache,
                        _paletteU, _paletteSizeUv, _sequence.BitDepth, false);
                    // V colours are read by their own routine, without the neighbour cache.
                    PaletteCoding.ReadColorsV(_tile.Reader, _paletteV, _paletteSizeUv,
                        _sequence.BitDepth);
                }
            }
        }

        /// <summary>Reads the palette colour maps (palette_tokens).</summary>
        private void ReadPaletteTokens(BlockSize blockSize)
        {
            // Colour maps are read only for planes that use a palette.
            if (_paletteSizeY == 0 && _paletteSizeUv == 0)
            {
                return;
            }
            int blockWidth = Av1Constants.BlockWidth(blockSize);
            int blockHeight = Av1Constants.BlockHeight(blockSize);
            // The on-screen part is clipped to the frame; a 64-wide block with 10 units left in
            // the frame has an on-screen width of 40.
            int onscreenWidth = Math.Min(blockWidth, (_header.MiCols - _miCol) * MiSize);
            int onscreenHeight = Math.Min(blockHeight, (_header.MiRows - _miRow) * MiSize);
            if (_paletteSizeY > 0)
            {
                PaletteCoding.ReadColorMap(_tile, _colorMapY, _paletteSizeY,
                    blockWidth, blockHeight, onscreenWidth, onscreenHeight, false);
            }
            if (_paletteSizeUv > 0)
            {
                int subX = _sequence.SubsamplingX;
                int subY = _sequence.SubsamplingY;
                int blockWidthUv = blockWidth >> subX;
                int blockHeightUv = blockHeight >> subY;
                int onscreenWidthUv = onscreenWidth >> subX;
                int onscreenHeightUv = onscreenHeight >> subY;
                // A chroma block narrower or shorter than 4 samples has 2 added to both its full
                // and on-screen extent, so a width of 2 becomes 4.
                if (blockWidthUv < MiSize)
                {
                    blockWidthUv += 2;
                    onscreenWidthUv += 2;
                }
                if (blockHeightUv < MiSize)
                {
                    blockHeightUv += 2;
                    onscreenHeightUv += 2;
                }
                PaletteCoding.ReadColorMap(_tile, _colorMapUv, _paletteSizeUv,
                    blockWidthUv, blockHeightUv, onscreenWidthUv, onscreenHeightUv, true);
            }
        }

        /// <summary>Returns the quantiser-matrix level used for a plane.</summary>
        private int QmLevel(int plane)
        {
            // Uses the plane's quantiser-matrix level when matrices are on, and the fixed level 15
            // otherwise.
            QuantizationParams q = _header.Quantization;
            return q.UsingQMatrix ? (plane == 0 ? q.QmY : plane == 1 ? q.QmU : q.QmV)
                : 15;
        }

        /// <summary>
        /// Smallest power of two not below value, so Log2(1) is 0, Log2(4) is 2 and Log2(5) is 3;
        /// inputs of 1 or less give 0.
        /// </summary>
        private static int Log2(int value)
        {
            int log = 0;
            while ((1 << log) < value)
            {
                log++;
            }
            return log;
        }

        private void ReadFilterIntraMode()
        {
            // Filter intra needs the sequence flag, DC luma prediction, no luma palette and no
            // side above 32 samples.
            if (!_sequence.EnableFilterIntra)
            {
                return;
            }
            if (_yMode != PredictionMode.DcPred || _paletteSizeY != 0)
            {
                return;
            }
            if (Math.Max(Av1Constants.BlockWidth(_miSize), Av1Constants.BlockHeight(_miSize)) > 32)
            {
                return;
            }
            // The on/off CDF is chosen by block size, and the mode is read only when filter intra
            // is on.
            _useFilterIntra = _tile.Reader.ReadSymbol(_tile.Cdf.FilterIntra[(int)_miSize]) != 0;
            if (_useFilterIntra)
            {
                _filterIntraMode = _tile.Reader.ReadSymbol(_tile.Cdf.FilterIntraMode);
            }
        }

        private void ReadBlockTxSize()
        {
            // Lossless blocks use 4x4 transforms and read no size.
            if (_lossless)
            {
                _txSize = TxSize.Tx4x4;
                return;
            }
            // Without per-block selection, or when the largest size is already 4x4, the largest
            // rectangular transform for the block is used.
            TxSize maxRectTxSize = (TxSize)Av1Geometry.MaxTxsizeRect[(int)_miSize];
            if (_header.TxMode != TxMode.Select)
            {
                _txSize = maxRectTxSize;
                return;
            }
            if (maxRectTxSize == TxSize.Tx4x4)
            {
                _txSize = maxRectTxSize;
                return;
            }
            int ctx = TxSizeContext(maxRectTxSize);
            // The symbol is a depth; the size steps down through SubTxSizeMap that many times, so
            // depth 2 applies two steps to the maximum size.
            int depth = _tile.Reader.ReadSymbol(
                _tile.Cdf.TxSize[TxSizeCategory(maxRectTxSize)][ctx]);
            _txSize = maxRectTxSize;
            for (int i = 0; i < depth; i++)
            {
                _txSize = (TxSize)Av1Geometry.SubTxSizeMap[(int)_txSize];
            }
        }

        /// <summary>Category : TX_8X8 → 0, TX_16X16 → 1, ... TX_64X64 → 3, ...</summary>
        private static int TxSizeCategory(TxSize maxRect)
        {
            // Counts the sub-size steps from the maximum size down to 4x4, minus one, so a size
            // one step above 4x4 is category 0; the loop stops after ten steps.
            int depth = 0;
            TxSize size = maxRect;
            while (size != TxSize.Tx4x4 && depth < 10)
            {
                size = (TxSize)Av1Geometry.SubTxSizeMap[(int)size];
                depth++;
            }
            // depth is the number of sub-size steps from maxRect down to 4x4.
            return depth - 1;
        }

        /// <summary>Transform size context (libaom get_tx_size_context).</summary>
        private int TxSizeContext(TxSize maxRect)
        {
            // Each side counts as wide when its stored transform extent is at least this block's
            // maximum transform extent on that axis.
            int maxTxWide = Av1Constants.TxWidth(maxRect);
            int maxTxHigh = Av1Constants.TxHeight(maxRect);
            int sbMask = _sequence.SuperblockSizeMi - 1;
            // A side predicts "wide" when its transform edge is at least as
            // large as the maximum transform of this block.
            int above = _tile.AboveTxContext[_miCol] >= maxTxWide ? 1 : 0;
            int left = _tile.LeftTxContext[_miRow & sbMask] >= maxTxHigh ? 1 : 0;
            // Only available sides count, so the context is 0 to 2.
            if (!_availableUp && !_availableLeft)
            {
                return 0;
            }
            if (!_availableUp)
            {
                return left;
            }
            if (!_availableLeft)
            {
                return above;
            }
            return above + left;
        }

        private void SetTxfmContexts(int width4, int height4)
        {
            // Records the chosen luma transform's width and height in samples for every unit the
            // block covers; later blocks compare against them in TxSizeContext.
            int txWide = Av1Constants.TxWidth(_txSize);
            int txHigh = Av1Constants.TxHeight(_txSize);
            int sbMask = _sequence.SuperblockSizeMi - 1;
            for (int i = 0; i < width4; i++)
            {
                int above = _miCol + i;
                if (above >= _tile.AboveTxContext.Length)
                {
                    break;
                }
                // Above writes stop at the array's end; the value is clamped to fit a byte.
                _tile.AboveTxContext[above] = (byte)Math.Min(txWide, 255);
            }
            for (int i = 0; i < height4; i++)
            {
                // Left entries wrap within the superblock through the mask.
                _tile.LeftTxContext[(_miRow + i) & sbMask] = (byte)Math.Min(txHigh, 255);
            }
        }

        /// <summary>Reads and reconstructs the coefficients and pixels of the block.</summary>
        private void Residual()
        {
            // Blocks are processed in chunks of at most 64x64; a 128x64 block gives 2 by 1 chunks
            // and a 32x32 block one chunk.
            int blockWidth = Av1Constants.BlockWidth(_miSize);
            int blockHeight = Av1Constants.BlockHeight(_miSize);
            int unitXCount = Math.Max(1, blockWidth >> 6);
            int unitYCount = Math.Max(1, blockHeight >> 6);
            BlockSize chunkSize = ChunkBlockSize();
            for (int chunkY = 0; chunkY < unitYCount; chunkY++)
            {
                for (int chunkX = 0; chunkX < unitXCount; chunkX++)
                {
                    // Within a chunk luma is done before chroma, so CFL in the chunk sees
                    // reconstructed luma; blocks without chroma process luma only.
                    for (int plane = 0; plane < (_hasChroma ? _sequence.NumPlanes : 1); plane++)
                    {
                        int subX = plane > 0 ? _sequence.SubsamplingX : 0;
                        int subY = plane > 0 ? _sequence.SubsamplingY : 0;
                        // Lossless forces 4x4 transforms in every plane.
                        TxSize planeTxSize = _lossless ? TxSize.Tx4x4 : PlaneTxSize(plane, subX, subY);
                        int stepX = Av1Constants.TxWidth4x4(planeTxSize);
                        int stepY = Av1Constants.TxHeight4x4(planeTxSize);
                        BlockSize planeSize = PlaneBlockSizeOf(chunkSize, subX, subY);
                        int blockWidth4 = Av1Constants.BlockWidth4x4(planeSize);
                        int blockHeight4 = Av1Constants.BlockHeight4x4(planeSize);
                        // The block's top-left in the plane's samples; with 4:2:0, chroma of a
                        // block at miCol 32 starts at (32 >> 1) * 4 = 64.
                        int baseX = (_miCol >> subX) << 2;
                        int baseY = (_miRow >> subY) << 2;
                        // The chunk offset in the plane's 4-sample units; chunk 1 moves 16 units
                        // in luma or 8 units in 4:2:0 chroma.
                        int stepDownX = chunkX << 4 >> subX;
                        int stepDownY = chunkY << 4 >> subY;
                        // Transform blocks are visited row by row in steps of the transform's size
                        // in units.
                        for (int y = 0; y < blockHeight4; y += stepY)
                        {
                            for (int x = 0; x < blockWidth4; x += stepX)
                            {
                                TransformBlock(plane, baseX, baseY, planeTxSize,
                                    x + stepDownX, y + stepDownY, planeSize);
                            }
                        }
                    }
                }
            }
        }

        private BlockSize ChunkBlockSize()
        {
            // The chunk is the block clipped to 64 on each side; if no BlockSize has those
            // dimensions the block size itself is returned.
            int chunkWidth = Math.Min(64, Av1Constants.BlockWidth(_miSize));
            int chunkHeight = Math.Min(64, Av1Constants.BlockHeight(_miSize));
            for (int size = (int)BlockSize.Block4x4; size < BlockSizes; size++)
            {
                if (Av1Geometry.BlockSizeWide[size] == chunkWidth &&
                    Av1Geometry.BlockSizeHigh[size] == chunkHeight)
                {
                    return (BlockSize)size;
                }
            }
            return _miSize;
        }

        /// <summary>Computes the transform size of a chroma plane block.</summary>
        private TxSize PlaneTxSize(int plane, int subX, int subY)
        {
            // Luma uses the block's chosen transform size; chroma uses the largest rectangular
            // size for the chroma block, adjusted by CoefficientDecoder.AdjustedTxSize.
            if (plane == 0)
            {
                return _txSize;
            }
            BlockSize planeSize = PlaneBlockSize(subX, subY);
            return CoefficientDecoder.AdjustedTxSize(
                (TxSize)Av1Geometry.MaxTxsizeRect[(int)planeSize]);
        }

        /// <summary>Fills one transform block with palette colours.</summary>
        private void PredictPalette(int plane, int startX, int startY,
            int x, int y, TxSize txSize)
        {
            // x and y are 4-sample offsets within the plane block, so the map position of sample
            // (i, j) is (x * 4 + i, y * 4 + j).
            byte[,] map = plane == 0 ? _colorMapY : _colorMapUv;
            int[] palette = plane == 0 ? _paletteY : plane == 1 ? _paletteU : _paletteV;
            int wide = Av1Constants.TxWidth(txSize);
            int high = Av1Constants.TxHeight(txSize);
            for (int j = 0; j < high; j++)
            {
                for (int i = 0; i < wide; i++)
                {
                    byte index = map[y * MiSize + j, x * MiSize + i];
                    _frame.SetSample(plane, startX + i, startY + j, (ushort)palette[index]);
                }
            }
        }

        private BlockSize PlaneBlockSize(int subX, int subY)
        {
            return PlaneBlockSizeOf(_miSize, subX, subY);
        }

        private BlockSize PlaneBlockSizeOf(BlockSize blockSize, int subX, int subY)
        {
            // Halves the unit dimensions per subsampled axis with a floor of one unit; 4:2:0 turns
            // 16x8 (4x2 units) into 8x4 and keeps 4x4 as 4x4.
            if (subX == 0 && subY == 0)
            {
                return blockSize;
            }
            int width = Math.Max(1, Av1Constants.BlockWidth4x4(blockSize) >> subX);
            int height = Math.Max(1, Av1Constants.BlockHeight4x4(blockSize) >> subY);
            for (int size = (int)BlockSize.Block4x4; size < BlockSizes; size++)
            {
                if (Av1Geometry.MiSizeWide[size] == width &&
                    Av1Geometry.MiSizeHigh[size] == height)
                {
                    return (BlockSize)size;
                }
            }
            // Sizes with no matching BlockSize are returned unchanged.
            return blockSize;
        }

        /// <summary>Predicts, reads and reconstructs one transform block.</summary>
        private void TransformBlock(
            int plane, int baseX, int baseY, TxSize txSize, int x, int y, BlockSize planeSize)
        {
            // x and y are offsets in the plane's 4-sample units, turned into plane sample
            // positions here.
            int startX = baseX + 4 * x;
            int startY = baseY + 4 * y;
            int subX = plane > 0 ? _sequence.SubsamplingX : 0;
            int subY = plane > 0 ? _sequence.SubsamplingY : 0;
            // Plane dimensions derived from the mode-info grid; a transform block starting past
            // them is skipped entirely, with no prediction, no coefficients and no decoded flags.
            int maxX = (_header.MiCols * MiSize) >> subX;
            int maxY = (_header.MiRows * MiSize) >> subY;
            if (startX >= maxX || startY >= maxY)
            {
                return;
            }
            int txWidth4 = Av1Constants.TxWidth4x4(txSize);
            int txHeight4 = Av1Constants.TxHeight4x4(txSize);
            int mask = _sequence.SuperblockSizeMi - 1;
            // The position is converted back to luma units, masked into the superblock and scaled
            // to the plane; 4:2:0 chroma at startY 72 with a 16-unit superblock gives 36, then 4,
            // then 2.
            int baseYMi = (startY << subY) >> 2;
            int baseXMi = (startX << subX) >> 2;
            int maskedY = (baseYMi & mask) >> subY;
            int maskedX = (baseXMi & mask) >> subX;
            // A plane with a palette takes its samples from the colour map instead of intra
            // prediction.
            if ((plane == 0 ? _paletteSizeY : _paletteSizeUv) != 0)
            {
                PredictPalette(plane, startX, startY, x, y, txSize);
            }
            else
            {
                // CFL predicts chroma as DC first, then the scaled luma term is added on top.
                bool cfl = plane > 0 && _uvMode == PredictionMode.UvCflPred;
                PredictionMode predictMode = plane == 0
                    ? _yMode : (cfl ? PredictionMode.DcPred : _uvMode);
                var request = new IntraPredictionRequest
                {
                    Plane = plane,
                    X = startX,
                    Y = startY,
                    Log2Width = Av1Geometry.TxSizeWideLog2[(int)txSize],
                    Log2Height = Av1Geometry.TxSizeHighLog2[(int)txSize],
                    HaveLeft = (plane == 0 ? _availableLeft : _availableLeftChroma) || x > 0,
                    HaveAbove = (plane == 0 ? _availableUp : _availableUpChroma) || y > 0,
                    HaveAboveRight = ForceAboveRight ?? _state.IsDecoded(plane, maskedY - 1, maskedX + txWidth4),
                    HaveBelowLeft = ForceBelowLeft ?? _state.IsDecoded(plane, maskedY + txHeight4, maskedX - 1),
                    Mode = predictMode,
                    AngleDelta = plane == 0 ? _angleDeltaY : _angleDeltaUv,
                    UseFilterIntra = plane == 0 && _useFilterIntra,
                    FilterIntraMode = _filterIntraMode,
                    NeighbourIsSmooth = NeighbourIsSmooth(plane),
                    MaxX = maxX - 1,
                    MaxY = maxY - 1,
                    BitDepth = _sequence.BitDepth,
                    EnableIntraEdgeFilter = _sequence.EnableIntraEdgeFilter && !NoEdgeFilter,
                };
                IntraPrediction.Predict(_frame, request);
                if (cfl)
                {
                    PredictChromaFromLuma(plane, startX, startY, txSize);
                }
            }
            if (plane == 0)
            {
                // Luma extent recorded for the chroma-from-luma step of the same chunk.
                _maxLumaWidth = startX + txWidth4 * MiSize;
                _maxLumaHeight = startY + txHeight4 * MiSize;
            }

            // Decode and add the residual when coefficients are coded.
            if (!_skip)
            {
                // Set before CoefficientDecoder.Read, because the transform-type delegate reads
                // these two fields.
                _txTypePlane = plane;
                _txTypeSize = txSize;
                // Row position in the plane's units within the 32-unit window, as
                // ResetBlockContext uses; luma at _miRow 37 with y 2 gives 5 + 2 = 7.
                int step = ((_miRow & 31) >> subY) + y;
                // The all-zero context looks at the whole block, not at its 64x64 chunk.
                int eob = CoefficientDecoder.Read(_tile, plane, startX, startY, step, txSize,
                    _readTxType, PlaneBlockSize(subX, subY), _coefficients,
                    out int cul, out int dcSign, out TxType txType);
                if (Trace != null)
                {
                    Trace.WriteLine("    tx p=" + plane + " x=" + startX + " y=" + startY +
                        " " + txSize + " " + txType + " eob=" + eob);
                }
                // Blocks with no coded coefficients keep the prediction as their reconstruction.
                if (eob > 0)
                {
                    // The q index combines the segment's setting with the running delta-q value of
                    // the tile.
                    int dequantQIndex = Quantizer.GetQIndex(_header, _segmentId, _tile.CurrentQIndex);
                    int dcStep = Dequantizer.PlaneDcStep(_header, plane, dequantQIndex);
                    int acStep = Dequantizer.PlaneAcStep(_header, plane, dequantQIndex);
                    // No quantiser matrix is used for lossless blocks or for transform types
                    // ordered at or after Identity.
                    byte[] qm = _lossless || txType >= TxType.Identity ? null
                        : QuantizerMatrices.Get(QmLevel(plane), plane, txSize);
                    // A probe returning false drops the matrix for that transform size.
                    if (QmProbe != null && !QmProbe(txSize)) qm = null;
                    if (NoResidualAt != null && plane == 0
                        && NoResidualAt == startX.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," +
                           startY.ToString(System.Globalization.CultureInfo.InvariantCulture))
                        System.Array.Clear(_coefficients, 0, Av1Constants.TxWidth(txSize) * Av1Constants.TxHeight(txSize));
                    if (NoResidual) System.Array.Clear(_coefficients, 0, Av1Constants.TxWidth(txSize) * Av1Constants.TxHeight(txSize));
                    // Coefficients are dequantised in place in the shared scratch array, then
                    // inverse transformed into the frame at the block's position.
                    Dequantizer.Apply(_coefficients, txSize, dcStep, acStep, _sequence.BitDepth, qm);
                    if (Trace != null) TraceCoefficients(txSize, dcStep, acStep);
                    InverseTransform.Apply(_frame, plane, startX, startY, txSize, txType, _coefficients,
                        _lossless, _sequence.BitDepth);
                }
            }

            // Decoded flags are set for skipped and palette blocks too, since later transform
            // blocks in the superblock test them for above-right and below-left availability.
            for (int row = 0; row < txHeight4; row++)
            {
                for (int column = 0; column < txWidth4; column++)
                {
                    _state.SetDecoded(plane, maskedY + row, maskedX + column);
                }
            }
            // Record the transform size for the in-loop deblocking filter.
            for (int row = 0; row < txHeight4; row++)
            {
                for (int column = 0; column < txWidth4; column++)
                {
                    // Plane units are scaled back to luma units; 4:2:0 chroma at baseX 64, x 2,
                    // column 1 gives ((64 + 8) >> 2) + 1 = 19, then 38, so only even luma units
                    // are written for chroma.
                    int miRow = (((baseY + y * MiSize) >> 2) + row) << subY;
                    int miCol = (((baseX + x * MiSize) >> 2) + column) << subX;
                    if (miRow < _header.MiRows && miCol < _header.MiCols)
                    {
                        _state.LoopFilterTxSizes[plane][miRow, miCol] = (byte)txSize;
                    }
                }
            }
        }

        /// <summary>Whether the left or above intra luma neighbour was smooth.</summary>
        private bool NeighbourIsSmooth(int plane)
        {
            // Luma checks the neighbours' luma modes; chroma checks the chroma modes of the
            // neighbour units that carry chroma.
            bool above = false;
            bool left = false;
            if (plane == 0)
            {
                if (_availableUp)
                {
                    above = Av1Constants.IsSmooth(_state.YModes[_miRow - 1, _miCol]);
                }
                if (_availableLeft)
                {
                    left = Av1Constants.IsSmooth(_state.YModes[_miRow, _miCol - 1]);
                }
            }
            else
            {
                // With subsampling the neighbour that carries the chroma is the odd unit of its
                // pair, so the position moves onto it.
                int subX = _sequence.SubsamplingX;
                int subY = _sequence.SubsamplingY;
                if (_availableUpChroma)
                {
                    // With 4:2:0, rows 6 and 7 both look above at row 5, and an even column 6
                    // looks at column 7.
                    int row = _miRow - 1 - (subY != 0 && (_miRow & 1) != 0 ? 1 : 0);
                    int column = _miCol + (subX != 0 && (_miCol & 1) == 0 ? 1 : 0);
                    above = Av1Constants.IsSmooth(_state.UvModes[row, column]);
                }
                if (_availableLeftChroma)
                {
                    // Left mirrors the above case: an even row 6 looks at row 7, and columns 6 and
                    // 7 both look left at column 5.
                    int row = _miRow + (subY != 0 && (_miRow & 1) == 0 ? 1 : 0);
                    int column = _miCol - 1 - (subX != 0 && (_miCol & 1) != 0 ? 1 : 0);
                    left = Av1Constants.IsSmooth(_state.UvModes[row, column]);
                }
            }
            return above || left;
        }

        /// <summary>Derives (or reads) the transform type of one transform block.</summary>
        private TxType ReadTransformType(int plane, TxSize txSize)
        {
            // Transforms whose square-up size exceeds 32x32, and frames with base q index 0, use
            // DCT without reading a symbol.
            if (Av1Constants.SquareUpTxSize(txSize) > TxSize.Tx32x32)
            {
                return TxType.DctDct;
            }
            if (_header.Quantization.BaseQIdx == 0)
            {
                return TxType.DctDct;
            }
            TxSet set = TransformSet(txSize);
            // Chroma reads no symbol; its type comes from the chroma mode, falling back to DCT
            // when that type is not in the allowed set.
            if (plane != 0)
            {
                // Chroma derives its transform type from the prediction mode.
                TxType chromaType = ModeToTransformType[
                    (int)ChromaModeAsLuma(_uvMode)];
                return IsInSet(set, chromaType) ? chromaType : TxType.DctDct;
            }
            // In the DCT-only set the luma type is implied.
            if (set == TxSet.DctOnly)
            {
                return TxType.DctDct;
            }
            // Selects the CDF group for the set, 1 for IntraTxSet1 and 2 for the reduced
            // IntraTxSet2.
            int eobSet = set == TxSet.IntraTxSet1 ? 1 : 2;
            TxSize square = Av1Constants.SquareTxSize(txSize);
            // Filter-intra blocks take their CDF context from the mode that FilterIntraToDirection
            // assigns to the filter mode.
            PredictionMode mode = _useFilterIntra
                ? FilterIntraToDirection[_filterIntraMode] : _yMode;
            int symbol = _tile.Reader.ReadSymbol(
                _tile.Cdf.IntraExtTx[eobSet][(int)square][(int)mode]);
            TxType type = TransformTypeFromSet(set, symbol);
            // The luma type is stored at the block's top-left unit.
            _state.TxTypes[_miRow, _miCol] = type;
            return type;
        }

        private TxSet TransformSet(TxSize txSize)
        {
            // Square-up sizes of 32x32 or more allow DCT only; reduced-set frames and 16x16 square
            // sizes use the smaller set 2, all others the full set 1.
            if (Av1Constants.SquareUpTxSize(txSize) >= TxSize.Tx32x32)
            {
                return TxSet.DctOnly;
            }
            if (_header.ReducedTxSet)
            {
                return TxSet.IntraTxSet2;
            }
            return Av1Constants.SquareTxSize(txSize) == TxSize.Tx16x16
                ? TxSet.IntraTxSet2 : TxSet.IntraTxSet1;
        }

        private static PredictionMode ChromaModeAsLuma(PredictionMode uvMode)
        {
            // CFL maps to DC; the other chroma modes keep their luma form.
            return uvMode == PredictionMode.UvCflPred
                ? PredictionMode.DcPred : uvMode;
        }

        /// <summary>
        /// Transform type per prediction mode, indexed by the mode's numeric value; CFL is mapped
        /// to DC before lookup.
        /// </summary>
        private static readonly TxType[] ModeToTransformType =
        {
            TxType.DctDct, TxType.AdstDct, TxType.DctAdst, TxType.DctDct, TxType.AdstAdst,
            TxType.AdstDct, TxType.DctAdst, TxType.DctAdst, TxType.AdstDct, TxType.AdstAdst,
            TxType.AdstDct, TxType.DctAdst, TxType.AdstAdst
        };

        /// <summary>Filter intra mode to directional prediction mode.</summary>
        private static readonly PredictionMode[] FilterIntraToDirection =
        {
            PredictionMode.DcPred, PredictionMode.VPred, PredictionMode.HPred,
            PredictionMode.D157Pred, PredictionMode.DcPred
        };

        /// <summary>
        /// Symbol order of the full intra set: symbol 0 is Identity and symbol 6 is DctAdst.
        /// </summary>
        private static readonly TxType[] IntraSet1 =
        {
            TxType.Identity, TxType.DctDct, TxType.VDct, TxType.HDct, TxType.AdstAdst,
            TxType.AdstDct, TxType.DctAdst
        };
        /// <summary>
        /// Symbol order of the reduced intra set, five types.
        /// </summary>
        private static readonly TxType[] IntraSet2 =
        {
            TxType.Identity, TxType.DctDct, TxType.AdstAdst, TxType.AdstDct, TxType.DctAdst
        };

        /// <summary>
        /// Tests whether a derived chroma type may be used with the transform set.
        /// </summary>
        private static bool IsInSet(TxSet set, TxType txType)
        {
            switch (set)
            {
                case TxSet.DctOnly:
                    return txType == TxType.DctDct;
                case TxSet.IntraTxSet2:
                    return Array.IndexOf(IntraSet2, txType) >= 0;
                default:
                    return Array.IndexOf(IntraSet1, txType) >= 0;
            }
        }

        /// <summary>Maps an intra_ext_tx symbol to its transform type.</summary>
        private static TxType TransformTypeFromSet(TxSet set, int symbol)
        {
            // Symbols outside the set's range fall back to DCT.
            TxType[] tset = set == TxSet.IntraTxSet1 ? IntraSet1 : IntraSet2;
            return symbol >= 0 && symbol < tset.Length ? tset[symbol] : TxType.DctDct;
        }
    }
}

/*
 * Produces the AV1 tile payloads for one intra frame and keeps the encoder's reconstruction in
 * step with what a decoder would rebuild. Encode hands each tile to EncodeTile, which walks
 * superblocks in raster order and sends each one through EncodePartition. EncodePartition writes
 * partition symbols and asks ShouldSplit and RegionCost whether to split. Leaves go to
 * EncodeBlock, which searches luma modes, then chroma modes, then chroma-from-luma alphas in
 * scratch passes before EncodeBlockWithMode and EncodeTransformBlock write the syntax and
 * reconstruct. Each scratch pass runs with a null writer, and the caller then restores the saved
 * samples and decoded flags. Thread-static fields carry the per-tile decision cache, scratch
 * buffers and the luma extents that chroma-from-luma reads, so luma must be coded before chroma
 * within a block.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using AvifSharp.Core.Av1;
namespace AvifSharp.Core.Writing
{
    /// <summary>Encodes the AV1 tile data for one frame. Every superblock is coded as its own
    /// partition root, and the left partition context is reset at each superblock row.</summary>
    static partial class Av1TileEncoder
    {
        /// <summary>The largest block that may be coded unsplit on the lossy path. Larger blocks
        /// are always split.</summary>
        const BlockSize LargestLossyBlock = BlockSize.Block16x16;

        /// <summary>
        /// Assigned only after every tile of the frame has finished, so it holds the complete frame
        /// state of the last Encode that ran on this thread.
        /// </summary>
        [ThreadStatic] public static AvifSharp.Core.Av1.Av1FrameState LastState;

        #region Cross-pass decisions

        /// <summary>Decisions made for a block position at a given size: whether it is split and
        /// which prediction modes it uses. Later visits of the same block replay them. A position
        /// and size together identify one candidate block, so the pair is a complete key.</summary>
        sealed class Decision { public bool Split, HasSplit; public PredictionMode Luma, Chroma; public int AlphaU, AlphaV; public bool HasModes; }

        /// <summary>
        /// Counter that gives every EncodeBlockWithMode call, scratch or real, a fresh id. Each
        /// tile starts it at index times one million, so tile 2 hands out ids from 2,000,001
        /// upward.
        /// </summary>
        [ThreadStatic] static int _blockId;

        /// <summary>Scratch buffer for the dequantized coefficients of a transform block.</summary>
        [ThreadStatic] static int[] _dequantized;

        /// <summary>
        /// Residual scratch of 4096 entries, enough for a 64x64 transform. It is allocated on first
        /// use and reused by every transform block on this thread.
        /// </summary>
        [ThreadStatic] static int[] _residual;

        /// <summary>The reconstructed luma right and bottom edges, needed to evaluate an alpha.</summary>
        [ThreadStatic] static int _maxLumaWidth, _maxLumaHeight;

        /// <summary>
        /// Alphas for the EncodeBlockWithMode call in progress. They are set at its start and read
        /// by EncodeTransformBlock when the chroma mode is chroma-from-luma.
        /// </summary>
        [ThreadStatic] static int _cflAlphaU, _cflAlphaV;

        /// <summary>
        /// Sub-sampled luma signal for chroma-from-luma. It is grown to the transform area whenever
        /// a larger transform needs it, and never shrinks.
        /// </summary>
        [ThreadStatic] static int[] _cflSignal;

        /// <summary>
        /// Decision cache for the tile being encoded on this thread. EncodeTile replaces it per
        /// tile and clears it at every superblock, so decisions never outlive their superblock.
        /// </summary>
        [ThreadStatic] static Dictionary<long, Decision> _decisions;

        static long Key(int miRow, int miCol, BlockSize blockSize)
        {
            // Packs the row above bit 40, the column from bit 16 and the size in the low bits. For
            // example, row 3, column 5 and size 9 give (3 << 40) | (5 << 16) | 9. Keys stay
            // distinct while the column fits in 24 bits and the size value in 16.
            return ((long)miRow << 40) | ((long)miCol << 16) | (int)blockSize;
        }

        static Decision DecisionFor(int miRow, int miCol, BlockSize blockSize)
        {
            var key = Key(miRow, miCol, blockSize);
            Decision decision;
            // A missing entry is created and stored at once, so the caller can fill in flags on
            // the returned object and later visits will see them.
            if (!_decisions.TryGetValue(key, out decision))
            {
                decision = new Decision();
                _decisions[key] = decision;
            }
            return decision;
        }
        #endregion

        /// <summary>When true, chroma-from-luma prediction is never tried.</summary>
        public static bool DisableChromaFromLuma;

        /// <summary>Per-tile encode time in timestamp ticks, kept only when AVIF_TILE_TIMES=1.</summary>
        public static long[] TileTimes;

        /// <summary>
        /// Plane masks use bit 0 for luma, bit 1 for U and bit 2 for V. Seven selects all three, 1
        /// luma alone and 6 both chroma planes.
        /// </summary>
        const int AllPlanes = 7;
        const int LumaOnly = 1;
        const int ChromaOnly = 6;

        /// <summary>Encoder speed: higher values search fewer candidates.</summary>
        public static int Speed;

        /// <summary>
        /// Eight direction bins, the same count as the gradient histogram built in Candidates and
        /// the bins GradientBin returns.
        /// </summary>
        const int GradientBins = 8;

        /// <summary>Encodes every tile of a frame and returns the tile payloads in raster order.
        /// Each tile builds its own SymbolEncoder; with more than one tile the tiles are encoded
        /// in parallel.</summary>
        /// <param name="source">The source image.</param>
        /// <param name="reconstruction">The encoder's own reconstruction, mutated in place.</param>
        public static byte[][] Encode(FrameHeader header, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction)
        {
            var sequence = header.Sequence;
            // A single frame state is shared by every tile. It collects per-4x4 modes, sizes and
            // flags that the partition and prediction code read back.
            var state = new Av1FrameState(header);
            var info = header.Tiles;
            int count = info.TileCols * info.TileRows;
            var tiles = new byte[count][];
            // The timing array is allocated only when the variable is exactly "1". Otherwise
            // TileTimes is left as it was.
            if (Environment.GetEnvironmentVariable("AVIF_TILE_TIMES") == "1") TileTimes = new long[count];
            // A single tile is encoded on the calling thread, with no parallel loop.
            if (count == 1)
            {
                tiles[0] = EncodeTile(header, state, source, reconstruction, 0, info);
            }
            else
            {
                // Each iteration writes only its own slot of tiles, and the array is returned in
                // raster tile order.
                Evvevia.Parallel.For(0, count, index => tiles[index] = EncodeTile(header, state, source, reconstruction, index, info));
            }
            // Published after the single call or the parallel loop returns, when all tiles have
            // written into the shared state.
            LastState = state;
            return tiles;
        }

        /// <summary>Encodes one tile, superblock by superblock, with its own symbol coder and
        /// probability context.</summary>
        static byte[] EncodeTile(FrameHeader header, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int index, TileInfo info)
        {
            var sequence = header.Sequence;
            long tileStart = System.Diagnostics.Stopwatch.GetTimestamp();
            // The tile index is split in raster order into a tile row and column, not MI
            // positions. With 3 tile columns, index 4 gives tile row 1 and column 1.
            int miRow = index / info.TileCols;
            int miCol = index % info.TileCols;
            // Gives this tile its own block id range so ids from different tiles do not meet while
            // a tile uses fewer than a million ids.
            _blockId = index * 1000000;
            // A new cache per tile, since the field is thread-static and a thread may run several
            // tiles one after another.
            _decisions = new Dictionary<long, Decision>();
            var writer = new SymbolEncoder(header.DisableCdfUpdate);
            // Each tile starts from probabilities chosen by the frame's base quantizer index, as a
            // decoder does at the start of every tile.
            var cdf = new CdfContext((int)header.Quantization.BaseQIdx);
            // Tile bounds in MI units come from consecutive entries of the start arrays, so entry
            // i+1 is the exclusive end of tile i.
            var tile = new AvifSharp.Core.Av1.TileState(header, reconstruction, null, cdf)
            {
                MiRowStart = info.MiRowStarts[miRow],
                MiRowEnd = info.MiRowStarts[miRow + 1],
                MiColStart = info.MiColStarts[miCol],
                MiColEnd = info.MiColStarts[miCol + 1],
            };
            // Above context is cleared once per tile. Left context is cleared below at every
            // superblock row, because it only spans one superblock's height.
            tile.ClearAboveContext();

            // Superblock size in MI units: 16 for 64x64, 32 for 128x128.
            int superblock = sequence.SuperblockSizeMi;
            var superblockSize = sequence.Use128x128Superblock
                ? BlockSize.Block128x128
                : BlockSize.Block64x64;
            // Coefficient and level buffers of 1024 entries hold one 32x32 transform. They are
            // passed down the whole recursion and shared by the scratch and real passes.
            var coefficients = new int[1024];
            var levels = new int[1024];
            for (int row = tile.MiRowStart; row < tile.MiRowEnd; row += superblock)
            {
                tile.ClearLeftContext();
                for (int column = tile.MiColStart; column < tile.MiColEnd; column += superblock)
                {
                    // Clears the decoded-availability flags for this superblock, clipped to the
                    // tile's end, before any block inside it is predicted.
                    state.ClearBlockDecoded(
                        sequence, row, column, superblock, tile.MiRowEnd, tile.MiColEnd);
                    // Decisions from the previous superblock are dropped. Keys are absolute
                    // positions, so none could be reused here anyway.
                    _decisions.Clear();
                    state.ClearCdef(sequence, row, column);
                    // CDEF index 0 is stored for every 64x64 unit of the superblock: one unit for
                    // a 64x64 superblock, four for a 128x128 one.
                    for (int r = row; r < row + superblock; r += 16)
                        for (int c = column; c < column + superblock; c += 16)
                            state.SetCdef(r, c, 0);
                    // The superblock is the partition root, so every superblock starts with its
                    // own partition symbol at full superblock size.
                    EncodePartition(writer, tile, state, source, reconstruction, row, column, superblockSize, coefficients, levels);
                }
            }
            // Elapsed timestamp ticks for the whole tile, stored only when timing was switched on.
            if (TileTimes != null) TileTimes[index] = System.Diagnostics.Stopwatch.GetTimestamp() - tileStart;
            return writer.Finish();
        }

        /// <summary>Mirrors the parser's partition recursion: a partition symbol for blocks of at
        /// least 8x8, none below. Inside the frame a block is either coded whole or split in four;
        /// at the right or bottom edge it is always split, with the truncated symbol the syntax
        /// requires there.</summary>
        static void EncodePartition(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, int[] coefficients, int[] levels)
        {
            var header = tile.Header;
            // A block that starts below or right of the frame contributes no syntax at all. This
            // is how edge splits drop their out-of-frame quarters.
            if (miRow >= header.MiRows || miCol >= header.MiCols)
            {
                return;
            }

            // Half the block width in 4x4 units. For a 64x64 block the width is 16, so the
            // quarters start 8 MI units across and down.
            int half = Av1Constants.BlockWidth4x4(blockSize) >> 1;
            // haveRows and haveColumns tell whether the lower and right halves start inside the
            // frame, which decides between a normal and a truncated partition.
            bool haveRows = miRow + half < header.MiRows;
            bool haveColumns = miCol + half < header.MiCols;

            // 8x8 is the smallest block the partition syntax addresses: larger blocks take
            // a partition symbol, smaller ones none.
            if (blockSize < BlockSize.Block8x8)
            {
                // Sub-8x8 blocks only come from splitting an 8x8 block. They are coded directly,
                // with no partition symbol and no context update of their own.
                EncodeBlock(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, coefficients, levels);
                return;
            }

            // bsl is log2 of the width in MI units, less one: 0 for 8x8 and 3 for 64x64. It picks
            // both the CDF row and the context bit.
            int bsl = Av1Geometry.MiSizeWideLog2[(int)blockSize] - 1;
            // The context (0 to 3) selects one of four CDFs inside the row, at index bsl * 4 +
            // context.
            int context = PartitionContext(tile, miRow, miCol, bsl);
            int qIndex = header.Quantization.BaseQIdx;

            if (haveRows && haveColumns)
            {
                // ShouldSplit may run whole scratch encodes of this block and its quarters. It
                // restores the reconstruction and flags before returning, so the real coding below
                // starts from the same picture.
                if (ShouldSplit(tile, state, source, reconstruction, miRow, miCol, blockSize, half, coefficients, levels))
                {
                    writer.WriteSymbol(tile.Cdf.Partition[bsl * 4 + context], (int)PartitionType.Split);
                    var subsize = Av1Constants.Subsize(PartitionType.Split, blockSize);
                    EncodePartition(writer, tile, state, source, reconstruction, miRow, miCol, subsize, coefficients, levels);
                    EncodePartition(writer, tile, state, source, reconstruction, miRow, miCol + half, subsize, coefficients, levels);
                    EncodePartition(writer, tile, state, source, reconstruction, miRow + half, miCol, subsize, coefficients, levels);
                    EncodePartition(writer, tile, state, source, reconstruction, miRow + half, miCol + half, subsize, coefficients, levels);
                    // The 4x4 children of an 8x8 write no partition context. Only the parent
                    // records the split, using the 4x4 subsize over its own area.
                    if (blockSize == BlockSize.Block8x8)
                        UpdatePartitionContext(tile, miRow, miCol, subsize, blockSize);
                    return;
                }

                // PARTITION_NONE: the block is coded whole, and its own size is stored as context
                // for later neighbours.
                writer.WriteSymbol(tile.Cdf.Partition[bsl * 4 + context], (int)PartitionType.None);
                EncodeBlock(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, coefficients, levels);
                UpdatePartitionContext(tile, miRow, miCol, blockSize, blockSize);
                return;
            }

            // Partial split at the right or bottom edge.
            if (haveColumns && haveRows) writer.WriteSymbol(tile.Cdf.Partition[bsl * 4 + context], (int)PartitionType.Split);
            else if (haveColumns) WriteSplitOrRectangular(writer, tile, bsl, context, horizontal: true);
            else if (haveRows) WriteSplitOrRectangular(writer, tile, bsl, context, horizontal: false);

            // Edge blocks always descend in four quarters. Quarters outside the frame return at
            // once, so with neither half inside no symbol is written and the split is left
            // implied.
            var edgeSubsize = Av1Constants.Subsize(PartitionType.Split, blockSize);
            EncodePartition(writer, tile, state, source, reconstruction, miRow, miCol, edgeSubsize, coefficients, levels);
            EncodePartition(writer, tile, state, source, reconstruction, miRow, miCol + half, edgeSubsize, coefficients, levels);
            EncodePartition(writer, tile, state, source, reconstruction, miRow + half, miCol, edgeSubsize, coefficients, levels);
            EncodePartition(writer, tile, state, source, reconstruction, miRow + half, miCol + half, edgeSubsize, coefficients, levels);
            // As on the interior path, an 8x8 parent records the 4x4 subsize because its children
            // record nothing.
            if (blockSize == BlockSize.Block8x8)
                UpdatePartitionContext(tile, miRow, miCol, edgeSubsize, blockSize);
        }

        /// <summary>Encodes one leaf block and returns its cost. On the first visit the luma and
        /// chroma modes are searched on scratch passes, with the reconstruction restored after
        /// each, and the choice is recorded; later visits replay the recorded choice.</summary>
        static double EncodeBlock(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, int[] coefficients, int[] levels)
        {
            // A block reached again, for example first from ShouldSplit's scratch cost and then
            // from the real partition pass, finds its earlier mode choice here.
            var decision = DecisionFor(miRow, miCol, blockSize);
            if (decision.HasModes)
            {
                // Replays the recorded modes on all three planes. With a null writer this is a
                // scratch cost, and with a real writer it is the final syntax.
                return EncodeBlockWithMode(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, decision.Luma, decision.Chroma, coefficients, levels, 7, decision.AlphaU, decision.AlphaV);
            }
            int width = Av1Constants.BlockWidth(blockSize);
            int height = Av1Constants.BlockHeight(blockSize);
            // The block's samples in every plane and the decoded flags are saved so each candidate
            // starts from the same picture. Both are restored after every trial.
            var saved = SaveRegion(reconstruction, miRow, miCol, width, height);
            var savedState = state.SaveDecoded();

            var bestLuma = PredictionMode.DcPred;
            var bestChroma = PredictionMode.DcPred;
            int bestAlphaU = 0, bestAlphaV = 0;
            double bestScore = double.MaxValue;
            var acStep = AvifSharp.Core.Av1.Dequantizer.PlaneAcStep(tile.Header, 0, tile.Header.Quantization.BaseQIdx);

            // With one plane only the luma search runs, and chroma stays at its DC defaults.
            bool monochrome = tile.Sequence.NumPlanes == 1;

            // Mode candidates come from the source's gradients, so a direction that shows in the
            // source can be chosen even where reconstructions of different modes look alike.
            // Each candidate is scored in a scratch pass and only the winner's syntax is written.
            var candidates = Candidates(source, miRow, miCol, blockSize, tile.Header.MiCols * 4 - 1, tile.Header.MiRows * 4 - 1);
            // Candidates picks modes from the source's gradients, and Shortlist cuts them down by
            // SATD to at most RankedCandidates entries before the exact trials.
            candidates = Shortlist(tile, state, source, reconstruction, miRow, miCol, blockSize, coefficients, levels, candidates, saved, savedState, width, height);
            foreach (var mode in candidates)
            {
                // Each luma trial is a full measured encode of the luma plane only (mask 1). Its
                // score is squared error plus bits times lambda, and chroma is neither predicted
                // nor coded.
                double score = EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, mode, PredictionMode.DcPred, coefficients, levels, planeMask: 1);
                if (score < bestScore)
                {
                    bestScore = score;
                    bestLuma = mode;
                }
                // Undoes the trial's reconstruction and decoded flags so the next candidate
                // predicts from identical neighbours.
                RestoreRegion(reconstruction, saved, miRow, miCol, width, height);
                state.RestoreDecoded(savedState);
            }

            if (!monochrome)
            {
                // Chroma is searched with the chosen luma applied.
                EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, PredictionMode.DcPred, coefficients, levels, planeMask: 1);
                // The chosen luma has just been coded into the reconstruction and left there.
                // Chroma trials and chroma-from-luma both need that luma signal and
                // _maxLumaWidth/_maxLumaHeight, so this snapshot holds luma done and chroma
                // untouched.
                var lumaSaved = SaveRegion(reconstruction, miRow, miCol, width, height);
                var lumaState = state.SaveDecoded();
                bestScore = double.MaxValue;
                // Below speed 5 every mode is tried. Otherwise the only candidate is the luma
                // mode, or DC when that mode's chroma transform is not usable.
                var chromaCandidates = SearchChroma
                    ? CandidateModes
                    : new[] { ChromaTransformIsUsable(tile, blockSize, bestLuma) ? bestLuma : PredictionMode.DcPred };
                chromaCandidates = ShortlistChroma(tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, chromaCandidates, coefficients, levels, lumaSaved, lumaState, width, height);
                foreach (var mode in chromaCandidates)
                {
                    // ShortlistChroma has already removed unusable modes, so this check only
                    // matters for lists that bypass it.
                    if (!ChromaTransformIsUsable(tile, blockSize, mode)) continue;
                    double score = EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, mode, coefficients, levels, planeMask: 6);
                    if (score < bestScore)
                    {
                        bestScore = score;
                        bestChroma = mode;
                        // A plain mode that wins clears any earlier alphas. bestAlphaU and
                        // bestAlphaV are only nonzero when chroma-from-luma is the chosen mode.
                        bestAlphaU = 0; bestAlphaV = 0;
                    }
                    RestoreRegion(reconstruction, lumaSaved, miRow, miCol, width, height);
                    state.RestoreDecoded(lumaState);
                }

                // Chroma from luma: an alpha per chroma plane, tried against the best chroma mode.
                if (ChromaFromLumaAllowed(tile, blockSize) && !DisableChromaFromLuma && ChromaFromLumaIsTrusted(blockSize))
                {
                    int alphaU, alphaV;
                    // ChooseCflAlphas writes DC predictions into the chroma region while choosing
                    // alphas, so the luma-only snapshot is restored right after it.
                    ChooseCflAlphas(tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, out alphaU, out alphaV);
                    RestoreRegion(reconstruction, lumaSaved, miRow, miCol, width, height);
                    state.RestoreDecoded(lumaState);
                    // With both alphas zero, chroma-from-luma adds nothing to the DC prediction,
                    // and the joint sign of WriteCflAlphas could not encode it. Such a trial is
                    // skipped.
                    if (alphaU != 0 || alphaV != 0)
                    {
                        double score = EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, PredictionMode.UvCflPred, coefficients, levels, planeMask: 6, cflAlphaU: alphaU, cflAlphaV: alphaV);
                        if (score < bestScore)
                        {
                            bestScore = score;
                            bestChroma = PredictionMode.UvCflPred;
                            bestAlphaU = alphaU;
                            bestAlphaV = alphaV;
                        }
                        RestoreRegion(reconstruction, lumaSaved, miRow, miCol, width, height);
                        state.RestoreDecoded(lumaState);
                    }
                }
            }

            // Back to the state before this block, so the final encode below starts from the same
            // picture every trial saw.
            RestoreRegion(reconstruction, saved, miRow, miCol, width, height);
            state.RestoreDecoded(savedState);
            // Record the choice so later visits of this block replay it.
            decision.Luma = bestLuma;
            // Recording the modes before the final encode means a later visit of this block skips
            // the whole search and replays them.
            decision.Chroma = bestChroma;
            decision.AlphaU = bestAlphaU;
            decision.AlphaV = bestAlphaV;
            decision.HasModes = true;
            // The real or measured encode of the chosen modes. With a null writer its
            // reconstruction stays in place, which RegionCost relies on to carry pixels into the
            // next sub-block.
            return EncodeBlockWithMode(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, bestLuma, bestChroma, coefficients, levels, 7, bestAlphaU, bestAlphaV);
        }

        static double EncodeBlockWithMode(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode mode, PredictionMode chromaMode, int[] coefficients, int[] levels)
        {
            // Convenience overload that codes all three planes with zero alphas.
            return EncodeBlockWithMode(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, mode, chromaMode, coefficients, levels, planeMask: 7);
        }

        /// <summary>Returns the squared reconstruction error, plus the weighted rate when
        /// measuring with a null writer.</summary>
        static double EncodeBlockWithMode(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode mode, PredictionMode chromaMode, int[] coefficients, int[] levels, int planeMask)
        {
            // Zero alphas are right for every chroma mode other than chroma-from-luma.
            return EncodeBlockWithMode(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, mode, chromaMode, coefficients, levels, planeMask, 0, 0);
        }

        static double EncodeBlockWithMode(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode mode, PredictionMode chromaMode, int[] coefficients, int[] levels, int planeMask, int cflAlphaU, int cflAlphaV)
        {
            // The default is a full encode; only the shortlist asks for SATD-only scoring.
            return EncodeBlockWithMode(writer, tile, state, source, reconstruction, miRow, miCol, blockSize, mode, chromaMode, coefficients, levels, planeMask, cflAlphaU, cflAlphaV, scoreOnly: false);
        }

        static double EncodeBlockWithMode(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode mode, PredictionMode chromaMode, int[] coefficients, int[] levels, int planeMask, int cflAlphaU, int cflAlphaV, bool scoreOnly)
        {
            // Stored in thread-static fields because EncodeTransformBlock reads the alpha of its
            // own plane without taking it as a parameter.
            _cflAlphaU = cflAlphaU;
            _cflAlphaV = cflAlphaV;
            var header = tile.Header;
            var sequence = header.Sequence;
            // A null writer means a scratch pass. A measuring encoder counts the bits, and the
            // tile contexts from miCol are saved so the pass leaves no trace in them.
            bool measuring = writer == null;
            byte[][] savedContexts = null;
            if (measuring)
            {
                writer = SymbolEncoder.Measuring();
                savedContexts = tile.SaveContexts(miCol);
            }
            double error = 0;
            // Every call, scratch or real, takes a new block id, so the 4x4 units of this block
            // can be told apart from their neighbours'.
            int blockId = ++_blockId;

            // Mode info comes before any coefficients, matching the order a decoder parses a
            // block.
            WriteModeInfo(writer, tile, state, miRow, miCol, blockSize, mode, chromaMode, cflAlphaU, cflAlphaV);
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            // Per-4x4 mode, size and skip records are written only for units inside the frame.
            // Transform size is recorded as 4x4 here, and the loop-filter sizes are set per
            // transform below.
            for (int r = 0; r < height4; r++)
            {
                for (int c = 0; c < width4; c++)
                {
                    int row = miRow + r;
                    int column = miCol + c;
                    if (row < header.MiRows && column < header.MiCols)
                    {
                        state.MiSizes[row, column] = blockSize;
                        state.YModes[row, column] = mode;
                        state.UvModes[row, column] = chromaMode;
                        state.Skips[row, column] = false;
                        state.TxSizes[row, column] = TxSize.Tx4x4;
                        state.BlockIds[row, column] = blockId;
                    }
                }
            }

            for (int plane = 0; plane < sequence.NumPlanes; plane++)
            {
                // Planes whose bit is clear in the mask are not predicted, coded or reconstructed
                // in this call.
                if ((planeMask & (1 << plane)) == 0) continue;
                int subX = plane > 0 ? sequence.SubsamplingX : 0;
                int subY = plane > 0 ? sequence.SubsamplingY : 0;
                // Chroma coordinates are luma ones shifted by the subsampling. For 4:2:0, miCol 2
                // gives luma x 8 and chroma x 4.
                int x0 = miCol * 4 >> subX;
                int y0 = miRow * 4 >> subY;
                // Block extent in 4x4 units of this plane, at least 1. A 4x4 luma block in 4:2:0
                // shifts to 0 and is raised to 1, so its chroma is still covered.
                int blockWidth = System.Math.Max(1, width4 >> subX);
                int blockHeight = System.Math.Max(1, height4 >> subY);
                var planeSize = PlaneBlockSize(blockSize, subX, subY);
                // Plane size follows the MI grid, which is a multiple of 4 luma samples, not the
                // source's exact size.
                int planeWidth = header.MiCols * 4 >> subX;
                int planeHeight = header.MiRows * 4 >> subY;
                // All transform blocks of a plane share one size: 4x4 when lossless, otherwise the
                // largest that fits the plane's block.
                var txSize = TransformSizeFor(tile, planeSize);
                int transformWidth4 = Av1Constants.TxWidth4x4(txSize);
                int transformHeight4 = Av1Constants.TxHeight4x4(txSize);

                for (int y = 0; y < blockHeight; y += transformHeight4)
                {
                    for (int x = 0; x < blockWidth; x += transformWidth4)
                    {
                        int startX = x0 + 4 * x;
                        int startY = y0 + 4 * y;
                        // Transform blocks that start wholly outside the frame are skipped, since
                        // nothing would decode there.
                        if (startX >= planeWidth || startY >= planeHeight) continue;
                        error += EncodeTransformBlock(writer, tile, state, source, reconstruction, plane, startX, startY, miRow, miCol, txSize, blockSize, planeSize, subX, subY, mode, chromaMode, coefficients, levels, scoreOnly);
                    }
                }
            }
            if (measuring)
            {
                int acStep = AvifSharp.Core.Av1.Dequantizer.PlaneAcStep(header, 0, header.Quantization.BaseQIdx);
                // Rate joins distortion through lambda from the luma AC step. With acStep 40,
                // lambda is 1600 / 24, about 66.7, so 10 bits add about 667 to the squared error.
                error += writer.Bits * Lambda(acStep);
                // Restoring the saved contexts makes the scratch pass invisible to the real pass
                // that follows.
                tile.RestoreContexts(savedContexts);
            }
            return error;
        }

        static double EncodeTransformBlock(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int plane, int startX, int startY, int miRow, int miCol, TxSize txSize, BlockSize blockSize, BlockSize planeSize, int subX, int subY, PredictionMode mode, PredictionMode chromaMode, int[] coefficients, int[] levels, bool scoreOnly)
        {
            var header = tile.Header;
            var sequence = header.Sequence;
            int transformWidth = Av1Constants.TxWidth(txSize);
            int transformHeight = Av1Constants.TxHeight(txSize);
            int width4 = Av1Constants.TxWidth4x4(txSize);
            int height4 = Av1Constants.TxHeight4x4(txSize);
            // The next lines locate the transform in 4x4 units inside its superblock. The plane
            // position is mapped back to luma MI units, masked to the superblock, then shifted
            // down again. For a chroma y of 40 with subY 1 in a 64x64 superblock: 80 >> 2 = 20, 20
            // & 15 = 4, 4 >> 1 = 2.
            int superblockMask = sequence.SuperblockSizeMi - 1;
            int currentY = startY << subY >> 2;
            int currentX = startX << subX >> 2;
            int maskY = (currentY & superblockMask) >> subY;
            int maskX = (currentX & superblockMask) >> subX;
            // Last valid sample coordinates of the plane. Prediction and distortion clamp to them
            // past the right or bottom edge.
            int maxX4 = (header.MiCols * 4 >> subX) - 1;
            int maxY4 = (header.MiRows * 4 >> subY) - 1;
            // Left and above neighbours count only inside the tile, not just inside the frame.
            var haveLeft = startX > tile.MiColStart * 4 >> subX;
            var haveAbove = startY > tile.MiRowStart * 4 >> subY;

            // Above-right and below-left availability come from the decoded flags set by earlier
            // transforms of this superblock. Chroma-from-luma predicts with DC as its base.
            var request = new IntraPredictionRequest
            {
                Plane = plane,
                X = startX,
                Y = startY,
                Log2Width = Av1Geometry.TxSizeWideLog2[(int)txSize],
                Log2Height = Av1Geometry.TxSizeHighLog2[(int)txSize],
                HaveLeft = haveLeft,
                HaveAbove = haveAbove,
                HaveAboveRight = state.IsDecoded(plane, maskY - 1, maskX + width4),
                HaveBelowLeft = state.IsDecoded(plane, maskY + height4, maskX - 1),
                Mode = plane == 0 ? mode : chromaMode == PredictionMode.UvCflPred ? PredictionMode.DcPred : chromaMode,
                AngleDelta = 0,
                UseFilterIntra = false,
                FilterIntraMode = 0,
                NeighbourIsSmooth = NeighbourIsSmooth(tile, state, plane, miRow, miCol),
                MaxX = maxX4,
                MaxY = maxY4,
                BitDepth = sequence.BitDepth,
                EnableIntraEdgeFilter = sequence.EnableIntraEdgeFilter,
            };
            // The prediction is written into the reconstruction frame. The residual and the later
            // reconstruction are measured against it in place.
            IntraPrediction.Predict(reconstruction, request);

            // Chroma from luma: with the DC prediction in place, form this block's sub-sampled
            // luma signal and add the alpha-scaled signal to the prediction.
            if (plane > 0 && chromaMode == PredictionMode.UvCflPred)
            {
                // Chroma-from-luma uses the luma extent of the most recent luma transform, so this
                // block's luma must already have been coded into the reconstruction.
                int signalArea = transformWidth * transformHeight;
                if (_cflSignal == null || _cflSignal.Length < signalArea)
                {
                    _cflSignal = new int[signalArea];
                }
                AvifSharp.Core.Av1.ChromaFromLuma.Signal(reconstruction, startX, startY, txSize, subX, subY, _maxLumaWidth, _maxLumaHeight, _cflSignal);
                AvifSharp.Core.Av1.ChromaFromLuma.Apply(reconstruction, plane, startX, startY, txSize, plane == 1 ? _cflAlphaU : _cflAlphaV, _cflSignal, sequence.BitDepth);
            }

            // When only scoring, the prediction is judged by a Hadamard distortion instead of
            // coding the residual.
            if (scoreOnly)
            {
                // SATD-only scoring returns here. No coefficients are written, no decoded flags
                // are set, and only the prediction is left in the frame, which the shortlist
                // callers restore.
                return Satd(source, reconstruction, plane, startX, startY, transformWidth, transformHeight, maxX4, maxY4);
            }

            // A 4096-entry scratch, enough for the largest 64x64 residual.
            if (_residual == null) _residual = new int[4096];
            var residual = _residual;
            var original = source.Planes[plane];
            var predicted = reconstruction.Planes[plane];
            int sourceWidth = source.PlaneWidth[plane];
            // largest is the number of columns inside the picture. With a width of 16, maxX4 = 99
            // and startX = 96 it is 4, and columns 4 to 15 copy column 3.
            int largest = System.Math.Min(transformWidth, maxX4 - startX + 1);
            if (largest < 1) largest = 1;
            for (int r = 0; r < transformHeight; r++)
            {
                // Rows past the bottom are clamped to the last row, so they repeat its residual
                // just as columns past the edge do.
                int row = System.Math.Min(startY + r, maxY4) * sourceWidth + startX;
                int destination = r * transformWidth;
                for (int c = 0; c < largest; c++)
                {
                    residual[destination + c] = original[row + c] - predicted[row + c];
                }
                // Columns beyond the picture repeat the last in-picture residual.
                for (int c = largest; c < transformWidth; c++)
                {
                    residual[destination + c] = residual[destination + largest - 1];
                }
            }

            // Base q index 0 selects the lossless path. TransformSizeFor then returns 4x4, and the
            // Walsh-Hadamard replaces transform and quantization.
            bool wonbHadamard = header.Quantization.BaseQIdx == 0;
            int dcStep = AvifSharp.Core.Av1.Dequantizer.PlaneDcStep(header, plane, header.Quantization.BaseQIdx);
            int acStep = AvifSharp.Core.Av1.Dequantizer.PlaneAcStep(header, plane, header.Quantization.BaseQIdx);
            // Luma always uses DCT_DCT here. Chroma's type is inferred the same way a decoder
            // infers it, since chroma types are never signalled.
            var transformType = plane == 0 ? TxType.DctDct : InferredChromaTransformType(chromaMode, txSize, header);
            // Only the transform's own area is cleared, leaving stale values beyond it in the
            // shared 1024-entry buffer.
            System.Array.Clear(coefficients, 0, transformWidth * transformHeight);
            if (wonbHadamard)
            {
                ForwardWalshHadamard4x4(residual, coefficients);
            }
            else
            {
                ForwardTransform.Apply(residual, txSize, transformType, sequence.BitDepth, coefficients);
                // Quantization scales by the transform's shift, then divides by the step with
                // rounding half away from zero. Position 0 uses the DC step. For example, 100 << 0
                // with step 24 gives (100 + 12) / 24 = 4.
                int shift = AvifSharp.Core.Av1.Dequantizer.Shift(txSize);
                for (int i = 0; i < transformWidth * transformHeight; i++)
                {
                    int step = (i == 0) ? dcStep : acStep;
                    coefficients[i] = RoundedDivide(coefficients[i] << shift, step);
                }
            }

            // Row of this transform in 4x4 units, with miRow taken modulo 32 and shifted for
            // subsampling plus the transform's offset inside the block. For miRow 34, subY 1 and
            // chroma y 72: (2 >> 1) + ((72 - 68) >> 2) = 2.
            int blockRow = ((miRow & 31) >> subY) + ((startY - (miRow * 4 >> subY)) >> 2);
            CoefficientEncoder.Write(tile, writer, plane, startX, blockRow, txSize, transformType, planeSize, coefficients, levels, !wonbHadamard && plane == 0, mode);

            // Reconstruct exactly as the decoder will: dequantisation, then the inverse
            // transform.
            if (_dequantized == null) _dequantized = new int[4096];
            var dequantized = _dequantized;
            // The quantized levels are copied before dequantization so the coefficient buffer
            // keeps what was written.
            System.Array.Copy(coefficients, dequantized, transformWidth * transformHeight);
            AvifSharp.Core.Av1.Dequantizer.Apply(dequantized, txSize, dcStep, acStep, sequence.BitDepth, null);
            // Reconstruction adds the inverse transform onto the prediction already in the frame,
            // so later blocks predict from the same samples a decoder would have.
            AvifSharp.Core.Av1.InverseTransform.Apply(reconstruction, plane, startX, startY, txSize, transformType, dequantized, wonbHadamard, sequence.BitDepth);
            // Records the bottom-right edge of the latest luma transform for chroma-from-luma. A
            // 16x16 transform at (32, 48) records 48 and 64.
            if (plane == 0) { _maxLumaWidth = startX + width4 * 4; _maxLumaHeight = startY + height4 * 4; }

            // Mark the transform's 4x4 units as decoded.
            for (int r = 0; r < height4; r++)
            {
                for (int c = 0; c < width4; c++)
                {
                    // Marks are superblock-relative, matching the maskX/maskY reads that later
                    // transforms make for above-right and below-left availability.
                    state.SetDecoded(plane, maskY + r, maskX + c);
                }
            }
            // Per-4x4 transform size for the loop filter, as the decoder records it while parsing.
            for (int r = 0; r < height4; r++)
            {
                for (int c = 0; c < width4; c++)
                {
                    // Each plane 4x4 unit maps back to luma MI units; the addition happens before
                    // the shift. For chroma x 8 with subX 1, the columns are (2 + c) << 1, that is
                    // 4 and then 6.
                    int row = (startY >> 2) + r << subY;
                    int column = (startX >> 2) + c << subX;
                    if (row < header.MiRows && column < header.MiCols)
                    {
                        state.LoopFilterTxSizes[plane][row, column] = (byte)txSize;
                    }
                }
            }

            // Squared reconstruction error over the transformed region.
            long squared = 0;
            // Distortion uses the clamped coordinates, so positions past the edge count the edge
            // sample again, matching the edge-repeated residual.
            for (int r = 0; r < transformHeight; r++)
            {
                int row = System.Math.Min(startY + r, maxY4) * sourceWidth;
                for (int c = 0; c < transformWidth; c++)
                {
                    // The predicted array now holds the reconstruction, so this is the true coding
                    // error, not the prediction error.
                    int column = System.Math.Min(startX + c, maxX4);
                    int delta = original[row + column] - predicted[row + column];
                    squared += (long)delta * delta;
                }
            }
            return squared;
        }

        /// <summary>Sum of absolute Hadamard-transformed differences between source and
        /// reconstruction over a transform block, in 8x8 or 4x4 units.</summary>
        static double Satd(AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int plane, int startX, int startY, int width, int height, int maxX, int maxY)
        {
            // The same stride is used for the source and the reconstruction, so both frames are
            // indexed with the source's plane width.
            var original = source.Planes[plane];
            var predicted = reconstruction.Planes[plane];
            int sourceWidth = source.PlaneWidth[plane];
            // A 16x4 transform has a side under 8, so it is measured in 4x4 units. 8x8 units are
            // used only when both sides are at least 8.
            int unit = width >= 8 && height >= 8 ? 8 : 4;
            // 64 entries hold one 8x8 unit, and the buffer is reused for 4x4 units too.
            var block = _satdBlock ?? (_satdBlock = new int[64]);
            long total = 0;
            for (int row = 0; row < height; row += unit)
            {
                for (int column = 0; column < width; column += unit)
                {
                    for (int r = 0; r < unit; r++)
                    {
                        // Coordinates past the picture clamp to its edge, as in the residual and
                        // error loops.
                        int offset = System.Math.Min(startY + row + r, maxY) * sourceWidth;
                        int blockOffset = r * unit;
                        for (int c = 0; c < unit; c++)
                        {
                            int x = System.Math.Min(startX + column + c, maxX);
                            block[blockOffset + c] = original[offset + x] - predicted[offset + x];
                        }
                    }
                    // Each unit's transformed differences add their absolute sum to the total.
                    total += Hadamard(block, unit);
                }
            }
            return total;
        }

        [ThreadStatic] static int[] _satdBlock;

        /// <summary>In-place fast Walsh-Hadamard transform of a power-of-two square block,
        /// returning the sum of absolute coefficients, which is what a SATD distortion measures.</summary>
        static long Hadamard(int[] block, int size)
        {
            // Horizontal then vertical butterflies.
            for (int r = 0; r < size; r++) Butterfly(block, r * size, 1, size);
            // Columns use a stride of size, the rows' butterflies a stride of 1. Together they
            // give the separable 2D transform.
            for (int c = 0; c < size; c++) Butterfly(block, c, size, size);
            // No normalization is applied. The sum only ranks candidates against each other at the
            // same unit size.
            long sum = 0;
            for (int i = 0, n = size * size; i < n; i++) sum += System.Math.Abs(block[i]);
            return sum;
        }

        static void Butterfly(int[] block, int offset, int step, int size)
        {
            // Radix-2 stages with half = 1, 2, 4 give log2(size) passes: 2 for 4x4 and 3 for 8x8.
            for (int half = 1; half < size; half <<= 1)
            {
                for (int i = 0; i < size; i += half << 1)
                {
                    for (int j = 0; j < half; j++)
                    {
                        // a and b are a half-span apart along the row or column, and each pair is
                        // replaced by its sum and difference.
                        int a = offset + (i + j) * step;
                        int b = a + half * step;
                        int va = block[a], vb = block[b];
                        block[a] = va + vb;
                        block[b] = va - vb;
                    }
                }
            }
        }

        /// <summary>How many candidates survive the shortlist: one at speed 7 and above, two on
        /// the lossy path, three when lossless.</summary>
        static int RankedCandidates(AvifSharp.Core.Av1.TileState tile)
        {
            // At speed 7 and above only the single best SATD candidate gets an exact trial.
            if (Speed >= 7) return 1;
            if (tile.Header.Quantization.BaseQIdx != 0) return 2;
            return 3;
        }

        /// <summary>Scores every candidate with the Hadamard SATD and keeps only the best few for
        /// the exact encode.</summary>
        static PredictionMode[] Shortlist(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, int[] coefficients, int[] levels, PredictionMode[] candidates, ushort[][] saved, bool[][,] savedFlags, int savedWidth, int savedHeight)
        {
            int keep = RankedCandidates(tile);
            // Lists no longer than the keep count are returned as they are, so no SATD pass runs.
            if (candidates.Length <= keep) return candidates;
            // The score buffer only grows and is reused on this thread.
            if (_scores == null || _scores.Length < candidates.Length) _scores = new double[candidates.Length];
            var scores = _scores;
            for (int i = 0; i < candidates.Length; i++)
            {
                // Luma only, with SATD instead of coding, so each score costs one prediction per
                // transform.
                scores[i] = EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, candidates[i], PredictionMode.DcPred, coefficients, levels, planeMask: 1, 0, 0, scoreOnly: true);
                RestoreRegion(reconstruction, saved, miRow, miCol, savedWidth, savedHeight);
                state.RestoreDecoded(savedFlags);
            }
            var kept = new PredictionMode[keep];
            for (int k = 0; k < keep; k++)
            {
                int best = -1;
                // Repeated minimum selection. A taken entry is set to -1, which SATD never
                // returns. Scores [5, 3, 9] with keep 2 yield index 1, then index 0.
                for (int i = 0; i < candidates.Length; i++) if (scores[i] >= 0 && (best < 0 || scores[i] < scores[best])) best = i;
                kept[k] = candidates[best];
                scores[best] = -1;
            }
            return kept;
        }

        static PredictionMode[] ShortlistChroma(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode luma, PredictionMode[] candidates, int[] coefficients, int[] levels, ushort[][] saved, bool[][,] savedFlags, int savedWidth, int savedHeight)
        {
            int keep = RankedCandidates(tile);
            // Unusable modes are dropped before scoring, so they cannot use up one of the kept
            // slots.
            var usable = new List<PredictionMode>(candidates.Length);
            foreach (var candidate in candidates) if (ChromaTransformIsUsable(tile, blockSize, candidate)) usable.Add(candidate);
            // An empty result leaves no chroma trials to run, and EncodeBlock keeps DC as the
            // chroma choice.
            if (usable.Count <= keep) return usable.ToArray();
            if (_chromaScores == null || _chromaScores.Length < usable.Count) _chromaScores = new double[usable.Count];
            var scores = _chromaScores;
            for (int i = 0; i < usable.Count; i++)
            {
                // Both chroma planes are scored by SATD under the already chosen luma mode.
                scores[i] = EncodeBlockWithMode(null, tile, state, source, reconstruction, miRow, miCol, blockSize, luma, usable[i], coefficients, levels, planeMask: 6, 0, 0, scoreOnly: true);
                RestoreRegion(reconstruction, saved, miRow, miCol, savedWidth, savedHeight);
                state.RestoreDecoded(savedFlags);
            }
            var kept = new PredictionMode[keep];
            for (int k = 0; k < keep; k++)
            {
                // Same selection as the luma shortlist, over the usable list.
                int best = -1;
                for (int i = 0; i < usable.Count; i++) if (scores[i] >= 0 && (best < 0 || scores[i] < scores[best])) best = i;
                kept[k] = usable[best];
                scores[best] = -1;
            }
            return kept;
        }

        /// <summary>
        /// Thread-static score buffers, one for luma and one for chroma, so the two shortlists
        /// never share an array.
        /// </summary>
        [ThreadStatic] static double[] _scores;
        [ThreadStatic] static double[] _chromaScores;

        /// <summary>Unscaled integer Walsh-Hadamard 4x4 transform, as the decoder expects for
        /// lossless streams.</summary>
        static void ForwardWalshHadamard4x4(int[] residual, int[] coefficients)
        {
            // The first pass reads column r of the residual and stores its result as row r of t.
            // The second pass reads t's columns and writes the coefficients by column.
            var t = new int[16];
            for (int r = 0; r < 4; r++)
            {
                int a1 = residual[r], b1 = residual[4 + r], c1 = residual[8 + r], d1 = residual[12 + r];
                a1 += b1; d1 -= c1;
                // Lifting steps with a halving shift keep every value an integer, so the decoder's
                // inverse can rebuild the residual exactly.
                int e1 = (a1 - d1) >> 1;
                b1 = e1 - b1;
                c1 = e1 - c1;
                a1 -= c1;
                d1 += b1;
                t[r * 4] = a1; t[r * 4 + 1] = c1; t[r * 4 + 2] = d1; t[r * 4 + 3] = b1;
            }
            for (int c = 0; c < 4; c++)
            {
                int a1 = t[c], b1 = t[4 + c], c1 = t[8 + c], d1 = t[12 + c];
                a1 += b1; d1 -= c1;
                int e1 = (a1 - d1) >> 1;
                b1 = e1 - b1;
                c1 = e1 - c1;
                a1 -= c1;
                d1 += b1;
                coefficients[c] = a1; coefficients[4 + c] = c1; coefficients[8 + c] = d1; coefficients[12 + c] = b1;
            }
        }

        /// <summary>Chooses a chroma-from-luma alpha for each chroma plane: predicts DC, forms the
        /// luma signal, and picks the best integer alpha near the least-squares ideal.</summary>
        static void ChooseCflAlphas(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, PredictionMode lumaMode, out int alphaU, out int alphaV)
        {
            // The alphas start at zero, so a monochrome sequence, with no chroma planes to loop
            // over, returns zero alphas.
            alphaU = 0; alphaV = 0;
            var sequence = tile.Sequence;
            var header = tile.Header;
            int subX = sequence.SubsamplingX, subY = sequence.SubsamplingY;
            // Only the first transform-sized area at the block's origin is used, with the same
            // transform size that chroma coding would use.
            var planeSize = PlaneBlockSize(blockSize, subX, subY);
            var txSize = TransformSizeFor(tile, planeSize);
            int x0 = miCol * 4 >> subX, y0 = miRow * 4 >> subY;
            int maxX = (header.MiCols * 4 >> subX) - 1, maxY = (header.MiRows * 4 >> subY) - 1;
            int area = Av1Constants.TxWidth(txSize) * Av1Constants.TxHeight(txSize);
            if (_cflSignal == null || _cflSignal.Length < area) _cflSignal = new int[area];

            for (int plane = 1; plane < sequence.NumPlanes; plane++)
            {
                // The DC prediction is built without above-right or below-left samples, since DC
                // does not read them.
                var request = new IntraPredictionRequest
                {
                    Plane = plane, X = x0, Y = y0,
                    Log2Width = Av1Geometry.TxSizeWideLog2[(int)txSize],
                    Log2Height = Av1Geometry.TxSizeHighLog2[(int)txSize],
                    HaveLeft = x0 > tile.MiColStart * 4 >> subX,
                    HaveAbove = y0 > tile.MiRowStart * 4 >> subY,
                    HaveAboveRight = false, HaveBelowLeft = false,
                    Mode = PredictionMode.DcPred, AngleDelta = 0, UseFilterIntra = false, FilterIntraMode = 0,
                    NeighbourIsSmooth = NeighbourIsSmooth(tile, state, plane, miRow, miCol),
                    MaxX = maxX, MaxY = maxY, BitDepth = sequence.BitDepth,
                    EnableIntraEdgeFilter = sequence.EnableIntraEdgeFilter,
                };
                IntraPrediction.Predict(reconstruction, request);
                // The signal comes from the luma already reconstructed for this block, bounded by
                // _maxLumaWidth and _maxLumaHeight from its last luma transform.
                AvifSharp.Core.Av1.ChromaFromLuma.Signal(reconstruction, x0, y0, txSize, subX, subY, _maxLumaWidth, _maxLumaHeight, _cflSignal);
                // BestAlpha gives a real-valued ideal. NearestAlpha turns it into the integer with
                // the least clamped squared error.
                int alpha = NearestAlpha(AvifSharp.Core.Av1.ChromaFromLuma.BestAlpha(source, reconstruction, plane, x0, y0, txSize, _cflSignal, maxX, maxY), source, reconstruction, plane, x0, y0, txSize, _cflSignal, maxX, maxY, sequence.BitDepth);
                if (plane == 1) alphaU = alpha; else alphaV = alpha;
            }
        }

        /// <summary>Picks, among zero and the two integers around the ideal alpha, the one with the
        /// least error, each clamped to the range -16 to 16.</summary>
        static int NearestAlpha(double ideal, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int plane, int startX, int startY, TxSize txSize, int[] signal, int maxX, int maxY, int bitDepth)
        {
            // The floor and the next integer bracket the ideal. For 2.6 the candidates are 0, 2
            // and 3.
            int floor = (int)System.Math.Floor(ideal);
            int ceil = floor + 1;
            int best = 0;
            double bestError = double.MaxValue;
            // Zero is tried first and errors must be strictly smaller to win, so zero wins any
            // tie.
            foreach (int candidate in new[] { 0, floor, ceil })
            {
                // Clamping keeps the magnitude within 16. An ideal of -20.3 gives -21 and -20,
                // both of which become -16.
                int magnitude = candidate;
                if (magnitude > 16) magnitude = 16;
                if (magnitude < -16) magnitude = -16;
                double error = AlphaError(magnitude, source, reconstruction, plane, startX, startY, txSize, signal, maxX, maxY, bitDepth);
                if (error < bestError) { bestError = error; best = magnitude; }
            }
            return best;
        }

        /// <summary>Squared error of applying alpha to the predictions already in the frame.</summary>
        static double AlphaError(int alpha, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int plane, int startX, int startY, TxSize txSize, int[] signal, int maxX, int maxY, int bitDepth)
        {
            // Error is measured over the transform area with coordinates clamped at the plane
            // edge.
            int width = Av1Constants.TxWidth(txSize), height = Av1Constants.TxHeight(txSize);
            double error = 0;
            for (int r = 0; r < height; r++)
            {
                int y = System.Math.Min(startY + r, maxY);
                for (int c = 0; c < width; c++)
                {
                    int x = System.Math.Min(startX + c, maxX);
                    // The product alpha times signal is scaled down by 2^6 with rounding that
                    // mirrors about zero, so -60 and 60 give results of equal size and opposite
                    // sign.
                    int adjusted = RoundShiftSigned(alpha * signal[r * width + c], 6);
                    // Adds the scaled signal to the DC prediction already in the frame, clipped to
                    // the bit depth, as the Apply step of the real encode does.
                    int value = Av1Constants.ClipPixel(reconstruction.GetSample(plane, x, y) + adjusted, bitDepth);
                    double delta = source.GetSample(plane, x, y) - value;
                    error += delta * delta;
                }
            }
            return error;
        }

        static int RoundShiftSigned(int value, int bits)
        {
            // Rounding the magnitude and restoring the sign makes negative values round the same
            // way as positive ones.
            return value < 0 ? -Av1Constants.RoundShift(-value, bits) : Av1Constants.RoundShift(value, bits);
        }

        /// <summary>How many gradient-ranked directional candidates join the non-directional set.</summary>
        static int DirectionalCandidates
        {
            // Speeds 6 and above add 1 directional mode, speeds 3 to 5 add 2, and lower speeds add
            // 4.
            get { return Speed >= 6 ? 1 : (Speed >= 3 ? 2 : 4); }
        }

        /// <summary>
        /// Below speed 5 every chroma mode is searched; otherwise chroma follows luma or DC.
        /// </summary>
        static bool SearchChroma { get { return Speed < 5; } }

        /// <summary>Multiple of lambda per pixel below which a block's own cost is accepted without
        /// trying a split.</summary>
        static double SplitThreshold
        {
            get
            {
                // The higher the speed, the larger the cost a block may keep while still skipping
                // the split trial.
                if (Speed >= 7) return 24;
                if (Speed >= 5) return 8;
                if (Speed >= 3) return 3;
                // At speeds 0 to 2 the threshold is the public SkipSplitThreshold. ShouldSplit
                // only applies a threshold above zero, so zero or below always runs the split
                // trial.
                return SkipSplitThreshold;
            }
        }

        /// <summary>
        /// Eight gradient bins, reused on this thread.
        /// </summary>
        [ThreadStatic] static long[] _histogram;

        /// <summary>The candidate set follows the source's gradient field: small blocks take the
        /// full set, flat blocks a few non-directional modes, and other blocks the
        /// non-directional modes plus the directional modes their dominant gradients select.</summary>
        static AvifSharp.Core.Av1.PredictionMode[] Candidates(AvifSharp.Core.Av1.YuvFrame source, int miRow, int miCol, BlockSize blockSize, int maxX, int maxY)
        {
            int width = Av1Constants.BlockWidth(blockSize), height = Av1Constants.BlockHeight(blockSize);
            int x0 = miCol * 4, y0 = miRow * 4;
            // Blocks narrower or shorter than 8 take the full candidate set.
            if (width < 8 || height < 8) return CandidateModes;

            // Central-difference gradients on the luma plane, sampled every second row and column.
            if (_histogram == null) _histogram = new long[8];
            // Cleared on every call, because the buffer carries the previous block's histogram.
            var histogram = _histogram;
            System.Array.Clear(histogram, 0, 8);
            var plane = source.Planes[0];
            int planeWidth = source.PlaneWidth[0];
            long energy = 0;
            // Interior samples on odd rows and columns only. An 8x8 block uses rows and columns 1,
            // 3 and 5, which gives 9 samples.
            for (int r = 1; r < height - 1; r += 2)
            {
                // Row offsets clamp to the frame so blocks over the bottom edge read the last row.
                int rowAbove = System.Math.Min(y0 + r - 1, maxY) * planeWidth;
                int row = System.Math.Min(y0 + r, maxY) * planeWidth;
                int rowBelow = System.Math.Min(y0 + r + 1, maxY) * planeWidth;
                for (int c = 1; c < width - 1; c += 2)
                {
                    int left = System.Math.Min(x0 + c - 1, maxX), right = System.Math.Min(x0 + c + 1, maxX), center = System.Math.Min(x0 + c, maxX);
                    int dx = plane[row + right] - plane[row + left];
                    int dy = plane[rowBelow + center] - plane[rowAbove + center];
                    int magnitude = System.Math.Abs(dx) + System.Math.Abs(dy);
                    // Zero gradients add nothing and carry no direction.
                    if (magnitude == 0) continue;
                    histogram[GradientBin(dx, dy)] += magnitude;
                    energy += magnitude;
                }
            }

            // Each directional mode scores its own bin twice plus the two neighbouring bins; the
            // best few with a positive score join the non-directional set.
            if (energy == 0) return FlatCandidates;

            // The non-directional modes always come first, followed by the directional picks.
            var candidates = new List<PredictionMode>(NonDirectional.Length + DirectionalCandidates);
            candidates.AddRange(NonDirectional);
            // Scores follow DirectionalModes order, which decides ties: the earlier mode wins,
            // starting with V.
            var scores = new long[DirectionalModes.Length];
            for (int i = 0; i < DirectionalModes.Length; i++)
            {
                int main = GradientBinForMode(DirectionalModes[i]);
                // Wraps around the half turn, so bin 0's neighbours are 7 and 1.
                scores[i] = 2 * histogram[main] + histogram[(main + 8 - 1) % 8] + histogram[(main + 1) % 8];
            }
            // Up to DirectionalCandidates picks, highest score first, each zeroed once taken.
            for (int pick = 0; pick < DirectionalCandidates; pick++)
            {
                int best = -1;
                for (int i = 0; i < scores.Length; i++)
                {
                    // Modes whose bins hold no gradient energy are never added, even when picks
                    // remain.
                    if (scores[i] <= 0) continue;
                    if (best < 0 || scores[i] > scores[best]) best = i;
                }
                // The list can come back shorter than planned when few bins have energy.
                if (best < 0) break;
                candidates.Add(DirectionalModes[best]);
                scores[best] = 0;
            }
            return candidates.ToArray();
        }

        /// <summary>Direction bin of a gradient: eight bins over half a turn, so a block's
        /// histogram maps onto the directional candidates.</summary>
        static int GradientBin(int dx, int dy)
        {
            // Folding to dy >= 0 merges opposite gradients, so eight bins cover half a turn.
            if (dy < 0) { dx = -dx; dy = -dy; }
            // Positive dx fills bins 0 to 3 by rising slope. With dx = 10 and dy = 3, 768 < 1060
            // gives bin 0.
            if (dx > 0)
            {
                if (dy * 256 < dx * 106) return 0;   // ~22.5
                if (dy < dx) return 1;               // ~45
                if (dy * 256 < dx * 618) return 2;   // ~67.5
                return 3;                            // ~90
            }
            // Negative dx mirrors the same thresholds into bins 4 to 7. A purely vertical gradient
            // (dx = 0) goes to bin 3.
            int nx = -dx;
            if (nx == 0) return 3;
            if (dy * 256 > nx * 618) return 4;
            if (dy > nx) return 5;
            if (dy * 256 > nx * 106) return 6;
            return 7;
        }

        static int GradientBinForMode(AvifSharp.Core.Av1.PredictionMode mode)
        {
            // Each directional mode looks up its bin here; only modes from DirectionalModes are
            // passed in.
            switch (mode)
            {
                case AvifSharp.Core.Av1.PredictionMode.VPred: return 0;
                case AvifSharp.Core.Av1.PredictionMode.D113Pred: return 1;
                case AvifSharp.Core.Av1.PredictionMode.D135Pred: return 2;
                case AvifSharp.Core.Av1.PredictionMode.D157Pred: return 3;
                case AvifSharp.Core.Av1.PredictionMode.HPred: return 4;
                case AvifSharp.Core.Av1.PredictionMode.D203Pred: return 5;
                case AvifSharp.Core.Av1.PredictionMode.D45Pred: return 6;
                default: return 7; // D67Pred
            }
        }

        /// <summary>Decides whether a block is split. Lossless blocks and 8x8 blocks are never
        /// split, blocks above the largest lossy size always. Otherwise the block's own cost is
        /// compared against the cost of its four sub-blocks, coded in order with the
        /// reconstruction carried between them. The result is recorded per block.</summary>
        static bool ShouldSplit(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, int half, int[] coefficients, int[] levels)
        {
            // The lossless check runs first, so lossless blocks of every size are coded whole
            // wherever they lie fully inside the frame.
            if (tile.Header.Quantization.BaseQIdx == 0) return false;
            // On the lossy path a block larger than 16x16 always splits, with no cost trial.
            if (blockSize > LargestLossyBlock) return true;
            if (blockSize <= BlockSize.Block8x8) return false;
            // A cached answer from an earlier visit is returned before any scratch pass runs.
            var decision = DecisionFor(miRow, miCol, blockSize);
            if (decision.HasSplit) return decision.Split;
            int width = Av1Constants.BlockWidth(blockSize), height = Av1Constants.BlockHeight(blockSize);
            var saved = SaveRegion(reconstruction, miRow, miCol, width, height);
            var savedState = state.SaveDecoded();
            // The single-block cost is a measured EncodeBlock, which also records this block's
            // modes for later replay.
            double single = EncodeBlock(null, tile, state, source, reconstruction, miRow, miCol, blockSize, coefficients, levels);
            RestoreRegion(reconstruction, saved, miRow, miCol, width, height);
            state.RestoreDecoded(savedState);

            var threshold = SplitThreshold;
            if (threshold > 0)
            {
                // Early accept. For a 16x16 block (256 pixels) with threshold 3 and acStep 40, the
                // limit is 3 * 256 * 66.7, about 51,200.
                var acStep = AvifSharp.Core.Av1.Dequantizer.PlaneAcStep(tile.Header, 0, tile.Header.Quantization.BaseQIdx);
                double pixels = Av1Constants.BlockWidth(blockSize) * Av1Constants.BlockHeight(blockSize);
                // Only a cheap enough block skips the split trial, and that choice is cached like
                // a full decision.
                if (single < threshold * pixels * Lambda(acStep))
                {
                    decision.Split = false; decision.HasSplit = true;
                    return false;
                }
            }

            var subsize = Av1Constants.Subsize(PartitionType.Split, blockSize);
            // The quarters are costed in coding order without restores between them, so each
            // predicts from the reconstruction of the ones before it.
            double split = RegionCost(tile, state, source, reconstruction, miRow, miCol, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow, miCol + half, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow + half, miCol, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow + half, miCol + half, subsize, coefficients, levels);

            // Restoring the picture and flags leaves EncodePartition to code the chosen layout
            // from scratch.
            RestoreRegion(reconstruction, saved, miRow, miCol, width, height);
            state.RestoreDecoded(savedState);
            // A split must beat the single block by two percent.
            decision.Split = split * 1.02 < single;
            // With single 1000 and split 985, 985 * 1.02 = 1004.7 is not below 1000, so the block
            // stays whole.
            decision.HasSplit = true;
            return decision.Split;
        }

        /// <summary>Cost of a region coded with the partitioning the split decision would choose,
        /// recursing into sub-blocks where it splits.</summary>
        static double RegionCost(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, AvifSharp.Core.Av1.YuvFrame source, AvifSharp.Core.Av1.YuvFrame reconstruction, int miRow, int miCol, BlockSize blockSize, int[] coefficients, int[] levels)
        {
            var header = tile.Header;
            // Quarters outside the frame cost nothing, just as EncodePartition writes nothing for
            // them.
            if (miRow >= header.MiRows || miCol >= header.MiCols) return 0;
            // haveRows and haveColumns follow EncodePartition's tests, so the cost covers the
            // layout the real pass will code.
            int half = Av1Constants.BlockWidth4x4(blockSize) >> 1;
            bool haveRows = miRow + half < header.MiRows;
            bool haveColumns = miCol + half < header.MiCols;
            // At a frame edge every block above 4x4 is split. This mirrors the forced edge split
            // in EncodePartition.
            bool partitioned = haveRows && haveColumns
                ? ShouldSplit(tile, state, source, reconstruction, miRow, miCol, blockSize, half, coefficients, levels)
                : blockSize > BlockSize.Block4x4;
            if (!partitioned)
            {
                // An unsplit region costs one measured EncodeBlock, whose reconstruction stays in
                // the frame for the next region.
                return EncodeBlock(null, tile, state, source, reconstruction, miRow, miCol, blockSize, coefficients, levels);
            }
            var subsize = Av1Constants.Subsize(PartitionType.Split, blockSize);
            // Each quarter recurses with the same rules, so the sum reflects nested splits too.
            return RegionCost(tile, state, source, reconstruction, miRow, miCol, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow, miCol + half, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow + half, miCol, subsize, coefficients, levels)
                + RegionCost(tile, state, source, reconstruction, miRow + half, miCol + half, subsize, coefficients, levels);
        }

        /// <summary>Rate-distortion multiplier derived from the AC quantizer step.</summary>
        static double Lambda(int acStep)
        {
            // Grows with the square of the AC step. A step of 24 gives 24.
            return acStep * acStep / 24.0;
        }

        /// <summary>Ideal bits for one symbol, from its CDF.</summary>
        static double SymbolBits(ushort[] cdf, int symbol)
        {
            // The CDF is cumulative out of 32768, so a symbol's probability is the difference from
            // the entry below it.
            int low = symbol == 0 ? 0 : cdf[symbol - 1];
            int probability = cdf[symbol] - low;
            // A floor of 1 keeps the logarithm finite for a symbol with zero probability.
            if (probability < 1) probability = 1;
            // A probability of 8192 gives -log2(0.25), that is 2 bits.
            return -System.Math.Log(probability / 32768.0, 2);
        }

        /// <summary>Whether the above or left neighbour within the tile uses a smooth mode.</summary>
        static bool NeighbourIsSmooth(AvifSharp.Core.Av1.TileState tile, Av1FrameState state, int plane, int miRow, int miCol)
        {
            bool above = false, left = false;
            // Only the 4x4 unit directly above and the one directly left of the block's top-left
            // corner are checked, and only inside the tile.
            bool haveAbove = miRow > tile.MiRowStart, haveLeft = miCol > tile.MiColStart;
            // Luma reads the stored luma modes and chroma reads the stored chroma modes.
            if (plane == 0)
            {
                if (haveAbove) above = Av1Constants.IsSmooth(state.YModes[miRow - 1, miCol]);
                if (haveLeft) left = Av1Constants.IsSmooth(state.YModes[miRow, miCol - 1]);
            }
            else
            {
                if (haveAbove) above = Av1Constants.IsSmooth(state.UvModes[miRow - 1, miCol]);
                if (haveLeft) left = Av1Constants.IsSmooth(state.UvModes[miRow, miCol - 1]);
            }
            return above || left;
        }

        /// <summary>Whether the forward transform the chroma block would use for this mode is
        /// accurate at the sequence's bit depth. Lossless blocks always qualify.</summary>
        static bool ChromaTransformIsUsable(AvifSharp.Core.Av1.TileState tile, BlockSize blockSize, PredictionMode chromaMode)
        {
            var planeSize = PlaneBlockSize(blockSize, tile.Sequence.SubsamplingX, tile.Sequence.SubsamplingY);
            var txSize = TransformSizeFor(tile, planeSize);
            // Lossless blocks use the Walsh-Hadamard path, which does not depend on the transform
            // type.
            if (tile.Header.Quantization.BaseQIdx == 0) return true;
            var type = InferredChromaTransformType(chromaMode, txSize, tile.Header);
            // Any other block is usable only when the forward transform of the inferred type is
            // accurate at this bit depth.
            return ForwardTransform.IsAccurate(txSize, type, tile.Sequence.BitDepth);
        }

        /// <summary>Derives the chroma transform type, which is never signalled: it follows from
        /// the transform size, the prediction mode and the frame's transform set. Chroma from
        /// luma is looked up as DC.</summary>
        static TxType InferredChromaTransformType(PredictionMode chromaMode, TxSize txSize, FrameHeader header)
        {
            // Transforms whose square-up size is 32x32 or larger always use DCT_DCT.
            if (Av1Constants.SquareUpTxSize(txSize) >= TxSize.Tx32x32) return TxType.DctDct;
            if (header.Quantization.BaseQIdx == 0) return TxType.DctDct;
            // Chroma-from-luma looks up as DC, so it takes DC's DCT_DCT.
            var lookupMode = chromaMode == PredictionMode.UvCflPred ? PredictionMode.DcPred : chromaMode;
            var type = ModeToTransformType[(int)lookupMode];
            // The reduced set, or a transform whose square size is 16x16, uses the smaller
            // IntraSet2; all others use IntraSet1.
            var setType = header.ReducedTxSet || Av1Constants.SquareTxSize(txSize) == TxSize.Tx16x16 ? IntraSet2 : IntraSet1;
            // SmoothH at 8x8 under the full set maps to DCT_ADST, which is in IntraSet1 and so is
            // kept.
            return System.Array.IndexOf(setType, type) >= 0 ? type : TxType.DctDct;
        }

        /// <summary>Copies a block's samples from every plane, so they can be restored after a
        /// scratch pass.</summary>
        static ushort[][] SaveRegion(AvifSharp.Core.Av1.YuvFrame frame, int miRow, int miCol, int width, int height)
        {
            // One copy per plane. Width and height are luma samples, shifted per plane.
            var planes = new ushort[frame.PlaneCount][];
            for (int plane = 0; plane < frame.PlaneCount; plane++)
            {
                int subX = plane > 0 ? frame.SubsamplingX : 0;
                int subY = plane > 0 ? frame.SubsamplingY : 0;
                int x0 = miCol * 4 >> subX;
                int y0 = miRow * 4 >> subY;
                // A 4x4 luma block in 4:2:0 gives 2x2 chroma samples, and the Max keeps at least
                // one.
                int blockWidth = System.Math.Max(1, width >> subX);
                int blockHeight = System.Math.Max(1, height >> subY);
                var data = frame.Planes[plane];
                int stride = frame.PlaneWidth[plane];
                // Copies are clipped to the plane, so the part of a block past the edge is neither
                // saved nor restored.
                int right = System.Math.Min(blockWidth, stride - x0);
                int bottom = System.Math.Min(blockHeight, frame.PlaneHeight[plane] - y0);
                var block = new ushort[blockWidth * blockHeight];
                for (int r = 0; r < bottom; r++)
                {
                    // Rows are stored tightly, blockWidth apart, whatever the plane's stride.
                    System.Array.Copy(data, (y0 + r) * stride + x0, block, r * blockWidth, right);
                }
                planes[plane] = block;
            }
            return planes;
        }

        static void RestoreRegion(AvifSharp.Core.Av1.YuvFrame frame, ushort[][] saved, int miRow, int miCol, int width, int height)
        {
            // Must be called with the same position and size as the SaveRegion that made the copy,
            // since the geometry is recomputed, not stored.
            for (int plane = 0; plane < saved.Length; plane++)
            {
                int subX = plane > 0 ? frame.SubsamplingX : 0;
                int subY = plane > 0 ? frame.SubsamplingY : 0;
                int x0 = miCol * 4 >> subX;
                int y0 = miRow * 4 >> subY;
                int blockWidth = System.Math.Max(1, width >> subX);
                int blockHeight = System.Math.Max(1, height >> subY);
                var data = frame.Planes[plane];
                int stride = frame.PlaneWidth[plane];
                int right = System.Math.Min(blockWidth, stride - x0);
                int bottom = System.Math.Min(blockHeight, frame.PlaneHeight[plane] - y0);
                for (int r = 0; r < bottom; r++)
                {
                    System.Array.Copy(saved[plane], r * blockWidth, data, (y0 + r) * stride + x0, right);
                }
            }
        }

        static TxSize TransformSizeFor(AvifSharp.Core.Av1.TileState tile, BlockSize planeSize)
        {
            // Lossless blocks are always 4x4.
            if (tile.Header.Quantization.BaseQIdx == 0) return TxSize.Tx4x4;

            // Otherwise the largest transform that fits the block, as the decoder adjusts it.
            return CoefficientDecoder.AdjustedTxSize((TxSize)Av1Geometry.MaxTxsizeRect[(int)planeSize]);
        }

        /// <summary>
        /// Rounds half away from zero on both signs: 7 / 2 gives 4, and -7 / 2 gives -4.
        /// </summary>
        static int RoundedDivide(int value, int divisor)
        {
            return value < 0 ? -((-value + divisor / 2) / divisor) : (value + divisor / 2) / divisor;
        }

        static void WriteSplitOrRectangular(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, int bsl, int context, bool horizontal)
        {
            // Partition CDFs are chosen exactly as in EncodePartition, with the row from bsl and
            // the context from the neighbours.
            var cdf = tile.Cdf.Partition[bsl * 4 + context];
            // Gather the probability of every split-like partition into a two-symbol CDF and
            // write the split symbol.
            var splitAlike = horizontal ? SplitAlikeWhenTruncatedBelow : SplitAlikeWhenTruncatedRight;
            // none first sums the split-like probability and is then turned into the binary CDF's
            // first entry.
            int none = 0;
            foreach (var alike in splitAlike)
            {
                int icdf = (int)alike;
                // Partition types past the CDF's last entry are skipped, so types that this block
                // size's CDF lacks add nothing.
                if (icdf < cdf.Length - 1) none += SymbolProbability(cdf, icdf);
            }
            // Clipping keeps both outcomes possible. A split-like sum of 20000 gives 12768.
            none = AvifSharp.Core.Av1.Av1Constants.Clip3(1, 32767, 32768 - none);
            // The binary CDF is {none, 32768} plus a trailing 0, and symbol 1 takes the split-like
            // share.
            var truncated = new ushort[] { (ushort)none, 32768, 0 };
            writer.WriteSymbol(truncated, 1);
        }

        static int SymbolProbability(ushort[] cdf, int symbol)
        {
            // Same difference rule as SymbolBits, without the floor.
            int low = symbol == 0 ? 0 : cdf[symbol - 1];
            return cdf[symbol] - low;
        }

        #region Partition context

        /// <summary>The values stored per 4x4 unit in the above and left partition context
        /// arrays, indexed by block size.</summary>
        static readonly byte[] PartitionContextAbove = { 31, 31, 30, 30, 30, 28, 28, 28, 24, 24, 24, 16, 16, 16, 0, 0, 31, 28, 30, 24, 28, 16 };
        /// <summary>
        /// Both tables have one entry per block size. PartitionContext tests bit bsl of the stored
        /// value.
        /// </summary>
        static readonly byte[] PartitionContextLeft = { 31, 30, 31, 30, 28, 30, 28, 24, 28, 24, 16, 24, 16, 0, 16, 0, 28, 31, 24, 30, 16, 28 };

        /// <summary>Partition types that count as a split when the block is truncated below or to
        /// the right.</summary>
        static readonly AvifSharp.Core.Av1.PartitionType[] SplitAlikeWhenTruncatedBelow = new AvifSharp.Core.Av1.PartitionType[] { AvifSharp.Core.Av1.PartitionType.Vertical, AvifSharp.Core.Av1.PartitionType.Split, AvifSharp.Core.Av1.PartitionType.HorizontalA, AvifSharp.Core.Av1.PartitionType.VerticalA, AvifSharp.Core.Av1.PartitionType.VerticalB, AvifSharp.Core.Av1.PartitionType.Vertical4 };
        /// <summary>
        /// The split-like set for a block cut off at the right, used when only the lower half is
        /// missing... rather, when only the right half is missing (haveRows true, haveColumns
        /// false).
        /// </summary>
        static readonly AvifSharp.Core.Av1.PartitionType[] SplitAlikeWhenTruncatedRight = new AvifSharp.Core.Av1.PartitionType[] { AvifSharp.Core.Av1.PartitionType.Horizontal, AvifSharp.Core.Av1.PartitionType.Split, AvifSharp.Core.Av1.PartitionType.HorizontalA, AvifSharp.Core.Av1.PartitionType.HorizontalB, AvifSharp.Core.Av1.PartitionType.VerticalA, AvifSharp.Core.Av1.PartitionType.Horizontal4 };

        static int PartitionContext(AvifSharp.Core.Av1.TileState tile, int miRow, int miCol, int bsl)
        {
            // The left context spans one superblock, so its index is the row modulo the superblock
            // size in MI units.
            int mask = tile.Sequence.SuperblockSizeMi - 1;
            int above = tile.AbovePartitionContext[miCol] >> bsl & 1;
            int left = tile.LeftPartitionContext[miRow & mask] >> bsl & 1;
            // The left bit is weighted 2 and the above bit 1. Above 1 with left 0 gives context 1.
            return (left << 1) + above;
        }

        static void SetPartitionContext(AvifSharp.Core.Av1.TileState tile, int miRow, int miCol, int block4x4, BlockSize blockSize)
        {
            int mask = tile.Sequence.SuperblockSizeMi - 1;
            // Above writes stop at the array's end. Left writes wrap within the superblock.
            for (int i = 0; i < block4x4 && miCol + i < tile.AbovePartitionContext.Length; i++)
            {
                tile.AbovePartitionContext[miCol + i] = PartitionContextAbove[(int)blockSize];
            }
            for (int i = 0; i < block4x4; i++)
            {
                // Left context is indexed like PartitionContext reads it, modulo the superblock
                // size.
                tile.LeftPartitionContext[(miRow + i) & mask] = PartitionContextLeft[(int)blockSize];
            }
        }
        #endregion

        /// <summary>
        /// A candidate list holding only DC.
        /// </summary>
        static readonly PredictionMode[] OnlyDc = new[] { PredictionMode.DcPred };

        /// <summary>The full candidate set: DC, the directional modes, Paeth and the three smooth
        /// modes.</summary>
        static readonly PredictionMode[] CandidateModes =
        {
            PredictionMode.DcPred, PredictionMode.VPred, PredictionMode.HPred,
            PredictionMode.D45Pred, PredictionMode.D135Pred, PredictionMode.D113Pred, PredictionMode.D157Pred,
            PredictionMode.D203Pred, PredictionMode.D67Pred, PredictionMode.PaethPred,
            PredictionMode.SmoothPred, PredictionMode.SmoothVPred, PredictionMode.SmoothHPred,
        };

        /// <summary>Split threshold used at the slowest speeds.</summary>
        public static double SkipSplitThreshold = 1.0;

        /// <summary>Non-directional candidates: DC plus the three smooth assumptions and Paeth.</summary>
        static readonly PredictionMode[] NonDirectional =
        {
            PredictionMode.DcPred, PredictionMode.PaethPred, PredictionMode.SmoothPred,
            PredictionMode.SmoothVPred, PredictionMode.SmoothHPred,
        };

        /// <summary>
        /// Used when a block has no gradient at all.
        /// </summary>
        static readonly PredictionMode[] FlatCandidates = { PredictionMode.DcPred, PredictionMode.PaethPred, PredictionMode.SmoothPred };
        /// <summary>
        /// This order sets the tie-break in Candidates, so reordering it changes which directions
        /// are picked.
        /// </summary>
        static readonly PredictionMode[] DirectionalModes = { PredictionMode.VPred, PredictionMode.HPred, PredictionMode.D45Pred, PredictionMode.D135Pred,
            PredictionMode.D113Pred, PredictionMode.D157Pred, PredictionMode.D203Pred,
            PredictionMode.D67Pred };

        /// <summary>Mode-to-transform table: each prediction mode's preferred transform type.
        /// A type outside the frame's transform set falls back to DCT_DCT.</summary>
        static readonly TxType[] ModeToTransformType =
        {
            TxType.DctDct,   // DC
            TxType.AdstDct,  // V
            TxType.DctAdst,  // H
            TxType.DctDct,   // D45
            TxType.AdstAdst, // D135
            TxType.AdstDct,  // D113
            TxType.DctAdst,  // D157
            TxType.DctAdst,  // D203
            TxType.AdstDct,  // D67
            TxType.AdstAdst, // Smooth
            TxType.AdstDct,  // SmoothV
            TxType.DctAdst,  // SmoothH
            TxType.AdstAdst, // Paeth
        };

        /// <summary>
        /// The larger intra set, seven types, used outside the reduced and 16x16 cases.
        /// </summary>
        internal static readonly TxType[] IntraSet1 = { TxType.Identity, TxType.DctDct, TxType.VDct, TxType.HDct, TxType.AdstAdst, TxType.AdstDct, TxType.DctAdst };
        /// <summary>
        /// The smaller intra set, five types, without VDct and HDct.
        /// </summary>
        internal static readonly TxType[] IntraSet2 = { TxType.Identity, TxType.DctDct, TxType.AdstAdst, TxType.AdstDct, TxType.DctAdst };

        /// <summary>The block size of a block in a subsampled plane: the luma size shrunk along the
        /// subsampled axes, no smaller than 4x4.</summary>
        static BlockSize PlaneBlockSize(BlockSize blockSize, int subX, int subY)
        {
            // Without subsampling a plane block has the luma size.
            if (subX == 0 && subY == 0) return blockSize;
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            // For an 8x16 block in 4:2:0 the dimensions become 1 by 2 in 4x4 units, that is 4x8.
            int maxWide4 = System.Math.Max(1, width4 >> subX);
            int maxHigh4 = System.Math.Max(1, height4 >> subY);
            // Searches all 22 block sizes for matching dimensions in 4x4 units.
            for (int i = 0; i < 22; i++)
            {
                if (Av1Geometry.MiSizeWide[i] == maxWide4 && Av1Geometry.MiSizeHigh[i] == maxHigh4)
                    return (BlockSize)i;
            }
            // With no match the luma size is returned unchanged.
            return blockSize;
        }

        /// <summary>
        /// Fills the block's whole width and height with the context values of subSize: its own
        /// size when unsplit, 4x4 after an 8x8 split.
        /// </summary>
        static void UpdatePartitionContext(AvifSharp.Core.Av1.TileState tile, int miRow, int miCol, BlockSize subSize, BlockSize blockSize)
        {
            int width4 = Av1Constants.BlockWidth4x4(blockSize);
            int height4 = Av1Constants.BlockHeight4x4(blockSize);
            int mask = tile.Sequence.SuperblockSizeMi - 1;
            // Above writes stop at the array's end for blocks that reach past the last column.
            for (int i = 0; i < width4 && miCol + i < tile.AbovePartitionContext.Length; i++)
            {
                tile.AbovePartitionContext[miCol + i] = PartitionContextAbove[(int)subSize];
            }
            for (int i = 0; i < height4; i++)
            {
                // Left writes wrap within the superblock, matching the reads in PartitionContext.
                tile.LeftPartitionContext[(miRow + i) & mask] = PartitionContextLeft[(int)subSize];
            }
        }
        #region Encoder-side syntax helpers

        /// <summary>Joint sign symbol, then one magnitude per nonzero alpha. The joint sign is
        /// U-sign times three plus V-sign, less one.</summary>
        static void WriteCflAlphas(SymbolEncoder writer, AvifSharp.Core.Av1.TileState tile, int alphaU, int alphaV)
        {
            // Sign codes: 0 for zero, 1 for negative, 2 for positive.
            int signU = alphaU == 0 ? 0 : alphaU < 0 ? 1 : 2;
            int signV = alphaV == 0 ? 0 : alphaV < 0 ? 1 : 2;
            // Both alphas zero would give -1, which is why EncodeBlock only chooses
            // chroma-from-luma with at least one nonzero alpha. For U = -2 and V = 3 the code is 1
            // * 3 + 2 - 1 = 4.
            int combined = signU * 3 + signV - 1;
            writer.WriteSymbol(tile.Cdf.CflSign, combined);
            // A zero alpha writes no magnitude. A magnitude is written less one, so 16 becomes 15.
            if (signU != 0)
            {
                // U's context combines its own sign with V's. For U = -2 and V = 3 it is 0 * 3 + 2
                // = 2.
                int context = (signU - 1) * 3 + signV;
                writer.WriteSymbol(tile.Cdf.CflAlpha[context], System.Math.Abs(alphaU) - 1);
            }
            if (signV != 0)
            {
                // V's context swaps the roles: (2 - 1) * 3 + 1 = 4 in the same example.
                int context = (signV - 1) * 3 + signU;
                writer.WriteSymbol(tile.Cdf.CflAlpha[context], System.Math.Abs(alphaV) - 1);
            }
        }
        #endregion

        /// <summary>Chroma from luma is allowed on lossless blocks whose chroma block is 4x4, and on
        /// lossy blocks up to 32x32.</summary>
        static bool ChromaFromLumaAllowed(AvifSharp.Core.Av1.TileState tile, BlockSize blockSize)
        {
            // Lossless blocks allow it only when their chroma block is exactly 4x4.
            if (tile.Header.Quantization.BaseQIdx == 0)
            {
                return PlaneBlockSize(blockSize, tile.Sequence.SubsamplingX, tile.Sequence.SubsamplingY) == BlockSize.Block4x4;
            }
            // Lossy blocks allow it when both luma dimensions are at most 32.
            return Av1Constants.BlockWidth(blockSize) <= 32 && Av1Constants.BlockHeight(blockSize) <= 32;
        }

        /// <summary>Chroma from luma is only tried on blocks up to 16x16.</summary>
        static bool ChromaFromLumaIsTrusted(BlockSize blockSize)
        {
            // Holds for sizes ordered up to 16x16, or any size whose two dimensions are at most
            // 16.
            return blockSize <= BlockSize.Block16x16
                || (Av1Constants.BlockWidth(blockSize) <= 16 && Av1Constants.BlockHeight(blockSize) <= 16);
        }
    }
}

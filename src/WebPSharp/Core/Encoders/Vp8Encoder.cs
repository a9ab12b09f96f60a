/*
 * Turns packed 32-bit pixels into a VP8 keyframe payload by converting them to YUV planes padded
 * to whole macroblocks and then making two passes over the macroblocks in raster order. The
 * analysis pass chooses chroma and luma prediction modes and quantises residuals into one flat
 * coefficient array. It also rebuilds the pixels the decoder will see, so later predictions read
 * them, and marks macroblocks with no coefficients as skipped. Between the passes, the
 * coefficients fit a token probability model and the skip flags give a skip probability. The
 * writing pass then puts the frame header and per-macroblock modes into the first partition and
 * coefficient tokens into the second, updating the above/left mode and non-zero contexts in the
 * same order as analysis. Last, the two partitions are prefixed with the frame tag and dimensions.
 */
using System;
using WebPSharp.Core.Common;
using WebPSharp.Core.Lossy;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// VP8 intra-frame encoder. Assembles a complete VP8 payload from
    /// mode prediction, residual computation, the forward transforms
    /// and quantisation.
    ///
    /// Macroblocks are coded with skip flags, whole block luma
    /// prediction and chroma prediction. Each macroblock's luma can
    /// instead be coded with B_PRED, where every 4x4 subblock receives
    /// its own intra mode.
    /// </summary>
    internal static class Vp8Encoder
    {
        private static int MaxPartition0;
        /// <summary>
        /// Entry point for the full search: it passes fast as false, so each macroblock compares
        /// whole-block luma against B_PRED.
        /// </summary>
        public static byte[] Encode(uint[] pixels, int width, int height, int quality)
        {
            return Encode(pixels, width, height, quality, false);
        }

        /// <summary>
        /// Encodes an image; when <paramref name="fast"/> is set, the
        /// encoder keeps the best whole-block luma mode instead of also
        /// searching B_PRED for every macroblock.
        /// </summary>
        public static byte[] Encode(uint[] pixels, int width, int height, int quality, bool fast)
        {
            // A new FrameEncoder holds all per-frame buffers, so one call shares no state with
            // earlier calls.
            var frameEncoder = new FrameEncoder(pixels, width, height, quality, fast);
            return frameEncoder.Encode();
        }

        /// <summary>
        /// Holds one frame's state across the analysis and writing passes; Encode must run after
        /// construction, because Analyse fills the mode, skip and coefficient arrays that the
        /// writing pass reads.
        /// </summary>
        private sealed class FrameEncoder
        {
            private readonly int _width;
            private readonly int _height;
            /// <summary>
            /// Macroblock counts round up: a 100-pixel-wide image gives (100 + 15) / 16 = 7
            /// columns, so the planes are padded to whole macroblocks.
            /// </summary>
            private readonly int _mbCols;
            private readonly int _mbRows;
            /// <summary>
            /// Luma rows span the padded width (7 columns give 112 bytes) and chroma rows half of
            /// it, since chroma is halved in each direction.
            /// </summary>
            private readonly int _yStride;
            private readonly int _uvStride;
            /// <summary>
            /// The source planes hold the converted input; the rec planes hold what the decoder
            /// will rebuild, and predictions read from them so encoder and decoder stay in step.
            /// </summary>
            private readonly byte[] _srcY;
            private readonly byte[] _srcU;
            private readonly byte[] _srcV;
            private readonly byte[] _recY;
            private readonly byte[] _recU;
            private readonly byte[] _recV;
            private readonly bool _fast;
            private readonly int _quantIndex;
            private readonly Vp8DequantFactors _dequant;
            private readonly int _filterLevel;

            // Quantised coefficients, per macroblock: 16 luma blocks,
            // 8 chroma blocks and the luma DC block.
            private readonly short[] _coefficients;
            /// <summary>
            /// Per-macroblock decisions indexed by mbY * _mbCols + mbX: the luma and chroma mode
            /// numbers as written to the mode trees, the skip flag, and whether luma uses B_PRED.
            /// </summary>
            private readonly byte[] _yModes;
            private readonly byte[] _uvModes;
            private readonly bool[] _skipped;
            private readonly bool[] _isSplit;
            /// <summary>
            /// Sixteen sub-block modes per macroblock in raster order, written only when that
            /// macroblock's _isSplit is set.
            /// </summary>
            private readonly SubblockMode[] _subModes;
            /// <summary>
            /// One entry per four-pixel column of the frame, holding the bottom-row sub-block modes
            /// of the macroblock above; it is the above context for both mode search and mode
            /// writing.
            /// </summary>
            private SubblockMode[] _aboveSubModes;
            // Each coded macroblock owns 25 slots of 16 values: the 16
            // luma blocks, the eight chroma blocks and the luma DC.
            // Its base is mbIndex * 25 * 16.
            private const int MacroblockSlots = 25;
            private const int CoefficientSlots = 16;
            private const int LumaDcSlot = 24;
            private const int ChromaBase = 16;
            // Rate-distortion multiplier: Y1Ac squared over twelve.
            private readonly int _lambda;
            // The luma mode chosen for the macroblock being analysed
            // by TryWholeBlockLuma.
            private MacroblockMode _lastWholeBlockMode;
            private static int ParallelFitMinMacroblocks;
            /// <summary>
            /// Modes picked during the B_PRED trial, copied into _subModes only if that trial wins;
            /// _scratchLeft keeps the latest mode in each sub-block row and _scratchAbove the
            /// latest in each column, as contexts inside the macroblock.
            /// </summary>
            private readonly SubblockMode[] _subModeScratch = new SubblockMode[16];
            private readonly SubblockMode[] _scratchLeft = new SubblockMode[4];
            private readonly SubblockMode[] _scratchAbove = new SubblockMode[4];
            /// <summary>
            /// Right-column sub-block modes of the previous macroblock in the row; the writing pass
            /// resets them to DC at each row start.
            /// </summary>
            private readonly SubblockMode[] _leftSubModes = new SubblockMode[4];
            private readonly BitCostCounter _costCounter = new BitCostCounter();
            /// <summary>
            /// Starts as the default tables, so analysis prices tokens against them; Encode
            /// replaces it with the fitted model before any token is written.
            /// </summary>
            private byte[][][][] _coeffProbs = Vp8TokenTables.DefaultCoeffProbs;
            // Non-zero contexts above and to the left of the current
            // macroblock.
            private readonly bool[] _aboveNzY;
            private readonly bool[] _aboveNzU;
            private readonly bool[] _aboveNzV;
            private readonly bool[] _aboveNzY2;
            /// <summary>
            /// Left contexts cover one macroblock height: four luma rows, two rows each for U and
            /// V, and a single flag for the luma DC block.
            /// </summary>
            private readonly bool[] _leftNzY = new bool[4];
            private readonly bool[] _leftNzU = new bool[2];
            private readonly bool[] _leftNzV = new bool[2];
            private bool _leftNzY2;
            // Reused 256-value (luma) and 16-value (DC) coefficient
            // buffers, sparing a pair of allocations per macroblock
            // during the B_PRED versus whole-block comparison.
            private readonly short[] _coeffI16Scratch = new short[256];
            private readonly short[] _y2I16Scratch = new short[16];
            /// <summary>
            /// Single-block working buffers reused by the transform, quantise and reconstruct
            /// steps; _y2Scratch serves both as the gathered forward DCs and as the dequantised DC
            /// block, whose uses never overlap.
            /// </summary>
            private readonly short[] _blockScratch = new short[16];
            private readonly short[] _dequantScratch = new short[16];
            private readonly short[] _y2Scratch = new short[16];
            private readonly short[] _lumaDcScratch = new short[16];
            // Reusable per-macroblock planes and restore buffers; the
            // B_PRED versus whole-block comparison snapshots and
            // restores the shared plane rather than reallocating it
            // per trial.
            private MacroblockPlane _lumaPlane;
            private MacroblockPlane _chromaUPlane;
            private MacroblockPlane _chromaVPlane;
            private byte[] _cleanLumaScratch;
            private byte[] _reconI16Scratch;
            // Encoded-bit prices for the ten sub-block modes in every
            // above/left context. Sub-block mode search weighs them
            // against the reconstruction error per candidate.
            private static readonly int[][][] SubModeBitCost = BuildSubModeBitCost();
            // Quantiser index at each five-point quality step.
            private static readonly int[] QuantizerByQuality = new[] { 127, 102, 92, 85, 78, 73, 68, 64, 59, 55, 52, 48, 45, 42, 39, 36, 27, 20, 12, 6, 0 };

            /// <summary>
            /// Quantiser index from a piecewise-linear curve over the
            /// quality steps, lowered slightly for small images.
            /// </summary>
            private static int QualityToQuantIndex(int quality, int macroblocks)
            {
                // Quality is clamped first, so 150 acts as 100 and -5 as 0.
                if (quality < 0) quality = 0;
                if (quality > 100) quality = 100;
                var step = quality / 5;
                // Quality 100 gives step 20, the table's last index, and returns its final entry
                // directly, skipping the small-image adjustment.
                if (step >= QuantizerByQuality.Length - 1)
                {
                    return QuantizerByQuality[QuantizerByQuality.Length - 1];
                }

                var a = QuantizerByQuality[step];
                var b = QuantizerByQuality[step + 1];
                var rest = quality - step * 5;
                // Linear interpolation between neighbouring steps, truncating toward zero: quality
                // 73 gives step 14, a = 39, b = 36, rest = 3, so c = 39 + (-9) / 5 = 38.
                var c = a + (b - a) * rest / 5;
                // Small images get a slightly finer quantiser.
                if (macroblocks > 0)
                {
                    // The reduction shrinks as the frame grows: one macroblock lowers the index by
                    // 40 and twenty by 2; from 80 macroblocks up, Math.Round's round-half-to-even
                    // turns 0.5 and below into 0.
                    c -= (int)Math.Round(40.0 / macroblocks);
                }

                // The result is kept in the 7-bit range 0..127 that the frame header carries.
                if (c < 0) return 0;
                return c <= 127 ? c : 127;
            }

            /// <summary>
            /// Maps quality onto the in-loop filter level: a lower
            /// quality relies on the smoother more heavily to hide
            /// blocking artefacts.
            /// </summary>
            private static int QualityToFilterLevel(int quality)
            {
                // The in-loop filter removes blocking artefacts at a
                // gentler rate as quality increases: none at 100, still
                // engaged at 70, and stronger toward quality 0.
                var level = (100 - quality) * 63 / 100;
                // Example: quality 70 gives 30 * 63 / 100 = 18 and quality 100 gives 0; the caller
                // passes quality unclamped, so these bounds keep the level in 0..63.
                if (level < 0) return 0;
                return level > 63 ? 63 : level;
            }

            /// <summary>
            /// Builds the dequantisation factors for a quantiser index
            /// exactly as the decoder's header parser does, so the
            /// encoder reconstructs the plane the decoder will see.
            /// </summary>
            private static Vp8DequantFactors BuildDequant(int quantIndex)
            {
                // Only the base index is set; the default segment header and absent deltas match
                // the frame header, which disables segmentation and sends no quantiser deltas.
                var quantHeader = new Vp8QuantHeader { QIndex = quantIndex };
                var factors = Vp8HeaderReader.BuildDequantFactors(new Vp8SegmentHeader(), quantHeader);
                // Entry 0 is taken because segmentation is off, so every macroblock shares one set
                // of factors.
                return factors[0];
            }

            public FrameEncoder(uint[] pixels, int width, int height, int quality, bool fast)
            {
                _fast = fast;
                _width = width;
                _height = height;
                _mbCols = (width + 15) / 16;
                _mbRows = (height + 15) / 16;
                _yStride = _mbCols * 16;
                _uvStride = _mbCols * 8;

                // Plane sizes follow the padded strides: 7 by 5 macroblocks give 112 * 80 luma
                // bytes and 56 * 40 bytes per chroma plane.
                var lumaLength = _yStride * _mbRows * 16;
                var chromaLength = _uvStride * _mbRows * 8;
                _srcY = new byte[lumaLength];
                _srcU = new byte[chromaLength];
                _srcV = new byte[chromaLength];
                _recY = new byte[lumaLength];
                _recU = new byte[chromaLength];
                _recV = new byte[chromaLength];
                // Both the image size and the padded size (_mbCols * 16 by _mbRows * 16) are
                // passed, since the planes are laid out at the padded size.
                RgbToYuv.Convert(pixels, width, height, _srcY, _srcU, _srcV, _yStride, _uvStride, _mbCols * 16, _mbRows * 16);

                // The index depends on the macroblock count, so small frames get the finer
                // quantiser from QualityToQuantIndex.
                _quantIndex = QualityToQuantIndex(quality, _mbCols * _mbRows);
                _dequant = BuildDequant(_quantIndex);
                _filterLevel = QualityToFilterLevel(quality);

                // Example: Y1Ac = 24 gives 576 / 12 = 48; Math.Max keeps lambda at least 1 when
                // the step is tiny.
                _lambda = Math.Max(1, _dequant.Y1Ac * _dequant.Y1Ac / 12);
                var macroblocks = _mbCols * _mbRows;
                // 400 shorts per macroblock (25 slots of 16), kept for the whole frame because the
                // fit and the writing pass read them after analysis.
                _coefficients = new short[macroblocks * MacroblockSlots * CoefficientSlots];
                _yModes = new byte[macroblocks];
                _uvModes = new byte[macroblocks];
                _skipped = new bool[macroblocks];
                _isSplit = new bool[macroblocks];
                _subModes = new SubblockMode[macroblocks * 16];
                // Above contexts span the frame width: four luma entries and two per chroma plane
                // for each macroblock column, plus one luma DC flag.
                _aboveSubModes = new SubblockMode[_mbCols * 4];
                _aboveNzY = new bool[_mbCols * 4];
                _aboveNzU = new bool[_mbCols * 2];
                _aboveNzV = new bool[_mbCols * 2];
                _aboveNzY2 = new bool[_mbCols];
            }

            public byte[] Encode()
            {
                // Analysis must come first: it fills the coefficients, modes and skip flags that
                // the probability fit and the writing pass both use.
                Analyse();

                // Starting sizes: about two bytes per macroblock for modes and half a byte per
                // pixel for tokens, each with 1024 bytes to spare.
                var partition0 = new BoolEncoder(_mbCols * _mbRows * 2 + 1024);
                var partition1 = new BoolEncoder(_width * _height / 2 + 1024);

                bool[][][][] updated;
                int updateCount;
                // The fitted probabilities replace the defaults before the header and tokens are
                // written, so the header's update flags and the token writer use the same model.
                _coeffProbs = FitCoefficientProbabilities(out updated, out updateCount);
                var skipProbability = MeasureSkipProbability();

                // The header goes into partition 0 first, and the macroblock modes follow it
                // there; tokens go to partition 1.
                WriteFrameHeader(partition0, skipProbability, updated);
                WriteMacroblocks(partition0, partition1, skipProbability);

                var partition0Bytes = partition0.Finish();
                var partition1Bytes = partition1.Finish();
                // The frame tag stores the first partition length in 19 bits, so the largest
                // length it can hold is 2^19 - 1 = 524287 bytes.
                if (partition0Bytes.Length > 524287)
                {
                    throw new InvalidOperationException("VP8 first partition is too large to describe in the frame tag.");
                }

                return Assemble(partition0Bytes, partition1Bytes);
            }

            private void Analyse()
            {
                // Raster order matters: each macroblock predicts from the rebuilt pixels and
                // sub-block modes left by the macroblocks above and to its left.
                for (var mbY = 0; mbY < _mbRows; mbY++)
                {
                    for (var mbX = 0; mbX < _mbCols; mbX++)
                    {
                        AnalyseMacroblock(mbX, mbY);
                    }
                }
            }

            private byte[][][][] FitCoefficientProbabilities(out bool[][][][] updated, out int updateCount)
            {
                // Counting is additive, so on large frames the
                // macroblock range splits across logical processors
                // into private fitters that are then merged.
                var fitter = new CoeffProbabilityFitter();
                // The skip array has one entry per macroblock, so its length is the macroblock
                // count.
                var macroblocks = this._skipped.Length;
                var processors = Environment.ProcessorCount;
                // Counting runs in parallel only from 4096 macroblocks and on machines with more
                // than one processor; smaller frames count on the calling thread.
                if (processors > 1 && macroblocks >= 4096)
                {
                    var partials = new CoeffProbabilityFitter[processors];
                    // Ceiling division splits the range: 5000 macroblocks over 8 workers gives
                    // chunks of 625, and Math.Min stops the last chunk at 5000.
                    var chunk = (macroblocks + processors - 1) / processors;
                    Evvevia.Parallel.For(0, processors, delegate(Int32 w)
                    {
                        // Each worker writes only to its own fitter and its own partials slot, and
                        // only reads the analysed arrays.
                        var local = new CoeffProbabilityFitter();
                        partials[w] = local;
                        var first = w * chunk;
                        var last = Math.Min(first + chunk, macroblocks);
                        for (var begin = first; begin < last; begin++)
                        {
                            CountMacroblock(local, begin);
                        }

                    });
                    // Merging starts after the parallel loop returns and adds the partial counts
                    // in worker order.
                    for (var w = 0; w < processors; w++)
                    {
                        if (partials[w] != null)
                        {
                            fitter.Merge(partials[w]);
                        }
                    }
                }
                else
                {
                    for (var begin = 0; begin < macroblocks; begin++)
                    {
                        CountMacroblock(fitter, begin);
                    }

                }
                // Fit also reports which probabilities changed, which the frame header needs for
                // its update flags.
                return fitter.Fit(out updated, out updateCount);
            }

            private void CountMacroblock(CoeffProbabilityFitter fitter, int mbIndex)
            {
                // Skipped macroblocks add no counts, matching the writing pass, which emits no
                // tokens for them.
                if (this._skipped[mbIndex])
                {
                    return;
                }

                // Every block is counted with context 0, not with the neighbour context the writer
                // computes.
                var coeffBase = mbIndex * MacroblockSlots * CoefficientSlots;
                var split = this._isSplit[mbIndex];
                // An intra16 macroblock codes a luma DC block (type 1)
                // followed by 15-value AC blocks (type 0); a split
                // macroblock codes 16 complete 4x4 blocks (type 3).
                if (!split)
                {
                    // Type 1 is the luma DC block stored in slot 24.
                    fitter.Count(this._coefficients, coeffBase + LumaDcSlot * CoefficientSlots, 1, 0, 0);
                }

                var lumaType = split ? 3 : 0;
                // Whole-block luma blocks start at coefficient 1 because their DC is carried in
                // the DC block.
                var firstCoeff = split ? 0 : 1;
                for (var block = 0; block < 16; block++)
                {
                    fitter.Count(this._coefficients, coeffBase + block * CoefficientSlots, lumaType, 0, firstCoeff);
                }

                for (var block = 0; block < 8; block++)
                {
                    // Chroma blocks are type 2, in slots 16 to 23: U first, then V.
                    fitter.Count(this._coefficients, coeffBase + (ChromaBase + block) * CoefficientSlots, 2, 0, 0);
                }

            }

            /// <summary>
            /// Measures the encoder's actual skip rate and converts it
            /// to a probability, clamped away from the degenerate
            /// extremes the boolean coder cannot represent.
            /// </summary>
            private int MeasureSkipProbability()
            {
                var total = this._skipped.Length;
                var skipped = 0;
                for (var i = 0; i < total; i++)
                {
                    if (this._skipped[i])
                    {
                        skipped++;
                    }
                }
                // The boolean coder's probability is for a zero bit, and a coded macroblock writes
                // a zero, so this is the share of coded macroblocks: 100 macroblocks with 25
                // skipped give round(256 * 75 / 100) = 192.
                var probability = (int)Math.Round(256.0 * (total - skipped) / total);
                // All skipped would give 0 and none skipped 256; both are clamped into 1..255.
                if (probability < 1) return 1;
                return probability <= 255 ? probability : 255;
            }

            private void WriteMacroblocks(BoolEncoder modes, BoolEncoder tokens, int skipProbability)
            {
                // Above-row sub-block mode context starts at DC.
                for (var i = 0; i < _aboveSubModes.Length; i++)
                {
                    // Analysis leaves this context holding the last row's modes, so it is reset
                    // before writing replays the same sequence from the top.
                    _aboveSubModes[i] = SubblockMode.BDcPred;
                }

                for (var mbY = 0; mbY < _mbRows; mbY++)
                {
                    // Left contexts restart at each macroblock row, since the first column has no
                    // left neighbour.
                    for (var j = 0; j < 4; j++)
                    {
                        _leftNzY[j] = false;
                        _leftSubModes[j] = SubblockMode.BDcPred;
                    }

                    _leftNzU[0] = _leftNzU[1] = false;
                    _leftNzV[0] = _leftNzV[1] = false;
                    _leftNzY2 = false;

                    for (var mbX = 0; mbX < _mbCols; mbX++)
                    {
                        var mbIndex = mbY * _mbCols + mbX;
                        var skipped = _skipped[mbIndex];
                        var split = _isSplit[mbIndex];

                        // For each macroblock, partition 0 gets the skip flag, the luma mode, any
                        // sixteen sub-block modes and the chroma mode, in the order the decoder
                        // parses them.
                        modes.Write(skipProbability, skipped ? 1 : 0);
                        modes.WriteTree(Vp8Trees.KeyFrameYModeTree, Vp8Trees.KeyFrameYModeProb, _yModes[mbIndex]);
                        if (split)
                        {
                            WriteSubModes(modes, mbX, mbIndex);
                        }

                        modes.WriteTree(Vp8Trees.UvModeTree, Vp8Trees.KeyFrameUvModeProb, _uvModes[mbIndex]);

                        // Contexts are updated only after this macroblock's sub-block modes are
                        // written, because WriteSubModes reads the neighbours' modes from them.
                        RecordSubblockModes(mbX, mbIndex);

                        if (skipped)
                        {
                            // A skipped macroblock codes no tokens, so its non-zero contexts are
                            // set false for the neighbours that follow.
                            ClearContexts(mbX, split);
                        }
                        else
                        {
                            // The coefficient base is mbIndex * 400, the same layout analysis
                            // used.
                            WriteCoefficients(tokens, mbX, mbIndex * 25 * 16, split);
                        }
                    }
                }
            }

            private void WriteSubModes(BoolEncoder modes, int mbX, int mbIndex)
            {
                for (var block = 0; block < 16; block++)
                {
                    var blockY = block >> 2;
                    var blockX = block & 3;
                    // The above context is the previous macroblock row's bottom modes for the top
                    // sub-block row, otherwise the block directly above (block - 4); left works
                    // the same way with block - 1 and the previous macroblock's right column.
                    var above = blockY == 0 ? _aboveSubModes[mbX * 4 + blockX] : _subModes[mbIndex * 16 + block - 4];
                    var left = blockX == 0 ? _leftSubModes[blockY] : _subModes[mbIndex * 16 + block - 1];
                    modes.WriteTree(
                        Vp8Trees.BModeTree,
                        Vp8BModeProbs.Table[(int)above][(int)left],
                        (int)_subModes[mbIndex * 16 + block]);
                }
            }

            private void ClearContexts(int mbX, bool split)
            {
                for (var i = 0; i < 4; i++)
                {
                    _leftNzY[i] = false;
                    _aboveNzY[mbX * 4 + i] = false;
                }

                for (var i = 0; i < 2; i++)
                {
                    _leftNzU[i] = false;
                    _aboveNzU[mbX * 2 + i] = false;
                    _leftNzV[i] = false;
                    _aboveNzV[mbX * 2 + i] = false;
                }

                // A B_PRED macroblock has no luma DC block, so the DC contexts keep their values
                // and carry over to the next whole-block macroblock.
                if (!split)
                {
                    _leftNzY2 = false;
                    _aboveNzY2[mbX] = false;
                }
            }

            private byte[] Assemble(byte[] partition0, byte[] partition1)
            {
                // Ten header bytes come before the two partitions.
                var result = new byte[10 + partition0.Length + partition1.Length];
                // Frame tag: keyframe, show frame, version 0, first
                // partition length in the upper 19 bits.
                var tag = 0 | (1 << 4) | (partition0.Length << 5);
                // Tag bit 0 is zero for a keyframe, bit 4 marks the frame as shown, and the
                // version bits 1-3 stay zero; the three tag bytes are stored little-endian.
                result[0] = (byte)tag;
                result[1] = (byte)(tag >> 8);
                result[2] = (byte)(tag >> 16);
                // Three fixed bytes follow the tag, as the keyframe header requires.
                result[3] = 0x9d;
                result[4] = 0x01;
                result[5] = 0x2a;
                // Width and height are 16-bit little-endian values; below 16384 their top two
                // bits, the scale field, stay zero.
                result[6] = (byte)_width;
                result[7] = (byte)(_width >> 8);
                result[8] = (byte)_height;
                result[9] = (byte)(_height >> 8);
                // Partition 0 follows the header directly and partition 1 follows it; the decoder
                // finds the boundary from the length in the tag.
                Array.Copy(partition0, 0, result, 10, partition0.Length);
                Array.Copy(partition1, 0, result, 10 + partition0.Length, partition1.Length);
                return result;
            }

            private void WriteFrameHeader(BoolEncoder w, int skipProbability, bool[][][][] updated)
            {
                // Color space and clamping.
                w.WriteBit(0);
                w.WriteBit(0);
                // Segmentation disabled: macroblocks are single-segment.
                w.WriteBit(0);
                // Normal filter.
                w.WriteBit(0);
                // Six-bit filter level from quality, then a three-bit sharpness of zero.
                w.WriteLiteral(_filterLevel, 6);
                w.WriteLiteral(0, 3);
                // No delta mode or reference deltas.
                w.WriteBit(0);
                // One token partition.
                w.WriteLiteral(0, 2);
                // Seven-bit base quantiser index, then five zero flags meaning none of the
                // per-component quantiser deltas is sent.
                w.WriteLiteral(_quantIndex, 7);
                for (var i = 0; i < 5; i++)
                {
                    w.WriteBit(0);
                }

                // Refresh the entropy probabilities.
                w.WriteBit(1);

                // The fitted coefficient model - only the changed
                // probabilities, each flagged and sent as an 8-bit
                // value.
                var index = 0;
                // The loops visit the probabilities in type, band, context and index order, the
                // order the decoder reads updates; each gets a flag coded with its fixed update
                // probability, and each flagged one an 8-bit value.
                for (var type = 0; type < Vp8TokenTables.NumTypes; type++)
                {
                    for (var band = 0; band < Vp8TokenTables.NumBands; band++)
                    {
                        for (var context = 0; context < Vp8TokenTables.NumCtx; context++)
                        {
                            for (var probIndex = 0; probIndex < Vp8TokenTables.NumProbas; probIndex++, index++)
                            {
                                var changed = updated[type][band][context][probIndex];
                                w.Write(Vp8Tables.CoeffUpdateProbs[type][band][context][probIndex], changed ? 1 : 0);
                                if (changed)
                                {
                                    w.WriteLiteral(_coeffProbs[type][band][context][probIndex], 8);
                                }
                            }
                        }
                    }
                }

                // Turns on per-macroblock skip flags, then sends the probability from
                // MeasureSkipProbability.
                w.WriteBit(1);
                w.WriteLiteral(skipProbability, 8);
            }

            /// <summary>
            /// Creates the reusable planes and restore buffers once the
            /// strides are final; they are kept for the whole frame.
            /// </summary>
            private void EnsureScratch()
            {
                // Planes are created once, on the first macroblock, and reused; later calls return
                // here straight away.
                if (_lumaPlane != null)
                {
                    return;
                }

                // Each plane pairs a reconstruction buffer with its source buffer; luma works in
                // 16-pixel blocks and chroma in 8-pixel blocks.
                _lumaPlane = new MacroblockPlane(_recY, _srcY, _yStride, 16);
                _chromaUPlane = new MacroblockPlane(_recU, _srcU, _uvStride, 8);
                _chromaVPlane = new MacroblockPlane(_recV, _srcV, _uvStride, 8);
                // Both restore buffers hold one luma working area, sized from the plane itself.
                _cleanLumaScratch = new byte[_lumaPlane.WorkLength];
                _reconI16Scratch = new byte[_lumaPlane.WorkLength];
            }

            private void AnalyseMacroblock(int mbX, int mbY)
            {
                var mbIndex = mbY * _mbCols + mbX;
                // 25 slots of 16 coefficients per macroblock, the same as MacroblockSlots *
                // CoefficientSlots.
                var coeffBase = mbIndex * 25 * 16;

                EnsureScratch();
                var luma = _lumaPlane;
                var chromaU = _chromaUPlane;
                var chromaV = _chromaVPlane;
                // All three planes move to this macroblock before any prediction, so their
                // neighbour reads come from the rebuilt planes.
                luma.MoveTo(mbX, mbY);
                chromaU.MoveTo(mbX, mbY);
                chromaV.MoveTo(mbX, mbY);

                // Chroma always uses a whole-block mode; only luma may
                // be split into sub-blocks.
                var chromaMode = ChooseChromaMode(chromaU, chromaV);
                _uvModes[mbIndex] = (byte)chromaMode;

                // The fast path runs TryWholeBlockLuma without measuring cost, so no snapshot or
                // restore is needed.
                if (_fast)
                {
                    // Skip the B_PRED search and keep the best
                    // whole-block luma mode.
                    TryWholeBlockLuma(luma, mbX, coeffBase, false);
                    _yModes[mbIndex] = (byte)_lastWholeBlockMode;
                    _isSplit[mbIndex] = false;
                }
                else
                {
                    ChooseLumaMode(luma, mbX, mbY, mbIndex, coeffBase);
                }

                // Chroma is predicted only after luma is settled, then transformed, quantised and
                // rebuilt in its working planes.
                chromaU.Predict(chromaMode);
                chromaV.Predict(chromaMode);
                TransformAndQuantizeChroma(chromaU, chromaV, coeffBase);
                ReconstructChroma(chromaU, chromaV, coeffBase);

                // Skip is decided over all 400 coefficients once luma and chroma are final; a
                // B_PRED macroblock's DC slot was cleared, so it does not stop a skip.
                _skipped[mbIndex] = IsEmpty(coeffBase);
                // The planes are stored only once the final luma and chroma reconstructions are in
                // place.
                luma.Store();
                chromaU.Store();
                chromaV.Store();

                // Updates the sub-block mode contexts so the next macroblock's B_PRED search sees
                // this macroblock's modes, the same values the writing pass records.
                RecordSubblockModes(mbX, mbIndex);
            }

            /// <summary>
            /// Evaluates the best full-macroblock luma mode (restoring
            /// the clean planes afterwards) against per-sub-block 4x4
            /// search, choosing whichever reconstruction captures the
            /// macroblock at lower rate-distortion cost.
            /// </summary>
            private void ChooseLumaMode(MacroblockPlane luma, int mbX, int mbY, int mbIndex, int coeffBase)
            {
                var cleanScratch = _cleanLumaScratch;
                // Snapshots the working area before prediction, so the B_PRED trial starts from
                // the same state as the whole-block trial.
                luma.SnapshotInto(cleanScratch);

                var wholeBlockCost = TryWholeBlockLuma(luma, mbX, coeffBase, true);

                // Park the winning block's coefficients and
                // reconstruction so its luma DC survives the competing
                // 4x4 attempt and the planes can be restored without
                // reconstructing it a second time.
                var coeffScratch = _coeffI16Scratch;
                // Only the 256 luma values and the DC slot are set aside; the chroma slots are
                // filled later, after this choice.
                Array.Copy(_coefficients, coeffBase, coeffScratch, 0, 16 * 16);
                var reconScratch = _reconI16Scratch;
                luma.SnapshotInto(reconScratch);
                var wholeMode = _lastWholeBlockMode;
                var lumaDcScratch = _y2I16Scratch;
                Array.Copy(_coefficients, coeffBase + LumaDcSlot * CoefficientSlots, lumaDcScratch, 0, CoefficientSlots);
                // Restoring before the split trial drops the whole-block reconstruction, so
                // sub-block prediction does not read it.
                luma.Restore(cleanScratch);
                var splitCost = TryFourByFourLuma(luma, mbX, mbY, coeffBase);

                // Ties go to the whole-block mode.
                if (wholeBlockCost <= splitCost)
                {
                    // Putting back the parked coefficients and reconstruction undoes the split
                    // trial, which overwrote both.
                    Array.Copy(coeffScratch, 0, _coefficients, coeffBase, 16 * 16);
                    Array.Copy(lumaDcScratch, 0, _coefficients, coeffBase + LumaDcSlot * CoefficientSlots, CoefficientSlots);
                    luma.Restore(reconScratch);
                    _yModes[mbIndex] = (byte)wholeMode;
                    _isSplit[mbIndex] = false;
                }
                else
                {
                    // The split trial's coefficients and reconstruction stay in place; only the DC
                    // slot is cleared and the trial's modes are copied in.
                    _yModes[mbIndex] = (byte)MacroblockMode.BPred;
                    _isSplit[mbIndex] = true;
                    Array.Clear(_coefficients, coeffBase + LumaDcSlot * CoefficientSlots, CoefficientSlots);
                    Array.Copy(_subModeScratch, 0, _subModes, mbIndex * 16, 16);
                }
            }

            /// <summary>
            /// Predicts and codes the whole macroblock with the
            /// entire-block luma mode of lowest prediction error and,
            /// when asked, returns its rate-distortion cost priced
            /// through a boolean-entropy cost counter.
            /// </summary>
            private long TryWholeBlockLuma(MacroblockPlane luma, int mbX, int coeffBase, bool measureCost)
            {
                // The mode is chosen on prediction error alone, without rate; the loop walks
                // DcPred through TmPred as consecutive enum values, and ties keep the earlier
                // mode.
                var bestMode = MacroblockMode.DcPred;
                var bestCost = long.MaxValue;
                for (var mode = MacroblockMode.DcPred; mode <= MacroblockMode.TmPred; mode++)
                {
                    var error = luma.ErrorFor(mode);
                    if (error < bestCost)
                    {
                        bestCost = error;
                        bestMode = mode;
                    }
                }

                // Callers read this field after the call to learn which mode was coded.
                _lastWholeBlockMode = bestMode;
                luma.Predict(bestMode);
                // Clearing first matters: the luma quantiser skips coefficient 0 of each block,
                // which must therefore already be zero.
                Array.Clear(_coefficients, coeffBase, 16 * 16);
                Array.Clear(_coefficients, coeffBase + LumaDcSlot * CoefficientSlots, CoefficientSlots);
                TransformAndQuantizeLuma(luma, coeffBase);
                ReconstructLuma(luma, coeffBase);

                if (!measureCost)
                {
                    return 0;
                }

                // Cost is the reconstruction error plus lambda times the token bits priced with
                // the current coefficient model.
                var reconstructionError = luma.ReconstructionError();
                var bits = EstimateLumaBits(coeffBase, false);
                return reconstructionError + (long)_lambda * bits;
            }

            /// <summary>
            /// Predicts and codes the macroblock one 4x4 sub-block at a
            /// time, each with its own intra mode chosen by
            /// rate-distortion cost.
            /// </summary>
            private long TryFourByFourLuma(MacroblockPlane luma, int mbX, int mbY, int coeffBase)
            {
                // Clears the DC slot too, since a B_PRED macroblock codes no luma DC block.
                Array.Clear(_coefficients, coeffBase, 16 * 16);
                Array.Clear(_coefficients, coeffBase + LumaDcSlot * CoefficientSlots, CoefficientSlots);

                var block = _blockScratch;
                var dequantized = _dequantScratch;
                for (var b = 0; b < 16; b++)
                {
                    // Blocks in the top row or left column take context from the neighbouring
                    // macroblocks; the rest take modes chosen earlier in this trial.
                    var above = AboveSubMode(mbX, b);
                    var left = LeftSubMode(b);
                    var modeCosts = SubModeBitCost[(int)above][(int)left];

                    // RD ranking: pick the sub-block mode minimising
                    // reconstruction error plus lambda times its price.
                    var bestMode = SubblockMode.BDcPred;
                    var best = long.MaxValue;
                    // The neighbour pixels are shared by all ten
                    // prediction modes - gather them once.
                    luma.GatherSubblockNeighbours(b);
                    // Each candidate costs its prediction error plus lambda times its mode price
                    // for this above/left context; ties keep the lower mode number.
                    for (var mode = 0; mode < Vp8Constants.NumBModes; mode++)
                    {
                        luma.PredictSubblockPrepared((SubblockMode)mode, b);
                        var cost = luma.SubblockError(b) + (long)_lambda * modeCosts[mode];
                        if (cost < best)
                        {
                            best = cost;
                            bestMode = (SubblockMode)mode;
                        }
                    }

                    _subModeScratch[b] = bestMode;
                    // Block b becomes the left context for the next block in its row and the above
                    // context for the block below it.
                    _scratchLeft[b >> 2] = bestMode;
                    _scratchAbove[b & 3] = bestMode;

                    // The winning mode is predicted again because the working area holds the last
                    // candidate tried, not the winner.
                    luma.PredictSubblockPrepared(bestMode, b);
                    luma.ResidualBlock(b, block);
                    ForwardTransform.Dct(block);
                    // Sub-blocks keep their own DC: firstCoeff 0 and Y1 factors, with no
                    // second-order DC block.
                    QuantizeBlock(block, coeffBase + b * 16, _dequant.Y1Dc, _dequant.Y1Ac, 0);

                    for (var i = 0; i < 16; i++)
                    {
                        // Dequantises the way ReconstructLuma does for AC values, using Y1Dc at
                        // index 0.
                        dequantized[i] = (short)(_coefficients[coeffBase + b * 16 + i] * (i == 0 ? _dequant.Y1Dc : _dequant.Y1Ac));
                    }

                    // Adding the residual now makes the rebuilt pixels available as prediction
                    // neighbours for the following sub-blocks.
                    luma.AddResidual(b, dequantized);
                }

                var reconstructionError = luma.ReconstructionError();
                // The split cost adds the prices of the sixteen sub-block modes to its token bits.
                var bits = EstimateLumaBits(coeffBase, true) + EstimateSubModeBits(mbX);
                return reconstructionError + (long)_lambda * bits;
            }

            /// <summary>
            /// Precomputes the bit price of coding each of the ten
            /// sub-block modes in each of the hundred above/left
            /// contexts - sub-block mode search can then weigh
            /// distortion against mode cost.
            /// </summary>
            private static int[][][] BuildSubModeBitCost()
            {
                // Runs once during static initialisation; one counter is reset before each of the
                // 1000 pricings.
                var counter = new BitCostCounter();
                var costs = new int[Vp8Constants.NumBModes][][];
                for (var above = 0; above < Vp8Constants.NumBModes; above++)
                {
                    costs[above] = new int[Vp8Constants.NumBModes][];
                    for (var left = 0; left < Vp8Constants.NumBModes; left++)
                    {
                        var probabilities = Vp8BModeProbs.Table[above][left];
                        var row = new int[Vp8Constants.NumBModes];
                        for (var mode = 0; mode < Vp8Constants.NumBModes; mode++)
                        {
                            counter.Reset();
                            WriteSubMode(counter, probabilities, (SubblockMode)mode);
                            // Bits is read right after one mode is priced, so each entry is that
                            // mode's cost alone in its above/left context.
                            row[mode] = counter.Bits;
                        }

                        costs[above][left] = row;
                    }
                }

                return costs;
            }

            /// <summary>
            /// Writes one sub-block mode with its context probabilities,
            /// walking the tree directly when pricing through a sink
            /// such as <see cref="BitCostCounter"/>.
            /// </summary>
            private static void WriteSubMode(IBoolSink sink, byte[] probabilities, SubblockMode mode)
            {
                // A BoolEncoder writes through its own tree routine; any other sink gets the
                // explicit walk below.
                if (sink is BoolEncoder encoder)
                {
                    encoder.WriteTree(Vp8Trees.BModeTree, probabilities, (int)mode);
                    return;
                }

                // The tree is stored as pairs: entries at or below zero are leaves whose negation
                // is the mode, positive entries index the next pair, and the pair at index i uses
                // probability i / 2.
                var index = 0;
                while (true)
                {
                    var left = Vp8Trees.BModeTree[index];
                    var right = Vp8Trees.BModeTree[index + 1];
                    var probability = probabilities[index >> 1];
                    // A matching leaf ends the walk with its branch bit: 0 for the left child, 1
                    // for the right.
                    if (left <= 0 && -left == (int)mode)
                    {
                        sink.Write(probability, 0);
                        return;
                    }

                    if (right <= 0 && -right == (int)mode)
                    {
                        sink.Write(probability, 1);
                        return;
                    }

                    // The walk goes left when the mode is in the left subtree and right otherwise,
                    // and stops only at the mode's leaf.
                    if (left > 0 && SubtreeContains(left, mode))
                    {
                        sink.Write(probability, 0);
                        index = left;
                    }
                    else
                    {
                        sink.Write(probability, 1);
                        index = right;
                    }
                }
            }

            private static bool SubtreeContains(int index, SubblockMode mode)
            {
                // Depth-first search of both children of the pair at index, recursing into inner
                // nodes.
                for (var i = 0; i < 2; i++)
                {
                    var child = Vp8Trees.BModeTree[index + i];
                    if (child <= 0)
                    {
                        if (-child == (int)mode)
                        {
                            return true;
                        }
                    }
                    else if (SubtreeContains(child, mode))
                    {
                        return true;
                    }
                }

                return false;
            }

            private bool IsEmpty(int coeffBase)
            {
                // 400 values: all 25 slots of 16, including chroma and the luma DC.
                for (var i = 0; i < 16 * 25; i++)
                {
                    if (_coefficients[coeffBase + i] != 0)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Picks the chroma mode minimising the combined prediction
            /// error of the two planes.
            /// </summary>
            private static MacroblockMode ChooseChromaMode(MacroblockPlane u, MacroblockPlane v)
            {
                var bestMode = MacroblockMode.DcPred;
                var bestCost = long.MaxValue;
                // Sums both planes' errors for each mode; ties keep the earlier mode.
                for (var mode = MacroblockMode.DcPred; mode <= MacroblockMode.TmPred; mode++)
                {
                    var cost = u.ErrorFor(mode) + v.ErrorFor(mode);
                    if (cost < bestCost)
                    {
                        bestCost = cost;
                        bestMode = mode;
                    }
                }

                return bestMode;
            }

            private void TransformAndQuantizeLuma(MacroblockPlane luma, int coeffBase)
            {
                var block = _blockScratch;
                var dcs = _y2Scratch;
                for (var b = 0; b < 16; b++)
                {
                    luma.ResidualBlock(b, block);
                    ForwardTransform.Dct(block);
                    // Each block's unquantised DC is saved for the second-order transform before
                    // the block is quantised.
                    dcs[b] = block[0];
                    // firstCoeff 1 leaves coefficient 0 of each luma block untouched, at the zero
                    // the caller cleared.
                    QuantizeBlock(block, coeffBase + b * 16, _dequant.Y1Dc, _dequant.Y1Ac, firstCoeff: 1);
                }

                // The sixteen DC values are transformed together and quantised with the Y2 factors
                // into slot 24.
                ForwardTransform.WalshHadamard(dcs);
                QuantizeBlock(dcs, coeffBase + LumaDcSlot * CoefficientSlots, _dequant.Y2Dc, _dequant.Y2Ac, firstCoeff: 0);
            }

            private void TransformAndQuantizeChroma(MacroblockPlane u, MacroblockPlane v, int coeffBase)
            {
                var block = _blockScratch;
                // U blocks go to slots 16 to 19 and V blocks to 20 to 23, with block b of each
                // handled in the same pass.
                for (var b = 0; b < 4; b++)
                {
                    u.ResidualBlock(b, block);
                    ForwardTransform.Dct(block);
                    QuantizeBlock(block, coeffBase + (ChromaBase + b) * 16, _dequant.UvDc, _dequant.UvAc, firstCoeff: 0);
                    v.ResidualBlock(b, block);
                    ForwardTransform.Dct(block);
                    QuantizeBlock(block, coeffBase + (ChromaBase + 4 + b) * 16, _dequant.UvDc, _dequant.UvAc, firstCoeff: 0);
                }
            }

            /// <summary>
            /// Divides by the dequant factor with a rounding bias and
            /// clamps the magnitude to the token coder's range.
            /// </summary>
            private void QuantizeBlock(short[] input, int outOffset, int dcFactor, int acFactor, int firstCoeff)
            {
                // Starting at firstCoeff leaves earlier output entries unchanged.
                for (var i = firstCoeff; i < 16; i++)
                {
                    var factor = i == 0 ? dcFactor : acFactor;
                    var value = (int)input[i];
                    var magnitude = value >= 0 ? value : -value;
                    // The DC rounds half up; the AC coefficients use a
                    // smaller bias, widening their dead zone.
                    var rounding = i == 0 ? factor / 2 : factor * 5 / 16;
                    // Example with factor 20: an AC value of 27 gets rounding 100 / 16 = 6 and
                    // level 33 / 20 = 1, while 13 gives 19 / 20 = 0; as a DC, 13 gets rounding 10
                    // and level 1.
                    var level = (magnitude + rounding) / factor;
                    // Magnitudes above MaxLevel are clamped before the sign is put back.
                    if (level > Vp8Constants.MaxLevel) level = Vp8Constants.MaxLevel;
                    _coefficients[outOffset + i] = (short)(value >= 0 ? level : -level);
                }
            }

            /// <summary>
            /// Mirrors the decoder's coefficient dequantisation plus
            /// inverse transforms to rebuild the planes the decoder will
            /// produce, so later predictions match them exactly.
            /// </summary>
            private void ReconstructLuma(MacroblockPlane luma, int coeffBase)
            {
                var dequantized = _dequantScratch;
                var implied = _y2Scratch;
                for (var i = 0; i < 16; i++)
                {
                    // The DC block is dequantised with the Y2 factors and inverse-transformed into
                    // one DC per luma block.
                    implied[i] = (short)(_coefficients[coeffBase + LumaDcSlot * CoefficientSlots + i] * (i == 0 ? _dequant.Y2Dc : _dequant.Y2Ac));
                }

                var lumaDc = _lumaDcScratch;
                Vp8Transform.InverseWalshHadamardToArray(implied, lumaDc);

                for (var block = 0; block < 16; block++)
                {
                    for (var i = 0; i < 16; i++)
                    {
                        dequantized[i] = (short)(_coefficients[coeffBase + block * 16 + i] * (i == 0 ? _dequant.Y1Dc : _dequant.Y1Ac));
                    }

                    // Each block's own coefficient 0 is zero here, so the value from the inverse
                    // DC transform takes its place.
                    dequantized[0] = lumaDc[block];
                    luma.AddResidual(block, dequantized);
                }
            }

            private void ReconstructChroma(MacroblockPlane u, MacroblockPlane v, int coeffBase)
            {
                var dequantized = _dequantScratch;
                for (var block = 0; block < 4; block++)
                {
                    for (var i = 0; i < 16; i++)
                    {
                        // Slots 16 + block and 20 + block match where TransformAndQuantizeChroma
                        // stored U and V.
                        dequantized[i] = (short)(_coefficients[coeffBase + (16 + block) * 16 + i] * (i == 0 ? _dequant.UvDc : _dequant.UvAc));
                    }

                    u.AddResidual(block, dequantized);

                    for (var i = 0; i < 16; i++)
                    {
                        dequantized[i] = (short)(_coefficients[coeffBase + (16 + 4 + block) * 16 + i] * (i == 0 ? _dequant.UvDc : _dequant.UvAc));
                    }

                    v.AddResidual(block, dequantized);
                }
            }

            /// <summary>
            /// Prices the macroblock's luma tokens by running the token
            /// writer against the bit-cost counter.
            /// </summary>
            private int EstimateLumaBits(int coeffBase, bool split)
            {
                // This runs during analysis, so it prices against the default tables still in
                // _coeffProbs, and every block is priced with context 0.
                _costCounter.Reset();
                if (!split)
                {
                    // The whole-block layout matches the writer: the DC block as type 1, then
                    // sixteen type 0 blocks starting at coefficient 1.
                    TokenWriter.WriteBlock(_costCounter, _coefficients, coeffBase + LumaDcSlot * CoefficientSlots, 1, 0, 0, _coeffProbs);
                    for (var i = 0; i < 16; i++)
                    {
                        TokenWriter.WriteBlock(_costCounter, _coefficients, coeffBase + i * 16, 0, 0, 1, _coeffProbs);
                    }
                }
                else
                {
                    for (var i = 0; i < 16; i++)
                    {
                        // Split blocks are type 3 and start at coefficient 0.
                        TokenWriter.WriteBlock(_costCounter, _coefficients, coeffBase + i * 16, 3, 0, 0, _coeffProbs);
                    }
                }

                return _costCounter.Bits;
            }

            /// <summary>
            /// Mode-tree cost of a B_PRED macroblock's sixteen
            /// sub-block modes, each priced by its context probabilities.
            /// </summary>
            private int EstimateSubModeBits(int mbX)
            {
                _costCounter.Reset();
                for (var b = 0; b < 16; b++)
                {
                    var blockY = b >> 2;
                    var blockX = b & 3;
                    // At the edges, contexts come from the neighbouring macroblocks' recorded
                    // modes; inside, from this trial's scratch modes.
                    var above = blockY == 0 ? _aboveSubModes[mbX * 4 + blockX] : _subModeScratch[b - 4];
                    var left = blockX == 0 ? _leftSubModes[blockY] : _subModeScratch[b - 1];
                    WriteSubMode(_costCounter, Vp8BModeProbs.Table[(int)above][(int)left], _subModeScratch[b]);
                }

                return _costCounter.Bits;
            }

            private SubblockMode AboveSubMode(int mbX, int b)
            {
                // Example: for b = 5, above is _scratchAbove[1], set by block 1, and left is
                // _scratchLeft[1], set by block 4.
                return (b >> 2) != 0 ? _scratchAbove[b & 3] : _aboveSubModes[mbX * 4 + (b & 3)];
            }

            private SubblockMode LeftSubMode(int b)
            {
                return (b & 3) != 0 ? _scratchLeft[b >> 2] : _leftSubModes[b >> 2];
            }

            private void RecordSubblockModes(int mbX, int mbIndex)
            {
                // Only the right column and bottom row reach the neighbours: the right column
                // becomes the next macroblock's left context, and the bottom row the above context
                // for the row below.
                if (_isSplit[mbIndex])
                {
                    for (var i = 0; i < 4; i++)
                    {
                        _leftSubModes[i] = _subModes[mbIndex * 16 + i * 4 + 3];
                        _aboveSubModes[mbX * 4 + i] = _subModes[mbIndex * 16 + 3 * 4 + i];
                    }
                }
                else
                {
                    // A whole-block macroblock counts as if all its sub-blocks used the matching
                    // sub-block mode.
                    var equivalent = ToSubblockMode((MacroblockMode)_yModes[mbIndex]);
                    for (var i = 0; i < 4; i++)
                    {
                        _leftSubModes[i] = equivalent;
                        _aboveSubModes[mbX * 4 + i] = equivalent;
                    }
                }
            }

            /// <summary>
            /// Maps the four whole-block luma modes to the sub-block modes that stand for them as
            /// context.
            /// </summary>
            private static SubblockMode ToSubblockMode(MacroblockMode mode)
            {
                switch (mode)
                {
                    case MacroblockMode.DcPred:
                        return SubblockMode.BDcPred;
                    case MacroblockMode.VPred:
                        return SubblockMode.BVePred;
                    case MacroblockMode.HPred:
                        return SubblockMode.BHePred;
                    case MacroblockMode.TmPred:
                        return SubblockMode.BTmPred;
                    // RecordSubblockModes calls this only for non-split macroblocks, whose stored
                    // mode comes from TryWholeBlockLuma.
                    default:
                        throw new InvalidOperationException("B_PRED has no single equivalent sub-block mode.");
                }
            }

            /// <summary>
            /// Codes the macroblock's quantised coefficients through the
            /// VP8 token tree, using the shared token writer.
            /// </summary>
            private void WriteCoefficients(BoolEncoder w, int mbX, int coeffBase, bool split)
            {
                var lumaType = split ? 3 : 0;
                var firstCoeff = split ? 0 : 1;

                // The luma second-order DC is only coded for 16x16
                // macroblocks.
                if (!split)
                {
                    // The context counts the neighbouring DC blocks that had non-zero tokens, from
                    // 0 to 2.
                    var ctx = (_leftNzY2 ? 1 : 0) + (_aboveNzY2[mbX] ? 1 : 0);
                    // WriteBlock reports whether the block had non-zero coefficients, which
                    // becomes the context for the right and lower neighbours.
                    var nonZero = TokenWriter.WriteBlock(w, _coefficients, coeffBase + LumaDcSlot * CoefficientSlots, 1, ctx, 0, _coeffProbs);
                    _leftNzY2 = nonZero;
                    _aboveNzY2[mbX] = nonZero;
                }

                // Per-block flags for this macroblock, so inner blocks take context from blocks
                // already written in raster order.
                var lumaNz = new bool[16];
                for (var blockY = 0; blockY < 4; blockY++)
                {
                    for (var blockX = 0; blockX < 4; blockX++)
                    {
                        var block = blockY * 4 + blockX;
                        var left = blockX == 0 ? _leftNzY[blockY] : lumaNz[block - 1];
                        var above = blockY == 0 ? _aboveNzY[mbX * 4 + blockX] : lumaNz[block - 4];
                        lumaNz[block] = TokenWriter.WriteBlock(w, _coefficients, coeffBase + block * 16, lumaType, (left ? 1 : 0) + (above ? 1 : 0), firstCoeff, _coeffProbs);
                    }
                }

                // The right-column flags (blocks 3, 7, 11, 15) become the next macroblock's left
                // context; the bottom-row flags (12 to 15) become the above context for the row
                // below.
                for (var i = 0; i < 4; i++)
                {
                    _leftNzY[i] = lumaNz[i * 4 + 3];
                }

                for (var i = 0; i < 4; i++)
                {
                    _aboveNzY[mbX * 4 + i] = lumaNz[12 + i];
                }

                // U then V, each with its own context arrays, starting at slots 16 and 20.
                WriteChroma(w, mbX, coeffBase, 16, _aboveNzU, _leftNzU);
                WriteChroma(w, mbX, coeffBase, 20, _aboveNzV, _leftNzV);
            }

            /// <summary>
            /// The caller's aboveNz and leftNz arrays are read for the edge contexts and updated in
            /// place for the next macroblocks.
            /// </summary>
            private void WriteChroma(BoolEncoder w, int mbX, int coeffBase, int firstBlock, bool[] aboveNz, bool[] leftNz)
            {
                var nz = new bool[4];
                for (var blockY = 0; blockY < 2; blockY++)
                {
                    for (var blockX = 0; blockX < 2; blockX++)
                    {
                        var block = blockY * 2 + blockX;
                        // Same context scheme on a 2x2 grid: column 0 takes left from the previous
                        // macroblock, and row 0 takes above from the previous macroblock row.
                        var left = blockX == 0 ? leftNz[blockY] : nz[block - 1];
                        var above = blockY == 0 ? aboveNz[mbX * 2 + blockX] : nz[block - 2];
                        nz[block] = TokenWriter.WriteBlock(w, _coefficients, coeffBase + (firstBlock + block) * 16, 2, (left ? 1 : 0) + (above ? 1 : 0), 0, _coeffProbs);
                    }
                }

                // Blocks 1 and 3 form the right column, and blocks 2 and 3 the bottom row.
                leftNz[0] = nz[1];
                leftNz[1] = nz[3];
                aboveNz[mbX * 2] = nz[2];
                aboveNz[mbX * 2 + 1] = nz[3];
            }
        }
    }
}

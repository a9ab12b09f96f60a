using System;
using WebPSharp.Core.BitStreams;
using WebPSharp.Core.Common;
using WebPSharp.Core.Models;

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// Decodes a VP8 key frame (RFC 6386), the payload of a "VP8 " chunk, to ARGB pixels.
    /// Macroblocks are reconstructed into whole Y, U and V planes, which are loop-filtered once
    /// every macroblock is in place, so prediction always reads unfiltered pixels.
    /// </summary>
    internal static class Vp8Decoder
    {
        // Luma work buffer of Vp8Predict: the row above (with the above-left and four above-right
        // pixels), then 16 rows of a left pixel and the macroblock.
        private const int LumaStride = 21;
        private const int LumaOrigin = LumaStride + 1;

        // Chroma work buffer: the row above with its above-left pixel, then 8 rows.
        private const int ChromaStride = 9;
        private const int ChromaOrigin = ChromaStride + 1;

        /// <summary>Decodes the frame that starts with its frame tag at offset.</summary>
        public static DecodedImage Decode(byte[] data, int offset, int length)
        {
            if (length < 10)
                throw new InvalidOperationException("VP8 data is truncated.");
            int tag = data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16);
            if ((tag & 1) != 0)
                throw new InvalidOperationException("VP8 data is not a key frame.");
            if (data[offset + 3] != 0x9D || data[offset + 4] != 0x01 || data[offset + 5] != 0x2A)
                throw new InvalidOperationException("VP8 data has no key frame start code.");

            // The top two bits of each dimension hold an upscaling hint, which is ignored.
            int width = (data[offset + 6] | (data[offset + 7] << 8)) & 0x3FFF;
            int height = (data[offset + 8] | (data[offset + 9] << 8)) & 0x3FFF;
            if (width == 0 || height == 0)
                throw new InvalidOperationException("VP8 frame has no pixels.");

            int end = offset + length;
            int position = offset + 10;
            int firstPartitionSize = tag >> 5;
            if (firstPartitionSize > end - position)
                throw new InvalidOperationException("VP8 data is truncated.");

            BoolDecoder d = new BoolDecoder(data, position, firstPartitionSize);
            d.GetBit(); // colour space: only YUV exists
            d.GetBit(); // clamping type: pixels are always clamped here
            Vp8SegmentHeader segment = Vp8HeaderReader.ReadSegmentHeader(ref d);
            Vp8LoopFilterHeader filter = Vp8HeaderReader.ReadLoopFilterHeader(ref d);
            int partitionCount = 1 << (int)d.GetUInt(2);
            Vp8QuantHeader quant = Vp8HeaderReader.ReadQuantHeader(ref d);
            Vp8DequantFactors[] dequant = Vp8HeaderReader.BuildDequantFactors(segment, quant);
            d.GetBit(); // refresh_entropy_probs: there is no later frame to keep them for
            byte[][][][] probs = ReadCoeffProbs(ref d);
            bool useSkip = d.GetBit() != 0;
            int skipProb = useSkip ? (int)d.GetUInt(8) : 0;

            // The DCT partitions follow the first one: 3-byte sizes of all but the last, then the
            // partitions themselves; the last one runs to the end of the data.
            BoolDecoder[] partitions = new BoolDecoder[partitionCount];
            int sizes = position + firstPartitionSize;
            int partition = sizes + 3 * (partitionCount - 1);
            if (partition > end)
                throw new InvalidOperationException("VP8 data is truncated.");
            for (int i = 0; i < partitionCount; i++)
            {
                int size = i < partitionCount - 1
                    ? data[sizes + 3 * i] | (data[sizes + 3 * i + 1] << 8) | (data[sizes + 3 * i + 2] << 16)
                    : end - partition;
                if (size > end - partition)
                    throw new InvalidOperationException("VP8 data is truncated.");
                partitions[i] = new BoolDecoder(data, partition, size);
                partition += size;
            }

            Frame frame = new Frame(width, height);
            for (int mbY = 0; mbY < frame.MbHeight; mbY++)
            {
                frame.StartRow();
                for (int mbX = 0; mbX < frame.MbWidth; mbX++)
                {
                    int seg = segment.Enabled && segment.UpdateMap
                        ? d.ReadTree(Vp8Trees.SegmentTree, segment.TreeProbs)
                        : 0;
                    bool skip = useSkip && d.GetBit(skipProb) != 0;
                    bool bPred = frame.ReadModes(ref d, mbX);
                    int uvMode = d.ReadTree(Vp8Trees.UvModeTree, Vp8Trees.KeyFrameUvModeProb);

                    bool nonZero = skip
                        ? frame.SkipResiduals(mbX, bPred)
                        : frame.ReadResiduals(ref partitions[mbY % partitionCount], probs, dequant[seg], mbX, bPred);

                    frame.Reconstruct(mbX, mbY, bPred, uvMode);
                    int mb = mbY * frame.MbWidth + mbX;
                    frame.Segments[mb] = (byte)seg;
                    frame.BPred[mb] = bPred;
                    frame.Inner[mb] = bPred || nonZero;
                }
            }

            // A frame level of 0 turns the filter off, whatever the segments say.
            if (filter.Level > 0)
                frame.LoopFilter(filter, segment);

            return YuvConverter.ToRgb(frame.Y, frame.U, frame.V, frame.YStride, frame.UvStride, width, height);
        }

        /// <summary>
        /// Copies the default token probabilities and applies the updates the header sends.
        /// </summary>
        private static byte[][][][] ReadCoeffProbs(ref BoolDecoder d)
        {
            byte[][][][] probs = new byte[Vp8TokenTables.NumTypes][][][];
            for (int t = 0; t < Vp8TokenTables.NumTypes; t++)
            {
                probs[t] = new byte[Vp8TokenTables.NumBands][][];
                for (int b = 0; b < Vp8TokenTables.NumBands; b++)
                {
                    probs[t][b] = new byte[Vp8TokenTables.NumCtx][];
                    for (int c = 0; c < Vp8TokenTables.NumCtx; c++)
                    {
                        byte[] row = (byte[])Vp8TokenTables.DefaultCoeffProbs[t][b][c].Clone();
                        for (int p = 0; p < Vp8TokenTables.NumProbas; p++)
                        {
                            if (d.GetBit(Vp8Tables.CoeffUpdateProbs[t][b][c][p]) != 0)
                                row[p] = (byte)d.GetUInt(8);
                        }
                        probs[t][b][c] = row;
                    }
                }
            }
            return probs;
        }

        /// <summary>The planes and the per-macroblock state of the frame being decoded.</summary>
        private sealed class Frame
        {
            public readonly int MbWidth, MbHeight, YStride, UvStride;
            public readonly byte[] Y, U, V;

            // What the loop filter needs to know of each macroblock.
            public readonly byte[] Segments;
            public readonly bool[] BPred;
            public readonly bool[] Inner;

            // Sub-block modes of the row above and of the macroblock to the left, as context.
            private readonly int[] _aboveModes;
            private readonly int[] _leftModes = new int[4];
            private readonly int[] _modes = new int[16];

            // Whether the neighbouring blocks had non-zero coefficients: 4 Y, 2 U, 2 V and the Y2
            // block per macroblock column, and the same for the macroblock to the left.
            private readonly int[] _aboveY, _aboveU, _aboveV, _aboveY2;
            private readonly int[] _leftY = new int[4], _leftU = new int[2], _leftV = new int[2];
            private int _leftY2;

            // 16 Y, 4 U and 4 V blocks of 16 dequantised coefficients, in raster order.
            private readonly short[] _coeffs = new short[384];
            private readonly short[] _y2 = new short[16];
            private readonly short[] _dc = new short[16];
            private int _yMode;

            private readonly byte[] _luma = new byte[LumaStride * 17];
            private readonly byte[] _chroma = new byte[ChromaStride * 9];

            public Frame(int width, int height)
            {
                MbWidth = (width + 15) >> 4;
                MbHeight = (height + 15) >> 4;
                YStride = MbWidth * 16;
                UvStride = MbWidth * 8;
                Y = new byte[YStride * MbHeight * 16];
                U = new byte[UvStride * MbHeight * 8];
                V = new byte[UvStride * MbHeight * 8];
                int count = MbWidth * MbHeight;
                Segments = new byte[count];
                BPred = new bool[count];
                Inner = new bool[count];
                _aboveModes = new int[MbWidth * 4];
                _aboveY = new int[MbWidth * 4];
                _aboveU = new int[MbWidth * 2];
                _aboveV = new int[MbWidth * 2];
                _aboveY2 = new int[MbWidth];
            }

            /// <summary>Resets the left contexts at the start of a macroblock row.</summary>
            public void StartRow()
            {
                Array.Clear(_leftModes, 0, 4);
                Array.Clear(_leftY, 0, 4);
                Array.Clear(_leftU, 0, 2);
                Array.Clear(_leftV, 0, 2);
                _leftY2 = 0;
            }

            /// <summary>Reads the luma mode and, for B_PRED, the 16 sub-block modes; true for B_PRED.</summary>
            public bool ReadModes(ref BoolDecoder d, int mbX)
            {
                _yMode = d.ReadTree(Vp8Trees.KeyFrameYModeTree, Vp8Trees.KeyFrameYModeProb);
                bool bPred = _yMode == (int)MacroblockMode.BPred;
                if (bPred)
                {
                    for (int b = 0; b < 16; b++)
                    {
                        int above = b < 4 ? _aboveModes[mbX * 4 + b] : _modes[b - 4];
                        int left = (b & 3) == 0 ? _leftModes[b >> 2] : _modes[b - 1];
                        _modes[b] = d.ReadTree(Vp8Trees.BModeTree, Vp8BModeProbs.Table[above][left]);
                    }
                }
                else
                {
                    // Whole-block modes count as their sub-block equivalent in the context of
                    // later sub-blocks.
                    int implied;
                    switch ((MacroblockMode)_yMode)
                    {
                        case MacroblockMode.VPred: implied = (int)SubblockMode.BVePred; break;
                        case MacroblockMode.HPred: implied = (int)SubblockMode.BHePred; break;
                        case MacroblockMode.TmPred: implied = (int)SubblockMode.BTmPred; break;
                        default: implied = (int)SubblockMode.BDcPred; break;
                    }
                    for (int b = 0; b < 16; b++)
                        _modes[b] = implied;
                }

                for (int i = 0; i < 4; i++)
                {
                    _aboveModes[mbX * 4 + i] = _modes[12 + i];
                    _leftModes[i] = _modes[i * 4 + 3];
                }
                return bPred;
            }

            /// <summary>
            /// A macroblock without coefficients: its blocks count as zero in the context of their
            /// neighbours, except the Y2 context, which a B_PRED macroblock leaves alone.
            /// </summary>
            public bool SkipResiduals(int mbX, bool bPred)
            {
                Array.Clear(_coeffs, 0, _coeffs.Length);
                Array.Clear(_aboveY, mbX * 4, 4);
                Array.Clear(_aboveU, mbX * 2, 2);
                Array.Clear(_aboveV, mbX * 2, 2);
                Array.Clear(_leftY, 0, 4);
                Array.Clear(_leftU, 0, 2);
                Array.Clear(_leftV, 0, 2);
                if (!bPred)
                {
                    _aboveY2[mbX] = 0;
                    _leftY2 = 0;
                }
                return false;
            }

            /// <summary>Reads and dequantises the macroblock's coefficients; true when any is non-zero.</summary>
            public bool ReadResiduals(ref BoolDecoder t, byte[][][][] probs, Vp8DequantFactors q, int mbX, bool bPred)
            {
                short[] coeffs = _coeffs;
                Array.Clear(coeffs, 0, coeffs.Length);
                bool nonZero = false;
                int first;
                byte[][][] lumaProbs;
                if (!bPred)
                {
                    // The Y2 block carries the DC of the 16 luma blocks through the WHT.
                    Array.Clear(_y2, 0, 16);
                    int n = ReadBlock(ref t, probs[1], _aboveY2[mbX] + _leftY2, q.Y2Dc, q.Y2Ac, 0, _y2, 0);
                    _aboveY2[mbX] = _leftY2 = n > 0 ? 1 : 0;
                    Vp8Transform.InverseWalshHadamardToArray(_y2, _dc);
                    for (int b = 0; b < 16; b++)
                        coeffs[b * 16] = _dc[b];
                    first = 1;
                    lumaProbs = probs[0];
                }
                else
                {
                    first = 0;
                    lumaProbs = probs[3];
                }

                for (int y = 0; y < 4; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        int block = (y * 4 + x) * 16;
                        int n = ReadBlock(ref t, lumaProbs, _aboveY[mbX * 4 + x] + _leftY[y], q.Y1Dc, q.Y1Ac, first, coeffs, block);
                        int nz = n > first ? 1 : 0;
                        _aboveY[mbX * 4 + x] = _leftY[y] = nz;
                        nonZero |= nz != 0 || coeffs[block] != 0;
                    }
                }

                nonZero |= ReadChroma(ref t, probs[2], q, 256, _aboveU, _leftU, mbX);
                nonZero |= ReadChroma(ref t, probs[2], q, 320, _aboveV, _leftV, mbX);
                return nonZero;
            }

            private bool ReadChroma(ref BoolDecoder t, byte[][][] probs, Vp8DequantFactors q, int start, int[] above, int[] left, int mbX)
            {
                bool nonZero = false;
                for (int y = 0; y < 2; y++)
                {
                    for (int x = 0; x < 2; x++)
                    {
                        int n = ReadBlock(ref t, probs, above[mbX * 2 + x] + left[y], q.UvDc, q.UvAc, 0, _coeffs, start + (y * 2 + x) * 16);
                        int nz = n > 0 ? 1 : 0;
                        above[mbX * 2 + x] = left[y] = nz;
                        nonZero |= nz != 0;
                    }
                }
                return nonZero;
            }

            /// <summary>
            /// Reads the tokens of one block from scan position first on, storing the dequantised
            /// values in raster order. Returns the scan position after the last token read.
            /// </summary>
            private static int ReadBlock(ref BoolDecoder t, byte[][][] bands, int context,
                int dcFactor, int acFactor, int first, short[] output, int offset)
            {
                int n = first;
                byte[] p = bands[Vp8TokenTables.CoeffBands[n]][context];
                while (n < 16)
                {
                    // End of block; never read right after a zero, which cannot end a block.
                    if (t.GetBit(p[0]) == 0)
                        return n;
                    while (t.GetBit(p[1]) == 0)
                    {
                        if (++n == 16)
                            return 16;
                        p = bands[Vp8TokenTables.CoeffBands[n]][0];
                    }

                    int value;
                    int next;
                    if (t.GetBit(p[2]) == 0)
                    {
                        value = 1;
                        next = 1;
                    }
                    else
                    {
                        value = ReadLargeValue(ref t, p);
                        next = 2;
                    }
                    if (t.GetBit(128) != 0)
                        value = -value;
                    output[offset + Vp8TokenTables.Zigzag[n]] = (short)(value * (n > 0 ? acFactor : dcFactor));
                    n++;
                    p = bands[Vp8TokenTables.CoeffBands[n]][next];
                }
                return 16;
            }

            /// <summary>Magnitudes of 2 and above: the token tree below DCT_ONE, then any extra bits.</summary>
            private static int ReadLargeValue(ref BoolDecoder t, byte[] p)
            {
                if (t.GetBit(p[3]) == 0)
                {
                    if (t.GetBit(p[4]) == 0)
                        return 2;
                    return 3 + t.GetBit(p[5]);
                }

                int category;
                if (t.GetBit(p[6]) == 0)
                {
                    category = t.GetBit(p[7]);
                }
                else
                {
                    int high = t.GetBit(p[8]);
                    category = 2 + 2 * high + t.GetBit(p[9 + high]);
                }

                int extra = 0;
                foreach (byte prob in Vp8TokenTables.CategoryProbs[category])
                    extra = (extra << 1) | t.GetBit(prob);
                return Vp8TokenTables.CategoryBase[category] + extra;
            }

            /// <summary>Predicts the macroblock, adds its residual and stores it in the planes.</summary>
            public void Reconstruct(int mbX, int mbY, bool bPred, int uvMode)
            {
                byte[] work = _luma;
                LoadEdges(Y, YStride, 16, mbX, mbY, work, LumaStride);
                if (mbY == 0)
                {
                    for (int i = 17; i < 21; i++)
                        work[i] = 127;
                }
                else
                {
                    // The four pixels above and to the right; the rightmost macroblock repeats the
                    // last pixel above it.
                    int above = (mbY * 16 - 1) * YStride + mbX * 16;
                    for (int i = 0; i < 4; i++)
                        work[17 + i] = mbX < MbWidth - 1 ? Y[above + 16 + i] : Y[above + 15];
                }

                if (bPred)
                {
                    for (int b = 0; b < 16; b++)
                    {
                        int row = b >> 2, col = b & 3;
                        Vp8Predict.PredictSubblock(work, (SubblockMode)_modes[b], row, col);
                        AddResidual(b * 16, work, LumaOrigin + row * 4 * LumaStride + col * 4, LumaStride);
                    }
                }
                else
                {
                    Vp8Predict.PredictBlock(work, LumaOrigin, LumaStride, 16, (MacroblockMode)_yMode, mbY > 0, mbX > 0);
                    for (int b = 0; b < 16; b++)
                        AddResidual(b * 16, work, LumaOrigin + (b >> 2) * 4 * LumaStride + (b & 3) * 4, LumaStride);
                }
                Store(work, LumaOrigin, LumaStride, Y, YStride, 16, mbX, mbY);

                ReconstructChroma(U, 256, mbX, mbY, uvMode);
                ReconstructChroma(V, 320, mbX, mbY, uvMode);
            }

            private void ReconstructChroma(byte[] plane, int coeffStart, int mbX, int mbY, int uvMode)
            {
                byte[] work = _chroma;
                LoadEdges(plane, UvStride, 8, mbX, mbY, work, ChromaStride);
                Vp8Predict.PredictBlock(work, ChromaOrigin, ChromaStride, 8, (MacroblockMode)uvMode, mbY > 0, mbX > 0);
                for (int b = 0; b < 4; b++)
                    AddResidual(coeffStart + b * 16, work, ChromaOrigin + (b >> 1) * 4 * ChromaStride + (b & 1) * 4, ChromaStride);
                Store(work, ChromaOrigin, ChromaStride, plane, UvStride, 8, mbX, mbY);
            }

            /// <summary>
            /// Copies the unfiltered row above and column to the left of a block into its work
            /// buffer. Outside the frame the row above is 127 and the left column 129; the
            /// above-left pixel is 127 on the top row and 129 elsewhere in the left column.
            /// </summary>
            private static void LoadEdges(byte[] plane, int stride, int size, int mbX, int mbY, byte[] work, int workStride)
            {
                int x = mbX * size, y = mbY * size;
                if (mbY == 0)
                {
                    for (int i = 0; i <= size; i++)
                        work[i] = 127;
                }
                else
                {
                    int above = (y - 1) * stride + x;
                    work[0] = mbX > 0 ? plane[above - 1] : (byte)129;
                    Array.Copy(plane, above, work, 1, size);
                }

                for (int r = 0; r < size; r++)
                    work[(r + 1) * workStride] = mbX > 0 ? plane[(y + r) * stride + x - 1] : (byte)129;
            }

            private static void Store(byte[] work, int origin, int workStride, byte[] plane, int stride, int size, int mbX, int mbY)
            {
                int target = mbY * size * stride + mbX * size;
                for (int r = 0; r < size; r++)
                    Array.Copy(work, origin + r * workStride, plane, target + r * stride, size);
            }

            /// <summary>Adds the inverse transform of one coefficient block, taking the short path when only the DC is set.</summary>
            private void AddResidual(int coeffOffset, byte[] work, int offset, int stride)
            {
                for (int i = 1; i < 16; i++)
                {
                    if (_coeffs[coeffOffset + i] != 0)
                    {
                        Vp8Transform.InverseDctAdd(_coeffs, coeffOffset, work, offset, stride);
                        return;
                    }
                }
                if (_coeffs[coeffOffset] != 0)
                    Vp8Transform.InverseDctAddDcOnly(_coeffs[coeffOffset], work, offset, stride);
            }

            /// <summary>
            /// Runs the loop filter over every macroblock in raster order (RFC 6386 section 15):
            /// left edge, inner vertical edges, top edge, inner horizontal edges.
            /// </summary>
            public void LoopFilter(Vp8LoopFilterHeader filter, Vp8SegmentHeader segment)
            {
                for (int mbY = 0; mbY < MbHeight; mbY++)
                {
                    for (int mbX = 0; mbX < MbWidth; mbX++)
                    {
                        int mb = mbY * MbWidth + mbX;
                        int level = filter.Level;
                        if (segment.Enabled)
                        {
                            level = segment.AbsoluteValues
                                ? segment.FilterLevel[Segments[mb]]
                                : level + segment.FilterLevel[Segments[mb]];
                            level = Clamp63(level);
                        }
                        if (filter.DeltaEnabled)
                        {
                            // Key frames are intra frames: reference delta 0, and mode delta 0
                            // for B_PRED.
                            level += filter.RefDelta[0];
                            if (BPred[mb])
                                level += filter.ModeDelta[0];
                            level = Clamp63(level);
                        }
                        if (level == 0)
                            continue;

                        int interior = level;
                        if (filter.Sharpness > 0)
                        {
                            interior >>= filter.Sharpness > 4 ? 2 : 1;
                            if (interior > 9 - filter.Sharpness)
                                interior = 9 - filter.Sharpness;
                        }
                        if (interior < 1)
                            interior = 1;
                        int hev = level >= 40 ? 2 : (level >= 15 ? 1 : 0);

                        if (filter.UseSimple)
                            SimpleFilter(mbX, mbY, (level + 2) * 2 + interior, level * 2 + interior, Inner[mb]);
                        else
                            NormalFilter(mbX, mbY, level, interior, hev, Inner[mb]);
                    }
                }
            }

            /// <summary>The simple filter, on luma only; the limits are final.</summary>
            private void SimpleFilter(int mbX, int mbY, int edgeLimit, int innerLimit, bool inner)
            {
                int y = mbY * 16 * YStride + mbX * 16;
                if (mbX > 0)
                    Vp8LoopFilter.SimpleEdge(Y, y, 1, YStride, 16, edgeLimit);
                if (inner)
                {
                    for (int i = 4; i < 16; i += 4)
                        Vp8LoopFilter.SimpleEdge(Y, y + i, 1, YStride, 16, innerLimit);
                }
                if (mbY > 0)
                    Vp8LoopFilter.SimpleEdge(Y, y, YStride, 1, 16, edgeLimit);
                if (inner)
                {
                    for (int i = 4; i < 16; i += 4)
                        Vp8LoopFilter.SimpleEdge(Y, y + i * YStride, YStride, 1, 16, innerLimit);
                }
            }

            /// <summary>The normal filter on all three planes; Vp8LoopFilter takes the level and derives the limits.</summary>
            private void NormalFilter(int mbX, int mbY, int level, int interior, int hev, bool inner)
            {
                int y = mbY * 16 * YStride + mbX * 16;
                int uv = mbY * 8 * UvStride + mbX * 8;
                if (mbX > 0)
                {
                    Vp8LoopFilter.NormalMbEdge(Y, y, 1, YStride, 16, level + 2, interior, hev);
                    Vp8LoopFilter.NormalMbEdge(U, uv, 1, UvStride, 8, level + 2, interior, hev);
                    Vp8LoopFilter.NormalMbEdge(V, uv, 1, UvStride, 8, level + 2, interior, hev);
                }
                if (inner)
                {
                    for (int i = 4; i < 16; i += 4)
                        Vp8LoopFilter.NormalSubblockEdge(Y, y + i, 1, YStride, 16, level, interior, hev);
                    Vp8LoopFilter.NormalSubblockEdge(U, uv + 4, 1, UvStride, 8, level, interior, hev);
                    Vp8LoopFilter.NormalSubblockEdge(V, uv + 4, 1, UvStride, 8, level, interior, hev);
                }
                if (mbY > 0)
                {
                    Vp8LoopFilter.NormalMbEdge(Y, y, YStride, 1, 16, level + 2, interior, hev);
                    Vp8LoopFilter.NormalMbEdge(U, uv, UvStride, 1, 8, level + 2, interior, hev);
                    Vp8LoopFilter.NormalMbEdge(V, uv, UvStride, 1, 8, level + 2, interior, hev);
                }
                if (inner)
                {
                    for (int i = 4; i < 16; i += 4)
                        Vp8LoopFilter.NormalSubblockEdge(Y, y + i * YStride, YStride, 1, 16, level, interior, hev);
                    Vp8LoopFilter.NormalSubblockEdge(U, uv + 4 * UvStride, UvStride, 1, 8, level, interior, hev);
                    Vp8LoopFilter.NormalSubblockEdge(V, uv + 4 * UvStride, UvStride, 1, 8, level, interior, hev);
                }
            }

            private static int Clamp63(int v) { return v < 0 ? 0 : (v > 63 ? 63 : v); }
        }
    }
}

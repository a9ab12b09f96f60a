/*
 * Runs the AV1 constrained directional enhancement filter over a reconstructed frame. Apply
 * returns early when every strength in the header is zero; otherwise it clones each plane, so that
 * all taps read pre-filter samples, and walks the 8x8 luma blocks row by row. The rows run in
 * order for small frames or on a single processor, and go through Evvevia.Parallel.For otherwise.
 * For each block whose 64x64 unit has a CDEF index and which is not fully skipped, FilterBlock
 * finds the luma direction and variance once. It hands them to FilterPlanes, which calls Filter
 * for each plane with that plane's strengths, damping and direction.
 */
using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// The constrained directional enhancement filter (spec 7.15): each 8x8 block whose 64x64
    /// unit has a CDEF index is filtered along its detected direction. The filter reads the
    /// deblocked frame as it was before CDEF and writes the frame in place.
    /// </summary>
    internal static partial class CdefFilter
    {
        /// <summary>
        /// Compared with the luma sample count: a 200x300 frame (60000) is filtered row by row in
        /// order, while a 256x256 frame (65536) takes the parallel path when at least two
        /// processors are present.
        /// </summary>
        private const int ParallelThreshold = 65536;

        /// <summary>
        /// Entry k is 840 / k, so multiplying a squared line sum by DivTable[k] normalises it by
        /// the k samples on that line with one integer scale; entry 0 is never read.
        /// </summary>
        private static readonly int[] DivTable = { 0, 840, 420, 280, 210, 168, 140, 120, 105 };

        /// <summary>
        /// The row is picked by tapSet, the low bit of the primary strength before bit-depth
        /// scaling: even strengths weight the two primary taps 4 and 2, odd ones 3 and 3.
        /// </summary>
        private static readonly int[,] PrimaryTaps = { { 4, 2 }, { 3, 3 } };
        /// <summary>
        /// Both rows are equal, so the secondary weights are 2 and 1 whatever tapSet is.
        /// </summary>
        private static readonly int[,] SecondaryTaps = { { 2, 1 }, { 2, 1 } };

        /// <summary>Row and column offsets of the two taps along each of the eight directions.</summary>
        private static readonly int[,,] Directions =
        {
            { { -1, 1 }, { -2, 2 } },
            { { 0, 1 }, { -1, 2 } },
            { { 0, 1 }, { 0, 2 } },
            { { 0, 1 }, { 1, 2 } },
            { { 1, 1 }, { 2, 2 } },
            { { 1, 0 }, { 2, 1 } },
            { { 1, 0 }, { 2, 0 } },
            { { 1, 0 }, { 2, -1 } }
        };

        /// <summary>The chroma direction for a luma direction, by [subsampling x][subsampling y].</summary>
        private static readonly int[,,] UvDirections =
        {
            { { 0, 1, 2, 3, 4, 5, 6, 7 }, { 1, 2, 2, 2, 3, 4, 6, 0 } },
            { { 7, 0, 2, 4, 5, 6, 6, 6 }, { 0, 1, 2, 3, 4, 5, 6, 7 } }
        };

        public static void Apply(YuvFrame frame, FrameHeader header, Av1FrameState state)
        {
            CdefParams cdef = header.Cdef;
            bool any = false;
            // Scans the 1 << Bits strength sets the header defines.
            for (int i = 0; i < (1 << cdef.Bits); i++)
            {
                any |= cdef.YPriStrength[i] != 0 || cdef.YSecStrength[i] != 0
                    || cdef.UvPriStrength[i] != 0 || cdef.UvSecStrength[i] != 0;
            }
            // With every strength zero the filter changes no sample.
            if (!any)
            {
                return;
            }

            // The filter taps read the unfiltered samples, so a copy of every plane is kept.
            ushort[][] source = new ushort[frame.PlaneCount][];
            for (int plane = 0; plane < frame.PlaneCount; plane++)
            {
                source[plane] = (ushort[])frame.Planes[plane].Clone();
            }

            // Rounds up so an odd MiRows still covers the last half-height block row: MiRows 5
            // gives 3 rows of 8x8 blocks.
            int rows8 = (state.MiRows + 1) >> 1;
            Action<int> filterRow = row8 =>
            {
                int r = row8 << 1;
                for (int c = 0; c < state.MiCols; c += 2)
                {
                    // Masking with ~15 gives the top-left mode-info unit of the enclosing 64x64
                    // unit, so r = 18 looks up row 16; -1 marks a unit with no CDEF index, and its
                    // blocks are left as they are.
                    int index = state.GetCdef(r & ~15, c & ~15);
                    if (index != -1)
                    {
                        FilterBlock(frame, source, header, state, r, c, index);
                    }
                }
            };
            if (frame.Width * frame.Height < ParallelThreshold || Environment.ProcessorCount < 2)
            {
                for (int row8 = 0; row8 < rows8; row8++)
                {
                    filterRow(row8);
                }
            }
            else
            {
                // Each 8x8 block writes only its own samples and reads only the copy.
                Evvevia.Parallel.For(0, rows8, filterRow);
            }
        }

        private static bool Skipped(Av1FrameState state, int r, int c)
        {
            // A block is left alone only when all four of its 4x4 units are skipped.
            return SkipAt(state, r, c) && SkipAt(state, r + 1, c)
                && SkipAt(state, r, c + 1) && SkipAt(state, r + 1, c + 1);
        }

        private static bool SkipAt(Av1FrameState state, int r, int c)
        {
            // Units past the frame's mode-info grid count as skipped.
            return r >= state.MiRows || c >= state.MiCols || state.Skips[r, c];
        }

        private static void FilterBlock(YuvFrame frame, ushort[][] source, FrameHeader header, Av1FrameState state, int r, int c, int index)
        {
            if (Skipped(state, r, c))
            {
                return;
            }
            CdefParams cdef = header.Cdef;

            int variance;
            // The direction is found once, on unfiltered luma, and FilterPlanes reuses it for
            // chroma, mapping it through UvDirections.
            int yDirection = Direction(source[0], frame.PlaneWidth[0], r, c, frame.BitDepth, out variance);

            // Luma gets plane 0 with the Y strengths and chroma gets planes 1 to PlaneCount - 1
            // with the UV strengths; with PlaneCount 1 the second call loops over no plane.
            FilterPlanes(frame, source, header, state, r, c, 0, 1, cdef.YPriStrength[index], cdef.YSecStrength[index], yDirection, variance);
            FilterPlanes(frame, source, header, state, r, c, 1, frame.PlaneCount, cdef.UvPriStrength[index], cdef.UvSecStrength[index], yDirection, variance);
        }

        /// <summary>Finds the direction of an 8x8 luma block and the variance along it (spec 7.15.2).</summary>
        private static int Direction(ushort[] luma, int stride, int r, int c, int bitDepth, out int variance)
        {
            long[] cost = new long[8];
            int[,] partial = new int[8, 15];
            int x0 = c << 2;
            int y0 = r << 2;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // Each sample is brought to 8-bit range and centred on zero before it is added
                    // to one line sum per direction; partial[d, k] is the sum along line k of
                    // direction d, with at most 15 lines.
                    int x = (luma[(y0 + i) * stride + x0 + j] >> (bitDepth - 8)) - 128;
                    partial[0, i + j] += x;
                    partial[1, i + j / 2] += x;
                    partial[2, i] += x;
                    partial[3, 3 + i - j / 2] += x;
                    partial[4, 7 + i - j] += x;
                    partial[5, 3 - i / 2 + j] += x;
                    partial[6, j] += x;
                    partial[7, i / 2 + j] += x;
                }
            }
            for (int i = 0; i < 8; i++)
            {
                cost[2] += (long)partial[2, i] * partial[2, i];
                cost[6] += (long)partial[6, i] * partial[6, i];
            }
            // Directions 2 and 6 have eight full lines of eight samples, so each squared sum is
            // weighted by 840 / 8.
            cost[2] *= DivTable[8];
            cost[6] *= DivTable[8];
            for (int i = 0; i < 7; i++)
            {
                cost[0] += ((long)partial[0, i] * partial[0, i] + (long)partial[0, 14 - i] * partial[0, 14 - i]) * DivTable[i + 1];
                cost[4] += ((long)partial[4, i] * partial[4, i] + (long)partial[4, 14 - i] * partial[4, 14 - i]) * DivTable[i + 1];
            }
            cost[0] += (long)partial[0, 7] * partial[0, 7] * DivTable[8];
            cost[4] += (long)partial[4, 7] * partial[4, 7] * DivTable[8];
            // Odd directions have five full-length middle lines (indices 3 to 7) and shorter lines
            // at both ends, weighted by 840 / (2j + 2).
            for (int i = 1; i < 8; i += 2)
            {
                for (int j = 0; j < 5; j++)
                {
                    cost[i] += (long)partial[i, 3 + j] * partial[i, 3 + j];
                }
                cost[i] *= DivTable[8];
                for (int j = 0; j < 3; j++)
                {
                    cost[i] += ((long)partial[i, j] * partial[i, j] + (long)partial[i, 10 - j] * partial[i, 10 - j]) * DivTable[2 * j + 2];
                }
            }
            long bestCost = 0;
            int best = 0;
            for (int i = 0; i < 8; i++)
            {
                // The strict comparison keeps the lowest index on ties, and a flat block whose
                // costs are all zero returns direction 0.
                if (cost[i] > bestCost)
                {
                    bestCost = cost[i];
                    best = i;
                }
            }
            // The variance is the margin of the best cost over the perpendicular direction, four
            // steps round the circle, divided by 1024.
            variance = (int)((bestCost - cost[(best + 4) & 7]) >> 10);
            return best;
        }

        /// <summary>Filters one plane's part of an 8x8 luma block (spec 7.15.3).</summary>
        private static void Filter(YuvFrame frame, ushort[][] source, Av1FrameState state, int plane, int r, int c,
            int priStr, int secStr, int damping, int direction)
        {
            int subX = plane > 0 ? frame.SubsamplingX : 0;
            int subY = plane > 0 ? frame.SubsamplingY : 0;
            int x0 = (c * 4) >> subX;
            int y0 = (r * 4) >> subY;
            // A chroma plane subsampled both ways covers a 4x4 part of the 8x8 luma block.
            int w = 8 >> subX;
            int h = 8 >> subY;
            int coeffShift = frame.BitDepth - 8;
            int tapSet = (priStr >> coeffShift) & 1;
            ushort[] input = source[plane];
            ushort[] output = frame.Planes[plane];
            int stride = frame.PlaneWidth[plane];
            int planeHeight = frame.PlaneHeight[plane];
            // Samples are available when they fall inside the frame's mode-info grid.
            int limitX = Math.Min(stride, (state.MiCols * 4) >> subX);
            int limitY = Math.Min(planeHeight, (state.MiRows * 4) >> subY);

            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    int y = y0 + i;
                    int x = x0 + j;
                    if (y >= planeHeight || x >= stride)
                    {
                        continue;
                    }
                    int value = input[y * stride + x];
                    int sum = 0;
                    int max = value;
                    int min = value;
                    for (int k = 0; k < 2; k++)
                    {
                        for (int sign = -1; sign <= 1; sign += 2)
                        {
                            int p;
                            if (TryGet(input, stride, limitX, limitY, y, x, direction, k, sign, out p))
                            {
                                // Primary taps lie along the block direction at distance k + 1 on
                                // both sides; an unavailable tap adds nothing and does not widen
                                // the min and max.
                                sum += PrimaryTaps[tapSet, k] * Constrain(p - value, priStr, damping);
                                max = Math.Max(p, max);
                                min = Math.Min(p, min);
                            }
                            for (int offset = -2; offset <= 2; offset += 4)
                            {
                                int s;
                                // Secondary taps use the directions two steps to either side of
                                // the primary one, wrapping modulo 8.
                                if (TryGet(input, stride, limitX, limitY, y, x, (direction + offset) & 7, k, sign, out s))
                                {
                                    sum += SecondaryTaps[tapSet, k] * Constrain(s - value, secStr, damping);
                                    max = Math.Max(s, max);
                                    min = Math.Min(s, min);
                                }
                            }
                        }
                    }
                    // Rounds sum / 16 to nearest with ties away from zero: a sum of 8 adds 1 and
                    // -8 subtracts 1, while 7 and -7 add nothing. The clamp to the min and max of
                    // the centre and the taps read keeps the result within that range.
                    int filtered = value + ((8 + sum - (sum < 0 ? 1 : 0)) >> 4);
                    output[y * stride + x] = (ushort)Math.Max(min, Math.Min(max, filtered));
                }
            }
        }

        private static bool TryGet(ushort[] plane, int stride, int limitX, int limitY, int y, int x, int direction, int k, int sign, out int value)
        {
            // Directions holds row and column offsets; sign -1 mirrors the tap to the opposite
            // side of the sample.
            int row = y + sign * Directions[direction, k, 0];
            int column = x + sign * Directions[direction, k, 1];
            if (row < 0 || column < 0 || row >= limitY || column >= limitX)
            {
                value = 0;
                return false;
            }
            value = plane[row * stride + column];
            return true;
        }

        private static int Constrain(int difference, int threshold, int damping)
        {
            // A zero strength switches the tap off entirely.
            if (threshold == 0)
            {
                return 0;
            }
            // Example with threshold 4 and damping 6: FloorLog2(4) = 2, so the shift is 4; a
            // difference of 10 gives min(10, 4 - 0) = 4, while a difference of 100 gives 4 - 6,
            // which is below zero, so 0. Large differences contribute nothing.
            int dampingAdjust = Math.Max(0, damping - FloorLog2(threshold));
            int magnitude = Math.Abs(difference);
            int constrained = Math.Max(0, Math.Min(magnitude, threshold - (magnitude >> dampingAdjust)));
            return difference < 0 ? -constrained : constrained;
        }

        private static int FloorLog2(int value)
        {
            int log = 0;
            // Counts how often the value can be halved before reaching zero: 8 gives 3, and both 1
            // and 0 give 0.
            while ((value >>= 1) != 0)
            {
                log++;
            }
            return log;
        }
    }
}

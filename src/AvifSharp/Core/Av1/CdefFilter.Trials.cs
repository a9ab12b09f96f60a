using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// The encoder's CDEF trials: the same per-block filter with the strengths given directly
    /// rather than through the header's CDEF index.
    /// </summary>
    internal static partial class CdefFilter
    {
        /// <summary>Filters planes firstPlane to lastPlane - 1 of <paramref name="frame"/> from the
        /// unfiltered <paramref name="deblocked"/> with one strength pair: luma strengths for plane
        /// 0, chroma strengths for the others.</summary>
        public static void Apply(YuvFrame frame, YuvFrame deblocked, FrameHeader header, Av1FrameState state, int firstPlane, int lastPlane, int primary, int secondary)
        {
            for (int r = 0; r < state.MiRows; r += 2)
            {
                for (int c = 0; c < state.MiCols; c += 2)
                {
                    if (state.GetCdef(r & ~15, c & ~15) == -1 || Skipped(state, r, c))
                    {
                        continue;
                    }
                    int variance;
                    int direction = Direction(deblocked.Planes[0], deblocked.PlaneWidth[0], r, c, deblocked.BitDepth, out variance);
                    FilterPlanes(frame, deblocked.Planes, header, state, r, c, firstPlane, lastPlane, primary, secondary, direction, variance);
                }
            }
        }

        /// <summary>
        /// The squared error against <paramref name="source"/> of each candidate pair
        /// (primaries[i], secondaries[i]) over planes firstPlane to lastPlane - 1, measured on
        /// every regionStride-th 8x8 block (a diagonal pattern). <paramref name="scratch"/>
        /// receives the filtered samples; <paramref name="deblocked"/> is left as it is.
        /// </summary>
        public static void TrialErrors(YuvFrame deblocked, YuvFrame source, YuvFrame scratch, FrameHeader header, Av1FrameState state,
            int firstPlane, int lastPlane, int[] primaries, int[] secondaries, long[] errors, int regionStride)
        {
            Array.Clear(errors, 0, primaries.Length);
            for (int r = 0; r < state.MiRows; r += 2)
            {
                for (int c = 0; c < state.MiCols; c += 2)
                {
                    if (((r + c) >> 1) % regionStride != 0)
                    {
                        continue;
                    }
                    // Blocks the filter leaves alone cost the same for every candidate.
                    bool filtered = state.GetCdef(r & ~15, c & ~15) != -1 && !Skipped(state, r, c);
                    int variance = 0;
                    int direction = filtered
                        ? Direction(deblocked.Planes[0], deblocked.PlaneWidth[0], r, c, deblocked.BitDepth, out variance) : 0;
                    for (int i = 0; i < primaries.Length; i++)
                    {
                        if (filtered)
                        {
                            FilterPlanes(scratch, deblocked.Planes, header, state, r, c, firstPlane, lastPlane, primaries[i], secondaries[i], direction, variance);
                        }
                        errors[i] += BlockError(filtered ? scratch : deblocked, source, r, c, firstPlane, lastPlane);
                    }
                }
            }
        }

        /// <summary>FilterBlock's per-plane work with the strengths given.</summary>
        private static void FilterPlanes(YuvFrame frame, ushort[][] source, FrameHeader header, Av1FrameState state, int r, int c,
            int firstPlane, int lastPlane, int primary, int secondary, int yDirection, int variance)
        {
            int coeffShift = frame.BitDepth - 8;
            for (int plane = firstPlane; plane < lastPlane; plane++)
            {
                int priStr = primary << coeffShift;
                int secStr = secondary << coeffShift;
                int direction;
                int damping;
                if (plane == 0)
                {
                    direction = priStr == 0 ? 0 : yDirection;
                    int varStr = (variance >> 6) != 0 ? Math.Min(FloorLog2(variance >> 6), 12) : 0;
                    priStr = variance != 0 ? (priStr * (4 + varStr) + 8) >> 4 : 0;
                    damping = header.Cdef.Damping + coeffShift;
                }
                else
                {
                    direction = priStr == 0 ? 0 : UvDirections[frame.SubsamplingX, frame.SubsamplingY, yDirection];
                    damping = header.Cdef.Damping + coeffShift - 1;
                }
                Filter(frame, source, state, plane, r, c, priStr, secStr, damping, direction);
            }
        }

        private static long BlockError(YuvFrame frame, YuvFrame source, int r, int c, int firstPlane, int lastPlane)
        {
            long total = 0;
            for (int plane = firstPlane; plane < lastPlane; plane++)
            {
                int subX = plane > 0 ? frame.SubsamplingX : 0;
                int subY = plane > 0 ? frame.SubsamplingY : 0;
                int stride = frame.PlaneWidth[plane];
                int x0 = (c * 4) >> subX;
                int y0 = (r * 4) >> subY;
                int right = Math.Min(x0 + (8 >> subX), stride);
                int bottom = Math.Min(y0 + (8 >> subY), frame.PlaneHeight[plane]);
                ushort[] a = frame.Planes[plane];
                ushort[] b = source.Planes[plane];
                for (int y = y0; y < bottom; y++)
                {
                    for (int x = x0; x < right; x++)
                    {
                        long difference = a[y * stride + x] - b[y * stride + x];
                        total += difference * difference;
                    }
                }
            }
            return total;
        }
    }
}

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// The VP8 loop filter, applied to reconstructed pixels across block edges.
    /// </summary>
    internal static class Vp8LoopFilter
    {
        /// <summary>
        /// Clamp to 0..255.
        /// </summary>
        private static int Clamp255(int v) { return v < 0 ? 0 : (v > 255 ? 255 : v); }

        /// <summary>
        /// Clamp to the signed range used by this filter.
        /// </summary>
        private static int SaturateInt8(int v) { return v < -128 ? -128 : (v > 127 ? 127 : v); }

        private static int Abs(int v) { return v < 0 ? -v : v; }

        /// <summary>
        /// Simple threshold across one edge, on the four pixels around it.
        /// </summary>
        private static bool SimpleThreshold(byte[] p, int i, int step, int limit)
        {
            int p1 = p[i - 2 * step];
            int p0 = p[i - 1 * step];
            int q0 = p[i + 0 * step];
            int q1 = p[i + 1 * step];
            // The centre difference counts double and the outer difference half; with p0 = 100, q0
            // = 104, p1 = 98, q1 = 108 the total is 8 + 5 = 13.
            return Abs(p0 - q0) * 2 + (Abs(p1 - q1) >> 1) <= limit;
        }

        /// <summary>
        /// Normal threshold across one edge, requiring the simple threshold and that the eight
        /// pixels around it are mutually close.
        /// </summary>
        private static bool NormalThreshold(byte[] p, int i, int step, int edgeLimit, int interior)
        {
            // The simple test runs first with limit 2 * edgeLimit + interior, so an edge that
            // fails it never reads the pixels three and four away.
            if (!SimpleThreshold(p, i, step, 2 * edgeLimit + interior))
                return false;
            int p3 = p[i - 4 * step];
            int p2 = p[i - 3 * step];
            int p1 = p[i - 2 * step];
            int p0 = p[i - 1 * step];
            int q0 = p[i + 0 * step];
            int q1 = p[i + 1 * step];
            int q2 = p[i + 2 * step];
            int q3 = p[i + 3 * step];
            return Abs(p3 - p2) <= interior && Abs(p2 - p1) <= interior && Abs(p1 - p0) <= interior
                && Abs(q3 - q2) <= interior && Abs(q2 - q1) <= interior && Abs(q1 - q0) <= interior;
        }

        /// <summary>
        /// High edge variance: the two inner pixels of the edge step sharply apart.
        /// </summary>
        private static bool HighEdgeVariance(byte[] p, int i, int step, int threshold)
        {
            int p1 = p[i - 2 * step];
            int p0 = p[i - 1 * step];
            int q0 = p[i + 0 * step];
            int q1 = p[i + 1 * step];
            return Abs(p1 - p0) > threshold || Abs(q1 - q0) > threshold;
        }

        /// <summary>
        /// Filters one edge position, always adjusting the two pixels next to the edge. With
        /// <paramref name="useOuterTaps"/> set the outer pixels feed into the filter value;
        /// without it they are adjusted as well.
        /// </summary>
        private static void FilterCommon(byte[] p, int i, int step, bool useOuterTaps)
        {
            int p1 = p[i - 2 * step];
            int p0 = p[i - 1 * step];
            int q0 = p[i + 0 * step];
            int q1 = p[i + 1 * step];
            // The step across the edge is weighted threefold; the outer difference is saturated on
            // its own before being added, so a large gap cannot overflow the sum.
            int a = 3 * (q0 - p0);
            if (useOuterTaps)
                a += SaturateInt8(p1 - q1);
            a = SaturateInt8(a);

            // Adding 4 and 3 before dividing by 8 rounds the two sides differently, so a = 4 moves
            // q0 down by 1 and p0 up by 0.
            int a1 = (a + 4) > 127 ? 127 : (a + 4);
            int a2 = (a + 3) > 127 ? 127 : (a + 3);
            a1 >>= 3;
            a2 >>= 3;

            p[i - 1 * step] = (byte)Clamp255(p0 + a2);
            p[i + 0 * step] = (byte)Clamp255(q0 - a1);
            if (!useOuterTaps)
            {
                // The outer pixels get half of a1, rounded up; a1 = 3 gives 2.
                int a3 = (a1 + 1) >> 1;
                p[i - 2 * step] = (byte)Clamp255(p1 + a3);
                p[i + 1 * step] = (byte)Clamp255(q1 - a3);
            }
        }

        /// <summary>
        /// Filters a macroblock edge position with the wide filter, adjusting three pixels on
        /// each side; used where the edge variance is not high.
        /// </summary>
        private static void FilterMbEdge(byte[] p, int i, int step)
        {
            int p2 = p[i - 3 * step];
            int p1 = p[i - 2 * step];
            int p0 = p[i - 1 * step];
            int q0 = p[i + 0 * step];
            int q1 = p[i + 1 * step];
            int q2 = p[i + 2 * step];
            // The weights 27, 18 and 9 over 128 give roughly 3/7, 2/7 and 1/7 of the filter value,
            // with the largest adjustment nearest the edge.
            int a = SaturateInt8(SaturateInt8(p1 - q1) + 3 * (q0 - p0));
            int a1 = (27 * a + 63) >> 7;
            p[i - 1 * step] = (byte)Clamp255(p0 + a1);
            p[i + 0 * step] = (byte)Clamp255(q0 - a1);
            a1 = (18 * a + 63) >> 7;
            p[i - 2 * step] = (byte)Clamp255(p1 + a1);
            p[i + 1 * step] = (byte)Clamp255(q1 - a1);
            a1 = (9 * a + 63) >> 7;
            p[i - 3 * step] = (byte)Clamp255(p2 + a1);
            p[i + 2 * step] = (byte)Clamp255(q2 - a1);
        }

        /// <summary>
        /// Filters a macroblock edge at each of its <paramref name="count"/> positions, the normal
        /// filter on vertical and horizontal macroblock edges.
        /// </summary>
        public static void NormalMbEdge(byte[] plane, int start, int step, int advance, int count,
            int edgeLimit, int interior, int hevThreshold)
        {
            for (int i = 0; i < count; i++)
            {
                int p = start + i * advance;
                // Positions that fail the threshold are left untouched; each position along the
                // edge is decided on its own.
                if (!NormalThreshold(plane, p, step, edgeLimit, interior))
                    continue;
                // A high variance edge gets only the two-pixel adjustment, leaving the sharp
                // detail beside it alone.
                if (HighEdgeVariance(plane, p, step, hevThreshold))
                    FilterCommon(plane, p, step, true);
                else
                    FilterMbEdge(plane, p, step);
            }
        }

        /// <summary>
        /// Filters an interior 4-pixel edge at each of its positions, the normal filter on
        /// vertical and horizontal sub-block edges. <see cref="FilterCommon"/>'s useOuterTaps
        /// is set where the edge variance is high.
        /// </summary>
        public static void NormalSubblockEdge(byte[] plane, int start, int step, int advance, int count,
            int edgeLimit, int interior, int hevThreshold)
        {
            for (int i = 0; i < count; i++)
            {
                int p = start + i * advance;
                if (!NormalThreshold(plane, p, step, edgeLimit, interior))
                    continue;
                // With high variance the outer pixels feed the filter value; otherwise they are
                // moved too.
                FilterCommon(plane, p, step, HighEdgeVariance(plane, p, step, hevThreshold));
            }
        }

        /// <summary>
        /// Filters an edge with the simple filter at each of its <paramref name="count"/>
        /// positions, stepping <paramref name="advance"/> bytes between them.
        /// </summary>
        public static void SimpleEdge(byte[] plane, int start, int step, int advance, int count, int limit)
        {
            for (int i = 0; i < count; i++)
            {
                int p = start + i * advance;
                // The simple filter never consults edge variance and always uses the outer taps.
                if (SimpleThreshold(plane, p, step, limit))
                    FilterCommon(plane, p, step, true);
            }
        }
    }
}

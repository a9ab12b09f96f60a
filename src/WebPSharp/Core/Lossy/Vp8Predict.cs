using System;
using System.Linq;

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// VP8 intra prediction of whole blocks and of 4x4 luma sub-blocks, in integer arithmetic.
    ///
    /// Neighbour pixels live in the same buffer as the block, so a predictor reads the reconstructed
    /// row above (origin - stride) and the column to the left (origin - 1).
    /// </summary>
    internal static class Vp8Predict
    {
        /// <summary>
        /// Storage stride for the Y plane.
        /// </summary>
        public static int LumaStride;

        /// <summary>
        /// Origin for the Y plane.
        /// </summary>
        public static int LumaOrigin;

        /// <summary>
        /// Buffer size for the Y plane.
        /// </summary>
        public static int LumaSize;

        /// <summary>
        /// Storage stride for the U/V plane
        /// </summary>
        public static int ChromaStride;

        /// <summary>
        /// Origin for the U/V plane
        /// </summary>
        public static int ChromaOrigin;

        /// <summary>
        /// Buffer size for the U/V plane.
        /// </summary>
        public static int ChromaSize;

        /// <summary>
        /// Row stride of the luma buffer the sub-block predictors work in: one left border pixel,
        /// the 16 macroblock pixels and four above-right pixels.
        /// </summary>
        private const int BlockStride = 21;

        /// <summary>
        /// Position of the macroblock's top-left pixel in that buffer, below the row above and
        /// right of the left border.
        /// </summary>
        private const int BlockOrigin = BlockStride + 1;

        /// <summary>
        /// Per-thread scratch buffers for the gathered neighbours and the predicted sub-block,
        /// reused across calls.
        /// </summary>
        [ThreadStatic] private static int[] _above, _left, _edge;
        /// <summary>
        /// Thread-static, so concurrent decoders on different threads keep separate buffers without
        /// locking.
        /// </summary>
        [ThreadStatic] private static byte[] _block;
        /// <summary>
        /// Holds ((br &lt;&lt; 2) | bc) + 1 for the last gathered sub-block; the + 1 keeps the
        /// default 0 from matching sub-block (0, 0).
        /// </summary>
        [ThreadStatic] private static int _preparedFor;

        /// <summary>
        /// Weights the middle value twice and rounds; Avg3(10, 20, 40) = (10 + 40 + 40 + 2)
        /// &gt;&gt; 2 = 23.
        /// </summary>
        private static byte Avg3(int x, int y, int z) { return (byte)((x + y + y + z + 2) >> 2); }
        private static byte Avg2(int x, int y) { return (byte)((x + y + 1) >> 1); }

        /// <summary>
        /// Predicts a 16x16 luma or 8x8 chroma block's values per mode into buf[origin..] with
        /// the given stride. hasAbove and hasLeft tell whether the neighbour
        /// rows/pixels exist in the frame (not edge blocks).
        /// </summary>
        public static void PredictBlock(byte[] buf, int origin, int stride, int size,
            MacroblockMode mode, bool hasAbove, bool hasLeft)
        {
            switch (mode)
            {
                case MacroblockMode.DcPred:
                    FillDc(buf, origin, stride, size, hasAbove, hasLeft);
                    break;

                case MacroblockMode.VPred: // copy the row above downwards
                    for (int r = 0; r < size; r++)
                        for (int i = 0; i < size; i++)
                            buf[origin + r * stride + i] = buf[origin - stride + i];
                    break;

                case MacroblockMode.HPred: // copy the pixel to the left across
                    for (int r = 0; r < size; r++)
                    {
                        byte left = buf[origin + r * stride - 1];
                        for (int i = 0; i < size; i++)
                            buf[origin + r * stride + i] = left;
                    }
                    break;

                case MacroblockMode.TmPred: // gradient: left + above - above-left
                    {
                        // Reads the pixel above and left of the origin, so the buffer must hold
                        // that corner even for edge blocks.
                        int tl = buf[origin - stride - 1];
                        for (int r = 0; r < size; r++)
                        {
                            int l = buf[origin + r * stride - 1];
                            for (int i = 0; i < size; i++)
                                buf[origin + r * stride + i] =
                                    (byte)Clamp255(l + buf[origin - stride + i] - tl);
                        }
                    }
                    break;

                // Any mode other than these four is rejected instead of leaving the block
                // unwritten.
                default: // the B_PRED sub-block modes go through the 4x4 predictors
                    throw new InvalidOperationException(
                        "Mode " + mode + " is not a whole-block predictor.");
            }
        }

        private static int Clamp255(int v) { return v < 0 ? 0 : (v > 255 ? 255 : v); }

        /// <summary>
        /// DC prediction: the rounded mean of the row above and the column to the left;
        /// 128 when there are neither.
        /// </summary>
        private static void FillDc(byte[] buf, int origin, int stride, int size,
            bool hasAbove, bool hasLeft)
        {
            int dc;
            if (!hasAbove && !hasLeft)
            {
                dc = 128;
            }
            else
            {
                int sum = 0;
                // Size 16 sums 16 values, so the shift of 4 divides by 16; size 8 uses 3. With
                // both neighbours present the count doubles and the shift grows by one.
                int shift = size == 16 ? 4 : 3;
                if (hasAbove)
                    for (int i = 0; i < size; i++)
                        sum += buf[origin - stride + i];
                if (hasLeft)
                    for (int i = 0; i < size; i++)
                        sum += buf[origin + i * stride - 1];
                if (hasAbove && hasLeft)
                    shift++;
                // Adds half the divisor before shifting so the mean rounds to nearest; a 16x16
                // block with only the row above summing 2040 gives (2040 + 8) >> 4 = 128.
                dc = (sum + (1 << (shift - 1))) >> shift;
            }
            for (int r = 0; r < size; r++)
                for (int i = 0; i < size; i++)
                    buf[origin + r * stride + i] = (byte)dc;
        }

        /// <summary>
        /// B_PRED sub-block prediction: gathers the neighbours of sub-block (br, bc) and writes
        /// its predicted 4x4 pixels into the plane.
        /// </summary>
        public static void PredictSubblock(byte[] y, SubblockMode mode, int br, int bc)
        {
            // Gathering must precede prediction; PredictSubblockPrepared checks that this exact
            // sub-block was gathered.
            GatherNeighbours(y, br, bc);
            PredictSubblockPrepared(y, mode, br, bc);
        }

        /// <summary>
        /// Collects the top, above-right and left neighbour pixels a 4x4 sub-block's modes read.
        /// Sub-blocks in the right column take their above-right pixels from the row above the
        /// macroblock.
        /// </summary>
        public static void GatherNeighbours(byte[] y, int br, int bc)
        {
            // The sub-block position uses the fixed BlockStride of 21, not LumaStride, so y must
            // be laid out with that stride.
            int origin = BlockOrigin + br * 4 * BlockStride + bc * 4;
            int[] above = _above ?? (_above = new int[9]);
            int aboveRow = origin - BlockStride;
            above[0] = y[aboveRow - 1];
            for (int i = 0; i < 4; i++)
                above[1 + i] = y[aboveRow + i];
            // Sub-blocks in column 3 would otherwise read past the macroblock, so they take pixels
            // 16..19 of the row above the macroblock instead.
            int right = bc == 3 ? (BlockOrigin - BlockStride + 16) : (aboveRow + 4);
            for (int i = 0; i < 4; i++)
                above[5 + i] = y[right + i];

            int[] left = _left ?? (_left = new int[4]);
            for (int i = 0; i < 4; i++)
                left[i] = y[origin + i * BlockStride - 1];

            int[] edge = _edge ?? (_edge = new int[9]);
            // edge runs from the bottom-left pixel up the left column, through the corner, and
            // along the row above, as the diagonal modes expect.
            edge[0] = left[3];
            edge[1] = left[2];
            edge[2] = left[1];
            edge[3] = left[0];
            edge[4] = above[0];
            edge[5] = above[1];
            edge[6] = above[2];
            edge[7] = above[3];
            edge[8] = above[4];
            _preparedFor = ((br << 2) | bc) + 1; //Mark them ready 
        }

        /// <summary>
        /// Predicts one 4x4 luma sub-block with the given mode, each pixel a weighted average of
        /// the neighbour pixels. Reads the neighbours collected by <see cref="GatherNeighbours"/>
        /// and writes the sub-block into the plane; the caller must have gathered this block's
        /// neighbours first.
        /// </summary>
        public static void PredictSubblockPrepared(byte[] y, SubblockMode mode, int br, int bc)
        {
            // Throws unless GatherNeighbours last ran for this same (br, bc) on this thread, so
            // stale neighbours from another sub-block are never used.
            if (_preparedFor != (((br << 2) | bc) + 1))
                throw new InvalidOperationException(
                    "PredictSubblockPrepared called without gathering this sub-block's neighbours.");
            int origin = BlockOrigin + br * 4 * BlockStride + bc * 4;
            int[] above = _above, left = _left, edge = _edge;
            byte[] block = _block ?? (_block = new byte[16]);

            switch (mode)
            {
                case SubblockMode.BDcPred:// B_DC 
                    // Eight neighbours, four above and four to the left; starting at 4 rounds the
                    // divide by 8 to nearest.
                    int dc = 4;
                    for (int i = 0; i < 4; i++)
                        dc += above[1 + i] + left[i];
                    dc >>= 3;
                    for (int n = 0; n < 16; n++)
                        block[n] = (byte)dc;
                    break;

                case SubblockMode.BTmPred: // B_TM
                    for (int i = 0; i < 4; i++)
                        for (int j = 0; j < 4; j++)
                            block[i * 4 + j] = (byte)Clamp255(left[i] + above[1 + j] - above[0]);
                    break;

                case SubblockMode.BVePred: // B_VE, a fixed 3 tap filter of the row above
                    for (int j = 0; j < 4; j++)
                    {
                        byte v = Avg3(above[j], above[j + 1], above[j + 2]);
                        block[0 * 4 + j] = block[1 * 4 + j] = block[2 * 4 + j] = block[3 * 4 + j] = v;
                    }
                    break;

                case SubblockMode.BHePred: // B_HE, a fixed 3 tap filter of the column to the left
                    {
                        // The last row repeats left[3] because no pixel exists below the
                        // sub-block.
                        byte a3200 = Avg3(left[2], left[3], left[3]);
                        byte a2100 = Avg3(left[1], left[2], left[3]);
                        byte a1000 = Avg3(left[0], left[1], left[2]);
                        // The top row weights the corner pixel, so it blends with the row above.
                        byte a0000 = Avg3(above[0], left[0], left[1]);
                        for (int i = 0; i < 4; i++)
                        {
                            block[0 * 4 + i] = a0000;
                            block[1 * 4 + i] = a1000;
                            block[2 * 4 + i] = a2100;
                            block[3 * 4 + i] = a3200;
                        }
                    }
                    break;

                case SubblockMode.BLdPred: // B_LD 
                    // Reads above-right pixels above[5..8], so those must be gathered even though
                    // the block spans only four columns.
                    block[0] = Avg3(above[1], above[2], above[3]);
                    block[1] = block[4] = Avg3(above[2], above[3], above[4]);
                    block[2] = block[5] = block[8] = Avg3(above[3], above[4], above[5]);
                    block[3] = block[6] = block[9] = block[12] = Avg3(above[4], above[5], above[6]);
                    block[7] = block[10] = block[13] = Avg3(above[5], above[6], above[7]);
                    block[11] = block[14] = Avg3(above[6], above[7], above[8]);
                    // above[8] is doubled as the last tap because there is no ninth pixel.
                    block[15] = Avg3(above[7], above[8], above[8]);
                    break;

                case SubblockMode.BRdPred: // B_RD
                    block[12] = Avg3(edge[0], edge[1], edge[2]);
                    block[13] = block[8] = Avg3(edge[1], edge[2], edge[3]);
                    block[14] = block[9] = block[4] = Avg3(edge[2], edge[3], edge[4]);
                    block[15] = block[10] = block[5] = block[0] = Avg3(edge[3], edge[4], edge[5]);
                    block[11] = block[6] = block[1] = Avg3(edge[4], edge[5], edge[6]);
                    block[7] = block[2] = Avg3(edge[5], edge[6], edge[7]);
                    block[3] = Avg3(edge[6], edge[7], edge[8]);
                    break;

                case SubblockMode.BVrPred: // B_VR
                    block[12] = Avg3(edge[1], edge[2], edge[3]);
                    block[8] = Avg3(edge[2], edge[3], edge[4]);
                    block[13] = block[4] = Avg3(edge[3], edge[4], edge[5]);
                    block[9] = block[0] = Avg2(edge[4], edge[5]);
                    block[14] = block[5] = Avg3(edge[4], edge[5], edge[6]);
                    block[10] = block[1] = Avg2(edge[5], edge[6]);
                    block[15] = block[6] = Avg3(edge[5], edge[6], edge[7]);
                    block[11] = block[2] = Avg2(edge[6], edge[7]);
                    block[7] = Avg3(edge[6], edge[7], edge[8]);
                    block[3] = Avg2(edge[7], edge[8]);
                    break;

                case SubblockMode.BVlPred: // B_VL
                    block[0] = Avg2(above[1], above[2]);
                    block[4] = Avg3(above[1], above[2], above[3]);
                    block[8] = block[1] = Avg2(above[2], above[3]);
                    block[5] = block[12] = Avg3(above[2], above[3], above[4]);
                    block[9] = block[2] = Avg2(above[3], above[4]);
                    block[13] = block[6] = Avg3(above[3], above[4], above[5]);
                    block[10] = block[3] = Avg2(above[4], above[5]);
                    block[14] = block[7] = Avg3(above[4], above[5], above[6]);
                    block[11] = Avg3(above[5], above[6], above[7]);
                    block[15] = Avg3(above[6], above[7], above[8]);
                    break;

                case SubblockMode.BHdPred: // B_HD
                    block[12] = Avg2(edge[0], edge[1]);
                    block[13] = Avg3(edge[0], edge[1], edge[2]);
                    block[8] = block[14] = Avg2(edge[1], edge[2]);
                    block[9] = block[15] = Avg3(edge[1], edge[2], edge[3]);
                    block[10] = block[4] = Avg2(edge[2], edge[3]);
                    block[11] = block[5] = Avg3(edge[2], edge[3], edge[4]);
                    block[6] = block[0] = Avg2(edge[3], edge[4]);
                    block[7] = block[1] = Avg3(edge[3], edge[4], edge[5]);
                    block[2] = Avg3(edge[4], edge[5], edge[6]);
                    block[3] = Avg3(edge[5], edge[6], edge[7]);
                    break;

                case SubblockMode.BHuPred: // B_HU
                    block[0] = Avg2(left[0], left[1]);
                    block[1] = Avg3(left[0], left[1], left[2]);
                    block[2] = block[4] = Avg2(left[1], left[2]);
                    block[3] = block[5] = Avg3(left[1], left[2], left[3]);
                    block[6] = block[8] = Avg2(left[2], left[3]);
                    block[7] = block[9] = Avg3(left[2], left[3], left[3]);
                    // Pixels past the bottom of the left column all take left[3], with no
                    // averaging.
                    block[10] = block[11] = block[12] = block[13] = block[14] = block[15] = (byte)left[3];
                    break;

                default:
                    throw new InvalidOperationException("Unknown subblock mode " + mode + ".");
            }

            // The predicted pixels go to a scratch block first and are copied into the plane only
            // at the end, so no mode reads pixels it has already overwritten.
            for (int r = 0; r < 4; r++)
                for (int j = 0; j < 4; j++)
                    y[origin + r * BlockStride + j] = block[r * 4 + j];
        }

    }
}

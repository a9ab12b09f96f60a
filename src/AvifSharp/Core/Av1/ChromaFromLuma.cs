/*
 * Produces chroma-from-luma prediction. Signal turns the co-located luma samples of a transform
 * block into a zero-mean AC signal. Apply adds an alpha-scaled copy of that signal onto the chroma
 * samples already in the frame. BestAlpha finds, by least squares, the alpha that best explains
 * the remaining chroma error. Signal, Apply and BestAlpha all use the same buffer layout, with a
 * row stride equal to the transform width.
 */
namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Optional chroma-from-luma prediction helpers.
    /// </summary>
    internal static class ChromaFromLuma
    {
        /// <summary>
        /// Maximum representable CfL alpha magnitude.
        /// </summary>
        public static int MaxAlpha;

        /// <summary>
        /// Builds the subsampled AC luma signal in Q3 form.
        /// </summary>
        public static void Signal(
            YuvFrame frame,
            int startX,
            int startY,
            TxSize txSize,
            int subX,
            int subY,
            int maxLumaWidth,
            int maxLumaHeight,
            int[] result)
        {
            int width = Av1Constants.TxWidth(txSize);
            int height = Av1Constants.TxHeight(txSize);
            long sum = 0;
            for (int y = 0; y < height; y++)
            {
                // Shift binds looser than addition, so this is (startY + y) << subY, the first
                // luma row for this chroma row. The clamp keeps the whole one- or two-row window
                // inside the luma height, repeating the last rows past the edge.
                int yy = startY + y << subY;
                yy = System.Math.Min(yy, maxLumaHeight - (1 << subY));
                for (int x = 0; x < width; x++)
                {
                    int xx = startX + x << subX;
                    xx = System.Math.Min(xx, maxLumaWidth - (1 << subX));
                    int lumaSum = 0;
                    for (int dy = 0; dy <= subY; dy++)
                        for (int dx = 0; dx <= subX; dx++)
                            lumaSum += frame.GetSample(0, xx + dx, yy + dy);

                    // The shift is 3 - subX - subY, so the result is always the window average
                    // times 8. For example, with subX and subY both 1, four samples summing to 400
                    // give 400 << 1 = 800; with both 0, one sample of 100 gives 100 << 3 = 800.
                    int scaled = lumaSum << 3 - subX - subY;
                    result[y * width + x] = scaled;
                    sum += scaled;
                }
            }

            int width2 = Av1Geometry.TxSizeWideLog2[(int)txSize];
            int height2 = Av1Geometry.TxSizeHighLog2[(int)txSize];
            // Shifting by log2 width plus log2 height divides the total by width * height with
            // rounding. Subtracting that mean below leaves only the AC part.
            int mean = (int)Av1Constants.RoundShift(sum, width2 + height2);
            for (int i = 0; i < width * height; i++)
                result[i] -= mean;
        }

        /// <summary>
        /// Applies a signed CfL alpha to a chroma transform block.
        /// </summary>
        public static void Apply(
            YuvFrame frame,
            int plane,
            int startX,
            int startY,
            TxSize txSize,
            int alpha,
            int[] signal,
            int bitDepth)
        {
            int width = Av1Constants.TxWidth(txSize);
            int height = Av1Constants.TxHeight(txSize);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int frameX = startX + x;
                    int frameY = startY + y;
                    if (frameX >= frame.PlaneWidth[plane] || frameY >= frame.PlaneHeight[plane])
                        continue;

                    // The product is scaled down by 64, so alpha 8 on a signal value of 24 adds
                    // 192 / 64 = 3. Negative products go through RoundShiftSigned, which rounds
                    // them the same way as positive ones.
                    int scaled = RoundShiftSigned(alpha * signal[y * width + x], 6);
                    int value = frame.GetSample(plane, frameX, frameY) + scaled;
                    // The scaled term is added to the prediction already stored in the frame and
                    // clipped to the bitDepth range.
                    frame.SetSample(plane, frameX, frameY, (ushort)Av1Constants.ClipPixel(value, bitDepth));
                }
            }
        }

        /// <summary>
        /// Chooses the least-squares alpha after residual coding.
        /// </summary>
        public static double BestAlpha(
            YuvFrame source,
            YuvFrame reconstruction,
            int plane,
            int startX,
            int startY,
            TxSize txSize,
            int[] signal,
            int maxX,
            int maxY)
        {
            int width = Av1Constants.TxWidth(txSize);
            int height = Av1Constants.TxHeight(txSize);
            double numerator = 0;
            double denominator = 0;
            for (int y = 0; y < height; y++)
            {
                int sampleY = System.Math.Min(startY + y, maxY);
                for (int x = 0; x < width; x++)
                {
                    int sampleX = System.Math.Min(startX + x, maxX);
                    double residual = source.GetSample(plane, sampleX, sampleY) -
                        reconstruction.GetSample(plane, sampleX, sampleY);
                    // Dividing by 64 matches the scaling in Apply, so the returned alpha is in the
                    // units Apply expects. It minimises the squared difference between the
                    // residual and alpha * signal / 64.
                    double ac = signal[y * width + x] / 64.0;
                    numerator += residual * ac;
                    denominator += ac * ac;
                }
            }

            // A signal with zero energy, such as one from a flat luma block, returns alpha 0
            // instead of dividing by zero.
            if (denominator <= 0) return 0;
            return numerator / denominator;
        }

        private static int RoundShiftSigned(int value, int bits)
        {
            // The magnitude is rounded and then the sign is put back, so -192 and 192 become -3
            // and 3.
            if (value < 0) return -Av1Constants.RoundShift(-value, bits);
            return Av1Constants.RoundShift(value, bits);
        }
    }
}

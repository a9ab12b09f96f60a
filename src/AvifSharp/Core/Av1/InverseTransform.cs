namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Applies the inverse transform of a block and adds the resulting residual to the prediction already written
    /// into the frame.
    /// </summary>
    /// <remarks>
    /// Transform coding in AV1 operates on rectangular blocks of up to 64x64 pixels.
    /// </remarks>
    internal static class InverseTransform
    {
        public static System.IO.TextWriter Trace;

        [System.ThreadStatic]
        private static int[] _residual;

        /// <summary>Applies the inverse transform for the block at <paramref name="x"/>, <paramref name="y"/>.</summary>
        public static void Apply(YuvFrame frame, int plane, int x, int y, TxSize txSize, TxType txType, int[] coefficients, bool lossless, int bitDepth)
        {
            if (lossless)
            {
                if (txSize != TxSize.Tx4x4)
                {
                    throw new Av1FormatException("Lossless coding requires 4x4 transforms, but the block used " + txSize + ".");
                }

                InverseTransform.InverseWalshHadamard4x4(frame, plane, x, y, coefficients, bitDepth);
                return;
            }

            int width = Av1Constants.TxWidth(txSize);
            int height = Av1Constants.TxHeight(txSize);
            int[] residual = InverseTransform._residual;
            if (residual == null)
            {
                // 64x64 is the largest transform, so one buffer per thread fits every size.
                residual = new int[64 * 64];
                InverseTransform._residual = residual;
            }

            // The residual is laid out row by row with a stride of the transform width, which is
            // what residualRow assumes.
            Transform2D.Apply(coefficients, txSize, txType, bitDepth, residual);

            ushort[] samples = frame.Planes[plane];
            int planeWidth = frame.PlaneWidth[plane];
            int planeHeight = frame.PlaneHeight[plane];
            int maxSample = (1 << bitDepth) - 1;

            // Coded blocks may overhang the right or bottom edge of the frame; the residual outside the
            // frame's whole 64-sample units is discarded.
            int visibleWidth = System.Math.Min(width, planeWidth - x);
            int visibleHeight = System.Math.Min(height, planeHeight - y);
            for (int row = 0; row < visibleHeight; row++)
            {
                int residualRow = row * width;
                int sampleRow = ((y + row) * planeWidth) + x;
                for (int col = 0; col < visibleWidth; col++)
                {
                    int value = samples[sampleRow + col] + residual[residualRow + col];
                    // The sum of prediction and residual is clamped to the sample range before
                    // narrowing to ushort.
                    samples[sampleRow + col] = (ushort)(value < 0 ? 0 : (value > maxSample ? maxSample : value));
                }
            }
        }

        /// <summary>The lossless inverse Walsh-Hadamard transform of a 4x4 block.</summary>
        private static void InverseWalshHadamard4x4(YuvFrame frame, int plane, int x, int y, int[] coefficients, int bitDepth)
        {
            // Two passes over the block; the coefficients are shifted down by two before the first.
            int[] residual = new int[16];
            for (int i = 0; i < 4; i++)
            {
                // The lossless coefficients are scaled down by 2 bits before the first pass.
                int a = coefficients[i] >> 2;
                int c = coefficients[4 + i] >> 2;
                int d = coefficients[8 + i] >> 2;
                int b = coefficients[12 + i] >> 2;

                a += c;
                d -= b;
                // This is the shared half-sum of the lifting steps. The >> 1 rounds towards
                // negative infinity.
                int e = (a - d) >> 1;
                b = e - b;
                c = e - c;
                a -= b;
                d += c;

                residual[i] = a;
                residual[4 + i] = b;
                residual[8 + i] = c;
                residual[12 + i] = d;
            }

            for (int i = 0; i < 4; i++)
            {
                int a = residual[4 * i];
                int c = residual[(4 * i) + 1];
                int d = residual[(4 * i) + 2];
                int b = residual[(4 * i) + 3];

                a += c;
                d -= b;
                int e = (a - d) >> 1;
                b = e - b;
                c = e - c;
                a -= b;
                d += c;

                // Output of the second pass is column i: a, b, c and d land on rows 0 to 3.
                InverseTransform.AddResidual(frame, plane, x + i, y, a, bitDepth);
                InverseTransform.AddResidual(frame, plane, x + i, y + 1, b, bitDepth);
                InverseTransform.AddResidual(frame, plane, x + i, y + 2, c, bitDepth);
                InverseTransform.AddResidual(frame, plane, x + i, y + 3, d, bitDepth);
            }
        }

        /// <summary>Adds a residual to one in-frame sample, ignoring positions outside the frame.</summary>
        private static void AddResidual(YuvFrame frame, int plane, int x, int y, int residual, int bitDepth)
        {
            if (x >= frame.PlaneWidth[plane] || y >= frame.PlaneHeight[plane])
            {
                return;
            }

            int value = frame.GetSample(plane, x, y) + residual;
            frame.SetSample(plane, x, y, (ushort)Av1Constants.ClipPixel(value, bitDepth));
        }
    }
}

namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// Forward quantisation and forward transform for coefficient emission.
    ///
    /// <para>The transform uses the same matrices as the inverse transform. The DST is applied
    /// as a direct multiply. Every other size uses an even/odd butterfly decomposition.</para>
    /// </summary>
    internal static class ForwardTransform
    {
        /// <summary>Quantiser scale factors, indexed by qp % 6.</summary>
        private static readonly int[] QuantScale = { 26214, 23302, 20560, 18396, 16384, 14564 };

        /// <summary>
        /// Scales the Lagrange multiplier that decides whether a 4x4 group of levels is worth
        /// coding. Larger values drop more groups. Zero or less disables the decimation.
        /// </summary>
        internal static int RdoqLambda = 14;

        /// <summary>
        /// Apply the forward transform: <c>dst = M * src * M^T</c> over the whole block. The
        /// result lands back in <paramref name="block"/>.
        /// </summary>
        public static void Transform(int[] block, int size, int bitDepth, bool useDst, int[] scratch, int[] work)
        {
            // Precondition: size is a power of two from 4 to 32. ButterflyRow keeps sums at
            // work[32..] and differences at work[64..], so work needs at least 80 entries and
            // scratch needs size * size.
            short[] matrix = Hevc.InverseTransform.GetMatrix(size, useDst);
            int log2Size = Log2(size);
            // Worked numbers at 8 bits: a 4x4 block gives shifts of 1 and 8, and an 8x8 gives 2
            // and 9. Only the first shift depends on bit depth.
            int shift1 = log2Size + bitDepth - 9;
            int shift2 = log2Size + 6;

            // The first pass goes from the block into scratch, the second back from scratch
            // into the block.
            TransformPass(block, scratch, matrix, size, shift1, useDst, work);
            // Each pass writes row r's results down column r. The second pass therefore reads the
            // columns as rows, and the block ends row-major with the vertical frequency as the row
            // index.
            TransformPass(scratch, block, matrix, size, shift2, useDst, work);
        }

        /// <summary>
        /// One separable pass over the block, reading a row and writing a column of the result.
        /// </summary>
        private static void TransformPass(int[] source, int[] target, short[] matrix, int size, int shift, bool useDst, int[] work)
        {
            // Round to nearest by adding half the divisor before shifting. There is nothing to add
            // when the shift is zero.
            int rounding = shift > 0 ? 1 << (shift - 1) : 0;

            for (int row = 0; row < size; row++)
            {
                if (useDst)
                {
                    // The DST takes a direct multiply rather than the even/odd butterfly.
                    DirectRow(source, row * size, target, row, matrix, size, shift, rounding);
                }
                else
                {
                    ButterflyRow(source, row * size, target, row, matrix, size, shift, rounding, work);
                }
            }
        }

        /// <summary>
        /// Direct forward multiply for a single row: each output coefficient is a full dot
        /// product of a matrix row with the source row.
        /// </summary>
        private static void DirectRow(int[] source, int sourceRow, int[] target, int column, short[] matrix, int size, int shift, int rounding)
        {
            for (int i = 0; i < size; i++)
            {
                int matrixRow = i * size;
                int sum = 0;

                for (int sample = 0; sample < size; sample++)
                {
                    sum += matrix[matrixRow + sample] * source[sourceRow + sample];
                }

                // Transposed store: output coefficient i of this row lands in row i of the target,
                // at this row's column.
                target[i * size + column] = (sum + rounding) >> shift;
            }
        }

        /// <summary>
        /// Row pass via an even/odd butterfly decomposition. At each stage the working row is
        /// summed into <c>work[32..]</c> and differenced into <c>work[64..]</c>. The odd outputs
        /// of that stage are dot products against the differences. The sums carry on into the
        /// next stage.
        /// </summary>
        private static void ButterflyRow(int[] source, int sourceRow, int[] target, int column, short[] matrix, int size, int shift, int rounding, int[] work)
        {
            // work[0..size) holds the working row. For size 8 the stages emit rows 1, 3, 5, 7,
            // then rows 2 and 6, then row 4, and row 0 comes from the final sum.
            for (int i = 0; i < size; i++)
            {
                work[i] = source[sourceRow + i];
            }
            int n = size;
            int outStride = 1;

            while (n > 1)
            {
                int half = n >> 1;
                for (int k = 0; k < half; k++)
                {
                    int a = work[k];
                    int b = work[n - 1 - k];
                    work[32 + k] = a + b;
                    work[64 + k] = a - b;
                }

                // The rows emitted here are antisymmetric over the n values being folded. Each
                // pair a, b therefore contributes matrix[k] * (a - b), and only the first half of
                // the row is read.
                for (int index = 1; index < n; index += 2)
                {
                    // outStride maps a stage index to a real matrix row. At the second stage of an
                    // 8x8, indices 1 and 3 become rows 2 and 6.
                    int outputRow = index * outStride;
                    int matrixRow = outputRow * size;
                    int sum = 0;

                    for (int k = 0; k < half; k++)
                    {
                        sum += matrix[matrixRow + k] * work[64 + k];
                    }

                    target[outputRow * size + column] = (sum + rounding) >> shift;
                }

                // The sums are copied down only after every odd output has read the differences.
                // The next stage folds them as a row of length half.
                for (int k = 0; k < half; k++)
                {
                    work[k] = work[32 + k];
                }

                n = half;
                outStride <<= 1;
            }

            // After the last stage, work[0] is the sum of all samples. Row 0 is flat, so its first
            // entry alone gives the DC.
            target[column] = (matrix[0] * work[0] + rounding) >> shift;
        }
        /// <summary>
        /// Estimated cost in bits of coding <paramref name="level"/>'s magnitude.
        /// </summary>
        private static int BitsFor(long level)
        {
            // Rough cost model: level 1 costs 2 bits and level 2 costs 4. From 3 upward it is 5
            // bits plus 2 per binary digit of level - 2, so 3 costs 7 and 6 costs 11.
            if (level <= 0)
            {
                return 0;
            }

            if (level == 1)
            {
                return 2;
            }

            if (level == 2)
            {
                return 4;
            }

            int bits = 5;
            for (long escape = level - 2; escape > 0; escape >>= 1)
            {
                bits += 2;
            }

            return bits;
        }

        /// <summary>
        /// Whether a group's levels are worth coding. <paramref name="keepError"/> is the
        /// group's error with its levels as quantised. <paramref name="zeroError"/> is the error
        /// with them all zeroed. <paramref name="bits"/> is what coding them is estimated to cost.
        /// </summary>
        private static bool WorthCoding(double keepError, double zeroError, int bits, double lambda)
        {
            // A tie keeps the group.
            return zeroError - keepError >= lambda * bits;
        }

        /// <summary>
        /// Quantise a transformed coefficient block in place. Returns whether any non-zero level
        /// remains. Also gives the width and height of the area that holds the non-zero levels.
        /// </summary>
        public static bool Quantise(int[] block, int size, int bitDepth, int qp, out int nonZeroWidth, out int nonZeroHeight)
        {
            // Worked numbers for qp 26, 8 bits, 8x8: qBits is 14 + 4 + 4 = 22 and scale is
            // QuantScale[2] = 20560.
            int log2Size = Log2(size);
            int qBits = 14 + (qp / 6) + (15 - bitDepth - log2Size);
            int scale = QuantScale[qp % 6];
            int deadZone = 171 << (qBits - 9);
            // Errors are measured with one level step equal to 2^qBits, so the multiplier scales
            // by 2^(2*qBits). The rule is then RdoqLambda / 64 squared steps of error per bit,
            // which is 0.21875 at the default of 14.
            double lambda = RdoqLambda <= 0 ? 0d : (double)(1L << qBits) * (1L << qBits) * RdoqLambda / 64.0;

            // lastX and lastY are one past the furthest column and row holding a kept level. A
            // lone level at column 5, row 2 gives width 6 and height 3.
            int lastX = 0, lastY = 0;

            // Work in 4x4 groups: the errors and bit costs are summed over a group, and a
            // group is kept or dropped as a whole.
            for (int by = 0; by < size; by += 4)
            {
                // size must be a multiple of 4, since every group reads a full 4x4.
                for (int bx = 0; bx < size; bx += 4)
                {
                    double keepError = 0d, zeroError = 0d;
                    int bits = 1;
                    bool any = false;

                    for (int sy = 0; sy < 4; sy++)
                    {
                        int row = (by + sy) * size + bx;
                        for (int sx = 0; sx < 4; sx++)
                        {
                            int original = block[row + sx];
                            int magnitude = original < 0 ? -original : original;
                            double weighted = magnitude * (double)scale;
                            // The product is computed in long. With the largest scale, int would
                            // overflow for magnitudes past 81920.
                            long level = ((long)magnitude * scale + deadZone) >> qBits;
                            // Levels are clamped to the 16-bit range. The error below uses the
                            // clamped level, so clipping counts against keeping the group.
                            if (level > short.MaxValue)
                            {
                                level = short.MaxValue;
                            }

                            // The sign is restored after quantising the magnitude, so negatives
                            // round the same way as positives.
                            block[row + sx] = level == 0 ? 0 : (original < 0 ? (int)-level : (int)level);

                            double residual = weighted - level * (double)(1L << qBits);
                            keepError += residual * residual;
                            zeroError += weighted * weighted;
                            if (level != 0)
                            {
                                // The level's own cost plus one bit for its sign.
                                bits += BitsFor(level) + 1;
                                any = true;
                            }
                        }
                    }

                    // Drop the group if its levels cost more to code than the error they
                    // remove, weighted by the Lagrange multiplier per bit.
                    if (any && lambda > 0d && !WorthCoding(keepError, zeroError, bits, lambda))
                    {
                        for (int sy = 0; sy < 4; sy++)
                        {
                            int row = (by + sy) * size + bx;
                            for (int sx = 0; sx < 4; sx++)
                            {
                                block[row + sx] = 0;
                            }
                        }
                        // Clearing the flag keeps a dropped group out of the bounds below.
                        any = false;
                    }

                    if (any)
                    {
                        for (int sy = 0; sy < 4; sy++)
                        {
                            int row = (by + sy) * size + bx;
                            for (int sx = 0; sx < 4; sx++)
                            {
                                if (block[row + sx] != 0)
                                {
                                    if (bx + sx >= lastX)
                                    {
                                        lastX = bx + sx + 1;
                                    }

                                    if (by + sy >= lastY)
                                    {
                                        lastY = by + sy + 1;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            nonZeroWidth = lastX;
            nonZeroHeight = lastY;
            // lastX is non-zero exactly when some level survived.
            return lastX != 0;
        }

        /// <summary>
        /// Rounds up: 8 gives 3, 6 also gives 3, and 1 or less gives 0.
        /// </summary>
        private static int Log2(int value)
        {
            int result = 0;
            while ((1 << result) < value)
            {
                result++;
            }
            return result;
        }
    }
}

using System;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Scaling of transform coefficients (Section 8.6.3), the inverse DCT and DST (Section 8.6.4.2)
    /// and transform skip. Blocks are row-major arrays of size by size values, and the residual
    /// replaces the coefficients in place.
    /// </summary>
    internal static class InverseTransform
    {
        private static readonly int[] LevelScale = { 40, 45, 51, 57, 64, 72 };

        // The DCT entry for the angle a * pi / 64, a from 1 to 31 (the first column of Section
        // 8.6.4.2's matrix, grouped by the power of two in a).
        private static readonly int[] CosineOdd = { 90, 90, 88, 85, 82, 78, 73, 67, 61, 54, 46, 38, 31, 22, 13, 4 };
        private static readonly int[] CosineTwice = { 90, 87, 80, 70, 57, 43, 25, 9 };
        private static readonly int[] CosineFour = { 89, 75, 50, 18 };
        private static readonly int[] CosineEight = { 83, 36 };

        private static readonly short[] Dst4 = { 29, 55, 74, 84, 74, 74, 0, -74, 84, -29, -74, 55, 55, -84, 74, -29 };

        // The DCT matrices for 4, 8, 16 and 32 points.
        private static readonly short[][] Dct = new short[4][];

        static InverseTransform()
        {
            for (int log2 = 2; log2 <= 5; log2++)
            {
                int size = 1 << log2;
                short[] matrix = new short[size * size];
                for (int k = 0; k < size; k++)
                {
                    for (int n = 0; n < size; n++)
                    {
                        // Row k of the N-point matrix is row k * 32 / N of the 32-point one.
                        matrix[k * size + n] = (short)Cosine((k << (5 - log2)) * (2 * n + 1));
                    }
                }
                Dct[log2 - 2] = matrix;
            }
        }

        private static int Cosine(int angle)
        {
            if (angle == 0)
            {
                return 64;
            }
            angle &= 127;
            if (angle > 64)
            {
                angle = 128 - angle;
            }
            int sign = 1;
            if (angle > 32)
            {
                angle = 64 - angle;
                sign = -1;
            }
            int value;
            if ((angle & 1) != 0)
            {
                value = CosineOdd[angle >> 1];
            }
            else if ((angle & 3) != 0)
            {
                value = CosineTwice[angle >> 2];
            }
            else if ((angle & 7) != 0)
            {
                value = CosineFour[angle >> 3];
            }
            else if ((angle & 15) != 0)
            {
                value = CosineEight[angle >> 4];
            }
            else
            {
                value = angle == 16 ? 64 : 0;
            }
            return sign * value;
        }

        /// <summary>The transform matrix, row-major with the basis function as the row.</summary>
        public static short[] GetMatrix(int size, bool dst)
        {
            if (dst)
            {
                return Dst4;
            }
            return Dct[size == 4 ? 0 : (size == 8 ? 1 : (size == 16 ? 2 : 3))];
        }

        /// <summary>
        /// Scales the levels of a block by the quantiser step and the scaling factor of each
        /// position. <paramref name="qp"/> already includes the bit depth offset. Only the first
        /// <paramref name="nzW"/> columns and <paramref name="nzH"/> rows can be non-zero.
        /// </summary>
        public static void Dequantise(int[] c, int size, int bitDepth, int qp, ScalingListData list, bool useScalingList,
            int sizeId, int cIdx, bool extendedPrecision, int nzW, int nzH)
        {
            int log2Range = extendedPrecision ? Math.Max(15, bitDepth + 6) : 15;
            int bdShift = bitDepth + Log2(size) + 10 - log2Range;
            long rounding = 1L << (bdShift - 1);
            int coeffMin = -(1 << log2Range);
            int coeffMax = (1 << log2Range) - 1;
            long scale = (long)LevelScale[qp % 6] << (qp / 6);
            for (int y = 0; y < nzH; y++)
            {
                for (int x = 0; x < nzW; x++)
                {
                    int index = y * size + x;
                    if (c[index] == 0)
                    {
                        continue;
                    }
                    int m = useScalingList ? list.GetFactor(sizeId, cIdx, x, y) : 16;
                    long value = (c[index] * m * scale + rounding) >> bdShift;
                    c[index] = (int)(value < coeffMin ? coeffMin : (value > coeffMax ? coeffMax : value));
                }
            }
        }

        /// <summary>The residual of a transform-skipped block: the scaled values shifted into place.</summary>
        public static void SkipTransform(int[] c, int size, int bitDepth, bool extendedPrecision)
        {
            int bdShift = Math.Max(20 - bitDepth, extendedPrecision ? 11 : 0);
            int tsShift = (extendedPrecision ? Math.Min(5, bdShift - 2) : 5) + Log2(size);
            int rounding = 1 << (bdShift - 1);
            for (int i = 0; i < size * size; i++)
            {
                c[i] = ((c[i] << tsShift) + rounding) >> bdShift;
            }
        }

        /// <summary>
        /// The two-stage inverse transform: columns first, clipped to 16 bits after a shift of 7,
        /// then rows, then the shift back to the sample range.
        /// </summary>
        public static void Transform(int[] c, int size, int bitDepth, bool dst, int[] scratch, int[] accumulator,
            bool extendedPrecision, int nzW, int nzH)
        {
            short[] matrix = GetMatrix(size, dst);
            int log2Range = extendedPrecision ? Math.Max(15, bitDepth + 6) : 15;
            int coeffMin = -(1 << log2Range);
            int coeffMax = (1 << log2Range) - 1;
            int bdShift = Math.Max(20 - bitDepth, extendedPrecision ? 11 : 0);
            if (nzW == 0 || nzH == 0)
            {
                Array.Clear(c, 0, size * size);
                return;
            }

            // Vertical pass over the columns that can be non-zero; the horizontal pass reads no
            // others.
            for (int x = 0; x < nzW; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    int sum = 0;
                    for (int k = 0; k < nzH; k++)
                    {
                        sum += matrix[k * size + y] * c[k * size + x];
                    }
                    int value = (sum + 64) >> 7;
                    scratch[y * size + x] = value < coeffMin ? coeffMin : (value > coeffMax ? coeffMax : value);
                }
            }

            // Horizontal pass, one row at a time.
            int rounding = 1 << (bdShift - 1);
            for (int y = 0; y < size; y++)
            {
                int row = y * size;
                for (int x = 0; x < size; x++)
                {
                    int sum = 0;
                    for (int k = 0; k < nzW; k++)
                    {
                        sum += matrix[k * size + x] * scratch[row + k];
                    }
                    accumulator[x] = sum;
                }
                for (int x = 0; x < size; x++)
                {
                    c[row + x] = (accumulator[x] + rounding) >> bdShift;
                }
            }
        }

        private static int Log2(int size)
        {
            int log2 = 0;
            while ((1 << log2) < size)
            {
                log2++;
            }
            return log2;
        }
    }
}

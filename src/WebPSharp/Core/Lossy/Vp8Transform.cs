using System;

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// The VP8 inverse transforms (RFC 6386 section 14.3): the 4x4 DCT added onto a predicted block,
    /// and the Walsh-Hadamard transform that carries the luma DC values.
    /// </summary>
    internal static class Vp8Transform
    {
        // sqrt(2) * cos(pi / 8) - 1 and sqrt(2) * sin(pi / 8), in 16-bit fixed point.
        private const int CosPi8Sqrt2Minus1 = 20091;
        private const int SinPi8Sqrt2 = 35468;

        /// <summary>Per-thread scratch for the intermediate pass.</summary>
        [ThreadStatic] private static int[] _tmp;

        private static int Clamp255(int v) { return v < 0 ? 0 : (v > 255 ? 255 : v); }

        /// <summary>
        /// Inverse-transforms 16 coefficients (raster order, from offset) and adds the result to the
        /// 4x4 block at dstOffset, clamping each pixel to 0..255.
        /// </summary>
        public static void InverseDctAdd(short[] coeffs, int offset, byte[] dst, int dstOffset, int stride)
        {
            int[] tmp = _tmp ?? (_tmp = new int[16]);
            // Columns first: rows 0..3 of column i are coefficients i, i + 4, i + 8, i + 12.
            for (int i = 0; i < 4; i++)
            {
                int i0 = coeffs[offset + i];
                int i1 = coeffs[offset + 4 + i];
                int i2 = coeffs[offset + 8 + i];
                int i3 = coeffs[offset + 12 + i];
                int a = i0 + i2;
                int b = i0 - i2;
                int c = ((i1 * SinPi8Sqrt2) >> 16) - (i3 + ((i3 * CosPi8Sqrt2Minus1) >> 16));
                int d = (i1 + ((i1 * CosPi8Sqrt2Minus1) >> 16)) + ((i3 * SinPi8Sqrt2) >> 16);
                tmp[i] = a + d;
                tmp[4 + i] = b + c;
                tmp[8 + i] = b - c;
                tmp[12 + i] = a - d;
            }

            // Then rows, with the final rounding and the add onto the prediction.
            for (int r = 0; r < 4; r++)
            {
                int i0 = tmp[r * 4];
                int i1 = tmp[r * 4 + 1];
                int i2 = tmp[r * 4 + 2];
                int i3 = tmp[r * 4 + 3];
                int a = i0 + i2;
                int b = i0 - i2;
                int c = ((i1 * SinPi8Sqrt2) >> 16) - (i3 + ((i3 * CosPi8Sqrt2Minus1) >> 16));
                int d = (i1 + ((i1 * CosPi8Sqrt2Minus1) >> 16)) + ((i3 * SinPi8Sqrt2) >> 16);
                int p = dstOffset + r * stride;
                dst[p] = (byte)Clamp255(dst[p] + ((a + d + 4) >> 3));
                dst[p + 1] = (byte)Clamp255(dst[p + 1] + ((b + c + 4) >> 3));
                dst[p + 2] = (byte)Clamp255(dst[p + 2] + ((b - c + 4) >> 3));
                dst[p + 3] = (byte)Clamp255(dst[p + 3] + ((a - d + 4) >> 3));
            }
        }

        /// <summary>
        /// The inverse DCT of a block whose only non-zero coefficient is the DC: every pixel gets
        /// (dc + 4) &gt;&gt; 3, as the full transform would give.
        /// </summary>
        public static void InverseDctAddDcOnly(short dc, byte[] dst, int dstOffset, int stride)
        {
            int add = (dc + 4) >> 3;
            for (int r = 0; r < 4; r++)
            {
                int p = dstOffset + r * stride;
                for (int i = 0; i < 4; i++)
                    dst[p + i] = (byte)Clamp255(dst[p + i] + add);
            }
        }

        /// <summary>
        /// Inverse Walsh-Hadamard transform of the 16 second-order coefficients (raster order);
        /// output[i] is the DC coefficient of luma block i.
        /// </summary>
        public static void InverseWalshHadamardToArray(short[] input, short[] output)
        {
            int[] tmp = _tmp ?? (_tmp = new int[16]);
            for (int i = 0; i < 4; i++)
            {
                int a = input[i] + input[12 + i];
                int b = input[4 + i] + input[8 + i];
                int c = input[4 + i] - input[8 + i];
                int d = input[i] - input[12 + i];
                tmp[i] = a + b;
                tmp[4 + i] = c + d;
                tmp[8 + i] = a - b;
                tmp[12 + i] = d - c;
            }

            for (int r = 0; r < 4; r++)
            {
                int a = tmp[r * 4] + tmp[r * 4 + 3];
                int b = tmp[r * 4 + 1] + tmp[r * 4 + 2];
                int c = tmp[r * 4 + 1] - tmp[r * 4 + 2];
                int d = tmp[r * 4] - tmp[r * 4 + 3];
                output[r * 4] = (short)((a + b + 3) >> 3);
                output[r * 4 + 1] = (short)((c + d + 3) >> 3);
                output[r * 4 + 2] = (short)((a - b + 3) >> 3);
                output[r * 4 + 3] = (short)((d - c + 3) >> 3);
            }
        }
    }
}

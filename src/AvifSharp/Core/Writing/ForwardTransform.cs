using System;

using AvifSharp.Core.Av1;

namespace AvifSharp.Core.Writing
{
    /// <summary>
    /// The forward 2-D transforms, the exact inverse of the decoder's dequantised path: each 1-D
    /// kernel is taken from the decoder's own inverse kernel (probed once with unit inputs), and
    /// its inverse is applied in floating point with the decoder's intermediate scalings undone,
    /// so that dequantising the result and running Transform2D gives the residual back.
    /// </summary>
    internal static class ForwardTransform
    {
        /// <summary>Amplitude of the unit inputs the inverse kernels are probed with.</summary>
        private const int ProbeAmplitude = 1 << 14;

        /// <summary>Forward matrices [1-D type][log2 size - 2], each [frequency, sample].</summary>
        private static readonly double[][][,] Kernels = BuildKernels();

        /// <summary>
        /// <paramref name="residual"/> is row-major with the transform width as stride;
        /// <paramref name="coefficients"/> receives the column-major layout the decoder reads
        /// (stride min(32, height)), with the frequencies beyond 32 of a 64-point size dropped.
        /// </summary>
        public static void Apply(int[] residual, TxSize txSize, TxType txType, int bitDepth, int[] coefficients)
        {
            int widthLog2 = Av1Geometry.TxSizeWideLog2[(int)txSize];
            int heightLog2 = Av1Geometry.TxSizeHighLog2[(int)txSize];
            int width = 1 << widthLog2;
            int height = 1 << heightLog2;
            double[,] rowKernel = Kernel(Av1Constants.HorizontalTx(txType), widthLog2);
            double[,] columnKernel = Kernel(Av1Constants.VerticalTx(txType), heightLog2);
            bool flipRows, flipColumns;
            GetFlip(txType, out flipRows, out flipColumns);

            // The decoder scales a 2:1 row input by 1/sqrt(2), shifts the row outputs right by
            // RowShift and the column outputs by 4; the forward side multiplies all of that back.
            int rowShift = RowShift(txSize);
            double scale = (1 << (rowShift + 4)) * (Math.Abs(widthLog2 - heightLog2) == 1 ? Math.Sqrt(2) : 1.0);

            int keepWidth = Math.Min(32, width);
            int keepHeight = Math.Min(32, height);
            var rows = new double[height, keepWidth];
            for (int y = 0; y < height; y++)
            {
                int source = (flipRows ? height - 1 - y : y) * width;
                for (int u = 0; u < keepWidth; u++)
                {
                    double sum = 0;
                    for (int x = 0; x < width; x++)
                    {
                        sum += rowKernel[u, x] * residual[source + (flipColumns ? width - 1 - x : x)];
                    }
                    rows[y, u] = sum;
                }
            }

            for (int u = 0; u < keepWidth; u++)
            {
                for (int v = 0; v < keepHeight; v++)
                {
                    double sum = 0;
                    for (int y = 0; y < height; y++)
                    {
                        sum += columnKernel[v, y] * rows[y, u];
                    }
                    coefficients[u * keepHeight + v] = (int)Math.Round(sum * scale);
                }
            }
        }

        /// <summary>Whether this transform has a forward kernel here: every AV1 kernel does except
        /// the 64-point ones other than the DCT.</summary>
        public static bool IsAccurate(TxSize txSize, TxType txType, int bitDepth)
        {
            int widthLog2 = Av1Geometry.TxSizeWideLog2[(int)txSize];
            int heightLog2 = Av1Geometry.TxSizeHighLog2[(int)txSize];
            return Kernel(Av1Constants.HorizontalTx(txType), widthLog2) != null
                && Kernel(Av1Constants.VerticalTx(txType), heightLog2) != null;
        }

        private static double[,] Kernel(Tx1dType type, int log2Size)
        {
            int index = type == Tx1dType.Dct ? 0 : type == Tx1dType.Identity ? 2 : 1;
            double[][,] sizes = Kernels[index];
            return log2Size - 2 < sizes.Length ? sizes[log2Size - 2] : null;
        }

        private static double[][][,] BuildKernels()
        {
            var dct = new double[5][,];
            var adst = new double[3][,];
            var identity = new double[4][,];
            for (int log2 = 2; log2 <= 6; log2++)
            {
                int size = 1 << log2;
                dct[log2 - 2] = Invert(Probe(size, (input, output) =>
                {
                    switch (size)
                    {
                        case 4: Av1InverseTransforms.InverseDct4(input, output, 30); break;
                        case 8: Av1InverseTransforms.InverseDct8(input, output, 30); break;
                        case 16: Av1InverseTransforms.InverseDct16(input, output, 30); break;
                        case 32: Av1InverseTransforms.InverseDct32(input, output, 30); break;
                        default: Av1InverseTransforms.InverseDct64(input, output, 30); break;
                    }
                }));
                if (log2 <= 5)
                {
                    identity[log2 - 2] = Invert(Probe(size, (input, output) => Av1InverseTransforms.InverseIdentity(input, output, size, 30)));
                }
            }

            adst[0] = Invert(Adst4Matrix());
            adst[1] = Invert(Probe(8, (input, output) => Av1InverseTransforms.InverseAdst8(input, output, 30)));
            adst[2] = Invert(Probe(16, (input, output) => Av1InverseTransforms.InverseAdst16(input, output, 30)));
            return new[] { dct, adst, identity };
        }

        /// <summary>The inverse kernel as a matrix [sample, frequency], from one unit input per
        /// frequency.</summary>
        private static double[,] Probe(int size, Action<int[], int[]> inverse)
        {
            var matrix = new double[size, size];
            var input = new int[size];
            var output = new int[size];
            for (int k = 0; k < size; k++)
            {
                Array.Clear(input, 0, size);
                input[k] = ProbeAmplitude;
                inverse(input, output);
                for (int n = 0; n < size; n++)
                {
                    matrix[n, k] = output[n] / (double)ProbeAmplitude;
                }
            }
            return matrix;
        }

        /// <summary>The 4-point inverse ADST as Transform2D computes it from the sinpi factors.</summary>
        private static double[,] Adst4Matrix()
        {
            int[] s = Av1InverseTransforms.SinpiTable;
            var m = new double[,]
            {
                { s[1], s[3], s[4], s[2] },
                { s[2], s[3], -s[1], -s[4] },
                { s[3], 0, -s[3], s[3] },
                { s[1] + s[2], -s[3], s[4] - s[1], s[2] - s[4] },
            };
            for (int n = 0; n < 4; n++)
            {
                for (int k = 0; k < 4; k++)
                {
                    m[n, k] /= 4096.0;
                }
            }
            return m;
        }

        /// <summary>The inverse kernels have orthogonal columns, so the forward matrix is the
        /// transpose with each row divided by that column's squared length.</summary>
        private static double[,] Invert(double[,] inverse)
        {
            int size = inverse.GetLength(0);
            var forward = new double[size, size];
            for (int k = 0; k < size; k++)
            {
                double norm = 0;
                for (int n = 0; n < size; n++)
                {
                    norm += inverse[n, k] * inverse[n, k];
                }
                for (int n = 0; n < size; n++)
                {
                    forward[k, n] = inverse[n, k] / norm;
                }
            }
            return forward;
        }

        /// <summary>Transform2D's row-pass shift for each size, in TxSize order.</summary>
        private static int RowShift(TxSize txSize)
        {
            switch (txSize)
            {
                case TxSize.Tx4x4: case TxSize.Tx4x8: case TxSize.Tx8x4: return 0;
                case TxSize.Tx8x8: case TxSize.Tx8x16: case TxSize.Tx16x8: case TxSize.Tx16x32: case TxSize.Tx32x16:
                case TxSize.Tx32x64: case TxSize.Tx64x32: case TxSize.Tx4x16: case TxSize.Tx16x4: return 1;
                default: return 2;
            }
        }

        /// <summary>The flips Transform2D applies: FlipADST mirrors the output of its pass.</summary>
        private static void GetFlip(TxType txType, out bool vertical, out bool horizontal)
        {
            vertical = txType == TxType.FlipadstDct || txType == TxType.FlipadstAdst || txType == TxType.VFlipadst || txType == TxType.FlipadstFlipadst;
            horizontal = txType == TxType.DctFlipadst || txType == TxType.AdstFlipadst || txType == TxType.HFlipadst || txType == TxType.FlipadstFlipadst;
        }
    }
}

/*
 * Holds the two in-place forward transforms of the lossy path. Both are separable integer passes
 * over a 16-element row-major block: rows go into an int scratch array, then columns are read from
 * it and written back as shorts.
 */
namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Forward transforms of the VP8 lossy codec: the 4x4 DCT that codes each residual block,
    /// and the second-order Walsh-Hadamard transform that compacts the sixteen DCT DC values.
    /// </summary>
    internal static class ForwardTransform
    {
        /// <summary>In-place 4x4 forward DCT (row pass, then column pass).</summary>
        public static void Dct(short[] block)
        {
            var temp = new int[16];

            for (var row = 0; row < 4; row++)
            {
                var offset = row * 4;
                // Butterfly over outer and inner samples: a and d combine samples 0 and 3, b and c
                // combine samples 1 and 2. Even outputs come from sums and odd ones from the
                // differences weighted by the two fixed multipliers.
                var a = block[offset] + block[offset + 3];
                var b = block[offset + 1] + block[offset + 2];
                var c = block[offset + 1] - block[offset + 2];
                var d = block[offset] - block[offset + 3];

                temp[offset + 0] = (a + b) * 8;
                temp[offset + 1] = (c * 2217 + d * 5352 + 1812) >> 9;
                temp[offset + 2] = (a - b) * 8;
                temp[offset + 3] = (d * 2217 - c * 5352 + 937) >> 9;
            }

            for (var column = 0; column < 4; column++)
            {
                var a = temp[column] + temp[12 + column];
                var b = temp[4 + column] + temp[8 + column];
                var c = temp[4 + column] - temp[8 + column];
                var d = temp[column] - temp[12 + column];

                // The column pass rescales the row pass: a flat block of value v gives a row DC of
                // 32v and a column DC of (128v + 7) >> 4 = 8v.
                block[column] = (short)((a + b + 7) >> 4);
                // On top of the rounded shift, one is added to this output whenever d is non-zero.
                block[4 + column] = (short)(((c * 2217 + d * 5352 + 12000) >> 16) + (d != 0 ? 1 : 0));
                block[8 + column] = (short)((a - b + 7) >> 4);
                block[12 + column] = (short)((d * 2217 - c * 5352 + 51000) >> 16);
            }
        }

        /// <summary>In-place forward second-order transform.</summary>
        public static void WalshHadamard(short[] block)
        {
            var temp = new int[16];

            for (var row = 0; row < 4; row++)
            {
                var offset = row * 4;
                // Unlike the DCT, the pairs here are elements 0/2 and 1/3, and there are no
                // multipliers, only sums and differences.
                var a = block[offset + 0] + block[offset + 2];
                var b = block[offset + 1] + block[offset + 3];
                var c = block[offset + 1] - block[offset + 3];
                var d = block[offset + 0] - block[offset + 2];

                temp[offset + 0] = a + b;
                temp[offset + 1] = d + c;
                temp[offset + 2] = d - c;
                temp[offset + 3] = a - b;
            }

            for (var column = 0; column < 4; column++)
            {
                var a = temp[column] + temp[8 + column];
                var b = temp[4 + column] + temp[12 + column];
                var c = temp[4 + column] - temp[12 + column];
                var d = temp[column] - temp[8 + column];

                // Only the column pass scales, halving with an arithmetic shift that rounds toward
                // negative infinity. Sixteen values of 10 give 40 in column 0 of each row, then
                // (80 + 80) >> 1 = 80 at index 0 and zero elsewhere.
                block[column] = (short)((a + b) >> 1);
                block[4 + column] = (short)((d + c) >> 1);
                block[8 + column] = (short)((d - c) >> 1);
                block[12 + column] = (short)((a - b) >> 1);
            }
        }
    }
}

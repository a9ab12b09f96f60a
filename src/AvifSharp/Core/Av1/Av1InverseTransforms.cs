/*
 * Computes the AV1 one-dimensional inverse DCT, ADST and identity transforms on integer
 * coefficients. Each DCT or ADST entry point copies its input into a per-thread 64-entry working
 * array and runs a fixed sequence of butterfly rotations (B) and clamped sum and difference steps
 * (H) on it in place. It then copies the first size entries to the output. The DCT handles every
 * size in one routine whose stages are switched on by the log2 size, while the two ADSTs wrap
 * their butterflies in an input and an output permutation. Results live in the shared array only
 * until the next call on the same thread, which is why each transform copies them out before
 * returning.
 */
using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// The 1-D inverse transforms of AV1 (spec 7.13.2): DCT of 4 to 64 points, ADST of 8 and 16
    /// points and the identity scalings. Each works on a copy of its input in the array T of the
    /// spec, built from the butterfly rotations B and the clamped Hadamard steps H.
    /// </summary>
    internal static class Av1InverseTransforms
    {
        /// <summary>The sine factors of the 4-point ADST, indexed 1 to 4 (SINPI_1_9 to SINPI_4_9).</summary>
        public static readonly int[] SinpiTable = { 0, 1321, 2482, 3344, 3803 };

        /// <summary>
        /// Cosine factors for angles 0 to 64 in steps of pi/128, with index 0 equal to 4096, the
        /// 1.0 that B's Round2 by 12 bits removes again; Cos128 folds every other angle onto these
        /// 65 entries with the right sign.
        /// </summary>
        private static readonly int[] Cos128Lookup =
        {
            4096, 4095, 4091, 4085, 4076, 4065, 4052, 4036,
            4017, 3996, 3973, 3948, 3920, 3889, 3857, 3822,
            3784, 3745, 3703, 3659, 3612, 3564, 3513, 3461,
            3406, 3349, 3290, 3229, 3166, 3102, 3035, 2967,
            2896, 2824, 2751, 2675, 2598, 2520, 2440, 2359,
            2276, 2191, 2106, 2019, 1931, 1842, 1751, 1660,
            1567, 1474, 1380, 1285, 1189, 1092, 995, 897,
            799, 700, 601, 501, 401, 301, 201, 101, 0
        };

        /// <summary>
        /// Per-thread working array T, sized for the largest 64-point transform; Load fills it and
        /// every stage then updates it in place.
        /// </summary>
        [ThreadStatic] private static int[] _t;
        /// <summary>
        /// Per-thread scratch for the permutations, kept apart from _t so a permutation can read
        /// the old order while writing the new one into _t.
        /// </summary>
        [ThreadStatic] private static int[] _copy;

        /// <summary>
        /// Each DCT entry point passes log2 of its size, so InverseDct4 runs Dct with n = 2 and
        /// InverseDct64 with n = 6; range is the bit width that every H step clamps its results to.
        /// </summary>
        public static void InverseDct4(int[] input, int[] output, int range) { Dct(input, output, 2, range); }
        public static void InverseDct8(int[] input, int[] output, int range) { Dct(input, output, 3, range); }
        public static void InverseDct16(int[] input, int[] output, int range) { Dct(input, output, 4, range); }
        public static void InverseDct32(int[] input, int[] output, int range) { Dct(input, output, 5, range); }
        public static void InverseDct64(int[] input, int[] output, int range) { Dct(input, output, 6, range); }

        public static void InverseAdst8(int[] input, int[] output, int range)
        {
            // Load copies the input before any stage runs, so output may be the same array as
            // input.
            int[] t = Load(input, 8);
            AdstInputPermutation(t, 3);
            // First rotation stage pairs neighbours (0,1), (2,3), (4,5), (6,7) with angles 60, 44,
            // 28 and 12, each result exchanged.
            for (int i = 0; i < 4; i++) B(t, 2 * i, 2 * i + 1, 60 - 16 * i, true);
            // T[i] takes T[i] + T[i+4] and T[i+4] the difference, both clamped to range bits.
            for (int i = 0; i < 4; i++) H(t, i, 4 + i, false, range);
            for (int i = 0; i < 2; i++) B(t, 4 + 3 * i, 5 + i, 48 - 32 * i, true);
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++) H(t, 4 * j + i, 2 + 4 * j + i, false, range);
            for (int i = 0; i < 2; i++) B(t, 2 + 4 * i, 3 + 4 * i, 32, true);
            AdstOutputPermutation(t, 3);
            Array.Copy(t, output, 8);
        }

        public static void InverseAdst16(int[] input, int[] output, int range)
        {
            int[] t = Load(input, 16);
            AdstInputPermutation(t, 4);
            // Same stage pattern as the 8-point ADST with one more level; the first rotation
            // angles step down by 8, from 62 to 6, over the eight neighbour pairs.
            for (int i = 0; i < 8; i++) B(t, 2 * i, 2 * i + 1, 62 - 8 * i, true);
            for (int i = 0; i < 8; i++) H(t, i, 8 + i, false, range);
            for (int i = 0; i < 2; i++)
            {
                B(t, 8 + 2 * i, 9 + 2 * i, 56 - 32 * i, true);
                B(t, 13 + 2 * i, 12 + 2 * i, 8 + 32 * i, true);
            }
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 2; j++) H(t, 8 * j + i, 4 + 8 * j + i, false, range);
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++) B(t, 4 + 8 * j + 3 * i, 5 + 8 * j + i, 48 - 32 * i, true);
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 4; j++) H(t, 4 * j + i, 2 + 4 * j + i, false, range);
            for (int i = 0; i < 4; i++) B(t, 2 + 4 * i, 3 + 4 * i, 32, true);
            AdstOutputPermutation(t, 4);
            Array.Copy(t, output, 16);
        }

        /// <summary>
        /// The identity transform of 4 to 32 points: a scaling by sqrt(2), 2, 2·sqrt(2) or 4.
        /// </summary>
        public static void InverseIdentity(int[] input, int[] output, int size, int range)
        {
            // Each input[i] is read before output[i] is written, so the transform also works in
            // place. 5793 and 11586 are sqrt(2) and 2·sqrt(2) scaled by 4096: for size 4 an input
            // of 100 gives Round2(579300, 12) = 141; size 8 doubles, and any size other than 4, 8
            // or 16 is multiplied by 4.
            for (int i = 0; i < size; i++)
            {
                // Widened to long so that value * 11586 cannot overflow int before the shift.
                long value = input[i];
                switch (size)
                {
                    case 4: output[i] = (int)Round2(value * 5793, 12); break;
                    case 8: output[i] = (int)(value * 2); break;
                    case 16: output[i] = (int)Round2(value * 11586, 12); break;
                    default: output[i] = (int)(value * 4); break;
                }
            }
        }

        /// <summary>
        /// n is log2 of the size (2 to 6) and r the bit width of the H clamps.
        /// </summary>
        private static void Dct(int[] input, int[] output, int n, int r)
        {
            int size = 1 << n;
            int[] t = Load(input, size);
            // The input is first put in bit-reversed order.
            int[] copy = Copy(t, size);
            // Bit reversal over n bits: for n = 3, t[1] takes copy[4] and t[6] takes copy[3].
            for (int i = 0; i < size; i++) t[i] = copy[Brev(n, i)];

            // Stages come in one fixed order shared by all sizes, and each condition enables only
            // the steps that exist at the current size; a 4-point DCT runs just the two
            // unconditional steps. The order must be kept, because every step overwrites T in
            // place and later steps read those results.
            if (n == 6) for (int i = 0; i < 16; i++) B(t, 32 + i, 63 - i, 63 - 4 * Brev(4, i), false);
            if (n >= 5) for (int i = 0; i < 8; i++) B(t, 16 + i, 31 - i, 6 + (Brev(3, 7 - i) << 3), false);
            if (n == 6) for (int i = 0; i < 16; i++) H(t, 32 + i * 2, 33 + i * 2, (i & 1) != 0, r);
            if (n >= 4) for (int i = 0; i < 4; i++) B(t, 8 + i, 15 - i, 12 + (Brev(2, 3 - i) << 4), false);
            if (n >= 5) for (int i = 0; i < 8; i++) H(t, 16 + 2 * i, 17 + 2 * i, (i & 1) != 0, r);
            if (n == 6)
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 2; j++) B(t, 62 - i * 4 - j, 33 + i * 4 + j, 60 - 16 * Brev(2, i) + 64 * j, true);
            if (n >= 3) for (int i = 0; i < 2; i++) B(t, 4 + i, 7 - i, 56 - 32 * i, false);
            if (n >= 4) for (int i = 0; i < 4; i++) H(t, 8 + 2 * i, 9 + 2 * i, (i & 1) != 0, r);
            if (n >= 5)
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 2; j++) B(t, 30 - 4 * i - j, 17 + 4 * i + j, 24 + (j << 6) + ((1 - i) << 5), true);
            if (n == 6)
                for (int i = 0; i < 8; i++)
                    for (int j = 0; j < 2; j++) H(t, 32 + i * 4 + j, 35 + i * 4 - j, (i & 1) != 0, r);
            // Always run: pair (0,1) rotated by 32 with its outputs exchanged, pair (2,3) by 48
            // without.
            for (int i = 0; i < 2; i++) B(t, 2 * i, 2 * i + 1, 32 + 16 * i, i == 0);
            if (n >= 3) for (int i = 0; i < 2; i++) H(t, 4 + 2 * i, 5 + 2 * i, i != 0, r);
            if (n >= 4) for (int i = 0; i < 2; i++) B(t, 14 - i, 9 + i, 48 + 64 * i, true);
            if (n >= 5)
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 2; j++) H(t, 16 + 4 * i + j, 19 + 4 * i - j, (i & 1) != 0, r);
            if (n == 6)
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 4; j++) B(t, 61 - i * 8 - j, 34 + i * 8 + j, 56 - i * 32 + (j >> 1) * 64, true);
            // Always run: T[0] with T[3] and T[1] with T[2] become clamped sums and differences.
            for (int i = 0; i < 2; i++) H(t, i, 3 - i, false, r);
            if (n >= 3) B(t, 6, 5, 32, true);
            if (n >= 4)
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 2; j++) H(t, 8 + 4 * i + j, 11 + 4 * i - j, i != 0, r);
            if (n >= 5) for (int i = 0; i < 4; i++) B(t, 29 - i, 18 + i, 48 + (i >> 1) * 64, true);
            if (n == 6)
                for (int i = 0; i < 4; i++)
                    for (int j = 0; j < 4; j++) H(t, 32 + 8 * i + j, 39 + 8 * i - j, (i & 1) != 0, r);
            if (n >= 3) for (int i = 0; i < 4; i++) H(t, i, 7 - i, false, r);
            if (n >= 4) for (int i = 0; i < 2; i++) B(t, 13 - i, 10 + i, 32, true);
            if (n >= 5)
                for (int i = 0; i < 2; i++)
                    for (int j = 0; j < 4; j++) H(t, 16 + i * 8 + j, 23 + i * 8 - j, i != 0, r);
            if (n == 6) for (int i = 0; i < 8; i++) B(t, 59 - i, 36 + i, i < 4 ? 48 : 112, true);
            if (n >= 4) for (int i = 0; i < 8; i++) H(t, i, 15 - i, false, r);
            if (n >= 5) for (int i = 0; i < 4; i++) B(t, 27 - i, 20 + i, 32, true);
            if (n == 6)
            {
                for (int i = 0; i < 8; i++)
                {
                    H(t, 32 + i, 47 - i, false, r);
                    H(t, 48 + i, 63 - i, true, r);
                }
            }
            if (n >= 5) for (int i = 0; i < 16; i++) H(t, i, 31 - i, false, r);
            if (n == 6) for (int i = 0; i < 8; i++) B(t, 55 - i, 40 + i, 32, true);
            // Final 64-point step: T[i] and T[63 - i] become their clamped sum and difference.
            if (n == 6) for (int i = 0; i < 32; i++) H(t, i, 63 - i, false, r);

            Array.Copy(t, output, size);
        }

        private static void AdstInputPermutation(int[] t, int n)
        {
            int n0 = 1 << n;
            int[] copy = Copy(t, n0);
            for (int i = 0; i < n0; i++)
            {
                // Odd positions take the entry before them and even positions count down from the
                // end: for n = 3 the new order is copy[7, 0, 5, 2, 3, 4, 1, 6].
                int index = (i & 1) != 0 ? i - 1 : n0 - i - 1;
                t[i] = copy[index];
            }
        }

        private static void AdstOutputPermutation(int[] t, int n)
        {
            int n0 = 1 << n;
            int[] copy = Copy(t, n0);
            for (int i = 0; i < n0; i++)
            {
                // Builds a four-bit index from i by XOR of neighbouring bits, in reversed bit
                // order, then shifts off the bits a smaller size does not have; for n = 3 the top
                // bit a is always 0. Example for n = 3: i = 1 reads copy[4] and i = 2 reads
                // copy[6].
                int a = (i >> 3) & 1;
                int b = ((i >> 2) & 1) ^ ((i >> 3) & 1);
                int c = ((i >> 1) & 1) ^ ((i >> 2) & 1);
                int d = (i & 1) ^ ((i >> 1) & 1);
                int index = ((d << 3) | (c << 2) | (b << 1) | a) >> (4 - n);
                // Every odd output is negated.
                t[i] = (i & 1) != 0 ? -copy[index] : copy[index];
            }
        }

        /// <summary>Butterfly rotation of T[a] and T[b] by angle·pi/128, then an exchange when flip is set.</summary>
        private static void B(int[] t, int a, int b, int angle, bool flip)
        {
            // Cos128(angle - 64) supplies the sine, since cos(x - pi/2) = sin x; for angle 32 both
            // factors are 2896.
            long cos = Cos128(angle);
            long sin = Cos128(angle - 64);
            // t[a] is promoted to long by the long factor, so the products are formed in 64 bits.
            long x = t[a] * cos - t[b] * sin;
            long y = t[a] * sin + t[b] * cos;
            int ra = (int)Round2(x, 12);
            int rb = (int)Round2(y, 12);
            if (flip)
            {
                t[a] = rb;
                t[b] = ra;
            }
            else
            {
                t[a] = ra;
                t[b] = rb;
            }
        }

        /// <summary>Hadamard step with the sum and difference clamped to r bits; flip swaps the roles of a and b.</summary>
        private static void H(int[] t, int a, int b, bool flip, int r)
        {
            // With flip set, T[b] receives the sum and T[a] the difference.
            if (flip)
            {
                int swap = a;
                a = b;
                b = swap;
            }
            long x = t[a];
            long y = t[b];
            // For r = 16 the results are bounded to -32768..32767.
            long low = -(1L << (r - 1));
            long high = (1L << (r - 1)) - 1;
            t[a] = (int)Math.Max(low, Math.Min(high, x + y));
            t[b] = (int)Math.Max(low, Math.Min(high, x - y));
        }

        private static int Cos128(int angle)
        {
            // The & 255 also wraps negative angles: -32 becomes 224, which the last case maps to
            // entry 32, and 96 falls in the second case and gives -2896.
            int angle2 = angle & 255;
            if (angle2 <= 64) return Cos128Lookup[angle2];
            if (angle2 <= 128) return -Cos128Lookup[128 - angle2];
            if (angle2 <= 192) return -Cos128Lookup[angle2 - 128];
            return Cos128Lookup[256 - angle2];
        }

        private static int Brev(int numBits, int x)
        {
            int result = 0;
            for (int i = 0; i < numBits; i++)
            {
                // Moves bit i to position numBits - 1 - i: Brev(3, 6) turns 110 into 011, which is
                // 3.
                result |= ((x >> i) & 1) << (numBits - 1 - i);
            }
            return result;
        }

        private static long Round2(long x, int n)
        {
            // Adds half before shifting to round to nearest; the arithmetic shift floors, so
            // Round2(6144, 12) = 2, Round2(-2048, 12) = 0 and Round2(-2049, 12) = -1.
            return (x + (1L << (n - 1))) >> n;
        }

        private static int[] Load(int[] input, int size)
        {
            int[] t = _t;
            if (t == null)
            {
                // Allocated once per thread on first use and reused by every later call on that
                // thread.
                t = _t = new int[64];
            }
            Array.Copy(input, t, size);
            return t;
        }

        private static int[] Copy(int[] t, int size)
        {
            int[] copy = _copy;
            if (copy == null)
            {
                copy = _copy = new int[64];
            }
            Array.Copy(t, copy, size);
            return copy;
        }
    }
}

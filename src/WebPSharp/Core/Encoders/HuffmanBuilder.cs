using System;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// A Huffman code for one symbol alphabet, with the canonical codes that <see cref="LosslessBitWriter"/>
    /// emits and the lengths the decoder will rebuild from it.
    /// </summary>
    internal sealed class HuffmanCode
    {
        /// <summary>Code length per symbol; zero means the symbol is not transmitted.</summary>
        public int[] Lengths;

        /// <summary>Canonical code per symbol, valid only where the length is non-zero.</summary>
        public int[] Codes;

        /// <summary>
        /// Number of symbols with positive frequency; zero for an all-zero histogram.
        /// </summary>
        public int UsedSymbols;

        /// <summary>Only meaningful when <see cref="UsedSymbols"/> is one; <c>-1</c> otherwise.</summary>
        public int SingleSymbol;

        /// <summary>
        /// Longest emitted code. A single-symbol code is stored in zero bits, so this is zero
        /// there even though the declared length is one.
        /// </summary>
        public int MaxLength;

        /// <summary>Total bits the code costs for the given symbol frequencies.</summary>
        public long CostFor(int[] frequencies)
        {
            long bits = 0;
            for (var symbol = 0; symbol < frequencies.Length; symbol++)
                bits += (long)frequencies[symbol] * Lengths[symbol];
            return bits;
        }
    }

    /// <summary>
    /// Builds canonical Huffman codes from symbol frequencies.
    /// <para>
    /// A plain Huffman tree is built first; while its longest code exceeds <c>maxLength</c>,
    /// the frequencies are halved and the tree rebuilt.
    /// </para>
    /// </summary>
    internal static class HuffmanBuilder
    {
        /// <summary>WebP code lengths are capped at fifteen bits.</summary>
        public const int MaxCodeLength = 15;

        public static HuffmanCode Build(int[] frequencies)
        {
            return Build(frequencies, MaxCodeLength);
        }

        public static HuffmanCode Build(int[] frequencies, int maxLength)
        {
            if (frequencies == null) throw new ArgumentNullException("frequencies");

            var used = 0;
            var single = -1;
            for (var symbol = 0; symbol < frequencies.Length; symbol++)
            {
                // Negative frequencies count as unused.
                if (frequencies[symbol] <= 0) continue;
                used++;
                single = symbol;
            }

            var code = new HuffmanCode
            {
                Lengths = new int[frequencies.Length],
                Codes = new int[frequencies.Length],
                UsedSymbols = used,
                SingleSymbol = used == 1 ? single : -1
            };

            if (used == 0)
                return code;

            if (used == 1)
            {
                // A lone symbol needs no bits.
                code.MaxLength = 0;
                return code;
            }

            var lengths = BuildLengths(frequencies, maxLength);
            code.Lengths = lengths;

            var longest = 0;
            for (var symbol = 0; symbol < lengths.Length; symbol++)
            {
                if (lengths[symbol] > longest)
                    longest = lengths[symbol];
            }
            code.MaxLength = longest;

            AssignCanonicalCodes(lengths, longest, code.Codes);
            return code;
        }

        /// <summary>
        /// Code lengths no longer than <c>maxLength</c> where the weights allow it.
        /// Symbols with zero frequency get length zero and are not transmitted.
        /// </summary>
        private static int[] BuildLengths(int[] frequencies, int maxLength)
        {
            // Halving the weights flattens the tree; stop once the limit is met or nothing
            // can be halved any further.
            var weights = (int[])frequencies.Clone();
            for (; ; )
            {
                var lengths = PackageMergeFree(weights);
                var longest = 0;
                for (var symbol = 0; symbol < lengths.Length; symbol++)
                {
                    if (lengths[symbol] > longest)
                        longest = lengths[symbol];
                }
                if (longest <= maxLength)
                    return lengths;

                var flattened = false;
                for (var symbol = 0; symbol < weights.Length; symbol++)
                {
                    // Weights of one are never reduced, so a histogram of only ones ends the loop
                    // with whatever lengths it has, possibly above maxLength.
                    if (weights[symbol] <= 1) continue;
                    weights[symbol] >>= 1;
                    if (weights[symbol] < 1) weights[symbol] = 1;
                    flattened = true;
                }
                if (!flattened)
                    return lengths;
            }
        }

        /// <summary>Huffman code lengths without any length limit.</summary>
        private static int[] PackageMergeFree(int[] frequencies)
        {
            var n = frequencies.Length;
            var lengths = new int[n];

            var used = 0;
            for (var symbol = 0; symbol < n; symbol++)
            {
                if (frequencies[symbol] > 0) used++;
            }
            if (used == 0)
                return lengths;
            if (used == 1)
            {
                for (var symbol = 0; symbol < n; symbol++)
                {
                    if (frequencies[symbol] > 0) lengths[symbol] = 1;
                }
                return lengths;
            }

            // Node storage for the bottom-up merge: slot i < used is a leaf, the rest are the
            // parents created by merging. Each node records its weight and its two inputs;
            // isLeaf marks the nodes still available for merging.
            var capacity = 2 * used;
            var weight = new long[capacity];
            var left = new int[capacity];
            var right = new int[capacity];
            var isLeaf = new bool[capacity];
            var symbolOf = new int[capacity];

            var count = 0;
            for (var symbol = 0; symbol < n; symbol++)
            {
                if (frequencies[symbol] <= 0) continue;
                weight[count] = frequencies[symbol];
                left[count] = -1;
                right[count] = -1;
                isLeaf[count] = true;
                symbolOf[count] = symbol;
                count++;
            }

            // Pair the two cheapest available nodes at every step.
            for (var active = used; active > 1; active--)
            {
                var first = -1;
                var second = -1;
                for (var i = 0; i < count; i++)
                {
                    if (!isLeaf[i]) continue;
                    // Ties keep the lower index, so results are deterministic for equal weights.
                    if (first < 0 || weight[i] < weight[first]) { second = first; first = i; }
                    else if (second < 0 || weight[i] < weight[second]) { second = i; }
                }

                var parent = count++;
                weight[parent] = weight[first] + weight[second];
                left[parent] = first;
                right[parent] = second;
                isLeaf[parent] = true;
                isLeaf[first] = false;
                isLeaf[second] = false;
            }

            AssignDepths(count - 1, left, right, symbolOf, lengths);
            return lengths;
        }

        private static void AssignDepths(int root, int[] left, int[] right, int[] symbolOf, int[] lengths)
        {
            // The stack never holds more entries than there are nodes plus one.
            var stack = new int[left.Length + 1];
            var depths = new int[left.Length + 1];
            var top = 0;
            stack[top] = root;
            depths[top] = 0;
            top++;

            while (top > 0)
            {
                top--;
                var node = stack[top];
                var depth = depths[top];
                if (left[node] < 0)
                {
                    // A depth of zero only happens for a lone root leaf, which is given length
                    // one.
                    lengths[symbolOf[node]] = depth < 1 ? 1 : depth;
                    continue;
                }
                stack[top] = left[node];
                depths[top] = depth + 1;
                top++;
                stack[top] = right[node];
                depths[top] = depth + 1;
                top++;
            }
        }

        /// <summary>
        /// Canonical codes: within a length, symbols receive increasing values; shorter codes
        /// come before longer ones.
        /// </summary>
        private static void AssignCanonicalCodes(int[] lengths, int maxLength, int[] codes)
        {
            var countedLength = new int[maxLength + 1];
            for (var symbol = 0; symbol < lengths.Length; symbol++)
            {
                if (lengths[symbol] > 0) countedLength[lengths[symbol]]++;
            }

            var nextCode = new int[maxLength + 2];
            var code = 0;
            for (var length = 1; length <= maxLength; length++)
            {
                // Standard canonical step: next length's first code is (previous first code +
                // count at previous length) << 1, so with counts 0,1,2 at lengths 1..3 the first
                // codes are 0, 0, 2... per length.
                code = (code + countedLength[length - 1]) << 1;
                nextCode[length] = code;
            }

            for (var symbol = 0; symbol < lengths.Length; symbol++)
            {
                var length = lengths[symbol];
                if (length > 0)
                    codes[symbol] = nextCode[length]++;
            }
        }
    }
}

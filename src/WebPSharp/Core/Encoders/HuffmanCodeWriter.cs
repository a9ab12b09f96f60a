using System.Collections.Generic;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Serialises a Huffman code as a VP8L prefix code.
    /// <para>
    /// One or two symbols use the "simple" form, anything else the code-length code with its
    /// 16/17/18 run symbols.
    /// </para>
    /// </summary>
    internal static class HuffmanCodeWriter
    {
        private const int CodeLengthCodes = 19;

        /// <summary>Code-length code lengths are sent in three bits, so at most seven.</summary>
        private const int MaxCodeLengthCodeLength = 7;

        /// <summary>Order in which the code-length code's own lengths are transmitted (WebP spec).</summary>
        private static readonly int[] CodeLengthOrder =
        {
            17, 18, 0, 1, 2, 3, 4, 5, 16, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15
        };

        /// <summary>Emits the tree header, not any symbol data.</summary>
        public static void Write(LosslessBitWriter writer, HuffmanCode code)
        {
            // A lone symbol is declared at length one.
            var declared = DeclaredLengths(code);

            // The simple form needs at most two symbols, each below 256.
            if (code.UsedSymbols <= 2 && FitsSimpleForm(declared))
                WriteSimple(writer, declared);
            else
                WriteNormal(writer, declared);
        }

        /// <summary>
        /// The length array the decoder will see. A single-symbol code is stored in zero bits, so
        /// it is declared at length one here and the symbol is never actually emitted.
        /// </summary>
        private static int[] DeclaredLengths(HuffmanCode code)
        {
            if (code.UsedSymbols != 1)
                return code.Lengths;

            var declared = new int[code.Lengths.Length];
            declared[code.SingleSymbol] = 1;
            return declared;
        }

        private static bool FitsSimpleForm(int[] declared)
        {
            // Simple form symbols are at most eight bits wide.
            for (var symbol = 256; symbol < declared.Length; symbol++)
            {
                if (declared[symbol] > 0) return false;
            }
            return true;
        }

        private static void WriteSimple(LosslessBitWriter writer, int[] declared)
        {
            var symbols = new List<int>(2);
            for (var symbol = 0; symbol < declared.Length && symbols.Count < 2; symbol++)
            {
                if (declared[symbol] > 0)
                    symbols.Add(symbol);
            }
            // An empty code is still written as one symbol, 0.
            if (symbols.Count == 0)
                symbols.Add(0);

            writer.WriteBit(true);                 // simple form
            writer.WriteBits(symbols.Count - 1, 1); // number of symbols, minus one
            // A first symbol of 0 or 1 fits in one bit; anything larger is sent in eight.
            var wideFirstSymbol = symbols[0] > 1;
            writer.WriteBit(wideFirstSymbol);
            writer.WriteBits(symbols[0], wideFirstSymbol ? 8 : 1);
            if (symbols.Count == 2)
                writer.WriteBits(symbols[1], 8);
        }

        private static void WriteNormal(LosslessBitWriter writer, int[] declared)
        {
            var tokens = RunLengthEncode(declared);

            var frequencies = new int[CodeLengthCodes];
            foreach (var token in tokens)
                frequencies[token.Symbol]++;

            // The code-length code is capped at seven bits because its lengths are sent in three
            // bits each.
            var codeLengthCode = HuffmanBuilder.Build(frequencies, MaxCodeLengthCodeLength);
            var codeLengthCodeLengths = DeclaredLengths(codeLengthCode);

            writer.WriteBit(false);    // normal form
            // Fifteen plus four gives all nineteen code-length entries, so no trailing zeros are
            // trimmed.
            writer.WriteBits(15, 4);   // (CodeLengthCodes - 4) with all 19 entries present
            for (var i = 0; i < CodeLengthOrder.Length; i++)
                writer.WriteBits(codeLengthCodeLengths[CodeLengthOrder[i]], 3);

            writer.WriteBit(false);    // no explicit max symbol; MaxSymbol then equals CodeLengths

            foreach (var token in tokens)
            {
                writer.WriteCode(codeLengthCode.Codes[token.Symbol], codeLengthCode.Lengths[token.Symbol]);
                if (token.ExtraBits > 0)
                    writer.WriteBits(token.ExtraValue, token.ExtraBits);
            }
        }

        private static List<LengthToken> RunLengthEncode(int[] declared)
        {
            var tokens = new List<LengthToken>();
            var i = 0;
            while (i < declared.Length)
            {
                var length = declared[i];
                var run = 1;
                while (i + run < declared.Length && declared[i + run] == length)
                    run++;
                i += run;

                if (length == 0)
                {
                    // Zero runs: 18 covers 11..138 symbols, 17 covers 3..10, and a leftover
                    // run of 1 or 2 is spelled out symbol by symbol.
                    while (run >= 11)
                    {
                        // Longer runs are split into chunks of at most 138; a remainder under 11
                        // falls through to 17 or single zeros.
                        var chunk = run > 138 ? 138 : run;
                        tokens.Add(new LengthToken { Symbol = 18, ExtraBits = 7, ExtraValue = chunk - 11 });
                        run -= chunk;
                    }
                    if (run >= 3)
                    {
                        tokens.Add(new LengthToken { Symbol = 17, ExtraBits = 3, ExtraValue = run - 3 });
                        run = 0;
                    }
                    while (run-- > 0)
                        tokens.Add(new LengthToken { Symbol = 0 });
                }
                else
                {
                    // A repeat code 16 needs the previous length already written, so the first one
                    // is emitted literally.
                    tokens.Add(new LengthToken { Symbol = length });
                    run--;
                    while (run >= 3)
                    {
                        // Code 16 repeats the previous length 3..6 times; leftovers of 1 or 2 are
                        // written literally.
                        var chunk = run > 6 ? 6 : run;
                        tokens.Add(new LengthToken { Symbol = 16, ExtraBits = 2, ExtraValue = chunk - 3 });
                        run -= chunk;
                    }
                    while (run-- > 0)
                        tokens.Add(new LengthToken { Symbol = length });
                }
            }
            return tokens;
        }

        private struct LengthToken
        {
            public int Symbol;
            public int ExtraBits;
            public int ExtraValue;
        }
    }
}

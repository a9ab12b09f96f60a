using System;
using System.Collections.Generic;

using AvifSharp.Core.Av1;

namespace AvifSharp.Core.Writing
{
    /// <summary>
    /// The range (symbol) encoder whose output SymbolDecoder reads: the same 15-bit CDFs, the
    /// same minimum probability per symbol and the same adaptation. A measuring instance codes
    /// nothing; it only adds up the ideal cost of each symbol and leaves the CDFs as they are.
    /// </summary>
    internal sealed class SymbolEncoder
    {
        private const int ProbShift = 6;
        private const int MinProb = 4;
        private const int CdfProbTop = 32768;
        private const uint HalfProbability = 16384u;

        /// <summary>Value bits not yet moved to the output; the range sits on the low 16.</summary>
        private ulong _low;
        private uint _rng = 32768u;
        /// <summary>How many value bits _low holds; one more may sit above them as a carry.</summary>
        private int _bits = 15;
        /// <summary>Output bytes, each possibly holding a carry into the byte before it.</summary>
        private readonly List<int> _digits = new List<int>();
        private readonly bool _adapt;
        private readonly bool _measuring;

        public SymbolEncoder(bool disableCdfUpdate)
        {
            _adapt = !disableCdfUpdate;
        }

        private SymbolEncoder()
        {
            _measuring = true;
        }

        /// <summary>A counting instance: Bits grows with every symbol, nothing is coded and no CDF
        /// adapts.</summary>
        public static SymbolEncoder Measuring()
        {
            return new SymbolEncoder();
        }

        /// <summary>The ideal cost, in bits, of everything written so far.</summary>
        public double Bits { get; private set; }

        public void WriteSymbol(ushort[] cdf, int symbol)
        {
            // The last entry of the array is the adaptation counter, not a probability.
            int symbolCount = cdf.Length - 1;
            int low = symbol == 0 ? 0 : cdf[symbol - 1];
            Bits -= Math.Log(Math.Max(1, cdf[symbol] - low) / (double)CdfProbTop, 2);
            if (_measuring)
            {
                return;
            }

            // The decoder finds the symbol whose bound v lies at or below its value, counting the
            // bounds down from the whole range; the interval of symbol s is the gap between the
            // bound of s - 1 (the whole range for s = 0) and its own.
            int n = symbolCount - 1;
            uint r = _rng;
            uint upper = symbol == 0 ? r : Bound(r, cdf[symbol - 1], n - symbol + 1);
            uint lower = Bound(r, cdf[symbol], n - symbol);
            Encode(r - upper, upper - lower);

            if (_adapt)
            {
                SymbolDecoder.Adapt(cdf, symbol, symbolCount);
            }
        }

        private static uint Bound(uint r, int cdfValue, int symbolsAfter)
        {
            uint f = (uint)(CdfProbTop - cdfValue);
            return ((r >> 8) * (f >> ProbShift) >> (7 - ProbShift)) + (uint)(MinProb * symbolsAfter);
        }

        /// <summary>Plain equiprobable bit.</summary>
        public void WriteBool(int bit)
        {
            Bits += 1;
            if (_measuring)
            {
                return;
            }

            // A one takes the low part v of the range as the decoder measures it, which is the
            // top part of the value.
            uint r = _rng;
            uint v = ((r >> 8) * (HalfProbability >> ProbShift) >> (7 - ProbShift)) + (uint)MinProb;
            if (bit != 0)
            {
                Encode(r - v, v);
            }
            else
            {
                Encode(0, r - v);
            }
        }

        /// <summary>n raw bits, high bit first.</summary>
        public void WriteLiteral(uint value, int bits)
        {
            for (int i = bits - 1; i >= 0; i--)
            {
                WriteBool((int)((value >> i) & 1u));
            }
        }

        /// <summary>Exp-Golomb value: as many zeros as value + 1 has bits after its top one, then
        /// those bits with the top one first.</summary>
        public void WriteGolomb(int value)
        {
            uint x = (uint)value + 1u;
            int length = 0;
            while ((x >> (length + 1)) != 0u)
            {
                length++;
            }

            for (int i = 0; i < length; i++)
            {
                WriteBool(0);
            }

            WriteLiteral(x, length + 1);
        }

        /// <summary>Narrows the interval to [low + offset, low + offset + range) and brings the
        /// range back to 16 significant bits, moving settled bytes to the output.</summary>
        private void Encode(uint offset, uint range)
        {
            _low += offset;
            int shift = 16 - BitLength(range);
            _low <<= shift;
            _rng = range << shift;
            _bits += shift;
            // A byte is settled once it lies above the 16 bits the range can still add to; a
            // later carry out of the remaining bits shows up in the next byte's value.
            while (_bits >= 24)
            {
                int keep = _bits - 8;
                _digits.Add((int)(_low >> keep));
                _low &= (1UL << keep) - 1;
                _bits = keep;
            }
        }

        private static int BitLength(uint value)
        {
            int bits = 0;
            while (value != 0)
            {
                value >>= 1;
                bits++;
            }
            return bits;
        }

        /// <summary>Ends the tile: picks the value in the final interval whose bit 14 (counted
        /// from the range's low end) is the trailing one bit the decoder expects, with zeros after
        /// it, and returns the bytes up to that bit.</summary>
        public byte[] Finish()
        {
            if (_measuring)
            {
                return new byte[0];
            }

            // The range is at least 2^15, so rounding up to a multiple of 2^14 and setting bit 14
            // stays inside it.
            const ulong mask = (1UL << 14) - 1;
            ulong value = ((_low + mask) & ~mask) | (mask + 1);
            int count = (_bits - 14 + 7) >> 3;
            int spare = count * 8 - _bits;
            ulong aligned = spare >= 0 ? value << spare : value >> -spare;
            var digits = new List<int>(_digits);
            for (int i = count - 1; i >= 0; i--)
            {
                // The first byte keeps any carry above its eight bits.
                digits.Add(i == count - 1 ? (int)(aligned >> (8 * i)) : (int)((aligned >> (8 * i)) & 0xFF));
            }

            var output = new byte[digits.Count];
            int carry = 0;
            for (int i = digits.Count - 1; i >= 0; i--)
            {
                int sum = digits[i] + carry;
                output[i] = (byte)sum;
                carry = sum >> 8;
            }
            return output;
        }
    }
}

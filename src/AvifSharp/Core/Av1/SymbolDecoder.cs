/*
 * Decodes a range-coded bit stream from a byte slice into symbols, bools, literals and a few
 * variable-length integer forms. _dif holds a window of input bits that Refill keeps topped up,
 * _rng is the current interval width, and _count tracks when more bytes are needed. ReadSymbol and
 * ReadBoolWithProbability each narrow the interval and call Normalize, which may call Refill.
 * Every other read is built on top of these two. When adaptation is enabled, ReadSymbol also
 * changes the caller's CDF array in place.
 */
using System;

namespace AvifSharp.Core.Av1
{
    // Symbol (arithmetic) decoding, used by every syntax element in a tile.
    internal sealed class SymbolDecoder
    {
        /// <summary>
        /// Upper limit for the counter kept in the last CDF entry. Once the counter reaches it,
        /// Adapt stops raising the rate.
        /// </summary>
        private const int WindowSize = 32;
        private const int ProbShift = 6;
        private const int MinProb = 4;
        private const int LotsOfBits = 16384;
        private const int CdfProbTop = 32768;
        private const uint HalfProbability = 16384u;

        private readonly byte[] _data;
        private readonly int _end;
        private readonly int _start;
        private int _position;
        private uint _dif;
        private uint _rng;
        /// <summary>
        /// Goes negative after Normalize shifts out enough bits, which is the signal to Refill.
        /// </summary>
        private int _count;
        private readonly bool _adapt;

        private static readonly byte[] HighBit = BuildHighBit();

        public bool Adapts
        {
            get { return _adapt; }
        }

        public int BytesRead
        {
            // Counts bytes already loaded into _dif, which can run ahead of the bits actually
            // decoded.
            get { return _position - _start; }
        }

        public int TotalBytes
        {
            get { return _end - _start; }
        }

        public SymbolDecoder(byte[] data, int offset, int length, bool disableCdfUpdate)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (offset < 0 || length < 0 || offset + length > data.Length)
            {
                throw new Av1FormatException("Tile data lies outside the buffer.");
            }

            _data = data;
            _position = offset;
            _start = offset;
            _end = offset + length;
            _adapt = !disableCdfUpdate;
            _dif = 2147483647u;
            _rng = 32768u;
            _count = -15;
            Refill();
        }

        // Fill the low bytes of dif until the shift count is negative or the data runs out.
        private void Refill()
        {
            // Trace from the constructor: with _count at -15, shift starts at 23, so three bytes
            // land at bit offsets 23, 15 and 7 and _count ends at 9.
            int shift = 23 - (_count + 15);
            while (shift >= 0 && _position < _end)
            {
                _dif ^= (uint)_data[_position] << shift;
                _count += 8;
                shift -= 8;
                _position++;
            }
            if (_position >= _end)
            {
                _count = LotsOfBits;  // read zeros from here on, never refill again.
            }
        }

        // Renormalize: shift rng back up to 16 significant bits.
        private void Normalize(uint dif, uint rng)
        {
            // Example: rng 0x3000 has a bit length of 14, so bits is 2 and rng becomes 0xC000.
            int bits = 16 - BitLength(rng);
            _count -= bits;
            // Ones are shifted into the low bits of dif, not zeros.
            _dif = ((dif + 1u) << bits) - 1u;
            _rng = rng << bits;
            if (_count < 0)
            {
                Refill();
            }
        }

        private static int BitLength(uint value)
        {
            if (value < 256u)
            {
                return HighBit[value];
            }
            // Example: 300 shifted right by 8 is 1, so the result is 8 + 1 = 9.
            return 8 + HighBit[value >> 8];
        }

        private static byte[] BuildHighBit()
        {
            byte[] table = new byte[256];
            for (int i = 1; i < 256; i++)
            {
                int bits = 0;
                for (int value = i; value != 0; value >>= 1)
                {
                    bits++;
                }
                table[i] = (byte)bits;
            }
            return table;
        }

        // Decode one symbol against an inverse CDF of symbolCount+1 entries.
        public int ReadSymbol(ushort[] cdf)
        {
            // The last array entry is the adaptation counter, not a probability.
            int symbolCount = cdf.Length - 1;
            int symbol = -1;
            uint r = _rng;
            uint dif = _dif >> 16;
            uint v = r;
            uint prevV;

            int n = symbolCount - 1;
            do
            {
                prevV = v;
                symbol++;
                uint f = (uint)(CdfProbTop - cdf[symbol]);
                // The threshold v shrinks as symbol rises. MinProb times the number of later
                // symbols keeps a minimum share for each of them, and the loop stops at the first
                // symbol whose threshold is at or below the top 16 bits of dif.
                v = ((r >> 8) * (f >> ProbShift) >> (7 - ProbShift)) + (uint)(MinProb * (n - symbol));
            }
            while (dif < v);

            _dif -= v << 16;
            // The decoded symbol's interval runs from v up to the previous threshold.
            Normalize(_dif, prevV - v);

            if (_adapt)
            {
                Adapt(cdf, symbol, symbolCount);
            }

            return symbol;
        }

        // Adaptation step: pull the probabilities toward the decoded symbol.
        internal static void Adapt(ushort[] cdf, int symbol, int symbolCount)
        {
            int count = cdf[symbolCount];
            // Example: a fresh counter of 0 with 2 symbols gives rate 4. A counter of 16 with 4
            // symbols gives 4 + 1 + 1 = 6, so updates slow down as the counter grows.
            int rate = 4 + (count >> 4) + (symbolCount > 3 ? 1 : 0);
            for (int i = 0; i < symbolCount - 1; i++)
            {
                if (i < symbol)
                {
                    cdf[i] = (ushort)(cdf[i] - (cdf[i] >> rate));
                }
                else
                {
                    cdf[i] = (ushort)(cdf[i] + ((CdfProbTop - cdf[i]) >> rate));
                }
            }
            if (count < WindowSize)
            {
                cdf[symbolCount] = (ushort)(count + 1);
            }
        }

        private int ReadBoolWithProbability(uint probability)
        {
            uint r = _rng;
            // With HalfProbability and rng 32768, v is 16384 + 4 = 16388, close to half the
            // interval.
            uint v = ((r >> 8) * (probability >> ProbShift) >> (7 - ProbShift)) + (uint)MinProb;
            uint dif = _dif;
            int symbol = 1;
            uint newRng = v;
            // Top bits of dif at or above v select symbol 0 and the upper part of the interval.
            if (dif >= (v << 16))
            {
                newRng = r - v;
                dif -= v << 16;
                symbol = 0;
            }
            Normalize(dif, newRng);
            return symbol;
        }

        // Plain equiprobable bit.
        public int ReadBool()
        {
            return ReadBoolWithProbability(HalfProbability);
        }

        // n raw bits, high bit first.
        public uint ReadLiteral(int bits)
        {
            uint value = 0;
            for (int i = 0; i < bits; i++)
            {
                value = (value << 1) | (uint)ReadBool();
            }
            return value;
        }

        // Non-symmetric values below n, small values consumed with fewer bits.
        public uint ReadNonSymmetric(uint n)
        {
            // Only the value 0 is possible here, so no bits are read.
            if (n <= 1u)
            {
                return 0u;
            }
            int w = 0;
            uint t = n;
            while (t != 0u)
            {
                t >>= 1;
                w++;
            }
            // Example: n = 5 gives w = 3 and m = 3. Two bits decoded as 0 to 2 are returned
            // directly; a value of 3 takes one more bit and yields 3 or 4.
            uint m = (uint)((1 << w) - n);
            uint v = ReadLiteral(w - 1);
            if (v < m)
            {
                return v;
            }
            return (v << 1) - m + ReadLiteral(1);
        }

        // Exp-Golomb value, prefix length capped at 20.
        public int ReadGolomb()
        {
            int length = 0;
            // Example: bits 0,0,1,1,0 give length 2 and value 6, so the result is 5. At the cap,
            // the terminating 1 is not consumed.
            while (length < 20 && ReadBool() == 0)
            {
                length++;
            }
            int value = 1;
            for (int i = 0; i < length; i++)
            {
                value = (value << 1) | ReadBool();
            }
            return value - 1;
        }

        // Small values straight from the symbol, large ones by bucket plus literal bits.
        public int ReadUnsignedSubexp(ushort[] cdf, int extraBits)
        {
            int symbol = ReadSymbol(cdf);
            if (symbol < extraBits)
            {
                return symbol;
            }
            int bucket = symbol - extraBits;
            // Example: extraBits 3 and symbol 5 give bucket 2, so two literal bits plus 4 + 2
            // cover the values 6 to 9.
            return (int)ReadLiteral(bucket) + (1 << bucket) + extraBits - 1;
        }
    }
}

using System;
using System.Collections.Generic;

namespace AvifSharp.Core.Writing
{
    /// <summary>
    /// MSB-first bit writer with the integer coders AV1 and HEIF use.
    /// </summary>
    internal sealed class Av1BitWriter
    {
        private int _partial;
        private int _bitsHeld;
        private readonly List<byte> _bytes = new List<byte>();

        public Av1BitWriter()
        {
        }

        /// <summary>Bits written so far.</summary>
        public int BitCount { get { return _bytes.Count * 8 + _bitsHeld; } }

        public bool IsByteAligned { get { return _bitsHeld == 0; } }

        /// <summary>One bit.</summary>
        public void WriteBit(int bit)
        {
            // Bits enter at the low end and shift up, so the first bit written ends as the top bit
            // of its byte.
            _partial = (_partial << 1) | (bit & 1);
            _bitsHeld++;

            if (_bitsHeld == 8)
            {
                _bytes.Add((byte)_partial);
                _partial = 0;
                _bitsHeld = 0;
            }
        }

        public void WriteBool(bool value)
        {
            WriteBit(value ? 1 : 0);
        }

        /// <summary>n-bit unsigned literal.</summary>
        public void WriteLiteral(uint value, int bits)
        {
            for (int i = bits - 1; i >= 0; i--)
            {
                WriteBit((int)((value >> i) & 1));
            }
        }

        /// <summary>uvlc: leading zeros, a 1, then the bits of the value plus one below its top bit. 0xFFFFFFFF cannot be written.</summary>
        public void WriteUvlc(uint value)
        {
            if (value == uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("value", "uvlc cannot represent this value.");
            }

            // The +1 is why MaxValue is refused above, since it would wrap to zero and have no top
            // bit.
            uint x = value + 1u;
            int length = 0;

            // Finds the index of the top set bit of value+1. For value 4, x is 5 (101b), length is
            // 2, and the output is 00 1 01.
            while ((x >> (length + 1)) != 0u)
            {
                length++;
            }

            for (int i = 0; i < length; i++)
            {
                WriteBit(0);
            }

            WriteBit(1);

            for (int i = length - 1; i >= 0; i--)
            {
                WriteBit((int)((x >> i) & 1));
            }
        }

        /// <summary>A two's-complement literal of the given width.</summary>
        public void WriteSigned(int value, int bits)
        {
            // The mask keeps only the low bits, so -1 in 7 bits becomes 1111111. Values outside
            // the width are cut without error.
            WriteLiteral((uint)value & ((1u << bits) - 1u), bits);
        }

        /// <summary>Non-negative at most n-1, equal odds at every value.</summary>
        public void WriteNonSymmetric(uint value, uint n)
        {
            // With n of 0 or 1 there is only one possible value, so nothing is written.
            if (n <= 1u)
            {
                return;
            }

            int bitLength = 0;
            uint probe = n;
            while (probe != 0u)
            {
                probe >>= 1;
                bitLength++;
            }

            // m counts the values that fit in one bit fewer. For n 5, bitLength is 3 and m is 3,
            // so 0..2 take 2 bits and 3..4 take 3 bits.
            uint m = (uint)((1 << bitLength) - (long)n);

            if (value < m)
            {
                WriteLiteral(value, bitLength - 1);
            }
            else
            {
                // Adding m moves the upper values past the short codes. Value 3 with m 3 folds to
                // 6, written as 11 and then 0.
                uint folded = value + m;
                WriteLiteral(folded >> 1, bitLength - 1);
                WriteLiteral(folded & 1u, 1);
            }
        }

        /// <summary>read_delta_q: one flag, then the value as a 7-bit two's-complement literal when it is non-zero.</summary>
        public void WriteDeltaQ(int value)
        {
            if (value == 0)
            {
                WriteBit(0);
                return;
            }

            WriteBit(1);
            // Seven bits hold -64..63; anything wider is cut by the mask.
            WriteSigned(value, 7);
        }

        /// <summary>trailing_bits: a 1 bit, then zeros to the next byte. Always ends on a byte boundary.</summary>
        public void WriteTrailingBits()
        {
            WriteBit(1);

            // If the 1 bit closed a byte, this loop does not run and no zero byte is added.
            while (_bitsHeld != 0)
            {
                WriteBit(0);
            }
        }

        /// <summary>Zeros up to the next byte boundary. A no-op when already aligned, no extra byte is ever added.</summary>
        public void ByteAlign()
        {
            while (_bitsHeld != 0)
            {
                WriteBit(0);
            }
        }

        public byte[] ToArray()
        {
            // A partial byte is held in _partial and not in _bytes, so it would be lost here; call
            // ByteAlign or WriteTrailingBits first.
            if (_bitsHeld != 0)
            {
                throw new InvalidOperationException("Bit writer is not byte aligned.");
            }

            return _bytes.ToArray();
        }

        /// <summary>
        /// Unsigned leb128. Each byte carries seven bits, low first, with the high bit on every byte except the last.
        /// </summary>
        public static byte[] Leb128(ulong value)
        {
            List<byte> output = new List<byte>();

            // The do-while writes one byte even for zero.
            do
            {
                byte b = (byte)(value & 0x7f);
                value >>= 7;

                if (value != 0)
                {
                    b |= 0x80;
                }

                output.Add(b);
            }
            while (value != 0);

            return output.ToArray();
        }

        /// <summary>Unsigned leb128 in exactly byteCount bytes, for a size that is written in place rather than computed from its content.</summary>
        public static byte[] Leb128Fixed(ulong value, int byteCount)
        {
            byte[] output = new byte[byteCount];

            for (int i = 0; i < byteCount; i++)
            {
                output[i] = (byte)(value & 0x7f);
                value >>= 7;

                // Every byte but the last keeps the continuation bit, even when the upper bytes
                // carry only zero payload, which pads the value to the full width.
                if (i < byteCount - 1)
                {
                    output[i] |= 0x80;
                }
            }

            // Bits still left after byteCount groups of seven mean the value needs a wider field.
            if (value != 0)
            {
                throw new ArgumentOutOfRangeException("value", "Value does not fit the fixed leb128 width.");
            }

            return output;
        }
    }
}

using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// MSB-first bit reader over part of a buffer, for the header syntax of AV1 (spec 4.10 and 8.1):
    /// f(n), uvlc(), leb128(), ns(n), su(n) and the delta_q form.
    /// </summary>
    internal sealed class Av1BitReader
    {
        private readonly byte[] _data;
        private readonly int _end;
        private int _bitPosition;

        /// <summary>
        /// A reader over <paramref name="length"/> bytes of <paramref name="data"/> from
        /// <paramref name="offset"/>; positions stay absolute in <paramref name="data"/>.
        /// </summary>
        public Av1BitReader(byte[] data, int offset, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            _data = data;
            _bitPosition = offset * 8;
            _end = offset + length;
        }

        /// <summary>The absolute bit index of the next bit.</summary>
        public int BitPosition
        {
            get { return _bitPosition; }
        }

        /// <summary>The absolute byte index of the next bit, rounded up to the next whole byte.</summary>
        public int BytePosition
        {
            get { return (_bitPosition + 7) >> 3; }
        }

        private int ReadBit()
        {
            int byteIndex = _bitPosition >> 3;
            if (byteIndex >= _end)
            {
                throw new Av1FormatException("Ran off the end of an AV1 header.");
            }
            int bit = (_data[byteIndex] >> (7 - (_bitPosition & 7))) & 1;
            _bitPosition++;
            return bit;
        }

        public bool ReadBool()
        {
            return ReadBit() != 0;
        }

        /// <summary>f(n): an unsigned number of <paramref name="bits"/> bits; 0 bits give 0.</summary>
        public uint ReadLiteral(int bits)
        {
            uint value = 0;
            for (int i = 0; i < bits; i++)
            {
                value = (value << 1) | (uint)ReadBit();
            }
            return value;
        }

        /// <summary>leb128(): little-endian groups of 7 bits, at most 8 bytes.</summary>
        public ulong ReadLeb128()
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
            {
                uint b = ReadLiteral(8);
                value |= (ulong)(b & 0x7F) << (i * 7);
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            return value;
        }

        /// <summary>uvlc(): a run of leading zeros, a stop bit, then that many value bits.</summary>
        public uint ReadUvlc()
        {
            int leadingZeros = 0;
            while (!ReadBool())
            {
                leadingZeros++;
            }
            if (leadingZeros >= 32)
            {
                return uint.MaxValue;
            }
            return ReadLiteral(leadingZeros) + (uint)((1L << leadingZeros) - 1);
        }

        /// <summary>ns(n): a value below <paramref name="n"/> in a non-symmetric code.</summary>
        public uint ReadNonSymmetric(uint n)
        {
            int w = 0;
            for (uint x = n; x != 0; x >>= 1)
            {
                w++;
            }
            uint m = (uint)((1L << w) - n);
            uint v = ReadLiteral(w - 1);
            if (v < m)
            {
                return v;
            }
            uint extraBit = ReadLiteral(1);
            return (v << 1) - m + extraBit;
        }

        /// <summary>su(n): a two's complement number <paramref name="bits"/> wide, sign included.</summary>
        public int ReadSigned(int bits)
        {
            long value = ReadLiteral(bits);
            long signMask = 1L << (bits - 1);
            if ((value & signMask) != 0)
            {
                value -= 2 * signMask;
            }
            return (int)value;
        }

        /// <summary>read_delta_q(): delta_coded, then su(1+6) when set.</summary>
        public int ReadDeltaQ()
        {
            return ReadBool() ? ReadSigned(1 + 6) : 0;
        }

        /// <summary>Advances to the next byte boundary.</summary>
        public void ByteAlign()
        {
            _bitPosition = (_bitPosition + 7) & ~7;
        }
    }
}

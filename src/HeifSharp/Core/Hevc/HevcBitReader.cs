using System;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// MSB-first bit reader operating over a NAL unit's RBSP buffer (with emulation prevention
    /// bytes already removed by <see cref="NalUnit.Parse"/>). Supports fixed-length integers,
    /// single bits, and Exp-Golomb codes, which are the three forms HEVC syntax elements take.
    /// </summary>
    internal sealed class HevcBitReader
    {
        private readonly byte[] _data;
        private readonly int _end;
        private int _bitPosition;

        public HevcBitReader(byte[] data)
            : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// A reader over part of a buffer, starting at the given byte offset.
        /// </summary>
        public HevcBitReader(byte[] data, int start, int length)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            _data = data;
            _bitPosition = start * 8;
            _end = start + length;
        }

        /// <summary>
        /// The underlying NAL unit RBSP buffer, so callers that re-index RBSP byte offsets
        /// can share it without copying.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        public int BitPosition
        {
            get { return _bitPosition; }
        }

        /// <summary>The byte offset of the next bit, rounded up to the next whole byte.</summary>
        public int BytePosition
        {
            get { return (_bitPosition + 7) >> 3; }
        }

        public bool IsByteAligned
        {
            get { return (_bitPosition & 7) == 0; }
        }

        public int BitsRemaining
        {
            get { return _end * 8 - _bitPosition; }
        }

        public int ReadBit()
        {
            int byteIndex = _bitPosition >> 3;
            if (byteIndex >= _end)
            {
                throw new Container.HeifFormatException("Ran off the end of a HEVC header.");
            }
            // Bits are taken most significant first within each byte.
            int bit = (_data[byteIndex] >> (7 - (_bitPosition & 7))) & 1;
            _bitPosition++;
            return bit;
        }

        public bool ReadFlag()
        {
            return ReadBit() != 0;
        }

        /// <summary>Reads an unsigned integer coded with the given number of bits, most significant bit first.</summary>
        public uint ReadBits(int count)
        {
            if (count < 0 || count > 32)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            uint value = 0;
            for (int i = 0; i < count; i++)
            {
                // Accumulated as uint so a 32-bit read does not overflow into a sign.
                value = (value << 1) | (uint)ReadBit();
            }
            return value;
        }

        /// <summary>
        /// Reads an unsigned Exp-Golomb code (ue(v)): count leading zero bits, then read that many
        /// bits and add (2^n - 1).
        /// </summary>
        public int ReadUnsignedExpGolomb()
        {
            int leadingZeros = 0;
            while (ReadBit() == 0)
            {
                leadingZeros++;
                // Stops runaway zero runs so the shift below stays inside an int.
                if (leadingZeros >= 32)
                {
                    throw new Container.HeifFormatException("Malformed Exp-Golomb code in a HEVC header.");
                }
            }
            if (leadingZeros == 0)
            {
                return 0;
            }
            return (1 << leadingZeros) - 1 + (int)ReadBits(leadingZeros);
        }

        /// <summary>Reads a signed Exp-Golomb code (se(v)).</summary>
        public int ReadSignedExpGolomb()
        {
            int codeNum = ReadUnsignedExpGolomb();
            int magnitude = (codeNum + 1) / 2;
            // Odd code numbers are positive. For example, 1 gives 1, 2 gives -1 and 3 gives 2.
            return (codeNum & 1) == 0 ? -magnitude : magnitude;
        }

        public void SkipBits(int count)
        {
            for (int i = 0; i < count; i++)
            {
                ReadBit();
            }
        }

        /// <summary>Advances to the next byte boundary, discarding the alignment bits.</summary>
        public void ByteAlign()
        {
            // Moves the position only and does not check _end. A later read past the end throws.
            _bitPosition = (_bitPosition + 7) & ~7;
        }

        /// <summary>
        /// True if there are more RBSP data bits before the rbsp_trailing_bits, which are a single
        /// stop bit ('1') followed by zero padding to the byte boundary.
        /// </summary>
        public bool HasMoreRbspData()
        {
            if (_bitPosition >= _end * 8)
            {
                return false;
            }
            // Find the last non-zero byte and the position of its least significant set bit.
            int last = _end - 1;
            // Scans back from the end of the whole buffer past zero bytes, such as
            // cabac_zero_words, to find the stop bit.
            while (last >= 0 && _data[last] == 0)
            {
                last--;
            }
            if (last < 0)
            {
                return false;
            }
            int trailing = 0;
            while (((_data[last] >> trailing) & 1) == 0)
            {
                trailing++;
            }
            // Bit index of the stop bit. For example, last byte 5 with value 0x80 gives 5*8 + 0 =
            // 40.
            int stopBitPosition = last * 8 + (7 - trailing);
            return _bitPosition < stopBitPosition;
        }
    }
}

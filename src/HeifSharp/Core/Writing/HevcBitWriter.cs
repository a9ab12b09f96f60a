using System;
using System.Collections.Generic;

namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// MSB first bit writer with byte alignment control and exp-golomb coding. Bits are packed
    /// as whole bytes. The partial byte is held until it is full, aligned, or the bytes are
    /// taken.
    /// </summary>
    internal sealed class HevcBitWriter
    {
        /// <summary>
        /// _partial holds _partialBits bits, newest lowest, until eight of them make a byte.
        /// </summary>
        private int _partial;
        private int _partialBits;
        private readonly List<byte> _bytes = new List<byte>();

        public int BitsWritten => (_bytes.Count * 8) + _partialBits;

        public bool IsByteAligned => _partialBits == 0;

        public void WriteBit(int bit)
        {
            _partial = (_partial << 1) | (bit & 1);
            _partialBits++;
            if (_partialBits == 8)
            {
                _bytes.Add((byte)_partial);
                _partial = 0;
                _partialBits = 0;
            }
        }

        public void WriteFlag(bool value)
        {
            WriteBit(value ? 1 : 0);
        }

        public void WriteBits(int value, int count)
        {
            // Only the low count bits are written, most significant first, so WriteBits(0xFFFF, 8)
            // writes 0xFF.
            for (int bit = count - 1; bit >= 0; bit--)
            {
                WriteBit((value >> bit) & 1);
            }
        }

        public void WriteBytes(byte[] values)
        {
            if (_partialBits != 0)
            {
                throw new InvalidOperationException("Bytes can only be appended on a byte boundary.");
            }

            _bytes.AddRange(values);
        }

        /// <summary>Unsigned exp-golomb: leading zeros, then value plus one in binary.</summary>
        public void WriteUnsignedExpGolomb(int value)
        {
            // Worked examples: 0 writes 1, and 3 writes code 4 as 00100.
            int code = value + 1;
            int bits = 0;
            while ((code >> bits) != 0)
            {
                bits++;
            }

            for (int zero = 0; zero < bits - 1; zero++)
            {
                WriteBit(0);
            }

            WriteBits(code, bits);
        }

        public void WriteSignedExpGolomb(int value)
        {
            // Signed values map as 1 to 1, -1 to 2, 2 to 3 and -2 to 4. So -4 becomes 8, written
            // as 0001001.
            WriteUnsignedExpGolomb(value <= 0 ? -2 * value : (2 * value) - 1);
        }

        /// <summary>Pad with zeros to the next byte boundary.</summary>
        public void ByteAlignWithZeros()
        {
            while (_partialBits != 0)
            {
                WriteBit(0);
            }
        }

        /// <summary>
        /// Byte align a payload: a one bit then zeros. When already aligned this fills a whole
        /// byte.
        /// </summary>
        public void WriteByteAlignment()
        {
            // An already aligned writer gains a whole 0x80 byte.
            WriteBit(1);
            ByteAlignWithZeros();
        }

        /// <summary>rbsp_trailing_bits: a one bit then zeros to a byte boundary.</summary>
        public void WriteTrailingBits()
        {
            WriteBit(1);
            ByteAlignWithZeros();
        }

        public byte[] ToArray()
        {
            // This pads the writer itself, so anything written afterwards starts on a fresh byte.
            ByteAlignWithZeros();
            return _bytes.ToArray();
        }

        /// <summary>Length of a payload once emulation prevention bytes are inserted.</summary>
        public static int EscapedLength(byte[] payload)
        {
            // This must follow the same rule as ToNalUnit. Its result equals that method's output
            // length minus the two header bytes.
            int length = 0;
            int zeroRun = 0;
            foreach (byte value in payload)
            {
                if (zeroRun >= 2 && value <= 0x03)
                {
                    length++;
                    zeroRun = 0;
                }

                length++;
                zeroRun = value == 0 ? zeroRun + 1 : 0;
            }

            return length;
        }

        /// <summary>Wrap an already complete RBSP in a NAL unit header and emulation prevention bytes.</summary>
        public static byte[] ToNalUnit(int nalUnitType, byte[] payload)
        {
            // Two byte header: type, then layer id zero and a temporal id plus one.
            var raw = new List<byte>(payload.Length + 8);
            // The type sits above the low bit of the first byte. The second byte gives layer id
            // zero and a temporal id plus one of 1.
            raw.Add((byte)(nalUnitType << 1));
            raw.Add(1);

            int zeroRun = 0;
            foreach (byte value in payload)
            {
                // After two zero bytes, a byte of 0 to 3 gets a 0x03 in front so the payload
                // cannot mimic a start code. The zero run restarts after the inserted byte.
                if (zeroRun >= 2 && value <= 0x03)
                {
                    raw.Add(0x03);
                    zeroRun = 0;
                }

                raw.Add(value);
                zeroRun = value == 0 ? zeroRun + 1 : 0;
            }

            return raw.ToArray();
        }

        public static byte[] ToLengthPrefixed(params byte[][] units)
        {
            var writer = new List<byte>();
            foreach (byte[] unit in units)
            {
                // Each unit gets a four byte big-endian length in front, matching the length size
                // in the hvcC record.
                writer.Add((byte)(unit.Length >> 24));
                writer.Add((byte)(unit.Length >> 16));
                writer.Add((byte)(unit.Length >> 8));
                writer.Add((byte)unit.Length);
                writer.AddRange(unit);
            }

            return writer.ToArray();
        }
    }
}

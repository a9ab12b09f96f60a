namespace WebPSharp.Core.BitStreams
{
    /// <summary>
    /// The VP8 boolean entropy decoder (RFC 6386 section 7.3). Each bit is read against an 8-bit
    /// probability of being zero; past the end of its data the decoder reads zero bytes.
    /// </summary>
    internal struct BoolDecoder
    {
        private readonly byte[] _data;
        private readonly int _end;
        private int _position;

        /// <summary>Two bytes of the coded value; the top byte is compared with the split.</summary>
        private uint _value;

        /// <summary>The current range, kept in 128..255 between bits.</summary>
        private uint _range;

        /// <summary>How many bits of the low byte of _value have been shifted in already.</summary>
        private int _bitCount;

        public BoolDecoder(byte[] data, int offset, int length)
        {
            _data = data;
            _position = offset;
            _end = offset + length;
            _range = 255;
            _bitCount = 0;
            _value = 0;
            _value = (uint)(NextByte() << 8);
            _value |= (uint)NextByte();
        }

        private int NextByte()
        {
            return _position < _end ? _data[_position++] : 0;
        }

        /// <summary>Reads one bool whose probability of being 0 is prob/256.</summary>
        public int GetBit(int prob)
        {
            uint split = 1 + (((_range - 1) * (uint)prob) >> 8);
            uint bigSplit = split << 8;
            int bit;
            if (_value >= bigSplit)
            {
                bit = 1;
                _range -= split;
                _value -= bigSplit;
            }
            else
            {
                bit = 0;
                _range = split;
            }

            while (_range < 128)
            {
                _value <<= 1;
                _range <<= 1;
                if (++_bitCount == 8)
                {
                    _bitCount = 0;
                    _value |= (uint)NextByte();
                }
            }
            return bit;
        }

        /// <summary>Reads one bool at even probability.</summary>
        public int GetBit()
        {
            return GetBit(128);
        }

        /// <summary>Reads an unsigned literal of the given number of bits, most significant first.</summary>
        public uint GetUInt(int bits)
        {
            uint value = 0;
            while (bits-- > 0)
                value = (value << 1) | (uint)GetBit(128);
            return value;
        }

        /// <summary>A flag, then if set a magnitude of the given bits and a sign bit; 0 when the flag is clear.</summary>
        public int GetOptionalSigned(int bits)
        {
            if (GetBit(128) == 0)
                return 0;
            int magnitude = (int)GetUInt(bits);
            return GetBit(128) != 0 ? -magnitude : magnitude;
        }

        /// <summary>Walks a tree (leaves stored negated) from its root and returns the leaf value.</summary>
        public int ReadTree(int[] tree, byte[] probs)
        {
            int index = 0;
            while ((index = tree[index + GetBit(probs[index >> 1])]) > 0)
            {
            }
            return -index;
        }
    }
}

using System;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Range encoder for the VP8 lossy bitstream. Every bit is encoded against an 8-bit
    /// probability of being zero, and the stream is flushed with 32 padding bits so the decoder
    /// has enough data to refill its window.
    /// </summary>
    internal sealed class BoolEncoder : IBoolSink
    {
        private byte[] _buffer;
        private int _count;

        /// <summary>
        /// Renormalisation in Write doubles the range until it is at least 128, so every Write ends
        /// with it in 128..255.
        /// </summary>
        private uint _range;  // current range, kept in [128, 255]
        private uint _bottom; // low end of the coding interval
        /// <summary>
        /// Shifts left before the next byte is due; it starts at 24, so the first byte is emitted
        /// after 24 doubling steps, then one every 8.
        /// </summary>
        private int _bitCount;

        public BoolEncoder() : this(4096)
        {
        }

        public BoolEncoder(int initialCapacity)
        {
            _buffer = new byte[initialCapacity < 16 ? 16 : initialCapacity];
            _range = 255;
            _bottom = 0;
            _bitCount = 24;
        }

        /// <summary>Encodes a bit. Zero is signalled against probability/256; probability must be 1..255.</summary>
        public void Write(int probability, int value)
        {
            // The zero branch takes 1 + ((range - 1) * p >> 8); with range 255 and p 128 that is 1
            // + 127 = 128, so split always lies in 1..range-1.
            var split = 1 + (((_range - 1) * (uint)probability) >> 8);

            if (value != 0)
            {
                _bottom += split;
                _range -= split;
            }
            else
            {
                _range = split;
            }

            while (_range < 128)
            {
                _range <<= 1;
                // A carry out of bit 31 has to reach bytes already emitted, so it is rippled back
                // through the buffer before the shift drops it.
                if ((_bottom & 0x80000000) != 0)
                    AddOneToOutput();
                _bottom <<= 1;

                if (--_bitCount == 0)
                {
                    Append((byte)(_bottom >> 24));
                    // After a byte leaves, only the low 24 bits stay pending.
                    _bottom &= 0xFFFFFF;
                    _bitCount = 8;
                }
            }
        }

        public void WriteFrom(byte[] probabilities, int index, int value)
        {
            Write(probabilities[index], value);
        }

        public void WriteBit(int value)
        {
            Write(128, value);
        }

        public void WriteLiteral(int value, int bits)
        {
            for (var bit = bits - 1; bit >= 0; bit--)
                WriteBit((value >> bit) & 1);
        }

        /// <summary>
        /// Writes a value and its sign as bool bits: the magnitude is a literal, then the sign.
        /// </summary>
        public void WriteSigned(int value, int bits)
        {
            // The magnitude must fit in bits; the sign bit follows the magnitude even for zero.
            var magnitude = value < 0 ? -value : value;
            WriteLiteral(magnitude, bits);
            WriteBit(value < 0 ? 1 : 0);
        }

        public void WriteOptionalSigned(int value, int bits)
        {
            if (value == 0)
            {
                WriteBit(0);
                return;
            }

            WriteBit(1);
            WriteSigned(value, bits);
        }

        /// <summary>
        /// Writes a value through a binary tree ensemble. Recovers the path to the leaf
        /// by a depth-first search, so callers never hand-compute per-bit probabilities.
        /// </summary>
        public void WriteTree(int[] tree, byte[] probabilities, int value, int startIndex)
        {
            // Paths deeper than 32 nodes would overrun these buffers.
            var path = new int[32];
            var pathBits = new int[32];
            var depth = 0;

            if (!FindPath(tree, startIndex, value, path, pathBits, ref depth))
                throw new InvalidOperationException("Value " + value + " is not in the tree.");

            for (var step = 0; step < depth; step++)
                Write(probabilities[path[step] >> 1], pathBits[step]);
        }

        public void WriteTree(int[] tree, byte[] probabilities, int value)
        {
            WriteTree(tree, probabilities, value, 0);
        }

        private static bool FindPath(int[] tree, int index, int value, int[] path, int[] bits, ref int depth)
        {
            for (var bit = 0; bit < 2; bit++)
            {
                var next = tree[index + bit];
                var here = depth;
                path[here] = index;
                bits[here] = bit;
                depth = here + 1;

                // Leaves are stored as zero or negated values, so -next is the leaf's value;
                // positive entries are child indices.
                if (next <= 0)
                {
                    if (-next == value)
                        return true;
                }
                else if (FindPath(tree, next, value, path, bits, ref depth))
                {
                    return true;
                }

                // Backtracking drops this branch from the path before trying the other bit.
                depth = here;
            }
            return false;
        }

        private void AddOneToOutput()
        {
            var index = _count - 1;
            // A run of 0xFF bytes becomes zeros as the carry moves left; a carry past the first
            // byte is dropped.
            while (index >= 0 && _buffer[index] == 0xFF)
            {
                _buffer[index] = 0;
                index--;
            }
            if (index >= 0)
                _buffer[index]++;
        }

        private void Append(byte value)
        {
            if (_count == _buffer.Length)
                Array.Resize(ref _buffer, _buffer.Length * 2);
            _buffer[_count++] = value;
        }

        public byte[] Finish()
        {
            var bitCount = _bitCount;
            var value = _bottom;

            // A pending carry at the current bit position is resolved before the remaining bits
            // are flushed.
            if ((value & (1 << (32 - bitCount))) != 0)
                AddOneToOutput();
            value <<= bitCount & 7;

            var shifted = bitCount >> 3;
            while (--shifted >= 0)
                value <<= 8;

            // Four bytes are always appended so the decoder can fill its window past the last
            // coded bit.
            var padding = 4;
            while (--padding >= 0)
            {
                Append((byte)(value >> 24));
                value <<= 8;
            }

            var result = new byte[_count];
            Array.Copy(_buffer, result, _count);
            return result;
        }
    }
}

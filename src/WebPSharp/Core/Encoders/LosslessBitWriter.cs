using System;

namespace WebPSharp.Core.Encoders
{
	// Writer for the bit level of VP8L (WebP lossless, RFC 9649).  Unlike VP8 this is
	// a plain LSB-first bit stream with no booleans, so it cannot reuse the arithmetic
	// writer.  The first bit of the stream is bit zero of the first byte.
	internal sealed class LosslessBitWriter
	{
		byte[] _buffer;
		int _byteCount;
		ulong _accumulator;
		int _bitCount;

		public LosslessBitWriter()
			: this(4096)
		{ }

		public LosslessBitWriter(int initialCapacity)
		{
			// The floor of 16 keeps the doubling in Append from ever starting at zero length.
			this._buffer = new byte[initialCapacity < 16 ? 16 : initialCapacity];
		}

		public long BitsWritten
		{
			get { return (long)this._byteCount * 8 + this._bitCount; }
		}

		public void WriteBits(int value, int count)
		{
			if (count == 0)
				return;
			// 32 is the most a uint can carry; at most 7 bits are pending, so 39 bits still fit in
			// the 64-bit accumulator.
			if (count < 0 || count > 32)
				throw new ArgumentOutOfRangeException("count");

			// RFC 9649 section 5.2: the value is written least significant bit first.
			this._accumulator |= (ulong)(uint)value << this._bitCount;
			this._bitCount += count;
			// Whole bytes are flushed at once, leaving fewer than 8 pending bits.
			while (this._bitCount >= 8)
			{
				this.Append((byte)(this._accumulator & 0xFF));
				this._accumulator >>= 8;
				this._bitCount -= 8;
			}
		}

		public void WriteBit(bool value)
		{
			this.WriteBits(value ? 1 : 0, 1);
		}

		// Canonical Huffman codes are transmitted MSB first, so the code is
		// reversed before it is written like any other value.
		public void WriteCode(int code, int length)
		{
			if (length == 0)
				return;
			this.WriteBits(ReverseBits(code, length), length);
		}

		/// <summary>
		/// Example: ReverseBits(0b110, 3) gives 0b011.
		/// </summary>
		public static int ReverseBits(int value, int bitCount)
		{
			int result = 0;
			for (int i = 0; i < bitCount; i++)
			{
				result = (result << 1) | (value & 1);
				value >>= 1;
			}
			return result;
		}

		void Append(byte value)
		{
			if (this._byteCount == this._buffer.Length)
				Array.Resize(ref this._buffer, this._buffer.Length * 2);
			this._buffer[this._byteCount++] = value;
		}

		// The bits above the stream end are left at zero.
		public byte[] ToArray()
		{
			byte[] result = new byte[this._byteCount + (this._bitCount > 0 ? 1 : 0)];
			Array.Copy(this._buffer, result, this._byteCount);
			if (this._bitCount > 0)
				result[this._byteCount] = (byte)(this._accumulator & 0xFF);
			return result;
		}
	}
}

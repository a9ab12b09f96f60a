using System;
using System.Collections.Generic;
using System.IO;

namespace WebPSharp.Core.Encoders
{
	// Writes the RIFF container that carries every WebP.  Odd-length chunks
	// are padded with one byte; the outer size excludes the eight byte
	// RIFF header and includes the padding.
	internal sealed class RiffWriter
	{
		readonly List<Chunk> _chunks = new List<Chunk>();

		public void Add(string tag, byte[] payload)
		{
			if (payload == null)
				return;
			if (tag == null || tag.Length != 4)
				throw new ArgumentException("A chunk tag must be four characters.", "tag");
			this._chunks.Add(new Chunk { Tag = tag, Payload = payload });
		}

		public byte[] ToArray()
		{
			using (MemoryStream body = new MemoryStream())
			{
				WriteTag(body, "WEBP");
				foreach (Chunk chunk in this._chunks)
				{
					WriteTag(body, chunk.Tag);
					WriteUInt32(body, (uint)chunk.Payload.Length);
					body.Write(chunk.Payload, 0, chunk.Payload.Length);
					// The padding byte is not counted in the chunk's own size field but is counted
					// in the RIFF size.
					if ((chunk.Payload.Length & 1) != 0)
						body.WriteByte(0);
				}

				byte[] bodyBytes = body.ToArray();
				using (MemoryStream file = new MemoryStream(bodyBytes.Length + 8))
				{
					WriteTag(file, "RIFF");
					WriteUInt32(file, (uint)bodyBytes.Length);
					file.Write(bodyBytes, 0, bodyBytes.Length);
					return file.ToArray();
				}
			}
		}

		// VP8X feature flags: animation 0x02, xmp 0x04, exif 0x08, alpha 0x10, icc 0x20.
		public static byte[] BuildVp8x(int canvasWidth, int canvasHeight,
			bool hasAlpha, bool hasIcc, bool hasExif, bool hasXmp, bool hasAnimation)
		{
			// 1 << 24 is the most that width - 1 fits in 24 bits.
			if (canvasWidth < 1 || canvasWidth > 1 << 24 || canvasHeight < 1 || canvasHeight > 1 << 24)
				throw new ArgumentOutOfRangeException("canvasWidth", "Canvas size is out of range for VP8X.");

			// Bytes 1 to 3 are reserved and stay zero.
			byte[] payload = new byte[10];
			int flags = 0;
			if (hasIcc) flags |= 1 << 5;
			if (hasAlpha) flags |= 1 << 4;
			if (hasExif) flags |= 1 << 3;
			if (hasXmp) flags |= 1 << 2;
			if (hasAnimation) flags |= 1 << 1;
			payload[0] = (byte)flags;
			// Canvas dimensions are stored minus one, little endian 24-bit.
			WriteUInt24(payload, 4, canvasWidth - 1);
			WriteUInt24(payload, 7, canvasHeight - 1);
			return payload;
		}

		// ANIM: background colour bytes B G R A, loop count 2 bytes (0 = infinite).
		public static byte[] BuildAnim(uint backgroundArgb, int loopCount)
		{
			byte[] payload = new byte[6];
			payload[0] = (byte)backgroundArgb;
			payload[1] = (byte)(backgroundArgb >> 8);
			payload[2] = (byte)(backgroundArgb >> 16);
			payload[3] = (byte)(backgroundArgb >> 24);
			// Out-of-range loop counts are clamped, so a negative count becomes 0, which means
			// infinite.
			int loop = loopCount < 0 ? 0 : (loopCount > 65535 ? 65535 : loopCount);
			payload[4] = (byte)loop;
			payload[5] = (byte)(loop >> 8);
			return payload;
		}

		// ANMF frame header: X/2, Y/2, width-1, height-1, duration (each 3 bytes) + frame flags in byte 15.
		//   bit 0 (1): dispose to background   bit 1 (2): do not blend with the previous frame.
		// The frame's own chunks follow the 16-byte header.
		public static byte[] BuildAnmf(int x, int y, int width, int height, int durationMs,
			bool disposeToBackground, bool blend, byte[] frameChunks)
		{
			// Offsets are stored halved, so odd values could not be represented.
			if ((x & 1) != 0 || (y & 1) != 0)
				throw new ArgumentException("Animation frame offsets must be even.", "x");

			byte[] payload = new byte[16 + frameChunks.Length];
			WriteUInt24(payload, 0, x / 2);
			WriteUInt24(payload, 3, y / 2);
			WriteUInt24(payload, 6, width - 1);
			WriteUInt24(payload, 9, height - 1);
			// The duration is clamped into the 24-bit field rather than wrapped.
			WriteUInt24(payload, 12, durationMs < 0 ? 0 : (durationMs > 0xFFFFFF ? 0xFFFFFF : durationMs));
			int frameFlags = 0;
			if (disposeToBackground) frameFlags |= 1;
			if (!blend) frameFlags |= 2;
			payload[15] = (byte)frameFlags;
			Array.Copy(frameChunks, 0, payload, 16, frameChunks.Length);
			return payload;
		}

		// Packs pre-built sub-chunks (tag + payload) into one blob, each padded to an even
		// length exactly as Add() does.
		public static byte[] PackChunks(params KeyValuePair<string, byte[]>[] chunks)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				foreach (KeyValuePair<string, byte[]> chunk in chunks)
				{
					if (chunk.Value == null)
						continue;
					// Unlike Add, tags here are not checked; a tag shorter than four characters
					// throws inside WriteTag.
					WriteTag(stream, chunk.Key);
					WriteUInt32(stream, (uint)chunk.Value.Length);
					stream.Write(chunk.Value, 0, chunk.Value.Length);
					if ((chunk.Value.Length & 1) != 0)
						stream.WriteByte(0);
				}
				return stream.ToArray();
			}
		}

		static void WriteTag(Stream stream, string tag)
		{
			for (int i = 0; i < 4; i++)
				stream.WriteByte((byte)tag[i]);
		}

		static void WriteUInt32(Stream stream, uint value)
		{
			stream.WriteByte((byte)value);
			stream.WriteByte((byte)(value >> 8));
			stream.WriteByte((byte)(value >> 16));
			stream.WriteByte((byte)(value >> 24));
		}

		static void WriteUInt24(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)value;
			buffer[offset + 1] = (byte)(value >> 8);
			buffer[offset + 2] = (byte)(value >> 16);
		}

		sealed class Chunk
		{
			public string Tag;
			public byte[] Payload;
		}
	}
}

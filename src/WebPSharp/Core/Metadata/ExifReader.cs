using System;
using System.Collections.Generic;
using System.Text;
using Evvevia.Imaging.Metadata;

namespace WebPSharp.Core.Metadata
{
	/// <summary>
	/// Decodes an EXIF payload — a TIFF structure, in 'II' (little-endian) or 'MM'
	/// (big-endian) — into flat tag lists. WebP stores these bytes without the usual
	/// "Exif\0\0" header, so the TIFF header is what starts the data here.
	/// </summary>
	internal static class ExifReader
	{
		/// <summary>Sub-IFDs follow pointers; this bounds how many a crafted file can chain.</summary>
		private const int MaxDirectories = 32;

		/// <summary>Decodes the EXIF payload into tags; empty when the data is not EXIF.</summary>
		public static IList<ExifTag> Read(byte[] data, int offset, int length)
		{
			List<ExifTag> tags = new List<ExifTag>();
			if (data == null || length < 8)
			{
				return tags;
			}

			int position = offset;
			// Offsets inside the TIFF data are relative to its header, not to the buffer start.
			int limit = offset + length;

			// A JPEG-style "Exif\0\0" header is sometimes included; skip over it.
			if (length >= 6 && data[position] == 'E' && data[position + 1] == 'x' &&
				data[position + 2] == 'i' && data[position + 3] == 'f' && data[position + 4] == 0 && data[position + 5] == 0)
			{
				position += 6;
			}

			if (limit - position < 8)
			{
				return tags;
			}

			bool bigEndian;
			if (data[position] == 'I' && data[position + 1] == 'I')
			{
				bigEndian = false;
			}
			else if (data[position] == 'M' && data[position + 1] == 'M')
			{
				bigEndian = true;
			}
			else
			{
				return tags;
			}

			TiffReader r = new TiffReader(data, position, limit, bigEndian);
			// 42 is the TIFF magic number that follows the byte-order mark.
			if (r.ReadUInt16(position + 2) != 42)
			{
				return tags;
			}

			// A crafted file could chain directories in a loop, so every offset followed
			// is remembered and the count is bounded.
			long ifdOffset = r.ReadUInt32(position + 4);
			List<long> visited = new List<long>();
			ExifDirectory directory = ExifDirectory.Image;

			while (ifdOffset > 0 && visited.Count < MaxDirectories)
			{
				if (visited.Contains(ifdOffset))
				{
					break;
				}

				visited.Add(ifdOffset);
				ifdOffset = ReadDirectory(r, ifdOffset, directory, tags, visited);
				// The directory after the main image one in the chain holds thumbnail tags.
				directory = ExifDirectory.Thumbnail;
			}

			return tags;
		}

		private static long ReadDirectory(TiffReader r, long ifdOffset, ExifDirectory directory, List<ExifTag> tags, List<long> visited)
		{
			int position = r.Resolve(ifdOffset);
			if (position < 0 || position + 2 > r.End)
			{
				return 0;
			}

			int entries = r.ReadUInt16(position);
			// Each entry is 12 bytes: id, type, count and a 4-byte value or offset.
			int next = position + 2 + (entries * 12);
			// A directory whose entries run past the data is dropped whole.
			if (next > r.End)
			{
				return 0;
			}

			List<KeyValuePair<ExifDirectory, long>> subDirectories = new List<KeyValuePair<ExifDirectory, long>>();

			for (int i = 0; i < entries; i++)
			{
				int entry = position + 2 + (i * 12);

				int id = r.ReadUInt16(entry);
				ExifType type = (ExifType)r.ReadUInt16(entry + 2);
				long count = r.ReadUInt32(entry + 4);

				switch (id)
				{
					case 0x8769:
					case 0x8825:
					case 0xA005:
						// These pointer tags are also stored as ordinary tags below, besides being
						// followed.
						subDirectories.Add(new KeyValuePair<ExifDirectory, long>(
							id == 0x8825 ? ExifDirectory.Gps :
							id == 0x8769 ? ExifDirectory.Photo : ExifDirectory.Interoperability,
							r.ReadUInt32(entry + 8)));
						break;
				}

				object value = ReadValue(r, entry + 8, type, count);
				if (value != null)
				{
					tags.Add(new ExifTag { Directory = directory, Id = id, Type = type, Value = value });
				}
			}

			foreach (KeyValuePair<ExifDirectory, long> sub in subDirectories)
			{
				// Sub-directories share the visited list and the limit, so a loop through them is
				// also caught.
				if (sub.Value > 0 && !visited.Contains(sub.Value) && visited.Count < MaxDirectories)
				{
					visited.Add(sub.Value);
					ReadDirectory(r, sub.Value, sub.Key, tags, visited);
				}
			}

			if (next + 4 > r.End)
			{
				return 0;
			}

			// The next-directory offset; 0 ends the chain.
			return r.ReadUInt32(next);
		}

		/// <summary>Size in bytes of one element of an EXIF type.</summary>
		private static int SizeOf(ExifType type)
		{
			switch (type)
			{
				case ExifType.Byte:
				case ExifType.Ascii:
				case ExifType.SByte:
				case ExifType.Undefined:
					return 1;
				case ExifType.Short:
				case ExifType.SShort:
					return 2;
				case ExifType.Long:
				case ExifType.SLong:
				case ExifType.Float:
					return 4;
				case ExifType.Rational:
				case ExifType.SRational:
				case ExifType.Double:
					return 8;
				default:
					return 0;
			}
		}

		private static double Divide(double numerator, double denominator)
		{
			if (denominator != 0)
			{
				return numerator / denominator;
			}

			// 0/0 gives NaN; any other zero denominator gives an infinity of the numerator's sign.
			return (numerator == 0) ? double.NaN : ((numerator > 0) ? double.PositiveInfinity : double.NegativeInfinity);
		}

		/// <summary>Decodes one tag value; null when its type is not understood or it lies outside the data.</summary>
		private static object ReadValue(TiffReader r, int valueField, ExifType type, long count)
		{
			int size = SizeOf(type);
			// The bound keeps count * size within int range, so later int casts cannot overflow.
			if (size == 0 || count < 0 || count > int.MaxValue / Math.Max(size, 1))
			{
				return null;
			}

			long total = count * size;

			int p;
			// Values of up to 4 bytes are stored inside the entry itself instead of at an offset.
			if (total <= 4)
			{
				p = valueField;
			}
			else
			{
				p = r.Resolve(r.ReadUInt32(valueField));
				if (p < 0 || p + total > r.End)
				{
					return null;
				}
			}

			if (type == ExifType.Ascii)
			{
				// ASCII is NUL-terminated, and the terminator is the count's last byte.
				int length = (int)count;
				// Stops at the first NUL or at count bytes, whichever comes first.
				int end = 0;
				while (end < length && r.Data[p + end] != 0)
				{
					end++;
				}
				return Encoding.UTF8.GetString(r.Data, p, end);
			}

			if (type == ExifType.Undefined || type == ExifType.Byte || type == ExifType.SByte)
			{
				byte[] bytes = new byte[count];
				Array.Copy(r.Data, p, bytes, 0, (int)count);
				return bytes;
			}

			object[] values = new object[count];
			for (int i = 0; i < count; i++)
			{
				int at = p + (i * size);
				switch (type)
				{
					case ExifType.Short: values[i] = r.ReadUInt16(at); break;
					case ExifType.SShort: values[i] = (short)r.ReadUInt16(at); break;
					case ExifType.Long: values[i] = r.ReadUInt32(at); break;
					case ExifType.SLong: values[i] = (int)r.ReadUInt32(at); break;
					// ReadBytes reverses big-endian bytes because BitConverter reads in the
					// machine's little-endian order.
					case ExifType.Float: values[i] = BitConverter.ToSingle(r.ReadBytes(at, 4), 0); break;
					case ExifType.Double: values[i] = BitConverter.ToDouble(r.ReadBytes(at, 8), 0); break;
					case ExifType.Rational: values[i] = Divide(r.ReadUInt32(at), r.ReadUInt32(at + 4)); break;
					// Signed rationals reinterpret both 32-bit halves as int before dividing.
					case ExifType.SRational: values[i] = Divide((int)r.ReadUInt32(at), (int)r.ReadUInt32(at + 4)); break;
					default: return null;
				}
			}

			// A single value is returned unwrapped; more values give an object array.
			return (count == 1) ? values[0] : values;
		}

		/// <summary>Reads TIFF scalars from a buffer, resolving offsets against a base position.</summary>
		private sealed class TiffReader
		{
			public readonly byte[] Data;
			public readonly int Base;
			public readonly int End;
			private readonly bool _bigEndian;

			public TiffReader(byte[] data, int baseOffset, int end, bool bigEndian)
			{
				Data = data;
				Base = baseOffset;
				End = end;
				_bigEndian = bigEndian;
			}

			/// <summary>The absolute position of a TIFF offset, or -1 when it points outside the data.</summary>
			public int Resolve(long tiffOffset)
			{
				if (tiffOffset < 0)
				{
					return -1;
				}

				long absolute = Base + tiffOffset;
				// An offset equal to End is accepted; callers check the length they read against
				// End.
				return (absolute <= End) ? (int)absolute : -1;
			}

			public int ReadUInt16(int p)
			{
				if (p < 0 || p + 2 > End)
				{
					// Reads past the end give 0 rather than throwing, so truncated data ends
					// directories quietly.
					return 0;
				}
				return _bigEndian ? (Data[p] << 8) | Data[p + 1] : Data[p] | (Data[p + 1] << 8);
			}

			public long ReadUInt32(int p)
			{
				if (p < 0 || p + 4 > End)
				{
					return 0;
				}
				return _bigEndian
					? ((long)Data[p] << 24) | ((long)Data[p + 1] << 16) | ((long)Data[p + 2] << 8) | Data[p + 3]
					: Data[p] | ((long)Data[p + 1] << 8) | ((long)Data[p + 2] << 16) | ((long)Data[p + 3] << 24);
			}

			/// <summary>
			/// Raw bytes of a value, reversed when the data is big-endian so that
			/// BitConverter reads them in little-endian order.
			/// </summary>
			public byte[] ReadBytes(int p, int count)
			{
				byte[] bytes = new byte[count];
				// Out-of-range reads yield zero bytes.
				if (p >= 0 && p + count <= End)
				{
					Array.Copy(Data, p, bytes, 0, count);
				}

				if (_bigEndian)
				{
					Array.Reverse(bytes);
				}
				return bytes;
			}
		}
	}
}

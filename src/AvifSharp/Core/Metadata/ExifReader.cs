/*
 * Decodes an Exif payload held in a window of a byte array into a flat list of ExifTag values. It
 * skips an optional six-byte `Exif\0\0` marker, takes the byte order from the II/MM mark and
 * checks the 42 magic number. It then walks the chain of top-level directories and labels the
 * first Image and every later one Thumbnail. Within each directory, the Exif, GPS and
 * Interoperability pointers are followed depth-first after that directory's own entries. One
 * visited list, capped at 32 entries, is shared by all the directories. TiffReader keeps every
 * read inside the window and resolves offsets against the TIFF header.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evvevia.Imaging.Metadata;
using ExifDirectory = HeifSharp.Core.Metadata.ExifDirectory;
using ExifTag = HeifSharp.Core.Metadata.ExifTag;

namespace AvifSharp.Core.Metadata
{
    // Reads the TIFF structure an Exif payload carries.
    internal static class ExifReader
    {
        // Upper bound on how many directories the IFD chain is allowed to run through.
        private const int MaxDirectories = 32;

        // Reads an Exif payload into tags.
        public static IList<ExifTag> Read(byte[] data, int offset, int length)
        {
            List<ExifTag> tags = new List<ExifTag>();
            if (data == null || length < 8) return tags;

            int start = offset;
            int end = offset + length;
            if (length >= 6 && data[start] == 0x45 && data[start + 1] == 0x78 && data[start + 2] == 0x69 && data[start + 3] == 0x66 && data[start + 4] == 0 && data[start + 5] == 0)
            {
                start += 6;
            }
            // After the marker, eight bytes must remain for the header: two for byte order, two
            // for the magic number and four for the first directory offset. For example, a length
            // of 12 that starts with the marker leaves only 6 bytes, so the result is empty.
            if (end - start < 8) return tags;

            bool bigEndian;
            if (data[start] == 0x49 && data[start + 1] == 0x49) bigEndian = false;
            else if (data[start] == 0x4D && data[start + 1] == 0x4D) bigEndian = true;
            else return tags;

            // The reader's base is `start`, past any marker, so every offset stored in the file is
            // measured from the II/MM bytes.
            TiffReader r = new TiffReader(data, start, end, bigEndian);
            if (r.ReadUInt16(start + 2) != 42) return tags;

            long ifdOffset = r.ReadUInt32(start + 4);
            List<long> visited = new List<long>();
            long next = ifdOffset;
            ExifDirectory directory = ExifDirectory.Image;
            // Sub-directories add themselves to the same visited list, so they count toward the 32
            // limit and stop this loop early if the limit is reached.
            while (next > 0 && visited.Count < MaxDirectories)
            {
                if (visited.Contains(next)) break;
                visited.Add(next);
                next = ReadDirectory(r, next, directory, tags, visited);
                // Only the first directory in the chain is Image; each one after it is labelled
                // Thumbnail.
                directory = ExifDirectory.Thumbnail;
            }
            return tags;
        }

        // Reads one IFD, returns the offset of the next IFD in the chain (0 when there is none).
        private static long ReadDirectory(TiffReader r, long ifdOffset, ExifDirectory directory, List<ExifTag> tags, List<long> visited)
        {
            int ifd = r.Resolve(ifdOffset);
            if (ifd < 0 || ifd + 2 > r.End) return 0;

            int count = r.ReadUInt16(ifd);
            // `next` is the position just past the entries, where the four-byte offset of the next
            // directory sits. For example, 3 entries at position 8 give 8 + 2 + 36 = 46.
            int next = ifd + 2 + count * 12;
            if (next > r.End) return 0;

            // Collected as we go and followed afterwards, depth-first, so the tags stay grouped.
            List<KeyValuePair<ExifDirectory, long>> followers = new List<KeyValuePair<ExifDirectory, long>>();

            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                int id = r.ReadUInt16(entry);
                ExifType type = (ExifType)r.ReadUInt16(entry + 2);
                long num = r.ReadUInt32(entry + 4);

                // Pointer entries are followed later, but they are also kept as ordinary tags by
                // the ReadValue call below.
                if (id == 0x8769 || id == 0x8825 || id == 0xA005)
                {
                    long nested = r.ReadUInt32(entry + 8);
                    ExifDirectory ifdDirectory = id == 0x8825 ? ExifDirectory.Gps : id == 0xA005 ? ExifDirectory.Interoperability : ExifDirectory.Photo;
                    followers.Add(new KeyValuePair<ExifDirectory, long>(ifdDirectory, nested));
                }

                object value = ReadValue(r, entry + 8, type, num);
                if (value != null) tags.Add(new ExifTag { Directory = directory, Id = id, Type = type, Value = value });
            }

            foreach (KeyValuePair<ExifDirectory, long> follower in followers)
            {
                // This directory does the cycle and limit checks for its sub-directories because
                // ReadDirectory does not do them itself. The next-directory offset that a
                // sub-directory returns is thrown away.
                if (follower.Value > 0 && !visited.Contains(follower.Value) && visited.Count < MaxDirectories)
                {
                    visited.Add(follower.Value);
                    ReadDirectory(r, follower.Value, follower.Key, tags, visited);
                }
            }

            // When the four-byte next-directory field does not fit in the window, the chain ends.
            if (next + 4 > r.End) return 0;
            return r.ReadUInt32(next);
        }

        // TIFF type -> bytes one value takes. Zero means the type is not understood.
        private static int SizeOf(ExifType type)
        {
            switch (type)
            {
                case ExifType.Byte:
                case ExifType.Ascii:
                case ExifType.SByte:
                case ExifType.Undefined: return 1;
                case ExifType.Short:
                case ExifType.SShort: return 2;
                case ExifType.Long:
                case ExifType.SLong:
                case ExifType.Float: return 4;
                case ExifType.Rational:
                case ExifType.SRational:
                case ExifType.Double: return 8;
                default: return 0;
            }
        }

        // A rational with a zero denominator is a value, not an error: 0/0 is NaN, x/0 an infinity
        // with the sign of x.
        private static double Divide(double numerator, double denominator)
        {
            // For example, 1/0 gives positive infinity, -3/0 gives negative infinity, and 0/0
            // gives NaN.
            if (denominator != 0) return numerator / denominator;
            if (numerator == 0) return double.NaN;
            return numerator > 0 ? double.PositiveInfinity : double.NegativeInfinity;
        }

        private static object ReadValue(TiffReader r, int valueField, ExifType type, long count)
        {
            int size = SizeOf(type);
            // The limit keeps count * size within int range. For example, a Rational count above
            // 268435455 (int.MaxValue / 8) is rejected.
            if (size == 0 || count < 0 || count > int.MaxValue / Math.Max(size, 1)) return null;

            long byteCount = count * size;
            int p;
            // Values of four bytes or less sit inline in the entry's value field rather than at an
            // offset.
            if (byteCount <= 4)
            {
                p = valueField;
            }
            else
            {
                // Resolve only checks the start position against End, so the next line checks that
                // the whole value fits.
                p = r.Resolve(r.ReadUInt32(valueField));
                if (p < 0 || p + byteCount > r.End) return null;
            }

            switch (type)
            {
                case ExifType.Ascii:
                    int n = (int)count;
                    // The text stops at the first NUL within `count` bytes, or at `count` if there
                    // is none, and is decoded as UTF-8.
                    int nul = 0;
                    while (nul < n && r.Data[p + nul] != 0) nul++;
                    return Encoding.UTF8.GetString(r.Data, p, nul);

                case ExifType.Undefined:
                case ExifType.Byte:
                case ExifType.SByte:
                    // Byte-sized types are copied raw, so byte order does not apply to them.
                    byte[] bytes = new byte[count];
                    Array.Copy(r.Data, p, bytes, 0, (int)count);
                    return bytes;

                default:
                    object[] items = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        int at = p + i * size;
                        switch (type)
                        {
                            case ExifType.Short: items[i] = r.ReadUInt16(at); break;
                            case ExifType.SShort: items[i] = (short)r.ReadUInt16(at); break;
                            case ExifType.Long: items[i] = r.ReadUInt32(at); break;
                            case ExifType.SLong: items[i] = unchecked((int)r.ReadUInt32(at)); break;
                            // ReadBytes reverses big-endian data, which puts the bytes in the
                            // order BitConverter is given here.
                            case ExifType.Float: items[i] = BitConverter.ToSingle(r.ReadBytes(at, 4), 0); break;
                            case ExifType.Double: items[i] = BitConverter.ToDouble(r.ReadBytes(at, 8), 0); break;
                            // A Rational is a UInt32 numerator followed by a UInt32 denominator,
                            // turned into a double; for example, 72/1 gives 72.0.
                            case ExifType.Rational: items[i] = Divide(r.ReadUInt32(at), r.ReadUInt32(at + 4)); break;
                            // Each half is cast to int so that its sign is kept before dividing.
                            case ExifType.SRational: items[i] = Divide(unchecked((int)r.ReadUInt32(at)), unchecked((int)r.ReadUInt32(at + 4))); break;
                            default: return null;
                        }
                    }
                    // A single value comes back as a scalar and several come back as object[], so
                    // callers must handle both shapes.
                    return count == 1 ? items[0] : (object)items;
            }
        }

        // Reads one TIFF stream. tiffOffset values are relative to the TIFF header top left.
        private sealed class TiffReader
        {
            public readonly byte[] Data;
            /// <summary>
            /// Base is the array position of the TIFF header, and End is the exclusive end of the
            /// payload window.
            /// </summary>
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

            // An offset that does not resolve to a position inside the data returns -1.
            public int Resolve(long tiffOffset)
            {
                // Only positions past End are rejected, so a position equal to End is accepted;
                // each read method then checks its own length.
                if (tiffOffset < 0) return -1;
                long position = Base + tiffOffset;
                return position > End ? -1 : (int)position;
            }

            public int ReadUInt16(int p)
            {
                // A read that falls out of range returns 0, which callers treat as an empty
                // directory or the end of the chain.
                if (p < 0 || p + 2 > End) return 0;
                return _bigEndian
                    ? (Data[p] << 8) | Data[p + 1]
                    : Data[p] | (Data[p + 1] << 8);
            }

            public long ReadUInt32(int p)
            {
                if (p < 0 || p + 4 > End) return 0;
                return _bigEndian
                    ? ((long)Data[p] << 24) | ((long)Data[p + 1] << 16) | ((long)Data[p + 2] << 8) | Data[p + 3]
                    : Data[p] | ((long)Data[p + 1] << 8) | ((long)Data[p + 2] << 16) | ((long)Data[p + 3] << 24);
            }

            // Returns the bytes little-endian, as BitConverter expects them.
            public byte[] ReadBytes(int p, int count)
            {
                byte[] bytes = new byte[count];
                // A range outside the window leaves the bytes as zeros, but they are still
                // reversed and returned.
                if (p >= 0 && p + count <= End) Array.Copy(Data, p, bytes, 0, count);
                if (_bigEndian) Array.Reverse(bytes);
                return bytes;
            }
        }
    }
}

/*
 * Parses the TIFF header and image file directories inside an Exif payload into a flat list of
 * tags. Read finds the header, picks the byte order and follows the chain of top-level
 * directories, labelling the first Image and every later one Thumbnail. ReadDirectory decodes each
 * 12-byte entry through ReadValue and then descends into any Exif, GPS or interoperability
 * directory it found. Offsets go through a TiffReader that resolves them against the start of the
 * TIFF header and reads out-of-range integer fields as zero. One visited list, shared by the chain
 * and the sub directories, stops repeats and caps how many directories are read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evvevia.Imaging.Metadata;

namespace HeifSharp.Core.Metadata
{
    /// <summary>
    /// Decodes the TIFF structure inside an Exif payload.
    ///
    /// A few containers omit the "Exif\0\0" marker and start directly at the byte order mark, so the reader
    /// looks for the TIFF header at both positions.
    ///
    /// Only directory entries that can hold a sub directory pointer are followed. Offsets inside the tree
    /// are honoured (directories are not assumed to be laid out in order), and value offsets are checked
    /// against the end of the payload before they are read.
    /// </summary>
    internal static class ExifReader
    {
        /// <summary>
        /// The cap covers top-level and sub directories together, because both add to one visited
        /// list; at most 32 directories are read.
        /// </summary>
        private const int MaxDirectories = 32; // protects against cyclic structures

        public static IList<ExifTag> Read(byte[] data, int offset, int length)
        {
            var tags = new List<ExifTag>();
            // Fewer than 8 bytes cannot hold the byte order mark, the 42 marker and the first
            // directory offset.
            if (data == null || length < 8)
            {
                return tags;
            }

            int position = offset;
            int end = offset + length;
            // Skips the "Exif\0\0" marker when present, so the header is found at either position.
            if (length >= 6 && data[position] == 0x45 && data[position + 1] == 0x78 && data[position + 2] == 0x69 && data[position + 3] == 0x66 && data[position + 4] == 0 && data[position + 5] == 0)
            {
                position += 6;
            }
            // After the marker, 8 header bytes must still remain before the end.
            if (end - position < 8)
            {
                return tags;
            }

            bool bigEndian;
            // "II" means little-endian and "MM" big-endian; anything else is not a TIFF header.
            if (data[position] == 0x49 && data[position + 1] == 0x49)
            {
                bigEndian = false;
            }
            else if (data[position] == 0x4D && data[position + 1] == 0x4D)
            {
                bigEndian = true;
            }
            else
            {
                return tags;
            }

            var reader = new TiffReader(data, position, end, bigEndian);
            // The TIFF header carries the number 42 in the chosen byte order.
            if (reader.ReadUInt16(position + 2) != 0x002A)
            {
                return tags;
            }

            // Directory offsets are relative to the start of the TIFF header, which is the
            // TiffReader's Base.
            long firstOffset = reader.ReadUInt32(position + 4);
            var visited = new List<long>();
            long next = firstOffset;
            var directory = ExifDirectory.Image;
            while (next > 0 && visited.Count < MaxDirectories)
            {
                // visited also holds sub directory offsets, so a chain link pointing at one of
                // them ends the chain too.
                if (visited.Contains(next))
                {
                    break;
                }
                visited.Add(next);
                next = ReadDirectory(reader, next, directory, tags, visited);

                // Every directory after the first in the chain is labelled Thumbnail, however many
                // follow.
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
            // Each entry is 12 bytes, so a directory at position 8 with 3 entries has its next
            // pointer at 8 + 2 + 36 = 46.
            int nextPointer = position + 2 + entries * 12;
            if (nextPointer > r.End)
            {
                // A directory whose entries run past the end yields no tags and ends the chain.
                return 0;
            }

            var pending = new List<KeyValuePair<ExifDirectory, long>>();
            for (int entry = 0; entry < entries; entry++)
            {
                int entryPosition = position + 2 + entry * 12;
                int id = r.ReadUInt16(entryPosition);
                var type = (ExifType)r.ReadUInt16(entryPosition + 2);
                long count = r.ReadUInt32(entryPosition + 4);
                // Exif, GPS and interoperability directory pointers.
                if (id == 0x8769 || id == 0x8825 || id == 0xA005)
                {
                    long pointer = r.ReadUInt32(entryPosition + 8);
                    var subDirectory = id == 0x8769 ? ExifDirectory.Photo :
                        id == 0x8825 ? ExifDirectory.Gps : ExifDirectory.Interoperability;
                    pending.Add(new KeyValuePair<ExifDirectory, long>(subDirectory, pointer));
                }

                object value = ReadValue(r, entryPosition + 8, type, count);
                if (value != null)
                {
                    tags.Add(new ExifTag { Directory = directory, Id = id, Type = type, Value = value });
                }
            }

            // Sub directories are read after all entries of the current directory, depth first, so
            // a parent's tags precede its children's.
            foreach (var sub in pending)
            {
                // Zero, already-seen and over-the-cap pointers are skipped.
                if (sub.Value > 0 && !visited.Contains(sub.Value) && visited.Count < MaxDirectories)
                {
                    visited.Add(sub.Value);
                    ReadDirectory(r, sub.Value, sub.Key, tags, visited);
                }
            }

            // A missing next pointer ends the chain instead of reading past the end.
            if (nextPointer + 4 > r.End)
            {
                return 0;
            }
            // A value of 0 stops the loop in Read.
            return r.ReadUInt32(nextPointer);
        }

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
                    // Unknown types give 0, which makes ReadValue return null and drops the entry.
                    return 0;
            }
        }

        // A zero denominator gives an infinity (x/0), or NaN when the numerator is zero too (0/0).
        private static double Divide(double numerator, double denominator)
        {
            if (denominator != 0)
            {
                return numerator / denominator;
            }
            if (numerator == 0)
            {
                return double.NaN;
            }
            return numerator > 0 ? double.PositiveInfinity : double.NegativeInfinity;
        }

        private static object ReadValue(TiffReader r, int valueField, ExifType type, long count)
        {
            int elementSize = SizeOf(type);
            // Rejecting counts above int.MaxValue / elementSize keeps count * elementSize and
            // later int casts from overflowing.
            if (elementSize == 0 || count < 0 || count > int.MaxValue / Math.Max(elementSize, 1))
            {
                return null;
            }

            long total = count * elementSize;
            int position;
            // Values of up to 4 bytes sit in the entry's value field itself: two Shorts fit
            // inline, while three (6 bytes) go through an offset.
            if (total <= 4)
            {
                position = valueField;
            }
            else
            {
                position = r.Resolve(r.ReadUInt32(valueField));
                // An out-of-range offset drops the tag rather than reading a partial value.
                if (position < 0 || position + total > r.End)
                {
                    return null;
                }
            }

            if (type == ExifType.Ascii)
            {
                // Text ends at the first NUL within count: count 5 over "abc\0\0" yields "abc". It
                // is decoded as UTF-8.
                int length = (int)count;
                int terminator = 0;
                while (terminator < length && r.Data[position + terminator] != 0)
                {
                    terminator++;
                }
                return Encoding.UTF8.GetString(r.Data, position, terminator);
            }

            // Byte, SByte and Undefined values all come back as raw byte arrays.
            if (type == ExifType.Undefined || type == ExifType.Byte || type == ExifType.SByte)
            {
                var raw = new byte[count];
                Array.Copy(r.Data, position, raw, 0, (int)count);
                return raw;
            }

            // Other types are read element by element into boxed values.
            var values = new object[count];
            for (int index = 0; index < count; index++)
            {
                int p = position + index * elementSize;
                switch (type)
                {
                    case ExifType.Short:
                        values[index] = r.ReadUInt16(p);
                        break;
                    case ExifType.SShort:
                        values[index] = (short)r.ReadUInt16(p);
                        break;
                    case ExifType.Long:
                        values[index] = r.ReadUInt32(p);
                        break;
                    case ExifType.SLong:
                        values[index] = (int)r.ReadUInt32(p);
                        break;
                    case ExifType.Float:
                        // ReadBytes has already reversed big-endian data, so the bytes reach
                        // BitConverter in little-endian order.
                        values[index] = BitConverter.ToSingle(r.ReadBytes(p, 4), 0);
                        break;
                    case ExifType.Double:
                        values[index] = BitConverter.ToDouble(r.ReadBytes(p, 8), 0);
                        break;
                    case ExifType.Rational:
                        // A rational 72/1 becomes 72.0; 0/0 becomes NaN through Divide.
                        values[index] = Divide(r.ReadUInt32(p), r.ReadUInt32(p + 4));
                        break;
                    case ExifType.SRational:
                        values[index] = Divide((int)r.ReadUInt32(p), (int)r.ReadUInt32(p + 4));
                        break;
                    default:
                        return null;
                }
            }
            // A single element is returned on its own; counts of 0 or above 1 return the array.
            return count == 1 ? values[0] : values;
        }

        /// <summary>
        /// Reads integers in the payload's byte order, bounded by End, from absolute positions in
        /// Data.
        /// </summary>
        private sealed class TiffReader
        {
            public readonly byte[] Data;
            public readonly int Base;
            public readonly int End;
            private readonly bool _bigEndian;

            public TiffReader(byte[] data, int baseOffset, int end, bool bigEndian)
            {
                this.Data = data;
                this.Base = baseOffset;
                this.End = end;
                this._bigEndian = bigEndian;
            }

            /// <summary>Converts a TIFF relative offset into an absolute index, or -1.</summary>
            public int Resolve(long tiffOffset)
            {
                if (tiffOffset < 0)
                {
                    return -1;
                }
                long absolute = Base + tiffOffset;
                // A result equal to End is still accepted; callers check the size they need
                // against End.
                return absolute <= End ? (int)absolute : -1;
            }

            public int ReadUInt16(int p)
            {
                // Returns 0 when the two bytes would cross End, so a truncated field reads as
                // zero.
                if (p < 0 || p + 2 > End)
                {
                    return 0;
                }
                return _bigEndian
                    ? (Data[p] << 8) | Data[p + 1]
                    : Data[p] | (Data[p + 1] << 8);
            }

            public long ReadUInt32(int p)
            {
                if (p < 0 || p + 4 > End)
                {
                    return 0;
                }
                // Returned as long so values of 2^31 and above stay positive.
                return _bigEndian
                    ? ((long)Data[p] << 24) | ((long)Data[p + 1] << 16) | ((long)Data[p + 2] << 8) | Data[p + 3]
                    : (long)Data[p] | ((long)Data[p + 1] << 8) | ((long)Data[p + 2] << 16) | ((long)Data[p + 3] << 24);
            }

            public byte[] ReadBytes(int p, int count)
            {
                var raw = new byte[count];
                // Out of range, the array stays zero-filled instead of failing.
                if (p >= 0 && p + count <= End)
                {
                    Array.Copy(Data, p, raw, 0, count);
                }
                if (_bigEndian)
                {
                    Array.Reverse(raw);
                }
                return raw;
            }
        }
    }
}

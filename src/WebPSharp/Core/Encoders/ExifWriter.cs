/*
 * Turns the property items of a GDI+ bitmap into a self-contained little-endian TIFF block. Build
 * filters the items, sorts them by tag and splits them into a main directory, an EXIF
 * sub-directory and a GPS sub-directory. Serialise then lays these out back to back after the
 * 8-byte header, sizing each directory before writing so that the two sub-directory pointer
 * entries in the main directory carry real offsets. Each directory is written as its entry table
 * followed by any values too long to sit inline. Null comes back whenever nothing survives the
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Serialises a GDI+ bitmap's property items as a standalone TIFF block for the EXIF chunk.
    /// The entry data is carried over verbatim; only the layout around it is rebuilt, because
    /// GDI+ leaves the absolute offsets inside that block pointing at the file it came from.
    /// </summary>
    internal static class ExifWriter
    {
        // Pointer and profile tags are dropped; the sub-IFD pointers are regenerated from the
        // rebuilt directories, since the old values are meaningless once offsets move.
        private const int ExifIfdPointer = 0x8769;
        private const int GpsIfdPointer = 0x8825;
        private const int InteroperabilityIfdPointer = 0xA005;
        private const int IccProfileTag = 0x8773;

        // Tags in the GDI+ private range are GDI+'s own metadata (thumbnail, resolution,
        // palette) rather than photo data.
        private const int HighestGpsTag = 0x001E;
        /// <summary>
        /// Inclusive bounds; Build skips every tag from the first to the last.
        /// </summary>
        private const int GdiPlusPropertyFirst = 0x5000;
        private const int GdiPlusPropertyLast = 0x51FF;

        /// <summary>
        /// Tags in this set go to the EXIF sub-directory instead of the main one.
        /// </summary>
        private static readonly HashSet<int> ExifIfdTags = new HashSet<int>(new[]
        {
            0x829A, 0x829D, 0x8822, 0x8824, 0x8827, 0x8828, 0x8830, 0x8832, 0x8833,
            0x8834, 0x8835, 0x9000, 0x9003, 0x9004, 0x9010, 0x9011, 0x9012, 0x9101,
            0x9102, 0x9201, 0x9202, 0x9203, 0x9204, 0x9205, 0x9206, 0x9207, 0x9208,
            0x9209, 0x920A, 0x927C, 0x9286, 0x9290, 0x9291, 0x9292, 0xA000, 0xA001,
            0xA002, 0xA003, 0xA004, 0xA20B, 0xA20C, 0xA20E, 0xA20F, 0xA210, 0xA214,
            0xA215, 0xA217, 0xA300, 0xA301, 0xA302, 0xA401, 0xA402, 0xA403, 0xA404,
            0xA405, 0xA406, 0xA407, 0xA408, 0xA409, 0xA40A, 0xA40B, 0xA40C, 0xA420,
            0xA430, 0xA431, 0xA432, 0xA433, 0xA434, 0xA435
        });

        // Tags describing the original image's layout and strip data, which would be wrong
        // once the metadata is detached from that image.
        private static readonly HashSet<int> StructuralTags = new HashSet<int>(new[]
        {
            0x00FE, 0x00FF, 0x0102, 0x0103, 0x0106, 0x0107, 0x010A, 0x010B, 0x010C,
            0x0111, 0x0115, 0x0116, 0x0117, 0x011C, 0x0140, 0x0142, 0x0143, 0x0144,
            0x0145, 0x014A, 0x0201, 0x0202
        });

        /// <summary>Returns null when the bitmap carries no TIFF-compatible metadata worth keeping.</summary>
        public static byte[] FromPropertyItems(Bitmap bitmap)
        {
            if (bitmap == null)
                return null;

            // Any exception while reading PropertyItems is swallowed and reported as no metadata.
            PropertyItem[] items;
            try
            {
                items = bitmap.PropertyItems;
            }
            catch (Exception)
            {
                return null;
            }

            if (items == null || items.Length == 0)
                return null;

            return Build(items);
        }

        public static byte[] Build(PropertyItem[] items)
        {
            var image = new List<Entry>();
            var exif = new List<Entry>();
            var gps = new List<Entry>();

            foreach (var item in items)
            {
                // Items without a value are dropped, since sizing and writing both read
                // Value.Length.
                if (item.Value == null)
                    continue;

                // Old pointer values refer to the source file's offsets, so they are discarded
                // here and Serialise regenerates the ones it needs.
                switch (item.Id)
                {
                    case ExifIfdPointer:
                    case InteroperabilityIfdPointer:
                    case GpsIfdPointer:
                    case IccProfileTag:
                        continue;
                }

                if (item.Id >= GdiPlusPropertyFirst && item.Id <= GdiPlusPropertyLast)
                    continue;
                if (StructuralTags.Contains(item.Id))
                    continue;

                var entry = new Entry
                {
                    Tag = item.Id,
                    Type = item.Type,
                    Value = item.Value,
                    Count = CountFor(item.Type, item.Len)
                };

                // Classification order is the EXIF set first, then any tag at or below
                // HighestGpsTag goes to GPS, and everything else goes to the main directory.
                if (ExifIfdTags.Contains(item.Id))
                    exif.Add(entry);
                else if (item.Id <= HighestGpsTag)
                    gps.Add(entry);
                else
                    image.Add(entry);
            }

            // When every item was filtered out, no TIFF block is produced at all.
            if (image.Count == 0 && exif.Count == 0 && gps.Count == 0)
                return null;

            return Serialise(image, exif, gps);
        }

        /// <summary>
        /// Count is in units of the type: type 5 (8-byte unit) with Len 16 gives Count 2.
        /// </summary>
        private static int CountFor(short type, int byteLength)
        {
            var unit = SizeOf(type);
            return unit > 0 ? byteLength / unit : byteLength;
        }

        /// <summary>
        /// Byte width of one value of each TIFF field type code; codes outside the table are
        /// treated as one byte wide.
        /// </summary>
        private static int SizeOf(short type)
        {
            switch (type)
            {
                case 1: case 2: case 6: case 7: return 1;
                case 3: case 8: return 2;
                case 4: case 9: case 11: return 4;
                case 5: case 10: case 12: return 8;
                default: return 1;
            }
        }

        private static byte[] Serialise(List<Entry> image, List<Entry> exif, List<Entry> gps)
        {
            // Entries within each directory are kept in ascending tag order, as TIFF directories
            // require.
            image.Sort(CompareTag);
            exif.Sort(CompareTag);
            gps.Sort(CompareTag);

            // The pointer entries start with a zeroed 4-byte value and are added before sizing, so
            // the main directory's size already counts them; their values are patched once the
            // offsets are known.
            Entry exifPointer = null;
            Entry gpsPointer = null;
            if (exif.Count > 0)
            {
                exifPointer = new Entry { Tag = ExifIfdPointer, Type = 4, Count = 1, Value = new byte[4] };
                image.Add(exifPointer);
            }
            if (gps.Count > 0)
            {
                gpsPointer = new Entry { Tag = GpsIfdPointer, Type = 4, Count = 1, Value = new byte[4] };
                image.Add(gpsPointer);
            }
            // Sorted again because the pointer entries were appended after the first sort.
            image.Sort(CompareTag);

            // Size each directory first so its pointer fields can be written with real offsets.
            var imageSize = DirectorySize(image);
            // An empty sub-directory takes zero bytes and is never written.
            var exifSize = exif.Count > 0 ? DirectorySize(exif) : 0;
            var gpsSize = gps.Count > 0 ? DirectorySize(gps) : 0;

            // The directories sit back to back after the header. For example, a main directory of
            // 3 entries with no overflow is 2 + 36 + 4 = 42 bytes, so EXIF starts at 50 and GPS at
            // 50 plus the EXIF size.
            var imageOffset = 8;
            var exifOffset = imageOffset + imageSize;
            var gpsOffset = exifOffset + exifSize;

            // The patched array is the same Value held by the entry in image, so the offset lands
            // in the serialized main directory.
            if (exifPointer != null)
                WriteInt32(exifPointer.Value, 0, exifOffset);
            if (gpsPointer != null)
                WriteInt32(gpsPointer.Value, 0, gpsOffset);

            using (var stream = new MemoryStream())
            {
                // Little-endian header, matching the WebP container itself.
                stream.WriteByte((byte)'I');
                // 'II' marks little-endian byte order, 42 is the TIFF magic number, and 8 points
                // to the first directory straight after this header.
                stream.WriteByte((byte)'I');
                WriteUInt16(stream, 42);
                WriteUInt32(stream, 8);

                // Directories are written in the order their offsets were computed, and each call
                // emits exactly DirectorySize bytes, so stream positions match the precomputed
                // offsets. Every next-IFD link is 0, so the sub-directories are reached only
                // through the pointer entries.
                WriteDirectory(stream, image, imageOffset, 0);
                if (exif.Count > 0)
                    WriteDirectory(stream, exif, exifOffset, 0);
                if (gps.Count > 0)
                    WriteDirectory(stream, gps, gpsOffset, 0);

                return stream.ToArray();
            }
        }

        private static int CompareTag(Entry a, Entry b)
        {
            return a.Tag.CompareTo(b.Tag);
        }

        private static int DirectorySize(List<Entry> entries)
        {
            // Count field (2 bytes), 12 bytes per entry and the 4-byte link, plus out-of-line
            // values padded to even length. For example, 3 entries with 10- and 5-byte values give
            // 42 + 10 + 6 = 58.
            var size = 2 + entries.Count * 12 + 4;
            foreach (var entry in entries)
            {
                if (entry.Value.Length > 4)
                    size += entry.Value.Length + (entry.Value.Length & 1);
            }
            return size;
        }

        private static void WriteDirectory(Stream stream, List<Entry> entries, int directoryOffset, int nextIfd)
        {
            // Data for entries that do not fit inline starts straight after the link field.
            var dataOffset = directoryOffset + 2 + entries.Count * 12 + 4;

            WriteUInt16(stream, entries.Count);

            var overflow = new List<byte[]>();
            foreach (var entry in entries)
            {
                WriteUInt16(stream, entry.Tag);
                WriteUInt16(stream, entry.Type);
                WriteUInt32(stream, entry.Count);

                // A value of up to 4 bytes goes left-aligned into the 4-byte field and is
                // zero-padded on the right.
                if (entry.Value.Length <= 4)
                {
                    var inline = new byte[4];
                    Array.Copy(entry.Value, inline, entry.Value.Length);
                    stream.Write(inline, 0, 4);
                }
                else
                {
                    // A longer value is replaced by its absolute offset in the block and queued;
                    // dataOffset advances by the padded length, so each value starts at an even
                    // offset.
                    WriteUInt32(stream, dataOffset);
                    overflow.Add(entry.Value);
                    dataOffset += entry.Value.Length + (entry.Value.Length & 1);
                }
            }

            WriteUInt32(stream, nextIfd);

            // Overflow data follows the link field in entry order, matching the offsets handed out
            // above, and an odd length gets one zero pad byte.
            foreach (var data in overflow)
            {
                stream.Write(data, 0, data.Length);
                if ((data.Length & 1) != 0)
                    stream.WriteByte(0x00);
            }
        }

        /// <summary>
        /// Low byte first, matching the 'II' header.
        /// </summary>
        private static void WriteUInt16(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
        }

        private static void WriteUInt32(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 24));
        }

        /// <summary>
        /// Same little-endian layout as WriteUInt32, but into an array; it is used to patch the
        /// pointer entry values.
        /// </summary>
        private static void WriteInt32(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }

        /// <summary>
        /// Count is in units of Type, not bytes, while the length of Value alone decides between
        /// inline and out-of-line storage.
        /// </summary>
        private sealed class Entry
        {
            public int Tag;
            public short Type;
            public int Count;
            public byte[] Value;
        }
    }
}

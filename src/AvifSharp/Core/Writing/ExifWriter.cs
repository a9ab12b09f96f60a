using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace AvifSharp.Core.Writing
{
    // Writes an Exif payload (a little-endian TIFF structure) for an AVIF from a bitmap's
    // property items.
    internal static class ExifWriter
    {
        private const int ExifIfdPointer = 0x8769;
        private const int GpsIfdPointer = 0x8825;
        private const int InteroperabilityIfdPointer = 0xA005;

        // The ICC profile tag, which is left out of the payload.
        private const int IccProfileTag = 0x8773;

        // The XMP packet tag.
        private const int XmpTag = 0x02BC;

        // Tags below this go to the GPS directory.
        private const int HighestGpsTag = 31;

        // The range GDI+ uses for its own property tags.
        private const int GdiPlusPropertyFirst = 0x5000;
        private const int GdiPlusPropertyLast = 0x51FF;

        // Tags that belong in the Exif sub-directory rather than the image directory.
        private static readonly HashSet<int> ExifIfdTags = new HashSet<int>
        {
            0x829A, 0x829D, 0x8822, 0x8824, 0x8827, 0x8828, 0x8830, 0x8832, 0x8833, 0x8834, 0x8835, // ExposureTime ... ISOSpeedLatitudezzz
            0x9000, 0x9003, 0x9004, 0x9010, 0x9011, 0x9012, 0x9101, 0x9102,                         // ExifVersion ... CompressedBitsPerPixel
            0x9201, 0x9202, 0x9203, 0x9204, 0x9205, 0x9206, 0x9207, 0x9208, 0x9209, 0x920A,         // ShutterSpeedValue ... FocalLength
            0x927C, 0x9286, 0x9290, 0x9291, 0x9292,                                                 // MakerNote ... SubSecTimeDigitized
            0xA000, 0xA001, 0xA002, 0xA003, 0xA004, 0xA20B, 0xA20C, 0xA20E, 0xA20F,                 // FlashpixVersion ... FocalPlaneYResolution
            0xA210, 0xA214, 0xA215, 0xA217, 0xA300, 0xA301, 0xA302, 0xA401, 0xA402, 0xA403,         // FocalPlaneResolutionUnit ... WhiteBalance
            0xA404, 0xA405, 0xA406, 0xA407, 0xA408, 0xA409, 0xA40A, 0xA40B, 0xA40C, 0xA420,         // DigitalZoomRatio ... ImageUniqueID
            0xA430, 0xA431, 0xA432, 0xA433, 0xA434, 0xA435,                                         // CameraOwnerName ... LensSerialNumber
        };

        // Tags that describe the layout and addressing of the source image data, which do not
        // carry over to the new file.
        private static readonly HashSet<int> StructuralTags = new HashSet<int>
        {
            0x00FE, 0x00FF, 0x0102, 0x0103, 0x0106, 0x0107, 0x010A, 0x010B, 0x010C, 0x0111, // headers and strip addressing
            0x0115, 0x0116, 0x0117, 0x011C, 0x0140, 0x0142, 0x0143, 0x0144, 0x0145, 0x014A, // samples, rows, strips, colour map
            0x0201, 0x0202,                                                                 // JPEG interchange format
        };

        // Returns null when the image has no Exif worth writing, so callers can pass an absent payload
        // on rather than a header wrapped around nothing.
        public static byte[] FromPropertyItems(Bitmap bitmap)
        {
            if (bitmap == null) return null;
            PropertyItem[] items;
            try { items = bitmap.PropertyItems; }
            catch (Exception) { return null; }
            if (items == null || items.Length == 0) return null;
            return Build(items);
        }

        // The Exif payload of a bitmap's property items, or null when there is none worth
        // writing.
        public static byte[] Write(PropertyItem[] items)
        {
            if (items == null || items.Length == 0) return null;
            return Build(items);
        }

        // The XMP packet GDI+ keeps in tag 700 (XMLPacket), or null.
        public static byte[] ExtractXmp(PropertyItem[] items)
        {
            if (items == null) return null;
            foreach (PropertyItem item in items)
            {
                if (item.Id == XmpTag && item.Value != null && item.Value.Length > 0) return item.Value;
            }
            return null;
        }

        // An Exif item holds a four-byte big-endian offset to the TIFF header before the TIFF
        // data; the header follows at once, so the offset is zero.
        public static byte[] WrapForItem(byte[] tiff)
        {
            byte[] payload = new byte[4 + tiff.Length];
            Array.Copy(tiff, 0, payload, 4, tiff.Length);
            return payload;
        }

        public static byte[] Build(PropertyItem[] items)
        {
            List<Entry> image = new List<Entry>();
            List<Entry> exif = new List<Entry>();
            List<Entry> gps = new List<Entry>();

            foreach (PropertyItem item in items)
            {
                if (item.Value == null) continue;
                // Pointer tags are left out because Serialise writes fresh ones with offsets for
                // the new layout.
                if (item.Id == ExifIfdPointer || item.Id == GpsIfdPointer || item.Id == InteroperabilityIfdPointer || item.Id == IccProfileTag) continue;
                if (item.Id >= GdiPlusPropertyFirst && item.Id <= GdiPlusPropertyLast) continue;
                if (StructuralTags.Contains(item.Id)) continue;

                Entry entry = new Entry { Tag = item.Id, Type = item.Type, Value = item.Value, Count = CountFor(item.Type, item.Len) };
                if (ExifIfdTags.Contains(item.Id)) exif.Add(entry);
                else if (item.Id < HighestGpsTag) gps.Add(entry);
                else image.Add(entry);
            }

            // Null, not an empty TIFF, when every item was filtered out.
            if (image.Count == 0 && exif.Count == 0 && gps.Count == 0) return null;

            return Serialise(image, exif, gps);
        }

        // Number of values a tag of the given type and byte length holds.
        private static int CountFor(short type, int byteLength)
        {
            int size = SizeOf(type);
            // A single LONG of 4 bytes gives a count of 1; a RATIONAL of 16 bytes gives 2.
            return size <= 0 ? byteLength : byteLength / size;
        }

        private static int SizeOf(short type)
        {
            switch (type)
            {
                case 1: case 2: case 6: case 7: return 1;
                case 3: case 8: return 2;
                case 4: case 9: case 11: return 4;
                case 5: case 10: case 12: return 8;
                // Unknown types count one value per byte, so their count equals their byte length.
                default: return 1;
            }
        }

        // Directories are written in ascending tag order, as TIFF requires. The pointers to the Exif
        // and GPS directories are added to the image directory and filled in once every directory's
        // size is known.
        private static byte[] Serialise(List<Entry> image, List<Entry> exif, List<Entry> gps)
        {
            image.Sort(CompareTag);
            exif.Sort(CompareTag);
            gps.Sort(CompareTag);

            Entry exifPointer = null, gpsPointer = null;
            // The pointer value is a placeholder of four zero bytes until the directory offsets
            // are known.
            if (exif.Count > 0) { exifPointer = new Entry { Tag = ExifIfdPointer, Type = 4, Count = 1, Value = new byte[4] }; image.Add(exifPointer); }
            if (gps.Count > 0) { gpsPointer = new Entry { Tag = GpsIfdPointer, Type = 4, Count = 1, Value = new byte[4] }; image.Add(gpsPointer); }
            // Sorting again keeps the image directory in ascending order with the pointer tags now
            // inside it.
            image.Sort(CompareTag);

            int imageSize = DirectorySize(image);
            int exifSize = exif.Count > 0 ? DirectorySize(exif) : 0;
            int gpsSize = gps.Count > 0 ? DirectorySize(gps) : 0;

            const int tiffHeaderSize = 8;
            // Directories are laid out back to back after the header: image, then Exif, then GPS,
            // each followed by its own out-of-line values.
            int exifOffset = tiffHeaderSize + imageSize;
            int gpsOffset = exifOffset + exifSize;

            if (exifPointer != null) WriteInt32(exifPointer.Value, 0, exifOffset);
            if (gpsPointer != null) WriteInt32(gpsPointer.Value, 0, gpsOffset);

            using (MemoryStream data = new MemoryStream())
            {
                // Little-endian TIFF header.
                data.WriteByte(0x49); data.WriteByte(0x49);
                WriteUInt16(data, 42);
                WriteUInt32(data, tiffHeaderSize);

                // Every directory gets a next-IFD of 0, so the payload holds a single-link chain
                // with no thumbnail.
                WriteDirectory(data, image, tiffHeaderSize, 0);
                if (exif.Count > 0) WriteDirectory(data, exif, exifOffset, 0);
                if (gps.Count > 0) WriteDirectory(data, gps, gpsOffset, 0);

                return data.ToArray();
            }
        }

        private static int CompareTag(Entry a, Entry b)
        {
            return a.Tag.CompareTo(b.Tag);
        }

        private static int DirectorySize(List<Entry> entries)
        {
            // Two bytes of count, 12 per entry and 4 for the next-IFD offset; values over four
            // bytes are added after, padded to an even length.
            int size = 2 + entries.Count * 12 + 4;
            foreach (Entry entry in entries)
            {
                if (entry.Value.Length > 4) size += entry.Value.Length + (entry.Value.Length & 1);
            }
            return size;
        }

        private static void WriteDirectory(Stream stream, List<Entry> entries, int directoryOffset, int nextIfd)
        {
            // Out-of-line values start right after this directory's fixed part, which is why the
            // offsets passed in must match DirectorySize.
            int indirect = directoryOffset + 2 + entries.Count * 12 + 4;
            WriteUInt16(stream, entries.Count);

            List<byte[]> trailing = new List<byte[]>();
            foreach (Entry entry in entries)
            {
                WriteUInt16(stream, entry.Tag);
                WriteUInt16(stream, entry.Type);
                WriteUInt32(stream, entry.Count);

                if (entry.Value.Length <= 4)
                {
                    // The field is four bytes; the rest is zero.
                    byte[] field = new byte[4];
                    Array.Copy(entry.Value, field, entry.Value.Length);
                    stream.Write(field, 0, 4);
                }
                else
                {
                    WriteUInt32(stream, indirect);
                    trailing.Add(entry.Value);
                    // Each value is kept at an even offset, matching the padding byte written
                    // below and the size DirectorySize reckons.
                    indirect += entry.Value.Length + (entry.Value.Length & 1);
                }
            }
            WriteUInt32(stream, nextIfd);

            foreach (byte[] value in trailing)
            {
                stream.Write(value, 0, value.Length);
                if ((value.Length & 1) != 0) stream.WriteByte(0);
            }
        }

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

        private static void WriteInt32(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)value;
            buffer[offset + 1] = (byte)(value >> 8);
            buffer[offset + 2] = (byte)(value >> 16);
            buffer[offset + 3] = (byte)(value >> 24);
        }

        private sealed class Entry
        {
            public int Tag;
            public short Type;
            public int Count;
            public byte[] Value;
        }
    }
}

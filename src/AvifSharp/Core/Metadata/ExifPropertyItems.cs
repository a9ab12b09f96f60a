using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Reflection;

namespace AvifSharp.Core.Metadata
{
    // Turns an Exif payload into GDI+ PropertyItems by walking the TIFF structure itself.
    public static class ExifPropertyItems
    {
        private const int ExifIfdPointer = 0x8769;

        private const int GpsIfdPointer = 0x8825;

        private const int InteroperabilityIfdPointer = 0xA005;

        public const int XmpPacketTag = 0x02BC;

        // Upper bound on how many EXIF directories the reader is willing to
        // chase. A well-formed IFD chain never gets anywhere near this, so
        // it only matters for malformed files with a cyclic pointer chain.
        private const int MaxDirectories = 32;

        // Constructs a PropertyItem through its (private) parameterless
        // constructor. Reflection is used because PropertyItem is sealed and
        // offers no public way to create one; the constructor is cached once.
        private static ConstructorInfo _constructor;

        // Accepts a TIFF structure, with or without a leading six-byte
        // `Exif\0\0` marker.
        public static PropertyItem[] FromExif(byte[] tiff)
        {
            List<PropertyItem> items = new List<PropertyItem>();

            if (tiff == null || tiff.Length < 8)
            {
                return items.ToArray();
            }

            int offset = 0;
            if (tiff.Length >= 6 &&
                tiff[0] == 0x45 && tiff[1] == 0x78 && tiff[2] == 0x69 &&
                tiff[3] == 0x66 && tiff[4] == 0x00 && tiff[5] == 0x00)
            {
                offset = 6;
            }

            if (tiff.Length - offset < 8)
            {
                return items.ToArray();
            }

            bool bigEndian;
            if (tiff[offset] == 0x49 && tiff[offset + 1] == 0x49)
            {
                bigEndian = false;
            }
            else if (tiff[offset] == 0x4D && tiff[offset + 1] == 0x4D)
            {
                bigEndian = true;
            }
            else
            {
                return items.ToArray();
            }

            if (ReadUInt16(tiff, offset + 2, bigEndian) != 42)
            {
                return items.ToArray();
            }

            long ifdOffset = ReadUInt32(tiff, offset + 4, bigEndian);
            List<long> visited = new List<long>();
            ReadDirectory(tiff, offset, bigEndian, ifdOffset, items, visited);

            return items.ToArray();
        }

        private static void ReadDirectory(byte[] tiff, int tiffBase, bool bigEndian, long ifdOffset, List<PropertyItem> items, List<long> visited)
        {
            // Null or zero offsets, a repeat, or reaching the cap all stop the walk quietly.
            if (ifdOffset <= 0 || visited.Count >= MaxDirectories || visited.Contains(ifdOffset))
            {
                return;
            }

            visited.Add(ifdOffset);

            // The offset is relative to the TIFF header, which sits six bytes in when the Exif
            // marker is present.
            int ifd = tiffBase + (int)ifdOffset;
            if (ifd < 0 || ifd + 2 > tiff.Length)
            {
                return;
            }

            int count = ReadUInt16(tiff, ifd, bigEndian);
            // If the whole entry table does not fit, the directory yields no items at all.
            if (ifd + 2 + count * 12 > tiff.Length)
            {
                return;
            }

            // Collected as the directory is walked and followed once the walk
            // is done, rather than recursed into from inside it.
            List<long> pointers = new List<long>();

            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                int id = ReadUInt16(tiff, entry, bigEndian);
                short type = (short)ReadUInt16(tiff, entry + 2, bigEndian);
                long num = ReadUInt32(tiff, entry + 4, bigEndian);

                // The pointer entries themselves are still turned into PropertyItems, carrying
                // their offsets into the source payload.
                if (id == ExifIfdPointer || id == GpsIfdPointer || id == InteroperabilityIfdPointer)
                {
                    pointers.Add(ReadUInt32(tiff, entry + 8, bigEndian));
                }

                byte[] value = ReadValue(tiff, tiffBase, bigEndian, entry + 8, type, num);
                if (value != null)
                {
                    items.Add(Create(id, type, value));
                }
            }

            // The IFD chain beyond the first directory is not followed; only nested Exif, GPS and
            // Interoperability directories are read.
            foreach (long pointer in pointers)
            {
                ReadDirectory(tiff, tiffBase, bigEndian, pointer, items, visited);
            }
        }

        // Resolves a single IFD entry's value bytes. Values of four
        // bytes or less live directly in the entry's trailing four
        // bytes (which is why `valueField` is taken separately);
        // anything larger is addressed by a UInt32 offset relative
        // to the start of the TIFF header, not to the entry itself.
        private static byte[] ReadValue(byte[] tiff, int tiffBase, bool bigEndian, int valueField, short type, long count)
        {
            int size = SizeOf(type);
            // Unknown types return zero here, so their entries are skipped rather than copied as
            // raw bytes.
            if (size == 0 || count < 0 || count > int.MaxValue / size)
            {
                return null;
            }

            long byteCount = count * size;
            int valueOffset;
            if (byteCount <= 4)
            {
                valueOffset = valueField;
            }
            else
            {
                long rel = ReadUInt32(tiff, valueField, bigEndian);
                valueOffset = tiffBase + (int)rel;
                // A value that would run past the array is dropped, not cut short.
                if (valueOffset < 0 || valueOffset + byteCount > tiff.Length)
                {
                    return null;
                }
            }

            byte[] value = new byte[byteCount];
            Array.Copy(tiff, valueOffset, value, 0, (int)byteCount);

            // PropertyItem values are little-endian, so numbers read off a
            // big-endian file are reversed, a rational one half at a time.
            if (bigEndian && size > 1 && type != 2 && type != 7)
            {
                // Each half of a rational is its own four-byte number, so 8-byte rationals reverse
                // as two 4-byte units while a DOUBLE reverses whole.
                int oneUnit = (type == 5 || type == 10) ? 4 : size;
                for (int i = 0; i + oneUnit <= value.Length; i += oneUnit)
                {
                    Array.Reverse(value, i, oneUnit);
                }
            }

            return value;
        }

        private static int SizeOf(short type)
        {
            switch (type)
            {
                case 1: case 2: case 6: case 7: return 1; // BYTE / ASCII / SBYTE / UNDEFINED
                case 3: case 8: return 2;                  // SHORT / SSHORT
                case 4: case 9: case 11: return 4;         // LONG / SLONG / FLOAT
                case 5: case 10: case 12: return 8;       // RATIONAL / SRATIONAL / DOUBLE
                default: return 0;
            }
        }

        public static PropertyItem Create(int id, short type, byte[] value)
        {
            PropertyItem item = CreateEmpty();
            item.Id = id;
            item.Type = type;
            item.Value = value;
            // A null value gives a length of 0 so Len always matches Value.
            item.Len = value == null ? 0 : value.Length;
            return item;
        }

        private static PropertyItem CreateEmpty()
        {
            if (_constructor == null)
            {
                _constructor = typeof(PropertyItem).GetConstructor(
                    BindingFlags.NonPublic | BindingFlags.Instance,
                    null,
                    Type.EmptyTypes,
                    null
                );

                if (_constructor == null)
                {
                    // Thrown on the first call when the runtime has no such constructor; every
                    // later call retries the lookup.
                    throw new NotSupportedException("This runtime's PropertyItem has no parameterless constructor to call.");
                }
            }

            return (PropertyItem)_constructor.Invoke(null);
        }

        private static int ReadUInt16(byte[] data, int p, bool bigEndian)
        {
            // Out-of-range reads return 0, which ends a count or a pointer without throwing.
            if (p < 0 || p + 2 > data.Length)
            {
                return 0;
            }

            return bigEndian
                ? (data[p] << 8) | data[p + 1]
                : data[p] | (data[p + 1] << 8);
        }

        private static long ReadUInt32(byte[] data, int p, bool bigEndian)
        {
            if (p < 0 || p + 4 > data.Length)
            {
                return 0;
            }

            return bigEndian
                ? ((long)data[p] << 24) | ((long)data[p + 1] << 16) | ((long)data[p + 2] << 8) | data[p + 3]
                : data[p] | ((long)data[p + 1] << 8) | ((long)data[p + 2] << 16) | ((long)data[p + 3] << 24);
        }
    }
}

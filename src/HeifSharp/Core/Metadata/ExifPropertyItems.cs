using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Reflection;

namespace HeifSharp.Core.Metadata
{
    /// <summary>
    /// Turns the TIFF structured form of a file's EXIF metadata into the property items the GDI+ image
    /// classes work with. HEIF and AVIF store EXIF as exactly such a structure, so without this
    /// conversion a caller would receive data the image classes have no way to interpret.
    /// </summary>
    /// <remarks>
    /// The structure is an ordinary TIFF: a header naming the first IFD, an entry count, twelve byte
    /// entries of a tag, a type, a count, and a value held inline or at an offset, and pointers to sub
    /// IFDs reached through tags of their own. The image directory and the EXIF, GPS and interop ones
    /// it points at are followed; the pointer entries themselves are kept as items too.
    /// </remarks>
    public static class ExifPropertyItems
    {
        /// <summary>
        /// These three fields are never assigned here and stay zero; ReadDirectory matches the
        /// pointer tags by literal values instead.
        /// </summary>
        private static Int32 ExifIfdPointer;

        private static Int32 GpsIfdPointer;

        private static Int32 InteroperabilityIfdPointer;

        public static Int32 XmpPacketTag;

        private static ConstructorInfo _constructor;

        /// <summary>
        /// Reads TIFF data as the property items GDI+ stores a file's metadata as, following the image
        /// directory and the EXIF, GPS and interoperability ones it names.
        /// </summary>
        /// <returns>An empty array when the data is not TIFF, which the caller treats as a file without
        /// readable metadata rather than as an error.</returns>
        public static PropertyItem[] FromExif(Byte[] tiff)
        {
            var items = new List<PropertyItem>();
            if (tiff == null || tiff.Length < 8)
            {
                return items.ToArray();
            }

            // JPEG carries its EXIF inside an App1 segment that begins with a name and an alignment gap,
            // so the APP1 form starts six bytes further in than the TIFF form does.
            var start = 0;
            // Recognises the JPEG style name and two zero bytes and skips them.
            if (tiff.Length >= 6 && tiff[0] == 'E' && tiff[1] == 'x' && tiff[2] == 'i' && tiff[3] == 'f' && tiff[4] == 0 && tiff[5] == 0)
            {
                start = 6;
            }

            if (tiff.Length - start < 8)
            {
                return items.ToArray();
            }

            Boolean bigEndian;
            if (tiff[start] == 'I' && tiff[start + 1] == 'I')
            {
                bigEndian = false;
            }
            else if (tiff[start] == 'M' && tiff[start + 1] == 'M')
            {
                bigEndian = true;
            }
            else
            {
                return items.ToArray();
            }

            // 42 in the header's byte order is what marks the data as TIFF.
            if (ReadUInt16(tiff, start + 2, bigEndian) != 42)
            {
                return items.ToArray();
            }

            var offset = ReadUInt32(tiff, start + 4, bigEndian);
            // Shared across the whole walk so a directory reached by two paths is read once.
            var visited = new List<Int64>();
            ReadDirectory(tiff, start, bigEndian, offset, items, visited);
            return items.ToArray();
        }

        /// <summary>
        /// Appends the property items of one directory and of every directory it points at, while
        /// refusing to follow a link that leads back, since a pointer that finds its way to an already
        /// visited directory would otherwise hand them out more than once and loop forever.
        /// </summary>
        private static void ReadDirectory(Byte[] tiff, Int32 tiffBase, Boolean bigEndian, Int64 ifdOffset, List<PropertyItem> items, List<Int64> visited)
        {
            // The cap of 32 directories bounds the walk even when the offsets are all different.
            if (ifdOffset <= 0 || visited.Count >= 32 || visited.Contains(ifdOffset))
            {
                return;
            }

            visited.Add(ifdOffset);

            // Offsets in the file count from the TIFF header, not from the start of the array,
            // which matters when the six byte name was skipped.
            var position = tiffBase + (Int32)ifdOffset;
            if (position < 0 || position + 2 > tiff.Length)
            {
                return;
            }

            var count = ReadUInt16(tiff, position, bigEndian);
            // A directory whose entries run past the end is dropped whole rather than read in
            // part.
            if (position + 2 + count * 12 > tiff.Length)
            {
                return;
            }

            var subDirectories = new List<Int64>();
            for (var n = 0; n < count; n++)
            {
                var entry = position + 2 + n * 12;
                var tag = ReadUInt16(tiff, entry, bigEndian);
                var type = (Int16)ReadUInt16(tiff, entry + 2, bigEndian);
                var entryCount = ReadUInt32(tiff, entry + 4, bigEndian);
                var valueField = entry + 8;

                switch (tag)
                {
                    // The EXIF, GPS and interoperability pointer tags; their targets are read
                    // after this directory's own entries.
                    case 0x8769:
                    case 0x8825:
                    case 0xA005:
                    {
                        subDirectories.Add(ReadUInt32(tiff, valueField, bigEndian));
                        break;
                    }
                }

                // Entries of an unknown type or whose data runs past the end yield null and are
                // left out.
                var data = ReadValue(tiff, tiffBase, bigEndian, valueField, type, entryCount);
                if (data != null)
                {
                    items.Add(Create(tag, type, data));
                }
            }

            foreach (var subDirectory in subDirectories)
            {
                ReadDirectory(tiff, tiffBase, bigEndian, subDirectory, items, visited);
            }
        }

        /// <summary>
        /// The bytes one entry's value occupies, taken inline from the value field when it fits there and
        /// from the offset that field holds when it does not, which happens once a value is longer than
        /// four bytes, as a string, an array of numbers, or any rational always is.
        /// </summary>
        private static Byte[] ReadValue(Byte[] tiff, Int32 tiffBase, Boolean bigEndian, Int32 valueField, Int16 type, Int64 count)
        {
            var unit = SizeOf(type);
            // The check keeps count times unit within Int32, so the casts and the array length
            // below do not overflow.
            if (unit == 0 || count < 0 || count > Int32.MaxValue / unit)
            {
                return null;
            }

            var length = count * unit;
            Int32 position;
            if (length <= 4)
            {
                position = valueField;
            }
            else
            {
                position = tiffBase + (Int32)ReadUInt32(tiff, valueField, bigEndian);
                // position + length is computed as Int64 because length is, so it does not wrap.
                if (position < 0 || position + length > tiff.Length)
                {
                    return null;
                }
            }

            var value = new Byte[length];
            Array.Copy(tiff, position, value, 0, (Int32)length);

            // PropertyItem values are handed around in the byte order of the machine rather than the
            // one of the file they came from, so a big endian numeric value has to be turned around
            // before the image classes decode it. A rational is two four byte numbers, each turned
            // around on its own. Strings and undefined data are already in order.
            if (bigEndian && unit > 1)
            {
                // A rational is reversed per four byte half, and a double or a plain number as a
                // whole.
                var width = type == 5 || type == 10 ? 4 : unit;
                for (var offset = 0; offset + width <= value.Length; offset += width)
                {
                    Array.Reverse(value, offset, width);
                }
            }

            return value;
        }

        /// <summary>Bytes one element of a TIFF value type takes, by the widths the standard gives each.</summary>
        private static Int32 SizeOf(Int16 type)
        {
            switch (type)
            {
                case 1:
                case 2:
                case 6:
                case 7:
                    return 1;
                case 3:
                case 8:
                    return 2;
                case 4:
                case 9:
                case 11:
                    return 4;
                case 5:
                case 10:
                case 12:
                    return 8;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// PropertyItem has no public constructor, so an item is made through its non-public one and
        /// then filled in.
        /// </summary>
        public static PropertyItem Create(Int32 id, Int16 type, Byte[] value)
        {
            var item = CreateEmpty();
            item.Id = id;
            item.Type = type;
            item.Value = value;
            item.Len = value == null ? 0 : value.Length;
            return item;
        }

        private static PropertyItem CreateEmpty()
        {
            if (_constructor == null)
            {
                // The constructor is looked up once and cached for later calls.
                _constructor = typeof(PropertyItem).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

                // When the non-public constructor goes missing there is nothing left to fall back on.
                if (_constructor == null)
                {
                    throw new NotSupportedException("This runtime's PropertyItem has no parameterless constructor to call.");
                }
            }

            // Each call returns a new item, so items never share state.
            return (PropertyItem)_constructor.Invoke(null);
        }

        private static Int32 ReadUInt16(Byte[] data, Int32 position, Boolean bigEndian)
        {
            // A read past either end gives 0, which the callers then treat as no directory or an
            // empty count.
            if (position < 0 || position + 2 > data.Length)
            {
                return 0;
            }

            return bigEndian ? (data[position] << 8) | data[position + 1] : data[position] | (data[position + 1] << 8);
        }

        private static Int64 ReadUInt32(Byte[] data, Int32 position, Boolean bigEndian)
        {
            if (position < 0 || position + 4 > data.Length)
            {
                return 0;
            }

            return bigEndian
                ? ((Int64)data[position] << 24) | ((Int64)data[position + 1] << 16) | ((Int64)data[position + 2] << 8) | data[position + 3]
                : data[position] | ((Int64)data[position + 1] << 8) | ((Int64)data[position + 2] << 16) | ((Int64)data[position + 3] << 24);
        }
    }
}

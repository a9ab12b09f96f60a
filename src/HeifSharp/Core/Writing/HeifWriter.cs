using System;
using System.Collections.Generic;

namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// Inputs for <see cref="HeifWriter"/>.
    /// </summary>
    internal sealed class HeifWriterOptions
    {
        /// <summary>
        /// Width and Height are the displayed size. CodedWidth and CodedHeight, when above zero,
        /// are the decoded size, and any difference adds a clap crop.
        /// </summary>
        public int Width;
        public int Height;
        public int CodedWidth;
        public int CodedHeight;
        public int BitDepth = 8;
        public int ChromaFormat = 1;
        public byte[] ConfigRecord;
        public byte[] CodedData;
        /// <summary>
        /// AlphaConfigRecord is written as the alpha item's hvcC, so it goes together with
        /// AlphaCodedData.
        /// </summary>
        public byte[] AlphaConfigRecord;
        public byte[] AlphaCodedData;
        public byte[] Exif;
        public byte[] Xmp;
        public byte[] IccProfile;
        /// <summary>Anticlockwise rotation in degrees: 0, 90, 180 or 270.</summary>
        public int Rotation;

        /// <summary>Mirror axis: 0 for a vertical axis, 1 for a horizontal, -1 for none.</summary>
        public int MirrorAxis = -1;

        // Written as an nclx colour descriptor.
        public int ColourPrimaries = 1;
        public int TransferCharacteristics = 13;
        public int MatrixCoefficients = 6;
        public bool FullRange = true;
    }

    /// <summary>
    /// Lay out a single-image HEIF file: an ftyp, a filled in meta, and an mdat carrying the
    /// item payloads. The primary item gets the coded picture. When there is alpha to carry,
    /// it gets a second coded item. That item is linked to the primary by an auxl reference
    /// and points at the auxiliary alpha urn. Exif and XMP become items of their own.
    /// </summary>
    internal static class HeifWriter
    {
        /// <summary>
        /// Ids are fixed per role rather than numbered by presence, so an Exif-only file has items
        /// 1 and 3. The primary is always 1.
        /// </summary>
        private const int ImageItemId = 1;
        private const int AlphaItemId = 2;
        private const int ExifItemId = 3;
        private const int XmpItemId = 4;
        /// <summary>
        /// This sits above both the seven-bit property index and a byte. The index and the
        /// essential mark therefore travel in one int until ipma splits them.
        /// </summary>
        private const int EssentialFlag = 0x100;

        /// <summary>
        /// Its length becomes the header offset in WrapExif.
        /// </summary>
        private static readonly byte[] ExifIdentifier = { 0, 0, 0, 0, 0, 0 };

        private sealed class Item
        {
            public int Id;
            public string Type;
            public string ContentType;
            public byte[] Payload;
            /// <summary>
            /// One-based ipco indices, possibly combined with EssentialFlag.
            /// </summary>
            public readonly List<int> Properties = new List<int>();

            /// <summary>Absolute position of the item's offset field, patched once mdat's position is known.</summary>
            public int OffsetField;
        }

        public static byte[] Write(HeifWriterOptions options)
        {
            // Only CodedData and ConfigRecord are required. A null for any other input leaves its
            // item or property out.
            if (options.CodedData == null)
            {
                throw new ArgumentException("There is no coded data to write.");
            }

            if (options.ConfigRecord == null)
            {
                throw new ArgumentException("There is no codec configuration to write.");
            }

            // The primary must stay first. WriteItemProperties takes items[0] as the image, and
            // list order fixes the payload order in mdat.
            var items = new List<Item>
            {
                new Item { Id = ImageItemId, Type = "hvc1", Payload = options.CodedData },
            };

            if (options.AlphaCodedData != null)
            {
                items.Add(new Item { Id = AlphaItemId, Type = "hvc1", Payload = options.AlphaCodedData });
            }

            if (options.Exif != null)
            {
                items.Add(new Item { Id = ExifItemId, Type = "Exif", Payload = WrapExif(options.Exif) });
            }

            if (options.Xmp != null)
            {
                items.Add(new Item { Id = XmpItemId, Type = "mime", ContentType = "application/rdf+xml", Payload = options.Xmp });
            }

            var writer = new BoxWriter();
            WriteFileType(writer);
            WriteMeta(writer, options, items);

            // The file is ftyp, meta, then mdat. Each item's payload starts where the previous
            // one ended, so the offsets are known as soon as the sizes are. meta is complete by
            // this point, and its iloc holds an offset field for each item. mdat's data starts
            // after everything written so far plus its own eight byte header.
            int cursor = writer.Position + 8;
            writer.BeginBox("mdat");
            foreach (Item item in items)
            {
                writer.WriteBytes(item.Payload);
            }
            writer.EndBox();

            // This walks the same list as the mdat loop, so each offset matches where its payload
            // was written. Patching in place works because each placeholder already has its final
            // width, so meta's size never changes.
            foreach (Item item in items)
            {
                writer.PatchUInt32(item.OffsetField, cursor);
                cursor += item.Payload.Length;
            }

            return writer.ToArray();
        }

        private static void WriteFileType(BoxWriter writer)
        {
            // Major brand heic, minor version 0, then the compatible brands mif1 and heic.
            writer.BeginBox("ftyp");
            writer.WriteFourCc("heic");
            writer.WriteUInt32(0);
            writer.WriteFourCc("mif1");
            writer.WriteFourCc("heic");
            writer.EndBox();
        }

        private static void WriteMeta(BoxWriter writer, HeifWriterOptions options, List<Item> items)
        {
            writer.BeginFullBox("meta", 0, 0);
            WriteHandler(writer);
            WritePrimaryItem(writer);
            WriteItemInfo(writer, items);
            // With only the primary item, nothing refers to anything, so iref is left out rather
            // than written empty.
            if (items.Count > 1)
            {
                WriteItemReferences(writer, options);
            }
            WriteItemLocation(writer, items);
            WriteItemProperties(writer, options, items);
            writer.EndBox();
        }

        private static void WriteHandler(BoxWriter writer)
        {
            writer.BeginFullBox("hdlr", 0, 0);
            // Pre-defined zero, handler type pict, three reserved words and an empty name.
            writer.WriteUInt32(0);
            writer.WriteFourCc("pict");
            writer.WriteUInt32(0);
            writer.WriteUInt32(0);
            writer.WriteUInt32(0);
            writer.WriteString(string.Empty);
            writer.EndBox();
        }

        private static void WritePrimaryItem(BoxWriter writer)
        {
            writer.BeginFullBox("pitm", 0, 0);
            // A version zero pitm holds a 16-bit item id.
            writer.WriteUInt16(ImageItemId);
            writer.EndBox();
        }

        private static void WriteItemInfo(BoxWriter writer, List<Item> items)
        {
            writer.BeginFullBox("iinf", 0, 0);
            writer.WriteUInt16(items.Count);
            foreach (Item item in items)
            {
                // infe version 2 holds a 16-bit id, protection index 0 for none, the
                // four-character type and an empty name.
                writer.BeginFullBox("infe", 2, 0);
                writer.WriteUInt16(item.Id);
                writer.WriteUInt16(0);
                writer.WriteFourCc(item.Type);
                writer.WriteString(string.Empty);
                if (item.ContentType != null)
                {
                    // A mime item's content type is a null terminated string.
                    writer.WriteString(item.ContentType);
                }
                writer.EndBox();
            }
            writer.EndBox();
        }

        /// <summary>
        /// Item references. Alpha points at the primary picture with <c>auxl</c>, metadata
        /// with <c>cdsc</c>.
        /// </summary>
        private static void WriteItemReferences(BoxWriter writer, HeifWriterOptions options)
        {
            writer.BeginFullBox("iref", 0, 0);
            if (options.AlphaCodedData != null)
            {
                WriteReference(writer, "auxl", AlphaItemId);
            }

            if (options.Exif != null)
            {
                WriteReference(writer, "cdsc", ExifItemId);
            }

            if (options.Xmp != null)
            {
                WriteReference(writer, "cdsc", XmpItemId);
            }

            writer.EndBox();
        }

        private static void WriteReference(BoxWriter writer, string type, int fromItem)
        {
            // Version zero iref uses 16-bit ids: the from item, a count of 1, then the primary.
            // Each role gets its own box, even when two share cdsc.
            writer.BeginBox(type);
            writer.WriteUInt16(fromItem);
            writer.WriteUInt16(1);
            writer.WriteUInt16(ImageItemId);
            writer.EndBox();
        }

        /// <summary>
        /// Item locations, version zero. Each item sits in mdat behind one extent. Offsets and
        /// lengths are four bytes each, and there is no base offset.
        /// </summary>
        private static void WriteItemLocation(BoxWriter writer, List<Item> items)
        {
            writer.BeginFullBox("iloc", 0, 0);
            // 0x44 gives four byte offsets and lengths. The next byte gives a zero-size base
            // offset and reserved bits.
            writer.WriteByte(0x44);
            writer.WriteByte(0);
            writer.WriteUInt16(items.Count);

            foreach (Item item in items)
            {
                writer.WriteUInt16(item.Id);
                // Data reference 0 means the data is in this file. One extent follows.
                writer.WriteUInt16(0);
                writer.WriteUInt16(1);
                // The field's position is kept so Write can fill it in once mdat's position is
                // known.
                item.OffsetField = writer.Position;
                writer.WriteUInt32(0);
                writer.WriteUInt32((uint)item.Payload.Length);
            }
            writer.EndBox();
        }

        private static void WriteItemProperties(BoxWriter writer, HeifWriterOptions options, List<Item> items)
        {
            Item image = items[0];
            Item alpha = FindItem(items, AlphaItemId);

            writer.BeginBox("iprp");

            int property = 0;
            writer.BeginBox("ipco");

            // Associations are one-based indices over the whole property container, so the
            // count is tracked from the start rather than per item.

            // hvcC of the primary picture.
            writer.BeginBox("hvcC");
            writer.WriteBytes(options.ConfigRecord);
            writer.EndBox();
            image.Properties.Add(++property | EssentialFlag);

            // A coded size of zero or less means none was given, and the displayed size is used.
            int codedWidth = options.CodedWidth > 0 ? options.CodedWidth : options.Width;
            int codedHeight = options.CodedHeight > 0 ? options.CodedHeight : options.Height;

            writer.BeginFullBox("ispe", 0, 0);
            writer.WriteUInt32((uint)codedWidth);
            writer.WriteUInt32((uint)codedHeight);
            writer.EndBox();
            property++;
            image.Properties.Add(property);
            // The alpha item shares the primary's ispe, and its clap too, so both are cropped the
            // same way.
            alpha?.Properties.Add(property);

            int clap = 0;
            // Worked example: Width 1000 over a coded 1008 gives a horizontal offset of -8/2. That
            // moves the aperture centre from 504 to 500 and keeps columns 0 to 999. The uint casts
            // carry negative numerators as their 32-bit two's complement.
            if (codedWidth != options.Width || codedHeight != options.Height)
            {
                writer.BeginBox("clap");
                writer.WriteUInt32((uint)options.Width);
                writer.WriteUInt32(1);
                writer.WriteUInt32((uint)options.Height);
                writer.WriteUInt32(1);
                writer.WriteUInt32((uint)(options.Width - codedWidth));
                writer.WriteUInt32(2);
                writer.WriteUInt32((uint)(options.Height - codedHeight));
                writer.WriteUInt32(2);
                writer.EndBox();
                clap = ++property;
            }

            // Monochrome (chroma format 0) gives one channel. Anything else gives three.
            WritePixelInformation(writer, options.ChromaFormat == 0 ? 1 : 3, options.BitDepth);
            image.Properties.Add(++property);

            writer.BeginBox("colr");
            writer.WriteFourCc("nclx");
            writer.WriteUInt16(options.ColourPrimaries);
            writer.WriteUInt16(options.TransferCharacteristics);
            writer.WriteUInt16(options.MatrixCoefficients);
            // The full range flag is the top bit, and the other seven bits are reserved zeros.
            writer.WriteByte(options.FullRange ? 0x80 : 0);
            writer.EndBox();
            image.Properties.Add(++property);

            if (options.IccProfile != null)
            {
                writer.BeginBox("colr");
                writer.WriteFourCc("prof");
                writer.WriteBytes(options.IccProfile);
                writer.EndBox();
                image.Properties.Add(++property);
            }

            if (clap != 0)
            {
                image.Properties.Add(clap | EssentialFlag);
            }

            if (options.Rotation != 0)
            {
                writer.BeginBox("irot");
                // Quarter turns go in the low two bits: 270 gives 3, 450 gives 1 and -90 gives 3.
                writer.WriteByte((options.Rotation / 90) & 0x03);
                writer.EndBox();
                image.Properties.Add(++property | EssentialFlag);
            }

            if (options.MirrorAxis >= 0)
            {
                writer.BeginBox("imir");
                // Only the low bit is kept.
                writer.WriteByte(options.MirrorAxis & 0x01);
                writer.EndBox();
                image.Properties.Add(++property | EssentialFlag);
            }

            if (alpha != null)
            {
                writer.BeginBox("hvcC");
                writer.WriteBytes(options.AlphaConfigRecord);
                writer.EndBox();
                alpha.Properties.Add(++property | EssentialFlag);

                // The alpha pixi has one channel at the main picture's bit depth.
                WritePixelInformation(writer, 1, options.BitDepth);
                alpha.Properties.Add(++property);

                writer.BeginFullBox("auxC", 0, 0);
                // This urn marks the auxiliary item as alpha.
                writer.WriteString("urn:mpeg:hevc:2015:auxid:1");
                writer.EndBox();
                alpha.Properties.Add(++property | EssentialFlag);
                if (clap != 0)
                {
                    alpha.Properties.Add(clap | EssentialFlag);
                }
            }

            writer.EndBox();

            writer.BeginFullBox("ipma", 0, 0);

            // Items with no properties of their own (Exif, XMP) take no entry rather than an empty list.
            var carriers = new List<Item>();
            foreach (Item item in items)
            {
                if (item.Properties.Count > 0)
                {
                    carriers.Add(item);
                }
            }

            // Version zero, flags zero: a 32-bit entry count and 16-bit item ids. Each association
            // is one byte with the essential bit on top and a seven-bit index, so ipco can hold at
            // most 127 properties.
            writer.WriteUInt32((uint)carriers.Count);
            foreach (Item item in carriers)
            {
                writer.WriteUInt16(item.Id);
                writer.WriteByte(item.Properties.Count);
                foreach (int entry in item.Properties)
                {
                    bool essential = (entry & EssentialFlag) != 0;
                    writer.WriteByte(((entry & 0x7F) | (essential ? 0x80 : 0)));
                }
            }

            writer.EndBox();
            writer.EndBox();
        }

        private static void WritePixelInformation(BoxWriter writer, int channels, int bitDepth)
        {
            writer.BeginFullBox("pixi", 0, 0);
            writer.WriteByte(channels);
            for (int channel = 0; channel < channels; channel++)
            {
                writer.WriteByte(bitDepth);
            }
            writer.EndBox();
        }

        private static Item FindItem(List<Item> items, int id)
        {
            foreach (Item item in items)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }

        private static byte[] WrapExif(byte[] tiff)
        {
            // Exif in ISOBMFF is not a bare TIFF: it starts with a four byte offset to the TIFF
            // header. That many bytes of zero padding follow, then the TIFF data.
            var payload = new byte[4 + ExifIdentifier.Length + tiff.Length];
            // The offset is a big-endian 32-bit value with only its low byte set. With the six
            // byte identifier, the payload starts 0, 0, 0, 6, then the identifier, then the TIFF
            // data.
            payload[3] = (byte)(ExifIdentifier.Length);
            Array.Copy(ExifIdentifier, 0, payload, 4, ExifIdentifier.Length);
            Array.Copy(tiff, 0, payload, 4 + ExifIdentifier.Length, tiff.Length);
            return payload;
        }

        /// <summary>
        /// Build an HEVC decoder configuration record holding one VPS, one SPS and one PPS.
        /// </summary>
        public static byte[] BuildConfigRecord(int profileIdc, int levelIdc, int chromaFormat, int bitDepth, byte[] vps, byte[] sps, byte[] pps)
        {
            var writer = new BoxWriter();
            // Field order: version 1, then the profile space, tier and profile, 32 compatibility
            // flags, 48 constraint bits and the level. Those twelve bytes are the SPS's own, which
            // start byte-aligned after its two header bytes and one byte of IDs.
            writer.WriteByte(1);
            byte[] profileTierLevel = new byte[12];
            Array.Copy(Hevc.NalUnit.Parse(sps, 0, sps.Length).Rbsp, 3, profileTierLevel, 0, 12);
            writer.WriteBytes(profileTierLevel);
            // Each of these bytes sets its reserved bits to one and carries its value in the low
            // bits.
            writer.WriteUInt16(0xF000);
            writer.WriteByte(0xFC);
            writer.WriteByte(0xFC | (chromaFormat & 0x03));
            writer.WriteByte(0xF8 | ((bitDepth - 8) & 0x07));
            writer.WriteByte(0xF8 | ((bitDepth - 8) & 0x07));
            writer.WriteUInt16(0);
            // The low two bits give four byte NAL length fields, the size ToLengthPrefixed writes.
            // Three arrays follow: VPS, SPS and PPS.
            writer.WriteByte(0x0F);
            writer.WriteByte(3);

            WriteParameterSetArray(writer, 32, vps);
            WriteParameterSetArray(writer, 33, sps);
            WriteParameterSetArray(writer, 34, pps);
            return writer.ToArray();
        }

        private static void WriteParameterSetArray(BoxWriter writer, int nalUnitType, byte[] nal)
        {
            // The top bit marks the array as complete. nal is a whole NAL unit with its header,
            // and its length has to fit in 16 bits.
            writer.WriteByte(0x80 | nalUnitType);
            writer.WriteUInt16(1);
            writer.WriteUInt16(nal.Length);
            writer.WriteBytes(nal);
        }
    }
}

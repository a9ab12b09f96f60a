/*
 * Builds a complete single-image AVIF file in memory: an ftyp box, a meta box describing up to
 * four items (the colour image, an optional alpha image, optional Exif and optional XMP), and an
 * mdat box holding their payloads back to back. Write collects the payloads in item-ID order,
 * BuildMeta emits the item boxes and records where each iloc extent_offset field will sit, and
 * Write then overwrites those zero placeholders once the mdat position is known. The positions
 * pass between the two through a thread-static array, so BuildMeta must run before the patch loop
 * on the same thread. BuildConfigRecord separately produces the av1C payload callers pass in.
 */
using System;
using System.Collections.Generic;

namespace AvifSharp.Core.Writing
{
    // Assembles a single-image AVIF file from AV1 samples.
    internal static class AvifWriter
    {
        private static int PrimaryItemId;
        private static int AlphaItemId;
        private static int ExifItemId;
        private static int XmpItemId;
        /// <summary>
        /// Set by BuildMeta and read by Write: for each payload, in the same order, the absolute
        /// file position of its 4-byte extent_offset field.
        /// </summary>
        [ThreadStatic]
        private static int[] _itemOffsetPositions;
        private static int ItemEntryLength;
        private static int FileTypeBoxLength;
        private static int ItemOffsetFieldOffset;

        public static byte[] Write(int width, int height, int bitDepth, byte[] configRecord, byte[] codedData, byte[] exif, byte[] xmp, int rotation, int mirrorAxis, int matrixCoefficients, bool subsampled, byte[] alphaData, byte[] alphaConfigRecord)
        {
            // Payload order (colour, alpha, Exif, XMP) must match the item-ID order
            // BuildItemLocation uses, because extent lengths and patched offsets are paired with
            // iloc entries by list index.
            var payloads = new List<byte[]> { codedData };
            if (alphaData != null) payloads.Add(alphaData);
            if (exif != null) payloads.Add(ExifWriter.WrapForItem(exif));
            if (xmp != null) payloads.Add(xmp);
            byte[] meta = BuildMeta(width, height, bitDepth, configRecord, payloads, exif != null, xmp != null, rotation, mirrorAxis, matrixCoefficients, subsampled, alphaData != null, alphaConfigRecord);
            var file = new List<byte>();
            file.AddRange(BuildFileTypeBox());
            file.AddRange(meta);
            // The first payload starts right after the 8-byte mdat header, e.g. 28 bytes of ftyp
            // plus a 400-byte meta gives 436.
            int mdatStart = file.Count + 8;
            var mdatPayload = new List<byte>();
            foreach (var payload in payloads) mdatPayload.AddRange(payload);
            file.AddRange(Box("mdat", mdatPayload.ToArray()));
            byte[] result = file.ToArray();

            int offset = mdatStart;
            // Each payload's offset is the previous one plus its length, e.g. 436 for the colour
            // data and 436 + 5000 for a 5000-byte alpha payload that follows it.
            for (int index = 0; index < payloads.Count; index++)
            {
                PatchOffset(result, _itemOffsetPositions[index], offset);
                offset += payloads[index].Length;
            }

            return result;
        }

        /// <summary>
        /// Always 28 bytes (8 header, major brand, zero minor version, three compatible brands),
        /// which the 36-byte constant in BuildMeta depends on.
        /// </summary>
        private static byte[] BuildFileTypeBox()
        {
            var payload = new List<byte>();
            payload.AddRange(FourCc("avif")); payload.AddRange(BigEndian(0));
            payload.AddRange(FourCc("avif")); payload.AddRange(FourCc("mif1")); payload.AddRange(FourCc("miaf"));
            return Box("ftyp", payload.ToArray());
        }

        /// <summary>
        /// Children are emitted in a fixed order (hdlr, pitm, iinf, optional iref, iloc, iprp), and
        /// the offset arithmetic below counts bytes in the meta body up to iloc.
        /// </summary>
        private static byte[] BuildMeta(int width, int height, int bitDepth, byte[] configRecord, List<byte[]> payloads, bool hasExif, bool hasXmp, int rotation, int mirrorAxis, int matrixCoefficients, bool subsampled, bool hasAlpha, byte[] alphaConfigRecord)
        {
            var body = new List<byte>();
            body.AddRange(FullBoxHeader(0, 0));
            body.AddRange(BuildHandler());
            body.AddRange(BuildPrimaryItem());
            body.AddRange(BuildItemInfo(hasExif, hasXmp, hasAlpha));
            // iref is written only when some item refers to the primary; an image with no alpha or
            // metadata has just item 1.
            if (hasExif || hasXmp || hasAlpha) body.AddRange(BuildItemReferences(hasExif, hasXmp, hasAlpha));

            // iloc (version 0, 4-byte offsets and lengths). One extent per item, back-to-back in mdat.
            int afterIloc = body.Count;
            body.AddRange(BuildItemLocation(payloads, hasExif, hasXmp, hasAlpha));

            body.AddRange(BuildItemProperties(width, height, bitDepth, configRecord, rotation, mirrorAxis, matrixCoefficients, subsampled, hasAlpha, alphaConfigRecord));

            byte[] meta = Box("meta", body.ToArray());

            // Record where each 4-byte extent_offset field sits in the final file so Write() can
            // patch it in once the mdat position is known: ftyp (28) + meta header (8) precede the
            // meta body, and the first offset field lies 22 bytes into the iloc box.
            int offset = 36 + afterIloc + 22;
            _itemOffsetPositions = new int[payloads.Count];
            for (int index = 0; index < payloads.Count; index++)
            {
                _itemOffsetPositions[index] = offset + index * 14; // each iloc entry is 14 bytes long
            }
            return meta;
        }

        /// <summary>
        /// Writes the offset big-endian into the four placeholder bytes; only the low 32 bits fit,
        /// matching the 4-byte offset size declared in iloc.
        /// </summary>
        private static void PatchOffset(byte[] file, int position, int offset)
        {
            file[position] = (byte)(offset >> 24);
            file[position + 1] = (byte)(offset >> 16);
            file[position + 2] = (byte)(offset >> 8);
            file[position + 3] = (byte)offset;
        }

        /// <summary>
        /// Full-box header, pre_defined zero, handler type "pict", three reserved zero words and an
        /// empty null-terminated name.
        /// </summary>
        private static byte[] BuildHandler()
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0)); payload.AddRange(BigEndian(0));
            payload.AddRange(FourCc("pict")); payload.AddRange(BigEndian(0)); payload.AddRange(BigEndian(0)); payload.AddRange(BigEndian(0));
            payload.Add(0);
            return Box("hdlr", payload.ToArray());
        }

        /// <summary>
        /// Declares item 1, the colour image, as the primary item.
        /// </summary>
        private static byte[] BuildPrimaryItem()
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0)); payload.AddRange(BigEndian16(1));
            return Box("pitm", payload.ToArray());
        }

        /// <summary>
        /// Item IDs are fixed per role (1 colour, 2 alpha, 3 Exif, 4 XMP), so IDs can skip numbers
        /// when optional items are absent.
        /// </summary>
        private static byte[] BuildItemInfo(bool hasExif, bool hasXmp, bool hasAlpha)
        {
            var infes = new List<byte[]> { ItemInfoEntry(1, "av01", null) };
            if (hasAlpha) infes.Add(ItemInfoEntry(2, "av01", null));
            if (hasExif) infes.Add(ItemInfoEntry(3, "Exif", null));
            if (hasXmp) infes.Add(ItemInfoEntry(4, "mime", "application/rdf+xml"));

            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0));
            payload.AddRange(BigEndian16(infes.Count));
            foreach (var infe in infes) payload.AddRange(infe);
            return Box("iinf", payload.ToArray());
        }

        /// <summary>
        /// Version 2 entry: 16-bit ID, zero protection index, 4-character type, empty
        /// null-terminated name, and for "mime" items a null-terminated content type written one
        /// byte per char.
        /// </summary>
        private static byte[] ItemInfoEntry(int id, string type, string contentType)
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(2, 0));
            payload.AddRange(BigEndian16(id));
            payload.AddRange(BigEndian16(0));
            payload.AddRange(FourCc(type));
            payload.Add(0);
            if (contentType != null) { foreach (char c in contentType) payload.Add((byte)c); payload.Add(0); }
            return Box("infe", payload.ToArray());
        }

        /// <summary>
        /// Each reference points from the given item to item 1, so alpha is an auxiliary of the
        /// primary and Exif/XMP describe it.
        /// </summary>
        private static byte[] BuildItemReferences(bool hasExif, bool hasXmp, bool hasAlpha)
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0));
            if (hasAlpha) payload.AddRange(Reference("auxl", 2));
            if (hasExif) payload.AddRange(Reference("cdsc", 3));
            if (hasXmp) payload.AddRange(Reference("cdsc", 4));
            return Box("iref", payload.ToArray());
        }

        /// <summary>
        /// Version-0 layout: from-item ID, a reference count of 1, and the single to-item ID 1.
        /// </summary>
        private static byte[] Reference(string type, int fromItem)
        {
            var payload = new List<byte>();
            payload.AddRange(BigEndian16(fromItem)); payload.AddRange(BigEndian16(1)); payload.AddRange(BigEndian16(1));
            return Box(type, payload.ToArray());
        }

        private static byte[] BuildItemLocation(List<byte[]> payloads, bool hasExif, bool hasXmp, bool hasAlpha)
        {
            // Same role-to-ID order as BuildItemInfo and Write's payload list, so index i here and
            // in payloads name the same item.
            var itemIds = new List<int> { 1 };
            if (hasAlpha) itemIds.Add(2);
            if (hasExif) itemIds.Add(3);
            if (hasXmp) itemIds.Add(4);

            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0));
            // offset_size << 4 | length_size
            payload.Add(0x44);
            payload.Add(0);                              // base_offset_size << 4 | reserved
            payload.AddRange(BigEndian16(itemIds.Count));
            for (int index = 0; index < itemIds.Count; index++)
            {
                payload.AddRange(BigEndian16(itemIds[index]));
                payload.AddRange(BigEndian16(0));        // data_reference_index
                payload.AddRange(BigEndian16(1));        // extent_count
                payload.AddRange(BigEndian(0));          // extent_offset, patched by Write()
                payload.AddRange(BigEndian((uint)payloads[index].Length)); // extent_length
            }
            return Box("iloc", payload.ToArray());
        }

        /// <summary>
        /// Property indices in ipco are 1-based and assigned in emission order; with alpha they run
        /// ispe 1, pixi 2, av1C 3, colr 4, alpha pixi 5, alpha av1C 6, auxC 7, then irot/imir from
        /// 8.
        /// </summary>
        private static byte[] BuildItemProperties(int width, int height, int bitDepth, byte[] configRecord, int rotation, int mirrorAxis, int matrixCoefficients, bool subsampled, bool hasAlpha, byte[] alphaConfigRecord)
        {
            var props = new List<byte>();
            var primaryAssoc = new List<byte>();
            var alphaAssoc = new List<byte>();

            props.AddRange(Box("ispe", SpatialExtents(width, height)));
            int index = 1;
            primaryAssoc.Add(Link(index, true));        // ispe
            // The alpha item shares the same ispe property, so both items carry the same
            // dimensions.
            alphaAssoc.Add(Link(index++, true));

            props.AddRange(Box("pixi", PixelInformation(bitDepth, 3)));
            primaryAssoc.Add(Link(index, false));
            index++;

            props.AddRange(Box("av1C", configRecord));
            primaryAssoc.Add(Link(index, true));
            index++;

            props.AddRange(Box("colr", ColourInformation(matrixCoefficients)));
            primaryAssoc.Add(Link(index, false));
            index++;

            if (hasAlpha)
            {
                // The alpha item is a single-channel AV1 image; PixelInformation(bitDepth, 1) matches
                // its channel count.
                props.AddRange(Box("pixi", PixelInformation(bitDepth, 1)));
                alphaAssoc.Add(Link(index++, false));

                props.AddRange(Box("av1C", alphaConfigRecord));
                alphaAssoc.Add(Link(index++, true));

                props.AddRange(Box("auxC", AuxiliaryType()));
                alphaAssoc.Add(Link(index++, true));
            }

            if (rotation != 0)
            {
                // Quarter turns modulo 4, e.g. 270 gives 3 and -90 gives -1 & 3 = 3.
                props.AddRange(Box("irot", new[] { (byte)((rotation / 90) & 3) }));
                primaryAssoc.Add(Link(index++, true));
            }
            // A negative mirrorAxis means no mirroring; otherwise only its low bit selects the
            // axis.
            if (mirrorAxis >= 0)
            {
                props.AddRange(Box("imir", new[] { (byte)(mirrorAxis & 1) }));
                primaryAssoc.Add(Link(index++, true));
            }

            var ipma = new List<byte>();
            ipma.AddRange(FullBoxHeader(0, 0));
            // Entry count is 32-bit in a version-0 ipma; each entry then uses a 16-bit item ID, a
            // one-byte association count and one-byte associations.
            ipma.AddRange(BigEndian((uint)(hasAlpha ? 2 : 1)));
            ipma.AddRange(BigEndian16(1));
            ipma.Add((byte)primaryAssoc.Count);
            ipma.AddRange(primaryAssoc);
            if (hasAlpha)
            {
                ipma.AddRange(BigEndian16(2));
                ipma.Add((byte)alphaAssoc.Count);
                ipma.AddRange(alphaAssoc);
            }

            var payload = new List<byte>();
            payload.AddRange(Box("ipco", props.ToArray()));
            payload.AddRange(Box("ipma", ipma.ToArray()));
            return Box("iprp", payload.ToArray());
        }

        /// <summary>
        /// Sets the top bit for essential properties and keeps the low 7 bits of the index, e.g.
        /// essential index 3 gives 0x83; indices above 127 would wrap.
        /// </summary>
        private static byte Link(int index, bool essential)
        {
            return (byte)((essential ? 0x80 : 0) | (index & 0x7F));
        }

        private static byte[] SpatialExtents(int width, int height)
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0)); payload.AddRange(BigEndian((uint)width)); payload.AddRange(BigEndian((uint)height));
            return payload.ToArray();
        }

        /// <summary>
        /// Writes the channel count then one depth byte per channel, e.g. 3 channels at 10 bits
        /// gives 03 0A 0A 0A after the full-box header.
        /// </summary>
        private static byte[] PixelInformation(int bitDepth, int channels)
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0));
            payload.Add((byte)channels);
            for (int index = 0; index < channels; index++) payload.Add((byte)bitDepth);
            return payload.ToArray();
        }

        private static byte[] ColourInformation(int matrixCoefficients)
        {
            var payload = new List<byte>();
            payload.AddRange(FourCc("nclx"));
            payload.AddRange(BigEndian16(1));               // colour_primaries: BT.709
            payload.AddRange(BigEndian16(13));              // transfer_characteristics: sRGB
            payload.AddRange(BigEndian16(matrixCoefficients));
            payload.Add(0x80);                              // full range (JPEG)
            return payload.ToArray();
        }

        /// <summary>
        /// The auxiliary type is written one byte per char and null-terminated, marking item 2 as
        /// an alpha plane.
        /// </summary>
        private static byte[] AuxiliaryType()
        {
            var payload = new List<byte>();
            payload.AddRange(FullBoxHeader(0, 0));
            foreach (char c in "urn:mpeg:mpegB:cicp:systems:auxiliary:alpha") payload.Add((byte)c);
            payload.Add(0);
            return payload.ToArray();
        }

        /// <summary>
        /// Produces the 4-byte av1C payload: marker and version, then profile/level, then tier and
        /// format flags, then a zero byte with no config OBUs.
        /// </summary>
        public static byte[] BuildConfigRecord(int bitDepth, bool subsampled, bool monochrome)
        {
            var record = new List<byte> { 0x81 };
            // Profile 1 goes in the top three bits for 4:4:4 input, otherwise profile 0; the low
            // five bits set level index 1.
            record.Add((byte)((((subsampled || monochrome) ? 0 : 1) << 5) | 1));
            int second = 0;
            // 0x40 is the high-bitdepth flag; bits 3 and 2 are chroma subsampling x and y, bit 4
            // is monochrome; e.g. 10-bit 4:2:0 gives 0x4C.
            if (bitDepth > 8) second |= 0x40;
            if (subsampled) second |= (1 << 2) | (1 << 3);
            if (monochrome) second |= (1 << 2) | (1 << 3) | (1 << 4);
            record.Add((byte)second);
            record.Add(0);
            return record.ToArray();
        }

        /// <summary>
        /// Size includes the 8-byte header and is written as 32 bits.
        /// </summary>
        private static byte[] Box(string type, byte[] payload)
        {
            var box = new List<byte>();
            box.AddRange(BigEndian((uint)(payload.Length + 8)));
            box.AddRange(FourCc(type));
            box.AddRange(payload);
            return box.ToArray();
        }

        private static byte[] FullBoxHeader(int version, int flags)
        {
            return new[] { (byte)version, (byte)(flags >> 16), (byte)(flags >> 8), (byte)flags };
        }
        private static byte[] FourCc(string type)
        {
            // Takes exactly the first four chars as bytes, so type must have at least four
            // characters.
            return new[] { (byte)type[0], (byte)type[1], (byte)type[2], (byte)type[3] };
        }
        private static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
        private static byte[] BigEndian16(int value)
        {
            // Keeps only the low 16 bits of the value.
            return new[] { (byte)(value >> 8), (byte)value };
        }
    }
}

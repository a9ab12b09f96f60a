/*
 * Reads HEIF files for callers: it checks the brand, describes the presentable image without
 * decoding pixels, pulls out its Exif, XMP and ICC data, and decodes it to BGRA, to raw planes, to
 * a single grid tile, to the gain map or to the thumbnail. Each path or byte-array entry point
 * parses the container once into a HeifFile and passes that to the internal overloads, so
 * ReadInfo, ReadCodingInfo and ReadMetadata all read one parsed file. Decode and DecodeThumbnail
 * call ReadInfo first because ImageBuilder.Build takes the HeifImageInfo it fills, while
 * DecodeGainMap fills its own through ReadCodingInfo. The plane methods skip colour conversion and
 * pack the samples into one flat buffer through CopyPlane.
 */
using System;
using System.IO;
using Evvevia.Win32.Filesystem;

using HeifSharp.Core.Container;
using HeifSharp.Core.Hevc;
using HeifSharp.Core.Metadata;

namespace HeifSharp.Core
{
    /// <summary>
    /// Holds no fields, so its methods work only from their arguments and the file they parse, and
    /// they can be called in any order.
    /// </summary>
    public static class HeifDecoder
    {
        /// <summary>Whether the bytes start with a recognisable HEIF `ftyp` brand.</summary>
        public static bool IsHeif(byte[] fileBytes)
        {
            return HeifContainer.IsHeif(fileBytes);
        }

        public static bool IsHeif(string path)
        {
            // Reads at most the first 64 bytes and checks only those, so a large file is never
            // loaded whole just to test its brand.
            using (var stream = Evvevia.Win32.Filesystem.File.OpenRead(path))
            {
                var head = new byte[64];
                var read = stream.Read(head, 0, head.Length);
                // A file shorter than the buffer fills only part of it; trimming to the count read
                // keeps the zeroed tail out of the check, so a 20 byte file is tested as a 20 byte
                // array.
                if (read < head.Length)
                    System.Array.Resize(ref head, Math.Max(read, 0));

                return HeifContainer.IsHeif(head);
            }
        }

        /// <summary>The presentable image's dimensions, coding layout, colour and extras, without decoding any pixels.</summary>
        public static HeifImageInfo ReadInfo(string path)
        {
            return ReadInfo(Evvevia.Win32.Filesystem.File.ReadAllBytes(path));
        }

        public static HeifImageInfo ReadInfo(byte[] fileBytes)
        {
            return ReadInfo(HeifContainer.Parse(fileBytes));
        }

        /// <summary>
        /// Throws HeifFormatException when there is no primary, when a derivation names no inputs,
        /// when the primary has no 'ispe', or, through ReadCodingInfo, when no SPS can be found.
        /// </summary>
        internal static HeifImageInfo ReadInfo(HeifFile file)
        {
            var primary = file.PrimaryItem;
            if (primary == null)
                throw new HeifFormatException("The file declares no image item to present.");

            // MirrorAxis starts at -1, meaning no mirror, and changes only when an 'imir' property
            // is present.
            var info = new HeifImageInfo
            {
                MajorBrand = file.MajorBrand,
                ItemCount = file.Items.Count,
                MirrorAxis = -1
            };

            var coded = primary;
            // Overlay and identity items are derived from other items, so the coding parameters
            // are read from their first input.
            if (primary.IsOverlay || primary.IsIdentity)
            {
                var composed = file.FindDerivationInputs(primary);
                if (composed.Count == 0)
                    throw new HeifFormatException("A '" + primary.ItemType + "' item names no images to build from.");

                coded = composed[0];
            }

            // A grid is checked separately, and when it applies its first tile becomes the coded
            // item.
            if (primary.IsGrid)
            {
                var grid = file.GetGrid(primary);
                info.IsGrid = true;
                info.GridRows = grid.Rows;
                info.GridColumns = grid.Columns;

                /*
                 * The tiles are one coding, so they share a configuration and a
                 * colour; the first stands for them all.
                 */
                var tiles = file.FindDerivationInputs(primary);
                if (tiles.Count == 0)
                    throw new HeifFormatException("A 'grid' item names no images to build from.");

                coded = tiles[0];
            }

            var extents = primary.FindProperty<ImageSpatialExtents>();
            if (extents == null)
                throw new HeifFormatException("The image item has no 'ispe' property to size it.");

            // The size comes from the primary's own 'ispe', so for a grid it is the whole declared
            // picture rather than one tile.
            info.Width = extents.Width;
            info.Height = extents.Height;

            var clean = primary.FindProperty<CleanAperture>();
            int cropX, cropY, cropWidth, cropHeight;
            // When the clean aperture yields a rectangle, the reported size is the cropped one: a
            // 4032x3024 'ispe' with a 4000x3000 aperture reports 4000x3000. If TryGetRectangle
            // fails, the 'ispe' size stays.
            if (clean != null && clean.TryGetRectangle(info.Width, info.Height, out cropX, out cropY, out cropWidth, out cropHeight))
            {
                info.Width = cropWidth;
                info.Height = cropHeight;
            }

            var rotation = primary.FindProperty<ImageRotation>();
            if (rotation != null)
                info.Rotation = rotation.Degrees;

            var mirror = primary.FindProperty<ImageMirror>();
            if (mirror != null)
                info.MirrorAxis = mirror.Axis;

            var alpha = file.FindAlphaItem(primary);
            info.HasAlpha = alpha != null;
            info.AlphaPremultiplied = file.IsAlphaPremultiplied(alpha);

            info.HasThumbnail = file.FindThumbnail(primary) != null;
            // Any item in the file with a gain-map auxiliary type counts, not only items linked to
            // the primary.
            info.HasGainMap = HasGainMap(file);
            info.HasExif = file.FindDescriptiveItem(primary, "Exif", null) != null;
            info.HasXmp = FindXmpItem(file, primary) != null;

            // FindColour(false) gives the form read for primaries, transfer and matrix below;
            // FindColour(true) gives the form carrying IccProfile. Both look at the primary first
            // and then at the coded item.
            var colour = primary.FindColour(false);
            if (colour == null)
                colour = coded.FindColour(false);

            // Looks only at the primary and the one coded item. FindIccColour, used for metadata,
            // searches every derivation input.
            info.HasIccProfile = primary.FindColour(true) != null || coded.FindColour(true) != null;

            if (colour != null)
            {
                info.ColourPrimaries = colour.ColourPrimaries;
                info.TransferCharacteristics = colour.TransferCharacteristics;
                info.MatrixCoefficients = colour.MatrixCoefficients;
                info.FullRange = colour.FullRange;
            }

            /*
             * 'nclx' wins; without one the signal type the stream carries
             * stands in.
             */
            ReadCodingInfo(file, coded, info, colour == null);
            return info;
        }

        private static bool HasGainMap(HeifFile file)
        {
            foreach (var item in file.Items)
            {
                var auxiliary = item.FindProperty<AuxiliaryTypeProperty>();
                if (auxiliary != null && auxiliary.IsGainMap)
                    return true;
            }

            return false;
        }

        /*
         * The stream's coding parameters come from the item's own configuration,
         * or failing that from the parameter sets carried in the item's data.
         */
        private static void ReadCodingInfo(HeifFile file, HeifItem coded, HeifImageInfo info, bool takeColourFromStream)
        {
            var configuration = coded.FindProperty<HevcCodecConfiguration>();
            if (configuration == null)
                throw new HeifFormatException("The image item has no 'hvcC' configuration.");

            // The hvcC parameter sets are loaded first. Only when they hold no SPS is the item's
            // data split on its LengthSize-byte prefixes and every unit added, so a PPS read
            // further down may also come from the data.
            var parameterSets = ParameterSetStore.FromConfiguration(configuration);
            var sequence = parameterSets.FirstSps;
            if (sequence == null)
            {
                foreach (var unit in NalUnit.SplitLengthPrefixed(file.GetItemData(coded), configuration.LengthSize))
                    parameterSets.Add(unit);

                sequence = parameterSets.FirstSps;
            }

            if (sequence == null)
                throw new HeifFormatException("Neither 'hvcC' nor the item's data carries a sequence parameter set.");

            /*
             * Only when the container gives no colour does the signal type of
             * the stream stand in for it.
             */
            if (takeColourFromStream && sequence.HasVideoSignalType)
            {
                info.FullRange = sequence.VideoFullRange;
                if (sequence.HasColourDescription)
                {
                    info.ColourPrimaries = sequence.ColourPrimaries;
                    info.TransferCharacteristics = sequence.TransferCharacteristics;
                    info.MatrixCoefficients = sequence.MatrixCoefficients;
                }
            }

            // Only the luma bit depth is reported.
            info.BitDepth = sequence.BitDepthY;
            info.ChromaFormat = sequence.ChromaFormatIdc;
            info.TileWidth = sequence.CroppedWidth;
            info.TileHeight = sequence.CroppedHeight;
            info.ProfileIdc = sequence.Ptl.GeneralProfileIdc;
            info.LevelIdc = sequence.Ptl.GeneralLevelIdc;
            info.CtbSize = sequence.CtbSizeY;
            info.MinCbSize = sequence.MinCbSizeY;
            // The log2 sizes become sample counts: a Log2MaxTrafoSize of 5 gives 32 and a
            // Log2MinTrafoSize of 2 gives 4.
            info.MaxTransformSize = 1 << sequence.Log2MaxTrafoSize;
            info.MinTransformSize = 1 << sequence.Log2MinTrafoSize;
            info.UsesSao = sequence.SampleAdaptiveOffsetEnabled;
            info.UsesAmp = sequence.AmpEnabled;
            info.UsesPcm = sequence.PcmEnabled;
            info.UsesScalingList = sequence.ScalingListEnabled;
            info.UsesStrongIntraSmoothing = sequence.StrongIntraSmoothingEnabled;

            // Without a PPS, the transform-skip, tiling and QP fields keep their defaults of false
            // and 0.
            var parameterSet = parameterSets.FirstPps;
            if (parameterSet != null)
            {
                info.UsesTransformSkip = parameterSet.TransformSkipEnabled;
                info.UsesTiles = parameterSet.TilesEnabled;
                info.TileColumns = parameterSet.NumTileColumns;
                info.TileRows = parameterSet.NumTileRows;
                info.InitialQp = parameterSet.InitQp;
            }

            /*
             * Without an 'ispe', and not composed of other images, the cropped
             * layout of the coding is the only size the file gives the image.
             */
            if (!info.IsGrid)
            {
                // A fresh info from DecodeGainMap, or an 'ispe' that declares zero, takes the
                // cropped coded size. A grid keeps its declared size because one tile's coding is
                // not the size of the whole picture.
                if (info.Width == 0)
                    info.Width = sequence.CroppedWidth;

                if (info.Height == 0)
                    info.Height = sequence.CroppedHeight;
            }
        }

        /*
         * The descriptive items of the primary image, no coded pixels touched.
         */
        public static HeifMetadata ReadMetadata(string path)
        {
            return ReadMetadata(Evvevia.Win32.Filesystem.File.ReadAllBytes(path));
        }

        public static HeifMetadata ReadMetadata(byte[] fileBytes)
        {
            var file = HeifContainer.Parse(fileBytes);
            return ReadMetadata(file, file.PrimaryItem);
        }

        /// <summary>
        /// A null primary gives an empty HeifMetadata rather than an exception. ExifTags is always
        /// set, to an empty array when there is no Exif.
        /// </summary>
        internal static HeifMetadata ReadMetadata(HeifFile file, HeifItem primary)
        {
            var metadata = new HeifMetadata();
            if (primary == null)
                return metadata;

            /*
             * The 'Exif' descriptive item carries a four byte offset to the TIFF
             * header ahead of the payload itself.
             */
            var exif = file.FindDescriptiveItem(primary, "Exif", null);
            if (exif != null)
                metadata.ExifData = UnwrapExifItem(file.GetItemData(exif));

            var xmp = FindXmpItem(file, primary);
            if (xmp != null)
                metadata.XmpData = file.GetItemData(xmp);

            var colour = FindIccColour(file, primary);
            if (colour != null)
                metadata.IccProfile = colour.IccProfile;

            // The tag reader gets the unwrapped buffer from offset 0, so tags are read relative to
            // the TIFF header.
            metadata.ExifTags = metadata.ExifData == null
                ? new ExifTag[0]
                : ExifReader.Read(metadata.ExifData, 0, metadata.ExifData.Length);

            return metadata;
        }

        /// <summary>
        /// The search order is the primary's ICC colour first, then each derivation input in the
        /// order FindDerivationInputs returns them. The first match is used.
        /// </summary>
        private static ColourInformation FindIccColour(HeifFile file, HeifItem primary)
        {
            var colour = primary.FindColour(true);
            if (colour != null)
                return colour;

            /*
             * A grid carries the colour on its tiles, an overlay on the painted
             * images; every place the colour can live is looked in, in turn.
             */
            foreach (var input in file.FindDerivationInputs(primary))
            {
                colour = input.FindColour(true);
                if (colour != null)
                    return colour;
            }

            return null;
        }

        private static HeifItem FindXmpItem(HeifFile file, HeifItem primary)
        {
            // XMP is found as a 'mime' item whose content type is application/rdf+xml.
            return file.FindDescriptiveItem(primary, "mime", "application/rdf+xml");
        }

        private static byte[] UnwrapExifItem(byte[] payload)
        {
            /*
             * A payload too short to hold the prefix at all is not one, and is
             * handed on untouched; a declared offset that runs past the end of
             * it is ignored.
             */
            if (payload == null || payload.Length < 4)
                return payload;

            // The four prefix bytes form a big-endian offset held in a long, so a set top bit
            // stays positive. Bytes 00 00 00 06 give 6, so the TIFF data starts at byte 10.
            var offset = ((long)payload[0] << 24) |
                ((long)payload[1] << 16) |
                ((long)payload[2] << 8) |
                payload[3];

            var start = 4 + offset;
            // An offset that reaches past the payload falls back to start 4. An offset landing
            // exactly at the end yields an empty array.
            if (start < 4 || start > payload.Length)
                start = 4;

            var tiff = new byte[payload.Length - start];
            Array.Copy(payload, (int)start, tiff, 0, tiff.Length);

            return tiff;
        }

        /// <summary>One plane per byte (eight bit) or per word (higher), coded extents.</summary>
        public static byte[] DecodePlanes(string path, out int width, out int height)
        {
            // The primary goes through ImageBuilder.BuildPlanes. The output is Y, then Cb, then
            // Cr, each packed row after row with stride padding dropped.
            var file = HeifContainer.Parse(Evvevia.Win32.Filesystem.File.ReadAllBytes(path));
            var picture = ImageBuilder.BuildPlanes(file, file.PrimaryItem);

            width = picture.Width;
            height = picture.Height;

            // Samples deeper than 8 bits take two bytes. For example, 8-bit 4:2:0 at 64x64 has
            // 32x32 chroma, so the buffer is (4096 + 2*1024) * 1 = 6144 bytes.
            var bytesPerSample = picture.BitDepthY > 8 ? 2 : 1;
            var chromaSamples = picture.IsMonochrome ? 0 : picture.ChromaWidth * picture.ChromaHeight;
            var bytes = new byte[(picture.Width * picture.Height + 2 * chromaSamples) * bytesPerSample];

            var offset = CopyPlane(picture.Y, picture.StrideY, picture.Width, picture.Height, bytes, 0, bytesPerSample);
            if (!picture.IsMonochrome)
            {
                offset = CopyPlane(picture.Cb, picture.StrideC, picture.ChromaWidth, picture.ChromaHeight, bytes, offset, bytesPerSample);
                CopyPlane(picture.Cr, picture.StrideC, picture.ChromaWidth, picture.ChromaHeight, bytes, offset, bytesPerSample);
            }

            return bytes;
        }

        /*
         * The coded pixels of one tile of a grid, nothing colour converted.
         */
        public static byte[] DecodeTilePlanes(string path, int tileIndex, out int width, out int height)
        {
            var file = HeifContainer.Parse(Evvevia.Win32.Filesystem.File.ReadAllBytes(path));
            var primary = file.PrimaryItem;

            var coded = primary;
            // When the primary is not a grid, it is decoded itself and tileIndex is ignored. Tiles
            // are counted from 0 in the order FindDerivationInputs returns them.
            if (primary.IsGrid)
            {
                var tiles = file.FindDerivationInputs(primary);
                if (tileIndex < 0 || tileIndex >= tiles.Count)
                    throw new HeifFormatException("The image has " + tiles.Count + " tiles.");

                coded = tiles[tileIndex];
            }

            var configuration = coded.FindProperty<HevcCodecConfiguration>();
            if (configuration == null)
                throw new HeifFormatException("The image item has no 'hvcC' configuration.");

            var parameterSets = ParameterSetStore.FromConfiguration(configuration);
            // Decodes straight through HevcImageDecoder, so no cropping, mirroring, rotation or
            // composition is applied: the size is that of the one tile.
            var picture = HevcImageDecoder.Decode(file.GetItemData(coded), configuration, parameterSets);

            width = picture.Width;
            height = picture.Height;

            var bytesPerSample = picture.BitDepthY > 8 ? 2 : 1;
            var chromaSamples = picture.IsMonochrome ? 0 : picture.ChromaWidth * picture.ChromaHeight;
            var bytes = new byte[(picture.Width * picture.Height + 2 * chromaSamples) * bytesPerSample];

            var offset = CopyPlane(picture.Y, picture.StrideY, picture.Width, picture.Height, bytes, 0, bytesPerSample);
            if (!picture.IsMonochrome)
            {
                offset = CopyPlane(picture.Cb, picture.StrideC, picture.ChromaWidth, picture.ChromaHeight, bytes, offset, bytesPerSample);
                CopyPlane(picture.Cr, picture.StrideC, picture.ChromaWidth, picture.ChromaHeight, bytes, offset, bytesPerSample);
            }

            return bytes;
        }

        /// <summary>
        /// Writes only width samples of each row, skipping stride padding, and returns the offset
        /// just past its last byte so the next plane follows directly. With two bytes, 0x03FF is
        /// written as FF then 03; with one byte, only the low eight bits are kept.
        /// </summary>
        private static int CopyPlane(ushort[] source, int stride, int width, int height, byte[] target, int offset, int bytesPerSample)
        {
            /*
             * Little endian when a sample takes two bytes.
             */
            for (var y = 0; y < height; y++)
            {
                var row = y * stride;
                for (var x = 0; x < width; x++)
                {
                    var sample = source[row + x];
                    target[offset++] = (byte)sample;

                    if (bytesPerSample == 2)
                        target[offset++] = (byte)(sample >> 8);
                }
            }

            return offset;
        }

        /// <summary>BGRA, straight alpha, cropped, mirrored and rotated.</summary>
        public static HeifImage Decode(string path)
        {
            return Decode(Evvevia.Win32.Filesystem.File.ReadAllBytes(path));
        }

        public static HeifImage Decode(byte[] fileBytes)
        {
            var file = HeifContainer.Parse(fileBytes);
            var item = file.PrimaryItem;
            // ReadInfo runs before Build because Build takes the info, and the same parsed file
            // serves the info, the pixels and the metadata.
            var info = ReadInfo(file);

            var image = ImageBuilder.Build(file, item, info);
            image.Info = info;
            image.Metadata = ReadMetadata(file, item);

            return image;
        }

        /*
         * The gain map as a picture of its own: luminance in the image, so that
         * the ordinary image decoding paints it. null when the file has none.
         */
        public static HeifImage DecodeGainMap(byte[] fileBytes)
        {
            var file = HeifContainer.Parse(fileBytes);
            // The gain map is looked up from the primary item. A file without one gives null, not
            // an exception.
            var gainMap = file.FindGainMapItem(file.PrimaryItem);
            if (gainMap == null)
                return null;

            /*
             * A map too large for one picture is signalled as a grid; its first
             * tile stands for the coding of them all.
             */
            var coded = gainMap;
            if (gainMap.IsGrid)
            {
                var tiles = file.FindDerivationInputs(gainMap);
                if (tiles.Count == 0)
                    throw new HeifFormatException("The gain map names no images to build from.");

                coded = tiles[0];
            }

            // A fresh info has no 'ispe' size and no 'nclx' read into it, so ReadCodingInfo takes
            // the colour from the stream and the size from the cropped coding.
            var info = new HeifImageInfo { MirrorAxis = -1 };
            ReadCodingInfo(file, coded, info, true);

            // The gain-map item itself is built, not the tile used for its coding info, so a grid
            // is composed by ImageBuilder.
            return ImageBuilder.Build(file, gainMap, info);
        }

        /// <summary>The primary's thumbnail, or null when it has none.</summary>
        public static HeifImage DecodeThumbnail(byte[] fileBytes)
        {
            var file = HeifContainer.Parse(fileBytes);
            var primary = file.PrimaryItem;
            var thumbnail = file.FindThumbnail(primary);
            if (thumbnail == null)
                return null;

            // The primary's info guides the thumbnail's build, and the returned image carries the
            // primary's metadata.
            var info = ReadInfo(file);
            var image = ImageBuilder.Build(file, thumbnail, info);
            image.Metadata = ReadMetadata(file, primary);

            return image;
        }
    }
}

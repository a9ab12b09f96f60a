using System;
using System.Collections.Generic;
using System.Linq;
using AvifSharp.Core.Av1;
using HeifSharp.Core.Container;
using AvifContainer = HeifSharp.Core.Container.HeifContainer;
using AvifFile = HeifSharp.Core.Container.HeifFile;
using AvifItem = HeifSharp.Core.Container.HeifItem;
using AvifSharp.Core.Metadata;
using AvifMetadata = HeifSharp.Core.Metadata.HeifMetadata;
using ExifTag = HeifSharp.Core.Metadata.ExifTag;
using Evvevia.Win32.Filesystem;

namespace AvifSharp.Core
{
    /// <summary>
    /// Turns the bytes of an AVIF file into a picture, 
    /// </summary>
    public static class AvifDecoder
    {
        #region region - Initial Parse

        public static bool IsAvif(byte[] fileBytes)
        {
            return AvifContainer.IsAvif(fileBytes);
        }

        public static bool IsAvif(string path)
        {
            using (System.IO.FileStream stream = File.OpenRead(path))
            {
                byte[] headerBytes = new byte[32];
                int len = stream.Read(headerBytes, 0, headerBytes.Length);
                if (len < headerBytes.Length)
                {
                    // A file shorter than 32 bytes is checked on only the bytes that were read, so
                    // the detector never sees the zero padding.
                    Array.Resize(ref headerBytes, Math.Max(len, 0));
                }

                return AvifContainer.IsAvif(headerBytes);
            }
        }

        /// <summary>
        /// Reads infomation about the image reading the file
        /// <para>reads the container but does not reconstruct any of the pixel data, making it suitable for cataloguing files.</para>
        /// </summary>
        /// <param name="path">the path of the file to read</param>
        public static AvifImageInfo ReadInfo(string path)
        {
            return ReadInfo(File.ReadAllBytes(path));
        }

        /// <summary>
        /// reads infomation about the image in the buffer in a byte array.
        /// <para>this will read the av1C box setting the codec information in the info</para>
        /// <para>also this will look at the extra boxs, collecting details about the other data stored about the image</para>
        /// </summary>
        /// <param name="fileBytes">the file bytes for the image </param>
        public static AvifImageInfo ReadInfo(byte[] fileBytes)
        {
            return ReadInfo(AvifContainer.Parse(fileBytes));
        }

        internal static AvifImageInfo ReadInfo( AvifFile file)
        {

            AvifItem primary = file.PrimaryItem;
            if (primary == null)
            {
                throw new AvifFormatException("The file declares no image item to present.");
            }

            AvifImageInfo info = new AvifImageInfo
            {
                MajorBrand = file.MajorBrand,
                ItemCount = file.Items.Count,
            };

            // For a grid, the codec configuration and frame header are read from the first tile,
            // because the grid item itself carries no AV1 stream.
            AvifItem coded = primary;

            if (primary.IsGrid)
            {
                GridDescriptor grid = GridDescriptor.Parse(file.GetItemData(primary));
                info.IsGrid = true;
                info.GridRows = grid.Rows;
                info.GridColumns = grid.Columns;

                IList<AvifItem> inputs = file.FindDerivationInputs(primary);
                if (inputs.Count == 0)
                {
                    throw new AvifFormatException("A 'grid' item names no images to build from.");
                }

                coded = inputs[0];
            }

            // The size is taken from the primary item, so for a grid it is the whole assembled
            // extent, not the size of one tile.
            ImageSpatialExtents extents = primary.FindProperty<ImageSpatialExtents>();
            
            if (extents == null)
            {
                throw new AvifFormatException("The image item has no 'ispe' property to size it.");
            }

            info.Width = extents.Width;
            info.Height = extents.Height;

            ImageRotation rotation = primary.FindProperty<ImageRotation>();
            if (rotation != null)
            {
                info.Rotation = rotation.Degrees;
            }

            ImageMirror mirror = primary.FindProperty<ImageMirror>();
            if (mirror != null)
            {
                info.MirrorAxis = mirror.Axis;
            }

            AvifItem alphaItem = file.FindAlphaItem(primary);
            info.HasAlpha = alphaItem != null;
            // This is called even when no alpha item was found, so IsAlphaPremultiplied is passed
            // null in that case.
            info.AlphaPremultiplied = file.IsAlphaPremultiplied(alphaItem);

            // An item may carry an ICC 'colr' and an nclx one; the code points come from the nclx.
            ColourInformation colour = primary.FindColour(false);
            info.HasIccProfile = primary.FindColour(true) != null;
            if (colour != null)
            {
                info.ColourPrimaries = colour.ColourPrimaries;
                info.TransferCharacteristics = colour.TransferCharacteristics;
                info.MatrixCoefficients = colour.MatrixCoefficients;
                info.FullRange = colour.FullRange;
            }

            info.HasExif = file.FindDescriptiveItem(primary, "Exif", null) != null;
            info.HasXmp = FindXmpItem(file, primary) != null;

            // The stream's colour is used only when the item has no nclx 'colr' property; an nclx
            // 'colr' property always wins.
            ReadCodingInfo(file, coded, info, colour == null);

            return info;
        }

        /// <summary>
        /// derives the information about the compressed stream, from the sequence header and the first frame header
        /// </summary>
        /// <param name="coded">the primary image item</param>
        /// <param name="info">the information to complete</param>
        /// <param name="takeColourFromStream">when true the colour information comes from the stream rather than the container</param>
        private static void ReadCodingInfo(AvifFile file, AvifItem coded, AvifImageInfo info, bool takeColourFromStream)
        {
            Av1CodecConfiguration config = coded.FindProperty<Av1CodecConfiguration>();
            if (config == null)
            {
                throw new AvifFormatException("The image item has no 'av1C' configuration.");
            }

            byte[] itemData = file.GetItemData(coded);
            SequenceHeader sequence = ResolveSequenceHeader(config, itemData);

            info.BitDepth = sequence.BitDepth;
            info.Monochrome = sequence.Monochrome;
            info.SubsamplingX = sequence.SubsamplingX;
            info.SubsamplingY = sequence.SubsamplingY;
            info.ChromaSamplePosition = sequence.ChromaSamplePosition;
            info.SeqProfile = sequence.SeqProfile;
            info.Use128x128Superblock = sequence.Use128x128Superblock;

            if (takeColourFromStream)
            {
                info.ColourPrimaries = sequence.ColorPrimaries;
                info.TransferCharacteristics = sequence.TransferCharacteristics;
                info.MatrixCoefficients = sequence.MatrixCoefficients;
                info.FullRange = sequence.ColorRangeFull;
            }

            FrameHeader frame = ReadFrameHeader(itemData, sequence);
            // The upscaled width is recorded because with superres the frame is coded narrower
            // than it is shown.
            info.CodedWidth = frame.UpscaledWidth;
            info.CodedHeight = frame.FrameHeight;
            info.TileColumns = frame.Tiles.TileCols;
            info.TileRows = frame.Tiles.TileRows;
            info.BaseQIdx = frame.Quantization.BaseQIdx;
            info.Lossless = frame.CodedLossless;
            info.AllowScreenContentTools = frame.AllowScreenContentTools;
            info.AllowIntrabc = frame.AllowIntrabc;
            info.HasFilmGrain = frame.FilmGrain.ApplyGrain;
            info.UsesSuperres = frame.UseSuperres;
        }

        /// <summary>
        /// finds the sequence header, taking it from <c>av1C</c> where the configuration carries one and otherwise from
        /// the data of the item.
        /// </summary>
        internal static SequenceHeader ResolveSequenceHeader(Av1CodecConfiguration config, byte[] itemData)
        {
            // A sequence header in av1C is used first; the item's own OBUs are searched only when
            // av1C has none.
            SequenceHeader header = FindSequenceHeader(config.ConfigObus);
            if (header != null)
            {
                return header;
            }

            header = FindSequenceHeader(itemData);
            if (header != null)
            {
                return header;
            }
            throw new AvifFormatException("Neither 'av1C' nor the item's data carries a sequence header OBU.");
        }

        private static SequenceHeader FindSequenceHeader(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            foreach (Obu obu in ObuReader.Split(data))
            {
                if (obu.Type == ObuType.SequenceHeader)
                {
                    // The reader is limited to this OBU's payload, so SequenceHeader.Parse cannot
                    // read into the next OBU.
                    return SequenceHeader.Parse(new Av1BitReader(data, obu.PayloadOffset, obu.PayloadLength));
                }
            }

            return null;
        }

        internal static FrameHeader ReadFrameHeader(byte[] itemData, SequenceHeader sequence)
        {
            foreach (Obu obu in ObuReader.Split(itemData))
            {
                // Only base-layer OBUs are considered, so the header of an enhancement layer is
                // never taken for the picture's frame.
                if (!ObuReader.AppliesToBaseLayer(obu))
                {
                    continue;
                }
                // The first frame or frame header OBU found is used; later frames in the item are
                // ignored.
                if (obu.Type == ObuType.Frame || obu.Type == ObuType.FrameHeader)
                {
                    Av1BitReader bitReader = new Av1BitReader(itemData, obu.PayloadOffset, obu.PayloadLength);
                    return FrameHeader.Parse(bitReader, sequence);
                }
            }

            throw new AvifFormatException("The image item carries no frame to decode.");
        }

        #endregion

        public static AvifMetadata ReadMetadata(string path)
        {
            return ReadMetadata(File.ReadAllBytes(path));
        }

        /// <summary>
        /// reads the Exif, XMP and ICC metadata the image carries
        /// </summary>
        /// <param name="fileBytes">the complete contents of the file</param>
        public static AvifMetadata ReadMetadata(byte[] fileBytes)
        {
            AvifFile file = AvifContainer.Parse(fileBytes);
            return ReadMetadata(file, file.PrimaryItem);
        }

        internal static AvifMetadata ReadMetadata(AvifFile file, AvifItem primary)
        {
            AvifMetadata metadata = new AvifMetadata();

            if (primary == null)
            {
                return metadata;
            }

            AvifItem exifItem = file.FindDescriptiveItem(primary, "Exif", null);
            if (exifItem != null)
            {
                metadata.ExifData = UnwrapExifItem(file.GetItemData(exifItem));
            }

            AvifItem xmpItem = FindXmpItem(file, primary);
            if (xmpItem != null)
            {
                metadata.XmpData = file.GetItemData(xmpItem);
            }

            ColourInformation colour = primary.FindColour(true);
            if (colour != null)
            {
                metadata.IccProfile = colour.IccProfile;
            }

            // With no Exif the tag list is empty rather than null, so callers can iterate it
            // without a check.
            metadata.ExifTags = metadata.ExifData == null
                ? (IList<ExifTag>)new ExifTag[0]
                : ExifReader.Read(metadata.ExifData, 0, metadata.ExifData.Length);

            return metadata;
        }

        private static AvifItem FindXmpItem(AvifFile file, AvifItem primary)
        {
            const string mimeXmpType = "application/rdf+xml";

            // XMP is the descriptive 'mime' item whose content type is application/rdf+xml.
            return file.FindDescriptiveItem(primary, "mime", mimeXmpType);
        }

        /// <summary>
        /// removes the four byte offset the Exif item begins with, and the bytes it skips, to give the TIFF stream Exif begins with
        /// </summary>
        /// <param name="payload">the contents of the Exif item</param>
        private static byte[] UnwrapExifItem(byte[] payload)
        {
            if (payload == null || payload.Length < 4)
            {
                return payload;
            }

            // The item starts with a big-endian 32-bit count of bytes to skip before the TIFF
            // header; for example 00 00 00 06 starts the TIFF data at byte 10.
            long skip = ((long)payload[0] << 24) | ((long)payload[1] << 16) | ((long)payload[2] << 8) | payload[3];
            long start = 4 + skip;

            // When the skip runs past the end, start falls back to 4 so that a bad offset still
            // gives the data after the count instead of an exception.
            if (start < 4 || start > payload.Length)
            {
                start = 4;
            }

            byte[] exif = new byte[payload.Length - start];
            Array.Copy(payload, (int)start, exif, 0, exif.Length);
            return exif;
        }


        /// <summary>
        /// decodes the primary image in an avif file, reconstructing the pixels the encoder quantised.
        /// </summary>
        /// <param name="path">the path of the file to decode</param>
        public static AvifImage Decode(string path)
        {
            return Decode(File.ReadAllBytes(path));
        }

        /// <summary>
        /// decodes the primary image in an avif file into its pixels
        /// </summary>
        /// <param name="fileBytes">the complete contents of the file</param>
        public static AvifImage Decode(byte[] fileBytes)
        {
            AvifFile file = AvifContainer.Parse(fileBytes);
            AvifItem account = file.PrimaryItem;
            AvifImageInfo info = ReadInfo(file);
            AvifImage image = Av1ImageDecoder.Decode(file, account, info);
            image.Info = info;
            image.Metadata = ReadMetadata(file,account);
            return image;
        }
    }
}

using System;

using HeifSharp.Core.Container;
using HeifSharp.Core.Hevc;
using HeifSharp.Core.Metadata;
using HeifSharp.Core.Writing;

namespace HeifSharp.Core
{
    public static class HeifEncoder
    {
        private static int MostBandsAnyReaderTakes;

        /// <summary>BGRA to 4:2:0 YCbCr.</summary>
        public static byte[] Encode(HeifImage image, int quality)
        {
            return Encode(image, quality, 0);
        }

        /*
         * bands is how many row bands the picture is split into; 0 lets the
         * encoder decide.
         */
        internal static byte[] Encode(HeifImage image, int quality, int bands)
        {
            return Encode(image, quality, bands, 0);
        }

        /*
         * tileColumns is how many tile columns the picture is split into; 0
         * leaves the column count to the settings.
         */
        internal static byte[] Encode(HeifImage image, int quality, int bands, int tileColumns)
        {
            return Encode(image, quality, bands, tileColumns, 1);
        }

        /*
         * chromaFormat is the same one as the decoder's, 0 - monochrome - through 3 -
         * 4:4:4.
         */
        internal static byte[] Encode(HeifImage image, int quality, int bands, int tileColumns, int chromaFormat)
        {
            return Encode(image, quality, bands, tileColumns, chromaFormat, false);
        }

        internal static byte[] Encode(HeifImage image, int quality, int bands, int tileColumns, int chromaFormat, bool sao)
        {
            if (image == null)
                throw new ArgumentNullException("image");

            if (chromaFormat < 0 || chromaFormat > 3)
                throw new ArgumentException("The chroma format must be 0, 1, 2 or 3.", "chromaFormat");

            var settings = new EncoderSettings
            {
                Width = image.Width,
                Height = image.Height,
                ChromaFormat = chromaFormat,
                Sao = sao,
                Qp = QuantiserForQuality(quality)
            };

            // Bands can never outnumber CTB rows; a request for 20 bands on a picture 8 CTBs tall
            // gives 8.
            settings.TileRows = bands > 0 ? Math.Min(bands, settings.HeightInCtbs) : BandsFor(settings);

            if (tileColumns > 0)
                settings.TileColumns = Math.Min(tileColumns, settings.WidthInCtbs);

            return Encode(ToYuv(image, settings), settings, image.Metadata, BuildAlpha(image, quality));
        }

        private static int BandsFor(EncoderSettings settings)
        {
            // About one band per two CTB rows, capped by the core count times two, by MaxTileRows
            // and by ten.
            var bands = settings.HeightInCtbs / 2;
            var parallel = Environment.ProcessorCount * 2;

            if (parallel > settings.MaxTileRows)
                parallel = settings.MaxTileRows;

            /*
             * At most ten bands, however many cores there are, and at least one.
             */
            if (parallel > 10)
                parallel = 10;

            if (bands > parallel)
                bands = parallel;

            return bands >= 1 ? bands : 1;
        }

        public static void Encode(HeifImage image, int quality, string path)
        {
            Evvevia.Win32.Filesystem.File.WriteAllBytes(path, Encode(image, quality));
        }

        /*
         * The coded picture: both parameter sets, a slice per band of rows and metadata, as
         * given, without an alpha picture.
         */
        internal static byte[] Encode(YuvPicture source, EncoderSettings settings,
            HeifMetadata metadata)
        {
            return Encode(source, settings, metadata, null);
        }

        /*
         * With an alpha picture the file carries a second image and refers the primary
         * to it with 'auxl'.
         */
        internal static byte[] Encode(YuvPicture source, EncoderSettings settings,
            HeifMetadata metadata, YuvPicture alpha)
        {
            var colour = EncodePicture(source, settings);

            var options = new HeifWriterOptions
            {
                Width = settings.Width,
                Height = settings.Height,
                CodedWidth = settings.CodedWidth,
                CodedHeight = settings.CodedHeight,
                BitDepth = settings.BitDepth,
                ChromaFormat = settings.ChromaFormat,
                ConfigRecord = colour.ConfigRecord,
                CodedData = colour.Data,

                /*
                 * The colour the samples were converted from and carry, so an
                 * 'nclx' that had to travel is one that travels right and what the
                 * decoder puts back out reproduces what the encoder read in.
                 */
                ColourPrimaries = settings.ColourPrimaries,
                TransferCharacteristics = settings.TransferCharacteristics,
                MatrixCoefficients = settings.MatrixCoefficients,
                FullRange = settings.FullRange
            };

            if (alpha != null)
            {
                var layer = EncodePicture(alpha, AlphaSettings(settings));

                options.AlphaConfigRecord = layer.ConfigRecord;
                options.AlphaCodedData = layer.Data;
            }

            if (metadata != null)
            {
                options.Exif = metadata.ExifData;
                options.Xmp = metadata.XmpData;
                options.IccProfile = metadata.IccProfile;
            }

            return HeifWriter.Write(options);
        }

        private struct CodedPicture
        {
            public byte[] ConfigRecord;
            public byte[] Data;
        }

        private static CodedPicture EncodePicture(YuvPicture source, EncoderSettings settings)
        {
            var vps = ParameterSetWriter.WriteVps(settings);
            var sps = ParameterSetWriter.WriteSps(settings);
            var pps = ParameterSetWriter.WritePps(settings);
            var parameterSets = new ParameterSetStore();
            parameterSets.Add(NalUnit.Parse(vps, 0, vps.Length));
            parameterSets.Add(NalUnit.Parse(sps, 0, sps.Length));
            parameterSets.Add(NalUnit.Parse(pps, 0, pps.Length));

            var encoder = new PictureEncoder(settings, parameterSets.FirstSps, parameterSets.FirstPps, source);
            var slice = encoder.Encode();

            return new CodedPicture
            {
                ConfigRecord = HeifWriter.BuildConfigRecord(settings.ProfileIdc, settings.Level, settings.ChromaFormat, settings.BitDepth, vps, sps, pps),
                Data = HevcBitWriter.ToLengthPrefixed(new[] { slice })
            };
        }

        /*
         * The alpha layer is coded as a monochrome picture, six quantiser steps
         * finer than the colour.
         */
        private static EncoderSettings AlphaSettings(EncoderSettings settings)
        {
            var alpha = new EncoderSettings
            {
                Width = settings.Width,
                Height = settings.Height,
                BitDepth = settings.BitDepth,
                ChromaFormat = 0,
                Qp = settings.Qp > 6 ? settings.Qp - 6 : 0
            };

            // The level is copied from the colour settings. A monochrome picture needs the range
            // extensions profile (4): Main Still Picture allows 4:2:0 only.
            alpha.ProfileIdc = 4;
            alpha.LevelIdc = settings.LevelIdc;

            /*
             * Its own bands, chosen the way the colour's are by default.
             */
            alpha.TileRows = BandsFor(alpha);

            return alpha;
        }

        /*
         * The alpha to code beside the picture, or none at all: one that comes out
         * full opaque would still cost a second item and a reference to it, which
         * nothing then asks of.
         */
        private static YuvPicture BuildAlpha(HeifImage image, int quality)
        {
            if (!image.HasAlpha)
                return null;

            var settings = AlphaSettings(new EncoderSettings
            {
                Width = image.Width,
                Height = image.Height,
                Qp = QuantiserForQuality(quality)
            });

            // Sized to the coded extents, which can exceed the image, so the last row and column
            // are repeated to fill the padding.
            var alpha = new YuvPicture(settings.CodedWidth, settings.CodedHeight, 0, settings.BitDepth, settings.BitDepth);
            var pixels = image.Pixels;
            var opaque = true;

            for (var y = 0; y < alpha.Height; y++)
            {
                var row = (y < image.Height ? y : image.Height - 1) * image.Stride;
                var target = y * alpha.StrideY;

                for (var x = 0; x < alpha.Width; x++)
                {
                    // Offset 3 of each BGRA pixel is alpha.
                    var sample = pixels[row + (x < image.Width ? x : image.Width - 1) * 4 + 3];

                    if (sample != 0xFF)
                        opaque = false;

                    alpha.Y[target + x] = (ushort)sample;
                }
            }

            // A fully opaque alpha is dropped, so no auxiliary item is written.
            return opaque ? null : alpha;
        }

        /*
         * Maps quality from 100 (QP 4) to 0 (QP 46).
         */
        internal static int QuantiserForQuality(int quality)
        {
            if (quality < 0)
                quality = 0;

            if (quality > 100)
                quality = 100;

            // Integer division: quality 50 gives 4 + 50 * 42 / 100 = 25.
            return 4 + (100 - quality) * 42 / 100;
        }

        internal static YuvPicture ToYuv(HeifImage image, EncoderSettings settings)
        {
            var source = new YuvPicture(settings.CodedWidth, settings.CodedHeight, settings.ChromaFormat, settings.BitDepth, settings.BitDepth);
            var pixels = image.Pixels;

            /*
             * Luma from the BGRA pixels, the edges repeated past the image.
             */
            for (var y = 0; y < source.Height; y++)
            {
                var row = (y < image.Height ? y : image.Height - 1) * image.Stride;
                var line = y * source.StrideY;

                for (var x = 0; x < source.Width; x++)
                {
                    var offset = row + (x < image.Width ? x : image.Width - 1) * 4;

                    var blue = pixels[offset];
                    var green = pixels[offset + 1];
                    var red = pixels[offset + 2];

                    // Weights out of 256 (77, 150 and 29 sum to 256), with 128 added for rounding,
                    // so white gives 255.
                    var luma = (77 * red + 150 * green + 29 * blue + 128) >> 8;
                    source.Y[line + x] = (ushort)Clamp(luma);
                }
            }

            if (source.IsMonochrome)
                return source;

            /*
             * Chroma averaged over the chroma sample's area of luma samples
             * (clamped to the picture, edges repeat like everywhere else).
             */
            var averageWidth = settings.SubWidthC;
            var averageHeight = settings.SubHeightC;

            for (var y = 0; y < source.ChromaHeight; y++)
            {
                var line = y * source.StrideC;

                for (var x = 0; x < source.ChromaWidth; x++)
                {
                    var red = 0;
                    var green = 0;
                    var blue = 0;
                    var samples = 0;

                    for (var blockY = 0; blockY < averageHeight; blockY++)
                    {
                        var sourceY = y * averageHeight + blockY;
                        if (sourceY >= image.Height)
                            sourceY = image.Height - 1;

                        for (var blockX = 0; blockX < averageWidth; blockX++)
                        {
                            var sourceX = x * averageWidth + blockX;
                            if (sourceX >= image.Width)
                                sourceX = image.Width - 1;

                            var offset = sourceY * image.Stride + sourceX * 4;

                            blue += pixels[offset];
                            green += pixels[offset + 1];
                            red += pixels[offset + 2];
                            samples++;
                        }
                    }

                    // Rounded division; samples is never zero because both SubWidthC and
                    // SubHeightC are at least 1 here.
                    red = (red + samples / 2) / samples;
                    green = (green + samples / 2) / samples;
                    blue = (blue + samples / 2) / samples;

                    /*
                     * Colour differences centred on 128.
                     */
                    var cb = (-43 * red - 85 * green + 128 * blue + 128) >> 8;
                    var cr = (128 * red - 107 * green - 21 * blue + 128) >> 8;

                    source.Cb[line + x] = (ushort)Clamp(cb + 128);
                    source.Cr[line + x] = (ushort)Clamp(cr + 128);
                }
            }

            return source;
        }

        private static int Clamp(int value)
        {
            if (value < 0)
                return 0;

            if (value > 255)
                return 255;

            return value;
        }
    }
}

using System;
using Evvevia.Win32.Filesystem;
using WebPSharp.Core.Container;
using WebPSharp.Core.Lossless;
using WebPSharp.Core.Lossy;
using WebPSharp.Core.Metadata;

namespace WebPSharp.Core
{
    /// <summary>
    /// Public WebP decoder for still and animated files, with metadata.
    /// </summary>
    public static class WebPDecoder
    {
        /// <summary>Decodes a WebP file from disk.</summary>
        public static WebPImage Decode(string path)
        {
            return Decode(File.ReadAllBytes(path));
        }

        /// <summary>Decodes a WebP file from its raw bytes.</summary>
        public static WebPImage Decode(byte[] fileBytes)
        {
            // Parse works on the whole file in memory, and the offsets it returns index into
            // file.Data.
            WebPFile file = WebPContainer.Parse(fileBytes);

            // For an animated file this is the first frame, so every caller gets a
            // correctly composited image instead of an empty image tagged as animated.
            WebPImage image = file.IsAnimated
                ? WebPAnimationDecoder.DecodeFirstFrame(file)
                : DecodeStill(file, file);

            // This replaces the empty metadata set by the WebPImage constructor.
            image.Metadata = ReadMetadata(file);

            return image;
        }

        /// <summary>Decodes an animated WebP into its individual frames.</summary>
        public static WebPAnimation DecodeAnimation(string path)
        {
            return DecodeAnimation(File.ReadAllBytes(path));
        }

        public static WebPAnimation DecodeAnimation(byte[] fileBytes)
        {
            WebPFile file = WebPContainer.Parse(fileBytes);
            WebPAnimation animation = WebPAnimationDecoder.Decode(file);
            // File-level metadata is attached to the animation as a whole, not to each frame.
            animation.Metadata = ReadMetadata(file);
            return animation;
        }

        /// <summary>Reads metadata without decoding pixels.</summary>
        public static WebPMetadata ReadMetadata(string path)
        {
            return ReadMetadata(WebPContainer.Parse(File.ReadAllBytes(path)));
        }

        // Exposed so the animation decoder can decode ANMF frame bitstreams.
        internal static WebPImage DecodeStill(WebPFile file, WebPImageData image)
        {
            if (image.IsLossless)
            {
                Models.DecodedImage decoded = Vp8LDecoder.Decode(
                    file.Data,
                    image.Vp8LOffset,
                    image.Vp8LLength);
                return new WebPImage(decoded, true);
            }

            // The lossy path covers RGB only; alpha comes from the separate ALPH chunk when one is
            // present.
            Models.DecodedImage pixels = Vp8Decoder.Decode(file.Data, image.Vp8Offset, image.Vp8Length);

            if (image.HasAlphaChunk)
            {
                AlphaDecoder.ApplyTo(pixels, file.Data, image.AlphaOffset, image.AlphaLength);
            }
            else
            {
                // Without an alpha chunk, every pixel gets full alpha so the lossy output is
                // opaque.
                SetOpaque(pixels);
            }

            return new WebPImage(pixels, false);
        }

        internal static WebPMetadata ReadMetadata(WebPFile file)
        {
            WebPMetadata metadata = new WebPMetadata
            {
                IccProfile = Slice(file.Data, file.IccOffset, file.IccLength),
                ExifData = Slice(file.Data, file.ExifOffset, file.ExifLength),
                XmpData = Slice(file.Data, file.XmpOffset, file.XmpLength),
                ExifTags = file.ExifOffset >= 0
                    ? ExifReader.Read(file.Data, file.ExifOffset, file.ExifLength)
                    : new ExifTag[0]
            };

            return metadata;
        }

        private static byte[] Slice(byte[] data, int offset, int length)
        {
            // A negative offset means the chunk is absent, and then null is returned rather than
            // an empty array.
            if (offset < 0 || length <= 0) return null;

            byte[] result = new byte[length];
            Array.Copy(data, offset, result, 0, length);
            return result;
        }

        /// <summary>
        /// Gets the canvas dimensions of a WebP file without decoding pixel data.
        /// </summary>
        public static void GetDimensions(byte[] fileBytes, out int width, out int height)
        {
            WebPFile file = WebPContainer.Parse(fileBytes);

            // The VP8X canvas size takes priority over the bitstream header, which matters for
            // animated files.
            if (file.Extended != null)
            {
                width = file.Extended.CanvasWidth;
                height = file.Extended.CanvasHeight;
                return;
            }

            if (file.IsLossless)
            {
                // VP8L: signature byte at Vp8LOffset, then 4 bytes holding the size.
                int offset = file.Vp8LOffset;
                uint sizeBits = (uint)(file.Data[offset + 1]
                              | (file.Data[offset + 2] << 8)
                              | (file.Data[offset + 3] << 16)
                              | (file.Data[offset + 4] << 24));

                // The fields are 14 bits each and stored minus one. Width is bits 0 to 13 and
                // height is bits 14 to 27, so the range is 1 to 16384.
                width = (int)(sizeBits & ((1 << 14) - 1)) + 1;
                height = (int)((sizeBits >> 14) & ((1 << 14) - 1)) + 1;
                return;
            }

            // Skips the 3-byte frame tag and the 3-byte start code. The top two bits of each
            // 16-bit field hold the scale and are masked off.
            int p = file.Vp8Offset + 6;
            width = (file.Data[p] | (file.Data[p + 1] << 8)) & 0x3FFF;
            height = (file.Data[p + 2] | (file.Data[p + 3] << 8)) & 0x3FFF;
        }

        private static void SetOpaque(Models.DecodedImage image)
        {
            uint[] p = image.Pixels;
            for (int i = 0; i < p.Length; i++)
            {
                // Sets only the alpha byte to 0xFF and leaves RGB unchanged.
                p[i] |= 0xFF000000;
            }
        }
    }
}

/*
 * Reads and writes AVIF images for System.Drawing callers through AvifDecoder, AvifBitmap and
 * AvifEncoder. Every Load overload ends in a private Decode that turns the bytes into an Image; a
 * stream is first read fully into a byte array. LoadAvifImage stops before the Bitmap conversion.
 * Save encodes a Bitmap at a quality clamped to 1..100 and writes the bytes to the caller's
 * stream. Exceptions raised while decoding or encoding are rethrown as ImageFormatException, with
 * the original message appended.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using AvifSharp.Core;
using Evvevia.Imaging.Exceptions;

namespace Evvevia.Imaging.Format
{
    public class AVIFFormat
    {
        public AVIFFormat()
        {
        }

        public static string[] SupportedExtensions
        {
            // A new array is built on every call, so a caller that changes its copy does not
            // affect later checks.
            get { return new[] { ".avif", ".avifs" }; }
        }

        /// <summary>
        /// Matching is exact apart from case, so the dot is required: ".AVIF" returns true, while
        /// "avif" and null return false.
        /// </summary>
        public static bool IsSupportedExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
                return false;

            foreach (var candidate in SupportedExtensions)
            {
                if (string.Equals(candidate, extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Null input and any exception from the library check both yield false, so this method
        /// never throws.
        /// </summary>
        public static bool IsAvif(byte[] bytes)
        {
            try
            {
                return bytes != null && AvifDecoder.IsAvif(bytes);
            }
            catch
            {
                return false;
            }
        }

        public static Image Load(Stream stream)
        {
            return Load(stream, false);
        }

        public static Image Load(Stream stream, bool applyOrientation)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // The buffer covers only what lies from the current position to the end, so the stream
            // must support Length and Position; with Length 1000 and Position 200 it holds 800
            // bytes.
            var bytes = new byte[stream.Length - stream.Position];
            var read = 0;
            while (read < bytes.Length)
            {
                var n = stream.Read(bytes, read, bytes.Length - read);
                if (n <= 0)
                    break;
                read += n;
            }

            // If Read returns 0 early, the array is trimmed to what arrived (for example 500 of
            // 800 bytes), and that shorter data goes to the decoder.
            if (read != bytes.Length)
                Array.Resize(ref bytes, read);

            return Decode(bytes, applyOrientation);
        }

        public static Image Load(byte[] bytes)
        {
            return Decode(bytes, false);
        }

        /// <summary>
        /// Decodes an AVIF image without converting it to a Bitmap.
        /// </summary>
        public static AvifImage LoadAvifImage(byte[] bytes)
        {
            return Decode(bytes);
        }

        public static Image Load(byte[] bytes, bool applyOrientation)
        {
            return Decode(bytes, applyOrientation);
        }

        private static Image Decode(byte[] bytes, bool applyOrientation)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            try
            {
                var decoded = AvifDecoder.Decode(bytes);
                return AvifBitmap.ToBitmap(decoded, applyOrientation);
            }
            catch (Exception ex)
            {
                throw new ImageFormatException("Unable to decode AVIF image. " + ex.Message);
            }
        }

        /// <summary>
        /// Used by LoadAvifImage; this one-argument overload returns the decoded AvifImage without
        /// the Bitmap step.
        /// </summary>
        private static AvifImage Decode(byte[] bytes)
        {
            if (bytes == null)
                throw new ArgumentNullException("bytes");

            try
            {
                return AvifDecoder.Decode(bytes);
            }
            catch (Exception ex)
            {
                throw new ImageFormatException("Unable to decode AVIF image. " + ex.Message);
            }
        }

        public static Image Save(Stream stream, Image image, BitDepth bitDepth, int Quality)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (image == null)
                throw new ArgumentNullException("image");

            byte[] encoded;
            try
            {
                encoded = AvifEncoder.Encode(AsBitmap(image), ClampQuality(Quality));
            }
            catch (Exception ex)
            {
                throw new ImageFormatException("Unable to encode AVIF image. " + ex.Message);
            }

            // Only encoding errors are wrapped; failures while writing propagate unchanged, and
            // the bytes are written at the stream's current position.
            stream.Write(encoded, 0, encoded.Length);
            return image;
        }

        /// <summary>
        /// The compiler picks this overload when the argument is typed as Bitmap, which sends it
        /// straight to the encoder without the AsBitmap copy.
        /// </summary>
        public static Bitmap Save(Stream stream, Bitmap image, BitDepth bitDepth, int Quality)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (image == null)
                throw new ArgumentNullException("image");

            byte[] encoded;
            try
            {
                encoded = AvifEncoder.Encode(image, ClampQuality(Quality));
            }
            catch (Exception ex)
            {
                throw new ImageFormatException("Unable to encode AVIF image. " + ex.Message);
            }

            stream.Write(encoded, 0, encoded.Length);
            return image;
        }

        private static Bitmap AsBitmap(Image image)
        {
            var bitmap = image as Bitmap;
            if (bitmap != null)
                return bitmap;

            // Other Image types, such as a Metafile, are copied into a new Bitmap of the same
            // size.
            return new Bitmap(image);
        }

        /// <summary>
        /// Pins quality to 1..100: 0 becomes 1, 150 becomes 100, and 75 stays 75.
        /// </summary>
        private static int ClampQuality(int quality)
        {
            if (quality < 1)
                return 1;
            if (quality > 100)
                return 100;
            return quality;
        }
    }
}

/*
 * Turns decoded WebP images and animations into GDI+ bitmaps. ToBitmap locks a 32-bit ARGB bitmap
 * and copies the packed pixels row by row, splitting the rows into bands across workers for large
 * images. It then writes ICC, XMP and filtered EXIF values as property items through
 * EncodeTagValue and SetProperty. Other overloads can first convert a copy of the pixels to sRGB
 * and drop the ICC property, and can bake in the EXIF orientation and drop the orientation tag.
 * Animations are encoded to an in-memory GIF over a backdrop colour or saved as a multi-page TIFF,
 * then reloaded as a Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using Evvevia.Imaging.Metadata;
using WebPSharp.Core.Container;
using WebPSharp.Core.Icc;
using WebPSharp.Core.Imaging;
using WebPSharp.Core.Metadata;

namespace WebPSharp.Core
{
    /// <summary>
    /// Conversions between <see cref="WebPImage"/> and <see cref="Bitmap"/>.
    /// </summary>
    public static class WebPBitmap
    {
        // Property ids written onto the bitmap (System.Drawing.Imaging.PropertyItem).
        private const int PropertyTagIccProfile = 0x8773; // ICC Profile
        private const int PropertyTagXmp = 0x02BC;        // XMP (APP1 XMP)

        // Below this many pixels a plain loop beats the parallel overhead.
        private const int ParallelPixelThreshold = 65536;

        /// <summary>Creates a Format32bppArgb bitmap from a decoded image.</summary>
        public static Bitmap ToBitmap(WebPImage image)
        {
            // Format32bppArgb keeps each pixel as B, G, R, A bytes, which is the memory order of a
            // packed ARGB uint on a little-endian machine, so whole rows can be block-copied
            // without swapping channels.
            Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            // UnlockBits sits in finally so a failing copy does not leave the bitmap locked, and
            // metadata is written only after the bits are unlocked.
            try
            {
                CopyPixels(image.Pixels, image.Width, image.Height, data.Scan0, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            ApplyMetadata(bitmap, image.Metadata);
            return bitmap;
        }

        /// <summary>
        /// Writes ICC / EXIF / XMP properties onto a bitmap. GDI+ does not apply ICC profiles when
        /// resampling, but carrying it keeps the original color space and lets callers consume it.
        /// </summary>
        public static void ApplyMetadata(Bitmap bitmap, WebPMetadata metadata)
        {
            // A null bitmap or null metadata makes the whole call a no-op.
            if (bitmap == null || metadata == null) return;

            if (metadata.HasIccProfile)
            {
                // ICC profile: UNDEFINED (7).
                SetProperty(bitmap, PropertyTagIccProfile, 7, metadata.IccProfile);
            }

            if (metadata.HasXmp)
            {
                // XMP: BYTE (1).
                SetProperty(bitmap, PropertyTagXmp, 1, metadata.XmpData);
            }

            if (metadata.ExifTags != null)
            {
                foreach (ExifTag tag in metadata.ExifTags)
                {
                    // Only main-image and Exif sub-IFD tags are written; pointers to sub-IFDs are skipped.
                    if (tag.Directory != ExifDirectory.Image && tag.Directory != ExifDirectory.Photo) continue;
                    if (tag.Id == 0x8769 /*ExifIFDPointer*/ || tag.Id == 0x8825 /*EXIF_GPSInfo*/
                        || tag.Id == 0xA005 /*InteroperabilityIndex*/) continue;

                    // A value that cannot be encoded comes back null and only that tag is skipped,
                    // so one bad tag does not stop the rest.
                    byte[] bytes = EncodeTagValue(tag.Type, tag.Value);
                    if (bytes != null)
                    {
                        SetProperty(bitmap, tag.Id, (short)tag.Type, bytes);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty values are dropped before any PropertyItem is built, and Len is set to the
        /// exact byte count of Value.
        /// </summary>
        private static void SetProperty(Bitmap bitmap, int id, short type, byte[] value)
        {
            if (value == null || value.Length == 0) return;
            try
            {
                PropertyItem item = CreatePropertyItem();
                item.Id = id;
                item.Type = type;
                item.Len = value.Length;
                item.Value = value;
                bitmap.SetPropertyItem(item);
            }
            catch (ArgumentException)
            {
                // GDI+ rejects some property ids / types; metadata is best-effort.
            }
            catch (NotSupportedException)
            {
                // libgdiplus (Mono) rejects property items on bitmaps it did not load.
            }
        }

        private static PropertyItem CreatePropertyItem()
        {
            // PropertyItem has no public constructor, so build one uninitialized.
            return (PropertyItem)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(PropertyItem));
        }

        /// <summary>
        /// Returns the raw property bytes for one tag, or null when the value is null, is an empty
        /// array, has an unsupported type, or throws during conversion; any exception is swallowed
        /// here.
        /// </summary>
        private static byte[] EncodeTagValue(ExifType type, object value)
        {
            if (value == null) return null;
            try
            {
                if (type == ExifType.Ascii)
                {
                    // Non-string values are formatted with the invariant culture, so the int 42
                    // becomes "42".
                    string text = value as string ?? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                    if (text == null) return null;

                    // Strip an existing NUL terminator so it is not doubled.
                    if (text.Length > 0 && text[text.Length - 1] == '\0')
                    {
                        text = text.Substring(0, text.Length - 1);
                    }

                    // Both "abc" and "abc\0" end up as 61 62 63 00, four bytes with exactly one
                    // terminator; Encoding.ASCII turns non-ASCII characters into '?'.
                    byte[] content = Encoding.ASCII.GetBytes(text);
                    byte[] withTerminator = new byte[content.Length + 1];
                    Buffer.BlockCopy(content, 0, withTerminator, 0, content.Length);
                    return withTerminator;
                }

                if (value is byte[] rawBytes &&
                    (type == ExifType.Byte || type == ExifType.SByte || type == ExifType.Undefined))
                {
                    // The clone keeps the property from sharing the tag's own array.
                    return (byte[])rawBytes.Clone();
                }

                // Multi-valued tag: an array becomes repeated values; a scalar is a single value.
                Array array = value as Array;
                // A ushort[] {1, 2} tagged Short yields 01 00 02 00 on a little-endian machine,
                // and a scalar 5 tagged Long yields 05 00 00 00.
                int count = array != null ? array.Length : 1;
                if (count == 0) return null;

                List<byte> bytes = new List<byte>();
                for (int i = 0; i < count; i++)
                {
                    object item = array != null ? array.GetValue(i) : value;
                    // If one element fails, the whole tag is dropped rather than written partly.
                    if (!AppendValue(bytes, type, item)) return null;
                }
                return bytes.ToArray();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Appends one value in BitConverter's machine byte order and returns false for types it
        /// does not handle; Convert throws OverflowException for out-of-range values, which
        /// EncodeTagValue catches.
        /// </summary>
        private static bool AppendValue(List<byte> bytes, ExifType type, object value)
        {
            switch (type)
            {
                case ExifType.Byte:
                case ExifType.Undefined:
                    bytes.Add(Convert.ToByte(value, System.Globalization.CultureInfo.InvariantCulture));
                    return true;

                case ExifType.SByte:
                    // unchecked keeps the two's-complement bit pattern, so -1 is stored as 0xFF.
                    bytes.Add(unchecked((byte)Convert.ToSByte(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.Short:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToUInt16(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.SShort:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToInt16(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.Long:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToUInt32(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.SLong:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.Float:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.Double:
                    bytes.AddRange(BitConverter.GetBytes(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture)));
                    return true;

                case ExifType.Rational:
                case ExifType.SRational:
                    int numerator;
                    int denominator;
                    // Both rational kinds become an 8-byte numerator/denominator pair; 0.25 is
                    // written as 25/100.
                    if (!TryToRational(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture), out numerator, out denominator))
                    {
                        return false;
                    }
                    if (type == ExifType.Rational)
                    {
                        // An unsigned Rational cannot hold a negative numerator, so the tag is
                        // rejected instead of wrapping.
                        if (numerator < 0) return false;
                        bytes.AddRange(BitConverter.GetBytes(unchecked((uint)numerator)));
                        bytes.AddRange(BitConverter.GetBytes(unchecked((uint)denominator)));
                    }
                    else
                    {
                        bytes.AddRange(BitConverter.GetBytes(numerator));
                        bytes.AddRange(BitConverter.GetBytes(denominator));
                    }
                    return true;

                default:
                    return false;
            }
        }

        // Approximates a double with denominators up to 10^6 by scaling by powers of ten.
        private static bool TryToRational(double value, out int numerator, out int denominator)
        {
            // The outputs are set before any early return, so a failed conversion leaves 0/1.
            numerator = 0;
            denominator = 1;
            if (double.IsNaN(value) || double.IsInfinity(value)) return false;

            denominator = 1;
            // For 0.25 the loop goes to 2.5 over 10, then 25 over 100, and stops because 25 is
            // whole. For 1/3 the value never becomes whole, so the loop ends with the denominator
            // at 10,000,000 and rounding gives 3333333.
            while (denominator <= 1000000 && value != Math.Floor(value))
            {
                value *= 10;
                denominator *= 10;
            }

            // Rounds half away from zero, so 2.5 gives 3 and -2.5 gives -3.
            value = Math.Floor(value + (value < 0 ? -0.5 : 0.5));
            // Range is checked before the cast because converting an out-of-range double to int
            // has no defined result in C#.
            if (value < int.MinValue || value > int.MaxValue) return false;

            numerator = (int)value;
            return true;
        }

        // Copies the packed pixels into the locked bitmap row by row, in parallel bands for large images.
        private static void CopyPixels(uint[] pixels, int width, int height,
                                      IntPtr scan0, int stride)
        {
            // Because the pixel stride equals Width, rowBytes is also the byte offset between rows
            // in the source array.
            int rowBytes = width * 4;

            // Small enough that the call overhead of going parallel costs more than it saves.
            if ((long)width * height < ParallelPixelThreshold)
            {
                // A single buffer is reused for every row on the serial path.
                byte[] buffer = new byte[rowBytes];
                for (int y = 0; y < height; y++)
                {
                    CopyRow(pixels, y, rowBytes, buffer, scan0, stride);
                }
                return;
            }

            // One band per processor.
            int bands = Environment.ProcessorCount;
            if (bands > height) bands = height;
            // Ceiling division means the last band may be short. For example, 1000 rows on 8
            // processors gives 125 rows per band, and a 20000x5 image gives 5 bands of 1 row.
            int rowsPerBand = (height + bands - 1) / bands;

            Evvevia.Parallel.For(0, bands, band =>
            {
                // Each band allocates its own buffer, so workers share no scratch memory.
                byte[] buffer = new byte[rowBytes];
                int from = band * rowsPerBand;
                int to = Math.Min(from + rowsPerBand, height);
                for (int y = from; y < to; y++)
                {
                    CopyRow(pixels, y, rowBytes, buffer, scan0, stride);
                }
            });
        }

        // Copies one row through the buffer into the bitmap. Used serially for small images and per band for
        // large ones; the per-band copies are disjoint, so the workers do not contend on anything.
        private static void CopyRow(uint[] pixels, int y, int rowBytes, byte[] buffer,
                                    IntPtr scan0, int stride)
        {
            // Buffer.BlockCopy offsets count bytes even on a uint[]. The target address uses the
            // bitmap stride, which can exceed rowBytes on padded rows, and is computed in 64 bits
            // to avoid overflow.
            Buffer.BlockCopy(pixels, y * rowBytes, buffer, 0, rowBytes);
            Marshal.Copy(buffer, 0, new IntPtr(scan0.ToInt64() + (long)y * stride), rowBytes);
        }

        /// <summary>Creates a bitmap, rotating it per the EXIF orientation when requested.</summary>
        public static Bitmap ToBitmap(WebPImage image, bool applyOrientation)
        {
            // Equivalent to the three-argument overload with no sRGB conversion.
            return ToBitmap(image, applyOrientation, false);
        }

        /// <summary>
        /// Creates a bitmap with the ICC profile applied (when <paramref name="convertToSrgb"/> is
        /// true) and the EXIF orientation baked in (when <paramref name="applyOrientation"/> is true).
        /// </summary>
        public static Bitmap ToBitmap(WebPImage image, bool applyOrientation, bool convertToSrgb)
        {
            bool convertedToSrgb = false;
            if (convertToSrgb &&
                image.Metadata != null &&
                image.Metadata.HasIccProfile)
            {
                // TryConvertToSrgb works in place, so it runs on a copy and the caller's image
                // keeps its pixels; the replacement image shares the same Metadata object.
                uint[] pixelsCopy = new uint[image.Pixels.Length];
                Array.Copy(image.Pixels, pixelsCopy, pixelsCopy.Length);

                string reason;
                // The failure reason is discarded. On failure the original pixels are used and the
                // ICC property stays on the bitmap.
                if (TryConvertToSrgb(pixelsCopy, image.Metadata.IccProfile, out reason))
                {
                    image = new WebPImage(image.Width, image.Height, pixelsCopy, image.IsLossless)
                    {
                        Metadata = image.Metadata
                    };
                    convertedToSrgb = true;
                }
            }

            Bitmap bitmap = ToBitmap(image);
            // The pixels are now sRGB, so the original profile no longer describes them.
            if (convertedToSrgb)
            {
                RemoveProperty(bitmap, PropertyTagIccProfile);
            }
            // This runs after ToBitmap has written the metadata, so the orientation tag it removes
            // is actually present.
            if (applyOrientation && image.Metadata != null)
            {
                ApplyOrientation(bitmap, image.Metadata.Orientation);
                // The rotation is baked into the pixels, so the orientation tag is dropped.
                RemoveProperty(bitmap, 0x0112);
            }

            return bitmap;
        }

        private static void RemoveProperty(Bitmap bitmap, int id)
        {
            // Removal is skipped when the bitmap has no such property id.
            if (Array.IndexOf(bitmap.PropertyIdList, id) < 0) return;
            bitmap.RemovePropertyItem(id);
        }

        /// <summary>
        /// Converts packed ARGB pixels from the profile described by <paramref name="iccProfile"/> to sRGB in place.
        /// </summary>
        public static bool TryConvertToSrgb(uint[] pixels, byte[] iccProfile, out string reason)
        {
            reason = null;
            // A null pixel array also reports "no profile".
            if (pixels == null || iccProfile == null) { reason = "no profile"; return false; }
            // Create returns null and fills in reason when the profile cannot be used, and nothing
            // is changed in that case.
            IccTransform transform = IccTransform.Create(iccProfile, out reason);
            if (transform == null) return false;
            transform.Apply(pixels);
            return true;
        }

        /// <summary>
        /// Maps EXIF orientations 2 to 8 onto a single RotateFlip call, for example 6 rotates 90°
        /// clockwise; values 5 to 8 swap width and height, and 1 or any other value leaves the
        /// bitmap untouched.
        /// </summary>
        public static void ApplyOrientation(Bitmap bitmap, int orientation)
        {
            if (bitmap == null) return;

            RotateFlipType flip;
            switch (orientation)
            {
                case 2: flip = RotateFlipType.RotateNoneFlipX; break;
                case 3: flip = RotateFlipType.Rotate180FlipNone; break;
                case 4: flip = RotateFlipType.Rotate180FlipX; break;
                case 5: flip = RotateFlipType.Rotate90FlipX; break;
                case 6: flip = RotateFlipType.Rotate90FlipNone; break;
                case 7: flip = RotateFlipType.Rotate270FlipX; break;
                case 8: flip = RotateFlipType.Rotate270FlipNone; break;
                default: return;
            }

            bitmap.RotateFlip(flip);
        }

        /// <summary>
        /// Falls back to 1 when the orientation tag is missing, shorter than two bytes, outside
        /// 1..8, or when GDI+ throws ArgumentException.
        /// </summary>
        public static int GetOrientation(Bitmap bitmap)
        {
            try
            {
                if (Array.IndexOf(bitmap.PropertyIdList, 0x0112) < 0)
                {
                    return 1;
                }

                PropertyItem item = bitmap.GetPropertyItem(0x0112);
                if (item.Value == null || item.Value.Length < 2)
                {
                    return 1;
                }

                // The value is read as a little-endian SHORT, so bytes {6, 0} give 6, while {0, 6}
                // give 1536, which falls back to 1.
                int value = item.Value[0] | (item.Value[1] << 8);
                return value >= 1 && value <= 8 ? value : 1;
            }
            catch (ArgumentException)
            {
                return 1;
            }
        }

        /// <summary>Decodes a WebP file straight into a <see cref="Bitmap"/>.</summary>
        public static Bitmap Load(string path)
        {
            // The caller owns and must dispose the returned bitmap.
            return ToBitmap(WebPDecoder.Decode(path));
        }

        public static Bitmap Load(string path, bool applyOrientation)
        {
            return ToBitmap(WebPDecoder.Decode(path), applyOrientation);
        }

        /// <summary>Decodes animated WebP to an animated GIF bitmap.</summary>
        public static Bitmap LoadAnimated(string path)
        {
            return ToAnimatedBitmap(WebPDecoder.DecodeAnimation(path));
        }

        /// <summary>GIF conversion over opaque white (GIF has one transparent index).</summary>
        public static Bitmap ToAnimatedBitmap(WebPAnimation animation)
        {
            // Transparent areas are flattened onto opaque white.
            return ToAnimatedBitmap(animation, Color.White);
        }

        public static Bitmap ToAnimatedBitmap(WebPAnimation animation, Color backdrop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            // Frame pixel arrays are passed by reference together with each frame's duration.
            List<GifEncoder.Frame> frames = new List<GifEncoder.Frame>(animation.Frames.Count);
            foreach (WebPAnimationFrame frame in animation.Frames)
            {
                frames.Add(new GifEncoder.Frame
                {
                    Pixels = frame.Pixels,
                    DurationMs = frame.DurationMs
                });
            }

            // The backdrop is passed as a packed ARGB uint, so white is 0xFFFFFFFF.
            byte[] gif = GifEncoder.Encode(
                frames,
                animation.CanvasWidth,
                animation.CanvasHeight,
                animation.LoopCount,
                (uint)backdrop.ToArgb());

            // The MemoryStream is not disposed, because GDI+ reads from the stream for as long as
            // the bitmap lives.
            return new Bitmap(new MemoryStream(gif));
        }

        /// <summary>
        /// Keeps alpha: TIFF's multi-page support has no delay or loop metadata, so callers that
        /// need timing should inspect <see cref="WebPAnimation"/> frames before converting.
        /// </summary>
        public static Bitmap ToMultiFrameBitmap(WebPAnimation animation)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }

            // The TIFF encoder is looked up by MIME type, and NotSupportedException is thrown when
            // none is installed.
            ImageCodecInfo tiff = null;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.MimeType == "image/tiff")
                {
                    tiff = codec;
                    break;
                }
            }

            if (tiff == null)
            {
                throw new NotSupportedException("No TIFF encoder is available on this system.");
            }

            MemoryStream output = new MemoryStream();
            Bitmap first = null;
            try
            {
                // Frame 0 becomes the base image, and saving it with MultiFrame opens a
                // multi-frame TIFF in the stream.
                first = ToBitmap(animation.ToImage(0));

                using (EncoderParameters parameters = new EncoderParameters(1))
                {
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.MultiFrame);
                    first.Save(output, tiff, parameters);
                }

                // Each later frame is appended as a new page, and the Flush call after the loop
                // closes the file; without that flush the TIFF is left incomplete.
                for (int i = 1; i < animation.Frames.Count; i++)
                {
                    using (Bitmap frame = ToBitmap(animation.ToImage(i)))
                    using (EncoderParameters parameters = new EncoderParameters(1))
                    {
                        parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.FrameDimensionPage);
                        first.SaveAdd(frame, parameters);
                    }
                }

                using (EncoderParameters flush = new EncoderParameters(1))
                {
                    flush.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.SaveFlag, (long)EncoderValue.Flush);
                    first.SaveAdd(flush);
                }
            }
            finally
            {
                // The base bitmap is disposed even if a save fails, while each appended frame is
                // released by its own using block.
                if (first != null)
                {
                    first.Dispose();
                }
            }

            // The stream is rewound so the new Bitmap reads from the start, and it stays open for
            // that bitmap's lifetime.
            output.Position = 0;
            return new Bitmap(output);
        }
    }
}

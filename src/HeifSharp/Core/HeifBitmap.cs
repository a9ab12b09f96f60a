using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Evvevia;
using HeifSharp.Core.Metadata;

namespace HeifSharp.Core
{
    /// <summary>
    /// Conversion between <see cref="HeifImage"/> frames and .NET <see cref="Bitmap"/>s.
    /// </summary>
    public static class HeifBitmap
    {
        // Bands of rows copied concurrently; conversion of small images is not worth the overhead.
        private const int SmallestBand = 64;

        /// <summary>Copies a frame into a new <see cref="Bitmap"/>.</summary>
        public static Bitmap ToBitmap(HeifImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            // The bitmap stays locked until the copy ends. The finally block unlocks it even if
            // the copy throws.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                Copy(image, data);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }

        /// <summary>Copies a frame into an existing bitmap of identical size and pixel format.</summary>
        public static void CopyInto(HeifImage image, Bitmap target)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            // Copy writes every row at the frame's size, so the size and format must match
            // exactly.
            if (target.Width != image.Width || target.Height != image.Height)
            {
                throw new ArgumentException("The bitmap is not the size of the image.", "target");
            }

            if (target.PixelFormat != PixelFormat.Format32bppArgb)
            {
                throw new ArgumentException("The bitmap must be 32-bit ARGB.", "target");
            }

            BitmapData data = target.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                Copy(image, data);
            }
            finally
            {
                target.UnlockBits(data);
            }
        }

        // When the frame's stride matches the bitmap's, each band is one block copy.
        private static void Copy(HeifImage image, BitmapData data)
        {
            long target = data.Scan0.ToInt64();
            // With equal strides, the frame rows and bitmap rows line up, so a whole band can be
            // copied as one block.
            bool contiguous = image.Stride == data.Stride;
            int bands = Environment.ProcessorCount;
            // This is a ceiling division. For example, 1000 rows on 8 processors gives 125 rows
            // per band. Later bands can end up empty.
            int rowsPerBand = (image.Height + bands - 1) / bands;

            // If each band would hold fewer than 64 rows, the whole frame is copied on the calling
            // thread.
            if (rowsPerBand < SmallestBand)
            {
                CopyRows(image, data, target, contiguous, 0, image.Height);
                return;
            }

            Parallel.For(0, bands, delegate(int band)
            {
                int first = band * rowsPerBand;
                int last = Math.Min(first + rowsPerBand, image.Height);
                // Skips empty trailing bands, which the rounded-up band size leaves when there are
                // more processors than rows need.
                if (first < last)
                {
                    CopyRows(image, data, target, contiguous, first, last);
                }
            });
        }

        private static void CopyRows(HeifImage image, BitmapData data, long target,
            bool contiguous, int firstRow, int lastRow)
        {
            if (contiguous)
            {
                // The destination offset is computed in long, so the pointer arithmetic cannot
                // overflow int on large bitmaps.
                Marshal.Copy(image.Pixels, firstRow * image.Stride,
                    new IntPtr(target + (long)firstRow * data.Stride),
                    (lastRow - firstRow) * image.Stride);
                return;
            }

            // When the strides differ, each row is placed at its own bitmap stride, and
            // the smaller of the two strides is copied per row.
            for (int row = firstRow; row < lastRow; row++)
            {
                Marshal.Copy(image.Pixels, row * image.Stride,
                    new IntPtr(target + (long)row * data.Stride), Math.Min(image.Stride, data.Stride));
            }
        }

        /// <summary>
        /// Decodes the primary picture of a HEIF file into a <see cref="Bitmap"/>.
        /// Any Exif and XMP blocks stored with the image are attached as bitmap property
        /// items, so the bitmap can be saved with its metadata intact.
        /// </summary>
        public static Bitmap Load(String path)
        {
            return Load(path, false);
        }

        /// <summary>
        /// Decodes the primary picture of a HEIF file into a <see cref="Bitmap"/> with its
        /// Exif and XMP blocks attached; when applyOrientation is set, the pixels are rotated
        /// and the orientation tag is reset to one.
        /// </summary>
        public static Bitmap Load(String path, bool applyOrientation)
        {
            return ToBitmap(HeifDecoder.Decode(path), applyOrientation);
        }

        /// <summary>
        /// Converts a frame to a <see cref="Bitmap"/>, attaching any Exif and XMP blocks; when
        /// applyOrientation is set, the pixels are rotated and the orientation tag is reset to one.
        /// </summary>
        public static Bitmap ToBitmap(HeifImage image, bool applyOrientation)
        {
            Bitmap bitmap = ToBitmap(image);
            AttachMetadata(bitmap, image.Metadata);

            // An orientation declared by the container takes precedence: the decoder has already
            // turned the pixels, so only the tag written by AttachMetadata is cleared. The Exif
            // orientation is applied to the pixels only when the container declares none.
            if (image.Info != null && (image.Info.Rotation != 0 || image.Info.MirrorAxis >= 0))
            {
                ClearOrientationTag(bitmap);
            }
            else if (applyOrientation)
            {
                ApplyOrientation(bitmap, image.Metadata == null ? 1 : image.Metadata.Orientation);
            }
            return bitmap;
        }

        /// <summary>
        /// Attaches the Exif and XMP metadata of a decoded image to a bitmap as property items.
        /// </summary>
        public static void AttachMetadata(Bitmap bitmap, HeifSharp.Core.Metadata.HeifMetadata metadata)
        {
            // A null bitmap or null metadata is ignored rather than rejected.
            if (bitmap == null || metadata == null)
            {
                return;
            }

            if (metadata.HasExif)
            {
                foreach (PropertyItem item in ExifPropertyItems.FromExif(metadata.ExifData))
                {
                    try
                    {
                        // GDI+ rejects some items with ArgumentException. Such an item is skipped
                        // so that the remaining tags are still attached.
                        bitmap.SetPropertyItem(item);
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                        // libgdiplus (Mono) keeps no property items on a bitmap made in memory.
                        break;
                    }
                }
            }

            if (metadata.HasXmp)
            {
                // 0x02BC (700) is the XMP tag; byte type.
                try
                {
                    // The XMP packet is stored whole as one byte-typed item.
                    bitmap.SetPropertyItem(ExifPropertyItems.Create(700, 1, metadata.XmpData));
                }
                catch (ArgumentException)
                {
                }
                catch (NotSupportedException)
                {
                }
            }
        }

        /// <summary>Returns the XMP packet stored on a bitmap, or null when it has none.</summary>
        public static byte[] GetXmpData(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            try
            {
                // A missing tag is looked up in the id list first: GetPropertyItem throws
                // ArgumentException for it on Windows and a plain Exception under libgdiplus.
                if (Array.IndexOf(bitmap.PropertyIdList, 0x02BC) < 0)
                {
                    return null;
                }

                return bitmap.GetPropertyItem(0x02BC).Value;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>Applies an EXIF orientation value (1 through 8) to a bitmap's pixels.</summary>
        public static void ApplyOrientation(Bitmap bitmap, Int32 orientation)
        {
            if (bitmap == null)
            {
                return;
            }

            RotateFlipType flip;
            // Orientation 1 and any value outside 2 to 8 return early, so both the pixels and the
            // tag stay unchanged.
            switch (orientation)
            {
                case 2:
                    flip = RotateFlipType.RotateNoneFlipX;
                    break;
                case 3:
                    flip = RotateFlipType.Rotate180FlipNone;
                    break;
                case 4:
                    flip = RotateFlipType.Rotate180FlipX;
                    break;
                case 5:
                    flip = RotateFlipType.Rotate90FlipX;
                    break;
                case 6:
                    flip = RotateFlipType.Rotate90FlipNone;
                    break;
                case 7:
                    flip = RotateFlipType.Rotate270FlipX;
                    break;
                case 8:
                    flip = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    return;
            }

            bitmap.RotateFlip(flip);
            // The pixels now show the rotation, so the tag is set to 1. Viewers then do not rotate
            // the image a second time.
            ClearOrientationTag(bitmap);
        }

        private static void ClearOrientationTag(Bitmap bitmap)
        {
            try
            {
                Int32[] ids = bitmap.PropertyIdList;
                // Checking the id list first avoids the exception GetPropertyItem throws for a
                // missing tag.
                if (Array.IndexOf(ids, 0x0112) < 0)
                {
                    return;
                }

                PropertyItem item = bitmap.GetPropertyItem(0x0112);
                // A missing or short value is left unchanged instead of being rewritten.
                if (item.Value == null || item.Value.Length < 2)
                {
                    return;
                }

                // Orientation = 1 (normal), little-endian SHORT.
                item.Value[0] = 1;
                item.Value[1] = 0;
                // The modified copy has to be set back, because GetPropertyItem returns a separate
                // item.
                bitmap.SetPropertyItem(item);
            }
            catch (ArgumentException)
            {
            }
        }

        /// <summary>Reads the EXIF orientation tag from a bitmap, defaulting to 1 (normal).</summary>
        public static Int32 GetOrientation(Bitmap bitmap)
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

                // The value is read as a little-endian SHORT. Values outside 1 to 8 fall back to
                // 1.
                Int32 orientation = item.Value[0] | (item.Value[1] << 8);
                return orientation >= 1 && orientation <= 8 ? orientation : 1;
            }
            catch (ArgumentException)
            {
                return 1;
            }
        }
    }
}

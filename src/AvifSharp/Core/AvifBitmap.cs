using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using HeifSharp.Core.Container;
using AvifSharp.Core.Metadata;
using AvifMetadata = HeifSharp.Core.Metadata.HeifMetadata;
using Evvevia.Imaging.Format;

namespace AvifSharp.Core
{
    /// <summary>
    /// Presents a decoded AVIF picture as a 32 bit per pixel bitmap
    /// </summary>
    public static partial class AvifBitmap
    {
        private static int ParallelCopyThreshold;


        public static Bitmap ToBitmap(AvifImage image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }
            // The bitmap is always 32-bit ARGB, four bytes per pixel, which CopyRow writes as
            // whole pixels.
            PixelFormat format = PixelFormat.Format32bppArgb;
            Bitmap bitmap = new Bitmap(image.Width, image.Height, format); 
            // Locking the full picture is what lets CopyRows write through Scan0; UnlockBits must
            // follow or the bitmap stays unusable, hence the finally.
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, format);

            try
            {
                CopyRows(image, data);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }

        private static unsafe void CopyRows(AvifImage image, BitmapData data)
        {
            int width = image.Width;
            int height = image.Height;
            int stride = data.Stride;
            byte* destination = (byte*)data.Scan0;
            uint[] pixels = image.Pixels;

            // Below 65536 pixels (for example 256 by 255) the rows are copied on this thread,
            // since starting parallel work would cost more than the copy; the long cast keeps the
            // product from overflowing for large pictures.
            if ((long)width * height < 65536)
            {
                for (int y = 0; y < height; y++)
                {
                    CopyRow(pixels, destination, stride, width, y);
                }
            }
            else
            {
                // Each call writes only its own row at y times the stride, so rows can be copied
                // in any order without overlapping.
                Evvevia.Parallel.For(0, height, y => CopyRow(pixels, destination, stride, width, y));
            }
        }
        public static Bitmap Load(string path)
        {
            return Load(path, false);
        }

        /// <summary>
        /// decodes the image at path and presents it as a bitmap
        /// </summary>
        /// <param name="path">the path of the file to load</param>
        /// <param name="applyOrientation">when true the orientation recorded in an Exif block is carried out and the pixels are turned to match</param>
        public static Bitmap Load(string path, bool applyOrientation)
        {
            return ToBitmap(AvifDecoder.Decode(path), applyOrientation);
        }

        public static Bitmap ToBitmap(AvifImage image, bool applyOrientation)
        {
            // Metadata is attached before the orientation is handled, because both
            // SetOrientationTag and ClearOrientationTag only work on a tag 274 that is already on
            // the bitmap.
            Bitmap bitmap = ToBitmap(image);
            AttachMetadata(bitmap, image.Metadata);

            // An orientation declared by the container takes precedence; the Exif orientation is
            // used only when the container declares none, that is when it maps to 1.
            int orientation = ContainerOrientation(image.Info);
            if (orientation == 1 && image.Metadata != null)
            {
                orientation = image.Metadata.Orientation;
            }

            if (applyOrientation)
            {
                ApplyOrientation(bitmap, orientation);
            }
            else
            {
                SetOrientationTag(bitmap, orientation);
            }

            return bitmap;
        }

        /// <summary>
        /// <para>maps the transformative properties declared in the container onto an ExifImageFormat:topLeft orientation</para>
        /// <para>the rotation is in degrees anticlockwise and the mirror axis runs down (0) or across (1) the image.</para>
        /// </summary>
        private static int ContainerOrientation(AvifImageInfo info)
        {
            if (info == null)
            {
                return 1;
            }

            // Reduces any rotation, including negative ones, into 0 to 359, so -90 becomes 270.
            int rotation = ((info.Rotation % 360) + 360) % 360;

            // Mirror axis 0 and 1 are the only mirrors; any other value, including an unset axis,
            // means no mirror and leaves only the rotation to map.
            switch (info.MirrorAxis)
            {
                case 0:
                    if (rotation == 90)
                        return 7;
                    if (rotation == 180)
                        return 4;
                    if (rotation == 270)
                        return 5;
                    return 2;
                case 1:
                    if (rotation == 90)
                        return 5;
                    if (rotation == 180)
                        return 2;
                    if (rotation == 270)
                        return 7;
                    return 4;
                default:
                    if (rotation == 90)
                        return 8;
                    if (rotation == 180)
                        return 3;
                    if (rotation == 270)
                        return 6;
                    return 1;
            }
        }

        /// <summary>
        /// records the orientation in the Exif tag without turning the pixels, so a viewer honours it while the data is left untouched
        /// </summary>
        /// <param name="bitmap">the picture</param>
        /// <param name="orientation">the ExifImageFormat:topLeft orientation code</param>
        private static void SetOrientationTag(Bitmap bitmap, int orientation)
        {
            if (bitmap == null || orientation < 1 || orientation > 8)
            {
                return;
            }

            try
            {
                // Only an existing tag is rewritten, so a bitmap without Exif orientation gets
                // none added and the orientation is then lost when the pixels are not turned.
                if (Array.IndexOf(bitmap.PropertyIdList, 274) < 0)
                {
                    return;
                }

                PropertyItem existing = bitmap.GetPropertyItem(274);
                if (existing.Value == null || existing.Value.Length < 2)
                {
                    return;
                }

                // The tag holds a little-endian 16-bit SHORT, so the low byte takes the code from
                // 1 to 8 and the high byte is zero.
                existing.Value[0] = (byte)orientation;
                existing.Value[1] = 0;
                bitmap.SetPropertyItem(existing);
            }
            catch (System.ArgumentException)
            {
                // the image could not carry the tag, in which case the metadata is simply absent from the bitmap
            }
        }

        /// <summary>
        /// <para>carries the Exif and XMP metadata decoded from an item onto a bitmap</para>
        /// <para>Exif is attached as the individual property items it is stored as.</para>
        /// </summary>
        /// <param name="bitmap">the picture to carry the metadata</param>
        /// <param name="metadata">the metadata decoded from an item</param>
        public static void AttachMetadata(Bitmap bitmap, AvifMetadata metadata)
        {
            if (bitmap == null || metadata == null)
            {
                return;
            }

            if (metadata.HasExif)
            {
                // Each Exif entry is set on its own, so one entry GDI+ rejects with
                // ArgumentException is skipped without losing the others.
                foreach (PropertyItem property in ExifPropertyItems.FromExif(metadata.ExifData))
                {
                    try
                    {
                        bitmap.SetPropertyItem(property);
                    }
                    catch (System.ArgumentException)
                    {
                    }
                    catch (System.NotSupportedException)
                    {
                        // libgdiplus takes no property items on a bitmap made in memory.
                    }
                }
            }

            if (metadata.HasXmp)
            {
                try
                {
                    // Tag 700 is the XMP property, stored here as type 1, a plain byte array.
                    bitmap.SetPropertyItem(ExifPropertyItems.Create(700,
                                                                    1,
                                                                    metadata.XmpData));
                }
                catch (System.ArgumentException)
                {
                }
                catch (System.NotSupportedException)
                {
                }
            }
        }

        /// <summary>
        /// the raw XMP carried by the bitmap, or null where there is none
        /// </summary>
        public static byte[] GetXmpData(Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            try
            {
                // libgdiplus throws a plain Exception for a missing tag, so its absence is tested
                // first.
                if (Array.IndexOf(bitmap.PropertyIdList, 700) < 0)
                {
                    return null;
                }

                return bitmap.GetPropertyItem(700).Value;
            }
            catch (System.ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// the XMP carried by the bitmap, read as the XmpData structure the encoders and the wider code base carry it in, or null where there is none
        /// </summary>
        public static XmpData GetXmp(Bitmap bitmap)
        {
            byte[] xmlData = GetXmpData(bitmap);
            if (xmlData == null || xmlData.Length == 0)
            {
                return null;
            }

            XmpData xmp = new XmpData();
            xmp.LoadFromBytes(xmlData);
            return xmp;
        }

        /// <summary>
        /// <para> applies the rotation and mirror declared in the container, the rotation expressed anticlockwise
        /// <br> as it is recorded, to a decoded picture</para>
        /// </summary>
        /// <param name="bitmap">the picture to transform</param>
        /// <param name="info">the metadata of the file carrying the picture</param>
        public static void ApplyContainerTransform(Bitmap bitmap, AvifImageInfo info)
        {
            if (bitmap == null || info == null)
            {
                return;
            }

            // Only exact multiples of 90 from 90 to 270 turn the picture; other values, including
            // negative ones, leave it as it is. The recorded rotation is anticlockwise while
            // RotateFlip turns clockwise, so 90 becomes Rotate270.
            switch (info.Rotation)
            {
                case 90:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case 180:
                    bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
                    break;
                case 270:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
            }

            // The mirror is applied after the rotation, so the axis is taken in the rotated
            // picture. Axis 1 is a flip top to bottom, made up of a 180 degree turn plus a flip
            // left to right.
            if (info.MirrorAxis == 0)
            {
                bitmap.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            else if (info.MirrorAxis == 1)
            {
                bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
            }
        }

        /// <summary>
        /// <para>orientates a decoded picture so the pixels themselves are upright, leaving nothing for a viewer to turn again</para>
        /// <para>the Exif orientation is the eight ExifImageFormat:topLeft codes; orientations 2 to 8 carry a mirror or a quarter turn.</para>
        /// </summary>
        /// <param name="bitmap">the picture to orientate</param>
        /// <param name="orientation">the ExifImageFormat:topLeft orientation code; 1 and unrecognised codes leave the picture untouched</param>
        public static void ApplyOrientation(Bitmap bitmap, int orientation)
        {
            if (bitmap == null)
            {
                return;
            }

            RotateFlipType rotateFlip;
            switch (orientation)
            {
                case 2:
                    rotateFlip = RotateFlipType.RotateNoneFlipX;
                    break;
                case 3:
                    rotateFlip = RotateFlipType.Rotate180FlipNone;
                    break;
                case 4:
                    rotateFlip = RotateFlipType.Rotate180FlipX;
                    break;
                case 5:
                    rotateFlip = RotateFlipType.Rotate90FlipX;
                    break;
                case 6:
                    rotateFlip = RotateFlipType.Rotate90FlipNone;
                    break;
                case 7:
                    rotateFlip = RotateFlipType.Rotate270FlipX;
                    break;
                case 8:
                    rotateFlip = RotateFlipType.Rotate270FlipNone;
                    break;
                default:
                    return;
            }

            // Once the pixels are upright the tag is reset to 1, so a viewer that honours Exif
            // does not turn the picture a second time.
            bitmap.RotateFlip(rotateFlip);
            ClearOrientationTag(bitmap);
        }

        /// <summary>
        /// returns the orientation recorded in the Exif tag of a picture, or 1 where there is none or it is not recognised
        /// </summary>
        /// <param name="bitmap">the picture</param>
        public static int GetOrientation(Bitmap bitmap)
        {
            try
            {
                if (Array.IndexOf(bitmap.PropertyIdList, 274) < 0)
                {
                    return 1;
                }

                PropertyItem property = bitmap.GetPropertyItem(274);
                if (property.Value == null || property.Value.Length < 2)
                {
                    return 1;
                }

                // The code is read as a little-endian 16-bit value; anything outside 1 to 8 counts
                // as 1, the same as having no tag.
                int orientation = property.Value[0] | (property.Value[1] << 8);
                return orientation >= 1 && orientation <= 8 ? orientation : 1;
            }
            catch (System.ArgumentException)
            {
                return 1;
            }
        }

        private static void ClearOrientationTag(Bitmap bitmap)
        {
            try
            {
                // libgdiplus throws a plain Exception for a missing tag, so its absence is tested
                // first, as SetOrientationTag does.
                if (Array.IndexOf(bitmap.PropertyIdList, 274) < 0)
                {
                    return;
                }

                PropertyItem property = bitmap.GetPropertyItem(274);
                if (property.Value == null || property.Value.Length < 2)
                {
                    return;
                }

                property.Value[0] = 1;
                property.Value[1] = 0;
                bitmap.SetPropertyItem(property);
            }
            catch (System.ArgumentException)
            {
                // the picture carries no Exif, in which case it has no orientation to clear
            }
        }
    }
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Evvevia.Windows.Forms
{
    /// <summary>
    /// Whether a thumbnail is taken from the one embedded in the file's EXIF data: Auto when it is
    /// at least the size asked for, Always whenever there is one, Never.
    /// </summary>
    public enum UseEmbeddedThumbnails { Auto, Always, Never }

    public static class ThumbnailExtractor
    {
        private const int ExifThumbnailData = 0x501B;
        private const int ExifOrientation = 0x0112;

        /// <summary>
        /// A thumbnail of the photo that fits in size, keeping the aspect ratio, read through
        /// Processor's loaders. With autoRotate the EXIF orientation is applied. useWIC asks for
        /// the Windows Imaging Component, which System.Drawing does not reach; the photo is
        /// decoded the same way either way.
        /// </summary>
        public static Image FromFile(string filename, Size size, UseEmbeddedThumbnails useEmbedded, bool autoRotate, bool useWIC)
        {
            using (Bitmap source = Processor.LoadImage(filename))
            {
                Image picture = source;
                Image embedded = null;
                try
                {
                    if (useEmbedded != UseEmbeddedThumbnails.Never && Array.IndexOf(source.PropertyIdList, ExifThumbnailData) >= 0)
                    {
                        embedded = Image.FromStream(new MemoryStream(source.GetPropertyItem(ExifThumbnailData).Value));
                        if (useEmbedded == UseEmbeddedThumbnails.Always || (embedded.Width >= size.Width && embedded.Height >= size.Height))
                        {
                            picture = embedded;
                        }
                    }
                }
                catch (ArgumentException)
                {
                    // No readable embedded thumbnail: the photo itself is used.
                }

                double scale = Math.Min((double)size.Width / picture.Width, (double)size.Height / picture.Height);
                Bitmap thumbnail = new Bitmap(Math.Max(1, (int)Math.Round(picture.Width * scale)), Math.Max(1, (int)Math.Round(picture.Height * scale)), PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.DrawImage(picture, 0, 0, thumbnail.Width, thumbnail.Height);
                }
                if (embedded != null) embedded.Dispose();

                if (autoRotate && Array.IndexOf(source.PropertyIdList, ExifOrientation) >= 0)
                {
                    thumbnail.RotateFlip(OrientationToRotateFlip(BitConverter.ToUInt16(source.GetPropertyItem(ExifOrientation).Value, 0)));
                }
                return thumbnail;
            }
        }

        /// <summary>
        /// The turn and flip that shows a photo upright for EXIF orientation 1 to 8.
        /// </summary>
        private static RotateFlipType OrientationToRotateFlip(int orientation)
        {
            switch (orientation)
            {
                case 2: return RotateFlipType.RotateNoneFlipX;
                case 3: return RotateFlipType.Rotate180FlipNone;
                case 4: return RotateFlipType.RotateNoneFlipY;
                case 5: return RotateFlipType.Rotate90FlipX;
                case 6: return RotateFlipType.Rotate90FlipNone;
                case 7: return RotateFlipType.Rotate270FlipX;
                case 8: return RotateFlipType.Rotate270FlipNone;
                default: return RotateFlipType.RotateNoneFlipNone;
            }
        }
    }
}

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

        /// <summary>
        /// A thumbnail of the photo that fits in size, keeping the aspect ratio, read through
        /// Processor's loaders, which turn the photo as its orientation says with autoRotate; an
        /// embedded thumbnail is turned by the photo's EXIF orientation. useWIC asks for
        /// the Windows Imaging Component, which System.Drawing does not reach; the photo is
        /// decoded the same way either way.
        /// </summary>
        public static Image FromFile(string filename, Size size, UseEmbeddedThumbnails useEmbedded, bool autoRotate, bool useWIC)
        {
            using (Bitmap source = Processor.LoadImage(filename, autoRotate))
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

                if (autoRotate && picture == embedded)
                {
                    WebPSharp.Core.WebPBitmap.ApplyOrientation(thumbnail, WebPSharp.Core.WebPBitmap.GetOrientation(source));
                }
                return thumbnail;
            }
        }
    }
}

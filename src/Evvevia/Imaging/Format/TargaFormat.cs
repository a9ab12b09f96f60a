using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Evvevia.Imaging.Format
{
    /// <summary>
    /// Writes Targa (TGA) files, which System.Drawing cannot: uncompressed 32-bit true colour with
    /// an 8-bit alpha channel, rows stored from the top.
    /// </summary>
    public static class TargaFormat
    {
        public static void Save(Stream stream, Bitmap image)
        {
            int width = image.Width, height = image.Height;
            byte[] header = new byte[18];
            header[2] = 2;                      // uncompressed true colour
            header[12] = (byte)width; header[13] = (byte)(width >> 8);
            header[14] = (byte)height; header[15] = (byte)(height >> 8);
            header[16] = 32;                    // bits per pixel
            header[17] = 0x28;                  // 8 alpha bits, first row at the top
            stream.Write(header, 0, header.Length);

            // Format32bppArgb lies in memory as B, G, R, A: the order Targa stores.
            BitmapData data = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] row = new byte[width * 4];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    stream.Write(row, 0, row.Length);
                }
            }
            finally
            {
                image.UnlockBits(data);
            }
        }
    }
}

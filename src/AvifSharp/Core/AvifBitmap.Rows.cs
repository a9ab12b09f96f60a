using System;

namespace AvifSharp.Core
{
    public static partial class AvifBitmap
    {
        /// <summary>
        /// Copies row <paramref name="y"/> of the ARGB pixels to the bitmap memory at y times
        /// <paramref name="stride"/>; a 32bppArgb pixel is the same little-endian uint.
        /// </summary>
        private static unsafe void CopyRow(uint[] pixels, byte* destination, int stride, int width, int y)
        {
            fixed (uint* source = &pixels[y * width])
            {
                Buffer.MemoryCopy(source, destination + (long)y * stride, width * 4L, width * 4L);
            }
        }
    }
}

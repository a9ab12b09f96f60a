using System;
using WebPSharp.Core.Lossless;
using WebPSharp.Core.Models;

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// Decodes an ALPH chunk onto a lossy image: a header byte (method in bits 0-1, filter in bits
    /// 2-3, pre-processing in bits 4-5), then the plane either raw or as a headerless VP8L image
    /// stream whose green channel holds it. The filters are undone with the edge rules of
    /// AlphaEncoder.
    /// </summary>
    internal static class AlphaDecoder
    {
        public static void ApplyTo(DecodedImage image, byte[] data, int offset, int length)
        {
            if (length < 1)
                throw new InvalidOperationException("ALPH chunk is empty.");
            int method = data[offset] & 3;
            int filter = (data[offset] >> 2) & 3;
            int width = image.Width, height = image.Height;
            byte[] alpha = new byte[width * height];

            if (method == 0)
            {
                if (length - 1 < alpha.Length)
                    throw new InvalidOperationException("ALPH chunk is truncated.");
                Array.Copy(data, offset + 1, alpha, 0, alpha.Length);
            }
            else if (method == 1)
            {
                uint[] plane = Vp8LDecoder.DecodeImageStream(data, offset + 1, length - 1, width, height);
                for (int i = 0; i < alpha.Length; i++)
                    alpha[i] = (byte)(plane[i] >> 8);
            }
            else
            {
                throw new InvalidOperationException("Unknown ALPH compression method " + method + ".");
            }

            if (filter != 0)
                Unfilter(alpha, width, height, filter);

            uint[] pixels = image.Pixels;
            for (int i = 0; i < alpha.Length; i++)
                pixels[i] = (pixels[i] & 0x00FFFFFFu) | ((uint)alpha[i] << 24);
        }

        /// <summary>
        /// Adds the predictions back: 1 horizontal, 2 vertical, 3 gradient. The top row predicts
        /// from the left (0 at the first pixel) and the left column from above.
        /// </summary>
        private static void Unfilter(byte[] a, int width, int height, int filter)
        {
            for (int x = 1; x < width; x++)
                a[x] += a[x - 1];

            for (int y = 1; y < height; y++)
            {
                int row = y * width;
                int above = row - width;
                a[row] += a[above];
                for (int x = 1; x < width; x++)
                {
                    int prediction;
                    if (filter == 1)
                    {
                        prediction = a[row + x - 1];
                    }
                    else if (filter == 2)
                    {
                        prediction = a[above + x];
                    }
                    else
                    {
                        prediction = a[row + x - 1] + a[above + x] - a[above + x - 1];
                        prediction = prediction < 0 ? 0 : (prediction > 255 ? 255 : prediction);
                    }
                    a[row + x] = (byte)(a[row + x] + prediction);
                }
            }
        }
    }
}

/*
 * Holds a decoded image as width, height and a packed pixel array, plus a lossless flag and
 * metadata; only this assembly can construct it or replace its metadata.
 */
using WebPSharp.Core.Metadata;

namespace WebPSharp.Core
{
    /// <summary>
    /// A decoded WebP image: packed ARGB pixels plus optional metadata.
    /// </summary>
    public sealed class WebPImage
    {
        internal WebPImage(Models.DecodedImage image, bool isLossless)
        {
            Width = image.Width;
            Height = image.Height;
            // The decoded array itself is kept, not a copy, so the DecodedImage and this image
            // share pixels.
            Pixels = image.Pixels;
            IsLossless = isLossless;
            // Metadata starts as an empty object rather than null.
            Metadata = new WebPMetadata();
        }

        internal WebPImage(int width, int height, uint[] pixels, bool isLossless)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
            IsLossless = isLossless;
            Metadata = new WebPMetadata();
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Packed ARGB pixels, top-down, stride = Width.</summary>
        public uint[] Pixels { get; private set; }

        public bool IsLossless { get; private set; }

        public WebPMetadata Metadata { get; internal set; }
    }
}

using HeifSharp.Core.Metadata;

namespace HeifSharp.Core
{
    /// <summary>
    /// A decoded image, as BGRA pixels with a straight (unassociated) alpha channel.
    /// </summary>
    public sealed class HeifImage
    {
        /// <summary>
        /// Tightly packed four bytes per pixel, so Stride is always width * 4 with no row padding.
        /// </summary>
        public HeifImage(int width, int height)
        {
            Width = width;
            Height = height;
            Stride = width * 4;
            Pixels = new byte[Stride * height];
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Stride { get; private set; }

        public byte[] Pixels { get; private set; }

        /// <summary>
        /// Set by whoever fills the pixels; a new image starts with it false.
        /// </summary>
        public bool HasAlpha { get; internal set; }

        /// <summary>
        /// What the file describes this image as, or null when the image did not come out of
        /// a container at all.
        /// </summary>
        public HeifImageInfo Info { get; internal set; }

        /// <summary>
        /// The descriptive items the container carried beside the coded picture, or null when the image did not come
        /// out of one.
        /// </summary>
        public HeifMetadata Metadata { get; internal set; }
    }
}

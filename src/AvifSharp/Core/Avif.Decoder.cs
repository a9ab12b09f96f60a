/*
 * Holds a decoded picture as its width, height and a flat uint pixel array. Its metadata starts
 * empty, and internal code assigns the image info after construction.
 */
using System.Drawing.Imaging;

using AvifSharp.Core.Av1;
using AvifSharp.Core.Metadata;
using AvifMetadata = HeifSharp.Core.Metadata.HeifMetadata;

namespace AvifSharp.Core
{
    public sealed class AvifImage
    {
        internal AvifImage(int width, int height, uint[] pixels)
        {
            Width = width;
            Height = height;
            Pixels = pixels;
            Metadata = new AvifMetadata();
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public uint[] Pixels { get; private set; }

        public AvifMetadata Metadata { get; internal set; }

        public AvifImageInfo Info { get; internal set; }

        /// <summary>
        /// Reports no alpha while Info is unset.
        /// </summary>
        public bool HasAlpha { get { return Info != null && Info.HasAlpha; } }
    }
}

namespace WebPSharp.Core.Models
{
    /// <summary>The output of the VP8 and VP8L decoders: packed 0xAARRGGBB pixels, stride = width.</summary>
    internal sealed class DecodedImage
    {
        public DecodedImage(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new uint[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public uint[] Pixels { get; private set; }
    }
}

using System;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// A picture as three planes of samples, one ushort per sample whatever the bit depth.
    /// Component 0 is luma, 1 is Cb and 2 is Cr; a monochrome picture has no chroma planes.
    /// </summary>
    internal sealed class YuvPicture
    {
        public YuvPicture(int width, int height, int chromaFormatIdc, int bitDepthY, int bitDepthC)
        {
            Width = width;
            Height = height;
            ChromaFormatIdc = chromaFormatIdc;
            BitDepthY = bitDepthY;
            BitDepthC = bitDepthC;
            SubWidthC = chromaFormatIdc == 1 || chromaFormatIdc == 2 ? 2 : 1;
            SubHeightC = chromaFormatIdc == 1 ? 2 : 1;
            StrideY = width;
            Y = new ushort[width * height];
            if (!IsMonochrome)
            {
                // Rounded up, so an odd-sized canvas still has chroma for its last column and row.
                ChromaWidth = (width + SubWidthC - 1) / SubWidthC;
                ChromaHeight = (height + SubHeightC - 1) / SubHeightC;
                StrideC = ChromaWidth;
                Cb = new ushort[ChromaWidth * ChromaHeight];
                Cr = new ushort[ChromaWidth * ChromaHeight];
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int ChromaFormatIdc { get; private set; }
        public int BitDepthY { get; private set; }
        public int BitDepthC { get; private set; }
        public int SubWidthC { get; private set; }
        public int SubHeightC { get; private set; }
        public int ChromaWidth { get; private set; }
        public int ChromaHeight { get; private set; }
        public int StrideY { get; private set; }
        public int StrideC { get; private set; }
        public bool IsMonochrome { get { return ChromaFormatIdc == 0; } }

        public ushort[] Y { get; private set; }
        /// <summary>Null when the picture is monochrome.</summary>
        public ushort[] Cb { get; private set; }
        public ushort[] Cr { get; private set; }

        public ushort[] GetPlane(int component)
        {
            return component == 0 ? Y : (component == 1 ? Cb : Cr);
        }

        public int GetStride(int component)
        {
            return component == 0 ? StrideY : StrideC;
        }

        public int GetWidth(int component)
        {
            return component == 0 ? Width : ChromaWidth;
        }

        public int GetHeight(int component)
        {
            return component == 0 ? Height : ChromaHeight;
        }

        public int GetBitDepth(int component)
        {
            return component == 0 ? BitDepthY : BitDepthC;
        }

        public void Clear()
        {
            Array.Clear(Y, 0, Y.Length);
            if (Cb != null)
            {
                Array.Clear(Cb, 0, Cb.Length);
                Array.Clear(Cr, 0, Cr.Length);
            }
        }

        public YuvPicture Clone()
        {
            YuvPicture copy = new YuvPicture(Width, Height, ChromaFormatIdc, BitDepthY, BitDepthC);
            Array.Copy(Y, copy.Y, Y.Length);
            if (Cb != null)
            {
                Array.Copy(Cb, copy.Cb, Cb.Length);
                Array.Copy(Cr, copy.Cr, Cr.Length);
            }
            return copy;
        }

        /// <summary>
        /// Copies this picture into <paramref name="target"/> with its top left corner at the given
        /// luma position, cut off at the target's right and bottom edges. Chroma lands at the
        /// position divided by the subsampling factors.
        /// </summary>
        public void BlitTo(YuvPicture target, int lumaX, int lumaY)
        {
            for (int c = 0; c < (IsMonochrome || target.IsMonochrome ? 1 : 3); c++)
            {
                int x = c == 0 ? lumaX : lumaX / SubWidthC;
                int y = c == 0 ? lumaY : lumaY / SubHeightC;
                int columns = Math.Min(GetWidth(c), target.GetWidth(c) - x);
                int rows = Math.Min(GetHeight(c), target.GetHeight(c) - y);
                if (columns <= 0)
                {
                    continue;
                }
                for (int row = 0; row < rows; row++)
                {
                    Array.Copy(GetPlane(c), row * GetStride(c), target.GetPlane(c), (y + row) * target.GetStride(c) + x, columns);
                }
            }
        }
    }
}

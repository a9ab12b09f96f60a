/*
 * Rebuilds ARGB pixels from Y, U and V planes whose chroma has half the luma resolution both ways.
 * ToRgb walks the output in row pairs that share two chroma rows and hands each pair to
 * UpsampleRowPair, which blends the four nearest chroma samples per pixel and converts through
 * YuvToArgb in fixed point. The first row, and the last one when the height is even, are done
 * alone since each touches one chroma row. Pairs write disjoint rows of the shared pixel array, so
 * large images run them through Parallel.For.
 */
using Evvevia;
using WebPSharp.Core.Models;

namespace WebPSharp.Core.Lossy
{
    /// <summary>Converts integer YUV 4:2:0 planes back to ARGB pixels.</summary>
    internal static class YuvConverter
    {
        /// <summary>
        /// Pixel count (1,048,576) from which the middle row pairs run in parallel.
        /// </summary>
        private const long ParallelPixelThreshold = 1L << 20;

        // YUV -> RGB clipping: 8-bit integer part with a 6-bit fraction.
        private const int YuvFix = 6;             // fractional bits
        /// <summary>
        /// 16383: a value inside this mask is a non-negative 14-bit result whose top 8 bits are the
        /// channel.
        /// </summary>
        private const int YuvMask = (256 << YuvFix) - 1;

        public static DecodedImage ToRgb(byte[] y, byte[] u, byte[] v, int yStride, int uvStride, int width, int height)
        {
            int stridedHeight = height;

            DecodedImage image = new DecodedImage(width, height);
            uint[] pixels = image.Pixels;

            // Chroma rows per plane; height 5 gives 3, height 4 gives 2.
            int uvRows = (stridedHeight + 1) / 2;

            // Row 0 alone: passing chroma row 0 as both neighbours makes the vertical blend return
            // that row unchanged.
            UpsampleRowPair(y, 0, -1, u, v, 0, 0, pixels, 0, -1, yStride, uvStride, width);

            int middlePairs = uvRows - 1;
            // Pair k covers rows 2k+1 and 2k+2 between chroma rows k and k+1; for height 4 that is
            // rows 1 and 2, leaving row 3 to the tail below.
            if (middlePairs > 0 && (long)width * stridedHeight >= ParallelPixelThreshold)
            {
                Parallel.For(0, middlePairs, delegate(int k)
                    {
                        int topRow = 2 * k + 1;
                        int bottomRow = topRow + 1;
                        if (bottomRow >= stridedHeight)
                        {
                            return;
                        }

                        UpsampleRowPair(y, topRow * yStride, bottomRow * yStride,
                            u, v, k * uvStride, (k + 1) * uvStride,
                            pixels, topRow * width, bottomRow * width,
                            yStride, uvStride, width);
                    });
            }
            else
            {
                for (int uvRow = 0; uvRow < middlePairs; uvRow++)
                {
                    int topRow = 2 * uvRow + 1;
                    int bottomRow = topRow + 1;
                    if (bottomRow >= stridedHeight)
                    {
                        break;
                    }

                    UpsampleRowPair(y, topRow * yStride, bottomRow * yStride,
                        u, v, uvRow * uvStride, (uvRow + 1) * uvStride,
                        pixels, topRow * width, bottomRow * width,
                        yStride, uvStride, width);
                }
            }

            // With an even height the last row has no partner and uses the last chroma row alone.
            if ((stridedHeight & 1) == 0)
            {
                int bottomRow = stridedHeight - 1;
                int uvOffset = (uvRows - 1) * uvStride;

                UpsampleRowPair(y, bottomRow * yStride, -1, u, v, uvOffset, uvOffset,
                    pixels, bottomRow * width, -1, yStride, uvStride, width);
            }

            return image;
        }

        // Upsamples two luma rows against two chroma rows with 9/3/3/1 bilinear
        // weights (fancy upsampling).
        private static void UpsampleRowPair(byte[] y, int topYOffset, int bottomYOffset,
            byte[] u, byte[] v, int topUvOffset, int curUvOffset,
            uint[] dst, int topDst, int bottomDst, int yStride, int uvStride, int width)
        {
            // A negative bottom offset means only the top row is written.
            bool hasBottom = bottomYOffset >= 0;
            int pixelPairs = (width - 1) >> 1;

            // U sits in the low 16 bits and V in the high 16, so each add and shift below serves
            // both channels; & 0xff takes U and >> 16 takes V.
            uint r = Pack(u[topUvOffset], v[topUvOffset]);
            uint s = Pack(u[curUvOffset], v[curUvOffset]);
            // Column 0 has no left neighbour, so it gets a rounded 3:1 blend of the nearer and
            // farther chroma rows.
            uint edge = (3 * r + s + 0x00020002u) >> 2;

            dst[topDst] = YuvToArgb(y[topYOffset], (int)(edge & 0xff), (int)(edge >> 16));
            if (hasBottom)
            {
                edge = (3 * s + r + 0x00020002u) >> 2;
                dst[bottomDst] = YuvToArgb(y[bottomYOffset], (int)(edge & 0xff), (int)(edge >> 16));
            }

            // Each step writes pixels 2x-1 and 2x between chroma columns x-1 and x; width 5 gives
            // x = 1, 2, covering pixels 1 to 4.
            for (int x = 1; x <= pixelPairs; x++)
            {
                uint t = Pack(u[topUvOffset + x], v[topUvOffset + x]);
                uint b = Pack(u[curUvOffset + x], v[curUvOffset + x]);

                // precompute for reuse
                uint t0 = r + t + s + b + 0x00080008u;

                // using a 9/3/3/1 filter
                uint diag12 = (t0 + 2 * (t + s)) >> 3;
                uint diag03 = (t0 + 2 * (r + b)) >> 3;

                // Works out to (9r + 3t + 3s + b) / 16, the nearest chroma sample weighted nine
                // times.
                uint avgR = (diag12 + r) >> 1;
                uint avgL = (diag03 + t) >> 1;
                dst[topDst + 2 * x - 1] = YuvToArgb(y[topYOffset + 2 * x - 1], (int)(avgR & 0xff), (int)(avgR >> 16));
                if (2 * x < width)
                {
                    dst[topDst + 2 * x] = YuvToArgb(y[topYOffset + 2 * x], (int)(avgL & 0xff), (int)(avgL >> 16));
                }

                if (hasBottom)
                {
                    avgR = (diag03 + s) >> 1;
                    avgL = (diag12 + b) >> 1;
                    dst[bottomDst + 2 * x - 1] = YuvToArgb(y[bottomYOffset + 2 * x - 1], (int)(avgR & 0xff), (int)(avgR >> 16));
                    if (2 * x < width)
                    {
                        dst[bottomDst + 2 * x] = YuvToArgb(y[bottomYOffset + 2 * x], (int)(avgL & 0xff), (int)(avgL >> 16));
                    }
                }

                // Slide the window one chroma column right.
                r = t;
                s = b;
            }

            // An even width leaves one last pixel that sees only the last chroma column.
            if ((width & 1) == 0)
            {
                // last pixel when width is even
                edge = (3 * r + s + 0x00020002u) >> 2;
                dst[topDst + width - 1] = YuvToArgb(y[topYOffset + width - 1], (int)(edge & 0xff), (int)(edge >> 16));
                if (hasBottom)
                {
                    edge = (3 * s + r + 0x00020002u) >> 2;
                    dst[bottomDst + width - 1] = YuvToArgb(y[bottomYOffset + width - 1], (int)(edge & 0xff), (int)(edge >> 16));
                }
            }
        }

        private static uint Pack(byte u, byte v)
        {
            return (uint)(u | ((uint)v << 16));
        }

        // ((v * coeff) >> 8)
        private static int MultHi(int value, int coefficient)
        {
            return (value * coefficient) >> 8;
        }

        private static byte Clip8(int v)
        {
            // In range, drop the 6 fraction bits; otherwise clamp negatives to 0 and overflow to
            // 255.
            if ((v & ~YuvMask) == 0)
            {
                return unchecked((byte)(v >> YuvFix));
            }

            if (v < 0)
            {
                return 0;
            }

            return 255;
        }

        private static uint YuvToArgb(int y, int u, int v)
        {
            // Results carry 6 fraction bits; with u = v = 128 and y = 16, red is 1192 + 13074 -
            // 14234 = 32, which Clip8 turns into 0. Alpha is always opaque.
            byte r = Clip8(MultHi(y, 19077) + MultHi(v, 26149) - 14234);
            byte g = Clip8(MultHi(y, 19077) - MultHi(u, 6419) - MultHi(v, 13320) + 8708);
            byte b = Clip8(MultHi(y, 19077) + MultHi(u, 33050) - 17685);
            unchecked
            {
                return (uint)(0xff000000 | ((uint)r << 16) | ((uint)g << 8) | b);
            }
        }
    }
}

using System;

namespace WebPSharp.Core.Encoders
{
	// BT.601 conversion to YUV 4:2:0, rounded.  The image is filled to the full
	// padded extent by repeating its last row and column, so that chroma sampling
	// can read past the right and bottom edges.
	internal static class RgbToYuv
	{
		const int Fix = 16;

		public static void Convert(uint[] pixels, int width, int height, byte[] y, byte[] u, byte[] v, int yStride, int uvStride, int paddedWidth, int paddedHeight)
		{
			// Luma is produced for every padded position.
			for (int row = 0; row < paddedHeight; row++)
			{
				int srcRow = row < height ? row : height - 1;
				for (int col = 0; col < paddedWidth; col++)
				{
					int srcCol = col < width ? col : width - 1;
					uint argb = pixels[srcRow * width + srcCol];
					int r = (int)((argb >> 16) & 0xFF);
					int g = (int)((argb >> 8) & 0xFF);
					int b = (int)(argb & 0xFF);

					// The coefficients are BT.601 studio range in 16.16 fixed point: 1048576 adds
					// 16 << 16 and 32768 rounds. Example: white gives 235, black 16.
					y[row * yStride + col] = Clamp((16839 * r + 33059 * g + 6420 * b + 1048576 + 32768) >> Fix);
				}
			}

			// Odd padded sizes lose their last column or row of chroma; the padded sizes are
			// expected to be even.
			int chromaWidth = paddedWidth / 2;
			int chromaHeight = paddedHeight / 2;
			for (int row = 0; row < chromaHeight; row++)
			{
				for (int col = 0; col < chromaWidth; col++)
				{
					// Average of a two by two block, rounded.
					int r = 0, g = 0, b = 0;
					for (int dy = 0; dy < 2; dy++)
					{
						int srcRow = row * 2 + dy;
						if (srcRow >= height)
							srcRow = height - 1;
						for (int dx = 0; dx < 2; dx++)
						{
							int srcCol = col * 2 + dx;
							if (srcCol >= width)
								srcCol = width - 1;
							uint argb = pixels[srcRow * width + srcCol];
							r += (int)((argb >> 16) & 0xFF);
							g += (int)((argb >> 8) & 0xFF);
							b += (int)(argb & 0xFF);
						}
					}
					// Sum of four samples plus 2, shifted by 2, is the rounded mean.
					int avgR = (r + 2) >> 2;
					int avgG = (g + 2) >> 2;
					int avgB = (b + 2) >> 2;

					// 8388608 is 128 << 16, centring chroma on 128.
					u[row * uvStride + col] = Clamp((-9719 * avgR - 19081 * avgG + 28800 * avgB + 8388608 + 32768) >> Fix);
					v[row * uvStride + col] = Clamp((28800 * avgR - 24116 * avgG - 4684 * avgB + 8388608 + 32768) >> Fix);
				}
			}
		}

		static byte Clamp(int value)
		{
			return (byte)(value < 0 ? 0 : (value > 255 ? 255 : value));
		}
	}
}

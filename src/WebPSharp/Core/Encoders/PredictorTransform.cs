using System;

namespace WebPSharp.Core.Encoders
{
	// Spatial predictor transform of VP8L (WebP lossless, RFC 9649).  Each image
	// block is assigned one of 14 predictors and every pixel is replaced by its
	// modular difference from that predictor's estimate, component by component.
	internal static class PredictorTransform
	{
		const int ModeCount = 14;

		public static uint[] Apply(uint[] pixels, int width, int height, int blockBits, out uint[] modeImage)
		{
			int blockSize = 1 << blockBits;
			int blocksWide = (width + blockSize - 1) / blockSize;
			int blocksHigh = (height + blockSize - 1) / blockSize;

			modeImage = new uint[blocksWide * blocksHigh];
			uint[] residual = new uint[pixels.Length];

			for (int blockY = 0; blockY < blocksHigh; blockY++)
			{
				for (int blockX = 0; blockX < blocksWide; blockX++)
				{
					int mode = ChooseMode(pixels, width, height, blockX, blockY, blockSize);
					// The mode goes in green, with alpha 255 and red and blue 0.
					modeImage[blockY * blocksWide + blockX] = (uint)(unchecked((int)0xFF000000) | (mode << 8));
				}
			}

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int index = y * width + x;
					uint prediction;
					// The top-left pixel is predicted by opaque black, the rest of row 0 by its
					// left neighbour, the rest of column 0 by the pixel above, whatever the
					// block's mode.
					if (x == 0 && y == 0)
						prediction = 0xFF000000;
					else if (y == 0)
						prediction = pixels[index - 1];
					else if (x == 0)
						prediction = pixels[index - width];
					else
					{
						int blockMode = (int)(modeImage[(y >> blockBits) * blocksWide + (x >> blockBits)] >> 8) & 0xFF;
						prediction = Predict(blockMode, pixels, index, x, y, width);
					}
					residual[index] = SubtractPixels(pixels[index], prediction);
				}
			}

			return residual;
		}

		// Sum of the residual magnitudes of one block for each mode, skipping the
		// first row and column of the image.  Modes are taken in increasing order
		// and the first strict improvement wins, so ties keep the lower index.
		static int ChooseMode(uint[] pixels, int width, int height, int blockX, int blockY, int blockSize)
		{
			int left = blockX * blockSize;
			int top = blockY * blockSize;
			int right = Math.Min(left + blockSize, width);
			int bottom = Math.Min(top + blockSize, height);

			int best = 0;
			long bestCost = long.MaxValue;
			for (int mode = 0; mode < ModeCount; mode++)
			{
				long cost = 0;
				for (int y = top; y < bottom; y++)
				{
					if (y == 0)
						continue;
					for (int x = left; x < right; x++)
					{
						if (x == 0)
							continue;
						int index = y * width + x;
						uint residual = SubtractPixels(pixels[index], Predict(mode, pixels, index, x, y, width));
						// Blocks on row 0 or column 0 are costed only on their inner pixels, since
						// the edge pixels use fixed predictors.
						cost += Magnitude(residual);
					}
				}
				if (cost < bestCost)
				{
					bestCost = cost;
					best = mode;
				}
			}
			return best;
		}

		// Each residual component s is scored as min(s, 256 - s).
		static long Magnitude(uint residual)
		{
			return Fold((int)(residual >> 24))
				+ Fold((int)(residual >> 16) & 0xFF)
				+ Fold((int)(residual >> 8) & 0xFF)
				+ Fold((int)residual & 0xFF);
		}

		static int Fold(int value)
		{
			// Example: 250 scores 6, the same as -6 modulo 256.
			return value <= 127 ? value : 256 - value;
		}

		// Each component is subtracted modulo 256.
		static uint SubtractPixels(uint actual, uint predicted)
		{
			// The byte casts discard the borrow, so components never bleed into each other.
			return (uint)(byte)((actual >> 24) - (predicted >> 24)) << 24
				| (uint)(byte)((actual >> 16) - (predicted >> 16)) << 16
				| (uint)(byte)((actual >> 8) - (predicted >> 8)) << 8
				| (byte)(actual - predicted);
		}

		// All fourteen predictor functions of VP8L.
		internal static uint Predict(int mode, uint[] pixels, int index, int x, int y, int width)
		{
			uint left = pixels[index - 1];
			uint top = pixels[index - width];
			uint topLeft = pixels[index - width - 1];
			// At the right edge the top-right pixel is the leftmost pixel of the
			// row.  Row zero never reaches here.
			uint topRight = x == width - 1 ? pixels[y * width] : pixels[index - width + 1];

			switch (mode)
			{
				case 0:
					return 0xFF000000;
				case 1:
					return left;
				case 2:
					return top;
				case 3:
					return topRight;
				case 4:
					return topLeft;
				case 5:
					return Average2(Average2(left, topRight), top);
				case 6:
					return Average2(left, topLeft);
				case 7:
					return Average2(left, top);
				case 8:
					return Average2(topLeft, top);
				case 9:
					return Average2(top, topRight);
				case 10:
					return Average2(Average2(left, topLeft), Average2(top, topRight));
				case 11:
					return Select(left, top, topLeft);
				case 12:
					return ClampAddSubtractFull(left, top, topLeft);
				case 13:
					return ClampAddSubtractHalf(Average2(left, top), topLeft);
			}
			return 0xFF000000;
		}

		static byte Channel(uint p, int shift)
		{
			return (byte)(p >> shift);
		}

		static uint Pack(int a, int r, int g, int b)
		{
			return (uint)(byte)a << 24 | (uint)(byte)r << 16 | (uint)(byte)g << 8 | (byte)b;
		}

		static int Clamp(int v)
		{
			return v < 0 ? 0 : (v > 255 ? 255 : v);
		}

		// (a + b) / 2 per component, i.e. the average rounded down.
		// C# integer division truncates for either sign; these are non-negative.
		static uint Average2(uint a, uint b)
		{
			return Pack(
				(Channel(a, 24) + Channel(b, 24)) / 2,
				(Channel(a, 16) + Channel(b, 16)) / 2,
				(Channel(a, 8) + Channel(b, 8)) / 2,
				(Channel(a, 0) + Channel(b, 0)) / 2);
		}

		// Clamped a + b - c, per component.
		static uint ClampAddSubtractFull(uint a, uint b, uint c)
		{
			return Pack(
				Clamp(Channel(a, 24) + Channel(b, 24) - Channel(c, 24)),
				Clamp(Channel(a, 16) + Channel(b, 16) - Channel(c, 16)),
				Clamp(Channel(a, 8) + Channel(b, 8) - Channel(c, 8)),
				Clamp(Channel(a, 0) + Channel(b, 0) - Channel(c, 0)));
		}

		static uint ClampAddSubtractHalf(uint a, uint b)
		{
			return Pack(
				ClampHalf(Channel(a, 24), Channel(b, 24)),
				ClampHalf(Channel(a, 16), Channel(b, 16)),
				ClampHalf(Channel(a, 8), Channel(b, 8)),
				ClampHalf(Channel(a, 0), Channel(b, 0)));
		}

		static int ClampHalf(int a, int b)
		{
			// Integer division rounds toward zero here, so a negative difference such as -3 gives
			// -1, not -2.
			return Clamp(a + (a - b) / 2);
		}

		// Select predictor: whichever of left and top is closer to the gradient
		// estimate left + top - topLeft.  Ties take top.
		static uint Select(uint left, uint top, uint topLeft)
		{
			int alpha = Channel(left, 24) + Channel(top, 24) - Channel(topLeft, 24);
			int red = Channel(left, 16) + Channel(top, 16) - Channel(topLeft, 16);
			int green = Channel(left, 8) + Channel(top, 8) - Channel(topLeft, 8);
			int blue = Channel(left, 0) + Channel(top, 0) - Channel(topLeft, 0);

			int distanceLeft = Math.Abs(alpha - Channel(left, 24)) + Math.Abs(red - Channel(left, 16))
				+ Math.Abs(green - Channel(left, 8)) + Math.Abs(blue - Channel(left, 0));
			int distanceTop = Math.Abs(alpha - Channel(top, 24)) + Math.Abs(red - Channel(top, 16))
				+ Math.Abs(green - Channel(top, 8)) + Math.Abs(blue - Channel(top, 0));

			// The distances are from the gradient estimate, so a smaller distance to top selects
			// top; equality also selects top.
			return distanceLeft >= distanceTop ? top : left;
		}
	}
}

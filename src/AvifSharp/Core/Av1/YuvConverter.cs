/*
 * Turns a decoded frame and an optional alpha frame into packed 32-bit pixels, alpha in the top
 * byte, then red, green and blue. ToArgb chooses one of three colour paths from the frame's
 * monochrome flag and matrix code. Each path precomputes lookup tables over every possible sample
 * value, then fills rows through ForEachRow, which splits large frames into bands run in parallel.
 * The matrix path upsamples subsampled chroma from a weighted blend of the four nearest chroma
 * samples and applies the luma weights from GetLumaCoefficients. ApplyAlpha runs last on the
 * packed pixels, setting the alpha byte and undoing premultiplication when the image info asks for
 * it.
 */
using System;

namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// YUV → ARGB with the color-management subset AVIF interop requires: limited versus full range, identity,
	/// BT.601, BT.709, and BT.2020 matrix coefficients, and monochrome.
	/// </summary>
	internal static class YuvConverter
	{
		private const int ParallelThreshold = 65536;

		/// <summary>
		/// Converts a frame to ARGB pixels, unpremultiplying the colors when the container flags premultiplied alpha.
		/// </summary>
		/// <param name="alpha">The auxiliary alpha frame, or null for an opaque image.</param>
		public static uint[] ToArgb (YuvFrame frame, YuvFrame alpha, AvifImageInfo info)
		{
			int width = frame.Width;
			int height = frame.Height;
			var argb = new uint[width * height];
			int maxValue = (1 << frame.BitDepth) - 1;
			float maxChannel = maxValue;

			// Matrix code 0 with colour planes takes the identity path, a monochrome frame takes
			// the grey path whatever its matrix code, and everything else goes through the matrix
			// conversion.
			if (info.MatrixCoefficients == 0 && !frame.Monochrome)
				ConvertIdentity (frame, argb, info, maxValue);
			else if (frame.Monochrome)
				ConvertMonochrome (frame, argb, info, maxValue);
			else
				ConvertYuv (frame, argb, info, maxChannel);

			// Alpha is applied after the colour pass, so unpremultiplying works on the final 8-bit
			// channels.
			ApplyAlpha (argb, width, height, alpha, info);
			return argb;
		}

		// Splits the rows into one band per processor; small frames stay on the caller.
		private static void ForEachRow (int height, int width, Action<int, int> rows)
		{
			int workers = Environment.ProcessorCount;
			// Frames under 65536 pixels, single-processor machines and one-row frames are
			// converted in one call on the calling thread.
			if (width * height < ParallelThreshold || workers < 2 || height < 2)
			{
				rows (0, height);
				return;
			}

			if (workers > height)
				workers = height;
			// Bands are ceil(height / workers) rows; with height 9 and 4 workers the band is 3, so
			// workers take rows 0-3, 3-6 and 6-9, and worker 3 starts at row 9 and returns with
			// nothing to do.
			int band = (height + workers - 1) / workers;
			Evvevia.Parallel.For (0, workers, index =>
			{
				int first = index * band;
				if (first >= height)
					return;
				int end = first + band;
				rows (first, end > height ? height : end);
			});
		}

		private static void ConvertIdentity (YuvFrame frame, uint[] pixels, AvifImageInfo info, int maxValue)
		{
			int width = frame.Width;
			int shift = frame.BitDepth - 8;
			// Mapping every sample value to its 8-bit level up front removes per-pixel arithmetic;
			// limited-range values are stretched first, so at 8-bit 16 maps to 0 and 235 to 255.
			var toByte = new byte[maxValue + 1];
			for (int value = 0; value <= maxValue; value++)
			{
				int full = info.FullRange ? value : ExpandLimitedRange (value, frame.BitDepth, false);
				toByte[value] = ScaleTo8Bit (full, shift, maxValue);
			}
			// With matrix code 0, plane 0 is packed as green, plane 1 as blue and plane 2 as red,
			// all read at full resolution with x and y unscaled.
			ushort[] planeG = frame.Planes[0];
			ushort[] planeB = frame.Planes[1];
			ushort[] planeR = frame.Planes[2];
			int strideG = frame.PlaneWidth[0];
			int strideB = frame.PlaneWidth[1];
			int strideR = frame.PlaneWidth[2];

			ForEachRow (frame.Height, width, (firstRow, endRow) =>
			{
				for (int y = firstRow; y < endRow; y++)
				{
					int dstRow = y * width;
					int srcG = y * strideG;
					int srcB = y * strideB;
					int srcR = y * strideR;
					for (int x = 0; x < width; x++)
						pixels[dstRow + x] = Pack (toByte[planeR[srcR + x]], toByte[planeG[srcG + x]], toByte[planeB[srcB + x]]);
				}
			});
		}

		private static void ConvertMonochrome (YuvFrame frame, uint[] pixels, AvifImageInfo info, int maxValue)
		{
			int width = frame.Width;
			int shift = frame.BitDepth - 8;
			// Each entry is already a packed grey pixel, so the row loop needs a single lookup per
			// sample.
			var toGrey = new uint[maxValue + 1];
			for (int value = 0; value <= maxValue; value++)
			{
				int full = info.FullRange ? value : ExpandLimitedRange (value, frame.BitDepth, false);
				byte grey = ScaleTo8Bit (full, shift, maxValue);
				toGrey[value] = Pack (grey, grey, grey);
			}
			ushort[] luma = frame.Planes[0];
			int stride = frame.PlaneWidth[0];

			ForEachRow (frame.Height, width, (firstRow, endRow) =>
			{
				for (int y = firstRow; y < endRow; y++)
				{
					int dstRow = y * width;
					int src = y * stride;
					for (int x = 0; x < width; x++)
						pixels[dstRow + x] = toGrey[luma[src + x]];
				}
			});
		}

		private static void ConvertYuv (YuvFrame frame, uint[] pixels, AvifImageInfo info, float maxChannel)
		{
			int width = frame.Width;
			int height = frame.Height;
			int bitDepth = frame.BitDepth;
			// kg follows from kr + kg + kb = 1; with the BT.709 weights it is 0.7152.
			GetLumaCoefficients (info.MatrixCoefficients, out double kr, out double kb);
			double kg = 1.0 - kr - kb;
			int chromaMax = (1 << bitDepth) - 1;
			// Limited range puts luma at 16 to 235 and chroma around 128 with a span of 224, all
			// scaled by 2^(bitDepth - 8); full range spans 0 to 2^bitDepth - 1.
			float lumaOffset = info.FullRange ? 0 : 16 << (bitDepth - 8);
			float lumaRange = info.FullRange ? (1 << bitDepth) - 1 : 219 << (bitDepth - 8);
			float chromaCenter = 128 << (bitDepth - 8);
			float chromaRange = info.FullRange ? (1 << bitDepth) - 1 : 224 << (bitDepth - 8);

			var lumaTable = new float[chromaMax + 1];
			for (int value = 0; value <= chromaMax; value++)
				lumaTable[value] = (value - lumaOffset) / lumaRange;
			// Indexed by the weighted sum of four chroma samples, which is at most 16 * chromaMax;
			// at 8-bit, four samples of 128 sum to 2048, giving 2048 / 16 - 128 = 0.
			var chromaTable = new float[chromaMax * 16 + 1];
			for (int offset = 0; offset < chromaTable.Length; offset++)
				chromaTable[offset] = (offset / 16.0f - chromaCenter) / chromaRange;

			// crToRed and cbToBlue scale chroma into red and blue; crWeight and cbWeight, doubled
			// and divided by kg, form the green correction.
			double crToRed = 2.0 * (1.0 - kr);
			double cbToBlue = 2.0 * (1.0 - kb);
			double crWeight = (1.0 - kr) * kr;
			double cbWeight = (1.0 - kb) * kb;
			ushort[] lumaPlane = frame.Planes[0];
			ushort[] cbPlane = frame.Planes[1];
			ushort[] crPlane = frame.Planes[2];
			int lumaStride = frame.PlaneWidth[0];
			int chromaStride = frame.PlaneWidth[1];
			int chromaLastRow = frame.PlaneHeight[1] - 1;
			int chromaLastColumn = chromaStride - 1;
			int subX = frame.SubsamplingX;
			int subY = frame.SubsamplingY;

			ForEachRow (height, width, (firstRow, endRow) =>
			{
				for (int y = firstRow; y < endRow; y++)
				{
					int chromaY = y >> subY;
					// With vertical subsampling an odd row blends with the chroma row below and an
					// even row with the row above; at y 0 the row above clamps to row 0, so that
					// row is blended with itself.
					int rowTap = subY == 0 ? 0 : (y & 1) != 0 ? 1 : -1;
					int chromaRow = chromaY * chromaStride;
					int chromaNeighborRow = Clamp (chromaY + rowTap, chromaLastRow) * chromaStride;
					int lumaRow = y * lumaStride;
					int dstRow = y * width;
					for (int x = 0; x < width; x++)
					{
						int chromaX = x >> subX;
						// Odd columns blend with the next chroma sample and even ones with the previous;
						// the final even column of an odd-width frame uses its own sample only.
						int columnTap = subX == 0 ? 0 : (x & 1) != 0 ? 1 : -1;
						if (x == width - 1 && (x & 1) == 0)
							columnTap = 0;
						// Clamping keeps the neighbour inside the chroma row, so column 0 with a
						// tap of -1 reuses chroma column 0.
						int rightColumn = Clamp (chromaX + columnTap, chromaLastColumn);
						float luma = lumaTable[lumaPlane[lumaRow + x]];
						// 9:3:3:1 weighted chroma upsampling; the table divides the sum by 16.
						float cb = chromaTable[cbPlane[chromaRow + chromaX] * 9 + cbPlane[chromaRow + rightColumn] * 3
							+ cbPlane[chromaNeighborRow + chromaX] * 3 + cbPlane[chromaNeighborRow + rightColumn]];
						float cr = chromaTable[crPlane[chromaRow + chromaX] * 9 + crPlane[chromaRow + rightColumn] * 3
							+ crPlane[chromaNeighborRow + chromaX] * 3 + crPlane[chromaNeighborRow + rightColumn]];
						float r = (float)(luma + crToRed * cr);
						float b = (float)(luma + cbToBlue * cb);
						float g = (float)(luma - 2.0 * (crWeight * cr + cbWeight * cb) / kg);
						pixels[dstRow + x] = Pack (ToByte (r, maxChannel), ToByte (g, maxChannel), ToByte (b, maxChannel));
					}
				}
			});
		}

		/// <summary>
		/// Clamps into 0 through last.
		/// </summary>
		private static int Clamp (int value, int last)
		{
			if (value < 0)
				return 0;
			return value > last ? last : value;
		}

		private static void ApplyAlpha (uint[] pixels, int width, int height, YuvFrame alpha, AvifImageInfo info)
		{
			// Without an alpha frame, every pixel simply gets alpha 255.
			if (alpha == null)
			{
				for (int i = 0; i < pixels.Length; i++)
					pixels[i] |= 0xff000000;
				return;
			}
			int shift = alpha.BitDepth - 8;
			int maxValue = (1 << alpha.BitDepth) - 1;
			var toAlpha = new uint[maxValue + 1];
			for (int value = 0; value <= maxValue; value++)
			{
				// AVIF alpha is full range whatever the colour item's range is.
				int full = value;
				toAlpha[value] = ScaleTo8Bit (full, shift, maxValue);
			}
			ushort[] plane = alpha.Planes[0];
			int stride = alpha.PlaneWidth[0];
			int lastColumn = stride - 1;
			int lastRow = alpha.PlaneHeight[0] - 1;
			bool premultiplied = info.AlphaPremultiplied;

			ForEachRow (height, width, (firstRow, endRow) =>
			{
				for (int y = firstRow; y < endRow; y++)
				{
					// Row and column are clamped to the alpha plane, so an alpha plane smaller
					// than the colour frame repeats its last row and column.
					int srcRow = Clamp (y, lastRow) * stride;
					int dstRow = y * width;
					for (int x = 0; x < width; x++)
					{
						uint a = toAlpha[plane[srcRow + Clamp (x, lastColumn)]];
						int dst = dstRow + x;
						// Alpha 0 is skipped to avoid dividing by zero and 255 because it leaves
						// colours unchanged; the alpha byte is written into bits 24-31 in every
						// case.
						if (premultiplied && a != 0 && a != 255)
							pixels[dst] = Unpremultiply (pixels[dst], a);
						pixels[dst] = (pixels[dst] & 0xffffff) | (a << 24);
					}
				}
			});
		}

		private static uint Unpremultiply (uint pixel, uint alpha)
		{
			// Each channel is divided by alpha / 255 and capped at 255: 64 with alpha 128 becomes
			// 127, and 200 with alpha 128 would be 398 and is capped; the result's alpha byte
			// stays zero until ApplyAlpha sets it.
			uint red = Math.Min (255u, ((pixel >> 16) & 0xff) * 255 / alpha);
			uint green = Math.Min (255u, ((pixel >> 8) & 0xff) * 255 / alpha);
			uint blue = Math.Min (255u, (pixel & 0xff) * 255 / alpha);
			return (red << 16) | (green << 8) | blue;
		}

		/// <summary>
		/// Returns the luma weights of an MC code point. BT.601 for anything unrecognized.
		/// </summary>
		private static void GetLumaCoefficients (int matrixCoefficients, out double kr, out double kb)
		{
			switch (matrixCoefficients)
			{
				case 1: // BT.709
					kr = 0.2126;
					kb = 0.0722;
					break;
				case 4: // FCC
					kr = 0.30;
					kb = 0.11;
					break;
				case 5:
				case 6: // BT.470BG / BT.601
					kr = 0.299;
					kb = 0.114;
					break;
				case 7: // SMPTE 240
					kr = 0.212;
					kb = 0.087;
					break;
				case 9:
				case 10: // BT.2020
					kr = 0.2627;
					kb = 0.0593;
					break;
				case 12:
				case 13: // Chromaticity-derived
					kr = 0.2126;
					kb = 0.0722;
					break;
				default:
					kr = 0.299;
					kb = 0.114;
					break;
			}
		}

		private static int ExpandLimitedRange (int value, int bitDepth, bool isChroma)
		{
			// Stretches limited range to the full sample range with rounding, then clamps: at
			// 8-bit luma, 235 gives (219 * 255 + 109) / 219 = 255, 16 gives 0, and 10 gives -6,
			// which is clamped to 0.
			int shift = bitDepth - 8;
			int offset = (isChroma ? 128 : 16) << shift;
			int range = (isChroma ? 224 : 219) << shift;
			int max = (1 << bitDepth) - 1;
			int full = (int)(((long)(value - offset) * max + range / 2) / range);
			return full < 0 ? 0 : (full > max ? max : full);
		}

		private static byte ScaleTo8Bit (int value, int shift, int maxValue)
		{
			// The value is clamped to the sample range first; 8-bit values then pass straight
			// through, while deeper ones are rescaled with rounding, so 10-bit 512 gives (512 *
			// 255 + 511) / 1023 = 128.
			if (value < 0)
				value = 0;
			else if (value > maxValue)
				value = maxValue;
			if (shift <= 0)
				return (byte)value;
			return (byte)((value * 255 + maxValue / 2) / maxValue);
		}

		private static byte ToByte (float value, float maxChannel)
		{
			float scaled = value * maxChannel;
			// Zero and negative values give 0; otherwise the value times 255 is rounded and capped
			// at 255, so 0.5 gives 128 and 1.2 gives 255.
			if (scaled <= 0)
				return 0;
			int b = (int)(scaled / maxChannel * 255 + 0.5f);
			return b > 255 ? (byte)255 : (b < 0 ? (byte)0 : (byte)b);
		}

		private static uint Pack (byte r, byte g, byte b)
		{
			// Puts red in bits 16-23, green in 8-15 and blue in 0-7, leaving the alpha byte zero
			// for ApplyAlpha.
			return ((uint)r << 16) | ((uint)g << 8) | b;
		}
	}
}

using System;
using System.Collections.Generic;
using WebPSharp.Core.Lossless;

namespace WebPSharp.Core.Encoders
{
	// VP8L (WebP lossless, RFC 9649) encoder: the subtract-green and predictor
	// transforms, greedy LZ77 against a few candidate positions, and one group of
	// five prefix codes for the whole image.  No colour cache is used.
	internal static class Vp8LEncoder
	{
		const int MaxDimension = 16384;
		const int PredictorBits = 4;
		const int MinMatch = 3;
		const int MaxMatch = 4096;
		// The largest distance the 40 distance prefixes reach, less the 120 short codes.
		const int MaxDistance = (1 << 20) - 120;
		const int HashBits = 16;

		/// <summary>The VP8L chunk payload: the 5-byte header, then the image stream.</summary>
		public static byte[] Encode(uint[] pixels, int width, int height, bool hasAlpha)
		{
			if (width < 1 || height < 1 || width > MaxDimension || height > MaxDimension)
				throw new ArgumentException("A lossless WebP is 1 to " + MaxDimension + " pixels on each side; got " + width + "x" + height + ".");

			LosslessBitWriter writer = new LosslessBitWriter();
			writer.WriteBits(0x2F, 8);
			writer.WriteBits(width - 1, 14);
			writer.WriteBits(height - 1, 14);
			writer.WriteBit(hasAlpha);
			writer.WriteBits(0, 3); // version

			// Transforms are listed in the order they are applied; the decoder undoes them in
			// reverse.
			uint[] argb = new uint[width * height];
			for (int i = 0; i < argb.Length; i++)
				argb[i] = SubtractGreen(pixels[i]);
			writer.WriteBit(true);
			writer.WriteBits((int)TransformType.SubtractGreen, 2);

			uint[] modes;
			uint[] residual = PredictorTransform.Apply(argb, width, height, PredictorBits, out modes);
			writer.WriteBit(true);
			writer.WriteBits((int)TransformType.Predictor, 2);
			writer.WriteBits(PredictorBits - 2, 3);
			int blockSize = 1 << PredictorBits;
			WriteImageData(writer, modes, (width + blockSize - 1) / blockSize, false);

			writer.WriteBit(false); // no further transform
			WriteImageData(writer, residual, width, true);
			return writer.ToArray();
		}

		/// <summary>
		/// A headerless image stream carrying the plane in the green channel, as an ALPH chunk
		/// holds after its header byte.
		/// </summary>
		public static byte[] EncodeAlphaPlane(byte[] plane, int width, int height)
		{
			uint[] green = new uint[width * height];
			for (int i = 0; i < green.Length; i++)
				green[i] = (uint)plane[i] << 8;

			LosslessBitWriter writer = new LosslessBitWriter();
			writer.WriteBit(false); // no transform: AlphaEncoder has filtered the plane already
			WriteImageData(writer, green, width, true);
			return writer.ToArray();
		}

		static uint SubtractGreen(uint argb)
		{
			uint green = (argb >> 8) & 0xFF;
			uint red = ((argb >> 16) - green) & 0xFF;
			uint blue = (argb - green) & 0xFF;
			return (argb & 0xFF00FF00) | (red << 16) | blue;
		}

		// The entropy-coded pixels of one image: the colour cache and (for the main image)
		// meta prefix code flags, the five prefix codes, then the symbols.
		static void WriteImageData(LosslessBitWriter writer, uint[] pixels, int width, bool isMain)
		{
			List<Token> tokens = FindMatches(pixels, width);

			int[][] histograms = { new int[256 + 24], new int[256], new int[256], new int[256], new int[40] };
			foreach (Token token in tokens)
			{
				if (token.Length == 0)
				{
					histograms[0][(token.Argb >> 8) & 0xFF]++;
					histograms[1][(token.Argb >> 16) & 0xFF]++;
					histograms[2][token.Argb & 0xFF]++;
					histograms[3][token.Argb >> 24]++;
				}
				else
				{
					int extraBits, extra;
					histograms[0][256 + Prefix(token.Length, out extraBits, out extra)]++;
					histograms[4][Prefix(token.DistanceCode, out extraBits, out extra)]++;
				}
			}

			writer.WriteBit(false); // no colour cache
			if (isMain)
				writer.WriteBit(false); // one group of prefix codes for the whole image

			HuffmanCode[] codes = new HuffmanCode[5];
			for (int i = 0; i < 5; i++)
			{
				codes[i] = HuffmanBuilder.Build(histograms[i]);
				HuffmanCodeWriter.Write(writer, codes[i]);
			}

			foreach (Token token in tokens)
			{
				if (token.Length == 0)
				{
					WriteSymbol(writer, codes[0], (int)(token.Argb >> 8) & 0xFF);
					WriteSymbol(writer, codes[1], (int)(token.Argb >> 16) & 0xFF);
					WriteSymbol(writer, codes[2], (int)token.Argb & 0xFF);
					WriteSymbol(writer, codes[3], (int)(token.Argb >> 24));
					continue;
				}

				int extraBits, extra;
				WriteSymbol(writer, codes[0], 256 + Prefix(token.Length, out extraBits, out extra));
				writer.WriteBits(extra, extraBits);
				WriteSymbol(writer, codes[4], Prefix(token.DistanceCode, out extraBits, out extra));
				writer.WriteBits(extra, extraBits);
			}
		}

		static void WriteSymbol(LosslessBitWriter writer, HuffmanCode code, int symbol)
		{
			// A code with a single symbol has length zero everywhere and writes nothing.
			writer.WriteCode(code.Codes[symbol], code.Lengths[symbol]);
		}

		// Prefix coding of lengths and distance codes (value >= 1): values 1..4 are their own
		// prefix, larger ones a prefix from their two top bits plus the lower bits as extra bits.
		static int Prefix(int value, out int extraBits, out int extra)
		{
			int d = value - 1;
			if (d < 4)
			{
				extraBits = 0;
				extra = 0;
				return d;
			}
			int top = 0;
			while ((d >> (top + 1)) != 0)
				top++;
			extraBits = top - 1;
			extra = d & ((1 << extraBits) - 1);
			return 2 * top + ((d >> (top - 1)) & 1);
		}

		// Greedy LZ77: at each pixel the longest match among the pixel to the left, the one
		// above and the last position with the same two-pixel hash becomes a backward reference
		// when it covers at least MinMatch pixels.
		static List<Token> FindMatches(uint[] pixels, int width)
		{
			int count = pixels.Length;
			int[] shortCodes = ShortDistanceCodes(width);
			int[] head = new int[1 << HashBits];
			for (int i = 0; i < head.Length; i++)
				head[i] = -1;

			List<Token> tokens = new List<Token>();
			int position = 0;
			while (position < count)
			{
				int bestLength = 0, bestDistance = 0;
				if (position + MinMatch <= count)
				{
					int limit = Math.Min(MaxMatch, count - position);
					int hashed = head[Hash(pixels, position)];
					int[] candidates = { position - 1, position - width, hashed };
					foreach (int candidate in candidates)
					{
						int distance = position - candidate;
						if (candidate < 0 || distance > MaxDistance || distance == bestDistance)
							continue;
						int length = 0;
						while (length < limit && pixels[candidate + length] == pixels[position + length])
							length++;
						if (length > bestLength)
						{
							bestLength = length;
							bestDistance = distance;
						}
					}
				}

				if (bestLength >= MinMatch)
				{
					int code = bestDistance < shortCodes.Length && shortCodes[bestDistance] > 0
						? shortCodes[bestDistance]
						: bestDistance + 120;
					tokens.Add(new Token { Length = bestLength, DistanceCode = code });
				}
				else
				{
					bestLength = 1;
					tokens.Add(new Token { Argb = pixels[position] });
				}

				for (int end = position + bestLength; position < end; position++)
				{
					if (position + 1 < count)
						head[Hash(pixels, position)] = position;
				}
			}
			return tokens;
		}

		static int Hash(uint[] pixels, int position)
		{
			uint mixed = pixels[position] * 0x1E35A7BDu ^ pixels[position + 1] * 0x9E3779B1u;
			return (int)(mixed >> (32 - HashBits));
		}

		// The smallest of the 120 short distance codes that reaches each distance up to
		// 8 rows back, for this image width; 0 where none does.
		static int[] ShortDistanceCodes(int width)
		{
			int[] codes = new int[8 * width + 9];
			for (int code = Vp8LDecoder.DistanceMap.Length; code >= 1; code--)
			{
				int entry = Vp8LDecoder.DistanceMap[code - 1];
				int distance = (entry >> 4) * width + 8 - (entry & 0xF);
				if (distance >= 1)
					codes[distance] = code;
			}
			return codes;
		}

		struct Token
		{
			// A literal pixel when Length is 0, otherwise a backward reference.
			public uint Argb;
			public int Length;
			public int DistanceCode;
		}
	}
}

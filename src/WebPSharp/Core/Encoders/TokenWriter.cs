/*
 * Encodes the coefficients of one 4x4 block as VP8 tokens into a bool sink, walking them in zigzag
 * order and taking each probability row by band and by the size of the previous token. WriteBlock
 * writes end-of-block, zero runs, the one-versus-larger split and the sign, and WriteLargeValue
 * and CategoryOf write magnitudes above one.
 */
using WebPSharp.Core.Lossy;

namespace WebPSharp.Core.Encoders
{
	// Token syntax of one block.  No end-of-block decision is written after a
	// zero coefficient, since the block cannot end there.
	internal static class TokenWriter
	{
		public static bool WriteBlock(IBoolSink w, short[] coefficients, int offset, int plane, int context, int firstCoeff)
		{
			return WriteBlock(w, coefficients, offset, plane, context, firstCoeff, Vp8TokenTables.DefaultCoeffProbs);
		}

		public static bool WriteBlock(IBoolSink w, short[] coefficients, int offset, int plane, int context, int firstCoeff, byte[][][][] probabilities)
		{
			byte[][][] bands = probabilities[plane];

			// Position of the last non-zero coefficient.
			int last = -1;
			for (int n = firstCoeff; n < 16; n++)
			{
				if (coefficients[offset + Vp8TokenTables.Zigzag[n]] != 0)
					last = n;
			}

			int n2 = firstCoeff;
			byte[] probs = bands[Vp8TokenTables.CoeffBands[n2]][context];
			while (n2 < 16)
			{
				if (n2 > last)
				{
					w.WriteFrom(probs, 0, 0);
					return last >= firstCoeff;
				}
				// Not end of block; the zero run below cannot pass last, since the coefficient at
				// last is non-zero.
				w.WriteFrom(probs, 0, 1);
				while (coefficients[offset + Vp8TokenTables.Zigzag[n2]] == 0)
				{
					w.WriteFrom(probs, 1, 0);
					n2++;
					probs = bands[Vp8TokenTables.CoeffBands[n2]][0];
				}
				w.WriteFrom(probs, 1, 1);

				int coeff = coefficients[offset + Vp8TokenTables.Zigzag[n2]];
				int magnitude = coeff < 0 ? -coeff : coeff;
				// Context of the next position: 1 after a magnitude of one, 2 after a larger one.
				// E.g. zigzag values 3, 0, -1 use contexts given, 2, 0, and then 1 for the
				// end-of-block.
				int next;
				if (magnitude == 1)
				{
					w.WriteFrom(probs, 2, 0);
					next = 1;
				}
				else
				{
					w.WriteFrom(probs, 2, 1);
					WriteLargeValue(w, probs, magnitude);
					next = 2;
				}
				w.Write(128, coeff < 0 ? 1 : 0);

				n2++;
				// After the sixteenth coefficient no end-of-block bit is written.
				if (n2 == 16)
					break;
				probs = bands[Vp8TokenTables.CoeffBands[n2]][next];
			}
			return last >= firstCoeff;
		}

		// Large values are the category ladder plus the value's extra bits against
		// the category's fixed probabilities, MSB first, sign excluded.
		static void WriteLargeValue(IBoolSink w, byte[] probs, int magnitude)
		{
			// Magnitudes 2, 3 and 4 are told apart by nodes 4 and 5 alone, with no extra bits.
			if (magnitude <= 4)
			{
				w.WriteFrom(probs, 3, 0);
				if (magnitude == 2)
				{
					w.WriteFrom(probs, 4, 0);
				}
				else
				{
					w.WriteFrom(probs, 4, 1);
					w.WriteFrom(probs, 5, magnitude == 3 ? 0 : 1);
				}
				return;
			}

			w.WriteFrom(probs, 3, 1);
			int category = CategoryOf(magnitude);
			if (category <= 1)
			{
				w.WriteFrom(probs, 6, 0);
				w.WriteFrom(probs, 7, category);
			}
			else if (category <= 3)
			{
				w.WriteFrom(probs, 6, 1);
				w.WriteFrom(probs, 8, 0);
				w.WriteFrom(probs, 9, category - 2);
			}
			else
			{
				w.WriteFrom(probs, 6, 1);
				w.WriteFrom(probs, 8, 1);
				w.WriteFrom(probs, 10, category - 4);
			}

			byte[] extraProbs = Vp8TokenTables.CategoryProbs[category];
			int extra = magnitude - Vp8TokenTables.CategoryBase[category];
			for (int i = 0; i < extraProbs.Length; i++)
			{
				int bit = (extra >> (extraProbs.Length - 1 - i)) & 1;
				w.Write(extraProbs[i], bit);
			}
		}

		static int CategoryOf(int magnitude)
		{
			// Returns the highest category whose base does not exceed the magnitude.
			for (int category = 5; category >= 0; category--)
			{
				if (magnitude >= Vp8TokenTables.CategoryBase[category])
					return category;
			}
			return 0;
		}
	}
}

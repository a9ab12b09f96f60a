using System;

namespace WebPSharp.Core.Encoders
{
	// Counts the cost of a stream of booleans instead of writing them, with a
	// table of -log2(p) in Q8, so the result is in 1/256 of a bit.
	internal sealed class BitCostCounter : IBoolSink
	{
		static readonly ushort[] ZeroCost = BuildCosts();

		long _cost;

		public long Cost
		{
			get { return this._cost; }
		}

		public int Bits
		{
			// Rounds up to whole bits: a cost of 257 (just over one bit in Q8) reports 2 bits.
			get { return (int)((this._cost + 255) >> 8); }
		}

		public void Reset()
		{
			this._cost = 0;
		}

		public void Write(int probability, int value)
		{
			// A 1 bit costs the same as a 0 bit at the complementary probability 255 - p.
			this._cost += value == 0 ? ZeroCost[probability]
				: ZeroCost[255 - probability];
		}

		public void WriteFrom(byte[] probabilities, int index, int value)
		{
			this.Write(probabilities[index], value);
		}

		// Cost of a 0 bit at each probability.  Index 0 has no finite cost, so it
		// takes the value of index 1.
		static ushort[] BuildCosts()
		{
			ushort[] costs = new ushort[256];
			for (int p = 1; p < 256; p++) {
				// Example: p = 128 gives -log2(0.5) * 256 = 256, exactly one bit.
				double c = -Math.Log(p / 256.0, 2) * 256.0;
				costs[p] = (ushort)Math.Min(65535, Math.Round(c));
			}
			costs[0] = costs[1];
			return costs;
		}
	}
}

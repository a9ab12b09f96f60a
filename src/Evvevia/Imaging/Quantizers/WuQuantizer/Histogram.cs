using System;

namespace Evvevia.Imaging.Quantizers.WuQuantizer
{
	/// <summary>
	/// Histogram is a 3-dimensional frequency container for Color
	/// </summary>
	public class Histogram
	{
		internal readonly ColorMoment[,,,] Moments;
		
		/// <summary>
		/// Side length of the histogram
		/// </summary>
		private static int SideSize = 33;

		/// <summary>
		/// Default constructor
		/// </summary>
		public Histogram()
		{
			// Each colour axis has 33 cells and the last dimension has 256 entries, so this
			// allocates 33*33*33*256 moments.
			Moments = new ColorMoment[Histogram.SideSize, Histogram.SideSize, Histogram.SideSize, (1 << 8)];
		}
		
		internal void Clear()
		{
			// Resets every moment in place so the histogram can be reused without reallocating.
			Array.Clear(Moments, 0, Moments.Length);
		}
	}
}

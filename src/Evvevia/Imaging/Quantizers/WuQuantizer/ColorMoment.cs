namespace Evvevia.Imaging.Quantizers.WuQuantizer
{
	/// <summary>
	/// One cell of the Wu histogram: the pixel count, the sums of each channel and the sum of
	/// squared channel values of the colours that fall into it.
	/// </summary>
	internal struct ColorMoment
	{
		public long Alpha;
		public long Red;
		public long Green;
		public long Blue;
		public int Weight;
		public float Moment;
	}
}

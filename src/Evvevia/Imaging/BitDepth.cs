namespace Evvevia.Imaging
{
	/// <summary>
	/// The bit depth of each colour channel of an output image.
	/// </summary>
	public enum BitDepth
	{
		Bits8 = 8,
		Bits10 = 10,
		Bits12 = 12
	}
}

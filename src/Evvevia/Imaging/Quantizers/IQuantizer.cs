namespace Evvevia.Imaging.Quantizers
{
	/// <summary>
	/// A colour quantizer: reduces an image to a palette. The kinds of quantizer add their own
	/// Quantize methods.
	/// </summary>
	public interface IQuantizer
	{
	}
}

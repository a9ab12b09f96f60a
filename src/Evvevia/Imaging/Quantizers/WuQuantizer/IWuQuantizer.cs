/*
 * Extends IQuantizer with a Quantize overload that takes two alpha integers and returns a Bitmap.
 */
using System.Drawing;

namespace Evvevia.Imaging.Quantizers.WuQuantizer
{
	public interface IWuQuantizer:IQuantizer
	{
		Bitmap Quantize(Image image, int alphaThreshold, int alphaFader);
	}
}

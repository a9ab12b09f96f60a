using System.Drawing;

namespace Evvevia.Imaging
{
	/// <summary>
	/// An image handed to the image processors.
	/// </summary>
	public class FSImage
	{
		public FSImage(Bitmap image)
		{
			Image = image;
		}

		/// <summary>The bitmap of the image.</summary>
		public Bitmap Image { get; }
	}
}

/*
 * Declares an empty internal processor with only a parameterless constructor.
 */
using System.Drawing.Imaging;

using System.Drawing.Drawing2D;

namespace Evvevia.Imaging.Processors
{
	internal class Polaroid
	{
		public Polaroid()
		{
		}
	}
}

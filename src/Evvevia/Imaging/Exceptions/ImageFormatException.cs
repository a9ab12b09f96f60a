using System;

namespace Evvevia.Imaging.Exceptions
{
	/// <summary>
	/// Thrown when an image cannot be read or written in its format.
	/// </summary>
	public class ImageFormatException : Exception
	{
		public ImageFormatException(string message) : base(message)
		{
		}
	}
}

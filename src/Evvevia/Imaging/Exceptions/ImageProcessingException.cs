using System;

namespace Evvevia.Imaging.Exceptions
{
	/// <summary>
	/// Thrown when an image processor fails; the cause is kept as the inner exception.
	/// </summary>
	public class ImageProcessingException : Exception
	{
		public ImageProcessingException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}

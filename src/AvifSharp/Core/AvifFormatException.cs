using System;

namespace AvifSharp.Core
{
    /// <summary>
    /// Thrown when an AVIF file's items or their layout cannot be turned into a picture.
    /// </summary>
    public sealed class AvifFormatException : Exception
    {
        public AvifFormatException(string message)
            : base(message)
        {
        }
    }
}

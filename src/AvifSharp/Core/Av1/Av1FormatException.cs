using System;

namespace AvifSharp.Core.Av1
{
    /// <summary>
    /// Thrown when the AV1 bitstream is malformed or uses a feature the decoder does not handle.
    /// </summary>
    public sealed class Av1FormatException : Exception
    {
        public Av1FormatException(string message) : base(message)
        {
        }
    }
}

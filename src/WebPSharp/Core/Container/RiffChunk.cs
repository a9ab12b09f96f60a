namespace WebPSharp.Core.Container
{
	/// <summary>
	/// A chunk within a WebP file. Offsets and lengths refer to the file's full data,
	/// so chunks found inside the container can be handed to format-specific decoders.
	/// </summary>
	internal sealed class RiffChunk
	{
		/// <summary>
		/// Offset and Length address Data directly; nothing is copied.
		/// </summary>
		public RiffChunk(string tag, int offset, int length)
		{
			Tag = tag;
			Offset = offset;
			Length = length;
		}

		/// <summary>The four-character chunk tag, e.g. "VP8X", "ALPH", or "VP8 ".</summary>
		public string Tag { get; private set; }

		/// <summary>Offset of the chunk's payload within the file data.</summary>
		public int Offset { get; private set; }

		/// <summary>Length of the chunk's payload in bytes.</summary>
		public int Length { get; private set; }
	}
}

namespace WebPSharp.Core.Container
{
	/// <summary>
	/// Decoded contents of a WebP VP8X chunk. The VP8X chunk is present only in
	/// extended WebP files, i.e. files that carry additional features such as
	/// an alpha channel, a color profile, animation, or metadata.
	/// </summary>
	internal sealed class Vp8xHeader
	{
		/// <summary>An ICC color profile is present as an ICCP chunk.</summary>
		public bool HasIcc { get; set; }

		/// <summary>The image has an alpha channel (ALPH chunk or VP8L alpha).</summary>
		public bool HasAlpha { get; set; }

		/// <summary>EXIF metadata is present as an EXIF chunk.</summary>
		public bool HasExif { get; set; }

		/// <summary>XMP metadata is present as an XMP chunk.</summary>
		public bool HasXmp { get; set; }

		/// <summary>The file is animated (ANIM/ANMF chunks).</summary>
		public bool HasAnimation { get; set; }

		/// <summary>Canvas width in pixels.</summary>
		public int CanvasWidth { get; set; }

		/// <summary>Canvas height in pixels.</summary>
		public int CanvasHeight { get; set; }
	}
}

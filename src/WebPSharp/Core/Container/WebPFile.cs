using System.Collections.Generic;

namespace WebPSharp.Core.Container
{
	/// <summary>
	/// The image payload of a WebP file: a VP8 or VP8L bitstream plus an optional ALPH
	/// plane. The same shape describes a still image and each frame of an animation.
	/// </summary>
	internal class WebPImageData
	{
		/// <summary>
		/// An offset of -1 marks a chunk as absent; lengths are meaningful only when the offset is
		/// set.
		/// </summary>
		public int Vp8Offset = -1;
		public int Vp8Length;

		public int Vp8LOffset = -1;
		public int Vp8LLength;

		public int AlphaOffset = -1;
		public int AlphaLength;

		/// <summary>True when this image is encoded losslessly (VP8L).</summary>
		public bool IsLossless
		{
			get { return Vp8LOffset >= 0; }
		}

		/// <summary>True when the image carries a separate alpha plane (ALPH chunk).</summary>
		public bool HasAlphaChunk
		{
			get { return AlphaOffset >= 0; }
		}

		/// <summary>True when the image has pixel data at all.</summary>
		public bool HasImage
		{
			// An ALPH plane alone does not count as an image.
			get { return Vp8Offset >= 0 || Vp8LOffset >= 0; }
		}
	}

	/// <summary>The ANIM chunk: the animation's background color and loop count.</summary>
	internal sealed class WebPAnimationHeader
	{
		/// <summary>Background color as 0xAARRGGBB.</summary>
		public uint BackgroundColor;

		/// <summary>Number of times to loop; 0 means loop forever.</summary>
		public int LoopCount;
	}

	/// <summary>One ANMF frame: a placed image plus how long it is shown.</summary>
	internal sealed class WebPFrameData : WebPImageData
	{
		/// <summary>
		/// The frame's placement and size on the canvas.
		/// </summary>
		public int X;
		public int Y;
		public int Width;
		public int Height;

		/// <summary>How long the frame stays on screen, in milliseconds.</summary>
		public int DurationMs;

		/// <summary>Clear the frame's rectangle to the background color before the next frame.</summary>
		public bool DisposeToBackground;

		/// <summary>Blend the frame over what is already shown rather than replacing it.</summary>
		public bool Blend;
	}

	/// <summary>
	/// Internal model of a parsed WebP file. This is the container layer's output and the
	/// VP8/VP8L decoders' input — it holds offsets into <see cref="Data"/> so chunk
	/// payloads never have to be copied out.
	/// </summary>
	internal sealed class WebPFile : WebPImageData
	{
		// Metadata chunks, by location in the file data. Offset is -1 when absent.
		public int IccLength;
		public int ExifLength;
		public int XmpLength;
		public int IccOffset = -1;
		public int ExifOffset = -1;
		public int XmpOffset = -1;

		/// <summary>
		/// Every metadata offset starts at -1, so a new file has none of them.
		/// </summary>
		public WebPFile()
		{
		}

		/// <summary>Entire file contents.</summary>
		public byte[] Data { get; set; }

		/// <summary>VP8X header, or null for simple files.</summary>
		public Vp8xHeader Extended { get; set; }

		/// <summary>The ANIM header of an animated file, or null.</summary>
		public WebPAnimationHeader Animation { get; set; }

		/// <summary>The ANMF frames of an animated file, in presentation order; null otherwise.</summary>
		public List<WebPFrameData> Frames { get; set; }

		/// <summary>True when the file holds an animation rather than one image.</summary>
		public bool IsAnimated
		{
			// An empty frame list counts as not animated.
			get { return Frames != null && Frames.Count > 0; }
		}

		/// <summary>Canvas width from the VP8X header, or 0 for simple files.</summary>
		public int CanvasWidth
		{
			// Simple files report 0; their size has to come from the image bitstream.
			get { return Extended == null ? 0 : Extended.CanvasWidth; }
		}

		/// <summary>Canvas height from the VP8X header, or 0 for simple files.</summary>
		public int CanvasHeight
		{
			get { return Extended == null ? 0 : Extended.CanvasHeight; }
		}
	}
}

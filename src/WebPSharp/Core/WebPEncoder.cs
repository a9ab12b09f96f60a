using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using Evvevia.Win32.Filesystem;
using WebPSharp.Core.Encoders;

namespace WebPSharp.Core
{
	/// <summary>
	/// Writes .webp files from System.Drawing bitmaps: still images, lossy (VP8) or
	/// lossless (VP8L), optional alpha, EXIF/XMP/ICC metadata, and animations.
	/// </summary>
	public static class WebPEncoder
	{
		/// <summary>Encodes a bitmap with the default options.</summary>
		public static byte[] Encode(Bitmap bitmap)
		{
			return Encode(bitmap, new WebPEncoderOptions());
		}

		/// <summary>Encodes a bitmap to an in-memory .webp image.</summary>
		public static byte[] Encode(Bitmap bitmap, WebPEncoderOptions options)
		{
			if (bitmap == null)
			{
				throw new ArgumentNullException("bitmap");
			}

			if (options == null)
			{
				// A null options object is treated as the defaults rather than rejected.
				options = new WebPEncoderOptions();
			}

			int width = bitmap.Width;
			int height = bitmap.Height;
			// Pixels are read before flattening, and EncodeImage may overwrite them in place with
			// the background composited in.
			uint[] pixels = ReadPixels(bitmap);

			// Explicit ExifBytes win over the bitmap's own properties; PreserveExif only matters
			// when ExifBytes is null.
			byte[] exif = options.ExifBytes ?? (options.PreserveExif ? ExifWriter.FromPropertyItems(bitmap) : null);
			// An explicit profile wins; otherwise the bitmap's embedded profile is carried over,
			// so colour is kept without any option set.
			byte[] icc = options.IccProfile ?? ReadIccProfile(bitmap);

			return EncodeImage(pixels, width, height, options, exif, icc, options.Xmp);
		}

		/// <summary>Encodes a bitmap and writes it to a .webp file.</summary>
		public static void Save(Bitmap bitmap, string path)
		{
			Save(bitmap, path, new WebPEncoderOptions());
		}

		/// <summary>Encodes a bitmap and writes it to a .webp file.</summary>
		public static void Save(Bitmap bitmap, string path, WebPEncoderOptions options)
		{
			File.WriteAllBytes(path, Encode(bitmap, options));
		}

		/// <summary>
		/// Encodes a sequence of frames as an animated .webp. Every frame must match the
		/// first frame's canvas size; each frame is stored as its own VP8 (or VP8L) image
		/// with its presentation duration. EXIF and ICC from the first frame are recorded
		/// once on the animation.
		/// </summary>
		public static byte[] EncodeAnimation(IList<WebPEncoderFrame> frames, WebPEncoderOptions options)
		{
			if (frames == null || frames.Count == 0)
			{
				throw new ArgumentException("At least one frame is required.", "frames");
			}

			if (options == null)
			{
				options = new WebPEncoderOptions();
			}

			// The first frame fixes the canvas size; every frame is checked against it before any
			// encoding starts.
			int width = frames[0].Image.Width;
			int height = frames[0].Image.Height;

			foreach (WebPEncoderFrame frame in frames)
			{
				if (frame.Image.Width != width || frame.Image.Height != height)
				{
					throw new ArgumentException(
						"Every frame must match the canvas size; got " + frame.Image.Width + "x" + frame.Image.Height +
						" against " + width + "x" + height + ".", "frames");
				}
			}

			byte[] exif = options.ExifBytes ?? (options.PreserveExif ? ExifWriter.FromPropertyItems(frames[0].Image) : null);
			byte[] icc = options.IccProfile ?? ReadIccProfile(frames[0].Image);

			RiffWriter writer = new RiffWriter();

			// Encode every frame first so the VP8X alpha flag reflects them.
			bool hasAnyAlpha = false;
			List<byte[]> anmfChunks = new List<byte[]>(frames.Count);

			foreach (WebPEncoderFrame frame in frames)
			{
				uint[] pixels = ReadPixels(frame.Image);
				// Alpha is decided per frame, so opaque frames are flattened even when others keep
				// transparency.
				bool hasAlpha = options.PreserveAlpha && HasTransparency(pixels);
				hasAnyAlpha |= hasAlpha;
				if (!hasAlpha)
				{
					Flatten(pixels, (uint)options.Background.ToArgb());
				}

				byte[] imageChunks = BuildImageChunks(pixels, width, height, options, hasAlpha);
				// Every frame sits at the canvas origin and covers it fully, so no frame relies on
				// disposal of an earlier one.
				anmfChunks.Add(RiffWriter.BuildAnmf(0, 0, width, height, frame.DurationMs, true, false, imageChunks));
			}

			// VP8X must be the first chunk, and ICCP must come before ANIM and the frames; EXIF
			// and XMP go last.
			writer.Add("VP8X", RiffWriter.BuildVp8x(width, height, hasAnyAlpha, icc != null, exif != null, options.Xmp != null, true));
			if (icc != null)
			{
				writer.Add("ICCP", icc);
			}
			// The background colour given here is the same one opaque frames were flattened onto.
			writer.Add("ANIM", RiffWriter.BuildAnim((uint)options.Background.ToArgb(), options.LoopCount));
			foreach (byte[] chunk in anmfChunks)
			{
				writer.Add("ANMF", chunk);
			}
			if (exif != null)
			{
				writer.Add("EXIF", exif);
			}
			if (options.Xmp != null)
			{
				writer.Add("XMP ", options.Xmp);
			}
			return writer.ToArray();
		}

		private static byte[] EncodeImage(uint[] pixels, int width, int height, WebPEncoderOptions options, byte[] exif, byte[] icc, byte[] xmp)
		{
			// Alpha is kept only when some pixel is actually not fully opaque, so an opaque ARGB
			// bitmap still yields a simple file.
			bool hasAlpha = options.PreserveAlpha && HasTransparency(pixels);
			if (!hasAlpha)
			{
				Flatten(pixels, (uint)options.Background.ToArgb());
			}

			// Any of these features needs the VP8X extended layout; without them a bare VP8 or
			// VP8L chunk is written.
			bool extended = hasAlpha || exif != null || icc != null || xmp != null;

			RiffWriter writer = new RiffWriter();
			// The simple layout cannot carry metadata or an ALPH chunk, which is why it is chosen
			// only when neither is needed.
			if (!extended)
			{
				AddImageChunks(writer, pixels, width, height, options, false);
				return writer.ToArray();
			}

			writer.Add("VP8X", RiffWriter.BuildVp8x(width, height, hasAlpha, icc != null, exif != null, xmp != null, false));
			if (icc != null)
			{
				writer.Add("ICCP", icc);
			}
			AddImageChunks(writer, pixels, width, height, options, hasAlpha);
			if (exif != null)
			{
				writer.Add("EXIF", exif);
			}
			if (xmp != null)
			{
				writer.Add("XMP ", xmp);
			}
			return writer.ToArray();
		}

		private static void AddImageChunks(RiffWriter writer, uint[] pixels, int width, int height, WebPEncoderOptions options, bool hasAlpha)
		{
			// VP8L carries its own alpha, so no ALPH chunk is written for lossless images.
			if (options.Lossless)
			{
				writer.Add("VP8L", Vp8LEncoder.Encode(pixels, width, height, hasAlpha));
				return;
			}

			// ALPH has to come before the VP8 chunk it belongs to.
			if (hasAlpha)
			{
				writer.Add("ALPH", AlphaEncoder.Encode(pixels, width, height));
			}
			writer.Add("VP8 ", Vp8Encoder.Encode(pixels, width, height, options.Quality, options.Effort == WebPEffort.Fast));
		}

		// The image chunks of one animation frame, packed as the payload of its ANMF chunk.
		private static byte[] BuildImageChunks(uint[] pixels, int width, int height, WebPEncoderOptions options, bool hasAlpha)
		{
			if (options.Lossless)
			{
				return RiffWriter.PackChunks(new KeyValuePair<string, byte[]>("VP8L", Vp8LEncoder.Encode(pixels, width, height, hasAlpha)));
			}

			byte[] alpha = hasAlpha ? AlphaEncoder.Encode(pixels, width, height) : null;
			byte[] vp8 = Vp8Encoder.Encode(pixels, width, height, options.Quality, options.Effort == WebPEffort.Fast);
			// The ALPH entry is null for opaque frames.
			return RiffWriter.PackChunks(new KeyValuePair<string, byte[]>("ALPH", alpha), new KeyValuePair<string, byte[]>("VP8 ", vp8));
		}

		/// <summary>Reads a bitmap into 0xAARRGGBB pixels — Format32bppArgb is BGRA little-endian in memory.</summary>
		public static uint[] ReadPixels(Bitmap bitmap)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;
			uint[] pixels = new uint[width * height];

			// Locking as Format32bppArgb converts any source format, so each pixel is one int read
			// as 0xAARRGGBB.
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				int[] row = new int[width];
				for (int y = 0; y < height; y++)
				{
					// Rows are copied one by one because Stride can exceed width * 4 with padding.
					Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + ((long)y * data.Stride)), row, 0, width);
					for (int x = 0; x < width; x++)
					{
						pixels[(y * width) + x] = (uint)row[x];
					}
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}

			return pixels;
		}

		private static byte[] ReadIccProfile(Bitmap bitmap)
		{
			// Bitmap property access throws for some bitmaps that carry no properties at all.
			try
			{
				// 0x8773 is the property id used for the embedded ICC profile; checking the id
				// list first avoids the exception GetPropertyItem throws when it is absent.
				if (Array.IndexOf(bitmap.PropertyIdList, 0x8773) < 0)
				{
					return null;
				}
				PropertyItem item = bitmap.GetPropertyItem(0x8773);
				// An empty profile is reported as none, so no empty ICCP chunk is written.
				return (item.Value != null && item.Value.Length > 0) ? item.Value : null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		private static bool HasTransparency(uint[] pixels)
		{
			for (int i = 0; i < pixels.Length; i++)
			{
				// Stops at the first pixel whose alpha is below 255.
				if ((pixels[i] >> 24) != 0xFF)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Composites the ARGB pixels over an opaque background, in place. Done on
		/// straight (non-premultiplied) alpha.
		/// </summary>
		private static void Flatten(uint[] pixels, uint background)
		{
			for (int i = 0; i < pixels.Length; i++)
			{
				uint argb = pixels[i];
				int a = (int)(argb >> 24);
				if (a == 255)
				{
					continue;
				}

				// Background channels are taken from the ARGB value; its own alpha is ignored, so
				// the result is always opaque.
				int br = (int)(background >> 16) & 0xFF;
				int bg = (int)(background >> 8) & 0xFF;
				int bb = (int)background & 0xFF;

				int r = ((int)(argb >> 16) & 0xFF) * a + br * (255 - a);
				int g = ((int)(argb >> 8) & 0xFF) * a + bg * (255 - a);
				int b = ((int)argb & 0xFF) * a + bb * (255 - a);

				// Integer division truncates, e.g. red 200 at alpha 128 over black gives 200 * 128
				// / 255 = 100.
				r /= 255;
				g /= 255;
				b /= 255;

				pixels[i] = (uint)(0xFF000000 | ((uint)r << 16) | ((uint)g << 8) | (uint)b);
			}
		}
	}
}

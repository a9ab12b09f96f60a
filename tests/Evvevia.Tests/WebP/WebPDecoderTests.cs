/*
 * Checks the WebP decoder against the dwebp tool and against known fixture facts. It covers lossy
 * and lossless stills, an animation, bitmap loading, sizes read from each header kind, Exif with
 * orientation, and rejection of broken input. Lossy decodes may differ from dwebp by a small
 * tolerance; lossless ones must match exactly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Evvevia.Imaging.Metadata;
using WebPSharp.Core;
using WebPSharp.Core.Metadata;
using Xunit;

namespace Evvevia.Tests.WebP
{
	public class WebPDecoderTests
	{
		/// <summary>
		/// Decodes the fixture with both dwebp and WebPDecoder and requires the same size and every
		/// pixel within the tolerance.
		/// </summary>
		private static void AssertDecodesLikeDwebp(string name, int tolerance)
		{
			string path = WebPTools.Fixture(name);
			int width, height;
			uint[] expected = WebPTools.Dwebp(path, out width, out height);

			WebPImage image = WebPDecoder.Decode(path);

			Assert.Equal(width, image.Width);
			Assert.Equal(height, image.Height);
			WebPTools.AssertPixels(expected, image.Pixels, tolerance);
		}

		[Fact]
		public void Decode_LossyPhoto_MatchesDwebp()
		{
			AssertDecodesLikeDwebp("photo.webp", 2);
		}

		[Fact]
		public void Decode_LossyOddSizeWithSimpleFilter_MatchesDwebp()
		{
			// 33x21: partial macroblocks and chroma rows; made with -nostrong -sharpness 3.
			AssertDecodesLikeDwebp("odd.webp", 2);
		}

		[Fact]
		public void Decode_LossyWithAlphaChunk_MatchesDwebp()
		{
			AssertDecodesLikeDwebp("alpha.webp", 2);
		}

		[Theory]
		[InlineData("alpha-lossless.webp")] // predictor, cross-colour and subtract-green transforms
		[InlineData("lossless.webp")]       // colour-indexed (palette) image
		public void Decode_LosslessWithAlpha_MatchesDwebpExactly(string name)
		{
			// Tolerance 0: lossless data must decode bit-exactly.
			AssertDecodesLikeDwebp(name, 0);
			Assert.True(WebPDecoder.Decode(WebPTools.Fixture(name)).IsLossless);
		}

		[Fact]
		public void DecodeAnimation_Img2WebpFile_GivesCompositedFrames()
		{
			// anim.webp was made by img2webp from f1..f3; its later frames are blended sub-rectangles.
			WebPAnimation animation = WebPDecoder.DecodeAnimation(WebPTools.Fixture("anim.webp"));

			Assert.True(animation.IsAnimated);
			Assert.Equal(32, animation.CanvasWidth);
			Assert.Equal(24, animation.CanvasHeight);
			Assert.Equal(2, animation.LoopCount);
			Assert.Equal(new[] { 100, 150, 200 }, animation.Frames.Select(f => f.DurationMs));
			// Each composited frame must equal dwebp's decode of the still it was made from, with
			// no tolerance.
			for (int i = 0; i < 3; i++)
			{
				int width, height;
				uint[] expected = WebPTools.Dwebp(WebPTools.Fixture("f" + (i + 1) + ".webp"), out width, out height);
				WebPTools.AssertPixels(expected, animation.Frames[i].Pixels, 0);
			}

			// A still decode of an animation is its first frame.
			WebPTools.AssertPixels(animation.Frames[0].Pixels, WebPDecoder.Decode(WebPTools.Fixture("anim.webp")).Pixels, 0);
		}

		[Fact]
		public void Load_GivesBitmapWithTheDecodedPixels()
		{
			string path = WebPTools.Fixture("alpha-lossless.webp");
			int width, height;
			uint[] expected = WebPTools.Dwebp(path, out width, out height);

			using (Bitmap bitmap = WebPBitmap.Load(path))
			{
				Assert.Equal(width, bitmap.Width);
				Assert.Equal(height, bitmap.Height);
				// Samples every seventh row and fifth column; the expected pixels use the same
				// ARGB packing as Color.ToArgb.
				for (int y = 0; y < height; y += 7)
				{
					for (int x = 0; x < width; x += 5)
						Assert.Equal(expected[y * width + x], (uint)bitmap.GetPixel(x, y).ToArgb());
				}
			}
		}

		[Theory]
		[InlineData("photo.webp", 64, 48)]     // VP8 frame header
		[InlineData("lossless.webp", 40, 30)]  // VP8L header
		[InlineData("anim.webp", 32, 24)]      // VP8X canvas
		public void GetDimensions_ReportsTheCanvasSize(string name, int width, int height)
		{
			int w, h;
			// Reads the size from the raw bytes; the three fixtures cover the VP8, VP8L and VP8X
			// headers.
			WebPDecoder.GetDimensions(File.ReadAllBytes(WebPTools.Fixture(name)), out w, out h);

			Assert.Equal(width, w);
			Assert.Equal(height, h);
		}

		[Fact]
		public void ReadMetadata_ReadsTheExifChunk()
		{
			// exif.webp carries Make "Evv" and Orientation 6 in IFD0, and ExposureTime 1/250 in the
			// Exif sub-IFD.
			WebPMetadata metadata = WebPDecoder.ReadMetadata(WebPTools.Fixture("exif.webp"));

			Assert.True(metadata.HasExif);
			Assert.Equal(6, metadata.Orientation);
			Assert.Equal("Evv", metadata.FindTag(ExifDirectory.Image, 0x010F).Value);
			ExifTag exposure = metadata.FindTag(ExifDirectory.Photo, 0x829A);
			Assert.Equal(ExifType.Rational, exposure.Type);
			Assert.Equal("ExposureTime", exposure.Name);

			// Loading with the orientation applied turns the 40x30 image upright.
			using (Bitmap bitmap = WebPBitmap.Load(WebPTools.Fixture("exif.webp"), true))
				Assert.Equal(new Size(30, 40), bitmap.Size);
		}

		[Fact]
		public void Decode_TruncatedFile_Throws()
		{
			byte[] data = File.ReadAllBytes(WebPTools.Fixture("photo.webp"));
			// With half the file removed, the decoder must throw instead of returning a partial
			// image.
			Array.Resize(ref data, data.Length / 2);

			Assert.Throws<InvalidOperationException>(() => WebPDecoder.Decode(data));
		}

		[Fact]
		public void Decode_WrongSignature_Throws()
		{
			byte[] data = File.ReadAllBytes(WebPTools.Fixture("photo.webp"));
			// In the RIFF header, bytes 0–3 hold "RIFF" and bytes 4–7 the size, so byte 8 starts
			// the "WEBP" form type.
			data[8] = (byte)'X'; // WEBP -> XEBP

			Assert.Throws<InvalidOperationException>(() => WebPDecoder.Decode(data));
		}
	}
}

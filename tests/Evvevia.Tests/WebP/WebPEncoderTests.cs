/*
 * Checks WebPEncoder output with the dwebp and webpmux tools and with this library's decoder.
 * Lossy stills must stay above 30 dB and keep alpha exactly, and lossless stills and animations
 * must come back unchanged. An animation must convert to a GIF, and oversized or mismatched input
 * must be rejected with ArgumentException; temporary files are removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WebPSharp.Core;
using Xunit;

namespace Evvevia.Tests.WebP
{
	public class WebPEncoderTests
	{
		/// <summary>Writes the bytes to a temporary .webp and decodes it with dwebp.</summary>
		private static uint[] DwebpBytes(byte[] webp, out int width, out int height)
		{
			string path = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(path, webp);
				return WebPTools.Dwebp(path, out width, out height);
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>PSNR over the colour channels of the pixels whose source alpha is at least half.</summary>
		private static double Psnr(uint[] expected, uint[] actual)
		{
			double sum = 0;
			int count = 0;
			for (int i = 0; i < expected.Length; i++)
			{
				// Pixels the source shows at less than half opacity are left out of the measure.
				if ((expected[i] >> 24) < 128)
					continue;
				// Shifts 0, 8 and 16 take blue, green and red from the ARGB value; alpha is not
				// measured here.
				for (int shift = 0; shift < 24; shift += 8)
				{
					int d = (int)((expected[i] >> shift) & 0xFF) - (int)((actual[i] >> shift) & 0xFF);
					sum += d * d;
					count++;
				}
			}
			// Each channel counts once: one opaque pixel off by 1 in all three channels gives sum
			// 3, count 3 and 10·log10(65025) ≈ 48.1 dB; a perfect match returns infinity instead
			// of dividing by zero.
			return sum == 0 ? double.PositiveInfinity : 10 * Math.Log10(255.0 * 255.0 * count / sum);
		}

		/// <summary>Encodes lossily with the defaults and checks dwebp's and this decoder's view of it.</summary>
		private static uint[] AssertLossyRoundTrip(string fixture)
		{
			using (Bitmap source = WebPBitmap.Load(WebPTools.Fixture(fixture)))
			{
				// The source pixels are read before encoding, so the PSNR compares dwebp's decode
				// with the input given to the encoder.
				uint[] input = WebPEncoder.ReadPixels(source);

				byte[] webp = WebPEncoder.Encode(source);

				int width, height;
				uint[] reference = DwebpBytes(webp, out width, out height);
				Assert.Equal(source.Size, new Size(width, height));
				double psnr = Psnr(input, reference);
				Assert.True(psnr >= 30, "PSNR " + psnr);
				// This decoder may differ from dwebp by 2 per channel; the dwebp pixels are
				// returned for the callers' own checks.
				WebPTools.AssertPixels(reference, WebPDecoder.Decode(webp).Pixels, 2);
				return reference;
			}
		}

		[Fact]
		public void Encode_LossyPhoto_DwebpDecodesItAbove30Db()
		{
			// photo-rose.webp: a 64x48 crop of a photograph, stored losslessly.
			uint[] reference = AssertLossyRoundTrip("photo-rose.webp");
			// The opaque source must come back with every alpha byte at 0xFF.
			Assert.All(reference, p => Assert.Equal(0xFFu, p >> 24));
		}

		[Fact]
		public void Encode_LossyWithAlpha_KeepsTheAlphaPlaneExactly()
		{
			uint[] reference = AssertLossyRoundTrip("alpha.webp");
			using (Bitmap source = WebPBitmap.Load(WebPTools.Fixture("alpha.webp")))
				Assert.Equal(WebPEncoder.ReadPixels(source).Select(p => p >> 24), reference.Select(p => p >> 24));
		}

		[Fact]
		public void Save_Lossless_DecodesToExactlyTheInput()
		{
			string path = Path.GetTempFileName();
			try
			{
				using (Bitmap source = WebPBitmap.Load(WebPTools.Fixture("alpha-lossless.webp")))
				{
					uint[] input = WebPEncoder.ReadPixels(source);

					WebPEncoder.Save(source, path, WebPEncoderOptions.LosslessDefault());

					int width, height;
					WebPTools.AssertPixels(input, WebPTools.Dwebp(path, out width, out height), 0);
					WebPImage decoded = WebPDecoder.Decode(path);
					Assert.True(decoded.IsLossless);
					WebPTools.AssertPixels(input, decoded.Pixels, 0);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void EncodeAnimation_ThreeFrames_WebpmuxListsThemAndDecodeAnimationReadsThemBack()
		{
			Bitmap[] bitmaps = Enumerable.Range(1, 3).Select(i => WebPBitmap.Load(WebPTools.Fixture("f" + i + ".webp"))).ToArray();
			string path = Path.GetTempFileName();
			try
			{
				// Frame i gets a duration of 100 × (i + 1) ms, so 100, 200 and 300.
				List<WebPEncoderFrame> frames = bitmaps.Select((b, i) => new WebPEncoderFrame(b, 100 * (i + 1))).ToList();

				WebPEncoderOptions options = WebPEncoderOptions.LosslessDefault();
				options.LoopCount = 3;
				byte[] webp = WebPEncoder.EncodeAnimation(frames, options);

				File.WriteAllBytes(path, webp);
				// webpmux must count three frames, and the decoder must read back the loop count,
				// the durations and exact pixels.
				Assert.Contains("Number of frames: 3", WebPTools.Run("webpmux", "-info \"" + path + "\""));
				WebPAnimation animation = WebPDecoder.DecodeAnimation(webp);
				Assert.Equal(3, animation.LoopCount);
				Assert.Equal(new[] { 100, 200, 300 }, animation.Frames.Select(f => f.DurationMs));
				for (int i = 0; i < 3; i++)
					WebPTools.AssertPixels(WebPEncoder.ReadPixels(bitmaps[i]), animation.Frames[i].Pixels, 0);
			}
			finally
			{
				File.Delete(path);
				foreach (Bitmap bitmap in bitmaps)
					bitmap.Dispose();
			}
		}

		[Fact]
		public void ToAnimatedBitmap_GivesAGifWithTheFrames()
		{
			WebPAnimation animation = WebPDecoder.DecodeAnimation(WebPTools.Fixture("anim.webp"));

			using (Bitmap gif = WebPBitmap.ToAnimatedBitmap(animation))
			{
				Assert.Equal(ImageFormat.Gif.Guid, gif.RawFormat.Guid);
				Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
				for (int i = 0; i < 3; i++)
				{
					gif.SelectActiveFrame(FrameDimension.Time, i);
					// The moving yellow square's top-left corner, over the blue background.
					int x = 2 + 8 * i, y = 2 + 4 * i;
					Assert.Equal(Color.Yellow.ToArgb(), gif.GetPixel(x, y).ToArgb());
					Assert.Equal(animation.Frames[i].Pixels[y * 32 + x], (uint)gif.GetPixel(x, y).ToArgb());
				}
			}
		}

		[Fact]
		public void Encode_LosslessWiderThanVp8LAllows_Throws()
		{
			// One pixel wider than 16384, the largest width the 14-bit VP8L size field can hold.
			using (Bitmap wide = new Bitmap(16385, 1))
				Assert.Throws<ArgumentException>(() => WebPEncoder.Encode(wide, WebPEncoderOptions.LosslessDefault()));
		}

		[Fact]
		public void EncodeAnimation_FramesOfDifferentSizes_Throws()
		{
			using (Bitmap a = new Bitmap(8, 8))
			using (Bitmap b = new Bitmap(8, 9))
			{
				WebPEncoderFrame[] frames = { new WebPEncoderFrame(a, 100), new WebPEncoderFrame(b, 100) };
				// Frames of 8×8 and 8×9 cannot share one canvas, so the encoder must reject them.
				Assert.Throws<ArgumentException>(() => WebPEncoder.EncodeAnimation(frames, new WebPEncoderOptions()));
			}
		}
	}
}

using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using AvifSharp.Core;
using Evvevia.Imaging;
using Evvevia.Imaging.Exceptions;
using Evvevia.Imaging.Format;
using HeifSharp.Core.Metadata;
using Xunit;

namespace Evvevia.Tests.Avif
{
	// These decode through AvifDecoder, whose static frame probe the decoder tests set, so they
	// run apart from the other tests.
	[CollectionDefinition("AvifEncoder", DisableParallelization = true)]
	public class AvifEncoderCollection
	{
	}

	// Files from AvifEncoder are checked with the reference decoder (avifdec, libavif over libaom)
	// and read back with this project's decoder. enc_exif.jpg is a 20x12 JPEG whose Exif holds
	// Make "Evvevia Cam" and DateTimeOriginal 2024:01:02 03:04:05.
	[Collection("AvifEncoder")]
	public class AvifEncoderTests
	{
		// Smooth gradients and waves with a little noise, like a small photo; with alpha, a ramp
		// from transparent on the left to opaque.
		private static Bitmap Photo(int width, int height, bool alpha)
		{
			var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			var random = new Random(1);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int r = (int)(128 + 100 * Math.Sin(x * 0.13) * Math.Cos(y * 0.07));
					int g = (x * 255 / (width - 1) + y) / 2;
					int b = Math.Max(0, Math.Min(255, (int)(128 + 90 * Math.Sin((x + y) * 0.05)) + random.Next(-6, 7)));
					int a = alpha ? Math.Min(255, x * 400 / width) : 255;
					bitmap.SetPixel(x, y, Color.FromArgb(a, r, g, b));
				}
			}
			return bitmap;
		}

		// The reference decoder's 8-bit RGBA output of an AVIF file.
		private static Bitmap Avifdec(byte[] avif)
		{
			string input = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avif");
			string output = Path.ChangeExtension(input, ".png");
			try
			{
				File.WriteAllBytes(input, avif);
				WebP.WebPTools.Run("avifdec", "-d 8 " + input + " " + output);
				return new Bitmap(new MemoryStream(File.ReadAllBytes(output)));
			}
			finally
			{
				File.Delete(input);
				File.Delete(output);
			}
		}

		// PSNR over the four channels, or the largest difference in any channel.
		private static double Psnr(Bitmap expected, Bitmap actual, out int largest)
		{
			Assert.Equal(expected.Size, actual.Size);
			double squared = 0;
			largest = 0;
			for (int y = 0; y < expected.Height; y++)
			{
				for (int x = 0; x < expected.Width; x++)
				{
					Color e = expected.GetPixel(x, y), a = actual.GetPixel(x, y);
					foreach (int d in new[] { e.R - a.R, e.G - a.G, e.B - a.B, e.A - a.A })
					{
						squared += d * d;
						largest = Math.Max(largest, Math.Abs(d));
					}
				}
			}
			return squared == 0 ? double.PositiveInfinity : 10 * Math.Log10(255.0 * 255 * 4 * expected.Width * expected.Height / squared);
		}

		[Theory]
		[InlineData(48, 32, false)]
		[InlineData(37, 23, true)]
		public void Encode_LossyPhotoDecodesInAvifdecAndHere(int width, int height, bool alpha)
		{
			using (Bitmap photo = Photo(width, height, alpha))
			{
				byte[] avif = AvifEncoder.Encode(photo, 75);

				using (Bitmap reference = Avifdec(avif))
				using (Bitmap ours = AvifBitmap.ToBitmap(AvifDecoder.Decode(avif)))
				{
					int largest;
					double psnr = Psnr(photo, reference, out largest);
					Assert.True(psnr >= 30, "PSNR " + psnr);
					// As for avifenc's files, this project's decoder is within 2 levels of avifdec.
					Psnr(reference, ours, out largest);
					Assert.True(largest <= 2, "largest difference " + largest);
				}
				Assert.Equal(alpha, AvifDecoder.ReadInfo(avif).HasAlpha);
			}
		}

		[Fact]
		public void Encode_Quality100IsLossless()
		{
			using (Bitmap photo = Photo(37, 23, true))
			{
				byte[] avif = AvifEncoder.Encode(photo, 100);

				using (Bitmap reference = Avifdec(avif))
				using (Bitmap ours = AvifBitmap.ToBitmap(AvifDecoder.Decode(avif)))
				{
					int largest;
					Psnr(photo, reference, out largest);
					Assert.Equal(0, largest);
					Psnr(photo, ours, out largest);
					Assert.Equal(0, largest);
				}
				Assert.True(AvifDecoder.ReadInfo(avif).Lossless);
			}
		}

		[Fact]
		public void Encode_CarriesTheBitmapsExif()
		{
			using (Bitmap photo = new Bitmap(Path.Combine("Fixtures", "Avif", "enc_exif.jpg")))
			{
				byte[] avif = AvifEncoder.Encode(photo, 75);

				var metadata = AvifDecoder.ReadMetadata(avif);
				Assert.True(metadata.HasExif);
				Assert.Equal("Evvevia Cam", metadata.ExifTags.Single(t => t.Directory == ExifDirectory.Image && t.Id == 0x010F).Value);
				Assert.Equal("2024:01:02 03:04:05", metadata.ExifTags.Single(t => t.Directory == ExifDirectory.Photo && t.Id == 0x9003).Value);

				string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".avif");
				try
				{
					File.WriteAllBytes(file, avif);
					Assert.Contains("Exif Metadata  : Present", WebP.WebPTools.Run("avifdec", "--info " + file));
				}
				finally
				{
					File.Delete(file);
				}
			}
		}

		[Fact]
		public void AvifFormat_SaveWritesWhatLoadReads()
		{
			using (Bitmap photo = Photo(32, 24, false))
			using (var stream = new MemoryStream())
			{
				AVIFFormat.Save(stream, photo, BitDepth.Bits8, 80);

				Assert.True(AVIFFormat.IsAvif(stream.ToArray()));
				using (Bitmap loaded = (Bitmap)AVIFFormat.Load(new MemoryStream(stream.ToArray())))
				{
					int largest;
					Assert.True(Psnr(photo, loaded, out largest) >= 30);
				}
			}
		}

		[Fact]
		public void AvifFormat_WrapsFailuresAsImageFormatException()
		{
			byte[] notAvif = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'a', (byte)'v', (byte)'i', (byte)'f', 0, 0, 0, 0 };
			Assert.False(AVIFFormat.IsAvif(null));
			Assert.False(AVIFFormat.IsAvif(new byte[] { 1, 2, 3 }));
			Assert.Throws<ImageFormatException>(() => AVIFFormat.Load(notAvif));
			Assert.Throws<ArgumentNullException>(() => AVIFFormat.Load((byte[])null));

			// A failed encode leaves the stream untouched.
			Bitmap disposed = Photo(8, 8, false);
			disposed.Dispose();
			using (var stream = new MemoryStream())
			{
				Assert.Throws<ImageFormatException>(() => AVIFFormat.Save(stream, disposed, BitDepth.Bits8, 80));
				Assert.Equal(0, stream.Length);
			}
		}
	}
}

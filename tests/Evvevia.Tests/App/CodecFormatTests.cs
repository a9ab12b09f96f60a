using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Evvevia.Imaging;
using AvifSharp.Core;
using Evvevia.Imaging.Format;
using Evvevia.Windows.Forms;
using HeifSharp.Core;
using WebPSharp.Core;
using Xunit;
using static Evvevia.Tests.App.AppTestSupport;

namespace Evvevia.Tests.App
{
	/// <summary>
	/// Photos in the codecs' formats go through the processing job like any other, and with the
	/// output format that keeps the input's format they are written back in their own format.
	/// </summary>
	[Collection("WinForms")]
	public class CodecFormatTests : IDisposable
	{
		/// <summary>
		/// Each test gets its own folder, deleted with everything in it by Dispose.
		/// </summary>
		private readonly string folder = NewFolder();

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private Size ProcessAtHalfSize(string photo)
		{
			ProcessSettings settings = new ProcessSettings
			{
				DestinationFolder = Path.Combine(folder, "out"),
				OutputFormat = OutputFormat.SameAsOrignal,
				ResizeSettings = new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage, PercentWidth = 50, PercentHeight = 50 }
			};
			// The overwrite policy belongs to Processor rather than to one run, so it is set
			// before every call. Otherwise whatever an earlier test left there applies.
			Processor.OverwritePolicyToApplyToAll = OverwritePolicy.Overwrite;
			// Neither the original size nor the resolution is passed, so half size has to come
			// from the file itself.
			Processor.ApplyProcessing(photo, Size.Empty, settings, SizeF.Empty, new FileInfo(photo).Length, 1, 1, null, false);
			OperationResult result = Processor.LastPhotoOperationResult;
			Assert.True(result.IsSuccessful, result.FailStr);
			// With the output format that keeps the input's format, the name and extension stay
			// those of the input.
			Assert.Equal(Path.Combine(folder, "out", Path.GetFileName(photo)), result.NewFileName);
			return result.NewSize;
		}

		[Fact]
		public void WebPPhoto_IsResizedAndWrittenBackAsWebP()
		{
			string photo = Path.Combine(folder, "photo.webp");
			using (Bitmap source = new Bitmap(WritePhoto(folder, "photo.png", 40, 20, ImageFormat.Png)))
			{
				WebPEncoder.Save(source, photo);
			}

			Assert.Equal(new Size(20, 10), ProcessAtHalfSize(photo));
			WebPImage written = WebPDecoder.Decode(Path.Combine(folder, "out", "photo.webp"));
			Assert.Equal(20, written.Width);
			Assert.Equal(10, written.Height);
		}

		[Fact]
		public void HeifPhoto_IsResizedAndWrittenBackAsHeif()
		{
			string photo = Path.Combine(folder, "photo.heic");
			File.Copy(Evvevia.Tests.Heif.HeifDecoderTests.Fixture("photo.heic"), photo);
			HeifImageInfo original = HeifDecoder.ReadInfo(photo);

			Size written = ProcessAtHalfSize(photo);

			HeifImage back = HeifDecoder.Decode(Path.Combine(folder, "out", "photo.heic"));
			// Integer division, so an odd side is expected rounded down. A width of 41 would be
			// expected as 20.
			Assert.Equal(new Size(original.Width / 2, original.Height / 2), written);
			Assert.Equal(written, new Size(back.Width, back.Height));
		}

		[Fact]
		public void AvifPhoto_IsResizedAndWrittenBackAsAvif()
		{
			string photo = Path.Combine(folder, "photo.avif");
			using (Bitmap source = new Bitmap(WritePhoto(folder, "photo.png", 40, 20, ImageFormat.Png)))
			using (FileStream stream = File.Create(photo))
			{
				AVIFFormat.Save(stream, source, BitDepth.Bits8, 75);
			}

			Assert.Equal(new Size(20, 10), ProcessAtHalfSize(photo));
			AvifImage written = AvifDecoder.Decode(File.ReadAllBytes(Path.Combine(folder, "out", "photo.avif")));
			Assert.Equal(20, written.Width);
			Assert.Equal(10, written.Height);
		}

		/// <summary>
		/// Photos stored turned (EXIF orientation 6, AVIF or HEIF irot) come out and show in the progress
		/// dialog as they are shown: upright.
		/// </summary>
		[Theory]
		[InlineData("App", "turned.jpg", 10, 20)]
		[InlineData("WebP", "exif.webp", 15, 20)]
		[InlineData("Avif", "exif.avif", 8, 16)]
		[InlineData("Heif", "exif.heic", 20, 24)]
		[InlineData("Heif", "turned.heic", 20, 24)]
		public void TurnedPhoto_IsWrittenAndThumbnailedUpright(string fixtures, string name, int width, int height)
		{
			string photo = Path.Combine(folder, name);
			File.Copy(Path.Combine("Fixtures", fixtures, name), photo);

			// The expected width and height are half of the photo as shown upright, not as stored.
			Assert.Equal(new Size(width, height), ProcessAtHalfSize(photo));
			using (Image thumbnail = ThumbnailExtractor.FromFile(photo, new Size(100, 100), UseEmbeddedThumbnails.Auto, true, false))
			{
				// Taller than wide shows the thumbnail was turned upright too.
				Assert.True(thumbnail.Height > thumbnail.Width);
			}
		}
	}
}

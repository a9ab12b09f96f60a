using System;
using System.Drawing;
using System.IO;
using System.Text;
using HeifSharp.Core;
using HeifSharp.Core.Container;
using HeifSharp.Core.Metadata;
using Evvevia.Tests.WebP;
using Xunit;

namespace Evvevia.Tests.Heif
{
	public class HeifDecoderTests
	{
		internal static string Fixture(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", "Heif", name);
		}

		// Decodes a file with the reference decoder, heif-convert, into a file of the given type.
		internal static byte[] ReferenceDecode(string heic, string extension)
		{
			string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
			WebPTools.Run("heif-convert", "\"" + heic + "\" \"" + output + "\"");
			Assert.True(File.Exists(output), "heif-convert did not decode " + heic);
			byte[] bytes = File.ReadAllBytes(output);
			File.Delete(output);
			return bytes;
		}

		internal static Bitmap ReferenceDecode(string heic)
		{
			return new Bitmap(new MemoryStream(ReferenceDecode(heic, ".png")));
		}

		// PSNR over B, G, R and A of a decoded image against a bitmap of the same size.
		internal static double Psnr(HeifImage image, Bitmap reference)
		{
			Assert.Equal(reference.Width, image.Width);
			Assert.Equal(reference.Height, image.Height);
			double squares = 0;
			for (int y = 0; y < image.Height; y++)
			{
				for (int x = 0; x < image.Width; x++)
				{
					Color colour = reference.GetPixel(x, y);
					int offset = y * image.Stride + x * 4;
					int[] differences =
					{
						image.Pixels[offset] - colour.B, image.Pixels[offset + 1] - colour.G,
						image.Pixels[offset + 2] - colour.R, image.Pixels[offset + 3] - colour.A
					};
					foreach (int difference in differences)
						squares += difference * difference;
				}
			}
			double mse = squares / (4.0 * image.Width * image.Height);
			return mse == 0 ? 99 : 10 * Math.Log10(255.0 * 255.0 / mse);
		}

		[Theory]
		[InlineData("photo.heic")]   // 96x80, 8-bit 4:2:0, deblocking and SAO, CTB rows in wavefronts
		[InlineData("odd.heic")]     // 61x37, a 1x1 grid cutting a 64x64 tile
		[InlineData("narrow.heic")]  // 40x200, narrower than one 64-pixel tile
		[InlineData("alpha.heic")]   // with a monochrome alpha item
		[InlineData("tenbit.heic")]  // 10-bit (Main 10)
		[InlineData("exif.heic")]    // with Exif and XMP items
		public void Decode_MatchesTheReferenceDecoder(string name)
		{
			string path = Fixture(name);

			HeifImage image = HeifDecoder.Decode(path);

			using (Bitmap reference = ReferenceDecode(path))
				Assert.True(Psnr(image, reference) >= 40, name);
			Assert.Equal(name == "alpha.heic", image.HasAlpha);
			Assert.Equal(HeifDecoder.Decode(File.ReadAllBytes(path)).Pixels, image.Pixels);
		}

		[Fact]
		public void Decode_FiltersEachSliceByItsOwnHeader()
		{
			string path = Fixture("slices.heic");

			HeifImage image = HeifDecoder.Decode(path);

			// No filter may reach across the slice edges, the rows 16, 32 and 48.
			using (Bitmap reference = ReferenceDecode(path))
			{
				for (int y = 0; y < image.Height; y++)
				{
					for (int x = 0; x < image.Width; x++)
					{
						Color colour = reference.GetPixel(x, y);
						int offset = y * image.Stride + x * 4;
						int[] differences = { image.Pixels[offset] - colour.B, image.Pixels[offset + 1] - colour.G, image.Pixels[offset + 2] - colour.R };
						foreach (int difference in differences)
							Assert.True(Math.Abs(difference) <= 1, "pixel " + x + "," + y + " is off by " + difference);
					}
				}
			}
		}

		[Fact]
		public void Load_GivesTheDecodedPixelsAndTheExifAndXmpToAttach()
		{
			string path = Fixture("exif.heic");

			using (Bitmap bitmap = HeifBitmap.Load(path))
			{
				HeifImage image = HeifDecoder.Decode(path);
				Assert.Equal(48, bitmap.Width);
				Assert.Equal(40, bitmap.Height);
				int offset = 17 * image.Stride + 23 * 4;
				Assert.Equal(Color.FromArgb(255, image.Pixels[offset + 2], image.Pixels[offset + 1], image.Pixels[offset]), bitmap.GetPixel(23, 17));
				// libgdiplus (Mono) keeps no property items on a bitmap made in memory, so the Exif
				// and XMP are checked in what the decoder returns for Load to attach.
				Assert.Equal("Evvtest", image.Metadata.FindTag(ExifDirectory.Image, 0x010F).Value);
				Assert.Contains("Hello", Encoding.UTF8.GetString(image.Metadata.XmpData));
			}
		}

		[Fact]
		public void IsHeif_AcceptsHeifBrandsOnlyAndReadsALongFileTypeBoxFromItsStart()
		{
			byte[] heic = File.ReadAllBytes(Fixture("photo.heic"));
			Assert.True(HeifDecoder.IsHeif(heic));
			Assert.True(HeifDecoder.IsHeif(Fixture("photo.heic")));

			// An 'ftyp' of 96 bytes: the path overload sees only its first 64.
			var box = new MemoryStream();
			box.Write(new byte[] { 0, 0, 0, 96 }, 0, 4);
			box.Write(Encoding.ASCII.GetBytes("ftypheic\0\0\0\0"), 0, 12);
			for (int i = 0; i < 20; i++)
				box.Write(Encoding.ASCII.GetBytes("mif1"), 0, 4);
			string path = Path.GetTempFileName();
			File.WriteAllBytes(path, box.ToArray());
			Assert.True(HeifDecoder.IsHeif(path));
			File.Delete(path);

			// An AVIF file lists the shared brands too, and is still not HEIF.
			byte[] avif = Encoding.ASCII.GetBytes("\0\0\0\x18" + "ftypavif\0\0\0\0mif1miaf");
			Assert.False(HeifDecoder.IsHeif(avif));
			Assert.False(HeifDecoder.IsHeif(Encoding.ASCII.GetBytes("\x89PNG\r\n\x1a\n\0\0\0\rIHDR")));
			Assert.False(HeifDecoder.IsHeif(Encoding.ASCII.GetBytes("\0\0\0\x30" + "ftypheic")));
		}

		[Fact]
		public void ReadInfo_ReportsWhatEachFileHolds()
		{
			HeifImageInfo odd = HeifDecoder.ReadInfo(Fixture("odd.heic"));
			Assert.Equal(61, odd.Width);
			Assert.Equal(37, odd.Height);
			Assert.True(odd.IsGrid);
			Assert.Equal(64, odd.TileWidth);
			Assert.Equal(8, odd.BitDepth);
			Assert.Equal(1, odd.ChromaFormat);
			Assert.False(odd.HasAlpha || odd.HasExif || odd.HasXmp);

			Assert.Equal(10, HeifDecoder.ReadInfo(Fixture("tenbit.heic")).BitDepth);

			HeifImageInfo alpha = HeifDecoder.ReadInfo(File.ReadAllBytes(Fixture("alpha.heic")));
			Assert.True(alpha.HasAlpha);
			Assert.False(alpha.AlphaPremultiplied);
			// 'prem' points from the colour image to its alpha.
			Assert.True(HeifDecoder.ReadInfo(Fixture("prem.heic")).AlphaPremultiplied);

			HeifImageInfo exif = HeifDecoder.ReadInfo(Fixture("exif.heic"));
			Assert.True(exif.HasExif && exif.HasXmp);
			Assert.Equal(48, exif.Width);

			Assert.True(HeifDecoder.ReadInfo(Fixture("thumb.heic")).HasThumbnail);
		}

		[Fact]
		public void ReadMetadata_GivesTheExifTagsOfEveryDirectoryAndTheXmp()
		{
			HeifMetadata metadata = HeifDecoder.ReadMetadata(Fixture("exif.heic"));

			Assert.Equal((byte)'M', metadata.ExifData[0]); // TIFF header, without the item's offset
			Assert.Equal("Evvtest", metadata.FindTag(ExifDirectory.Image, 0x010F).Value);
			Assert.Equal(6, metadata.Orientation);
			ExifTag taken = metadata.FindTag(ExifDirectory.Photo, 0x9003);
			Assert.Equal("2024:05:06 07:08:09", taken.Value);
			Assert.Equal("DateTimeOriginal", taken.Name);
			Assert.Contains("Hello", metadata.Xmp);

			HeifMetadata none = HeifDecoder.ReadMetadata(File.ReadAllBytes(Fixture("photo.heic")));
			Assert.False(none.HasExif || none.HasXmp || none.HasIccProfile);
			Assert.Empty(none.ExifTags);
		}

		[Fact]
		public void DecodePlanes_GivesTheReferenceDecodersSamples()
		{
			int width, height;
			byte[] eight = HeifDecoder.DecodePlanes(Fixture("odd.heic"), out width, out height);
			Assert.Equal(61, width);
			Assert.Equal(37, height);
			Assert.Equal(61 * 37 + 2 * 31 * 19, eight.Length);

			// The same planes from heif-convert, after the two header lines of the Y4M file. A
			// stage gone wrong (a filter, say) moves most samples; libheif leaves a few off by one
			// or two from what libde265 itself gives, which this decoder matches exactly.
			byte[] y4m = ReferenceDecode(Fixture("odd.heic"), ".y4m");
			int start = Array.IndexOf(y4m, (byte)'\n', Array.IndexOf(y4m, (byte)'\n') + 1) + 1;
			Assert.Equal(eight.Length, y4m.Length - start);
			int differing = 0;
			for (int i = 0; i < eight.Length; i++)
			{
				Assert.InRange(eight[i] - y4m[start + i], -2, 2);
				if (eight[i] != y4m[start + i])
					differing++;
			}
			Assert.True(differing < eight.Length / 100, differing + " samples differ");

			byte[] tile = HeifDecoder.DecodeTilePlanes(Fixture("odd.heic"), 0, out width, out height);
			Assert.Equal(64, width);
			Assert.Equal(64, height);
			for (int row = 0; row < 37; row++)
				for (int column = 0; column < 61; column++)
					Assert.Equal(tile[row * 64 + column], eight[row * 61 + column]);
			Assert.Throws<HeifFormatException>(() => HeifDecoder.DecodeTilePlanes(Fixture("odd.heic"), 1, out width, out height));

			byte[] ten = HeifDecoder.DecodePlanes(Fixture("tenbit.heic"), out width, out height);
			Assert.Equal((96 * 80 + 2 * 48 * 40) * 2, ten.Length);
			int maximum = 0;
			for (int i = 0; i < ten.Length; i += 2)
				maximum = Math.Max(maximum, ten[i] | (ten[i + 1] << 8));
			Assert.InRange(maximum, 256, 1023);
		}

		[Fact]
		public void DecodeThumbnail_GivesTheSmallPreviewAndNullWithoutOne()
		{
			byte[] file = File.ReadAllBytes(Fixture("thumb.heic"));

			HeifImage thumbnail = HeifDecoder.DecodeThumbnail(file);
			HeifImage primary = HeifDecoder.Decode(file);

			Assert.Equal(32, thumbnail.Width);
			Assert.Equal(26, thumbnail.Height);
			for (int channel = 0; channel < 3; channel++)
				Assert.InRange(Mean(thumbnail, channel) - Mean(primary, channel), -6, 6);
			byte[] plain = File.ReadAllBytes(Fixture("photo.heic"));
			Assert.Null(HeifDecoder.DecodeThumbnail(plain));
			Assert.Null(HeifDecoder.DecodeGainMap(plain));
		}

		private static double Mean(HeifImage image, int channel)
		{
			double sum = 0;
			for (int i = channel; i < image.Pixels.Length; i += 4)
				sum += image.Pixels[i];
			return sum / (image.Width * image.Height);
		}

		[Fact]
		public void Decode_RejectsTruncatedFilesAndMissingItems()
		{
			byte[] file = File.ReadAllBytes(Fixture("photo.heic"));
			int meta = IndexOf(file, "meta");
			int mdat = IndexOf(file, "mdat");

			// Cut inside the 'meta' box, and inside the coded data.
			byte[] inMeta = new byte[meta + 40];
			Array.Copy(file, inMeta, inMeta.Length);
			Assert.Throws<HeifFormatException>(() => HeifDecoder.Decode(inMeta));
			byte[] inData = new byte[mdat + 20];
			Array.Copy(file, inData, inData.Length);
			Assert.Throws<HeifFormatException>(() => HeifDecoder.Decode(inData));

			// A grid whose tile reference names an item the file does not hold.
			byte[] grid = File.ReadAllBytes(Fixture("odd.heic"));
			grid[IndexOf(grid, "dimg") + 9] = 9;
			Assert.Throws<HeifFormatException>(() => HeifDecoder.Decode(grid));
			Assert.Throws<HeifFormatException>(() => HeifDecoder.ReadInfo(grid));
		}

		internal static int IndexOf(byte[] data, string fourCc)
		{
			byte[] pattern = Encoding.ASCII.GetBytes(fourCc);
			for (int i = 0; i + 4 <= data.Length; i++)
				if (data[i] == pattern[0] && data[i + 1] == pattern[1] && data[i + 2] == pattern[2] && data[i + 3] == pattern[3])
					return i;
			return -1;
		}
	}
}

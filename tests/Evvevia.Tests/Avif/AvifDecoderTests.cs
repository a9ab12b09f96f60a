using System;
using System.Drawing;
using System.IO;
using System.Text;
using AvifSharp.Core;
using AvifSharp.Core.Av1;
using HeifSharp.Core.Container;
using HeifSharp.Core.Metadata;
using Xunit;

namespace Evvevia.Tests.Avif
{
	// The .avif fixtures were made by avifenc 0.11 (libaom unless named) from small PNGs and each
	// .png by avifdec -d 8 from the same file: q420/q444 at quantizer 24-32, d10 at 10 bits, alpha
	// with an alpha item beside limited-range colour, prem the same picture premultiplied (-p), odd
	// at 33x17, lossless with -l, exif with --exif (orientation 6, so avifenc added irot 3) and
	// --xmp, grid with -g 2x1, icc with --icc (an ICC colr beside the nclx one); w420 at quantizer
	// 30-40 from ImageMagick's wizard: scaled to 120x160, edge at 20-40 from an 88x56 crop of
	// rose: scaled 4 times, sb128 from a 16-bit gradient at speed 0 with -a sb-size=128, tx64 from
	// a 140x92 crop of rose: at speed 0, s422 with -y 422 from rose: scaled 4 times, and rav1e with
	// -c rav1e at quantizer 35-55 from a 100x140 crop of wizard:.
	public class AvifDecoderTests
	{
		private static string Fixture(string name) => Path.Combine("Fixtures", "Avif", name);

		private static byte[] Bytes(string name) => File.ReadAllBytes(Fixture(name));

		[Theory]
		[InlineData("q420.avif", "q420.png", 2)]
		[InlineData("q444.avif", "q444.png", 2)]
		[InlineData("d10.avif", "d10.png", 2)]
		[InlineData("alpha.avif", "alpha.png", 2)]
		[InlineData("odd.avif", "odd.png", 2)]
		[InlineData("lossless.avif", "lossless.png", 0)]
		[InlineData("exif.avif", "exif.png", 2)]
		[InlineData("grid.avif", "grid.png", 2)]
		[InlineData("icc.avif", "odd.png", 2)]
		public void Decode_GivesThePixelsAvifdecGives(string file, string reference, int tolerance)
		{
			AvifImage image = AvifDecoder.Decode(Bytes(file));

			using (Bitmap actual = AvifBitmap.ToBitmap(image))
			using (Bitmap expected = new Bitmap(Fixture(reference)))
			{
				Assert.Equal(expected.Size, actual.Size);
				for (int y = 0; y < expected.Height; y++)
				{
					for (int x = 0; x < expected.Width; x++)
					{
						Color e = expected.GetPixel(x, y);
						Color a = actual.GetPixel(x, y);
						int difference = Math.Max(Math.Max(Math.Abs(e.R - a.R), Math.Abs(e.G - a.G)),
							Math.Max(Math.Abs(e.B - a.B), Math.Abs(e.A - a.A)));
						Assert.True(difference <= tolerance, file + " at " + x + "," + y + ": expected " + e + ", got " + a);
					}
				}
			}
		}

		// The coded frame must match libaom/dav1d sample for sample; avifdec writes it as y4m.
		// The fixtures above are compared with avifdec's pixels already. w420 (120x160) has 4:2:0 blocks whose smooth neighbours carry the chroma of a pair, edge
		// (88x56) chroma-from-luma blocks whose luma runs past the mode-info grid, sb128 (12 bits)
		// 128x128 blocks, tx64 64x32 transforms, s422 transform blocks past the frame edge, rav1e
		// skipped blocks in the second superblock row and deblocking next to the frame edge.
		[Theory]
		[InlineData("w420.avif")]
		[InlineData("edge.avif")]
		[InlineData("sb128.avif")]
		[InlineData("tx64.avif")]
		[InlineData("s422.avif")]
		[InlineData("rav1e.avif")]
		public void Decode_ReconstructsTheFrameExactly(string file)
		{
			string y4m = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".y4m");
			YuvFrame frame = null;
			try
			{
				WebP.WebPTools.Run("avifdec", Fixture(file) + " " + y4m);
				byte[] expected = File.ReadAllBytes(y4m);
				Av1ImageDecoder.FrameProbe = f => frame = f;
				AvifDecoder.Decode(Bytes(file));

				// The planes follow the "FRAME" line, 16-bit little-endian above 8 bits.
				int position = Array.IndexOf(expected, (byte)'\n');
				position = Array.IndexOf(expected, (byte)'\n', position + 1) + 1;
				int sampleBytes = frame.BitDepth > 8 ? 2 : 1;
				for (int plane = 0; plane < frame.PlaneCount; plane++)
				{
					for (int i = 0; i < frame.Planes[plane].Length; i++, position += sampleBytes)
					{
						int sample = sampleBytes == 1 ? expected[position] : expected[position] | (expected[position + 1] << 8);
						Assert.True(sample == frame.Planes[plane][i], file + " plane " + plane + " at " + (i % frame.PlaneWidth[plane]) + "," + (i / frame.PlaneWidth[plane]) + ": expected " + sample + ", got " + frame.Planes[plane][i]);
					}
				}
			}
			finally
			{
				Av1ImageDecoder.FrameProbe = null;
				File.Delete(y4m);
			}
		}

		// prem was made with -p: the colour is stored multiplied by alpha and the decoder divides
		// it out again. Where alpha is tiny that division magnifies rounding, so the pixels are
		// compared multiplied by alpha.
		[Fact]
		public void Decode_UndoesPremultipliedAlpha()
		{
			AvifImage image = AvifDecoder.Decode(Bytes("prem.avif"));
			Assert.True(image.Info.AlphaPremultiplied);

			using (Bitmap actual = AvifBitmap.ToBitmap(image))
			using (Bitmap expected = new Bitmap(Fixture("prem.png")))
			{
				for (int y = 0; y < expected.Height; y++)
				{
					for (int x = 0; x < expected.Width; x++)
					{
						Color e = expected.GetPixel(x, y);
						Color a = actual.GetPixel(x, y);
						Assert.Equal(e.A, a.A);
						int difference = Math.Max(Math.Max(Math.Abs(e.R - a.R), Math.Abs(e.G - a.G)), Math.Abs(e.B - a.B)) * e.A / 255;
						Assert.True(difference <= 2, "at " + x + "," + y + ": expected " + e + ", got " + a);
					}
				}
			}
		}

		[Fact]
		public void IsAvif_TellsAvifFromOtherFiles()
		{
			byte[] avif = Bytes("q420.avif");
			byte[] head = new byte[32];
			Array.Copy(avif, head, head.Length);
			// A HEIF file lists the shared brands but no AVIF one.
			byte[] heif = { 0, 0, 0, 24, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'h', (byte)'e', (byte)'i', (byte)'c', 0, 0, 0, 0,
				(byte)'m', (byte)'i', (byte)'f', (byte)'1', (byte)'h', (byte)'e', (byte)'i', (byte)'c' };

			Assert.True(AvifDecoder.IsAvif(avif));
			Assert.True(AvifDecoder.IsAvif(head));
			Assert.True(AvifDecoder.IsAvif(Fixture("alpha.avif")));
			Assert.False(AvifDecoder.IsAvif(heif));
			Assert.False(AvifDecoder.IsAvif(Bytes("q420.png")));
			Assert.False(AvifDecoder.IsAvif(Fixture("q420.png")));
		}

		[Fact]
		public void ReadInfo_ReportsWhatEachFileHolds()
		{
			AvifImageInfo d10 = AvifDecoder.ReadInfo(Bytes("d10.avif"));
			Assert.Equal(64, d10.Width);
			Assert.Equal(48, d10.Height);
			Assert.Equal(10, d10.BitDepth);
			Assert.Equal(1, d10.SubsamplingX);
			Assert.Equal(1, d10.SubsamplingY);
			Assert.False(d10.HasAlpha);
			Assert.False(d10.Lossless);

			Assert.Equal(0, AvifDecoder.ReadInfo(Bytes("q444.avif")).SubsamplingX);
			Assert.True(AvifDecoder.ReadInfo(Bytes("alpha.avif")).HasAlpha);

			AvifImageInfo lossless = AvifDecoder.ReadInfo(Bytes("lossless.avif"));
			Assert.True(lossless.Lossless);
			Assert.Equal(0, lossless.MatrixCoefficients);

			AvifImageInfo exif = AvifDecoder.ReadInfo(Fixture("exif.avif"));
			Assert.Equal(33, exif.Width);
			Assert.Equal(17, exif.Height);
			Assert.Equal(270, exif.Rotation);
			Assert.True(exif.HasExif);
			Assert.True(exif.HasXmp);

			AvifImageInfo grid = AvifDecoder.ReadInfo(Bytes("grid.avif"));
			Assert.True(grid.IsGrid);
			Assert.Equal(2, grid.GridColumns);
			Assert.Equal(1, grid.GridRows);
			Assert.Equal(128, grid.Width);

			// The nclx code points count even when an ICC colr comes first.
			AvifImageInfo icc = AvifDecoder.ReadInfo(Bytes("icc.avif"));
			Assert.True(icc.HasIccProfile);
			Assert.Equal(6, icc.MatrixCoefficients);
			Assert.True(icc.FullRange);
		}

		[Fact]
		public void ReadMetadata_GivesExifXmpAndIcc()
		{
			var metadata = AvifDecoder.ReadMetadata(Fixture("exif.avif"));
			Assert.True(metadata.HasExif);
			Assert.Equal((byte)'I', metadata.ExifData[0]);
			Assert.Equal(6, metadata.Orientation);
			Assert.Equal("Evvevia", metadata.FindTag(ExifDirectory.Image, 0x010F).Value);
			Assert.True(metadata.HasXmp);
			Assert.Contains("xmp:Rating=\"3\"", metadata.Xmp);

			Assert.Equal(564, AvifDecoder.ReadMetadata(Bytes("icc.avif")).IccProfile.Length);

			var none = AvifDecoder.ReadMetadata(Bytes("q420.avif"));
			Assert.False(none.HasExif);
			Assert.False(none.HasXmp);
			Assert.Null(none.IccProfile);
			Assert.Empty(none.ExifTags);
		}

		[Fact]
		public void Load_TurnsThePixelsUprightOnRequest()
		{
			using (Bitmap expected = new Bitmap(Fixture("exif.png")))
			using (Bitmap upright = AvifBitmap.Load(Fixture("exif.avif"), true))
			using (Bitmap stored = AvifBitmap.Load(Fixture("exif.avif")))
			{
				// irot 3 is a quarter turn anticlockwise, undone by a quarter turn clockwise: the
				// top-left pixel comes from the bottom-left of the stored picture.
				Assert.Equal(new Size(17, 33), upright.Size);
				Color e = expected.GetPixel(0, 16);
				Color a = upright.GetPixel(0, 0);
				Assert.True(Math.Abs(e.R - a.R) <= 2 && Math.Abs(e.G - a.G) <= 2 && Math.Abs(e.B - a.B) <= 2, "expected " + e + ", got " + a);
				Assert.Equal(new Size(33, 17), stored.Size);
			}
		}

		[Fact]
		public void AttachMetadata_PutsExifAndXmpOnTheBitmap()
		{
			var metadata = AvifDecoder.ReadMetadata(Fixture("exif.avif"));
			// A bitmap read from a file, because libgdiplus takes no property items on one made in
			// memory.
			using (Bitmap bitmap = new Bitmap(Fixture("odd.png")))
			{
				AvifBitmap.AttachMetadata(bitmap, metadata);

				Assert.Equal(6, AvifBitmap.GetOrientation(bitmap));
				Assert.Equal(3, AvifBitmap.GetXmp(bitmap).Rating);
			}
		}

		[Fact]
		public void TagReaders_GiveNoTagForABitmapWithoutOne()
		{
			// libgdiplus throws a plain Exception, not ArgumentException, for a missing tag.
			using (Bitmap bitmap = new Bitmap(4, 4))
			{
				Assert.Equal(1, HeifSharp.Core.HeifBitmap.GetOrientation(bitmap));
				Assert.Null(HeifSharp.Core.HeifBitmap.GetXmpData(bitmap));
				Assert.Equal(1, AvifBitmap.GetOrientation(bitmap));
				Assert.Null(AvifBitmap.GetXmpData(bitmap));
				Assert.Null(AvifBitmap.GetXmp(bitmap));
			}

			using (Bitmap bitmap = new Bitmap(Fixture("odd.png")))
			{
				HeifSharp.Core.HeifBitmap.AttachMetadata(bitmap, HeifSharp.Core.HeifDecoder.ReadMetadata(Evvevia.Tests.Heif.HeifDecoderTests.Fixture("exif.heic")));

				Assert.Equal(6, HeifSharp.Core.HeifBitmap.GetOrientation(bitmap));
				Assert.Contains("Hello", Encoding.UTF8.GetString(HeifSharp.Core.HeifBitmap.GetXmpData(bitmap)));
			}
		}

		private static byte[] Renamed(string file, string box, string name)
		{
			byte[] data = Bytes(file);
			int at = Encoding.ASCII.GetString(data).IndexOf(box, StringComparison.Ordinal);
			Encoding.ASCII.GetBytes(name, 0, 4, data, at);
			return data;
		}

		[Fact]
		public void FrameHeader_ReadsARemovalTimeOnlyForOperatingPointsHoldingTheBaseLayer()
		{
			// Operating point 0 holds layer 0 of both kinds; point 1 holds temporal layer 1 only,
			// so a base-layer frame carries no removal time for it.
			var sequence = new SequenceHeader
			{
				DecoderModelInfoPresent = true, EqualPictureInterval = true, OperatingPointsCount = 2,
				BufferRemovalTimeLength = 10, MaxFrameWidth = 64, MaxFrameHeight = 64
			};
			sequence.OperatingPointIdc[0] = 0x101;
			sequence.OperatingPointIdc[1] = 0x102;
			sequence.DecoderModelPresentForOp[0] = sequence.DecoderModelPresentForOp[1] = true;
			var writer = new AvifSharp.Core.Writing.Av1BitWriter();
			writer.WriteLiteral(0b0_00_1_0_0_1, 7); // not re-shown, key, shown, cdf update, no override, removal times
			writer.WriteLiteral(5, 10); // the removal time of point 0
			writer.WriteBool(true); // render size differs
			writer.WriteLiteral(47, 16);
			writer.WriteLiteral(31, 16);
			writer.WriteLiteral(0, 78); // the rest of the header, to a whole byte
			byte[] bits = writer.ToArray();

			FrameHeader header = FrameHeader.Parse(new Av1BitReader(bits, 0, bits.Length), sequence);

			Assert.Equal(48, header.RenderWidth);
			Assert.Equal(32, header.RenderHeight);
		}

		[Fact]
		public void Decode_RejectsWhatItCannotDecode()
		{
			Assert.Throws<HeifFormatException>(() => AvifDecoder.Decode(Bytes("q420.png")));

			byte[] cut = Bytes("q420.avif");
			Array.Resize(ref cut, cut.Length - 20);
			Assert.Throws<HeifFormatException>(() => AvifDecoder.Decode(cut));

			Assert.Throws<AvifFormatException>(() => AvifDecoder.Decode(Renamed("q420.avif", "ispe", "xspe")));
			Assert.Throws<AvifFormatException>(() => AvifDecoder.Decode(Renamed("q420.avif", "av1C", "xv1C")));

			// The first OBU of the item data gets its forbidden bit set.
			byte[] forbidden = Bytes("q420.avif");
			forbidden[Encoding.ASCII.GetString(forbidden).IndexOf("mdat", StringComparison.Ordinal) + 4] |= 0x80;
			Assert.Throws<Av1FormatException>(() => AvifDecoder.Decode(forbidden));

			// The grid's data opens the item data; two rows of two tiles need four, it names two.
			byte[] grid = Bytes("grid.avif");
			grid[Encoding.ASCII.GetString(grid).IndexOf("mdat", StringComparison.Ordinal) + 6] = 1;
			Assert.Throws<AvifFormatException>(() => AvifDecoder.Decode(grid));
		}
	}
}

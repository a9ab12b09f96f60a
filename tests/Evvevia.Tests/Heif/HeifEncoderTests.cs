/*
 * Round-trips HEIF encoding. Pictures decoded from fixtures or drawn in code are encoded with
 * HeifEncoder, then checked by heif-convert and heif-info, by this library's decoder, and by
 * parsing the container to compare each item's codec configuration with the sequence parameter set
 * it carries. Temporary files are deleted in finally blocks whether or not the checks pass.
 */
using System;
using System.Drawing;
using System.IO;
using HeifSharp.Core;
using HeifSharp.Core.Container;
using HeifSharp.Core.Hevc;
using Evvevia.Tests.WebP;
using Xunit;

namespace Evvevia.Tests.Heif
{
	public class HeifEncoderTests
	{
		// Each source is a photo-like picture decoded from a fixture: plain, with an odd size,
		// with alpha, and with Exif and XMP.
		[Theory]
		[InlineData("photo.heic")]
		[InlineData("odd.heic")]
		[InlineData("alpha.heic")]
		[InlineData("exif.heic")]
		public void Encode_GivesFilesTheReferenceToolsReadAsTheirSource(string name)
		{
			HeifImage source = HeifDecoder.Decode(HeifDecoderTests.Fixture(name));
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".heic");

			HeifEncoder.Encode(source, 50, path);

			try
			{
				HeifImage decoded = HeifDecoder.Decode(path);
				using (Bitmap reference = HeifDecoderTests.ReferenceDecode(path))
				{
					// The first bound measures coding loss against the source; the second, tighter
					// one requires this decoder and heif-convert to agree on the same encoded
					// file.
					Assert.True(HeifDecoderTests.Psnr(source, reference) >= 30, name + " against its source");
					Assert.True(HeifDecoderTests.Psnr(decoded, reference) >= 40, name + " against this decoder");
				}

				string info = WebPTools.Run("heif-info", "\"" + path + "\"");
				// heif-info must report the source size and alpha, and Exif and XMP only for the
				// fixture that has them; the decoded metadata bytes must equal the source's
				// exactly.
				Assert.Contains("image: " + source.Width + "x" + source.Height, info);
				Assert.Contains("alpha channel: " + (source.HasAlpha ? "yes" : "no"), info);
				Assert.Equal(name == "exif.heic", info.Contains("Exif:"));
				Assert.Equal(name == "exif.heic", info.Contains("XMP:"));
				Assert.Equal(source.HasAlpha, decoded.HasAlpha);
				Assert.Equal(source.Metadata.ExifData, decoded.Metadata.ExifData);
				Assert.Equal(source.Metadata.XmpData, decoded.Metadata.XmpData);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void Encode_CodesALargerPictureAsRowBandsInParallel()
		{
			// Smooth colour waves, 640x480: enough samples for level 3, which allows two bands.
			var source = new HeifImage(640, 480);
			for (int y = 0; y < 480; y++)
			{
				for (int x = 0; x < 640; x++)
				{
					// Each channel stays within 128 ± 110, so between 18 and 238, and fits a byte;
					// alpha is fully opaque.
					int offset = y * source.Stride + x * 4;
					source.Pixels[offset] = (byte)(128 + 100 * Math.Sin(x / 23.0 + y / 41.0));
					source.Pixels[offset + 1] = (byte)(128 + 90 * Math.Cos(x / 37.0 - y / 19.0));
					source.Pixels[offset + 2] = (byte)(128 + 110 * Math.Sin((x + y) / 53.0));
					source.Pixels[offset + 3] = 255;
				}
			}
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".heic");

			HeifEncoder.Encode(source, 50, path);

			try
			{
				// More than one tile row shows the picture was split into bands.
				Assert.True(HeifDecoder.ReadInfo(path).TileRows > 1);
				using (Bitmap reference = HeifDecoderTests.ReferenceDecode(path))
					Assert.True(HeifDecoderTests.Psnr(source, reference) >= 30);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void Encode_DeclaresInEachConfigurationTheProfileItsSequenceParameterSetCarries()
		{
			HeifImage source = HeifDecoder.Decode(HeifDecoderTests.Fixture("alpha.heic"));

			// This overload returns the file's bytes, which are parsed in memory without a
			// temporary file.
			HeifFile file = HeifContainer.Parse(HeifEncoder.Encode(source, 50));

			HeifItem colour = file.PrimaryItem;
			HeifItem alpha = file.FindAlphaItem(colour);
			// Main Still Picture for the 4:2:0 colour, the Monochrome range extensions profile
			// for the alpha.
			Check(colour, 3, 0x70000000u, 0xB00000000000ul);
			Check(alpha, 4, 0x08000000u, 0xBFC800000000ul);
		}

		/// <summary>
		/// Compares the profile fields of an item's HEVC configuration with those of the first SPS
		/// parsed from it. Compatibility flag i sits at bit 31 − i, so 0x70000000 sets flags 1, 2
		/// and 3, and 0x08000000 sets flag 4.
		/// </summary>
		private static void Check(HeifItem item, int profile, uint compatibility, ulong constraints)
		{
			HevcCodecConfiguration configuration = item.FindProperty<HevcCodecConfiguration>();
			Assert.Equal(profile, configuration.GeneralProfileIdc);
			Assert.Equal(compatibility, configuration.GeneralProfileCompatibilityFlags);
			Assert.Equal(constraints, configuration.GeneralConstraintIndicatorFlags);
			ProfileTierLevel sps = ParameterSetStore.FromConfiguration(configuration).FirstSps.Ptl;
			Assert.Equal(profile, sps.GeneralProfileIdc);
			for (int i = 0; i < 32; i++)
				Assert.Equal((compatibility >> (31 - i) & 1) != 0, sps.GeneralProfileCompatibility[i]);
		}
	}
}

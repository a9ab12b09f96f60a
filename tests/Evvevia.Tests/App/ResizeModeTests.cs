using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Evvevia.Imaging;
using Xunit;
using static Evvevia.Tests.App.AppTestSupport;

namespace Evvevia.Tests.App
{
	/// <summary>
	/// What each resize mode, unit and preset makes of a 40 x 20 photo at 100 dpi (left half red,
	/// right half blue), through Processor.ApplyProcessing as the processing job calls it.
	/// </summary>
	[Collection("WinForms")]
	public class ResizeModeTests : IDisposable
	{
		private readonly string folder = NewFolder();
		private readonly string photo;

		public ResizeModeTests()
		{
			photo = WritePhoto(folder, "photo.png", 40, 20, ImageFormat.Png);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		private OperationResult Process(ResizeSettings resize, OutputFormat format = OutputFormat.PNG, SizeF? dpi = null)
		{
			ProcessSettings settings = new ProcessSettings { DestinationFolder = Path.Combine(folder, "out"), OutputFormat = format, ResizeSettings = resize };
			// The overwrite policy is shared by Processor, so it is set on every call.
			Processor.OverwritePolicyToApplyToAll = OverwritePolicy.Overwrite;
			// Passes size and resolution the way the photo list does. The default of 100 dpi turns
			// cm and inches into pixels.
			Processor.ApplyProcessing(photo, new Size(40, 20), settings, dpi ?? new SizeF(100, 100), new FileInfo(photo).Length, 1, 1, null, false);
			Assert.True(Processor.LastPhotoOperationResult.IsSuccessful, Processor.LastPhotoOperationResult.FailStr);
			return Processor.LastPhotoOperationResult;
		}

		private static ResizeSettings Pixels(ResizeMode mode, decimal width, decimal height)
		{
			return new ResizeSettings { ResizeMode = mode, MeasurementType = ResizeMeasurement.Pixels, Width = width, Height = height };
		}

		public static IEnumerable<object[]> Sizes()
		{
			// Scale 2.5 fits 40 x 20 inside the box, giving 100 x 50. The photo is enlarged.
			yield return new object[] { "fit inside 100 x 100", Pixels(ResizeMode.Factor, 100, 100), 100, 50 };
			ResizeSettings noEnlarge = Pixels(ResizeMode.Factor, 100, 100);
			noEnlarge.DoNotEnlargeIfSmaller = true;
			yield return new object[] { "do not enlarge", noEnlarge, 40, 20 };
			// 33 % gives a box of 13.2 x 6.6: the scale comes from it, not from the box rounded to 13 x 7.
			yield return new object[] { "percent", new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage, PercentWidth = 33, PercentHeight = 33 }, 13, 7 };
			yield return new object[] { "stretch (older name)", Pixels(ResizeMode.Stretch, 30, 30), 30, 30 };
			// 2.54 cm is 1 inch, which is 100 px at 100 dpi, so the box is 100 x 100.
			yield return new object[] { "centimetres at 100 dpi", new ResizeSettings { MeasurementType = ResizeMeasurement.cm, Width = 2.54m, Height = 2.54m }, 100, 50 };
			ResizeSettings swap = Pixels(ResizeMode.Factor, 10, 40);
			swap.ReverseWidthAndHeightForOrientation = true;
			// The 10 x 40 box becomes 40 x 10 for the landscape photo. Scale 0.5 gives 20 x 10.
			yield return new object[] { "portrait box turned to the landscape photo", swap, 20, 10 };
			yield return new object[] { "fit exact pads to the box", Pixels(ResizeMode.FitExact, 40, 40), 40, 40 };
			// Scale 1.5 covers 30 x 30 as 60 x 30, which is then cut to 30 x 30.
			yield return new object[] { "crop full covers then cuts", Pixels(ResizeMode.CropFull, 30, 30), 30, 30 };
			// Width is cut to 10, and height stays at the photo's 20 since 50 is more than it has.
			yield return new object[] { "crop size cuts without scaling", Pixels(ResizeMode.CropSize, 10, 50), 10, 20 };
			yield return new object[] { "side: largest", new ResizeSettings { ResizeMode = ResizeMode.SideSize, SideType = ResizeBySideType.LargestSide, SideMeasurementType = ResizeMeasurement.Pixels, CustomSide = 80 }, 80, 40 };
			yield return new object[] { "side: percent", new ResizeSettings { ResizeMode = ResizeMode.SideSize, SideMeasurementType = ResizeMeasurement.Percentage, PercentSide = 25 }, 10, 5 };
			// 0.4 inch at 100 dpi is 40 px. The smaller side goes from 20 to 40, so 40 x 20
			// becomes 80 x 40.
			yield return new object[] { "side: smallest in inches", new ResizeSettings { ResizeMode = ResizeMode.SideSize, SideType = ResizeBySideType.SmallestSide, SideMeasurementType = ResizeMeasurement.inches, CustomSide = 0.4m }, 80, 40 };
			// Scale 8 fits 40 x 20 inside 320 x 240.
			yield return new object[] { "preset 320 x 240", new ResizeSettings { PresetType = PresetOptionType.P320x240 }, 320, 160 };
			yield return new object[] { "preset square crops", new ResizeSettings { PresetType = PresetOptionType.Square }, 20, 20 };
			yield return new object[] { "preset square with fit exact pads", new ResizeSettings { ResizeMode = ResizeMode.FitExact, PresetType = PresetOptionType.Square }, 40, 40 };
			// 775 x 387 is 299,925 pixels at about 2:1.
			yield return new object[] { "preset 0.3 MP", new ResizeSettings { PresetType = PresetOptionType.MP0_3 }, 775, 387 };
			yield return new object[] { "preset heading keeps the size", new ResizeSettings { PresetType = PresetOptionType.PortraitHeading }, 40, 20 };
			yield return new object[] { "turned a quarter", new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage, ResizeOption = ResizeOptionType.Rotate90 }, 20, 40 };
		}

		[Theory]
		[MemberData(nameof(Sizes))]
		public void Resize_GivesTheSizeOfItsMode(string name, ResizeSettings resize, int width, int height)
		{
			OperationResult result = Process(resize);

			Assert.Equal(new Size(width, height), result.NewSize);
			using (Image written = Image.FromFile(result.NewFileName))
			{
				// The case name is the message, so a failure says which mode broke.
				Assert.True(new Size(width, height) == written.Size, name);
			}
		}

		[Fact]
		public void Inches_UseThePngsResolutionRoundedToTheNearestWholeNumber()
		{
			// A PNG keeps its resolution per metre, so the fixture's 100 dpi (3937 per metre, from
			// ImageMagick) reads back as 99.9998, as the photo list reads it.
			File.Copy(Path.Combine("Fixtures", "App", "dpi.png"), photo, true);
			SizeF dpi;
			using (Image image = Image.FromFile(photo))
			{
				dpi = new SizeF(image.HorizontalResolution, image.VerticalResolution);
			}
			// Without this, the fixture would not test the rounding at all.
			Assert.True(dpi.Width < 100);

			// 4 inches at 99.9998 dpi is 399.9992 px. Rounding the resolution to 100 gives a 400
			// px box, and 40 x 20 becomes 400 x 200.
			Assert.Equal(new Size(400, 200), Process(new ResizeSettings { MeasurementType = ResizeMeasurement.inches, Width = 4, Height = 4 }, dpi: dpi).NewSize);
			Assert.Equal(new Size(400, 200), Process(new ResizeSettings { ResizeMode = ResizeMode.SideSize, SideType = ResizeBySideType.LargestSide, SideMeasurementType = ResizeMeasurement.inches, CustomSide = 4 }, dpi: dpi).NewSize);
		}

		[Fact]
		public void FitExact_PlacesThePhotoAndPadsWithTheBackColour()
		{
			ResizeSettings resize = Pixels(ResizeMode.FitExact, 40, 40);
			resize.FitAtPosition = AnchorPosition.BottomCenter;
			resize.PaddingBackColor = Color.Lime;

			// At BottomCenter the photo fills rows 20 to 39 of the 40 x 40 output, with red on the
			// left and blue on the right. Rows 0 to 19 are padding.
			using (Bitmap written = new Bitmap(Process(resize).NewFileName))
			{
				Assert.Equal(Color.Lime.ToArgb(), written.GetPixel(5, 5).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), written.GetPixel(5, 30).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), written.GetPixel(35, 30).ToArgb());
			}
		}

		[Fact]
		public void Crops_KeepThePartAtThePositionOrTheCustomSpot()
		{
			// Covering 20 x 20 needs scale 1, so the crop cuts 20 of the 40 columns: the red half
			// on the left, the blue half on the right.
			ResizeSettings left = Pixels(ResizeMode.CropFull, 20, 20);
			left.CropXYPosition = AnchorPosition.MiddleLeft;
			ResizeSettings right = Pixels(ResizeMode.CropFull, 20, 20);
			right.CropXYPosition = AnchorPosition.MiddleRight;
			ResizeSettings spot = Pixels(ResizeMode.CropFull, 10, 10);
			spot.UseCustomCropXYCoordinates = true;
			// A 10 x 10 cut at (25, 5) spans columns 25 to 34, all in the blue half.
			spot.CustomCropXYCoordinates = new Point(25, 5);
			// Crop to size shows no position on the panel: it cuts the middle, whatever crop to
			// fill last set.
			ResizeSettings middle = Pixels(ResizeMode.CropSize, 10, 10);
			middle.CropXYPosition = AnchorPosition.TopLeft;
			middle.UseCustomCropXYCoordinates = true;
			middle.CustomCropXYCoordinates = new Point(25, 5);

			foreach (var crop in new[] { Tuple.Create(left, Color.Red), Tuple.Create(right, Color.Blue), Tuple.Create(spot, Color.Blue) })
			{
				using (Bitmap written = new Bitmap(Process(crop.Item1).NewFileName))
				{
					Assert.Equal(crop.Item2.ToArgb(), written.GetPixel(1, 1).ToArgb());
					Assert.Equal(crop.Item2.ToArgb(), written.GetPixel(written.Width - 2, written.Height - 2).ToArgb());
				}
			}
			using (Bitmap written = new Bitmap(Process(middle).NewFileName))
			{
				// The middle 10 columns are 15 to 24, across the red and blue edge at 20. Column 1
				// is red and column 8 is blue.
				Assert.Equal(Color.Red.ToArgb(), written.GetPixel(1, 5).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), written.GetPixel(8, 5).ToArgb());
			}
		}

		[Fact]
		public void MaximumFileSize_ScalesDownUntilTheFileFits()
		{
			// Under MaxImageSizeBytes, Width holds the byte limit.
			ResizeSettings resize = new ResizeSettings { MeasurementType = ResizeMeasurement.MaxImageSizeBytes, Width = 2000 };

			OperationResult result = Process(resize, OutputFormat.Bitmap);

			Assert.InRange(result.NewFilesizeVal, 1, 2000);
			// Smaller than 40 x 20, but not below half.
			Assert.InRange(result.NewSize.Width, 20, 39);
			// Width stays within one pixel of twice the height, so the 2:1 shape survives the
			// shrinking.
			Assert.InRange(result.NewSize.Width - 2 * result.NewSize.Height, -1, 1);
		}

		[Theory]
		[InlineData(OutputFormat.SameAsOrignal, ".png", new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' })]
		[InlineData(OutputFormat.Bitmap, ".bmp", new byte[] { (byte)'B', (byte)'M' })]
		[InlineData(OutputFormat.JPEG, ".jpg", new byte[] { 0xFF, 0xD8, 0xFF })]
		[InlineData(OutputFormat.Gif, ".gif", new byte[] { (byte)'G', (byte)'I', (byte)'F', (byte)'8' })]
		[InlineData(OutputFormat.Tif, ".tif", new byte[] { (byte)'I', (byte)'I', 42, 0 })]
		public void OutputFormat_WritesThatFormat(OutputFormat format, string extension, byte[] signature)
		{
			// Percentage with its defaults keeps 40 x 20, as the Targa test's length shows.
			OperationResult result = Process(new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage }, format);

			Assert.Equal(Path.Combine(folder, "out", "photo" + extension), result.NewFileName);
			byte[] written = File.ReadAllBytes(result.NewFileName);
			// Each format's leading signature bytes. For TIFF, "II" then 42 marks little-endian.
			Assert.Equal(signature, new ArraySegment<byte>(written, 0, signature.Length));
		}

		[Fact]
		public void Targa_IsUncompressed32BitFromTheTop()
		{
			OperationResult result = Process(new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage }, OutputFormat.Targa);

			byte[] tga = File.ReadAllBytes(result.NewFileName);
			Assert.Equal(".tga", Path.GetExtension(result.NewFileName));
			// An 18-byte header plus 4 bytes for each of the 40 x 20 pixels, with nothing after
			// them: 3218 bytes.
			Assert.Equal(18 + 40 * 20 * 4, tga.Length);
			// No ID field, no colour map, and type 2, which is uncompressed true colour.
			Assert.Equal(new byte[] { 0, 0, 2 }, new ArraySegment<byte>(tga, 0, 3));
			// Width 40 and height 20, little-endian, at 32 bits. 0x28 means 8 alpha bits and a
			// top-left origin.
			Assert.Equal(new byte[] { 40, 0, 20, 0, 32, 0x28 }, new ArraySegment<byte>(tga, 12, 6));
			// Pixels are stored as BGRA. The first one is the top-left red and the last one is the
			// bottom-right blue.
			Assert.Equal(new byte[] { 0, 0, 255, 255 }, new ArraySegment<byte>(tga, 18, 4));
			Assert.Equal(new byte[] { 255, 0, 0, 255 }, new ArraySegment<byte>(tga, tga.Length - 4, 4));
		}
	}
}

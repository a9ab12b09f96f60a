/*
 * Tests the HueSaturation processor on a solid 4×4 bitmap of (200, 20, 20), through both its
 * FSImage and its Bitmap overloads.
 */
using System;
using System.Drawing;
using Evvevia.Imaging;
using Evvevia.Imaging.Processors;
using Xunit;

namespace Evvevia.Tests.Helpers
{
	public class HueSaturationTests
	{
		private static Bitmap Red()
		{
			var bitmap = new Bitmap(4, 4);
			using (var g = Graphics.FromImage(bitmap))
			{
				g.Clear(Color.FromArgb(200, 20, 20));
			}
			return bitmap;
		}

		[Fact]
		public void HueRotation_TurnsRedIntoGreen()
		{
			// A 120-degree turn moves red's hue of about 0 to about 120, leaving green the
			// strongest channel.
			using (Bitmap result = new HueSaturation().ProcessImage(new FSImage(Red()), 120, 255))
			{
				Color pixel = result.GetPixel(2, 2);
				Assert.InRange(pixel.GetHue(), 110f, 130f);
				Assert.True(pixel.G > pixel.R && pixel.G > pixel.B);
			}
		}

		[Fact]
		public void ZeroSaturation_GivesGrey_AndDisposesTheInput()
		{
			Bitmap input = Red();
			using (Bitmap result = new HueSaturation().ProcessImage(input, 0, 0))
			{
				Color pixel = result.GetPixel(1, 1);
				Assert.InRange(Math.Abs(pixel.R - pixel.G) + Math.Abs(pixel.G - pixel.B), 0, 2);
				Assert.Equal(4, result.Width);
			}
			// ProcessImage has disposed the input, so reading from it throws.
			Assert.Throws<ArgumentException>(() => input.GetPixel(0, 0));
		}
	}
}

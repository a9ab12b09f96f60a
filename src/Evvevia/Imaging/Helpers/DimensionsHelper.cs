using System;

namespace Evvevia.Imaging.Helpers
{
	/// <summary>
	/// Converts a size between pixels and centimetres, inches or millimetres at a given DPI.
	/// </summary>
	public static class DimensionsHelper
	{
		private const decimal CmPerInch = 2.54m;
		private const decimal MmPerInch = 25.4m;

		/// <summary>Pixels to centimetres, rounded to two decimals.</summary>
		public static decimal PixelsToCmUsingDPI(int pixels, int dpi)
		{
			return Math.Round(pixels * CmPerInch / dpi, 2);
		}

		/// <summary>Pixels to inches, rounded to two decimals.</summary>
		public static decimal PixelsToInchesUsingDPI(int pixels, int dpi)
		{
			return Math.Round((decimal)pixels / dpi, 2);
		}

		/// <summary>Pixels to millimetres, rounded to two decimals.</summary>
		public static decimal PixelsToMmUsingDPI(int pixels, int dpi)
		{
			return Math.Round(pixels * MmPerInch / dpi, 2);
		}

		/// <summary>
		/// A value in <paramref name="unit"/> to whole pixels at <paramref name="dpi"/>. Pixels, and
		/// units that are not lengths, are taken as they are.
		/// </summary>
		public static int ConvertMeasurementValueToPixels(decimal value, int dpi, ResizeMeasurement unit)
		{
			switch (unit)
			{
				case ResizeMeasurement.cm:
					value = value / CmPerInch * dpi;
					break;
				case ResizeMeasurement.inches:
					value = value * dpi;
					break;
				case ResizeMeasurement.mm:
					value = value / MmPerInch * dpi;
					break;
			}
			return (int)Math.Round(value, MidpointRounding.AwayFromZero);
		}
	}
}

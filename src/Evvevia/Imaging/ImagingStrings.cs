namespace Evvevia.Imaging
{
	/// <summary>
	/// The messages of the image processors.
	/// </summary>
	internal static class ImagingStrings
	{
		internal static string ErrorApplyHueSaturation
		{
			get { return "The hue and saturation could not be applied to the image."; }
		}
	}
}

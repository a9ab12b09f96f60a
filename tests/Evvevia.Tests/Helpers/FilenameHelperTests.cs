using System;
using System.IO;
using Evvevia.Imaging.Helpers;
using Xunit;

namespace Evvevia.Tests.Helpers
{
	public class FilenameHelperTests
	{
		[Fact]
		public void ReplaceArgsEx_FillsMetadataTokensFromThePhoto()
		{
			var photo = new PhotoItem
			{
				CameraMake = "Canon",
				FlashMode = "Off",
				FlashModel = "Speedlite",
				Datetaken = new DateTime(2024, 5, 1, 9, 30, 0)
			};
			string original = Path.Combine(Path.GetTempPath(), "trip", "img1.jpg");

			string name = FilenameHelper.ReplaceArgsEx("{FileNameWithoutExtension}_{CAMERAMAKE}_{DATETAKEN:yyyyMMdd}_{flashmode}-{FLASHMODEL}_{IC}_{LENSMODEL}",
				original, 1, 640, 480, 50, 50, 7, photo);

			// A token the photo does not carry (the lens model) is left out.
			Assert.Equal("img1_Canon_20240501_Off-Speedlite_7_", name);

			// Without a format the date still makes a plain file name.
			Assert.Equal("img1 2024-05-01 09-30", FilenameHelper.ReplaceArgsEx("{FileNameWithoutExtension} {DATETAKEN}",
				original, 1, 640, 480, 50, 50, 7, photo));
		}
	}
}

using System.Drawing;
using Evvevia.Model;
using Xunit;

namespace Evvevia.Tests.Helpers
{
	public class CustomFontTests
	{
		[Fact]
		public void MissingFamily_FallsBackToArialAtTheSameSize()
		{
			var font = new CustomFont("No Such Family Evvevia", 13f, FontStyle.Bold, GraphicsUnit.Point).Font;

			// Where Arial itself is missing, the system gives the font it stands in with (libgdiplus
			// gives some family for every name, so the family has to be compared, not the name asked).
			using (var arial = new FontFamily("Arial"))
			{
				Assert.Equal(arial.Name, font.FontFamily.Name);
			}
			Assert.Equal(13f, font.Size);
			Assert.Equal(GraphicsUnit.Point, font.Unit);
		}
	}
}

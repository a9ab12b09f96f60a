/*
 * Checks how DiscountInfo words an offer and how the banner shows it: the headline and expiry
 * strings it builds, the extra height the banner asks for once an expiry line is added, the colour
 * it paints and which mouse button raises DealClicked.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Evvevia.Lib;
using Xunit;

namespace Evvevia.Tests.Controls
{
	public class DiscountBannerTests
	{
		/// <summary>
		/// Exposes the protected OnMouseClick so a test can click without a shown window; each
		/// click is a single click at (10, 10).
		/// </summary>
		private class ClickableBanner : ctlDiscountBanner
		{
			public void ClickWith(MouseButtons button) => OnMouseClick(new MouseEventArgs(button, 1, 10, 10, 0));
		}

		[Theory]
		[InlineData("", "20% discount")]
		[InlineData("Spring sale -", "Spring sale - 20% discount")]
		[InlineData("Save 20 on every licence", "Save 20 on every licence")]
		public void Headline_StatesThePercentageOnceWithTheMessage(string message, string expected)
		{
			// A message that already holds the number 20 is returned unchanged; otherwise the
			// percentage text follows the message, or stands alone when the message is empty.
			Assert.Equal(expected, new DiscountInfo { Percentage = 20, Message = message }.BuildHeadline());
		}

		[Fact]
		public void ExpiryText_GivesPercentageThenDate_OrNothingWithoutEndDate()
		{
			// The expiry text follows the current culture, so it is pinned to en-US to get a fixed
			// long date and restored in finally so later tests keep their own culture.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				Assert.Equal("The 20% discount ends on Wednesday, May 1, 2024.",
					new DiscountInfo { Percentage = 20, EndDate = new DateTime(2024, 5, 1) }.BuildExpiryText());
				Assert.Equal(string.Empty, new DiscountInfo { Percentage = 20 }.BuildExpiryText());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void Banner_PaintsTheOfferAndRaisesDealClickedOnLeftClickOnly()
		{
			var info = new DiscountInfo { Percentage = 20, Message = "Spring sale", EndDate = new DateTime(2024, 5, 1) };
			using (var banner = new ClickableBanner { HeadlineText = info.BuildHeadline() })
			using (var bitmap = new Bitmap(banner.Width, banner.Height))
			{
				int withoutExpiry = banner.GetPreferredHeight(banner.Width);
				banner.ExpiryText = info.BuildExpiryText();
				Assert.True(banner.GetPreferredHeight(banner.Width) > withoutExpiry);

				banner.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
				// A point a third of the way across and near the top must be strongly red, with
				// red above 190 and green below 40.
				Color gradient = bitmap.GetPixel(banner.Width / 3, 4);
				Assert.True(gradient.R > 190 && gradient.G < 40, gradient.ToString());

				int clicks = 0;
				banner.DealClicked += (s, e) => clicks++;
				// The right click must be ignored, so only the left one is counted.
				banner.ClickWith(MouseButtons.Right);
				banner.ClickWith(MouseButtons.Left);
				Assert.Equal(1, clicks);
			}
		}
	}
}

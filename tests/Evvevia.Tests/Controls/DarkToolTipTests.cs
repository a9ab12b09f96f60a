/*
 * Checks that DarkToolTip paints with the colours of its mode. Each case draws the tip onto a
 * 160x48 bitmap through ToolTip's protected OnDraw, with dark mode and balloon style on or off,
 * then samples one background pixel and, when not a balloon, one border pixel.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Evvevia.Third_Party_controls.DarkUI.Config;
using Evvevia.Third_Party_controls.DarkUI.Controls;
using Xunit;

namespace Evvevia.Tests.Controls
{
	public class DarkToolTipTests
	{
		// Paints the tip the way Windows Forms does when it shows: through ToolTip's own OnDraw,
		// which raises the Draw event the tool tip handles.
		private static Bitmap Paint(DarkToolTip tip)
		{
			var bitmap = new Bitmap(160, 48);
			using (var g = Graphics.FromImage(bitmap))
			using (var owner = new Control())
			using (var font = new Font(FontFamily.GenericSansSerif, 8f))
			{
				var args = new DrawToolTipEventArgs(g, owner, owner, new Rectangle(0, 0, 160, 48), "Hi", tip.BackColor, tip.ForeColor, font);
				// OnDraw is protected, so it is reached by reflection; this paints without showing
				// a window.
				typeof(ToolTip).GetMethod("OnDraw", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tip, new object[] { args });
			}
			return bitmap;
		}

		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(false, true)]
		[InlineData(true, true)]
		public void Draw_UsesTheColourSetOfTheMode(bool dark, bool balloon)
		{
			using (var tip = new DarkToolTip { IsDarkModeEnabled = dark, IsBalloon = balloon })
			using (Bitmap bitmap = Paint(tip))
			{
				Color back = dark ? Colors.LightBackground : SystemColors.Info;
				// The point (145, 8) lies well right of the short "Hi" text and inside the edge,
				// so it reads plain background.
				Assert.Equal(back.ToArgb(), bitmap.GetPixel(145, 8).ToArgb());
				if (!balloon)
				{
					Color border = dark ? Colors.GreySelection : SystemColors.WindowFrame;
					// Only the rectangular style is checked for a border, read from the middle of
					// the top edge.
					Assert.Equal(border.ToArgb(), bitmap.GetPixel(80, 0).ToArgb());
				}
				// The tip's BackColor property also follows the mode, not just the painted pixels.
				Assert.Equal(back.ToArgb(), tip.BackColor.ToArgb());
			}
		}
	}
}

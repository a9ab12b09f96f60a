// Stand-in for the DarkUI library's colour table (DarkUI.Config.Colors), vendored by the program
// under Evvevia.Third_Party_controls.DarkUI.Config but not held in its source. Only the colours the
// program reads are here, with DarkUI's values; DarkWindowBackground is the program's own addition
// and takes DarkUI's dark background.
using System.Drawing;

namespace Evvevia.Third_Party_controls.DarkUI.Config
{
	public sealed class Colors
	{
		public static Color GreyBackground { get { return Color.FromArgb(60, 63, 65); } }

		public static Color DarkWindowBackground { get { return Color.FromArgb(43, 43, 43); } }

		public static Color LightBackground { get { return Color.FromArgb(69, 73, 74); } }

		public static Color LightText { get { return Color.FromArgb(220, 220, 220); } }

		public static Color GreyHighlight { get { return Color.FromArgb(122, 128, 132); } }

		public static Color GreySelection { get { return Color.FromArgb(92, 92, 92); } }
	}
}

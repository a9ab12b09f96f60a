using System.Drawing;

namespace Evvevia.Imaging.Helpers
{
	/// <summary>
	/// The program's base user-interface font and font creation.
	/// </summary>
	public static class FontHelper
	{
		/// <summary>The family of the base font, the system's default user-interface font.</summary>
		public static string BaseFontFamilyName
		{
			get { return SystemFonts.DefaultFont.FontFamily.Name; }
		}

		/// <summary>The size of the base font, in <see cref="Unit"/>.</summary>
		public static float BaseFontSize
		{
			get { return SystemFonts.DefaultFont.Size; }
		}

		/// <summary>The unit of the base font size.</summary>
		public static GraphicsUnit Unit
		{
			get { return SystemFonts.DefaultFont.Unit; }
		}

		/// <summary>The GDI character set of the base font.</summary>
		public static byte GdiCharSet
		{
			get { return SystemFonts.DefaultFont.GdiCharSet; }
		}

		/// <summary>Creates a font of the given family, size, style, unit and character set.</summary>
		public static Font CreateFont(string familyName, float emSize, FontStyle style, GraphicsUnit unit, byte gdiCharSet)
		{
			return new Font(familyName, emSize, style, unit, gdiCharSet);
		}

		/// <summary>Creates a copy of <paramref name="prototype"/> at another size.</summary>
		public static Font CreateFont(Font prototype, float emSize)
		{
			return new Font(prototype.FontFamily, emSize, prototype.Style, prototype.Unit, prototype.GdiCharSet);
		}
	}
}

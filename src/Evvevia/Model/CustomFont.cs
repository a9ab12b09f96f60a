/*
 * Wraps a GDI+ Font built from a requested family, size, style and unit. When the family is
 * unknown, lacks the style or is rejected, it falls back to Arial at the same size. Every
 * constructor also builds regular and bold fonts from FontHelper's base settings. The Font
 * property creates a base regular font if none is held, and its setter stores a font that
 * FontHelper builds from the given one.
 */
using System;
using System.Drawing;
using Evvevia.Imaging.Helpers;

namespace Evvevia.Model
{
	public class CustomFont
	{
		/// <summary>
		/// The font the Font property returns; every constructor assigns it.
		/// </summary>
		private Font mFont;
        private Font baseRegularFont;
		private Font baseBoldFont;

        public CustomFont(Font baseFontProtoType, float emSize)
        {
			baseRegularFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
			baseBoldFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Bold, FontHelper.Unit, FontHelper.GdiCharSet);
            // Family, style, unit and charset come from the prototype; only the size comes from
            // emSize.
            this.mFont = new Font(baseFontProtoType.FontFamily, emSize, baseFontProtoType.Style, baseFontProtoType.Unit, baseFontProtoType.GdiCharSet);
        }
        public CustomFont(string fontFamilyName, float fontSize, FontStyle fontStyle, GraphicsUnit unit, byte gdiCharSet)
		{
			baseRegularFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
			baseBoldFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Bold, FontHelper.Unit, FontHelper.GdiCharSet);
			try
			{
				// The Arial fallback keeps the size and unit but drops the requested style and
				// charset.
				mFont = DoesFontExist(fontFamilyName, fontStyle) ? new Font(fontFamilyName, fontSize, fontStyle, unit, gdiCharSet) : new Font("Arial", fontSize, unit);
			}
			catch (ArgumentException)
			{
				// Also reached when the Font constructor rejects its arguments, for example a size
				// of zero or below.
				mFont = new Font("Arial", fontSize, unit);
			}
		}

        public CustomFont(string fontFamilyName, float fontSize)
		{
			baseRegularFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
			baseBoldFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Bold, FontHelper.Unit, FontHelper.GdiCharSet);
			try
			{
				// Unlike the other name-based constructors, this one makes no DoesFontExist check,
				// so only an ArgumentException from Font leads to Arial.
				mFont = new Font(fontFamilyName, fontSize);
			}
			catch (ArgumentException)
			{
				mFont = new Font("Arial", fontSize);
			}

		}

		public CustomFont(string fontFamilyName, float fontSize, FontStyle style)
		{
			baseRegularFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
			baseBoldFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Bold, FontHelper.Unit, FontHelper.GdiCharSet);
			try
			{
				// The fallback is regular Arial at the same size, whatever style was asked for.
				mFont = DoesFontExist(fontFamilyName, style) ? new Font(fontFamilyName, fontSize, style) : new Font("Arial", fontSize);
			}
			catch (ArgumentException)
			{
				mFont = new Font("Arial", fontSize);
			}
        }

		public CustomFont(string fontFamilyName, float fontSize, FontStyle style, GraphicsUnit unit)
		{
			baseRegularFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
			baseBoldFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Bold, FontHelper.Unit, FontHelper.GdiCharSet);
			try
			{
				mFont = DoesFontExist(fontFamilyName, style) ? new Font(fontFamilyName, fontSize, style, unit) : new Font("Arial", fontSize, unit);
			}
			catch (ArgumentException)
			{
				mFont = new Font("Arial", fontSize, unit);
			}
		}

		public Font Font
		{
			get
			{
				// Falls back to the base regular font from FontHelper whenever no font is held.
				if (mFont == null)
				{
					mFont = FontHelper.CreateFont(FontHelper.BaseFontFamilyName, FontHelper.BaseFontSize, FontStyle.Regular, FontHelper.Unit, FontHelper.GdiCharSet);
				}
				return mFont;
			}
			set
			{
				// Stores a font built by FontHelper at value's size rather than value itself; a
				// null value throws when value.Size is read.
				mFont = FontHelper.CreateFont(value, value.Size);
			}
		}

		/// <summary>
		/// False when the FontFamily constructor rejects the name, gives another family in its
		/// place (as libgdiplus does), or the style is unavailable. The family is disposed after
		/// the check.
		/// </summary>
		private bool DoesFontExist(string fontFamilyName, FontStyle fontStyle)
		{
			try
			{
				using (var f = new FontFamily(fontFamilyName))
				{
					// Matches either the family's Name or its language-neutral name, ignoring
					// case, so "arial" matches a family named "Arial"; the style must also be
					// available.
					return (string.Equals(f.Name, fontFamilyName, StringComparison.OrdinalIgnoreCase) || string.Equals(f.GetName(0), fontFamilyName, StringComparison.OrdinalIgnoreCase))
						&& f.IsStyleAvailable(fontStyle);
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

        private static string defaultFontFamilyName;
    }
}

using System.Globalization;

namespace Evvevia
{
	/// <summary>
	/// The user-interface text by <see cref="LanguageIDs"/>. The program ships one language, so the
	/// text is the default each caller passes.
	/// </summary>
	public static class LanguageSettings
	{
		/// <summary>Returns the text for <paramref name="id"/>: the caller's default text, or "" when it is null.</summary>
		public static string LoadLangString(LanguageIDs id, string defaultText)
		{
			return defaultText ?? string.Empty;
		}

		/// <summary>Picks the UK spelling where the user's culture is en-GB, else the US spelling.</summary>
		public static string ChooseDefaultText(string usText, string ukText)
		{
			return CultureInfo.CurrentCulture.Name == "en-GB" ? ukText : usText;
		}
	}
}

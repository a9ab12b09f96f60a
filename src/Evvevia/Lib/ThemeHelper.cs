using System.Drawing;
using System.Windows.Forms;
using Evvevia.Third_Party_controls.DarkUI.Config;

namespace Evvevia.Lib
{
	/// <summary>
	/// The colours of the dark and light themes, and their application to controls.
	/// </summary>
	public static class ThemeHelper
	{
		/// <summary>
		/// The background of a window or panel; <paramref name="isInputControl"/> asks for the
		/// background of an input control (text box, up-down, list) instead.
		/// </summary>
		public static Color GetWindowBackgroundColour(bool isDarkMode, bool isInputControl)
		{
			if (isDarkMode)
			{
				return isInputControl ? Colors.GreyBackground : Colors.DarkWindowBackground;
			}
			return isInputControl ? SystemColors.Window : SystemColors.Control;
		}

		/// <summary>The text colour of the theme.</summary>
		public static Color GetTextColour(bool isDarkMode)
		{
			return isDarkMode ? Colors.LightText : SystemColors.ControlText;
		}

		/// <summary>
		/// Gives <paramref name="controls"/> and all the controls they hold the theme's text and
		/// background colours.
		/// </summary>
		public static void UpdateControlsForTheme(Control.ControlCollection controls, bool isDarkMode, Color textColour, Color backgroundColour)
		{
			foreach (Control control in controls)
			{
				control.ForeColor = textColour;
				control.BackColor = backgroundColour;
				UpdateControlsForTheme(control.Controls, isDarkMode, textColour, backgroundColour);
			}
		}
	}
}

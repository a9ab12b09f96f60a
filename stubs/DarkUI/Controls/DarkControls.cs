// Stand-ins for the DarkUI library's controls (DarkUI.Controls: DarkCheckBox, DarkLabel,
// DarkRadioButton, DarkComboBox), which the resize panel's designer names but the program's source
// does not hold: the standard controls with the dark-mode settings the designer sets. In dark mode
// they take DarkModeBackgroundColor and DarkUI's light text colour; DarkComboBox draws its own
// items, as the designer's owner-draw mode asks.
using System.Drawing;
using System.Windows.Forms;
using Evvevia.Third_Party_controls.DarkUI.Config;

namespace DarkUI.Controls
{
    public class DarkCheckBox : CheckBox
    {
        private bool _darkModeEnabled;

        public Color DarkModeBackgroundColor { get; set; } = Color.FromArgb(79, 79, 79);

        public bool DarkModeEnabled
        {
            get { return _darkModeEnabled; }
            set { if (_darkModeEnabled != value) DarkTheme.Apply(this, _darkModeEnabled = value, DarkModeBackgroundColor); }
        }
    }

    public class DarkLabel : Label
    {
        private bool _darkModeEnabled;

        public Color DarkModeBackgroundColor { get; set; } = Color.FromArgb(79, 79, 79);

        public bool DarkModeEnabled
        {
            get { return _darkModeEnabled; }
            set { if (_darkModeEnabled != value) DarkTheme.Apply(this, _darkModeEnabled = value, DarkModeBackgroundColor); }
        }
    }

    public class DarkRadioButton : RadioButton
    {
        private bool _darkModeEnabled;

        public Color DarkModeBackgroundColor { get; set; } = Color.FromArgb(79, 79, 79);

        public bool DarkModeEnabled
        {
            get { return _darkModeEnabled; }
            set { if (_darkModeEnabled != value) DarkTheme.Apply(this, _darkModeEnabled = value, DarkModeBackgroundColor); }
        }
    }

    public class DarkComboBox : ComboBox
    {
        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            e.ItemHeight = Font.Height + 4;
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0)
            {
                TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds, e.ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    internal static class DarkTheme
    {
        /// <summary>Dark: the given background and DarkUI's light text; light: the system colours.</summary>
        public static void Apply(Control control, bool dark, Color darkBackground)
        {
            if (dark)
            {
                control.BackColor = darkBackground;
                control.ForeColor = Colors.LightText;
            }
            else
            {
                control.ResetBackColor();
                control.ResetForeColor();
            }
        }
    }
}

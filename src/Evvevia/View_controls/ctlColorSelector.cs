/*
 * A colour picker made of a swatch button and a "use transparent" check box. SelectedColor reads
 * Color.Transparent while the box is checked, else the opaque colour kept in _selectedColor.
 * Setting a colour with alpha 0 only checks the box and keeps the earlier opaque colour. Clicking
 * the swatch opens a ColorDialog seeded with that colour; OK stores the pick, repaints the swatch
 * and unchecks the box. The check box's handler enables the swatch only while transparency is off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evvevia.Third_Party_controls.DarkUI.Config;

namespace Evvevia.View_controls
{
    /// <summary>
    /// The background colour of padded photos: a swatch that opens the colour dialog, and a
    /// "use transparent" check box that makes the colour transparent.
    /// </summary>
    public class ctlColorSelector : UserControl
    {
        private Button btnColour;
        private CheckBox chkTransparent;
        private ToolTip toolTipColour;
        private Color _selectedColor = Color.Black;
        private bool _darkModeEnabled;
        private string _defaultLabel = "";

        public ctlColorSelector()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent because the controls exist only once
            // it has run.
            btnColour.Click += new EventHandler(btnColour_Click);
            chkTransparent.CheckedChanged += new EventHandler(chkTransparent_CheckedChanged);
        }

        private void InitializeComponent()
        {
            this.btnColour = new Button();
            this.chkTransparent = new CheckBox();
            this.toolTipColour = new ToolTip();
            this.SuspendLayout();
            // 
            // btnColour
            // 
            this.btnColour.FlatStyle = FlatStyle.Flat;
            this.btnColour.BackColor = _selectedColor;
            this.btnColour.Location = new Point(0, 0);
            this.btnColour.Name = "btnColour";
            this.btnColour.Size = new Size(40, 20);
            this.btnColour.TabIndex = 0;
            // 
            // chkTransparent
            // 
            this.chkTransparent.Location = new Point(0, 21);
            this.chkTransparent.Name = "chkTransparent";
            this.chkTransparent.Size = new Size(117, 18);
            this.chkTransparent.TabIndex = 1;
            this.chkTransparent.Text = "Use Transparent";
            // 
            // ctlColorSelector
            // 
            this.Controls.Add(this.btnColour);
            this.Controls.Add(this.chkTransparent);
            this.Name = "ctlColorSelector";
            this.Size = new Size(117, 40);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// The chosen colour; Color.Transparent while "use transparent" is checked.
        /// </summary>
        public Color SelectedColor
        {
            // The opaque colour is kept while the box is checked, so unchecking brings it back.
            get { return chkTransparent.Checked ? Color.Transparent : _selectedColor; }
            set
            {
                // Example: setting Color.FromArgb(0, 255, 0, 0) checks the box and leaves the
                // swatch on the previous colour. Changing Checked also raises CheckedChanged,
                // which enables or disables the swatch.
                chkTransparent.Checked = value.A == 0;
                if (value.A != 0) _selectedColor = value;
                btnColour.BackColor = _selectedColor;
            }
        }

        public string UseTransparentColourText
        {
            get { return chkTransparent.Text; }
            set { chkTransparent.Text = value; }
        }

        /// <summary>
        /// Dark mode (the designer's spelling).
        /// </summary>
        public bool DarkModeEnabeled
        {
            get { return _darkModeEnabled; }
            set
            {
                _darkModeEnabled = value;
                chkTransparent.ForeColor = value ? Colors.LightText : SystemColors.ControlText;
                BackColor = value ? Colors.GreyBackground : SystemColors.Control;
            }
        }

        /// <summary>
        /// The swatch's tooltip texts for its states: ordinary, photo already transparent, no
        /// transparency possible, photo not editable. The panel edits settings, not a given
        /// photo, so the ordinary text shows.
        /// </summary>
        public void SetLabels(string defaultText, string alreadyTransparentText, string noTransparentText, string readOnlyText)
        {
            _defaultLabel = defaultText;
            toolTipColour.SetToolTip(btnColour, _defaultLabel);
        }

        private void btnColour_Click(object sender, EventArgs e)
        {
            using (ColorDialog dialog = new ColorDialog())
            {
                dialog.Color = _selectedColor;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _selectedColor = dialog.Color;
                    btnColour.BackColor = _selectedColor;
                    // Unchecking raises CheckedChanged, so the swatch stays enabled after a pick.
                    chkTransparent.Checked = false;
                }
            }
        }

        private void chkTransparent_CheckedChanged(object sender, EventArgs e)
        {
            // A disabled swatch cannot open the dialog while transparency is on.
            btnColour.Enabled = !chkTransparent.Checked;
        }
    }
}

/*
 * Shows nine button-style radio buttons in a 3 x 3 grid, each tagged with the AnchorPosition whose
 * value is its index, and keeps the chosen position in _selectedPosition. Checking a cell, by a
 * click or through SelectedPosition, raises cell_CheckedChanged, which records the cell's position
 * and recolours the cells. Resizing lays the grid out again, and DarkModeEnabled changes only the
 * colours.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evvevia.Imaging;
using Evvevia.Third_Party_controls.DarkUI.Config;

namespace Evvevia.View_controls
{
    /// <summary>
    /// A 3 x 3 grid of buttons for choosing an anchor: where a fitted photo sits in its canvas, or
    /// which part of a photo a crop keeps.
    /// </summary>
    public class ctlRelativePositionSelector : UserControl
    {
        private readonly RadioButton[] cells = new RadioButton[9];
        private readonly ToolTip toolTipCells = new ToolTip();
        private AnchorPosition _selectedPosition = AnchorPosition.Center;
        private bool _isEnabled = true;
        private bool _darkModeEnabled;

        public ctlRelativePositionSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cell i is tagged (AnchorPosition)i and placed at column i % 3, row i / 3, so the enum's
        /// members must run row by row from top left. The default cell is checked after layout,
        /// which fires cell_CheckedChanged and sets the first colours.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            for (int i = 0; i < cells.Length; i++)
            {
                RadioButton cell = new RadioButton();
                cell.Appearance = Appearance.Button;
                cell.FlatStyle = FlatStyle.Flat;
                cell.Margin = new Padding(0);
                cell.Tag = (AnchorPosition)i;
                cell.CheckedChanged += new EventHandler(cell_CheckedChanged);
                cells[i] = cell;
                this.Controls.Add(cell);
            }
            this.Name = "ctlRelativePositionSelector";
            this.Size = new Size(121, 42);
            this.ResumeLayout(false);
            LayoutCells();
            cells[(int)_selectedPosition].Checked = true;
            LoadLangStrings();
        }

        public AnchorPosition SelectedPosition
        {
            get { return _selectedPosition; }
            set
            {
                _selectedPosition = value;
                // Checking a cell unchecks its sibling radio buttons in this control, and
                // cell_CheckedChanged then repaints them.
                cells[(int)value].Checked = true;
            }
        }

        /// <summary>
        /// Whether the user can choose; a disabled selector still shows its position.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                foreach (RadioButton cell in cells) cell.Enabled = value;
            }
        }

        public bool DarkModeEnabled
        {
            get { return _darkModeEnabled; }
            set
            {
                _darkModeEnabled = value;
                UpdateColours();
            }
        }

        /// <summary>
        /// The cells' tooltips: the name of each position.
        /// </summary>
        public void LoadLangStrings()
        {
            string[] names = { "top left", "top", "top right", "left", LanguageSettings.ChooseDefaultText("center", "centre"), "right", "bottom left", "bottom", "bottom right" };
            for (int i = 0; i < cells.Length; i++) toolTipCells.SetToolTip(cells[i], names[i]);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutCells();
        }

        private void LayoutCells()
        {
            // A 121 x 42 client area gives cells spaced 40 across and 14 down, each drawn one
            // pixel smaller in both directions to leave a gap. Cells not yet created are skipped.
            int w = ClientSize.Width / 3, h = ClientSize.Height / 3;
            for (int i = 0; i < cells.Length; i++)
            {
                if (cells[i] != null) cells[i].Bounds = new Rectangle((i % 3) * w, (i / 3) * h, w - 1, h - 1);
            }
        }

        private void cell_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton cell = (RadioButton)sender;
            // Only the newly checked cell changes the position, but the unchecked one also passes
            // through here and recolours, which clears its old highlight.
            if (cell.Checked) _selectedPosition = (AnchorPosition)cell.Tag;
            UpdateColours();
        }

        private void UpdateColours()
        {
            foreach (RadioButton cell in cells)
            {
                if (cell == null) continue;
                cell.BackColor = cell.Checked ? SystemColors.Highlight : (_darkModeEnabled ? Colors.GreyBackground : SystemColors.Window);
                cell.FlatAppearance.BorderColor = _darkModeEnabled ? Colors.GreyHighlight : SystemColors.ControlDark;
            }
        }
    }
}

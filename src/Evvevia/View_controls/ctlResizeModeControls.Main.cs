using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Evvevia.Common;
using Evvevia.Imaging;

namespace Evvevia.View_controls
{
    /// <summary>
    /// The panel where the user chooses how photos are resized: a custom size, a preset or one
    /// side (the three radio buttons), resize to fit with its position and background colour, the
    /// crop position, and the check boxes below. ResizeSettings gives and takes the whole choice;
    /// the host picks the crop modes through SelectedMode.
    /// </summary>
    public partial class ctlResizeModeControls : UserControl
    {
        private int nLangID;
        private bool m_bIsStartup = true;
        private bool bIsExpanded = true;
        private Evvevia.Imaging.ResizeMode mResizeMode = Evvevia.Imaging.ResizeMode.Factor;
        private Evvevia.Imaging.ResizeMode mHostMode = Evvevia.Imaging.ResizeMode.Factor;
        private ResizeOptionType _resizeOption = ResizeOptionType.Resize;

        // Heights UpdateView gives each mode when expanded, and the collapsed height;
        // LayoutPanels then fits the height to the panels shown.
        private int ExpandHeight = 250;
        private int ExpandHeightSide = 200;
        private int ExpandHeightFull = 320;
        private int ExpandHeightCrop = 320;
        private int CollapseHeight = 126;

        private string g_sCollapseTooltipText;
        private string g_sExpandTooltipText;
        private string g_sDimensionsOutOfRange;

        /// <summary>
        /// Presets that set their own shape or none (the headings, Square, the aspect ratios, the
        /// megapixel counts): resize to fit is not offered with them.
        /// </summary>
        private readonly List<PresetOptionType> lstPresetsNotForFit = new List<PresetOptionType>
        {
            PresetOptionType.LandscapeHeading, PresetOptionType.PortraitHeading, PresetOptionType.Square,
            PresetOptionType.R4x3, PresetOptionType.R3x3, PresetOptionType.R7x3, PresetOptionType.R5x3, PresetOptionType.R5x4,
            PresetOptionType.R5x5, PresetOptionType.R7x5, PresetOptionType.R3x2, PresetOptionType.R8x5, PresetOptionType.R9x5,
            PresetOptionType.R16x9, PresetOptionType.R16x10, PresetOptionType.R16x15, PresetOptionType.R21x9,
            PresetOptionType.MP0_2Landscape, PresetOptionType.MP0_3, PresetOptionType.MP0_5Yahoo, PresetOptionType.MP0_5,
            PresetOptionType.MP0_8, PresetOptionType.MP1, PresetOptionType.MP1Yahoo, PresetOptionType.MP1_2, PresetOptionType.MP1_4,
            PresetOptionType.MP1_3, PresetOptionType.MP1_8, PresetOptionType.MP2, PresetOptionType.MP3, PresetOptionType.MP3_1,
            PresetOptionType.MP4, PresetOptionType.MP5, PresetOptionType.MP6, PresetOptionType.MP7, PresetOptionType.MP8,
            PresetOptionType.MP10, PresetOptionType.MP12
        };

        public ctlResizeModeControls()
        {
            InitializeComponent();
            ArrangeControls();

            radCustomResize.CheckedChanged += new EventHandler(radResize_CheckedChanged);
            radPresetResize.CheckedChanged += new EventHandler(radResize_CheckedChanged);
            radSideResize.CheckedChanged += new EventHandler(radResize_CheckedChanged);
            chkResizeToFit.CheckedChanged += new EventHandler(chkResizeToFit_CheckedChanged);
            chkMaintainAspectRatio.CheckedChanged += new EventHandler(chkMaintainAspectRatio_CheckedChanged);
            cboPresets.SelectedIndexChanged += new EventHandler(cboPresets_SelectedIndexChanged);
            cboMeasurement.SelectedIndexChanged += new EventHandler(cboMeasurement_SelectedIndexChanged);
            cboSideMeasurementUnit.SelectedIndexChanged += new EventHandler(cboSideMeasurementUnit_SelectedIndexChanged);
            chkSetCustomCropPosition.CheckedChanged += new EventHandler(chkSetCustomCropPosition_CheckedChanged);

            EnableCustomResize(radCustomResize.Checked);
            EnablePresetResize(radPresetResize.Checked);
            EnableSideResize(radSideResize.Checked);
            m_bIsStartup = false;
            RefreshView();
        }

        #region Settings

        /// <summary>
        /// The settings the panel shows: read from its controls, or shown in them.
        /// </summary>
        public ResizeSettings ResizeSettings
        {
            get { return CreateResizeSettingsFromControls(); }
            set
            {
                m_bIsStartup = true;
                Evvevia.Imaging.ResizeMode mode = value == null ? Evvevia.Imaging.ResizeMode.Factor : value.ResizeMode;
                if (mode == Evvevia.Imaging.ResizeMode.SideSize) radSideResize.Checked = true;
                else if (radSideResize.Checked) radCustomResize.Checked = true;
                chkResizeToFit.Checked = mode == Evvevia.Imaging.ResizeMode.FitExact;
                PopulateViewControlsFromSettings(value);
                LayoutPanels();
            }
        }

        /// <summary>
        /// The resize mode. The side radio button gives SideSize, the resize to fit check box
        /// FitExact and the maintain aspect ratio check box, unticked, Stretch; the host sets
        /// Factor, CropSize or CropFull.
        /// </summary>
        public Evvevia.Imaging.ResizeMode SelectedMode
        {
            get { return mResizeMode; }
            set
            {
                m_bIsStartup = true;
                if (value == Evvevia.Imaging.ResizeMode.SideSize) radSideResize.Checked = true;
                else if (radSideResize.Checked) radCustomResize.Checked = true;
                chkResizeToFit.Checked = value == Evvevia.Imaging.ResizeMode.FitExact;
                m_bIsStartup = false;
                mResizeMode = value;
                mHostMode = value;
                RefreshView();
            }
        }

        public decimal CustomWidth
        {
            get { return updCustomWidth.Value; }
            set { SetValue(updCustomWidth, value); }
        }

        public decimal CustomHeight
        {
            get { return updCustomHeight.Value; }
            set { SetValue(updCustomHeight, value); }
        }

        public int PercentWidth
        {
            get { return (int)updPercentWidth.Value; }
            set { SetValue(updPercentWidth, value); }
        }

        public int PercentHeight
        {
            get { return (int)updPercentHeight.Value; }
            set { SetValue(updPercentHeight, value); }
        }

        public decimal CustomSide
        {
            get { return updCustomSide.Value; }
            set { SetValue(updCustomSide, value); }
        }

        public int PercentSide
        {
            get { return (int)updPercentSide.Value; }
            set { SetValue(updPercentSide, value); }
        }

        public ResizeBySideType ResizeBySideType
        {
            get { return (ResizeBySideType)Math.Max(0, cboSideChoice.SelectedIndex); }
            set { cboSideChoice.SelectedIndex = (int)value; }
        }

        public ResizeMeasurement MeasurementType
        {
            get { return MeasurementOf(cboMeasurement); }
            set { cboMeasurement.SelectedIndex = IndexOfMeasurement(value); }
        }

        public ResizeMeasurement SideMeasurementType
        {
            get { return MeasurementOf(cboSideMeasurementUnit); }
            set { cboSideMeasurementUnit.SelectedIndex = IndexOfMeasurement(value); }
        }

        public ResizeToFitPosition ResizeToFitTargetPosition
        {
            get { return (ResizeToFitPosition)ctlFitPosition.SelectedPosition; }
            set { ctlFitPosition.SelectedPosition = (AnchorPosition)value; }
        }

        public Color ResizeToFitBackColour
        {
            get { return csBackgroundColour.SelectedColor; }
            set { csBackgroundColour.SelectedColor = value; }
        }

        /// <summary>
        /// A plain resize, or one with a quarter turn; the turns do not offer resize to fit.
        /// </summary>
        public ResizeOptionType ResizeOption
        {
            get { return _resizeOption; }
            set
            {
                _resizeOption = value;
                if (!m_bIsStartup) RefreshView();
            }
        }

        /// <summary>
        /// The chosen preset while the preset radio button is checked, else Small (no preset: the
        /// custom size applies). Setting a preset checks the preset radio button, Small the custom
        /// one, unless the side radio button is checked.
        /// </summary>
        public PresetOptionType PresetResizeOption
        {
            get { return (radPresetResize.Checked && cboPresets.SelectedIndex >= 0) ? (PresetOptionType)cboPresets.SelectedIndex : PresetOptionType.Small; }
            set
            {
                if (value != PresetOptionType.Small && (int)value < cboPresets.Items.Count) cboPresets.SelectedIndex = (int)value;
                if (radSideResize.Checked) return;
                if (value == PresetOptionType.Small) radCustomResize.Checked = true;
                else radPresetResize.Checked = true;
            }
        }

        public bool DoNotEnlargeIfSmaller
        {
            get { return chkDoNotEnlargeIfSmaller.Checked; }
            set { chkDoNotEnlargeIfSmaller.Checked = value; }
        }

        public bool ReverseWidthAndHeightByOrientation
        {
            get { return chkReverseWidthandHeight.Checked; }
            set { chkReverseWidthandHeight.Checked = value; }
        }

        public bool UseCustomCropXYCoordinates
        {
            get { return chkSetCustomCropPosition.Checked; }
            set { chkSetCustomCropPosition.Checked = value; }
        }

        public AnchorPosition CropPosition
        {
            get { return ctlCropPosition.SelectedPosition; }
            set { ctlCropPosition.SelectedPosition = value; }
        }

        public Point CustomCropXYCoordinates
        {
            get { return new Point((int)updXPos.Value, (int)updYPos.Value); }
            set
            {
                SetValue(updXPos, value.X);
                SetValue(updYPos, value.Y);
            }
        }

        /// <summary>
        /// The out-of-range text with the width and height filled in when the size the panel
        /// gives has no pixels (a width, height or side of 0), else null.
        /// </summary>
        public string DimensionsOutOfRangeText()
        {
            ResizeSettings settings = CreateResizeSettingsFromControls();
            decimal width = settings.Width, height = settings.Height;
            if (mResizeMode == Evvevia.Imaging.ResizeMode.SideSize) width = height = settings.SideMeasurementType == ResizeMeasurement.Percentage ? settings.PercentSide : settings.CustomSide;
            else if (settings.PresetType != PresetOptionType.Small) return null;
            else if (settings.MeasurementType == ResizeMeasurement.Percentage)
            {
                width = settings.PercentWidth;
                height = settings.PercentHeight;
            }
            if (width > 0 && height > 0) return null;
            return g_sDimensionsOutOfRange.Replace("{width}", width.ToString()).Replace("{height}", height.ToString());
        }

        /// <summary>
        /// Sets an up-down, widening its range when the value lies outside it.
        /// </summary>
        private static void SetValue(NumericUpDown upDown, decimal value)
        {
            if (value > upDown.Maximum) upDown.Maximum = value;
            if (value < upDown.Minimum) upDown.Minimum = value;
            upDown.Value = value;
        }

        /// <summary>
        /// The unit of a measurement list: pixels, percent, centimetres or inches (by whether the
        /// user's region measures in metric), maximum bytes, maximum kilobytes.
        /// </summary>
        private static ResizeMeasurement MeasurementOf(ComboBox list)
        {
            switch (list.SelectedIndex)
            {
                case 1: return ResizeMeasurement.Percentage;
                case 2: return RegionInfo.CurrentRegion.IsMetric ? ResizeMeasurement.cm : ResizeMeasurement.inches;
                case 3: return ResizeMeasurement.MaxImageSizeBytes;
                case 4: return ResizeMeasurement.MaxImageSizeKilobytes;
                default: return ResizeMeasurement.Pixels;
            }
        }

        private static int IndexOfMeasurement(ResizeMeasurement unit)
        {
            switch (unit)
            {
                case ResizeMeasurement.Percentage: return 1;
                case ResizeMeasurement.cm: case ResizeMeasurement.inches: case ResizeMeasurement.mm: return 2;
                case ResizeMeasurement.MaxImageSizeBytes: return 3;
                case ResizeMeasurement.MaxImageSizeKilobytes: return 4;
                default: return 0;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// The three radio buttons re-flow through the Enable* methods; the side one sets SideSize,
        /// and leaving it goes back to the crop mode the host chose, else to Factor, or FitExact
        /// when resize to fit is checked.
        /// </summary>
        private void radResize_CheckedChanged(object sender, EventArgs e)
        {
            if (!((RadioButton)sender).Checked) return;
            EnableCustomResize(radCustomResize.Checked);
            EnablePresetResize(radPresetResize.Checked);
            EnableSideResize(radSideResize.Checked);
            if (m_bIsStartup) return;
            if (radSideResize.Checked) mResizeMode = Evvevia.Imaging.ResizeMode.SideSize;
            else if (mResizeMode == Evvevia.Imaging.ResizeMode.SideSize) mResizeMode = (mHostMode == Evvevia.Imaging.ResizeMode.CropSize || mHostMode == Evvevia.Imaging.ResizeMode.CropFull) ? mHostMode
                : chkResizeToFit.Checked ? Evvevia.Imaging.ResizeMode.FitExact : Evvevia.Imaging.ResizeMode.Factor;
            RefreshView();
        }

        private void chkResizeToFit_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bIsStartup) return;
            if (mResizeMode == Evvevia.Imaging.ResizeMode.Factor || mResizeMode == Evvevia.Imaging.ResizeMode.FitExact)
            {
                mResizeMode = chkResizeToFit.Checked ? Evvevia.Imaging.ResizeMode.FitExact : Evvevia.Imaging.ResizeMode.Factor;
                RefreshView();
            }
        }

        /// <summary>
        /// In a plain resize, an unticked box stretches the photo to the size (Stretch); ticked,
        /// it keeps the aspect ratio (Factor).
        /// </summary>
        private void chkMaintainAspectRatio_CheckedChanged(object sender, EventArgs e)
        {
            if (m_bIsStartup) return;
            if (mResizeMode == Evvevia.Imaging.ResizeMode.Factor || mResizeMode == Evvevia.Imaging.ResizeMode.Stretch)
            {
                mResizeMode = chkMaintainAspectRatio.Checked ? Evvevia.Imaging.ResizeMode.Factor : Evvevia.Imaging.ResizeMode.Stretch;
            }
        }

        private void cboPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lstPresetsNotForFit.Contains(PresetResizeOption)) chkResizeToFit.Checked = false;
            if (!m_bIsStartup) RefreshView();
        }

        /// <summary>
        /// Percent shows the percent up-downs; a maximum file size takes one number (in the width
        /// up-down); the other units take a width and a height.
        /// </summary>
        private void cboMeasurement_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResizeMeasurement unit = MeasurementType;
            bool percent = unit == ResizeMeasurement.Percentage;
            bool fileSize = unit == ResizeMeasurement.MaxImageSizeBytes || unit == ResizeMeasurement.MaxImageSizeKilobytes;
            updPercentWidth.Visible = percent;
            updPercentHeight.Visible = percent;
            updCustomWidth.Visible = !percent;
            updCustomHeight.Visible = !percent && !fileSize;
            lblWidth.Visible = !fileSize;
            lblHeight.Visible = !fileSize;
            if (fileSize) updCustomWidth.Maximum = Math.Max(updCustomWidth.Maximum, 1000000000);
        }

        private void cboSideMeasurementUnit_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResizeMeasurement unit = SideMeasurementType;
            updPercentSide.Visible = unit == ResizeMeasurement.Percentage;
            updCustomSide.Visible = unit != ResizeMeasurement.Percentage;
            if (unit == ResizeMeasurement.MaxImageSizeBytes || unit == ResizeMeasurement.MaxImageSizeKilobytes) updCustomSide.Maximum = Math.Max(updCustomSide.Maximum, 1000000000);
        }

        /// <summary>
        /// A custom spot replaces the anchor: its X and Y up-downs are enabled and the position
        /// grid is not.
        /// </summary>
        private void chkSetCustomCropPosition_CheckedChanged(object sender, EventArgs e)
        {
            bool custom = chkSetCustomCropPosition.Checked;
            updXPos.Enabled = custom;
            updYPos.Enabled = custom;
            lblXPos.Enabled = custom;
            lblYPos.Enabled = custom;
            ctlCropPosition.IsEnabled = !custom;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Puts the controls where the panel's width of 314 pixels holds them. The side radio
        /// button and its panel join the custom and preset ones in pnlMainResizeControls, so the
        /// three radio buttons work as one group and stack as the Enable* methods place them.
        /// </summary>
        private void ArrangeControls()
        {
            pnlMainResizeControls.Controls.Add(radSideResize);
            pnlMainResizeControls.Controls.Add(pnlSideResize);
            radSideResize.Visible = true;
            radCustomResize.Location = new Point(4, 0);
            radPresetResize.Left = 4;
            radCustomResize.AutoSize = true;
            radPresetResize.AutoSize = true;
            pnlMainResizeControls.Width = 300;

            pnlCustomResize.Bounds = new Rectangle(20, 0, 280, 42);
            lblWidth.Bounds = new Rectangle(0, 0, 56, 15);
            lblHeight.Bounds = new Rectangle(60, 0, 56, 15);
            lblof.Visible = false;
            updCustomWidth.Bounds = new Rectangle(0, 16, 56, 22);
            updPercentWidth.Bounds = new Rectangle(0, 16, 56, 22);
            updCustomHeight.Bounds = new Rectangle(60, 16, 56, 22);
            updPercentHeight.Bounds = new Rectangle(60, 16, 56, 22);
            cboMeasurement.Bounds = new Rectangle(120, 15, 160, 25);

            pnlPresetResize.Bounds = new Rectangle(20, 0, 280, 27);
            cboPresets.Bounds = new Rectangle(0, 2, 278, 25);

            pnlSideResize.Bounds = new Rectangle(20, 0, 280, 53);
            cboSideChoice.Bounds = new Rectangle(0, 1, 110, 25);
            updCustomSide.Bounds = new Rectangle(0, 28, 70, 22);
            updPercentSide.Bounds = new Rectangle(0, 28, 70, 22);
            cboSideMeasurementUnit.Bounds = new Rectangle(74, 27, 160, 25);
            lblSideAspectRatioAlways.Visible = false;

            chkResizeToFit.CheckAlign = ContentAlignment.MiddleLeft;
            chkResizeToFit.Bounds = new Rectangle(8, 0, 290, 22);

            pnlResizeToFit.Size = new Size(293, 64);
            lblResizeToFitPosition.Bounds = new Rectangle(8, 3, 150, 15);
            ctlFitPosition.Location = new Point(8, 19);
            lblResizeToFitBackColor.Bounds = new Rectangle(167, 3, 120, 15);
            csBackgroundColour.Location = new Point(169, 19);
            ctlFitPosition.IsEnabled = true;

            pnlCropPosition.Size = new Size(293, 68);
            ctlCropPosition.Location = new Point(8, 19);
            ctlCropPosition.IsEnabled = true;
            chkSetCustomCropPosition.Bounds = new Rectangle(140, 2, 150, 17);
            lblXPos.Bounds = new Rectangle(140, 24, 72, 15);
            updXPos.Bounds = new Rectangle(214, 20, 74, 22);
            lblYPos.Bounds = new Rectangle(140, 47, 72, 15);
            updYPos.Bounds = new Rectangle(214, 43, 74, 22);

            pnlResizeCheckboxes.Size = new Size(293, 78);
            chkMaintainAspectRatio.Location = new Point(10, 2);
            chkReverseWidthandHeight.Location = new Point(10, 27);
            chkDoNotEnlargeIfSmaller.Location = new Point(10, 52);
        }

        /// <summary>
        /// UpdateView (which sets which panels show for the mode), then LayoutPanels.
        /// </summary>
        private void RefreshView()
        {
            UpdateView();
            LayoutPanels();
        }

        /// <summary>
        /// Stacks from the top what the mode shows: pnlMainResizeControls (always: it holds the
        /// three radio buttons, with the side panel under the side one), resize to fit (Factor and
        /// FitExact, when the preset allows it), the fit panel (FitExact), the crop position panel
        /// (CropFull) and the check boxes; then fits the control's height to them.
        /// </summary>
        private void LayoutPanels()
        {
            bool side = mResizeMode == Evvevia.Imaging.ResizeMode.SideSize;
            bool turned = ResizeOption == ResizeOptionType.Rotate90 || ResizeOption == ResizeOptionType.Rotate90Left;
            bool fitOffered = (mResizeMode == Evvevia.Imaging.ResizeMode.Factor || mResizeMode == Evvevia.Imaging.ResizeMode.FitExact)
                && !turned && !lstPresetsNotForFit.Contains(PresetResizeOption);

            pnlMainResizeControls.Visible = true;
            pnlSideResize.Top = radSideResize.Bottom;
            pnlMainResizeControls.Location = new Point(3, 2);
            pnlMainResizeControls.Height = (side ? pnlSideResize.Bottom : radSideResize.Bottom) + 4;
            int y = pnlMainResizeControls.Bottom + 2;

            chkResizeToFit.Visible = fitOffered;
            if (fitOffered)
            {
                chkResizeToFit.Top = y;
                y = chkResizeToFit.Bottom + 2;
            }
            if (mResizeMode == Evvevia.Imaging.ResizeMode.FitExact && fitOffered)
            {
                pnlResizeToFit.Location = new Point(4, y);
                y = pnlResizeToFit.Bottom + 4;
            }
            if (mResizeMode == Evvevia.Imaging.ResizeMode.CropFull && !turned)
            {
                pnlCropPosition.Location = new Point(4, y);
                y = pnlCropPosition.Bottom + 4;
            }
            pnlResizeCheckboxes.Location = new Point(4, y);
            Height = bIsExpanded ? pnlResizeCheckboxes.Bottom + 4 : CollapseHeight;
        }

        #endregion
    }
}

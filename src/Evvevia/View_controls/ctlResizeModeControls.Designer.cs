namespace Evvevia.View_controls
{
	partial class ctlResizeModeControls
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ctlResizeModeControls));
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlCropPosition = new System.Windows.Forms.Panel();
			this.chkSetCustomCropPosition = new DarkUI.Controls.DarkCheckBox();
			this.lblYPos = new DarkUI.Controls.DarkLabel();
			this.updYPos = new System.Windows.Forms.NumericUpDown();
			this.lblXPos = new DarkUI.Controls.DarkLabel();
			this.updXPos = new System.Windows.Forms.NumericUpDown();
			this.ctlCropPosition = new Evvevia.View_controls.ctlRelativePositionSelector();
			this.lblCropPositionHeading = new DarkUI.Controls.DarkLabel();
			this.pnlResizeCheckboxes = new System.Windows.Forms.Panel();
			this.chkMaintainAspectRatio = new DarkUI.Controls.DarkCheckBox();
			this.chkReverseWidthandHeight = new DarkUI.Controls.DarkCheckBox();
			this.chkDoNotEnlargeIfSmaller = new DarkUI.Controls.DarkCheckBox();
			this.pnlMainResizeControls = new System.Windows.Forms.Panel();
			this.radCustomResize = new DarkUI.Controls.DarkRadioButton();
			this.radPresetResize = new DarkUI.Controls.DarkRadioButton();
			this.pnlPresetResize = new System.Windows.Forms.Panel();
			this.cboPresets = new DarkUI.Controls.DarkComboBox();
			this.pnlCustomResize = new System.Windows.Forms.Panel();
			this.cboMeasurement = new DarkUI.Controls.DarkComboBox();
			this.lblHeight = new DarkUI.Controls.DarkLabel();
			this.lblof = new DarkUI.Controls.DarkLabel();
			this.lblWidth = new DarkUI.Controls.DarkLabel();
			this.updPercentWidth = new System.Windows.Forms.NumericUpDown();
			this.updPercentHeight = new System.Windows.Forms.NumericUpDown();
			this.updCustomWidth = new System.Windows.Forms.NumericUpDown();
			this.updCustomHeight = new System.Windows.Forms.NumericUpDown();
			this.pnlResizeToFit = new System.Windows.Forms.Panel();
			this.ctlFitPosition = new Evvevia.View_controls.ctlRelativePositionSelector();
			this.csBackgroundColour = new Evvevia.View_controls.ctlColorSelector();
			this.lblResizeToFitBackColor = new DarkUI.Controls.DarkLabel();
			this.lblResizeToFitPosition = new DarkUI.Controls.DarkLabel();
			this.pnlSideResize = new System.Windows.Forms.Panel();
			this.updPercentSide = new System.Windows.Forms.NumericUpDown();
			this.lblSideAspectRatioAlways = new DarkUI.Controls.DarkLabel();
			this.cboSideChoice = new DarkUI.Controls.DarkComboBox();
			this.cboSideMeasurementUnit = new DarkUI.Controls.DarkComboBox();
			this.updCustomSide = new System.Windows.Forms.NumericUpDown();
			this.chkResizeToFit = new DarkUI.Controls.DarkCheckBox();
			this.radSideResize = new DarkUI.Controls.DarkRadioButton();
			this.checkBox1 = new DarkUI.Controls.DarkCheckBox();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTipPositions = new System.Windows.Forms.ToolTip(this.components);
			this.panel1.SuspendLayout();
			this.pnlCropPosition.SuspendLayout();
			this.pnlResizeCheckboxes.SuspendLayout();
			this.pnlMainResizeControls.SuspendLayout();
			this.pnlPresetResize.SuspendLayout();
			this.pnlCustomResize.SuspendLayout();
			this.pnlResizeToFit.SuspendLayout();
			this.pnlSideResize.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Controls.Add(this.pnlCropPosition);
			this.panel1.Controls.Add(this.pnlResizeCheckboxes);
			this.panel1.Controls.Add(this.pnlMainResizeControls);
			this.panel1.Controls.Add(this.pnlResizeToFit);
			this.panel1.Controls.Add(this.pnlSideResize);
			this.panel1.Controls.Add(this.chkResizeToFit);
			this.panel1.Controls.Add(this.radSideResize);
			this.panel1.Controls.Add(this.checkBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Margin = new System.Windows.Forms.Padding(4);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(314, 126);
			this.panel1.TabIndex = 3;
			// 
			// pnlCropPosition
			// 
			this.pnlCropPosition.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlCropPosition.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.pnlCropPosition.Controls.Add(this.chkSetCustomCropPosition);
			this.pnlCropPosition.Controls.Add(this.lblYPos);
			this.pnlCropPosition.Controls.Add(this.updYPos);
			this.pnlCropPosition.Controls.Add(this.lblXPos);
			this.pnlCropPosition.Controls.Add(this.updXPos);
			this.pnlCropPosition.Controls.Add(this.ctlCropPosition);
			this.pnlCropPosition.Controls.Add(this.lblCropPositionHeading);
			this.pnlCropPosition.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.pnlCropPosition.Location = new System.Drawing.Point(10, 55);
			this.pnlCropPosition.Name = "pnlCropPosition";
			this.pnlCropPosition.Size = new System.Drawing.Size(293, 62);
			this.pnlCropPosition.TabIndex = 5;
			this.pnlCropPosition.Visible = false;
			// 
			// chkSetCustomCropPosition
			// 
			this.chkSetCustomCropPosition.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.chkSetCustomCropPosition.DarkModeEnabled = false;
			this.chkSetCustomCropPosition.Location = new System.Drawing.Point(8, 25);
			this.chkSetCustomCropPosition.Name = "chkSetCustomCropPosition";
			this.chkSetCustomCropPosition.Size = new System.Drawing.Size(157, 17);
			this.chkSetCustomCropPosition.TabIndex = 17;
			this.chkSetCustomCropPosition.Text = "Set X/Y pixel position";
			this.chkSetCustomCropPosition.UseVisualStyleBackColor = true;
			// 
			// lblYPos
			// 
			this.lblYPos.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblYPos.DarkModeEnabled = false;
			this.lblYPos.Enabled = false;
			this.lblYPos.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblYPos.Location = new System.Drawing.Point(141, 42);
			this.lblYPos.Name = "lblYPos";
			this.lblYPos.Size = new System.Drawing.Size(15, 15);
			this.lblYPos.TabIndex = 16;
			this.lblYPos.Text = "Y";
			// 
			// updYPos
			// 
			this.updYPos.Enabled = false;
			this.updYPos.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.updYPos.Location = new System.Drawing.Point(158, 38);
			this.updYPos.Margin = new System.Windows.Forms.Padding(4);
			this.updYPos.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
			this.updYPos.Name = "updYPos";
			this.updYPos.Size = new System.Drawing.Size(69, 22);
			this.updYPos.TabIndex = 15;
			// 
			// lblXPos
			// 
			this.lblXPos.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblXPos.DarkModeEnabled = false;
			this.lblXPos.Enabled = false;
			this.lblXPos.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblXPos.Location = new System.Drawing.Point(141, 15);
			this.lblXPos.Name = "lblXPos";
			this.lblXPos.Size = new System.Drawing.Size(15, 15);
			this.lblXPos.TabIndex = 14;
			this.lblXPos.Text = "X";
			// 
			// updXPos
			// 
			this.updXPos.Enabled = false;
			this.updXPos.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.updXPos.Location = new System.Drawing.Point(158, 11);
			this.updXPos.Margin = new System.Windows.Forms.Padding(4);
			this.updXPos.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
			this.updXPos.Name = "updXPos";
			this.updXPos.Size = new System.Drawing.Size(69, 22);
			this.updXPos.TabIndex = 13;
			// 
			// ctlCropPosition
			// 
			this.ctlCropPosition.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.ctlCropPosition.DarkModeEnabled = false;
			this.ctlCropPosition.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.ctlCropPosition.IsEnabled = false;
			this.ctlCropPosition.Location = new System.Drawing.Point(8, 13);
			this.ctlCropPosition.Name = "ctlCropPosition";
			this.ctlCropPosition.SelectedPosition = Evvevia.Imaging.AnchorPosition.Center;
			this.ctlCropPosition.Size = new System.Drawing.Size(121, 42);
			this.ctlCropPosition.TabIndex = 12;
			// 
			// lblCropPositionHeading
			// 
			this.lblCropPositionHeading.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblCropPositionHeading.DarkModeEnabled = false;
			this.lblCropPositionHeading.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblCropPositionHeading.Location = new System.Drawing.Point(7, 3);
			this.lblCropPositionHeading.Name = "lblCropPositionHeading";
			this.lblCropPositionHeading.Size = new System.Drawing.Size(222, 15);
			this.lblCropPositionHeading.TabIndex = 11;
			this.lblCropPositionHeading.Text = "Position";
			// 
			// pnlResizeCheckboxes
			// 
			this.pnlResizeCheckboxes.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlResizeCheckboxes.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.pnlResizeCheckboxes.Controls.Add(this.chkMaintainAspectRatio);
			this.pnlResizeCheckboxes.Controls.Add(this.chkReverseWidthandHeight);
			this.pnlResizeCheckboxes.Controls.Add(this.chkDoNotEnlargeIfSmaller);
			this.pnlResizeCheckboxes.Location = new System.Drawing.Point(10, 79);
			this.pnlResizeCheckboxes.Name = "pnlResizeCheckboxes";
			this.pnlResizeCheckboxes.Size = new System.Drawing.Size(293, 105);
			this.pnlResizeCheckboxes.TabIndex = 15;
			// 
			// chkMaintainAspectRatio
			// 
			this.chkMaintainAspectRatio.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.chkMaintainAspectRatio.DarkModeEnabled = false;
			this.chkMaintainAspectRatio.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.chkMaintainAspectRatio.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkMaintainAspectRatio.Location = new System.Drawing.Point(10, 19);
			this.chkMaintainAspectRatio.Margin = new System.Windows.Forms.Padding(4);
			this.chkMaintainAspectRatio.Name = "chkMaintainAspectRatio";
			this.chkMaintainAspectRatio.Size = new System.Drawing.Size(187, 24);
			this.chkMaintainAspectRatio.TabIndex = 1;
			this.chkMaintainAspectRatio.Text = "Maintain Aspect Ratio";
			this.chkMaintainAspectRatio.UseVisualStyleBackColor = true;
			// 
			// chkReverseWidthandHeight
			// 
			this.chkReverseWidthandHeight.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.chkReverseWidthandHeight.DarkModeEnabled = false;
			this.chkReverseWidthandHeight.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.chkReverseWidthandHeight.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkReverseWidthandHeight.Location = new System.Drawing.Point(10, 51);
			this.chkReverseWidthandHeight.Margin = new System.Windows.Forms.Padding(4);
			this.chkReverseWidthandHeight.Name = "chkReverseWidthandHeight";
			this.chkReverseWidthandHeight.Size = new System.Drawing.Size(245, 24);
			this.chkReverseWidthandHeight.TabIndex = 6;
			this.chkReverseWidthandHeight.Text = "Reverse Width and Height";
			this.chkReverseWidthandHeight.UseVisualStyleBackColor = true;
			// 
			// chkDoNotEnlargeIfSmaller
			// 
			this.chkDoNotEnlargeIfSmaller.BackColor = System.Drawing.SystemColors.Control;
			this.chkDoNotEnlargeIfSmaller.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.chkDoNotEnlargeIfSmaller.DarkModeEnabled = false;
			this.chkDoNotEnlargeIfSmaller.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.chkDoNotEnlargeIfSmaller.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkDoNotEnlargeIfSmaller.Location = new System.Drawing.Point(10, 82);
			this.chkDoNotEnlargeIfSmaller.Margin = new System.Windows.Forms.Padding(4);
			this.chkDoNotEnlargeIfSmaller.Name = "chkDoNotEnlargeIfSmaller";
			this.chkDoNotEnlargeIfSmaller.Size = new System.Drawing.Size(265, 24);
			this.chkDoNotEnlargeIfSmaller.TabIndex = 0;
			this.chkDoNotEnlargeIfSmaller.Text = "Don\'t Resize If Image Smaller than Limit";
			this.chkDoNotEnlargeIfSmaller.UseVisualStyleBackColor = true;
			// 
			// pnlMainResizeControls
			// 
			this.pnlMainResizeControls.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlMainResizeControls.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.pnlMainResizeControls.Controls.Add(this.radCustomResize);
			this.pnlMainResizeControls.Controls.Add(this.radPresetResize);
			this.pnlMainResizeControls.Controls.Add(this.pnlPresetResize);
			this.pnlMainResizeControls.Controls.Add(this.pnlCustomResize);
			this.pnlMainResizeControls.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.pnlMainResizeControls.Location = new System.Drawing.Point(10, 0);
			this.pnlMainResizeControls.Name = "pnlMainResizeControls";
			this.pnlMainResizeControls.Size = new System.Drawing.Size(293, 39);
			this.pnlMainResizeControls.TabIndex = 3;
			// 
			// radCustomResize
			// 
			this.radCustomResize.BackColor = System.Drawing.SystemColors.Control;
			this.radCustomResize.Checked = true;
			this.radCustomResize.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.radCustomResize.DarkModeEnabled = false;
			this.radCustomResize.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radCustomResize.ForeColor = System.Drawing.Color.Black;
			this.radCustomResize.Location = new System.Drawing.Point(10, 13);
			this.radCustomResize.Margin = new System.Windows.Forms.Padding(4);
			this.radCustomResize.Name = "radCustomResize";
			this.radCustomResize.Size = new System.Drawing.Size(102, 24);
			this.radCustomResize.TabIndex = 14;
			this.radCustomResize.TabStop = true;
			this.radCustomResize.Text = "Custom Size";
			this.radCustomResize.UseVisualStyleBackColor = true;
			// 
			// radPresetResize
			// 
			this.radPresetResize.BackColor = System.Drawing.SystemColors.Control;
			this.radPresetResize.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.radPresetResize.DarkModeEnabled = false;
			this.radPresetResize.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radPresetResize.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radPresetResize.Location = new System.Drawing.Point(155, 13);
			this.radPresetResize.Margin = new System.Windows.Forms.Padding(4);
			this.radPresetResize.Name = "radPresetResize";
			this.radPresetResize.Size = new System.Drawing.Size(99, 24);
			this.radPresetResize.TabIndex = 13;
			this.radPresetResize.TabStop = true;
			this.radPresetResize.Text = "Select Preset";
			this.radPresetResize.UseVisualStyleBackColor = true;
			// 
			// pnlPresetResize
			// 
			this.pnlPresetResize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlPresetResize.Controls.Add(this.cboPresets);
			this.pnlPresetResize.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.pnlPresetResize.Location = new System.Drawing.Point(262, 10);
			this.pnlPresetResize.Margin = new System.Windows.Forms.Padding(4);
			this.pnlPresetResize.Name = "pnlPresetResize";
			this.pnlPresetResize.Size = new System.Drawing.Size(331, 23);
			this.pnlPresetResize.TabIndex = 12;
			this.pnlPresetResize.Visible = false;
			// 
			// cboPresets
			// 
			this.cboPresets.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cboPresets.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cboPresets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboPresets.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.cboPresets.FormattingEnabled = true;
			this.cboPresets.IntegralHeight = false;
			this.cboPresets.Location = new System.Drawing.Point(14, 4);
			this.cboPresets.Margin = new System.Windows.Forms.Padding(4);
			this.cboPresets.MaxDropDownItems = 12;
			this.cboPresets.Name = "cboPresets";
			this.cboPresets.Size = new System.Drawing.Size(310, 25);
			this.cboPresets.TabIndex = 11;
			// 
			// pnlCustomResize
			// 
			this.pnlCustomResize.BackColor = System.Drawing.SystemColors.Control;
			this.pnlCustomResize.Controls.Add(this.cboMeasurement);
			this.pnlCustomResize.Controls.Add(this.lblHeight);
			this.pnlCustomResize.Controls.Add(this.lblof);
			this.pnlCustomResize.Controls.Add(this.lblWidth);
			this.pnlCustomResize.Controls.Add(this.updPercentWidth);
			this.pnlCustomResize.Controls.Add(this.updPercentHeight);
			this.pnlCustomResize.Controls.Add(this.updCustomWidth);
			this.pnlCustomResize.Controls.Add(this.updCustomHeight);
			this.pnlCustomResize.Location = new System.Drawing.Point(10, 10);
			this.pnlCustomResize.Margin = new System.Windows.Forms.Padding(4);
			this.pnlCustomResize.Name = "pnlCustomResize";
			this.pnlCustomResize.Size = new System.Drawing.Size(436, 27);
			this.pnlCustomResize.TabIndex = 13;
			// 
			// cboMeasurement
			// 
			this.cboMeasurement.BackColor = System.Drawing.Color.White;
			this.cboMeasurement.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cboMeasurement.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMeasurement.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.cboMeasurement.FormattingEnabled = true;
			this.cboMeasurement.IntegralHeight = false;
			this.cboMeasurement.Location = new System.Drawing.Point(107, 0);
			this.cboMeasurement.Margin = new System.Windows.Forms.Padding(4);
			this.cboMeasurement.MaxDropDownItems = 12;
			this.cboMeasurement.Name = "cboMeasurement";
			this.cboMeasurement.Size = new System.Drawing.Size(205, 25);
			this.cboMeasurement.TabIndex = 12;
			// 
			// lblHeight
			// 
			this.lblHeight.BackColor = System.Drawing.SystemColors.Control;
			this.lblHeight.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblHeight.DarkModeEnabled = false;
			this.lblHeight.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.lblHeight.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblHeight.Location = new System.Drawing.Point(218, 3);
			this.lblHeight.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblHeight.Name = "lblHeight";
			this.lblHeight.Size = new System.Drawing.Size(59, 15);
			this.lblHeight.TabIndex = 10;
			this.lblHeight.Text = "Height";
			// 
			// lblof
			// 
			this.lblof.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblof.DarkModeEnabled = false;
			this.lblof.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblof.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblof.Location = new System.Drawing.Point(66, 5);
			this.lblof.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblof.Name = "lblof";
			this.lblof.Size = new System.Drawing.Size(38, 13);
			this.lblof.TabIndex = 10;
			this.lblof.Text = "% of ";
			// 
			// lblWidth
			// 
			this.lblWidth.BackColor = System.Drawing.SystemColors.Control;
			this.lblWidth.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblWidth.DarkModeEnabled = false;
			this.lblWidth.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.lblWidth.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblWidth.Location = new System.Drawing.Point(317, 3);
			this.lblWidth.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblWidth.Name = "lblWidth";
			this.lblWidth.Size = new System.Drawing.Size(59, 15);
			this.lblWidth.TabIndex = 10;
			this.lblWidth.Text = "Width";
			// 
			// updPercentWidth
			// 
			this.updPercentWidth.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.updPercentWidth.Location = new System.Drawing.Point(317, 3);
			this.updPercentWidth.Margin = new System.Windows.Forms.Padding(4);
			this.updPercentWidth.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.updPercentWidth.Name = "updPercentWidth";
			this.updPercentWidth.Size = new System.Drawing.Size(70, 22);
			this.updPercentWidth.TabIndex = 8;
			this.updPercentWidth.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.updPercentWidth.Visible = false;
			// 
			// updPercentHeight
			// 
			this.updPercentHeight.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.updPercentHeight.Location = new System.Drawing.Point(218, 3);
			this.updPercentHeight.Margin = new System.Windows.Forms.Padding(4);
			this.updPercentHeight.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
			this.updPercentHeight.Name = "updPercentHeight";
			this.updPercentHeight.Size = new System.Drawing.Size(69, 22);
			this.updPercentHeight.TabIndex = 7;
			this.updPercentHeight.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.updPercentHeight.Visible = false;
			// 
			// updCustomWidth
			// 
			this.updCustomWidth.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.updCustomWidth.Location = new System.Drawing.Point(317, 0);
			this.updCustomWidth.Margin = new System.Windows.Forms.Padding(4);
			this.updCustomWidth.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
			this.updCustomWidth.Name = "updCustomWidth";
			this.updCustomWidth.Size = new System.Drawing.Size(70, 22);
			this.updCustomWidth.TabIndex = 5;
			this.updCustomWidth.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			// 
			// updCustomHeight
			// 
			this.updCustomHeight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.updCustomHeight.Location = new System.Drawing.Point(218, 2);
			this.updCustomHeight.Margin = new System.Windows.Forms.Padding(4);
			this.updCustomHeight.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
			this.updCustomHeight.Name = "updCustomHeight";
			this.updCustomHeight.Size = new System.Drawing.Size(69, 22);
			this.updCustomHeight.TabIndex = 4;
			this.updCustomHeight.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			// 
			// pnlResizeToFit
			// 
			this.pnlResizeToFit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlResizeToFit.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.pnlResizeToFit.Controls.Add(this.ctlFitPosition);
			this.pnlResizeToFit.Controls.Add(this.csBackgroundColour);
			this.pnlResizeToFit.Controls.Add(this.lblResizeToFitBackColor);
			this.pnlResizeToFit.Controls.Add(this.lblResizeToFitPosition);
			this.pnlResizeToFit.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.pnlResizeToFit.Location = new System.Drawing.Point(10, 51);
			this.pnlResizeToFit.Name = "pnlResizeToFit";
			this.pnlResizeToFit.Size = new System.Drawing.Size(293, 28);
			this.pnlResizeToFit.TabIndex = 4;
			this.pnlResizeToFit.Visible = false;
			// 
			// ctlFitPosition
			// 
			this.ctlFitPosition.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.ctlFitPosition.DarkModeEnabled = false;
			this.ctlFitPosition.IsEnabled = false;
			this.ctlFitPosition.Location = new System.Drawing.Point(8, 15);
			this.ctlFitPosition.Name = "ctlFitPosition";
			this.ctlFitPosition.SelectedPosition = Evvevia.Imaging.AnchorPosition.Center;
			this.ctlFitPosition.Size = new System.Drawing.Size(121, 42);
			this.ctlFitPosition.TabIndex = 10;
			// 
			// csBackgroundColour
			// 
			this.csBackgroundColour.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.csBackgroundColour.DarkModeEnabeled = false;
			this.csBackgroundColour.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.csBackgroundColour.Location = new System.Drawing.Point(169, 15);
			this.csBackgroundColour.Name = "csBackgroundColour";
			this.csBackgroundColour.SelectedColor = System.Drawing.Color.Black;
			this.csBackgroundColour.Size = new System.Drawing.Size(117, 40);
			this.csBackgroundColour.TabIndex = 9;
			// 
			// lblResizeToFitBackColor
			// 
			this.lblResizeToFitBackColor.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblResizeToFitBackColor.DarkModeEnabled = false;
			this.lblResizeToFitBackColor.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblResizeToFitBackColor.Location = new System.Drawing.Point(167, 5);
			this.lblResizeToFitBackColor.Name = "lblResizeToFitBackColor";
			this.lblResizeToFitBackColor.Size = new System.Drawing.Size(70, 15);
			this.lblResizeToFitBackColor.TabIndex = 6;
			this.lblResizeToFitBackColor.Text = "Background";
			// 
			// lblResizeToFitPosition
			// 
			this.lblResizeToFitPosition.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblResizeToFitPosition.DarkModeEnabled = false;
			this.lblResizeToFitPosition.Font = new System.Drawing.Font("Segoe UI", 6.75F);
			this.lblResizeToFitPosition.Location = new System.Drawing.Point(8, 5);
			this.lblResizeToFitPosition.Name = "lblResizeToFitPosition";
			this.lblResizeToFitPosition.Size = new System.Drawing.Size(222, 15);
			this.lblResizeToFitPosition.TabIndex = 5;
			this.lblResizeToFitPosition.Text = "Position";
			// 
			// pnlSideResize
			// 
			this.pnlSideResize.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.pnlSideResize.BackColor = System.Drawing.SystemColors.Control;
			this.pnlSideResize.Controls.Add(this.updPercentSide);
			this.pnlSideResize.Controls.Add(this.lblSideAspectRatioAlways);
			this.pnlSideResize.Controls.Add(this.cboSideChoice);
			this.pnlSideResize.Controls.Add(this.cboSideMeasurementUnit);
			this.pnlSideResize.Controls.Add(this.updCustomSide);
			this.pnlSideResize.Location = new System.Drawing.Point(10, 15);
			this.pnlSideResize.Margin = new System.Windows.Forms.Padding(4);
			this.pnlSideResize.Name = "pnlSideResize";
			this.pnlSideResize.Size = new System.Drawing.Size(293, 27);
			this.pnlSideResize.TabIndex = 11;
			this.pnlSideResize.Visible = false;
			// 
			// updPercentSide
			// 
			this.updPercentSide.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.updPercentSide.Location = new System.Drawing.Point(164, 2);
			this.updPercentSide.Margin = new System.Windows.Forms.Padding(4);
			this.updPercentSide.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.updPercentSide.Name = "updPercentSide";
			this.updPercentSide.Size = new System.Drawing.Size(82, 22);
			this.updPercentSide.TabIndex = 10;
			this.updPercentSide.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.updPercentSide.Visible = false;
			// 
			// lblSideAspectRatioAlways
			// 
			this.lblSideAspectRatioAlways.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.lblSideAspectRatioAlways.DarkModeEnabled = false;
			this.lblSideAspectRatioAlways.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.lblSideAspectRatioAlways.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblSideAspectRatioAlways.Location = new System.Drawing.Point(3, 5);
			this.lblSideAspectRatioAlways.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lblSideAspectRatioAlways.Name = "lblSideAspectRatioAlways";
			this.lblSideAspectRatioAlways.Size = new System.Drawing.Size(158, 15);
			this.lblSideAspectRatioAlways.TabIndex = 8;
			this.lblSideAspectRatioAlways.Text = "Maintain aspect ratio";
			// 
			// cboSideChoice
			// 
			this.cboSideChoice.BackColor = System.Drawing.Color.White;
			this.cboSideChoice.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cboSideChoice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSideChoice.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.cboSideChoice.FormattingEnabled = true;
			this.cboSideChoice.IntegralHeight = false;
			this.cboSideChoice.Location = new System.Drawing.Point(0, 0);
			this.cboSideChoice.Margin = new System.Windows.Forms.Padding(4);
			this.cboSideChoice.MaxDropDownItems = 12;
			this.cboSideChoice.Name = "cboSideChoice";
			this.cboSideChoice.Size = new System.Drawing.Size(158, 25);
			this.cboSideChoice.TabIndex = 7;
			// 
			// cboSideMeasurementUnit
			// 
			this.cboSideMeasurementUnit.BackColor = System.Drawing.Color.White;
			this.cboSideMeasurementUnit.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.cboSideMeasurementUnit.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboSideMeasurementUnit.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.cboSideMeasurementUnit.FormattingEnabled = true;
			this.cboSideMeasurementUnit.IntegralHeight = false;
			this.cboSideMeasurementUnit.Location = new System.Drawing.Point(250, 0);
			this.cboSideMeasurementUnit.Margin = new System.Windows.Forms.Padding(4);
			this.cboSideMeasurementUnit.MaxDropDownItems = 12;
			this.cboSideMeasurementUnit.Name = "cboSideMeasurementUnit";
			this.cboSideMeasurementUnit.Size = new System.Drawing.Size(111, 25);
			this.cboSideMeasurementUnit.TabIndex = 11;
			// 
			// updCustomSide
			// 
			this.updCustomSide.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.updCustomSide.Location = new System.Drawing.Point(164, 2);
			this.updCustomSide.Margin = new System.Windows.Forms.Padding(4);
			this.updCustomSide.Maximum = new decimal(new int[] {
            20000,
            0,
            0,
            0});
			this.updCustomSide.Name = "updCustomSide";
			this.updCustomSide.Size = new System.Drawing.Size(82, 22);
			this.updCustomSide.TabIndex = 5;
			this.updCustomSide.Value = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			// 
			// chkResizeToFit
			// 
			this.chkResizeToFit.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.chkResizeToFit.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.chkResizeToFit.DarkModeEnabled = false;
			this.chkResizeToFit.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.chkResizeToFit.ForeColor = System.Drawing.SystemColors.ControlText;
			this.chkResizeToFit.Location = new System.Drawing.Point(24, 41);
			this.chkResizeToFit.Margin = new System.Windows.Forms.Padding(4);
			this.chkResizeToFit.Name = "chkResizeToFit";
			this.chkResizeToFit.Size = new System.Drawing.Size(97, 24);
			this.chkResizeToFit.TabIndex = 10;
			this.chkResizeToFit.Text = "Resize to fit";
			this.chkResizeToFit.UseVisualStyleBackColor = true;
			this.chkResizeToFit.Visible = false;
			// 
			// radSideResize
			// 
			this.radSideResize.AutoSize = true;
			this.radSideResize.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.radSideResize.DarkModeEnabled = false;
			this.radSideResize.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.radSideResize.ForeColor = System.Drawing.SystemColors.ControlText;
			this.radSideResize.Location = new System.Drawing.Point(205, 287);
			this.radSideResize.Margin = new System.Windows.Forms.Padding(4);
			this.radSideResize.Name = "radSideResize";
			this.radSideResize.Size = new System.Drawing.Size(17, 16);
			this.radSideResize.TabIndex = 9;
			this.radSideResize.TabStop = true;
			this.radSideResize.Text = "";
			this.radSideResize.UseVisualStyleBackColor = true;
			this.radSideResize.Visible = false;
			// 
			// checkBox1
			// 
			this.checkBox1.AutoSize = true;
			this.checkBox1.DarkModeBackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(79)))), ((int)(((byte)(79)))), ((int)(((byte)(79)))));
			this.checkBox1.DarkModeEnabled = false;
			this.checkBox1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.checkBox1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.checkBox1.Location = new System.Drawing.Point(26, 287);
			this.checkBox1.Margin = new System.Windows.Forms.Padding(4);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(153, 24);
			this.checkBox1.TabIndex = 8;
			this.checkBox1.Text = "Sharpen When Resizing";
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.Visible = false;
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.SystemColors.Control;
			this.imageList1.Images.SetKeyName(0, "center.ico");
			this.imageList1.Images.SetKeyName(1, "fit.ico");
			this.imageList1.Images.SetKeyName(2, "fit2.ico");
			this.imageList1.Images.SetKeyName(3, "fullcrop.ico");
			this.imageList1.Images.SetKeyName(4, "fullcrop2.ico");
			// 
			// ctlResizeModeControls
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.panel1);
			this.DoubleBuffered = true;
			this.ForeColor = System.Drawing.Color.Black;
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ctlResizeModeControls";
			this.Size = new System.Drawing.Size(314, 126);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.pnlCropPosition.ResumeLayout(false);
			this.pnlResizeCheckboxes.ResumeLayout(false);
			this.pnlMainResizeControls.ResumeLayout(false);
			this.pnlPresetResize.ResumeLayout(false);
			this.pnlCustomResize.ResumeLayout(false);
			this.pnlResizeToFit.ResumeLayout(false);
			this.pnlSideResize.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel pnlMainResizeControls;
		private System.Windows.Forms.Panel pnlPresetResize;
		private System.Windows.Forms.Panel pnlCustomResize;
		private System.Windows.Forms.NumericUpDown updCustomWidth;
		private System.Windows.Forms.NumericUpDown updCustomHeight;
		private DarkUI.Controls.DarkRadioButton radPresetResize;
		private System.Windows.Forms.ImageList imageList1;
		private DarkUI.Controls.DarkRadioButton radCustomResize;
		private DarkUI.Controls.DarkCheckBox checkBox1;
		private DarkUI.Controls.DarkRadioButton radSideResize;
		private System.Windows.Forms.Panel pnlSideResize;
		private System.Windows.Forms.NumericUpDown updCustomSide;
		private DarkUI.Controls.DarkComboBox cboSideChoice;
		private DarkUI.Controls.DarkCheckBox chkResizeToFit;
		private System.Windows.Forms.Panel pnlResizeToFit;
		private DarkUI.Controls.DarkLabel lblResizeToFitBackColor;
		private DarkUI.Controls.DarkLabel lblResizeToFitPosition;
		private ctlRelativePositionSelector ctlFitPosition;
		private ctlColorSelector csBackgroundColour;
		private DarkUI.Controls.DarkComboBox cboSideMeasurementUnit;
		private DarkUI.Controls.DarkLabel lblSideAspectRatioAlways;
		private System.Windows.Forms.NumericUpDown updPercentWidth;
		private System.Windows.Forms.NumericUpDown updPercentHeight;
		private DarkUI.Controls.DarkLabel lblHeight;
		private DarkUI.Controls.DarkLabel lblof;
		private DarkUI.Controls.DarkLabel lblWidth;
		private System.Windows.Forms.NumericUpDown updPercentSide;
		private DarkUI.Controls.DarkComboBox cboMeasurement;
		private ctlRelativePositionSelector ctlCropPosition;
		private DarkUI.Controls.DarkLabel lblCropPositionHeading;
		private System.Windows.Forms.Panel pnlCropPosition;
		private System.Windows.Forms.Panel pnlResizeCheckboxes;
		private DarkUI.Controls.DarkCheckBox chkMaintainAspectRatio;
		private DarkUI.Controls.DarkCheckBox chkReverseWidthandHeight;
		private DarkUI.Controls.DarkCheckBox chkDoNotEnlargeIfSmaller;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.ToolTip toolTipPositions;
		private DarkUI.Controls.DarkLabel lblXPos;
		private System.Windows.Forms.NumericUpDown updXPos;
		private DarkUI.Controls.DarkLabel lblYPos;
		private System.Windows.Forms.NumericUpDown updYPos;
		private DarkUI.Controls.DarkComboBox cboPresets;
		private DarkUI.Controls.DarkCheckBox chkSetCustomCropPosition;
	}
}

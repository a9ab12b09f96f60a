namespace Evvevia
{
    partial class frmRestore
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRestore));
            this.lblProgress = new System.Windows.Forms.Label();
            this.bkgResizeWorker = new System.ComponentModel.BackgroundWorker();
            this.picResizePreview = new System.Windows.Forms.PictureBox();
            this.toolTipExportToCSV = new System.Windows.Forms.ToolTip(this.components);
            this.saveFileDialogCSV = new System.Windows.Forms.SaveFileDialog();
            this.picProgress = new System.Windows.Forms.PictureBox();
            this.lblDetails = new System.Windows.Forms.Label();
            this.picDetails = new System.Windows.Forms.PictureBox();
            this.lvwDetails = new System.Windows.Forms.ListView();
            this.colFilename = new System.Windows.Forms.ColumnHeader();
            this.colErrorMessage = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.lblResult = new System.Windows.Forms.Label();
            this.prgResizeProgress = new Evvevia.Third_Party_controls.Windows7ProgressBar.Windows7ProgressBar();
            this.btnExportToCSV = new RibbonStyle.RibbonMenuButton();
            this.btnOpenOutput = new RibbonStyle.RibbonMenuButton();
            this.btnCancel = new RibbonStyle.RibbonMenuButton();
            this.SuspendLayout();
            // 
            // lblProgress
            // 
            this.lblProgress.AutoEllipsis = true;
            this.lblProgress.BackColor = System.Drawing.Color.White;
            this.lblProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblProgress.ForeColor = System.Drawing.Color.Green;
            this.lblProgress.Location = new System.Drawing.Point(66, 12);
            this.lblProgress.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(406, 20);
            this.lblProgress.TabIndex = 0;
            this.lblProgress.Text = "";
            // 
            // bkgResizeWorker
            // 
            this.bkgResizeWorker.WorkerReportsProgress = true;
            this.bkgResizeWorker.WorkerSupportsCancellation = true;
            this.bkgResizeWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bkgResizeWorker_DoWork);
            // 
            // picResizePreview
            // 
            this.picResizePreview.BackColor = System.Drawing.Color.Transparent;
            this.picResizePreview.Location = new System.Drawing.Point(12, 12);
            this.picResizePreview.Margin = new System.Windows.Forms.Padding(0);
            this.picResizePreview.Name = "picResizePreview";
            this.picResizePreview.Size = new System.Drawing.Size(48, 48);
            this.picResizePreview.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picResizePreview.TabIndex = 1;
            this.picResizePreview.TabStop = false;
            this.picResizePreview.Visible = false;
            // 
            // saveFileDialogCSV
            // 
            this.saveFileDialogCSV.DefaultExt = "csv";
            // 
            // picProgress
            // 
            this.picProgress.BackColor = System.Drawing.Color.White;
            this.picProgress.Image = global::Evvevia.Properties.Resources.Success_icon48;
            this.picProgress.Location = new System.Drawing.Point(12, 12);
            this.picProgress.Name = "picProgress";
            this.picProgress.Size = new System.Drawing.Size(48, 48);
            this.picProgress.TabIndex = 2;
            this.picProgress.TabStop = false;
            this.picProgress.Visible = false;
            // 
            // lblDetails
            // 
            this.lblDetails.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDetails.Location = new System.Drawing.Point(32, 80);
            this.lblDetails.Name = "lblDetails";
            this.lblDetails.Size = new System.Drawing.Size(120, 16);
            this.lblDetails.TabIndex = 3;
            this.lblDetails.Text = "";
            this.lblDetails.Visible = false;
            // 
            // picDetails
            // 
            this.picDetails.BackColor = System.Drawing.Color.Transparent;
            this.picDetails.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picDetails.Image = global::Evvevia.Properties.Resources.DownArrow;
            this.picDetails.Location = new System.Drawing.Point(12, 80);
            this.picDetails.Name = "picDetails";
            this.picDetails.Size = new System.Drawing.Size(16, 16);
            this.picDetails.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picDetails.TabIndex = 4;
            this.picDetails.TabStop = false;
            this.picDetails.Visible = false;
            // 
            // lvwDetails
            // 
            this.lvwDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colFilename,
            this.colErrorMessage});
            this.lvwDetails.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lvwDetails.FullRowSelect = true;
            this.lvwDetails.LargeImageList = this.imageList1;
            this.lvwDetails.Location = new System.Drawing.Point(12, 116);
            this.lvwDetails.Name = "lvwDetails";
            this.lvwDetails.ShowItemToolTips = true;
            this.lvwDetails.Size = new System.Drawing.Size(460, 193);
            this.lvwDetails.SmallImageList = this.imageList1;
            this.lvwDetails.TabIndex = 5;
            this.lvwDetails.UseCompatibleStateImageBehavior = false;
            this.lvwDetails.View = System.Windows.Forms.View.Details;
            // 
            // colFilename
            // 
            this.colFilename.Text = "";
            this.colFilename.Width = 220;
            // 
            // colErrorMessage
            // 
            this.colErrorMessage.Text = "";
            this.colErrorMessage.Width = 220;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "success");
            this.imageList1.Images.SetKeyName(1, "error");
            this.imageList1.Images.SetKeyName(2, "warning");
            // 
            // lblResult
            // 
            this.lblResult.AutoEllipsis = true;
            this.lblResult.BackColor = System.Drawing.Color.White;
            this.lblResult.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblResult.ForeColor = System.Drawing.Color.FromArgb(0, 128, 0);
            this.lblResult.Location = new System.Drawing.Point(66, 12);
            this.lblResult.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new System.Drawing.Size(406, 48);
            this.lblResult.TabIndex = 6;
            this.lblResult.Text = "";
            this.lblResult.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblResult.Visible = false;
            // 
            // prgResizeProgress
            // 
            this.prgResizeProgress.ContainerControl = this;
            this.prgResizeProgress.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.prgResizeProgress.ForeColor = System.Drawing.Color.Black;
            this.prgResizeProgress.Location = new System.Drawing.Point(66, 38);
            this.prgResizeProgress.Name = "prgResizeProgress";
            this.prgResizeProgress.ShowInTaskbar = false;
            this.prgResizeProgress.Size = new System.Drawing.Size(406, 22);
            this.prgResizeProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.prgResizeProgress.TabIndex = 7;
            // 
            // btnExportToCSV
            // 
            this.btnExportToCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExportToCSV.Arrow = RibbonStyle.RibbonMenuButton.e_arrow.none;
            this.btnExportToCSV.BackColor = System.Drawing.Color.White;
            this.btnExportToCSV.ColorBase = System.Drawing.SystemColors.ButtonShadow;
            this.btnExportToCSV.ColorBaseStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnExportToCSV.ColorOn = System.Drawing.Color.FromArgb(255, 214, 78);
            this.btnExportToCSV.ColorOnStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnExportToCSV.ColorPress = System.Drawing.Color.FromArgb(255, 183, 0);
            this.btnExportToCSV.ColorPressStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnExportToCSV.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnExportToCSV.FadingSpeed = 35;
            this.btnExportToCSV.FlatAppearance.BorderSize = 0;
            this.btnExportToCSV.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnExportToCSV.GroupPos = RibbonStyle.RibbonMenuButton.e_groupPos.None;
            this.btnExportToCSV.Image = global::Evvevia.Properties.Resources.csv_text;
            this.btnExportToCSV.ImageLocation = RibbonStyle.RibbonMenuButton.e_imagelocation.None;
            this.btnExportToCSV.ImageOffset = 0;
            this.btnExportToCSV.IsPressed = false;
            this.btnExportToCSV.KeepPress = false;
            this.btnExportToCSV.Location = new System.Drawing.Point(162, 72);
            this.btnExportToCSV.Margin = new System.Windows.Forms.Padding(4);
            this.btnExportToCSV.MaxImageSize = new System.Drawing.Point(0, 0);
            this.btnExportToCSV.MenuPos = new System.Drawing.Point(0, 0);
            this.btnExportToCSV.Name = "btnExportToCSV";
            this.btnExportToCSV.Radius = 6;
            this.btnExportToCSV.ShowBase = RibbonStyle.RibbonMenuButton.e_showbase.Yes;
            this.btnExportToCSV.ShowBorder = true;
            this.btnExportToCSV.Size = new System.Drawing.Size(36, 32);
            this.btnExportToCSV.SplitButton = RibbonStyle.RibbonMenuButton.e_splitbutton.No;
            this.btnExportToCSV.SplitDistance = 0;
            this.btnExportToCSV.TabIndex = 8;
            this.btnExportToCSV.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.btnExportToCSV.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnExportToCSV.Title = "";
            this.btnExportToCSV.UseVisualStyleBackColor = false;
            // 
            // btnOpenOutput
            // 
            this.btnOpenOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOpenOutput.Arrow = RibbonStyle.RibbonMenuButton.e_arrow.none;
            this.btnOpenOutput.BackColor = System.Drawing.Color.Green;
            this.btnOpenOutput.ColorBase = System.Drawing.Color.Green;
            this.btnOpenOutput.ColorBaseStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnOpenOutput.ColorOn = System.Drawing.Color.FromArgb(0, 160, 0);
            this.btnOpenOutput.ColorOnStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnOpenOutput.ColorPress = System.Drawing.Color.FromArgb(0, 100, 0);
            this.btnOpenOutput.ColorPressStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnOpenOutput.FadingSpeed = 35;
            this.btnOpenOutput.FlatAppearance.BorderSize = 0;
            this.btnOpenOutput.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOpenOutput.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnOpenOutput.ForeColor = System.Drawing.Color.White;
            this.btnOpenOutput.GroupPos = RibbonStyle.RibbonMenuButton.e_groupPos.None;
            this.btnOpenOutput.ImageLocation = RibbonStyle.RibbonMenuButton.e_imagelocation.None;
            this.btnOpenOutput.ImageOffset = 0;
            this.btnOpenOutput.IsPressed = false;
            this.btnOpenOutput.KeepPress = false;
            this.btnOpenOutput.Location = new System.Drawing.Point(206, 72);
            this.btnOpenOutput.Margin = new System.Windows.Forms.Padding(4);
            this.btnOpenOutput.MaxImageSize = new System.Drawing.Point(0, 0);
            this.btnOpenOutput.MenuPos = new System.Drawing.Point(0, 0);
            this.btnOpenOutput.Name = "btnOpenOutput";
            this.btnOpenOutput.Radius = 6;
            this.btnOpenOutput.ShowBase = RibbonStyle.RibbonMenuButton.e_showbase.Yes;
            this.btnOpenOutput.ShowBorder = true;
            this.btnOpenOutput.Size = new System.Drawing.Size(160, 32);
            this.btnOpenOutput.SplitButton = RibbonStyle.RibbonMenuButton.e_splitbutton.No;
            this.btnOpenOutput.SplitDistance = 0;
            this.btnOpenOutput.TabIndex = 9;
            this.btnOpenOutput.Text = Localization.PerformingProcessing_frmProgress_btnOpenDestination;
            this.btnOpenOutput.Title = "";
            this.btnOpenOutput.UseVisualStyleBackColor = false;
            this.btnOpenOutput.Visible = false;
            this.btnOpenOutput.Click += new System.EventHandler(this.btnOpenOutput_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Arrow = RibbonStyle.RibbonMenuButton.e_arrow.none;
            this.btnCancel.BackColor = System.Drawing.Color.DarkRed;
            this.btnCancel.ColorBase = System.Drawing.Color.DarkRed;
            this.btnCancel.ColorBaseStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnCancel.ColorOn = System.Drawing.Color.FromArgb(192, 0, 0);
            this.btnCancel.ColorOnStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnCancel.ColorPress = System.Drawing.Color.FromArgb(100, 0, 0);
            this.btnCancel.ColorPressStroke = System.Drawing.Color.FromArgb(0, 255, 255, 255);
            this.btnCancel.FadingSpeed = 35;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCancel.ForeColor = System.Drawing.Color.White;
            this.btnCancel.GroupPos = RibbonStyle.RibbonMenuButton.e_groupPos.None;
            this.btnCancel.ImageLocation = RibbonStyle.RibbonMenuButton.e_imagelocation.None;
            this.btnCancel.ImageOffset = 0;
            this.btnCancel.IsPressed = false;
            this.btnCancel.KeepPress = false;
            this.btnCancel.Location = new System.Drawing.Point(372, 72);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.MaxImageSize = new System.Drawing.Point(0, 0);
            this.btnCancel.MenuPos = new System.Drawing.Point(0, 0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Radius = 6;
            this.btnCancel.ShowBase = RibbonStyle.RibbonMenuButton.e_showbase.Yes;
            this.btnCancel.ShowBorder = true;
            this.btnCancel.Size = new System.Drawing.Size(100, 32);
            this.btnCancel.SplitButton = RibbonStyle.RibbonMenuButton.e_splitbutton.No;
            this.btnCancel.SplitDistance = 0;
            this.btnCancel.TabIndex = 10;
            this.btnCancel.Text = Localization.PerformingProcessing_frmProgress_btnCancel;
            this.btnCancel.Title = "";
            this.btnCancel.UseVisualStyleBackColor = false;
            // 
            // frmRestore
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(484, 321);
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.prgResizeProgress);
            this.Controls.Add(this.lvwDetails);
            this.Controls.Add(this.picDetails);
            this.Controls.Add(this.lblDetails);
            this.Controls.Add(this.picProgress);
            this.Controls.Add(this.btnExportToCSV);
            this.Controls.Add(this.btnOpenOutput);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.picResizePreview);
            this.Controls.Add(this.lblProgress);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRestore";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblProgress;
        private System.ComponentModel.BackgroundWorker bkgResizeWorker;
        private System.Windows.Forms.PictureBox picResizePreview;
        private RibbonStyle.RibbonMenuButton btnCancel;
        private RibbonStyle.RibbonMenuButton btnOpenOutput;
        private RibbonStyle.RibbonMenuButton btnExportToCSV;
        private System.Windows.Forms.ToolTip toolTipExportToCSV;
        private System.Windows.Forms.SaveFileDialog saveFileDialogCSV;
        private System.Windows.Forms.PictureBox picProgress;
        private System.Windows.Forms.Label lblDetails;
        private System.Windows.Forms.PictureBox picDetails;
        private System.Windows.Forms.ListView lvwDetails;
        private System.Windows.Forms.ColumnHeader colFilename;
        private System.Windows.Forms.ColumnHeader colErrorMessage;
        private System.Windows.Forms.ImageList imageList1;
        private Evvevia.Third_Party_controls.Windows7ProgressBar.Windows7ProgressBar prgResizeProgress;
        private System.Windows.Forms.Label lblResult;
    }
}

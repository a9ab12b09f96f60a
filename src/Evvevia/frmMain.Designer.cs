namespace Evvevia
{
    partial class frmMain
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
            this.lstPhotos = new Evvevia.Windows.Forms.OriginalImageListView.ImageListView();
            this.pnlOptions = new System.Windows.Forms.Panel();
            this.chkSameAsOriginal = new System.Windows.Forms.CheckBox();
            this.lblDestination = new System.Windows.Forms.Label();
            this.txtDestination = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.chkZip = new System.Windows.Forms.CheckBox();
            this.chkBackup = new System.Windows.Forms.CheckBox();
            this.lblFormat = new System.Windows.Forms.Label();
            this.cboFormat = new System.Windows.Forms.ComboBox();
            this.lblOverwrite = new System.Windows.Forms.Label();
            this.cboOverwrite = new System.Windows.Forms.ComboBox();
            this.lblMode = new System.Windows.Forms.Label();
            this.cboMode = new System.Windows.Forms.ComboBox();
            this.pnlResize = new System.Windows.Forms.Panel();
            this.ctlResize = new Evvevia.View_controls.ctlResizeModeControls();
            this.btnStart = new System.Windows.Forms.Button();
            this.pnlOptions.SuspendLayout();
            this.pnlResize.SuspendLayout();
            this.SuspendLayout();
            // 
            // lstPhotos
            // 
            this.lstPhotos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPhotos.Name = "lstPhotos";
            this.lstPhotos.TabIndex = 0;
            // 
            // pnlOptions
            // 
            this.pnlOptions.Controls.Add(this.chkSameAsOriginal);
            this.pnlOptions.Controls.Add(this.lblDestination);
            this.pnlOptions.Controls.Add(this.txtDestination);
            this.pnlOptions.Controls.Add(this.btnBrowse);
            this.pnlOptions.Controls.Add(this.chkZip);
            this.pnlOptions.Controls.Add(this.chkBackup);
            this.pnlOptions.Controls.Add(this.lblFormat);
            this.pnlOptions.Controls.Add(this.cboFormat);
            this.pnlOptions.Controls.Add(this.lblOverwrite);
            this.pnlOptions.Controls.Add(this.cboOverwrite);
            this.pnlOptions.Controls.Add(this.lblMode);
            this.pnlOptions.Controls.Add(this.cboMode);
            this.pnlOptions.Controls.Add(this.btnStart);
            this.pnlOptions.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlOptions.Name = "pnlOptions";
            this.pnlOptions.Size = new System.Drawing.Size(860, 112);
            this.pnlOptions.TabIndex = 1;
            // 
            // lblDestination
            // 
            this.lblDestination.Location = new System.Drawing.Point(8, 12);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(110, 20);
            this.lblDestination.Text = "Destination folder:";
            // 
            // txtDestination
            // 
            this.txtDestination.Location = new System.Drawing.Point(120, 9);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(330, 20);
            this.txtDestination.TabIndex = 1;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(456, 8);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(32, 22);
            this.btnBrowse.TabIndex = 2;
            this.btnBrowse.Text = "...";
            // 
            // chkZip
            // 
            this.chkZip.Location = new System.Drawing.Point(496, 9);
            this.chkZip.Name = "chkZip";
            this.chkZip.Size = new System.Drawing.Size(220, 20);
            this.chkZip.TabIndex = 8;
            this.chkZip.Text = "Into a zip file";
            // 
            // chkBackup
            // 
            this.chkBackup.Location = new System.Drawing.Point(496, 32);
            this.chkBackup.Name = "chkBackup";
            this.chkBackup.Size = new System.Drawing.Size(220, 34);
            this.chkBackup.TabIndex = 9;
            this.chkBackup.Text = "Back up originals before processing";
            // 
            // chkSameAsOriginal
            // 
            this.chkSameAsOriginal.Location = new System.Drawing.Point(120, 34);
            this.chkSameAsOriginal.Name = "chkSameAsOriginal";
            this.chkSameAsOriginal.Size = new System.Drawing.Size(330, 20);
            this.chkSameAsOriginal.TabIndex = 3;
            this.chkSameAsOriginal.Text = "Save into the folder of each original";
            // 
            // lblFormat
            // 
            this.lblFormat.Location = new System.Drawing.Point(8, 62);
            this.lblFormat.Name = "lblFormat";
            this.lblFormat.Size = new System.Drawing.Size(110, 20);
            this.lblFormat.Text = "Output format:";
            // 
            // cboFormat
            // 
            this.cboFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboFormat.Items.AddRange(new object[] {
            "Same as original",
            "BMP",
            "JPEG",
            "GIF",
            "PNG",
            "TIFF",
            "Targa"});
            this.cboFormat.Location = new System.Drawing.Point(120, 59);
            this.cboFormat.Name = "cboFormat";
            this.cboFormat.Size = new System.Drawing.Size(140, 21);
            this.cboFormat.TabIndex = 4;
            // 
            // lblOverwrite
            // 
            this.lblOverwrite.Location = new System.Drawing.Point(270, 62);
            this.lblOverwrite.Name = "lblOverwrite";
            this.lblOverwrite.Size = new System.Drawing.Size(90, 20);
            this.lblOverwrite.Text = "If a file exists:";
            // 
            // cboOverwrite
            // 
            this.cboOverwrite.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboOverwrite.Items.AddRange(new object[] {
            "Ask",
            "Overwrite",
            "Skip",
            "Rename"});
            this.cboOverwrite.Location = new System.Drawing.Point(360, 59);
            this.cboOverwrite.Name = "cboOverwrite";
            this.cboOverwrite.Size = new System.Drawing.Size(128, 21);
            this.cboOverwrite.TabIndex = 5;
            // 
            // lblMode
            // 
            this.lblMode.Location = new System.Drawing.Point(8, 88);
            this.lblMode.Name = "lblMode";
            this.lblMode.Size = new System.Drawing.Size(110, 20);
            this.lblMode.Text = "Mode:";
            // 
            // cboMode
            // 
            this.cboMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboMode.Items.AddRange(new object[] {
            "Resize",
            "Crop to size",
            "Crop to fill"});
            this.cboMode.Location = new System.Drawing.Point(120, 85);
            this.cboMode.Name = "cboMode";
            this.cboMode.Size = new System.Drawing.Size(140, 21);
            this.cboMode.TabIndex = 6;
            // 
            // pnlResize
            // 
            this.pnlResize.AutoScroll = true;
            this.pnlResize.Controls.Add(this.ctlResize);
            this.pnlResize.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlResize.Name = "pnlResize";
            this.pnlResize.Size = new System.Drawing.Size(340, 328);
            this.pnlResize.TabIndex = 2;
            // 
            // ctlResize
            // 
            this.ctlResize.Location = new System.Drawing.Point(4, 4);
            this.ctlResize.Name = "ctlResize";
            this.ctlResize.TabIndex = 0;
            // 
            // btnStart
            // 
            this.btnStart.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnStart.Location = new System.Drawing.Point(740, 72);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(108, 32);
            this.btnStart.TabIndex = 7;
            this.btnStart.Text = "Start";
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(860, 500);
            this.Controls.Add(this.lstPhotos);
            this.Controls.Add(this.pnlResize);
            this.Controls.Add(this.pnlOptions);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Evvevia";
            this.pnlOptions.ResumeLayout(false);
            this.pnlOptions.PerformLayout();
            this.pnlResize.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        internal Evvevia.Windows.Forms.OriginalImageListView.ImageListView lstPhotos;
        private System.Windows.Forms.Panel pnlOptions;
        internal System.Windows.Forms.CheckBox chkSameAsOriginal;
        private System.Windows.Forms.Label lblDestination;
        internal System.Windows.Forms.TextBox txtDestination;
        private System.Windows.Forms.Button btnBrowse;
        internal System.Windows.Forms.CheckBox chkZip;
        internal System.Windows.Forms.CheckBox chkBackup;
        private System.Windows.Forms.Label lblFormat;
        internal System.Windows.Forms.ComboBox cboFormat;
        private System.Windows.Forms.Label lblOverwrite;
        internal System.Windows.Forms.ComboBox cboOverwrite;
        private System.Windows.Forms.Label lblMode;
        internal System.Windows.Forms.ComboBox cboMode;
        private System.Windows.Forms.Panel pnlResize;
        internal Evvevia.View_controls.ctlResizeModeControls ctlResize;
        internal System.Windows.Forms.Button btnStart;
    }
}

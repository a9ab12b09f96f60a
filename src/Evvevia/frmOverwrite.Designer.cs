namespace Evvevia
{
    partial class frmOverwrite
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
            this.lblPrompt = new System.Windows.Forms.Label();
            this.btnOverwrite = new System.Windows.Forms.Button();
            this.lblOverwrite = new System.Windows.Forms.Label();
            this.btnSkip = new System.Windows.Forms.Button();
            this.lblSkip = new System.Windows.Forms.Label();
            this.btnRename = new System.Windows.Forms.Button();
            this.lblRename = new System.Windows.Forms.Label();
            this.chkApplyToAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblPrompt
            // 
            this.lblPrompt.AutoEllipsis = true;
            this.lblPrompt.Location = new System.Drawing.Point(12, 12);
            this.lblPrompt.Name = "lblPrompt";
            this.lblPrompt.Size = new System.Drawing.Size(436, 36);
            this.lblPrompt.TabIndex = 0;
            // 
            // btnOverwrite
            // 
            this.btnOverwrite.Location = new System.Drawing.Point(12, 56);
            this.btnOverwrite.Name = "btnOverwrite";
            this.btnOverwrite.Size = new System.Drawing.Size(120, 28);
            this.btnOverwrite.TabIndex = 1;
            // 
            // lblOverwrite
            // 
            this.lblOverwrite.Location = new System.Drawing.Point(140, 56);
            this.lblOverwrite.Name = "lblOverwrite";
            this.lblOverwrite.Size = new System.Drawing.Size(308, 28);
            this.lblOverwrite.TabIndex = 2;
            this.lblOverwrite.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnSkip
            // 
            this.btnSkip.Location = new System.Drawing.Point(12, 92);
            this.btnSkip.Name = "btnSkip";
            this.btnSkip.Size = new System.Drawing.Size(120, 28);
            this.btnSkip.TabIndex = 3;
            // 
            // lblSkip
            // 
            this.lblSkip.Location = new System.Drawing.Point(140, 92);
            this.lblSkip.Name = "lblSkip";
            this.lblSkip.Size = new System.Drawing.Size(308, 28);
            this.lblSkip.TabIndex = 4;
            this.lblSkip.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnRename
            // 
            this.btnRename.Location = new System.Drawing.Point(12, 128);
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(120, 28);
            this.btnRename.TabIndex = 5;
            // 
            // lblRename
            // 
            this.lblRename.Location = new System.Drawing.Point(140, 128);
            this.lblRename.Name = "lblRename";
            this.lblRename.Size = new System.Drawing.Size(308, 28);
            this.lblRename.TabIndex = 6;
            this.lblRename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkApplyToAll
            // 
            this.chkApplyToAll.Location = new System.Drawing.Point(12, 168);
            this.chkApplyToAll.Name = "chkApplyToAll";
            this.chkApplyToAll.Size = new System.Drawing.Size(436, 24);
            this.chkApplyToAll.TabIndex = 7;
            // 
            // frmOverwrite
            // 
            this.ClientSize = new System.Drawing.Size(460, 204);
            this.Controls.Add(this.lblPrompt);
            this.Controls.Add(this.btnOverwrite);
            this.Controls.Add(this.lblOverwrite);
            this.Controls.Add(this.btnSkip);
            this.Controls.Add(this.lblSkip);
            this.Controls.Add(this.btnRename);
            this.Controls.Add(this.lblRename);
            this.Controls.Add(this.chkApplyToAll);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmOverwrite";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.Label lblPrompt;
        internal System.Windows.Forms.Button btnOverwrite;
        private System.Windows.Forms.Label lblOverwrite;
        internal System.Windows.Forms.Button btnSkip;
        private System.Windows.Forms.Label lblSkip;
        internal System.Windows.Forms.Button btnRename;
        private System.Windows.Forms.Label lblRename;
        internal System.Windows.Forms.CheckBox chkApplyToAll;
    }
}

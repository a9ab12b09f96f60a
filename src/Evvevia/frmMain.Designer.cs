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
            this.lstPhotos = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // lstPhotos
            // 
            this.lstPhotos.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstPhotos.Name = "lstPhotos";
            this.lstPhotos.TabIndex = 0;
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(640, 420);
            this.Controls.Add(this.lstPhotos);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Evvevia";
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.ListBox lstPhotos;
    }
}

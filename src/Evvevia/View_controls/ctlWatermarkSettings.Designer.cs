using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evvevia.View_controls
{
    public partial class ctlWatermarkSettings : System.Windows.Forms.UserControl
    {
        #region Symbols menu
        /// <summary>
        /// Initializes Symbols menu
        /// </summary>
        private void InitializeSymbolsMenu()
        {
            Color fore = this._isDarkModeEnabled ? Third_Party_controls.DarkUI.Config.Colors.LightText : Color.Black;
            Color back = this._isDarkModeEnabled ? Third_Party_controls.DarkUI.Config.Colors.GreyBackground : SystemColors.ButtonFace;

            this.mnuSymbolCopyright = new ToolStripMenuItem();
            this.mnuSymbolRegistered = new ToolStripMenuItem();
            this.mnuSymbolTrademark = new ToolStripMenuItem();
            this.mnuSymbolParagraph = new ToolStripMenuItem();
            this.mnuSymbolDegree = new ToolStripMenuItem();
            this.mnuSymbolLeftArrowDoubleQuote = new ToolStripMenuItem();
            this.mnuSymbolRightArrowDoubleQuote = new ToolStripMenuItem();
            this.mnuSymbolsSep1 = new Windows.Forms.ToolStripEnhancedSeparator();
            this.mnuSymbolQuarter = new ToolStripMenuItem();
            this.mnuSymbolHalf = new ToolStripMenuItem();
            this.mnuSymbolThreeQuarters = new ToolStripMenuItem();
            this.mnuSymbolsSep2 = new Windows.Forms.ToolStripEnhancedSeparator();
            this.mnuSymbolEuro = new ToolStripMenuItem();
            this.mnuSymbolYen = new ToolStripMenuItem();

            // Copyright
            this.mnuSymbolCopyright.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuSymbolCopyright.ForeColor = fore;
            this.mnuSymbolCopyright.Name = "mnuSymbolCopyright";
            this.mnuSymbolCopyright.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolCopyright.Text = this.g_SymbolCopyrightText;

            // Registered
            this.mnuSymbolRegistered.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuSymbolRegistered.ForeColor = fore;
            this.mnuSymbolRegistered.Name = "mnuSymbolRegistered";
            this.mnuSymbolRegistered.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolRegistered.Text = this.g_SymbolRegisteredText;

            // Trademark
            this.mnuSymbolTrademark.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mnuSymbolTrademark.ForeColor = fore;
            this.mnuSymbolTrademark.Name = "mnuSymbolTrademark";
            this.mnuSymbolTrademark.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolTrademark.Text = this.g_SymbolTrademarkText;

            // Paragraph
            this.mnuSymbolParagraph.ForeColor = fore;
            this.mnuSymbolParagraph.Name = "mnuSymbolParagraph";
            this.mnuSymbolParagraph.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolParagraph.Text = this.g_SymbolParagraphText;

            // Degree
            this.mnuSymbolDegree.ForeColor = fore;
            this.mnuSymbolDegree.Name = "mnuSymbolDegree";
            this.mnuSymbolDegree.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolDegree.Text = this.g_SymbolDegreeText;

            // Left arrow double quote
            this.mnuSymbolLeftArrowDoubleQuote.ForeColor = fore;
            this.mnuSymbolLeftArrowDoubleQuote.Name = "mnuSymbolLeftArrowDoubleQuote";
            this.mnuSymbolLeftArrowDoubleQuote.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolLeftArrowDoubleQuote.Text = this.g_SymbolLeftArrowDoubleQuoteText;

            // Right arrow double quote
            this.mnuSymbolRightArrowDoubleQuote.ForeColor = fore;
            this.mnuSymbolRightArrowDoubleQuote.Name = "mnuSymbolRightArrowDoubleQuote";
            this.mnuSymbolRightArrowDoubleQuote.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolRightArrowDoubleQuote.Text = this.g_SymbolRightArrowDoubleQuoteText;

            // 1st separator
            this.mnuSymbolsSep1.DarkModeEnabled = this._isDarkModeEnabled;
            this.mnuSymbolsSep1.ForeColor = fore;
            this.mnuSymbolsSep1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mnuSymbolsSep1.Name = "mnuSymbolsSep1";
            this.mnuSymbolsSep1.ShowSeparatorLine = false;
            this.mnuSymbolsSep1.Size = new System.Drawing.Size(203, 6);
            this.mnuSymbolsSep1.BackColor = back;

            // Quarter
            this.mnuSymbolQuarter.ForeColor = fore;
            this.mnuSymbolQuarter.Name = "mnuSymbolQuarter";
            this.mnuSymbolQuarter.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolQuarter.Text = this.g_SymbolQuarterText;

            // Half
            this.mnuSymbolHalf.ForeColor = fore;
            this.mnuSymbolHalf.Name = "mnuSymbolHalf";
            this.mnuSymbolHalf.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolHalf.Text = this.g_SymbolHalfText;

            // Three quarters
            this.mnuSymbolThreeQuarters.ForeColor = fore;
            this.mnuSymbolThreeQuarters.Name = "mnuSymbolThreeQuarters";
            this.mnuSymbolThreeQuarters.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolThreeQuarters.Text = this.g_SymbolThreeQuartersText;

            // 2nd separator
            this.mnuSymbolsSep2.DarkModeEnabled = this._isDarkModeEnabled;
            this.mnuSymbolsSep2.ForeColor = fore;
            this.mnuSymbolsSep2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mnuSymbolsSep2.Name = "mnuSymbolsSep2";
            this.mnuSymbolsSep2.ShowSeparatorLine = false;
            this.mnuSymbolsSep2.Size = new System.Drawing.Size(203, 6);
            this.mnuSymbolsSep2.BackColor = back;

            // Euro
            this.mnuSymbolEuro.ForeColor = fore;
            this.mnuSymbolEuro.Name = "mnuSymbolEuro";
            this.mnuSymbolEuro.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolEuro.Text = this.g_SymbolEuroText;

            // Yen
            this.mnuSymbolYen.ForeColor = fore;
            this.mnuSymbolYen.Name = "mnuSymbolYen";
            this.mnuSymbolYen.Size = new System.Drawing.Size(200, 26);
            this.mnuSymbolYen.Text = this.g_SymbolYenText;

            // Add to Symbols menu
            this.mnuSymbols.Items.AddRange(new ToolStripItem[] { 
                    this.mnuSymbolCopyright,
                    this.mnuSymbolRegistered,
                    this.mnuSymbolTrademark,
                    this.mnuSymbolParagraph,
                    this.mnuSymbolDegree,
                    this.mnuSymbolLeftArrowDoubleQuote,
                    this.mnuSymbolRightArrowDoubleQuote,
                    this.mnuSymbolsSep1,
                    this.mnuSymbolQuarter,
                    this.mnuSymbolHalf,
                    this.mnuSymbolThreeQuarters,
                    this.mnuSymbolsSep2,
                    this.mnuSymbolEuro,
                    this.mnuSymbolYen});

            // Events
            this.mnuSymbolCopyright.Click += new EventHandler(this.mnuSymbolCopyright_Click);
            this.mnuSymbolRegistered.Click += new EventHandler(this.mnuSymbolRegistered_Click);
            this.mnuSymbolTrademark.Click += new EventHandler(this.mnuSymbolTrademark_Click);
            this.mnuSymbolParagraph.Click += new EventHandler(this.mnuSymbolParagraph_Click);
            this.mnuSymbolDegree.Click += new EventHandler(this.mnuSymbolDegree_Click);
            this.mnuSymbolLeftArrowDoubleQuote.Click += new EventHandler(this.mnuSymbolLeftArrowDoubleQuote_Click);
            this.mnuSymbolRightArrowDoubleQuote.Click += new EventHandler(this.mnuRightArrowDoubleQuote_Click);
            this.mnuSymbolQuarter.Click += new EventHandler(this.mnuSymbolQuarter_Click);
            this.mnuSymbolHalf.Click += new EventHandler(this.mnuSymbolHalf_Click);
            this.mnuSymbolThreeQuarters.Click += new EventHandler(this.mnuSymbolThreeQuarters_Click);
            this.mnuSymbolEuro.Click += new EventHandler(this.mnuSymbolEuro_Click);
            this.mnuSymbolYen.Click += new EventHandler(this.mnuSymbolYen_Click);
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}

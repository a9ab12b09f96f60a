using System;
using System.Windows.Forms;

namespace Evvevia
{
    /// <summary>
    /// Asks what to do with an output file that already exists: overwrite it, skip the photo or
    /// write under a new name, for this file or, with "apply to all", for the rest of the run.
    /// </summary>
    public partial class frmOverwrite : Form
    {
        public frmOverwrite()
        {
            InitializeComponent();
            btnOverwrite.Click += delegate { Choose(OverwritePolicy.Overwrite); };
            btnSkip.Click += delegate { Choose(OverwritePolicy.Skip); };
            btnRename.Click += delegate { Choose(OverwritePolicy.Rename); };
        }

        public OverwritePolicy Choice { get; private set; } = OverwritePolicy.Skip;

        public bool ApplyToAll
        {
            get { return chkApplyToAll.Checked; }
        }

        public void SetTexts(string title, string prompt, string overwrite, string overwriteExplanation, string skip, string skipExplanation, string rename, string renameExplanation, string applyToAll)
        {
            Text = title;
            lblPrompt.Text = prompt;
            btnOverwrite.Text = overwrite;
            lblOverwrite.Text = overwriteExplanation;
            btnSkip.Text = skip;
            lblSkip.Text = skipExplanation;
            btnRename.Text = rename;
            lblRename.Text = renameExplanation;
            chkApplyToAll.Text = applyToAll;
        }

        private void Choose(OverwritePolicy choice)
        {
            Choice = choice;
            DialogResult = DialogResult.OK;
        }
    }
}

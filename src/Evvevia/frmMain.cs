/*
 * The main window collects the photos and options, then on Start checks them and runs a modal
 * progress dialog. The constructor fills the photo list with full paths, picks the default format
 * and overwrite choices, and attaches the handlers. Start builds the settings, then the dialog,
 * from the controls' state at the moment of the click. The zip and same-as-original check boxes
 * exclude each other, and the mode list sets the resize panel's mode.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Evvevia.Imaging;

namespace Evvevia
{
	/// <summary>The main window: the photos to process, the resize panel, the destination, the format, what to do with existing files, the mode, and Start.</summary>
	public partial class frmMain : Form
	{
		public frmMain(string[] files)
		{
			InitializeComponent();
			// A null list of files leaves the photo list empty.
			if (files != null)
			{
				// Each name is resolved against the current directory at startup, so the list
				// holds absolute paths.
				foreach (string file in files)
					lstPhotos.Items.Add(Path.GetFullPath(file));
			}
			// These casts assume each enum value equals the position of its item in the matching
			// list.
			cboFormat.SelectedIndex = (int)OutputFormat.SameAsOrignal;
			cboOverwrite.SelectedIndex = (int)OverwritePolicy.Askuser;
			ctlResize.LoadLangStrings(CultureInfo.CurrentUICulture.LCID);
			// Set before the handler is attached, so this first selection does not change the
			// panel's mode.
			cboMode.SelectedIndex = 0;
			cboMode.SelectedIndexChanged += new EventHandler(cboMode_SelectedIndexChanged);
			// The destination box and browse button can only be edited when outputs do not go
			// beside the originals.
			chkSameAsOriginal.CheckedChanged += delegate { txtDestination.Enabled = btnBrowse.Enabled = !chkSameAsOriginal.Checked; };
			btnBrowse.Click += new EventHandler(btnBrowse_Click);
			btnStart.Click += new EventHandler(btnStart_Click);
			chkZip.CheckedChanged += new EventHandler(chkZip_CheckedChanged);
		}

		/// <summary>A zip destination is one file, named in the destination box.</summary>
		private void chkZip_CheckedChanged(object sender, EventArgs e)
		{
			// Checking zip clears and locks the same-as-original option; unchecking unlocks it but
			// leaves it cleared.
			if (chkZip.Checked) chkSameAsOriginal.Checked = false;
			chkSameAsOriginal.Enabled = !chkZip.Checked;
			lblDestination.Text = chkZip.Checked ? "Zip file:" : "Destination folder:";
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			if (chkZip.Checked)
			{
				// The current text seeds the dialog; on Cancel the box keeps its old value.
				using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Zip files|*.zip", FileName = txtDestination.Text })
				{
					if (dialog.ShowDialog(this) == DialogResult.OK) txtDestination.Text = dialog.FileName;
				}
				return;
			}
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.SelectedPath = txtDestination.Text;
				if (dialog.ShowDialog(this) == DialogResult.OK) txtDestination.Text = dialog.SelectedPath;
			}
		}

		/// <summary>The settings of the run that Start begins, from the window's controls.</summary>
		internal ProcessSettings CreateProcessSettings()
		{
			// The zip name is made absolute only for zip output, and the folder text is passed
			// either way.
			return new ProcessSettings
			{
				Photos = lstPhotos.Items,
				DestinationType = chkZip.Checked ? FileOutputDestinationType.Zip : FileOutputDestinationType.Folder,
				DestinationZipFileName = chkZip.Checked ? Path.GetFullPath(txtDestination.Text) : null,
				DestinationFolder = txtDestination.Text,
				DestinationFolderSameAsOriginal = chkSameAsOriginal.Checked,
				OutputFormat = (OutputFormat)cboFormat.SelectedIndex,
				ResizeSettings = ctlResize.ResizeSettings
			};
		}

		/// <summary>
		/// Resize (the panel's side choice and resize to fit refine it), crop to size or crop to
		/// fill: the resize modes the panel does not choose itself.
		/// </summary>
		private void cboMode_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0, or any unexpected index, falls back to Factor.
			switch (cboMode.SelectedIndex)
			{
				case 1: ctlResize.SelectedMode = ResizeMode.CropSize; break;
				case 2: ctlResize.SelectedMode = ResizeMode.CropFull; break;
				default: ctlResize.SelectedMode = ResizeMode.Factor; break;
			}
		}

		/// <summary>The progress and results dialog for settings, with its texts and options set.</summary>
		internal frmRestore CreateProgressForm(ProcessSettings settings)
		{
			frmRestore frm = new frmRestore();
			frm.Text = Text;
			frm.ResizingResString = "Processing";
			frm.FinishedResString = "Finished";
			frm.Processed1ImageSuccessfully = "1 image processed successfully.";
			frm.ProcessedMultipleImagesSuccessfully = "{0} images processed successfully.";
			frm.Processed1ImageSkipped = "The image was not processed.";
			frm.ProcessedMultipleImagesSkipped = "{1} of {0} images were not processed.";
			frm.ThereWereProcessingErrors = "There were processing errors: see the details.";
			frm.OverwriteFormTitleResString = "The file exists";
			frm.OverwriteFormMainPromptResString = "The file \"{0}\" already exists.";
			frm.OverwriteFormOverwriteActionResString = "Overwrite";
			frm.OverwriteFormOverwriteExplanationResString = "Replace the existing file.";
			frm.OverwriteFormSkipActionResString = "Skip";
			frm.OverwriteFormSkipExplanationResString = "Keep the existing file; this photo is not written.";
			frm.OverwriteFormRenameActionResString = "Rename";
			frm.OverwriteFormRenameExplanationResString = "Write under a free name, such as \"photo (2).jpg\".";
			frm.OverwriteFormApplyToAllResString = "Do the same for every file that exists";
			frm.SkippedByUserResString = "Skipped: the file exists";
			// Relies on the overwrite list's item order matching the OverwritePolicy values.
			frm.OverwritePolicyToApply = (OverwritePolicy)cboOverwrite.SelectedIndex;
			frm.AutoRotateForThumbnails = true;
			frm.UseWICForThumbnails = false;
			frm.CreateBackupsBeforeProcessing = chkBackup.Checked;
			frm.ownerForm = this;
			frm._operationSettings = settings;
			return frm;
		}

		private void btnStart_Click(object sender, EventArgs e)
		{
			// With no photos, Start does nothing and shows no message.
			if (lstPhotos.Items.Count == 0) return;
			// Zip output always has same-as-original cleared, so an empty zip name is stopped here
			// before GetFullPath would see it.
			if (!chkSameAsOriginal.Checked && String.IsNullOrEmpty(txtDestination.Text))
			{
				MessageBox.Show(this, "Choose a destination folder.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			// Null means the dimensions are acceptable; any other value is the message to show.
			string outOfRange = ctlResize.DimensionsOutOfRangeText();
			if (outOfRange != null)
			{
				MessageBox.Show(this, outOfRange, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// The dialog is shown modally and disposed when it closes.
			using (frmRestore frm = CreateProgressForm(CreateProcessSettings()))
			{
				frm.ShowDialog(this);
			}
		}
	}
}

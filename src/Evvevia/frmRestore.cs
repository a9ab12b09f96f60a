/*
 * Runs a batch of photo operations on a BackgroundWorker while showing progress, then turns the
 * dialog into a result summary with a sortable details list. StartOperations resets state and
 * stores the settings. The run starts right there if the form is already visible, otherwise in the
 * Shown handler. The DoWork handler can back up the originals, redirects zip output to a temporary
 * folder, and hands each photo to Processor. It collects each OperationResult into arrResults and
 * the success, skip and error counters, and reports the file name and thumbnail through
 * ReportProgress. RunWorkerCompleted and DoDisplayCompletionUI then read those shared results on
 * the UI thread, and btnCancel either cancels the run or closes the dialog once the run has
 * finished.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Collections;
using Evvevia.Imaging;
using Evvevia.Lib;
using Evvevia.Lib.Zip;
using Evvevia.Third_Party_controls.Windows7ProgressBar;
using Evvevia.Windows.Forms;
using Evvevia.Windows.Forms.OriginalImageListView;
namespace Evvevia
{
    public partial class frmRestore : Form
    {
        /// <summary>
        /// Read by the Shown handler, the worker, the completion UI and btnOpenOutput_Click. For
        /// zip output the worker overwrites its DestinationFolder with a temporary folder, so a run
        /// changes this object.
        /// </summary>
        public ProcessSettings _operationSettings = null;
        bool isMinimized;
        string _shortFileName;
        /// <summary>
        /// Thumbnail the worker extracts for the current photo; it reaches the UI only inside a
        /// resizeprogrogressobj passed to ReportProgress.
        /// </summary>
        Image _resizethumbnail;
        /// <summary>
        /// Nothing in this class assigns these. DoDisplayCompletionUI uses them as summary texts:
        /// ProcessedMultipleImagesSuccessfully is formatted with {0} as the photo count, and
        /// ProcessedMultipleImagesSkipped with {0} as the photo count and {1} as a count of photos
        /// not written.
        /// </summary>
        public String ResizingResString;
        public String FinishedResString;
        public String Processed1ImageSuccessfully;
        public String ProcessedMultipleImagesSuccessfully;
        public String Processed1ImageSkipped;
        public String ProcessedMultipleImagesSkipped;
        public String ThereWereProcessingErrors;
        /// <summary>
        /// Defaults come from Localization; a caller can replace any of these before the run
        /// starts.
        /// </summary>
        public String CancelResString = Localization.PerformingProcessing_frmProgress_btnCancel;
        public String CloseResString = Localization.PerformingProcessing_frmProgress_btnClose;
        public String OpenDestinationResString = Localization.PerformingProcessing_frmProgress_btnOpenDestination;
        public String ExportToCSVResString = Localization.PerformingProcessing_frmProgress_btnExportToCSV;
        public String SuccessfulResString = Localization.PerformingProcessing_frmProgress_Successful;
        public String FailedResString = Localization.PerformingProcessing_frmProgress_Failed;
        public String OriginalFileNameResString = Localization.PerformingProcessing_frmProgress_OriginalFileName;
        public String NewFileNameResString = Localization.PerformingProcessing_frmProgress_NewFileName;
        public String OriginalWidthResString = Localization.PerformingProcessing_frmProgress_OriginalWidth;
        public String OriginalHeightResString = Localization.PerformingProcessing_frmProgress_OriginalHeight;
        public String NewWidthResString = Localization.PerformingProcessing_frmProgress_NewWidth;
        public String NewHeightResString = Localization.PerformingProcessing_frmProgress_NewHeight;
        public String OperationResultResString = Localization.PerformingProcessing_frmProgress_OperationResult;
        public String OriginalFilesizeResString = Localization.PerformingProcessing_frmProgress_OriginalFilesize;
        public String NewFilesizeResString = Localization.PerformingProcessing_frmProgress_NewFilesize;
        public String DetailsResString = Localization.PerformingProcessing_frmProgress_Details;
        public String CreatingBackupsResString = Localization.PerformingProcessing_frmProgress_CreatingBackups;

        /// <summary>
        /// Set once the completion UI is shown; after that btnCancel closes the dialog instead of
        /// cancelling.
        /// </summary>
        bool bInCloseState = false;
        /// <summary>
        /// Set by btnCancel or by closing during a run. The worker reads it to skip building the
        /// zip, and completion reads it to choose the paused bar instead of the finished one.
        /// </summary>
        bool bCancelled = false;
        /// <summary>
        /// One OperationResult per photo that was processed, in processing order. It feeds both the
        /// CSV export and the details list, and it is replaced at each start.
        /// </summary>
        System.Collections.ArrayList arrResults;
        /// <summary>
        /// The worker thread increments these counters and the UI thread reads them only after
        /// RunWorkerCompleted, when the worker has stopped.
        /// </summary>
        int nNumberProcessingErrors;
        int nNumberSucceeded;
        int nNumberSkippeed;
        bool bDetailsShowing;
        /// <summary>
        /// Folder that btnOpenOutput opens for non-zip output.
        /// </summary>
        String sOutputFolder = "";
        /// <summary>
        /// Running sums of each result's OriginalFilesizeVal and NewFilesizeVal, added by the
        /// worker.
        /// </summary>
        long totalBytesBefore = 0;
        long totalBytesAfter = 0;
        /// <summary>
        /// Copied into Processor.OverwritePolicyToApplyToAll before each photo and read back after
        /// it, so the policy in force carries from photo to photo.
        /// </summary>
        public OverwritePolicy OverwritePolicyToApply;
        private ListViewColumnSorter lvwColumnSorter;
        /// <summary>
        /// Becomes the progress bar's ContainerControl when Shown starts a run.
        /// </summary>
        public frmMain ownerForm;
        public bool CreateBackupsBeforeProcessing;
        public bool UseWICForThumbnails;
        public bool AutoRotateForThumbnails;
        /// <summary>
        /// Copied into Processor's static fields before each photo so that Processor's overwrite
        /// prompt uses these texts.
        /// </summary>
        public String OverwriteFormMainPromptResString = "";
        public String OverwriteFormOverwriteActionResString = "";
        public String OverwriteFormOverwriteExplanationResString = "";
        public String OverwriteFormSkipActionResString = "";
        public String OverwriteFormSkipExplanationResString = "";
        public String OverwriteFormRenameActionResString = "";
        public String OverwriteFormRenameExplanationResString = "";
        public String OverwriteFormApplyToAllResString = "";
        public String OverwriteFormTitleResString = "";
        /// <summary>
        /// Replaces FailStr on results that Processor marks as skipped.
        /// </summary>
        public String SkippedByUserResString = "";

        /// <summary>
        /// The designer wires only DoWork and btnOpenOutput.Click, so every other handler is
        /// attached here.
        /// </summary>
        public frmRestore()
        {
            InitializeComponent();

            // RunWorkerAsync is called from the UI thread, so these two events are raised on the
            // UI thread and may touch controls directly.
            bkgResizeWorker.ProgressChanged += new ProgressChangedEventHandler(bkgResizeWorker_ProgressChanged);
            bkgResizeWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bkgResizeWorker_RunWorkerCompleted);

            btnCancel.Click += new EventHandler(btnCancel_Click);
            btnExportToCSV.Click += new EventHandler(btnExportToCSV_Click);
            // The arrow picture and the label share the same handlers, so clicking or hovering
            // either one acts the same.
            picDetails.Click+=new EventHandler(picDetails_Click);
            lblDetails.Click+=new EventHandler(picDetails_Click);
            picDetails.MouseHover+=new EventHandler(picDetails_MouseHover);
            picDetails.MouseLeave+=new EventHandler(picDetails_MouseLeave);
            lblDetails.MouseHover+=new EventHandler(picDetails_MouseHover);
            lblDetails.MouseLeave+=new EventHandler(picDetails_MouseLeave);

            lvwDetails.ColumnClick += new ColumnClickEventHandler(lvwDetails_ColumnClick);

            // Create an instance of a ListView column sorter and assign it 
            // to the ListView.
            lvwColumnSorter = new ListViewColumnSorter();
            // lvwDetails.Sort in the column-click handler orders rows through this comparer.
            this.lvwDetails.ListViewItemSorter = lvwColumnSorter;

            // Form.Shown fires only the first time the form is displayed, so the Shown handler
            // starts at most one run; StartOperations starts any later ones.
            Shown += new EventHandler(frmResize_Shown);
            FormClosing += new FormClosingEventHandler(frmResize_FormClosing);
            this.SizeChanged += new EventHandler(FrmResize_SizeChanged);
        }

        /// <summary>
        /// Set on the first close attempt and never cleared. Once it is true, progress updates and
        /// the completion UI are skipped.
        /// </summary>
        bool formclosing = false;
        /// <summary>
        /// Starts a run with the given settings. RunWorkerAsync throws InvalidOperationException if
        /// the worker is already busy, so this must not be called while a run is in progress.
        /// Before the form is shown it only stores the settings, and Shown starts the run.
        /// </summary>
        public void StartOperations(ProcessSettings operationSettings)
        {
            // When the form is not yet visible this method only primes state; the Shown handler
            // resets most of it again and then starts the worker.
            _operationSettings = operationSettings;

            lblProgress.Text = "";
            prgResizeProgress.Value = 0;
            bInCloseState = false;

            picResizePreview.Image = null;
            btnOpenOutput.Visible = false;
            picProgress.Visible = false;
            // For zip output the Shown handler replaces this with the zip file's folder; a run
            // started directly from here keeps DestinationFolder.
            sOutputFolder = operationSettings.DestinationFolder;
            btnCancel.Text = CancelResString;
            btnOpenOutput.Text = OpenDestinationResString;
            bCancelled = false;
            // A fresh list, so results from an earlier run never reach the CSV file or the details
            // list.
            arrResults = new System.Collections.ArrayList();

            nNumberProcessingErrors = 0;
            nNumberSkippeed = 0;
            bDetailsShowing = false;
            ShowDetails(false);
            lvwDetails.Items.Clear();

            // Starting here as well as from the Shown handler would throw, because the worker is
            // already busy; the Visible check picks exactly one of the two paths.
            if (Visible) bkgResizeWorker.RunWorkerAsync();

        }

     

        #region "Events"
        private void FrmResize_SizeChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// While the worker runs, the close is refused. Cancellation is requested and the form is
        /// only hidden, so the worker's completion still arrives on a live form. Because
        /// formclosing is now set, that completion skips the result UI.
        /// </summary>
        private void frmResize_FormClosing(object sender, FormClosingEventArgs e)
        {
            formclosing = true;
            if (bkgResizeWorker != null)
            {
                if (bkgResizeWorker.IsBusy)
                {
                    bCancelled = true;
                    bkgResizeWorker.CancelAsync();
                    e.Cancel = true;
                    this.Hide();
                }

            }
        }

        /// <summary>
        /// Traced: clicking column 1 twice gives ascending, then descending; clicking column 0 next
        /// switches to column 0 in ascending order.
        /// </summary>
        void lvwDetails_ColumnClick(object sender, ColumnClickEventArgs e)
        {
           
            // Determine if clicked column is already the column that is being sorted.
            if (e.Column == lvwColumnSorter.SortColumn)
            {
                // Reverse the current sort direction for this column.
                if (lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    this.lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    this.lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                // Set the column number that is to be sorted; default to ascending.
                this.lvwColumnSorter.SortColumn = e.Column;
                this.lvwColumnSorter.Order = SortOrder.Ascending;
            }

            // Perform the sort with these new sort options.
            this.lvwDetails.Sort();
        }

        /// <summary>
        /// Both the arrow and the label route here, so either one toggles the details pane.
        /// </summary>
        private void picDetails_Click(object sender, EventArgs e)
        {
            if (bDetailsShowing)
            {
                ShowDetails(false);
            }
            else
            {
                ShowDetails(true);
            }
        }

        /// <summary>
        /// The arrow keeps matching the pane state (up when open), and only the label colour
        /// changes on hover: green on hover, black again on leave.
        /// </summary>
        private void picDetails_MouseHover(object sender, EventArgs e)
        {
            if (bDetailsShowing)
            {
                picDetails.Image = global::Evvevia.Properties.Resources.UpArrow;
                lblDetails.ForeColor = System.Drawing.Color.Green;
            }
            else
            {
                picDetails.Image = global::Evvevia.Properties.Resources.DownArrow;
                lblDetails.ForeColor = System.Drawing.Color.Green;
            }
        }

        private void picDetails_MouseLeave(object sender, EventArgs e)
        {
            if (bDetailsShowing)
            {
                picDetails.Image = global::Evvevia.Properties.Resources.UpArrow;
                lblDetails.ForeColor = System.Drawing.Color.Black;
            }
            else
            {
                picDetails.Image = global::Evvevia.Properties.Resources.DownArrow;
                lblDetails.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Changes only the flag, the form height and the arrow. lvwDetails is anchored to all four
        /// sides, so it shrinks or grows with the form, and 360 leaves room for the list below the
        /// buttons.
        /// </summary>
        void ShowDetails(bool bShow)
        {
            if (!bShow)
            {
                bDetailsShowing = false;
                this.Height = 160;
                picDetails.Image = global::Evvevia.Properties.Resources.DownArrow;
            }
            else
            {
                bDetailsShowing = true;
                this.Height = 360;
                picDetails.Image = global::Evvevia.Properties.Resources.UpArrow;
            }
        }

        /// <summary>
        /// Resets the whole progress and result UI before starting, so a form that is shown again
        /// begins blank. Without settings from StartOperations, no run starts.
        /// </summary>
        private void frmResize_Shown(object sender, EventArgs e)
        {
            lblProgress.Text = "";
            prgResizeProgress.Value = 0;
            prgResizeProgress.ShowInTaskbar = false;
            prgResizeProgress.State = ProgressBarState.Normal;
            prgResizeProgress.ForeColor = Color.Black;
            bInCloseState = false;
            picProgress.Visible = false;
            picResizePreview.Image = null;
            picResizePreview.Visible = false;

            btnOpenOutput.Visible = false;
            // The export button stays hidden until DoDisplayCompletionUI shows it together with
            // the open button.
            btnExportToCSV.Visible = false;
            lblResult.Visible = false;
            nNumberProcessingErrors = 0;
            nNumberSkippeed = 0;
            bDetailsShowing = false;
            ShowDetails(false);
            lvwDetails.Items.Clear();
            toolTipExportToCSV.SetToolTip(btnExportToCSV, ExportToCSVResString);

            if (_operationSettings != null)
            {
                if (_operationSettings.DestinationType == FileOutputDestinationType.Zip)
                {
                    // For zip output, the folder that holds the zip file.
                    sOutputFolder = Path.GetDirectoryName( _operationSettings.DestinationZipFileName);
                }
                else
                {
                    sOutputFolder = _operationSettings.DestinationFolder;
                }

                btnCancel.Text = CancelResString;
                btnOpenOutput.Text = OpenDestinationResString;
                bCancelled = false;
                arrResults = new System.Collections.ArrayList();

                // The bar is pointed at the owner form before the worker starts.
                prgResizeProgress.ContainerControl = ownerForm;

                bkgResizeWorker.RunWorkerAsync();
            }

        }

        /// <summary>
        /// The header row is built from nine resource strings in a fixed order, then one line per
        /// result from OperationResult.ToString. The file is written as UTF-8 and then opened with
        /// the shell's associated program; a failure to open it is ignored, so the export itself
        /// still counts as done.
        /// </summary>
        void btnExportToCSV_Click(object sender, EventArgs e)
        {
            saveFileDialogCSV.Filter = "CSV files|*.csv";
            // The name field is preset to a "*.csv" pattern.
            saveFileDialogCSV.FileName = "*.csv";
            saveFileDialogCSV.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (saveFileDialogCSV.ShowDialog(this) == DialogResult.OK)
            {
              
                String sFileName = saveFileDialogCSV.FileName;
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.AppendLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}", OriginalFileNameResString, NewFileNameResString, OriginalWidthResString, OriginalHeightResString, NewWidthResString, NewHeightResString, OriginalFilesizeResString, NewFilesizeResString, OperationResultResString));
                foreach (OperationResult oResult in arrResults)
                {
                    sb.AppendLine(oResult.ToString());
                }
                System.IO.File.WriteAllText(sFileName, sb.ToString(), System.Text.Encoding.UTF8);
                try
                {
                    Process.Start(sFileName);
                }
                catch (Exception)
                {

                }
               
            }
        }

        /// <summary>
        /// Runs on the worker thread. Controls change only through ReportProgress; the results and
        /// counters are written here and read after completion.
        /// </summary>
        private void bkgResizeWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // nPhotoIndex counts only photos actually processed. Items skipped by the size check
            // below are not counted, so the last report can end under 100; RunWorkerCompleted then
            // sets the bar to its maximum.
            int nPhotoIndex = 0;
            int nPhotosCount = _operationSettings.Photos.Count;

            String sSaveToFolder = "";

            // The originals are backed up before the first photo is processed, and before the
            // zip temp folder below replaces DestinationFolder, so the saved profile is the user's.
            if (CreateBackupsBeforeProcessing)
            {
                resizeprogrogressobj backupProgress = new resizeprogrogressobj();
                backupProgress.Filename = CreatingBackupsResString;
                bkgResizeWorker.ReportProgress(0, backupProgress);
                BackupHelper.CreateBackupSet(_operationSettings, _operationSettings.Photos);
            }

            // Processor writes into a new temporary folder named by a GUID, because
            // DestinationFolder is redirected there. After the loop that folder is zipped into the
            // chosen file and deleted.
            if (_operationSettings.DestinationType == FileOutputDestinationType.Zip)
            {
                if (!String.IsNullOrEmpty(_operationSettings.DestinationZipFileName))
                {
                    String sGUID = Guid.NewGuid().ToString();
                    String sGUIDWithoutPlusSigns = sGUID.Replace("{", "").Replace("}", "");
                    sSaveToFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), sGUID);
                    System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(sSaveToFolder);
                    _operationSettings.DestinationFolder = sSaveToFolder;
                }
            }
            foreach (ImageListViewItem imgListItem in _operationSettings.Photos)
            {
                // Checked only between photos, so a photo already in progress finishes. Traced:
                // with 10 photos and a cancel seen after 4 processed, 6 are added to the skipped
                // count.
                if (bkgResizeWorker.CancellationPending)
                {
                    // The photos not reached count as not processed.
                    nNumberSkippeed += nPhotosCount - nPhotoIndex;
                    break;
                }

                // Items with a FileSize of 0 or 1 are passed over silently: they get no result, no
                // progress report and no count.
                if (imgListItem.FileSize > 1)
                {
                    _shortFileName = imgListItem.FileName;

                    resizeprogrogressobj resizeProgress = new resizeprogrogressobj();
                    resizeProgress.Filename = _shortFileName;
                    try
                    {
                        // Cleared for every photo, so each one gets its own 100×100 thumbnail
                        // independent of the main list's thumbnail size.
                        _resizethumbnail = null;

                        if (_resizethumbnail == null || (_resizethumbnail.Width == 0 && _resizethumbnail.Height == 0))
                        {
                            //Lets get a full size thumbnail that is not actualyl dependent on the thumbnail size used in main app
                            _resizethumbnail = ThumbnailExtractor.FromFile(imgListItem.FileName, new Size(100, 100), UseEmbeddedThumbnails.Auto, AutoRotateForThumbnails, UseWICForThumbnails);
                        } 
                        resizeProgress.Thumbnail = _resizethumbnail ;
                    }
                    catch (Exception ex)
                    {
                        // A thumbnail failure is only logged; the photo is still processed, just
                        // shown without a preview.
                        resizeProgress.Thumbnail = null;
                        ProgramHelper.LogException(ex);

                    }
                    // Reported before the photo is processed, so for the 3rd of 8 photos (index 2)
                    // this gives 2/8 × 100 = 25.
                    int nPercentDone = (int)(((float)nPhotoIndex / (float)nPhotosCount) * 100.0f);
                    bkgResizeWorker.ReportProgress(nPercentDone, resizeProgress);

                    //use global app oveewrite policy if it is apply to all
                    Processor.OverwriteFormApplyToAllResString = this.OverwriteFormApplyToAllResString;
                    Processor.OverwriteFormMainPromptResString = this.OverwriteFormMainPromptResString;
                    Processor.OverwriteFormOverwriteActionResString = this.OverwriteFormOverwriteActionResString;
                    Processor.OverwriteFormOverwriteExplanationResString = this.OverwriteFormOverwriteExplanationResString;
                    Processor.OverwriteFormRenameActionResString = this.OverwriteFormRenameActionResString;
                    Processor.OverwriteFormRenameExplanationResString = this.OverwriteFormRenameExplanationResString;
                    Processor.OverwriteFormSkipActionResString = this.OverwriteFormSkipActionResString;
                    Processor.OverwriteFormSkipExplanationResString = this.OverwriteFormSkipExplanationResString;
                    Processor.OverwriteFormTitleResString = this.OverwriteFormTitleResString;
                    Processor.OverwritePolicyToApplyToAll = this.OverwritePolicyToApply;

                    // Passes the 1-based position and the total count. The result details are
                    // taken afterwards from the static Processor.LastPhotoOperationResult.
                    ImageResult imgResult = Processor.ApplyProcessing(imgListItem.FileName, imgListItem.Dimensions, _operationSettings, imgListItem.Resolution, imgListItem.FileSize, nPhotoIndex + 1, _operationSettings.Photos.Count, imgListItem, true);
                    // An "apply to all" answer in the overwrite dialog holds for the photos after this one.
                    this.OverwritePolicyToApply = Processor.OverwritePolicyToApplyToAll;
                    // These strings are set on the result object itself, and arrResults then keeps
                    // that same object.
                    Processor.LastPhotoOperationResult.SuccessfulStr = SuccessfulResString;
                    if (Processor.LastPhotoOperationResult.IsSkipped)
                    {
                        Processor.LastPhotoOperationResult.FailStr = SkippedByUserResString;
                        nNumberSkippeed++;
                    }
                    else
                    {
                        // Traced: with FailedResString "X" and an original FailStr "Y", FailStr
                        // becomes "X: Y". Successful results get this prefix too, but their rows
                        // show SuccessfulStr instead.
                        Processor.LastPhotoOperationResult.FailStr = FailedResString + ": " + Processor.LastPhotoOperationResult.FailStr;
                    }
                    // A result that is skipped and also not successful counts in both
                    // nNumberSkippeed and nNumberProcessingErrors.
                    if (Processor.LastPhotoOperationResult.IsSuccessful)
                    {
                        if (!Processor.LastPhotoOperationResult.IsSkipped)
                        {
                            nNumberSucceeded++;
                        }
                    }
                    if (!Processor.LastPhotoOperationResult.IsSuccessful)
                    {
                        nNumberProcessingErrors++;
                    }
                    int nindex = arrResults.Add(Processor.LastPhotoOperationResult);
                    nPhotoIndex++;
                    totalBytesBefore += Processor.LastPhotoOperationResult.OriginalFilesizeVal;
                    totalBytesAfter += Processor.LastPhotoOperationResult.NewFilesizeVal;
                    // After the 3rd of 8 photos: 3/8 × 100 = 37.5, truncated by the int cast to
                    // 37.
                    nPercentDone = (int)(((float)nPhotoIndex / (float)nPhotosCount) * 100.0f);
                    bkgResizeWorker.ReportProgress(nPercentDone, resizeProgress);
                }
            }
            // The zip step runs only when neither btnCancel nor closing set bCancelled and no
            // cancellation is pending.
            if (!bCancelled)
            {
                if (!bkgResizeWorker.CancellationPending)
                {
                    if (_operationSettings.DestinationType == FileOutputDestinationType.Zip)
                    {
                        if (!String.IsNullOrEmpty(_operationSettings.DestinationZipFileName))
                        {
                           
                            ZipUtil zip = new ZipUtil();
                            try
                            {
                                // The zip is created from the temporary folder in the target
                                // file's folder, using the target file's name. The finally block
                                // deletes the temporary folder even if zipping throws, and that
                                // exception then reaches RunWorkerCompleted as e.Error.
                                bool bZipSuccess = zip.CreateZipFromFolder(sSaveToFolder, Path.GetDirectoryName( _operationSettings.DestinationZipFileName), Path.GetFileName(_operationSettings.DestinationZipFileName));
                            }
                            finally
                            {
                                Directory.Delete(sSaveToFolder, true);
                            }
                        }
                    }
                }
            }
        }

        private delegate void SetFileNameTextCallback(string shortName);

        /// <summary>
        /// Sent as UserState with each progress report. A new instance is made per report, so the
        /// UI never reads an object the worker is still filling; the backup message carries no
        /// Thumbnail, which clears the preview.
        /// </summary>
        private class resizeprogrogressobj
        {
            public String Filename = "";
            public System.Drawing.Image Thumbnail=null;            
        }

        /// <summary>
        /// The nested guards skip the update once the bar is disposed or being disposed, or once
        /// closing has begun.
        /// </summary>
        private void bkgResizeWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (prgResizeProgress != null)
            {
                if (!prgResizeProgress.IsDisposed)
                {
                    if (!prgResizeProgress.Disposing)
                    {
                        if (!formclosing)
                        {
                            if (e.UserState != null)
                            {
                                prgResizeProgress.Value = e.ProgressPercentage;
                                // Nothing in this handler sets the colour back, so the text stays
                                // white for the rest of the run.
                                if (e.ProgressPercentage > 55)
                                {
                                    prgResizeProgress.ForeColor = Color.White;
                                }
                                
                                lblProgress.Text = ((resizeprogrogressobj)e.UserState).Filename;
                                picResizePreview.Image = ((resizeprogrogressobj)e.UserState).Thumbnail;
                                picResizePreview.Visible = true;

                                // On Windows versions before major version 6, the percentage is
                                // drawn straight onto the bar, and the next repaint erases it. For
                                // the 406×22 bar the text starts at (406/2 − 10, 22/2 − 7) = (193,
                                // 4).
                                if (Environment.OSVersion.Version.Major < 6)
                                {
                                    using (Graphics graphics = prgResizeProgress.CreateGraphics())
                                    {
                                        graphics.DrawString(e.ProgressPercentage.ToString() + "%", new Font("Microsoft Sans Serif", 14, FontStyle.Bold), System.Drawing.Brushes.Black, new PointF(prgResizeProgress.Width / 2 - 10, prgResizeProgress.Height / 2 - 7));

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private delegate void SetThumbnailImageCallback(Image shortName);

        /// <summary>
        /// DoWork never sets e.Cancel, so e.Cancelled stays false here. A cancelled run is
        /// recognised by bCancelled instead, and a failed run by e.Error.
        /// </summary>
        private void bkgResizeWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Error == null)
            {
                if (!bCancelled)
                {
                    _shortFileName = FinishedResString;
                    _resizethumbnail = null;
                    lblProgress.Text = FinishedResString;

                    prgResizeProgress.Value = prgResizeProgress.Maximum;
                    prgResizeProgress.ForeColor = Color.White;
                    if (Environment.OSVersion.Version.Major < 6)
                    {
                        using (Graphics graphics = prgResizeProgress.CreateGraphics())
                        {
                            graphics.DrawString("100%", new Font("Microsoft Sans Serif", 14, FontStyle.Bold), System.Drawing.Brushes.Black, new PointF(prgResizeProgress.Width / 2 - 10, prgResizeProgress.Height / 2 - 7));

                        }
                    }
                    // 12 + 48 + 5 = 65, just right of the preview slot; DoDisplayCompletionUI then
                    // hides this label.
                    lblProgress.Left = picResizePreview.Left + picResizePreview.Width +5;
                    picResizePreview.Visible = false;
                }
                else
                {
                    // The bar is left paused rather than filled, so it shows the point where the
                    // run stopped.
                    if (prgResizeProgress != null)
                    {
                        if (!prgResizeProgress.IsDisposed)
                        {
                            if (!prgResizeProgress.Disposing)
                            {
                                prgResizeProgress.State = ProgressBarState.Paused;
                                prgResizeProgress.ForeColor = Color.Black;
                            }//end if (!prgResizeProgress.Disposing)
                        }//end if (!prgResizeProgress.IsDisposed)
                    }//end if (prgResizeProgress != null)
                }
                // Once closing has begun the form is hidden, so the summary is not built.
                if (!formclosing)
                {
                    DoDisplayCompletionUI();
                   
                }
            } //end if (e.Error == null)
            else
            {
                ProgramHelper.LogException(e.Error);
                // The run failed as a whole (e.g. the zip could not be written): a processing error.
                nNumberProcessingErrors++;
                // This increment makes DoDisplayCompletionUI take its error branch even when each
                // photo succeeded.
                if (!formclosing)
                {           
                    prgResizeProgress.State = ProgressBarState.Error;
                    DoDisplayCompletionUI();

                }
            }
        }

        /// <summary>
        /// Swaps Cancel for Close, then picks the summary text by error count, skipped count and
        /// single versus multiple photos. Photos.Count includes items the worker passed over for
        /// size. Traced: 5 photos, no errors and 2 skipped give ProcessedMultipleImagesSkipped with
        /// {0}=5 and {1}=2.
        /// </summary>
        private void DoDisplayCompletionUI()
        {
            btnOpenOutput.Visible = true;
            btnExportToCSV.Visible = true;
            btnCancel.Text = CloseResString;
            bInCloseState = true;
            lblProgress.Visible = false;
            lblResult.Visible = true;
            if (nNumberProcessingErrors > 0)
            {
                prgResizeProgress.State = ProgressBarState.Error;
                picProgress.Image = global::Evvevia.Properties.Resources.Error_icon48;

                if (_operationSettings.Photos.Count == 1)
                {
                    // A single photo with errors uses the skipped text followed by the error line.
                    lblResult.Text = this.Processed1ImageSkipped + Environment.NewLine + this.ThereWereProcessingErrors;
                }
                else
                {
                    // With errors, the skipped-format string is filled with the photo count and
                    // the count of photos not written, errors and skips together, e.g. 5 photos
                    // with 2 errors and 1 skip gives {0}=5 and {1}=3.
                    lblResult.Text = String.Format(this.ProcessedMultipleImagesSkipped, _operationSettings.Photos.Count, nNumberProcessingErrors + nNumberSkippeed) + Environment.NewLine + this.ThereWereProcessingErrors;
                }
                lblResult.ForeColor = Color.Red;
            }
            else
            {
                picProgress.Image = global::Evvevia.Properties.Resources.Success_icon48;
                if (_operationSettings.Photos.Count == 1)
                {
                    lblResult.Text = (nNumberSkippeed > 0) ? (this.Processed1ImageSkipped) : (this.Processed1ImageSuccessfully);
                }
                else
                {
                    lblResult.Text = (nNumberSkippeed > 0) ? (String.Format(this.ProcessedMultipleImagesSkipped, _operationSettings.Photos.Count, nNumberSkippeed)) : (String.Format(this.ProcessedMultipleImagesSuccessfully, _operationSettings.Photos.Count));
                }
                lblResult.ForeColor = Color.Green;
            }
            picDetails.Visible = true;
            lblDetails.Visible = true;
            lblDetails.Text = DetailsResString;

            lvwDetails.Columns[0].Text = OriginalFileNameResString;
            lvwDetails.Columns[1].Text = OperationResultResString;
            // Rows are appended here and cleared only at the next start. The icons use the keys
            // set in the designer: success rows show SuccessfulStr, skipped rows show a warning
            // icon with FailStr, and all other rows show an error icon with the prefixed FailStr.
            foreach (OperationResult opResult in arrResults)
            {
                if (opResult.IsSuccessful && !opResult.IsSkipped)
                {

                    ListViewItem lvi = new ListViewItem(opResult.OriginalFileName, imageList1.Images.IndexOfKey("success"));
                    ListViewItem.ListViewSubItem lvsi1 = lvi.SubItems.Add(opResult.SuccessfulStr);
                    ListViewItem lvi2 = lvwDetails.Items.Add(lvi);
                    

                }
                else if (opResult.IsSkipped)
                {

                    ListViewItem lvi = new ListViewItem(opResult.OriginalFileName, imageList1.Images.IndexOfKey("warning"));
                    ListViewItem.ListViewSubItem lvsi1 = lvi.SubItems.Add(opResult.FailStr);
                    ListViewItem lvi2 = lvwDetails.Items.Add(lvi);

                }
                else
                {
                    ListViewItem lvi = new ListViewItem(opResult.OriginalFileName, imageList1.Images.IndexOfKey("error"));
                    ListViewItem.ListViewSubItem lvsi1 = lvi.SubItems.Add(opResult.FailStr);
                    ListViewItem lvi2 = lvwDetails.Items.Add(lvi);
                }
            }
            picProgress.Visible = true;
        }

        /// <summary>
        /// After completion this hides and closes the dialog; FormClosing then finds the worker
        /// idle and lets the close proceed. During a run it only requests cancellation, so the
        /// worker stops before its next photo and completion takes the cancelled branch.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {

            if (bInCloseState)
            {
                this.Hide();
                this.Close();
                return;
            }
            prgResizeProgress.State = ProgressBarState.Paused;
            prgResizeProgress.ForeColor = Color.Black;
            //Cancel
            bCancelled = true;
            bkgResizeWorker.CancelAsync();
        }

        /// <summary>
        /// Uses the last file name stored by the worker.
        /// </summary>
        private void SetFileNameTextThreadSafe()
        {
            SetFileNameText(_shortFileName);
        }

        /// <summary>
        /// Called off the UI thread, this re-enters itself through Invoke, which blocks the caller
        /// until the UI thread has set the text.
        /// </summary>
        private void SetFileNameText(string shortName)
        {
            if (this.lblProgress.InvokeRequired)
            {
                SetFileNameTextCallback d = new SetFileNameTextCallback(SetFileNameText);

                this.Invoke(d, new object[] { shortName });

            }
            else
            {
                lblProgress.Text = shortName;
            }

        }

        /// <summary>
        /// Same marshalling pattern as SetFileNameText, applied to the preview image.
        /// </summary>
        private void SetThumbnailImage(Image shortName)
        {
            if (this.picResizePreview.InvokeRequired)
            {
                SetThumbnailImageCallback d = new SetThumbnailImageCallback(SetThumbnailImage);

                this.Invoke(d, new object[] { shortName });

            }
            else
            {
                picResizePreview.Image = shortName;
            }

        }

        /// <summary>
        /// For zip output, Explorer is started with /select so that the zip file is highlighted;
        /// the quotes keep paths with spaces intact. Otherwise the folder is opened through the
        /// shell, and when output goes beside the originals that folder is the first photo's
        /// folder.
        /// </summary>
        private void btnOpenOutput_Click(object sender, EventArgs e)
        {
            if (_operationSettings.DestinationType == FileOutputDestinationType.Zip)
            {
                String sArgs = String.Format("/select, \"{0}\"", _operationSettings.DestinationZipFileName);
                System.Diagnostics.Process.Start(new ProcessStartInfo("Explorer.exe", sArgs));
            }
            else
            {
                if (_operationSettings.DestinationFolderSameAsOriginal)
                {
                    sOutputFolder = Path.GetDirectoryName(_operationSettings.Photos[0].FileName);
                }
                System.Diagnostics.Process.Start(sOutputFolder);
            }
        }
#endregion
    }
}

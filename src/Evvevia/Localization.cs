/*
 * Supplies the fixed English texts of the progress and results dialog as read-only properties:
 * button captions, two outcome words, headings for a photo's file names, dimensions, file sizes
 * and result, and one status line. Each getter returns the same literal on every call, whatever
 * the current culture, so changing a text means editing its literal here.
 */
namespace Evvevia
{
    /// <summary>
    /// The texts of the progress and results dialog. The program ships in English only.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Captions of the four buttons come first, then the two outcome words, then the headings.
        /// </summary>
        internal static string PerformingProcessing_frmProgress_btnCancel { get { return "Cancel"; } }
        internal static string PerformingProcessing_frmProgress_btnClose { get { return "Close"; } }
        internal static string PerformingProcessing_frmProgress_btnOpenDestination { get { return "Open destination"; } }
        internal static string PerformingProcessing_frmProgress_btnExportToCSV { get { return "Export the details to a CSV file"; } }
        internal static string PerformingProcessing_frmProgress_Successful { get { return "Successful"; } }
        internal static string PerformingProcessing_frmProgress_Failed { get { return "Failed"; } }
        /// <summary>
        /// Headings of one photo's details, with width and height as separate entries for both the
        /// original and the new image.
        /// </summary>
        internal static string PerformingProcessing_frmProgress_OriginalFileName { get { return "Original file name"; } }
        internal static string PerformingProcessing_frmProgress_NewFileName { get { return "New file name"; } }
        internal static string PerformingProcessing_frmProgress_OriginalWidth { get { return "Original width"; } }
        internal static string PerformingProcessing_frmProgress_OriginalHeight { get { return "Original height"; } }
        internal static string PerformingProcessing_frmProgress_NewWidth { get { return "New width"; } }
        internal static string PerformingProcessing_frmProgress_NewHeight { get { return "New height"; } }
        internal static string PerformingProcessing_frmProgress_OperationResult { get { return "Result"; } }
        internal static string PerformingProcessing_frmProgress_OriginalFilesize { get { return "Original file size"; } }
        internal static string PerformingProcessing_frmProgress_NewFilesize { get { return "New file size"; } }
        internal static string PerformingProcessing_frmProgress_Details { get { return "Details"; } }
        /// <summary>
        /// Status text shown while backups are made; its trailing ellipsis is part of the literal.
        /// </summary>
        internal static string PerformingProcessing_frmProgress_CreatingBackups { get { return "Creating backups..."; } }
    }
}

using System;
using System.Xml.Serialization;
using Evvevia.Imaging;
using Evvevia.Windows.Forms.OriginalImageListView;

namespace Evvevia
{
    /// <summary>
    /// Where a run writes its files: a folder (or each photo's own folder), or a zip file.
    /// </summary>
    public enum FileOutputDestinationType { Folder, Zip }

    /// <summary>
    /// One processing run: the photos, where the results go, their format and the resize to
    /// apply. It goes through XmlSerializer as the profile of a backup set; the photos are not
    /// part of that profile.
    /// </summary>
    [Serializable]
    public class ProcessSettings
    {
        [XmlIgnore]
        public ImageListView.ImageListViewItemCollection Photos { get; set; }

        public FileOutputDestinationType DestinationType { get; set; }

        /// <summary>
        /// The output folder. For zip output frmRestore points it at the folder the zip is made from.
        /// </summary>
        public string DestinationFolder { get; set; }

        public string DestinationZipFileName { get; set; }

        /// <summary>
        /// When true, each result goes into the folder of its original and DestinationFolder is not used.
        /// </summary>
        public bool DestinationFolderSameAsOriginal { get; set; }

        public OutputFormat OutputFormat { get; set; }

        public ResizeSettings ResizeSettings { get; set; } = new ResizeSettings();
    }
}

/*
 * Writes a backup set for a list of images into a per-day folder under local application data. The
 * set holds one XML file with the process settings and one archive per image. Each archive's
 * comment holds XML describing the original file. Restore reads that comment back, extracts the
 * archive to a given folder or to the original one, and reapplies the recorded UTC file times.
 * Every file in a set gets a fresh lowercase GUID name, so repeated runs on the same day add files
 * beside earlier ones instead of overwriting them.
 */
using System;
using System.IO;
using Evvevia.Model;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using Evvevia.Lib.Zip;
using Evvevia.Windows.Forms.OriginalImageListView;

namespace Evvevia.Lib
{
	public class BackupHelper
	{
        #region Constructor

        public BackupHelper()
		{

		}

		#endregion

		#region Public Members

		public static void CreateBackupSet(ProcessSettings settings, ImageListView.ImageListViewItemCollection photos)
		{
			// Root of all backup sets; RemoveAllBackupSets builds the same path, so the two must
			// change together.
			string backupFolder1 = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalsaTor"), "Backup");

			string subfolderPrefix = "backupset-";
			var subfolderDT = DateTime.UtcNow;
			// The folder name is backupset- plus year-month-day of the UTC date in invariant
			// digits, so every run on the same UTC day writes into the same folder.
			string subfolder1 = subfolderPrefix + subfolderDT.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
			string subfolder2 = Path.Combine(backupFolder1, subfolder1);

			// CreateDirectory returns the existing directory when it is already there, so the
			// attribute is set on both new and reused folders.
			Directory.CreateDirectory(subfolder2).Attributes = FileAttributes.Temporary;

			// save jobinfo file
			string filename1 = CreateGuidName();
			string BackupMetadataFilename = Path.Combine(subfolder2, String.Format("{0}.profilebackup", filename1));

            // This single timestamp goes into the set metadata and into every image's archive
            // comment, so all records of one run carry the same value.
            var processingDT = DateTime.UtcNow;

			SaveBackupSetInfo(new BackupSetMetadata
				{
					CreationDT = processingDT,
					Profile = settings
				}, BackupMetadataFilename);

			// back up image files
			foreach (ImageListViewItem photo1 in photos)
			{
				// An exception from one image ends the loop, and archives already written stay in
				// the folder.
				CreateBackupOfImageFile(photo1, subfolder2, processingDT);
			}
		}

        public static void RemoveAllBackupSets()
        {
            string backupFolder1 = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalsaTor"), "Backup");
            if (Directory.Exists(backupFolder1))
            {
                // Recursive delete removes every set and every file under the root; when the root
                // is absent nothing happens.
                Directory.Delete(backupFolder1, true);
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Writes with StreamWriter's default UTF-8 encoding, then rewinds to position 0 so a
        /// reader starts at the first byte.
        /// </summary>
        public static Stream StringToStream(string s)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Rewinding first makes the result the whole stream, whatever its position was on entry.
        /// </summary>
        public static string StreamToString(MemoryStream stream)
        {
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        private static void SaveBackupSetInfo(BackupSetMetadata backupsetinfo, string filename)
        {
            var backupSetMetadataSerializer = new XmlSerializer(backupsetinfo.GetType());
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                // Mapping the empty prefix to the empty namespace stops the serializer from adding
                // its xsi and xsd declarations to the root element.
                var ns = new XmlSerializerNamespaces(new[] { new XmlQualifiedName(string.Empty, string.Empty) });
                backupSetMetadataSerializer.Serialize(stream, backupsetinfo, ns);
            }
        }

        private static void CreateBackupOfImageFile(ImageListViewItem imageFile, string outputFolder, DateTime processingDT)
		{
			var zipUtil = new ZipUtil();
			string zipFilename = String.Format("{0}.originalimagebackup", CreateGuidName());
			// The comment carries the XML from CreateBackupMetadataComment; RestoreBackup later
			// reads it back to learn the original path and times.
			bool success = zipUtil.CreateZipFromFile(imageFile.FileName, outputFolder, zipFilename, CreateBackupMetadataComment(imageFile, processingDT), "BACKUP_OPTION_PLACEHOLDER");
		}

		private static string CreateBackupMetadataComment(ImageListViewItem imageFile, DateTime processingDT)
		{
			// Records the original path, the three file times, pixel dimensions and size, plus the
			// run's processing time.
			string verinfo = SerializeToString(new BackupMetadata
			{
				Filename = imageFile.FileName,
				CreationDT = imageFile.DateCreated,
				ModifiedDT = imageFile.DateModified,
                LastAccessedDT = imageFile.DateAccessed,
				Width = imageFile.Dimensions.Width,
				Height = imageFile.Dimensions.Height,
				Filesize = imageFile.FileSize,
				ProcessedDT = processingDT
			});

			return verinfo;
		}

		private static string CreateGuidName()
		{
			// The default GUID format gives lowercase hex digits in hyphenated groups of
			// 8-4-4-4-12 characters, 36 in total.
			return Guid.NewGuid().ToString().ToLower().Replace("{", "").Replace("}", "");
		}

		private static string SerializeToString(BackupMetadata value)
		{
			var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
			var serializer = new XmlSerializer(value.GetType());
			// The declaration is kept, and because the target is a StringWriter it states utf-16,
			// which is why RestoreBackup parses it from a string.
			var xmlWriterSettings = new XmlWriterSettings { Indent = false, OmitXmlDeclaration = false };

			using (var textWriter = new StringWriter())
			{
				using (var xmlWriter = XmlWriter.Create(textWriter, xmlWriterSettings))
				{
					serializer.Serialize(xmlWriter, value, namespaces);
					return textWriter.ToString();
				}
			}
		}

		#endregion

		#region Restore Functions

		public static void RestoreBackupsToFolder(string backupFilename, string restoreFolder)
		{
			bool ret = RestoreBackup(backupFilename, restoreFolder);
		}

		/// <summary>
		/// An empty outputFolder means restore next to the original file path recorded in the
		/// archive comment.
		/// </summary>
		public static bool RestoreBackup(string backupFilename, string outputFolder = "")
		{
			var zipUtil = new ZipUtil();
			// The comment read here is the XML that CreateBackupMetadataComment stored when the
			// archive was made.
			string backupFilemetadataXml = zipUtil.GetZipComment(backupFilename);

			var serializer = new XmlSerializer(typeof(BackupMetadata));
			// A StringReader, because the comment declares utf-16 and a byte stream of it would not be.
			var readData = serializer.Deserialize(new StringReader(backupFilemetadataXml));
			var originalFileMetadata = (BackupMetadata)readData;

			if (String.IsNullOrEmpty(outputFolder))
			{
				outputFolder = Path.GetDirectoryName(originalFileMetadata.Filename);
			}
			// The extracted file is expected under its original file name, and the times below are
			// applied to that path.
			string restoredFilename = Path.Combine(outputFolder, Path.GetFileName(originalFileMetadata.Filename));

			zipUtil.ExtractZip(backupFilename, outputFolder);

			// The times are set after extraction, once the file exists, so they end up matching
			// the values recorded at backup.
			File.SetCreationTimeUtc(restoredFilename, originalFileMetadata.CreationDT);
			File.SetLastWriteTimeUtc(restoredFilename, originalFileMetadata.ModifiedDT);
			File.SetLastAccessTimeUtc(restoredFilename, originalFileMetadata.LastAccessedDT);

			// Problems surface as exceptions; reaching this line always yields true.
			return true;
		}

		#endregion
	}
}

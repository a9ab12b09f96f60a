/*
 * Drives frmMain end to end with two generated photos. Each test builds the window, sets zip or
 * backup options, runs the progress form to completion and then checks the files left behind.
 * xUnit makes a fresh instance per test, so the constructor points XDG_DATA_HOME at a new folder
 * and writes the photos, and Dispose restores the variable and removes the three folders. One test
 * calls BackupHelper directly to create a backup set and restore from it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Evvevia.Lib;
using Evvevia.Windows.Forms.OriginalImageListView;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using static Evvevia.Tests.App.AppTestSupport;

namespace Evvevia.Tests.Zip
{
	/// <summary>
	/// The zip destination and the backups as the main window starts them, and restoring a backup.
	/// Backups go under LocalApplicationData, which Mono takes from XDG_DATA_HOME: a temp folder here.
	/// </summary>
	[Collection("WinForms")]
	public class ZipAndBackupTests : IDisposable
	{
		private readonly string source = NewFolder();
		private readonly string output = NewFolder();
		private readonly string appData = NewFolder();
		/// <summary>
		/// This is saved before the constructor overwrites it, so Dispose can put back the value
		/// the process had.
		/// </summary>
		private readonly string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		private readonly string[] photos;

		public ZipAndBackupTests()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", appData);
			// Widths 40 and 30 are what the backup test later expects in the metadata, and the
			// returned paths are compared with the backup filenames.
			photos = new[]
			{
				WritePhoto(source, "a.jpg", 40, 20, ImageFormat.Jpeg),
				WritePhoto(source, "b.png", 30, 60, ImageFormat.Png)
			};
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
			Directory.Delete(source, true);
			Directory.Delete(output, true);
			Directory.Delete(appData, true);
		}

		/// <summary>frmRestore's zip staging folders (temp\{guid}) that hold a file of this run.</summary>
		private static string[] TempRunFolders()
		{
			// Only folders with hyphenated GUID names that hold a.jpg count, so unrelated temp
			// folders do not fail the emptiness checks.
			return Directory.GetDirectories(Path.GetTempPath()).Where(d => Guid.TryParseExact(Path.GetFileName(d), "D", out _) && File.Exists(Path.Combine(d, "a.jpg"))).ToArray();
		}

		/// <summary>
		/// Starts the run from the main window, as Start does, and waits for the end; returns the
		/// texts the progress label showed.
		/// </summary>
		private static List<string> Run(frmMain main)
		{
			var shown = new List<string>();
			using (frmRestore frm = main.CreateProgressForm(main.CreateProcessSettings()))
			{
				Label progress = Field<Label>(frm, "lblProgress");
				// The handler is attached before the run starts, so every intermediate label text
				// is recorded, not just the last.
				progress.TextChanged += delegate { shown.Add(progress.Text); };
				RunToCompletion(frm);
				Assert.Equal("Finished", progress.Text);
			}
			return shown;
		}

		[Fact]
		public void ZipDestination_LeavesOneZipOfTheProcessedFilesAndNoTempFolder()
		{
			frmMain main = new frmMain(photos);
			main.chkZip.Checked = true;
			main.txtDestination.Text = Path.Combine(output, "out.zip");

			Run(main);

			Assert.Equal(new[] { "out.zip" }, Directory.GetFiles(output).Select(Path.GetFileName));
			using (ZipFile zip = new ZipFile(Path.Combine(output, "out.zip")))
			{
				// Entry order is not asserted, so names are sorted before comparing.
				Assert.Equal(new[] { "a.jpg", "b.png" }, zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n));
				using (Image img = Image.FromStream(zip.GetInputStream(zip.GetEntry("b.png"))))
				{
					Assert.Equal(ImageFormat.Png, img.RawFormat);
				}
			}
			Assert.Empty(TempRunFolders());
		}

		[Fact]
		public void ZipThatCannotBeWritten_ShowsAProcessingErrorAndLeavesNoTempFolder()
		{
			frmMain main = new frmMain(photos);
			main.chkZip.Checked = true;
			// The destination is the existing output folder itself rather than a .zip path, and
			// the test expects the run to end with a red processing-error message.
			main.txtDestination.Text = output;

			using (frmRestore frm = main.CreateProgressForm(main.CreateProcessSettings()))
			{
				RunToCompletion(frm);
				Label result = Field<Label>(frm, "lblResult");
				Assert.EndsWith("There were processing errors: see the details.", result.Text);
				Assert.Equal(Color.Red, result.ForeColor);
			}
			Assert.Empty(TempRunFolders());
		}

		[Fact]
		public void BackupsBeforeProcessing_WriteTheProfileAndOneZipPerPhotoWithItsMetadataAsComment()
		{
			frmMain main = new frmMain(photos);
			main.chkBackup.Checked = true;
			main.txtDestination.Text = output;

			Assert.Contains("Creating backups...", Run(main));

			// The backup set folder is named by today's UTC date under appData.
			string set = Path.Combine(appData, "GalsaTor", "Backup", "backupset-" + DateTime.UtcNow.ToString("yyyy-MM-dd"));
			string profile = Directory.GetFiles(set, "*.profilebackup").Single();
			using (FileStream stream = File.OpenRead(profile))
			{
				Assert.Equal(output, ((BackupSetMetadata)new XmlSerializer(typeof(BackupSetMetadata)).Deserialize(stream)).Profile.DestinationFolder);
			}
			var metadata = Directory.GetFiles(set, "*.originalimagebackup").Select(f =>
			{
				using (ZipFile zip = new ZipFile(f))
				{
					return (BackupMetadata)new XmlSerializer(typeof(BackupMetadata)).Deserialize(new StringReader(zip.ZipFileComment));
				}
			}).OrderBy(m => m.Filename).ToArray();
			Assert.Equal(photos, metadata.Select(m => m.Filename));
			Assert.Equal(new[] { 40, 30 }, metadata.Select(m => m.Width));
			Assert.Equal(new FileInfo(photos[1]).Length, metadata[1].Filesize);
		}

		[Fact]
		public void RestoreBackup_BringsBackBytesAndTimesIntoAChosenFolderOrTheOriginalPlace()
		{
			string photo = photos[0];
			byte[] original = File.ReadAllBytes(photo);
			// A nonzero millisecond part and an access time one day later make it visible if
			// either time is lost or the two are swapped.
			DateTime written = new DateTime(2020, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc);
			File.SetLastWriteTimeUtc(photo, written);
			File.SetLastAccessTimeUtc(photo, written.AddDays(1));
			ImageListView list = new ImageListView();
			list.Items.Add(photo);
			BackupHelper.CreateBackupSet(new ProcessSettings { Photos = list.Items, DestinationFolder = output }, list.Items);
			string backup = Directory.GetFiles(appData, "*.originalimagebackup", SearchOption.AllDirectories).Single();
			// With the photo gone, the first restore must write only into output, and the second,
			// with no folder given, must recreate the photo at its original path.
			File.Delete(photo);

			Assert.True(BackupHelper.RestoreBackup(backup, output));
			string restored = Path.Combine(output, "a.jpg");
			Assert.Equal(written, File.GetLastWriteTimeUtc(restored));
			Assert.Equal(written.AddDays(1), File.GetLastAccessTimeUtc(restored));
			Assert.Equal(original, File.ReadAllBytes(restored));
			Assert.False(File.Exists(photo));

			Assert.True(BackupHelper.RestoreBackup(backup));
			Assert.Equal(written, File.GetLastWriteTimeUtc(photo));
			Assert.Equal(original, File.ReadAllBytes(photo));
		}
	}
}

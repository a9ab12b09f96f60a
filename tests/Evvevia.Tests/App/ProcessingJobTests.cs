using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Evvevia.Imaging;
using Xunit;
using static Evvevia.Tests.App.AppTestSupport;

namespace Evvevia.Tests.App
{
	/// <summary>
	/// The processing job as the main window starts it: frmMain's settings and texts, frmRestore
	/// shown and its own background worker run to the end.
	/// </summary>
	[Collection("WinForms")]
	public class ProcessingJobTests : IDisposable
	{
		/// <summary>
		/// Source and output are kept apart, so counting the files in the output folder counts only
		/// what the job wrote.
		/// </summary>
		private readonly string source = NewFolder();
		private readonly string output = NewFolder();
		private readonly string[] photos;

		public ProcessingJobTests()
		{
			photos = new[]
			{
				WritePhoto(source, "a.jpg", 40, 20, ImageFormat.Jpeg),
				WritePhoto(source, "b.png", 30, 60, ImageFormat.Png),
				WritePhoto(source, "c.bmp", 16, 16, ImageFormat.Bmp)
			};
		}

		public void Dispose()
		{
			Directory.Delete(source, true);
			Directory.Delete(output, true);
		}

		/// <summary>Runs the photos at 50 % into the output folder and waits for the completion UI.</summary>
		private frmRestore Run(string[] files, OverwritePolicy policy, Action<frmMain> setup = null, Action<frmRestore> started = null)
		{
			frmMain main = new frmMain(files);
			main.txtDestination.Text = output;
			main.ctlResize.ResizeSettings = new ResizeSettings { MeasurementType = ResizeMeasurement.Percentage, PercentWidth = 50, PercentHeight = 50 };
			// The combo's item order must match the OverwritePolicy values for this cast to pick
			// the intended entry.
			main.cboOverwrite.SelectedIndex = (int)policy;
			if (setup != null) setup(main);
			// CreateProcessSettings reads the controls, so every setting above, and setup's
			// changes, must be made first.
			frmRestore frm = main.CreateProgressForm(main.CreateProcessSettings());
			// Runs before RunToCompletion, so handlers it attaches are in place before the worker
			// starts.
			if (started != null) started(frm);
			RunToCompletion(frm);
			return frm;
		}

		private static string[] Rows(frmRestore frm)
		{
			// Sub-item 1 is the result column, e.g. "Successful" or "Failed: ...".
			return Field<ListView>(frm, "lvwDetails").Items.Cast<ListViewItem>().Select(i => i.Text + " | " + i.SubItems[1].Text).ToArray();
		}

		private static string Summary(frmRestore frm)
		{
			return Field<Label>(frm, "lblResult").Text;
		}

		[Fact]
		public void Run_WritesResizedFilesAndShowsErrorRowForUnreadablePhoto()
		{
			string broken = Path.Combine(source, "d.jpg");
			// A .jpg name with text inside, so it fails at reading and not at the extension.
			File.WriteAllText(broken, "not an image");

			using (frmRestore frm = Run(photos.Concat(new[] { broken }).ToArray(), OverwritePolicy.Askuser))
			{
				Assert.Equal(new Size(20, 10), Image.FromFile(Path.Combine(output, "a.jpg")).Size);
				Assert.Equal(new Size(15, 30), Image.FromFile(Path.Combine(output, "b.png")).Size);
				Assert.Equal(new Size(8, 8), Image.FromFile(Path.Combine(output, "c.bmp")).Size);
				Assert.False(File.Exists(Path.Combine(output, "d.jpg")));
				Assert.Equal("1 of 4 images were not processed." + Environment.NewLine + "There were processing errors: see the details.", Summary(frm));
				// Once the run ends, the cancel button turns into Close.
				Assert.Equal("Close", Field<Control>(frm, "btnCancel").Text);
				Assert.Equal(new[]
				{
					photos[0] + " | Successful", photos[1] + " | Successful", photos[2] + " | Successful",
					broken + " | Failed: d.jpg is not an image that can be read."
				}, Rows(frm));
			}
		}

		[Fact]
		public void ColumnClick_SortsTheDetailsAndThenReversesThem()
		{
			// The photos go in reversed, so a sort by the first column visibly changes the order.
			using (frmRestore frm = Run(Enumerable.Reverse(photos).ToArray(), OverwritePolicy.Askuser))
			{
				Assert.Equal("3 images processed successfully.", Summary(frm));
				ListView details = Field<ListView>(frm, "lvwDetails");
				// OnColumnClick is protected, so it is called through reflection to raise
				// ColumnClick as a header click would.
				MethodInfo onColumnClick = typeof(ListView).GetMethod("OnColumnClick", BindingFlags.Instance | BindingFlags.NonPublic);

				// The first click sorts ascending and the second reverses that order.
				onColumnClick.Invoke(details, new object[] { new ColumnClickEventArgs(0) });
				Assert.Equal(photos, details.Items.Cast<ListViewItem>().Select(i => i.Text));
				onColumnClick.Invoke(details, new object[] { new ColumnClickEventArgs(0) });
				Assert.Equal(Enumerable.Reverse(photos), details.Items.Cast<ListViewItem>().Select(i => i.Text));
			}
		}

		[Fact]
		public void ExportToCSV_WritesTheHeaderAndOneRowPerPhoto()
		{
			string csv = Path.Combine(output, "details.csv");
			using (frmRestore frm = Run(photos, OverwritePolicy.Askuser))
			// Answers the save dialog: the file name, then Save.
			using (Every50ms(() =>
			{
				// A copy is taken because clicking Save closes the dialog, which changes OpenForms
				// while it is being walked.
				foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
				{
					Control name = Find(open, c => c is ComboBox && c.Text == "*.csv");
					Control save = Find(open, c => c is Button && c.Text == "Save");
					// The main and progress forms have no such controls and are passed over.
					if (name == null || save == null) continue;
					name.Text = csv;
					((Button)save).PerformClick();
				}
			}))
			{
				// The click shows the save dialog, so it has to happen while the polling above is
				// still running.
				Field<Button>(frm, "btnExportToCSV").PerformClick();
			}

			string[] lines = File.ReadAllLines(csv, Encoding.UTF8);
			Assert.Equal(new[]
			{
				"Original file name,New file name,Original width,Original height,New width,New height,Original file size,New file size,Result",
				String.Format("{0},{1},40,20,20,10,{2},{3},Successful", photos[0], Path.Combine(output, "a.jpg"), new FileInfo(photos[0]).Length, new FileInfo(Path.Combine(output, "a.jpg")).Length),
				String.Format("{0},{1},30,60,15,30,{2},{3},Successful", photos[1], Path.Combine(output, "b.png"), new FileInfo(photos[1]).Length, new FileInfo(Path.Combine(output, "b.png")).Length),
				String.Format("{0},{1},16,16,8,8,{2},{3},Successful", photos[2], Path.Combine(output, "c.bmp"), new FileInfo(photos[2]).Length, new FileInfo(Path.Combine(output, "c.bmp")).Length)
			}, lines);
			// The file must start with the UTF-8 byte order mark. ReadAllLines strips it, so the
			// raw bytes are checked.
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(csv).Take(3));
		}

		[Theory]
		[InlineData(OverwritePolicy.Overwrite)]
		[InlineData(OverwritePolicy.Skip)]
		[InlineData(OverwritePolicy.Rename)]
		public void SecondRun_AppliesTheOverwritePolicy(OverwritePolicy policy)
		{
			Run(photos, OverwritePolicy.Askuser).Dispose();
			// Text replaces b.png, so the content tells whether the second run overwrote it or
			// skipped it.
			File.WriteAllText(Path.Combine(output, "b.png"), "older");

			using (frmRestore frm = Run(photos, policy))
			{
				string[] written = Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n).ToArray();
				switch (policy)
				{
					case OverwritePolicy.Overwrite:
						Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, written);
						Assert.Equal(new Size(15, 30), Image.FromFile(Path.Combine(output, "b.png")).Size);
						Assert.Equal("3 images processed successfully.", Summary(frm));
						break;
					case OverwritePolicy.Skip:
						Assert.Equal(new[] { "a.jpg", "b.png", "c.bmp" }, written);
						Assert.Equal("older", File.ReadAllText(Path.Combine(output, "b.png")));
						// Under Skip, every photo counts as not processed, even though each name
						// is already in the folder.
						Assert.Equal("3 of 3 images were not processed.", Summary(frm));
						Assert.All(Rows(frm), row => Assert.EndsWith("| Skipped: the file exists", row));
						break;
					case OverwritePolicy.Rename:
						Assert.Equal(new[] { "a (2).jpg", "a.jpg", "b (2).png", "b.png", "c (2).bmp", "c.bmp" }, written);
						Assert.Equal("3 images processed successfully.", Summary(frm));
						break;
				}
			}
		}

		[Fact]
		public void SecondRun_AskUser_ApplyToAllAnswersTheRestOfTheRun()
		{
			Run(photos, OverwritePolicy.Askuser).Dispose();
			int asked = 0;
			string prompt = null;

			// Answers the overwrite dialog: Rename, for all files.
			using (Every50ms(() =>
			{
				// The dialog can be in OpenForms while hidden, so it is answered only while
				// visible.
				frmOverwrite dialog = Application.OpenForms.OfType<frmOverwrite>().FirstOrDefault();
				if (dialog == null || !dialog.Visible) return;
				asked++;
				prompt = dialog.lblPrompt.Text;
				dialog.chkApplyToAll.Checked = true;
				dialog.btnRename.PerformClick();
			}))
			using (frmRestore frm = Run(photos, OverwritePolicy.Askuser))
			{
				// Apply to all answers the remaining two files, so only the first is asked about.
				Assert.Equal(1, asked);
				Assert.Equal(String.Format("The file \"{0}\" already exists.", Path.Combine(output, "a.jpg")), prompt);
				// Three files from the first run plus three renamed copies.
				Assert.Equal(6, Directory.GetFiles(output).Length);
				Assert.True(File.Exists(Path.Combine(output, "c (2).bmp")));
			}
		}

		[Fact]
		public void Cancel_CountsThePhotosNotReachedAsNotProcessed()
		{
			// Twenty photos of 400 x 300 make a run long enough that the cancel lands before the
			// end.
			string[] many = Enumerable.Range(0, 20).Select(i => WritePhoto(source, "m" + i + ".png", 400, 300, ImageFormat.Png)).ToArray();

			// Cancels as the first photo starts: the worker stops before one of the next.
			using (frmRestore frm = Run(many, OverwritePolicy.Askuser, null, started =>
				Field<BackgroundWorker>(started, "bkgResizeWorker").ProgressChanged += delegate { Field<Button>(started, "btnCancel").PerformClick(); }))
			{
				int written = Directory.GetFiles(output).Length;
				// At least the first photo is written, and at least one is never reached.
				Assert.InRange(written, 1, 19);
				// Photos never reached count as not processed, e.g. 5 written gives "15 of 20".
				Assert.Equal(String.Format("{0} of 20 images were not processed.", 20 - written), Summary(frm));
			}
		}
	}
}

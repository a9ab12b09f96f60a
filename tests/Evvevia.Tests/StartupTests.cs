/*
 * Runs the real start-up with a subclass that closes the main window once it is shown, so Run
 * returns and the test can read the window's photo list.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Evvevia.Tests
{
	/// <summary>
	/// Tests in one xUnit collection run one at a time.
	/// </summary>
	[Collection("WinForms")]
	public class StartupTests
	{
		// The program's own start, with the main window closed as soon as it shows.
		private class ClosingStartup : Startup
		{
			public frmMain Main;

			public ClosingStartup(string[] files) : base(files) { MinimumSplashScreenDisplayTime = 0; }

			protected override void OnCreateMainForm()
			{
				base.OnCreateMainForm();
				Main = (frmMain)MainForm;
				MainForm.Shown += (s, e) => MainForm.Close();
			}
		}

		[Fact]
		public void Run_ShowsMainWindowListingTheFilesGiven()
		{
			string[] files = { Path.GetFullPath("a.jpg"), Path.GetFullPath("b.png") };
			var startup = new ClosingStartup(files);

			startup.Run(files);

			Assert.Equal(files, startup.Main.lstPhotos.Items.Select(item => item.FileName));
			Assert.True(startup.Main.IsDisposed);
		}
	}
}

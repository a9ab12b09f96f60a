/*
 * Startup class that shows a splash screen, then builds the main form and passes it any file paths
 * given to the constructor.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;

namespace Evvevia
{
	public class Startup : WindowsFormsApplicationBase
	{
		private string[] mFiles;
		
		#region "Event Handlers"

		private void app_Startup(System.Object sender, Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
		{
		}

		protected override void OnCreateSplashScreen()
		{
			this.SplashScreen = new frmStarterSplash();
		}
		#endregion
		
		#region "Constructors"
		public Startup() : base()
		{
		}
		
		public Startup(string[] files) : base()
		{
			// Kept until OnCreateMainForm runs; stays null when the parameterless constructor is
			// used.
			mFiles = files;
		}
		#endregion
		
		#region "Events"
		protected override void OnCreateMainForm()
		{
			MainForm = (System.Windows.Forms.Form)(new frmMain(mFiles));
		}
		#endregion
	}
}

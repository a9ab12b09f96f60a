using System.IO;
using System.Windows.Forms;

namespace Evvevia
{
	/// <summary>The main window: the photos to process.</summary>
	public partial class frmMain : Form
	{
		public frmMain(string[] files)
		{
			InitializeComponent();
			if (files != null)
			{
				foreach (string file in files)
					lstPhotos.Items.Add(Path.GetFullPath(file));
			}
		}
	}
}

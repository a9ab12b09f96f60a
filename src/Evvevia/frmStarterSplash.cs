using System.Reflection;
using System.Windows.Forms;

namespace Evvevia
{
	/// <summary>The splash screen shown while the main window is created.</summary>
	public partial class frmStarterSplash : Form
	{
		public frmStarterSplash()
		{
			InitializeComponent();
			Assembly assembly = Assembly.GetExecutingAssembly();
			lblProduct.Text = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
			lblVersion.Text = "Version " + assembly.GetName().Version;
		}
	}
}

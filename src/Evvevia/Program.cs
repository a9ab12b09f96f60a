using System;

namespace Evvevia
{
	internal static class Program
	{
		/// <summary>Starts the program: the splash screen, then the main window with the files given.</summary>
		[STAThread]
		private static void Main(string[] args)
		{
			new Startup(args).Run(args);
		}
	}
}

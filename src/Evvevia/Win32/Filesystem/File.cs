using System.IO;

namespace Evvevia.Win32.Filesystem
{
	/// <summary>The file reads and writes that the codecs make.</summary>
	public static class File
	{
		/// <summary>Opens an existing file for reading.</summary>
		public static FileStream OpenRead(string path)
		{
			return System.IO.File.OpenRead(path);
		}

		/// <summary>Reads a whole file.</summary>
		public static byte[] ReadAllBytes(string path)
		{
			return System.IO.File.ReadAllBytes(path);
		}

		/// <summary>Writes <paramref name="bytes"/> to a file, replacing it if it exists.</summary>
		public static void WriteAllBytes(string path, byte[] bytes)
		{
			System.IO.File.WriteAllBytes(path, bytes);
		}
	}
}

using System;
using System.IO;
using System.IO.Compression;

namespace Evvevia.Lib.Zip
{
	public partial class GZipUtil
	{
		/// <summary>
		/// Reads the next file from the stream into sDir. Each file is stored as the length of its
		/// relative path in characters (Int32), the path's UTF-16 characters, the length of its data
		/// in bytes (Int32) and the data. Returns false at the end of the stream.
		/// </summary>
		public static bool DecompressFile(string sDir, GZipStream zipStream, ProgressDelegate progress)
		{
			byte[] lengthBytes = new byte[sizeof(int)];
			if (!ReadFully(zipStream, lengthBytes))
			{
				return false;
			}

			byte[] nameBytes = new byte[BitConverter.ToInt32(lengthBytes, 0) * sizeof(char)];
			ReadFully(zipStream, nameBytes);
			string sRelativePath = System.Text.Encoding.Unicode.GetString(nameBytes);

			if (progress != null)
			{
				progress(sRelativePath);
			}

			ReadFully(zipStream, lengthBytes);
			byte[] data = new byte[BitConverter.ToInt32(lengthBytes, 0)];
			ReadFully(zipStream, data);

			string sFilePath = Path.Combine(sDir, sRelativePath);
			Directory.CreateDirectory(Path.GetDirectoryName(sFilePath));
			File.WriteAllBytes(sFilePath, data);
			return true;
		}

		/// <summary>
		/// Fills buffer from the stream; false when the stream ends first.
		/// </summary>
		private static bool ReadFully(Stream stream, byte[] buffer)
		{
			int nRead = 0;
			while (nRead < buffer.Length)
			{
				int n = stream.Read(buffer, nRead, buffer.Length - nRead);
				if (n == 0)
				{
					return false;
				}
				nRead += n;
			}
			return true;
		}
	}
}

/*
 * Unpacks a gzip file that holds several packed files into a directory. It calls DecompressFile
 * again and again on one shared decompressing stream until that call reports no further file.
 */
using System.IO;
using System.IO.Compression;

namespace Evvevia.Lib.Zip
{
	public partial class GZipUtil
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="GZipUtil"/> class.
		/// </summary>
		public GZipUtil()
		{

		}

		#endregion

		public delegate void ProgressDelegate(string sMessage);

		public static void DecompressToDirectory(string sCompressedFile, string sDir, ProgressDelegate progress)
		{
			using (FileStream inFile = new FileStream(sCompressedFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				// leaveOpen true leaves closing inFile to its own using block.
				using (GZipStream zipStream = new GZipStream(inFile, CompressionMode.Decompress, true))
				{
					bool fileDecompressed;
					
					do
					{
						fileDecompressed = DecompressFile(sDir, zipStream, progress);
					} while (fileDecompressed);
				}
			}
		}
	}
}

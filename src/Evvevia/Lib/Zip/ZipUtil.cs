using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Evvevia.Lib.Zip
{
	/// <summary>
	/// Zip archives for the zip destination and for backups, on SharpZipLib (the framework's
	/// ZipArchive cannot write an archive comment).
	/// </summary>
	public class ZipUtil
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ZipUtil"/> class.
		/// </summary>
		public ZipUtil()
		{

		}

		#endregion

		/// <summary>
		/// Names and comments are written and read as UTF-8, so paths outside code page 437
		/// survive the round trip.
		/// </summary>
		private static readonly StringCodec Codec = StringCodec.Default.WithZipArchiveCommentEncoding(Encoding.UTF8);

		/// <summary>
		/// Zips every file under sFolder (with its subfolders) into sOutputFolder\sZipFileName.
		/// </summary>
		public bool CreateZipFromFolder(string sFolder, string sOutputFolder, string sZipFileName)
		{
			Directory.CreateDirectory(sOutputFolder);
			var fastZip = new FastZip { StringCodec = Codec, UseUnicode = true };
			fastZip.CreateZip(Path.Combine(sOutputFolder, sZipFileName), sFolder, true, null);
			return true;
		}

		/// <summary>
		/// Zips one file into sOutputFolder\sZipFileName, with sZipComment as the archive comment
		/// and sEntryComment as the comment of the file's entry.
		/// </summary>
		public bool CreateZipFromFile(string sFileName, string sOutputFolder, string sZipFileName, string sZipComment, string sEntryComment)
		{
			using (var zipStream = new ZipOutputStream(File.Create(Path.Combine(sOutputFolder, sZipFileName)), Codec))
			{
				var entry = new ZipEntry(Path.GetFileName(sFileName))
				{
					DateTime = File.GetLastWriteTime(sFileName),
					Comment = sEntryComment
				};
				zipStream.PutNextEntry(entry);
				using (var inFile = File.OpenRead(sFileName))
				{
					inFile.CopyTo(zipStream);
				}
				zipStream.CloseEntry();
				zipStream.SetComment(sZipComment);
			}
			return true;
		}

		/// <summary>
		/// Returns the archive comment of sZipFileName.
		/// </summary>
		public string GetZipComment(string sZipFileName)
		{
			using (var zipFile = new ZipFile(sZipFileName, Codec))
			{
				return zipFile.ZipFileComment;
			}
		}

		/// <summary>
		/// Extracts every entry of sZipFileName into sOutputFolder, overwriting files there.
		/// </summary>
		public bool ExtractZip(string sZipFileName, string sOutputFolder)
		{
			var fastZip = new FastZip { StringCodec = Codec, UseUnicode = true };
			fastZip.ExtractZip(sZipFileName, sOutputFolder, null);
			return true;
		}
	}
}

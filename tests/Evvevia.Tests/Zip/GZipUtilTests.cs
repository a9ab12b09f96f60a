/*
 * Checks that GZipUtil.DecompressToDirectory unpacks a gzip stream of length-prefixed entries into
 * files under a folder, reporting each relative name to a callback in stream order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Evvevia.Lib.Zip;
using Xunit;

namespace Evvevia.Tests.Zip
{
	public class GZipUtilTests
	{
		// One stored file: name length in chars, UTF-16 name, data length, data.
		private static void WriteEntry(Stream s, string name, byte[] data)
		{
			// Lengths are 4-byte BitConverter integers, and the name length counts chars while
			// each char takes two bytes, so "a.txt" becomes 4 + 10 + 4 + 5 = 24 bytes.
			s.Write(BitConverter.GetBytes(name.Length), 0, 4);
			byte[] nameBytes = Encoding.Unicode.GetBytes(name);
			s.Write(nameBytes, 0, nameBytes.Length);
			s.Write(BitConverter.GetBytes(data.Length), 0, 4);
			s.Write(data, 0, data.Length);
		}

		[Fact]
		public void DecompressToDirectory_WritesEveryStoredFileWithItsRelativePath()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string archive = dir + ".gz";
			// 100000 seeded random bytes, together with a subfolder and a non-ASCII name, exercise
			// large data, nested paths and UTF-16 names.
			var big = new byte[100000];
			new Random(1).NextBytes(big);
			try
			{
				using (var gz = new GZipStream(File.Create(archive), CompressionMode.Compress))
				{
					WriteEntry(gz, "a.txt", Encoding.ASCII.GetBytes("hello"));
					WriteEntry(gz, Path.Combine("sub", "pïc.bin"), big);
				}
				var names = new List<string>();

				GZipUtil.DecompressToDirectory(archive, dir, names.Add);

				Assert.Equal(new[] { "a.txt", Path.Combine("sub", "pïc.bin") }, names);
				Assert.Equal("hello", File.ReadAllText(Path.Combine(dir, "a.txt")));
				Assert.Equal(big, File.ReadAllBytes(Path.Combine(dir, "sub", "pïc.bin")));
			}
			finally
			{
				File.Delete(archive);
				if (Directory.Exists(dir)) Directory.Delete(dir, true);
			}
		}
	}
}

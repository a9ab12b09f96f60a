/*
 * Helpers for WebP decoder tests. Fixture resolves files that sit next to the test binaries. Dwebp
 * runs the dwebp tool into a temporary PAM file and unpacks it through ReadPam and HeaderValue.
 * AssertPixels compares two such pixel arrays channel by channel. Run starts any tool, fails the
 * test on a non-zero exit and returns its standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Evvevia.Tests.WebP
{
	/// <summary>Fixture paths, and the reference tools (dwebp, webpmux) run on them.</summary>
	internal static class WebPTools
	{
		public static string Fixture(string name)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fixtures", "WebP", name);
		}

		/// <summary>Runs a tool and returns its standard output; fails the test on a non-zero exit.</summary>
		public static string Run(string tool, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo(tool, arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (Process process = Process.Start(info))
			{
				// Both streams are read to the end before WaitForExit, so ExitCode is read only
				// after the tool has finished.
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				Assert.True(process.ExitCode == 0, tool + " " + arguments + " failed: " + error);
				return output;
			}
		}

		/// <summary>Decodes a file with dwebp (default fancy upsampling) into 0xAARRGGBB pixels.</summary>
		public static uint[] Dwebp(string webpPath, out int width, out int height)
		{
			string pam = Path.GetTempFileName();
			try
			{
				Run("dwebp", "-quiet -pam \"" + webpPath + "\" -o \"" + pam + "\"");
				return ReadPam(File.ReadAllBytes(pam), out width, out height);
			}
			finally
			{
				// This sits in finally, so the temp file is removed even when Run fails the test.
				File.Delete(pam);
			}
		}

		private static uint[] ReadPam(byte[] data, out int width, out int height)
		{
			string marker = "ENDHDR\n";
			// The header is searched for only in the first 200 bytes, and the pixel bytes start
			// right after the ENDHDR line.
			string text = Encoding.ASCII.GetString(data, 0, Math.Min(data.Length, 200));
			int body = text.IndexOf(marker, StringComparison.Ordinal) + marker.Length;
			width = HeaderValue(text, "WIDTH");
			height = HeaderValue(text, "HEIGHT");
			uint[] pixels = new uint[width * height];
			for (int i = 0; i < pixels.Length; i++)
			{
				int p = body + i * 4;
				// Each pixel is four bytes in R, G, B, A order, repacked with alpha on top: bytes
				// 10, 20, 30, 255 give 0xFF0A141E.
				pixels[i] = (uint)((data[p + 3] << 24) | (data[p] << 16) | (data[p + 1] << 8) | data[p + 2]);
			}
			return pixels;
		}

		private static int HeaderValue(string header, string key)
		{
			foreach (string line in header.Split('\n'))
			{
				// Matching on the key plus a space picks the line "WIDTH 40" and yields 40.
				if (line.StartsWith(key + " ", StringComparison.Ordinal))
					return int.Parse(line.Substring(key.Length + 1));
			}
			throw new InvalidDataException("PAM header has no " + key);
		}

		/// <summary>Asserts that every channel of every pixel is within the tolerance.</summary>
		public static void AssertPixels(uint[] expected, uint[] actual, int tolerance)
		{
			Assert.Equal(expected.Length, actual.Length);
			for (int i = 0; i < expected.Length; i++)
			{
				// Shifts 0, 8, 16 and 24 pick blue, green, red and alpha; with tolerance 1,
				// 0xFF0A141E against 0xFF0B141E passes, since only red differs and only by one.
				for (int shift = 0; shift < 32; shift += 8)
				{
					int e = (int)(expected[i] >> shift) & 0xFF;
					int a = (int)(actual[i] >> shift) & 0xFF;
					if (Math.Abs(e - a) > tolerance)
						Assert.Fail(string.Format("pixel {0}: expected {1:X8}, got {2:X8}", i, expected[i], actual[i]));
				}
			}
		}
	}
}

/*
 * Tests that XmpData reads one packet from a JPEG path and from PNG bytes alike, gives empty
 * values for an image without XMP, and keeps edits through ToBytes and LoadFromBytes. Each test
 * builds its own XmpData, and fixture paths resolve against the current directory.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Evvevia.Imaging.Format;
using Xunit;

namespace Evvevia.Tests.Helpers
{
	public class XmpDataTests
	{
		// Both fixtures carry the same standard <?xpacket?>-wrapped packet, put in by exiftool: in a
		// JPEG APP1 segment and in a PNG iTXt chunk.
		private static string Fixture(string name) => Path.Combine("Fixtures", "Helpers", name);

		[Fact]
		public void ReadsThePacketOfAJpegFileAndOfPngBytes()
		{
			var fromJpeg = new XmpData(Fixture("xmp.jpg"));
			var fromPng = new XmpData(File.ReadAllBytes(Fixture("xmp.png")));

			foreach (var xmp in new[] { fromJpeg, fromPng })
			{
				Assert.Equal(4, xmp.Rating);
				Assert.Equal(new[] { "Ann Example" }, xmp.Creator);
				Assert.Equal(new[] { "harbour", "boats" }, xmp.Subject);
				// Loading alone must not mark the document modified.
				Assert.False(xmp.IsModified);
			}

			// A Description that declares its own namespaces, as many writers do.
			var declared = new XmpData();
			declared.LoadFromString("<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
				+ "<rdf:Description rdf:about=\"\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\" xmp:Rating=\"3\"/></rdf:RDF></x:xmpmeta>");
			// Keys join the namespace URI and the local name with a colon, so the prefix declared
			// on the Description itself has to resolve.
			Assert.Equal(new[] { "http://ns.adobe.com/xap/1.0/:Rating" }, declared.GetAllProperties().Keys);
		}

		[Fact]
		public void ImageWithoutXmp_GivesAnEmptyDocument()
		{
			using (var bitmap = new Bitmap(4, 4))
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Jpeg);

				var xmp = new XmpData(stream);

				// With no packet, Rating is null rather than 0.
				Assert.Null(xmp.Rating);
				Assert.Empty(xmp.Creator);
			}
		}

		[Fact]
		public void EditedPropertiesAndArrays_RoundTripThroughBytes()
		{
			var xmp = new XmpData(Fixture("xmp.jpg"));
			xmp.Rating = 2;
			xmp.SetArrayProperty("dc", "subject", new[] { "quay", "nets", "gulls" }, "Seq");
			xmp.Title = "Evening tide";

			var read = new XmpData();
			read.LoadFromBytes(xmp.ToBytes());

			Assert.Equal(2, read.Rating);
			Assert.Equal(new[] { "quay", "nets", "gulls" }, read.Subject);
			Assert.Equal("Evening tide", read.GetProperty("dc", "title"));
			// Creator was not edited and must survive the round trip unchanged.
			Assert.Equal(new[] { "Ann Example" }, read.Creator);
			// The "Seq" argument chooses the RDF container written for the array.
			Assert.Contains("<rdf:Seq>", xmp.ToString());
		}
	}
}

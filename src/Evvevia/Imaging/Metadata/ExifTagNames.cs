/*
 * Names numeric EXIF tags, with one read-only table for each directory, and lists the TIFF field
 * type codes an entry can carry. Lookup converts a codec's directory enum to its integer value and
 * uses that number to choose a table. With the enum numbered from 0 in the documented order, 1, 2
 * and 3 mean Photo, Gps and Interoperability, and any other value, including Thumbnail, uses the
 * Image table. An id that the chosen table lacks is returned as "0x" followed by upper-case hex.
 * The tables are filled once by static initialisers, and the shown code only reads them
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace Evvevia.Imaging.Metadata
{
	/// <summary>The TIFF 6.0 field types of an EXIF entry, by their type codes.</summary>
	public enum ExifType
	{
		/// <summary>
		/// The values are the TIFF type codes themselves, so a raw type code read from an entry
		/// converts to this enum with a cast. No member exists for codes above 12.
		/// </summary>
		Byte = 1,
		Ascii = 2,
		Short = 3,
		Long = 4,
		/// <summary>
		/// A Rational is two unsigned 32-bit integers, numerator then denominator; SRational is the
		/// signed form of the same pair.
		/// </summary>
		Rational = 5,
		SByte = 6,
		/// <summary>
		/// Undefined holds raw bytes whose meaning depends on the tag.
		/// </summary>
		Undefined = 7,
		SShort = 8,
		SLong = 9,
		SRational = 10,
		Float = 11,
		Double = 12
	}

	/// <summary>
	/// Well-known EXIF tag names, shared by the codecs. Their ExifDirectory enums all list Image,
	/// Photo, Gps, Interoperability and Thumbnail in that order.
	/// </summary>
	public static class ExifTagNames
	{
		/// <summary>
		/// These are the tags of IFD0, which IFD1 also uses. ExifTag (0x8769) and GPSTag (0x8825)
		/// are the pointers to the Photo and GPS directories.
		/// </summary>
		private static readonly Dictionary<int, string> ImageTags = new Dictionary<int, string>
		{
			{ 0x0100, "ImageWidth" }, { 0x0101, "ImageLength" }, { 0x0102, "BitsPerSample" },
			{ 0x0103, "Compression" }, { 0x0106, "PhotometricInterpretation" }, { 0x010E, "ImageDescription" },
			{ 0x010F, "Make" }, { 0x0110, "Model" }, { 0x0111, "StripOffsets" }, { 0x0112, "Orientation" },
			{ 0x0115, "SamplesPerPixel" }, { 0x0116, "RowsPerStrip" }, { 0x0117, "StripByteCounts" },
			{ 0x011A, "XResolution" }, { 0x011B, "YResolution" }, { 0x011C, "PlanarConfiguration" },
			{ 0x0128, "ResolutionUnit" }, { 0x012D, "TransferFunction" }, { 0x0131, "Software" },
			{ 0x0132, "DateTime" }, { 0x013B, "Artist" }, { 0x013E, "WhitePoint" },
			{ 0x013F, "PrimaryChromaticities" }, { 0x0201, "JPEGInterchangeFormat" },
			{ 0x0202, "JPEGInterchangeFormatLength" }, { 0x0211, "YCbCrCoefficients" },
			{ 0x0212, "YCbCrSubSampling" }, { 0x0213, "YCbCrPositioning" }, { 0x0214, "ReferenceBlackWhite" },
			{ 0x02BC, "XMLPacket" }, { 0x8298, "Copyright" }, { 0x8769, "ExifTag" }, { 0x8825, "GPSTag" }
		};

		/// <summary>
		/// These are the tags of the Exif sub-IFD. InteroperabilityTag (0xA005) points to the
		/// Interoperability directory.
		/// </summary>
		private static readonly Dictionary<int, string> PhotoTags = new Dictionary<int, string>
		{
			{ 0x829A, "ExposureTime" }, { 0x829D, "FNumber" }, { 0x8822, "ExposureProgram" },
			{ 0x8824, "SpectralSensitivity" }, { 0x8827, "ISOSpeedRatings" }, { 0x8830, "SensitivityType" },
			{ 0x9000, "ExifVersion" }, { 0x9003, "DateTimeOriginal" }, { 0x9004, "DateTimeDigitized" },
			{ 0x9010, "OffsetTime" }, { 0x9011, "OffsetTimeOriginal" }, { 0x9012, "OffsetTimeDigitized" },
			{ 0x9101, "ComponentsConfiguration" }, { 0x9102, "CompressedBitsPerPixel" },
			{ 0x9201, "ShutterSpeedValue" }, { 0x9202, "ApertureValue" }, { 0x9203, "BrightnessValue" },
			{ 0x9204, "ExposureBiasValue" }, { 0x9205, "MaxApertureValue" }, { 0x9206, "SubjectDistance" },
			{ 0x9207, "MeteringMode" }, { 0x9208, "LightSource" }, { 0x9209, "Flash" },
			{ 0x920A, "FocalLength" }, { 0x9214, "SubjectArea" }, { 0x927C, "MakerNote" },
			{ 0x9286, "UserComment" }, { 0x9290, "SubSecTime" }, { 0x9291, "SubSecTimeOriginal" },
			{ 0x9292, "SubSecTimeDigitized" }, { 0xA000, "FlashpixVersion" }, { 0xA001, "ColorSpace" },
			{ 0xA002, "PixelXDimension" }, { 0xA003, "PixelYDimension" }, { 0xA004, "RelatedSoundFile" },
			{ 0xA005, "InteroperabilityTag" }, { 0xA20B, "FlashEnergy" }, { 0xA20E, "FocalPlaneXResolution" },
			{ 0xA20F, "FocalPlaneYResolution" }, { 0xA210, "FocalPlaneResolutionUnit" },
			{ 0xA215, "ExposureIndex" }, { 0xA217, "SensingMethod" }, { 0xA300, "FileSource" },
			{ 0xA301, "SceneType" }, { 0xA401, "CustomRendered" }, { 0xA402, "ExposureMode" },
			{ 0xA403, "WhiteBalance" }, { 0xA404, "DigitalZoomRatio" }, { 0xA405, "FocalLengthIn35mmFilm" },
			{ 0xA406, "SceneCaptureType" }, { 0xA407, "GainControl" }, { 0xA408, "Contrast" },
			{ 0xA409, "Saturation" }, { 0xA40A, "Sharpness" }, { 0xA40C, "SubjectDistanceRange" },
			{ 0xA420, "ImageUniqueID" }, { 0xA430, "CameraOwnerName" }, { 0xA431, "BodySerialNumber" },
			{ 0xA432, "LensSpecification" }, { 0xA433, "LensMake" }, { 0xA434, "LensModel" },
			{ 0xA435, "LensSerialNumber" }
		};

		/// <summary>
		/// GPS ids start at 0 and overlap ids in the other tables, so an id alone does not identify
		/// a name; the directory must be known too. Ids that are not listed, such as 0x0013, fall
		/// back to hex.
		/// </summary>
		private static readonly Dictionary<int, string> GpsTags = new Dictionary<int, string>
		{
			{ 0x0000, "GPSVersionID" }, { 0x0001, "GPSLatitudeRef" }, { 0x0002, "GPSLatitude" },
			{ 0x0003, "GPSLongitudeRef" }, { 0x0004, "GPSLongitude" }, { 0x0005, "GPSAltitudeRef" },
			{ 0x0006, "GPSAltitude" }, { 0x0007, "GPSTimeStamp" }, { 0x0008, "GPSSatellites" },
			{ 0x0009, "GPSStatus" }, { 0x000A, "GPSMeasureMode" }, { 0x000B, "GPSDOP" },
			{ 0x000C, "GPSSpeedRef" }, { 0x000D, "GPSSpeed" }, { 0x000E, "GPSTrackRef" },
			{ 0x000F, "GPSTrack" }, { 0x0010, "GPSImgDirectionRef" }, { 0x0011, "GPSImgDirection" },
			{ 0x0012, "GPSMapDatum" }, { 0x001B, "GPSProcessingMethod" }, { 0x001D, "GPSDateStamp" }
		};

		/// <summary>
		/// Only these two ids have names; every other id in this directory comes back as hex.
		/// </summary>
		private static readonly Dictionary<int, string> InteroperabilityTags = new Dictionary<int, string>
		{
			{ 0x0001, "InteroperabilityIndex" }, { 0x0002, "InteroperabilityVersion" }
		};

		/// <summary>
		/// The name of tag <paramref name="id"/> in <paramref name="directory"/> (a codec's
		/// ExifDirectory), or the id in hex where it has no well-known name.
		/// </summary>
		public static string Lookup(Enum directory, int id)
		{
			Dictionary<int, string> names;
			// Convert.ToInt32 reads the enum's underlying value, so any codec's ExifDirectory can
			// be passed here as long as its numbering matches the cases below.
			switch (Convert.ToInt32(directory))
			{
				case 1: names = PhotoTags; break;
				case 2: names = GpsTags; break;
				case 3: names = InteroperabilityTags; break;
				// Every value outside 1 to 3 lands here, including 0 and 4.
				default: names = ImageTags; break; // Image and Thumbnail (IFD0 and IFD1) share tags.
			}
			string name;
			// Id 0x9000 in Photo gives "ExifVersion", while id 42 in Interoperability gives
			// "0x002A", because X4 pads the hex to at least four digits.
			return names.TryGetValue(id, out name) ? name : "0x" + id.ToString("X4");
		}
	}
}

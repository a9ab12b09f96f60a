/*
 * Holds one public static string per named metadata item, shared across the whole process; no
 * field has an initializer, so each reads null until some code assigns it.
 */
namespace Evvevia.Imaging.Helpers
{
	/// <summary>
	/// Being static, the class cannot be instantiated, and its fields are read through the type
	/// name.
	/// </summary>
	public static class WatermarkPlaceholders
	{
		/// <summary>
		/// The fields are neither const nor readonly, so an assignment replaces the value for every
		/// later reader.
		/// </summary>
		public static string ExifTitle;
		public static string ExifKeywords;
		/// <summary>
		/// ExifKeyword is a field of its own, unrelated to ExifKeywords, so setting one leaves the
		/// other unchanged; the same holds for ExifComment and ExifAuthor.
		/// </summary>
		public static string ExifKeyword;
		public static string ExifComments;
		public static string ExifComment;
		public static string ExifAuthors;
		public static string ExifAuthor;
		public static string ExifSubject;
		public static string ExifArtist;
		public static string ExifDateTaken;
		public static string ExifCopyright;
		public static string ExifAperature;
		public static string ExifCameraMake;
		public static string ExifCameraModel;
		public static string ExifDateCreated;
		public static string ExifDateModified;
		public static string ExifFStopNumber;
		public static string ExifExposureTime;
		public static string ExifISOSpeed;
		public static string ExifFocalLength;
		public static string ExifDescriptiuon;
		public static string ExifMeteringMode;
		public static string ExifLensMake;
		public static string ExifLensModel;
		public static string ExifContrast;
		public static string ExifBrightness;
		public static string ExifLightSource;
		public static string ExifShutterSpeed;
		public static string ExifSharpness;
		public static string ExifSaturation;
		public static string ExifSoftware;
		public static string ExifDigitalZoom;
		public static string ExifSubjectDistance;
		public static string ExifFlashMode;
		public static string ExifFlashEnergy;
		public static string ExifExposureBias;
		public static string ExifVersion;
		public static string ExifExposureProgram;
		public static string ExifFlashMake;
		public static string ExifFlashModel;
		public static string ExifMaxAperature;
		public static string ExifWhiteBalance;
		public static string ExifCameraSerialNumber;
		public static string ExifPhotometricInterpretation;
	}
}

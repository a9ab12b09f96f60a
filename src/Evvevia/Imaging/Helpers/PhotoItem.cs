/*
 * Holds one photo's metadata as settable properties (PhotoItem) and the lower-case token names a
 * file name mask uses to ask for them (photoItem). Neither type has behaviour of its own, and
 * nothing in either one links a token to a property. The two lists have 41 entries each, but their
 * names do not always match: DATEMODIFIED goes with ModifiedDate and DIGIZOOM with DigitalZoom.
 * Any code that maps tokens to values has to pair them by meaning, not by identical spelling.
 */
using System;

namespace Evvevia.Imaging.Helpers
{
    /// <summary>
    /// The metadata of one photo that output file name masks can use. Text values are null or
    /// empty when the photo does not carry them; DateTime.MinValue marks an unset date.
    /// </summary>
    public class PhotoItem
    {
        /// <summary>
        /// Every value except the three dates is kept as text, so the class itself does no parsing
        /// or formatting.
        /// </summary>
        public string Title { get; set; }
        public string Keywords { get; set; }
        public string Comments { get; set; }
        public string Authors { get; set; }
        public string Subject { get; set; }
        public string Artist { get; set; }
        public string Copyright { get; set; }
        /// <summary>
        /// The property names stand as they are, so code that reads them must spell Aperature and
        /// MaxAperature exactly this way.
        /// </summary>
        public string Aperature { get; set; }
        public string CameraMake { get; set; }
        public string CameraModel { get; set; }
        public string FNumber { get; set; }
        public string ExposureTime { get; set; }
        public string ISOSpeed { get; set; }
        public string FocalLength { get; set; }
        public string ImageDescription { get; set; }
        public string MeteringMode { get; set; }
        public string LensMake { get; set; }
        public string LensModel { get; set; }
        public string Contrast { get; set; }
        public string Brightness { get; set; }
        public string LightSource { get; set; }
        public string ShutterSpeed { get; set; }
        public string Sharpness { get; set; }
        public string Saturation { get; set; }
        public string Software { get; set; }
        public string DigitalZoom { get; set; }
        public string SubjectDistance { get; set; }
        public string FlashMode { get; set; }
        public string FlashEnergy { get; set; }
        public string ExposureBias { get; set; }
        public string ExifVersion { get; set; }
        public string ExposureProgram { get; set; }
        public string FlashMake { get; set; }
        public string FlashModel { get; set; }
        public string MaxAperature { get; set; }
        public string WhiteBalance { get; set; }
        public string CameraSerialNumber { get; set; }
        public string Photometricinterpretation { get; set; }
        /// <summary>
        /// The three dates are value types and can never be null. An unset one holds
        /// default(DateTime), which equals DateTime.MinValue, so callers test for that value
        /// instead of null.
        /// </summary>
        public DateTime Datetaken { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    /// <summary>
    /// The metadata token names of output file name masks. They are lower case because
    /// FilenameHelper compares them with the lower-cased token found in the mask.
    /// </summary>
    public static class photoItem
    {
        /// <summary>
        /// Each token is lower case with no spaces. A token value containing an upper-case letter
        /// could never equal the lower-cased token taken from the mask.
        /// </summary>
        public const string TITLE = "title";
        public const string KEYWORDS = "keywords";
        public const string COMMENTS = "comments";
        public const string AUTHOR = "author";
        public const string SUBJECT = "subject";
        public const string ARTIST = "artist";
        /// <summary>
        /// DATETAKEN is listed among the text tokens but selects the date property Datetaken.
        /// </summary>
        public const string DATETAKEN = "datetaken";
        public const string COPYRIGHT = "copyright";
        public const string APERTURE = "aperture";
        public const string CAMERAMAKE = "cameramake";
        public const string CAMERAMODEL = "cameramodel";
        public const string CREATIONDATE = "creationdate";
        /// <summary>
        /// The word order is the reverse of the matching property, ModifiedDate.
        /// </summary>
        public const string DATEMODIFIED = "datemodified";
        public const string FNUMBER = "fnumber";
        public const string EXPOSURETIME = "exposuretime";
        public const string ISOSPEED = "isospeed";
        public const string FOCALLENGTH = "focallength";
        public const string IMAGEDESCRIPTION = "imagedescription";
        public const string METERINGMODE = "meteringmode";
        public const string LENSMAKE = "lensmake";
        /// <summary>
        /// The value is fully lower case, so the mixed case of the identifier LENSMODEl has no
        /// effect on what it matches.
        /// </summary>
        public const string LENSMODEl = "lensmodel";
        public const string SHUTTERSPEED = "shutterspeed";
        public const string CONTRAST = "contrast";
        public const string BRIGHTNESS = "brightness";
        public const string LIGHTSOURCE = "lightsource";
        /// <summary>
        /// Sharpness, Saturation and Software are written in mixed case, but their values follow
        /// the same lower-case rule as the other tokens.
        /// </summary>
        public const string Sharpness = "sharpness";
        public const string Saturation = "saturation";
        public const string Software = "software";
        /// <summary>
        /// This token is shorter than its property, DigitalZoom.
        /// </summary>
        public const string DIGIZOOM = "digizoom";
        public const string SUBJECTDISTANCE = "subjectdistance";
        public const string FLASHMODE = "flashmode";
        public const string FLASHENERGY = "flashenergy";
        public const string EXPOSUREBIAS = "exposurebias";
        public const string EXIFVERSION = "exifversion";
        public const string EXPOSUREPROGRAM = "exposureprogram";
        public const string FLASHMAKE = "flashmake";
        public const string FLASHMODEL = "flashmodel";
        public const string MAXAPERATURE = "maxaperature";
        public const string WHITEBALANCE = "whitebalance";
        /// <summary>
        /// This token goes with the CameraSerialNumber property.
        /// </summary>
        public const string CAMERASERIAL = "cameraserial";
        /// <summary>
        /// This is the only token containing an underscore, so a mask must include the underscore
        /// for it to match.
        /// </summary>
        public const string PHOTOMETRIC_INTERPRETATION = "photometric_interpretation";
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using Evvevia.Imaging.Metadata;

namespace HeifSharp.Core.Metadata
{
    /// <summary>
    /// A single EXIF tag read from the file. The value is the decoded form an EXIF reader would expect,
    /// where rational numbers are kept as a pair of integers rather than being converted to floating
    /// point, so that no information is lost to rounding.
    /// </summary>
    public sealed class ExifTag
    {
        /// <summary>Initializes a new instance of the <see cref="ExifTag"/> class.</summary>
        public ExifTag()
        {
        }

        /// <summary>The directory within the EXIF structure the tag was found in.</summary>
        public ExifDirectory Directory
        {
            get;
            internal set;
        }

        /// <summary>The numeric tag identifier within its directory.</summary>
        public Int32 Id
        {
            get;
            internal set;
        }

        /// <summary>The value type as defined by the EXIF standard.</summary>
        public ExifType Type
        {
            get;
            internal set;
        }

        /// <summary>The decoded value. The static type depends on <see cref="Type"/>.</summary>
        public Object Value
        {
            get;
            internal set;
        }

        /// <summary>The symbolic name of the tag, or a hexadecimal identifier when it is unrecognized.</summary>
        public String Name
        {
            get
            {
                return ExifTagNames.Lookup(Directory, Id);
            }
        }

        /// <summary>Returns a textual representation of the tag and its value.</summary>
        public override String ToString()
        {
            // Array values show at most 16 elements followed by an ellipsis, so a long one stays
            // short.
            return Name + " = " + FormatValue(Value);
        }

        private static String FormatValue(Object value)
        {
            var array = value as Array;
            if (array == null)
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            var builder = new StringBuilder("[");
            for (var n = 0; n < array.Length && n < 16; n++)
            {
                if (n > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(Convert.ToString(array.GetValue(n), System.Globalization.CultureInfo.InvariantCulture));
            }

            if (array.Length > 16)
            {
                builder.Append(", ...");
            }

            return builder.Append(']').ToString();
        }
    }

    /// <summary>
    /// Metadata carried by a HEIF or AVIF image: the ICC colour profile, the EXIF data, and the XMP
    /// data. They are surfaced so that callers are able to both present them and carry them forward
    /// when re-encoding an image.
    /// </summary>
    public sealed class HeifMetadata
    {
        /// <summary>Initializes a new instance of the <see cref="HeifMetadata"/> class.</summary>
        public HeifMetadata()
        {
        }

        /// <summary>
        /// The ICC colour profile, such as <c>prof</c> or <c>rICC</c> in a <c>ColourInformationBox</c>.
        /// <c>null</c> when the image carries no profile.
        /// </summary>
        public Byte[] IccProfile
        {
            get;
            internal set;
        }

        /// <summary>
        /// The raw EXIF data: the TIFF structure, without the item's 4-byte offset. <c>null</c> when absent.
        /// </summary>
        public Byte[] ExifData
        {
            get;
            internal set;
        }

        /// <summary>
        /// The raw XMP data, which is UTF-8 encoded XML as embedded by the image. <c>null</c> when absent.
        /// </summary>
        public Byte[] XmpData
        {
            get;
            internal set;
        }

        /// <summary>
        /// The EXIF tags decoded from the TIFF structure, or <c>null</c> when the file carries no EXIF.
        /// </summary>
        public IList<ExifTag> ExifTags
        {
            get;
            internal set;
        }

        /// <summary>Gets a value indicating whether the image carries an ICC profile.</summary>
        public Boolean HasIccProfile
        {
            get
            {
                return IccProfile != null;
            }
        }

        /// <summary>Gets a value indicating whether the image carries EXIF data.</summary>
        public Boolean HasExif
        {
            get
            {
                return ExifData != null;
            }
        }

        /// <summary>Gets a value indicating whether the image carries XMP data.</summary>
        public Boolean HasXmp
        {
            get
            {
                return XmpData != null;
            }
        }

        /// <summary>
        /// The XMP packet decoded as text, stripping any leading byte order mark so the result can be
        /// used directly by an XML reader. Returns <c>null</c> when the image carries no XMP data.
        /// </summary>
        public String Xmp
        {
            get
            {
                if (XmpData == null)
                {
                    return null;
                }

                // Skips the three byte UTF-8 byte order mark if present.
                var offset = XmpData.Length >= 3 && XmpData[0] == 0xEF && XmpData[1] == 0xBB && XmpData[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(XmpData, offset, XmpData.Length - offset);
            }
        }

        /// <summary>
        /// Finds an EXIF tag by its directory and identifier.
        /// </summary>
        public ExifTag FindTag(ExifDirectory directory, Int32 id)
        {
            if (ExifTags == null)
            {
                return null;
            }

            foreach (var tag in ExifTags)
            {
                // The first match wins when a tag appears twice in one directory.
                if (tag.Directory == directory && tag.Id == id)
                {
                    return tag;
                }
            }

            return null;
        }

        /// <summary>
        /// The image orientation from the EXIF data, 1 through 8 following the TIFF convention, or
        /// <c>1</c> when the file does not record one.
        /// </summary>
        public Int32 Orientation
        {
            get
            {
                // 274 is the EXIF orientation tag in the image directory.
                var tag = FindTag(ExifDirectory.Image, 274);
                if (tag == null)
                {
                    return 1;
                }

                try
                {
                    // The value may be a single number or an array, and only its first element
                    // counts; anything out of 1 to 8 or not convertible reads as 1.
                    var orientation = Convert.ToInt32(FirstOf(tag.Value), System.Globalization.CultureInfo.InvariantCulture);
                    return orientation >= 1 && orientation <= 8 ? orientation : 1;
                }
                catch (Exception)
                {
                    return 1;
                }
            }
        }

        private static Object FirstOf(Object value)
        {
            var array = value as Array;
            return array != null && array.Length > 0 ? array.GetValue(0) : value;
        }
    }
}

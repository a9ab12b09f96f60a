using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Evvevia.Imaging.Metadata;

namespace WebPSharp.Core.Metadata
{
	/// <summary>A single decoded EXIF tag.</summary>
	public sealed class ExifTag
	{
		/// <summary>The EXIF directory the tag was read from.</summary>
		public ExifDirectory Directory { get; internal set; }

		/// <summary>The tag id within its directory.</summary>
		public int Id { get; internal set; }

		/// <summary>The tag's EXIF type.</summary>
		public ExifType Type { get; internal set; }

		/// <summary>The decoded value: string for ASCII, byte[] for undefined/byte, otherwise an int/long/double or an array of those.</summary>
		public object Value { get; internal set; }

		/// <summary>The well-known name of the tag.</summary>
		public string Name
		{
			get { return ExifTagNames.Lookup(Directory, Id); }
		}

		public override string ToString()
		{
			return Name + " = " + FormatValue(Value);
		}

		private static string FormatValue(object value)
		{
			Array array = value as Array;
			if (array == null)
			{
				// Invariant culture keeps decimal points and number formats independent of the
				// machine's locale.
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			StringBuilder sb = new StringBuilder("[");
			// At most 16 elements are printed, so long byte arrays such as maker notes stay
			// readable.
			for (int i = 0; i < array.Length && i < 16; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(Convert.ToString(array.GetValue(i), CultureInfo.InvariantCulture));
			}
			if (array.Length > 16)
			{
				sb.Append(", ...");
			}
			return sb.Append(']').ToString();
		}
	}

	/// <summary>The metadata stored in a WebP's container — ICC profile, EXIF, XMP.</summary>
	public sealed class WebPMetadata
	{
		public byte[] IccProfile { get; internal set; }

		/// <summary>The raw EXIF payload.</summary>
		public byte[] ExifData { get; internal set; }

		public byte[] XmpData { get; internal set; }

		/// <summary>The decoded EXIF tags.</summary>
		public IList<ExifTag> ExifTags { get; internal set; }

		public bool HasIccProfile
		{
			get { return IccProfile != null; }
		}

		public bool HasExif
		{
			get { return ExifData != null; }
		}

		public bool HasXmp
		{
			get { return XmpData != null; }
		}

		/// <summary>The XMP packet as UTF-8 text, with any byte-order mark removed.</summary>
		public string Xmp
		{
			get
			{
				if (XmpData == null)
				{
					return null;
				}

				// Skips a UTF-8 byte-order mark (EF BB BF) so the text starts with the packet
				// itself.
				int start = (XmpData.Length >= 3 && XmpData[0] == 0xEF && XmpData[1] == 0xBB && XmpData[2] == 0xBF) ? 3 : 0;
				return Encoding.UTF8.GetString(XmpData, start, XmpData.Length - start);
			}
		}

		/// <summary>The tag with the given directory and id, or null when it is absent.</summary>
		public ExifTag FindTag(ExifDirectory directory, int id)
		{
			if (ExifTags != null)
			{
				// Returns the first match; a tag repeated in the same directory is found only
				// once.
				foreach (ExifTag tag in ExifTags)
				{
					if (tag.Directory == directory && tag.Id == id)
					{
						return tag;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The EXIF orientation (1..8) — how the image must be rotated and mirrored to be
		/// displayed upright. 1 (no rotation) when the EXIF data does not say.
		/// </summary>
		public int Orientation
		{
			get
			{
				// 0x0112 is the orientation tag in the main image directory.
				ExifTag tag = FindTag(ExifDirectory.Image, 0x0112);
				if (tag == null)
				{
					return 1;
				}

				try
				{
					// The value may be stored as a one-element array, so the first element is
					// taken.
					int value = Convert.ToInt32(FirstOf(tag.Value), CultureInfo.InvariantCulture);
					// Values outside 1..8, or ones that cannot be converted, fall back to 1.
					return (value >= 1 && value <= 8) ? value : 1;
				}
				catch (Exception)
				{
					return 1;
				}
			}
		}

		private static object FirstOf(object value)
		{
			Array array = value as Array;
			// An empty array is returned as itself, which makes the conversion fail and gives 1.
			return (array != null && array.Length > 0) ? array.GetValue(0) : value;
		}
	}
}

/*
 * Defines two XML-serializable data holders: a record of a file's name, pixel width and height,
 * size and four timestamps, and a tree node that carries a title, a filename, an item type and a
 * list of child nodes. Each DateTime property is marked XmlIgnore and travels instead through a
 * string twin, whose getter formats it and whose setter parses it back when the serializer reads
 * the XML.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Globalization;

namespace Evvevia
{
	#region BackupMetadata class
	[Serializable]
	public class BackupMetadata
	{
		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to build the object before
		/// filling its properties.
		/// </summary>
		public BackupMetadata()
		{
		}

		public string Filename { get; set; }

		[XmlIgnore]
		public DateTime CreationDT { get; set; }

		[XmlIgnore]
		public DateTime ModifiedDT { get; set; }

		[XmlIgnore]
		public DateTime LastAccessedDT { get; set; }

		public int Width { get; set; }
		public int Height { get; set; }
		public long Filesize { get; set; }

		[XmlIgnore]
		public DateTime ProcessedDT { get; set; }

		/// <summary>
		/// Stored in XML in place of CreationDT. Invariant culture lets a file saved under one
		/// locale read back under another. The round-trip "o" pattern keeps the fraction of a second
		/// and the time zone, so restored timestamps match.
		/// </summary>
		public string CreationDTInvariant
		{
			get
			{
				return this.CreationDT.ToString("o", CultureInfo.InvariantCulture);
			}
			set
			{
				// DateTime.Parse throws on null or on text it cannot read as a date, so one bad
				// timestamp in the XML fails the whole read.
				this.CreationDT = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		public string ModifiedDTInvariant
		{
			get
			{
                return this.ModifiedDT.ToString("o", CultureInfo.InvariantCulture);
			}
			set
			{
				this.ModifiedDT = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		public string LastAccessedDTInvariant
		{
			get
			{
                return this.LastAccessedDT.ToString("o", CultureInfo.InvariantCulture);
			}
			set
			{
				this.LastAccessedDT = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		public string ProcessedDTInvariant
		{
			get
			{
                return this.ProcessedDT.ToString("o", CultureInfo.InvariantCulture);
			}
			set
			{
				this.ProcessedDT = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}
	}
	#endregion

	#region BackupSetListItemNode class
	public class BackupSetListItemNode
	{
		#region class level variables
		/// <summary>
		/// Starts as an empty list, so Children is non-null on a new node, though the setter below
		/// accepts any list, null included.
		/// </summary>
		private List<BackupSetListItemNode> mChildren = new List<BackupSetListItemNode>();
		#endregion

		#region default constructor
		//for XmlSerializer
		public BackupSetListItemNode()
		{
		}
		#endregion

		#region public properties
		public string Title { get; set; }
		public string Filename { get; set; }
		public BackupSetListItemType ItemType { get; set; }

		public List<BackupSetListItemNode> Children
		{
			get
			{
				return this.mChildren;
			}
			set
			{
				this.mChildren = value;
			}
		}
		#endregion
	}
	#endregion
}

/*
 * Holds backup set metadata for XML serialization: a creation time and a ProcessSettings profile.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;

namespace Evvevia
{
    [Serializable]
    public class BackupSetMetadata
    {
        public BackupSetMetadata()
        {
        }

        [XmlIgnore]
        public DateTime CreationDT { get; set; }

        /// <summary>
        /// XmlSerializer writes this string in place of CreationDT, using the "o" round-trip format
        /// and the invariant culture so any locale can read it back.
        /// </summary>
        public string CreationDTInvariant
        {
            get
            {
                return CreationDT.ToString("o", CultureInfo.InvariantCulture);
            }
            set
            {
                CreationDT = DateTime.Parse(value, CultureInfo.InvariantCulture);
            }
        }

        public ProcessSettings Profile { get; set; }
    }
}

using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Evvevia.Imaging.Format
{
    public partial class XmpData
    {
        /// <summary>
        /// Loads an XMP packet given as UTF-8 bytes (as held in a JPEG APP1 segment, a PNG iTXt
        /// chunk or an AVIF/HEIF metadata item)
        /// </summary>
        /// <param name="data">The XMP packet bytes</param>
        public void LoadFromBytes(byte[] data)
        {
            // No packet (an image without XMP, or a format that gives null) leaves the current
            // document as it is.
            if (data == null || data.Length == 0)
            {
                return;
            }

            _xmpData = data;
            // GetString keeps a leading byte order mark and trailing nulls, so both are trimmed
            // before parsing.
            LoadFromString(Encoding.UTF8.GetString(data).Trim('\uFEFF', '\0', ' ', '\r', '\n', '\t'));
        }

        /// <summary>
        /// Sets an array property in the XMP metadata as an rdf:Bag, rdf:Seq or rdf:Alt of rdf:li items
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="values">Array of property values</param>
        /// <param name="arrayType">"Bag", "Seq" or "Alt"</param>
        public void SetArrayProperty(string namespacePrefix, string propertyName, string[] values, string arrayType)
        {
            EnsureNamespace(namespacePrefix);
            string namespaceUri = _namespaces[namespacePrefix];
            string rdfNamespace = _namespaces["rdf"];
            XmlElement descriptionElement = GetOrCreateDescriptionElement();

            // Any earlier attribute or element form of the property is replaced.
            RemoveProperty(namespacePrefix, propertyName);

            // No values leaves the property removed.
            if (values != null && values.Length > 0)
            {
                XmlElement propertyElement = _xmpDocument.CreateElement(namespacePrefix, propertyName, namespaceUri);
                XmlElement arrayElement = _xmpDocument.CreateElement("rdf", arrayType, rdfNamespace);
                foreach (string value in values)
                {
                    XmlElement item = _xmpDocument.CreateElement("rdf", "li", rdfNamespace);
                    // The items of a language alternative carry their language, the default one here.
                    if (arrayType == "Alt")
                    {
                        item.SetAttribute("xml:lang", "x-default");
                    }
                    item.InnerText = value ?? string.Empty;
                    arrayElement.AppendChild(item);
                }
                propertyElement.AppendChild(arrayElement);
                descriptionElement.AppendChild(propertyElement);
            }

            _isModified = true;
        }

        /// <summary>
        /// Reads what follows the signature in the APP1 segment of a JPEG that starts with it: the
        /// XMP packet for the XMP signature, the EXIF structure for "Exif\0\0"
        /// </summary>
        /// <returns>The data, or an empty array when there is none</returns>
        internal static byte[] ReadJpegApp1(Stream stream, byte[] signature)
        {
            stream.Position = 0;
            byte[] buffer = new byte[4];
            if (stream.Read(buffer, 0, 2) < 2 || ReadUInt16BE(buffer, 0) != JpegSoiMarker)
            {
                return new byte[0];
            }

            // Walk the segments up to the start of the scan data, where the metadata ends.
            while (stream.Read(buffer, 0, 4) == 4)
            {
                ushort marker = ReadUInt16BE(buffer, 0);
                int length = ReadUInt16BE(buffer, 2);
                if (marker == JpegSosMarker || (marker >> 8) != 0xFF || length < 2)
                {
                    break;
                }

                byte[] segment = new byte[length - 2];
                if (stream.Read(segment, 0, segment.Length) < segment.Length)
                {
                    break;
                }

                if (marker == JpegApp1Marker && StartsWith(segment, signature))
                {
                    return CopyFrom(segment, signature.Length);
                }
            }

            return new byte[0];
        }

        /// <summary>
        /// Reads the XMP packet of a PNG: the uncompressed iTXt chunk with the keyword XML:com.adobe.xmp
        /// </summary>
        /// <returns>The packet, or an empty array when there is none</returns>
        private byte[] ReadXmpFromPng(Stream stream)
        {
            stream.Position = 0;
            byte[] buffer = new byte[8];
            if (stream.Read(buffer, 0, 8) < 8 || ReadUInt32BE(buffer, 0) != PngHeaderPart1 || ReadUInt32BE(buffer, 4) != PngHeaderPart2)
            {
                return new byte[0];
            }

            // Each chunk is its length, its type, its data and a 4-byte CRC.
            while (stream.Read(buffer, 0, 8) == 8)
            {
                uint length = ReadUInt32BE(buffer, 0);
                uint type = ReadUInt32BE(buffer, 4);
                if (type == PngIendChunk || length > int.MaxValue)
                {
                    break;
                }

                if (type == PngItxtChunk && length >= PngXmpSignature.Length)
                {
                    byte[] chunk = new byte[length];
                    if (stream.Read(chunk, 0, chunk.Length) < chunk.Length)
                    {
                        break;
                    }
                    if (StartsWith(chunk, PngXmpSignature))
                    {
                        return CopyFrom(chunk, PngXmpSignature.Length);
                    }
                    stream.Seek(4, SeekOrigin.Current);
                }
                else
                {
                    stream.Seek((long)length + 4, SeekOrigin.Current);
                }
            }

            return new byte[0];
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] CopyFrom(byte[] data, int offset)
        {
            byte[] result = new byte[data.Length - offset];
            Array.Copy(data, offset, result, 0, result.Length);
            return result;
        }
    }
}

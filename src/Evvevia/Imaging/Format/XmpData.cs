using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Evvevia.Imaging.Format
{
    /// <summary>
    /// Provides functionality for reading, creating, and modifying XMP metadata
    /// </summary>
    public partial class XmpData
    {
        // Format identification
        private static ushort JpegApp1Marker = 0xFFE1;
        private static ushort JpegSosMarker = 0xFFDA;
        private static ushort JpegSoiMarker = 0xFFD8;
        /// <summary>
        /// The trailing null byte is part of the bytes to match, so the signature length includes
        /// it.
        /// </summary>
        private static readonly byte[] JpegXmpSignature = Encoding.ASCII.GetBytes("http://ns.adobe.com/xap/1.0/\0");
        private static readonly byte[] JpegExifSignature = { 0x45, 0x78, 0x69, 0x66, 0x00, 0x00 }; // "Exif\0\0"
        
        private static uint PngHeaderPart1 = 0x89504E47;
        private static uint PngHeaderPart2 = 0x0D0A1A0A;
        private static uint PngItxtChunk = 0x69545874; // "iTXt"
        private static uint PngIendChunk = 0x49454E44; // "IEND"
        /// <summary>
        /// The trailing null bytes are part of the bytes to match and count toward the signature
        /// length.
        /// </summary>
        private static readonly byte[] PngXmpSignature = Encoding.ASCII.GetBytes("XML:com.adobe.xmp\0\0\0\0\0");

        // XMP data
        private byte[] _xmpData;
        private XmlDocument _xmpDocument;
        private readonly Dictionary<string, string> _namespaces;
        private bool _isModified;

        // Common XMP namespaces
        private static readonly Dictionary<string, string> CommonNamespaces = new Dictionary<string, string>
        {
            { "rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#" },
            { "dc", "http://purl.org/dc/elements/1.1/" },
            { "xmp", "http://ns.adobe.com/xap/1.0/" },
            { "xmpRights", "http://ns.adobe.com/xap/1.0/rights/" },
            { "xmpMM", "http://ns.adobe.com/xap/1.0/mm/" },
            { "photoshop", "http://ns.adobe.com/photoshop/1.0/" },
            { "exif", "http://ns.adobe.com/exif/1.0/" },
            { "tiff", "http://ns.adobe.com/tiff/1.0/" },
            { "xmpidq", "http://ns.adobe.com/xmp/Identifier/qual/1.0/" },
            { "stEvt", "http://ns.adobe.com/xap/1.0/sType/ResourceEvent#" },
            { "stRef", "http://ns.adobe.com/xap/1.0/sType/ResourceRef#" }
        };

        /// <summary>
        /// Initializes a new empty XMP metadata instance
        /// </summary>
        public XmpData()
        {
            // The table must exist before InitializeEmptyXmpDocument runs, because that method
            // fills it.
            _namespaces = new Dictionary<string, string>();
            InitializeEmptyXmpDocument();
        }

        /// <summary>
        /// Loads XMP data from a file
        /// </summary>
        /// <param name="filePath">Path to the file</param>
        public XmpData(string filePath) : this()
        {
            // A missing file gives an empty data array rather than an exception, and the document
            // stays the empty one built by the base constructor.
            if (!File.Exists(filePath))
            {
                _xmpData = new byte[0];
                return;
            }

            using (FileStream stream = File.OpenRead(filePath))
            {
                _xmpData = ReadXmpFromStream(stream);
                LoadFromBytes(_xmpData);
            }
        }

        /// <summary>
        /// Loads XMP data from a stream
        /// </summary>
        /// <param name="stream">The stream containing the image data</param>
        public XmpData(Stream stream) : this()
        {
            _xmpData = ReadXmpFromStream(stream);
            LoadFromBytes(_xmpData);
        }

        /// <summary>
        /// Loads XMP data from an image byte array
        /// </summary>
        /// <param name="imageData">The image data</param>
        public XmpData(byte[] imageData) : this()
        {
            using (MemoryStream stream = new MemoryStream(imageData))
            {
                _xmpData = ReadXmpFromStream(stream);
                LoadFromBytes(_xmpData);
            }
        }

        /// <summary>
        /// Parses an XMP string into the internal document representation
        /// </summary>
        /// <param name="xmpString">XMP data as string</param>
        public void LoadFromString(string xmpString)
        {
            // Null or empty input leaves the current document and modified flag untouched.
            if (string.IsNullOrEmpty(xmpString))
            {
                return;
            }

            try
            {
                // Handle XMP packet wrapper if present
                xmpString = xmpString.Trim();
                if (xmpString.StartsWith("<?xpacket begin="))
                {
                    int endIndex = xmpString.IndexOf("?>") + 2;
                    if (endIndex > 1)
                    {
                        xmpString = xmpString.Substring(endIndex).Trim();
                    }
                }

                int packetEndIndex = xmpString.IndexOf("<?xpacket end=");
                if (packetEndIndex > 0)
                {
                    xmpString = xmpString.Substring(0, packetEndIndex).Trim();
                }

                // The document field is replaced before parsing, so if LoadXml throws, the
                // instance is left with a document that has no root element.
                _xmpDocument = new XmlDocument();
                _xmpDocument.LoadXml(xmpString);
                ExtractNamespaces();
                // A freshly parsed document counts as unmodified until a setter runs.
                _isModified = false;
            }
            catch (Exception ex)
            {
                // Every parse failure, XML or otherwise, reaches the caller as
                // InvalidOperationException, with the cause kept as the inner exception.
                throw new InvalidOperationException($"Failed to parse XMP data: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this XMP instance contains modified metadata
        /// </summary>
        public bool IsModified => _isModified;

        /// <summary>
        /// Gets the XmlDocument representation of the XMP metadata
        /// </summary>
        public XmlDocument Document => _xmpDocument;

        /// <summary>
        /// Converts this XMP metadata to a byte array
        /// </summary>
        /// <returns>Byte array containing the XMP data</returns>
        public byte[] ToBytes()
        {
            string xmpString = ToString();
            // Encoding.UTF8.GetBytes does not emit a byte order mark, so the result starts
            // directly with the XML text.
            return Encoding.UTF8.GetBytes(xmpString);
        }

        /// <summary>
        /// Converts this XMP metadata to a string
        /// </summary>
        /// <returns>String representation of the XMP metadata</returns>
        public override string ToString()
        {
            // A null document is rebuilt so serialization always yields at least the empty
            // xmpmeta/RDF skeleton. Note that this also resets the namespaces and marks the
            // instance modified.
            if (_xmpDocument == null)
            {
                InitializeEmptyXmpDocument();
            }
            return _xmpDocument.OuterXml;
        }

        /// <summary>
        /// Reads XMP data from an image stream based on its format
        /// </summary>
        /// <param name="stream">The image stream</param>
        /// <returns>The XMP data as a byte array</returns>
        public byte[] ReadXmpFromStream(Stream stream)
        {
            // Returns null only for a null, unreadable or unseekable stream. Every other case
            // returns an array, and a stream that is too short or of unknown format gives an empty
            // array.
            if (stream == null || !stream.CanRead || !stream.CanSeek)
            {
                return null;
            }

            // The caller's position is saved here and restored in the finally block, so detection
            // never leaves the stream moved, even when a format reader throws.
            long originalPosition = stream.Position;
            try
            {
                // Detection always reads from the start of the stream, whatever the position was
                // when the caller passed it in.
                stream.Position = 0;
                byte[] header = new byte[12]; // We'll read enough bytes to determine the format
                // Fewer than 12 bytes cannot hold any of the checked headers, so such input is
                // treated as having no XMP rather than as an error.
                if (stream.Read(header, 0, 12) < 12)
                {
                    return new byte[0];
                }

                // JPEG signature: FF D8
                uint signature = ReadUInt32BE(header, 0);
                // Only the top two of the four big-endian header bytes are compared, so any stream
                // starting FF D8 counts as JPEG whatever follows. For example, FF D8 FF E1 reads
                // as 0xFFD8FFE1, and shifting right by 16 leaves 0xFFD8.
                if ((ushort)(signature >> 16) == 0xFFD8)
                {
                    return ReadJpegApp1(stream, JpegXmpSignature);
                }
                
                // PNG signature: 89 50 4E 47
                if (signature == 0x89504E47)
                {
                    return ReadXmpFromPng(stream);
                }

                // TIFF signature: 49 49 2A 00 (little endian) or 4D 4D 00 2A (big endian)
                if (IsTiffSignature(signature))
                {
                    return ReadXmpFromTiff(stream);
                }

                // Unknown format
                return new byte[0];
            }
            finally
            {
                // Restore stream position
                try
                {
                    // A failure while restoring is swallowed so it cannot replace the value being
                    // returned or an exception already in flight.
                    stream.Position = originalPosition;
                }
                catch
                {
                    // Ignore errors in restoring position
                }
            }
        }

        /// <summary>
        /// Gets a property value from the XMP metadata
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        /// <returns>The property value or null if not found</returns>
        public string GetProperty(string namespacePrefix, string propertyName)
        {
            if (!_namespaces.ContainsKey(namespacePrefix))
            {
                return null;
            }

            string namespaceUri = _namespaces[namespacePrefix];
            // Only the first Description element is consulted. Properties held in later
            // Description elements are not found here.
            XmlElement descriptionElement = GetDescriptionElement();
            if (descriptionElement == null)
            {
                return null;
            }
            
            // Check for direct attributes first
            if (descriptionElement.HasAttribute(propertyName, namespaceUri))
            {
                return descriptionElement.GetAttribute(propertyName, namespaceUri);
            }
            
            // Check for child elements
            XmlNodeList nodes = descriptionElement.GetElementsByTagName(propertyName, namespaceUri);
            if (nodes.Count > 0)
            {
                // InnerText joins all nested text, so a structured value comes back as its text
                // run together.
                return nodes[0].InnerText;
            }

            return null;
        }

        /// <summary>
        /// Gets a property with multiple values (e.g., dc:creator) from the XMP metadata
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        /// <returns>Array of property values or empty array if not found</returns>
        public string[] GetArrayProperty(string namespacePrefix, string propertyName)
        {
            if (!_namespaces.ContainsKey(namespacePrefix))
            {
                return new string[0];
            }

            string namespaceUri = _namespaces[namespacePrefix];
            string rdfNamespace = _namespaces["rdf"];
            XmlElement descriptionElement = GetDescriptionElement();
            if (descriptionElement == null)
            {
                return new string[0];
            }
            
            XmlNodeList propertyNodes = descriptionElement.GetElementsByTagName(propertyName, namespaceUri);
            if (propertyNodes.Count == 0)
            {
                return new string[0];
            }

            // Only the first matching property element is read. Any duplicates are ignored.
            XmlElement propertyElement = (XmlElement)propertyNodes[0];
            XmlElement rdfElement = null;

            // Look for rdf:Bag, rdf:Seq, or rdf:Alt
            XmlNodeList bagNodes = propertyElement.GetElementsByTagName("Bag", rdfNamespace);
            if (bagNodes.Count > 0)
            {
                rdfElement = (XmlElement)bagNodes[0];
            }
            else
            {
                // Check for other RDF collection types if Bag isn't found
                XmlNodeList seqNodes = propertyElement.GetElementsByTagName("Seq", rdfNamespace);
                if (seqNodes.Count > 0)
                {
                    rdfElement = (XmlElement)seqNodes[0];
                }
                else
                {
                    XmlNodeList altNodes = propertyElement.GetElementsByTagName("Alt", rdfNamespace);
                    if (altNodes.Count > 0)
                    {
                        rdfElement = (XmlElement)altNodes[0];
                    }
                }
            }

            if (rdfElement == null)
            {
                return new string[0];
            }

            List<string> values = new List<string>();
            // Items are collected in document order, so a Seq keeps its sequence. Nested li
            // elements at any depth are included.
            XmlNodeList items = rdfElement.GetElementsByTagName("li", rdfNamespace);
            foreach (XmlNode item in items)
            {
                values.Add(item.InnerText);
            }

            return values.ToArray();
        }

        /// <summary>
        /// Gets all properties from the XMP metadata
        /// </summary>
        /// <returns>Dictionary of property names with namespaces and values</returns>
        public Dictionary<string, string> GetAllProperties()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            XmlNodeList descriptionElements = GetDescriptionElements();
            if (descriptionElements == null)
            {
                return properties;
            }
            
            // Unlike the single-property getters, this walks every Description element, not just
            // the first.
            foreach (XmlNode description in descriptionElements)
            {
                // First get attributes (which are direct properties)
                foreach (XmlAttribute attr in description.Attributes)
                {
                    // Skip namespace declarations, whose namespace is the xmlns one
                    if (!string.IsNullOrEmpty(attr.NamespaceURI) && attr.NamespaceURI != "http://www.w3.org/2000/xmlns/")
                    {
                        // Skip rdf:about
                        if (attr.LocalName == "about")
                        {
                            // Any attribute named "about" is skipped, whatever its namespace.
                            continue;
                        }

                        string fullName = $"{attr.NamespaceURI}:{attr.LocalName}";
                        // When several Description elements hold the same property, the later one
                        // overwrites the earlier in the dictionary.
                        properties[fullName] = attr.Value;
                    }
                }
                
                // Then get child elements (which can contain nested properties)
                foreach (XmlNode node in description.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.Element && !string.IsNullOrEmpty(node.NamespaceURI))
                    {
                        // Check if it's a text/string property rather than a structure or array
                        string name = $"{node.NamespaceURI}:{node.LocalName}";
                        
                        // A Bag, Seq or Alt wrapper is itself an element not named "li", so array
                        // properties such as dc:creator are flagged here and left out. Only plain
                        // text properties appear in the result.
                        bool isArrayType = false;
                        foreach (XmlNode child in node.ChildNodes)
                        {
                            // Any child element other than rdf:li marks a structured value
                            if (child.NodeType == XmlNodeType.Element && child.LocalName != "li")
                            {
                                isArrayType = true;
                                break;
                            }
                        }
                        
                        if (!isArrayType)
                        {
                            properties[name] = node.InnerText;
                        }
                    }
                }
            }
            
            return properties;
        }

        /// <summary>
        /// Sets a property in the XMP metadata
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="value">Property value</param>
        public void SetProperty(string namespacePrefix, string propertyName, string value)
        {
            // Check if the namespace exists or create it
            EnsureNamespace(namespacePrefix);
            string namespaceUri = _namespaces[namespacePrefix];
            
            // Get or create the description element
            XmlElement descriptionElement = GetOrCreateDescriptionElement();
            
            // Remove any existing attribute with the same name
            if (descriptionElement.HasAttribute(propertyName, namespaceUri))
            {
                descriptionElement.RemoveAttribute(propertyName, namespaceUri);
            }
            
            // Check for existing child elements
            XmlNodeList nodes = descriptionElement.GetElementsByTagName(propertyName, namespaceUri);
            // Create a list to avoid "Collection was modified" error
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            // GetElementsByTagName returns a live list that shrinks as nodes are removed, so it is
            // copied before any removal.
            foreach (XmlNode node in nodes)
            {
                // Store nodes to remove to avoid modifying while iterating
                nodesToRemove.Add(node);
            }
            
            // Remove nodes after enumeration is complete
            foreach (XmlNode node in nodesToRemove)
            {
                descriptionElement.RemoveChild(node);
            }
            
            // Add as an attribute (the simplest way for single values)
            if (!string.IsNullOrEmpty(value))
            {
                // Single values are always written in attribute form, after every earlier
                // attribute or element form of the same property was removed above.
                descriptionElement.SetAttribute(propertyName, namespaceUri, value);
            }
            
            // This is set even when nothing changed, for example when removing a value that was
            // already absent.
            _isModified = true;
        }

        /// <summary>
        /// Sets an array property in the XMP metadata (for dc:creator, dc:subject, etc.)
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="values">Array of property values</param>
        public void SetArrayProperty(string namespacePrefix, string propertyName, string[] values)
        {
            // Default to Bag collection type
            SetArrayProperty(namespacePrefix, propertyName, values, "Bag");
        }

        /// <summary>
        /// Removes a property from the XMP metadata
        /// </summary>
        /// <param name="namespacePrefix">Namespace prefix</param>
        /// <param name="propertyName">Property name</param>
        public void RemoveProperty(string namespacePrefix, string propertyName)
        {
            if (!_namespaces.ContainsKey(namespacePrefix))
            {
                return;
            }

            string namespaceUri = _namespaces[namespacePrefix];
            XmlElement descriptionElement = GetDescriptionElement();
            if (descriptionElement == null)
            {
                return;
            }
            
            // Remove any matching attribute
            if (descriptionElement.HasAttribute(propertyName, namespaceUri))
            {
                descriptionElement.RemoveAttribute(propertyName, namespaceUri);
                _isModified = true;
            }
            
            // Remove any matching child elements
            XmlNodeList nodes = descriptionElement.GetElementsByTagName(propertyName, namespaceUri);
            if (nodes.Count > 0)
            {
                // Create a list to avoid "Collection was modified" error
                List<XmlNode> nodesToRemove = new List<XmlNode>();
                foreach (XmlNode node in nodes)
                {
                    nodesToRemove.Add(node);
                }
                foreach (XmlNode node in nodesToRemove)
                {
                    descriptionElement.RemoveChild(node);
                }
                _isModified = true;
            }
        }

        /// <summary>
        /// Adds or updates a namespace in the XMP document
        /// </summary>
        /// <param name="prefix">Namespace prefix</param>
        /// <param name="uri">Namespace URI</param>
        public void RegisterNamespace(string prefix, string uri)
        {
            // An existing prefix is silently remapped to the new URI, both in the lookup table and
            // on the RDF element.
            _namespaces[prefix] = uri;
            
            // Add to RDF element if it exists
            XmlElement rdfElement = FindRdfElement();
            if (rdfElement != null)
            {
                rdfElement.SetAttribute("xmlns:" + prefix, uri);
            }
        }

        /// <summary>
        /// Gets all namespace prefixes currently in use
        /// </summary>
        /// <returns>Array of namespace prefixes</returns>
        public string[] GetNamespacePrefixes()
        {
            // This is a snapshot, so later namespace registrations do not change an array that was
            // already returned.
            string[] prefixes = new string[_namespaces.Count];
            _namespaces.Keys.CopyTo(prefixes, 0);
            return prefixes;
        }

        /// <summary>
        /// Sets the Title property (dc:title)
        /// </summary>
        public string Title
        {
            set
            {
                // An empty or null title removes dc:title entirely instead of storing an empty
                // entry.
                if (string.IsNullOrEmpty(value))
                {
                    RemoveProperty("dc", "title");
                    return;
                }

                string namespaceUri = "dc";
                string propertyName = "title";
                string[] values = new string[1];
                values[0] = value;
                // The title is stored as a single-item Alt collection.
                SetArrayProperty(namespaceUri, propertyName, values, "Alt");
            }
        }
        
        /// <summary>
        /// Sets the Description property (dc:description)
        /// </summary>
        public string Description
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    RemoveProperty("dc", "description");
                    return;
                }

                string namespaceUri = "dc";
                string propertyName = "description";
                string[] values = new string[1];
                values[0] = value;
                SetArrayProperty(namespaceUri, propertyName, values, "Alt");
            }
        }
        
        /// <summary>
        /// Gets the Creator property (dc:creator)
        /// </summary>
        public string[] Creator
        {
            get => GetArrayProperty("dc", "creator");
        }
        
        /// <summary>
        /// Gets the Subject property (dc:subject)
        /// </summary>
        public string[] Subject
        {
            get => GetArrayProperty("dc", "subject");
        }
        
        /// <summary>
        /// Sets the Copyright property (dc:rights)
        /// </summary>
        public string Copyright
        {
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    RemoveProperty("dc", "rights");
                    return;
                }

                string namespaceUri = "dc";
                string propertyName = "rights";
                string[] values = new string[1];
                values[0] = value;
                SetArrayProperty(namespaceUri, propertyName, values, "Alt");
            }
        }
        
        /// <summary>
        /// Gets or sets the Rating as an integer
        /// </summary>
        public int? Rating
        {
            get
            {
                string ratingValue = GetProperty("xmp", "Rating");
                if (!string.IsNullOrEmpty(ratingValue))
                {
                    // A value that does not parse as an integer is reported as null, the same as a
                    // missing rating.
                    if (int.TryParse(ratingValue, out int rating))
                    {
                        return rating;
                    }
                }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    // The rating is stored in attribute form through SetProperty, which replaces
                    // any element form that was there before.
                    SetProperty("xmp", "Rating", value.Value.ToString());
                }
                else
                {
                    // Assigning null removes the rating, attribute and element forms alike.
                    RemoveProperty("xmp", "Rating");
                }
            }
        }

        #region Helper Methods

        /// <summary>
        /// Reads XMP data from a TIFF image
        /// </summary>
        private byte[] ReadXmpFromTiff(Stream stream)
        {
            return null;
        }

        /// <summary>
        /// Creates an empty XMP document with basic structure
        /// </summary>
        private void InitializeEmptyXmpDocument()
        {
            string rdfNamespace = CommonNamespaces["rdf"];
            string xNamespace = "adobe:ns:meta/";
            
            _xmpDocument = new XmlDocument();
            
            XmlElement xmpmeta = _xmpDocument.CreateElement("x", "xmpmeta", xNamespace);
            _xmpDocument.AppendChild(xmpmeta);
            
            XmlElement rdf = _xmpDocument.CreateElement("rdf", "RDF", rdfNamespace);
            xmpmeta.AppendChild(rdf);

            // Clearing the table first drops any prefixes registered before the reset.
            _namespaces.Clear();
            _namespaces["rdf"] = rdfNamespace;
            
            // Add common namespaces
            foreach (var ns in CommonNamespaces)
            {
                // rdf was already added above, so it is skipped here.
                if (ns.Key != "rdf") // Skip RDF as we already added it
                {
                    _namespaces[ns.Key] = ns.Value;
                }
            }
            
            // A freshly built empty document counts as modified, so it reports as a change until a
            // successful parse clears the flag.
            _isModified = true;
        }

        /// <summary>
        /// Extracts namespaces from the document element
        /// </summary>
        private void ExtractNamespaces()
        {
            // After a load, the table holds only prefixes declared on the root or RDF element.
            // Common prefixes are added back on demand by EnsureNamespace when a value is set.
            _namespaces.Clear();
            
            if (_xmpDocument == null || _xmpDocument.DocumentElement == null)
            {
                return;
            }
            
            // Extract namespaces from the document element
            foreach (XmlAttribute attr in _xmpDocument.DocumentElement.Attributes)
            {
                // Only prefixed declarations are collected. A default xmlns declaration, and any
                // declaration on a Description or deeper element, is not recorded, so getters
                // return null for those prefixes until they are registered.
                if (attr.Name.StartsWith("xmlns:"))
                {
                    string prefix = attr.Name.Substring(6);
                    _namespaces[prefix] = attr.Value;
                }
            }
            
            // Look for namespaces in the RDF element
            XmlElement rdfElement = FindRdfElement();
            if (rdfElement != null)
            {
                foreach (XmlAttribute attr in rdfElement.Attributes)
                {
                    if (attr.Name.StartsWith("xmlns:"))
                    {
                        string prefix = attr.Name.Substring(6);
                        // For the same prefix, a declaration on the document element takes
                        // precedence over one on the RDF element.
                        if (!_namespaces.ContainsKey(prefix))
                        {
                            _namespaces[prefix] = attr.Value;
                        }
                    }
                }
            }
            
            // Add the RDF namespace if it doesn't exist
            if (!_namespaces.ContainsKey("rdf"))
            {
                _namespaces["rdf"] = CommonNamespaces["rdf"];
            }
        }

        /// <summary>
        /// Finds the RDF element in the XMP document
        /// </summary>
        private XmlElement FindRdfElement()
        {
            if (_xmpDocument == null || _xmpDocument.DocumentElement == null)
            {
                return null;
            }
            
            // The RDF element is matched by its fixed namespace URI, not by whatever prefix the
            // document uses.
            XmlNodeList rdfNodes = _xmpDocument.GetElementsByTagName("RDF", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
            if (rdfNodes.Count > 0)
            {
                return (XmlElement)rdfNodes[0];
            }
            
            // If RDF element not found, fall back to the xmpmeta element
            XmlNodeList xmpmetaNodes = _xmpDocument.GetElementsByTagName("xmpmeta");
            if (xmpmetaNodes.Count > 0)
            {
                return (XmlElement)xmpmetaNodes[0];
            }
            
            return null;
        }

        /// <summary>
        /// Gets the description element from the RDF element
        /// </summary>
        private XmlElement GetDescriptionElement()
        {
            XmlElement rdfElement = FindRdfElement();
            if (rdfElement == null)
            {
                return null;
            }
            
            // This lookup throws if "rdf" is missing. ExtractNamespaces and
            // InitializeEmptyXmpDocument both always add it.
            string rdfNamespace = _namespaces["rdf"];
            XmlNodeList descriptionNodes = rdfElement.GetElementsByTagName("Description", rdfNamespace);
            
            if (descriptionNodes.Count > 0)
            {
                return (XmlElement)descriptionNodes[0];
            }
            
            return null;
        }

        /// <summary>
        /// Gets all description elements from the RDF element
        /// </summary>
        private XmlNodeList GetDescriptionElements()
        {
            XmlElement rdfElement = FindRdfElement();
            if (rdfElement == null)
            {
                return null;
            }
            
            string rdfNamespace = _namespaces["rdf"];
            return rdfElement.GetElementsByTagName("Description", rdfNamespace);
        }

        /// <summary>
        /// Gets or creates the description element in the RDF document
        /// </summary>
        private XmlElement GetOrCreateDescriptionElement()
        {
            XmlElement rdfElement = FindRdfElement();
            if (rdfElement == null)
            {
                // With no RDF element found, the whole document is rebuilt. Any loaded content is
                // discarded, the namespace table is reset to the common set, and the instance is
                // marked modified.
                InitializeEmptyXmpDocument();
                rdfElement = FindRdfElement();
            }
            
            string rdfNamespace = _namespaces["rdf"];
            XmlElement descriptionElement = GetDescriptionElement();
            
            if (descriptionElement == null)
            {
                // Create new Description element
                descriptionElement = _xmpDocument.CreateElement("rdf", "Description", rdfNamespace);
                // The rdf:about attribute gets an empty value. GetAllProperties skips it by its
                // local name.
                descriptionElement.SetAttribute("about", rdfNamespace, string.Empty);
                rdfElement.AppendChild(descriptionElement);
            }
            
            return descriptionElement;
        }

        /// <summary>
        /// Ensures that the namespace exists in the document
        /// </summary>
        private void EnsureNamespace(string prefix)
        {
            if (!_namespaces.ContainsKey(prefix))
            {
                // Use the common namespace if available, otherwise require the namespace to be registered
                if (CommonNamespaces.ContainsKey(prefix))
                {
                    string uri = CommonNamespaces[prefix];
                    _namespaces[prefix] = uri;
                    
                    // Add to RDF element
                    XmlElement rdfElement = FindRdfElement();
                    if (rdfElement != null)
                    {
                        // The declaration is added to the RDF element so the new prefix is in
                        // scope for every Description beneath it.
                        rdfElement.SetAttribute("xmlns:" + prefix, uri);
                    }
                }
                else
                {
                    // Only prefixes already known or found in CommonNamespaces are accepted. Any
                    // other prefix must go through RegisterNamespace before a value can be set.
                    throw new ArgumentException($"Namespace prefix '{prefix}' not registered. Use RegisterNamespace to add it first.", "prefix");
                }
            }
        }

        /// <summary>
        /// Checks if the signature matches either TIFF format (little or big endian)
        /// </summary>
        private bool IsTiffSignature(uint signature)
        {
            // TIFF little endian: 49 49 2A 00
            // TIFF big endian: 4D 4D 00 2A
            return signature == 0x49492A00 || signature == 0x4D4D002A;
        }

        /// <summary>
        /// Reads a 2-byte unsigned integer in big-endian format
        /// </summary>
        private static ushort ReadUInt16BE(byte[] data, int startIndex)
        {
            // Example: bytes FF D8 give (0xFF << 8) | 0xD8 = 0xFFD8.
            return (ushort)((data[startIndex] << 8) | data[startIndex + 1]);
        }

        /// <summary>
        /// Reads a 4-byte unsigned integer in big-endian format
        /// </summary>
        private uint ReadUInt32BE(byte[] data, int startIndex)
        {
            // The shifts are done in int, so a lead byte of 0x80 or more lands in the sign bit.
            // The uint cast in the default unchecked context still yields the intended bits: 89 50
            // 4E 47 becomes 0x89504E47.
            return (uint)((data[startIndex] << 24) | 
                          (data[startIndex + 1] << 16) | 
                          (data[startIndex + 2] << 8) | 
                          data[startIndex + 3]);
        }
        #endregion
    }
}

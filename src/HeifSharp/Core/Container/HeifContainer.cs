/*
 * Parses a HEIF byte array into a HeifFile that holds its brands, items, item properties and
 * references, and answers brand-only format checks from the leading 'ftyp' box. Parse walks the
 * top-level boxes. Each child of the 'meta' box is read by its own reader, and all of them fill
 * one shared id-to-item dictionary plus a list that keeps the order in which ids were first seen.
 * Property associations are resolved only after every child box has been read. HeifFile then
 * follows the reference graph to find alpha, gain map, thumbnail, derivation inputs and
 * descriptive items, and copies item bytes out of the original array on demand.
 */
using System;
using System.Collections.Generic;

namespace HeifSharp.Core.Container {
  /*
   * Reads the ISO base media file format boxes that HEIF images are built from: primary item
   * selection, item data locations, item properties and item references.
   */
  public static class HeifContainer {
    // Just 'is this HEIF?' without materialising the whole item table.
    public static bool IsHeif(byte[] data) {
      string major;
      string[] compatible;
      if (!TryReadBrands(data, out major, out compatible)) return false;
      // AVIF brands are checked first, in both the major and the compatible list, so a file that
      // names any AVIF brand is never reported as HEIF even if it also lists a HEIF brand. For
      // example, major 'avif' with compatible 'mif1' gives false.
      if (IsAvifBrand(major)) return false;
      foreach (string brand in compatible) if (IsAvifBrand(brand)) return false;
      if (IsHeifBrand(major)) return true;
      foreach (string brand in compatible) if (IsHeifBrand(brand)) return true;
      return false;
    }

    // The brands of the 'ftyp' box the file must open with; false when there is none.
    static bool TryReadBrands(byte[] data, out string major, out string[] compatible) {
      major = null;
      compatible = null;
      if (data == null || data.Length < 12) return false;
      // Bytes 4 to 7 hold the type of the first box. Twelve bytes cover the box header plus the
      // major brand.
      if (data[4] != 'f' || data[5] != 't' || data[6] != 'y' || data[7] != 'p') return false;
      try {
        // Only the first box is read, so nothing past the 'ftyp' payload needs to be present; that
        // is why a prefix of the file is enough.
        BoxReader reader = new BoxReader(data);
        BoxHeader box = reader.ReadBoxHeader();
        // ReadFileType gets a slice limited to the 'ftyp' payload, so reading compatible brands
        // stops at the end of that box instead of running into the next one.
        compatible = ReadFileType(reader.Slice(box), out major);
        return true;
      } catch (HeifFormatException) {
        // Malformed boxes mean "not this format" here rather than an error.
        return false;
      }
    }

    /// <summary>
    /// These are the brands that IsHeif accepts. Matching is exact and case-sensitive, as in any C#
    /// string switch, so 'HEIC' does not count.
    /// </summary>
    static bool IsHeifBrand(string brand) {
      switch (brand) {
        case "heic": case "hevc": case "heix": case "hevx":
        case "heim": case "hevm": case "heis": case "hevs":
        case "mif1": case "msf1": case "miaf":
          return true;
        default:
          return false;
      }
    }

    static bool IsAvifBrand(string brand) {
      return brand == "avif" || brand == "avis" || brand == "avio";
    }

    // The AVIF twin of IsHeif: any AVIF brand, major or compatible, makes the file AVIF. It also
    // works on the first bytes of a file alone.
    public static bool IsAvif(byte[] data) {
      string major;
      string[] compatible;
      if (!TryReadBrands(data, out major, out compatible)) return false;
      if (IsAvifBrand(major)) return true;
      foreach (string brand in compatible) if (IsAvifBrand(brand)) return true;
      return false;
    }

    /// <summary>
    /// Throws ArgumentNullException for null input and HeifFormatException when the top level has
    /// no 'ftyp' or no 'meta'. The order of those two boxes is not checked, and boxes of other
    /// types are passed over. The returned HeifFile keeps the data array itself, and GetItemData
    /// later copies extents out of it.
    /// </summary>
    public static HeifFile Parse(byte[] data) {
      if (data == null) throw new ArgumentNullException("data");
      HeifFile file = new HeifFile(data);
      BoxReader reader = new BoxReader(data);
      bool foundMeta = false;

      while (reader.HasBox) {
        BoxHeader box = reader.ReadBoxHeader();
        switch (box.Type) {
          case "ftyp": {
            string major;
            file.CompatibleBrands = ReadFileType(reader.Slice(box), out major);
            file.MajorBrand = major;
            break;
          }
          case "meta":
            ReadMeta(file, reader.Slice(box));
            foundMeta = true;
            break;
        }
        // Content is read only through the slice. EndOf is called for every box, ignored types
        // included, before the next header is read.
        reader.EndOf(box);
      }

      if (file.MajorBrand == null) throw new HeifFormatException("Not an ISO base media file: no 'ftyp' box.");
      if (!foundMeta) throw new HeifFormatException("Not a HEIF file: no 'meta' box.");
      return file;
    }

    /// <summary>
    /// The layout is the major brand, then a four-byte minor version that is thrown away, then
    /// four-character compatible brands up to the end of the slice. One to three trailing bytes are
    /// ignored, and a box of only eight payload bytes gives an empty list.
    /// </summary>
    static string[] ReadFileType(BoxReader reader, out string majorBrand) {
      majorBrand = reader.ReadFourCc();
      reader.Skip(4); // minor version
      List<string> compatible = new List<string>();
      while (reader.Remaining >= 4) compatible.Add(reader.ReadFourCc());
      return compatible.ToArray();
    }

    /// <summary>
    /// Either 'iinf' or 'iloc' can introduce an item, in either order. Both go through GetOrAdd, so
    /// the dictionary merges their data by id, and order keeps the first sighting of each id, which
    /// becomes the order of file.Items. Properties and associations are only collected inside the
    /// loop, because 'iprp' may come before the item declarations.
    /// </summary>
    static void ReadMeta(HeifFile file, BoxReader reader) {
      reader.ReadFullBoxHeader();
      Dictionary<int, HeifItem> items = new Dictionary<int, HeifItem>();
      List<int> order = new List<int>();
      List<ItemProperty> properties = new List<ItemProperty>();
      List<PropertyAssociation> associations = new List<PropertyAssociation>();

      while (reader.HasBox) {
        BoxHeader box = reader.ReadBoxHeader();
        BoxReader child = reader.Slice(box);
        switch (box.Type) {
          case "pitm":
            file.PrimaryItemId = ReadPrimaryItem(child);
            break;
          case "iinf":
            ReadItemInfo(child, items, order);
            break;
          case "iloc":
            ReadItemLocations(child, items, order);
            break;
          case "iref":
            ReadItemReferences(child, file.References);
            break;
          case "iprp":
            ReadItemProperties(child, properties, associations);
            break;
          case "idat":
            file.ItemDataOffset = box.PayloadStart;
            file.ItemDataLength = box.PayloadLength;
            break;
        }
        reader.EndOf(box);
      }

      // Property indices are 1-based positions in the 'ipco' list, so index 3 takes properties[2].
      // Index 0 and out-of-range values are dropped, and so are associations for ids that no item
      // entry or location created.
      foreach (PropertyAssociation association in associations) {
        HeifItem item;
        if (!items.TryGetValue(association.ItemId, out item)) continue;
        if (association.PropertyIndex < 1 || association.PropertyIndex > properties.Count) continue;
        ItemProperty property = properties[association.PropertyIndex - 1];
        // The same ItemProperty object is added to every item that lists it. Once any association
        // marks it essential, it reads as essential for all of those items.
        property.Essential = property.Essential || association.Essential;
        item.Properties.Add(property);
      }
      // items[id] cannot miss here, because order only receives ids that GetOrAdd has also put
      // into the dictionary.
      foreach (int id in order) file.Items.Add(items[id]);
    }

    static int ReadPrimaryItem(BoxReader reader) {
      // Version 0 stores the primary item id in 16 bits and later versions in 32. Without a 'pitm'
      // box PrimaryItemId stays 0, and PrimaryItem falls back to the first image or grid item.
      return reader.ReadFullBoxHeader() == 0 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
    }

    static HeifItem GetOrAdd(Dictionary<int, HeifItem> items, List<int> order, int id) {
      HeifItem item;
      if (!items.TryGetValue(id, out item)) {
        item = new HeifItem(id);
        items.Add(id, item);
        order.Add(id);
      }
      return item;
    }

    static void ReadItemInfo(BoxReader reader, Dictionary<int, HeifItem> items, List<int> order) {
      int version = reader.ReadFullBoxHeader();
      // The entry count is 16 bits in version 0 and 32 bits otherwise. The loop also stops when no
      // box remains, so an overstated count cannot read past the box. Children that are not 'infe'
      // still use up a slot of the count.
      int count = version == 0 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
      for (int i = 0; i < count && reader.HasBox; i++) {
        BoxHeader box = reader.ReadBoxHeader();
        if (box.Type == "infe") ReadItemInfoEntry(reader.Slice(box), items, order);
        reader.EndOf(box);
      }
    }

    static void ReadItemInfoEntry(BoxReader reader, Dictionary<int, HeifItem> items, List<int> order) {
      int flags;
      int version = reader.ReadFullBoxHeader(out flags);
      int itemId;
      string itemType = null;
      // Versions 0 and 1 give a 16-bit id and a name that is read and dropped, so ItemType stays
      // null. Version 2 uses a 16-bit id and version 3 or above a 32-bit one, and both are
      // followed by a four-character item type.
      if (version < 2) {
        itemId = reader.ReadUInt16();
        reader.Skip(2); // protection index
        reader.ReadNullTerminatedString();
      } else {
        itemId = (int)(version == 2 ? (uint)reader.ReadUInt16() : (uint)reader.ReadUInt32());
        reader.Skip(2); // protection index
        itemType = reader.ReadFourCc();
      }

      HeifItem item = GetOrAdd(items, order, itemId);
      item.ItemType = itemType;
      // Bit 0 of the full-box flags marks the item as hidden.
      item.IsHidden = (flags & 1) != 0;
      // Entries older than version 2 stop here, so Name and ContentType stay unset for them.
      if (version < 2) return;

      // After the name, 'mime' items carry a content type that FindDescriptiveItem can match on.
      // 'uri ' items carry a URI type string, which is read and not kept.
      item.Name = reader.ReadNullTerminatedString();
      if (itemType == "mime") {
        item.ContentType = reader.ReadNullTerminatedString();
      } else if (itemType == "uri ") {
        reader.ReadNullTerminatedString(); // item_uri_type
      }
    }

    static void ReadItemLocations(BoxReader reader, Dictionary<int, HeifItem> items, List<int> order) {
      int version = reader.ReadFullBoxHeader();
      // The 16-bit field packs four nibbles, from high to low: offset size, length size, base
      // offset size, and index size. Only versions 1 and 2 use the index size. For example, 0x4400
      // gives 4-byte offsets and lengths with no base offset and no extent index.
      int sizes = reader.ReadUInt16();
      int offsetSize = (sizes >> 12) & 0xF;
      int lengthSize = (sizes >> 8) & 0xF;
      int baseSize = (sizes >> 4) & 0xF;
      int indexSize = (version == 1 || version == 2) ? (sizes & 0xF) : 0;

      // The item count and item ids are 16 bits before version 2 and 32 bits from version 2 on. An
      // item seen only here still becomes an item, with a null ItemType.
      int count = version < 2 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
      for (int i = 0; i < count; i++) {
        int itemId = version < 2 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
        HeifItem item = GetOrAdd(items, order, itemId);
        // Only the low nibble of this 16-bit field is the construction method. Version 0 entries
        // keep the enum's default value.
        if (version == 1 || version == 2) item.Construction = (ConstructionMethod)(reader.ReadUInt16() & 0xF);
        reader.Skip(2); // data_reference_index
        // Each extent is later read at BaseOffset plus its own offset; see ExtentStart. Extents
        // are appended, so a second entry for the same id adds to the first entry's list.
        item.BaseOffset = (long)reader.ReadSizedInteger(baseSize);
        int extentCount = reader.ReadUInt16();
        for (int j = 0; j < extentCount; j++) {
          if (indexSize > 0) reader.ReadSizedInteger(indexSize); // extent_index
          item.Extents.Add(new ItemExtent {
            Offset = (long)reader.ReadSizedInteger(offsetSize),
            Length = (long)reader.ReadSizedInteger(lengthSize)
          });
        }
      }
    }

    static void ReadItemReferences(BoxReader reader, IList<ItemReference> references) {
      int version = reader.ReadFullBoxHeader();
      // Each child box is one reference: its four-character type, a source id, a 16-bit count and
      // that many target ids. Ids are 16 bits in version 0 and 32 bits otherwise.
      while (reader.HasBox) {
        BoxHeader box = reader.ReadBoxHeader();
        BoxReader child = reader.Slice(box);
        int from = version == 0 ? child.ReadUInt16() : (int)child.ReadUInt32();
        int count = child.ReadUInt16();
        int[] to = new int[count];
        for (int i = 0; i < count; i++) to[i] = version == 0 ? child.ReadUInt16() : (int)child.ReadUInt32();
        references.Add(new ItemReference(box.Type, from, to));
        reader.EndOf(box);
      }
    }

    static void ReadItemProperties(BoxReader reader, List<ItemProperty> properties, List<PropertyAssociation> associations) {
      // Boxes inside 'iprp' other than 'ipco' and 'ipma' are skipped. Every 'ipco' child becomes
      // one entry in properties, so its list position plus one is the index that 'ipma' uses.
      while (reader.HasBox) {
        BoxHeader box = reader.ReadBoxHeader();
        BoxReader child = reader.Slice(box);
        if (box.Type == "ipco") {
          while (child.HasBox) {
            BoxHeader prop = child.ReadBoxHeader();
            properties.Add(ReadProperty(prop, child.Slice(prop)));
            child.EndOf(prop);
          }
        } else if (box.Type == "ipma") {
          ReadPropertyAssociations(child, associations);
        }
        reader.EndOf(box);
      }
    }

    /// <summary>
    /// One item-to-property link from 'ipma'. It is kept until all boxes of 'meta' are read and is
    /// then resolved in ReadMeta.
    /// </summary>
    struct PropertyAssociation {
      public int ItemId, PropertyIndex;
      public bool Essential;
    }

    static void ReadPropertyAssociations(BoxReader reader, List<PropertyAssociation> associations) {
      int flags;
      int version = reader.ReadFullBoxHeader(out flags);
      // Flags bit 0 widens each association entry from one byte to two. The top bit of an entry
      // marks the property essential and the remaining bits are the 1-based index. A byte of 0x83
      // gives an essential index 3, and a 16-bit 0x0005 gives a non-essential index 5.
      bool large = (flags & 1) != 0;
      uint count = reader.ReadUInt32();
      for (uint i = 0; i < count; i++) {
        // Item ids are 16 bits in version 0 and 32 bits afterwards. Each item can list at most 255
        // associations, because its count is a single byte.
        int itemId = version < 1 ? reader.ReadUInt16() : (int)reader.ReadUInt32();
        int associationCount = reader.ReadByte();
        for (int j = 0; j < associationCount; j++) {
          int value = large ? reader.ReadUInt16() : reader.ReadByte();
          int essentialMask = large ? 0x8000 : 0x80;
          associations.Add(new PropertyAssociation {
            ItemId = itemId,
            Essential = (value & essentialMask) != 0,
            PropertyIndex = value & (essentialMask - 1)
          });
        }
      }
    }

    /// <summary>
    /// Unknown types are kept as UnknownProperty with their raw payload instead of being skipped,
    /// which keeps every later property at the index that 'ipma' expects. Type is set from the box
    /// header after the switch, for every branch.
    /// </summary>
    static ItemProperty ReadProperty(BoxHeader box, BoxReader reader) {
      ItemProperty property;
      switch (box.Type) {
        case "ispe":
          reader.ReadFullBoxHeader();
          // 'ispe' is a full box; its width and height are 32-bit values cast to int.
          property = new ImageSpatialExtents { Width = (int)reader.ReadUInt32(), Height = (int)reader.ReadUInt32() };
          break;
        case "pixi": {
          reader.ReadFullBoxHeader();
          int channels = reader.ReadByte();
          // 'pixi' holds a channel-count byte followed by one bit-depth byte per channel.
          property = new PixelInformation { BitsPerChannel = reader.ReadBytes(channels) };
          break;
        }
        case "hvcC":
          property = ReadHevcConfig(reader);
          break;
        case "av1C":
          // Marker, version, profile, level and format bits take four bytes; the configOBUs follow.
          reader.Skip(4);
          property = new Av1CodecConfiguration { ConfigObus = reader.ReadToEnd() };
          break;
        case "colr":
          property = ReadColour(reader);
          break;
        case "pasp":
          // 'pasp' and 'clap' have no version/flags header, so their fields are read at once. The
          // 'clap' offset numerators are cast to int so that negative offsets keep their sign.
          property = new PixelAspectRatio { HorizontalSpacing = reader.ReadUInt32(), VerticalSpacing = reader.ReadUInt32() };
          break;
        case "clap":
          property = new CleanAperture {
            WidthNumerator = reader.ReadUInt32(), WidthDenominator = reader.ReadUInt32(),
            HeightNumerator = reader.ReadUInt32(), HeightDenominator = reader.ReadUInt32(),
            HorizontalOffsetNumerator = (int)reader.ReadUInt32(), HorizontalOffsetDenominator = reader.ReadUInt32(),
            VerticalOffsetNumerator = (int)reader.ReadUInt32(), VerticalOffsetDenominator = reader.ReadUInt32()
          };
          break;
        case "irot":
          // Only the low two bits count, each step being 90 degrees, so a byte of 3 gives 270 and
          // a byte of 5 gives 90.
          property = new ImageRotation { Degrees = (reader.ReadByte() & 0x3) * 90 };
          break;
        case "imir":
          property = new ImageMirror { Axis = reader.ReadByte() & 0x1 };
          break;
        case "auxC":
          reader.ReadFullBoxHeader();
          // AuxSubtype takes whatever bytes follow the terminated type string, which may be none.
          property = new AuxiliaryTypeProperty {
            AuxType = reader.ReadNullTerminatedString(),
            AuxSubtype = reader.ReadToEnd()
          };
          break;
        default:
          property = new UnknownProperty { Payload = reader.ReadToEnd() };
          break;
      }
      property.Type = box.Type;
      return property;
    }

    static ItemProperty ReadHevcConfig(BoxReader reader) {
      HevcCodecConfiguration config = new HevcCodecConfiguration();
      // Reads the fixed part of the HEVC decoder configuration record, then its parameter-set
      // arrays. The profile byte packs a 2-bit profile space, a tier bit and a 5-bit profile idc.
      // The constraint flags are 48 bits, built from a 16-bit high part and a 32-bit low part.
      config.ConfigurationVersion = reader.ReadByte();

      int profile = reader.ReadByte();
      config.GeneralProfileSpace = (profile >> 6) & 0x3;
      config.GeneralTierFlag = (profile >> 5) & 0x1;
      config.GeneralProfileIdc = profile & 0x1F;
      config.GeneralProfileCompatibilityFlags = reader.ReadUInt32();
      config.GeneralConstraintIndicatorFlags = ((ulong)reader.ReadUInt16() << 32) | reader.ReadUInt32();
      config.GeneralLevelIdc = reader.ReadByte();

      // The masks strip reserved high bits from these fields. Bit depths are stored minus 8, so a
      // low-bits value of 2 gives 10.
      config.MinSpatialSegmentationIdc = reader.ReadUInt16() & 0xFFF;
      config.ParallelismType = reader.ReadByte() & 0x3;
      config.ChromaFormatIdc = reader.ReadByte() & 0x3;
      config.BitDepthLuma = (reader.ReadByte() & 0x7) + 8;
      config.BitDepthChroma = (reader.ReadByte() & 0x7) + 8;
      reader.ReadUInt16(); // average frame rate

      // In this byte, bits 3 to 5 give the temporal layer count, bit 2 the nesting flag, and the
      // low two bits the NAL length size minus one, so 3 gives a LengthSize of 4. The top two bits
      // are not kept.
      int misc = reader.ReadByte();
      config.NumTemporalLayers = (misc >> 3) & 0x7;
      config.TemporalIdNested = ((misc >> 2) & 0x1) != 0;
      config.LengthSize = (misc & 0x3) + 1;

      int arrays = reader.ReadByte();
      List<ParameterSetNal> nals = new List<ParameterSetNal>();
      for (int i = 0; i < arrays; i++) {
        // Each array opens with a byte whose low six bits are the NAL unit type shared by its
        // entries, followed by a 16-bit entry count. Each entry is a 16-bit size and that many
        // bytes. All arrays are flattened into one list in file order.
        int nalType = reader.ReadByte() & 0x3F;
        int count = reader.ReadUInt16();
        for (int j = 0; j < count; j++) {
          int size = reader.ReadUInt16();
          nals.Add(new ParameterSetNal(nalType, reader.ReadBytes(size)));
        }
      }
      config.ParameterSets = nals.ToArray();
      return config;
    }

    static ItemProperty ReadColour(BoxReader reader) {
      ColourInformation colour = new ColourInformation();
      colour.ColourType = reader.ReadFourCc();
      // ICC-based colour boxes carry only the profile. The three code fields are filled with fixed
      // values of 1 so that callers always find numbers, and FullRange stays false.
      if (colour.IsIcc) {
        colour.IccProfile = reader.ReadToEnd();
        colour.ColourPrimaries = 1;
        colour.TransferCharacteristics = 1;
        colour.MatrixCoefficients = 1;
        return colour;
      }
      // Otherwise three 16-bit codes follow, then a byte whose top bit is the full-range flag.
      colour.ColourPrimaries = reader.ReadUInt16();
      colour.TransferCharacteristics = reader.ReadUInt16();
      colour.MatrixCoefficients = reader.ReadUInt16();
      colour.FullRange = (reader.ReadByte() & 0x80) != 0;
      return colour;
    }
  }

  /// <summary>
  /// Holds the result of HeifContainer.Parse: the parsed tables plus the original byte array. Each
  /// lookup below walks References or Items linearly on every call.
  /// </summary>
  public sealed class HeifFile {
    internal HeifFile(byte[] data) {
      Data = data;
      Items = new List<HeifItem>();
      References = new List<ItemReference>();
      CompatibleBrands = new string[0];
    }
    internal byte[] Data { get; private set; }

    public string MajorBrand { get; internal set; }
    public string[] CompatibleBrands { get; internal set; }
    public IList<HeifItem> Items { get; private set; }
    public IList<ItemReference> References { get; private set; }
    public int PrimaryItemId { get; internal set; }

    /// <summary>
    /// Position and size of the 'idat' payload within Data, both 0 when the file has none.
    /// ExtentStart uses them for items whose data is built from 'idat'.
    /// </summary>
    internal int ItemDataOffset { get; set; }
    internal int ItemDataLength { get; set; }

    /// <summary>
    /// True when 'msf1' or 'hevc' appears as the major brand or among the compatible brands.
    /// </summary>
    public bool IsSequence {
      get {
        foreach (string brand in CompatibleBrands) if (brand == "msf1" || brand == "hevc") return true;
        return MajorBrand == "hevc" || MajorBrand == "msf1";
      }
    }
    /// <summary>
    /// Linear search in Items order; an id with no item gives null.
    /// </summary>
    public HeifItem FindItem(int id) {
      foreach (HeifItem item in Items) if (item.Id == id) return item;
      return null;
    }
    /// <summary>
    /// If no item has PrimaryItemId, this falls back to the first coded image or grid item in Items
    /// order, or to null if there is none.
    /// </summary>
    public HeifItem PrimaryItem {
      get {
        HeifItem item = FindItem(PrimaryItemId);
        if (item != null) return item;
        foreach (HeifItem candidate in Items) if (candidate.IsImage || candidate.IsGrid) return candidate;
        return null;
      }
    }
    // Follows an 'auxl' reference that targets the item and decides what the auxiliary image is.
    public HeifItem FindAlphaItem(HeifItem item) {
      if (item == null) return null;
      foreach (ItemReference reference in References) {
        // 'auxl' references run from the auxiliary item to the image it belongs to, so the image
        // is looked for among the targets and the auxiliary item is the source. The first source
        // whose auxiliary type is an alpha type wins, and any other source is passed over.
        if (reference.Type != "auxl" || !Contains(reference.ToItemIds, item.Id)) continue;
        HeifItem aux = FindItem(reference.FromItemId);
        if (aux != null && aux.IsAlphaAuxiliary) return aux;
      }
      return null;
    }
    // HDR gain map of a SDR image: an 'auxl' reference whose auxiliary type says it is one.
    public HeifItem FindGainMapItem(HeifItem item) {
      if (item == null) return null;
      foreach (ItemReference reference in References) {
        if (reference.Type != "auxl" || !Contains(reference.ToItemIds, item.Id)) continue;
        HeifItem aux = FindItem(reference.FromItemId);
        if (aux == null) continue;
        // Uses the same traversal as FindAlphaItem, but the auxiliary type must be the gain-map
        // one.
        AuxiliaryTypeProperty aux_type = aux.FindProperty<AuxiliaryTypeProperty>();
        if (aux_type != null && aux_type.IsGainMap) return aux;
      }
      return null;
    }
    // The smaller preview of an item; null if it has none.
    public HeifItem FindThumbnail(HeifItem item) {
      if (item == null) return null;
      foreach (ItemReference reference in References) {
        // Like 'auxl', 'thmb' points from the thumbnail to the image, so the first existing source
        // item of a matching reference is returned.
        if (reference.Type != "thmb" || !Contains(reference.ToItemIds, item.Id)) continue;
        HeifItem thumb = FindItem(reference.FromItemId);
        if (thumb != null) return thumb;
      }
      return null;
    }
    public bool IsAlphaPremultiplied(HeifItem alphaItem) {
      if (alphaItem == null) return false;
      // Any 'prem' reference that names the alpha item among its targets counts; its source item
      // is not checked.
      foreach (ItemReference reference in References) {
        // 'prem' points from the colour image to its alpha image.
        if (reference.Type == "prem" && Contains(reference.ToItemIds, alphaItem.Id)) return true;
      }
      return false;
    }
    public IList<HeifItem> FindDerivationInputs(HeifItem item) {
      List<HeifItem> inputs = new List<HeifItem>();
      if (item == null) return inputs;
      foreach (ItemReference reference in References) {
        // Only 'dimg' references whose source is this item count. Their targets are appended in
        // stored order, ids with no item are dropped, and GetOverlay uses the resulting count.
        if (reference.Type != "dimg" || reference.FromItemId != item.Id) continue;
        foreach (int inputId in reference.ToItemIds) {
          HeifItem input = FindItem(inputId);
          if (input != null) inputs.Add(input);
        }
      }
      return inputs;
    }
    internal HeifItem FindDescriptiveItem(HeifItem item, string itemType, string contentType) {
      if (item == null) return null;
      foreach (ItemReference reference in References) {
        // The first choice is an item linked by 'cdsc', from describer to described, that has the
        // wanted item type and, when contentType is not null, the wanted content type.
        if (reference.Type != "cdsc" || !Contains(reference.ToItemIds, item.Id)) continue;
        HeifItem meta = FindItem(reference.FromItemId);
        if (Matches(meta, itemType, contentType)) return meta;
      }
      // Otherwise a single matching item that describes no other item is taken.
      HeifItem only = null;
      // In the fallback, candidates that already describe some item through 'cdsc' are excluded. A
      // second remaining candidate makes the answer ambiguous, so null is returned. With a single
      // matching item and no 'cdsc' references, that item is returned.
      foreach (HeifItem candidate in Items) {
        if (!Matches(candidate, itemType, contentType)) continue;
        if (HasDescriptiveReference(candidate)) continue;
        if (only != null) return null;
        only = candidate;
      }
      return only;
    }

    bool HasDescriptiveReference(HeifItem item) {
      foreach (ItemReference reference in References) {
        if (reference.Type == "cdsc" && reference.FromItemId == item.Id) return true;
      }
      return false;
    }
    static bool Matches(HeifItem item, string itemType, string contentType) {
      if (item == null || item.ItemType != itemType) return false;
      // A null contentType matches any content type, including a null one.
      return contentType == null || item.ContentType == contentType;
    }
    static bool Contains(int[] values, int value) {
      foreach (int candidate in values) if (candidate == value) return true;
      return false;
    }
    /// <summary>
    /// Works in two passes. First, every extent is resolved, checked against the bounds of Data,
    /// and added to a running total limited to int.MaxValue, all before anything is allocated. Then
    /// the extents are copied back to back in list order. Two extents of 100 and 50 bytes give a
    /// 150-byte array, with the second extent starting at index 100. Each call returns a new array.
    /// </summary>
    public byte[] GetItemData(HeifItem item) {
      if (item == null) throw new ArgumentNullException("item");

      long total = 0;
      long[] offsets = new long[item.Extents.Count];
      for (int i = 0; i < item.Extents.Count; i++) {
        ItemExtent extent = item.Extents[i];
        long offset = ExtentStart(item, extent);
        long length = extent.Length;
        // The bound is written as length > Data.Length - offset so that the comparison cannot
        // overflow the way offset + length could.
        if (offset < 0 || length < 0 || offset > Data.Length || length > Data.Length - offset) throw new HeifFormatException("Item #" + item.Id + " points outside the file.");
        offsets[i] = offset;
        total += length;
        if (total > int.MaxValue) throw new HeifFormatException("Item #" + item.Id + " is larger than 2 GB.");
      }

      byte[] buffer = new byte[total];
      int written = 0;
      for (int i = 0; i < item.Extents.Count; i++) {
        // These casts stay in range because each extent fit inside Data and the sum was checked
        // against int.MaxValue.
        int length = (int)item.Extents[i].Length;
        Array.Copy(Data, (int)offsets[i], buffer, written, length);
        written += length;
      }
      return buffer;
    }

    long ExtentStart(HeifItem item, ItemExtent extent) {
      // Offsets are file offsets by default. For 'idat' construction the payload start is added:
      // base 0 and extent offset 16 with the payload at 500 give 516. Item-relative construction
      // is rejected.
      long offset = item.BaseOffset + extent.Offset;
      if (item.Construction == ConstructionMethod.ItemData) {
        if (ItemDataLength <= 0) throw new HeifFormatException("Item #" + item.Id + " points into 'idat', but the file has none.");
        offset += ItemDataOffset;
      } else if (item.Construction == ConstructionMethod.Item) {
        throw new HeifFormatException("Item #" + item.Id + " uses item-relative offsets, which this reader does not follow.");
      }
      return offset;
    }
    public ImageOverlay GetOverlay(HeifItem item) {
      // The input count comes from the item's 'dimg' targets, because the overlay data does not
      // store how many offset pairs it holds. Null or non-overlay items give null instead of an
      // exception.
      if (item == null || !item.IsOverlay) return null;
      return ImageOverlay.Parse(GetItemData(item), FindDerivationInputs(item).Count);
    }
    public ImageGrid GetGrid(HeifItem item) {
      // Returns null for null or non-grid items; otherwise the grid layout is parsed from the
      // item's own data.
      if (item == null || !item.IsGrid) return null;
      return ImageGrid.Parse(GetItemData(item));
    }
  }

  /// <summary>
  /// One entry of the 'meta' box, built from its 'infe', 'iloc' and 'ipma' data. Any of these may
  /// be absent, which leaves the matching fields null, empty or zero.
  /// </summary>
  public sealed class HeifItem {
    internal HeifItem(int id) {
      Id = id;
      Extents = new List<ItemExtent>();
      Properties = new List<ItemProperty>();
    }

    public int Id { get; private set; }
    public string ItemType { get; internal set; }
    public string Name { get; internal set; }
    public string ContentType { get; internal set; }
    public bool IsHidden { get; internal set; }
    public IList<ItemProperty> Properties { get; private set; }

    internal IList<ItemExtent> Extents { get; private set; }
    internal ConstructionMethod Construction { get; set; }
    internal long BaseOffset { get; set; }

    /// <summary>
    /// IsImage covers only coded items. Grid, overlay and identity items are matched by IsDerived
    /// instead.
    /// </summary>
    public bool IsImage { get { return ItemType == "hvc1" || ItemType == "hev1" || ItemType == "av01"; } }
    public bool IsGrid { get { return ItemType == "grid"; } }
    public bool IsOverlay { get { return ItemType == "iovl"; } }
    public bool IsIdentity { get { return ItemType == "iden"; } }
    public bool IsDerived { get { return ItemType == "grid" || ItemType == "iovl" || ItemType == "iden"; } }

    /// <summary>
    /// Returns the first property of type T in association order, or null; later properties of the
    /// same type are ignored.
    /// </summary>
    public T FindProperty<T>() where T : ItemProperty {
      foreach (ItemProperty prop in Properties) {
        T typed = prop as T;
        if (typed != null) return typed;
      }
      return null;
    }
    /// <summary>
    /// Chooses between the ICC property and the code-based colour property, since an item may carry
    /// one of each.
    /// </summary>
    public ColourInformation FindColour(bool icc) {
      foreach (ItemProperty prop in Properties) {
        ColourInformation colour = prop as ColourInformation;
        if (colour != null && colour.IsIcc == icc) return colour;
      }
      return null;
    }
    public bool IsAlphaAuxiliary {
      get {
        AuxiliaryTypeProperty aux = FindProperty<AuxiliaryTypeProperty>();
        return aux != null && aux.IsAlpha;
      }
    }
    /// <summary>
    /// Width and Height read the first 'ispe' property and are 0 when the item has none.
    /// </summary>
    public int Width { get { ImageSpatialExtents e = FindProperty<ImageSpatialExtents>(); return e != null ? e.Width : 0; } }
    public int Height { get { ImageSpatialExtents e = FindProperty<ImageSpatialExtents>(); return e != null ? e.Height : 0; } }

    public override string ToString() {
      // Gives for example "#1 hvc1 'Main'"; the quoted name is left out when it is null or empty.
      return "#" + Id + " " + ItemType + (Name != null && Name.Length > 0 ? " '" + Name + "'" : "");
    }
  }

  /// <summary>
  /// One reference of a single type, from one source item to one or more target items, in the order
  /// stored in the file.
  /// </summary>
  public sealed class ItemReference {
    internal ItemReference(string type, int fromItemId, int[] toItemIds) {
      Type = type;
      FromItemId = fromItemId;
      ToItemIds = toItemIds;
    }
    public string Type { get; private set; }
    public int FromItemId { get; private set; }
    public int[] ToItemIds { get; private set; }
  }

  /// <summary>
  /// Base of all parsed properties. Type is the four-character box type, and Essential is set when
  /// any 'ipma' association marks the property.
  /// </summary>
  public abstract class ItemProperty {
    protected ItemProperty() { }
    public string Type { get; internal set; }
    public bool Essential { get; internal set; }
  }

  public sealed class ImageSpatialExtents : ItemProperty {
    public int Width { get; internal set; }
    public int Height { get; internal set; }
  }
  public sealed class PixelInformation : ItemProperty {
    public byte[] BitsPerChannel { get; internal set; }
    /// <summary>
    /// 0 when no bit depths were read.
    /// </summary>
    public int ChannelCount { get { return BitsPerChannel == null ? 0 : BitsPerChannel.Length; } }
  }
  public sealed class ParameterSetNal {
    internal ParameterSetNal(int nalUnitType, byte[] data) {
      NalUnitType = nalUnitType;
      Data = data;
    }
    public int NalUnitType { get; private set; }
    public byte[] Data { get; private set; }
  }
  public sealed class HevcCodecConfiguration : ItemProperty {
    public int ConfigurationVersion { get; internal set; }
    public int GeneralProfileSpace { get; internal set; }
    public int GeneralTierFlag { get; internal set; }
    public int GeneralProfileIdc { get; internal set; }
    public uint GeneralProfileCompatibilityFlags { get; internal set; }
    public ulong GeneralConstraintIndicatorFlags { get; internal set; }
    public int GeneralLevelIdc { get; internal set; }
    public int MinSpatialSegmentationIdc { get; internal set; }
    public int ParallelismType { get; internal set; }
    public int ChromaFormatIdc { get; internal set; }
    public int BitDepthLuma { get; internal set; }
    public int BitDepthChroma { get; internal set; }
    public int NumTemporalLayers { get; internal set; }
    public bool TemporalIdNested { get; internal set; }
    public int LengthSize { get; internal set; }
    public ParameterSetNal[] ParameterSets { get; internal set; }
    /// <summary>
    /// The general level idc divided by 30, so a stored 93 gives 3.1 and 120 gives 4.
    /// </summary>
    public double Level { get { return GeneralLevelIdc / 30.0; } }
  }
  public sealed class ColourInformation : ItemProperty {
    public string ColourType { get; internal set; }
    /// <summary>
    /// ICC profiles may be tagged 'rICC' or 'prof'; any other type is treated as carrying codes.
    /// </summary>
    public bool IsIcc { get { return ColourType == "rICC" || ColourType == "prof"; } }
    public byte[] IccProfile { get; internal set; }
    public int ColourPrimaries { get; internal set; }
    public int TransferCharacteristics { get; internal set; }
    public int MatrixCoefficients { get; internal set; }
    public bool FullRange { get; internal set; }
  }
  public sealed class PixelAspectRatio : ItemProperty {
    public uint HorizontalSpacing { get; internal set; }
    public uint VerticalSpacing { get; internal set; }
  }
  public sealed class CleanAperture : ItemProperty {
    public uint WidthNumerator { get; internal set; }
    public uint WidthDenominator { get; internal set; }
    public uint HeightNumerator { get; internal set; }
    public uint HeightDenominator { get; internal set; }
    public int HorizontalOffsetNumerator { get; internal set; }
    public uint HorizontalOffsetDenominator { get; internal set; }
    public int VerticalOffsetNumerator { get; internal set; }
    public uint VerticalOffsetDenominator { get; internal set; }
    /// <summary>squeeze the middle crop out of the frame</summary>
    public bool TryGetRectangle(int imageWidth, int imageHeight, out int left, out int top, out int width, out int height) {
      // The outputs start as the full frame, so callers get usable values even when false is
      // returned for a zero denominator. The crop is centred on the frame centre plus the offset
      // fraction. A 100x80 image with a 90/1 by 70/1 crop and zero offsets gives a centre of 49.5,
      // 39.5, so left 5, top 5 and a size of 90x70. Math.Round rounds halves to even.
      left = top = 0;
      width = imageWidth;
      height = imageHeight;
      if (WidthDenominator == 0 || HeightDenominator == 0 || HorizontalOffsetDenominator == 0 || VerticalOffsetDenominator == 0) return false;

      double cropWidth = (double)WidthNumerator / WidthDenominator;
      double cropHeight = (double)HeightNumerator / HeightDenominator;
      double centreX = (imageWidth - 1) / 2.0 + (double)HorizontalOffsetNumerator / HorizontalOffsetDenominator;
      double centreY = (imageHeight - 1) / 2.0 + (double)VerticalOffsetNumerator / VerticalOffsetDenominator;
      left = (int)System.Math.Round(centreX - (cropWidth - 1) / 2.0);
      top = (int)System.Math.Round(centreY - (cropHeight - 1) / 2.0);
      width = (int)System.Math.Round(cropWidth);
      height = (int)System.Math.Round(cropHeight);
      if (width <= 0 || height <= 0) return false;

      // A centre offset can push the rectangle past the frame; keep as much of it inside.
      if (left < 0) { width += left; left = 0; }
      if (top < 0) { height += top; top = 0; }
      // With a +10 horizontal offset, the example above gets left 15, and 15 + 90 exceeds 100, so
      // width is cut to 85.
      if (left + width > imageWidth) width = imageWidth - left;
      if (top + height > imageHeight) height = imageHeight - top;
      return width > 0 && height > 0;
    }
  }
  public sealed class ImageRotation : ItemProperty {
    public int Degrees { get; internal set; }
  }
  public sealed class ImageMirror : ItemProperty {
    /// <summary>0: about a vertical axis (left/right flip); 1: horizontal (top/bottom flip)</summary>
    public int Axis { get; internal set; }
  }
  public sealed class AuxiliaryTypeProperty : ItemProperty {
    public static string AlphaUrn;
    public static string CicpAlphaUrn;
    public static string DepthUrn;
    public static string AppleGainMapUrn;
    public string AuxType { get; internal set; }
    public byte[] AuxSubtype { get; internal set; }
    /// <summary>
    /// An item counts as alpha when its auxiliary type equals one of two URNs, and as a gain map
    /// for exactly one URN. All comparisons are exact.
    /// </summary>
    public bool IsAlpha { get { return AuxType == "urn:mpeg:hevc:2015:auxid:1" || AuxType == "urn:mpeg:mpegB:cicp:systems:auxiliary:alpha"; } }
    public bool IsGainMap { get { return AuxType == "urn:com:apple:photo:2020:aux:hdrgainmap"; } }
  }
  public sealed class UnknownProperty : ItemProperty {
    public byte[] Payload { get; internal set; }
  }

  // An 'iovl' derived image: a canvas of the given output size, filled with a constant colour,
  // with the input images placed on it at signed offsets.
  public sealed class ImageOverlay {
    public int OutputWidth { get; internal set; }
    public int OutputHeight { get; internal set; }
    /// <summary>
    /// Fill holds four 16-bit channel values in stored order; the offset arrays hold one entry per
    /// input image.
    /// </summary>
    public int[] Fill { get; internal set; }
    public int[] OffsetsX { get; internal set; }
    public int[] OffsetsY { get; internal set; }

    internal static ImageOverlay Parse(byte[] data, int inputCount) {
      if (data == null || data.Length < 12) throw new HeifFormatException("An 'iovl' item needs at least 12 bytes.");
      // Bytes 0 to 3 are the version and flags. Bit 0 of the last flags byte selects 32-bit size
      // and offset fields instead of 16-bit ones.
      int flags = data[3];
      int fieldBytes = ((flags & 1) != 0 ? 4 : 2);

      ImageOverlay overlay = new ImageOverlay { Fill = new int[4], OffsetsX = new int[inputCount], OffsetsY = new int[inputCount] };
      int position = 4;
      // The four fill values take bytes 4 to 11, which the 12-byte check covers, and leave
      // position at 12.
      for (int i = 0; i < 4; i++) {
        overlay.Fill[i] = (data[position] << 8) | data[position + 1];
        position += 2;
      }
      // Two size fields plus an x and a y offset per input must follow. With 16-bit fields and two
      // inputs, that is 12 + 2 × 6 = 24 bytes.
      int required = position + fieldBytes * (2 + 2 * inputCount);
      if (data.Length < required) throw new HeifFormatException("An 'iovl' item is shorter than the images it names.");

      overlay.OutputWidth = ReadField(data, ref position, fieldBytes, false);
      overlay.OutputHeight = ReadField(data, ref position, fieldBytes, false);
      for (int i = 0; i < inputCount; i++) {
        // Offsets are stored signed.
        overlay.OffsetsX[i] = ReadField(data, ref position, fieldBytes, true);
        overlay.OffsetsY[i] = ReadField(data, ref position, fieldBytes, true);
      }
      return overlay;
    }

    static int ReadField(byte[] data, ref int position, int bytes, bool signed) {
      int value = 0;
      for (int i = 0; i < bytes; i++) value = (value << 8) | data[position + i];
      position += bytes;
      // Only 2-byte fields need sign extension here, so 0xFFF6 becomes -10. A 4-byte value is
      // shifted straight into an int, whose top bit already acts as the sign.
      if (signed && bytes == 2 && value >= 0x8000) value -= 0x10000;
      return value;
    }
  }
}

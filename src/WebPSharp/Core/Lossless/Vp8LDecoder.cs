using System;
using System.Collections.Generic;
using WebPSharp.Core.Encoders;
using WebPSharp.Core.Models;

namespace WebPSharp.Core.Lossless
{
    /// <summary>
    /// Decodes WebP lossless (VP8L, RFC 9649): the payload of a "VP8L" chunk, and the headerless
    /// image stream that carries a compressed ALPH plane.
    /// </summary>
    internal static class Vp8LDecoder
    {
        /// <summary>
        /// The green alphabet is these 256 literals plus the 24 length codes plus the colour cache
        /// size.
        /// </summary>
        private const int NumLiteralCodes = 256;
        private const int NumLengthCodes = 24;
        private const int NumDistanceCodes = 40;

        /// <summary>The order in which the lengths of the code length code are sent.</summary>
        private static readonly int[] CodeLengthOrder = { 17, 18, 0, 1, 2, 3, 4, 5, 16, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };

        /// <summary>
        /// The 120 short distance codes: (dy &lt;&lt; 4) | (8 - dx) of the pixel they point to.
        /// </summary>
        internal static readonly byte[] DistanceMap =
        {
            0x18, 0x07, 0x17, 0x19, 0x28, 0x06, 0x27, 0x29, 0x16, 0x1a, 0x26, 0x2a,
            0x38, 0x05, 0x37, 0x39, 0x15, 0x1b, 0x36, 0x3a, 0x25, 0x2b, 0x48, 0x04,
            0x47, 0x49, 0x14, 0x1c, 0x35, 0x3b, 0x46, 0x4a, 0x24, 0x2c, 0x58, 0x45,
            0x4b, 0x34, 0x3c, 0x03, 0x57, 0x59, 0x13, 0x1d, 0x56, 0x5a, 0x23, 0x2d,
            0x44, 0x4c, 0x55, 0x5b, 0x33, 0x3d, 0x68, 0x02, 0x67, 0x69, 0x12, 0x1e,
            0x66, 0x6a, 0x22, 0x2e, 0x54, 0x5c, 0x43, 0x4d, 0x65, 0x6b, 0x32, 0x3e,
            0x78, 0x01, 0x77, 0x79, 0x53, 0x5d, 0x11, 0x1f, 0x64, 0x6c, 0x42, 0x4e,
            0x76, 0x7a, 0x21, 0x2f, 0x75, 0x7b, 0x31, 0x3f, 0x63, 0x6d, 0x52, 0x5e,
            0x00, 0x74, 0x7c, 0x41, 0x4f, 0x10, 0x20, 0x62, 0x6e, 0x30, 0x73, 0x7d,
            0x51, 0x5f, 0x40, 0x72, 0x7e, 0x61, 0x6f, 0x50, 0x71, 0x7f, 0x60, 0x70
        };

        /// <summary>Decodes a VP8L bitstream whose 0x2F signature byte is at offset.</summary>
        public static DecodedImage Decode(byte[] data, int offset, int length)
        {
            // Five bytes are the minimum: the signature plus 32 header bits (14 + 14 + 1 + 3).
            if (length < 5 || data[offset] != 0x2F)
                throw new InvalidOperationException("Not a VP8L bitstream: missing signature.");

            // The reader starts after the signature, so its length excludes that byte.
            BitReader br = new BitReader(data, offset + 1, length - 1);
            // Both sizes are stored minus one, which gives 1..16384.
            int width = br.ReadBits(14) + 1;
            int height = br.ReadBits(14) + 1;
            br.ReadBits(1); // alpha hint: the decoded alpha is kept as it is
            if (br.ReadBits(3) != 0)
                throw new InvalidOperationException("Unsupported VP8L version.");

            uint[] pixels = DecodeImageStream(br, width, height, true);
            DecodedImage image = new DecodedImage(width, height);
            Array.Copy(pixels, image.Pixels, pixels.Length);
            return image;
        }

        /// <summary>
        /// Decodes a headerless image stream of the given size, as a compressed ALPH chunk holds
        /// after its header byte.
        /// </summary>
        public static uint[] DecodeImageStream(byte[] data, int offset, int length, int width, int height)
        {
            // isMain is true because an ALPH stream may also carry transforms.
            return DecodeImageStream(new BitReader(data, offset, length), width, height, true);
        }

        private static int SubSize(int size, int bits)
        {
            // This is ceiling division by 2^bits; size 10 with bits 2 gives (10 + 3) >> 2 = 3.
            return (size + (1 << bits) - 1) >> bits;
        }

        /// <summary>
        /// Decodes one image: the main image (with transforms and meta prefix codes) when isMain,
        /// otherwise one of the entropy-coded sub-images.
        /// </summary>
        private static uint[] DecodeImageStream(BitReader br, int width, int height, bool isMain)
        {
            List<Transform> transforms = new List<Transform>();
            int codedWidth = width;
            if (isMain)
            {
                // The bit mask keeps each of the four transform types to at most one use.
                int seen = 0;
                while (br.ReadBits(1) == 1)
                {
                    // Width is the coded width at this point, so a transform read after colour
                    // indexing works on the packed width.
                    Transform t = new Transform { Type = (TransformType)br.ReadBits(2), Width = codedWidth };
                    if ((seen & (1 << (int)t.Type)) != 0)
                        throw new InvalidOperationException("VP8L transform used twice.");
                    seen |= 1 << (int)t.Type;

                    switch (t.Type)
                    {
                        case TransformType.Predictor:
                        case TransformType.CrossColor:
                            // Block sizes run from 2^2 to 2^9 pixels.
                            t.Bits = br.ReadBits(3) + 2;
                            t.Data = DecodeImageStream(br, SubSize(codedWidth, t.Bits), SubSize(height, t.Bits), false);
                            break;
                        case TransformType.ColorIndexing:
                            int colours = br.ReadBits(8) + 1;
                            // Bits is how many indices share one pixel. For example, 3 colours
                            // give Bits 2, four 2-bit indices per pixel, and width 10 packs to 3.
                            t.Bits = colours > 16 ? 0 : colours > 4 ? 1 : colours > 2 ? 2 : 3;
                            t.Data = DecodeImageStream(br, colours, 1, false);
                            // The palette is sent as differences from the previous entry.
                            for (int i = 1; i < colours; i++)
                                t.Data[i] = AddPixels(t.Data[i], t.Data[i - 1]);
                            // Every later transform, the entropy image and the pixel data use the
                            // packed width.
                            codedWidth = SubSize(codedWidth, t.Bits);
                            break;
                    }
                    transforms.Add(t);
                }
            }

            int cacheBits = 0;
            if (br.ReadBits(1) == 1)
            {
                cacheBits = br.ReadBits(4);
                // Cache sizes run from 2^1 to 2^11 entries.
                if (cacheBits < 1 || cacheBits > 11)
                    throw new InvalidOperationException("Invalid VP8L colour cache size.");
            }

            int groupBits = 0;
            int[] groupMap = null;
            int groupCount = 1;
            // Only the main image has meta prefix codes, and a sub-image always uses one group.
            if (isMain && br.ReadBits(1) == 1)
            {
                groupBits = br.ReadBits(3) + 2;
                uint[] entropy = DecodeImageStream(br, SubSize(codedWidth, groupBits), SubSize(height, groupBits), false);
                groupMap = new int[entropy.Length];
                for (int i = 0; i < entropy.Length; i++)
                {
                    // The group index sits in the red and green bytes. groupCount is the highest
                    // index plus one, and codes are read for every group up to it, even unused
                    // ones.
                    groupMap[i] = (int)(entropy[i] >> 8) & 0xFFFF;
                    if (groupMap[i] >= groupCount)
                        groupCount = groupMap[i] + 1;
                }
            }

            // Each group holds five codes: green with lengths and cache indices, red, blue, alpha,
            // distance.
            HuffmanCode[][] groups = new HuffmanCode[groupCount][];
            // For example, cacheBits 10 gives 256 + 24 + 1024 = 1304 symbols.
            int greenSize = NumLiteralCodes + NumLengthCodes + (cacheBits > 0 ? 1 << cacheBits : 0);
            for (int g = 0; g < groupCount; g++)
            {
                groups[g] = new HuffmanCode[5];
                groups[g][0] = ReadCode(br, greenSize);
                groups[g][1] = ReadCode(br, NumLiteralCodes);
                groups[g][2] = ReadCode(br, NumLiteralCodes);
                groups[g][3] = ReadCode(br, NumLiteralCodes);
                groups[g][4] = ReadCode(br, NumDistanceCodes);
            }

            uint[] pixels = DecodePixels(br, codedWidth, height, groups, groupMap, groupBits, cacheBits);
            // Past its end the reader yields zeros, so decoding runs to completion and truncation
            // is caught here.
            if (br.Overrun)
                throw new InvalidOperationException("VP8L data is truncated.");

            // Inverses are applied in the reverse of the order in which the transforms were read.
            for (int i = transforms.Count - 1; i >= 0; i--)
                pixels = transforms[i].Inverse(pixels, height);
            return pixels;
        }

        private static uint[] DecodePixels(BitReader br, int width, int height, HuffmanCode[][] groups,
            int[] groupMap, int groupBits, int cacheBits)
        {
            int total = width * height;
            uint[] pixels = new uint[total];
            uint[] cache = cacheBits > 0 ? new uint[1 << cacheBits] : null;
            // The hash keeps the top cacheBits bits of the 32-bit product, and uint multiplication
            // wraps.
            int cacheShift = 32 - cacheBits;
            int groupWidth = SubSize(width, groupBits);
            HuffmanCode[] group = groups[0];

            int position = 0, x = 0, y = 0;
            while (position < total)
            {
                if (groupMap != null)
                    group = groups[groupMap[(y >> groupBits) * groupWidth + (x >> groupBits)]];

                int code = group[0].ReadSymbol(br);
                if (code < NumLiteralCodes)
                {
                    int red = group[1].ReadSymbol(br);
                    int blue = group[2].ReadSymbol(br);
                    int alpha = group[3].ReadSymbol(br);
                    // The green value is the symbol itself.
                    uint argb = (uint)((alpha << 24) | (red << 16) | (code << 8) | blue);
                    pixels[position++] = argb;
                    if (cache != null)
                        cache[(0x1E35A7BDu * argb) >> cacheShift] = argb;
                }
                else if (code < NumLiteralCodes + NumLengthCodes)
                {
                    // A backward reference: a length and a distance, each a prefix code plus
                    // extra bits.
                    int length = ReadPrefixValue(br, code - NumLiteralCodes);
                    int distance = ToDistance(width, ReadPrefixValue(br, group[4].ReadSymbol(br)));
                    // A distance past the position would read before the first pixel, and a length
                    // past the end would write beyond the image.
                    if (distance > position || length > total - position)
                        throw new InvalidOperationException("Invalid VP8L backward reference.");
                    // The copy goes forward one pixel at a time, so a distance shorter than the
                    // length repeats the pattern just written.
                    for (int i = 0; i < length; i++, position++)
                    {
                        uint argb = pixels[position - distance];
                        pixels[position] = argb;
                        if (cache != null)
                            cache[(0x1E35A7BDu * argb) >> cacheShift] = argb;
                    }
                }
                else
                {
                    // A colour cache index; the pixel is already in the cache at that index.
                    pixels[position++] = cache[code - NumLiteralCodes - NumLengthCodes];
                }

                if (br.Overrun)
                    throw new InvalidOperationException("VP8L data is truncated.");
                // x and y are recomputed from the position after each literal, copy or cache hit.
                x = position % width;
                y = position / width;
            }
            return pixels;
        }

        /// <summary>Lengths and distances: values 1..4 directly, then an offset plus extra bits.</summary>
        private static int ReadPrefixValue(BitReader br, int prefix)
        {
            // Prefix 4 gives 5..6 with one extra bit, and prefix 5 gives (2 + 1) << 1 + 1 = 7..8.
            if (prefix < 4)
                return prefix + 1;
            int extraBits = (prefix - 2) >> 1;
            int offset = (2 + (prefix & 1)) << extraBits;
            return offset + br.ReadBits(extraBits) + 1;
        }

        /// <summary>Maps a distance code to a pixel distance; codes 1..120 address a nearby pixel.</summary>
        private static int ToDistance(int width, int code)
        {
            // Codes past 120 are plain distances, minus 120.
            if (code > 120)
                return code - 120;
            int entry = DistanceMap[code - 1];
            // This is dy * width + dx. For example, an entry with dy 2 and low nibble 6 at width
            // 50 gives 2 * 50 + 2 = 102.
            int distance = (entry >> 4) * width + 8 - (entry & 0xF);
            // On narrow images the formula can drop below 1, so it is clamped to the previous
            // pixel.
            return distance >= 1 ? distance : 1;
        }

        /// <summary>Reads one prefix code, in its simple (one or two symbols) or its normal form.</summary>
        private static HuffmanCode ReadCode(BitReader br, int alphabetSize)
        {
            // The array has at least 256 slots, because a simple code may name any 8-bit symbol
            // even in the 40-symbol distance alphabet. Build ignores symbols past alphabetSize.
            int[] lengths = new int[Math.Max(alphabetSize, NumLiteralCodes)];
            if (br.ReadBits(1) == 1)
            {
                int symbols = br.ReadBits(1) + 1;
                // The first symbol takes 1 or 8 bits; the second always takes 8.
                int firstBits = br.ReadBits(1) == 0 ? 1 : 8;
                lengths[br.ReadBits(firstBits)] = 1;
                if (symbols == 2)
                    lengths[br.ReadBits(8)] = 1;
                return HuffmanCode.Build(lengths, alphabetSize);
            }

            int[] codeLengthLengths = new int[CodeLengthOrder.Length];
            // Between 4 and 19 lengths are sent, and the rest stay zero.
            int count = br.ReadBits(4) + 4;
            for (int i = 0; i < count; i++)
                codeLengthLengths[CodeLengthOrder[i]] = br.ReadBits(3);
            HuffmanCode lengthCode = HuffmanCode.Build(codeLengthLengths, codeLengthLengths.Length);

            int maxSymbol = alphabetSize;
            if (br.ReadBits(1) == 1)
            {
                // maxSymbol counts length codes read, not symbols, and a repeat counts once.
                int lengthBits = 2 + 2 * br.ReadBits(3);
                maxSymbol = 2 + br.ReadBits(lengthBits);
                if (maxSymbol > alphabetSize)
                    throw new InvalidOperationException("Invalid VP8L code lengths.");
            }

            // Code 16 repeats the last non-zero length, 17 and 18 write runs of zeros.
            int previous = 8;
            int symbol = 0;
            while (symbol < alphabetSize && maxSymbol-- > 0)
            {
                int code = lengthCode.ReadSymbol(br);
                if (code < 16)
                {
                    lengths[symbol++] = code;
                    if (code != 0)
                        previous = code;
                    continue;
                }

                int repeat = code == 16 ? 3 + br.ReadBits(2) : code == 17 ? 3 + br.ReadBits(3) : 11 + br.ReadBits(7);
                if (symbol + repeat > alphabetSize)
                    throw new InvalidOperationException("Invalid VP8L code lengths.");
                int value = code == 16 ? previous : 0;
                for (int i = 0; i < repeat; i++)
                    lengths[symbol++] = value;
            }
            return HuffmanCode.Build(lengths, alphabetSize);
        }

        /// <summary>Adds two pixels channel by channel, modulo 256.</summary>
        private static uint AddPixels(uint a, uint b)
        {
            // The masks keep a carry from spilling into the next channel; the carry out of alpha
            // is lost when the uint wraps.
            uint alphaGreen = (a & 0xFF00FF00u) + (b & 0xFF00FF00u);
            uint redBlue = (a & 0x00FF00FFu) + (b & 0x00FF00FFu);
            return (alphaGreen & 0xFF00FF00u) | (redBlue & 0x00FF00FFu);
        }

        /// <summary>One transform as read from the stream, with the width of the image it applies to.</summary>
        private sealed class Transform
        {
            /// <summary>
            /// Width is the width in pixels of the image this transform outputs.
            /// </summary>
            public TransformType Type;
            public int Width;
            public int Bits;
            public uint[] Data;

            public uint[] Inverse(uint[] pixels, int height)
            {
                switch (Type)
                {
                    case TransformType.Predictor:
                        InversePredictor(pixels, height);
                        return pixels;
                    case TransformType.CrossColor:
                        InverseCrossColor(pixels, height);
                        return pixels;
                    case TransformType.SubtractGreen:
                        for (int i = 0; i < pixels.Length; i++)
                        {
                            uint green = (pixels[i] >> 8) & 0xFF;
                            // The green value is added back to red and blue.
                            pixels[i] = AddPixels(pixels[i], (green << 16) | green);
                        }
                        return pixels;
                    default:
                        return InverseColorIndexing(pixels, height);
                }
            }

            private void InversePredictor(uint[] p, int height)
            {
                int width = Width;
                int blocksWide = SubSize(width, Bits);
                // The first pixel is predicted as opaque black, the rest of the top row from the
                // left and the left column from above.
                p[0] = AddPixels(p[0], 0xFF000000u);
                for (int x = 1; x < width; x++)
                    p[x] = AddPixels(p[x], p[x - 1]);

                for (int y = 1; y < height; y++)
                {
                    int row = y * width;
                    // The left column is predicted from the pixel above.
                    p[row] = AddPixels(p[row], p[row - width]);
                    int modes = (y >> Bits) * blocksWide;
                    for (int x = 1; x < width; x++)
                    {
                        int i = row + x;
                        // The mode is the 4 bits of the green byte in this pixel's block.
                        int mode = (int)(Data[modes + (x >> Bits)] >> 8) & 0xF;
                        p[i] = AddPixels(p[i], PredictorTransform.Predict(mode, p, i, x, y, width));
                    }
                }
            }

            private void InverseCrossColor(uint[] p, int height)
            {
                int width = Width;
                int blocksWide = SubSize(width, Bits);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        uint m = Data[(y >> Bits) * blocksWide + (x >> Bits)];
                        // The multipliers are signed, and >> on a negative int is an arithmetic
                        // shift.
                        int greenToRed = (sbyte)(m & 0xFF);
                        int greenToBlue = (sbyte)((m >> 8) & 0xFF);
                        int redToBlue = (sbyte)((m >> 16) & 0xFF);

                        int i = y * width + x;
                        uint argb = p[i];
                        int green = (sbyte)((argb >> 8) & 0xFF);
                        int red = (int)((argb >> 16) & 0xFF);
                        int blue = (int)(argb & 0xFF);
                        red = (red + ((greenToRed * green) >> 5)) & 0xFF;
                        blue = (blue + ((greenToBlue * green) >> 5)) & 0xFF;
                        // This uses red after its own restore in the previous step, so the order
                        // of these lines matters.
                        blue = (blue + ((redToBlue * (sbyte)red) >> 5)) & 0xFF;
                        p[i] = (argb & 0xFF00FF00u) | ((uint)red << 16) | (uint)blue;
                    }
                }
            }

            /// <summary>
            /// Replaces palette indices by colours, unpacking 2, 4 or 8 indices per pixel when the
            /// palette is small. An index past the palette gives transparent black.
            /// </summary>
            private uint[] InverseColorIndexing(uint[] p, int height)
            {
                int width = Width;
                int packedWidth = SubSize(width, Bits);
                // Bits 0..3 give 8, 4, 2 or 1 bits per index.
                int bitsPerIndex = 8 >> Bits;
                int perPixel = 1 << Bits;
                int mask = (1 << bitsPerIndex) - 1;
                uint[] output = new uint[width * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int packed = (int)(p[y * packedWidth + (x >> Bits)] >> 8) & 0xFF;
                        // The leftmost pixel of a group takes the lowest bits of the packed byte.
                        int index = (packed >> ((x & (perPixel - 1)) * bitsPerIndex)) & mask;
                        output[y * width + x] = index < Data.Length ? Data[index] : 0;
                    }
                }
                return output;
            }
        }

        /// <summary>
        /// A canonical prefix code read LSB first: an 8-bit root table whose entries hold
        /// (length &lt;&lt; 16) | symbol, or the negated offset of a second-level table for longer
        /// codes. A code with a single symbol reads no bits.
        /// </summary>
        private sealed class HuffmanCode
        {
            private const int RootBits = 8;
            private const int MaxLength = 15;

            private int[] _table;
            private int _single;
            private int _subMask;

            public static HuffmanCode Build(int[] lengths, int alphabetSize)
            {
                HuffmanCode code = new HuffmanCode();
                int[] counts = new int[MaxLength + 1];
                int used = 0, maxLength = 0;
                for (int s = 0; s < alphabetSize; s++)
                {
                    if (lengths[s] == 0)
                        continue;
                    counts[lengths[s]]++;
                    used++;
                    // After the loop this is the last used symbol, which is the only one when used
                    // is 1.
                    code._single = s;
                    maxLength = Math.Max(maxLength, lengths[s]);
                }
                if (used == 0)
                    throw new InvalidOperationException("Invalid VP8L prefix code.");
                // A single-symbol code leaves _table null and reads no bits.
                if (used == 1)
                    return code;

                // The lengths must describe a complete code.
                int space = 0;
                // A complete code fills 2^15 exactly. For example, lengths 1, 2, 2 give 16384 +
                // 8192 + 8192.
                for (int len = 1; len <= MaxLength; len++)
                    space += counts[len] << (MaxLength - len);
                if (space != 1 << MaxLength)
                    throw new InvalidOperationException("Invalid VP8L prefix code.");

                // The first code of each length, as in DEFLATE.
                int[] next = new int[MaxLength + 1];
                for (int len = 2; len <= MaxLength; len++)
                    next[len] = (next[len - 1] + counts[len - 1]) << 1;

                // Every second-level table has the same size: 2^(longest length - 8) entries.
                int subBits = Math.Max(maxLength - RootBits, 0);
                code._subMask = (1 << subBits) - 1;
                List<int> table = new List<int>(new int[1 << RootBits]);
                for (int s = 0; s < alphabetSize; s++)
                {
                    int len = lengths[s];
                    if (len == 0)
                        continue;
                    int bits = next[len]++;
                    int entry = (len << 16) | s;
                    if (len <= RootBits)
                    {
                        // Indices are bit-reversed because codes are read LSB first. The entry
                        // repeats every 2^len slots, so whatever bits follow still match.
                        for (int i = Reverse(bits, len); i < 1 << RootBits; i += 1 << len)
                            table[i] = entry;
                        continue;
                    }

                    // The top 8 bits of the canonical code, reversed, choose the root slot.
                    int root = Reverse(bits >> (len - RootBits), RootBits);
                    // Zero marks an empty slot, since a filled one holds len << 16 with len at
                    // least 1. The offset is at least 256, so its negation is never 0.
                    if (table[root] == 0)
                    {
                        table[root] = -table.Count;
                        table.AddRange(new int[1 << subBits]);
                    }
                    int sub = -table[root];
                    int rest = len - RootBits;
                    for (int i = Reverse(bits & ((1 << rest) - 1), rest); i < 1 << subBits; i += 1 << rest)
                        table[sub + i] = entry;
                }
                code._table = table.ToArray();
                return code;
            }

            private static int Reverse(int value, int bits)
            {
                int result = 0;
                for (int i = 0; i < bits; i++)
                {
                    result = (result << 1) | (value & 1);
                    value >>= 1;
                }
                return result;
            }

            public int ReadSymbol(BitReader br)
            {
                if (_table == null)
                    return _single;
                // 15 bits cover the longest code; bits past the end of the data read as zero.
                int bits = br.PeekBits(MaxLength);
                int entry = _table[bits & ((1 << RootBits) - 1)];
                if (entry < 0)
                    entry = _table[-entry + ((bits >> RootBits) & _subMask)];
                br.Skip(entry >> 16);
                return entry & 0xFFFF;
            }
        }

        /// <summary>Reads the stream least significant bit first; past its end it reads zeros.</summary>
        private sealed class BitReader
        {
            private readonly byte[] _data;
            private readonly int _end;
            private readonly long _available;
            private int _position;
            private ulong _bits;
            private int _count;
            private long _consumed;

            public BitReader(byte[] data, int offset, int length)
            {
                _data = data;
                _position = offset;
                _end = offset + length;
                // Counted in bits and as a long, so it can be compared against _consumed.
                _available = 8L * length;
            }

            /// <summary>True once more bits were read than the stream holds.</summary>
            public bool Overrun
            {
                get { return _consumed > _available; }
            }

            public int PeekBits(int n)
            {
                while (_count < n)
                {
                    // Reading past the end yields zero bytes, and only Overrun reports it.
                    ulong b = _position < _end ? _data[_position] : 0UL;
                    _position++;
                    _bits |= b << _count;
                    _count += 8;
                }
                return (int)(_bits & ((1UL << n) - 1));
            }

            public void Skip(int n)
            {
                _bits >>= n;
                _count -= n;
                _consumed += n;
            }

            public int ReadBits(int n)
            {
                int value = PeekBits(n);
                Skip(n);
                return value;
            }
        }
    }
}

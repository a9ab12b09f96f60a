/*
 * Turns a list of full-canvas ARGB frames into a GIF89a byte array built in memory. Encode writes
 * the screen header and a looping application extension once, then handles each frame in turn. For
 * every frame, QuantizeFrame flattens partial alpha against a backdrop and maps the pixels to a
 * palette of at most 256 entries. The frame is then written as a graphic control block, an image
 * descriptor with its own local palette, and LZW-compressed indices, and the trailer ends the
 * stream. Palettes use the frame's exact colours when they fit and MedianCut otherwise, with a
 * transparent slot appended after them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace WebPSharp.Core.Imaging
{
    /// <summary>
    /// Writes GIF89a from already-composited, full-canvas frames, each quantized to its own palette.
    /// </summary>
    internal static class GifEncoder
    {
        #region fields

        /// <summary>
        /// When a frame has fully transparent pixels, one of these 256 slots is kept for the
        /// transparent index, leaving 255 for colours.
        /// </summary>
        private const int MaxPaletteSize = 256;

        // GIF block introducers / markers
        private static readonly byte ExtensionIntroducer = 0x21;
        private static readonly byte ImageSeparator = 0x2C;
        private static readonly byte Trailer = 0x3B;
        private static readonly byte GraphicControlLabel = 0xF9;
        private static readonly byte ApplicationLabel = 0xFF;

        // GCE disposal: 0 none, 1 leave in place, 2 restore background, 3 restore previous
        private const int DisposeToBackground = 2;

        // outside the 24-bit colour range, so it can't collide with a real colour
        private const uint TransparentMarker = 0x01000000u;

        #endregion

        /// <summary>
        /// Encodes the frames. Every frame is quantized and emitted with its own local palette.
        /// </summary>
        public static byte[] Encode(IList<Frame> frames, int width, int height, int loopCount, uint backdrop)
        {
            // Both null and an empty list are rejected, so the output always holds at least one
            // image.
            if (frames == null || frames.Count == 0) throw new ArgumentException("At least one frame is required.", "frames");

            using (MemoryStream output = new MemoryStream())
            {
                // The order is fixed: the screen header first, then the application extension,
                // which must come before the first image to set looping.
                WriteHeader(output, width, height);
                WriteNetscapeExtension(output, loopCount);

                foreach (Frame frame in frames)
                {
                    byte[] indices;
                    uint[] palette;
                    int transparentIndex;
                    // Frames are quantized independently, so the same colour can land at different
                    // indices, or shift slightly, from one frame to the next.
                    QuantizeFrame(frame.Pixels, backdrop, out indices, out palette, out transparentIndex);

                    WriteGraphicControlExtension(output, frame.DurationMs, transparentIndex);
                    WriteImageDescriptor(output, width, height, palette.Length);
                    WritePalette(output, palette);
                    WriteImageData(output, indices, palette.Length);
                }

                // The single trailer byte closes the stream after the last image's data.
                output.WriteByte(Trailer);
                return output.ToArray();
            }
        }

        private static void WriteHeader(Stream s, int width, int height)
        {
            const string signature = "GIF89a";
            foreach (char c in signature) s.WriteByte((byte)c);
            // Width and height go out as little-endian 16-bit values; WriteUInt16 keeps only the
            // low 16 bits.
            WriteUInt16(s, width);
            WriteUInt16(s, height);
            // In 0x70, bit 7 is clear (no global table) and bits 4 to 6 hold 7, which means 8 bits
            // per primary.
            s.WriteByte(0x70); // no global colour map, 8-bit colour resolution
            s.WriteByte(0);    // background index
            s.WriteByte(0);    // pixel aspect ratio
        }

        private static void WriteNetscapeExtension(Stream s, int loopCount)
        {
            // WebP: absent or zero means loop forever. GIF: 0 is also forever, so pass through,
            // clamped to the 16 bits the extension has room for.
            s.WriteByte(0x21);
            // 0xFF is the application-extension label, and 11 is the length of the identifier
            // block that follows.
            s.WriteByte(0xFF);
            s.WriteByte(11);
            const string id = "NETSCAPE2.0";
            foreach (char c in id) s.WriteByte((byte)c);
            // The data sub-block is 3 bytes: sub-block id 1 followed by the 16-bit loop count. The
            // zero written last terminates the extension. A loopCount of 70000 is written as
            // 65535, and -1 as 0.
            s.WriteByte(3);
            s.WriteByte(1);
            WriteUInt16(s, loopCount < 0 ? 0 : (loopCount > 65535 ? 65535 : loopCount));
            s.WriteByte(0);
        }

        private static void WriteGraphicControlExtension(Stream s, int durationMs, int transparentIndex)
        {
            // GIF times GCE delays in hundredths of a second (GIF89a, section 23); round to the nearest.
            int centiseconds = (durationMs + 5) / 10;

            s.WriteByte(0x21);
            s.WriteByte(0xF9);
            s.WriteByte(4);
            // Disposal method 2 in bits 2 to 4 gives 0x08, and bit 0 flags transparency, so a
            // frame with a transparent index writes 0x09.
            int packed = (DisposeToBackground << 2) | (transparentIndex >= 0 ? 1 : 0);
            s.WriteByte((byte)packed);
            // The delay computed above: 125 ms becomes 13 centiseconds, 14 ms becomes 1, and 4 ms
            // becomes 0.
            WriteUInt16(s, centiseconds);
            // With no transparent index, 0 is written and the cleared flag bit tells decoders to
            // ignore it.
            s.WriteByte((byte)(transparentIndex >= 0 ? transparentIndex : 0));
            s.WriteByte(0);
        }

        private static void WriteImageDescriptor(Stream s, int width, int height, int paletteSize)
        {
            s.WriteByte(0x2C);
            // Every frame sits at the origin with the full canvas size, because the frames arrive
            // already composited.
            WriteUInt16(s, 0);
            WriteUInt16(s, 0);
            WriteUInt16(s, width);
            WriteUInt16(s, height);
            // The low three bits hold bits-per-index minus one. A 5-entry palette gives BitsFor 3
            // and the byte 0x82, announcing 8 entries.
            s.WriteByte((byte)(0x80 | (BitsFor(paletteSize) - 1))); // local colour map, power-of-two size
        }

        private static void WritePalette(Stream s, uint[] palette)
        {
            // The table must hold exactly a power-of-two count of entries, so a 5-colour palette
            // is padded with three black entries to 8.
            int padded = 1 << BitsFor(palette.Length);
            for (int i = 0; i < padded; i++)
            {
                uint entry = i < palette.Length ? palette[i] : 0;
                // Entries are 0xRRGGBB; the shifts write red, green and blue in that order, and
                // the top byte is dropped.
                s.WriteByte((byte)(entry >> 16));
                s.WriteByte((byte)(entry >> 8));
                s.WriteByte((byte)entry);
            }
        }

        private static int BitsFor(int paletteSize)
        {
            // Starting at one bit makes two entries the smallest table, and the cap of 8 bits
            // means 1 or 2 entries give 1, 3 gives 2, and 256 gives 8.
            int bits = 1;
            while ((1 << bits) < paletteSize && bits < 8) bits++;
            return bits;
        }

        private static void WriteUInt16(Stream s, int value)
        {
            // GIF stores multi-byte integers little-endian, so the low byte goes first.
            s.WriteByte((byte)(value & 0xFF));
            s.WriteByte((byte)((value >> 8) & 0xFF));
        }

        #region quantization

        /// <summary>
        /// Flattens each pixel against the backdrop, builds a palette, and maps the frame onto it. A
        /// pixel with alpha of zero becomes the transparent index, which is what lets a decoder paint
        /// nothing there and expose what the frame disposal put underneath.
        /// </summary>
        private static void QuantizeFrame(uint[] pixels, uint backdrop, out byte[] indices, out uint[] palette, out int transparentIndex)
        {
            bool hasTransparency = false;
            // The occurrence count of each distinct flattened colour decides whether the colours
            // fit directly, and weights both the median-cut splits and the box averages.
            Dictionary<uint, int> counts = new Dictionary<uint, int>();
            uint[] flattened = new uint[pixels.Length];

            for (int i = 0; i < pixels.Length; i++)
            {
                uint pixel = pixels[i];
                int alpha = (int)(pixel >> 24);
                if (alpha == 0)
                {
                    hasTransparency = true;
                    // The marker lets the mapping pass below pick out transparent pixels without
                    // testing alpha again.
                    flattened[i] = TransparentMarker;
                    continue;
                }

                // Opaque pixels keep their RGB. Partially transparent ones are blended with the
                // backdrop, so the palette never holds translucent colours.
                uint color = alpha == 255 ? pixel & 0x00FFFFFFu : Composite(pixel, alpha, backdrop);
                flattened[i] = color;
                int existing;
                counts.TryGetValue(color, out existing);
                counts[color] = existing + 1;
            }

            // A frame with transparency and 300 distinct colours gets median-cut down to 255; with
            // 200 colours it keeps them all.
            int limit = hasTransparency ? MaxPaletteSize - 1 : MaxPaletteSize;
            PaletteMap map = counts.Count <= limit
                ? DirectPalette(counts)
                : MedianCut.Build(counts, limit);

            // The transparent slot is placed right after the colours, so a 10-colour palette gives
            // transparent index 10 and 11 entries in total.
            transparentIndex = hasTransparency ? map.Palette.Length : -1;
            int total = map.Palette.Length + (hasTransparency ? 1 : 0);
            // A single opaque colour with no transparency still gets a two-entry palette, with a
            // zero second entry.
            if (total < 2) total = 2; // GIF demands at least two entries

            palette = new uint[total];
            Array.Copy(map.Palette, palette, map.Palette.Length);

            indices = new byte[pixels.Length];
            for (int i = 0; i < flattened.Length; i++)
            {
                // IndexOf holds every key of counts in both palette paths, so each non-marker
                // flattened colour has an index.
                indices[i] = flattened[i] == TransparentMarker ? (byte)transparentIndex : (byte)map.IndexOf[flattened[i]];
            }
        }

        /// <summary>Flattens a straight-alpha pixel against a backdrop colour (0xRRGGBB).</summary>
        private static uint Composite(uint pixel, int alpha, uint backdrop)
        {
            uint srcR = (pixel >> 16) & 0xFF, srcG = (pixel >> 8) & 0xFF, srcB = pixel & 0xFF;
            int dstR = (int)(backdrop >> 16) & 0xFF, dstG = (int)(backdrop >> 8) & 0xFF, dstB = (int)backdrop & 0xFF;

            // The division truncates: red 200 at alpha 128 over a black backdrop gives 25600 / 255
            // = 100.
            int r = (int)(srcR * alpha + dstR * (255 - alpha)) / 255;
            int g = (int)(srcG * alpha + dstG * (255 - alpha)) / 255;
            int b = (int)(srcB * alpha + dstB * (255 - alpha)) / 255;
            return (uint)((r << 16) | (g << 8) | b);
        }

        /// <summary>When the frame already fits, use its own colours rather than averaging new ones.</summary>
        private static PaletteMap DirectPalette(Dictionary<uint, int> counts)
        {
            uint[] palette = new uint[counts.Count];
            Dictionary<uint, int> indexOf = new Dictionary<uint, int>(counts.Count);
            int i = 0;
            // The palette and the reverse map are filled in the same pass, so their indices agree
            // whatever order the dictionary enumerates in.
            foreach (uint color in counts.Keys)
            {
                palette[i] = color;
                indexOf[color] = i;
                i++;
            }
            return new PaletteMap { Palette = palette, IndexOf = indexOf };
        }

        #endregion

        #region image data (LZW)

        private static void WriteImageData(Stream s, byte[] indices, int paletteSize)
        {
            // Palette size sets the LZW root size: 2 entries give BitsFor 1, which is raised to 2,
            // and 256 entries give 8.
            int minCodeSize = BitsFor(paletteSize);
            if (minCodeSize < 2) minCodeSize = 2; // GIF's floor, regardless of palette size
            s.WriteByte((byte)minCodeSize);
            LzwCompress(indices, minCodeSize, s);
            s.WriteByte(0); // block terminator
        }

        /// <summary>
        /// GIF LZW. Codes are packed least-significant-bit first into sub-blocks of at most 255 bytes.
        /// </summary>
        private static void LzwCompress(byte[] indices, int minCodeSize, Stream output)
        {
            // With a minimum code size of 8, the clear code is 256, the end code is 257, the first
            // free code is 258, and codes start at 9 bits.
            int clearCode = 1 << minCodeSize;
            int endCode = clearCode + 1;
            int nextCode = endCode + 1;
            int codeSize = minCodeSize + 1;

            // Keys pack the prefix code above the 8-bit symbol. Prefixes stay below 4096, so each
            // pair has a unique key.
            Dictionary<int, int> table = new Dictionary<int, int>();
            SubBlockBitWriter writer = new SubBlockBitWriter(output);
            // A leading clear code starts the decoder's table in the same state as this one.
            writer.Write(clearCode, codeSize);

            // Empty input still produces a valid stream: a clear code followed by an end code.
            if (indices.Length == 0)
            {
                writer.Write(endCode, codeSize);
                writer.Flush();
                return;
            }

            int prefix = indices[0];
            for (int i = 1; i < indices.Length; i++)
            {
                int symbol = indices[i];
                int key = (prefix << 8) | symbol;
                int code;
                // When the prefix plus this symbol is already in the table, the match grows and
                // nothing is emitted yet.
                if (table.TryGetValue(key, out code))
                {
                    prefix = code;
                    continue;
                }

                // The longest match is emitted at the current width before the new string is given
                // the next code.
                writer.Write(prefix, codeSize);
                table[key] = nextCode++;

                // Code 4096 would need 13 bits. The clear is written at the current width, and
                // then width and next code return to their starting values.
                if (nextCode == 4096)
                {
                    // table full: a clear code restarts it, which both decoders must agree on
                    writer.Write(clearCode, codeSize);
                    table.Clear();
                    nextCode = endCode + 1;
                    codeSize = minCodeSize + 1;
                }
                else if (nextCode > (1 << codeSize) && codeSize < 12)
                {
                    codeSize++;
                }

                // The unmatched symbol starts the next string.
                prefix = symbol;
            }

            // The pending prefix is always non-empty here, so it is written before the end code.
            writer.Write(prefix, codeSize);
            writer.Write(endCode, codeSize);
            writer.Flush();
        }

        /// <summary>Packs variable-width codes into GIF's 255-byte sub-blocks.</summary>
        private sealed class SubBlockBitWriter
        {
            private readonly Stream _output;
            private readonly byte[] _block = new byte[255];
            private int _blockLength;
            private int _accumulator;
            private int _bitCount;

            public SubBlockBitWriter(Stream output)
            {
                _output = output;
            }

            public void Write(int code, int codeSize)
            {
                // Codes are packed least-significant-bit first. At most 7 bits remain from before,
                // so a 12-bit code still fits in the int.
                _accumulator |= code << _bitCount;
                _bitCount += codeSize;
                while (_bitCount >= 8)
                {
                    AppendByte((byte)(_accumulator & 0xFF));
                    _accumulator >>= 8;
                    _bitCount -= 8;
                }
            }

            public void Flush()
            {
                // A partial final byte is padded with zero high bits.
                if (_bitCount > 0)
                {
                    AppendByte((byte)(_accumulator & 0xFF));
                    _accumulator = 0;
                    _bitCount = 0;
                }
                FlushBlock();
            }

            private void AppendByte(byte value)
            {
                // When 255 bytes have gathered, they are sent out at once as a full sub-block.
                _block[_blockLength++] = value;
                if (_blockLength == _block.Length) FlushBlock();
            }

            private void FlushBlock()
            {
                if (_blockLength == 0) return;
                // Each sub-block is its length byte followed by that many data bytes; empty blocks
                // are never written.
                _output.WriteByte((byte)_blockLength);
                _output.Write(_block, 0, _blockLength);
                _blockLength = 0;
            }
        }

        #endregion

        #region nested types

        /// <summary>One decoded frame, ready for re-encoding.</summary>
        public sealed class Frame
        {
            /// <summary>
            /// The caller supplies packed ARGB with alpha in the top byte, one entry per canvas
            /// pixel, because the image descriptor always spans the full canvas.
            /// </summary>
            public uint[] Pixels;
            public int DurationMs;
        }

        #endregion
    }

    /// <summary>A palette and the reverse map from colour to index.</summary>
    internal sealed class PaletteMap
    {
        public uint[] Palette;
        public Dictionary<uint, int> IndexOf;
    }

    /// <summary>
    /// Median-cut colour quantization: repeatedly take the box of colours spanning the widest channel
    /// and split it at the median, until there are as many boxes as requested colours.
    /// </summary>
    internal static class MedianCut
    {
        /// <summary>
        /// A box holds a subset of the frame's distinct colours and shares the frame-wide Counts
        /// dictionary for weighting.
        /// </summary>
        private sealed class Box
        {
            public List<uint> Colours;
            public Dictionary<uint, int> Counts;
            private int _minR, _maxR, _minG, _maxG, _minB, _maxB;

            public void ComputeBounds()
            {
                // The bounds start inverted so the first colour sets them; an empty box keeps min
                // above max.
                _minR = _minG = _minB = 255;
                _maxR = _maxG = _maxB = 0;
                foreach (uint pixel in Colours)
                {
                    int r = (int)(pixel >> 16) & 0xFF, g = (int)(pixel >> 8) & 0xFF, b = (int)pixel & 0xFF;
                    if (r < _minR) _minR = r;
                    if (r > _maxR) _maxR = r;
                    if (g < _minG) _minG = g;
                    if (g > _maxG) _maxG = g;
                    if (b < _minB) _minB = b;
                    if (b > _maxB) _maxB = b;
                }
            }

            public int LongestAxisLength
            {
                get
                {
                    int rSpan = _maxR - _minR, gSpan = _maxG - _minG, bSpan = _maxB - _minB;
                    // Ties favour red, then green, matching the channel choice in
                    // LongestAxisShift.
                    if (rSpan >= gSpan && rSpan >= bSpan) return rSpan;
                    if (gSpan >= bSpan) return gSpan;
                    return bSpan;
                }
            }

            /// <summary>Which channel the box spans most widely, by its shift within the packed colour.</summary>
            public int LongestAxisShift
            {
                get
                {
                    int rSpan = _maxR - _minR, gSpan = _maxG - _minG, bSpan = _maxB - _minB;
                    if (rSpan >= gSpan && rSpan >= bSpan) return 16;
                    if (gSpan >= bSpan) return 8;
                    return 0;
                }
            }

            /// <summary>
            /// The average is weighted by pixel count and truncated: 3 pixels of red 10 and 1 of
            /// red 20 give 50 / 4 = 12.
            /// </summary>
            public uint Average()
            {
                long r = 0, g = 0, b = 0, weight = 0;
                foreach (uint pixel in Colours)
                {
                    int count = Counts[pixel];
                    r += ((pixel >> 16) & 0xFF) * count;
                    g += ((pixel >> 8) & 0xFF) * count;
                    b += (pixel & 0xFF) * count;
                    weight += count;
                }
                // This guards an empty box against division by zero.
                if (weight == 0) return 0;
                return ((uint)(r / weight) << 16) | ((uint)(g / weight) << 8) | (uint)(b / weight);
            }
        }

        public static PaletteMap Build(Dictionary<uint, int> counts, int maxColours)
        {
            // A request below one colour is raised to one.
            if (maxColours < 1) maxColours = 1;

            Box root = new Box { Colours = new List<uint>(counts.Keys), Counts = counts };
            root.ComputeBounds();

            List<Box> boxes = new List<Box> { root };

            // Each round splits the box with the widest channel span among those holding at least
            // two colours.
            while (boxes.Count < maxColours)
            {
                Box splitTarget = null;
                int widest = -1;
                foreach (Box box in boxes)
                {
                    if (box.Colours.Count < 2) continue;
                    int span = box.LongestAxisLength;
                    // The strict comparison means the earliest box wins a tie in span.
                    if (span > widest) { widest = span; splitTarget = box; }
                }
                if (splitTarget == null) break; // every box is down to one colour

                Box half = Split(splitTarget);
                if (half == null) break;
                boxes.Add(half);
            }

            uint[] palette = new uint[boxes.Count];
            Dictionary<uint, int> indexOf = new Dictionary<uint, int>(counts.Count);
            for (int i = 0; i < boxes.Count; i++)
            {
                palette[i] = boxes[i].Average();
                // Colours map to the box that ends up holding them, so every key of counts gets an
                // index.
                foreach (uint colour in boxes[i].Colours) indexOf[colour] = i;
            }

            return new PaletteMap { Palette = palette, IndexOf = indexOf };
        }

        /// <summary>
        /// Splits at the point that halves the pixel population rather than the midpoint of the range,
        /// which keeps heavily used colours from being starved of palette slots.
        /// </summary>
        private static Box Split(Box box)
        {
            int shift = box.LongestAxisShift;
            // Only the chosen channel is compared; colours equal on it end up in no guaranteed
            // order.
            box.Colours.Sort(delegate (uint a, uint b)
            {
                int ca = (int)(a >> shift) & 0xFF, cb = (int)(b >> shift) & 0xFF;
                return ca.CompareTo(cb);
            });

            long total = 0;
            foreach (uint colour in box.Colours) total += box.Counts[colour];

            long running = 0;
            int split = 0;
            // The split falls after the first colour at which the running count reaches half.
            // Counts 5, 1, 1, 1 give total 8, and 5 × 2 ≥ 8 at i = 0, so the heavy colour stands
            // alone.
            for (int i = 0; i < box.Colours.Count - 1; i++)
            {
                running += box.Counts[box.Colours[i]];
                if (running * 2 >= total) { split = i + 1; break; }
            }
            // When the half-way point is never reached before the last colour, the count is
            // halved. Counts 1, 1, 10 leave split 0, so 3 / 2 = 1.
            if (split <= 0 || split >= box.Colours.Count) split = box.Colours.Count / 2;
            // Split is only zero for a box of fewer than two colours, which Build never passes
            // here.
            if (split <= 0) return null;

            // The upper part takes the tail of the sorted list and the original keeps the head;
            // bounds are recomputed for both so the next round compares fresh spans.
            Box upper = new Box { Colours = box.Colours.GetRange(split, box.Colours.Count - split), Counts = box.Counts };
            box.Colours.RemoveRange(split, box.Colours.Count - split);
            box.ComputeBounds();
            upper.ComputeBounds();
            return upper;
        }
    }
}

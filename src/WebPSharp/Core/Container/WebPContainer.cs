/*
 * Checks the 12-byte RIFF/WEBP header of a byte array and walks its top-level chunks once. For
 * each image and metadata chunk it records the payload offset and length in a WebPFile instead of
 * copying the bytes, and it keeps the array itself on the result so payloads can be sliced later.
 * VP8X and ANIM payloads are decoded into small header objects. Each ANMF chunk becomes a frame
 * built by walking the chunks nested inside it. Parsing throws unless the result holds image data
 * or is animated.
 */
using System;
using System.Collections.Generic;

namespace WebPSharp.Core.Container
{
    /// <summary>
    /// Reads WebP RIFF containers. The codec chunks are carried as opaque payloads; this class only
    /// records where they and the ancillary chunks (ALPH, ICCP, EXIF, XMP) sit in the file.
    /// </summary>
    internal static class WebPContainer
    {
        /// <summary>
        /// Parses a whole file. Throws on anything that is not a recognisable WebP bitstream.
        /// </summary>
        public static WebPFile Parse(byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            // Twelve bytes is the smallest input that holds the RIFF tag, the 32-bit size and the
            // WEBP form type checked below.
            if (data.Length < 12) throw new InvalidOperationException("Not a WebP file: shorter than a RIFF header.");
            if (RiffReader.ReadTag(data, 0) != "RIFF")
                throw new InvalidOperationException("Not a WebP file: missing RIFF signature.");
            if (RiffReader.ReadTag(data, 8) != "WEBP")
                throw new InvalidOperationException("Not a WebP file: RIFF form type is not WEBP.");

            // The RIFF size counts the bytes after its own field, so adding 8 gives the file end,
            // and the long sum cannot overflow. A declared 1000 with a 600-byte array gives end
            // 600, while a declared 90 with the same array gives end 98 and the trailing bytes are
            // ignored.
            int end = (int)Math.Min(RiffReader.ReadUInt32(data, 4) + 8L, data.Length);
            WebPFile file = new WebPFile();
            file.Data = data;

            // Only top-level chunks between the header and end are visited here; unknown tags fall
            // through the switch and are skipped.
            foreach (RiffChunk chunk in RiffReader.ReadChunks(data, 12, end))
            {
                switch (chunk.Tag)
                {
                    // A repeated VP8X, ANIM, ICCP or EXIF chunk replaces the earlier one, while
                    // for ALPH, VP8, VP8L and XMP the negative-offset test keeps the first
                    // occurrence.
                    case "VP8X":
                        file.Extended = ParseVp8x(data, chunk);
                        break;
                    case "ALPH":
                        if (file.AlphaOffset < 0) { file.AlphaOffset = chunk.Offset; file.AlphaLength = chunk.Length; }
                        break;
                    case "VP8 ":
                        if (file.Vp8Offset < 0) { file.Vp8Offset = chunk.Offset; file.Vp8Length = chunk.Length; }
                        break;
                    case "VP8L":
                        if (file.Vp8LOffset < 0) { file.Vp8LOffset = chunk.Offset; file.Vp8LLength = chunk.Length; }
                        break;
                    case "ANIM":
                        file.Animation = ParseAnim(data, chunk);
                        break;
                    case "ANMF":
                        // The list is created on the first ANMF, so Frames stays null when there
                        // are none, and frames are appended in file order.
                        if (file.Frames == null) file.Frames = new List<WebPFrameData>();
                        file.Frames.Add(ParseFrame(data, chunk));
                        break;
                    case "ICCP":
                        file.IccOffset = chunk.Offset; file.IccLength = chunk.Length;
                        break;
                    case "EXIF":
                        file.ExifOffset = chunk.Offset; file.ExifLength = chunk.Length;
                        break;
                    case "XMP ":
                    case "XMP\0": // same payload, just with a trailing NUL in its tag
                        if (file.XmpOffset < 0) { file.XmpOffset = chunk.Offset; file.XmpLength = chunk.Length; }
                        break;
                }
            }

            // An animation passes without any top-level VP8 or VP8L chunk, because its image data
            // sits inside the ANMF frames.
            if (!file.HasImage && !file.IsAnimated)
                throw new InvalidOperationException("WebP file contains no VP8 or VP8L image data.");
            return file;
        }

        #region chunk parsing

        private static WebPAnimationHeader ParseAnim(byte[] data, RiffChunk chunk)
        {
            // Six bytes cover the 4-byte background colour and the 2-byte loop count; any further
            // bytes are ignored.
            if (chunk.Length < 6) throw new InvalidOperationException("ANIM chunk is too short.");
            // The loop count is read little-endian, so bytes 0x02 0x01 give 258.
            return new WebPAnimationHeader
            {
                BackgroundColor = RiffReader.ReadUInt32(data, chunk.Offset),
                LoopCount = data[chunk.Offset + 4] | (data[chunk.Offset + 5] << 8),
            };
        }

        private static WebPFrameData ParseFrame(byte[] data, RiffChunk chunk)
        {
            // The frame header is 16 bytes: five 24-bit fields (X, Y, width, height, duration)
            // followed by a flags byte at offset 15.
            if (chunk.Length < 16) throw new InvalidOperationException("ANMF chunk is too short.");

            int p = chunk.Offset;
            byte flags = data[p + 15];

            WebPFrameData frame = new WebPFrameData();
            // A stored X of 5 places the frame at pixel 10, so offsets are always even; a stored
            // width of 99 means 100 pixels.
            frame.X = RiffReader.ReadUInt24(data, p) * 2;         // stored halved
            frame.Y = RiffReader.ReadUInt24(data, p + 3) * 2;
            frame.Width = RiffReader.ReadUInt24(data, p + 6) + 1; // stored minus one
            frame.Height = RiffReader.ReadUInt24(data, p + 9) + 1;
            frame.DurationMs = RiffReader.ReadUInt24(data, p + 12);
            frame.DisposeToBackground = (flags & 0x01) != 0;
            // Flags 0x03 give DisposeToBackground true and Blend false; flags 0x00 give false and
            // true.
            frame.Blend = (flags & 0x02) == 0; // the bit means "do not blend"

            // Nested chunks start after the 16-byte header and end with this ANMF payload. The
            // first ALPH, VP8 and VP8L each win, and other tags are skipped.
            foreach (RiffChunk inner in RiffReader.ReadChunks(data, p + 16, p + chunk.Length))
            {
                switch (inner.Tag)
                {
                    case "ALPH":
                        if (frame.AlphaOffset < 0) { frame.AlphaOffset = inner.Offset; frame.AlphaLength = inner.Length; }
                        break;
                    case "VP8 ":
                        if (frame.Vp8Offset < 0) { frame.Vp8Offset = inner.Offset; frame.Vp8Length = inner.Length; }
                        break;
                    case "VP8L":
                        if (frame.Vp8LOffset < 0) { frame.Vp8LOffset = inner.Offset; frame.Vp8LLength = inner.Length; }
                        break;
                }
            }

            // A frame without VP8 or VP8L data fails the whole parse rather than being dropped.
            if (!frame.HasImage) throw new InvalidOperationException("ANMF frame contains no image data.");
            return frame;
        }

        private static Vp8xHeader ParseVp8x(byte[] data, RiffChunk chunk)
        {
            // The layout is a flags byte, three skipped bytes, then 24-bit canvas width and
            // height, each stored minus one, so a stored 0x0003FF means 1024.
            if (chunk.Length < 10) throw new InvalidOperationException("VP8X chunk is too short.");
            byte flags = data[chunk.Offset];
            return new Vp8xHeader
            {
                HasIcc = (flags & 0x20) != 0,
                HasAlpha = (flags & 0x10) != 0,
                HasExif = (flags & 0x08) != 0,
                HasXmp = (flags & 0x04) != 0,
                HasAnimation = (flags & 0x02) != 0,
                CanvasWidth = RiffReader.ReadUInt24(data, chunk.Offset + 4) + 1,
                CanvasHeight = RiffReader.ReadUInt24(data, chunk.Offset + 7) + 1,
            };
        }

        #endregion
    }
}

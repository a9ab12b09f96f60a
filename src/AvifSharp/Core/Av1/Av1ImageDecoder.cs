using System;
using HeifSharp.Core.Container;
using AvifFile = HeifSharp.Core.Container.HeifFile;
using AvifItem = HeifSharp.Core.Container.HeifItem;

namespace AvifSharp.Core.Av1 {
    /// <summary>
    /// Decodes an AVIF file's primary image through the pure-C# AV1 decoder.
    /// </summary>
    internal static class Av1ImageDecoder {
        /// <summary>
        /// Receives the primary item's decoded planes before conversion, so two pipelines can be
        /// compared on the same coded frame.
        /// </summary>
        /// <remarks>
        /// The probe only observes; decoding is the same whether or not it is installed.
        /// </remarks>
        internal static Action<YuvFrame> FrameProbe;

        /// <summary>Ticks spent converting the frame to pixels, filled by each <see cref="Decode"/>.</summary>
        internal static long ColourTicks;

        public static AvifImage Decode(AvifFile file, AvifItem primary, AvifImageInfo info) {
            if (primary == null) {
                throw new AvifFormatException("The file declares no image item to present.");
            }

            // A grid is decoded tile by tile into one frame; the probe sees the frame before alpha
            // is decoded.
            YuvFrame frame = primary.IsGrid ? DecodeGrid(file, primary, info) : DecodeItem(file, primary);
            if (FrameProbe != null) {
                FrameProbe(frame);
            }

            YuvFrame alpha = null;
            AvifItem alphaItem = file.FindAlphaItem(primary);
            if (alphaItem != null) {
                alpha = alphaItem.IsGrid ? DecodeGrid(file, alphaItem, info) : DecodeItem(file, alphaItem);
            }

            long mark = System.Diagnostics.Stopwatch.GetTimestamp();
            uint[] pixels = YuvConverter.ToArgb(frame, alpha, info);
            ColourTicks = System.Diagnostics.Stopwatch.GetTimestamp() - mark;

            int width = frame.Width;
            int height = frame.Height;

            // When the declared image size differs from the decoded frame and fits inside it, the
            // pixels are cropped to it.
            if (info.Width > 0 && info.Height > 0) {
                if (info.Width != width || info.Height != height) {
                    // 'ispe' gives the size before any rotation, so it is compared with the frame
                    // as coded.
                    int refWidth = info.Width;
                    int refHeight = info.Height;
                    // A declared size bigger than the frame in either direction leaves the pixels
                    // uncropped.
                    if (refWidth <= width && refHeight <= height) {
                        pixels = Crop(pixels, width, height, refWidth, refHeight);
                        width = refWidth;
                        height = refHeight;
                    }
                }
            }

            return new AvifImage(width, height, pixels);
        }

        private static YuvFrame DecodeItem(AvifFile file, AvifItem item) {
            Av1CodecConfiguration config = item.FindProperty<Av1CodecConfiguration>();
            if (config == null) {
                throw new AvifFormatException("Item #" + item.Id + " has no 'av1C' configuration.");
            }

            byte[] data = file.GetItemData(item);
            SequenceHeader sequence = AvifDecoder.ResolveSequenceHeader(config, data);
            return Av1FrameDecoder.Decode(data, sequence);
        }

        private static YuvFrame DecodeGrid(AvifFile file, AvifItem item, AvifImageInfo info) {
            GridDescriptor grid = GridDescriptor.Parse(file.GetItemData(item));
            System.Collections.Generic.IList<AvifItem> inputs = file.FindDerivationInputs(item);

            int tileCount = grid.Rows * grid.Columns;
            // Extra inputs beyond rows times columns are ignored.
            if (inputs.Count < tileCount) {
                throw new AvifFormatException("A 'grid' item needs " + tileCount + " tiles but names only " + inputs.Count + ".");
            }

            YuvFrame first = DecodeItem(file, inputs[0]);
            // Every tile is placed at a multiple of the first tile's size, so all tiles are taken
            // to share it.
            YuvFrame combined = YuvFrame.Like(first, grid.Columns * first.Width, grid.Rows * first.Height);

            for (int i = 0; i < tileCount; i++) {
                YuvFrame tile = i == 0 ? first : DecodeItem(file, inputs[i]);
                int column = i % grid.Columns;
                int row = i / grid.Columns;
                combined.Blit(tile, column * first.Width, row * first.Height);
            }

            // The grid's output size trims the padding of the last row and column of tiles.
            return combined.Crop(grid.OutputWidth, grid.OutputHeight);
        }

        private static uint[] Crop(uint[] pixels, int width, int height, int newWidth, int newHeight) {
            uint[] cropped = new uint[newWidth * newHeight];
            for (int row = 0; row < newHeight; row++) {
                // Keeps the top-left corner: each row copies the first newWidth pixels of its
                // source row.
                Array.Copy(pixels, row * width, cropped, row * newWidth, newWidth);
            }
            return cropped;
        }
    }
}

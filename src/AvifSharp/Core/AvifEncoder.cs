/*
 * Encodes a GDI+ bitmap into AVIF bytes. Pixels are converted to padded YUV planes and coded as
 * one AV1 frame by the tile encoder. The loop-filter level and CDEF strengths are then chosen by
 * trial against the reconstruction before the final frame is written. A second, monochrome
 * codestream is made from the alpha channel when any pixel is not fully opaque, and AvifWriter
 * packs both streams with Exif and XMP. Encoder speed, the tile encoder's block state, the phase
 * timers and the override knobs are all process-wide statics, so every public encode runs under
 * one lock.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

using AvifSharp.Core.Av1;
using AvifSharp.Core.Metadata;
using AvifSharp.Core.Writing;

namespace AvifSharp.Core
{
    public static class AvifEncoder
    {
        private static int MaxFilterTrialsAtOnce;
        /// <summary>
        /// Serialises encodes, since each one swaps the process-wide Av1TileEncoder.Speed and
        /// resets the shared timing counters.
        /// </summary>
        private static readonly object EffortGate = new object();

        /// <summary>Wall-clock milliseconds per phase, accumulated per encode so a
        /// profile shows which one dominates for the virtual speed levels.</summary>
        public static long TileMs, LoopFilterMs, CdefMs, ToPlanesMs, WriteFrameMs;
        /// <summary>Number of times the codestream pipeline ran for one encode.</summary>
        public static long CodeStreamCalls;

        /// <summary>
        /// Per-thread scratch frame for loop-filter trials. It survives across candidates and
        /// across encodes, and is replaced only when its width, height or plane count differs from
        /// the reconstruction.
        /// </summary>
        [ThreadStatic] private static YuvFrame _filterTrialFrame;

        /// <summary>
        /// Per-thread scratch frame for TrialError, kept and replaced under the same size check.
        /// </summary>
        [ThreadStatic] private static YuvFrame _trialFrame;

        /// <summary>0 = one thread per processor, 1 = single-threaded,
        /// N = at most N worker threads.</summary>
        public static int TileThreads;

        /// <summary>
        /// A value of 0 or more replaces the chosen loop-filter level in the written frame after
        /// the trials have run; -1 leaves the trial result in place.
        /// </summary>
        internal static int OverrideLoopFilter = -1;
        /// <summary>
        /// A value of 0 or more becomes the primary CDEF strength for both luma and chroma, with
        /// both secondaries forced to 0; -1 keeps the trial results.
        /// </summary>
        internal static int OverrideCdef = -1;

        /// <summary>
        /// Writes a lossless encoding, since quality 100 maps to quantizer 0.
        /// </summary>
        public static void Encode(Bitmap image, string path)
        {
            Encode(image, path, 100);
        }

        /// <summary>
        /// The whole encoding is built in memory before the file write is called, so an exception
        /// while encoding leaves the path untouched.
        /// </summary>
        public static void Encode(Bitmap image, string path, int quality)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            Evvevia.Win32.Filesystem.File.WriteAllBytes(path, Encode(image, quality));
        }

        public static byte[] Encode(Bitmap image)
        {
            return Encode(image, 100);
        }

        /// <summary>
        /// Uses rotation 0, mirror axis -1 and full effort.
        /// </summary>
        public static byte[] Encode(Bitmap image, int quality)
        {
            return Encode(image, quality, 0, -1);
        }

        public static byte[] Encode(Bitmap image, int quality, AvifEffort effort)
        {
            return Encode(image, quality, 0, -1, effort);
        }

        public static byte[] Encode(Bitmap image, int quality, int rotation, int mirrorAxis)
        {
            return Encode(image, quality, rotation, mirrorAxis, AvifEffort.Full);
        }

        /// <summary>
        /// <paramref name="quality"/> is 0..100 like JPEG's scale. At 100 the
        /// codestream is coded losslessly (base quantizer 0); below that quality
        /// maps onto higher AV1 quantizer indices, up to 251 at quality 0.
        /// </summary>
        public static byte[] Encode(Bitmap image, int quality, int rotation, int mirrorAxis, AvifEffort effort)
        {
            // The lock covers the whole encode because Speed is read by the tile encoder and by
            // the filter choosers throughout, and because CodeStream reads
            // Av1TileEncoder.LastState right after encoding. The finally restores the previous
            // speed even when encoding throws.
            lock (EffortGate)
            {
                int previous = Av1TileEncoder.Speed;
                // The effort value is used directly as the speed level. ChooseLoopFilterLevel,
                // ChooseCdefStrengths and CdefRegionStride trim their trials at speed 4 and above,
                // and again at 7 and above.
                Av1TileEncoder.Speed = (int)effort;
                try
                {
                    return EncodeCore(image, quality, rotation, mirrorAxis);
                }
                finally
                {
                    Av1TileEncoder.Speed = previous;
                }
            }
        }

        /// <summary>
        /// Shared by all overloads, so the null check is repeated here for callers that skip the
        /// path overload.
        /// </summary>
        private static byte[] EncodeCore(Bitmap image, int quality, int rotation, int mirrorAxis)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            // Counters restart per encode but not between the colour and alpha streams. With
            // transparency they hold the sum of both, and CodeStreamCalls ends at 2.
            TileMs = LoopFilterMs = CdefMs = ToPlanesMs = WriteFrameMs = CodeStreamCalls = 0;
            int quantizerIndex = QuantizerIndexFor(quality);
            // Chroma is subsampled only for lossy coding; at quantizer 0 the planes stay full
            // resolution, so lossless coding keeps every chroma sample.
            Av1HeaderWriter.Settings settings = new Av1HeaderWriter.Settings
            {
                Width = image.Width,
                Height = image.Height,
                BitDepth = 8,
                BaseQIndex = quantizerIndex,
                Subsampled = quantizerIndex != 0
            };

            byte[] codeStream = CodeStream(settings, image, false);

            // The alpha stream is built only when some pixel has alpha below 255. It reuses the
            // colour settings, which CodeStream turns monochrome and unsubsampled.
            byte[] alphaCodeStream = HasTransparency(image)
                ? CodeStream(settings, image, true)
                : null;

            // The same property array feeds both the Exif and the XMP extraction.
            PropertyItem[] properties = image.PropertyItems;
            byte[] exif = ExifWriter.Write(properties);
            byte[] xmp = ExifWriter.ExtractXmp(properties);

            // The colour stream's config record follows the subsampling choice, while the alpha
            // stream gets its own record built with subsampling off.
            return AvifWriter.Write(image.Width, image.Height, 8,
                AvifWriter.BuildConfigRecord(8, settings.Subsampled, false),
                codeStream, exif, xmp, rotation, mirrorAxis,
                settings.Subsampled ? 6 : 0, settings.Subsampled,
                alphaCodeStream, AvifWriter.BuildConfigRecord(8, false, true));
        }

        /// <summary>
        /// Picks the loop-filter level by trial. Lossless frames skip the filter
        /// entirely; they apply no deblocking at all.
        /// Each candidate filters a throwaway copy, so after this call the reference
        /// frame still holds the unfiltered reconstruction that CDEF reads from.
        /// </summary>
        private static int ChooseLoopFilterLevel(FrameHeader header, YuvFrame source, YuvFrame reconstruction, Av1FrameState state)
        {
            // Returns 0 without any trials for lossless frames, or when the tile encoder left no
            // block state, since the filter needs per-block data.
            if (header.Quantization.BaseQIdx == 0 || state == null)
            {
                return 0;
            }

            // Higher speed levels try fewer levels: 4 candidates at speed 7 and above, 7 from
            // speed 4, otherwise 9. Every set starts at 0, so the unfiltered result is always
            // measured.
            int[] candidates = Av1TileEncoder.Speed >= 7 ? new[] { 0, 8, 16, 32 } :
                Av1TileEncoder.Speed >= 4 ? new[] { 0, 4, 8, 16, 24, 40, 63 } :
                new[] { 0, 4, 8, 12, 16, 24, 32, 48, 63 };
            // At most four workers; with one processor the candidates run serially.
            int processors = Math.Min(Environment.ProcessorCount, 4);
            long[] errors = new long[candidates.Length];
            // Serial path: one throwaway clone is refilled for every candidate.
            if (processors < 2 || candidates.Length < 2)
            {
                YuvFrame trialFrame = CloneFrame(reconstruction);
                for (int index = 0; index < candidates.Length; index++)
                {
                    errors[index] = FilterTrialError(header, source, reconstruction, state, trialFrame, candidates[index]);
                }
            }
            else
            {
                // One trial frame per worker thread, not per candidate.
                Evvevia.Parallel.For(0, candidates.Length, new Evvevia.ParallelOptions { MaxDegreeOfParallelism = processors }, index =>
                {
                    // The thread-static frame may still hold one left by an earlier encode, so it
                    // is checked against the current geometry before reuse.
                    YuvFrame trialFrame = _filterTrialFrame;
                    if (trialFrame == null || trialFrame.Width != reconstruction.Width ||
                        trialFrame.Height != reconstruction.Height || trialFrame.PlaneCount != reconstruction.PlaneCount)
                    {
                        trialFrame = CloneFrame(reconstruction);
                        _filterTrialFrame = trialFrame;
                    }

                    // Each index writes only its own slot of errors, so the array needs no
                    // locking.
                    errors[index] = FilterTrialError(header, source, reconstruction, state, trialFrame, candidates[index]);
                });
            }

            // Strict less-than keeps the earlier, lower candidate on ties. For example, errors
            // {900, 850, 850, 870} over levels {0, 4, 8, 12} pick 4.
            int best = 0;
            long bestError = long.MaxValue;
            for (int index = 0; index < candidates.Length; index++)
            {
                if (errors[index] < bestError)
                {
                    bestError = errors[index];
                    best = candidates[index];
                }
            }

            // Levels 0 and 1 are left at zero on return. ChooseCdefStrengths sets them from
            // settings.LoopFilterLevel only for its own deblocking pass, and CodeStream stores the
            // returned level in the settings for the written frame.
            header.LoopFilter.Level[0] = 0;
            header.LoopFilter.Level[1] = 0;
            return best;
        }

        private static int CdefRegionStride
        {
            // Passed to CdefFilter.TrialErrors as the region stride; the fast levels use the wider
            // value, 6.
            get { return Av1TileEncoder.Speed >= 7 ? 6 : 4; }
        }

        /// <summary>
        /// Deblocks a fresh copy of the reconstruction at the given level and returns its squared
        /// error against the source; level 0 measures the unfiltered reconstruction.
        /// </summary>
        private static long FilterTrialError(FrameHeader header, YuvFrame source, YuvFrame reconstruction, Av1FrameState state, YuvFrame trial, int level)
        {
            // Refill the throwaway in place rather than reallocating it per candidate.
            CopyInto(reconstruction, trial);
            if (level != 0)
            {
                // Luma uses the level for both of its arguments and chroma half of it, matching
                // what ChooseCdefStrengths writes into header levels 2 and 3; level 24 gives
                // chroma 12.
                LoopFilter.Apply(trial, header, state, level, level, level / 2, level / 2);
            }

            return SquaredError(source, trial);
        }

        /// <summary>
        /// Picks the CDEF strengths by trial, the same way the loop-filter level is
        /// chosen: by squared error on a filtered copy.
        /// </summary>
        private static void ChooseCdefStrengths(FrameHeader header, YuvFrame source, YuvFrame reconstruction, Av1FrameState blocks, Av1HeaderWriter.Settings settings)
        {
            // Lossless frames and frames without block state return without touching the header or
            // the settings' CDEF fields.
            if (header.Quantization.BaseQIdx == 0 || blocks == null)
            {
                return;
            }

            // The fast levels trial fewer strengths and evaluate each on a sparser
            // region, since those costs scale with the picture's area.
            int[] primaries = Av1TileEncoder.Speed >= 7 ? new[] { 0, 4, 15 } :
                Av1TileEncoder.Speed >= 4 ? new[] { 0, 2, 4, 8, 15 } :
                new[] { 0, 1, 2, 3, 4, 6, 8, 12, 15 };
            // Secondary candidates are {0, 2} at speed 7 and above, else {0, 1, 2, 4}.
            int[] secondaries = Av1TileEncoder.Speed >= 7 ? new[] { 0, 2 } : new[] { 0, 1, 2, 4 };
            // CDEF runs after the deblocking filter, so it must be judged on a frame as
            // filtered as the decoder will have.
            YuvFrame trialFrame = CloneFrame(reconstruction);
            // At level 0 no deblocking is applied, so the trial copy equals the reconstruction.
            if (settings.LoopFilterLevel != 0)
            {
                header.LoopFilter.Level[0] = settings.LoopFilterLevel;
                header.LoopFilter.Level[1] = settings.LoopFilterLevel;
                header.LoopFilter.Level[2] = settings.LoopFilterLevel / 2;
                header.LoopFilter.Level[3] = settings.LoopFilterLevel / 2;
                LoopFilter.Apply(trialFrame, header, blocks);
                // The luma levels are cleared again after the pass, while chroma levels 2 and 3
                // keep the halved values.
                header.LoopFilter.Level[0] = header.LoopFilter.Level[1] = 0;
            }

            // Damping and bits are held fixed while the candidates are compared.
            header.Cdef.Damping = 3;
            // Bits 0 gives the frame a single strength preset, which is why only index 0 of each
            // strength array is written below.
            header.Cdef.Bits = 0;
            int primary = 0;
            int secondary = 0;

            YuvFrame cached = null;
            // There are two passes when chroma exists (luma, then both chroma planes together); a
            // monochrome stream such as alpha gets only the luma pass.
            for (int plane = 0; plane < (header.Sequence.NumPlanes > 1 ? 2 : 1); plane++)
            {
                // Y is planned first, UV second.
                int firstPlane = plane == 0 ? 0 : 1;
                // lastPlane is exclusive: the luma pass covers plane 0 only, and the chroma pass
                // covers planes 1 up to NumPlanes.
                int lastPlane = plane == 0 ? 1 : header.Sequence.NumPlanes;
                primary = 0;
                secondary = 0;
                // One scratch frame for both passes: every candidate reapplies into it.
                if (cached == null)
                {
                    // Created once and handed to TrialErrors as scratch in both passes.
                    cached = CloneFrame(trialFrame);
                }

                // pripri stays all zeros, so the primary pass measures each primary strength with
                // secondary 0.
                int[] pripri = new int[primaries.Length];
                long[] prierr = new long[primaries.Length];
                CdefFilter.TrialErrors(trialFrame, source, cached, header, blocks, firstPlane, lastPlane, primaries, pripri, prierr, CdefRegionStride);
                // bestError carries over into the secondary pass, so a secondary is kept only if
                // it beats the best primary-only error; otherwise secondary stays 0.
                long bestError = long.MaxValue;
                for (int index = 0; index < primaries.Length; index++)
                {
                    if (prierr[index] < bestError)
                    {
                        bestError = prierr[index];
                        primary = primaries[index];
                    }
                }

                // Secondary 0 is excluded from the secondary pass: with the chosen
                // primary it re-measures what the primary pass already measured.
                int[] secPri = new int[secondaries.Length - 1];
                // For example, with secondaries {0, 1, 2, 4} and chosen primary 8, this pass
                // measures (8,1), (8,2) and (8,4).
                int[] secRaw = new int[secondaries.Length - 1];
                long[] secErr = new long[secondaries.Length - 1];
                for (int index = 1; index < secondaries.Length; index++)
                {
                    secPri[index - 1] = primary;
                    secRaw[index - 1] = secondaries[index];
                }

                CdefFilter.TrialErrors(trialFrame, source, cached, header, blocks, firstPlane, lastPlane, secPri, secRaw, secErr, CdefRegionStride);
                for (int index = 0; index < secondaries.Length - 1; index++)
                {
                    if (secErr[index] < bestError)
                    {
                        bestError = secErr[index];
                        // index + 1 maps back past the excluded secondary 0.
                        secondary = secondaries[index + 1];
                    }
                }

                // The header holds the choice for the rest of this method, and the settings carry
                // it to WriteFrame in CodeStream.
                SetStrengths(header, plane, primary, secondary);
                if (plane == 0)
                {
                    settings.CdefYPrimary = primary;
                    settings.CdefYSecondary = secondary;
                    header.Cdef.YPriStrength[0] = primary;
                    header.Cdef.YSecStrength[0] = secondary;
                }
                else
                {
                    settings.CdefUvPrimary = primary;
                    settings.CdefUvSecondary = secondary;
                }
            }
        }

        /// <summary>
        /// Writes only preset 0, the single preset that Bits 0 allows.
        /// </summary>
        private static void SetStrengths(FrameHeader header, int plane, int primary, int secondary)
        {
            if (plane == 0)
            {
                header.Cdef.YPriStrength[0] = primary;
                header.Cdef.YSecStrength[0] = secondary;
            }
            else
            {
                header.Cdef.UvPriStrength[0] = primary;
                header.Cdef.UvSecStrength[0] = secondary;
            }
        }

        /// <summary>
        /// One candidate's squared error over the given planes. The trial frame is
        /// kept per thread and refilled from <paramref name="deblocked"/> rather than
        /// cloned per candidate.
        /// </summary>
        private static long TrialError(YuvFrame deblocked, YuvFrame source, FrameHeader header, Av1FrameState blocks, int firstPlane, int lastPlane, int primary, int secondary)
        {
            // Replaced only when its geometry differs from the deblocked frame, the same rule as
            // the loop-filter scratch frame.
            YuvFrame trial = _trialFrame;
            if (trial == null || trial.Width != deblocked.Width || trial.Height != deblocked.Height ||
                trial.PlaneCount != deblocked.PlaneCount)
            {
                trial = CloneFrame(deblocked);
                _trialFrame = trial;
            }

            // Only the planes in range are refilled, filtered and measured, so the other planes of
            // the scratch frame are not part of the result.
            CopyInto(deblocked, trial, firstPlane, lastPlane);
            CdefFilter.Apply(trial, deblocked, header, blocks, firstPlane, lastPlane, primary, secondary);
            return SquaredError(source, trial, firstPlane, lastPlane);
        }

        private static void CopyInto(YuvFrame from, YuvFrame into)
        {
            // Copies every plane; both frames must share plane count and plane sizes.
            CopyInto(from, into, 0, from.PlaneCount);
        }

        /// <summary>
        /// Copies only the planes in the given range.
        /// </summary>
        private static void CopyInto(YuvFrame from, YuvFrame into, int firstPlane, int lastPlane)
        {
            // lastPlane is exclusive. Each plane is copied by its source length, so the
            // destination plane must be at least that long.
            for (int plane = firstPlane; plane < lastPlane; plane++)
            {
                Array.Copy(from.Planes[plane], into.Planes[plane], from.Planes[plane].Length);
            }
        }

        private static YuvFrame CloneFrame(YuvFrame frame)
        {
            // Same size, depth and subsampling, so CopyInto and SquaredError can pair its planes
            // index by index with the original.
            YuvFrame clone = YuvFrame.Create(frame.Width, frame.Height, frame.BitDepth, frame.Monochrome, frame.SubsamplingX, frame.SubsamplingY);
            for (int plane = 0; plane < frame.PlaneCount; plane++)
            {
                Array.Copy(frame.Planes[plane], clone.Planes[plane], frame.Planes[plane].Length);
            }

            return clone;
        }

        private static long SquaredError(YuvFrame a, YuvFrame b)
        {
            return SquaredError(a, b, 0, a.PlaneCount);
        }

        /// <summary>
        /// Sums over the whole plane arrays, so the padding beyond the picture is included in the
        /// error.
        /// </summary>
        private static long SquaredError(YuvFrame a, YuvFrame b, int firstPlane, int lastPlane)
        {
            long total = 0;
            for (int plane = firstPlane; plane < lastPlane; plane++)
            {
                ushort[] pixels = a.Planes[plane];
                ushort[] other = b.Planes[plane];
                for (int index = 0; index < pixels.Length; index++)
                {
                    // The ushort samples widen to int before subtracting, so the difference may be
                    // negative; 190 against 200 adds 100.
                    long difference = pixels[index] - other[index];
                    total += difference * difference;
                }
            }

            return total;
        }

        /// <summary>
        /// Quality 100 and above gives 0 (lossless). Other values give 1 + (100 - quality) * 250 /
        /// 100 with integer division, so 99 gives 3, 50 gives 126, and 0 or below gives 251.
        /// </summary>
        private static int QuantizerIndexFor(int quality)
        {
            if (quality >= 100)
            {
                return 0;
            }

            if (quality < 0)
            {
                quality = 0;
            }

            return 1 + (100 - quality) * 250 / 100;
        }

        private static void Restart(System.Diagnostics.Stopwatch watch) { watch.Reset(); watch.Start(); }

        /// <summary>
        /// Produces the sequence header OBU followed by the frame OBU. The headers are written
        /// first and parsed back, so the tile encoder and the filters work from the same header
        /// objects a decoder would build.
        /// </summary>
        private static byte[] CodeStream(Av1HeaderWriter.Settings colourSettings, Bitmap image, bool alpha)
        {
            // A fresh settings object per stream keeps the alpha stream's tile and filter choices
            // from overwriting the colour stream's.
            Av1HeaderWriter.Settings settings = new Av1HeaderWriter.Settings
            {
                Width = colourSettings.Width,
                Height = colourSettings.Height,
                BitDepth = colourSettings.BitDepth,
                BaseQIndex = colourSettings.BaseQIndex,
                Subsampled = !alpha && colourSettings.Subsampled,
                Monochrome = alpha
            };

            CodeStreamCalls++;
            ChooseTiles(settings);
            byte[] sequenceHeader = Av1HeaderWriter.WriteSequenceHeader(settings);
            // This header-only output is used just for parsing. The frame actually emitted comes
            // from WriteFrame with the final filter settings.
            byte[] frameHeader = Av1HeaderWriter.WriteFrameHeaderOnly(settings);

            SequenceHeader parsedSequence = ParseSequenceHeader(sequenceHeader);
            FrameHeader parsedFrame = ParseFrameHeader(frameHeader, parsedSequence);

            System.Diagnostics.Stopwatch planesWatch = System.Diagnostics.Stopwatch.StartNew();
            YuvFrame source = alpha
                ? AlphaToPlane(image, parsedFrame, parsedSequence)
                : ToPlanes(image, parsedFrame, parsedSequence);
            ToPlanesMs += planesWatch.ElapsedMilliseconds;

            // Like the source planes, the reconstruction is sized in whole 4x4 mode-info units, so
            // a 130x70 picture gets planes of at least 132x72.
            YuvFrame reconstruction = YuvFrame.Create(parsedFrame.MiCols * 4, parsedFrame.MiRows * 4,
                parsedSequence.BitDepth, parsedSequence.Monochrome,
                parsedSequence.SubsamplingX, parsedSequence.SubsamplingY);
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            byte[][] tiles = Av1TileEncoder.Encode(parsedFrame, source, reconstruction);
            TileMs += watch.ElapsedMilliseconds;
            Restart(watch);
            // LastState is a static set by the Encode call just above. It must be read before any
            // other encode runs, which the lock in Encode ensures.
            Av1FrameState frameState = Av1TileEncoder.LastState;
            // The filters are chosen after tile coding because they are measured on the
            // reconstruction. CDEF comes second because it is judged on the deblocked frame.
            settings.LoopFilterLevel = ChooseLoopFilterLevel(parsedFrame, source, reconstruction, frameState);
            LoopFilterMs += watch.ElapsedMilliseconds;
            Restart(watch);
            ChooseCdefStrengths(parsedFrame, source, reconstruction, frameState, settings);
            CdefMs += watch.ElapsedMilliseconds;
            // Overrides apply after the trials, so the trials still run and their time is still
            // counted.
            if (OverrideLoopFilter >= 0)
            {
                settings.LoopFilterLevel = OverrideLoopFilter;
            }

            // OverrideCdef pins the coded strengths, not just the planning inputs.
            if (OverrideCdef >= 0)
            {
                settings.CdefYPrimary = OverrideCdef;
                settings.CdefUvPrimary = OverrideCdef;
                settings.CdefYSecondary = 0;
                settings.CdefUvSecondary = 0;
            }

            System.Diagnostics.Stopwatch writeWatch = System.Diagnostics.Stopwatch.StartNew();
            byte[] frame = Av1HeaderWriter.WriteFrame(settings, tiles);
            WriteFrameMs += writeWatch.ElapsedMilliseconds;

            // The result is the sequence header bytes followed directly by the frame bytes.
            MemoryStream stream = new MemoryStream();
            stream.Write(sequenceHeader, 0, sequenceHeader.Length);
            stream.Write(frame, 0, frame.Length);
            return stream.ToArray();
        }

        /// <summary>
        /// Chooses the tile layout for the codestream: no more tiles than threads,
        /// and each tile at least four superblocks wide and high.
        /// </summary>
        private static void ChooseTiles(Av1HeaderWriter.Settings settings)
        {
            // Starts at a single tile; TileThreads 1 keeps it that way.
            settings.TileColsLog2 = 0;
            settings.TileRowsLog2 = 0;
            if (TileThreads == 1)
            {
                return;
            }

            Av1HeaderWriter.TileLimits limits = Av1HeaderWriter.TileLimitsFor(settings);
            // A TileThreads of 0 or below means one thread per processor.
            int threads = TileThreads > 0 ? TileThreads : Environment.ProcessorCount;
            if (threads < 2)
            {
                return;
            }

            // Each tile must span at least four superblocks per side and stay within the format's
            // log2 limits.
            int maxCols = Math.Min(limits.SuperblockColumns / 4, 1 << limits.MaxLog2Columns);
            int maxRows = Math.Min(limits.SuperblockRows / 4, 1 << limits.MaxLog2Rows);
            int colsLog2 = 0;
            // Finds the largest power of two not above maxCols: maxCols 7 gives colsLog2 2 (4
            // columns), and maxCols below 2 leaves it at 0.
            while (2 << colsLog2 <= maxCols)
            {
                colsLog2++;
            }

            int rowsLog2 = 0;
            while (2 << rowsLog2 <= maxRows)
            {
                rowsLog2++;
            }

            // No more tiles than threads.
            while (1 << (colsLog2 + rowsLog2) > threads)
            {
                if (rowsLog2 > 0)
                {
                    rowsLog2--;
                }
                else if (colsLog2 > 0)
                {
                    colsLog2--;
                }
                else
                {
                    break;
                }
            }

            // Tooling hook: measure fixed layouts without recompiling. Format CxR.
            string forced = System.Environment.GetEnvironmentVariable("AVIF_TILE_LAYOUT");
            if (forced != null)
            {
                string[] wh = forced.Split('x');
                colsLog2 = Math.Min(int.Parse(wh[0], System.Globalization.CultureInfo.InvariantCulture), limits.MaxLog2Columns);
                rowsLog2 = Math.Min(int.Parse(wh[1], System.Globalization.CultureInfo.InvariantCulture), limits.MaxLog2Rows);
            }

            settings.TileColsLog2 = colsLog2;
            settings.TileRowsLog2 = rowsLog2;
        }

        private static bool HasTransparency(Bitmap image)
        {
            // Formats without an alpha flag skip the pixel scan and report no transparency.
            if ((image.PixelFormat & PixelFormat.Alpha) == 0 && (image.PixelFormat & PixelFormat.PAlpha) == 0)
            {
                return false;
            }

            // Locking as 32bpp ARGB gives little-endian B, G, R, A bytes, so alpha is byte 3 of
            // each pixel.
            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                bool found = false;
                int width = image.Width;
                int stride = data.Stride;
                IntPtr scan0 = data.Scan0;

                // Rows are independent; each task owns its row buffer.
                Evvevia.Parallel.For<byte[]>(0, image.Height, () => new byte[stride], (y, loop, row) =>
                {
                    // After Stop, rows not yet scanned return at once.
                    if (loop.ShouldExitCurrentIteration)
                    {
                        return row;
                    }

                    Marshal.Copy(new IntPtr(scan0.ToInt64() + (long)y * stride), row, 0, stride);
                    for (int x = 0; x < width; x++)
                    {
                        // Any alpha below 255 counts, even 254.
                        if (row[x * 4 + 3] != 255)
                        {
                            // found is only ever set to true, so concurrent writes from several
                            // rows agree.
                            found = true;
                            loop.Stop();
                            break;
                        }
                    }

                    return row;
                }, _ => { });

                return found;
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        /// <summary>
        /// The alpha channel as a single monochrome plane.
        /// </summary>
        private static YuvFrame AlphaToPlane(Bitmap image, FrameHeader header, SequenceHeader sequence)
        {
            // A monochrome frame at the padded mode-info size, with plane 0 only.
            YuvFrame frame = YuvFrame.Create(header.MiCols * 4, header.MiRows * 4,
                sequence.BitDepth, true, sequence.SubsamplingX, sequence.SubsamplingY);

            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                byte[] row = new byte[data.Stride];
                for (int y = 0; y < image.Height; y++)
                {
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, data.Stride);
                    for (int x = 0; x < image.Width; x++)
                    {
                        // Alpha bytes are stored unchanged as samples.
                        frame.SetSample(0, x, y, row[x * 4 + 3]);
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            // Padding beyond the picture is filled from edge samples before coding.
            ExtendEdges(frame, image.Width, image.Height);
            return frame;
        }

        private static SequenceHeader ParseSequenceHeader(byte[] obu)
        {
            // Returns the first sequence header OBU found; if there is none, the written bytes did
            // not round-trip and an exception is thrown.
            foreach (Obu unit in ObuReader.Split(obu))
            {
                if (unit.Type == ObuType.SequenceHeader)
                {
                    return SequenceHeader.Parse(new Av1BitReader(obu, unit.PayloadOffset, unit.PayloadLength));
                }
            }

            throw new Av1FormatException("The written sequence header did not parse back.");
        }

        private static FrameHeader ParseFrameHeader(byte[] obu, SequenceHeader sequence)
        {
            foreach (Obu unit in ObuReader.Split(obu))
            {
                if (unit.Type == ObuType.FrameHeader)
                {
                    return FrameHeader.Parse(new Av1BitReader(obu, unit.PayloadOffset, unit.PayloadLength), sequence);
                }
            }

            throw new Av1FormatException("The written frame header did not parse back.");
        }

        /// <summary>
        /// Full-range YCbCr planes with averaged chroma, using BT.601 coefficients.
        /// Rows are converted in parallel: each writes disjoint slices of the frame, so
        /// there is no shared state to serialise.
        /// </summary>
        private static YuvFrame ToPlanes(Bitmap image, FrameHeader header, SequenceHeader sequence)
        {
            YuvFrame frame = YuvFrame.Create(header.MiCols * 4, header.MiRows * 4,
                sequence.BitDepth, sequence.Monochrome, sequence.SubsamplingX, sequence.SubsamplingY);

            // Matrix coefficients 0 with no subsampling is the identity case: green goes to plane
            // 0, blue to plane 1 and red to plane 2 with no colour transform.
            bool identity = sequence.SubsamplingX == 0 && sequence.SubsamplingY == 0 && sequence.MatrixCoefficients == 0;
            // Non-identity chroma is held as full-resolution doubles, so subsampling averages
            // unrounded values.
            double[] chromaB = identity ? null : new double[image.Width * image.Height];
            double[] chromaR = identity ? null : new double[image.Width * image.Height];

            BitmapData data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int width = image.Width, height = image.Height, stride = data.Stride;
                IntPtr scan0 = data.Scan0;
                ushort[] luma = frame.Planes[0];
                // Luma rows are indexed by the padded plane width, while the chroma scratch arrays
                // use the picture width.
                int lumaStride = frame.PlaneWidth[0];
                Evvevia.Parallel.For<byte[]>(0, height, () => new byte[stride], (y, loop, row) =>
                {
                    Marshal.Copy(new IntPtr(scan0.ToInt64() + (long)y * stride), row, 0, stride);
                    int lumaRow = y * lumaStride;
                    if (identity)
                    {
                        ushort[] cb = frame.Planes[1], cr = frame.Planes[2];
                        int chromaWidth = frame.PlaneWidth[1], crWidth = frame.PlaneWidth[2];
                        for (int x = 0; x < width; x++)
                        {
                            luma[lumaRow + x] = row[x * 4 + 1];
                            cb[y * chromaWidth + x] = row[x * 4];
                            cr[y * crWidth + x] = row[x * 4 + 2];
                        }

                        return row;
                    }

                    int chromaRow = y * width;
                    for (int x = 0; x < width; x++)
                    {
                        int blue = row[x * 4], green = row[x * 4 + 1], red = row[x * 4 + 2];
                        // Example: pure red (R 255) gives Y 76.245, stored as 76, Cb about 84.97
                        // and Cr 255.5, which Clamp later brings to 255.
                        double y1 = 0.299 * red + 0.587 * green + 0.114 * blue;
                        luma[lumaRow + x] = (ushort)Clamp(y1);
                        chromaB[chromaRow + x] = (blue - y1) / 1.772 + 128d;
                        chromaR[chromaRow + x] = (red - y1) / 1.402 + 128d;
                    }

                    return row;
                }, _ => { });
            }
            finally
            {
                image.UnlockBits(data);
            }

            if (!identity)
            {
                // The chroma planes are filled only here, after all rows are converted.
                DownsampleChroma(frame, chromaB, chromaR, image.Width, image.Height, sequence.SubsamplingX, sequence.SubsamplingY);
            }

            ExtendEdges(frame, image.Width, image.Height);
            return frame;
        }

        private static void DownsampleChroma(YuvFrame frame, double[] cb, double[] cr, int width, int height, int subX, int subY)
        {
            // Chroma size rounds up: width 5 with subX 1 gives 3 columns, and the last one covers
            // only x 4.
            int chromaWidth = (width + subX) >> subX;
            int chromaHeight = (height + subY) >> subY;
            int blockCols = 1 << subX;
            int blockRows = 1 << subY;
            for (int chromaY = 0; chromaY < chromaHeight; chromaY++)
            {
                for (int chromaX = 0; chromaX < chromaWidth; chromaX++)
                {
                    double cbSum = 0, crSum = 0;
                    int taken = 0;
                    for (int row = 0; row < blockRows; row++)
                    {
                        int y = chromaY * blockRows + row;
                        // Samples outside the picture are skipped, so edge blocks average fewer
                        // values; taken counts the ones used.
                        if (y >= height)
                        {
                            continue;
                        }

                        for (int col = 0; col < blockCols; col++)
                        {
                            int x = chromaX * blockCols + col;
                            if (x >= width)
                            {
                                continue;
                            }

                            cbSum += cb[y * width + x];
                            crSum += cr[y * width + x];
                            taken++;
                        }
                    }

                    if (taken > 0)
                    {
                        frame.SetSample(1, chromaX, chromaY, (ushort)Clamp(cbSum / taken));
                        frame.SetSample(2, chromaX, chromaY, (ushort)Clamp(crSum / taken));
                    }
                }
            }
        }

        /// <summary>
        /// Math.Round rounds half to even, so 2.5 becomes 2 and 255.5 becomes 256 before the clamp
        /// to 0..255.
        /// </summary>
        private static int Clamp(double value)
        {
            int integer = (int)Math.Round(value);
            return integer < 0 ? 0 : (integer > 255 ? 255 : integer);
        }

        /// <summary>
        /// Copies the last picture column into the padding on the right and the last picture row
        /// into the padding below; the bottom-right corner takes the last picture sample.
        /// </summary>
        private static void ExtendEdges(YuvFrame frame, int width, int height)
        {
            for (int plane = 0; plane < frame.PlaneCount; plane++)
            {
                int planeWidth = frame.PlaneWidth[plane];
                int planeHeight = frame.PlaneHeight[plane];
                // The picture covers the subsampled size in the chroma planes, rounded up.
                int subX = plane > 0 ? frame.SubsamplingX : 0;
                int subY = plane > 0 ? frame.SubsamplingY : 0;
                int pictureWidth = (width + subX) >> subX;
                int pictureHeight = (height + subY) >> subY;
                for (int y = 0; y < planeHeight; y++)
                {
                    // srcY and srcX always point inside the picture, so every padded sample copies
                    // an original one rather than another padded sample.
                    int srcY = y < pictureHeight ? y : pictureHeight - 1;
                    for (int x = 0; x < planeWidth; x++)
                    {
                        if (x < pictureWidth && y < pictureHeight)
                        {
                            continue;
                        }

                        int srcX = x < pictureWidth ? x : pictureWidth - 1;
                        frame.SetSample(plane, x, y, frame.GetSample(plane, srcX, srcY));
                    }
                }
            }
        }
    }
}

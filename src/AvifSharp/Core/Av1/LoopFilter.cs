/*
 * Deblocks a decoded frame in place. Each plane with a nonzero level gets two passes: vertical
 * edges first (pass 0), then horizontal ones (pass 1), each walking the mode-info grid.
 * FilterPlane picks the unit boundaries to visit. FilterEdge keeps only transform boundaries and
 * derives the level, limits and tap count from per-unit state. FilterSamples then applies a 4-,
 * 6-, 8- or 14-tap filter to each line of samples crossing the edge. Large planes split the outer
 * loop of a pass into bands run in parallel.
 */
using System;

namespace AvifSharp.Core.Av1
{
    internal static class LoopFilter
    {
        /// <summary>
        /// Upper bound of a filter level; each level FilterLevel derives is clipped to 0..63.
        /// </summary>
        private static int MaxLoopFilter = 63;

        /// <summary>
        /// Plane sample count below which a pass runs on the calling thread; a 256x256 plane (65536
        /// samples) is not below it and goes parallel.
        /// </summary>
        private static int ParallelThreshold = 65536;

        /// <summary>
        /// Uses the header's level array, which must hold the same four slots the explicit overload
        /// fills: luma vertical, luma horizontal, U, V.
        /// </summary>
        public static void Apply(YuvFrame frame, FrameHeader header, Av1FrameState state)
        {
            Apply(frame, header, state, header.LoopFilter.Level);
        }

        /// <summary>
        /// Packs explicit levels into the four slots FilterLevel indexes, in place of the header's
        /// levels.
        /// </summary>
        public static void Apply(YuvFrame frame, FrameHeader header, Av1FrameState state,
          int yVertical, int yHorizontal, int u, int v)
        {
            Apply(frame, header, state, new[] { yVertical, yHorizontal, u, v });
        }

        private static void Apply(YuvFrame frame, FrameHeader header, Av1FrameState state, int[] levels)
        {
            // Both luma levels at zero switch the whole filter off, chroma included, even when
            // levels[2] or levels[3] is nonzero.
            if (levels[0] == 0 && levels[1] == 0)
                return;
            int planes = header.Sequence.NumPlanes;
            int planeIndex;
            for (planeIndex = 0; planeIndex < planes; planeIndex++)
            {
                // A chroma plane whose own slot (2 for U, 3 for V) is zero is left untouched.
                if (planeIndex == 1 && levels[2] == 0)
                    continue;
                if (planeIndex == 2 && levels[3] == 0)
                    continue;
                int pass;
                // Pass 0 runs before pass 1 on the same plane; filtering is in place, so
                // horizontal edges read samples that pass 0 already changed.
                for (pass = 0; pass < 2; pass++)
                    FilterPlane(frame, header, state, planeIndex, pass, levels);
            }
        }

        private static void FilterPlane(YuvFrame frame, FrameHeader header, Av1FrameState state,
          int plane, int pass, int[] levels)
        {
            SequenceHeader sequence = header.Sequence;
            int subX = plane > 0 ? sequence.SubsamplingX : 0;
            int subY = plane > 0 ? sequence.SubsamplingY : 0;
            // On a subsampled axis chroma steps by two units, so each visited unit starts a new
            // chroma block; luma steps by one.
            int step4 = 1 << subY;
            // dx and dy choose the neighbour on the far side of the edge: the left unit for pass
            // 0, the unit above for pass 1.
            int dx = pass == 0 ? 1 : 0;
            int dy = pass == 1 ? 1 : 0;
            int planeWidth = frame.PlaneWidth[plane];
            int planeHeight = frame.PlaneHeight[plane];
            // Pass 0 walks rows outside and columns inside, pass 1 the reverse; the outer loop is
            // the one split into bands.
            int outer = pass == 0 ? header.MiRows : header.MiCols;
            int outerStep = pass == 0 ? step4 : 1 << subX;
            int inner = pass == 0 ? header.MiCols : header.MiRows;
            int innerStep = pass == 0 ? 1 << subX : step4;
            // Every edge is filtered inside its own (row, column) strip and the walk order does not
            // change any value, so disjoint strips can be walked concurrently.
            Action<int, int> strips = (from, to) =>
            {
                int outerPosition;
                for (outerPosition = from; outerPosition < to; outerPosition += outerStep)
                {
                    int innerPosition;
                    for (innerPosition = 0; innerPosition < inner; innerPosition += innerStep)
                    {
                        int miRow = pass == 0 ? outerPosition : innerPosition;
                        int miCol = pass == 0 ? innerPosition : outerPosition;
                        int x = miCol * Av1Geometry.MiSize >> subX;
                        int y = miRow * Av1Geometry.MiSize >> subY;
                        // An edge at plane coordinate 0 is the frame border and has no samples on
                        // its far side.
                        if (pass == 0 && x == 0)
                            continue;
                        if (pass == 1 && y == 0)
                            continue;
                        // Edges at or past the frame size lie in the padding and are not filtered.
                        if (miCol * Av1Geometry.MiSize >= header.FrameWidth ||
                            miRow * Av1Geometry.MiSize >= header.FrameHeight)
                            continue;
                        // The previous unit lies one chroma-sized step back: with subX = 1 on pass
                        // 0 it is miCol - 2, the unit holding the neighbouring chroma block.
                        int previousRow = miRow - (dy << subY);
                        int previousCol = miCol - (dx << subX);
                        if (previousRow < 0 || previousCol < 0)
                            continue;
                        FilterEdge(frame, header, state, plane, pass, miRow, miCol, previousRow,
                          previousCol, x, y, subX, subY, levels);
                    }
                }
            };
            // Counts the outer positions actually visited; MiRows 30 with outerStep 2 gives 15.
            int lines = (outer + outerStep - 1) / outerStep;
            int workers = Environment.ProcessorCount;
            if (planeWidth * planeHeight < ParallelThreshold || workers < 2 || lines < 2)
            {
                strips(0, outer);
                return;
            }
            if (workers > lines)
                workers = lines;
            // A band is a whole number of lines times outerStep, so every band starts on the step
            // grid. For example, 15 lines over 4 workers gives 4 lines each, band 8, and ranges
            // [0,8), [8,16), [16,24), [24,30).
            int band = (lines + workers - 1) / workers * outerStep;
            Evvevia.Parallel.For(0, workers, t =>
            {
                int from = t * band;
                // Rounding the band up can leave trailing workers with nothing. With outer 9 and
                // step 2 (5 lines) over 4 workers, the band is 4, so worker 3 starts at 12 and
                // returns.
                if (from >= outer)
                    return;
                int to = from + band;
                if (to > outer)
                    to = outer;
                strips(from, to);
            });
        }

        /// <summary>
        /// Filters one edge segment between unit (miRow, miCol) and its previous neighbour. This
        /// happens only when the edge is a boundary of the current unit's transform and at least
        /// one side has a nonzero level.
        /// </summary>
        private static void FilterEdge(YuvFrame frame, FrameHeader header, Av1FrameState state,
          int plane, int pass, int miRow, int miCol, int previousRow, int previousCol,
          int x, int y, int subX, int subY, int[] levels)
        {
            TxSize transform = (TxSize)state.LoopFilterTxSizes[plane][miRow, miCol];
            TxSize previousTransform = (TxSize)state.LoopFilterTxSizes[plane][previousRow, previousCol];
            int transformUnit = pass == 0 ? Av1Constants.TxWidth(transform) :
              Av1Constants.TxHeight(transform);
            int coordinate = pass == 0 ? x : y;
            // Minus binds tighter than &, so this tests the coordinate modulo the transform
            // length. A transform 8 long skips x = 12 (12 & 7 = 4) and filters x = 16.
            if (transformUnit == 0 || (coordinate & transformUnit - 1) != 0)
                return;
            int level = FilterLevel(header, state, plane, pass, miRow, miCol, levels);
            int previousLevel = FilterLevel(header, state, plane, pass, previousRow, previousCol, levels);
            bool isTransformEdge = state.BlockIds[miRow, miCol] !=
              state.BlockIds[previousRow, previousCol];
            if (level == 0 && previousLevel == 0)
                return;
            // The tap count follows the smaller transform of the two sides along the filter axis,
            // compared by enum order.
            TxSize matchedSize = (TxSize)Math.Min((int)AxisTxSize(transform, pass),
              (int)AxisTxSize(previousTransform, pass));
            int size;
            // Chroma never goes past 6 taps; luma uses 8 taps when the smaller side is Tx8x8 and
            // 14 when it is larger.
            if (matchedSize <= TxSize.Tx4x4)
                size = 4;
            else if (matchedSize == TxSize.Tx8x8)
                size = plane != 0 ? 6 : 8;
            else
                size = plane != 0 ? 6 : 14;
            // If only the current side has level 0, the previous side's level drives the filter.
            if (level == 0)
                level = previousLevel;
            int sharpness = header.LoopFilter.Sharpness;
            // At level 32 and sharpness 0: limit 32, blimit 2 * 34 + 32 = 100, threshold 32 >> 4 =
            // 2. All three are 8-bit values that FilterSamples scales to the bit depth.
            int limit = InsideLimit(level, sharpness);
            int blimit = 2 * (level + 2) + limit;
            int threshold = level >> 4;
            int bitDepth = header.Sequence.BitDepth;
            ushort[] samples = frame.Planes[plane];
            int planeWidth = frame.PlaneWidth[plane];
            int planeHeight = frame.PlaneHeight[plane];
            // A line crosses the edge with stride 1 for vertical edges and a full row for
            // horizontal ones. lineBase is the index where the line starts and position is the
            // edge's place along it.
            int step = pass == 0 ? 1 : planeWidth;
            int axisLimit = pass == 0 ? planeWidth : planeHeight;
            // Filters four parallel lines along the edge, stopping early at the plane's right or
            // bottom boundary.
            for (int index = 0; index < 4; index++)
            {
                int samplePass = pass == 0 ? x : x + index;
                int sampleOrthogonal = pass == 0 ? y + index : y;
                if (samplePass >= planeWidth || sampleOrthogonal >= planeHeight)
                    break;
                int lineBase = pass == 0 ? sampleOrthogonal * planeWidth : samplePass;
                int position = pass == 0 ? samplePass : sampleOrthogonal;
                FilterSamples(samples, lineBase, position, step, axisLimit, size, limit, blimit,
                  threshold, bitDepth);
            }
        }

        /// <summary>
        /// Reduces a transform size to its extent along the filter axis: the horizontal map for
        /// pass 0, the vertical map for pass 1.
        /// </summary>
        private static TxSize AxisTxSize(TxSize size, int pass)
        {
            return pass == 0 ? (TxSize)Av1Geometry.TxsizeHorzMap[(int)size] :
              (TxSize)Av1Geometry.TxsizeVertMap[(int)size];
        }

        /// <summary>
        /// Derives one side's level. It starts from the slot (0 luma vertical, 1 luma horizontal, 2
        /// U, 3 V), then adds the block delta, the segment feature and the reference delta,
        /// clipping each sum to 0..63.
        /// </summary>
        private static int FilterLevel(FrameHeader header, Av1FrameState state, int plane, int pass,
          int miRow, int miCol, int[] levels)
        {
            int deltaLevel = plane == 0 ? pass : plane + 1;
            int level = levels[deltaLevel];
            LoopFilterParams loopFilter = header.LoopFilter;
            // Chroma takes the block of the odd unit, the one that carries the chroma.
            if (plane > 0)
            {
                miRow |= header.Sequence.SubsamplingY;
                miCol |= header.Sequence.SubsamplingX;
            }
            if (header.DeltaLfPresent)
            {
                // With DeltaLfMulti each slot reads its own delta map; otherwise every slot reads
                // map 0.
                int delta = header.DeltaLfMulti ? state.DeltaLfs[deltaLevel][miRow, miCol] :
                  state.DeltaLfs[0][miRow, miCol];
                level = Av1Constants.Clip3(0, MaxLoopFilter, delta + level);
            }
            // The segment's loop filter feature for this level slot adds to it.
            int segment = state.SegmentIds[miRow, miCol];
            // The feature id is the slot offset from AltLoopFilterYVertical, so the four
            // loop-filter feature ids must follow slot order.
            int feature = (int)SegmentFeature.AltLoopFilterYVertical + deltaLevel;
            if (header.Segmentation.IsFeatureActive(segment, feature))
                level = Av1Constants.Clip3(0, MaxLoopFilter,
                  level + header.Segmentation.FeatureData[segment, feature]);
            if (loopFilter.DeltaEnabled)
            {
                // From level 32 the reference delta is doubled. With RefDeltas[0] = -1, level 40
                // gives 38 and level 20 gives 19.
                int shift = level >> 5;
                level += loopFilter.RefDeltas[0] * (1 << shift);
            }
            return Av1Constants.Clip3(0, MaxLoopFilter, level);
        }

        private static int InsideLimit(int level, int sharpness)
        {
            // Plus binds tighter than >>, so the shift is 0, 1 or 2 depending on sharpness. A
            // nonzero sharpness then caps the limit at 9 - sharpness, and the floor is 1. For
            // example, level 32 at sharpness 5 gives 32 >> 2 = 8, capped to 4.
            int limit = level >> (sharpness > 0 ? 1 : 0) + (sharpness > 4 ? 1 : 0);
            if (sharpness > 0 && limit > 9 - sharpness)
                limit = 9 - sharpness;
            return Math.Max(1, limit);
        }

        /// <summary>
        /// Reads the sample at an offset from the edge. An offset that leaves the plane repeats the
        /// first or last sample, so taps near a border still have values.
        /// </summary>
        private static int Get(ushort[] samples, int lineBase, int position, int step, int axisLimit,
          int offset)
        {
            int sample = position + offset;
            if (sample < 0)
                sample = 0;
            else if (sample >= axisLimit)
                sample = axisLimit - 1;
            return samples[lineBase + sample * step];
        }

        /// <summary>
        /// Writes a sample clipped to the bit depth. Writes that fall outside the plane are
        /// dropped, not clamped, so a border sample is never overwritten by a tap meant for a
        /// missing one.
        /// </summary>
        private static void Set(ushort[] samples, int lineBase, int position, int step, int axisLimit,
          int offset, int value, int bitDepth)
        {
            int sample = position + offset;
            if (sample < 0 || sample >= axisLimit)
                return;
            samples[lineBase + sample * step] = (ushort)Av1Constants.ClipPixel(value, bitDepth);
        }

        private static void FilterSamples(ushort[] samples, int lineBase, int position, int step,
          int axisLimit, int size, int limit, int blimit, int threshold, int bitDepth)
        {
            // Every tap is read into locals before any Set, so each output formula sees unfiltered
            // inputs even after its neighbours are written. p samples sit before the edge (offsets
            // -1..-4), q samples from it on (0..3).
            int p0 = Get(samples, lineBase, position, step, axisLimit, -1);
            int p1 = Get(samples, lineBase, position, step, axisLimit, -2);
            int p2 = Get(samples, lineBase, position, step, axisLimit, -3);
            int p3 = Get(samples, lineBase, position, step, axisLimit, -4);
            int q0 = Get(samples, lineBase, position, step, axisLimit, 0);
            int q1 = Get(samples, lineBase, position, step, axisLimit, 1);
            int q2 = Get(samples, lineBase, position, step, axisLimit, 2);
            int q3 = Get(samples, lineBase, position, step, axisLimit, 3);
            // Thresholds arrive in 8-bit units and are scaled by the extra depth; at 10 bits a
            // limit of 4 becomes 16.
            int shift = bitDepth - 8;
            int bitLimit = limit << shift;
            int bitBlimit = blimit << shift;
            int bitThreshold = threshold << shift;
            bool mask;
            if (size == 4)
                mask = FilterMask2(bitLimit, bitBlimit, p1, p0, q0, q1);
            else if (size == 6)
                mask = FilterMask3(bitLimit, bitBlimit, p2, p1, p0, q0, q1, q2);
            else
                mask = FilterMask(bitLimit, bitBlimit, p3, p2, p1, p0, q0, q1, q2, q3);
            if (!mask)
                return;
            // High variance makes Filter4 add the outer difference to its term and leave p1 and q1
            // alone.
            bool highVariance = Math.Abs(p1 - p0) > bitThreshold ||
              Math.Abs(q1 - q0) > bitThreshold;
            if (size == 4)
            {
                Filter4(samples, lineBase, position, step, axisLimit, highVariance, p1, p0, q0, q1,
                  bitDepth);
                return;
            }
            // Flatness tolerance is 1 << shift, which is 1 at 8 bits. For 8 and 14 taps, p3 and q3
            // go into the p2/q2 slots, so they must be flat too. Any non-flat line falls back to
            // Filter4.
            if (!FlatMask(1 << shift, p2, p1, p0, q0, q1, q2) ||
              (size != 6 && !FlatMask(1 << shift, p3, p1, p0, q0, q1, q3)))
            {
                Filter4(samples, lineBase, position, step, axisLimit, highVariance, p1, p0, q0, q1,
                  bitDepth);
                return;
            }
            int value;
            if (size == 6)
            {
                // Each 6-tap weight set sums to 8, and Round(..., 3) divides by 8 with rounding.
                // The filter rewrites p1..q1 (offsets -2..1).
                value = Round(p2 * 3 + p1 * 2 + p0 * 2 + q0, 3);
                Set(samples, lineBase, position, step, axisLimit, -2, value, bitDepth);
                value = Round(p2 + p1 * 2 + p0 * 2 + q0 * 2 + q1, 3);
                Set(samples, lineBase, position, step, axisLimit, -1, value, bitDepth);
                value = Round(p1 + p0 * 2 + q0 * 2 + q1 * 2 + q2, 3);
                Set(samples, lineBase, position, step, axisLimit, 0, value, bitDepth);
                value = Round(p0 + q0 * 2 + q1 * 2 + q2 * 3, 3);
                Set(samples, lineBase, position, step, axisLimit, 1, value, bitDepth);
                return;
            }
            if (size == 8)
            {
                // The 8-tap output rewrites p2..q2 (offsets -3..2), again with weights summing to
                // 8.
                value = Round(p3 * 3 + p2 * 2 + p1 + p0 + q0, 3);
                Set(samples, lineBase, position, step, axisLimit, -3, value, bitDepth);
                value = Round(p3 * 2 + p2 + p1 * 2 + p0 + q0 + q1, 3);
                Set(samples, lineBase, position, step, axisLimit, -2, value, bitDepth);
                value = Round(p3 + p2 + p1 + p0 * 2 + q0 + q1 + q2, 3);
                Set(samples, lineBase, position, step, axisLimit, -1, value, bitDepth);
                value = Round(p2 + p1 + p0 + q0 * 2 + q1 + q2 + q3, 3);
                Set(samples, lineBase, position, step, axisLimit, 0, value, bitDepth);
                value = Round(p1 + p0 + q0 + q1 * 2 + q2 + q3 * 2, 3);
                Set(samples, lineBase, position, step, axisLimit, 1, value, bitDepth);
                value = Round(p0 + q0 + q1 + q2 * 2 + q3 * 3, 3);
                Set(samples, lineBase, position, step, axisLimit, 2, value, bitDepth);
                return;
            }
            FilterWide(samples, lineBase, position, step, axisLimit, bitDepth, shift, p3, p2, p1, p0,
              q0, q1, q2, q3, highVariance);
        }

        /// <summary>
        /// Applies the widest filter only when p4..p6 and q4..q6 are also flat against p0 and q0;
        /// otherwise it applies the same 8-tap smoothing as FilterSamples.
        /// </summary>
        private static void FilterWide(ushort[] samples, int lineBase, int position, int step,
          int axisLimit, int bitDepth, int shift, int p3, int p2, int p1, int p0, int q0, int q1,
          int q2, int q3, bool highVariance)
        {
            int p4 = Get(samples, lineBase, position, step, axisLimit, -5);
            int p5 = Get(samples, lineBase, position, step, axisLimit, -6);
            int p6 = Get(samples, lineBase, position, step, axisLimit, -7);
            int q4 = Get(samples, lineBase, position, step, axisLimit, 4);
            int q5 = Get(samples, lineBase, position, step, axisLimit, 5);
            int q6 = Get(samples, lineBase, position, step, axisLimit, 6);
            if (!FlatOuterMask(1 << shift, p6, p5, p4, p0, q0, q4, q5, q6))
            {
                int value = Round(p3 * 3 + p2 * 2 + p1 + p0 + q0, 3);
                Set(samples, lineBase, position, step, axisLimit, -3, value, bitDepth);
                value = Round(p3 * 2 + p2 + p1 * 2 + p0 + q0 + q1, 3);
                Set(samples, lineBase, position, step, axisLimit, -2, value, bitDepth);
                value = Round(p3 + p2 + p1 + p0 * 2 + q0 + q1 + q2, 3);
                Set(samples, lineBase, position, step, axisLimit, -1, value, bitDepth);
                value = Round(p2 + p1 + p0 + q0 * 2 + q1 + q2 + q3, 3);
                Set(samples, lineBase, position, step, axisLimit, 0, value, bitDepth);
                value = Round(p1 + p0 + q0 + q1 * 2 + q2 + q3 * 2, 3);
                Set(samples, lineBase, position, step, axisLimit, 1, value, bitDepth);
                value = Round(p0 + q0 + q1 + q2 * 2 + q3 * 3, 3);
                Set(samples, lineBase, position, step, axisLimit, 2, value, bitDepth);
                return;
            }
            // Each weight set sums to 16 and is rounded by 4 bits. Outputs cover offsets -6..5
            // (p5..q5); p6 and q6 are only inputs.
            int result = Round(p6 * 7 + p5 * 2 + p4 * 2 + p3 + p2 + p1 + p0 + q0, 4);
            Set(samples, lineBase, position, step, axisLimit, -6, result, bitDepth);
            result = Round(p6 * 5 + p5 * 2 + p4 * 2 + p3 * 2 + p2 + p1 + p0 + q0 + q1, 4);
            Set(samples, lineBase, position, step, axisLimit, -5, result, bitDepth);
            result = Round(p6 * 4 + p5 + p4 * 2 + p3 * 2 + p2 * 2 + p1 + p0 + q0 + q1 + q2, 4);
            Set(samples, lineBase, position, step, axisLimit, -4, result, bitDepth);
            result = Round(p6 * 3 + p5 + p4 + p3 * 2 + p2 * 2 + p1 * 2 + p0 + q0 + q1 + q2 + q3, 4);
            Set(samples, lineBase, position, step, axisLimit, -3, result, bitDepth);
            result = Round(p6 * 2 + p5 + p4 + p3 + p2 * 2 + p1 * 2 + p0 * 2 + q0 + q1 + q2 + q3 + q4,
              4);
            Set(samples, lineBase, position, step, axisLimit, -2, result, bitDepth);
            result = Round(p6 + p5 + p4 + p3 + p2 + p1 * 2 + p0 * 2 + q0 * 2 + q1 + q2 + q3 + q4 + q5,
              4);
            Set(samples, lineBase, position, step, axisLimit, -1, result, bitDepth);
            result = Round(p5 + p4 + p3 + p2 + p1 + p0 * 2 + q0 * 2 + q1 * 2 + q2 + q3 + q4 + q5 + q6,
              4);
            Set(samples, lineBase, position, step, axisLimit, 0, result, bitDepth);
            result = Round(p4 + p3 + p2 + p1 + p0 + q0 * 2 + q1 * 2 + q2 * 2 + q3 + q4 + q5 + q6 * 2,
              4);
            Set(samples, lineBase, position, step, axisLimit, 1, result, bitDepth);
            result = Round(p3 + p2 + p1 + p0 + q0 + q1 * 2 + q2 * 2 + q3 * 2 + q4 + q5 + q6 * 3, 4);
            Set(samples, lineBase, position, step, axisLimit, 2, result, bitDepth);
            result = Round(p2 + p1 + p0 + q0 + q1 + q2 * 2 + q3 * 2 + q4 * 2 + q5 + q6 * 4, 4);
            Set(samples, lineBase, position, step, axisLimit, 3, result, bitDepth);
            result = Round(p1 + p0 + q0 + q1 + q2 + q3 * 2 + q4 * 2 + q5 * 2 + q6 * 5, 4);
            Set(samples, lineBase, position, step, axisLimit, 4, result, bitDepth);
            result = Round(p0 + q0 + q1 + q2 + q3 + q4 * 2 + q5 * 2 + q6 * 7, 4);
            Set(samples, lineBase, position, step, axisLimit, 5, result, bitDepth);
        }

        /// <summary>
        /// Works in a signed domain centred on the midpoint (128 at 8 bits, 512 at 10). It changes
        /// p0 and q0, plus p1 and q1 when variance is low.
        /// </summary>
        private static void Filter4(ushort[] samples, int lineBase, int position, int step,
          int axisLimit, bool highVariance, int p1, int p0, int q0, int q1, int bitDepth)
        {
            int shift = bitDepth - 8;
            int midpoint = 128 << shift;
            int ps1 = p1 - midpoint;
            int ps0 = p0 - midpoint;
            int qs0 = q0 - midpoint;
            int qs1 = q1 - midpoint;
            // At 8 bits with p1 = p0 = 100 and q0 = q1 = 110 and low variance: filter is 30,
            // filter1 = 34 >> 3 = 4 and filter2 = 33 >> 3 = 4. So q0 becomes 106 and p0 104, and
            // outer = 2 moves q1 to 108 and p1 to 102.
            int filter = (highVariance ? ClampSigned(ps1 - qs1, bitDepth) : 0) +
              3 * (qs0 - ps0);
            filter = ClampSigned(filter, bitDepth);
            int filter1 = ClampSigned(filter + 4, bitDepth) >> 3;
            int filter2 = ClampSigned(filter + 3, bitDepth) >> 3;
            Set(samples, lineBase, position, step, axisLimit, 0,
              ClampSigned(qs0 - filter1, bitDepth) + midpoint, bitDepth);
            Set(samples, lineBase, position, step, axisLimit, -1,
              ClampSigned(ps0 + filter2, bitDepth) + midpoint, bitDepth);
            if (highVariance)
                return;
            int outer = Round(filter1, 1);
            Set(samples, lineBase, position, step, axisLimit, 1,
              ClampSigned(qs1 - outer, bitDepth) + midpoint, bitDepth);
            Set(samples, lineBase, position, step, axisLimit, -2,
              ClampSigned(ps1 + outer, bitDepth) + midpoint, bitDepth);
        }

        /// <summary>
        /// The 4-tap edge test requires each inner step to stay within limit and |p0-q0|*2 +
        /// |p1-q1|/2 to stay within blimit. For example, p1 100, p0 104, q0 110, q1 112 gives 12 +
        /// 6 = 18.
        /// </summary>
        private static bool FilterMask2(int limit, int blimit, int p1, int p0, int q0, int q1)
        {
            if (Math.Abs(p1 - p0) > limit ||
              Math.Abs(q1 - q0) > limit)
                return false;
            return Math.Abs(p0 - q0) * 2 + Math.Abs(p1 - q1) / 2 <= blimit;
        }

        /// <summary>
        /// Same test, extended to the p2 and q2 steps for the 6-tap filter.
        /// </summary>
        private static bool FilterMask3(int limit, int blimit, int p2, int p1, int p0, int q0,
          int q1, int q2)
        {
            if (Math.Abs(p2 - p1) > limit ||
              Math.Abs(p1 - p0) > limit ||
              Math.Abs(q1 - q0) > limit ||
              Math.Abs(q2 - q1) > limit)
                return false;
            return Math.Abs(p0 - q0) * 2 + Math.Abs(p1 - q1) / 2 <= blimit;
        }

        /// <summary>
        /// Same test, reaching p3 and q3 for the 8- and 14-tap filters.
        /// </summary>
        private static bool FilterMask(int limit, int blimit, int p3, int p2, int p1, int p0,
          int q0, int q1, int q2, int q3)
        {
            if (Math.Abs(p3 - p2) > limit ||
              Math.Abs(p2 - p1) > limit ||
              Math.Abs(p1 - p0) > limit ||
              Math.Abs(q1 - q0) > limit ||
              Math.Abs(q2 - q1) > limit ||
              Math.Abs(q3 - q2) > limit)
                return false;
            return Math.Abs(p0 - q0) * 2 + Math.Abs(p1 - q1) / 2 <= blimit;
        }

        /// <summary>
        /// True when p1 and p2 each lie within threshold of p0, and q1 and q2 within threshold of
        /// q0.
        /// </summary>
        private static bool FlatMask(int threshold, int p2, int p1, int p0, int q0, int q1, int q2)
        {
            return Math.Abs(p1 - p0) <= threshold && Math.Abs(q1 - q0) <= threshold &&
              Math.Abs(p2 - p0) <= threshold && Math.Abs(q2 - q0) <= threshold;
        }

        /// <summary>
        /// Same flatness check for the taps 5 to 7 samples from the edge on each side.
        /// </summary>
        private static bool FlatOuterMask(int threshold, int p6, int p5, int p4, int p0, int q0,
          int q4, int q5, int q6)
        {
            return Math.Abs(p4 - p0) <= threshold && Math.Abs(q4 - q0) <= threshold &&
              Math.Abs(p5 - p0) <= threshold && Math.Abs(q5 - q0) <= threshold &&
              Math.Abs(p6 - p0) <= threshold && Math.Abs(q6 - q0) <= threshold;
        }

        /// <summary>
        /// Clamps to the signed range of the bit depth, -128..127 at 8 bits.
        /// </summary>
        private static int ClampSigned(int value, int bitDepth)
        {
            int limit = 128 << (bitDepth - 8);
            return Av1Constants.Clip3(-limit, limit - 1, value);
        }

        /// <summary>
        /// Minus binds tighter than &lt;&lt;, so the bias is 1 &lt;&lt; (bits - 1). Round(13, 3) =
        /// 17 &gt;&gt; 3 = 2. Negatives shift arithmetically, so Round(-3, 1) = -1.
        /// </summary>
        private static int Round(int value, int bits)
        {
            return (value + (1 << bits - 1)) >> bits;
        }
    }
}

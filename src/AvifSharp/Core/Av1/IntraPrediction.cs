/*
 * Builds the intra prediction of one block in one plane and writes it straight into the frame's
 * sample array. Predict fills the plane fields of the request, gathers the reconstructed top row
 * and left column into two per-thread buffers, then hands them to exactly one predictor:
 * filter-intra, directional, DC, smooth or paeth. Both buffers put the shared top-left corner at
 * index 0 and the edge samples from index 1, so edge sample k of the row or column sits at index k
 * + 1. The directional path may filter these buffers in place, or swap in upsampled copies, before
 * interpolating. Every predictor stores samples through Write, which clips values to the bit depth
 * and drops positions outside the plane.
 */
namespace AvifSharp.Core.Av1
{
    using System;

    /// <summary>
    /// Computes the predictor for every intra prediction mode of AV1 (the &quot;intra prediction process&quot; of the
    /// specification): the three regular prediction models (DC, paeth and smooth), the eight directional displacements
    /// with their angle delta and intra edge filtering/upsampling, and the five filter-intra predictors.
    /// </summary>
    /// <remarks>
    /// The prediction samples are written directly into the frame being decoded, which is what intra prediction
    /// requires (it references the <em>reconstructed</em>, not the predicted, neighbouring samples).
    /// </remarks>
    internal static class IntraPrediction
    {
        /// <summary>When set, every prediction is reported through this writer.</summary>
        public static System.IO.TextWriter Trace;

        /// <summary>
        /// Per-thread scratch for the top edge. Index 0 is the corner and indices 1 to width +
        /// height are the row above, extended to the right. The 129 entries allocated in Predict
        /// cover blocks whose sides add up to at most 128, such as 64x64. A [ThreadStatic] field
        /// starts null on every thread, so Predict allocates it lazily instead of using an
        /// initializer.
        /// </summary>
        [ThreadStatic]
        private static int[] _above;

        /// <summary>
        /// Per-thread scratch for the left edge, laid out like _above. Index 0 is the same corner
        /// and indices 1 onwards are the column left of the block, extended downwards.
        /// </summary>
        [ThreadStatic]
        private static int[] _left;

        /// <summary>
        /// Intra edge filter kernels, one row per strength from 1 to 3 and selected as strength -
        /// 1. Each row's five taps sum to 16, which is why FilterEdge normalises with a shift of 4.
        /// </summary>
        private static readonly int[][] EdgeKernel = new int[][]
        {
            new int[] { 0, 4, 8, 4, 0 },
            new int[] { 0, 5, 6, 5, 0 },
            new int[] { 2, 4, 4, 4, 2 },
        };

        /// <summary>Applies the prediction described by <paramref name="request"/> to <paramref name="frame"/>.</summary>
        public static void Predict(YuvFrame frame, IntraPredictionRequest request)
        {
            if (IntraPrediction.Trace != null)
            {
                // Writes one line per predicted block, giving the plane, origin, mode, the four
                // availability flags and the clip limits.
                IntraPrediction.Trace.WriteLine("pred p=" + request.Plane + " x=" + request.X + " y=" + request.Y + " " + request.Mode + " L=" + (request.HaveLeft ? 1 : 0) + " A=" + (request.HaveAbove ? 1 : 0) + " AR=" + (request.HaveAboveRight ? 1 : 0) + " BL=" + (request.HaveBelowLeft ? 1 : 0) + " maxX=" + request.MaxX + " maxY=" + request.MaxY);
            }

            // Block sides come as base-2 logarithms, so a Log2Width of 3 gives a width of 8.
            int width = 1 << request.Log2Width;
            int height = 1 << request.Log2Height;
            // The request's plane fields have to be filled before GatherReferences, At and Write
            // run, because all three read the samples, stride and height through the request. The
            // stride is the plane width, so rows are packed without padding.
            request.Samples = frame.Planes[request.Plane];
            request.Stride = frame.PlaneWidth[request.Plane];
            request.PlaneHeight = frame.PlaneHeight[request.Plane];
            // Largest legal sample value, for example 1023 at a bit depth of 10. Write clips to
            // it.
            request.MaxSample = (1 << request.BitDepth) - 1;

            // Both edge buffers are reused on the same thread across calls. Each call rewrites
            // index 0 and indices 1 to width + height before any predictor reads them.
            int[] above = IntraPrediction._above;
            if (above == null)
            {
                above = new int[129];
                IntraPrediction._above = above;
            }

            int[] left = IntraPrediction._left;
            if (left == null)
            {
                left = new int[129];
                IntraPrediction._left = left;
            }

            // The neighbours have to be read before any predictor writes, because the predictors
            // overwrite the same plane from which the references come.
            IntraPrediction.GatherReferences(frame, ref request, width, height, above, left);

            // Filter-intra takes precedence over the mode, so when it is enabled the Mode value is
            // not consulted at all.
            if (request.UseFilterIntra)
            {
                IntraPrediction.PredictFilterIntra(frame, ref request, width, height, above, left);
                return;
            }

            // Directional modes are tested before the switch, so the switch only needs the
            // non-directional modes. Any other value is reported as a format error.
            if (Av1Constants.IsDirectional(request.Mode))
            {
                IntraPrediction.PredictDirectional(frame, ref request, width, height, above, left);
                return;
            }

            switch (request.Mode)
            {
                case PredictionMode.DcPred:
                    IntraPrediction.PredictDc(frame, ref request, width, height, above, left);
                    break;

                case PredictionMode.SmoothPred:
                case PredictionMode.SmoothVPred:
                case PredictionMode.SmoothHPred:
                    IntraPrediction.PredictSmooth(frame, ref request, width, height, above, left);
                    break;

                case PredictionMode.PaethPred:
                    IntraPrediction.PredictPaeth(frame, ref request, width, height, above, left);
                    break;

                default:
                    throw new Av1FormatException("Unexpected intra mode " + request.Mode + ".");
            }
        }

        /// <summary>
        /// Collects the reconstructed top and left neighbours of the block, extended as the specification requires.
        /// </summary>
        private static void GatherReferences(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            // Copies the request fields into locals for the many At calls below.
            int originX = request.X;
            int originY = request.Y;
            int maxX = request.MaxX;
            int maxY = request.MaxY;
            // Mid-range value for the bit depth, for example 128 at 8 bits. The missing-edge
            // fallbacks below are offset from it by -1 for the top row and +1 for the left column.
            int defaultSample = 1 << (request.BitDepth - 1);

            ushort[] samples = request.Samples;
            int stride = request.Stride;
            int planeHeight = request.PlaneHeight;

            // The top row: above[1..] holds the samples above the block, extended to the right.
            int edgeLength = width + height;
            // No row above, but a left column: the whole top row repeats the sample just left of
            // the block's first row.
            if (!request.HaveAbove && request.HaveLeft)
            {
                int value = At(samples, stride, planeHeight, originX - 1, originY);
                for (int j = 0; j < edgeLength; j++)
                {
                    above[j + 1] = value;
                }
            }
            else if (!request.HaveAbove)
            {
                // Neither neighbour exists, so the top row is the mid-range value minus one, for
                // example 127 at 8 bits.
                for (int j = 0; j < edgeLength; j++)
                {
                    above[j + 1] = defaultSample - 1;
                }
            }
            else
            {
                // Last column that may be read above the block. It is 2 * width columns when the
                // above-right block is available and width otherwise, and never past maxX. For
                // example, originX 16, width 8, above-right available and maxX 100 give min(100,
                // 31) = 31. Positions past it repeat column 31.
                int rightLimit = Math.Min(maxX, originX + (request.HaveAboveRight ? 2 * width : width) - 1);
                for (int j = 0; j < edgeLength; j++)
                {
                    // The row above the block is read at originY - 1. Columns past rightLimit are
                    // clamped to it, so the edge is padded with its last available sample.
                    above[j + 1] = At(samples, stride, planeHeight, Math.Min(rightLimit, originX + j), originY - 1);
                }
            }

            // The left column: left[1..] holds the samples left of the block, extended downwards.
            if (!request.HaveLeft && request.HaveAbove)
            {
                // No left column, but a row above: the whole left column repeats the sample
                // directly above the block's first column.
                int value = At(samples, stride, planeHeight, originX, originY - 1);
                for (int i = 0; i < edgeLength; i++)
                {
                    left[i + 1] = value;
                }
            }
            else if (!request.HaveLeft)
            {
                for (int i = 0; i < edgeLength; i++)
                {
                    // Neither neighbour exists, so the left column is the mid-range value plus
                    // one, for example 129 at 8 bits.
                    left[i + 1] = defaultSample + 1;
                }
            }
            else
            {
                // Last row that may be read left of the block, analogous to rightLimit. It allows
                // 2 * height rows when below-left is available and never goes past maxY.
                int bottomLimit = Math.Min(maxY, originY + (request.HaveBelowLeft ? 2 * height : height) - 1);
                for (int i = 0; i < edgeLength; i++)
                {
                    left[i + 1] = At(samples, stride, planeHeight, originX - 1, Math.Min(bottomLimit, originY + i));
                }
            }

            // The top-left corner.
            int corner;
            // The corner comes from the diagonal neighbour only when both edges exist. Otherwise
            // it falls back to the one available edge's first sample, or to the mid-range value.
            if (request.HaveAbove && request.HaveLeft)
            {
                corner = At(samples, stride, planeHeight, originX - 1, originY - 1);
            }
            else if (request.HaveAbove)
            {
                corner = At(samples, stride, planeHeight, originX, originY - 1);
            }
            else if (request.HaveLeft)
            {
                corner = At(samples, stride, planeHeight, originX - 1, originY);
            }
            else
            {
                corner = defaultSample;
            }

            // Both buffers store the same corner at index 0. Paeth and filter-intra read it from
            // above[0], and the directional predictors may read it from either edge.
            above[0] = corner;
            left[0] = corner;
        }

        /// <summary>The DC predictor: the rounded average of the available neighbours.</summary>
        private static void PredictDc(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            int average;
            // With both edges, the average covers width + height samples with a half-divisor
            // rounding term. For example, an 8x4 block sums 12 samples, adds 6 and divides by 12.
            // A real division is needed because the total is not a power of two when the sides
            // differ.
            if (request.HaveLeft && request.HaveAbove)
            {
                int sum = 0;
                for (int i = 0; i < width; i++)
                {
                    sum += above[i + 1];
                }

                for (int i = 0; i < height; i++)
                {
                    sum += left[i + 1];
                }

                average = (sum + ((width + height) >> 1)) / (width + height);
            }
            else if (request.HaveLeft)
            {
                int sum = 0;
                for (int i = 0; i < height; i++)
                {
                    sum += left[i + 1];
                }

                // With one edge, the count is a power of two, so a shift replaces the division.
                // For a height of 8 this is (sum + 4) >> 3.
                average = (sum + (height >> 1)) >> request.Log2Height;
            }
            else if (request.HaveAbove)
            {
                int sum = 0;
                for (int i = 0; i < width; i++)
                {
                    sum += above[i + 1];
                }

                average = (sum + (width >> 1)) >> request.Log2Width;
            }
            else
            {
                // With no neighbours, DC ignores the gathered fallbacks and uses the exact
                // mid-range value.
                average = 1 << (request.BitDepth - 1);
            }

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    IntraPrediction.Write(frame, ref request, j, i, average);
                }
            }
        }

        /// <summary>The paeth predictor.</summary>
        private static void PredictPaeth(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            // The corner acts as the top-left neighbour of every sample in the block.
            int topLeft = above[0];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int aboveValue = above[j + 1];
                    int leftValue = left[i + 1];
                    // Paeth estimate: above + left - corner. The predictor then picks whichever of
                    // the three neighbours lies closest to this estimate.
                    int baseValue = aboveValue + leftValue - topLeft;
                    int leftDistance = Math.Abs(baseValue - leftValue);
                    int topDistance = Math.Abs(baseValue - aboveValue);
                    int cornerDistance = Math.Abs(baseValue - topLeft);
                    // Ties go to the left sample first, then to the above sample. For example,
                    // above 100, left 80 and corner 90 give an estimate of 90 with distances 10,
                    // 10 and 0, so the corner value 90 is chosen.
                    int value = leftDistance <= topDistance && leftDistance <= cornerDistance
                        ? leftValue
                        : (topDistance <= cornerDistance ? aboveValue : topLeft);
                    IntraPrediction.Write(frame, ref request, j, i, value);
                }
            }
        }

        /// <summary>The smooth, smooth-vertical and smooth-horizontal predictors.</summary>
        private static void PredictSmooth(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            // Each block size has its own run of weights in one shared table. The horizontal
            // weights are found by width and the vertical ones by height.
            byte[] weights = Av1IntraTables.SmoothWeights;
            int weightsBase = Av1IntraTables.SmoothWeightOffset(width);
            int weightsLeftBase = Av1IntraTables.SmoothWeightOffset(height);
            // above[width] is the last sample of the top row and left[height] the last of the left
            // column. They stand in for the missing right column and bottom row.
            int rightSample = above[width];
            int bottomSample = left[height];

            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int value;
                    if (request.Mode == PredictionMode.SmoothVPred)
                    {
                        int weight = weights[weightsLeftBase + i];
                        value = Av1Constants.RoundShift(
                            (weight * above[j + 1]) + ((256 - weight) * bottomSample), 8);
                    }
                    else if (request.Mode == PredictionMode.SmoothHPred)
                    {
                        int weight = weights[weightsBase + j];
                        value = Av1Constants.RoundShift(
                            (weight * left[i + 1]) + ((256 - weight) * rightSample), 8);
                    }
                    else
                    {
                        int weightVertical = weights[weightsLeftBase + i];
                        int weightHorizontal = weights[weightsBase + j];
                        // Both blends carry a total weight of 256 each, 512 in all, so the
                        // combined sum is rounded down by 9 bits instead of 8.
                        value = Av1Constants.RoundShift(
                            (weightVertical * above[j + 1])
                            + ((256 - weightVertical) * bottomSample)
                            + (weightHorizontal * left[i + 1])
                            + ((256 - weightHorizontal) * rightSample),
                            9);
                    }

                    IntraPrediction.Write(frame, ref request, j, i, value);
                }
            }
        }

        /// <summary>The filter-intra predictors.</summary>
        private static void PredictFilterIntra(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            // Tap set for the chosen filter-intra mode: eight rows, one per position in a 4x2
            // cell, each holding seven coefficients.
            sbyte[][] taps = Av1IntraTables.FilterIntraTaps[request.FilterIntraMode];
            // Working grid of (height + 1) x (width + 1). Row 0 holds the corner and the top edge,
            // column 0 the left edge, and the predicted samples fill the rest at an offset of one.
            int[][] predictionSamples = new int[height + 1][];
            for (int i = 0; i <= height; i++)
            {
                predictionSamples[i] = new int[width + 1];
            }

            predictionSamples[0][0] = above[0];
            for (int j = 0; j < width; j++)
            {
                predictionSamples[0][j + 1] = above[j + 1];
            }

            for (int i = 0; i < height; i++)
            {
                predictionSamples[i + 1][0] = left[i + 1];
            }

            // Each filter-intra predictor handles a 4x2 region that depends on the row above it and the two samples
            // to its left, all of which are already known.
            for (int row = 0; row < height / 2; row++)
            {
                for (int column = 0; column < width / 4; column++)
                {
                    int predictionRow = row * 2;
                    int predictionColumn = column * 4;
                    // Neighbour layout: 0 is the cell's top-left, 1 to 4 the four samples above
                    // it, and 5 and 6 the samples left of its first and second rows.
                    int[] neighbour = new int[7];
                    neighbour[0] = predictionSamples[predictionRow][predictionColumn];
                    for (int n = 0; n < 4; n++)
                    {
                        neighbour[1 + n] = predictionSamples[predictionRow][predictionColumn + 1 + n];
                    }

                    neighbour[5] = predictionSamples[predictionRow + 1][predictionColumn];
                    neighbour[6] = predictionSamples[Math.Min(height, predictionRow + 2)][predictionColumn];

                    for (int y = 0; y < 2; y++)
                    {
                        for (int x = 0; x < 4; x++)
                        {
                            // The tap row is chosen by the output position inside the cell, so x =
                            // 1, y = 1 uses tap row 5.
                            sbyte[] tap = taps[(y * 4) + x];
                            int sum = 0;
                            for (int k = 0; k < 7; k++)
                            {
                                sum += tap[k] * neighbour[k];
                            }

                            // The weighted sum can be negative, so it is rounded symmetrically by
                            // RoundShiftSigned before being clipped to the bit depth.
                            int value = Av1Constants.ClipPixel(
                                IntraPrediction.RoundShiftSigned(sum, 4), request.BitDepth);
                            // Storing back into the grid is what lets the cells to the right and
                            // below use this output as their neighbour.
                            predictionSamples[predictionRow + 1 + y][predictionColumn + 1 + x] = value;
                        }
                    }
                }
            }

            // Only the interior of the grid is written out. Row 0 and column 0 are the reference
            // edges.
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    IntraPrediction.Write(frame, ref request, j, i, predictionSamples[i + 1][j + 1]);
                }
            }
        }

        /// <summary>
        /// The directional predictor. This is the specification's &quot;directional zone&quot; 1, 2 and 3 prediction,
        /// preceded by the intra edge filtering and upsampling of the two edges when they apply.
        /// </summary>
        private static void PredictDirectional(YuvFrame frame, ref IntraPredictionRequest request, int width, int height, int[] above, int[] left)
        {
            // Final angle in degrees: the mode's base angle plus three degrees per angle-delta
            // step, so a base of 45 with a delta of 2 gives 51.
            int angle = Av1Constants.ModeToAngle[(int)request.Mode] + (request.AngleDelta * 3);

            bool upsampledAbove = false;
            bool upsampledLeft = false;
            // Extra offsets are the Reference origin: 1 skips the corner at index 0. They become 2
            // when an edge is upsampled, because that edge then starts with two entries before the
            // first real sample.
            int aboveExtra = 1;
            int leftExtra = 1;

            if (request.EnableIntraEdgeFilter)
            {
                // Exact vertical and horizontal predictions copy the edge unfiltered, so filtering
                // is skipped for them. Upsampling is also never chosen there, because the angle
                // deviations are 0 or 90.
                if (angle != 90 && angle != 180)
                {
                    // Only angles between the two edges read the corner between them, and only
                    // blocks with width + height of at least 24 smooth it.
                    if (angle > 90 && angle < 180 && width + height >= 24)
                    {
                        IntraPrediction.FilterCorner(above, left);
                    }

                    bool neighbourIsSmooth = request.NeighbourIsSmooth;
                    if (request.HaveAbove)
                    {
                        // Strength is chosen by how far the angle deviates from vertical, for
                        // example 23 degrees at an angle of 113.
                        int strength = IntraPrediction.EdgeFilterStrength(width, height, neighbourIsSmooth, angle - 90);
                        // Entries to filter: the visible part of the top row (clamped by MaxX),
                        // plus height more for angles below 90 that reach past the block, plus one
                        // for the corner. For example, width 8 at X 0 with angle 45 filters 17
                        // entries.
                        int count = Math.Min(width, request.MaxX - request.X + 1) + (angle < 90 ? height : 0) + 1;
                        IntraPrediction.FilterEdge(above, count, strength);
                    }

                    if (request.HaveLeft)
                    {
                        int strength = IntraPrediction.EdgeFilterStrength(width, height, neighbourIsSmooth, angle - 180);
                        // The same count for the left column, with height clamped by MaxY. Angles
                        // above 180 add width more entries for the part that reaches below the
                        // block.
                        int count = Math.Min(height, request.MaxY - request.Y + 1) + (angle > 180 ? width : 0) + 1;
                        IntraPrediction.FilterEdge(left, count, strength);
                    }
                }

                // Upsampling is decided after filtering, so it doubles the already filtered edge.
                upsampledAbove = IntraPrediction.UseEdgeUpsample(width, height, request.NeighbourIsSmooth, angle - 90);
                if (upsampledAbove)
                {
                    // UpsampleEdge returns a new array, so the local now refers to it and the
                    // thread buffer keeps the filtered samples at their original resolution.
                    above = IntraPrediction.UpsampleEdge(above, width + (angle < 90 ? height : 0), request.BitDepth);
                    aboveExtra = 2;
                }

                upsampledLeft = IntraPrediction.UseEdgeUpsample(width, height, request.NeighbourIsSmooth, angle - 180);
                if (upsampledLeft)
                {
                    left = IntraPrediction.UpsampleEdge(left, height + (angle > 180 ? width : 0), request.BitDepth);
                    leftExtra = 2;
                }
            }

            // With an upsampled edge, positions count half samples, so every 6-bit position shift
            // below uses one bit less.
            int aboveShift = upsampledAbove ? 1 : 0;
            int leftShift = upsampledLeft ? 1 : 0;

            // Vertical and horizontal directions copy the edge directly.
            if (angle == 90)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        IntraPrediction.Write(frame, ref request, j, i, above[j + 1]);
                    }
                }

                return;
            }

            if (angle == 180)
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        IntraPrediction.Write(frame, ref request, j, i, left[i + 1]);
                    }
                }

                return;
            }

            if (angle < 90)
            {
                // Zone 1: the prediction is copied from the above edge.
                int dx = IntraPrediction.Derivative(angle);
                // Last valid position along the extended top row, in edge units. Positions from
                // here on take the final sample instead of interpolating.
                int maxBaseX = (width + height - 1) << aboveShift;
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Positions are in 1/64 of a sample. indexX is the whole part, and shift
                        // keeps the fraction in 1/32 steps for the two-tap blend. For example,
                        // with a dx of 80 and row 0, the product is 80, indexX is 1 and shift is
                        // 8, so the blend takes 24/32 of one sample and 8/32 of the next.
                        int product = (i + 1) * dx;
                        int indexX = product >> (6 - aboveShift);
                        int baseX = indexX + (j << aboveShift);
                        int shift = ((product << aboveShift) >> 1) & 0x1f;
                        int value = baseX < maxBaseX
                            ? Av1Constants.RoundShift(
                                (IntraPrediction.Reference(above, baseX, aboveExtra) * (32 - shift))
                                + (IntraPrediction.Reference(above, baseX + 1, aboveExtra) * shift),
                                5)
                            : IntraPrediction.Reference(above, maxBaseX, aboveExtra);
                        IntraPrediction.Write(frame, ref request, j, i, value);
                    }
                }

                return;
            }

            if (angle < 180)
            {
                // Zone 2: the prediction uses the above edge, falling back to the left edge.
                int dx = IntraPrediction.Derivative(180 - angle);
                int dy = IntraPrediction.Derivative(angle - 90);
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        // Horizontal position of the ray on the top row, measured back from column
                        // j. An arithmetic shift floors negative values, so positions left of the
                        // block give negative baseX.
                        int x = (j << 6) - ((i + 1) * dx);
                        int baseX = x >> (6 - aboveShift);
                        int value;
                        // A base of -1, or -2 when upsampled, still falls on the corner side of
                        // the top edge. Anything further left is projected onto the left column
                        // instead.
                        if (baseX >= -(1 << aboveShift))
                        {
                            int shift = (x << aboveShift >> 1) & 0x1f;
                            value = Av1Constants.RoundShift(
                                (IntraPrediction.Reference(above, baseX, aboveExtra) * (32 - shift))
                                + (IntraPrediction.Reference(above, baseX + 1, aboveExtra) * shift),
                                5);
                        }
                        else
                        {
                            // Fallback projection onto the left column, with dy measuring how far
                            // the ray drops per column.
                            int y = (i << 6) - ((j + 1) * dy);
                            int baseY = y >> (6 - leftShift);
                            int shift = (y << leftShift >> 1) & 0x1f;
                            value = Av1Constants.RoundShift(
                                (IntraPrediction.Reference(left, baseY, leftExtra) * (32 - shift))
                                + (IntraPrediction.Reference(left, baseY + 1, leftExtra) * shift),
                                5);
                        }

                        IntraPrediction.Write(frame, ref request, j, i, value);
                    }
                }

                return;
            }

            // Zone 3: the prediction is copied from the left edge.
            int derivative = IntraPrediction.Derivative(270 - angle);
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    int product = (j + 1) * derivative;
                    int indexY = product >> (6 - leftShift);
                    int baseY = indexY + (i << leftShift);
                    int shift = ((product << leftShift) >> 1) & 0x1f;
                    int value = Av1Constants.RoundShift(
                        (IntraPrediction.Reference(left, baseY, leftExtra) * (32 - shift))
                        + (IntraPrediction.Reference(left, baseY + 1, leftExtra) * shift),
                        5);
                    IntraPrediction.Write(frame, ref request, j, i, value);
                }
            }
        }

        /// <summary>Reads an edge sample, clipping the index to the edge buffer.</summary>
        private static int Reference(int[] edge, int index, int origin)
        {
            // The origin turns edge positions into buffer indices, so position -1 with origin 1
            // reads the corner at index 0. Indices past either end are clamped to the first or
            // last entry.
            int realIndex = index + origin;
            if (realIndex < 0)
            {
                realIndex = 0;
            }

            if (realIndex >= edge.Length)
            {
                realIndex = edge.Length - 1;
            }

            return edge[realIndex];
        }

        /// <summary>The inverse derivative of a directional angle.</summary>
        private static int Derivative(int angle)
        {
            // Looks up the per-angle step of a directional ray in the derivative table. The step
            // is in 1/64 sample units, since the directional code shifts it by 6.
            return Av1IntraTables.DrIntraDerivative[angle];
        }

        /// <summary>Smooths the corner sample shared by the two edges.</summary>
        private static void FilterCorner(int[] above, int[] left)
        {
            // Weighted 5, 6 and 5 average (out of 16) of the first left sample, the corner and the
            // first above sample. It is stored in both buffers so that they keep sharing one
            // corner.
            int value = Av1Constants.RoundShift((left[1] * 5) + (above[0] * 6) + (above[1] * 5), 4);
            above[0] = value;
            left[0] = value;
        }

        /// <summary>The intra edge filter strength for a block size and a deviation from the prediction angle.</summary>
        private static int EdgeFilterStrength(int width, int height, bool smooth, int delta)
        {
            // Strength grows with the block's width + height and with the angle's distance from
            // the edge direction. For example, an 8x8 block (size 16) whose neighbours are not
            // smooth gets strength 1 at a deviation of 45.
            int absoluteDelta = Math.Abs(delta);
            int size = width + height;
            int strength = 0;

            if (!smooth)
            {
                if (size <= 8)
                {
                    if (absoluteDelta >= 56)
                    {
                        strength = 1;
                    }
                }
                else if (size <= 16)
                {
                    if (absoluteDelta >= 40)
                    {
                        strength = 1;
                    }
                }
                else if (size <= 24)
                {
                    if (absoluteDelta >= 32)
                    {
                        strength = 3;
                    }
                    else if (absoluteDelta >= 16)
                    {
                        strength = 2;
                    }
                    else if (absoluteDelta >= 8)
                    {
                        strength = 1;
                    }
                }
                else if (size <= 32)
                {
                    if (absoluteDelta >= 32)
                    {
                        strength = 3;
                    }
                    else if (absoluteDelta >= 4)
                    {
                        strength = 2;
                    }
                    else
                    {
                        strength = 1;
                    }
                }
                else
                {
                    // Blocks with width + height over 32 whose neighbours are not smooth always
                    // get the strongest filter, whatever the angle.
                    strength = 3;
                }
            }
            else
            {
                if (size <= 8)
                {
                    if (absoluteDelta >= 64)
                    {
                        strength = 2;
                    }
                    else if (absoluteDelta >= 40)
                    {
                        strength = 1;
                    }
                }
                else if (size <= 16)
                {
                    if (absoluteDelta >= 48)
                    {
                        strength = 2;
                    }
                    else if (absoluteDelta >= 20)
                    {
                        strength = 1;
                    }
                }
                else if (size <= 24)
                {
                    if (absoluteDelta >= 4)
                    {
                        strength = 3;
                    }
                }
                else
                {
                    strength = 3;
                }
            }

            return strength;
        }

        /// <summary>Determines whether the edge should be upsampled before use.</summary>
        private static bool UseEdgeUpsample(int width, int height, bool smooth, int delta)
        {
            int absoluteDelta = Math.Abs(delta);
            int size = width + height;
            // No upsampling for a deviation of 0, which is the edge's own direction, or of 40
            // degrees or more.
            if (absoluteDelta <= 0 || absoluteDelta >= 40)
            {
                return false;
            }

            // Smooth neighbours allow upsampling only up to width + height of 8, others up to 16.
            // So an 8x8 block that is not smooth, at a deviation of 23, is upsampled.
            return smooth ? size <= 8 : size <= 16;
        }

        /// <summary>Filters an edge in place with the intra edge filter.</summary>
        private static void FilterEdge(int[] edge, int count, int strength)
        {
            if (strength == 0 || count <= 0)
            {
                return;
            }

            // The original values are copied first so that every output is computed from
            // unfiltered inputs, not from samples already filtered in this pass.
            int limit = Math.Min(count, edge.Length);
            int[] oldValues = new int[limit];
            Array.Copy(edge, oldValues, limit);

            // Index 0, the corner, is used as input but never rewritten here.
            for (int i = 1; i < limit; i++)
            {
                int sum = 0;
                for (int j = 0; j < 5; j++)
                {
                    // Taps that fall outside the filtered range reuse the nearest end sample. For
                    // example, strength 1 on 100, 120 and 140 at index 1 gives (1920 + 8) >> 4 =
                    // 120.
                    int sample = Av1Constants.Clip3(0, limit - 1, i - 2 + j);
                    sum += IntraPrediction.EdgeKernel[strength - 1][j] * oldValues[sample];
                }

                edge[i] = (sum + 8) >> 4;
            }
        }

        /// <summary>Doubles the resolution of an edge with the spec's four-tap upsampling filter.</summary>
        private static int[] UpsampleEdge(int[] edge, int count, int bitDepth)
        {
            if (count <= 0)
            {
                return edge;
            }

            // Padded copy with the edge's first value repeated before it and its last value after
            // it, so the four-tap filter has inputs at both ends.
            int[] dup = new int[count + 3];
            dup[0] = edge[0];
            for (int i = 0; i <= count; i++)
            {
                dup[i + 1] = IntraPrediction.Reference(edge, i - 1, 1);
            }

            dup[count + 2] = IntraPrediction.Reference(edge, count - 1, 1);

            // Even indices hold the original samples (index 2k is edge entry k) and odd indices
            // the new half-sample values. Index 0 keeps the corner.
            int[] upsampled = new int[(2 * count) + 2];
            upsampled[0] = dup[0];
            for (int i = 0; i < count; i++)
            {
                // Four-tap interpolation with taps -1, 9, 9 and -1, summing to 16. For example,
                // 100, 100, 120 and 120 give 1760, which the 4-bit rounding shift brings to 110.
                int sum = (-dup[i]) + (9 * dup[i + 1]) + (9 * dup[i + 2]) - dup[i + 3];
                upsampled[(2 * i) + 1] = Av1Constants.ClipPixel(Av1Constants.RoundShift(sum, 4), bitDepth);
                upsampled[(2 * i) + 2] = dup[i + 2];
            }

            return upsampled;
        }

        /// <summary>Mirrors the spec's <c>RoundingShiftSigned</c>.</summary>
        private static int RoundShiftSigned(int value, int bits)
        {
            // Rounds the magnitude and restores the sign, so equal positive and negative sums
            // round to values of equal size.
            return value < 0
                ? -Av1Constants.RoundShift(-value, bits)
                : Av1Constants.RoundShift(value, bits);
        }

        /// <summary>Reads a sample, clipping the coordinates to the plane's dimensions.</summary>
        private static int At(ushort[] samples, int stride, int planeHeight, int x, int y)
        {
            // Coordinates outside the plane are clamped to its border, so neighbour reads never
            // leave the sample array.
            if (x < 0)
            {
                x = 0;
            }
            else if (x >= stride)
            {
                x = stride - 1;
            }

            if (y < 0)
            {
                y = 0;
            }
            else if (y >= planeHeight)
            {
                y = planeHeight - 1;
            }

            return samples[(y * stride) + x];
        }

        /// <summary>Writes one predicted sample, ignoring positions outside the frame.</summary>
        private static void Write(YuvFrame frame, ref IntraPredictionRequest request, int j, int i, int value)
        {
            int x = request.X + j;
            int y = request.Y + i;
            // Blocks may overhang the right or bottom of the plane, and those samples are not
            // stored.
            if (x >= request.Stride || y >= request.PlaneHeight)
            {
                return;
            }

            // Predictor results can fall outside the sample range and are clipped to 0 to
            // MaxSample before being narrowed to ushort. For example, 1100 becomes 1023 at 10
            // bits.
            int clipped = value < 0 ? 0 : (value > request.MaxSample ? request.MaxSample : value);
            request.Samples[(y * request.Stride) + x] = (ushort)clipped;
        }
    }
}

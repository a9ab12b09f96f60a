using System;

using HeifSharp.Core.Hevc;

namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// Decides the sample adaptive offset of each tree block by measuring, against the source it is
    /// compared with, what a correction along each of the four edge directions would achieve, so that
    /// an offset is kept when it is worth the bits it costs.
    /// </summary>
    /// <remarks>
    /// The measurement has to use exactly the neighbours the decoder will see after the filter, which is
    /// why it works on the samples the deblocking filter has already produced rather than on the
    /// original ones.
    /// </remarks>
    internal sealed class SaoChooser
    {
        private readonly YuvPicture _source;
        private readonly YuvPicture _deblocked;
        private readonly Int32 _lambda;
        /// <summary>
        /// Sums and counts are kept per edge category between the valley and peak ends.
        /// </summary>
        private readonly Int64[] _sums = new Int64[4];
        private readonly Int64[] _counts = new Int64[4];
        private readonly Int32[] _best = new Int32[4];

        public SaoChooser(YuvPicture source, YuvPicture deblocked, Int32 lambda)
        {
            _source = source;
            _deblocked = deblocked;
            _lambda = lambda;
        }

        /// <summary>
        /// The two neighbours a sample is compared with for each of the four edge classes, as the x and
        /// y offsets of the first one followed by those of the second one.
        /// </summary>
        private static readonly Int32[][] Directions = new[]
        {
            new[] { -1, 0, 1, 0 },
            new[] { 0, -1, 0, 1 },
            new[] { -1, -1, 1, 1 },
            new[] { 1, -1, -1, 1 },
        };

        /// <summary>
        /// Fills in the parameters of one tree block, trying each of the four edge classes per component
        /// and keeping the one that lowers the squared error by the most, together with its offsets.
        /// </summary>
        public void Choose(SaoCtbParameters parameters, Int32 lumaX, Int32 lumaY, Int32 ctbSize)
        {
            // Reset leaves every component without an offset unless a choice below sets one.
            parameters.Reset();
            ChooseComponent(parameters, 0, lumaX, lumaY, ctbSize);

            if (_source.IsMonochrome)
            {
                return;
            }

            // Both chroma components share the type and the class, so these are chosen on the first one
            // and the offsets of the second one are fitted to them.
            ChooseComponent(parameters, 1, lumaX, lumaY, ctbSize);
            // The second chroma component follows the first one's type and class without measuring
            // its own.
            parameters.Type[2] = parameters.Type[1];
            parameters.EdgeClass[2] = parameters.EdgeClass[1];
            if (parameters.Type[2] != 0)
            {
                // With the first chroma component off, the second is left off too.
                FitOffsets(parameters, 2, parameters.EdgeClass[2], lumaX, lumaY, ctbSize);
            }
        }

        /// <summary>
        /// Fits the offsets of one component to an edge class already chosen, switching the filter off
        /// for the component when the tree block holds none of its samples.
        /// </summary>
        private void FitOffsets(SaoCtbParameters parameters, Int32 component, Int32 edgeClass, Int32 lumaX, Int32 lumaY, Int32 ctbSize)
        {
            Int32 startX, startY, endX, endY, largest;
            if (!Bounds(component, lumaX, lumaY, ctbSize, out startX, out startY, out endX, out endY, out largest))
            {
                parameters.Type[component] = SaoType.None;
                return;
            }

            Measure(component, edgeClass, startX, startY, endX, endY, largest);
            // Measure leaves its offsets in _best, so they are copied before anything measures
            // again.
            Array.Copy(_best, parameters.Offsets[component], 4);
        }

        /// <summary>
        /// The part of one tree block that falls inside the picture, as chroma sample positions when the
        /// component is not the first one since these are the only coordinates this picture stores
        /// chroma in.
        /// </summary>
        private Boolean Bounds(Int32 component, Int32 lumaX, Int32 lumaY, Int32 ctbSize, out Int32 startX, out Int32 startY, out Int32 endX, out Int32 endY, out Int32 largest)
        {
            var horizontal = component == 0 ? 1 : _source.SubWidthC;
            var vertical = component == 0 ? 1 : _source.SubHeightC;
            startX = lumaX / horizontal;
            startY = lumaY / vertical;
            endX = Math.Min(startX + ctbSize / horizontal, _source.GetWidth(component));
            endY = Math.Min(startY + ctbSize / vertical, _source.GetHeight(component));

            // The largest magnitude an offset can take once it is scaled to the depth.
            largest = (1 << (Math.Min(_source.GetBitDepth(component), 10) - 5)) - 1;
            // False when the tree block lies entirely past the picture's right or bottom edge.
            return startX < endX && startY < endY;
        }

        private void ChooseComponent(SaoCtbParameters parameters, Int32 component, Int32 lumaX, Int32 lumaY, Int32 ctbSize)
        {
            Int32 startX, startY, endX, endY, largest;
            if (!Bounds(component, lumaX, lumaY, ctbSize, out startX, out startY, out endX, out endY, out largest))
            {
                return;
            }

            // Starting at zero means a class is only picked when it lowers the error at all.
            var bestCost = 0L;
            var replacement = -1;

            for (var edgeClass = 0; edgeClass < 4; edgeClass++)
            {
                var cost = Measure(component, edgeClass, startX, startY, endX, endY, largest);
                if (cost < bestCost)
                {
                    bestCost = cost;
                    replacement = edgeClass;
                    // The offsets are copied on each improvement because the next class overwrites
                    // _best.
                    Array.Copy(_best, parameters.Offsets[component], 4);
                }
            }

            // An edge offset is kept only when it pays for the bits it costs.
            if (replacement < 0 || -bestCost < _lambda * 12L)
            {
                return;
            }

            parameters.Type[component] = SaoType.EdgeOffset;
            parameters.EdgeClass[component] = (Byte)replacement;
        }

        /// <summary>
        /// Accumulates, per category, how far the filtered samples sit from the source ones, then derives
        /// from that the offset that minimizes the squared error, which is the mean of the distance
        /// rounded away from zero and clipped to the largest magnitude the depth allows, with the sign
        /// its category requires so the decoder adds a nonnegative number to a valley or a nonpositive
        /// one to a peak.
        /// </summary>
        private Int64 Measure(Int32 component, Int32 edgeClass, Int32 startX, Int32 startY, Int32 endX, Int32 endY, Int32 largest)
        {
            var source = _source.GetPlane(component);
            var deblocked = _deblocked.GetPlane(component);
            var stride = _source.GetStride(component);
            var width = _source.GetWidth(component);
            var height = _source.GetHeight(component);
            var neighbours = Directions[edgeClass];
            Array.Clear(_sums, 0, 4);
            Array.Clear(_counts, 0, 4);

            for (var y = startY; y < endY; y++)
            {
                for (var x = startX; x < endX; x++)
                {
                    var ax = x + neighbours[0];
                    var ay = y + neighbours[1];
                    var bx = x + neighbours[2];
                    var by = y + neighbours[3];
                    // Samples on the picture border whose neighbour in this direction lies outside
                    // are skipped.
                    if (ax < 0 || ay < 0 || ax >= width || ay >= height || bx < 0 || by < 0 || bx >= width || by >= height)
                    {
                        continue;
                    }

                    var center = deblocked[y * stride + x];
                    // Two plus the two signs ranges 0 to 4, from a local minimum at 0 to a local
                    // maximum at 4.
                    var group = 2 + Math.Sign(center - deblocked[ay * stride + ax]) + Math.Sign(center - deblocked[by * stride + bx]);

                    // The sum of the two signs is mapped to the edge categories: one to four from a local
                    // minimum to a local maximum, and zero for a sample that is neither, which gets no
                    // offset.
                    if (group <= 2)
                    {
                        // Maps 0 to 1, 1 to 2 and 2 to 0, leaving 3 and 4 as they are.
                        group = group == 2 ? 0 : group + 1;
                    }

                    if (group == 0)
                    {
                        continue;
                    }

                    // Summed as source minus filtered, so a positive sum asks for a positive
                    // offset.
                    _sums[group - 1] += source[y * stride + x] - center;
                    _counts[group - 1]++;
                }
            }

            var cost = 0L;
            for (var group = 0; group < 4; group++)
            {
                _best[group] = 0;
                if (_counts[group] == 0)
                {
                    continue;
                }

                var ideal = Round(_sums[group], _counts[group]);
                var magnitude = (Int32)Math.Max(-largest, Math.Min(largest, ideal));

                // The two valley categories take only nonnegative offsets and the two peak categories only
                // nonpositive ones.
                if (group < 2)
                {
                    magnitude = Math.Max(0, magnitude);
                }
                else
                {
                    magnitude = Math.Min(0, magnitude);
                }

                _best[group] = magnitude;

                // The change this category makes to the squared error: the number of its samples times
                // the offset squared, less twice the offset times the summed distance it corrects.
                cost += _counts[group] * magnitude * magnitude - 2L * magnitude * _sums[group];
            }

            return cost;
        }

        private static Int64 Round(Int64 numerator, Int64 denominator)
        {
            if (numerator < 0)
            {
                // Rounds half away from zero on both signs, e.g. -25 over 10 gives -3 and 25 over
                // 10 gives 3.
                return -((-numerator + denominator / 2) / denominator);
            }

            return (numerator + denominator / 2) / denominator;
        }
    }
}

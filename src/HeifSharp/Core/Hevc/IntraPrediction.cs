using System;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Intra sample prediction (Section 8.4.4.2): gathers the reference samples around a block,
    /// substitutes the unavailable ones, smooths them, and fills the block in the picture's own
    /// plane by the planar, DC or one of the angular modes.
    /// </summary>
    internal sealed class IntraPrediction
    {
        /// <summary>The block position (in its plane) whose levels and residual DecodeTrace logs.</summary>
        public static int ProbeX = -1;
        public static int ProbeY = -1;

        // intraPredAngle for modes 2 to 34 (Table 8-5), and invAngle for modes 11 to 25 (Table 8-6).
        private static readonly int[] Angles =
        {
            32, 26, 21, 17, 13, 9, 5, 2, 0, -2, -5, -9, -13, -17, -21, -26,
            -32, -26, -21, -17, -13, -9, -5, -2, 0, 2, 5, 9, 13, 17, 21, 26, 32
        };
        private static readonly int[] InverseAngles =
        {
            -4096, -1638, -910, -630, -482, -390, -315, -256, -315, -390, -482, -630, -910, -1638, -4096
        };

        private readonly SequenceParameterSet _sps;
        private readonly YuvPicture _picture;
        private readonly NeighbourAvailability _availability;

        // The references of the prepared block: [0] is the corner p[-1][-1], then [1 + i] is
        // p[i][-1] along the top and p[-1][i] down the left, for i up to 2 * size - 1.
        private readonly int[] _top = new int[129];
        private readonly int[] _left = new int[129];
        private readonly int[] _filteredTop = new int[129];
        private readonly int[] _filteredLeft = new int[129];
        // The projected reference line of the angular modes, with room for negative indices.
        private readonly int[] _line = new int[3 * 64 + 2];
        private readonly bool[] _known = new bool[129 * 2];
        private bool _filteredReady;

        public IntraPrediction(SequenceParameterSet sps, PictureParameterSet pps, YuvPicture picture, NeighbourAvailability availability)
        {
            _sps = sps;
            _picture = picture;
            _availability = availability;
        }

        /// <summary>
        /// Set for a cu_transquant_bypass block; with implicit RDPCM enabled such a block gets no
        /// DC or angular boundary filter.
        /// </summary>
        public bool CurrentBlockIsLossless { private get; set; }

        /// <summary>Predicts a size by size block at plane position (x, y) of a component.</summary>
        public void Predict(int component, int x, int y, int size, int mode)
        {
            PrepareReferences(component, x, y, size);
            PredictPrepared(component, x, y, size, mode);
        }

        /// <summary>Gathers and substitutes the references of a block, for any number of predictions after.</summary>
        public void PrepareReferences(int component, int x, int y, int size)
        {
            ushort[] plane = _picture.GetPlane(component);
            int stride = _picture.GetStride(component);
            int subWidth = component == 0 ? 1 : _picture.SubWidthC;
            int subHeight = component == 0 ? 1 : _picture.SubHeightC;
            int xCurr = x * subWidth;
            int yCurr = y * subHeight;
            int count = 2 * size;
            // Availability holds for whole 4x4 luma units, so it is asked once per unit.
            int stepX = Math.Max(1, 4 / subWidth);
            int stepY = Math.Max(1, 4 / subHeight);
            bool any = false;

            bool corner = _availability.IsAvailable(xCurr, yCurr, xCurr - 1, yCurr - 1);
            _known[0] = corner;
            if (corner)
            {
                _top[0] = plane[(y - 1) * stride + x - 1];
                any = true;
            }
            for (int i = 0; i < count; i += stepX)
            {
                bool available = _availability.IsAvailable(xCurr, yCurr, (x + i) * subWidth, yCurr - 1);
                for (int j = i; j < i + stepX && j < count; j++)
                {
                    _known[1 + j] = available;
                    if (available)
                    {
                        _top[1 + j] = plane[(y - 1) * stride + x + j];
                    }
                }
                any |= available;
            }
            for (int i = 0; i < count; i += stepY)
            {
                bool available = _availability.IsAvailable(xCurr, yCurr, xCurr - 1, (y + i) * subHeight);
                for (int j = i; j < i + stepY && j < count; j++)
                {
                    _known[129 + 1 + j] = available;
                    if (available)
                    {
                        _left[1 + j] = plane[(y + j) * stride + x - 1];
                    }
                }
                any |= available;
            }

            if (!any)
            {
                int half = 1 << (_picture.GetBitDepth(component) - 1);
                for (int i = 0; i <= count; i++)
                {
                    _top[i] = half;
                    _left[i] = half;
                }
            }
            else
            {
                Substitute(count);
            }
            _left[0] = _top[0];
            _filteredReady = false;
        }

        /// <summary>
        /// Fills the unavailable references (Section 8.4.4.2.2), scanning from the bottom of the
        /// left column up to the corner and then along the top: each gap takes the value before
        /// it, and a gap at the very start the first available value.
        /// </summary>
        private void Substitute(int count)
        {
            int previous = -1;
            // Order: left from index count down to 1, corner, top from 1 to count.
            for (int step = 0; step <= 2 * count; step++)
            {
                bool known;
                int value;
                GetInOrder(step, count, out known, out value);
                if (known)
                {
                    if (previous < 0)
                    {
                        // The first available value fills every gap before it.
                        for (int earlier = 0; earlier < step; earlier++)
                        {
                            SetInOrder(earlier, count, value);
                        }
                    }
                    previous = value;
                }
                else if (previous >= 0)
                {
                    SetInOrder(step, count, previous);
                }
            }
        }

        private void GetInOrder(int step, int count, out bool known, out int value)
        {
            if (step < count)
            {
                known = _known[129 + count - step];
                value = _left[count - step];
            }
            else if (step == count)
            {
                known = _known[0];
                value = _top[0];
            }
            else
            {
                known = _known[step - count];
                value = _top[step - count];
            }
        }

        private void SetInOrder(int step, int count, int value)
        {
            if (step < count)
            {
                _left[count - step] = value;
            }
            else if (step == count)
            {
                _top[0] = value;
            }
            else
            {
                _top[step - count] = value;
            }
        }

        /// <summary>
        /// The [1 2 1] smoothing of the references, or the strong bilinear one for 32x32 luma
        /// blocks whose edges are flat enough (Section 8.4.4.2.3).
        /// </summary>
        private void Filter(int component, int size)
        {
            int count = 2 * size;
            int corner = _top[0];
            int threshold = 1 << (_sps.BitDepthY - 5);
            if (_sps.StrongIntraSmoothingEnabled && component == 0 && size == 32
                && Math.Abs(corner + _top[count] - 2 * _top[size]) < threshold
                && Math.Abs(corner + _left[count] - 2 * _left[size]) < threshold)
            {
                _filteredTop[0] = corner;
                _filteredLeft[0] = corner;
                for (int i = 0; i < count - 1; i++)
                {
                    _filteredTop[1 + i] = ((63 - i) * corner + (i + 1) * _top[count] + 32) >> 6;
                    _filteredLeft[1 + i] = ((63 - i) * corner + (i + 1) * _left[count] + 32) >> 6;
                }
                _filteredTop[count] = _top[count];
                _filteredLeft[count] = _left[count];
                return;
            }
            int filteredCorner = (_left[1] + 2 * corner + _top[1] + 2) >> 2;
            _filteredTop[0] = filteredCorner;
            _filteredLeft[0] = filteredCorner;
            for (int i = 1; i < count; i++)
            {
                _filteredTop[i] = (_top[i - 1] + 2 * _top[i] + _top[i + 1] + 2) >> 2;
                _filteredLeft[i] = (_left[i - 1] + 2 * _left[i] + _left[i + 1] + 2) >> 2;
            }
            _filteredTop[count] = _top[count];
            _filteredLeft[count] = _left[count];
        }

        /// <summary>Predicts the prepared block with one mode.</summary>
        public void PredictPrepared(int component, int x, int y, int size, int mode)
        {
            int[] top = _top;
            int[] left = _left;
            // Smoothing applies to luma, and to chroma only at 4:4:4, for modes far enough from
            // horizontal and vertical at each size (Section 8.4.4.2.3).
            if (!_sps.IntraSmoothingDisabled && (component == 0 || _sps.ChromaFormatIdc == 3) && mode != 1 && size != 4)
            {
                int distance = Math.Min(Math.Abs(mode - 26), Math.Abs(mode - 10));
                int threshold = size == 8 ? 7 : (size == 16 ? 1 : 0);
                if (distance > threshold)
                {
                    if (!_filteredReady)
                    {
                        Filter(component, size);
                        _filteredReady = true;
                    }
                    top = _filteredTop;
                    left = _filteredLeft;
                }
            }

            ushort[] plane = _picture.GetPlane(component);
            int stride = _picture.GetStride(component);
            int maxValue = (1 << _picture.GetBitDepth(component)) - 1;
            bool edgeFilters = component == 0 && size < 32 && !(_sps.ImplicitRdpcmEnabled && CurrentBlockIsLossless);
            int log2 = Log2(size);

            if (mode == 0)
            {
                // Planar: the average of a horizontal and a vertical interpolation.
                for (int j = 0; j < size; j++)
                {
                    int row = (y + j) * stride + x;
                    for (int i = 0; i < size; i++)
                    {
                        plane[row + i] = (ushort)(((size - 1 - i) * left[1 + j] + (i + 1) * top[1 + size]
                            + (size - 1 - j) * top[1 + i] + (j + 1) * left[1 + size] + size) >> (log2 + 1));
                    }
                }
                return;
            }

            if (mode == 1)
            {
                int sum = size;
                for (int i = 1; i <= size; i++)
                {
                    sum += top[i] + left[i];
                }
                int dc = sum >> (log2 + 1);
                for (int j = 0; j < size; j++)
                {
                    int row = (y + j) * stride + x;
                    for (int i = 0; i < size; i++)
                    {
                        plane[row + i] = (ushort)dc;
                    }
                }
                if (edgeFilters)
                {
                    plane[y * stride + x] = (ushort)((left[1] + 2 * dc + top[1] + 2) >> 2);
                    for (int i = 1; i < size; i++)
                    {
                        plane[y * stride + x + i] = (ushort)((top[1 + i] + 3 * dc + 2) >> 2);
                        plane[(y + i) * stride + x] = (ushort)((left[1 + i] + 3 * dc + 2) >> 2);
                    }
                }
                return;
            }

            // Angular: the vertical modes 18 to 34 project from the top row, the horizontal ones
            // 2 to 17 from the left column; the same code serves both with the roles swapped.
            bool vertical = mode >= 18;
            int[] main = vertical ? top : left;
            int[] side = vertical ? left : top;
            int angle = Angles[mode - 2];
            // _line[origin + k] is ref[k] of the standard, k from -size to 2 * size.
            int origin = 64;
            for (int k = 0; k <= size; k++)
            {
                _line[origin + k] = main[k];
            }
            if (angle < 0)
            {
                int last = (size * angle) >> 5;
                if (last < -1)
                {
                    int inverse = InverseAngles[mode - 11];
                    for (int k = last; k <= -1; k++)
                    {
                        _line[origin + k] = side[(k * inverse + 128) >> 8];
                    }
                }
            }
            else
            {
                for (int k = size + 1; k <= 2 * size; k++)
                {
                    _line[origin + k] = main[k];
                }
            }

            for (int j = 0; j < size; j++)
            {
                int position = (j + 1) * angle;
                int index = position >> 5;
                int fraction = position & 31;
                for (int i = 0; i < size; i++)
                {
                    int k = origin + i + index + 1;
                    int value = fraction != 0
                        ? ((32 - fraction) * _line[k] + fraction * _line[k + 1] + 16) >> 5
                        : _line[k];
                    // Vertical modes run j down the rows, horizontal modes down the columns.
                    if (vertical)
                    {
                        plane[(y + j) * stride + x + i] = (ushort)value;
                    }
                    else
                    {
                        plane[(y + i) * stride + x + j] = (ushort)value;
                    }
                }
            }

            // Pure vertical and horizontal luma blocks carry the gradient of the side references
            // into their first column or row.
            if (edgeFilters && angle == 0)
            {
                for (int k = 0; k < size; k++)
                {
                    int value = main[1] + ((side[1 + k] - side[0]) >> 1);
                    value = value < 0 ? 0 : (value > maxValue ? maxValue : value);
                    if (vertical)
                    {
                        plane[(y + k) * stride + x] = (ushort)value;
                    }
                    else
                    {
                        plane[y * stride + x + k] = (ushort)value;
                    }
                }
            }
        }

        private static int Log2(int size)
        {
            return size == 4 ? 2 : (size == 8 ? 3 : (size == 16 ? 4 : 5));
        }
    }
}

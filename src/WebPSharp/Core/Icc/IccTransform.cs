using System;
using System.Collections.Generic;

namespace WebPSharp.Core.Icc
{
    /// <summary>
    /// One channel's tone curve. The ICC spec has two encodings of these: a table of 16-bit values
    /// (<c>curveType</c>) and a small set of parametric formulas (<c>parametricCurveType</c>), used by
    /// profiles such as Display P3 whose sRGB-like curve can't be expressed as a table losslessly.
    /// </summary>
    internal sealed class IccCurve
    {
        #region fields

        private enum Kind { Identity, Gamma, Table, Parametric }

        private Kind _kind;
        private double _gamma;
        private ushort[] _table;

        // parametric curve, ICC numbering
        private int _parametricType;
        /// <summary>
        /// Unused parameters stay zero because fewer than seven may be read for the lower function
        /// types.
        /// </summary>
        private double _g, _a, _b, _c, _d, _e, _f;

        #endregion

        #region construction

        public static IccCurve Identity()
        {
            return new IccCurve { _kind = Kind.Identity };
        }

        /// <summary>
        /// A <c>curveType</c> tag: no entries is the identity, one entry is a gamma in u8.8 fixed point,
        /// and anything more is a sampled table.
        /// </summary>
        public static IccCurve FromCurveType(byte[] data, int offset, int size)
        {
            // Offset 8 follows the 4-byte type signature and 4 reserved bytes; entries start at
            // offset 12.
            int count = (int)IccProfile.ReadUInt32(data, offset + 8);
            if (count == 0)
                return Identity();

            // The long product keeps a huge count from overflowing before it is checked against
            // the tag size.
            if (count < 0 || 12 + (long)count * 2 > size)
                return null;

            if (count == 1)
            {
                // u8.8 fixed point: a stored 0x0233 (563) gives 563 / 256 = 2.199.
                int gamma = IccProfile.ReadUInt16(data, offset + 12);
                return new IccCurve { _kind = Kind.Gamma, _gamma = gamma / 256.0 };
            }

            ushort[] table = new ushort[count];
            for (int i = 0; i < count; i++)
                table[i] = (ushort)IccProfile.ReadUInt16(data, offset + 12 + i * 2);
            return new IccCurve { _kind = Kind.Table, _table = table };
        }

        /// <summary>
        /// A <c>parametricCurveType</c> tag: function types 0 to 4, carrying 1, 3, 4, 5 or 7 parameters.
        /// </summary>
        public static IccCurve FromParametricType(byte[] data, int offset, int size)
        {
            int type = IccProfile.ReadUInt16(data, offset + 8);
            int[] parameterCounts = { 1, 3, 4, 5, 7 };
            if (type < 0 || type > 4)
                return null;

            int count = parameterCounts[type];
            // Type 4 needs 12 + 7 * 4 = 40 bytes; a shorter tag returns null and the profile is
            // then reported as lacking tone curves.
            if (12 + count * 4 > size)
                return null;

            double[] parameters = new double[7];
            for (int i = 0; i < count; i++)
                parameters[i] = IccProfile.ReadS15Fixed16(data, offset + 12 + i * 4);

            return new IccCurve
            {
                _kind = Kind.Parametric,
                _parametricType = type,
                _g = parameters[0],
                _a = parameters[1],
                _b = parameters[2],
                _c = parameters[3],
                _d = parameters[4],
                _e = parameters[5],
                _f = parameters[6],
            };
        }

        #endregion

        public double Evaluate(double value)
        {
            // Input is clamped to [0, 1] so table lookups stay in range and Math.Pow gets no
            // negative base for the plain gamma.
            if (value < 0) value = 0;
            if (value > 1) value = 1;

            switch (_kind)
            {
                case Kind.Identity:
                    return value;
                case Kind.Gamma:
                    return Math.Pow(value, _gamma);
                case Kind.Table:
                    return Interpolate(value);
                default:
                    return Parametric(value);
            }
        }

        /// <summary>
        /// Linear interpolation between samples, as the ICC spec defines for a <c>curveType</c> table.
        /// </summary>
        private double Interpolate(double value)
        {
            // With 1024 entries, value 0.5 gives position 511.5, blending entries 511 and 512
            // equally.
            double position = value * (_table.Length - 1);
            int index = (int)position;
            // Only value 1 reaches the last index; returning it directly avoids reading index + 1
            // past the end.
            if (index >= _table.Length - 1)
                return _table[_table.Length - 1] / 65535.0;

            double fraction = position - index;
            double low = _table[index] / 65535.0;
            double high = _table[index + 1] / 65535.0;
            return low + (high - low) * fraction;
        }

        private double Parametric(double x)
        {
            switch (_parametricType)
            {
                case 0: // Y = X^g
                    return Math.Pow(x, _g);
                case 1: // Y = (aX + b)^g if X >= -b/a else 0
                    // When a is zero, -b/a is infinite or NaN, and the comparison picks the branch
                    // from that.
                    return x >= -_b / _a ? Math.Pow(_a * x + _b, _g) : 0;
                case 2: // Y = (aX + b)^g + c if X >= -b/a else c
                    return x >= -_b / _a ? Math.Pow(_a * x + _b, _g) + _c : _c;
                case 3: // Y = (aX + b)^g if X >= d else cX
                    return x >= _d ? Math.Pow(_a * x + _b, _g) : _c * x;
                default: // Y = (aX + b)^g + e if X >= d else cX + f
                    return x >= _d ? Math.Pow(_a * x + _b, _g) + _e : _c * x + _f;
            }
        }
    }

    /// <summary>
    /// Reads an ICC profile and extracts what a transform to sRGB needs from it.
    ///
    /// Only matrix/TRC profiles in an RGB/XYZ layout are handled. That covers sRGB, Display P3, Adobe
    /// RGB and ProPhoto RGB without hand-rolling a lookup-table profile's multidimensional interpolation.
    /// </summary>
    internal sealed class IccProfile
    {
        #region fields

        private const int HeaderSize = 128;

        #endregion

        #region properties

        /// <summary>A 3x3 matrix taking linear profile RGB to XYZ (D50 on both ends).</summary>
        public double[] ToXyz { get; private set; }

        public IccCurve RedCurve { get; private set; }
        public IccCurve GreenCurve { get; private set; }
        public IccCurve BlueCurve { get; private set; }

        /// <summary>Why the profile could not be used, or null when it was parsed cleanly.</summary>
        public string UnsupportedReason { get; private set; }

        public bool IsSupported { get { return UnsupportedReason == null; } }

        public string DataColorSpace { get; private set; }
        public string ConnectionSpace { get; private set; }

        #endregion

        /// <summary>
        /// Parses a profile. Never throws for a parse failure; inspect <see cref="IsSupported"/>.
        /// </summary>
        public static IccProfile Parse(byte[] data)
        {
            IccProfile profile = new IccProfile();
            // Four bytes beyond the 128-byte header are needed for the tag count read at offset
            // 128.
            if (data == null || data.Length < HeaderSize + 4)
            {
                profile.UnsupportedReason = "profile is too short to hold a header";
                return profile;
            }

            uint declaredSize = ReadUInt32(data, 0);
            // A declared size larger than the data, or too small to hold the header and tag count,
            // is ignored and the whole array is used; tag bounds are then checked against whatever
            // length remains.
            if (declaredSize >= HeaderSize + 4 && declaredSize < data.Length)
            {
                // profiles occasionally carry trailing padding; only the declared length is read
                byte[] trimmed = new byte[declaredSize];
                Array.Copy(data, trimmed, (int)declaredSize);
                data = trimmed;
            }

            profile.DataColorSpace = ReadSignature(data, 16);
            profile.ConnectionSpace = ReadSignature(data, 20);
            if (profile.DataColorSpace != "RGB ")
            {
                profile.UnsupportedReason = "colour space is " + profile.DataColorSpace.Trim() + ", only RGB is handled";
                return profile;
            }
            if (profile.ConnectionSpace != "XYZ ")
            {
                profile.UnsupportedReason = "connection space is " + profile.ConnectionSpace.Trim() + ", only XYZ is handled";
                return profile;
            }

            Dictionary<string, KeyValuePair<int, int>> tags = ReadTagTable(data);
            if (tags == null)
            {
                profile.UnsupportedReason = "tag table is malformed";
                return profile;
            }

            double[] red = ReadXyzTag(data, tags, "rXYZ");
            double[] green = ReadXyzTag(data, tags, "gXYZ");
            double[] blue = ReadXyzTag(data, tags, "bXYZ");
            if (red == null || green == null || blue == null)
            {
                // Missing colorants with an A2B0 tag present are reported as a lookup-table
                // profile rather than as a broken one.
                profile.UnsupportedReason = tags.ContainsKey("A2B0") ? "profile is lookup-table based, which is not handled" : "profile has no colorant matrix";
                return profile;
            }

            profile.RedCurve = ReadCurveTag(data, tags, "rTRC");
            profile.GreenCurve = ReadCurveTag(data, tags, "gTRC");
            profile.BlueCurve = ReadCurveTag(data, tags, "bTRC");
            if (profile.RedCurve == null || profile.GreenCurve == null || profile.BlueCurve == null)
            {
                profile.UnsupportedReason = "profile has no tone curves";
                return profile;
            }

            // Colorant XYZ columns become matrix columns, so linear (1, 0, 0) maps to the red
            // colorant's XYZ.
            profile.ToXyz = new[]
            {
                red[0], green[0], blue[0],
                red[1], green[1], blue[1],
                red[2], green[2], blue[2],
            };

            return profile;
        }

        private static Dictionary<string, KeyValuePair<int, int>> ReadTagTable(byte[] data)
        {
            int count = (int)ReadUInt32(data, HeaderSize);
            // The 1024 cap bounds the dictionary preallocation and table scan for a corrupt count;
            // a negative count arises from a value above int.MaxValue.
            if (count < 0 || count > 1024) return null;
            if (HeaderSize + 4 + (long)count * 12 > data.Length) return null;

            Dictionary<string, KeyValuePair<int, int>> tags = new Dictionary<string, KeyValuePair<int, int>>(count);
            for (int i = 0; i < count; i++)
            {
                int p = HeaderSize + 4 + i * 12;
                string signature = ReadSignature(data, p);
                int offset = (int)ReadUInt32(data, p + 4);
                int size = (int)ReadUInt32(data, p + 8);
                // Out-of-range entries are dropped silently, so a later lookup treats them as
                // absent.
                if (offset < 0 || size < 0 || (long)offset + size > data.Length) continue; // a tag pointing outside the profile
                // Of duplicate signatures, only the first entry is kept.
                if (!tags.ContainsKey(signature)) tags[signature] = new KeyValuePair<int, int>(offset, size);
            }
            return tags;
        }

        /// <summary>The three XYZ numbers from an <c>XYZ </c> tag (signed 15.16 fixed point).</summary>
        private static double[] ReadXyzTag(byte[] data, Dictionary<string, KeyValuePair<int, int>> tags, string signature)
        {
            KeyValuePair<int, int> tag;
            if (!tags.TryGetValue(signature, out tag)) return null;
            // An XYZ tag needs 8 bytes of type and reserved fields plus three 4-byte values.
            if (tag.Value < 8 + 12) return null;
            if (ReadSignature(data, tag.Key) != "XYZ ") return null;
            return new[]
            {
                ReadS15Fixed16(data, tag.Key + 8),
                ReadS15Fixed16(data, tag.Key + 12),
                ReadS15Fixed16(data, tag.Key + 16),
            };
        }

        private static IccCurve ReadCurveTag(byte[] data, Dictionary<string, KeyValuePair<int, int>> tags, string signature)
        {
            KeyValuePair<int, int> tag;
            if (!tags.TryGetValue(signature, out tag)) return null;
            if (tag.Value < 8 + 4) return null;

            string type = ReadSignature(data, tag.Key);
            if (type == "curv") return IccCurve.FromCurveType(data, tag.Key, tag.Value);
            if (type == "para") return IccCurve.FromParametricType(data, tag.Key, tag.Value);
            return null;
        }

        #region primitive readers

        internal static string ReadSignature(byte[] data, int offset)
        {
            return new string(new[] { (char)data[offset], (char)data[offset + 1], (char)data[offset + 2], (char)data[offset + 3] });
        }

        internal static uint ReadUInt32(byte[] data, int offset)
        {
            return ((uint)data[offset] << 24) | ((uint)data[offset + 1] << 16) | ((uint)data[offset + 2] << 8) | data[offset + 3];
        }

        internal static int ReadUInt16(byte[] data, int offset)
        {
            return (data[offset] << 8) | data[offset + 1];
        }

        internal static double ReadS15Fixed16(byte[] data, int offset)
        {
            // The cast to int reinterprets the bits as signed, so 0xFFFF0000 gives -1.0 and
            // 0x00010000 gives 1.0.
            return (int)ReadUInt32(data, offset) / 65536.0;
        }

        #endregion
    }

    /// <summary>
    /// Converts pixels from a profile's colour space to sRGB: each channel through its tone curve to
    /// linear light, the profile's matrix to XYZ, D50 to D65 adaptation, the sRGB matrix, and finally
    /// the sRGB encoding curve. Alpha is left untouched.
    /// </summary>
    internal sealed class IccTransform
    {
        #region fields

        /// <summary>
        /// A 4097-entry table over [0, 1] spaces samples about 0.00024 apart in linear light, so
        /// rounding to a sample seldom moves the 8-bit result.
        /// </summary>
        private const int EncodeSteps = 4096;

        // Bradford adaptation from the connection space's D50 white to sRGB's D65
        private static readonly double[] D50ToD65 =
        {
            0.9555766, -0.0230393, 0.0631636,
            -0.0282895, 1.0099416, 0.0210077,
            0.0122982, -0.0204830, 1.3299098,
        };

        // XYZ (D65) to linear sRGB
        private static readonly double[] XyzToSrgb =
        {
            3.2404542, -1.5371385, -0.4985314,
            -0.9692660, 1.8760108, 0.0415560,
            0.0556434, -0.2040259, 1.0572252,
        };

        private readonly double[] _matrix;
        private readonly double[] _redLut;
        private readonly double[] _greenLut;
        private readonly double[] _blueLut;
        private readonly byte[] _encode;

        #endregion

        private IccTransform(IccProfile profile)
        {
            // Order is right to left: profile RGB to D50 XYZ, adapt to D65, then to linear sRGB,
            // folded into one matrix applied per pixel.
            _matrix = Multiply(XyzToSrgb, Multiply(D50ToD65, profile.ToXyz));
            // Input is 8-bit, so 256 precomputed curve values cover every possible channel value.
            _redLut = BuildLut(profile.RedCurve);
            _greenLut = BuildLut(profile.GreenCurve);
            _blueLut = BuildLut(profile.BlueCurve);

            _encode = new byte[EncodeSteps + 1];
            for (int i = 0; i <= EncodeSteps; i++)
                _encode[i] = (byte)Math.Round(255.0 * EncodeSrgb(i / (double)EncodeSteps));
        }

        /// <summary>
        /// Builds a transform, or returns null with the reason when the profile can't be handled.
        /// </summary>
        public static IccTransform Create(byte[] profileData, out string reason)
        {
            IccProfile profile = IccProfile.Parse(profileData);
            if (!profile.IsSupported)
            {
                reason = profile.UnsupportedReason;
                return null;
            }

            reason = null;
            return new IccTransform(profile);
        }

        /// <summary>Converts ARGB pixels in place.</summary>
        public void Apply(uint[] pixels)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                uint pixel = pixels[i];
                double r = _redLut[(int)(pixel >> 16) & 0xFF];
                double g = _greenLut[(int)(pixel >> 8) & 0xFF];
                double b = _blueLut[(int)pixel & 0xFF];

                double outR = _matrix[0] * r + _matrix[1] * g + _matrix[2] * b;
                double outG = _matrix[3] * r + _matrix[4] * g + _matrix[5] * b;
                double outB = _matrix[6] * r + _matrix[7] * g + _matrix[8] * b;

                // Alpha bits are kept as they are; colour is converted without regard to
                // premultiplication.
                pixels[i] = (pixel & 0xFF000000u) | ((uint)Encode(outR) << 16) | ((uint)Encode(outG) << 8) | Encode(outB);
            }
        }

        private byte Encode(double linear)
        {
            if (linear <= 0) return 0;
            if (linear >= 1) return 255;
            // Rounds to the nearest sample: linear 0.5 gives index 2048.
            return _encode[(int)(linear * EncodeSteps + 0.5)];
        }

        private static double[] BuildLut(IccCurve curve)
        {
            double[] lut = new double[256];
            for (int i = 0; i < 256; i++)
                lut[i] = curve.Evaluate(i / 255.0);
            return lut;
        }

        private static double EncodeSrgb(double linear)
        {
            return linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1.0 / 2.4) - 0.055;
        }

        /// <summary>Multiplies two row-major 3x3 matrices.</summary>
        private static double[] Multiply(double[] left, double[] right)
        {
            double[] result = new double[9];
            for (int row = 0; row < 3; row++)
            {
                for (int column = 0; column < 3; column++)
                {
                    result[row * 3 + column] = left[row * 3] * right[column]
                        + left[row * 3 + 1] * right[3 + column]
                        + left[row * 3 + 2] * right[6 + column];
                }
            }
            return result;
        }
    }
}

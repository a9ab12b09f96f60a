using System;
using System.Collections.Generic;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Decodes one still picture from its length-prefixed HEVC access unit.
    /// </summary>
    internal static class HevcImageDecoder
    {
        /// <summary>
        /// Decodes every slice in the access unit, which for a still image is one picture made of
        /// however many slices its encoder chose.
        /// </summary>
        public static YuvPicture Decode(byte[] itemData, HevcCodecConfiguration config, ParameterSetStore sets)
        {
            IList<NalUnit> units = NalUnit.SplitLengthPrefixed(itemData, config.LengthSize);
            foreach (NalUnit unit in units)
            {
                // Sequence and picture parameter sets are stored before any slice is parsed.
                if (unit.Type == 33 || unit.Type == 34)
                {
                    sets.Add(unit);
                }
            }

            PictureDecoder decoder = null;
            foreach (NalUnit nal in units)
            {
                // Only VCL units of the base layer are decoded; other layers are ignored.
                if (!NalUnitType.IsVcl(nal.Type) || nal.LayerId != 0)
                {
                    continue;
                }
                SliceHeader header = SliceHeader.Parse(nal, sets);
                if (decoder == null)
                {
                    // The picture decoder is built from the first slice's parameter sets, and
                    // every later slice decodes into that same picture.
                    decoder = new PictureDecoder(header.Sps, header.Pps);
                }
                decoder.DecodeSlice(nal, header);
            }
            if (decoder == null)
            {
                throw new HeifFormatException("The image item carries no coded slice.");
            }
            return decoder.Finish();
        }
    }
}

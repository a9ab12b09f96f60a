using System.Linq;
using WebPSharp.Core.BitStreams;

namespace WebPSharp.Core.Lossy
{
    /// <summary>
    /// Reader for the per-frame Vp8 header fields: the segmentation header, the loop filter
    /// header and the quantiser header, plus the dequantisation factors derived from them.
    /// </summary>
    internal static class Vp8HeaderReader
    {
        /// <summary>
        /// Reads the segmentation header at the reader's current position.
        /// </summary>
        public static Vp8SegmentHeader ReadSegmentHeader(ref BoolDecoder d)
        {
            // The fields left unread keep their defaults, so a disabled header carries zero
            // quantiser and filter adjustments and no probabilities.
            Vp8SegmentHeader seg = new Vp8SegmentHeader();

            seg.Enabled = d.GetBit() != 0;
            if (!seg.Enabled)
                return seg;
            seg.UpdateMap = d.GetBit() != 0;
            seg.UpdateData = d.GetBit() != 0;

            if (seg.UpdateData)
            {
                // With AbsoluteValues the four quantiser values replace the frame QIndex;
                // otherwise BuildDequantFactors adds them to it.
                seg.AbsoluteValues = d.GetBit() != 0;
                for (int i = 0; i < 4; i++)
                    seg.QuantIndex[i] = d.GetOptionalSigned(7);
                for (int i = 0; i < 4; i++)
                    seg.FilterLevel[i] = d.GetOptionalSigned(6);
            }

            if (seg.UpdateMap)
            {
                // A probability not sent defaults to 255, so the map tree falls to its first
                // branch almost always.
                for (int i = 0; i < 3; i++)
                    seg.TreeProbs[i] = d.GetBit() != 0 ? (byte)d.GetUInt(8) : (byte)255;
            }
            return seg;
        }

        /// <summary>
        /// Reads the loop filter header at the reader's current position.
        /// </summary>
        public static Vp8LoopFilterHeader ReadLoopFilterHeader(ref BoolDecoder d)
        {
            Vp8LoopFilterHeader filt = new Vp8LoopFilterHeader();
            filt.UseSimple = d.GetBit() != 0;
            filt.Level = (int)d.GetUInt(6);
            filt.Sharpness = (int)d.GetUInt(3);

            filt.DeltaEnabled = d.GetBit() != 0;

            if (filt.DeltaEnabled)
            {
                // Without this bit the delta arrays keep whatever defaults the new header starts
                // with.
                bool updateModeAndRefFrameDeltas = d.GetBit() != 0;

                if (updateModeAndRefFrameDeltas)
                {
                    for (int i = 0; i < 4; i++)
                        filt.RefDelta[i] = d.GetOptionalSigned(6);

                    for (int i = 0; i < 4; i++)
                        filt.ModeDelta[i] = d.GetOptionalSigned(6);
                }
            }

            return filt;
        }

        /// <summary>
        /// Reads the quantiser header at the reader's current position.
        /// </summary>
        public static Vp8QuantHeader ReadQuantHeader(ref BoolDecoder d)
        {
            Vp8QuantHeader quant = new Vp8QuantHeader();
            quant.QIndex = (int)d.GetUInt(7);
            quant.Y1DcDelta = d.GetOptionalSigned(4);
            quant.Y2DcDelta = d.GetOptionalSigned(4);
            quant.Y2AcDelta = d.GetOptionalSigned(4);
            quant.UvDcDelta = d.GetOptionalSigned(4);
            quant.UvAcDelta = d.GetOptionalSigned(4);
            return quant;
        }

        /// <summary>
        /// Derives the four per-segment dequantisation factor sets from the segment and
        /// quantiser headers. When segmentation is off all four sets are the same.
        /// </summary>
        public static Vp8DequantFactors[] BuildDequantFactors(
            Vp8SegmentHeader seg, Vp8QuantHeader quant)
        {
            Vp8DequantFactors[] all = new Vp8DequantFactors[4];
            for (int i = 0; i < 4; i++)
            {
                // With segmentation off every set starts from the frame QIndex, so all four sets
                // come out equal.
                int q = quant.QIndex;
                if (seg.Enabled)
                    q = seg.AbsoluteValues ? seg.QuantIndex[i] : q + seg.QuantIndex[i];

                Vp8DequantFactors f = new Vp8DequantFactors();
                // Every index is clamped to 0..127 inside DcQuant and AcQuant, so a negative delta
                // sum reads entry 0 rather than failing.
                f.Y1Dc = DcQuant(q + quant.Y1DcDelta);
                f.Y1Ac = AcQuant(q);
                f.UvDc = DcQuant(q + quant.UvDcDelta);
                f.UvAc = AcQuant(q + quant.UvAcDelta);
                // The second-order DC factor is doubled; for example a table value of 10 gives 20.
                f.Y2Dc = DcQuant(q + quant.Y2DcDelta) * 2;
                // The AC factor is scaled by 155/100 with integer division; a table value of 20
                // gives 3100 / 100 = 31.
                f.Y2Ac = (AcQuant(q + quant.Y2AcDelta) * 155) / 100;
                // Floors and caps are applied after scaling, so they bound the final factor and
                // not the table entry.
                if (f.Y2Ac < 8) f.Y2Ac = 8;
                if (f.UvDc > 132) f.UvDc = 132;
                all[i] = f;
            }
            return all;
        }

        private static int ClampQ(int q) { return q < 0 ? 0 : (q > 127 ? 127 : q); }
        private static int DcQuant(int q) { return Vp8Tables.DcQLookup[ClampQ(q)]; }
        private static int AcQuant(int q) { return Vp8Tables.AcQLookup[ClampQ(q)]; }
    }
}

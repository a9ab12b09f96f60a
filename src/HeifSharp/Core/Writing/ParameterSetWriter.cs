namespace HeifSharp.Core.Writing
{
    /// <summary>
    /// Writers for the three parameter sets and the slice header, built from the encoder
    /// settings.
    /// </summary>
    internal static class ParameterSetWriter
    {
        public const int NalVps = 32;
        public const int NalSps = 33;
        public const int NalPps = 34;
        public const int NalIdr = 19;

        public static byte[] WriteVps(EncoderSettings settings)
        {
            var writer = new HevcBitWriter();
            // VPS id 0, both base layer flags set, one layer, one sub-layer, temporal nesting set,
            // then the 16 reserved one bits.
            writer.WriteBits(0, 4);
            writer.WriteBits(3, 2);
            writer.WriteBits(0, 6);
            writer.WriteBits(0, 3);
            writer.WriteFlag(true);
            writer.WriteBits(0xFFFF, 16);

            WriteProfileTierLevel(writer, settings);

            // Ordering info for the one sub-layer, all zero, then layer id 0, a single layer set,
            // no timing info and no extension.
            writer.WriteFlag(true);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteBits(0, 6);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteTrailingBits();

            return HevcBitWriter.ToNalUnit(NalVps, writer.ToArray());
        }

        public static byte[] WriteSps(EncoderSettings settings)
        {
            var writer = new HevcBitWriter();
            // These eight bits make exactly one byte, so the profile, tier and level starts byte
            // aligned. BuildConfigRecord copies its 12 bytes from RBSP offset 3, and any field
            // added here would shift that copy.
            writer.WriteBits(0, 4);
            writer.WriteBits(0, 3);
            writer.WriteFlag(true);

            WriteProfileTierLevel(writer, settings);

            // SPS id 0, then the chroma format. Separate colour planes are signalled only for
            // 4:4:4, and are off.
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(settings.ChromaFormat);
            if (settings.ChromaFormat == 3)
            {
                writer.WriteFlag(false);
            }

            // Coded size with no conformance window, so the stream carries no cropping of its own.
            writer.WriteUnsignedExpGolomb(settings.CodedWidth);
            writer.WriteUnsignedExpGolomb(settings.CodedHeight);
            writer.WriteFlag(false);

            // Luma and chroma share one depth, sent as depth minus 8. For 10 bit that is ue(2),
            // coded as 011.
            writer.WriteUnsignedExpGolomb(settings.BitDepth - 8);
            writer.WriteUnsignedExpGolomb(settings.BitDepth - 8);
            // Picture order count lsb length minus 4, then ordering info present with zero values.
            writer.WriteUnsignedExpGolomb(4);
            writer.WriteFlag(true);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);

            // Sizes go as minimums plus differences, and ue values cannot be negative. So settings
            // need Log2CtbSize ≥ Log2MinCbSize ≥ 3 and Log2MaxTrafoSize ≥ Log2MinTrafoSize ≥ 2.
            // The inter hierarchy depth is zero.
            writer.WriteUnsignedExpGolomb(settings.Log2MinCbSize - 3);
            writer.WriteUnsignedExpGolomb(settings.Log2CtbSize - settings.Log2MinCbSize);
            writer.WriteUnsignedExpGolomb(settings.Log2MinTrafoSize - 2);
            writer.WriteUnsignedExpGolomb(settings.Log2MaxTrafoSize - settings.Log2MinTrafoSize);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(settings.MaxTransformHierarchyDepthIntra);

            // Scaling lists, AMP and PCM are off, there are no reference picture sets and no
            // temporal MVP. SAO and strong intra smoothing come from settings.
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(settings.Sao);
            writer.WriteFlag(false);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(settings.StrongIntraSmoothing);

            // VUI present, then no SPS extension.
            writer.WriteFlag(true);
            WriteVui(writer, settings);
            writer.WriteFlag(false);
            writer.WriteTrailingBits();

            return HevcBitWriter.ToNalUnit(NalSps, writer.ToArray());
        }

        private static void WriteVui(HevcBitWriter writer, EncoderSettings settings)
        {
            writer.WriteFlag(false);
            writer.WriteFlag(false);

            // Video signal type: the format field, the full-range flag, then primaries, transfer
            // and matrix as 8-bit fields, so each setting must fit in 8 bits.
            writer.WriteFlag(true);
            writer.WriteBits(5, 3);
            writer.WriteFlag(settings.FullRange);
            writer.WriteFlag(true);
            writer.WriteBits(settings.ColourPrimaries, 8);
            writer.WriteBits(settings.TransferCharacteristics, 8);
            writer.WriteBits(settings.MatrixCoefficients, 8);

            // Seven parts absent: chroma location, neutral chroma, field sequence, frame-field
            // info, default display window, timing and bitstream restriction.
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
        }

        public static byte[] WritePps(EncoderSettings settings)
        {
            var writer = new HevcBitWriter();
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteBits(0, 3);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(0);
            // The whole QP rides here, since the slice header sends a zero delta. Qp 30 gives
            // se(4), which is ue(7), coded as 0001000.
            writer.WriteSignedExpGolomb(settings.Qp - 26);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteSignedExpGolomb(0);
            writer.WriteSignedExpGolomb(0);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteFlag(false);

            // Entry points in the slice header are written only when this is set. With tiles the
            // spacing is uniform and filtering crosses tile edges.
            bool tiles = settings.UsesTiles;
            writer.WriteFlag(tiles);
            writer.WriteFlag(false);
            if (tiles)
            {
                writer.WriteUnsignedExpGolomb(settings.TileColumns - 1);
                writer.WriteUnsignedExpGolomb(settings.TileRows - 1);
                writer.WriteFlag(true);
                writer.WriteFlag(true);
            }

            // Filtering across slices is off, so the slice header carries no flag for it.
            // Deblocking control is present without override, so the disabled flag alone decides,
            // with zero offsets when on.
            writer.WriteFlag(false);
            writer.WriteFlag(true);
            writer.WriteFlag(false);
            writer.WriteFlag(!settings.Deblocking);
            if (settings.Deblocking)
            {
                writer.WriteSignedExpGolomb(0);
                writer.WriteSignedExpGolomb(0);
            }

            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteUnsignedExpGolomb(0);
            writer.WriteFlag(false);
            writer.WriteFlag(false);
            writer.WriteTrailingBits();

            return HevcBitWriter.ToNalUnit(NalPps, writer.ToArray());
        }

        /// <summary>
        /// Writes the header of the picture's first and only slice segment. It ends byte aligned so
        /// slice data can follow directly in the same writer.
        /// </summary>
        public static void WriteSliceHeader(HevcBitWriter writer, EncoderSettings settings, int[] entryPoints)
        {
            // The flag marking the first segment is set. The cleared flag after it is present
            // because the slice belongs to an IDR picture.
            writer.WriteFlag(true);
            writer.WriteFlag(false);

            writer.WriteUnsignedExpGolomb(0);
            writer.WriteUnsignedExpGolomb(2);
            // These SAO flags appear only when the SPS enabled SAO. There is no chroma flag for
            // monochrome.
            if (settings.Sao)
            {
                writer.WriteFlag(true);
                if (!settings.IsMonochrome)
                {
                    writer.WriteFlag(true);
                }
            }

            writer.WriteSignedExpGolomb(0);

            if (settings.UsesTiles)
            {
                writer.WriteUnsignedExpGolomb(entryPoints.Length);
                if (entryPoints.Length > 0)
                {
                    // Offsets all share one width, signalled once at the front.
                    int maximum = 0;
                    foreach (int entry in entryPoints)
                    {
                        if (entry > maximum)
                        {
                            maximum = entry;
                        }
                    }

                    // This is the fewest bits that hold maximum minus 1, at least 1 and at most
                    // 32. For entries {300, 120}, 299 needs 9 bits, so ue(8) is written, then 299
                    // and 119 in 9 bits each.
                    int width = 1;
                    while (width < 32 && ((maximum - 1) >> width) != 0)
                    {
                        width++;
                    }

                    writer.WriteUnsignedExpGolomb(width - 1);
                    foreach (int entry in entryPoints)
                    {
                        writer.WriteBits(entry - 1, width);
                    }
                }
            }

            writer.WriteByteAlignment();
        }

        private static void WriteProfileTierLevel(HevcBitWriter writer, EncoderSettings settings)
        {
            // Profile space 0 and main tier.
            writer.WriteBits(0, 2);
            writer.WriteFlag(false);
            writer.WriteBits(settings.ProfileIdc, 5);

            bool rangeExtensions = settings.ProfileIdc == 4;
            // ProfileIdc 1 sets flags 1 and 2, ProfileIdc 3 sets 1, 2 and 3, and ProfileIdc 4 sets
            // only 4.
            for (int index = 0; index < 32; index++)
            {
                // Compatibility flags are set for the profile itself, and for 1 and 2 when it is
                // Main, Main 10 or Main Still Picture, whose streams those decoders take.
                writer.WriteFlag(index == settings.ProfileIdc
                    || (!rangeExtensions && (index == 1 || index == 2)));
            }

            // Progressive, not interlaced, non-packed and frame only.
            writer.WriteFlag(true);
            writer.WriteFlag(false);
            writer.WriteFlag(true);
            writer.WriteFlag(true);
            if (rangeExtensions)
            {
                // The Monochrome profile (Table A.2): max 12, 10 and 8 bit, max 4:2:2, 4:2:0 and
                // monochrome, not intra-only, not one picture only, lower bit rate.
                writer.WriteBits(0x1F9, 9);
                writer.WriteBits(0, 13);
            }
            else
            {
                writer.WriteBits(0, 22);
            }
            // Then the rest of the 43 reserved zero bits and a zero flag.
            writer.WriteBits(0, 21);
            writer.WriteFlag(false);
            // Level goes out raw as level_idc. With one sub-layer nothing follows, so the
            // structure totals 96 bits, the 12 bytes the configuration record copies.
            writer.WriteBits(settings.Level, 8);
        }
    }
}

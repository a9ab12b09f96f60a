using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// The pure context-selection rules from residual_coding() (Section 9.3.4.2) - the scan a
    /// transform block is coded with, its last-significant-position prefix context, and the
    /// per-coefficient significance/greater1/greater2 context derivations. Each reads only its
    /// parameters (and, for the sub-block and significance cases, the already-decoded sub-block flags
    /// of the *current* block), so they are kept here as pure functions away from the decoder state.
    /// </summary>
    internal static class ResidualContexts
    {
        /// <summary>
        /// The coefficient scan order for a transform block: 1/2 only for intra 4x4 and the
        /// 8x8-luma / 4:4:4 intra cases, chosen by how close the prediction direction lies
        /// to vertical or horizontal; diagonal (0) otherwise or when the mode prediction is unknown.
        /// </summary>
        public static int ChooseScan(int log2Size, int component, int intraPredMode, int chromaFormatIdc)
        {
            // A negative mode means there is no intra direction, so the diagonal scan is used.
            bool useIntraScan = (log2Size == 2 || (log2Size == 3 && component == 0)
                || (log2Size == 3 && chromaFormatIdc == 3)) && intraPredMode >= 0;
            if (!useIntraScan)
            {
                return 0;
            }
            // Near-horizontal modes 6 to 14 take the vertical scan (2); near-vertical modes 22 to
            // 30 take the horizontal scan (1).
            if (intraPredMode >= 6 && intraPredMode <= 14)
            {
                return 2;
            }
            if (intraPredMode >= 22 && intraPredMode <= 30)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The prefix-coding context offset and shift for one coordinate of the last-significant
        /// position (Section 9.3.4.2.3), by block size and plane.
        /// </summary>
        public static void LastPosition(int log2Size, int component, out int offset, out int shift)
        {
            if (component == 0)
            {
                // For example, log2Size 4 gives offset 3 * 2 + 0 = 6 and shift 1.
                offset = 3 * (log2Size - 2) + ((log2Size - 1) >> 2);
                shift = (log2Size + 1) >> 2;
                return;
            }
            // Chroma shares one context range starting at offset 15, with the shift growing with
            // the block size.
            offset = 15;
            shift = log2Size - 2;
        }

        /// <summary>
        /// The context difference for the coded-sub-block flag of a sub-block (Section 9.3.4.2.4): how
        /// many of its right/below neighbours are coded, capped at 1, plus the luma/chroma base.
        /// Reads the current block's already-decoded flags.
        /// </summary>
        public static int SubBlock(bool[] codedSubBlock, int subX, int subY, int subBlocksPerSide, int component)
        {
            int csbfCtx = 0;
            if (subX < subBlocksPerSide - 1 && codedSubBlock[subY * subBlocksPerSide + subX + 1])
            {
                csbfCtx++;
            }
            if (subY < subBlocksPerSide - 1 && codedSubBlock[(subY + 1) * subBlocksPerSide + subX])
            {
                csbfCtx++;
            }
            // Chroma flags use contexts 2 and 3 after the luma pair.
            return (csbfCtx > 1 ? 1 : csbfCtx) + (component == 0 ? 0 : 2);
        }

        /// <summary>
        /// The sig_coeff_flag context for a coefficient: 104/105 under the transform-skip contexts,
        /// else the 4x4 map or the position-and-neighbour derived value offset by sub-block, scan
        /// class and size, with the chroma split added and the whole placed at the table base 62.
        /// </summary>
        public static int Significance(bool[] codedSubBlock, int x, int y, int log2Size, int component,
            int scanIdx, int subX, int subY, int subBlocksPerSide, bool useSkipContexts)
        {
            if (useSkipContexts)
            {
                return 104 + (component != 0 ? 1 : 0);
            }

            int sigCtx;
            if (log2Size == 2)
            {
                sigCtx = HevcTables.SigCoeffContextMap4x4[(y << 2) + x];
            }
            else if (x + y == 0)
            {
                sigCtx = 0;
            }
            else
            {
                int csbfCtx = 0;
                if (subX < subBlocksPerSide - 1 && codedSubBlock[subY * subBlocksPerSide + subX + 1])
                {
                    csbfCtx++;
                }
                if (subY < subBlocksPerSide - 1 && codedSubBlock[(subY + 1) * subBlocksPerSide + subX])
                {
                    // Bit 0 marks a coded sub-block to the right and bit 1 one below, so 3 means
                    // both are coded.
                    csbfCtx += 2;
                }

                int xInSb = x & 3;
                int yInSb = y & 3;
                if (csbfCtx == 0)
                {
                    sigCtx = (xInSb + yInSb == 0) ? 2 : (xInSb + yInSb < 3 ? 1 : 0);
                }
                else if (csbfCtx == 1)
                {
                    sigCtx = (yInSb == 0) ? 2 : (yInSb == 1 ? 1 : 0);
                }
                else if (csbfCtx == 2)
                {
                    sigCtx = (xInSb == 0) ? 2 : (xInSb == 1 ? 1 : 0);
                }
                else
                {
                    sigCtx = 2;
                }

                // Chroma 8x8 blocks add 9, larger ones 12.
                int five = (log2Size == 3) ? 9 : 12;
                if (component == 0)
                {
                    if (subX + subY > 0)
                    {
                        sigCtx += 3;
                    }
                    if (log2Size == 3)
                    {
                        sigCtx += (scanIdx == 0 ? 9 : 15);
                    }
                    else
                    {
                        sigCtx += 21;
                    }
                }
                else
                {
                    sigCtx += five;
                }
            }

            // Chroma significance contexts start 27 after the luma ones.
            return 62 + (component == 0 ? sigCtx : 27 + sigCtx);
        }

        /// <summary>
        /// The coeff_abs_level_greater1_flag context (Section 9.3.4.2.7): contextSet and the live
        /// state in, clamped to 3, straight into the 106-base table.
        /// </summary>
        public static int Greater1(int contextSet, int greater1Ctx, int component)
        {
            // Clamped at 3; ReadLevels stops raising it at 3 and sets it to 0 once a greater1 flag
            // is seen.
            int ctxInc = greater1Ctx > 3 ? 3 : greater1Ctx;
            return 106 + contextSet * 4 + ctxInc + (component == 0 ? 0 : 16);
        }

        /// <summary>
        /// The coeff_abs_level_greater2_flag context: contextSet alone, into the 130-base table.
        /// </summary>
        public static int Greater2(int contextSet, int component)
        {
            return 130 + contextSet + (component == 0 ? 0 : 4);
        }

        /// <summary>
        /// Maps the decoded prefix of last_sig_coeff_x_prefix/_y_prefix to its base value and the
        /// number of suffix bits to read, when the prefix exceeds 3. Prefixes 0..3
        /// have no suffix. Pure arithmetic from the prefix alone.
        /// </summary>
        public static int LastPositionBase(int prefix, out int suffixBits)
        {
            if (prefix <= 3)
            {
                suffixBits = 0;
                return prefix;
            }
            // For example, prefix 5 gives 1 suffix bit and base 2 * 3 = 6, covering 6 and 7;
            // prefix 6 gives base 8 with 2 bits.
            suffixBits = (prefix >> 1) - 1;
            return (1 << suffixBits) * (2 + (prefix & 1));
        }

        /// <summary>
        /// The inverse of <see cref="LastPositionBase"/>: the smallest prefix whose base plus
        /// suffix range covers <paramref name="position"/>, splitting a coordinate into prefix
        /// and suffix.
        /// </summary>
        public static int LastPositionPrefix(int position)
        {
            if (position <= 3)
            {
                return position;
            }
            // Walks upward until the next prefix's base passes the position. For example, position
            // 7 stops at prefix 5.
            int prefix = 4;
            int suffixBits;
            while (LastPositionBase(prefix + 1, out suffixBits) <= position)
            {
                prefix++;
            }
            return prefix;
        }
    }
}

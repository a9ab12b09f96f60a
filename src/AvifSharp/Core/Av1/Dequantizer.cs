/*
 * Turns a quantizer index into DC and AC step sizes through lookup tables chosen by bit depth,
 * with per-plane delta offsets. Apply then scales decoded levels in place. It multiplies each
 * level by its step, optionally weighted by a quantizer matrix, reduces the result by a shift that
 * grows with transform area, and clamps it. Callers get the steps from PlaneDcStep and PlaneAcStep
 * before calling Apply.
 */
namespace AvifSharp.Core.Av1;

using System;

/// <summary>
/// Dequantizes transform coefficients (AV1 spec sections 5.11.46 and 7.12.3).
/// </summary>
internal static class Dequantizer
{
    public static int DcStep(int qIndex, int bitDepth)
    {
        // Clipping to 0..255 keeps a delta-adjusted index inside the tables.
        var q = Av1Constants.Clip3(0, 255, qIndex);
        return bitDepth switch
        {
            8 => Av1QuantTables.DcQlookup[q],
            10 => Av1QuantTables.DcQlookup10[q],
            12 => Av1QuantTables.DcQlookup12[q],
            _ => throw new Av1FormatException("Unsupported bit depth " + bitDepth + "."),
        };
    }

    public static int AcStep(int qIndex, int bitDepth)
    {
        var q = Av1Constants.Clip3(0, 255, qIndex);
        return bitDepth switch
        {
            8 => Av1QuantTables.AcQlookup[q],
            10 => Av1QuantTables.AcQlookup10[q],
            12 => Av1QuantTables.AcQlookup12[q],
            _ => throw new Av1FormatException("Unsupported bit depth " + bitDepth + "."),
        };
    }

    public static int PlaneDcStep(FrameHeader header, int plane, int qIndex)
    {
        var quantization = header.Quantization;
        var delta = plane switch
        {
            0 => quantization.DeltaQYDc,
            1 => quantization.DeltaQUDc,
            _ => quantization.DeltaQVDc,
        };

        return DcStep(qIndex + delta, header.Sequence.BitDepth);
    }

    public static int PlaneAcStep(FrameHeader header, int plane, int qIndex)
    {
        var quantization = header.Quantization;
        var delta = plane switch
        {
            0 => 0,
            1 => quantization.DeltaQUAc,
            _ => quantization.DeltaQVAc,
        };

        return AcStep(qIndex + delta, header.Sequence.BitDepth);
    }

    /// <summary>The shift applied when dequantizing: one for large transforms, two for the largest.</summary>
    public static int Shift(TxSize txSize)
    {
        var area = Av1Geometry.TxSize2d[(int)txSize];
        // For example, 16x16 (256) gives 0, 32x32 (1024) gives 1, and 64x32 (2048) gives 2.
        return (area > 256 ? 1 : 0) + (area > 1024 ? 1 : 0);
    }

    public static void Apply(int[] levels, TxSize txSize, int dcStep, int acStep, int bitDepth)
    {
        Apply(levels, txSize, dcStep, acStep, bitDepth, null);
    }

    /// <summary>
    /// Dequantizes in place, optionally scaling each coefficient by its quantizer matrix weight.
    /// </summary>
    public static void Apply(int[] levels, TxSize txSize, int dcStep, int acStep, int bitDepth, byte[] weights)
    {
        var shift = Shift(txSize);
        // The clamp range is the signed (8 + bitDepth)-bit range, -32768 to 32767 at 8 bits.
        var maxAbs = 1 << 7 + bitDepth;
        // At most 32x32 coefficients are processed, indexed row-major with the clamped width.
        var txWidth = Math.Min(32, Av1Constants.TxWidth(txSize));
        var txHeight = Math.Min(32, Av1Constants.TxHeight(txSize));

        for (var i = 0; i < txHeight; i++)
        {
            for (var j = 0; j < txWidth; j++)
            {
                var index = i * txWidth + j;
                var level = levels[index];
                if (level == 0)
                {
                    continue;
                }

                // Only index 0 takes the DC step.
                var step = i == 0 && j == 0 ? dcStep : acStep;
                if (weights != null)
                {
                    step = QuantizerMatrices.Weight(step, weights[index]);
                }

                // The product is formed in 64 bits so a large level times a step cannot overflow
                // int.
                var product = (long)level * step;
                // The magnitude keeps its low 24 bits, is shifted, and then has its sign restored.
                // For example, -3 times 100 with shift 1 gives -150.
                var magnitude = (Math.Abs(product) & 0xFFFFFF) >> shift;
                var value = product < 0 ? -magnitude : magnitude;
                levels[index] = Av1Constants.Clip3(-maxAbs, maxAbs - 1, (int)value);
            }
        }
    }
}

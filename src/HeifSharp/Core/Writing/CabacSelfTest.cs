using System;
using HeifSharp.Core.Hevc;
using HeifSharp.Core.Hevc.Tables;

namespace HeifSharp.Core.Writing {
    /// <summary>
    /// Encodes a long sequence of context, bypass and terminate bins and decodes it back
    /// with our own decoder, so a failure names this arithmetic and not also the picture
    /// above it.
    /// </summary>
    internal static class CabacSelfTest {
        /// <summary>
        /// Round-trips random bins at five quantisers and reports any disagreement.
        /// </summary>
        public static string Run(int bins) {
            System.Text.StringBuilder report = new System.Text.StringBuilder();
            int failures = 0;
            // Quantisers spread across the whole range the encoder offers.
            foreach (int qp in new[] { 0, 12, 26, 37, 51 }) {
                string result = RunOnce(bins, qp, 12345 + qp);
                if (result != null) {
                    failures++;
                    report.Append("qp ").Append(qp).Append(": ").Append(result).Append('\n');
                }
            }
            report.Append(failures == 0
                ? "cabac round trip ok (" + bins + " bins at five quantisers)\n"
                : "cabac round trip FAILED\n");
            return report.ToString();
        }

        private static string RunOnce(int bins, int qp, int seed) {
            Random random = new Random(seed);

            // kind 0 is a context-coded bin, 1 a bypass bin, 2 a terminate bin that is
            // never set; context-coded bins pick any of the 136 contexts.
            byte[] binKinds = new byte[bins];
            int[] models = new int[bins];
            int[] values = new int[bins];
            for (int index = 0; index < bins; index++) {
                int kind = random.Next(100);
                // Roughly 70% context bins, 25% bypass and 5% terminate bins, chosen by the 0..99
                // draw.
                binKinds[index] = (byte)(kind < 70 ? 0 : kind < 95 ? 1 : 2);
                models[index] = random.Next(136);
                values[index] = binKinds[index] == 2 ? 0 : random.Next(2);
            }

            HevcBitWriter output = new HevcBitWriter();
            CabacEncoder encoder = new CabacEncoder(output);
            encoder.InitialiseContexts(qp);
            for (int index = 0; index < bins; index++) {
                if (binKinds[index] == 0)
                    encoder.EncodeBin(models[index], values[index]);
                else if (binKinds[index] == 1)
                    encoder.EncodeBypass(values[index]);
                else
                    encoder.EncodeTerminate(0);
            }
            // The final set terminate bin flushes the encoder; without it the last bits never
            // reach the output.
            encoder.EncodeTerminate(1);

            byte[] bytes = output.ToArray();
            CabacDecoder decoder = new CabacDecoder(bytes, 0, bytes.Length);
            decoder.InitialiseContexts(qp);
            for (int index = 0; index < bins; index++) {
                int got = binKinds[index] == 0
                    ? decoder.DecodeBin(models[index])
                    : binKinds[index] == 1 ? decoder.DecodeBypass() : decoder.DecodeTerminate();
                if (got != values[index])
                    return string.Format("bin {0} of {1} came back {2}, not {3} (kind {4}, context {5}, {6} bytes)",
                        index, bins, got, values[index], binKinds[index], models[index],
                        bytes.Length);
            }
            // The decoder must also see the closing set terminate bin, which checks that the flush
            // lines up.
            if (decoder.DecodeTerminate() != 1)
                return "the closing terminate bin did not come back set";
            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WebPSharp.Core.Lossy;

namespace WebPSharp.Core.Encoders
{
    /// <summary>
    /// Adapts the coefficient token probabilities to the blocks just encoded, transmitting the
    /// ones whose rebasing pays for itself.
    /// </summary>
    internal sealed class CoeffProbabilityFitter : IBoolSink
    {
        private const int Planes = 4;
        private const int Bands = 8;
        private const int Contexts = 3;
        private const int Nodes = 11;

        // Maps each default probability row, by identity, to the start of its counters.
        private static readonly Dictionary<byte[], int> Slots = BuildSlotMap();
        /// <summary>
        /// One counter per node of every plane, band and context row, laid out in the order SlotOf
        /// computes.
        /// </summary>
        private readonly int[] _zeros = new int[Planes * Bands * Contexts * Nodes];
        private readonly int[] _ones = new int[Planes * Bands * Contexts * Nodes];
        /// <summary>
        /// Caches the last row lookup, since consecutive token bits usually come from the same row.
        /// </summary>
        private byte[] _lastProbabilities;
        private int _lastSlot;

        /// <summary>Folds the tallies of a disjoint macroblock range into this one.</summary>
        public void Merge(CoeffProbabilityFitter other)
        {
            for (var i = 0; i < _zeros.Length; i++)
            {
                // Both fitters must share the same layout, which always holds here because sizes
                // are constants.
                _zeros[i] += other._zeros[i];
                _ones[i] += other._ones[i];
            }
        }

        public void Count(short[] coefficients, int offset, int plane, int context, int firstCoeff)
        {
            // The fitter counts what the real encoder writes, through the same token walk,
            // rather than keeping a second copy of it that could drift.
            TokenWriter.WriteBlock(this, coefficients, offset, plane, context, firstCoeff);
        }

        // Bits coded with fixed probabilities are not counted.
        public void Write(int probability, int value)
        {
        }

        public void WriteFrom(byte[] probabilities, int index, int value)
        {
            int slot;
            if (probabilities == _lastProbabilities)
            {
                slot = _lastSlot;
            }
            else if (!Slots.TryGetValue(probabilities, out slot))
            {
                // Rows that are not default table rows are not tallied.
                return;
            }
            else
            {
                _lastProbabilities = probabilities;
                _lastSlot = slot;
            }

            if (value != 0) _ones[slot + index]++;
            else _zeros[slot + index]++;
        }

        /// <summary>
        /// New <c>coeff_prob</c> table and the flag grid that goes with it. Anything that is not
        /// updated keeps its default value.
        /// </summary>
        public byte[][][][] Fit(out bool[][][][] updated, out int updateCount)
        {
            var result = new byte[Planes][][][];
            updated = new bool[Planes][][][];
            updateCount = 0;

            for (var p = 0; p < Planes; p++)
            {
                result[p] = new byte[Bands][][];
                updated[p] = new bool[Bands][][];

                for (var b = 0; b < Bands; b++)
                {
                    result[p][b] = new byte[Contexts][];
                    updated[p][b] = new bool[Contexts][];

                    for (var c = 0; c < Contexts; c++)
                    {
                        result[p][b][c] = new byte[Nodes];
                        updated[p][b][c] = new bool[Nodes];

                        var slot = SlotOf(p, b, c);
                        for (var node = 0; node < Nodes; node++)
                        {
                            var current = Vp8TokenTables.DefaultCoeffProbs[p][b][c][node];
                            // Choose starts from the default probability, not an earlier fitted
                            // one, so the fit is always relative to the defaults.
                            var next = Choose(current, _zeros[slot + node], _ones[slot + node], Vp8Tables.CoeffUpdateProbs[p][b][c][node]);
                            result[p][b][c][node] = next;
                            if (next != current)
                            {
                                updated[p][b][c][node] = true;
                                updateCount++;
                            }
                        }
                    }
                }
            }

            return result;
        }

        private static byte Choose(byte original, int zeros, int ones, byte updateProbability)
        {
            var total = zeros + ones;
            // A node no block reached keeps its default and costs no update.
            if (total == 0)
                return original;

            // The ideal probability of a zero bit, so the decoder adapts towards
            // what this image actually contains.
            var ideal = (int)Math.Round(256.0 * zeros / total);
            if (ideal < 1) ideal = 1;
            if (ideal > 255) ideal = 255;
            if (ideal == original)
                return original;

            // Update only when the bits saved exceed the cost of signalling the new value.
            var saving = Cost(zeros, ones, original) - Cost(zeros, ones, ideal);
            // Eight literal bits for the value plus the difference between signalling the update
            // flag as set and as clear.
            var update = 8 + BitsFor(255 - updateProbability) - BitsFor(updateProbability);
            return saving > update ? (byte)ideal : original;
        }

        private static double Cost(int zeros, int ones, int probability)
        {
            return zeros * BitsFor(probability) + ones * BitsFor(255 - probability);
        }

        private static double BitsFor(int probability)
        {
            // A zero probability is treated as 1 so the cost stays finite.
            return -Math.Log((probability < 1 ? 1 : probability) / 256.0, 2);
        }

        private static int SlotOf(int plane, int band, int context)
        {
            return ((plane * Bands + band) * Contexts + context) * Nodes;
        }

        private static Dictionary<byte[], int> BuildSlotMap()
        {
            // Identity keys matter: two default rows with equal contents must still map to
            // separate slots.
            var map = new Dictionary<byte[], int>(Planes * Bands * Contexts, ReferenceComparer.Instance);
            for (var p = 0; p < Planes; p++)
                for (var b = 0; b < Bands; b++)
                    for (var c = 0; c < Contexts; c++)
                        map[Vp8TokenTables.DefaultCoeffProbs[p][b][c]] = SlotOf(p, b, c);
            return map;
        }

        /// <summary>Keys rows of the default tables by identity.</summary>
        private sealed class ReferenceComparer : IEqualityComparer<byte[]>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(byte[] x, byte[] y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(byte[] obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}

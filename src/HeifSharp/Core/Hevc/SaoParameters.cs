using System;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// Parameters of sample adaptive offset signalled for one CTB (Section 7.4.9.3).
    ///
    /// Indexed by colour component: 0 luma, 1 and 2 chroma.
    /// </summary>
    internal sealed class SaoCtbParameters
    {
        /// <summary>The SAO type; 0 is off.</summary>
        public readonly byte[]  Type = new byte[3];

        /// <summary>The four offsets.</summary>
        public readonly int[][] Offsets = new int[3][] { new int[4], new int[4], new int[4] };

        /// <summary>Start of the four-band range for band offsets.</summary>
        public readonly byte[]  BandPosition = new byte[3];

        /// <summary>The direction of the edge, for edge offsets.</summary>
        public readonly byte[]  EdgeClass = new byte[3];

        public void Reset()
        {
            for (int c = 0; c < 3; c++)
            {
                Type[c] = 0;
                BandPosition[c] = 0;
                EdgeClass[c] = 0;
                for (int i = 0; i < 4; i++) Offsets[c][i] = 0;
            }
        }

        public void CopyFrom(SaoCtbParameters other)
        {
            for (int c = 0; c < 3; c++)
            {
                Type[c] = other.Type[c];
                BandPosition[c] = other.BandPosition[c];
                EdgeClass[c] = other.EdgeClass[c];
                for (int i = 0; i < 4; i++) Offsets[c][i] = other.Offsets[c][i];
            }
        }
    }

    /// <summary>
    /// SAO for a picture: one set of parameters per CTB.
    /// </summary>
    internal sealed class SaoParameters
    {
        private readonly SaoCtbParameters[] _blocks;

        public SaoParameters(int ctbCount)
        {
            // One entry per CTB, indexed by raster CTB address.
            _blocks = new SaoCtbParameters[ctbCount];
            for (int i = 0; i < ctbCount; i++) _blocks[i] = new SaoCtbParameters();
        }

        public SaoCtbParameters this[int ctbAddress] { get { return _blocks[ctbAddress]; } }

        /// <summary>
        /// Stores a CTB's parameters.
        ///
        /// By value, not by reference, so later changes to the source do not carry over.
        /// </summary>
        public void Set(int ctbAddress, SaoCtbParameters parameters)
        {
            // Copies the values so the caller can reuse its parameter object for the next CTB.
            _blocks[ctbAddress].CopyFrom(parameters);
        }

        /// <summary>Borrows another CTB's parameters by value.</summary>
        public void CopyFrom(int ctbAddress, int sourceAddress)
        {
            // Used for merged SAO parameters from a neighbouring CTB. The copy is taken by value,
            // so later changes to the source do not affect this CTB.
            _blocks[ctbAddress].CopyFrom(_blocks[sourceAddress]);
        }

        /// <summary>
        /// Whether any CTB in the picture enables SAO for a component.
        ///
        /// When SAO is off for a component its whole pass can be skipped; the decoded picture is
        /// unchanged either way, since off leaves the samples as they are.
        /// </summary>
        public bool UsesComponent(int component)
        {
            foreach (SaoCtbParameters block in _blocks)
            {
                if (block.Type[component] != 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Whether no CTB enables SAO for any component.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                foreach (SaoCtbParameters block in _blocks)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        if (block.Type[c] != 0) return false;
                    }
                }
                return true;
            }
        }
    }
}

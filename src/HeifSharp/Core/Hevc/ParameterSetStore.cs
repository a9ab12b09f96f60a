using System.Collections.Generic;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// The sequence and picture parameter sets of a stream, by their IDs. Each set is parsed once,
    /// so every lookup of an ID returns the same instance.
    /// </summary>
    internal sealed class ParameterSetStore
    {
        private readonly Dictionary<int, SequenceParameterSet> _sps = new Dictionary<int, SequenceParameterSet>();
        private readonly Dictionary<int, PictureParameterSet> _pps = new Dictionary<int, PictureParameterSet>();

        /// <summary>The first SPS added, or null.</summary>
        public SequenceParameterSet FirstSps { get; private set; }

        /// <summary>The first PPS added, or null.</summary>
        public PictureParameterSet FirstPps { get; private set; }

        /// <summary>A store holding the parameter sets of an 'hvcC' record.</summary>
        public static ParameterSetStore FromConfiguration(HevcCodecConfiguration configuration)
        {
            ParameterSetStore store = new ParameterSetStore();
            foreach (ParameterSetNal set in configuration.ParameterSets)
            {
                store.Add(NalUnit.Parse(set.Data, 0, set.Data.Length));
            }
            return store;
        }

        /// <summary>Keeps an SPS (type 33) or PPS (type 34); video parameter sets and other units are ignored.</summary>
        public void Add(NalUnit unit)
        {
            if (unit.Type == 33)
            {
                SequenceParameterSet sps = SequenceParameterSet.Parse(unit.OpenPayload());
                _sps[sps.Id] = sps;
                if (FirstSps == null)
                {
                    FirstSps = sps;
                }
            }
            else if (unit.Type == 34)
            {
                PictureParameterSet pps = PictureParameterSet.Parse(unit.OpenPayload());
                _pps[pps.Id] = pps;
                if (FirstPps == null)
                {
                    FirstPps = pps;
                }
            }
        }

        public SequenceParameterSet RequireSps(int id)
        {
            SequenceParameterSet sps;
            if (!_sps.TryGetValue(id, out sps))
            {
                throw new HeifFormatException("The stream refers to sequence parameter set " + id + ", which it does not carry.");
            }
            return sps;
        }

        public PictureParameterSet RequirePps(int id)
        {
            PictureParameterSet pps;
            if (!_pps.TryGetValue(id, out pps))
            {
                throw new HeifFormatException("The stream refers to picture parameter set " + id + ", which it does not carry.");
            }
            return pps;
        }
    }
}

using System.Collections.Generic;
using HeifSharp.Core.Container;

namespace HeifSharp.Core.Hevc
{
    /// <summary>
    /// One NAL unit (Section 7.3.1): the two-byte header and the payload with its emulation
    /// prevention bytes removed. <see cref="Rbsp"/> keeps the header at positions 0 and 1, so
    /// positions in it and in the raw unit differ only by the removed bytes.
    /// </summary>
    internal sealed class NalUnit
    {
        // Raw positions of the removed 0x03 bytes, in order.
        private readonly List<int> _removed = new List<int>();

        private NalUnit()
        {
        }

        public int Type { get; private set; }

        public int LayerId { get; private set; }

        public byte[] Rbsp { get; private set; }

        /// <summary>Splits an item's data into NAL units, each preceded by a big-endian length of 1, 2 or 4 bytes.</summary>
        public static IList<NalUnit> SplitLengthPrefixed(byte[] data, int lengthSize)
        {
            List<NalUnit> units = new List<NalUnit>();
            int position = 0;
            while (position + lengthSize <= data.Length)
            {
                long length = 0;
                for (int i = 0; i < lengthSize; i++)
                {
                    length = (length << 8) | data[position++];
                }
                if (length > data.Length - position)
                {
                    throw new HeifFormatException("A NAL unit of " + length + " bytes runs past the end of the item data.");
                }
                units.Add(Parse(data, position, (int)length));
                position += (int)length;
            }
            return units;
        }

        /// <summary>Reads one NAL unit: the header, then the escaped payload.</summary>
        public static NalUnit Parse(byte[] data, int offset, int length)
        {
            if (length < 2)
            {
                throw new HeifFormatException("A NAL unit is shorter than its header.");
            }
            NalUnit unit = new NalUnit();
            unit.Type = (data[offset] >> 1) & 0x3F;
            unit.LayerId = ((data[offset] & 1) << 5) | (data[offset + 1] >> 3);
            byte[] rbsp = new byte[length];
            int written = 0;
            int zeros = 0;
            for (int i = 0; i < length; i++)
            {
                byte value = data[offset + i];
                // A 0x03 after two zero bytes was inserted by the encoder (Section 7.4.2).
                if (zeros >= 2 && value == 3 && i >= 2)
                {
                    unit._removed.Add(i);
                    zeros = 0;
                    continue;
                }
                rbsp[written++] = value;
                zeros = value == 0 ? zeros + 1 : 0;
            }
            System.Array.Resize(ref rbsp, written);
            unit.Rbsp = rbsp;
            return unit;
        }

        /// <summary>A reader over the payload, after the header, sharing the <see cref="Rbsp"/> buffer.</summary>
        public HevcBitReader OpenPayload()
        {
            return new HevcBitReader(Rbsp, 2, Rbsp.Length - 2);
        }

        /// <summary>The raw position of the byte at an RBSP position.</summary>
        public int RbspToRaw(int position)
        {
            int raw = position;
            foreach (int removed in _removed)
            {
                if (removed > raw)
                {
                    break;
                }
                raw++;
            }
            return raw;
        }

        /// <summary>The RBSP position of the byte at a raw position.</summary>
        public int RawToRbsp(int position)
        {
            int count = 0;
            foreach (int removed in _removed)
            {
                if (removed >= position)
                {
                    break;
                }
                count++;
            }
            return position - count;
        }
    }

    /// <summary>NAL unit type ranges (Table 7-1).</summary>
    internal static class NalUnitType
    {
        /// <summary>Intra random access point pictures: BLA, IDR and CRA, types 16 to 23.</summary>
        public static bool IsIrap(int type)
        {
            return type >= 16 && type <= 23;
        }

        /// <summary>Coded slice segments, types 0 to 21; the reserved VCL types are left out.</summary>
        public static bool IsVcl(int type)
        {
            return type >= 0 && type <= 21;
        }
    }
}

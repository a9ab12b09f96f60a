using System;
using System.Collections.Generic;
using System.Text;

namespace HeifSharp.Core.Writing {
    /// <summary>
    /// Writes the boxes of an ISOBMFF file. Nested boxes are laid out in place: a size
    /// field is reserved when a box begins and patched when it ends, which is how the
    /// format states its nesting without a second pass over the data.
    /// </summary>
    internal sealed class BoxWriter {
        /// <summary>
        /// Bytes accumulate in memory, so the whole file is held until ToArray.
        /// </summary>
        private readonly List<byte> _bytes = new List<byte>();
        private readonly Stack<int> _openBoxes = new Stack<int>();

        public int Position { get { return _bytes.Count; } }

        public byte[] ToArray() {
            return _bytes.ToArray();
        }

        public void WriteByte(int value) {
            _bytes.Add((byte)value);
        }

        public void WriteUInt16(int value) {
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
        }

        public void WriteUInt32(long value) {
            _bytes.Add((byte)(value >> 24));
            _bytes.Add((byte)(value >> 16));
            _bytes.Add((byte)(value >> 8));
            _bytes.Add((byte)value);
        }

        public void WriteBytes(byte[] value) {
            if (value != null)
                _bytes.AddRange(value);
        }

        public void WriteFourCc(string type) {
            // The type must be exactly four ASCII characters; nothing here checks the length, and
            // a wrong one shifts every later field.
            _bytes.AddRange(Encoding.ASCII.GetBytes(type));
        }

        public void WriteString(string value) {
            if (value != null)
                _bytes.AddRange(Encoding.UTF8.GetBytes(value));
            _bytes.Add(0);
        }

        /// <summary>Starts a box whose size is finished by the matching <see cref="EndBox"/>.</summary>
        public void BeginBox(string type) {
            // The stack holds where each open box starts, so boxes close last-in, first-out and
            // must nest properly.
            _openBoxes.Push(_bytes.Count);
            WriteUInt32(0);
            WriteFourCc(type);
        }

        /// <summary>Starts a full box - one carrying a version and flags after its type.</summary>
        public void BeginFullBox(string type, int version, int flags) {
            BeginBox(type);
            // Version takes the top byte; flags are expected to fit in the lower 24 bits, since
            // larger values would overlap the version.
            WriteUInt32(((long)version << 24) | (uint)flags);
        }

        /// <summary>Closes the most recently started box, patching its reserved size.</summary>
        public void EndBox() {
            int start = _openBoxes.Pop();
            // The size counts the whole box, header included; an EndBox with no open box throws
            // from the empty stack.
            PatchUInt32(start, _bytes.Count - start);
        }

        public void PatchUInt32(int position, long value) {
            _bytes[position]     = (byte)(value >> 24);
            _bytes[position + 1] = (byte)(value >> 16);
            _bytes[position + 2] = (byte)(value >> 8);
            _bytes[position + 3] = (byte)value;
        }
    }
}

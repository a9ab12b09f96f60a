using System.Text;

namespace HeifSharp.Core.Container {
  /*
   * Big-endian reads over a range of the file's byte array. Positions stay absolute, so a slice
   * reports the same offsets as its parent. Reading past the range throws HeifFormatException.
   */
  public sealed class BoxReader {
    readonly byte[] data;
    readonly int end;
    int position;

    public BoxReader(byte[] data) : this(data, 0, data.Length) { }

    BoxReader(byte[] data, int start, int end) {
      this.data = data;
      position = start;
      this.end = end;
    }

    public bool HasBox { get { return end - position >= 8; } }
    public int Remaining { get { return end - position; } }

    // A box declared longer than the range is cut at the range's end: IsHeif hands over only the
    // first bytes of a file, and a truncated box then fails on the read that overruns.
    public BoxHeader ReadBoxHeader() {
      int start = position;
      long size = ReadUInt32();
      string type = ReadFourCc();
      if (size == 1) size = (long)ReadSizedInteger(8);
      else if (size == 0) size = end - start;
      if (type == "uuid") Skip(16);
      if (size < position - start) throw new HeifFormatException("Box '" + type + "' is smaller than its header.");
      long boxEnd = System.Math.Min(start + size, end);
      return new BoxHeader { Type = type, PayloadStart = position, PayloadLength = (int)(boxEnd - position) };
    }

    public BoxReader Slice(BoxHeader box) {
      return new BoxReader(data, box.PayloadStart, box.End);
    }

    public void EndOf(BoxHeader box) {
      position = box.End;
    }

    public int ReadFullBoxHeader() {
      int flags;
      return ReadFullBoxHeader(out flags);
    }

    public int ReadFullBoxHeader(out int flags) {
      uint value = ReadUInt32();
      flags = (int)(value & 0xFFFFFF);
      return (int)(value >> 24);
    }

    void Need(int count) {
      if (count < 0 || count > end - position) throw new HeifFormatException("Box data ends early at offset " + position + ".");
    }

    public string ReadFourCc() {
      Need(4);
      string value = Encoding.ASCII.GetString(data, position, 4);
      position += 4;
      return value;
    }

    public void Skip(int count) {
      Need(count);
      position += count;
    }

    public int ReadByte() {
      Need(1);
      return data[position++];
    }

    public int ReadUInt16() {
      Need(2);
      int value = (data[position] << 8) | data[position + 1];
      position += 2;
      return value;
    }

    public uint ReadUInt32() {
      Need(4);
      uint value = ((uint)data[position] << 24) | ((uint)data[position + 1] << 16) | ((uint)data[position + 2] << 8) | data[position + 3];
      position += 4;
      return value;
    }

    // iloc fields come in 0, 4 or 8 bytes; a size of 0 reads nothing and gives 0.
    public ulong ReadSizedInteger(int bytes) {
      Need(bytes);
      ulong value = 0;
      for (int i = 0; i < bytes; i++) value = (value << 8) | data[position++];
      return value;
    }

    public byte[] ReadBytes(int count) {
      Need(count);
      byte[] value = new byte[count];
      System.Array.Copy(data, position, value, 0, count);
      position += count;
      return value;
    }

    // UTF-8 up to a zero byte, or up to the end of the range when the terminator is missing.
    public string ReadNullTerminatedString() {
      int stop = position;
      while (stop < end && data[stop] != 0) stop++;
      string value = Encoding.UTF8.GetString(data, position, stop - position);
      position = stop < end ? stop + 1 : stop;
      return value;
    }

    public byte[] ReadToEnd() {
      return ReadBytes(end - position);
    }
  }
}

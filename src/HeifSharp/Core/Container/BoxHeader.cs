namespace HeifSharp.Core.Container {
  /*
   * One box as found in the file: its type and where its payload lies. Offsets are absolute
   * positions in the file's byte array.
   */
  public struct BoxHeader {
    public string Type;
    public int PayloadStart;
    public int PayloadLength;
    public int End { get { return PayloadStart + PayloadLength; } }
  }
}

namespace HeifSharp.Core.Container {
  // The 'av1C' property of an AVIF 'av01' item: the configOBUs that follow its four header bytes,
  // usually holding the sequence header.
  public sealed class Av1CodecConfiguration : ItemProperty {
    public byte[] ConfigObus { get; internal set; }
  }
}

using System;

namespace HeifSharp.Core.Container {
  /*
   * Thrown when a file's boxes, items or coded data do not make sense.
   */
  public class HeifFormatException : Exception {
    public HeifFormatException(string message) : base(message) { }
  }
}

/*
 * Destination for binary decisions, each written with a probability.
 */
namespace WebPSharp.Core.Encoders
{
    internal interface IBoolSink
    {
        /// <summary>
        /// Writes one decision with a directly given probability.
        /// </summary>
        void Write(int probability, int value);

        /// <summary>
        /// Takes the probability from an array and an index instead.
        /// </summary>
        void WriteFrom(byte[] probabilities, int index, int value);
    }
}

/*
 * Immutable pair of an optional byte cut position and its float result.
 */
namespace Evvevia.Imaging.Quantizers.WuQuantizer
{
	internal struct CubeCut
	{
		public readonly byte? Position;
		public readonly float Value;
		
		public CubeCut(byte? cutPoint, float result)
		{
			Position = cutPoint;
			Value = result;
		}
	}
}

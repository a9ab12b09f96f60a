namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// Turns the frame's base quantiser and a segment's adjustment into the value
	/// that selects the dequantiser tables, per segment.
	/// </summary>
	internal static class Quantizer
	{
		/// <summary>When the segment overrides the quantiser the adjustment is applied to the current index.</summary>
		public static int GetQIndex( FrameHeader header, int segmentId, int currentQIndex )
		{
			SegmentationParams segmentation = header.Segmentation;
			// Without the feature the index passes through unchanged.
			if ( !segmentation.IsFeatureActive( segmentId, (int)SegmentFeature.AlternativeQuantizer ) ) return currentQIndex;
			// The sum is clipped to the qindex range, e.g. 250 + 10 gives 255.
			return Clip( currentQIndex + segmentation.FeatureData[segmentId, (int)SegmentFeature.AlternativeQuantizer], 0, 255 );
		}

		private static int Clip( int value, int low, int high )
		{
			if ( value < low ) return low;
			if ( value > high ) return high;
			return value;
		}
	}
}

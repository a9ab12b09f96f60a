namespace AvifSharp.Core.Av1
{
	using System.Collections.Generic;

	/// <summary>
	/// Splits a temporal unit into its open bitstream units. All that finding the OBU
	/// boundaries requires is the header and the leb128 size, which is why this stage
	/// stands apart from the decoding one.
	/// </summary>
	internal static class ObuReader
	{
		/// <summary>Lists the units without decoding any of them: only the headers and, where present, the sizes are read.</summary>
		public static IList<Obu> Split( byte[] data )
		{
			return Split( data, 0, data.Length );
		}

		public static IList<Obu> Split( byte[] data, int offset, int length )
		{
			List<Obu> obus = new List<Obu>();
			int position = offset;
			int end = offset + length;
			while ( position < end )
			{
				Av1BitReader reader = new Av1BitReader( data, position, end - position );
				// The first header bit must be zero.
				if ( reader.ReadBool() )
					throw new Av1FormatException( "OBU forbidden bit is set." );
				Obu obu = new Obu
				{
					Type = (ObuType)reader.ReadLiteral( 4 )
				};
				bool extensionFlag = reader.ReadBool();
				bool hasSizeField = reader.ReadBool();
				reader.ReadLiteral( 1 ); // obu_reserved_1bit
				if ( extensionFlag )
				{
					obu.TemporalId = (int)reader.ReadLiteral( 3 );
					obu.SpatialId = (int)reader.ReadLiteral( 2 );
					// Three reserved bits end the extension byte.
					reader.ReadLiteral( 3 );
				}
				int payloadLength;
				if ( hasSizeField )
				{
					ulong declared = reader.ReadLeb128();
					// An over-long leb128 may claim anything; would-be overflow is a
					// broken header rather than a giant unit.
					if ( declared > (ulong)( end - reader.BytePosition ) )
						throw new Av1FormatException( "OBU declares more payload than the stream holds." );
					payloadLength = (int)declared;
				}
				else
				{
					// Without the field the unit runs to the end of the stream.
					payloadLength = end - reader.BytePosition;
				}
				obu.PayloadOffset = reader.BytePosition;
				obu.PayloadLength = payloadLength;
				obus.Add( obu );
				// The next unit begins right after this payload; a unit without a size field ends
				// the loop.
				position = obu.PayloadOffset + payloadLength;
			}
			return obus;
		}

		/// <summary>
		/// A unit belongs to the base layer only when its layer identifiers are
		/// both zero.
		/// </summary>
		public static bool AppliesToBaseLayer( Obu obu )
		{
			// The layer ids are only set when the header has an extension.
			return obu.TemporalId == 0 && obu.SpatialId == 0;
		}
	}
}

/*
 * Rebuilds a residual block from dequantized coefficients with a separable inverse transform: a
 * row pass fills a row-major intermediate buffer, and a column pass reads it back column by column
 * into the caller's residual array. Each pass clamps its input to a bit range set by the bit
 * depth, runs the 1-D kernel that Transform1d picks from the type and size, and rounds the result
 * down by a per-pass shift. GetFlip decides whether output is mirrored horizontally, vertically or
 * both. The 4-point ADST is computed locally, while the other kernels come from
 * Av1InverseTransforms.
 */
using System;

namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// The inverse 2-D transform: coefficients → rounded residual.
	/// </summary>
	internal static class Transform2D
	{
		private static int ColumnShift;
		private static int InverseSqrt2;

		// Per-row-pass right shift, indexed by transform size.
		private static readonly int[] RowShift =
		{
			0, 1, 2, 2, 2, // 4:4, 8:8, 16:16, 32:32, 64:64.
			0, 0, 1, 1, 1, 1, // 4:8, 8:4, 8:16, 16:8, 16:32, 32:16.
			1, 1, 1, 1, 2, 2, // 32:64, 64:32, 4:16, 16:4, 8:32, 32:8.
			2, 2 // 16:64, 64:16.
		};

		public static void Apply (int[] coefficients, TxSize txSize, TxType txType, int bitDepth, int[] residual)
		{
			// width and height are log2 sizes; rows holds the number of samples along a row (1 <<
			// width) and columns the number of rows (1 << height), so a transform 16 wide and 8
			// high gives rows 16 and columns 8.
			int width = Av1Geometry.TxSizeWideLog2[(int)txSize];
			int height = Av1Geometry.TxSizeHighLog2[(int)txSize];
			int rows = 1 << width;
			int columns = 1 << height;
			// At most 32 coefficients are stored in each direction, so a 64x64 block keeps 32x32
			// values and the rest are read as zero.
			int colEndIndex = Math.Min (32, rows);
			int rowEndIndex = Math.Min (32, columns);
			// Clamp ranges in bits: the row pass clips to bitDepth + 8 bits, which is [-32768,
			// 32767] at 8-bit, and the column pass to at least 16 bits, which becomes 18 bits at
			// 12-bit depth.
			int rowRange = bitDepth + 8;
			int columnRange = Math.Max (bitDepth + 6, 16);
			GetFlip (txType, out bool flipRows, out bool flipColumns);
			Tx1dType rowTransform = Av1Constants.HorizontalTx (txType);
			Tx1dType columnTransform = Av1Constants.VerticalTx (txType);

			// [ThreadStatic] fields start null on every thread, so the scratch buffers are
			// allocated here on a thread's first call and reused after; each is sized for the
			// largest 64-point pass.
			int[] tmp = _buffer;
			if (tmp == null)
				tmp = _buffer = new int[64 * 64];
			int[] input = _input;
			if (input == null)
				input = _input = new int[64];
			int[] output = _output;
			if (output == null)
				output = _output = new int[64];

			// Row transforms. Coefficients are stored column-major, so this is a strided gather.
			for (int row = 0; row < columns; row++)
			{
				if (row < rowEndIndex)
				{
					// Coefficient (row, col) sits at col * rowEndIndex + row; for a block 16 wide
					// and 8 high the stride is 8, and in a 64-wide block, columns 32 and up read
					// zero.
					for (int col = 0; col < rows; col++)
						input[col] = col < colEndIndex ? coefficients[col * rowEndIndex + row] : 0;
				}
				else
				{
					Array.Clear (input, 0, rows);
				}
				// Applies only when one side is exactly twice the other, such as 8x16 or 32x16,
				// and not 4x16.
				if (Math.Abs (width - height) == 1)
				{
					for (int i = 0; i < rows; i++)
						input[i] = (int)Av1Constants.RoundShift ((long)input[i] * 2896, 12); // 1/sqrt(2)
				}
				for (int i = 0; i < rows; i++)
					input[i] = Av1Constants.Clip3 (-(1 << rowRange - 1), (1 << rowRange - 1) - 1, input[i]);

				// Each output is round-shifted by this size's row shift and, for horizontally
				// flipped types, stored mirrored within its row of tmp, which is row-major with
				// rows entries per row.
				Transform1d (rowTransform, width, input, output, rowRange);
				int shift = RowShift[(int)txSize];
				for (int col = 0; col < rows; col++)
				{
					int value = Av1Constants.RoundShift (output[col], shift);
					int outCol = flipColumns ? rows - 1 - col : col;
					tmp[row * rows + outCol] = value;
				}
			}

			// Column transforms.
			for (int col = 0; col < rows; col++)
			{
				// The column pass reads tmp down one column, clamps, transforms over the height
				// and rounds by a fixed 4 bits; vertically flipped types write to the mirrored row
				// of residual, which uses the same stride.
				for (int row = 0; row < columns; row++)
					input[row] = Av1Constants.Clip3 (-(1 << columnRange - 1), (1 << columnRange - 1) - 1, tmp[row * rows + col]);

				Transform1d (columnTransform, height, input, output, columnRange);
				for (int row = 0; row < columns; row++)
				{
					int outRow = flipRows ? columns - 1 - row : row;
					residual[outRow * rows + col] = Av1Constants.RoundShift (output[row], 4);
				}
			}
		}

		/// <summary>
		/// DCT sizes other than 4 to 32 take the 64-point kernel, ADST sizes other than 4 and 8
		/// take the 16-point one, and every other type is the identity; FlipAdst runs the plain
		/// ADST here because Apply does the mirroring.
		/// </summary>
		private static void Transform1d (Tx1dType type, int log2Size, int[] input, int[] output, int range)
		{
			int size = 1 << log2Size;
			switch (type)
			{
				case Tx1dType.Dct:
					switch (size)
					{
						case 4: Av1InverseTransforms.InverseDct4 (input, output, range); break;
						case 8: Av1InverseTransforms.InverseDct8 (input, output, range); break;
						case 16: Av1InverseTransforms.InverseDct16 (input, output, range); break;
						case 32: Av1InverseTransforms.InverseDct32 (input, output, range); break;
						default: Av1InverseTransforms.InverseDct64 (input, output, range); break;
					}
					break;
				case Tx1dType.Adst:
				case Tx1dType.FlipAdst:
					switch (size)
					{
						case 4: InverseAdst4 (input, output); break;
						case 8: Av1InverseTransforms.InverseAdst8 (input, output, range); break;
						default: Av1InverseTransforms.InverseAdst16 (input, output, range); break;
					}
					break;
				default:
					Av1InverseTransforms.InverseIdentity (input, output, size, range);
					break;
			}
		}

		/// <summary>
		/// The 4-point inverse ADST, computed from the sinpi table.
		/// </summary>
		private static void InverseAdst4 (int[] input, int[] output)
		{
			int[] sinpi = Av1InverseTransforms.SinpiTable;
			long x0 = input[0];
			long x1 = input[1];
			long x2 = input[2];
			long x3 = input[3];
			// All-zero input gives all-zero output, so the products are skipped.
			if ((x0 | x1 | x2 | x3) == 0)
			{
				output[0] = output[1] = output[2] = output[3] = 0;
				return;
			}
			// The products are formed in 64 bits, and every output is round-shifted down by 12
			// bits only at the end.
			long s0 = sinpi[1] * x0;
			long s1 = sinpi[2] * x0;
			long s2 = sinpi[3] * x1;
			long s3 = sinpi[4] * x2;
			long s4 = sinpi[1] * x2;
			long s5 = sinpi[2] * x3;
			long s6 = sinpi[4] * x3;
			long a7 = x0 - x2 + x3;

			s0 = s0 + s3;
			s1 = s1 - s4;
			s3 = s2;
			s2 = sinpi[3] * a7;
			s0 = s0 + s5;
			s1 = s1 - s6;

			x0 = s0 + s3;
			x1 = s1 + s3;
			x2 = s2;
			x3 = s0 + s1;
			x3 = x3 - s3;
			output[0] = (int)Av1Constants.RoundShift (x0, 12);
			output[1] = (int)Av1Constants.RoundShift (x1, 12);
			output[2] = (int)Av1Constants.RoundShift (x2, 12);
			output[3] = (int)Av1Constants.RoundShift (x3, 12);
		}

		/// <summary>
		/// The first out value flags a vertical flip and becomes flipRows in Apply, the second a
		/// horizontal flip and becomes flipColumns; types with no flipped ADST leave both false.
		/// </summary>
		private static void GetFlip (TxType txType, out bool vertical, out bool horizontal)
		{
			switch (txType)
			{
				case TxType.FlipadstDct:
				case TxType.FlipadstAdst:
				case TxType.VFlipadst:
					vertical = true;
					horizontal = false;
					break;
				case TxType.DctFlipadst:
				case TxType.AdstFlipadst:
				case TxType.HFlipadst:
					vertical = false;
					horizontal = true;
					break;
				case TxType.FlipadstFlipadst:
					vertical = true;
					horizontal = true;
					break;
				default:
					vertical = false;
					horizontal = false;
					break;
			}
		}

		// One scratch set per decode thread, so concurrent callers never overwrite each other's passes.
		[ThreadStatic] private static int[] _buffer;
		[ThreadStatic] private static int[] _input;
		[ThreadStatic] private static int[] _output;
	}
}

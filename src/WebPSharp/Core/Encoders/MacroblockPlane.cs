using System;
using WebPSharp.Core.Lossy;

namespace WebPSharp.Core.Encoders
{
	// One plane of one macroblock, with its intra prediction neighbourhood laid out
	// in a small work buffer.
	//
	// Error and residuals are both computed against the prediction held in the
	// work buffer.
	internal sealed class MacroblockPlane
	{
		readonly byte[] _reconstruction;
		readonly byte[] _source;
		readonly int _planeStride;
		readonly int _size;
		int _px;
		int _py;
		bool _hasAbove;
		bool _hasLeft;
		readonly byte[] _work;
		readonly int _origin;
		readonly int _stride;

		public MacroblockPlane(byte[] reconstruction, byte[] source, int planeStride, int size)
		{
			this._reconstruction = reconstruction;
			this._source = source;
			this._planeStride = planeStride;
			this._size = size;
			if (size == 16)
			{
				// Row 0 is the above row and column 0 the left column; 21 gives room for the 16
				// samples, the 4 above-right extensions and the corner.
				this._work = new byte[21 * 17];
				// The origin is one row down and one column in, so origin - stride - 1 is the
				// above-left corner.
				this._origin = 21 + 1;
				this._stride = 21;
			}
			else
			{
				// Chroma has no above-right extension, so 8 samples plus the border fit in 9.
				this._work = new byte[9 * 9];
				this._origin = 9 + 1;
				this._stride = 9;
			}
		}

		public void MoveTo(int mbX, int mbY)
		{
			this._px = mbX * this._size;
			this._py = mbY * this._size;
			this._hasAbove = mbY > 0;
			this._hasLeft = mbX > 0;
			this.LoadNeighbourhood();
		}

		public int WorkLength
		{
			get { return this._work.Length; }
		}

		void LoadNeighbourhood()
		{
			if (this._hasAbove)
			{
				int top = (this._py - 1) * this._planeStride + this._px;
				for (int i = 0; i < this._size; i++)
					this._work[this._origin - this._stride + i] = this._reconstruction[top + i];

				// A 16 pixel luma macroblock extends the row above it to 20
				// samples.  Those four extra ones are only real where they do not
				// cross the right edge of the frame; elsewhere they repeat the last
				// one.
				if (this._size == 16)
				{
					// The test compares against the plane stride, so the padded width decides
					// which samples count as present.
					bool rightIsSeen = this._px + 16 + 4 <= this._planeStride;
					for (int i = 0; i < 4; i++)
						this._work[this._origin - this._stride + 16 + i] = rightIsSeen ? this._reconstruction[top + 16 + i] : this._reconstruction[top + 15];
				}
			}
			else
			{
				// Luma fills 20 samples so the above-right extension also reads 127.
				int span = this._size == 16 ? 20 : this._size;
				// The fill starts at the above-left corner.
				for (int i = -1; i < span; i++)
					this._work[this._origin - this._stride + i] = 127;
			}

			if (this._hasLeft)
			{
				for (int j = 0; j < this._size; j++)
					this._work[this._origin + j * this._stride - 1] = this._reconstruction[(this._py + j) * this._planeStride + this._px - 1];
				// Above and left: take the above-left corner from the reconstruction.
				if (this._hasAbove)
					this._work[this._origin - this._stride - 1] = this._reconstruction[(this._py - 1) * this._planeStride + this._px - 1];
				// Left only: the corner keeps the 127 written by the above-absent fill.
			}
			else
			{
				for (int j = 0; j < this._size; j++)
					this._work[this._origin + j * this._stride - 1] = 129;
				if (this._hasAbove)
					this._work[this._origin - this._stride - 1] = 129;
			}
		}

		// SSE of one whole-macroblock mode against the source.
		public long ErrorFor(WebPSharp.Core.Lossy.MacroblockMode mode)
		{
			// The prediction is written into the work buffer, overwriting any earlier prediction
			// or reconstruction there.
			Vp8Predict.PredictBlock(this._work, this._origin, this._stride, this._size, mode, this._hasAbove, this._hasLeft);

			long error = 0;
			for (int row = 0; row < this._size; row++)
			{
				int workRow = this._origin + row * this._stride;
				int sourceRow = (this._py + row) * this._planeStride + this._px;
				for (int col = 0; col < this._size; col++)
				{
					int e = this._source[sourceRow + col] - this._work[workRow + col];
					error += (long)e * e;
				}
			}
			return error;
		}

		public WebPSharp.Core.Lossy.MacroblockMode ChooseBestMode()
		{
			WebPSharp.Core.Lossy.MacroblockMode best = WebPSharp.Core.Lossy.MacroblockMode.DcPred;
			long bestError = long.MaxValue;
			// DcPred..TmPred.
			for (int mode = 0; mode <= 3; mode++)
			{
				long candidate = this.ErrorFor((WebPSharp.Core.Lossy.MacroblockMode)mode);
				// The work buffer ends holding the last mode tried, not the best one; call Predict
				// with the result before computing residuals.
				if (candidate < bestError)
				{
					bestError = candidate;
					best = (WebPSharp.Core.Lossy.MacroblockMode)mode;
				}
			}
			return best;
		}

		public void Predict(WebPSharp.Core.Lossy.MacroblockMode mode)
		{
			Vp8Predict.PredictBlock(this._work, this._origin, this._stride, this._size, mode, this._hasAbove, this._hasLeft);
		}

		// The residual of a four by four subblock against the prediction.  The
		// subblocks are numbered in raster order.
		public void ResidualBlock(int blockIndex, short[] block)
		{
			// Example for luma: block 5 is subblock row 1, column 1, at pixel offset (4, 4).
			int blocksPerRow = this._size / 4;
			int subRow = (blockIndex / blocksPerRow) * 4;
			int subCol = (blockIndex % blocksPerRow) * 4;
			for (int row = 0; row < 4; row++)
			{
				int workRow = this._origin + (subRow + row) * this._stride + subCol;
				int sourceRow = (this._py + subRow + row) * this._planeStride + this._px + subCol;
				for (int col = 0; col < 4; col++)
					block[row * 4 + col] = (short)(this._source[sourceRow + col] - this._work[workRow + col]);
			}
		}

		// Add a decoded residual to the predictor.  A block with only a DC
		// coefficient takes the shorter transform; an all-zero block is left as is.
		public void AddResidual(int blockIndex, short[] dequantized)
		{
			int blocksPerRow = this._size / 4;
			int subRow = (blockIndex / blocksPerRow) * 4;
			int subCol = (blockIndex % blocksPerRow) * 4;
			int workOffset = this._origin + subRow * this._stride + subCol;
			bool hasAc = false;
			// Index 0 is the DC coefficient; any non-zero index 1..15 needs the full transform.
			for (int i = 1; i < 16; i++)
			{
				if (dequantized[i] != 0)
				{
					hasAc = true;
					break;
				}
			}
			if (hasAc)
				WebPSharp.Core.Lossy.Vp8Transform.InverseDctAdd(dequantized, 0, this._work, workOffset, this._stride);
			else if (dequantized[0] != 0)
				WebPSharp.Core.Lossy.Vp8Transform.InverseDctAddDcOnly(dequantized[0], this._work, workOffset, this._stride);
		}

		// --- B_PRED: each four by four subblock is predicted on its own.
		//
		// The work buffer can be saved and restored so that a trial choice can be
		// undone.

		public byte[] Snapshot()
		{
			return (byte[])this._work.Clone();
		}

		// Allocation-free variant for reusable scratch buffers.
		public void SnapshotInto(byte[] buffer)
		{
			Array.Copy(this._work, buffer, this._work.Length);
		}

		public void Restore(byte[] snapshot)
		{
			Array.Copy(snapshot, this._work, this._work.Length);
		}

		// Copies the block held in the work buffer into the reconstruction plane.
		public void Store()
		{
			for (int row = 0; row < this._size; row++)
			{
				int workRow = this._origin + row * this._stride;
				int stored = (this._py + row) * this._planeStride + this._px;
				for (int col = 0; col < this._size; col++)
					this._reconstruction[stored + col] = this._work[workRow + col];
			}
		}

		public void PredictSubblock(WebPSharp.Core.Lossy.SubblockMode mode, int blockIndex)
		{
			// These subblock helpers take row and column as blockIndex >> 2 and & 3, which assumes
			// four subblocks per row, as in 16 pixel luma.
			WebPSharp.Core.Lossy.Vp8Predict.PredictSubblock(this._work, mode, blockIndex >> 2, blockIndex & 3);
		}

		// The neighbours are the same for all modes of a subblock, so they can be
		// gathered once and then each mode's kernel called on them.
		public void GatherSubblockNeighbours(int blockIndex)
		{
			WebPSharp.Core.Lossy.Vp8Predict.GatherNeighbours(this._work, blockIndex >> 2, blockIndex & 3);
		}

		public void PredictSubblockPrepared(WebPSharp.Core.Lossy.SubblockMode mode, int blockIndex)
		{
			WebPSharp.Core.Lossy.Vp8Predict.PredictSubblockPrepared(this._work, mode, blockIndex >> 2, blockIndex & 3);
		}

		public long SubblockError(int blockIndex)
		{
			int subRow = (blockIndex >> 2) * 4;
			int subCol = (blockIndex & 3) * 4;
			long error = 0;
			for (int row = 0; row < 4; row++)
			{
				int workRow = this._origin + (subRow + row) * this._stride + subCol;
				int sourceRow = (this._py + subRow + row) * this._planeStride + this._px + subCol;
				for (int col = 0; col < 4; col++)
				{
					int e = this._source[sourceRow + col] - this._work[workRow + col];
					error += (long)e * e;
				}
			}
			return error;
		}

		// SSE of the whole macroblock in the work buffer against the source.
		public long ReconstructionError()
		{
			long error = 0;
			for (int row = 0; row < this._size; row++)
			{
				int workRow = this._origin + row * this._stride;
				int sourceRow = (this._py + row) * this._planeStride + this._px;
				for (int col = 0; col < this._size; col++)
				{
					int e = this._source[sourceRow + col] - this._work[workRow + col];
					error += (long)e * e;
				}
			}
			return error;
		}
	}
}

/*
 * Holds the mutable state for decoding one tile: the frame and sequence headers, the output frame,
 * the symbol reader and CDF context, the running quantizer index and delta values, per-plane
 * reference values, and the above and left context arrays for level, DC, partition and transform
 * size. The constructor sizes above arrays to the frame's mode-unit width plus 32 and left arrays
 * to one superblock plus 32. SaveContexts snapshots every context array into buffers kept on the
 * instance, copying the left arrays whole but only a 64-entry window of each above array starting
 * at a given column. RestoreContexts writes that snapshot back at the same column.
 * ClearAboveContext and ClearLeftContext zero the two sides independently.
 */
using System;

namespace AvifSharp.Core.Av1
{
	/// <summary>
	/// Decoder state that is threaded through the decode pass of a tile: everything the symbol reader and the
	/// mode readers consult while walking the superblocks, plus the sliding "above" contexts.
	/// </summary>
	internal sealed class TileState
	{
		public TileState (FrameHeader header, YuvFrame frame, SymbolDecoder reader, CdfContext cdf)
		{
			// Built per instance, so each tile gets its own reference arrays and can update them
			// without touching another tile's.
			ReferenceWiener = CreateWienerReference ();
			Header = header;
			Sequence = header.Sequence;
			Frame = frame;
			Reader = reader;
			Cdf = cdf;
			// CurrentQIndex starts at the frame's base quantizer index and is carried across
			// blocks from then on.
			CurrentQIndex = header.Quantization.BaseQIdx;

			int planes = Sequence.NumPlanes;
			int sbStep = Sequence.SuperblockSizeMi;
			int aboveWidth = header.MiCols + 32; // Sized for the 64-wide above window of the last SB.
			AboveLevelContext = new byte[3][];
			AboveDcContext = new sbyte[3][];
			LeftLevelContext = new byte[3][];
			LeftDcContext = new sbyte[3][];
			// Three planes are always allocated whatever NumPlanes says; each left array spans one
			// superblock in mode units plus 32, so a 16-unit superblock gives 48 entries.
			for (int p = 0; p < 3; p++)
			{
				AboveLevelContext[p] = new byte[aboveWidth];
				AboveDcContext[p] = new sbyte[aboveWidth];
				LeftLevelContext[p] = new byte[sbStep + 32];
				LeftDcContext[p] = new sbyte[sbStep + 32];
			}
			AbovePartitionContext = new byte[aboveWidth];
			LeftPartitionContext = new byte[sbStep + 32];
			AboveTxContext = new byte[aboveWidth];
			LeftTxContext = new byte[sbStep + 32];
		}

		/// <summary>
		/// Builds a [plane][direction] table where each of the six leaves is its own array holding
		/// 3, -7, 15, so writing one plane's reference never changes another's.
		/// </summary>
		private static int[][][] CreateWienerReference ()
		{
			var reference = new int[3][][];
			for (int p = 0; p < 3; p++)
			{
				reference[p] = new int[2][];
				for (int component = 0; component < 2; component++)
					reference[p][component] = new[] { 3, -7, 15 };
			}
			return reference;
		}

		/// <summary>
		/// Snapshots the above and left partition, transform-size, level, and DC contexts.
		/// </summary>
		public byte[][] SaveContexts (int miCol)
		{
			// The slot array and its buffers are allocated once and reused, so each call
			// overwrites the previous snapshot and returns the same array object; a caller that
			// needs two snapshots at once must copy the first.
			if (_savedContexts == null)
				_savedContexts = new byte[SavedContextSlots][];
			// Only this column is remembered, and RestoreContexts uses it rather than anything in
			// the array it is given, so a restore pairs with the most recent save.
			_savedAboveCol = miCol;
			// Slot order here is the order RestoreContexts reads back: even slots hold above
			// contexts as 64-entry windows, odd slots hold left contexts copied whole.
			_savedContexts[0] = FlattenWindow (AboveLevelContext, _savedContexts[0], miCol);
			_savedContexts[1] = Flatten (LeftLevelContext, _savedContexts[1]);
			_savedContexts[2] = FlattenWindowSigned (AboveDcContext, _savedContexts[2], miCol);
			_savedContexts[3] = FlattenSigned (LeftDcContext, _savedContexts[3]);
			_savedContexts[4] = CopyWindowInto (AbovePartitionContext, _savedContexts[4], miCol);
			_savedContexts[5] = CopyInto (LeftPartitionContext, _savedContexts[5]);
			_savedContexts[6] = CopyWindowInto (AboveTxContext, _savedContexts[6], miCol);
			_savedContexts[7] = CopyInto (LeftTxContext, _savedContexts[7]);
			return _savedContexts;
		}

		/// <summary>
		/// Chroma planes index the above arrays at subsampled resolution, so with SubsamplingX of 1
		/// a luma column of 48 maps to chroma column 24.
		/// </summary>
		private int WindowStart (int plane, int miCol)
		{
			int subsampling = plane > 0 ? Sequence.SubsamplingX : 0;
			return miCol >> subsampling;
		}

		/// <summary>
		/// Clamps the number of entries from start to the array's end into 0 through 64; for a
		/// 100-entry array, start 48 gives 52, start 20 gives 64, and start 120 gives 0.
		/// </summary>
		private static int WindowLength (int start, int length)
		{
			int available = length - start;
			if (available < 0)
				available = 0;
			return available > ContextWindow ? ContextWindow : available;
		}

		private static byte[] CopyWindowInto (byte[] source, byte[] into, int start)
		{
			// Reuses the caller's buffer only when it is exactly 64 long; when fewer than 64
			// entries remain, the tail keeps whatever it held, and RestoreWindow never writes that
			// tail back.
			if (into == null || into.Length != ContextWindow)
				into = new byte[ContextWindow];
			int length = WindowLength (start, source.Length);
			if (length > 0)
				Buffer.BlockCopy (source, start, into, 0, length);
			return into;
		}

		private static byte[] CopyInto (byte[] source, byte[] into)
		{
			// Copies the whole array, reusing into when its length already matches.
			if (into == null || into.Length != source.Length)
				into = new byte[source.Length];
			Buffer.BlockCopy (source, 0, into, 0, source.Length);
			return into;
		}

		/// <summary>
		/// Restores a set of contexts saved by <see cref="SaveContexts"/>.
		/// </summary>
		public void RestoreContexts (byte[][] saved)
		{
			int start = _savedAboveCol;
			UnflattenWindow (saved[0], AboveLevelContext, start);
			Unflatten (saved[1], LeftLevelContext);
			UnflattenWindowSigned (saved[2], AboveDcContext, start);
			UnflattenSigned (saved[3], LeftDcContext);
			RestoreWindow (saved[4], AbovePartitionContext, start);
			Array.Copy (saved[5], LeftPartitionContext, saved[5].Length);
			RestoreWindow (saved[6], AboveTxContext, start);
			Array.Copy (saved[7], LeftTxContext, saved[7].Length);
		}

		/// <summary>
		/// Writes back the same clamped length that was saved from this start, so the copy never
		/// runs past the end of into.
		/// </summary>
		private static void RestoreWindow (byte[] saved, byte[] into, int start)
		{
			int length = WindowLength (start, into.Length);
			if (length > 0)
				Buffer.BlockCopy (saved, 0, into, start, length);
		}

		/// <summary>
		/// Packs the planes end to end, plane 0 first; Unflatten splits by the current plane
		/// lengths, which match because the per-plane arrays all have the size set in the
		/// constructor.
		/// </summary>
		private static byte[] Flatten (byte[][] planes, byte[] flat)
		{
			int total = 0;
			for (int p = 0; p < planes.Length; p++)
				total += planes[p].Length;
			if (flat == null || flat.Length != total)
				flat = new byte[total];
			int offset = 0;
			for (int p = 0; p < planes.Length; p++)
			{
				Buffer.BlockCopy (planes[p], 0, flat, offset, planes[p].Length);
				offset += planes[p].Length;
			}
			return flat;
		}

		private static void Unflatten (byte[] flat, byte[][] planes)
		{
			int offset = 0;
			for (int p = 0; p < planes.Length; p++)
			{
				Buffer.BlockCopy (flat, offset, planes[p], 0, planes[p].Length);
				offset += planes[p].Length;
			}
		}

		/// <summary>
		/// BlockCopy counts bytes and an sbyte is one byte, so signed DC contexts pass through the
		/// byte buffer bit for bit: -1 is held as 255 and comes back as -1.
		/// </summary>
		private static byte[] FlattenSigned (sbyte[][] planes, byte[] flat)
		{
			int total = 0;
			for (int p = 0; p < planes.Length; p++)
				total += planes[p].Length;
			if (flat == null || flat.Length != total)
				flat = new byte[total];
			int offset = 0;
			for (int p = 0; p < planes.Length; p++)
			{
				Buffer.BlockCopy (planes[p], 0, flat, offset, planes[p].Length);
				offset += planes[p].Length;
			}
			return flat;
		}

		private static void UnflattenSigned (byte[] flat, sbyte[][] planes)
		{
			int offset = 0;
			for (int p = 0; p < planes.Length; p++)
			{
				Buffer.BlockCopy (flat, offset, planes[p], 0, planes[p].Length);
				offset += planes[p].Length;
			}
		}

		/// <summary>
		/// Each plane gets a fixed 64-byte slot at p * 64, 192 bytes for three planes, with its
		/// window starting at that plane's own subsampled column.
		/// </summary>
		private byte[] FlattenWindow (byte[][] planes, byte[] flat, int miCol)
		{
			int total = planes.Length * ContextWindow;
			if (flat == null || flat.Length != total)
				flat = new byte[total];
			for (int p = 0; p < planes.Length; p++)
			{
				int start = WindowStart (p, miCol);
				int length = WindowLength (start, planes[p].Length);
				if (length > 0)
					Buffer.BlockCopy (planes[p], start, flat, p * ContextWindow, length);
			}
			return flat;
		}

		/// <summary>
		/// Must be given the miCol used at save time so each plane's window lands back where it was
		/// taken from.
		/// </summary>
		private void UnflattenWindow (byte[] flat, byte[][] planes, int miCol)
		{
			for (int p = 0; p < planes.Length; p++)
			{
				int start = WindowStart (p, miCol);
				int length = WindowLength (start, planes[p].Length);
				if (length > 0)
					Buffer.BlockCopy (flat, p * ContextWindow, planes[p], start, length);
			}
		}

		private byte[] FlattenWindowSigned (sbyte[][] planes, byte[] flat, int miCol)
		{
			int total = planes.Length * ContextWindow;
			if (flat == null || flat.Length != total)
				flat = new byte[total];
			for (int p = 0; p < planes.Length; p++)
			{
				int start = WindowStart (p, miCol);
				int length = WindowLength (start, planes[p].Length);
				if (length > 0)
					Buffer.BlockCopy (planes[p], start, flat, p * ContextWindow, length);
			}
			return flat;
		}

		private void UnflattenWindowSigned (byte[] flat, sbyte[][] planes, int miCol)
		{
			for (int p = 0; p < planes.Length; p++)
			{
				int start = WindowStart (p, miCol);
				int length = WindowLength (start, planes[p].Length);
				if (length > 0)
					Buffer.BlockCopy (flat, p * ContextWindow, planes[p], start, length);
			}
		}

		/// <summary>Clears the above neighbors' contexts.</summary>
		public void ClearAboveContext ()
		{
			// Zeroes every entry of all three planes' above arrays, not just the saved window.
			for (int p = 0; p < 3; p++)
			{
				Array.Clear (AboveLevelContext[p], 0, AboveLevelContext[p].Length);
				Array.Clear (AboveDcContext[p], 0, AboveDcContext[p].Length);
			}
			Array.Clear (AbovePartitionContext, 0, AbovePartitionContext.Length);
			Array.Clear (AboveTxContext, 0, AboveTxContext.Length);
		}

		/// <summary>Clears the left neighbors' contexts.</summary>
		public void ClearLeftContext ()
		{
			// Zeroes the left arrays in full, matching SaveContexts, which copies them whole.
			for (int p = 0; p < 3; p++)
			{
				Array.Clear (LeftLevelContext[p], 0, LeftLevelContext[p].Length);
				Array.Clear (LeftDcContext[p], 0, LeftDcContext[p].Length);
			}
			Array.Clear (LeftPartitionContext, 0, LeftPartitionContext.Length);
			Array.Clear (LeftTxContext, 0, LeftTxContext.Length);
		}

		public SymbolDecoder Reader;
		public CdfContext Cdf;
		public FrameHeader Header;
		public SequenceHeader Sequence;
		public YuvFrame Frame;

		// The tile's bounds, in mode units.
		public int MiRowStart;
		/// <summary>
		/// The constructor leaves these bounds at zero; they must be assigned before they are used.
		/// </summary>
		public int MiRowEnd;
		public int MiColStart;
		public int MiColEnd;

		// Above and left contexts, per plane.
		public byte[][] AboveLevelContext;
		public byte[][] LeftLevelContext;
		public sbyte[][] AboveDcContext;
		public sbyte[][] LeftDcContext;
		public byte[] AbovePartitionContext;
		public byte[] LeftPartitionContext;
		public byte[] AboveTxContext;
		public byte[] LeftTxContext;

		// Per-block state that outlives the block.
		public int CurrentQIndex;
		/// <summary>
		/// Four entries, zero until the decode updates them.
		/// </summary>
		public int[] DeltaLf = new int[4];
		public bool ReadDeltas;
		public readonly int[][][] ReferenceWiener; // [plane][horizontal/vertical][3]
		/// <summary>
		/// Each plane gets its own two-element array starting at -32 and 31.
		/// </summary>
		public readonly int[][] ReferenceSgrXqd = { new[] { -32, 31 }, new[] { -32, 31 }, new[] { -32, 31 } }; // [plane][2]
		private byte[][] _savedContexts;
		private int _savedAboveCol;

		private static int AboveWindow;

		/// <summary>
		/// Width of each plane's saved above-context window.
		/// </summary>
		private const int ContextWindow = 64;
		private const int SavedContextSlots = 8;
	}
}

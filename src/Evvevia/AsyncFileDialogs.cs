using System;
using System.Windows.Forms;

namespace Evvevia
{
	/// <summary>Parallel loop state used to signal that no further processing is needed.</summary>
	public class ParallelLoopState
	{
		/// <summary>Indicates whether the loop has been stopped.</summary>
		private int _stopped;

		/// <summary>Initializes a new instance of the <see cref="ParallelLoopState"/> class.</summary>
		public ParallelLoopState() { }

		/// <summary>Gets whether the loop has been stopped.</summary>
		public bool IsStopped
		{
			// VolatileRead ensures a worker sees a stop set on another thread rather than a cached
			// value.
			get { return System.Threading.Thread.VolatileRead(ref _stopped) > 0; }
		}

		/// <summary>Gets whether the loop should exit the current iteration.</summary>
		public bool ShouldExitCurrentIteration
		{
			// Same as IsStopped; no separate per-iteration condition exists.
			get { return IsStopped; }
		}

		/// <summary>Signals parallel loop that no further processing needs to be done.</summary>
		public void Stop()
		{
			// Any worker may call this; repeated calls only rewrite 1, so stopping is one-way and
			// idempotent.
			System.Threading.Thread.VolatileWrite(ref _stopped, 1);
		}
	}

	/// <summary>Provides options for parallel operations.</summary>
	public class ParallelOptions
	{
		/// <summary>The maximum number of concurrent tasks enabled by this parallel operation.</summary>
		private int _maxDegreeOfParallelism = 8;

		/// <summary>Initializes a new instance of the <see cref="ParallelOptions"/> class.</summary>
		public ParallelOptions() { }

		/// <summary>Gets or sets the maximum number of concurrent tasks enabled by this parallel operation.</summary>
		public int MaxDegreeOfParallelism
		{
			get { return _maxDegreeOfParallelism; }
			set
			{
				// Only 0 and values below -1 are rejected; -1 is accepted alongside any positive
				// count, so callers must treat -1 as a value distinct from a real limit.
				if (value == 0 || value < -1)
				{
					throw new ArgumentOutOfRangeException("maxDegreesOfParallelism");
				}
				_maxDegreeOfParallelism = value;
			}
		}
	}
}

using System;
using System.Runtime.ExceptionServices;
using Tasks = System.Threading.Tasks;

namespace Evvevia
{
	/// <summary>
	/// Blocking parallel loops for the codecs, over the framework's task library, with the
	/// program's own <see cref="ParallelOptions"/> and <see cref="ParallelLoopState"/>.
	/// </summary>
	public static class Parallel
	{
		/// <summary>Runs <paramref name="body"/> for each index from <paramref name="fromInclusive"/> to <paramref name="toExclusive"/>.</summary>
		public static void For(int fromInclusive, int toExclusive, Action<int> body)
		{
			For(fromInclusive, toExclusive, new ParallelOptions(), body);
		}

		/// <summary>Runs <paramref name="body"/> for each index, at most <see cref="ParallelOptions.MaxDegreeOfParallelism"/> at once.</summary>
		public static void For(int fromInclusive, int toExclusive, ParallelOptions options, Action<int> body)
		{
			Run(() => Tasks.Parallel.For(fromInclusive, toExclusive, ToFramework(options), body));
		}

		/// <summary>
		/// Runs <paramref name="body"/> for each index with a local value per worker thread: made by
		/// <paramref name="localInit"/>, handed from iteration to iteration, and passed to
		/// <paramref name="localFinally"/> when the worker ends. A call to <see cref="ParallelLoopState.Stop"/>
		/// starts no further iterations.
		/// </summary>
		public static void For<TLocal>(int fromInclusive, int toExclusive, Func<TLocal> localInit,
			Func<int, ParallelLoopState, TLocal, TLocal> body, Action<TLocal> localFinally)
		{
			var state = new ParallelLoopState();
			Run(() => Tasks.Parallel.For(fromInclusive, toExclusive, ToFramework(new ParallelOptions()), localInit,
				(i, frameworkState, local) =>
				{
					if (state.IsStopped)
					{
						frameworkState.Stop();
						return local;
					}
					local = body(i, state, local);
					if (state.IsStopped)
						frameworkState.Stop();
					return local;
				},
				localFinally));
		}

		private static Tasks.ParallelOptions ToFramework(ParallelOptions options)
		{
			return new Tasks.ParallelOptions { MaxDegreeOfParallelism = options.MaxDegreeOfParallelism };
		}

		// The caller sees the worker's own exception, not the framework's AggregateException.
		private static void Run(Action loop)
		{
			try
			{
				loop();
			}
			catch (AggregateException e)
			{
				ExceptionDispatchInfo.Capture(e.Flatten().InnerExceptions[0]).Throw();
			}
		}
	}
}

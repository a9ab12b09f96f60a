using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Evvevia.Tests.App
{
	/// <summary>
	/// Tests that show forms or use Processor's shared state run one at a time: Windows Forms
	/// under Mono is not meant to be driven from several threads at once.
	/// </summary>
	[CollectionDefinition("WinForms", DisableParallelization = true)]
	public class WinFormsCollection { }

	internal static class AppTestSupport
	{
		/// <summary>A new empty folder under the temp folder.</summary>
		public static string NewFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "evvevia-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>A width x height photo, left half red and right half blue, at 100 dpi.</summary>
		public static string WritePhoto(string folder, string name, int width, int height, ImageFormat format)
		{
			string path = Path.Combine(folder, name);
			using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb))
			{
				bmp.SetResolution(100, 100);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
					g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
				}
				bmp.Save(path, format);
			}
			return path;
		}

		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		/// <summary>
		/// Shows the progress dialog and runs the message loop until its run has finished. The
		/// worker's progress and completion are posted to a queue this thread runs: neither
		/// xunit's context on the thread nor Mono's Windows Forms one (whose marshalling control
		/// may belong to another test's thread) would bring them here.
		/// </summary>
		public static void RunToCompletion(frmRestore frm)
		{
			SynchronizationContext previous = SynchronizationContext.Current;
			QueueContext queue = new QueueContext();
			SynchronizationContext.SetSynchronizationContext(queue);
			try
			{
				frm.Show();
				Stopwatch watch = Stopwatch.StartNew();
				while (!Field<bool>(frm, "bInCloseState"))
				{
					if (watch.ElapsedMilliseconds > 30000) throw new TimeoutException();
					Application.DoEvents();
					queue.RunPosted();
					Thread.Sleep(5);
				}
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}

		private sealed class QueueContext : SynchronizationContext
		{
			private readonly ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>> posted = new ConcurrentQueue<KeyValuePair<SendOrPostCallback, object>>();

			public override void Post(SendOrPostCallback d, object state)
			{
				posted.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
			}

			public override SynchronizationContext CreateCopy()
			{
				return this;
			}

			public void RunPosted()
			{
				KeyValuePair<SendOrPostCallback, object> item;
				while (posted.TryDequeue(out item)) item.Key(item.Value);
			}
		}

		/// <summary>
		/// Calls act on the UI thread every 50 ms while the test pumps messages, also inside modal
		/// dialogs; returns the timer to dispose.
		/// </summary>
		public static System.Windows.Forms.Timer Every50ms(Action act)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate { act(); };
			timer.Start();
			return timer;
		}

		public static Control Find(Control parent, Func<Control, bool> match)
		{
			foreach (Control child in parent.Controls)
			{
				if (match(child)) return child;
				Control found = Find(child, match);
				if (found != null) return found;
			}
			return null;
		}
	}
}

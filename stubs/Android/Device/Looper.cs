// Plain stand-in for Android's main thread: one thread with a message queue and a
// SynchronizationContext that posts to it. Each app process gets its own context; messages of a
// process that died are dropped.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Device
{
	internal sealed class MainContext : SynchronizationContext
	{
		internal int Ops;
		public override void Post(SendOrPostCallback d, object state) { Looper.Enqueue(this, () => d(state), 0); }
		public override void Send(SendOrPostCallback d, object state)
		{
			if (Looper.OnLoop) d(state); else Looper.Invoke(() => { d(state); return 0; });
		}
		public override void OperationStarted() { Interlocked.Increment(ref Ops); }
		public override void OperationCompleted() { Interlocked.Decrement(ref Ops); }
		public override SynchronizationContext CreateCopy() { return this; }
	}

	internal static class Looper
	{
		sealed class Msg { public long Due; public MainContext Ctx; public bool Device; public Action Run; }

		static readonly object gate = new object();
		static readonly List<Msg> queue = new List<Msg>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static Thread thread;
		static bool busy;

		internal static long Now { get { return clock.ElapsedMilliseconds; } }
		internal static bool OnLoop { get { return Thread.CurrentThread == thread; } }

		internal static void EnsureStarted()
		{
			lock (gate) {
				if (thread != null) return;
				thread = new Thread(Loop) { IsBackground = true, Name = "main" };
				thread.Start();
			}
		}

		/// <summary>Queues app work of the given process, after delay ms.</summary>
		internal static void Enqueue(MainContext ctx, Action a, long delay, bool device = false)
		{
			lock (gate) {
				var m = new Msg { Due = Now + Math.Max(0, delay), Ctx = ctx, Device = device, Run = a };
				int i = queue.Count;
				while (i > 0 && queue[i - 1].Due > m.Due) i--;
				queue.Insert(i, m);
				Monitor.PulseAll(gate);
			}
		}

		internal static void Post(Action a, long delay = 0) { if (Sys.Ctx != null) Enqueue(Sys.Ctx, a, delay); }

		static void Loop()
		{
			while (true) {
				Msg m;
				lock (gate) {
					while (queue.Count == 0 || queue[0].Due > Now)
						Monitor.Wait(gate, queue.Count == 0 ? 1000 : (int)Math.Min(1000, Math.Max(1, queue[0].Due - Now)));
					m = queue[0];
					queue.RemoveAt(0);
					busy = true;
				}
				if (m.Device || (m.Ctx != null && m.Ctx == Sys.Ctx)) {
					SynchronizationContext.SetSynchronizationContext(Sys.Ctx);
					try { m.Run(); } catch (Exception e) { Sys.Crash(e); }
				}
				lock (gate) { busy = false; Monitor.PulseAll(gate); }
			}
		}

		/// <summary>Runs f on the main thread and hands back its result or exception.</summary>
		internal static T Invoke<T>(Func<T> f)
		{
			if (OnLoop) return f();
			EnsureStarted();
			T result = default(T);
			Exception error = null;
			using (var done = new ManualResetEventSlim()) {
				Enqueue(null, () => {
					try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); }
				}, 0, true);
				if (!done.Wait(60000)) throw new TimeoutException("the main thread did not answer");
			}
			if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
			return result;
		}

		/// <summary>Runs app code on the main thread; what escapes it is a crash of the app.</summary>
		internal static void Do(Action a)
		{
			Invoke(() => { try { a(); } catch (Exception e) { Sys.Crash(e); } return 0; });
			Settle();
		}

		/// <summary>Waits until no message of the app is due now, so queued transitions have run.</summary>
		internal static void Settle(int maxMs = 5000)
		{
			long end = Now + maxMs;
			lock (gate) {
				while (Now < end && (busy || queue.Exists(m => m.Due <= Now && (m.Device || m.Ctx == Sys.Ctx))))
					Monitor.Wait(gate, 10);
			}
		}

		internal static bool Idle()
		{
			lock (gate) {
				var ctx = Sys.Ctx;
				return !busy && !queue.Exists(m => m.Device || (ctx != null && m.Ctx == ctx))
					&& (ctx == null || Volatile.Read(ref ctx.Ops) == 0) && Volatile.Read(ref Sys.Work) == 0;
			}
		}
	}
}

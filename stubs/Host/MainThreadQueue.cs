// Stand-in for the Android main looper (the UI thread's message queue) that Xamarin.Forms posts to
// on a phone: work queued here runs, in order, on whichever thread pumps the queue, and that
// thread's SynchronizationContext posts back onto the same queue, so an `await` in the app's code
// comes back to the main loop as it does on a phone.
using System;
using System.Collections.Generic;
using System.Threading;

namespace caldaZo.Stubs
{
    /// <summary>
    /// The main-thread queue. Enqueue may be called from any thread; RunPending runs the queued work
    /// on the calling thread with <see cref="Context"/> as its SynchronizationContext.
    /// </summary>
    internal static class MainThreadQueue
    {
        private static readonly object gate = new object();
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public static readonly SynchronizationContext Context = new MainLoopSynchronizationContext();

        public static void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Runs everything queued, including what that work queues in turn, until the queue is
        /// empty. Returns whether anything ran. An exception thrown by queued work leaves here, as
        /// it would crash the app on a phone.
        /// </summary>
        public static bool RunPending()
        {
            bool ran = false;
            while (true)
            {
                Action action;
                lock (gate)
                {
                    if (queue.Count == 0)
                    {
                        return ran;
                    }
                    action = queue.Dequeue();
                }
                ran = true;
                run(action);
            }
        }

        /// <summary>
        /// Blocks until work is queued or the wait ends. Returns at once when work is waiting.
        /// </summary>
        public static void WaitForWork(TimeSpan wait)
        {
            lock (gate)
            {
                if (queue.Count == 0 && wait > TimeSpan.Zero)
                {
                    Monitor.Wait(gate, wait);
                }
            }
        }

        /// <summary>
        /// Calls <paramref name="callback"/> on the main loop every <paramref name="interval"/>
        /// until it returns false. The next interval starts once the callback has run.
        /// </summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    stopTimer(timer);
                }
            }), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

            // A timer nobody references may be collected before it fires, so running timers are
            // kept here until their callback stops them.
            lock (timers)
            {
                timers.Add(timer);
            }
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        private static void stopTimer(Timer timer)
        {
            lock (timers)
            {
                timers.Remove(timer);
            }
            timer.Dispose();
        }

        private static void run(Action action)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// The main thread's SynchronizationContext: Post queues onto the main loop.
        /// </summary>
        private class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Enqueue(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}

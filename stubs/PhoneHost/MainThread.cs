// Part of the phone stand-in: the phone's one main (UI) thread. Work posted to it runs directly on
// that thread, one item after the other, so what the code sets there, such as Thread.CurrentPrincipal,
// stays for later main-thread work, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace PhoneHost
{
    public sealed class MainThread : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread thread;
        private int pendingWork;
        private int runningOperations;
        private long lastWorkTicks;
        private static readonly object Probing = new object();

        public MainThread(Action<Exception> onUnhandledException)
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var (callback, state) in queue.GetConsumingEnumerable())
                {
                    try
                    {
                        callback(state);
                    }
                    catch (Exception e)
                    {
                        onUnhandledException(e);
                    }
                    finally
                    {
                        if (state != Probing)
                        {
                            Volatile.Write(ref lastWorkTicks, Environment.TickCount64);
                        }
                        Interlocked.Decrement(ref pendingWork);
                    }
                }
            }) { IsBackground = true, Name = "Main thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>
        /// True when nothing is queued or running and no async void method (an event handler,
        /// a command) is still under way.
        /// </summary>
        public bool IsIdle => Volatile.Read(ref pendingWork) == 0 && Volatile.Read(ref runningOperations) == 0;

        /// <summary>
        /// True when nothing is queued and nothing has run for two seconds, while an async void
        /// method still waits: it waits for the user, such as a section for a choice on a page it pushed.
        /// </summary>
        public bool IsWaitingForUser => Volatile.Read(ref pendingWork) == 0 && Environment.TickCount64 - Volatile.Read(ref lastWorkTicks) > 2000;

        public override void Post(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref pendingWork);
            queue.Add((callback, state));
        }

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
            {
                callback(state);
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { callback(state); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
            error?.Throw();
        }

        public T Invoke<T>(Func<T> function)
        {
            T result = default;
            Send(_ => result = function(), null);
            return result;
        }

        public void Invoke(Action action) => Send(_ => action(), null);

        /// <summary>
        /// Runs a look at the app on this thread that, unlike the app's own work, does not keep it
        /// from waiting for the user.
        /// </summary>
        public T Probe<T>(Func<T> function)
        {
            T result = default;
            Send(_ => result = function(), Probing);
            return result;
        }

        public override void OperationStarted() => Interlocked.Increment(ref runningOperations);

        public override void OperationCompleted() => Interlocked.Decrement(ref runningOperations);

        public override SynchronizationContext CreateCopy() => this;

        public void Dispose() => queue.CompleteAdding();
    }
}

/*
 * Runs a background consumer for each instance. Enqueue adds items to a thread-safe queue from any
 * thread, and a task started in the constructor drains them in order, handing each one to the
 * subclass's DoWork. Stop cancels the loop, wakes the worker and waits up to one second for it to
 * finish.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace SLAMBridge
{
    public abstract class BaseSLAMProvider<T>
    {
        private const string ClassName = "BaseSLAMProvider";

        private readonly Task task;
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();
        private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();
        /// <summary>
        /// This is auto-reset, so several Enqueue calls before the worker wakes collapse into one
        /// signal; the worker still drains every item because it only waits while the queue is
        /// empty.
        /// </summary>
        private readonly AutoResetEvent dataSignal = new AutoResetEvent(false);
        private readonly AutoResetEvent stopSignal = new AutoResetEvent(false);

        public BaseSLAMProvider()
        {
            task = Task.Run(Work);
        }

        public void Enqueue(T data)
        {
            queue.Enqueue(data);
            dataSignal.Set();
        }

        public void Stop()
        {
            cancelSource.Cancel();
            dataSignal.Set();
            stopSignal.WaitOne(1000);
        }

        void Work()
        {
            while (!cancelSource.IsCancellationRequested)
            {
                try
                {
                    if (queue.IsEmpty) dataSignal.WaitOne();
                    if (cancelSource.IsCancellationRequested) break; 
                    // A wake-up with nothing to take, such as the one Stop sends, just goes back
                    // to the loop test.
                    if (!queue.TryDequeue(out T data)) continue;
                    DoWork(data);
                }
                catch (Exception) { }
            }
            stopSignal.Set();
        }

        protected abstract void DoWork(T data);

    }
}

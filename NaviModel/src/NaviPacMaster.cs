/*
 * Starts an HttpListener on localhost port 5000 and launches 10000 background threads that each
 * block accepting requests and count them in one shared atomic counter. After a fixed 1000-second
 * wait, the method compares the count with 10000, closes the listener and reports the result.
 */
using System;
using System.Net;
using System.Threading;

namespace NaviModel
{
    class NaviPacMaster
    {
        public static void s_onTestHttp1()
        {
            TestListenLoopWithThreads();
        }

        public static bool TestListenLoopWithThreads()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:5000/");


            listener.Start();

            var threads = new Thread[10000];
            var contextCount = new AtomicInteger();

            for (int i = 0; i < 10000; i++)
            {
                // Every lambda captures the same listener and counter, so all workers compete for
                // incoming requests and add to one total.
                threads[i] = new Thread(() => ListenLoopTestAsync(listener, contextCount));
                // Background threads do not keep the process alive while they are still blocked in
                // GetContext.
                threads[i].IsBackground = true;
                threads[i].Start();
            }

            // The wait is fixed, so the method returns no sooner however quickly requests arrive.
            Thread.Sleep(TimeSpan.FromSeconds(1000));

            // True only when exactly 10000 requests were handled; any other count returns false.
            if (10000 == contextCount.Value)
            {
                // Closing the listener makes blocked GetContext calls throw, which ends each
                // worker's loop.
                listener.Close();
                return true;
            }

            listener.Close();
            return false;
        }

        private static void ListenLoopTestAsync(HttpListener listener, AtomicInteger contextCount)
        {
            // Each worker accepts requests and increments the counter until the listener is closed.
            while (true)
            {
                try
                {
                    var context = listener.GetContext();
                    contextCount.Increment();
                    context.Response.Close();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

            }
        }

        public class AtomicInteger
        {
            private int value;

            public int Value
            {
                get { return value; }
            }

            public void Increment()
            {
                // Interlocked keeps simultaneous increments from many workers from losing updates.
                Interlocked.Increment(ref value);
            }
        }
    }

}

/*
 * Computation that sleeps for a time that grows with the input size, then returns the running
 * thread's managed ID as its result bytes.
 */
using System;
using System.Threading;
using Alvetro.Utils.BumbleBeeGoby.HelperClasses;

namespace Alvetro.Utils.BumbleBeeGoby.Computation
{
    public class DemoFunction : IComputation
    {
        public int AccumulatedResult { get; set; }
        public TaskResult GetCompute(int TaskID, byte[] Data)
        {
            // Integer division: a 1000-byte payload sleeps 50 ms, and anything under 20 bytes
            // sleeps 0.
            Thread.Sleep(Data.Length/20);
            int threadid = Thread.CurrentThread.ManagedThreadId;
            return new TaskResult(TaskID, BitConverter.GetBytes(threadid));
        }
    }
}

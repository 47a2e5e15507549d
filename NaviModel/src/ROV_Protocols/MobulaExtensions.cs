/*
 * Extension helpers for byte queues: one appends a whole array, the other moves up to a given
 * number of bytes into a new queue.
 */
using System.Collections.Concurrent;

namespace NaviModel.ROV_Protocols
{
    public static class MobulaExtensions
    {
        public static void EnqueueRange(this ConcurrentQueue<byte> queue, byte[] data)
        {
            for (var i = 0; i < data.Length; i++)
                queue.Enqueue(data[i]);
        }

        /// <summary>
        /// Returns fewer bytes than requested when the source runs dry, and an empty queue when the
        /// amount is zero or negative.
        /// </summary>
        public static ConcurrentQueue<byte> DequeueRange(this ConcurrentQueue<byte> queue, int amount)
        {
            var queueOut = new ConcurrentQueue<byte>();
            for (int i = 0; i < amount && queue.Count > 0; i++)
            {
                if (queue.TryDequeue(out byte dequeuedByte))
                    queueOut.Enqueue(dequeuedByte);
            }

            return queueOut;
        }
    }
}

/*
 * Queue that keeps at most the last bufferSize items, dropping the oldest when Add is called on a
 * full buffer.
 */
using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    public class CircularBuffer<T> : Queue<T>
    {
        private readonly int _bufferSize;

        public CircularBuffer(int bufferSize)
        {
            this._bufferSize = bufferSize;
        }

        public void Add(T item)
        {
            // With bufferSize 0, the first Add dequeues an empty queue, which Queue<T> rejects
            // with InvalidOperationException.
            if(this.Count == this._bufferSize)
            {
                this.Dequeue();
                this.Enqueue(item);
            }
            else
            {
                this.Enqueue(item);
            }
        }

        private new void Enqueue(T obj)
        {
            base.Enqueue(obj);
        }
        private new T Dequeue()
        {
            return base.Dequeue();
        }
    }

}

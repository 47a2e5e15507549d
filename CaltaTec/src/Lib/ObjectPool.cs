using System;
using System.Collections.Concurrent;

namespace CaltaTec
{
    /// <summary>
    /// Objects made by a factory and reused: Get hands out a returned one or makes a new one, Return puts one
    /// back, Dispose disposes the pooled ones. Safe to use from several threads.
    /// </summary>
    public class ObjectPool<T> : IDisposable where T : class
    {
        private readonly Func<T> _factory;
        private readonly ConcurrentBag<T> _items = new ConcurrentBag<T>();

        public ObjectPool(Func<T> factory)
        {
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        }

        public T Get()
        {
            T item;
            return _items.TryTake(out item) ? item : _factory();
        }

        public void Return(T item)
        {
            if (item != null)
                _items.Add(item);
        }

        public void Dispose()
        {
            T item;
            while (_items.TryTake(out item))
                (item as IDisposable)?.Dispose();
        }
    }
}

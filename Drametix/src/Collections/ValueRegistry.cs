#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using JetBrains.Annotations;

namespace Drametix.Collections
{
  /// <summary>
  /// Stores thread-safe lookups for values.
  /// </summary>
  [SuppressMessage("Microsoft.Design", "FCA1001:TypesThatOwnDisposableFieldsShouldBeDisposable2", Justification = "Threads may access the registry after Dispose, ReaderWriterLock's finalizer will handle the clean up.")]
  public class ValueRegistry<T> : IValueRegistry<T>, IValueResolver<T>
    where T : class
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ValueRegistry{T}"/> class.
    /// </summary>
    public ValueRegistry()
    {
      // Recursion is allowed because Resolve runs InternalResolve under the read lock, and writes
      // can run while the same thread already holds a lock.
      m_Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
      // Names are case-insensitive everywhere, and the pending maps use the same comparer so they
      // apply onto the same keys.
      m_Values = new Dictionary<string, IValueBuilder>(StringComparer.OrdinalIgnoreCase);

      m_UpdateThreadLock = new object();
      m_TemporaryUpdates = new Dictionary<string, IValueBuilder>(StringComparer.OrdinalIgnoreCase);
      m_TemporaryRemovals = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets the names of all the registered values.
    /// </summary>
    /// <returns>The list of the registered value names.</returns>
    public IEnumerable<string> GetNames()
    {
      return Read(() => m_Values.Keys.ToArray());
    }

    /// <summary>
    /// Resolves the value with with <paramref name="name"/> given.
    /// </summary>
    /// <param name="name">The name that identifies the value.</param>
    /// <returns>The value, or <c>null</c> if it cannot be resolved.</returns>
    public T Resolve(string name)
    {
      if (name == null) return null;

      return Read(() => InternalResolve(name));
    }

    [CanBeNull]
    private T InternalResolve([NotNull] string name, int callCount = 0)
    {
      // Caps how deep a chain of derived values may go, so a cycle such as a derived from b and b
      // from a resolves to null instead of overflowing the stack. callCount is shared by the whole
      // resolve, so it counts every parent lookup along the way.
      if (callCount > 10) return null;

      return m_Values.TryGet(name)
        .Select(item => item.BuildFrom(y => InternalResolve(y, ++callCount)))
        .OrNull();
    }

    /// <summary>
    /// Updates the value with <paramref name="name" /> to the specified <paramref name="value" />.
    /// </summary>
    /// <param name="name">The name of the value to be updated.</param>
    /// <param name="value">The value.</param>
    public void Update(string name, T value)
    {
      name.NotNull("name");
      value.NotNull("value");

      UpdateInternal(name, new DefaultBuilder(value));
    }

    /// <summary>
    /// Updates the value with <paramref name="name" /> to be derived from the value named <paramref name="parent" />.
    /// </summary>
    /// <param name="name">The name of the value to be updated.</param>
    /// <param name="parent">The parent name.</param>
    /// <param name="transform">The transform to transform the resolver value into the child value.</param>
    public void Update(string name, string parent, Func<T, T> transform)
    {
      name.NotNull("name");
      parent.NotNull("parent");
      transform.NotNull("transform");

      UpdateInternal(name, new TransformBuilder(parent, transform));
    }

    private void UpdateInternal([NotNull] string name, [NotNull] IValueBuilder value)
    {
      Write(() =>
      {
        // When no thread has postponed updates, or the caller is that thread, the change applies
        // at once; otherwise it is held until the postponing token is disposed.
        if (m_UpdateThread == null || m_UpdateThread == Thread.CurrentThread)
        {
          m_Values[name] = value;
        }
        else
        {
          // A later update cancels an earlier pending removal of the same name, so only the last
          // change made to a name takes effect.
          m_TemporaryRemovals.Remove(name);
          m_TemporaryUpdates[name] = value;
        }
      });
    }

    /// <summary>
    /// Removes the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    public void Remove(string name)
    {
      Write(() =>
      {
        if (m_UpdateThread == null || m_UpdateThread == Thread.CurrentThread)
        {
          m_Values.Remove(name);
        }
        else
        {
          // A later removal cancels an earlier pending update of the same name.
          m_TemporaryUpdates.Remove(name);
          m_TemporaryRemovals.Add(name);
        }
      });
    }

    /// <summary>
    /// Postpones all updates and only enables the current thread to do updates.
    /// These updates will not be seen by any other threads until the <see cref="IDisposable"/> is disposed.
    /// Disposing the <see cref="IDisposable"/> will release all postponed updates.
    /// </summary>
    /// <returns>The token object that will eventually release all postponed changes.</returns>
    /// <remarks>
    /// Changes done by external threads will be postponed until the token goes out of scope.
    /// Changes done by the current thread will be applied immediately.
    /// </remarks>
    public IDisposable PostponeConcurrentUpdates()
    {
      return new UpdateThreadEnforcer(this);
    }

    /// <summary>
    /// All reads and writes are forced onto the same thread.
    /// Lock any other threads from entering while this lock is in place.
    /// This is the best we can do given finalizers.
    /// </summary>
    private void SetUpdateThread()
    {
      // The monitor is held from here until ResetUpdateThread, so a second postponement on another
      // thread blocks until the first token is disposed. The same thread may nest, because Monitor
      // is reentrant, but the inner Dispose clears the update thread before the outer one.
      Monitor.Enter(m_UpdateThreadLock);

      Write(() => m_UpdateThread = Thread.CurrentThread);
    }

    private sealed class UpdateThreadEnforcer : IDisposable
    {
      private ValueRegistry<T> m_Registry;

      public UpdateThreadEnforcer([NotNull] ValueRegistry<T> registry)
      {
        m_Registry = registry.NotNull("registry");
        m_Registry.SetUpdateThread();
      }

      public void Dispose()
      {
        // Disposing twice throws NullReferenceException, because the registry reference is cleared
        // after the first call.
        m_Registry.ResetUpdateThread();
        m_Registry = null;
      }
    }

    private void ResetUpdateThread()
    {
      Write(() =>
      {
        // Pending updates are applied before pending removals. The two sets never share a name,
        // because each write takes the name out of the other set.
        m_UpdateThread = null;

        m_Values.ReplaceWith(m_TemporaryUpdates);
        m_Values.RemoveAll(m_TemporaryRemovals);

        m_TemporaryUpdates.Clear();
        m_TemporaryRemovals.Clear();
      });

      // The monitor is released only after the write lock has been left, so the next postponing
      // thread sees the pending changes already applied.
      Monitor.Exit(m_UpdateThreadLock);
    }

    private interface IValueBuilder
    {
      [CanBeNull]
      T BuildFrom([NotNull] Func<string, T> resolveValue);
    }

    private sealed class DefaultBuilder : IValueBuilder
    {
      private readonly T m_Transform;

      public DefaultBuilder([NotNull] T transform)
      {
        m_Transform = transform.NotNull("transform");
      }

      public T BuildFrom(Func<string, T> resolveValue)
      {
        return m_Transform;
      }
    }

    private sealed class TransformBuilder : IValueBuilder
    {
      private readonly string m_Parent;
      private readonly Func<T, T> m_Transform;

      public TransformBuilder([NotNull] string parent, [NotNull] Func<T, T> transform)
      {
        m_Parent = parent.NotNull("parent");
        m_Transform = transform.NotNull("transform");
      }

      /// <summary>
      /// A missing parent yields null without calling the transform, so the transform never
      /// receives null.
      /// </summary>
      public T BuildFrom(Func<string, T> resolveValue)
      {
        var parent = resolveValue.NotNull("resolveValue").Invoke(m_Parent);

        return parent == null ? null : m_Transform(parent);
      }
    }

    private TResult Read<TResult>([NotNull] Func<TResult> function)
    {
      m_Lock.EnterReadLock();
      try
      {
        return function();
      }
      finally
      {
        m_Lock.ExitReadLock();
      }
    }

    private void Write([NotNull] Action action)
    {
      m_Lock.EnterWriteLock();
      try
      {
        action();
      }
      finally
      {
        m_Lock.ExitWriteLock();
      }
    }

    private readonly ReaderWriterLockSlim m_Lock;
    private readonly IDictionary<string, IValueBuilder> m_Values;

    // Used for PostponeConcurrentUpdates
    private Thread m_UpdateThread;
    private readonly object m_UpdateThreadLock;
    private readonly IDictionary<string, IValueBuilder> m_TemporaryUpdates;
    private readonly HashSet<string> m_TemporaryRemovals;
  }
}

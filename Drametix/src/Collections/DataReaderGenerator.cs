/*
 * Provides collection helpers: a bounded least-recently-used cache of disposable values whose
 * entries can be locked against eviction, a read-only dictionary whose changes return new copies,
 * a synchronizer that keeps keyed targets in step with a source sequence, and dictionary extension
 * methods. The cache keeps a linked list ordered from most to least recently used and a table
 * mapping each key to its list node, and it updates both together under a lock on the list. The
 * cache disposes values when it evicts or removes them. The extension methods build the read-only
 * dictionary through its copying constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Drametix.Collections {
    /// <summary>
    /// LRU cache of disposable values keyed by TKey. Looking up an entry moves it to the front of
    /// the list, so the tail is always the eviction candidate. Entries marked locked are skipped
    /// when evicting and when removing. A capacity of zero means the cache has no size limit.
    /// </summary>
    public sealed class Cache<TKey, TValue> : IDisposable where TValue : class, IDisposable {
        readonly int m_Capacity;
        [JetBrains.Annotations.NotNull]
        readonly LinkedList<CacheEntry<TKey, TValue>> m_EntryList;
        [JetBrains.Annotations.NotNull]
        readonly Dictionary<TKey, LinkedListNode<CacheEntry<TKey, TValue>>> m_EntryTable;
        /// <summary>
        /// Evicts at most one unlocked entry, walking from the least recent end toward the front
        /// past locked ones. Example with capacity 2 and list [B, A]: adding C finds A at the tail;
        /// if A is locked it steps to B and, if B is unlocked, removes it, leaving room for C. It
        /// returns false only when the cache is full and every entry is locked. Callers hold the
        /// list lock.
        /// </summary>
        bool MakeSpaceForNewEntry() {
            if (m_Capacity != 0 && m_EntryList.Count >= m_Capacity) {
                var node = m_EntryList.Last;
                if (node != null) {
                    while (node.Value.IsLocked) {
                        node = node.Previous;
                        if (node == null) {
                            return false;
                        }
                    }
                    Remove(node);
                }
            }

            return true;
        }

        /// <summary>
        /// Unlinks the node from both structures under the lock, then disposes the value outside
        /// the lock. The key check keeps the list and table in step when the key is no longer in
        /// the table.
        /// </summary>
        void Remove([JetBrains.Annotations.NotNull] LinkedListNode<CacheEntry<TKey, TValue>> node) {
            CacheEntry<TKey, TValue> entry = node.Value;
            lock (m_EntryList) {
                if (m_EntryTable.ContainsKey(key: entry.Key)) {
                    m_EntryTable.Remove(key: entry.Key);
                    m_EntryList.Remove(node: node);
                }
            }

            entry.Value.Dispose();
        }

        public Cache(int capacity) {
            // Zero is accepted and disables eviction in MakeSpaceForNewEntry.
            ArgumentHelper.AssertPositiveOrZero(argument: capacity, argumentName: "capacity");
            m_Capacity = capacity;
            m_EntryList = new LinkedList<CacheEntry<TKey, TValue>>();
            m_EntryTable = new Dictionary<TKey, LinkedListNode<CacheEntry<TKey, TValue>>>(capacity);
        }



        /// <summary>
        /// Disposes every value, including locked ones, and then empties both structures, so the
        /// cache is left empty but still usable.
        /// </summary>
        public void Dispose() {
            lock (m_EntryList) {
                foreach (CacheEntry<TKey, TValue> entry in m_EntryList) {
                        entry.Value.Dispose();
                }

                m_EntryList.Clear();
                m_EntryTable.Clear();
            }
        }

        /// <summary>
        /// Returns the table's live key collection rather than a copy. It is read without taking
        /// the lock.
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public IEnumerable<TKey> Keys {
            get {
                return m_EntryTable.Keys;
            }
        }

        /// <summary>
        /// Returns null when the key is absent. A hit also counts as a use, because FindEntry moves
        /// the entry to the front.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public TValue Find(TKey key) {
            CacheEntry<TKey, TValue> entry = FindEntry(key: key);
            return entry != null ? entry.Value : null;
        }

        [JetBrains.Annotations.CanBeNull]
        public CacheEntry<TKey, TValue> FindEntry(TKey key) {
            lock (m_EntryList) {
                LinkedListNode<CacheEntry<TKey, TValue>> node;
                if (m_EntryTable.TryGetValue(key: key, value: out node)) {
                    // Moving the node to the front marks it most recently used, so it becomes the
                    // last candidate for eviction.
                    if (m_EntryList.First != node) {
                        m_EntryList.Remove(node: node);
                        m_EntryList.AddFirst(node: node);
                    }

                    return node.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null, without adding and without disposing item, when the cache is full and
        /// every entry is locked. The caller then still owns item.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public CacheEntry<TKey, TValue> Add(TKey key, [JetBrains.Annotations.NotNull] TValue item) {
            ArgumentHelper.AssertNotNull(argument: item, argumentName: "item");
            lock (m_EntryList) {
                if (MakeSpaceForNewEntry()) {
                    var entry = new CacheEntry<TKey, TValue>(key: key, value: item);
                    // The list and the table are updated under the same lock, so other locked
                    // operations never see one without the other.
                    LinkedListNode<CacheEntry<TKey, TValue>> node = m_EntryList.AddFirst(value: entry);
                    m_EntryTable.Add(key: key, value: node);
                    return entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing for a missing key or a locked entry. An unlocked entry is unlinked and its
        /// value disposed.
        /// </summary>
        public void Remove(TKey key) {
            LinkedListNode<CacheEntry<TKey, TValue>> node;
            if (m_EntryTable.TryGetValue(key: key, value: out node)) {
                if (!node.Value.IsLocked) {
                    Remove(node: node);
                }
            }
        }

        /// <summary>
        /// Like Exchange, but disposes the displaced value, so the cache takes ownership of item
        /// and the old value ends here.
        /// </summary>
        public void Replace(TKey key, [JetBrains.Annotations.NotNull] TValue item) {
            ArgumentHelper.AssertNotNull(argument: item, argumentName: "item");
            TValue oldValue = Exchange(key: key, item: item);

            if (oldValue != null) {
                oldValue.Dispose();
            }
        }


        /// <summary>
        /// Puts item under key at the front of the list, regardless of the entry's lock state or
        /// the capacity check. It returns the displaced value without disposing it, so the caller
        /// owns that value; it returns null if the key was new. The new entry starts unlocked.
        /// </summary>
        [JetBrains.Annotations.CanBeNull]
        public TValue Exchange(TKey key, [JetBrains.Annotations.NotNull] TValue item) {
            ArgumentHelper.AssertNotNull(argument: item, argumentName: "item");
            TValue oldValue;
            oldValue = null;

            var newEntry = new CacheEntry<TKey, TValue>(key: key, value: item);

            lock (m_EntryList) {
                LinkedListNode<CacheEntry<TKey, TValue>> node;
                if (m_EntryTable.TryGetValue(key: key, value: out node)) {
                    m_EntryTable.Remove(key: key);
                    // The old node is removed rather than reused because CacheEntry's value is
                    // read-only, so a fresh entry is added at the front.
                    m_EntryList.Remove(node: node);

                    oldValue = node.Value.Value;
                }

                LinkedListNode<CacheEntry<TKey, TValue>> newNode = m_EntryList.AddFirst(value: newEntry);
                m_EntryTable.Add(key: key, value: newNode);
            }

            return oldValue;
        }


        public void UnlockAll() {
            ForEach(action: entry => {
                entry.Unlock();
            });
        }

        /// <summary>
        /// Unlocks only the entries that match condition. The predicate runs while the cache lock
        /// is held.
        /// </summary>
        public void UnlockIf([JetBrains.Annotations.NotNull] Predicate<CacheEntry<TKey, TValue>> condition) {
            ArgumentHelper.AssertNotNull(argument: condition, argumentName: "condition");

            ForEach(action: entry => {
                if (condition(obj: entry)) {
                    entry.Unlock();
                }
            });
        }

        /// <summary>
        /// Runs action on every entry from most to least recently used while holding the lock. The
        /// action must not add or remove entries, or the list enumerator throws.
        /// </summary>
        public void ForEach([JetBrains.Annotations.NotNull] Action<CacheEntry<TKey, TValue>> action) {
            ArgumentHelper.AssertNotNull(argument: action, argumentName: "action");

            lock (m_EntryList) {
                foreach (CacheEntry<TKey, TValue> entry in m_EntryList) {
                    action(obj: entry);
                }
            }
        }

        /// <summary>
        /// Removes and disposes every unlocked entry. Locked entries stay in place and keep their
        /// relative order.
        /// </summary>
        public void DisposeUnlockedEntries() {
            lock (m_EntryList) {
                LinkedListNode<CacheEntry<TKey, TValue>> current = m_EntryList.First;
                while (current != null) {
                    // Next is read before the removal because unlinking a node clears its Next
                    // link. Reading it afterwards would end the walk early.
                    LinkedListNode<CacheEntry<TKey, TValue>> next = current.Next;

                    if (!current.Value.IsLocked) {
                        // Re-entering the lock inside Remove works because the monitor lock is
                        // re-entrant for the same thread.
                        Remove(node: current);
                    }

                    current = next;
                }
            }
        }
    }

    /// <summary>
    /// Pairs a key with its cached value and a lock flag. A locked entry is skipped by eviction, by
    /// Remove(TKey) and by DisposeUnlockedEntries, until Unlock is called.
    /// </summary>
    public class CacheEntry<TKey, TValue> where TValue : class, IDisposable {
        [JetBrains.Annotations.NotNull]
        readonly TKey m_Key;
        [JetBrains.Annotations.NotNull]
        readonly TValue m_Value;
        bool m_IsLocked;
        [JetBrains.Annotations.NotNull]
        public TKey Key {
            get {
                return m_Key;
            }
        }

        [JetBrains.Annotations.NotNull]
        public TValue Value {
            get {
                return m_Value;
            }
        }

        public bool IsLocked {
            get {
                return m_IsLocked;
            }
        }


        public CacheEntry([JetBrains.Annotations.NotNull] TKey key, [JetBrains.Annotations.NotNull] TValue value) {
            m_Key = key;
            m_Value = value.NotNull(parameterName: "value");
        }

        public void Lock() {
            m_IsLocked = true;
        }

        public void Unlock() {
            m_IsLocked = false;
        }
    }

    /// <summary>
    /// Read-only dictionary that owns a private copy of its contents. With and Without return new
    /// instances, and all mutating interface members throw NotSupportedException.
    /// </summary>
    [System.Diagnostics.DebuggerTypeProxy(typeof(ImmutableDictionary<,>.DebugView))]
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    public sealed class ImmutableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IImmutable {

        /// <summary>
        /// One shared empty instance per closed generic type. Sharing it works because no instance
        /// can be changed.
        /// </summary>
        static readonly ImmutableDictionary<TKey, TValue> s_Empty = new ImmutableDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());
        readonly Dictionary<TKey, TValue> m_InnerDictionary;
        [JetBrains.Annotations.NotNull]
        public static ImmutableDictionary<TKey, TValue> Empty {
            get {
                return s_Empty;
            }
        }

        /// <summary>
        /// Copies source, so later changes to the caller's dictionary do not show through this
        /// instance.
        /// </summary>
        public ImmutableDictionary([JetBrains.Annotations.NotNull] IDictionary<TKey, TValue> source) {
            ArgumentHelper.AssertNotNull(argument: source, argumentName: "source");
            m_InnerDictionary = new Dictionary<TKey, TValue>(dictionary: source);
        }


        [JetBrains.Annotations.NotNull]
        public ImmutableDictionary<TKey, TValue> With(TKey key, TValue value) {
            var mutableCopy = new Dictionary<TKey, TValue>(dictionary: m_InnerDictionary);
            mutableCopy[key] = value;
            return new ImmutableDictionary<TKey, TValue>(source: mutableCopy);
        }

        [JetBrains.Annotations.NotNull]
        public ImmutableDictionary<TKey, TValue> Without(TKey key) {
            // When the key is absent, the same instance is returned and nothing is copied.
            if (!ContainsKey(key: key)) {
                return this;
            }

            var mutableCopy = new Dictionary<TKey, TValue>(dictionary: m_InnerDictionary);
            mutableCopy.Remove(key: key);
            return new ImmutableDictionary<TKey, TValue>(source: mutableCopy);
        }

        private static void ThrowNotSupported() {
            throw new NotSupportedException(message: "The attempted operation was not supported as the collection is read-only.");
        }

        void IDictionary<TKey, TValue>.Add(TKey key, TValue value) {
            ThrowNotSupported();
        }

        bool IDictionary<TKey, TValue>.Remove(TKey key) {
            // The return is never reached, because ThrowNotSupported always throws. It only gives
            // the method a return path.
            ThrowNotSupported();
            return false;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an absent key. Use TryGetValue when the key may be
        /// missing.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                return m_InnerDictionary[key: key];
            }
        }

        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            get
            {
                return m_InnerDictionary[key: key];
            }
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Gendarme.Rules.Correctness", "UseValueInPropertySetterRule", Justification = "Collection is ReadOnly")]
            set
            {
                ThrowNotSupported();
            }
        }

        public bool ContainsKey(TKey key) {
            return m_InnerDictionary.ContainsKey(key: key);
        }

        /// <summary>
        /// Exposes the inner dictionary's key view. That view rejects changes with
        /// NotSupportedException.
        /// </summary>
        public ICollection<TKey> Keys {
            get {
                return m_InnerDictionary.Keys;
            }
        }

        public bool TryGetValue(TKey key, out TValue value) {
            return m_InnerDictionary.TryGetValue(key: key, value: out value);
        }

        public ICollection<TValue> Values {
            get {
                return m_InnerDictionary.Values;
            }
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
            ThrowNotSupported();
        }

        void ICollection<KeyValuePair<TKey, TValue>>.Clear() {
            ThrowNotSupported();
        }

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
            ThrowNotSupported();
            return false;
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) {
            return ((ICollection<KeyValuePair<TKey, TValue>>)m_InnerDictionary).Contains(item: item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
            ((ICollection<KeyValuePair<TKey, TValue>>)m_InnerDictionary).CopyTo(array: array, arrayIndex: arrayIndex);
        }

        public int Count {
            get {
                return m_InnerDictionary.Count;
            }
        }

        public bool IsReadOnly {
            get {
                return true;
            }
        }

        public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<TKey, TValue>> GetEnumerator() {
            return m_InnerDictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return ((System.Collections.IEnumerable)m_InnerDictionary).GetEnumerator();
        }

        /// <summary>
        /// Shown by the debugger in place of the dictionary. RootHidden lists the key/value pairs
        /// directly, instead of under an Items node.
        /// </summary>
        private sealed class DebugView {
            readonly IDictionary<TKey, TValue> m_Dictionary;
            [JetBrains.Annotations.NotNull]
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.RootHidden)]
            public KeyValuePair<TKey, TValue>[] Items {
                get {
                    var array = new KeyValuePair<TKey, TValue>[m_Dictionary.Count];
                    m_Dictionary.CopyTo(array: array, arrayIndex: 0);
                    return array;
                }
            }

            public DebugView([JetBrains.Annotations.NotNull] IDictionary<TKey, TValue> dictionary) {
                ArgumentHelper.AssertNotNull(argument: dictionary, argumentName: "dictionary");
                m_Dictionary = dictionary;
            }
        }
    }

    /// <summary>
    /// Keeps one TTarget per key derived from a TSource. Each sync creates targets for new keys,
    /// updates targets for known keys and deletes targets whose keys no longer appear. Keys are
    /// compared as object values.
    /// </summary>
    public sealed class EnumerableSynchronizer<TSource, TTarget> : ISynchronizableWithAddOrUpdate<TSource, TTarget>, IDisposable {
        readonly Func<TSource, object> m_GetKeyFor;
        readonly Func<TSource, TTarget> m_Create;
        readonly Action<TSource, TTarget> m_Update;
        readonly Action<TTarget> m_Delete;
        readonly System.Collections.Concurrent.ConcurrentDictionary<object, TTarget> m_Dictionary;

        /// <summary>
        /// Uses each source as its own key and updates existing targets with a no-op, so only
        /// creation and deletion have any effect.
        /// </summary>
        public EnumerableSynchronizer([JetBrains.Annotations.NotNull] Func<TSource, TTarget> create, [JetBrains.Annotations.NotNull] Action<TTarget> delete)
            : this(keySelector: source => source, create: create, update: (source, target) => { }, delete: delete) {
        }

        public EnumerableSynchronizer([JetBrains.Annotations.NotNull] Func<TSource, TTarget> create, [JetBrains.Annotations.NotNull] Action<TSource, TTarget> update, [JetBrains.Annotations.NotNull] Action<TTarget> delete)
            : this(keySelector: source => source, create: create, update: update, delete: delete) {
        }

        /// <summary>
        /// Adapts a target-only update into the two-argument form by dropping the source.
        /// </summary>
        public EnumerableSynchronizer([JetBrains.Annotations.NotNull] Func<TSource, object> keySelector, [JetBrains.Annotations.NotNull] Func<TSource, TTarget> create, [JetBrains.Annotations.NotNull] Action<TTarget> update, [JetBrains.Annotations.NotNull] Action<TTarget> delete)
            : this(keySelector: keySelector, create: create, update: (source, target) => update(obj: target), delete: delete) {
        }

        public EnumerableSynchronizer([JetBrains.Annotations.NotNull] Func<TSource, object> keySelector, [JetBrains.Annotations.NotNull] Func<TSource, TTarget> create, [JetBrains.Annotations.NotNull] Action<TSource, TTarget> update, [JetBrains.Annotations.NotNull] Action<TTarget> delete) {
            m_GetKeyFor = keySelector.NotNull(parameterName: "keySelector");
            m_Create = create.NotNull(parameterName: "create");
            m_Update = update.NotNull(parameterName: "update");
            m_Delete = delete.NotNull(parameterName: "delete");
            m_Dictionary = new System.Collections.Concurrent.ConcurrentDictionary<object, TTarget>();
        }

        /// <summary>
        /// Syncing with an empty sequence deletes every target, so m_Delete runs once per target
        /// that is still held.
        /// </summary>
        public void Dispose() {
            SynchronizeWith(collection: Enumerable.Empty<TSource>());
        }

        /// <summary>
        /// Returns the combined flags of the changes made. Example: with targets for keys {1, 2}
        /// and a collection yielding keys 2 and 3, key 2 is updated, 3 is created and 1 is deleted,
        /// giving Update | Create | Delete. If the collection yields the same key twice, the second
        /// occurrence updates the target the first one created.
        /// </summary>
        public SynchronizationUpdates SynchronizeWith(IEnumerable<TSource> collection) {
            // A snapshot of the keys before syncing. Every key seen in the collection is struck
            // off, and the keys left over are the ones to delete.
            var keysToRemove = m_Dictionary.Keys.ToList();
            SynchronizationUpdates updates = SynchronizationUpdates.None;

            foreach (TSource source in collection.NotNull(parameterName: "collection")) {
                var key = m_GetKeyFor(arg: source);
                TTarget target;
                if (m_Dictionary.TryGetValue(key: key, value: out target)) {
                    keysToRemove.Remove(item: key);

                    m_Update(arg1: source, arg2: target);
                    updates |= SynchronizationUpdates.Update;
                }
                else {
                    m_Dictionary.TryAdd(key: key, value: m_Create(arg: source));
                    updates |= SynchronizationUpdates.Create;
                }
            }

            foreach (object outdatedKey in keysToRemove) {
                TTarget outdated;
                if (m_Dictionary.TryRemove(key: outdatedKey, value: out outdated)) {
                    m_Delete(obj: outdated);
                    updates |= SynchronizationUpdates.Delete;
                }
            }

            return updates;
        }

        /// <summary>
        /// Creates or updates the target for a single source. Unlike SynchronizeWith, it never
        /// deletes anything.
        /// </summary>
        public SynchronizationUpdates AddOrUpdate(TSource source) {
            var key = m_GetKeyFor(arg: source);
            TTarget target;
            if (m_Dictionary.TryGetValue(key: key, value: out target)) {
                m_Update(arg1: source, arg2: target);
                return SynchronizationUpdates.Update;
            }

            m_Dictionary.TryAdd(key: key, value: m_Create(arg: source));
            return SynchronizationUpdates.Create;
        }

        public System.Collections.Generic.IEnumerator<TTarget> GetEnumerator() {
            return m_Dictionary.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    public static class IDictionaryExtensions {
        /// <summary>
        /// Wraps the found value in a Maybe, or returns Maybe.Nothing when the key is absent,
        /// instead of using an out parameter.
        /// </summary>
        public static Maybe<TValue> TryGet<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] TKey key) {
            TValue value;
            return dictionary.NotNull(parameterName: "dictionary").TryGetValue(key: key, value: out value) ? value : Maybe<TValue>.Nothing;
        }

        /// <summary>
        /// Calls create only when the key is missing, then stores and returns its result. An
        /// existing value is returned without calling create.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] TKey key, [JetBrains.Annotations.NotNull] Func<TKey, TValue> create) {
            ArgumentHelper.AssertNotNull(argument: create, argumentName: "create");

            TValue result;
            if (!dictionary.NotNull(parameterName: "dictionary").TryGetValue(key: key, value: out result)) {
                result = create(arg: key);
                dictionary.Add(key: key, value: result);
            }

            return result;
        }

        [JetBrains.Annotations.NotNull]
        public static TValue GetOrAdd<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] TKey key) where TValue : new() {
            // For a missing key, stores a new TValue made by CachingActivator.
            return dictionary.GetOrAdd(key: key, create: _ => CachingActivator.CreateInstance<TValue>());
        }

        /// <summary>
        /// When the key is missing, returns whatever add returns. This overload does not insert
        /// that result itself, so any storing has to be done by the add callback, which receives
        /// the dictionary.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] TKey key, [JetBrains.Annotations.NotNull] Func<IDictionary<TKey, TValue>, TKey, TValue> add) {
            ArgumentHelper.AssertNotNull(argument: add, argumentName: "add");

            TValue result;
            if (!dictionary.NotNull(parameterName: "dictionary").TryGetValue(key: key, value: out result)) {
                result = add(arg1: dictionary, arg2: key);
            }

            return result;
        }


        /// <summary>
        /// Adds or overwrites each key from replacements. Keys that appear only in dictionary are
        /// kept.
        /// </summary>
        public static void ReplaceWith<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] IDictionary<TKey, TValue> replacements) {
            ArgumentHelper.AssertNotNull(argument: dictionary, argumentName: "dictionary");
            ArgumentHelper.AssertNotNull(argument: replacements, argumentName: "replacements");

            foreach (KeyValuePair<TKey, TValue> entry in replacements) {
                dictionary[key: entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Keys that are not present are passed to Remove like any others. With Dictionary, Remove
        /// just returns false for them and nothing is thrown.
        /// </summary>
        public static void RemoveAll<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary, [JetBrains.Annotations.NotNull] IEnumerable<TKey> keysToRemove) {
            ArgumentHelper.AssertNotNull(argument: dictionary, argumentName: "dictionary");

            foreach (TKey key in keysToRemove.NotNull(parameterName: "keysToRemove")) {
                dictionary.Remove(key: key);
            }
        }

        [JetBrains.Annotations.NotNull]
        public static IDictionary<TKey, TResult> SelectAsDictionary<TKey, TSource, TResult>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TSource> source, [JetBrains.Annotations.NotNull] Func<TSource, TResult> selector) {
            var result = new Dictionary<TKey, TResult>();
            source.NotNull(parameterName: "source").ForEach(action: entry => {
                result.Add(entry.Key, selector(entry.Value));
            });
            return result;
        }

        [JetBrains.Annotations.NotNull]
        public static ImmutableDictionary<TKey, TValue> ToImmutableDictionary<TKey, TValue>([JetBrains.Annotations.NotNull] this IDictionary<TKey, TValue> dictionary) {
            return new ImmutableDictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// ToDictionary throws on duplicate keys. The resulting dictionary is then copied again by
        /// the ImmutableDictionary constructor.
        /// </summary>
        [JetBrains.Annotations.NotNull]
        public static ImmutableDictionary<TKey, TValue> ToImmutableDictionary<TSource, TKey, TValue>([JetBrains.Annotations.NotNull] this IEnumerable<TSource> collection, [JetBrains.Annotations.NotNull] Func<TSource, TKey> getKey, [JetBrains.Annotations.NotNull] Func<TSource, TValue> getValue) {
            ArgumentHelper.AssertNotNull(argument: collection, argumentName: "collection");
            ArgumentHelper.AssertNotNull(argument: getKey, argumentName: "getKey");
            ArgumentHelper.AssertNotNull(argument: getValue, argumentName: "getValue");

            return new ImmutableDictionary<TKey, TValue>(source: collection.ToDictionary(keySelector: getKey, elementSelector: getValue));
        }
    }
}

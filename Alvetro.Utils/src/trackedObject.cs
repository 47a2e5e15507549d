/*
 * Keeps a process-wide registry of tracked objects so memory use can be summarised by variable
 * name. Each trackedObject adds a weak reference to a shared linked list when constructed and
 * removes it in its finalizer, so the registry never keeps an object alive. trackedList and
 * trackedIntMap each hold a basicTracker that reports their size through ITracked, and getStats
 * walks the list under a lock, groups live entries by name and sums their sizes.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;


namespace Alvetro.Utils
{
    public abstract class trackedObject
    {
        private static LinkedList<WeakReference> arrays = new LinkedList<WeakReference>();
        /// <summary>
        /// Bridges a tracked collection to the registry; the collection holds it in a field, so it
        /// stays reachable as long as the collection is.
        /// </summary>
        public class basicTracker : trackedObject
        {
            private ITracked o;
            public basicTracker(ITracked obj, string varName)
                : base(varName)
            {
                o = obj;
            }
            protected override int size()
            {
                return o.trackedSize();
            }
        }
        string name;
        private class trackStat
        {
            public string name;
            public string type;
            public int numArrays;
            public int totalSize;
        }
        public interface ITracked
        {
            int trackedSize();
        }

        /// <summary>
        /// Entries whose target was collected are skipped. Objects sharing a name are merged, the
        /// type shown being that of the first one met, and a total line is appended last.
        /// </summary>
        public static List<string> getStats()
        {
            Dictionary<string, trackStat> dict = new Dictionary<string, trackStat>();
            lock (arrays)
            {
                for (var iNode = arrays.First; iNode != null; iNode = iNode.Next)
                {
                    trackedObject o = (trackedObject)iNode.Value.Target;
                    if (!iNode.Value.IsAlive || o == null)
                    {
                        continue;
                    }
                    trackStat stat;
                    if (!dict.TryGetValue(o.name, out stat))
                    {
                        stat = new trackStat();
                        stat.name = o.name;
                        stat.type = o.GetType().ToString();
                        dict.Add(stat.name, stat);
                    }
                    stat.numArrays++;
                    stat.totalSize += o.size();
                }
            }
            List<String> list = new List<string>();
            int totalObject = 0;
            int totalSize = 0;
            foreach (var item in dict)
            {
                trackStat val = item.Value;
                list.Add(val.name + " (" + val.type + ") " + val.numArrays + " objects, with a total size of " + EUtil.FormatFileSize(val.totalSize));
                totalObject += val.numArrays;
                totalSize += val.totalSize;
            }
            list.Add("Total tracked: " + totalObject + " objects, with a total size of " + EUtil.FormatFileSize(totalSize));
            return list;
        }
        protected abstract int size();

        protected trackedObject(string varName)
        {
            name = varName;
            Attach();
        }

        /// <summary>
        /// The node is built outside the lock; only the change to arrays is guarded, since that
        /// list is static and shared by every instance.
        /// </summary>
        protected void Attach()
        {
            myNode = new LinkedListNode<WeakReference>(new WeakReference(this));
            lock (arrays)
            {
                arrays.AddFirst(myNode);
            }
        }

        /// <summary>
        /// Any exception from Detach, such as one from LinkedList.Remove, is swallowed, since an
        /// exception escaping a finalizer ends the process.
        /// </summary>
        ~trackedObject()
        {
            try
            {
                Detach();
            }
            catch (Exception)
            {
                // Ignore in finalizer.
            }
        }

        private LinkedListNode<WeakReference> myNode = null;

        protected void Detach()
        {
            lock (arrays)
            {
                if (myNode != null)
                    arrays.Remove(myNode);
            }
        }
    }

    public class trackedList<T> : List<T>, trackedObject.ITracked
    {
        public int trackedSize()
        {
            // E.g. 1000 elements of a type sized 8 report 8000.
            return this.Count * getSize(typeof(T));
        }
        /// <summary>
        /// Static per closed type T, so the element size is looked up once through
        /// ReferenceWalker.getSize and then reused.
        /// </summary>
        static int typeSize = -1;
        private static int getSize(Type t)
        {
            if (typeSize == -1)
            {
                typeSize = ReferenceWalker.getSize(t);
            }
            return typeSize;
        }
        public trackedList( string varName) : base()
        {
            obj = new trackedObject.basicTracker(this, varName);
        }

        public trackedList( int capacity, string varName) : base( capacity)
        {
            obj = new trackedObject.basicTracker(this, varName);
        }

        public trackedList( IEnumerable<T> collection, string varName) : base( collection)
        {
            obj = new trackedObject.basicTracker(this, varName);
        }

        private trackedObject.basicTracker obj;
    }
    public class trackedIntMap : IntMap, trackedObject.ITracked
    {
        public trackedIntMap( int w, int h, string name) : base( w, h)
        {
            obj = new trackedObject.basicTracker(this, name);
        }

        public int trackedSize()
        {
            // Counts 4 per entry of maps and of each non-null second-level array, plus the element
            // count of each non-null innermost array; e.g. maps of length 2 with one row of 3
            // blocks, one of them 16 ints, gives 8 + 12 + 16 = 36.
            int size = maps.Length * 4;
            foreach (var item in maps)
            {
                // Rows and blocks never set are not made (IntMap).
                size += item?.Length * 4 ?? 0;
                foreach (var item2 in item ?? new int[0][])
                {
                    size += item2?.Length ?? 0;
                }
            }
            return size;
        }

        private trackedObject.basicTracker obj;
    }
}

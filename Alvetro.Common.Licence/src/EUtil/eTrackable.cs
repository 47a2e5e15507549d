using System;
using System.Collections.Generic;
using Alvetro.Utils;

namespace Alvetro.Common.Licence.EUtil
{
    public class eArrayStats
    {
        public static Int32 maxSize;
    }

    // every object that inherits from this one will be automatically tracked so that Statistics can be produced
    //
    // every class that wants to take advantage of the tracking capabilities simply needs to inherit this class
    public abstract class trackedObject
    {
        /// <summary>
        /// Weak references let tracked objects be collected, and the finalizer then unlinks their
        /// node. Every access to this list is under lock(arrays).
        /// </summary>
        private static LinkedList<WeakReference> arrays = new LinkedList<WeakReference>();
        private LinkedListNode<WeakReference> myNode;
        private string name;

        // must be over-ridden by containing class, and must return size of the object in bytes
        protected abstract Int32 size();

        // we finalize so that we know when this object has been deleted. This is used for debugging 
        // to find leaks in the C#
        ~trackedObject()
        {
            try
            {
                // Exceptions are swallowed because one escaping a finalizer ends the process.
                Detach();
            }
            catch (Exception)
            {
            }
        }

        // creates a debug print message
        public static List<string> getStats()
        {
            trackStat stat;
            Dictionary<string, trackStat> stats = new Dictionary<string, trackStat>();

            lock (arrays)
            {
                var node = arrays.First;
                while (node != null)
                {

                    // check if it is alive
                    if (node.Value.IsAlive)
                    {
                        trackedObject current = (trackedObject)node.Value.Target;
                        // Target can still be null after IsAlive was true if a collection happens
                        // in between.
                        if (current != null)
                        {
                            // check if can retrieve the stats for this name
                            if (!stats.TryGetValue(current.name, out stat))
                            {
                                Type t = current.GetType();

                                stat = new trackStat();
                                stat.name = current.name;
                                stat.type = current.GetType().ToString();
                                stats.Add(stat.name, stat);
                            }
                            // update the stats
                            stat.numArrays++;
                            // size() runs while the lock is held, so it blocks Attach and Detach
                            // on other threads.
                            stat.totalSize += current.size();
                        }
                    }
                    // next node
                    node = node.Next;
                }
            }

            // now that we have compiled the stats, let's do the presentation part
            List<string> lines = new List<string>();
            Int32 totalArrays = 0, totalSize = 0;

            foreach (KeyValuePair<string, trackStat> kvp in stats)
            {
                trackStat current = kvp.Value;
                
                lines.Add(current.name + " (" + current.type + ") " + current.numArrays + " objects, with a total size of " 
                    + current.totalSize.FormatFileSize());
                totalArrays += current.numArrays;
                totalSize += current.totalSize;
            }

            lines.Add("Total tracked: " + totalArrays + " objects, with a total size of "
                + totalSize.FormatFileSize());

            return lines;
        }

        // tracks this array ... this needs to be called from the constructor for the inheriting class and where necessary from the copy constructor
        protected void Attach()
        {
            // Must run once per instance, from the constructor. The node is kept so Detach can
            // remove it in constant time.
            myNode = new LinkedListNode<WeakReference>(new WeakReference(this));
            lock (arrays)
            {
                arrays.AddFirst(myNode);
            }
        }

        // detaches this array from the tracking
        protected void Detach()
        {
            lock (arrays)
            {
                // myNode is null when Attach was never called, so Detach does nothing then.
                if (myNode != null)
                {
                    arrays.Remove(myNode);
                }
            }
        }

        private class trackStat
        {
            public string name;
            public string type;
            public Int32 numArrays;
            public Int32 totalSize;
        }
    };
}

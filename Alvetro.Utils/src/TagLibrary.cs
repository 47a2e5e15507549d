using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace Alvetro.Utils
{
    /// <summary>
    /// Taglibrary is a quick library used by MPoint and point clouds for tagging
    /// Tagaet is to do the allocation in one place and conserve memory.
    /// So instead of each point carrying a tagset, it instead carries an index to the library,
    /// where the tagsets are then kept.
    /// 
    /// NOTE: Tagsets are kept sorted, so it doesnt matter in which order tags are added.
    /// 
    /// </summary>
    public class TagLibrary
    {
        /// <summary>
        /// Tag names by index; an index never changes once given, since names are only appended and
        /// never removed.
        /// </summary>
        List<string> tags = new List<string>();
        /// <summary>
        /// Tagsets hold sorted tag indices and are only appended, so a tagset number stays valid;
        /// index 0 is the empty set.
        /// </summary>
        List<int[]> tagsets = new List<int[]>();
        /// <summary>
        /// Parallel to tagsets. Counts start at 0 for the empty set and go negative there as points
        /// leave it, while every other count stays at zero or above.
        /// </summary>
        List<int> tagcnts = new List<int>();
        /// <summary>
        /// Keyed by the packed (tag, tagset) pair, caching which tagset results from adding that
        /// tag. Entries never go stale because tagsets are never removed or reordered.
        /// </summary>
        SortedDictionary<long, int> addCache = new SortedDictionary<long, int>();
        SortedDictionary<long, int> remCache = new SortedDictionary<long, int>();

        /// <summary>
        /// Instiatiates a new library where the first tagset is an empty one
        /// </summary>
        public TagLibrary()
        {
            // The empty tagset must sit at index 0, since callers pass 0 as the starting tagset of
            // an untagged point.
            tagsets.Add(new int[0]);
            tagcnts.Add(0);
        }

        /// <summary>
        /// If we know a tagname, this is the fastest way of accessing it, as we can then add that quite efficiently
        /// Otherwise, just use the string name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int getTagIndex(string name)
        {
            // Linear search, so asking for a name that is not yet known registers it as a new tag.
            int ix = tags.IndexOf(name);
            if (ix >= 0)
                return ix;
            tags.Add(name);
            ix = tags.Count - 1;
            return ix;
        }

        /// <summary>
        /// If there are a collection of tags, when they can be added all at once
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="currenttagset"></param>
        /// <returns></returns>
        public int add(string[] tags, int currenttagset)
        {
            // Tags are added one at a time, each step moving the point's count into the next
            // tagset. Adding "A","B","C" from 0 moves the point through {A}, {A,B} and {A,B,C},
            // and only the last set keeps a count of 1.
            var addr = getTagIndices(tags);
            int tagset = currenttagset;
            for (int ix = 0; ix < addr.Length; ix++)
                tagset = add(addr[ix], tagset);
            return tagset;

        }

        /// <summary>
        /// Use this when you add a tag by name
        /// </summary>
        /// <param name="name"></param>
        /// <param name="currenttagset"></param>
        /// <returns></returns>
        public int add(string name, int currenttagset)
        {
            return add(getTagIndex(name), currenttagset);
        }

        /// <summary>
        /// Use this when you add a tag by index - a fast call as just lookup
        /// </summary>
        /// <param name="itag"></param>
        /// <param name="currenttagset"></param>
        /// <returns></returns>
        public int add(int itag, int currenttagset)
        {
            // quick return if already added
            if (tagsets[currenttagset].Contains(itag))
                return currenttagset;

            // check if already in the cache
            long key = Geometry.pack(itag, currenttagset);
            // The sort keeps the tagset in canonical order, so {Q,K} and {K,Q} resolve to the same
            // index and aresame can compare element by element.
            int nextset;
            if (!addCache.TryGetValue(key, out nextset))
            {
                // cache miss - then we have to do a linear search to find it (or add it)

                List<int> newset = new List<int>(tagsets[currenttagset]);
                newset.Add(itag);
                newset.Sort();
                nextset = getTagsetIndex(newset);

                // Add it to the cache for quicker access next time....
                addCache[key] = nextset;
            }

            // track the bookkeeping.
            tagcnts[currenttagset]--;
            // Each call moves one point out of its current set, so calling add with tagset 0 for N
            // points leaves tagcnts[0] at -N.
            tagcnts[nextset]++;
            return nextset;
        }

        public int remove(string name, int currenttagset)
        {
            // Looking a tag up by name registers an unknown name. Removing an unknown tag then
            // returns the tagset unchanged, since no set can hold it yet.
            return remove(getTagIndex(name), currenttagset);
        }
        public int remove(int itag, int currenttagset)
        {
            if (!tagsets[currenttagset].Contains(itag))
                return currenttagset;

            long key = Geometry.pack(itag, currenttagset);
            int nextset;
            if (!remCache.TryGetValue(key, out nextset))
            {
                List<int> newset = new List<int>(tagsets[currenttagset]);
                // Taking an element out of a sorted list keeps it sorted, so no re-sort is needed
                // here.
                newset.Remove(itag);
                // The result may be the empty set, and that always resolves to index 0, pushing
                // tagcnts[0] back toward zero.
                nextset = getTagsetIndex(newset);
                remCache[key] = nextset;
            }

            tagcnts[currenttagset]--;
            tagcnts[nextset]++;
            return nextset;
        }


        public string getTagsDescription(int tagset)
        {
            var ts = tagsets[tagset];

            List<string> s = new List<string>();
            foreach (var i in ts)
            {
                var tag = tags[i];
                s.Add(tag);
            }
            // The output is sorted by name, not by tag index, so "K,Q" comes out the same whatever
            // order the tags were registered in.
            s.Sort();
            return string.Join(",", s);
        }

        public int getNumberOfPointsWithTag(string name)
        {
            // An unknown name gives -1, which no tagset contains, so the result is 0 and the name
            // is not registered.
            var ix = tags.IndexOf(name);
            int sum = 0;
            // Tagset 0 is empty and never matches a tag, so its negative count is never added in.
            for (int its = 0; its < tagsets.Count; its++)
            {
                if (tagsets[its].Contains(ix))
                    sum += tagcnts[its];
            }
            return sum;
        }

        public int getNumberOfPointsWithTagSet(int tagset)
        {
            return tagcnts[tagset];
        }

        public int getNumberOfPointsWithTags()
        {
            // minus since counts are kept negative (to avoid confusion with empty tagset)
            return -tagcnts[0];
        }





        private int[] getTagIndices(string[] tags)
        {
            int[] addr = new int[tags.Length];
            for (int i = 0; i < tags.Length; i++)
                addr[i] = getTagIndex(tags[i]);
            return addr;

        }

        private int getTagsetIndex(List<int> newset)
        {
            // Linear scan over every tagset; it only runs on a cache miss.
            for (int its = 0; its < tagsets.Count; its++)
            {
                if (aresame(newset, tagsets[its]))
                {
                    return its;
                }
            }

            tagsets.Add(newset.ToArray());
            // new tagsets doesnt have a count - and we dont want to count it when it is empty
            tagcnts.Add(0);
            return tagsets.Count - 1;

        }

        private bool aresame(List<int> a, int[] b)
        {
            // Both sides are sorted, so comparing them position by position is enough.
            if (a.Count != b.Length) return false;

            for (int i = 0; i < a.Count; i++)
                if (a[i] != b[i]) return false;

            return true;
        }

        public List<string> getTags()
        {
            List<string> tagsfound = new List<string>();
            for (int i = 0; i < tags.Count; i++)
            {
                if (getNumberOfPointsWithTag(tags[i]) > 0)
                    tagsfound.Add(tags[i]);
            }
            return tagsfound;
        }


        /// <summary>
        /// Typically, you only use this if you are filtering on tagsets
        /// </summary>
        /// <returns></returns>
        public List<int> getTagSets()
        {
            List<int> tagsetsfound = new List<int>();
            for (int i = 0; i < tagcnts.Count; i++)
            {
                // Strictly positive, which leaves out the empty set's non-positive count and sets
                // that have been emptied.
                if (tagcnts[i] > 0)
                    tagsetsfound.Add(i);
            }
            return tagsetsfound;
        }

        public bool hasTag(string name, int tagset)
        {
            return hasTag(getTagIndex(name), tagset);
        }
        public bool hasTag(int itag, int tagset)
        {
            return tagsets[tagset].Contains(itag);
        }
    }
}

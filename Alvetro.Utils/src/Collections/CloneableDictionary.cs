/*
 * Deep-copies a dictionary by cloning each value through ICloneable while sharing the keys; the
 * copy is a new instance with the default key comparer.
 */
using System.Collections.Generic;

namespace Alvetro.Utils.Collections
{
    public class CloneableDictionary<TKey, TValue> : Dictionary<TKey, TValue> where TValue : System.ICloneable
    {
        public IDictionary<TKey, TValue> Clone()
        {
            var result = new CloneableDictionary<TKey, TValue>();

            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                result.Add(entry.Key, (TValue)entry.Value.Clone());
            }

            return result;
        }
    }
}

/*
 * Orders items by the length of sItem alone, so strings of equal length compare as equal.
 */
using System;

namespace Alvetro.Utils
{
    public class IndexItems : IComparable<IndexItems>
    {
        public string sItem;

        public int CompareTo(IndexItems other)
        {
            return this.sItem.Length.CompareTo(other.sItem.Length);
        }

    }
}

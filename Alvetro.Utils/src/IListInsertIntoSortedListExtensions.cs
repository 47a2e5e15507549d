/*
 * Inserts a value into a list already sorted by the given comparison, finding the position by
 * binary search so the order is kept. The generic and non-generic IList variants each have one
 * overload that uses the type's CompareTo and one that takes a Comparison. The search works only
 * if the list is already in that comparison's order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Alvetro.Utils
{
    public static class IListInsertIntoSortedListExtensions
    {
        public static void InsertIntoSortedList<T>(this IList<T> list, T value)
            where T : IComparable<T>
        {
            list.InsertIntoSortedList(value, (a, b) => a.CompareTo(b));
        }
        /// <summary>
        /// Example: inserting 4 into [1, 3, 5]: index 1 holds 3 &lt; 4, so the search moves right;
        /// index 2 holds 5 &gt; 4, so the end shrinks to 2 and 4 goes in at index 2. An empty list
        /// gets the value at index 0.
        /// </summary>
        public static void InsertIntoSortedList<T>(this IList<T> list, T value, Comparison<T> comparison)
        {
            int insertIndex = 0;
            int listCount = list.Count;


            while (listCount > insertIndex)
            {
                // [insertIndex, listCount) is the range still open; the midpoint is taken as an
                // offset from its start.
                int range = listCount - insertIndex;
                int index = insertIndex + range / 2;
                T item = list[index];
                int cmp = comparison(item, value); // Item comparison
                // On a match the value goes in before that equal item, but not necessarily before
                // every equal item.
                if (cmp == 0)
                {
                    list.Insert(index, value);
                    return;
                }
                else if (cmp < 0)
                    insertIndex = index + 1;
                else
                    listCount = index;
            }
            list.Insert(insertIndex, value);
        }


        public static void InsertIntoSortedList(this IList list, IComparable value)
        {
            list.InsertIntoSortedList(value, (a, b) => a.CompareTo(b));
        }

        public static void InsertIntoSortedList(this IList list, IComparable value, Comparison<IComparable> comparison)
        {
            int insertIndex = 0;
            int listCount = list.Count;

            while (listCount > insertIndex)
            {
                int range = listCount - insertIndex;
                int index = insertIndex + range / 2;
                // Each element is cast to IComparable, so an element that does not implement it
                // throws InvalidCastException.
                IComparable item = (IComparable)list[index];
                int cmp = comparison(item, value); // Item comparison
                if (cmp == 0)
                {
                    list.Insert(index, value);
                    return;
                }
                else if (cmp < 0)
                    insertIndex = index + 1;
                else
                    listCount = index;
            }
            list.Insert(insertIndex, value);
        }
    }
}

using System;

namespace NaviModel
{
    /// <summary>
    /// A closed interval [Minimum, Maximum].
    /// </summary>
    public class Range<T> where T : IComparable<T>
    {
        public T Minimum { get; set; }
        public T Maximum { get; set; }

        /// <summary>Whether value lies in the interval, both ends included.</summary>
        public bool ContainsValue(T value) => value.CompareTo(Minimum) >= 0 && value.CompareTo(Maximum) <= 0;

        public override string ToString() => $"[{Minimum} - {Maximum}]";
    }
}

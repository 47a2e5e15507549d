using System.Collections.Generic;

namespace CaltaTec
{
    public static class UnfoldExtensions
    {
        /// <summary>The first three values of each entry, one after the other (x0 y0 z0 x1 y1 z1 ...).</summary>
        public static T[] UnfoldVector3<T>(this List<T[]> list) { return Unfold(list, 3); }

        /// <summary>The first two values of each entry, one after the other (u0 v0 u1 v1 ...).</summary>
        public static T[] UnfoldVector2<T>(this List<T[]> list) { return Unfold(list, 2); }

        private static T[] Unfold<T>(List<T[]> list, int n)
        {
            var r = new T[list.Count * n];
            for (int i = 0; i < list.Count; i++)
                for (int k = 0; k < n; k++)
                    r[i * n + k] = list[i][k];
            return r;
        }
    }
}

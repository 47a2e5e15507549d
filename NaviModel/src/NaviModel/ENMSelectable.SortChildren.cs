using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    public partial class ENMSelectable
    {
        /// <summary>Sorts the children of type T among themselves (the others keep their places), then refreshes the node.</summary>
        public void sortChildren<T>(Comparison<T> comparison) where T : class
        {
            var places = new List<int>();
            for (int i = 0; i < m_Children.Count; i++)
                if (m_Children[i] is T)
                    places.Add(i);
            var sorted = places.Select(i => (T)m_Children[i]).ToList();
            sorted.Sort(comparison);
            for (int k = 0; k < places.Count; k++)
                m_Children[places[k]] = sorted[k];
            Refresh(this);
        }
    }
}

using System.Collections.Generic;

namespace Alvetro.Common.MGeometry
{
    /// <summary>
    /// A List with the project's own name.
    /// </summary>
    public class eList<T> : List<T>
    {
        public eList()
        {
        }

        public eList(int capacity) : base(capacity)
        {
        }

        public void setValueAt(int index, T value)
        {
            this[index] = value;
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        /// <summary>
        /// The other point clouds under the same parent, in tree order (the "Align with" and
        /// "Group with" menus list them and pick one by index).
        /// </summary>
        public IEnumerable<MemoryPointCloud> GetSiblings()
        {
            if (m_Parent == null) return Enumerable.Empty<MemoryPointCloud>();
            return m_Parent.m_Children.OfType<MemoryPointCloud>().Where(x => x != this);
        }
    }
}

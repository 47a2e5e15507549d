/*
 * Refreshes the root node's cached nodes and the manipulator position, optionally rebuilding the
 * octree rotation matrix first; LoadBinary calls this after loading a tree.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel.Pointcloud.Memory
{
    public partial class MemoryPointCloud
    {
        private void UpdateCacheNodes(EVector3D cameraPosition = null, bool updateRotation = false)
        {
            if (cameraPosition == null)
                cameraPosition = new EVector3D();

            if (updateRotation)
                UpdateTreeRotations();
            m_rootNode?.UpdateCacheNodes(null);

            manipulator?.UpdateManipulatorPosition();
        }
    }
}

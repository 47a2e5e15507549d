/*
 * Holds a loaded model's top-level nodes, its materials, an octree loader and an octree root. Each
 * method walks every node tree in allNodes recursively to collect mesh nodes, total point counts,
 * or reset camera coverage and point selection.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.PointCloud;

namespace NaviModel.Models3D
{
    public class Model3DStructure
    {
        public OctreeLoader octreeLoader;

        public List<INode3D> allNodes = new List<INode3D>();
        public List<IMaterial3D> allMaterials = new List<IMaterial3D>();

        /// <summary>
        /// The root node is named "1" and starts at level 1.
        /// </summary>
        public OctreeNodeBasic root = new OctreeNodeBasic("1") { level = 1 };

        public List<INode3D> GetAllMeshes()
        {
            List<INode3D> meshNodes = new List<INode3D>();

            // Each top-level node appends its mesh nodes to the one shared list.
            foreach (var node in allNodes)
                node.GetMeshNodesRecursively(meshNodes);

            return meshNodes;
        }

        public void ResetCameraCoverage()
        {
            foreach (var node in allNodes)
                node?.ResetCameraCoverage();
        }

        /// <summary>
        /// Adds up node.Points over every node at every depth in a long. A root with 100 points and
        /// two children with 50 each gives 200.
        /// </summary>
        public long GetTotalAmountOfPoints()
        {
            long points = 0;
            foreach (var n in allNodes)
                GetAmountOfPointsRecursively(n, ref points);
            return points;
        }

        private void GetAmountOfPointsRecursively(INode3D node, ref long points)
        {
            points += node.Points;
            foreach (var n in node.ChildrenNodes)
                GetAmountOfPointsRecursively(n, ref points);
        }



        public void DeselectAllPoints()
        {
            foreach (var node in allNodes)
            {
                DeselectAllPointsRecursively(node);
            }
        }

        private void DeselectAllPointsRecursively(INode3D node)
        {
            // Only nodes that have a mesh are deselected, but children are visited either way.
            if (node.HasMesh)
                node.DeselectAllPoints();
            foreach (var childNode in node.ChildrenNodes)
            {
                DeselectAllPointsRecursively(childNode);
            }
        }
    }
}

/*
 * Checks that a Model3DNode tree answers face counts, point selection and mesh collection over its
 * whole hierarchy, using a root with one child.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure.Models3D;
using Xunit;

namespace Tests.BasicStructure
{
    public class Model3DNodeTests
    {
        [Fact]
        public void Hierarchy_CountsFacesAndSelectsPointsOfEveryMeshNode()
        {
            var child = new Model3DNode { Points = 2, FaceIndices = 6, ChildrenNodes = new List<INode3D>() };
            var root = new Model3DNode { Points = 3, FaceIndices = 9, ChildrenNodes = new List<INode3D> { child } };

            // Three face indices make one face, so 9/3 + 6/3 gives 3 + 2 = 5.
            Assert.Equal(5, root.CollectHierarchyAmountOfFaces());

            root.SelectAllPoints();
            // Each node selects the indices 0 to Points-1 of its own points.
            Assert.Equal(new[] { 0, 1, 2 }, root.selectedIndices);
            Assert.Equal(new[] { 0, 1 }, child.selectedIndices);

            var meshes = new List<INode3D>();
            root.GetMeshNodesRecursively(meshes);
            // The root is listed before its child.
            Assert.Equal(new INode3D[] { root, child }, meshes);
        }
    }
}

using System.Collections.Generic;
using Alvetro.Common.MGeometry;

namespace Alvetro.Common.BasicStructure.Models3D
{
    /// <summary>
    /// A node of a 3D model hierarchy: its mesh counts, material, transformation, children and
    /// point selection (Model3DNode, and the imported models' nodes).
    /// </summary>
    public interface INode3D
    {
        int nodeInternalID { get; set; }
        string Name { get; set; }
        int Points { get; set; }
        int FaceIndices { get; set; }
        int Revision { get; set; }
        int EboID { get; set; }
        bool IsSelected { get; set; }
        double[] PivotCS { get; set; }
        EBoundingBox LocalBoundingBox { get; }
        IMaterial3D Material { get; set; }
        List<INode3D> ChildrenNodes { get; set; }
        INode3D Parent { get; set; }
        UserDefinedTransformation Manipulation { get; set; }
        SortedDictionary<int, short> CameraColorization { get; set; }
        SortedSet<int> selectedIndices { get; set; }
        bool IsVisible { get; }
        bool HasMesh { get; }

        List<INode3D> GetChildrenNodes();
        ECoordSystem3D GetNodeLocalUserDefinedCoordinateSystem();
        int CollectHierarchyAmountOfFaces();
        void GetMeshNodesRecursively(List<INode3D> allMeshNodes);
        void ResetCameraCoverage();
        void DeselectAllPoints();
        void SelectAllPoints();
    }
}

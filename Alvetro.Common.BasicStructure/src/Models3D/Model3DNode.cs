/*
 * A tree of 3D model nodes. Each node holds mesh counts, a material, a selection set, per-camera
 * coloring, a local bounding box and a user transformation. Tree walks recurse through
 * ChildrenNodes: counting faces, collecting nodes that have a mesh, clearing camera coloring and
 * selecting every point. ChildrenNodes is not created by the constructor, so it must be assigned
 * before any of these walks. UserDefinedTransformation stores rotation, scale and translation in
 * meters as public fields. GetNodeLocalUserDefinedCoordinateSystem turns them into a coordinate
 * system, converting the translation to centimeters.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.Common.BasicStructure.Models3D
{
    public class Model3DNode : INode3D
    {
        #region Fields
        public int nodeInternalID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Vertex count of this node's own mesh; HasMesh and SelectAllPoints depend on it being
        /// above zero.
        /// </summary>
        public int Points { get; set; }
        /// <summary>
        /// Count of face indices; three indices make one face.
        /// </summary>
        public int FaceIndices { get; set; }

        public int Revision { get; set; }
        public int EboID { get; set; }




        EBoundingBox localBoundingBox;

        public bool IsSelected { get; set; }
        public double[] PivotCS { get; set; } //Pivot relative to the parent CS
        /// <summary>
        /// Hands out a new EBoundingBox built from the stored one rather than the stored instance
        /// itself.
        /// </summary>
        public EBoundingBox LocalBoundingBox { get {return new EBoundingBox(localBoundingBox); } }
        public IMaterial3D Material { get; set; }
        public List<INode3D> ChildrenNodes { get; set; }
        public INode3D Parent { get; set; }
        public UserDefinedTransformation Manipulation { get; set; }
        public SortedDictionary<int, short> CameraColorization { get; set; }
        public SortedSet<int> selectedIndices { get; set; }
        #endregion
        #region Auxilliary
        /// <summary>
        /// Reads through Manipulation, so replacing it with null makes this property throw.
        /// </summary>
        public bool IsVisible { get { return Manipulation.visible; } }
        public bool HasMesh { get { return Points > 0; } }

        #endregion

        #region Constructors
        public Model3DNode()
        {
            Manipulation = new UserDefinedTransformation();
            CameraColorization = new SortedDictionary<int, short>();
            selectedIndices = new SortedSet<int>();
            // Sixteen doubles, all zero until assigned.
            PivotCS = new double[16];
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns a new list, so adding or removing entries in the result leaves the node's
        /// children unchanged.
        /// </summary>
        public List<INode3D> GetChildrenNodes()
        {
            return new List<INode3D>(ChildrenNodes);
        }
        /// <summary>
        /// Applied in a fixed order: scale, then rotations about X, Y and Z with negated angles,
        /// then the move. Reordering changes the result, because each rotation uses the axes the
        /// system has at that point. Translation is in centimeters; 1.5 m becomes 150.
        /// </summary>
        public ECoordSystem3D GetNodeLocalUserDefinedCoordinateSystem()
        {
            ECoordSystem3D userdefCS = new ECoordSystem3D();
            userdefCS.Scale(Manipulation.ScaleX, Manipulation.ScaleY, Manipulation.ScaleZ);
            userdefCS.Rotate(-Manipulation.RotX_deg, userdefCS.X);
            userdefCS.Rotate(-Manipulation.RotY_deg, userdefCS.Y);
            userdefCS.Rotate(-Manipulation.RotZ_deg, userdefCS.Z);
            userdefCS.Move(Manipulation.TransX_cm, Manipulation.TransY_cm, Manipulation.TransZ_cm);
            return userdefCS;
        }
        public int CollectHierarchyAmountOfFaces()
        {
            int total = 0;
            GetAmountOfFacesRecursively(this, ref total);
            return total;
        }
        /// <summary>
        /// Integer division drops leftover indices, so 10 indices count as 3 faces. Children are
        /// cast to Model3DNode, so a child of another INode3D type throws InvalidCastException.
        /// </summary>
        private void GetAmountOfFacesRecursively(Model3DNode model3DNode, ref int amount)
        {
            amount += model3DNode.FaceIndices / 3;

            foreach (Model3DNode node in model3DNode.ChildrenNodes)
            {
                GetAmountOfFacesRecursively(node, ref amount);
            }
        }
        /// <summary>
        /// Pre-order: a parent with a mesh is appended before its descendants, and nodes without a
        /// mesh are skipped but still searched.
        /// </summary>
        public void GetMeshNodesRecursively(List<INode3D> allMeshNodes)
        {
            if (HasMesh) allMeshNodes.Add(this);
            foreach (var node in ChildrenNodes)
                node.GetMeshNodesRecursively(allMeshNodes);
        }
        /// <summary>
        /// Null children are skipped here through the null-conditional call, unlike the other
        /// walks.
        /// </summary>
        public void ResetCameraCoverage()
        {
            if (HasMesh) CameraColorization.Clear();
            foreach (var child in ChildrenNodes)
                child?.ResetCameraCoverage();
        }
        /// <summary>
        /// A box whose Size_Sqr is positive infinity is Reset before use.
        /// </summary>
        public void AssignLocalBoundingBox(EBoundingBox bbox)
        {
            localBoundingBox = bbox;
            if (localBoundingBox.Size_Sqr == double.PositiveInfinity)
                localBoundingBox.Reset();
        }
        /// <summary>
        /// Builds the box from the two corner vectors, then applies the same infinite-size reset as
        /// the other overload.
        /// </summary>
        public void AssignLocalBoundingBox(float[] minVector, float[] maxVector)
        {
            localBoundingBox = new EBoundingBox();
            localBoundingBox.Add(minVector);
            localBoundingBox.Add(maxVector);
            if (localBoundingBox.Size_Sqr == double.PositiveInfinity)
                localBoundingBox.Reset();
        }
        /// <summary>
        /// Clears only this node's set; children keep their selections, unlike SelectAllPoints,
        /// which recurses.
        /// </summary>
        public void DeselectAllPoints()
        {
            selectedIndices.Clear();
        }
        /// <summary>
        /// Adds indices 0 to Points - 1 on every node with a mesh. The set ignores duplicates, so
        /// repeated calls do not grow it.
        /// </summary>
        public void SelectAllPoints()
        {
            if (HasMesh)
                for (int i = 0; i < Points; ++i)
                    selectedIndices.Add(i);
            foreach (var child in ChildrenNodes)
                child.SelectAllPoints();
        }
        #endregion
    }

    /// <summary>
    /// Defaults are no rotation, unit scale, zero translation and visible. The properties only read
    /// the public fields, which callers set directly.
    /// </summary>
    public class UserDefinedTransformation
    {

        public float m_fRotAnimX_deg = 0;
        public float m_fRotAnimY_deg = 0;
        public float m_fRotAnimZ_deg = 0;
        public float RotX_deg { get { return m_fRotAnimX_deg; } }
        public float RotY_deg { get { return m_fRotAnimY_deg; } }
        public float RotZ_deg { get { return m_fRotAnimZ_deg; } }
        public float m_fScaleAnimX = 1;
        public float m_fScaleAnimY = 1;
        public float m_fScaleAnimZ = 1;
        public float ScaleX { get { return m_fScaleAnimX; } }
        public float ScaleY { get { return m_fScaleAnimY; } }
        public float ScaleZ { get { return m_fScaleAnimZ; } }
        public float m_fTransAnimX_m = 0;
        public float m_fTransAnimY_m = 0;
        public float m_fTransAnimZ_m = 0;
        public float TransX_m { get { return m_fTransAnimX_m; } }
        public float TransY_m { get { return m_fTransAnimY_m; } }
        public float TransZ_m { get { return m_fTransAnimZ_m; } }
        /// <summary>
        /// Meters times 100, e.g. 0.25 m gives 25 cm; GetNodeLocalUserDefinedCoordinateSystem uses
        /// these values.
        /// </summary>
        public float TransX_cm { get { return m_fTransAnimX_m * 100; } }
        public float TransY_cm { get { return m_fTransAnimY_m * 100; } }
        public float TransZ_cm { get { return m_fTransAnimZ_m * 100; } }
        public bool visible = true;
    }
}

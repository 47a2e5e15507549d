/*
 * A scene-graph node with an optional mesh, transform fields set from the file, user transforms
 * held in Manipulation, and a list of children. The recursive methods walk the tree depth-first to
 * clear camera data, count faces, collect mesh nodes, scale vertices, bake file transforms into
 * the vertices and rebuild bounding boxes. ToNode3D flattens one node into a Node3D. Every ID, for
 * the node itself, its parent, its children and its material, is a hash of a name, so equal names
 * give equal IDs; EnsureUniqueNames renames repeated names.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.BasicStructure.Models3D.Util;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaltaTec.Model3DStructure
{
	public class ENode : INode3D
	{
		public EMesh mesh;

		public int nodeInternalID { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// The value is derived from the mesh, so the setter ignores the assigned value.
		/// </summary>
		public int Points { get => HasMesh ? mesh.vertices.Length / 3 : 0; set { } }

		/// <summary>
		/// Set from mesh.faces.Length in both constructors. The value is kept even when the mesh
		/// itself is dropped for having no vertices.
		/// </summary>
		public int FaceIndices { get; set; }

		public float RotAngle_deg { get; set; }

		public float[] Translation { get; set; }

		public float[] Pivot { get; set; }

		public float[] RotationAxis_deg { get; set; }

		public float[] Scale { get; set; }

		public int Revision { get; set; }

		private EBoundingBox localBoundingBox = new EBoundingBox();

		public EBoundingBox LocalBoundingBox { get => localBoundingBox; }

		public IMaterial3D Material { get; set; }

		public List<INode3D> ChildrenNodes { get; set; }

		public INode3D Parent { get; set; }

		public UserDefinedTransformation Manipulation { get; set; }

		public SortedDictionary<int, short> CameraColorization { get; set; }
		public ENode parentNode { get; set; }

		public int EboID { get; set; }
		public int AmountOfIndices { get; set; }

		/// <summary>
		/// True when any pivot component is non-zero.
		/// </summary>
		public bool HasPivotInfo { get => Pivot[0] != 0 || Pivot[1] != 0 || Pivot[2] != 0; }
		public bool HasMesh
		{
			get
			{
				if (mesh == null)
				{
					return false;
				}
				return true;
			}
		}

		public bool IsVisible { get => Manipulation.visible; }

		public bool IsSelected { get; set; }

		public double[] PivotCS { get; set; }

		public int AmountOfFaces { get => HasMesh ? mesh.faces.Length / 3 : 0; }

		public SortedSet<int> selectedIndices { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

		public ENode(string name, EMesh mesh)
		{
			Name = name;
			nodeInternalID = UtilMethods.GetUniqueIntHashCode(name);
			RotAngle_deg = 0f;//orientation with respect to parent
			Translation = new float[3];//global position w.r.t. parent
			Pivot = new float[3];//local coord system position w.r.t. to parent
			RotationAxis_deg = new float[3];//orientation of node to parent
			Scale = new float[] { 1, 1, 1 };
			ChildrenNodes = new List<INode3D>();
			parentNode = null;
			CameraColorization = new SortedDictionary<int, short>();
			Manipulation = new UserDefinedTransformation();
			PivotCS = new double[16];
			// A mesh with zero vertices is not stored, so HasMesh is false, yet FaceIndices is
			// still taken from it.
			if (mesh != null)
			{
				this.mesh = mesh.vertices.Length == 0 ? null : mesh;
				FaceIndices = mesh.faces.Length;
			}
		}

		public ENode(string name, ENode parentNode, float[] translation = null, float[] pivot = null, float rotAngle_deg = 0.0f, float[] rotationAxis = null, float[] scale = null,
			EMesh mesh = null, List<ENode> childrenNodes = null)
		{
			Name = name;
			nodeInternalID = UtilMethods.GetUniqueIntHashCode(name);
			RotAngle_deg = rotAngle_deg;//orientation with respect to parent
			Translation = translation == null ? new float[3] : translation;//global position w.r.t. parent
			Pivot = pivot == null ? new float[3] : pivot;//local coord system position w.r.t. to parent
			RotationAxis_deg = rotationAxis == null ? new float[3] : rotationAxis;//orientation of node to parent
			// A scale of all zeros is treated as unset and becomes (1,1,1). A scale where only
			// some components are zero is kept as given.
			Scale = scale == null || (scale[0] == 0 && scale[1] == 0 && scale[2] == 0) ? new float[] { 1, 1, 1 } : scale;
			// Copies the list, so later changes to the caller's list do not reach this node.
			ChildrenNodes = childrenNodes == null ? new List<INode3D>() : new List<INode3D>(childrenNodes);
			this.parentNode = parentNode;
			CameraColorization = new SortedDictionary<int, short>();
			Manipulation = new UserDefinedTransformation();
			PivotCS = new double[16];

			if (mesh != null)
			{
				this.mesh = mesh.vertices.Length == 0 ? null : mesh;
				FaceIndices = mesh.faces.Length;
			}
		}

		public void ResetCameraCoverage()
		{
			if (HasMesh)
			{
				CameraColorization.Clear();
			}

			// Each child is cast to ENode by the foreach, so a child of another INode3D type would
			// throw here.
			foreach (ENode currNode in ChildrenNodes)
			{
				currNode?.ResetCameraCoverage();
			}
		}

		/// <summary>
		/// Multiplies the file scale by the user scale; for example, Scale 2 and ScaleX 1.5 give 3.
		/// It then applies the file rotation, the negated user rotations about the system's current
		/// axes, and finally the file translation followed by the user translation.
		/// </summary>
		public ECoordSystem3D GetNodeLocalUserDefinedCoordinateSystem()
		{
			ECoordSystem3D localCoordinateSystem = new ECoordSystem3D();
			localCoordinateSystem.Scale(Scale[0] * Manipulation.ScaleX, Scale[1] * Manipulation.ScaleY, Scale[2] * Manipulation.ScaleZ);

			localCoordinateSystem.Rotate(RotAngle_deg, new EVector3D(RotationAxis_deg));

			localCoordinateSystem.Rotate(-Manipulation.RotX_deg, localCoordinateSystem.X);
			localCoordinateSystem.Rotate(-Manipulation.RotY_deg, localCoordinateSystem.Y);
			localCoordinateSystem.Rotate(-Manipulation.RotZ_deg, localCoordinateSystem.Z);
			localCoordinateSystem.Translate(Translation[0], Translation[1], Translation[2]);
			localCoordinateSystem.Translate(Manipulation.TransX_cm, Manipulation.TransY_cm, Manipulation.TransZ_cm);

			return localCoordinateSystem;
		}

		/// <summary>
		/// The bounding box is read from LocalBoundingBox, which only
		/// ModifyBBoxWithModelCenterRecursively fills. If that has not run, the box is the default
		/// one.
		/// </summary>
		public Node3D ToNode3D()
		{
			EBoundingBox bbox = this.LocalBoundingBox;
			Node3D node3D = new Node3D()
			{
				InternalID = UtilMethods.GetUniqueIntHashCode(Name),
				Name = Name,
				Points = Points,
				FaceIndices = FaceIndices,
				ChildrenNr = ChildrenNodes.Count,
				MinBB = new float[] { (float)bbox.xmin, (float)bbox.ymin, (float)bbox.zmin },
				MaxBB = new float[] { (float)bbox.xmax, (float)bbox.ymax, (float)bbox.zmax },
				ParentID = parentNode == null ? 0 : UtilMethods.GetUniqueIntHashCode(parentNode.Name),
				Revision = 0
			};
			node3D.Normals = mesh == null ? new float[0] : mesh.normals;
			node3D.UVs = mesh == null ? new float[0] : mesh.uvs;
			node3D.Faces = mesh == null ? new uint[0] : mesh.faces;
			if (HasMesh)
			{
				node3D.MaterialID = UtilMethods.GetUniqueIntHashCode(mesh.material.Name);
			}
			int[] childrenIds = new int[ChildrenNodes.Count];
			int counter = 0;
			foreach (ENode node in ChildrenNodes)
			{
				childrenIds[counter++] = UtilMethods.GetUniqueIntHashCode(node.Name);
			}
			node3D.Children = childrenIds;

			return node3D;
		}

		public List<INode3D> GetChildrenNodes()
		{
			return new List<INode3D>(ChildrenNodes);
		}

		/// <summary>
		/// Counts each node's FaceIndices divided by 3; for example, 36 indices give 12 triangles.
		/// Nodes whose empty mesh was dropped still add to the count.
		/// </summary>
		public int CollectHierarchyAmountOfFaces()
		{
			int amount = 0;
			GetAmountOfFacesRecursively(this, ref amount);
			return amount;
		}

		private void GetAmountOfFacesRecursively(ENode model3DNode, ref int amount)
		{
			amount += model3DNode.FaceIndices / 3;
			foreach (ENode child in model3DNode.ChildrenNodes)
			{
				GetAmountOfFacesRecursively(child, ref amount);
			}
		}

		public void GetMeshNodesRecursively(List<INode3D> allMeshNodes)
		{
			if (HasMesh)
			{
				allMeshNodes.Add(this);
			}
			foreach (INode3D childNode in ChildrenNodes)
			{
				childNode.GetMeshNodesRecursively(allMeshNodes);
			}
		}

		/// <summary>
		/// Only scales the vertex coordinates in place, axis by axis, on this node and all nodes
		/// below it.
		/// </summary>
		public void ApplySourceTransformRecursively(SourceTransform sourceTransform)
		{
			if (HasMesh)
			{
				double[] verts = mesh.vertices;
				for (int i = 0; i < verts.Length; i += 3)
				{
					verts[i] *= sourceTransform.xscale;
					verts[i + 1] *= sourceTransform.yscale;
					verts[i + 2] *= sourceTransform.zscale;
				}
			}
			foreach (ENode currNode in ChildrenNodes)
			{
				currNode.ApplySourceTransformRecursively(sourceTransform);
			}
		}

		/// <summary>
		/// coordSystems works as a stack. The node pushes its own system, passes every vertex
		/// through the systems from the innermost one out to the root, recurses into its children,
		/// then pops, so the list leaves in the same state it came in. Vertices change in place, so
		/// a second call applies the transform again.
		/// </summary>
		public void ApplyFileTransformationRecursively(List<ECoordSystem3D> coordSystems)
		{
			coordSystems.Add(GetLocalCoordinateSystemFileBased());

			int childrenLevels = coordSystems.Count;

			if (HasMesh)
			{
				double[] verts = mesh.vertices;
				for (int i = 0; i < Points; i++)
				{
					double x = verts[i * 3];
					double y = verts[i * 3 + 1];
					double z = verts[i * 3 + 2];
					double[] globalVert = new double[] { x, y, z };
					for (int l = childrenLevels - 1; l >= 0; l--)
					{
						coordSystems[l].TransformC2P(globalVert, globalVert);
					}
					verts[i * 3] = globalVert[0];
					verts[i * 3 + 1] = globalVert[1];
					verts[i * 3 + 2] = globalVert[2];
				}
			}
			foreach (ENode currNode in ChildrenNodes)
			{
				currNode.ApplyFileTransformationRecursively(coordSystems);
			}


			coordSystems.RemoveAt(childrenLevels - 1);//revert
		}

		/// <summary>
		/// Builds the system in this order: translation, rotation, scale, then translation by the
		/// negated pivot.
		/// </summary>
		private ECoordSystem3D GetLocalCoordinateSystemFileBased()
		{
			ECoordSystem3D localCoordinateSystem0 = new ECoordSystem3D();
			localCoordinateSystem0.Translate(Translation[0], Translation[1], Translation[2]);
			localCoordinateSystem0.Rotate(RotAngle_deg, new EVector3D(RotationAxis_deg));
			localCoordinateSystem0.Scale(Scale[0], Scale[1], Scale[2]);

			localCoordinateSystem0.Translate(-Pivot[0], -Pivot[1], -Pivot[2]);

			return localCoordinateSystem0;
		}

		/// <summary>
		/// Rebuilds the box from the current vertices. With centralize set, only the box is shifted
		/// by the model centre; the vertices stay where they are.
		/// </summary>
		public void ModifyBBoxWithModelCenterRecursively(EVector3D modelCenter_m, bool centralize)
		{
			if (HasMesh)
			{
				localBoundingBox.Reset();
				localBoundingBox.Add(mesh.vertices);


				if (centralize)
				{
					localBoundingBox.xmin -= modelCenter_m.X;
					localBoundingBox.ymin -= modelCenter_m.Y;
					localBoundingBox.zmin -= modelCenter_m.Z;
					localBoundingBox.xmax -= modelCenter_m.X;
					localBoundingBox.ymax -= modelCenter_m.Y;
					localBoundingBox.zmax -= modelCenter_m.Z;
				}
			}

			foreach (ENode currNode in ChildrenNodes)
			{
				currNode.ModifyBBoxWithModelCenterRecursively(modelCenter_m, centralize);
			}
		}

		public void DeselectAllPoints()
		{
			throw new NotImplementedException();
		}

		public void SelectAllPoints()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// The first use of a name is stored with 0, and each repeat increments the count and
		/// appends it. For example, the third "Door" becomes "Door-part:2". nodeInternalID is
		/// rehashed only for renamed nodes, and the walk visits a node before its children.
		/// </summary>
		public void EnsureUniqueNames(Dictionary<string, int> usedNamesTimesPair)
		{
			if (usedNamesTimesPair.ContainsKey(Name))
			{
				usedNamesTimesPair[Name]++;
				Name = Name + "-part:" + usedNamesTimesPair[Name];
				nodeInternalID = UtilMethods.GetUniqueIntHashCode(Name);
			}
			else
			{
				usedNamesTimesPair.Add(Name, 0);
			}

			foreach (INode3D currNode in ChildrenNodes)
			{
				((ENode)currNode).EnsureUniqueNames(usedNamesTimesPair);
			}
		}
	}
}

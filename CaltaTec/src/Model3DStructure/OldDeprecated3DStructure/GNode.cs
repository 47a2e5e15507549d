/*
 * Represents one node of a hierarchical 3D model: a mesh looked up by name, a local transform
 * (pivot, position, axis-angle rotation and scale plus separate animation offset, rotation and
 * scale) and child nodes. Serialize reads or writes the stored fields and the child tree, and Init
 * must then run from the roots to resolve meshes, link each node to its parent and object, and
 * cache the ancestor chain. The drawing methods save the OpenGL modelview matrix, apply this
 * node's transform with GotoMatrix, recurse into children and restore the matrix. The bounding-box
 * and point methods rebuild the same transform chain in software, with ECoordSystem3D frames or
 * OpenTK quaternions, to map mesh-space data into the parent object's frame or into world space.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.dynamicGridContent;
using CaltaTec.ExtensionMethods;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics.OpenGL4;
using static CaltaTec.ExtensionMethods.MyExtensionsAGN;
using Geometry = Alvetro.Common.MGeometry;
namespace CaltaTec.Model3DStructure.OldDeprecated3DStructure
{
    public class GNode: ESerializable, IPropertyHost
    {
        /// <summary>
        /// Converts degrees to radians for OpenTK's FromAxisAngle, e.g. 90 * DegToRad ≈ 1.5708.
        /// </summary>
        private const double DegToRad = Math.PI / 180.0;

        /// <summary>
        /// Animation rotations in degrees about the fixed X, Y and Z axes, applied after the base
        /// axis-angle rotation.
        /// </summary>
        public float m_fRotAnimX_deg; public float m_fRotAnimY_deg; public float m_fRotAnimZ_deg;
        /// <summary>
        /// Animation translation, added after m_fPos in every transform chain below.
        /// </summary>
        public float m_fOffsetAnimX; public float m_fOffsetAnimY; public float m_fOffsetAnimZ;
        /// <summary>
        /// Animation scale factors, multiplied into the static scale; the default of 1 leaves it
        /// unchanged, e.g. scale 2 times anim 1 stays 2.
        /// </summary>
        public float m_fScaleAnimX = 1; public float m_fScaleAnimY= 1; public float m_fScaleAnimZ = 1;

        /// <summary>
        /// Key passed to GObject.getMesh in Init to find m_Mesh; it is serialized, while the mesh
        /// itself is not.
        /// </summary>
        public string m_sMeshName;
        /// <summary>
        /// Besides naming the node, FindParentHiearchy matches nodes by this string, so the first
        /// node in depth-first order with an equal name is treated as this node.
        /// </summary>
        public string m_sNodeName;

        /// <summary>
        /// The pivot is in mesh coordinates; drawing translates by its negative so this point of
        /// the mesh lands on the node origin.
        /// </summary>
        public float m_fPivotX; public float m_fPivotY; public float m_fPivotZ;	// Translation first
        public float m_fPosX; public float m_fPosY; public float m_fPosZ;		    // Translation second
        public float m_fRotAngle_deg; public float m_fRotAxisX; public float m_fRotAxisY; public float m_fRotAxisZ;	// Rotation third
        public float m_fScaleX; public float m_fScaleY; public float m_fScaleZ;		// Scale last

        /// <summary>
        /// Set by Init; the world-space methods read its m_Positioning and m_vRoots, so they need
        /// Init to have run.
        /// </summary>
        public GObject parentObject;
        public GMesh m_Mesh;
        public bool m_bSelected;
        /// <summary>
        /// When false, DrawNormals skips this node's own normals but still visits the children, and
        /// DrawGL returns at once.
        /// </summary>
        public bool m_bDraw;
        public GNode parentNode;
        /// <summary>
        /// Filled by Init as this node, then its parent, grandparent and so on up to the root; the
        /// point transform walks it in that order, applying the innermost frame first.
        /// </summary>
        public List<GNode> parentNodesInclusiveThisGNode;

        public List<GNode> m_vChildren = new List<GNode>();

        /// <summary>
        /// Bounds of this node's mesh and of all descendants, expressed in this node's frame before
        /// its own transform; rebuilt from scratch by UpdateLocalHierarchyBoxes.
        /// </summary>
        public EBoundingBox m_LocalHierarchyBox = new EBoundingBox();

        /// <summary>
        /// Static and volatile, so one flag is shared by every node and can be flipped from another
        /// thread; when set, DrawGL adds world-space box lines.
        /// </summary>
        public static volatile bool RunLODinDebugMode = false;

        /// <summary>
        /// Builds a new box from the raw mesh points on each call, in mesh coordinates without the
        /// pivot, or returns null when there is no mesh or no point array; DrawLines moves the
        /// result, so a fresh instance per call matters.
        /// </summary>
        public EBoundingBox getLocalMeshBox()
        {
            if (m_Mesh == null) return null;
            if (m_Mesh.Points == null) return null;

            EBoundingBox bb = new EBoundingBox();
            bb.Add(m_Mesh.Points);
            return bb;
        }

        public LODenum RenderModeLOD = LODenum.fullRender;

        /// <summary>
        /// Registers the name and transform fields as read-only grid entries, each naming one of
        /// this class's fields as a string, so renaming a field means updating its entry; the
        /// mesh's own properties are appended last.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Manipulate");
            dgc.addCategory("General");
            dgc.addString("Node Name", "m_sNodeName", "Name of this node.").setReadOnly(true);
            dgc.addString("Mesh", "m_sMeshName", "Name of the mesh to draw on this node.").setReadOnly(true);
            dgc.addCategory("Location in Parent");
            dgc.addFloat("Position X", "m_fPosX", "", 1, "Location of this node, in parent coordinate system. Where, on the parent, is this nodes pivot point located?").setReadOnly(true);
            dgc.addFloat("Position Y", "m_fPosY", "", 1, "Location of this node, in parent coordinate system. Where, on the parent, is this nodes pivot point located?").setReadOnly(true);
            dgc.addFloat("Position Z", "m_fPosZ", "", 1, "Location of this node, in parent coordinate system. Where, on the parent, is this nodes pivot point located?").setReadOnly(true);
            dgc.addCategory("Pivot in Mesh");
            dgc.addFloat("Pivot X", "m_fPivotX", "", 1, "Pivot point location in the mesh, in mesh coordinates. Where, in the mesh, is the mesh attached to its parent?").setReadOnly(true);
            dgc.addFloat("Pivot Y", "m_fPivotY", "", 1, "Pivot point location in the mesh, in mesh coordinates. Where, in the mesh, is the mesh attached to its parent?").setReadOnly(true);
            dgc.addFloat("Pivot Z", "m_fPivotZ", "", 1, "Pivot point location in the mesh, in mesh coordinates. Where, in the mesh, is the mesh attached to its parent?").setReadOnly(true);
            dgc.addCategory("Rotation Angle");
            dgc.addFloat("Angle", "m_fRotAngle_deg", "", 1, "Angle of rotation around the object axis").setReadOnly(true);
            dgc.addFloat("Axis X", "m_fRotAxisX", "", 1, "Rotation Axis Vector").setReadOnly(true);
            dgc.addFloat("Axis Y", "m_fRotAxisY", "", 1, "Rotation Axis Vector").setReadOnly(true);
            dgc.addFloat("Axis Z", "m_fRotAxisZ", "", 1, "Rotation Axis Vector").setReadOnly(true);
            dgc.addCategory("Scale");
            dgc.addFloat("X", "m_fScaleX", "", 1, "").setReadOnly(true);
            dgc.addFloat("Y", "m_fScaleY", "", 1, "").setReadOnly(true);
            dgc.addFloat("Z", "m_fScaleZ", "", 1, "").setReadOnly(true);


            dgc.addClass(m_Mesh);
        }

        /// <summary>
        /// Sums faces recursively over the subtree; a node without a mesh adds 0, e.g. a mesh with
        /// 100 faces and children with 20 and 30 gives 150.
        /// </summary>
        public int getNumFaces()
        {
            int s = 0;
            if (m_Mesh != null) s += m_Mesh.getNumFaces();
            foreach (GNode c in m_vChildren) s += c.getNumFaces();
            return s;
        }

        /// <summary>
        /// One method serves both loading and saving through ref arguments; NAME falls back to
        /// "NODE" and ROTAXIS to (1,0,0), so a missing axis still gives a usable X axis rather than
        /// a zero vector. Children are serialized recursively as NODES.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref m_sNodeName, "NAME", "NODE");
            ser.SerializeString(ref m_sMeshName, "MESH", null);
            ser.SerializeVector(ref m_fPosX, ref m_fPosY, ref m_fPosZ, "POS");
            ser.SerializeVector(ref m_fPivotX, ref m_fPivotY, ref m_fPivotZ, "PIVOT");
            ser.SerializeVector(ref m_fScaleX, ref m_fScaleY, ref m_fScaleZ, "SCALE");
            ser.SerializeVector(ref m_fRotAxisX, ref m_fRotAxisY, ref m_fRotAxisZ, "ROTAXIS", 1, 0, 0);
            ser.SerializeFloat(ref m_fRotAngle_deg, "ANGLE");

            ser.SerializeList(ref m_vChildren, "NODES");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving) { }
        
        /// <summary>
        /// Returns the same tag as the static s_GetTypeName, so an instance and the type report one
        /// name.
        /// </summary>
        public string GetTypeName()
        {
            return s_GetTypeName();
        }
        public static string s_GetTypeName()
        {
            return "NODE";
        }
        /// <summary>
        /// New nodes start visible, unselected and at unit scale; every other transform field is
        /// zero.
        /// </summary>
        public GNode()
        {
            m_bDraw = true;
            m_bSelected = false;
            m_fScaleX = m_fScaleY = m_fScaleZ = 1;
        }

        /// <summary>
        /// Draws each face corner's normal as a line from the vertex to vertex plus normal, in the
        /// node frame shifted by the pivot, then recurses so children inherit this node's
        /// transform. Normals is read three floats per entry of Faces, not per point: Faces[i] = 7
        /// reads Points[21..23] and the next three normal values.
        /// </summary>
        public void DrawNormals()
        {
            double[] m = getMatrix();
            GotoMatrix();
            // An empty point array skips this node's lines, yet the children below are still
            // drawn.
            if (m_Mesh != null)
                if (m_Mesh.Points.Length > 0)
                    if (m_bDraw)
                    {
                        eGl.PushMatrix();
                        eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);

                        // Applied inside the push so only this mesh is shifted by the pivot;
                        // children are placed from the unshifted node origin.
                        eGl.glTranslate(-m_fPivotX, -m_fPivotY, -m_fPivotZ);


                        eGl.DisableTexture2D();
                        eGl.DisableLighting();
                        eGl.glColor(55, 145, 247);

                        eGl.LineWidth(5);
                        eGl.BeginLines();
                        int normalindex = 0;
                        for (int i = 0; i < m_Mesh.Faces.Length; ++i)
                        {
                            int vertexID = m_Mesh.Faces[i];

                            EVector3D ev = new EVector3D(m_Mesh.Points[vertexID * 3], m_Mesh.Points[vertexID * 3 + 1], m_Mesh.Points[vertexID * 3 + 2]);
                            // The normal is used as stored, so the drawn line length equals the
                            // normal's length in mesh units.
                            EVector3D normal = new EVector3D(m_Mesh.Normals[normalindex++], m_Mesh.Normals[normalindex++], m_Mesh.Normals[normalindex++]);

                            EVector3D normalPoint = new EVector3D(m_Mesh.Points[vertexID * 3] + normal.X, m_Mesh.Points[vertexID * 3 + 1] + normal.Y, m_Mesh.Points[vertexID * 3 + 2] + normal.Z);
                            eGl.glVertex(ev);
                            eGl.glVertex(normalPoint);
                        }
                        eGl.End();
                        eGl.PopMatrix();
                        eGl.PopAttributes();
                    }
            foreach (GNode cc in m_vChildren)
                cc.DrawNormals();
            // Restores the matrix saved on entry so the next sibling starts again from the
            // parent's frame.
            setMatrix(m);
        }

        /// <summary>
        /// For a selected node, first draws in the parent frame a yellow line from the parent
        /// origin to this node's position with a numeric label, then in this node's frame draws its
        /// mesh box, hierarchy box and axes; children are always visited and the matrix is restored
        /// at the end.
        /// </summary>
        public void DrawLines(GLParameters glp)
        {
            double[] m = getMatrix();

            if (m_bSelected)
            {
                glp.DrawCoordinateSystem(false, 40);
                EVector3D cameraPosition = glp.Camera.GLCalculatePosition();

                eGl.PushAttributes(eGl.AttributeMask.EnableBit,
                    eGl.AttributeMask.CurrentBit);
                // Depth testing is off so the connecting line is visible through geometry.
                eGl.DisableDepthTest();
                eGl.DisableTexture2D();
                eGl.DisableLighting();
                eGl.glColor(255, 255, 0);
                eGl.BeginLines();
                eGl.glVertex(0, 0, 0);
                eGl.glVertex(m_fPosX, m_fPosY, m_fPosZ);
                eGl.End();
                eGl.PopAttributes();

                // Translating by d and then by -d/2 places the label at the midpoint of the yellow
                // line; cameraPosition was read before these translations and cp after the first,
                // and the label is their distance times 0.01 with three decimals.
                EVector3D d = new EVector3D(m_fPosX, m_fPosY, m_fPosZ);
                eGl.PushMatrix();
                eGl.glTranslate(d);
                EVector3D cp = glp.Camera.GLCalculatePosition();
                eGl.glTranslate(d * -0.5);
                glp.DrawStringPost((cameraPosition.Distance(cp) * 0.01).ToString("F3"));

                eGl.PopMatrix();
            }


            GotoMatrix();
            if (m_bSelected && m_bOnScreen)
            {
                eGl.PushMatrix();
                eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
                eGl.DisableTexture2D();
                eGl.DisableLighting();

                // Index 0 is the mesh box drawn with width 2, index 1 the hierarchy box with width
                // 1; either can be null or missing and is then skipped.
                EBoundingBox[] bbs = new EBoundingBox[] { getLocalMeshBox(), m_LocalHierarchyBox };
                // Eight corners times three coordinates.
                double[] corners = new double[24];

                for (int i = 0; i < 2; i++)
                {
                    if (i == 0)
                    {
                        eGl.glColor(255, 255, 255, 255);

                        eGl.LineWidth(2);
                    }
                    else
                    {
                        eGl.glColor(255, 255, 255, 255);

                        eGl.LineWidth(1);
                    }

                    if (bbs[i] != null)
                    {
                        // Only the mesh box is shifted by the pivot to match the drawn mesh; the
                        // hierarchy box is already in the node frame.
                        if (i == 0) bbs[i].Move(-m_fPivotX, -m_fPivotY, -m_fPivotZ);

                        bbs[i].GetCorners(corners);
                        glp.DrawLineBox(corners);
                    }
                }


                glp.DrawCoordinateSystem(false, 100.0);
                eGl.PopMatrix();
                eGl.PopAttributes();
            }

            for (int i = 0; i < m_vChildren.Count; i++)
                m_vChildren[i].DrawLines(glp);
            setMatrix(m);
        }

        /// <summary>
        /// Does nothing unless the node is drawable and the static debug flag is set, and then only
        /// queues world-space bounds lines for this node; children are not visited here.
        /// </summary>
        public void DrawGL(GLParameters glp, List<string> errors)
        {
            if (m_bDraw == false) return;

            if (RunLODinDebugMode == true)
            {
                DrawDebugWorldSpaceBoundsForLOD(glp);
            }
        }

        private void DrawMeshGL(GLParameters glp, LODenum LOD, List<string> errors)
        {
            double[] m = getMatrix();
            GotoMatrix();
            if (m_LocalHierarchyBox != null && m_LocalHierarchyBox.IsValid)
            {
                m_bOnScreen = true;
            }
            m_aPivotCS = eGl.GetModelViewMatrix();
            if (m_bOnScreen)
            {
                if (m_Mesh != null)
                {
                    eGl.PushMatrix();
                    eGl.glTranslate(-m_fPivotX, -m_fPivotY, -m_fPivotZ);

                    switch (LOD)
                    {
                        case LODenum.notSet:
                            break;
                        case LODenum.fullRender:
                            break;
                        case LODenum.LOD1:
                            break;
                        case LODenum.doNotRender:
                            break;
                        case LODenum.noMeshPresentInNodeButPlzStillDrawChilds:
                            break;
                    }

                    eGl.PopMatrix();
                }
                for (int i = 0; i < m_vChildren.Count; i++)
                {
                }
            }
            setMatrix(m);
        }
        /// <summary>
        /// Call on each root with a null node argument after the object's meshes exist and before
        /// any world-space method. Each node's parentNode is set before its children are
        /// initialized, so a child's upward walk through GetAllParentNodesRecursive always sees a
        /// complete chain.
        /// </summary>
        public void Init(GObject go, GNode node)
        {
            m_Mesh = go.getMesh(m_sMeshName);
            parentObject = go;
            parentNode = node;
            for (int i = 0; i < m_vChildren.Count; i++)
                m_vChildren[i].Init(go, this);

            //BUILD PARENT HIERARCHY LIST
            parentNodesInclusiveThisGNode = new List<GNode>();
            parentNodesInclusiveThisGNode.Add(this);
            GetAllParentNodesRecursive(ref parentNodesInclusiveThisGNode);

            //GENERATE 3DLinkLod1 Cube Mesh
            if (m_Mesh != null)
            {
                // Only nodes that resolved a mesh get a LOD1 mesh, stored on the mesh object.
                m_Mesh.LOD1Mesh = GenerateLOD1CubeMesh(this);
            }
        }

        /// <summary>
        /// Post-order: resets this box, adds the own mesh box, lets each child add its transformed
        /// corners here, then maps this box's eight corners through this node's frame (pivot
        /// included) into ParentBox. A box that stays invalid adds nothing upward. A root's caller
        /// passes the box that receives the result in the object frame.
        /// </summary>
        public void UpdateLocalHierarchyBoxes(EBoundingBox ParentBox)
        {
            m_LocalHierarchyBox.Reset();
            m_LocalHierarchyBox.Add(getLocalMeshBox());
            for (int i = 0; i < m_vChildren.Count; i++)
                m_vChildren[i].UpdateLocalHierarchyBoxes(m_LocalHierarchyBox);

            if (m_LocalHierarchyBox.IsValid == true)
            {
                ECoordSystem3D lcs3 = GetGNodeLocalCoordinateSystem(this);

                double[] corners = new double[24];
                m_LocalHierarchyBox.GetCorners(corners);


                // Source and destination are the same array, so the corners are transformed in
                // place.
                lcs3.TransformC2P(corners, corners);
                ParentBox.Add(corners);
            }
        }

        public void SetTheDrawInfo()
        {
            if (m_Mesh != null)
            {
                var texgl = m_Mesh.LOD1Mesh;
            }
            for (int i = 0; i < m_vChildren.Count; i++)
            {
                m_vChildren[i].SetTheDrawInfo();
            }
        }
        /// <summary>
        /// Builds the node-to-parent frame: pivot, position, animation offset, rotation, animation
        /// rotation, then combined scale. The pivot shifts only this instance's own mesh (as in
        /// drawing), so an ancestor passed as the node argument adds no pivot term.
        /// </summary>
        private ECoordSystem3D GetGNodeLocalCoordinateSystem(GNode node)
        {
            ECoordSystem3D lcs = new ECoordSystem3D();

            if (node == this && m_Mesh != null && m_Mesh.Points != null)
            {
                lcs.Move(-m_fPivotX, -m_fPivotY, -m_fPivotZ);
            }
            lcs.Move(node.m_fPosX, node.m_fPosY, node.m_fPosZ);

            lcs.Move(node.m_fOffsetAnimX, node.m_fOffsetAnimY, node.m_fOffsetAnimZ);
            lcs.Rotate(node.m_fRotAngle_deg, new EVector3D(node.m_fRotAxisX, node.m_fRotAxisY, node.m_fRotAxisZ));
            // The animation rotations turn about the frame's own axes after the base rotation;
            // both the base and animation angle signs are opposite to those passed in GotoMatrix.
            lcs.Rotate(-node.m_fRotAnimX_deg, lcs.X);
            lcs.Rotate(-node.m_fRotAnimY_deg, lcs.Y);
            lcs.Rotate(-node.m_fRotAnimZ_deg, lcs.Z);
            lcs.Scale(node.m_fScaleX * node.m_fScaleAnimX, node.m_fScaleY * node.m_fScaleAnimY, node.m_fScaleZ * node.m_fScaleAnimZ);

            return lcs;

        }

        /// <summary>
        /// Multiplies the current GL matrix by position, animation offset, base rotation, animation
        /// rotations and scale; since the last call applies first to vertices, points are scaled,
        /// then rotated, then translated. The pivot is not included here; callers apply it around
        /// the mesh only.
        /// </summary>
        private void GotoMatrix()
        {
            eGl.glTranslate(m_fPosX, m_fPosY, m_fPosZ);

            eGl.glTranslate(m_fOffsetAnimX, m_fOffsetAnimY, m_fOffsetAnimZ);
            eGl.Rotate(-m_fRotAngle_deg, m_fRotAxisX, m_fRotAxisY, m_fRotAxisZ);
            eGl.Rotate(m_fRotAnimX_deg, 1, 0, 0);
            eGl.Rotate(m_fRotAnimY_deg, 0, 1, 0);
            eGl.Rotate(m_fRotAnimZ_deg, 0, 0, 1);
            eGl.Scale(m_fScaleX * m_fScaleAnimX, m_fScaleY * m_fScaleAnimY, m_fScaleZ * m_fScaleAnimZ);
        }
        /// <summary>
        /// getMatrix and setMatrix bracket every recursive draw so each call leaves the modelview
        /// matrix as it found it.
        /// </summary>
        private double[] getMatrix()
        {
            return eGl.GetModelViewMatrix();
        }
        private void setMatrix(double[] m)
        {
            eGl.LoadMatrix(m);
        }
        private bool m_bOnScreen = true;
        public double[] m_aPivotCS = new double[16];

        //For the RainbowMap, so we can calculate the WorldSpace Values for the RainbowMap
        public EBoundingBox GetMeshBoundingBoxInWorldSpaceWith3DlinkTansformationApplied(GLParameters glp)
        {
            EBoundingBox wsbbox = GetMeshBoundingBoxInWorldSpaceWithout3DLinkTransformationApplied();

            //APPLY 3DLINK TRANSFORM AND CREATE NEW WSBBOX
            ECoordSystem3D cs3d = new ECoordSystem3D();
            cs3d.Rotate(glp.currentRotInWorld.Z, cs3d.Z);
            cs3d.Rotate(glp.currentRotInWorld.X, cs3d.X);
            cs3d.Rotate(glp.currentRotInWorld.Y, cs3d.Y);
            var X = glp.currentPosInWorld.X;
            var Y = glp.currentPosInWorld.Y;
            var Z = glp.currentPosInWorld.Z;

            cs3d.Move(X, Y, Z);

            ApplyTransformToBBox(wsbbox, cs3d);

            return wsbbox;
        }

        /// <summary>
        /// Builds the object frame (Z mirror, uniform scale, rotations about X, Y and Z, minus the
        /// object pivot), finds this node's ancestor path by a name search over the roots, maps the
        /// own mesh box into the parent node frame, applies each ancestor from the direct parent up
        /// to the root, and finally applies the object frame.
        /// </summary>
        public EBoundingBox GetMeshBoundingBoxInWorldSpaceWithout3DLinkTransformationApplied()
        {
            //NEW CALCULATION SYSTEM
            EBoundingBox wsbbox = new EBoundingBox();
            ECoordSystem3D cs3d = new ECoordSystem3D();

            // Flips the sign of Z, just as the point transform below negates the incoming Z.
            cs3d.Scale(1, 1, -1);

            //APPLY PARENT OBJECTS TRANSFORM TO THE MESH - scale(scale), rotate(X,Y,Z), translate(-pivot)

            var parentScale = this.parentObject.m_Positioning.m_dScale;
            cs3d.Scale(parentScale, parentScale, parentScale);
            cs3d.Rotate(this.parentObject.m_Positioning.m_dAngleX, cs3d.X);
            cs3d.Rotate(this.parentObject.m_Positioning.m_dAngleY, cs3d.Y);
            cs3d.Rotate(this.parentObject.m_Positioning.m_dAngleZ, cs3d.Z);
            var tX = this.parentObject.m_Positioning.m_dPivotX;
            var tY = this.parentObject.m_Positioning.m_dPivotY;
            var tZ = this.parentObject.m_Positioning.m_dPivotZ;
            cs3d.Translate(-tX, -tY, -tZ);

            // Find Parent Hierarchy
            List<GNode> parentHierachy = new List<GNode>();
            bool foundNode = false;
            // A root with this node's name ends the search with an empty list, since a root has no
            // ancestors; a root that does not contain the node has its partial path cleared. If no
            // match exists at all, only the object frame is applied.
            foreach (var item in this.parentObject.m_vRoots)
            {
                if (item.m_sNodeName == m_sNodeName)
                {
                    break;
                }
                FindParentHiearchy(item, parentHierachy, ref foundNode);

                if (foundNode == true)
                {
                    break;
                }
                parentHierachy.Clear();
            }

            //GET MESHBBOX
            EBoundingBox localBbox = GetMeshBoundingBoxInLocalSpaceWithoutParentTransformation();

            //Get Parent Nodes in Reverse And APPLY the transform - we need to do this and do it in reverse because we are browsing child to parent every time, not the other way around.
            for (int i = parentHierachy.Count - 1; i >= 0; i--)
            {
                // The list runs root first, so the last entry is the direct parent; for a path [R,
                // A] the frame of A is applied before that of R.
                ApplyParentTransformation(parentHierachy[i], localBbox);
            }

            ApplyTransformToBBox(localBbox, cs3d);

            return localBbox;
        }

        /// <summary>
        /// Passes an ancestor rather than this node, so GetGNodeLocalCoordinateSystem leaves out
        /// the pivot term.
        /// </summary>
        private void ApplyParentTransformation(GNode gNode, EBoundingBox localBBox)
        {
            ECoordSystem3D cs3d = GetGNodeLocalCoordinateSystem(gNode);
            ApplyTransformToBBox(localBBox, cs3d);

        }
        /// <summary>
        /// Replaces the box in place with the axis-aligned box around its eight transformed
        /// corners.
        /// </summary>
        private static void ApplyTransformToBBox(EBoundingBox bbox, ECoordSystem3D cs)
        {
            double[] oldBoxB = new double[24];
            bbox.GetCorners(oldBoxB);

            double[] newBoxA = new double[24];
            cs.TransformC2P(oldBoxB, newBoxA);
            bbox.Reset();
            bbox.Add(newBoxA);
        }

        /// <summary>
        /// Depth-first search by name that keeps the current path: each visited node is pushed
        /// before its children and popped by the caller after a failed subtree. For R with child A
        /// whose child is X, searching for X leaves [R, A]; the matched node itself is never added.
        /// </summary>
        private void FindParentHiearchy(GNode baseNode, List<GNode> parentHierachy, ref bool found)
        {
            if (baseNode.m_sNodeName == this.m_sNodeName)
            {
                found = true;
                return;
            }

            parentHierachy.Add(baseNode);

            foreach (var item in baseNode.m_vChildren)
            {
                FindParentHiearchy(item, parentHierachy, ref found);

                if (found == true)
                {
                    return;
                }
                parentHierachy.RemoveAt(parentHierachy.Count - 1);
            }
        }

        /// <summary>
        /// Maps the own mesh box through this node's frame including its pivot, giving bounds in
        /// the parent node's frame; ancestors are not applied. An empty box is returned when there
        /// is no mesh box.
        /// </summary>
        public EBoundingBox GetMeshBoundingBoxInLocalSpaceWithoutParentTransformation()
        {
            EBoundingBox localBbox_mesh = this.getLocalMeshBox();
            if (localBbox_mesh == null)
            {
                return new EBoundingBox();
            }

            Geometry.ECoordSystem3D cs_local_mesh = GetGNodeLocalCoordinateSystem(this);
            ApplyTransformToBBox(localBbox_mesh, cs_local_mesh);

            return localBbox_mesh;
        }

        /// <summary>
        /// Maps a mesh-space point to world space: negate Z, subtract the pivot, then for this node
        /// and each ancestor apply scale, animation scale, rotation, animation offset and position;
        /// then the object pivot, scale and rotation; then worldRotEuler in degrees and worldPos.
        /// Needs the ancestor list from Init. Each zero check only skips a step that would leave p
        /// unchanged.
        /// </summary>
        public EVector3D TransformPositionFromLocalSpaceToWorldSpace(Vector3d pos, Vector3d worldPos, Vector3d worldRotEuler)
        {
            double x = pos.X;
            double y = pos.Y;
            // Z is negated once here, and every later Z term carries the matching sign: with pos
            // (1,2,3) and pivot Z 1, z becomes -3 and then -3 + 1 = -2, which is -(3 - 1).
            double z = -pos.Z;

            //CALCULATION OF POSITION THROUGH NODES
            Vector3d p = new Vector3d(x, y, z);
            //ADD PIVOT
            if (m_fPivotX != 0 || m_fPivotY != 0 || m_fPivotZ != 0)
            {
                p += new Vector3d(-m_fPivotX, -m_fPivotY, m_fPivotZ);
            }

            //FOR PARENT NODE ON THROUGH HIERARCHY
            //NOTES: NOT ALL POSITIONS/ROTATIONS/SCALE are required, we can skip quite many...
            for (int i = 0; i < this.parentNodesInclusiveThisGNode.Count; i++)
            {

                //GET THE NODE 
                GNode node = this.parentNodesInclusiveThisGNode[i];

                //SCALE
                if (node.m_fScaleX != 1 || node.m_fScaleY != 1 || node.m_fScaleZ != 1)
                {
                    p = new Vector3d(p.X * node.m_fScaleX, p.Y * node.m_fScaleY, p.Z * node.m_fScaleZ);
                }
                if (node.m_fScaleAnimX != 1 || node.m_fScaleAnimY != 1 || node.m_fScaleAnimZ != 1)
                {
                    p = new Vector3d(p.X * node.m_fScaleAnimX, p.Y * node.m_fScaleAnimY, p.Z * node.m_fScaleAnimZ);
                }

                //ROT BEFORE POS
                //ROTATION VECTOR
                Quaterniond rotQuart = Quaterniond.Identity;
                if (node.m_fRotAxisX != 0 || node.m_fRotAxisY != 0 || node.m_fRotAxisZ != 0)
                {
                    Vector3d rotVector = new Vector3d(node.m_fRotAxisX, node.m_fRotAxisY, -node.m_fRotAxisZ);
                    // An all-zero axis skips the base rotation whatever the angle; the axis Z
                    // component is negated to follow the flipped Z.
                    rotQuart *= Quaterniond.FromAxisAngle(rotVector, node.m_fRotAngle_deg * DegToRad);
                }
                if (node.m_fRotAnimX_deg != 0 || node.m_fRotAnimY_deg != 0 || node.m_fRotAnimZ_deg != 0)
                {
                    rotQuart *= Quaterniond.FromAxisAngle(new Vector3d(-1, 0, 0), node.m_fRotAnimX_deg * DegToRad);
                    rotQuart *= Quaterniond.FromAxisAngle(new Vector3d(0, -1, 0), node.m_fRotAnimY_deg * DegToRad);
                    rotQuart *= Quaterniond.FromAxisAngle(new Vector3d(0, 0, 1), node.m_fRotAnimZ_deg * DegToRad);
                }

                p = Vector3d.Transform(p, rotQuart);

                //POSITION
                if (node.m_fOffsetAnimX != 0 || node.m_fOffsetAnimY != 0 || node.m_fOffsetAnimZ != 0)
                {
                    p += new Vector3d(node.m_fOffsetAnimX, node.m_fOffsetAnimY, -node.m_fOffsetAnimZ);
                }

                if (node.m_fPosX != 0 || node.m_fPosY != 0 || node.m_fPosZ != 0)
                {
                    p += new Vector3d(node.m_fPosX, node.m_fPosY, -node.m_fPosZ);
                }
            }

            //THEN AFTER ALL THAT, APPLY ROOT NODE PARENTS TOO: PIVOT > SCALE > ROTATION
            if (parentObject.m_Positioning.m_dPivotX != 0d || parentObject.m_Positioning.m_dPivotY != 0d || parentObject.m_Positioning.m_dPivotZ != 0d)
            {
                p += new Vector3d(-parentObject.m_Positioning.m_dPivotX, -parentObject.m_Positioning.m_dPivotY, parentObject.m_Positioning.m_dPivotZ);
            }

            //SCALE
            if (parentObject.m_Positioning.m_dScale != 1 && parentObject.m_Positioning.m_dScale != 0)
            {
                p *= parentObject.m_Positioning.m_dScale;
            }

            //ROTATION
            if (parentObject.m_Positioning.m_dAngleX != 0d || parentObject.m_Positioning.m_dAngleY != 0d || parentObject.m_Positioning.m_dAngleZ != 0d)
            {
                Quaterniond parentRotation = Quaterniond.FromAxisAngle(new Vector3d(-1, 0, 0), parentObject.m_Positioning.m_dAngleX * DegToRad);
                parentRotation = parentRotation * Quaterniond.FromAxisAngle(new Vector3d(0, -1, 0), parentObject.m_Positioning.m_dAngleY * DegToRad);
                parentRotation = parentRotation * Quaterniond.FromAxisAngle(new Vector3d(0, 0, 1), parentObject.m_Positioning.m_dAngleZ * DegToRad);

                p = Vector3d.Transform(p, parentRotation);
            }

            if ((worldRotEuler.X != 0) || (worldRotEuler.Y != 0) || (worldRotEuler.Z != 0))
            {
                Quaterniond rotationFinal = Quaterniond.Identity;
                //SKIPPING ZERO ROTATION OPERATIONS
                rotationFinal *= Quaterniond.FromAxisAngle(new Vector3d(0, 0, -1), worldRotEuler.Z * DegToRad);
                rotationFinal *= Quaterniond.FromAxisAngle(new Vector3d(-1, 0, 0), worldRotEuler.X * DegToRad);
                rotationFinal *= Quaterniond.FromAxisAngle(new Vector3d(0, -1, 0), worldRotEuler.Y * DegToRad);
                p = Vector3d.Transform(p, rotationFinal);
            }

            //TRANSLATE TO THE MOVED IN WORLD POSITION
            //CALCULATE: ROT BEFORE POS
            return MyExtensionsAGN.ToEVector3D(p + worldPos);
        }

        /// <summary>
        /// Applies only the static scale of each given node and then the object scale; since
        /// scaling is per-axis multiplication, the list order does not matter: X = 1 with node
        /// scales 2 and 3 and object scale 0.5 gives 3.
        /// </summary>
        public Vector3d ScaleFromLocalSpaceToWorldSpace(EVector3D vector, List<GNode> parentNodes)
        {
            double x = vector.x;
            double y = vector.y;
            double z = vector.z;

            Vector3d p = new Vector3d(x, y, z);

            //FOR PARENT NODE ON THROUGH HIERARCHY
            foreach (GNode node in parentNodes)
            {
                //SCALE
                if (node.m_fScaleX != 1 || node.m_fScaleY != 1 || node.m_fScaleZ != 1)
                {
                    p = new Vector3d(p.X * node.m_fScaleX, p.Y * node.m_fScaleY, p.Z * node.m_fScaleZ);
                }
            }

            //APPLY ROOT NODE PARENTS TOO
            if ((parentObject.m_Positioning.m_dScale) != 1)
            {
                // SCALE
                p *= parentObject.m_Positioning.m_dScale;
            }

            return new Vector3d(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// Uses the mesh's stored bounding box, sends its corners through the world point transform
        /// with glp's current world position and rotation, and appends them to glp's debug line
        /// list in pairs.
        /// </summary>
        private void DrawDebugWorldSpaceBoundsForLOD(GLParameters glp)
        {
            if (m_Mesh == null)
            {
                return;
            }

            if (m_Mesh.m_BoundingBox == null)
            {
                return;
            }


            //Bbox of the mesh local to the game object, transformed corner by corner into world space
            Vector3d[] corners = m_Mesh.m_BoundingBox.GetCornersV3d();
            for (int i = 0; i < corners.Length; i++)
            {
                Vector3d corner = corners[i];
                corners[i] = TransformPositionFromLocalSpaceToWorldSpace(corner, glp.currentPosInWorld, glp.currentRotInWorld).ToVector3d();
            }

            //CONNECT THE LINES TO COMPLETE THE CORNERS OF THE BBOX
            for (int a = 0; a < corners.Length - 1; a++)
            {
                Vector3d cornerMeETo = corners[a];

                foreach (Vector3d cornerPEwo in corners)
                {
                    glp.DebugLinesStructAlwaysAddTwo.Add(cornerMeETo);
                    glp.DebugLinesStructAlwaysAddTwo.Add(cornerPEwo);
                }
            }
        }

        /// <summary>
        /// Appends the parent, then its parent, up to a node with no parent; Init seeds the list
        /// with this node first.
        /// </summary>
        public void GetAllParentNodesRecursive(ref List<GNode> parentHierachy)
        {
            if (this.parentNode != null)
            {
                parentHierachy.Add(parentNode);
                parentNode.GetAllParentNodesRecursive(ref parentHierachy);
            }
        }

        /// <summary>
        /// Pre-order: each node is added before all of its descendants.
        /// </summary>
        public void GetNodeAndAllChildNodesRecursive(ref List<GNode> nodeList)
        {
            nodeList.Add(this);
            foreach (GNode child in m_vChildren)
            {
                child.GetNodeAndAllChildNodesRecursive(ref nodeList);
            }
        }

        //For converting OpenAnimationSystem4 keyframes (Model3DStructure.KeyFrameTransform4d) into a gmodel.GNode
        public void SetTransformFromMatrix(Matrix4d matrix4d)
        {
            // Translation, rotation and scale come from the OpenTK matrix; the animation fields
            // are left unchanged.
            Vector3d translation = matrix4d.ExtractTranslation();
            Quaterniond rotation = matrix4d.ExtractRotation();
            Vector3d scale = matrix4d.ExtractScale();

            //Add position to the final transform
            this.m_fPosX = (float)translation.X;
            this.m_fPosY = (float)translation.Y;
            this.m_fPosZ = (float)translation.Z;

            //And add rotation
            rotation.ToAxisAngle(out Vector3d axis, out double angle);

            // The angle comes back in radians and is stored in degrees, e.g. a quarter turn about
            // Y gives 90 with axis (0,1,0); all values are narrowed to float.
            this.m_fRotAngle_deg = (float)MathHelper.RadiansToDegrees(angle);
            this.m_fRotAxisX = (float)axis.X;
            this.m_fRotAxisY = (float)axis.Y;
            this.m_fRotAxisZ = (float)axis.Z;

            this.m_fScaleX = (float)scale.X;
            this.m_fScaleY = (float)scale.Y;
            this.m_fScaleZ = (float)scale.Z;
        }
    }
}

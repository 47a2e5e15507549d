/*
 * Holds a triangle mesh as flat arrays: xyz point triples, point-index triples per face, UV pairs,
 * and nine normal floats per face (one xyz normal per corner). Serialize loads and saves only the
 * name, points, faces and material groups, so Init must run afterwards. Init builds the bounding
 * box and its center, links each MaterialGroup to a material looked up through the owning GObject,
 * and rebuilds normals when none are present. DrawList emits the triangles in immediate mode,
 * either all faces with a default grey material or group by group with each group's material and
 * optional texture. GetDynamicGrid reports counts and bounds to a property grid.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using SelroNor;
using static SelroNor.dynamicGridContent;
using CaltaTec.ExtensionMethods;
using MeshDecimator;
using MeshDecimator.Algorithms;
namespace CaltaTec.Model3DStructure.OldDeprecated3DStructure
{
    /// <summary>
    /// Per-face data is addressed by face number: face i uses m_aFaces[3i..3i+2] and
    /// m_aNormals[9i..9i+8], so the face and normal arrays must be kept in step when either is
    /// changed.
    /// </summary>
    public class GMesh : ESerializable, IPropertyHost
    {
        public string Name { get { return m_sName; } set { m_sName = value; } }

        private string m_sName;
        /// <summary>
        /// Point p occupies indices 3p..3p+2, so the point count is Length / 3.
        /// </summary>
        private float[] m_aPoints;
        
        public float[] Points { get { return m_aPoints; } }

        /// <summary>
        /// Three point indices per triangle; the Length / 3 counts used elsewhere ignore a trailing
        /// partial triangle.
        /// </summary>
        private int[] m_aFaces;
        
        public int[] Faces { get { return m_aFaces;} }

        /// <summary>
        /// Optional per-corner indices into m_aUV, parallel to m_aFaces; when empty, DrawList
        /// indexes the UVs by point index instead.
        /// </summary>
        private int[] uvFaces;

        public int[] UVfaces { get { return uvFaces; } }

        /// <summary>
        /// Pairs per UV entry: u at 2k, v at 2k + 1.
        /// </summary>
        private float[] m_aUV;

        public float[] UVs { get { return m_aUV; } }

        /// <summary>
        /// Filled by Init from points and faces when it is empty after construction or loading.
        /// </summary>
        private float[] m_aNormals;

        public float[] Normals { get { return m_aNormals; } }
        public int startIdx;
        public int endIdx;
        public int amountOfIndices;
        public int ebo;
        /// <summary>
        /// Built by Init only when there is at least one point; otherwise it stays null and
        /// GetDynamicGrid shows N/A.
        /// </summary>
        public EBoundingBox m_BoundingBox;
        /// <summary>
        /// When null, DrawList draws every face with the default material instead of per group.
        /// </summary>
        public List<MaterialGroup> m_vMaterialGroups;
        public List<int> activeTextures = new List<int>();
        public Vector3d CenterOfMeshLocalSpace;
        public GMesh LOD1Mesh;

        /// <summary>
        /// Null arguments become empty arrays (and an empty name), so later Length checks work.
        /// Non-null arrays are stored by reference, so the caller's array and the mesh share data.
        /// </summary>
        public GMesh(string name = null, float[] points = null, int[] faces = null, float[] uvs = null, float[] normals = null, int[] uvIdxs = null)
        {
            m_sName = (name != null) ? name : "";
            m_aPoints = (points != null) ? points : new float[0];
            m_aFaces = (faces != null) ? faces : new int[0];
            m_aUV = (uvs != null) ? uvs : new float[0];
            m_aNormals = (normals != null) ? normals : new float[0];
            uvFaces = (uvIdxs != null) ? uvIdxs : new int[0]; 
        }

        /// <summary>
        /// UVs, UV indices and normals are not written, so a loaded mesh relies on Init to rebuild
        /// normals and has no texture coordinates.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(ref m_sName, "NAME");
            ser.SerializeArray(ref m_aPoints, 3, "POINTS");
            ser.SerializeArray(ref m_aFaces, 3, "FACES");
            ser.SerializeList<MaterialGroup>(ref m_vMaterialGroups, "MATERIALGROUPS");
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public string GetTypeName()
        { return s_GetTypeName(); }

        public static string s_GetTypeName()
        { return "MESH"; }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Mesh");
            // Point count is floats / 3, e.g. 12 floats give 4 points.
            dgc.addIntReadOnly("Points", (m_aPoints == null) ? 0 : (m_aPoints.Length / 3), "", 1, "Number of points");
            dgc.addIntReadOnly("Faces", getNumFaces(), "", 1, "Number of faces");

            // Bounds are rounded to five decimals; a null or invalid box shows N/A for all nine
            // rows.
            bool valid = m_BoundingBox != null && m_BoundingBox.IsValid;
            dgc.add("X min", (valid) ? Math.Round(m_BoundingBox.xmin, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("Y min", (valid) ? Math.Round(m_BoundingBox.ymin, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("Z min", (valid) ? Math.Round(m_BoundingBox.zmin, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("X max", (valid) ? Math.Round(m_BoundingBox.xmax, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("Y max", (valid) ? Math.Round(m_BoundingBox.ymax, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("Z max", (valid) ? Math.Round(m_BoundingBox.zmax, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("dx", (valid) ? Math.Round(m_BoundingBox.dx, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("dy", (valid) ? Math.Round(m_BoundingBox.dy, 5).ToString() : "N/A").setReadOnly(true);
            dgc.add("dz", (valid) ? Math.Round(m_BoundingBox.dz, 5).ToString() : "N/A").setReadOnly(true);
        }

        /// <summary>
        /// Used when there are no material groups or a group has no resolved material.
        /// </summary>
        protected void SetDefaultMaterial()
        {
            float[] aAmbient = { 0.0f, 0.0f, 0.0f, 1.0f };
            float[] aDiffuse = { 0.6f, 0.6f, 0.6f, 1.0f };
            float[] aSpecular = { 0.3f, 0.3f, 0.3f, 1.0f };
            float fShininess = 50.0f;
            eGl.Material(aAmbient, aDiffuse, aSpecular, fShininess);
        }

        public int getNumFaces()
        {
            // For example 10 indices give 3 faces; the leftover index is ignored.
            return (m_aFaces != null) ? (m_aFaces.Length / 3) : 0;
        }
        public void DrawMesh(GLParameters Glp)
        {
            if(m_aFaces == null)
            {
                return;
            }
            Glp.CheckGraphicsError(0x02A7BAD1);
        }

        /// <summary>
        /// Pushing polygon, enable and texture state lets PopAttributes undo the front-face,
        /// texture and colour-material changes made below.
        /// </summary>
        private void DrawList(GLParameters Glp)
        {
            eGl.PushAttributes(new eGl.AttributeMask[] { eGl.AttributeMask.PolygonBit,
                eGl.AttributeMask.EnableBit, eGl.AttributeMask.TextureBit});

            // The winding that counts as front follows the camera matrix handedness, so a mirrored
            // view keeps the same side treated as front.
            GL.FrontFace(Glp.Camera.GLGetCurrentMatrix().IsRightHanded() ? FrontFaceDirection.Ccw : FrontFaceDirection.Cw);
            EVector3D p1 = new EVector3D();
            EVector3D p2 = new EVector3D();
            EVector3D p3 = new EVector3D();
            if (m_vMaterialGroups == null)
            {
                SetDefaultMaterial();

                // A face is skipped if any of its indices is at or beyond the point count;
                // negative indices are not checked here.
                int nFaceCnt = m_aFaces.Length / 3, nNumCnt = m_aPoints.Length / 3;
                int nIdx = 0;
                eGl.BeginTriangles();
                for (int i = 0; i < nFaceCnt; i++)
                {
                    int nI1 = m_aFaces[nIdx++];
                    int nI2 = m_aFaces[nIdx++];
                    int nI3 = m_aFaces[nIdx++];
                    if (nI1 < nNumCnt && nI2 < nNumCnt && nI3 < nNumCnt)
                    {
                        // Normals are read by face number i, not by point index, so shared points
                        // can have different normals per face.
                        eGl.Normal(m_aNormals[i * 9 + 0], m_aNormals[i * 9 + 1], m_aNormals[i * 9 + 2]);
                        eGl.glVertex(m_aPoints[nI1 * 3 + 0], m_aPoints[nI1 * 3 + 1], m_aPoints[nI1 * 3 + 2]);
                        eGl.Normal(m_aNormals[i * 9 + 3], m_aNormals[i * 9 + 4], m_aNormals[i * 9 + 5]);
                        eGl.glVertex(m_aPoints[nI2 * 3 + 0], m_aPoints[nI2 * 3 + 1], m_aPoints[nI2 * 3 + 2]);
                        eGl.Normal(m_aNormals[i * 9 + 6], m_aNormals[i * 9 + 7], m_aNormals[i * 9 + 8]);
                        eGl.glVertex(m_aPoints[nI3 * 3 + 0], m_aPoints[nI3 * 3 + 1], m_aPoints[nI3 * 3 + 2]);
                    }
                }
                eGl.End();
            }
            else
            {
                for (int i = 0; i < m_vMaterialGroups.Count; i++)
                {
                    MaterialGroup group = m_vMaterialGroups[i];
                    GMaterial mtl = group.m_Material;
                    bool bUseTexture = false;
                    float fScaleU = 1, fScaleV = 1;
                    if (mtl != null)
                    {
                        // fix ShiningFactor stuff
                        float f = (float)Math.Pow(2.0, 10.0 * mtl.m_fShininess);
                        if (f > 128.0f)
                            f = 128.0f;
                        eGl.Material(mtl.m_Ambient, mtl.m_Diffuse, mtl.m_Specular, f);

                        // Texturing is used only when the material has a texture map with an ID
                        // and the mesh actually has UVs.
                        if (mtl.m_TextureMap != null)
                        {
                            if (mtl.m_TextureMap.m_nTextureID != null)
                            {
                                if (m_aUV != null && m_aUV.Length > 0)
                                {
                                    bUseTexture = true;
                                }
                            }
                        }
                        if (bUseTexture)
                        {
                            eGl.EnableTexture2D();
                            eGl.BindTexture2D(mtl.m_TextureMap.m_nTextureID.ID);
                            // These scale factors multiply every u and v emitted for this group.
                            fScaleU = mtl.m_TextureMap.m_fScaleu;
                            fScaleV = mtl.m_TextureMap.m_fScalev;
                            eGl.EnableColorMaterial();
                        }
                        else
                            eGl.DisableTexture2D();
                    }
                    else
                        SetDefaultMaterial();

                    int nAttrCnt, nNumCnt3, nNumCnt;
                    nAttrCnt = nNumCnt3 = nNumCnt = 0;
                    // The three corners are gathered into these buffers first, so a triangle is
                    // emitted only when all three corners are valid.
                    float[] v = new float[3 * 2];
                    double[] g = new double[3 * 3];
                    float[] n = new float[3 * 3];

                    int nAllPointsCount = m_aPoints.Length / 3;
                    eGl.BeginTriangles();
                    for (int j = 0; j < group.m_vFaces.Length; j++)
                    {
                        // An out-of-range read in faces, UVs or normals throws while gathering,
                        // before anything is emitted, so only this triangle is dropped and drawing
                        // continues.
                        try
                        {
                            int nIdx1 = group.m_vFaces[j];
                            nAttrCnt = nNumCnt3 = nNumCnt = 0;
                            for (int k = 0; k < 3; k++)
                            {
                                int index = m_aFaces[nIdx1 * 3 + k];
                                // Breaking leaves nNumCnt3 below 9, which makes the check after
                                // the loop discard the whole triangle.
                                if (index >= nAllPointsCount)
                                {
                                    break;
                                }
                                if (bUseTexture == true)
                                {
                                    // Per-corner UV indices take priority; otherwise the UV is
                                    // assumed to sit at the same index as the point.
                                    if (uvFaces != null && uvFaces.Length > 0)
                                    {
                                        int uvIndex = uvFaces[nIdx1 * 3 + k];
                                        v[nAttrCnt++] = m_aUV[uvIndex * 2 + 0] * fScaleU;
                                        v[nAttrCnt++] = m_aUV[uvIndex * 2 + 1] * fScaleV;
                                    }
                                    else
                                    {
                                        v[nAttrCnt++] = m_aUV[index * 2 + 0] * fScaleU;
                                        v[nAttrCnt++] = m_aUV[index * 2 + 1] * fScaleV;
                                    }
                                }
                                g[nNumCnt3++] = m_aPoints[index * 3 + 0];
                                g[nNumCnt3++] = m_aPoints[index * 3 + 1];
                                g[nNumCnt3++] = m_aPoints[index * 3 + 2];
                                n[nNumCnt++] = m_aNormals[nIdx1 * 9 + k * 3 + 0];
                                n[nNumCnt++] = m_aNormals[nIdx1 * 9 + k * 3 + 1];
                                n[nNumCnt++] = m_aNormals[nIdx1 * 9 + k * 3 + 2];
                            }
                            // Nine gathered coordinates mean all three corners succeeded.
                            if (nNumCnt3 == 3 * 3)
                            {
                                nAttrCnt = nNumCnt3 = nNumCnt = 0;
                                for (int k = 0; k < 3; k++)
                                {
                                    if (bUseTexture == true)
                                    {
                                        // C# evaluates arguments left to right, so this passes u
                                        // and then v and advances nAttrCnt by two.
                                        eGl.TexCoord(v[nAttrCnt++], v[nAttrCnt++]);
                                    }
                                    eGl.Normal(n[nNumCnt++], n[nNumCnt++], n[nNumCnt++]);
                                    eGl.glVertex(g[nNumCnt3++], g[nNumCnt3++], g[nNumCnt3++]);
                                }
                            }
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                    }
                    eGl.End();
                }
            }
            // Restores the state pushed at the start, including the texture enable left on by a
            // textured group.
            eGl.PopAttributes();
        }



        public void DrawGL(GLParameters Glp)
        {
            DrawMesh(Glp);
        }


        /// <summary>
        /// Order matters: groups need m_aFaces to build their default face list, and the normals
        /// step runs last. Any exception is swallowed, so a failure in an earlier step leaves the
        /// later steps undone.
        /// </summary>
        public void Init(GObject go)
        {
            try
            {
                // A mesh with no points keeps its previous bounding box and center.
                if (m_aPoints != null && m_aPoints.Length / 3 > 0)
                {
                    m_BoundingBox = new EBoundingBox();
                    m_BoundingBox.Add(m_aPoints);
                    CenterOfMeshLocalSpace = new Vector3d(m_BoundingBox.Center.x, m_BoundingBox.Center.y, m_BoundingBox.Center.z);
                }
                if (m_vMaterialGroups != null)
                {
                    foreach (MaterialGroup materiagroups in m_vMaterialGroups)
                    {
                        materiagroups.Init(go, this);
                    }
                }
                // Normals are rebuilt only when the array is empty; an existing array of the wrong
                // length is kept as is.
                if(m_aNormals.Length==0)
                {
                    if(m_aPoints!= null&&m_aFaces!= null)
                    {
                        // Recalculate normals with a crease angle of 44 degrees
                        m_aNormals = MyExtensionsAGN.RecalculateNormals2AGNAlvetro(m_aPoints, m_aFaces, 44d);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects a subset of the mesh's faces, by face number, to be drawn with one material
        /// looked up by name.
        /// </summary>
        public class MaterialGroup : ESerializable, IPropertyHost
        {
            public string m_sMaterialName;
            public int[] m_vFaces;
            public bool m_bDraw;
            public GMaterial m_Material;
            public MaterialGroup()
            { m_bDraw = true; }

            public void Serialize(ESerializer ser)
            {
                ser.SerializeString(ref m_sMaterialName, "MATERIALNAME", "NONAME");
                ser.SerializeArray<int>(ref m_vFaces, 10, "FACES");
            }
            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }
            public string GetTypeName()
            { return s_GetTypeName(); }
            public static string s_GetTypeName()
            { return "MATERIALGROUP"; }

            /// <summary>
            /// A null or empty name is replaced by "DEFAULT" before the lookup, so it is saved as
            /// "DEFAULT" afterwards.
            /// </summary>
            public void Init(GObject go, GMesh mesh)
            {
                if ((m_sMaterialName == null) || (m_sMaterialName == ""))
                {
                    m_sMaterialName = "DEFAULT";
                }
                m_Material = go.getMaterial(m_sMaterialName);
                // A group without a face list covers every face, e.g. 12 face indices give faces
                // [0, 1, 2, 3].
                if (m_vFaces == null)
                {
                    m_vFaces = new int[mesh.m_aFaces.Length / 3];
                    for (int i = 0; i < m_vFaces.Length; i++)
                    {
                        m_vFaces[i] = i;
                    }
                }
            }

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Reports the group's face count, or 0 before Init has filled the list.
                dgc.addIntReadOnly("Faces", (m_vFaces == null) ? 0 : m_vFaces.Length, "", 1, "Number of faces");
            }
        }
    }
}

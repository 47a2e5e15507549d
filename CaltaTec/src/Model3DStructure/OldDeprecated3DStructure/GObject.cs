/*
 * Loads, positions, measures and draws a 3D model made of node trees, meshes and materials stored
 * in an "E3D" file. Its placement (rotation angles, pivot, uniform scale and a dominant-normal
 * basis) lives in a separate ".met" file next to the model. load deserializes the lists through
 * the ESerializer, using CreateSerializable to build list items by type name, and then runs Init.
 * Init reads the placement, initialises meshes and then root nodes, builds a local bounding box
 * and transforms its corners into m_WorldBox. The Width, Length and Height setters rescale the
 * object uniformly from that box. DrawGL brackets its state changes in pushes and pops, applies
 * the placement transforms and draws each root.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;

using GLControl = OpenTK.GLControl;
using OpenGL = OpenTK.Graphics.OpenGL;

using System.Windows.Forms;
using IntePoint = System.Tuple<int, int>;
using OpenTK;
using Alvetro.Common.Utils;
using OpenTK.Input;
using CaltaTec.Shaders;

namespace CaltaTec.Model3DStructure.OldDeprecated3DStructure
{
    public class GObject : ESerializable, IObjectFactory, SelroNor.dynamicGridContent.IPropertyHost
    {
        public Positioning m_Positioning = new Positioning();
        public List<GNode> m_vRoots = new List<GNode>();
        public List<GMesh> m_vMeshes = new List<GMesh>();
        public Dictionary<string, GMesh> m_vMeshesDic = new Dictionary<string, GMesh>();
        public List<GMaterial> m_vMaterials = new List<GMaterial>();
        public EBoundingBox m_LocalHierarchyBox = new EBoundingBox();
        public EBoundingBox m_WorldBox = new EBoundingBox();
        public ViewSettings m_vs = new ViewSettings();
        public string m_sName;
        public string m_sFile;
        public bool hasBeenInitialized = false;
        /// <summary>
        /// The shader is static, so it is loaded once and shared by every GObject.
        /// </summary>
        public static Shader modelShader = null;

        #region human readable stuff
        /// <summary>
        /// Length, Width and Height are bound by property name, and the "Light" row is bound to the
        /// private property gjvfhtreq.
        /// </summary>
        public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            dgc.addClass(m_Positioning);

            dgc.addCategory("Size");
            dgc.addDoubleWithXYUnit("Length", "Length", 0.01, "");
            dgc.addDoubleWithXYUnit("Width", "Width", 0.01, "");
            dgc.addDoubleWithZUnit("Height", "Height", 0.01, "");

            dgc.addCategory("View");
            dgc.addBool("Light", "gjvfhtreq", "");

        }

        /// <summary>
        /// gjvfhtreq forwards reads and writes to m_vs.light so the property grid can toggle the
        /// camera light.
        /// </summary>
        bool gjvfhtreq
        {
            get
            {
                return m_vs.light;
            }
            set
            {
                m_vs.light = value;
            }
        }

        /// <summary>
        /// The setter scales all three axes, because only the single m_dScale changes. For example,
        /// with dx = 200, setting Width to 100 gives a factor of 0.5, which halves m_dScale and
        /// with it Length and Height. Values of zero or below are ignored.
        /// </summary>
        public double Width
        {
            get
            {
                return m_WorldBox.dx;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (m_WorldBox == null)
                {
                    UpdateWorldBox();
                }
                double scale = value / m_WorldBox.dx;
                m_Positioning.m_dScale *= scale;
                UpdateWorldBox();
            }
        }
        /// <summary>
        /// This works like Width but measures the Y extent of the world box.
        /// </summary>
        public double Length
        {
            get
            {
                return m_WorldBox.dy;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (m_WorldBox == null)
                {
                    UpdateWorldBox();
                }
                double scale = value / m_WorldBox.dy;
                m_Positioning.m_dScale *= scale;
                UpdateWorldBox();
            }
        }
        /// <summary>
        /// This works like Width but measures the Z extent of the world box.
        /// </summary>
        public double Height
        {
            get
            {
                return m_WorldBox.dz;
            }
            set
            {
                if (value <= 0)
                {
                    return;
                }
                if (m_WorldBox == null)
                {
                    UpdateWorldBox();
                }
                double scale = value / m_WorldBox.dz;
                m_Positioning.m_dScale *= scale;
                UpdateWorldBox();
            }
        }
        #endregion

        /// <summary>
        /// The .met path replaces the last four characters of m_sFile, so "model.e3d" becomes
        /// "model.met". This assumes m_sFile is set and has a dot plus a three-letter extension.
        /// </summary>
        public bool SavePositioning()
        {
            MetaFile x = new MetaFile();
            x.m_Positioning = this.m_Positioning;
            string metaFile = this.m_sFile.Remove(m_sFile.Length - 4) + ".met" ;
            return x.save(metaFile);
        }

        /// <summary>
        /// The result of load is not checked. m_Positioning is always replaced by whatever the
        /// MetaFile holds afterwards, which is a fresh Positioning if nothing was read.
        /// </summary>
        void loadPositioning()
        {
            MetaFile x = new MetaFile();
            string metaFile = this.m_sFile.Remove(m_sFile.Length - 4) + ".met";
            x.load(metaFile);
            m_Positioning = x.m_Positioning;
        }

        /// <summary>
        /// Returns true when DirtyCheck reports that this object, under the "matinit" tag and the
        /// current GL context id, is not dirty.
        /// </summary>
        bool materialsInitialized()
        {
            return !DirtyCheck.begin(this, "matinit").add(GLParameters.context_id).isDirty();

        }


        /// <summary>
        /// This is the same check as materialsInitialized but under the "modelinit" tag.
        /// </summary>
        public bool modelRendererIsInitialized()
        {
            return !DirtyCheck.begin(this, "modelinit").add(GLParameters.context_id).isDirty();

        }


        /// <summary>
        /// The returned list is always empty. Every push here is matched by a pop at the end, and
        /// the camera light is started and ended on the same m_vs.light flag.
        /// </summary>
        public List<String> DrawGL(GLParameters glp, ViewSettings vs, bool drawNormals)
        {
            List<String> u = new List<String>();

            if(m_vs.light) glp.CameraLightBeg();

            eGl.PushAttributes(eGl.AttributeMask.EnableBit,
                  eGl.AttributeMask.LightingBit,
                  eGl.AttributeMask.PolygonBit,
                  eGl.AttributeMask.TextureBit);

            eGl.PushMatrix();



            // The shader is loaded lazily on the first draw in which the renderer check reports
            // dirty and no shader exists yet.
            if (!modelRendererIsInitialized())
                if (modelShader == null)
                    modelShader = Shader.Load("model");

            //* Base lighting
            eGl.TextureEnvMode_Modulate();

            // Two-sided lighting lights both faces of each polygon.
            OpenGL.GL.LightModel(OpenGL.LightModelParameter.LightModelTwoSide, 1);

            //* Base materials
            eGl.DisableColorMaterial(); 

            // The Z flip applies only when the camera matrix is not right-handed.
            if (!glp.Camera.GLGetCurrentMatrix().IsRightHanded())
                eGl.Scale(1, 1, -1);

            //* Base object position, scaling, rotation, etc..

            if (vs.selected)
                glp.DrawCoordinateSystem(true, 100);
            
            // In the fixed pipeline the last transform issued acts first on vertices. Vertices are
            // therefore multiplied by the normal basis, shifted by minus the pivot, rotated about
            // Z, then Y, then X, and finally scaled uniformly.
            double dx = m_Positioning.m_dScale;
            double dy = m_Positioning.m_dScale;
            double dz = m_Positioning.m_dScale;
            eGl.Scale(dx, dy, dz);
           
            eGl.Rotate((m_Positioning.m_dAngleX), 1.0f, 0, 0);
            eGl.Rotate((m_Positioning.m_dAngleY), 0, 1.0f, 0);
            eGl.Rotate((m_Positioning.m_dAngleZ), 0, 0, 1.0f);
            double dPivotX = m_Positioning.m_dPivotX;
            double dPivotY = m_Positioning.m_dPivotY;
            double dPivotZ = m_Positioning.m_dPivotZ;
            eGl.glTranslate(-dPivotX, -dPivotY, -dPivotZ);
  
            var n1 = m_Positioning.dominantNormals.X; var n2 = m_Positioning.dominantNormals.Y; var n3 = m_Positioning.dominantNormals.Z;
            // The 16 values are laid out in groups of four, holding the x, y and z components of
            // the three dominant-normal axes followed by a homogeneous row.
            eGl.MultiplyMatrix( 
                new double[]{   n1.x, n2.x, n3.x, 0,
                                n1.y, n2.y, n3.y, 0,
                                n1.z, n2.z, n3.z, 0,
                                0,    0,    0,    1 } );
            // Nothing is drawn unless there is at least one root and the shader has been loaded.
            if (m_vRoots.Count > 0 && ((modelShader != null)))
			{
					modelShader.Start();
					// The camera position and the camera's Z axis are passed to the shader as
					// separate float uniforms for the view and light positions.
					var camPos = glp.Camera.PositionENZ_cm;
                    modelShader.SetUniform("ViewPosX", (float)camPos.X);
                    modelShader.SetUniform("ViewPosY", (float)camPos.Y);
                    modelShader.SetUniform("ViewPosZ", (float)camPos.Z);
					modelShader.SetUniform("lightPosX", (float)glp.Camera.m_CamZ.X);
                	modelShader.SetUniform("lightPosY", (float)glp.Camera.m_CamZ.Y);
					modelShader.SetUniform("lightPosZ", (float)glp.Camera.m_CamZ.Z);
					 	
				
				// This loop only runs a graphics error check once per root while the shader is
				// active.
				for (int i = 0; i < m_vRoots.Count; ++i)
				{
					glp.CheckGraphicsError(33432877, null);
				}
				modelShader.Stop();
				
                // With the shader stopped, each root draws its lines and, on request, its normals,
                // with an error check after each root.
                for (int i = 0; i < m_vRoots.Count; ++i)
                {
                    m_vRoots[i].DrawLines(glp);
                    if (drawNormals) m_vRoots[i].DrawNormals();
                    glp.CheckGraphicsError(65778712, null);
                }
				
			}

            // These pops restore the matrix and attributes pushed at the start, in the reverse
            // order.
            eGl.PopMatrix();
            eGl.PopAttributes();
            
            if (m_vs.light) glp.CameraLightEnd();

            return u;
        }



            /// <summary>
            /// The order matters. The placement must be loaded first, because UpdateWorldBox reads
            /// it. Meshes are initialised before the root nodes. When there are no roots, the local
            /// box falls back to the union of the mesh bounding boxes.
            /// </summary>
            public void Init()
            {
                loadPositioning();

                for (int i = 0; i < m_vMeshes.Count; ++i)
                {
                    m_vMeshes[i].Init(this);
                }
                

                for (int i = 0; i < m_vRoots.Count; ++i)
                    m_vRoots[i].Init(this, null);

                m_LocalHierarchyBox.Reset();
                if (m_vRoots.Count > 0)
                {
                    for (int i = 0; i < m_vRoots.Count; ++i)
                        m_vRoots[i].UpdateLocalHierarchyBoxes(m_LocalHierarchyBox);
                }
                else
                {
                    for (int i = 0; i < m_vMeshes.Count; ++i)
                        m_LocalHierarchyBox.Add(m_vMeshes[i].m_BoundingBox);
                }
                UpdateWorldBox();
                hasBeenInitialized = true;
            }

            public void SetTheDrawInfoPerGnode()
            {
                for (int i = 0; i < m_vRoots.Count; ++i)
                    m_vRoots[i].SetTheDrawInfo();
            }

        /// <summary>
        /// m_sFile is assigned before Init, because Init's loadPositioning derives the .met path
        /// from it. On failure, m_sFile and the placement are left untouched.
        /// </summary>
        public bool load(String fn)
        {
            Alvetro.Common.ESerializer.ESerializer ser = new ESerializer(fn);
            if (ser.Load(this, "E3D", this))
            {
                m_sFile = fn;
                Init();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only the node, mesh and material lists are written, and m_sFile is updated only on
        /// success. The placement is saved separately through SavePositioning.
        /// </summary>
        public bool save(String fn)
        {
            Alvetro.Common.ESerializer.ESerializer ser = new ESerializer(fn);
            ser.m_bNotifyProblems = true;
            if (ser.Save(this, "E3D"))
            {
                m_sFile = fn;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only the three lists go into the E3D file; the placement is not stored here.
        /// </summary>
        public void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            ser.SerializeList<GNode>(ref m_vRoots, "NODES");
            ser.SerializeList<GMesh>(ref m_vMeshes, "MESHES");
            ser.SerializeList<GMaterial>(ref m_vMaterials, "MATERIALS");
        }
        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }
        public string GetTypeName()
        {
            return null;
        }



        /// <summary>
        /// This mirrors the DrawGL transform chain with a Z flip, uniform scale, X/Y/Z rotations
        /// and pivot translation. The eight corners of the local box (24 doubles) are mapped into
        /// parent coordinates, and the world box becomes their axis-aligned bounds. If the local
        /// box is invalid, the world box stays reset, and dominantNormals is not applied here.
        /// </summary>
        public void UpdateWorldBox()
        {
            ECoordSystem3D cs = new ECoordSystem3D();
            cs.Scale(1, 1, -1);
            double dScale = m_Positioning.m_dScale;
            cs.Scale(dScale,dScale,dScale);

            cs.Rotate(m_Positioning.m_dAngleX, cs.X);
            cs.Rotate(m_Positioning.m_dAngleY, cs.Y);
            cs.Rotate(m_Positioning.m_dAngleZ, cs.Z);

            double dPivotX = m_Positioning.m_dPivotX;
            double dPivotY = m_Positioning.m_dPivotY;
            double dPivotZ = m_Positioning.m_dPivotZ;
            cs.Translate(-dPivotX, -dPivotY, -dPivotZ);

            m_WorldBox.Reset();

            if (m_LocalHierarchyBox.IsValid)
            {
                double[] pts_c = new double[24];
                m_LocalHierarchyBox.GetCorners(pts_c);
                double[] pts_p = new double[24];
                cs.TransformC2P(pts_c, pts_p);

                m_WorldBox.Add(pts_p);
            }
        }

        /// <summary>
        /// This maps a stored type name to an empty instance for the serializer to fill, and
        /// returns null for unknown names.
        /// </summary>
        public ESerializable CreateSerializable(string sTypeName, string guid)
        {
            if (sTypeName == GNode.s_GetTypeName()) return new GNode();
            if (sTypeName == GMesh.s_GetTypeName()) return new GMesh(null, null, null, null, null, null);
            if (sTypeName == GMaterial.s_GetTypeName()) return new GMaterial();
            if (sTypeName == GMesh.MaterialGroup.s_GetTypeName()) return new GMesh.MaterialGroup();

            return null;
        }
        /// <summary>
        /// This is a linear search that returns the first material whose name matches, or null.
        /// </summary>
        internal GMaterial getMaterial(string sMaterialName)
        {
            foreach (GMaterial mat in m_vMaterials)
            {
                if (mat.m_sName == sMaterialName) return mat;
            }
            return null;
        }

        /// <summary>
        /// A null or empty name returns null. Otherwise the dictionary is tried first, followed by
        /// a linear scan of m_vMeshes by Name.
        /// </summary>
        internal GMesh getMesh(string m_sMeshName)
        {
            if (String.IsNullOrEmpty(m_sMeshName)) return null;
            GMesh m = null;

            if (m_vMeshesDic.TryGetValue(m_sMeshName, out m))
            {
                return m;
            }

            // try the old way
            foreach (GMesh mesh in m_vMeshes)
            {
                if (mesh.Name == m_sMeshName) return mesh;
            }
            return null;
        }

        /// <summary>
        /// This returns null when there is no material list. Otherwise every material appends its
        /// texture names to one shared list.
        /// </summary>
        public List<string> getTextures()
        {
            if(m_vMaterials==null) return null;
            List<string> used_files = new List<string>();
            foreach(GMaterial m in m_vMaterials)
            {
                m.getTextures(used_files);
            }
            return used_files;
        }

        /// <summary>
        /// The angles are shown in degrees in the grid, and m_dSmoothAngle and dominantNormals are
        /// serialized but not shown there.
        /// </summary>
        public class Positioning : ESerializable, SelroNor.dynamicGridContent.IPropertyHost
        {
            public double m_dAngleX;
            public double m_dAngleY;
            public double m_dAngleZ;
            public double m_dPivotX;
            public double m_dPivotY;
            public double m_dPivotZ;
            public double m_dScale;
            public double m_dSmoothAngle;
            public ECoordSystem3D dominantNormals = new ECoordSystem3D();

            public void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
            {
                dgc.addCategory("Meta Data (.met)");
                dgc.addDouble("Angle X", "m_dAngleX", "deg", 1.0, "");
                dgc.addDouble("Angle Y", "m_dAngleY", "deg", 1.0, "");
                dgc.addDouble("Angle Z", "m_dAngleZ", "deg", 1.0, "");

                dgc.addDouble("Pivot X", "m_dPivotX", "", 1.0, "");
                dgc.addDouble("Pivot Y", "m_dPivotY", "", 1.0, "");
                dgc.addDouble("Pivot Z", "m_dPivotZ", "", 1.0, "");

                dgc.addDouble("Scale", "m_dScale", "", 1.0, "");
            }

            public void Serialize(ESerializer ser)
            {
                ser.SerializeDouble(ref m_dAngleX, "AngleX");
                ser.SerializeDouble(ref m_dAngleY, "AngleY");
                ser.SerializeDouble(ref m_dAngleZ, "AngleZ");
                ser.SerializeDouble(ref m_dPivotX, "PivotX");
                ser.SerializeDouble(ref m_dPivotY, "PivotY");
                ser.SerializeDouble(ref m_dPivotZ, "PivotZ");
                // Scale is the only double passed a fallback value, namely 1.
                ser.SerializeDouble(ref m_dScale, "Scale", 1);
                ser.SerializeDouble(ref m_dSmoothAngle, "SmoothAngle");

                // The three basis axes travel as strings. They are written with ToString(10) on
                // save, and on load they are parsed with FromString, falling back to the unit X, Y
                // and Z axes, so a file without these keys yields the identity basis.
                string sNormalX = null, sNormalY = null, sNormalZ = null;

                if (ser.IsSaving())
                {
                    sNormalX = dominantNormals.X.ToString(10);
                    sNormalY = dominantNormals.Y.ToString(10);
                    sNormalZ = dominantNormals.Z.ToString(10);
                }

                ser.SerializeString(ref sNormalX, "DominantNormalX", null);
                ser.SerializeString(ref sNormalY, "DominantNormalY", null);
                ser.SerializeString(ref sNormalZ, "DominantNormalZ", null);

                if (ser.IsLoading())
                {
                    
                    dominantNormals.X = EVector3D.FromString(sNormalX, new EVector3D(1, 0, 0));
                    dominantNormals.Y = EVector3D.FromString(sNormalY, new EVector3D(0, 1, 0));
                    dominantNormals.Z = EVector3D.FromString(sNormalZ, new EVector3D(0, 0, 1));
                }
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName() { return null; }
        }



        /// <summary>
        /// MetaFile wraps a single Positioning under the "Meta3ds" tag and is the format of the
        /// .met side file.
        /// </summary>
        class MetaFile : ESerializable
        {
            public Positioning m_Positioning = new Positioning();
            public void load(String fn)
            {
                ESerializer ser = new ESerializer(fn);
                ser.Load(this,"Meta3ds");
            }
            public bool save(String fn)
            {
                ESerializer ser = new ESerializer(fn); 
                return ser.Save(this,"Meta3ds");
            }

            public void Serialize(ESerializer ser)
            {
                ser.SerializeSerializable(m_Positioning, "Positioning");
            }
            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }
            public string GetTypeName()
            {
                return null;
            }
        }



        /// <summary>
        /// DrawGL reads selected from the ViewSettings passed to it but reads light from the
        /// object's own m_vs.
        /// </summary>
        public class ViewSettings
        {
            public bool selected = false;
            public bool light = true;
        }
    }
}

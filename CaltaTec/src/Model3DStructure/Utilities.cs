/*
 * Geometry helpers for loaded meshes that work on flat arrays where every three numbers are one
 * point or one triangle. TriangulateFaces turns a polygon's vertex indices into triangles,
 * projecting larger polygons onto their own plane first. SplitMeshAccordingToMaterials builds a
 * compact mesh from the faces a material applies to, and FillTheLists renumbers the vertices it
 * copies. CalculateNormals produces smoothed per-vertex normals from points and triangle indices.
 * MetaFile saves and loads an E3DModelTreeHandler's positioning through ESerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.ESerializer;
using System.Windows.Forms;
using System.IO;


namespace CaltaTec.Model3DStructure
{
    public static class Utilities
    {
        #region TRIANGULATION

        /// <summary>
        /// Fewer than three indices give an empty list. Three or four are split as a fan from the
        /// first corner, so [7,8,9,10] gives [7,8,9] and [9,10,7]. Longer polygons are triangulated
        /// in 2D and mapped back to the original indices.
        /// </summary>
        public static List<uint[]> TriangulateFaces(List<uint> indices, List<double[]> vertices)
        {
            List<uint[]> triangles = new List<uint[]>();
            if (indices.Count >= 3 && indices.Count < 5)
            {
                triangles.Add(new uint[3] { indices[0], indices[1], indices[2] });
                if (indices.Count > 3)
                    triangles.Add(new uint[3] { indices[2], indices[3], indices[0] });
            }
            else if (indices.Count > 4) // only when having more than 4 elements we need triangulation
            {
                List<EVector3D> vvertices = new List<EVector3D>();

                foreach (uint idx in indices)
                {
                    int realIdx = (int)idx;
                    vvertices.Add(new EVector3D(vertices[realIdx]));
                }

                #region ACTUALLY USED TRIANGULATION

                // The plane passes through the first vertex and uses the polygon's average normal,
                // so a slightly non-planar face still gets a usable 2D shape.
                EVector3D normal = Geometry.PolygonAvrgNormal(vvertices);
                EPlaneCoordinateSystem planeCs = new EPlaneCoordinateSystem(vvertices[0], normal);

                List<EVector3D> vvertices2 = new List<EVector3D>();
                for (int ii = 0; ii < vvertices.Count; ++ii)
                {
                    EVector2D verRel = planeCs.to2D(vvertices[ii]);
                    //To increase the precission of the calculations we keep more than 3 decimals.
                    vvertices2.Add(new EVector3D(System.Math.Round(verRel.x * 10000), System.Math.Round(verRel.y * 10000), 0));
                }

                // The triangulator works on a list of polygons; this is a single outline with no
                // holes.
                List<List<EVector3D>> polygons = new List<List<EVector3D>>() { vvertices2 };
                List<Triangulator.tinTriangle> allTriangles = new Triangulator(polygons, null).GetTriangles();

                EPolygon2D workingPolygon = new EPolygon2D(vvertices2);
                foreach (Triangulator.tinTriangle triangle in allTriangles)
                {
                    // The code treats triangulator output as ten times its input coordinates.
                    // Dividing by 10 returns to the scale of workingPolygon, which holds the
                    // unscaled rounded points.
                    EVector2D p0 = new EVector2D(triangle.points[0].x / 10, triangle.points[0].y / 10);
                    EVector2D p1 = new EVector2D(triangle.points[1].x / 10, triangle.points[1].y / 10);
                    EVector2D p2 = new EVector2D(triangle.points[2].x / 10, triangle.points[2].y / 10);

                    // The centroid of each triangle is tested, and only triangles whose centroid
                    // lies inside the outline are kept.
                    EVector2D point = new EVector2D((p0 + p1 + p2) / 3);

                    if (workingPolygon.pointInside(point))
                    {
                        uint[] tri = new uint[3];
                        Triangulator.tinPoint[] triPoints = triangle.points;
                        for (int pp = 0; pp < triPoints.Length; ++pp)
                        {
                            EVector2D edge = new EVector2D(triPoints[pp].x, triPoints[pp].y);
                            for (int ii = 0; ii < vvertices2.Count; ++ii)
                            {
                                // Input points are scaled by 10 to match triangulator output.
                                // Because they were rounded to whole numbers, exact equality finds
                                // the vertex, and its position ii picks the original index.
                                EVector2D evector = new EVector2D(vvertices2[ii].x * 10, vvertices2[ii].y * 10);
                                if (edge.x == evector.x &&
                                    edge.y == evector.y)
                                {
                                    tri[pp] = indices[ii];
                                    break;
                                }
                            }
                        }

                        triangles.Add(tri);
                    }
                }
                #endregion
            }

            return triangles;
        }

        #endregion

        #region UNFOLDING VECTORS TO SIMPLER ARRAYS

        /// <summary>
        /// Flattens triples into one array: [[1,2,3],[4,5,6]] gives [1,2,3,4,5,6]. A null list
        /// gives an empty array. Each inner array needs at least three elements, and any beyond the
        /// third are ignored.
        /// </summary>
        public static T[] UnfoldVector3<T>(List<T[]> values)
        {
            if (values == null)
                return new T[0];

            T[] unf = new T[values.Count * 3];
            int counter = 0;
            for (int ii = 0; ii < values.Count; ++ii)
            {
                unf[counter++] = values[ii][0];
                unf[counter++] = values[ii][1];
                unf[counter++] = values[ii][2];
            }
            return unf;
        }

        /// <summary>
        /// Same as UnfoldVector3 but takes the first two elements of each pair.
        /// </summary>
        public static T[] UnfoldVector2<T>(List<T[]> values)
        {
            if (values == null)
                return new T[0];

            T[] unf = new T[values.Count * 2];
            int counter = 0;
            for (int ii = 0; ii < values.Count; ++ii)
            {
                unf[counter++] = values[ii][0];
                unf[counter++] = values[ii][1];
            }
            return unf;
        }

        #endregion

        #region BREAK A 3D OBJECT TO MORE THAN MATERIALS - BECAUSE "OpenTK" !!!!

        /// <summary>
        /// Takes the face numbers the mesh's material lists under the mesh name and copies only
        /// those triangles. Vertices are renumbered densely in order of first use, so the new mesh
        /// holds only the vertices it needs. The new name is the mesh name and material name joined
        /// by a colon.
        /// </summary>
        public static EMesh SplitMeshAccordingToMaterials(EMesh mesh)
        {
            List<uint> indxs = mesh.material.facesAppliedTo[mesh.name];
            uint[] newFs = new uint[indxs.Count * 3];
            List<double> newVs = new List<double>();
            List<float> newNs = new List<float>();
            List<float> newUVs = new List<float>();
            Dictionary<uint, uint> usedIdxs = new Dictionary<uint, uint>();

            uint dicStep = 0;
            int counter = 0;
            foreach (uint idx in indxs)
            {
                // Face idx owns the three consecutive entries of mesh.faces starting at idx * 3.
                uint f_Idx = mesh.faces[(int)idx * 3];
                newFs[counter++] = FillTheLists(mesh, newVs, newNs, newUVs, usedIdxs, ref dicStep, f_Idx);

                f_Idx = mesh.faces[(int)idx * 3 + 1];
                newFs[counter++] = FillTheLists(mesh, newVs, newNs, newUVs, usedIdxs, ref dicStep, f_Idx);

                f_Idx = mesh.faces[(int)idx * 3 + 2];
                newFs[counter++] = FillTheLists(mesh, newVs, newNs, newUVs, usedIdxs, ref dicStep, f_Idx);
            }

            return new EMesh(mesh.name + ":" + mesh.material.Name, newVs.ToArray(), newNs.ToArray(), newUVs.ToArray(), newFs, null, null, mesh.material, null);
        }

        /// <summary>
        /// Returns the new index for old vertex f_Idx, adding it on first use. For example, if the
        /// first face has corners (10,4,7), they become 0, 1 and 2, and a later corner 4 maps back
        /// to 1 without copying again.
        /// </summary>
        private static uint FillTheLists(EMesh mesh,
                                         List<double> nVertices, List<float> nNormals, List<float> nUVs,
                                         Dictionary<uint, uint> usedIdxs, ref uint dicStep, uint f_Idx)
        {
            if (usedIdxs.Keys.Contains(f_Idx))
                return usedIdxs[f_Idx];
            else
            {
                // dicStep is post-incremented, so the new vertex gets the current count and the
                // next one gets the following number.
                usedIdxs.Add(f_Idx, dicStep++);

                nVertices.Add(mesh.GetVertexValue(f_Idx * 3));
                nVertices.Add(mesh.GetVertexValue(f_Idx * 3 + 1));
                nVertices.Add(mesh.GetVertexValue(f_Idx * 3 + 2));

                nNormals.Add(mesh.normals[(int)f_Idx * 3]);
                nNormals.Add(mesh.normals[(int)f_Idx * 3 + 1]);
                nNormals.Add(mesh.normals[(int)f_Idx * 3 + 2]);

                // UV values are read with a stride of three per vertex, the same as positions and
                // normals.
                nUVs.Add(mesh.uvs[(int)f_Idx * 3]);
                nUVs.Add(mesh.uvs[(int)f_Idx * 3 + 1]);
                nUVs.Add(mesh.uvs[(int)f_Idx * 3 + 2]);

                return usedIdxs[f_Idx];
            }
        }

        #endregion


        #region HELPER METHODS TO CALCULATE NORMALS

        /// <summary>
        /// Returns normals with the same length as points, left at zero where no face reaches a
        /// vertex and fully zero when either input is null. It works in three passes: one normal
        /// per face, a smoothed normal per face corner, then an average per vertex.
        /// </summary>
        public static float[] CalculateNormals(double[] points, uint[] faces)
        {
            float[] normals = new float[points != null ? points.Length : 0];
            if (points != null && faces != null)
            {
                int pointsCount = points.Length / 3;
                int faceCount = faces.Length / 3; // --->    every face has 3 indecies which form a triangle

                float[] triNormal = new float[faceCount * 9];

                EVector3D[] faceNormals = new EVector3D[faceCount];
                List<uint>[] usedFaces = new List<uint>[pointsCount];
                for (int ii = 0; ii < pointsCount; ++ii)
                    usedFaces[ii] = new List<uint>();

                EVector3D a = new EVector3D(), b = new EVector3D(), c = new EVector3D();
                for (uint ii = 0; ii < faceCount; ++ii)
                {
                    uint f0 = faces[ii * 3];
                    uint f1 = faces[ii * 3 + 1];
                    uint f2 = faces[ii * 3 + 2];

                    // Faces that reference a point beyond the array are skipped; their normal
                    // stays null and they are not added to any vertex's face list.
                    if (f0 < pointsCount && f1 < pointsCount && f2 < pointsCount)
                    {
                        usedFaces[f0].Add(ii);
                        usedFaces[f1].Add(ii);
                        usedFaces[f2].Add(ii);

                        a.set(points[f0 * 3], points[f0 * 3 + 1], points[f0 * 3 + 2]);
                        b.set(points[f1 * 3], points[f1 * 3 + 1], points[f1 * 3 + 2]);
                        c.set(points[f2 * 3], points[f2 * 3 + 1], points[f2 * 3 + 2]);

                        // The cross product of the two edges from corner a follows the winding
                        // order f0, f1, f2.
                        EVector3D bSaldera = b - a;
                        EVector3D cSalder = c - a;
                        faceNormals[ii] = bSaldera.cross(cSalder).normalize();
                    }
                }

                for (int ii = 0; ii < faceCount; ++ii)
                {
                    EVector3D FN = faceNormals[ii];
                    if ((object)FN == null)
                        continue;

                    for (int jj = 0; jj < 3; ++jj)
                    {
                        uint index = faces[ii * 3 + jj];
                        List<uint> connectedFaces = usedFaces[index];
                        EVector3D nv = new EVector3D(FN);
                        foreach (int face in connectedFaces)
                        {
                            // Neighbouring faces are added only when their angle to this face is
                            // above 0.01 and below 30, in the units Angle returns. Faces at nearly
                            // the same angle, including this face, are not added twice, and
                            // sharply angled faces keep the edge hard.
                            double angle = FN.Angle(faceNormals[face]);
                            if (angle > 0.01 && angle < 30)
                                nv += faceNormals[face];
                        }

                        // The summed vector is rescaled to length 1 before it is stored.
                        nv.normalize(1);
                        triNormal[ii * 9 + jj * 3] = (float)nv.x;
                        triNormal[ii * 9 + jj * 3 + 1] = (float)nv.y;
                        triNormal[ii * 9 + jj * 3 + 2] = (float)nv.z;
                    }
                }

                /// document the smoothed normals in the original normals list!
                Dictionary<int, List<float>> normalGroup = new Dictionary<int, List<float>>();
                // Entry ii of faces is corner ii, whose normal starts at triNormal[ii * 3], so
                // corner normals are grouped by the vertex they belong to.
                for (int ii = 0; ii < faces.Length; ++ii)
                {
                    int idx = (int)faces[ii];
                    if (!normalGroup.Keys.Contains(idx))
                        normalGroup.Add(idx, new List<float>());
                    normalGroup[idx].Add(triNormal[ii * 3]);
                    normalGroup[idx].Add(triNormal[ii * 3 + 1]);
                    normalGroup[idx].Add(triNormal[ii * 3 + 2]);
                }
                foreach (int gKey in normalGroup.Keys)
                {
                    // The group is averaged without renormalizing. For example, (0,0,1) and
                    // (0,1,0) give (0,0.5,0.5), which has a length below 1.
                    if (gKey * 3 < normals.Length && gKey * 3 + 1 < normals.Length && gKey * 3 + 2 < normals.Length)
                    {
                        List<float> group = normalGroup[gKey];
                        float sx = 0, sy = 0, sz = 0;
                        for (int ii = 0; ii < group.Count; ii += 3)
                        {
                            sx += group[ii];
                            sy += group[ii + 1];
                            sz += group[ii + 2];
                        }
                        int counter = group.Count / 3;
                        sx /= counter;
                        sy /= counter;
                        sz /= counter;
                        normals[gKey * 3] = sx;
                        normals[gKey * 3 + 1] = sy;
                        normals[gKey * 3 + 2] = sz;
                    }
                }
            }
            return normals;
        }

        #endregion


        #region META DATA

        /// <summary>
        /// The material name string defined for use as a default.
        /// </summary>
        public static readonly string defaultMaterial = "alvetro_default";

        #region "MetaFile"

        /// <summary>
        /// Persists the tree handler's positioning in a file whose root name is "Meta3ds", stored
        /// under the key "Positioning".
        /// </summary>
        public class MetaFile : ESerializable
        {
            public E3DModelTreeHandler treeHandler;

            public MetaFile(E3DModelTreeHandler treeHandler)
            {
                this.treeHandler = treeHandler;
            }

            /// <summary>
            /// A missing file is ignored, and the tree handler keeps its current state.
            /// </summary>
            public void load(string fn)
            {
                if (!File.Exists(fn))
                    return;

                ESerializer ser = new ESerializer(fn);
                ser.Load(this, "Meta3ds", null);
            }

            /// <summary>
            /// Creates the target directory first when the path names one that does not exist.
            /// Returns the serializer's own success flag.
            /// </summary>
            public bool save(string fn)
            {
                string dir = Path.GetDirectoryName(fn);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                ESerializer ser = new ESerializer(fn);
                return ser.Save(this, "Meta3ds");
            }

            public void Serialize(ESerializer ser)
            {
                ser.SerializeSerializable(treeHandler, "Positioning", null);
            }

            public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
            {
            }

            public string GetTypeName()
            {
                return null;
            }
        }

        #endregion

        #endregion
    }
}

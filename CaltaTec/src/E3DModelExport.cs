/*
 * Writes triangle meshes as Wavefront OBJ text, optionally with an MTL material file, and writes a
 * single-quad OBJ/MTL pair that shows a photo as a texture. ConnectCylinderFaces appends vertices
 * and triangle indices for a tube made of rings. ExportOBJ writes such per-mesh lists and treats
 * any one-element face entry as a switch to a material it named in the MTL file.
 */
using System.Collections.Generic;
using System.IO;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace CaltaTec
{
    public class E3DModelExport
    {
        /// <summary>
        /// Appends each entry's vertices with axes swapped to (x, -z, -y) and joins consecutive
        /// rings of segments vertices with two triangles per quad. count numbers joins across all
        /// entries, so one entry's last ring also joins the next entry's first ring and only the
        /// final ring stays open. vertAmount is added to every index.
        /// </summary>
        public static void ConnectCylinderFaces(List<List<EVector3D>> ringPoints, List<double[]> vertices, List<int[]> faces, List<double[]> colors, List<int> pointsPerLine, ushort segments, int vertAmount)
        {
            int count = 0;
            for (int i = 0; i < ringPoints.Count; i++)
            {
                foreach (EVector3D vertex in ringPoints[i])
                {
                    vertices.Add(new[] { vertex[0], -vertex[2], -vertex[1] });
                }

                if (colors.Count > 0)
                {
                    // This marker makes ExportOBJ emit usemtl with colour index i for the faces
                    // that follow.
                    faces.Add(new[] { i });
                }

                for (int j = 0; j < pointsPerLine[i]; j++)
                {
                    if (i == ringPoints.Count - 1 && j == pointsPerLine[i] - 1)
                    {
                        break;
                    }

                    for (int k = 0; k < segments; k++)
                    {
                        // With segments 4, count 0 and vertAmount 0, k 0 gives (0,4,1) and
                        // (4,5,1), while the last k, 3, wraps to the ring's first vertex: (3,7,0)
                        // and (7,4,0).
                        if (k != segments - 1)
                        {
                            faces.Add(new int[] { count * segments + k + vertAmount, count * segments + segments + k + vertAmount, count * segments + 1 + k + vertAmount });
                            faces.Add(new int[] { count * segments + segments + k + vertAmount, count * segments + segments + 1 + k + vertAmount, count * segments + 1 + k + vertAmount });
                        }
                        else
                        {
                            faces.Add(new int[] { count * segments + k + vertAmount, count * segments + segments + k + vertAmount, count * segments + vertAmount });
                            faces.Add(new int[] { count * segments + segments + k + vertAmount, count * segments + segments + vertAmount, count * segments + vertAmount });
                        }
                    }

                    count++;
                }
            }
        }

        public static void ExportOBJ(List<string> meshesNames,
                                     List<List<double[]>> vertices,
                                     List<List<int[]>> faces,
                                     string fn = null,
                                     List<List<double[]>> colors = null                                    
                                    )
        {
            // Cancelling the save dialog leaves fn null and ends the export with no file written,
            // before the mesh lists are checked.
            if (fn == null)
            {
                fn = EFile.saveFileDialog("(*.obj)|*.obj", null, null);
            }

            if (fn == null)
            {
                return;
            }

            if (vertices == null || faces == null)
            {
                return;
            }

            using (FileStream fs = File.Create(fn))
            {
                FileInfo objFile = new FileInfo(fn);

                EFileWriter ew = new EFileWriter(fs, ' ');

                ew.WriteOneLineWithTheseElements(new object[] { "# Wavefront OBJ file was created by ALVETRO a/s" });
                ew.WriteOneLineWithTheseElements(new object[] { "# https://www.alvetro.example/" });
                ew.WriteEmptyLine();

                // The material file gets the OBJ's base name and directory, so mtllib can name it
                // without a path.
                if (colors != null)
                {
                    string fileName = Path.GetFileNameWithoutExtension(fn);

                    ew.WriteOneLineWithTheseElements(new object[] { "mtllib", fileName + ".mtl" });
                    ew.WriteEmptyLine();

                    using (FileStream fs2 = File.Create(objFile.Directory.FullName + "\\" + fileName + ".mtl"))
                    {
                        EFileWriter ew2 = new EFileWriter(fs2, ' ');

                        ew2.WriteOneLineWithTheseElements(new object[] { "# Wavefront MTL file was created by ALVETRO a/s" });
                        ew2.WriteOneLineWithTheseElements(new object[] { "# https://www.alvetro.example/" });
                        ew2.WriteEmptyLine();

                        // Ambient is a quarter and diffuse half of each colour, specular zero:
                        // colour (1, 0.8, 0) gives Ka 0.25 0.2 0 and Kd 0.5 0.4 0.
                        for (int i = 0; i < colors.Count; i++)
                        {
                            for (int j = 0; j < colors[i].Count; j++)
                            {
                                double[] color = colors[i][j];

                                // The mesh and colour indices are joined with an underscore, so
                                // every mesh/colour pair gets its own name.
                                string materialID = i.ToString() + "_" + j.ToString();

                                ew2.WriteOneLineWithTheseElements(new object[] { "newmtl", "Material", materialID });
                                ew2.WriteOneLineWithTheseElements(new object[] { "Ka", color[0] * 0.25, color[1] * 0.25, color[2] * 0.25 });
                                ew2.WriteOneLineWithTheseElements(new object[] { "Kd", color[0] * 0.5, color[1] * 0.5, color[2] * 0.5 });
                                ew2.WriteOneLineWithTheseElements(new object[] { "Ks", 0, 0, 0 });
                                ew2.WriteEmptyLine();
                            }
                        }

                        ew2.Dispose();
                    }
                }

                // meshesNames and faces are indexed alongside vertices, so each needs at least as
                // many entries; meshes with null vertices or faces are skipped.
                for (int i = 0; i < vertices.Count; i++)
                {
                    if (vertices[i] != null && faces[i] != null)
                    {
                        if (meshesNames[i] != "")
                        {
                            ew.WriteOneLineWithTheseElements(new object[] { "g", meshesNames[i] });
                        }
                        else
                        {
                            ew.WriteOneLineWithTheseElements(new object[] { "g", "Mesh", i });
                        }
                        ew.WriteEmptyLine();

                        foreach (double[] item in vertices[i])
                        {
                            ew.WriteOneLineWithTheseElements(new object[] { "v", item[0], item[1], item[2] });
                        }

                        ew.WriteEmptyLine();

                        // Triangles are written from their first three indices plus one, because
                        // OBJ counts from 1. That count runs over the whole file, so faces of
                        // later meshes must already include earlier meshes' vertex counts.
                        foreach (int[] item in faces[i])
                        {
                            if (item.Length == 1)
                            {
                                string materialID = i.ToString() + "_" + item[0].ToString();
                                ew.WriteOneLineWithTheseElements(new object[] { "usemtl", "Material", materialID });
                            }
                            else
                            {
                                ew.WriteOneLineWithTheseElements(new object[] { "f", item[0] + 1, item[1] + 1, item[2] + 1 });
                            }
                        }

                        ew.WriteEmptyLine();
                    }
                }

                ew.Dispose();
            }
        }

        /// <summary>
        /// Writes name.obj and name.mtl beside the photo: a 100 by 100 square in the z=0 plane from
        /// (0,0) to (100,-100), split on the diagonal from vertex 1 to vertex 4. Texture v=1 lies
        /// along y=0 and v=0 along y=-100.
        /// </summary>
        public static void CreateTexturedPlaneOBJ(string photoPath)
        {
            FileInfo photoFile = new FileInfo(photoPath);
            string fileName = Path.GetFileNameWithoutExtension(photoFile.Name);
            string extension = Path.GetExtension(photoPath);
            string objPath = photoFile.Directory?.ToString() + "\\" + fileName + ".obj";
            string mtlPath = photoFile.Directory?.ToString() + "\\" + fileName + ".mtl";

            using (FileStream fs = File.Create(objPath))
            {
                EFileWriter ew = new EFileWriter(fs, ' ');

                ew.WriteOneLineWithTheseElements(new object[] { "# Wavefront OBJ file was created by ALVETRO a/s" });
                ew.WriteOneLineWithTheseElements(new object[] { "# https://www.alvetro.example/" });
                ew.WriteEmptyLine();

                ew.WriteOneLineWithTheseElements(new object[] { "mtllib ", fileName + ".mtl" });
                ew.WriteEmptyLine();

                ew.WriteOneLineWithTheseElements(new object[] { "v", 0, 0, 0 });
                ew.WriteOneLineWithTheseElements(new object[] { "v", 100, 0, 0 });
                ew.WriteOneLineWithTheseElements(new object[] { "v", 0, -100, 0 });
                ew.WriteOneLineWithTheseElements(new object[] { "v", 100, -100, 0 });
                ew.WriteEmptyLine();

                ew.WriteOneLineWithTheseElements(new object[] { "vt", 0, 1 });
                ew.WriteOneLineWithTheseElements(new object[] { "vt", 1, 1 });
                ew.WriteOneLineWithTheseElements(new object[] { "vt", 0, 0 });
                ew.WriteOneLineWithTheseElements(new object[] { "vt", 1, 0 });
                ew.WriteEmptyLine();

                ew.WriteOneLineWithTheseElements(new object[] { "usemtl Photo" });
                // Vertex and texture indices match one to one.
                ew.WriteOneLineWithTheseElements(new object[] { "f", "1/1", "2/2", "4/4" });
                ew.WriteOneLineWithTheseElements(new object[] { "f", "4/4", "3/3", "1/1" });

                ew.Dispose();
            }

            using (FileStream fs = File.Create(mtlPath))
            {
                EFileWriter ew = new EFileWriter(fs, ' ');

                ew.WriteOneLineWithTheseElements(new object[] { "# Wavefront MTL file was created by ALVETRO a/s" });
                ew.WriteOneLineWithTheseElements(new object[] { "# https://www.alvetro.example/" });
                ew.WriteEmptyLine();

                ew.WriteOneLineWithTheseElements(new object[] { "newmtl Photo" });
                // Only the photo's file name is written, which matches because both files are
                // placed in the photo's directory.
                ew.WriteOneLineWithTheseElements(new object[] { "map_Kd", fileName + extension});

                ew.Dispose();
            }
        }

        /// <summary>
        /// Per-mesh lists of the same types as ExportOBJ's vertices, faces, colors and meshesNames
        /// arguments.
        /// </summary>
        public List<List<double[]>> allVertices = new List<List<double[]>>();
        public List<List<int[]>> allFaces = new List<List<int[]>>();
        public List<List<double[]>> allColors = new List<List<double[]>>();
        public List<string> allNames = new List<string>();
    }
}

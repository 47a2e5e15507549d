/*
 * Reads a Wavefront OBJ text file in one forward pass and builds a ParsedInfo holding a node tree
 * of meshes, the materials loaded from a companion .mtl file, and error messages about missing
 * material and texture files. ParseFile drives a read loop over the file. The block readers
 * StoreVertices, StoreUVs, StoreNormals and StoreFaces each consume a run of similar lines and
 * hand back the first line they did not use, together with its two-character category, so the loop
 * can process that line without reading again. Each face block closes one mesh, built from the
 * vertices, texture coordinates and normals collected since the previous mesh, and the per-mesh
 * lists are then cleared. Running sums turn the file-wide OBJ indices into indices local to each
 * mesh. Vertex and normal coordinates get a y/z swap, unless an embedded matrix block supplies a
 * transformation instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using Alvetro.Common.MGeometry;
using CaltaTec.Model3DStructure;




namespace CaltaTec
{
    /// <summary>
    /// Has no fields. All parsing state lives in ParseFile's locals and reaches the helpers as
    /// parameters, many of them by ref, so one instance can parse several files.
    /// </summary>
    public class EObjFile : IModel3DParser
    {
        #region IModelParser implementation
        /// <summary>
        /// Builds meshes only when a face block ends. Vertex, texture and normal lines only fill
        /// the buffers that the next face block consumes. The returned structure's errors list
        /// collects material and texture problems, and parsing continues after them.
        /// </summary>
        public ParsedInfo ParseFile(string filePath)
        {
            ParsedInfo returnStruct = new ParsedInfo();

            // Numbers the generated names for vertex blocks that have no preceding g line: the
            // first becomes "WithoutName 0", the next "WithoutName 1", and so on.
            int withoutNameIdx = 0;
            // Sixteen entries, filled row after row by SaveTransformInfo from a #EIVAt block. The
            // entries stay zero when no such block appears.
            double[] transfoMatrix = new double[16];
                        
            // Holds the line under inspection. After a block reader returns, it already holds the
            // next unprocessed line.
            string currentString = null;
            // Two-character tag of the line held in currentString. The tags "v ", "vt", "vn", "f
            // ", "us" and "g " tell the loop to reuse that line instead of reading a new one.
            string currentCategory = null;
            // Selects between applying the embedded matrix and the plain y/z swap in
            // ApplyTransformation.
            bool hasTransformInfo = false;

            // Set by a g line and cleared when a vertex block starts. A later vertex block with no
            // g line in front of it therefore gets a generated name.
            bool foundName = false;
            // Only ever set to true in this method. After the first usemtl, every later face block
            // looks up the most recent material name.
            bool foundMatName = false;
            // Set once a pivot line follows a g line. From then on, new meshes become children of
            // the last node in allNodes.
            bool foundParenting = false;

            string meshName = "";
            string matName = "";
            // Pivot read after a g line. While parenting is active it is subtracted from every
            // vertex.
            EVector3D pivotPos = new EVector3D(0, 0, 0);

            // Refers to the result's own list, so nodes added here go straight into the returned
            // structure.
            List<ENode> allNodes = returnStruct.allNodes;
            // Per-mesh buffers. They are filled by the block readers and emptied by ClearUpArrays
            // after each mesh is built.
            List<double[]> vertices = new List<double[]>();
            List<float[]> uvs = new List<float[]>();
            List<float[]> normals = new List<float[]>();
            List<uint[]> faces = new List<uint[]>();
            List<int[]> normalFaces = new List<int[]>();
            List<int[]> uvFaces = new List<int[]>();
            List<int> matIdxs = new List<int>();


            // Sums to account for when vertices, normals and uv indices are different
            uint verticesSum = 0;
            // OBJ indices count from 1 across the whole file, while each mesh stores its data from
            // 0. These sums count what earlier meshes used. For example, if the first mesh had 8
            // vertices, a later "f 9 10 11" becomes local indices 0, 1, 2.
            int uvsSum = 0;
            int normalsSum = 0;

            // The reader is shared with every helper that takes sr. Each of them advances this one
            // stream.
            using (StreamReader sr = new StreamReader(filePath))
            {

                // Ends only when a read returns null at the end of the file.
                while (true)
                {
                    // Reads a fresh line only when the held line is not one of the categories that
                    // a block reader or the usemtl branch left pending. Any other category,
                    // including the empty one, causes a new read.
                    if(currentCategory != "v " && currentCategory != "vt" && currentCategory != "vn" && currentCategory != "f " && currentCategory != "us" && currentCategory != "g ")
                        currentString = sr.ReadLine();
                    
                    // A null line means the file has ended.
                    if (currentString == null) break;

                    currentString = currentString.Trim();
                    
                    if (string.IsNullOrWhiteSpace(currentString))
                        continue;


                    // Dropping lines shorter than three characters keeps the character checks
                    // below, which reach up to index 2, within range.
                    if (currentString.Length < 3)
                        continue;



                    // Comment lines are skipped, except those carrying the #EIVAt transformation
                    // marker.
                    if (currentString[0] == '#')
                        if (!currentString.Contains("#EIVAt"))
                            continue;


                    #region ALVETRO model transformation info, if existant
                    // The marker line itself is the first matrix row. Afterwards currentString
                    // holds the line that follows the matrix, and the checks below test that line
                    // in the same pass.
                    if (currentString.Contains("#EIVAt")) 
                    {
                        hasTransformInfo = true;
                        // Reads four rows into transfoMatrix and leaves the reader past them.
                        SaveTransformInfo(sr, ref currentString, transfoMatrix);
                    }
                    #endregion


                    #region mtllib
                    // Loads the referenced .mtl file into allMaterials before any usemtl lookup
                    // needs it.
                    if (currentString.Contains("mtllib"))
                    {
                        CheckMaterialExistence(currentString, filePath, returnStruct.allMaterials, returnStruct.errors);
                    }
                    #endregion

                    #region g
                    // A group line names the next mesh and may be followed by a pivot line.
                    if (currentString[0] == 'g' && currentString[1] == ' ') //g
                    {
                        foundName = true; // found name from .obj so do not need to increment withoutExist counter
                        // Because foundName is true here, the name is the text after "g ", with
                        // each word followed by a space.
                        meshName = FindMeshName(currentString, ref withoutNameIdx, foundName);

                        // Peeks at the next line for a pivot. If one is present, it adds a pivot
                        // node and turns parenting on.
                        CheckForMyOwnStructure(sr, ref pivotPos, ref meshName, ref foundParenting, allNodes);
                        // The empty category forces the loop to read the next line.
                        currentCategory = "";
                    }
                    #endregion

                    #region usemtl
                    else if (currentString.Contains("usemtl"))//usemtl
                    {
                        // Remembers the material name for the face block that follows.
                        foundMatName = true;
                        currentCategory = "us";
                        // GetName joins the words after "usemtl" with single spaces.
                        matName = GetName(currentString);

                        // Moves to the next non-blank line. Its first two characters become the
                        // category, so an f line directly after usemtl is handled next pass
                        // without another read.
                        MoveForward(sr, ref currentString);
                        // The category set here decides whether the loop reuses the line it just
                        // moved to.
                        currentCategory = ChangeCategory(currentString);
                    }
                    #endregion

                    #region v
                    else if (currentString[0] == 'v' && currentString[1] == ' ')
                    {
                        // Marks the held line as a vertex line.
                        currentCategory = "v ";
                        // A vertex block without a preceding g line receives a generated
                        // "WithoutName N" name.
                        meshName = !foundName ? FindMeshName(currentString, ref withoutNameIdx, foundName) : meshName;
                        // Clearing the flag makes the next vertex block generate a name unless
                        // another g line comes first.
                        foundName = false;

                        // Consumes all consecutive vertex lines and leaves the first other line in
                        // currentString with its category.
                        StoreVertices(sr, vertices, ref currentString, foundParenting, pivotPos, ref currentCategory);
                    }
                    #endregion

                    #region vt
                    else if (currentString[0] == 'v' && currentString[1] == 't' && currentString[2] == ' ')
                    {
                        // Marks the held line as a texture coordinate line.
                        currentCategory = "vt";
                        // Consumes consecutive vt lines into uvs.
                        StoreUVs(sr, uvs, ref currentString, ref currentCategory);
                    }
                    #endregion

                    #region vn
                    else if (currentString[0] == 'v' && currentString[1] == 'n' && currentString[2] == ' ')
                    {
                        // Marks the held line as a normal line.
                        currentCategory = "vn";
                        // Consumes consecutive vn lines into normals. Each is stored with y and z
                        // swapped.
                        StoreNormals(sr, normals, ref currentString, ref currentCategory);
                    }
                    #endregion

                    #region f
                    else if (currentString[0] == 'f')
                    {
                        // Only "f " starts a face block. Other lines beginning with f fall through
                        // without effect.
                        if (currentString[1] == ' ')
                        {
                            // Marks the held line as a face line.
                            currentCategory = "f ";
                            // Stays null when no usemtl was seen or when the name matches no
                            // loaded material. Triangles are then not recorded under any material.
                            EMaterial mat = null;
                            if (foundMatName)
                            {
                                // Finds the first material with this exact name. Duplicate names
                                // were renamed when the .mtl was read.
                                mat = returnStruct.allMaterials.FirstOrDefault(x => x.Name == matName);
                                if (mat != null)
                                {
                                    // Creates this mesh's triangle list in the material before
                                    // StoreFaces appends triangle numbers to it.
                                    if (!mat.facesAppliedTo.ContainsKey(meshName))
                                    {
                                        mat.facesAppliedTo.Add(meshName, new List<uint>());
                                    }

                                    // matIdxs keeps positions in allMaterials, each at most once,
                                    // in the order the materials are first used by this mesh.
                                    int idx = returnStruct.allMaterials.FindIndex(x=>x==mat);
                                    if(idx != -1)
                                    {
                                        if (!matIdxs.Exists(x => x == idx))
                                            matIdxs.Add(idx);
                                    }
                                }
                            }
                            // Parses the face lines, any usemtl switches between them, and
                            // ignorable lines. It returns this mesh's triangles and fills uvFaces
                            // and normalFaces alongside them.
                            faces = StoreFaces(sr, ref currentString, ref currentCategory, uvFaces, normalFaces, vertices, uvs.Count, normals.Count, verticesSum, normalsSum, uvsSum, mat, matIdxs, returnStruct.allMaterials, meshName);
                            // Resolves the collected positions into the materials used by this
                            // mesh.
                            List<EMaterial> materials = new List<EMaterial>(matIdxs.Count);
                            foreach (int idx in matIdxs)
                                materials.Add(returnStruct.allMaterials[idx]);

                            // With no material found, the mesh uses the first entry of
                            // allMaterials. A default material is added first if the list is
                            // empty.
                            if(materials.Count == 0)
                            {
                                if (returnStruct.allMaterials.Count == 0)
                                {
                                    returnStruct.allMaterials.Add(new EMaterial(Utilities.defaultMaterial));
                                }
                                materials.Add(returnStruct.allMaterials[0]);
                            }

                            // Runs after StoreFaces, so triangulation worked on the coordinates as
                            // read, already pivot-adjusted but not yet swapped or transformed.
                            ApplyTransformation(vertices, hasTransformInfo, transfoMatrix);

                            // Converts the per-item lists into the flat arrays that the EMesh
                            // constructor takes.
                            double[] verticesDoubleArr = Utilities.UnfoldVector3<double>(vertices);
                            float[] normalsFloatArr = Utilities.UnfoldVector3<float>(normals);
                            float[] uvsFloatArr = Utilities.UnfoldVector2<float>(uvs);
                            uint[] facesIntArr = Utilities.UnfoldVector3<uint>(faces);
                            int[] normalsIntArr = Utilities.UnfoldVector3<int>(normalFaces);
                            int[] uvsIntArr = Utilities.UnfoldVector3<int>(uvFaces);

                            // The mesh starts with the first material. The split below replaces it
                            // for each material.
                            EMesh mesh = new EMesh(meshName, verticesDoubleArr, normalsFloatArr, uvsFloatArr, facesIntArr, normalsIntArr, uvsIntArr, materials[0], null);
                            
                            // Several materials split the mesh into one child node per material
                            // under a group node that carries no mesh.
                            if (materials.Count > 1)
                            {
                                #region Creates own node structure according to split faces (based on materials applied)
                                int typeIdx = 0;
                                // While parenting is active, the last top-level node is the pivot
                                // node most recently added by CheckForMyOwnStructure, because
                                // parented meshes are added as children and not as top-level
                                // nodes.
                                int parentIdx = allNodes.Count - 1;
                                // Group node named after the mesh. Its mesh argument is null, and
                                // the split children hang under it.
                                ENode m = new ENode(mesh.name,
                                                              foundParenting ? allNodes[parentIdx] : null,
                                                              new float[3], new float[3], 0,
                                                              new float[3],
                                                              new float[3],
                                                              null,
                                                              null);

                                /// If the mesh gets splitted we always have to keep the originally created node at the 
                                /// bottom of hierarchy, otherwise the splitted children mesh will drag the hierarchical 
                                /// information contained in the sequence of matrices applied. If a model is not spliited
                                /// there is no need for the originally created node because the matrix transformation
                                /// should pass to the splitted mesh itself.  
                                if (foundParenting)
                                    allNodes[parentIdx].ChildrenNodes.Add(m);
                                else
                                    allNodes.Add(m);

                                // Runs once for each material this mesh used, in the order of
                                // matIdxs.
                                foreach(EMaterial material in materials)
                                {
                                    // The same mesh object is reused. Its material is switched
                                    // before each split call.
                                    mesh.material = material;
                                    // Returns the mesh produced for the material currently set on
                                    // mesh.
                                    EMesh mMesh = Utilities.SplitMeshAccordingToMaterials(mesh);

                                    // Children are named after the split mesh plus an index
                                    // suffix, for example "_0" and "_1" for two materials.
                                    ENode subMesh = new ENode(mMesh.name + string.Format("_{0}", typeIdx),
                                                                         foundParenting ? allNodes[parentIdx] : null,
                                                                         new float[3], new float[3], 0,
                                                                         new float[3], new float[3],
                                                                         mMesh,
                                                                         null);
                                    m.ChildrenNodes.Add(subMesh);
                                    typeIdx++;
                                }

                                #endregion
                            }
                            else
                            {
                                // A single material needs no group node, so the mesh node goes
                                // directly under the pivot node or at the top level.
                                ENode m = new ENode(meshName,                                                               
                                                    foundParenting ? allNodes[allNodes.Count - 1] : null,
                                                    new float[3], new float[3], 0,
                                                    new float[3],
                                                    new float[3],                                                    
                                                    mesh,
                                                    null);

                                if (foundParenting)
                                    allNodes[allNodes.Count - 1].ChildrenNodes.Add(m);
                                else
                                    allNodes.Add(m);
                            }

                            // Update sums of vertices, normals and uv indices
                            verticesSum += (uint)vertices.Count;
                            // Adds this mesh's counts so that later face indices can be made local
                            // to their own mesh.
                            uvsSum += uvs.Count;
                            normalsSum += normals.Count;
                                      
                            // Empties the per-mesh buffers, so the next mesh collects only its own
                            // vertices, texture coordinates, normals and material positions.
                            ClearUpArrays(vertices, uvs, normals, faces, normalFaces, uvFaces, matIdxs);
                        }
                    }
                    #endregion                   
                }
            }
            // Returns the nodes, materials and errors gathered during the pass.
            return returnStruct;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Resets every per-mesh buffer after a mesh has been built. It runs after the running sums
        /// are updated, because the sums use the counts of these lists.
        /// </summary>
        private void ClearUpArrays(List<double[]> vertices, List<float[]> uvs, List<float[]> normals, List<uint[]> faces, List<int[]> normals_Idx, List<int[]> uvs_Idx, List<int> matIdxs)
        {
            vertices.Clear();
            uvs.Clear();
            normals.Clear();
            faces.Clear();
            normals_Idx.Clear();
            uvs_Idx.Clear();
            matIdxs.Clear();
        }

        /// <summary>
        /// Decides whether a line is passed over without ending the current block. Lines starting
        /// with o, s or # always are. A g line always is for vertex, texture and normal blocks,
        /// while inside face blocks its treatment depends on what follows it.
        /// </summary>
        private bool Ignore(StreamReader sr, string line, bool careAboutg = false)
        {
            if (careAboutg)
            {
                if (line[0] == 'o' || line[0] == 's' || line[0] == '#')
                    return true;
                else if (line[0] == 'g')
                {
                    // Peek returns the first raw character of the next line without consuming it,
                    // or -1 at the end of the file.
                    int val = sr.Peek();
                    if(val != -1)
                    {
                        // 102 and 117 are the character codes of 'f' and 'u'. A g line followed
                        // directly by a face or usemtl line does not end the face block, so those
                        // faces join the current mesh.
                        if( (ushort)val == 102 || (ushort)val == 117)
                            return true;
                        // Any other following line lets the g line end the face block, so the main
                        // loop handles it as a new group.
                        return false;
                    }
                    // At the end of the file the g line is skipped. The next read then returns
                    // null and ends the block.
                    return true;
                }
                return false;
            }
            // Without careAboutg, a g line never ends a vertex, texture or normal block.
            if (line[0] == 'o' || line[0] == 'g' || 
                line[0] == 's' || line[0] == '#')
                return true;
            return false;
        }

        /// <summary>
        /// Advances to the next non-blank line and trims it. At the end of the file, line is set to
        /// null, which every caller uses as its stop signal.
        /// </summary>
        private void MoveForward(StreamReader sr, ref string line)
        {

            line = sr.ReadLine();
            if (line != null)
            {
                while (string.IsNullOrWhiteSpace(line))
                {
                    
                    line = sr.ReadLine();
                    if (line == null)
                        return;
                }
            }
            else return;
            line = line.Trim();
        }

        /// <summary>
        /// Returns the first two characters, for example "vt" for "vt 0.5 0.5", or an empty string
        /// for null or one-character lines.
        /// </summary>
        private string ChangeCategory(string line)
        {
            if (line != null && line.Length >= 2)
                return line[0].ToString() + line[1].ToString();
            return "";
        }

        /// <summary>
        /// Reads four rows of five space-separated words each. The first word of a row is skipped
        /// and the other four become one matrix row. Row i fills entries 4i to 4i+3.
        /// </summary>
        private  void SaveTransformInfo(StreamReader sr, ref string line, double[] transformationMatrix)
        {
            int k = 0;
            for (int i = 0; i < 4; i++)
            {
                string[] info = line.Split(' ');
                // A row with any other word count stops the read and leaves the remaining entries
                // as they were. Only single spaces separate the words here.
                if (info.Length != 5)
                    return;
                    
                // Parses with the invariant culture so that a period is always the decimal
                // separator.
                double x0 = double.Parse(info[1], NumberStyles.Float, CultureInfo.InvariantCulture);
                double y0 = double.Parse(info[2], NumberStyles.Float, CultureInfo.InvariantCulture);
                double z0 = double.Parse(info[3], NumberStyles.Float, CultureInfo.InvariantCulture);
                double w0 = double.Parse(info[4], NumberStyles.Float, CultureInfo.InvariantCulture);
                double[] transIJ = { x0, y0, z0, w0 };
                for (int j = 0; j < transIJ.Length; j++)
                {
                    transformationMatrix[k + j] = transIJ[j];
                }
                // Moves to the next row. After the fourth row, line holds the first line after the
                // matrix.
                MoveForward(sr, ref line);
                k += 4;
            }
        }

        /// <summary>
        /// Converts the current mesh's vertices in place before they are flattened into the mesh.
        /// </summary>
        private void ApplyTransformation(List<double[]> vertices, bool hasTransformInfo, double[] transformationMatrix)
        {
            for(int i = 0; i < vertices.Count; i++)
            {
                if (hasTransformInfo == false)
                {
                    // Without a matrix, y and z are swapped and the new y is negated: (1, 2, 3)
                    // becomes (1, -3, 2).
                    double y = vertices[i][1];
                    vertices[i][1] = -vertices[i][2];
                    vertices[i][2] = y;
                }
                else
                {
                    // With a matrix, each point goes through the 4x4 transformation and the result
                    // is scaled by 100.
                    double[] transf = EMatrix3D.Apply4x4TransformationToA3DPoint(vertices[i], transformationMatrix);
                    vertices[i][0] = transf[0] * 100;
                    vertices[i][1] = transf[1] * 100;
                    vertices[i][2] = transf[2] * 100;
                }
            }
        }

        /// <summary>
        /// Looks for a pivot line directly after a g line. If one is found, it adds a pivot node to
        /// allNodes and turns parenting on for later meshes.
        /// </summary>
        private void CheckForMyOwnStructure(StreamReader sr, ref EVector3D pivotPos, ref string meshName, ref bool parenting, List<ENode> allNodes)
        {
           

            // Peek checks the next line's first raw character without consuming it, so a line that
            // is not a pivot stays for the main loop.
            if (sr.Peek() == 'p') // We have PIVOT info for this o/g 
            {
                string tmp = sr.ReadLine().Trim();
                string[] line = tmp.Split(' ');
                // The pivot x is negated on reading. For "p 1 2 3", pivotPos is (-1, 2, 3), and
                // the node's position below becomes (-1, -3, 2).
                pivotPos = new EVector3D( -ToDouble(line[1]), ToDouble(line[2]), ToDouble(line[3]));
                ENode pivot = new ENode(meshName,
                                        null,
                                        new float[] { (float)pivotPos.x, (float)-pivotPos.z, (float)pivotPos.y},
                                        new float[3], 0,
                                        new float[3], new float[3],
                                        null,
                                        null);
                // Added at the top level. It becomes the parent of the meshes that follow.
                allNodes.Add(pivot);
                parenting = true;
            }
        }
       
        /// <summary>
        /// double.Parse throws on text that is not a number, so a malformed pivot line stops the
        /// parse with an exception.
        /// </summary>
        private double ToDouble(string s)
        {
           return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Resolves the file named on an mtllib line. It tries that name in the OBJ's folder first,
        /// then a .mtl file named like the OBJ, and otherwise adds a default material and an error
        /// message.
        /// </summary>
        private void CheckMaterialExistence(string line, string file, List<EMaterial> allMaterials, List<string> errors)
        {
            FileInfo info = new FileInfo(file);
            string[] mtlFile = line.Split(' ');
            if (mtlFile.Length > 1)
            {
                // Only the first word after mtllib is used, so a name containing spaces is cut at
                // the first space.
                string word = mtlFile[1];
                string samename = Path.GetFileNameWithoutExtension(file);
                if (word != line)
                {
                    // Paths are built with backslash separators relative to the folder that holds
                    // the OBJ file.
                    if (File.Exists(info.Directory.FullName + "\\" + word ))
                    {
                        GetMaterials(info.Directory.FullName + "\\" + word, allMaterials, errors);
                    }
                    else if(File.Exists(info.Directory.FullName + "\\" + samename + ".mtl"))
                    {
                        GetMaterials(info.Directory.FullName + "\\" + samename + ".mtl", allMaterials, errors);
                    }
                    else
                    {
                        // The default material keeps later lookups supplied, and the error
                        // explains why textures and colours are missing.
                        allMaterials.Add(new EMaterial(Utilities.defaultMaterial));
                        errors.Add("File seems to have information for materials but cannot load them because the necessary .mtl file is not in the same folder");
                    }
                    
                }
            }
        }

        /// <summary>
        /// Returns the words after the first one, joined by single spaces. For example, "usemtl
        /// Red  Paint" gives "Red Paint".
        /// </summary>
        private string GetName(string line)
        {
            string[] splitted = line.Split(' ').Where(x => x != "").ToArray();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 1; i < splitted.Length; i++)
            {
                sb.Append(splitted[i]);
                if (i != splitted.Length - 1)
                    sb.Append(' ');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses an .mtl file. Each material is emitted when the next newmtl line appears, and the
        /// last one when the file ends. Colours start as opaque white and shininess as 0.
        /// </summary>
        private void GetMaterials(string path, List<EMaterial> allMaterials, List<string> errors)
        {
            float[] ambient = { 1, 1, 1, 1 };
            float[] diffuse = { 1, 1, 1, 1 };
            float[] specular = { 1, 1, 1, 1 };
            float shininess = 0f;
            string diffuseTex = "";
            string normalTex = "";
            string matName = "";

            // Suffix counter shared by every duplicate name in this file. The first duplicate
            // receives "0", the next one "1".
            int searchMatNameExistence = 0;

            // The first newmtl has no finished material before it, so nothing is emitted for it.
            bool firstPass = true;

            using (StreamReader sr = new StreamReader(path))
            {
                string line = null;
                // Primes line with the first non-blank line, or null for an empty file.
                MoveForward(sr, ref line);
                while (line != null)
                {
                    // Checked first, so a newmtl line is never treated as a property line.
                    if (line.Contains("newmtl"))
                    {
                        if (firstPass)
                            firstPass = false;
                        else
                        {
                            // Emits the material collected since the previous newmtl.
                            EMaterial mat = new EMaterial(matName, shininess, ambient, diffuse, specular, diffuseTex, normalTex, null);
                            allMaterials.Add(mat);

                            // New arrays are allocated instead of refilled, so values parsed for
                            // the next material are not written into arrays already passed to the
                            // previous one.
                            ambient = new float[] { 1, 1, 1, 1 };
                            diffuse = new float[] { 1, 1, 1, 1 };
                            specular = new float[] { 1, 1, 1, 1 };
                            shininess = 0;
                            diffuseTex = "";
                            normalTex = "";
                        }

                        // The name comes from the words after newmtl, joined by single spaces.
                        matName = GetName(line);
                        if (allMaterials.Exists(e => e.Name == matName))
                        {
                            errors.Add("Material name " + matName + " appears more than once inside mtl file which is wrong and so the final model probably will be missing some texturing/coloring");
                            // A second "Red" is stored as "Red0", which keeps names unique for the
                            // lookups in ParseFile and StoreFaces.
                            matName += searchMatNameExistence.ToString();
                            searchMatNameExistence++;
                        }                        
                    }
                    else if (line.Contains("map"))
                    {
                        // This branch is tested before Kd, Ks and Ka because a line such as map_Kd
                        // also contains Kd. Every line containing "map" lands here, and only
                        // map_Kd and map_bump paths are kept.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        if (words.Length > 1)
                        {
                            string word = "";
                            // Keeps only the file name from the last word. Both "maps/wood.png"
                            // and "maps\wood.png" give "wood.png".
                            string[] newWep = words[words.Count() - 1].Split('/');
                            if (newWep.Length == 1)
                                newWep = words[words.Count() - 1].Split('\\');

                            word = newWep[newWep.Length - 1];
                            FileInfo info = new FileInfo(path);

                            bool pass = false;
                            string texDir = "";
                            // Looks for the texture next to the .mtl file first, then in a
                            // Textures or textures subfolder.
                            if (File.Exists(info.Directory.FullName + "\\" + word))
                            {
                                texDir = info.Directory.FullName + "\\" + word;
                                pass = true;
                            }
                            else if (File.Exists(info.Directory.FullName + "\\Textures\\" + word))
                            {
                                texDir = info.Directory.FullName + "\\Textures\\" + word;
                                pass = true;
                            }
                            else if (File.Exists(info.Directory.FullName + "\\textures\\" + word))
                            {
                                texDir = info.Directory.FullName + "\\textures\\" + word;
                                pass = true;
                            }
                            else
                                errors.Add("Could not locate " + word + " texture. Texture needs to be placed either where the .obj file is located on inside a folder named 'textures'");

                            if (pass)
                            {
                                // Other map kinds found on disk are ignored.
                                if (line.Contains("map_Kd"))
                                {
                                    diffuseTex = texDir;
                                }

                                else if (line.Contains("map_bump"))
                                {
                                    normalTex = texDir;
                                }
                            }
                        }
                    }
                    else if (line.Contains("Kd"))
                    {
                        // Needs the keyword plus three values. Shorter lines are skipped.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        if (words.Length < 4)
                        {
                            MoveForward(sr, ref line);
                            continue;
                        }
                        // Words 1 to 3 fill the red, green and blue channels. Alpha stays 1, and a
                        // value that fails to parse keeps the previous channel value.
                        for (int i = 1; i < 4; i++)
                        {
                            float res;
                            if (float.TryParse(words[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                diffuse[i - 1] = res;
                        }

                    }
                    else if (line.Contains("Ks"))
                    {
                        // Same layout as Kd, filling the specular colour.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        if (words.Length < 4)
                        {
                            MoveForward(sr, ref line);
                            continue;
                        }
                        for (int i = 1; i < 4; i++)
                        {
                            float res;
                            if (float.TryParse(words[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                specular[i - 1] = res;
                        }
                    }
                    else if (line.Contains("Ka"))
                    {
                        // Same layout as Kd, filling the ambient colour.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        if (words.Length < 4)
                        {
                            MoveForward(sr, ref line);
                            continue;
                        }
                        for (int i = 1; i < 4; i++)
                        {
                            float res;
                            if (float.TryParse(words[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                ambient[i - 1] = res;
                        }
                    }
                    else if (line.Contains("Ns"))
                    {
                        // Needs one value after the keyword, which becomes the shininess.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        if (words.Length < 2)
                        {
                            MoveForward(sr, ref line);
                            continue;
                        }
                        for (int i = 1; i < 2; i++)
                        {
                            float res;
                            if (float.TryParse(words[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out res))
                                shininess = res;
                        }
                    }


                    // Every branch ends by moving forward, so each line is read exactly once.
                    MoveForward(sr, ref line);
                }
                // Emits the last material. This also happens when the file contained no newmtl
                // line, in which case the material has the default values.
                EMaterial mat1 = new EMaterial(matName, shininess, ambient, diffuse, specular, diffuseTex, normalTex, null);
                allMaterials.Add(mat1);
            }
        }

        /// <summary>
        /// Produces either a generated name or the words after the first one, each followed by a
        /// space: "g body part" gives "body part ".
        /// </summary>
        private string FindMeshName(string line, ref int withoutNameIdx, bool foundName)
        {
            string meshName;
            if (!foundName)
            {
                // Increments the shared counter so that each unnamed block gets a distinct name.
                meshName = "WithoutName " + withoutNameIdx.ToString();
                withoutNameIdx++;
            }
            else
            {
                System.Text.StringBuilder stringWords = new System.Text.StringBuilder();
                // Splits on single spaces without dropping empty words, so repeated spaces carry
                // through into the name.
                string[] words = line.Split(' ');
                for (int i = 1; i < words.Length; i++)
                {
                    stringWords.Append(words[i]);
                    stringWords.Append(' ');
                }

                meshName = stringWords.ToString();
            }

            return meshName;

        }

        /// <summary>
        /// Collects consecutive v lines into vertices. It leaves line at the first line that is
        /// neither a vertex nor ignorable, and sets the category from that line.
        /// </summary>
        private void StoreVertices(StreamReader sr, List<double[]> vertices, ref string line, bool parenting, EVector3D offset, ref string currentString)
        {
            // o, g, s and # lines in between do not end the block.
            while (line != null && (line[0] == 'v' && line[1] == ' ' || Ignore(sr, line)))
            {
                if (Ignore(sr, line))
                    MoveForward(sr, ref line);
                else
                {
                    // Empty words from repeated spaces are dropped before parsing.
                    string[] words = line.Split(' ').Where(x => x != "").ToArray(); 
                    int idx = 0;
                    double[] parsedVals = new double[3];
                    for (int i = 1; i < words.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(words[i])) // ignore empty words
                        {
                            // Only the first three numbers are kept, so an optional fourth
                            // component or colour values are dropped.
                            if (idx > 2) break;
                            double val;
                            if (double.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                            {
                                // While parenting is active, each component has the matching pivot
                                // component subtracted, which places the vertex relative to its
                                // pivot node.
                                if(!parenting)
                                    parsedVals[idx] = val;
                                else
                                    parsedVals[idx] = val - offset[idx];
                                idx++;
                            }
                            else if (words[i] == "\\")
                            {
                                // A lone backslash continues the vertex on the next line, whose
                                // numbers fill the components still missing.
                                MoveForward(sr, ref line);
                                if (line == null) break;
                                string[] newWords = line.Split(' ').Where(x => x != "").ToArray(); 
                                // Same loop again in case we have the \ character in the next line
                                int j = 0;
                                while (idx < 3 && j < newWords.Length)
                                {
                                    if (string.IsNullOrWhiteSpace(newWords[j])) // ignore empty words
                                        j++;
                                    else
                                    {
                                        double val1;
                                        if (double.TryParse(newWords[j], NumberStyles.Float, CultureInfo.InvariantCulture, out val1))
                                        {
                                            if (!parenting)
                                                parsedVals[idx] = val1;
                                            else
                                                parsedVals[idx] = val1 - offset[idx];
                                            idx++;
                                        }
                                        j++;
                                    }
                                }
                            }                           
                        }
                    }


                    // Components that were never parsed stay 0.
                    vertices.Add(parsedVals);

                    MoveForward(sr, ref line);
                }
            }
            // The category of the stopping line tells the main loop whether to reuse it.
            currentString = ChangeCategory(line);
        }

        /// <summary>
        /// Collects consecutive vt lines into uvs as two floats each. A third coordinate is
        /// dropped.
        /// </summary>
        private void StoreUVs(StreamReader sr, List<float[]> uvs, ref string line, ref string currentString)
        {
            while (line != null && (line[0] == 'v' && line[1] == 't' && line[2] == ' ' || Ignore(sr, line)))
            {
                if (Ignore(sr, line))
                    MoveForward(sr, ref line);
                else
                {

                    string[] words = line.Split(' ').Where(x => x != "").ToArray();

                    // Lines with fewer than two values are consumed without storing anything.
                    if (words.Length >= 3)
                    {
                        int idx = 0;
                        float[] parsedVals = new float[2];
                        for (int i = 1; i < words.Length; i++)
                        {
                            if (!string.IsNullOrWhiteSpace(words[i])) // ignore empty words
                            {
                                if (idx > 1) break;
                                float val;
                                if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                                {
                                    parsedVals[idx] = val;
                                    idx++;
                                }
                                else if (words[i] == "\\")
                                {
                                    MoveForward(sr, ref line);
                                    if (line == null) break;
                                    string[] newWords = line.Split(' ').Where(x => x != "").ToArray();
                                    // Same loop again in case we have the \ character in the next line
                                    int j = 0;
                                    while (idx < 2 && j < newWords.Length)
                                    {
                                        if (string.IsNullOrWhiteSpace(newWords[j])) // ignore empty words
                                            j++;
                                        else
                                        {
                                            float val1;
                                            if (float.TryParse(newWords[j], NumberStyles.Float, CultureInfo.InvariantCulture, out val1))
                                            {
                                                parsedVals[idx] = val1;
                                                idx++;
                                            }
                                            j++;
                                        }
                                    }
                                }
                            }
                        }


                        // Components that were never parsed stay 0.
                        uvs.Add(parsedVals);
                    }

                    MoveForward(sr, ref line);
                }

            }
            currentString = ChangeCategory(line);
        }

        /// <summary>
        /// Collects consecutive vn lines into normals, with the same continuation handling as
        /// vertices.
        /// </summary>
        private void StoreNormals(StreamReader sr, List<float[]> normals, ref string line, ref string currentString)
        {
            while (line != null && (line[0] == 'v' && line[1] == 'n' && line[2] == ' ' || Ignore(sr, line)))
            {
                if (Ignore(sr, line))
                    MoveForward(sr, ref line);
                else
                {

                    string[] words = line.Split(' ').Where(x => x != "").ToArray();
                    int idx = 0;
                    float[] parsedVals = new float[3];
                    for (int i = 1; i < words.Length; i++)
                    {
                        if (!string.IsNullOrWhiteSpace(words[i])) // ignore empty words
                        {
                            if (idx > 2) break;
                            float val;
                            if (float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                            {
                                parsedVals[idx] = val;
                                idx++;
                            }
                            else if (words[i] == "\\")
                            {
                                MoveForward(sr, ref line);
                                if (line == null) break;
                                string[] newWords = line.Split(' ').Where(x => x != "").ToArray(); 
                                // Same loop again in case we have the \ character in the next line
                                int j = 0;
                                while (idx < 3 && j < newWords.Length)
                                {
                                    if (string.IsNullOrWhiteSpace(newWords[j])) // ignore empty words
                                        j++;
                                    else
                                    {
                                        float val1;
                                        if (float.TryParse(newWords[j], NumberStyles.Float, CultureInfo.InvariantCulture, out val1))
                                        {
                                            parsedVals[idx] = val1;
                                            idx++;
                                        }
                                        j++;
                                    }
                                }
                            }
                           
                        }
                    }
                    // swap our normals
                    float yNormal = parsedVals[1];
                    // Applies the same y/z swap as the vertices: (0, 0, 1) becomes (0, -1, 0).
                    parsedVals[1] = -parsedVals[2];
                    parsedVals[2] = yNormal;

                    normals.Add(parsedVals);

                    MoveForward(sr, ref line);
                }
            }
            currentString = ChangeCategory(line);
        }

        /// <summary>
        /// Parses a face block into triangles with local vertex indices and keeps uvs_Idx and
        /// normals_Idx aligned with them, one entry per triangle when present. Triangle positions
        /// are recorded under the active material.
        /// </summary>
        private List<uint[]> StoreFaces(StreamReader sr, ref string line, ref string currentString,
                                                          List<int[]> uvs_Idx, List<int[]> normals_Idx, List<double[]> vertices, int uvsAmount, int normalsAmount,
                                                          uint verticesSum, int normalsSum, int uvsSum,
                                                          EMaterial material, List<int> matIdxs, List<EMaterial> allMaterials, string meshName)
        {
            List<uint[]> faces = new List<uint[]>();
            // Position of the next triangle in this mesh's face list. It starts at 0 for each
            // call, which matches the per-mesh lists.
            uint countTriangles = 0;
            // f lines, usemtl lines and lines that Ignore accepts in face mode keep the block
            // going. Anything else ends it.
            while (line != null && (line[0] == 'f' && line[1] == ' ' || Ignore(sr, line, true) || line.Contains("usemtl")))
            {
                if (line.Contains("usemtl"))
                {
                    string tmpName = GetName(line);
                    // A usemtl inside the block switches the material for the following faces. An
                    // unknown name sets material to null, so those triangles are recorded under no
                    // material.
                    material = allMaterials.FirstOrDefault(x => x.Name == tmpName);
                    if(material != null)
                    {
                        if(!material.facesAppliedTo.ContainsKey(meshName))
                        {
                            material.facesAppliedTo.Add(meshName, new List<uint>());
                        }
                        int idx = allMaterials.FindIndex(x => x == material);
                        if (idx != -1)
                        {
                            if (!matIdxs.Exists(x => x == idx))
                                matIdxs.Add(idx);                               
                        }
                    }
                    MoveForward(sr, ref line);
                }
                else
                {

                    if (line[0] == 'f' && line[1] == ' ')
                    {
                        // Empty words from repeated spaces are dropped.
                        string[] words = line.Split(' ').Where(x => x != "").ToArray();
                        List<uint> face = new List<uint>();
                        List<int> uvFace = new List<int>();
                        List<int> normalFace = new List<int>();


                        for (int i = 1; i < words.Length; i++)
                        {
                            if (!string.IsNullOrWhiteSpace(words[i]))
                            {
                                // Each vertex has the info of vertice (v), texture coord (vt) and normal (vn) index
                                string[] values = words[i].Split('/');
                                // Strips backslashes from the slash-separated pieces so that a
                                // trailing continuation mark does not break the number parsing.
                                ClearIndicesFromNextLineSlashes(values);
                                // Appends this corner's local vertex, texture and normal indices
                                // to the polygon lists.
                                DecodeFaceLine(face, uvFace, normalFace, values, verticesSum, normalsSum, uvsSum, vertices.Count, uvsAmount, normalsAmount);
                                
                                // A corner token containing a backslash continues the polygon on
                                // the next line. A lone backslash decodes to nothing because its
                                // cleared piece is empty.
                                if (words[i].Contains("\\"))
                                {
                                    NextLineOfFaces(sr, ref line, face, uvFace, normalFace, 
                                                                verticesSum, normalsSum, uvsSum, 
                                                                vertices.Count, normalsAmount, uvsAmount);
                                }
                            }
                        }
                        // Splits the polygon into triangles using the mesh's vertices. The
                        // triangles contain indices taken from face.
                        List<uint[]> splittedFaces = Utilities.TriangulateFaces(face, vertices);
                        // Adds the triangles to faces and derives matching texture and normal
                        // index triples.
                        SplitFaces_UVsdx_NormalIdx(meshName, faces, ref countTriangles, face, uvFace, normalFace, splittedFaces, uvs_Idx, normals_Idx, material);                       
                    }
                    MoveForward(sr, ref line);
                }
            }
            currentString = ChangeCategory(line);
            return faces;
        }

        /// <summary>
        /// For each triangle, copies the texture and normal index of each corner from the polygon
        /// corner with the same vertex index, and records the triangle's position under the
        /// material.
        /// </summary>
        private void SplitFaces_UVsdx_NormalIdx(string meshName, List<uint[]> faces, ref uint countTriangles, List<uint> face, List<int> uvFace, List<int> normalFace, List<uint[]> splittedFaces, List<int[]> uvs_Idx, List<int[]> normals_Idx, EMaterial material)
        {
            foreach (uint[] v in splittedFaces)
            {
                faces.Add(v);
                // The texture and normal lists are tested separately, so an entry is added only to
                // those lists that received indices.
                bool hasUVs = uvFace.Count > 0;
                bool hasNormals = normalFace.Count > 0;
                
                if (hasUVs || hasNormals)
                {
                    int[] uvF = new int[3];
                    int[] normF = new int[3];
                    for (int k = 0; k < v.Length; k++)
                    {
                        // Example: polygon [0, 1, 2, 3] with texture indices [5, 6, 7, 8] and
                        // triangle [0, 2, 3] gives texture indices [5, 7, 8].
                        for (int l = 0; l < face.Count; l++)
                        {
                            if (v[k] == face[l])
                            {
                                if (hasUVs)
                                    uvF[k] = uvFace[l];
                                if (hasNormals)
                                    normF[k] = normalFace[l];
                            }
                        }
                    }

                    if (hasUVs)
                        uvs_Idx.Add(uvF);
                    if (hasNormals)
                        normals_Idx.Add(normF);
                }
                else
                {
                    int[] idxArr = new int[v.Length];
                    int counter = 0;
                    foreach (uint tmp_idx in v)
                    {
                        idxArr[counter++] = (int)tmp_idx;
                    }
                    if (hasUVs)
                        uvs_Idx.Add(idxArr);
                    if(hasNormals)
                        normals_Idx.Add(idxArr);
                }

                // Stores the triangle's position in this mesh's face list, under this mesh's name
                // in the material.
                if (material != null)
                {
                    // countTriangles follows the position in faces, and the count
                    // restarts for each StoreFaces call.
                    material.facesAppliedTo[meshName].Add(countTriangles);

                }
                countTriangles++;
            }
        }
        
        /// <summary>
        /// Reads one continuation line of a polygon and appends its corners to the same lists. It
        /// recurses while further continuation marks appear.
        /// </summary>
        private void NextLineOfFaces(StreamReader sr, ref string line, List<uint> face, List<int> uvFace, List<int> normalFace, uint verticesSum, int normalsSum, int uvsSum, int verticesAmount, int normalsAmount, int uvsAmount)
        {
            MoveForward(sr, ref line);
            string copyLine = line;
            string[] newWords = copyLine.Split(' ');
            // Same loop again in case we have the \ character in the next line
            for (int k = 0; k < newWords.Length; k++)
            {
                if (string.IsNullOrWhiteSpace(newWords[k])) // ignore empty words
                    continue;
                else
                {
                    // Empty pieces between slashes are dropped here before decoding, so the piece
                    // count passed on counts only non-empty indices.
                    string[] values = newWords[k].Split('/').Where(x => x != "").ToArray();
                    ClearIndicesFromNextLineSlashes(values);
                    DecodeFaceLine(face, uvFace, normalFace, values, verticesSum, normalsSum, uvsSum, verticesAmount, uvsAmount, normalsAmount);

                    if (newWords[k].Contains("\\"))
                    {
                        // Recursing on copyLine reads further lines from the shared reader. The
                        // caller's line stays at the first continuation line, and the reader's
                        // position moves past all of them.
                        NextLineOfFaces(sr, ref copyLine, face, uvFace, normalFace, verticesSum, normalsSum, uvsSum, verticesAmount, normalsAmount, uvsAmount);
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one corner given as v, v/vt or v/vt/vn, with v//vn arriving as three pieces
        /// whose middle piece is empty. Positive indices become local by subtracting 1 and the
        /// running sum. Negative ones count back from the current mesh's count.
        /// </summary>
        private void DecodeFaceLine(List<uint> face, List<int> uvFace, List<int> normalFace, string[] clearedValues, uint verticesSum, int normalsSum, int uvsSum, int verticesAmount, int uvsAmount, int normalsAmount)
        {
            int faceVertIdx;
            // A corner with only a vertex index still adds 0 for texture and normal, which keeps
            // the three lists the same length.
            if (clearedValues.Length == 1) //v                    
            {
                if (int.TryParse(clearedValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                {
                    if (faceVertIdx > 0)
                    {
                        faceVertIdx -= 1;
                        // With verticesSum 8, index 10 becomes 10 - 1 - 8 = 1.
                        face.Add((uint)faceVertIdx - verticesSum);
                    }
                    else if (faceVertIdx < 0)
                    {
                        // With 8 vertices in the current mesh, -1 gives 7, the last vertex read.
                        face.Add((uint)(verticesAmount + faceVertIdx));
                    }

                    uvFace.Add(0);
                    normalFace.Add(0);
                }
            }
            else if (clearedValues.Length == 2) //v/vt
            {
                if (int.TryParse(clearedValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                {
                    if (faceVertIdx > 0)
                    {
                        faceVertIdx -= 1;
                        face.Add((uint)faceVertIdx - verticesSum);
                    }
                    else if (faceVertIdx < 0)
                    {
                        face.Add((uint)(verticesAmount + faceVertIdx));
                    }

                    // faceVertIdx is reused for the texture index once the vertex index has been
                    // stored.
                    if (int.TryParse(clearedValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                    {
                        if (faceVertIdx > 0)
                        {
                            faceVertIdx -= 1;
                            int currUVIdx = faceVertIdx - uvsSum;
                            // A result below zero is replaced by 0.
                            if (currUVIdx >= 0)
                                uvFace.Add(currUVIdx);
                            else
                                uvFace.Add(0); // Account for when verticesSum != uvsSum, the normals index needs to be decremented by sum
                        }
                        else if (faceVertIdx < 0)
                        {
                            uvFace.Add(uvsAmount + faceVertIdx);
                        }
                    }
                    normalFace.Add(0);
                }
            }
            else if (clearedValues.Length == 3) //v/vt/vn or v//vn
            {
                if (int.TryParse(clearedValues[0], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                {
                    if (faceVertIdx > 0)
                    {
                        faceVertIdx -= 1;
                        face.Add((uint)faceVertIdx - verticesSum);
                    }
                    else if (faceVertIdx < 0)
                    {
                        face.Add((uint)(verticesAmount + faceVertIdx));
                    }

                    // An empty middle piece comes from the v//vn form and gives texture index 0.
                    if (clearedValues[1] != "")
                    {
                        if (int.TryParse(clearedValues[1], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                        {
                            if (faceVertIdx > 0)
                            {
                                faceVertIdx -= 1;
                                int currUVIdx = faceVertIdx - uvsSum;
                                if (currUVIdx >= 0)
                                    uvFace.Add(currUVIdx);
                                else
                                    uvFace.Add(0); // Account for when verticesSum != uvsSum, the normals index needs to be decremented by sum
                            }
                            else if (faceVertIdx < 0)
                            {
                                uvFace.Add(uvsAmount + faceVertIdx);
                            }
                        }
                    }
                    else // no texture idx
                        uvFace.Add(0);

                    // Normal indices follow the same rules, using normalsSum and normalsAmount.
                    if (int.TryParse(clearedValues[2], NumberStyles.Float, CultureInfo.InvariantCulture, out faceVertIdx))
                    {
                        if (faceVertIdx > 0)
                        {
                            faceVertIdx -= 1;
                            int currNorIdx = faceVertIdx - normalsSum;
                            if (currNorIdx >= 0)
                                normalFace.Add(currNorIdx);
                            else
                                normalFace.Add(0); // Account for when verticesSum != normalsSum, the normals index needs to be decremented by sum
                        }
                        else if (faceVertIdx < 0)
                        {
                            normalFace.Add(normalsAmount + faceVertIdx);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes backslash continuation marks from each piece in place, so the caller's array is
        /// changed directly.
        /// </summary>
        private void ClearIndicesFromNextLineSlashes(string[] indices)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                if (indices[i].Contains("\\"))
                    indices[i] = indices[i].Replace("\\", "");
            }
        }
        #endregion
    }
}

/*
 * Turns a list of GMesh objects into interleaved OpenGL vertex and index buffers and draws them
 * with the shader held in modelShader. Init first gathers every distinct texture file path that
 * exists on disk into uniqueTextures. A path's enumeration position there is its texture index
 * everywhere else: in each mesh's activeTextures, in the per-vertex texture ID, as the texture
 * unit and in ElementAt lookups. Init then builds one LODmodel from the meshes and one from their
 * LOD1Mesh members; each unrolls every face corner into 19 floats and gives each mesh its own
 * index array plus the ebo, startIdx, endIdx and amountOfIndices needed to draw it. StoreInfoInGPU
 * must follow Init with a current GL context, since it uploads textures and buffers and records
 * their GL names; Draw3DModel then draws one mesh's range from a chosen LOD, and DeleteBuffers
 * frees what StoreInfoInGPU created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CaltaTec.Shaders;
using CaltaTec.Model3DStructure.OldDeprecated3DStructure;
using Alvetro.Common.MGeometry;
using OpenTK.Graphics.OpenGL;
using CaltaTec;
using System.Linq;
using System.IO.Compression;
using System.Collections.Concurrent;
using MeshDecimator;
using MeshDecimator.Algorithms;
using MeshDecimator.Math;

namespace CaltaTec
{
    /// <summary>
    /// Holds the GL texture and buffer names it creates, so the instance that ran StoreInfoInGPU is
    /// the one whose DeleteBuffers can free them.
    /// </summary>
    public class E3DModelRenderer
    {
        #region Declarations
        /// <summary>
        /// InfoSetInGPUarray: floats stored per vertex in the GPU array = 19
        /// </summary>
        private const byte infoSetInGPUarray = 19;

        /// <summary>
        /// Vertexstart pos is 0
        /// </summary>
        private const byte vertexStartPos = 0;
        /// <summary>
        /// normal is 3
        /// </summary>
        private const byte normalStartPos = 3;

        /// <summary>
        /// Ambiet is 6
        /// </summary>
        private const byte ambientStartPos = 6;

        /// <summary>
        /// Diffuse is 9
        /// </summary>
        private const byte diffuseStartPos = 9;

        /// <summary>
        /// Specular is 12
        /// </summary>
        private const byte specularStartPos = 12;

        /// <summary>
        /// Shininess is 15
        /// </summary>
        private const byte shininessStartPos = 15;

        /// <summary>
        /// Texture info is at 16
        /// </summary>
        private const byte textureIDStartPos = 16;
        /// <summary>
        /// UV is at 17
        /// </summary>
        private const byte uvStartPos = 17;

        private enum uvSelection { u = 0, v = 1 };

        /// <summary>
        /// Source meshes; the first LODmodel writes ebo, startIdx, endIdx and amountOfIndices back
        /// onto these same objects, and Init appends texture indices to their activeTextures.
        /// </summary>
        private List<GMesh> gMeshes;
        /// <summary>
        /// Index 0 is built from gMeshes and index 1 from their LOD1Mesh members; the LOD argument
        /// of Draw3DModel and the order of the AllLOD lists follow this order.
        /// </summary>
        private List<LODmodel> lodModels = new List<LODmodel>();
        /// <summary>
        /// Keyed by texture file path; a key's enumeration position is the texture index used in
        /// activeTextures, in the vertex texture ID, as the texture unit in Draw3DModel and in
        /// ElementAt lookups, so positions must stay stable once indices are handed out.
        /// </summary>
        private Dictionary<string, GMaterialMap.TextureInfo> uniqueTextures = new Dictionary<string, GMaterialMap.TextureInfo>();

        /// <summary>
        /// The 19-float stride is 3 position + 3 normal + 3 ambient + 3 diffuse + 3 specular + 1
        /// shininess + 1 texture ID + 2 UV, matching the start offsets; with 4-byte floats that is
        /// 76 bytes per vertex.
        /// </summary>
        public byte InfoSetInGPUarray => infoSetInGPUarray;
        public byte VertexStartPos => vertexStartPos;
        public byte NormalStartPos => normalStartPos;
        public byte AmbientStartPos => ambientStartPos;
        public byte DiffuseStartPos => diffuseStartPos;
        public byte SpecularStartPos => specularStartPos;
        public byte ShininessStartPos => shininessStartPos;
        public byte TextureIDStartPos => textureIDStartPos;
        public byte UvStartPos => uvStartPos;

        /// <summary>
        /// Each access builds a new list, but the float arrays, index arrays and qualities come
        /// from the live LODmodel objects, in lodModels order.
        /// </summary>
        public List<float[]> AllLODvbo => lodModels.Select(x => x.VBO).ToList();
        public List<List<uint[]>> AllLODindexes => lodModels.Select(x => x.AllIndexes).ToList();
        public List<float> AllLODqualities => lodModels.Select(x => x.Quality).ToList();
        /// <summary>
        /// Returns the live dictionary, not a copy; texID holds a GL name only after
        /// StoreInfoInGPU.
        /// </summary>
        public Dictionary<string, GMaterialMap.TextureInfo> AllTexturesInfo => uniqueTextures;



        /// <summary>
        /// Must be assigned before Draw3DModel runs: attribute lookups and the sampler and matrix
        /// uniforms all use this program.
        /// </summary>
        public static Shader modelShader;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public E3DModelRenderer(List<GMesh> gMeshes)
        {
            // Keeps the caller's list by reference; a null list makes Init do nothing.
            this.gMeshes = gMeshes;
        }

        /// <summary>
        /// Pixel data and size of one texture plus a GL name in texID, which the constructor leaves
        /// at 0.
        /// </summary>
        public class TextureInfo
        {
            public int[] pixels;
            public int width;
            public int height;
            public int texID;
            public byte[] textureInBytes;


            public TextureInfo(int[] pixels, int width, int height, byte[] textureInBytes)
            {
                this.pixels = pixels;
                this.width = width;
                this.height = height;
                this.textureInBytes = textureInBytes;
            }
        }

        /// <summary>
        /// Initialize by filling the V.B.O
        /// </summary>
        public void Init()
        {
            // Must run before StoreInfoInGPU, which uploads what this builds. Textures are
            // gathered first so each mesh's activeTextures and each vertex's texture ID can refer
            // to positions in uniqueTextures.
            if (gMeshes == null) return;
            foreach (var item in gMeshes)
            {
                ExtractAllUniqueTexturesInPixels(item);
            }

            // Both LODs are built with quality 1.0, so CreateLODmodel skips DecimateMeshes and
            // only unrolls the vertices; only CPU arrays exist until StoreInfoInGPU.
            LODmodel LODmesh = new LODmodel(1.0f, gMeshes, uniqueTextures);
            lodModels.Add(LODmesh);
            LODmesh.CreateLODmodel();

            // Meshes without a LOD1Mesh are left out of the second LOD. Textures are gathered only
            // from gMeshes, so a LOD1Mesh material gets a texture ID only if its path was already
            // registered.
            List<GMesh> gMeshAuxes = new List<GMesh>(gMeshes.Count);
            foreach (var item in gMeshes)
                if (item.LOD1Mesh != null)
                    gMeshAuxes.Add(item.LOD1Mesh);
            LODmodel LODAuxmesh = new LODmodel(1.0f, gMeshAuxes, uniqueTextures);
            lodModels.Add(LODAuxmesh);
            LODAuxmesh.CreateLODmodel();


        }

        /// <summary>
        /// Finish GPU memory by delivering all info to the GPU.
        /// </summary>
        public void StoreInfoInGPU()
        {
            // Uploads each texture on unit texIdx and saves its GL name in texID for Draw3DModel
            // and DeleteBuffers, then uploads each LODmodel's index arrays and vertex array. Needs
            // a current GL context and a prior Init.
            int texIdx = 0;
            foreach (GMaterialMap.TextureInfo textureInfo in uniqueTextures.Values)
            {
                eGl.PushAttributes(eGl.AttributeMask.TextureBit);
                GL.ActiveTexture(TextureUnit.Texture0 + texIdx);
                int textureID = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, textureID);

                eGl.Texture2DWrap(eGl.eTextureWrapMode.Repeat);
                eGl.Texture2DMinMagFilter(eGl.eTextureMinFilter.Linear);
                // Pixels go up before GenerateMipmap so the mip levels are derived from this
                // image; repeat wrapping and linear filtering apply to the bound texture.
                eGl.TexImage2DAlpha((int)textureInfo.width, (int)textureInfo.height, textureInfo.pixels);
                textureInfo.texID = textureID;
                GL.GenerateMipmap(GenerateMipmapTarget.Texture2D);

                eGl.PopAttributes();
                texIdx++;
            }

            foreach (var item in lodModels)
            {
                // Element buffers are created in allIndexes order, so elementsBufferObject[k]
                // holds the indices of the mesh whose ebo is k.
                foreach (var iboItem in item.AllIndexes)
                {
                    item.StoreIndicesInGPU(iboItem);
                }
                item.StoreVertexDataInGPU(item.VBO);
            }
        }


        /// <summary>
        /// Method to read all the images as pixels in the gMesh
        /// </summary>
        /// <param name="gMesh"></param>
        private void ExtractAllUniqueTexturesInPixels(GMesh gMesh)
        {
            // A texture is registered only if its path is non-blank and File.Exists finds it; its
            // index is uniqueTextures.Count taken before the add, which is its enumeration
            // position. A path seen before gets its existing position, so a mesh whose groups
            // share one texture lists that index once per group. A path whose file is missing is
            // checked again each time and never listed.
            if (gMesh.m_vMaterialGroups?.Count > 0)
            {
                foreach (var materialGroup in gMesh.m_vMaterialGroups)
                {
                    var filepath = materialGroup.m_Material?.m_TextureMap?.m_sTextureFile;
                    if (filepath != null && !string.IsNullOrWhiteSpace(filepath))
                    {
                        if (!uniqueTextures.ContainsKey(filepath))
                        {
                            if (IsAProperImageFile(filepath))
                            {
                                var texInfo = GMaterialMap.TextureBuffer.GetTextureInfo(filepath);
                                gMesh.activeTextures.Add(uniqueTextures.Count);
                                uniqueTextures.Add(filepath, texInfo);
                            }
                        }
                        else
                        {
                            gMesh.activeTextures.Add(GetTextureIndex(filepath));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Is it an image file?
        /// </summary>
        private bool IsAProperImageFile(string texturePath)
        {
            // Only checks that the file exists; any exception from the check counts as not
            // present.
            bool success = false;
            try
            {
                success = File.Exists(texturePath);
            }
            catch (Exception)
            {

            }
            return success;
        }

        /// <summary>
        /// Index of the texture in the texture dictionary
        /// </summary>
        private int GetTextureIndex(string texturePath)
        {
            // Position of the path in the dictionary's enumeration; an absent path yields Count.
            // Example: keys a, b, c give 1 for b and 3 for d.
            int count = 0;
            foreach (var item in uniqueTextures.Keys)
            {
                if (item == texturePath)
                {
                    return count;
                }
                count++;
            }

            return count;
        }

        /// <summary>
        /// Clean the GPU from the memory.
        /// </summary>
        public void DeleteBuffers()
        {
            foreach (var item in lodModels)
            {
                // One slot per element buffer plus one for the vertex buffer, freed in a single
                // call. Example: a LOD with 3 element buffers builds a 4-slot array with the
                // vertex buffer in the last slot.
                int idxs = item.elementsBufferObject.Count + 1;
                int[] buffers = new int[idxs];
                int idx = 0;

                for (int i = 0; i < item.elementsBufferObject.Count; i++)
                {
                    buffers[idx++] = item.elementsBufferObject[i];
                }
                buffers[idx] = (item.vertexBufferObject);

                eGl.DeleteBuffers(idxs, buffers);
            }



            // Texture names are read in enumeration order; a texture whose texID was never set
            // contributes 0, which OpenGL ignores on delete.
            int amountOfTextures = uniqueTextures.Count;
            int[] textureIDs = new int[amountOfTextures];
            int sst = 0;
            for (int i = 0; i < amountOfTextures; i++)
            {
                textureIDs[sst++] = uniqueTextures.ElementAt(i).Value.texID;
            }

            GL.DeleteTextures(amountOfTextures, textureIDs);
        }


        /// <summary>
        /// Draws one mesh from the LOD chosen by LOD, using the element buffer, index range and
        /// texture list in drawInfo; StoreInfoInGPU must have run and modelShader must be set. A
        /// texture-count message is appended to errors, and drawing still goes ahead.
        /// </summary>
        public void Draw3DModel(GLParameters glp, DrawInfo drawInfo, int LOD, List<string> errors)
        {
            glp.CheckGraphicsError(121212125u, null);
            eGl.PushAttributes(eGl.AttributeMask.TextureBit, eGl.AttributeMask.EnableBit);
            eGl.EnableTexture2D();

            //set up model and projection matrices
            modelShader.SetUniformMat4x4("modelViewMatrix", doubleArrayToFloat(eGl.GetModelViewMatrix()), false);
            // Both matrices come back as doubles and are narrowed to float for the uniforms.
            modelShader.SetUniformMat4x4("projectionMatrix", doubleArrayToFloat(eGl.GetModelProjectionMatrix()), false);


            // The vertex buffer has to be bound before SetupTheAttributes, because each attribute
            // pointer records the buffer bound to ArrayBuffer at the moment it is set.
            GL.BindBuffer(BufferTarget.ArrayBuffer, lodModels[LOD].vertexBufferObject);
            // drawInfo.ebo must be a valid position in this LOD's elementsBufferObject, that is,
            // the ebo CreateLODmodel assigned to a mesh of the same LOD.
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, lodModels[LOD].elementsBufferObject[drawInfo.ebo]);

            SetupTheAttributes();

            int i = 0;
            // Texture n is bound to unit n and sampler uniform texture{n} is pointed at unit n, so
            // the texture ID stored in each vertex (also n) selects the same texture. Example:
            // activeTextures {2, 5} binds ElementAt(2) to unit 2 and ElementAt(5) to unit 5.
            foreach (var textureNumber in drawInfo.activeTextures)
            {
                GL.Uniform1(GL.GetUniformLocation(modelShader.GetProgramID, "texture" + textureNumber), textureNumber);
                GL.ActiveTexture(TextureUnit.Texture0 + textureNumber);

                GL.BindTexture(TextureTarget.Texture2D, uniqueTextures.ElementAt(textureNumber).Value.texID);
                i++;
            }
            // Leaves unit 0 active for any later texture calls.
            GL.ActiveTexture(TextureUnit.Texture0);

            // i counts entries of activeTextures, duplicates included; the message is recorded but
            // the draw below still runs.
            if (i > 16)
            {
                errors.Add($"A mesh has {i} textures attached to it. Not possible to render more than 16 textures per mesh. Please optimize your 3D model to work with less textures per mesh");
            }
            // startIdx and endIdx bound the vertex indices this mesh uses, amountOfIndices is its
            // index count, and offset 0 starts at the beginning of the bound element buffer, which
            // holds only this mesh's indices.
            GL.DrawRangeElements(PrimitiveType.Triangles, drawInfo.startIdx, drawInfo.endIdx, drawInfo.amountOfIndices, DrawElementsType.UnsignedInt, new System.IntPtr(0));
            GL.BindVertexArray(0);
            GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
            DisableAttributes();
            eGl.PopAttributes();
        }


        /// <summary>
        /// Set up the attributes for the shader.
        /// </summary>
        private void SetupTheAttributes()
        {
            // Points each shader input at its slice of the interleaved vertex: stride 19 floats
            // (76 bytes), offset = start position × 4 bytes, e.g. UV at 17 × 4 = 68 bytes.
            // Unbinding ArrayBuffer at the end does not detach pointers already set.
            int position_loc = GetAttribLocation("position");
            GL.EnableVertexAttribArray(position_loc);
            GL.VertexAttribPointer(position_loc, 3, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, vertexStartPos * sizeof(float));

            int normal_loc = GetAttribLocation("normal");
            GL.EnableVertexAttribArray(normal_loc);
            GL.VertexAttribPointer(normal_loc, 3, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, normalStartPos * sizeof(float));

            int ambient_loc = GetAttribLocation("ambient");
            GL.EnableVertexAttribArray(ambient_loc);
            GL.VertexAttribPointer(ambient_loc, 3, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, ambientStartPos * sizeof(float));

            int diffuse_loc = GetAttribLocation("diffuse");
            GL.EnableVertexAttribArray(diffuse_loc);
            GL.VertexAttribPointer(diffuse_loc, 3, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, diffuseStartPos * sizeof(float));

            int specular_loc = GetAttribLocation("specular");
            GL.EnableVertexAttribArray(specular_loc);
            GL.VertexAttribPointer(specular_loc, 3, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, specularStartPos * sizeof(float));


            int shininess_loc = GetAttribLocation("shininess");
            GL.EnableVertexAttribArray(shininess_loc);
            // Shininess and the texture ID are one float each per vertex; the texture ID holds -1
            // or a texture position.
            GL.VertexAttribPointer(shininess_loc, 1, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, shininessStartPos * sizeof(float));

            int textureID_loc = GetAttribLocation("textureID");
            GL.EnableVertexAttribArray(textureID_loc);
            GL.VertexAttribPointer(textureID_loc, 1, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, textureIDStartPos * sizeof(float));

            int uv_loc = GetAttribLocation("aTexCoord");
            GL.EnableVertexAttribArray(uv_loc);
            GL.VertexAttribPointer(uv_loc, 2, VertexAttribPointerType.Float, false, sizeof(float) * infoSetInGPUarray, uvStartPos * sizeof(float));

            GL.EnableVertexAttribArray(0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindVertexArray(0);
        }


        /// <summary>
        /// Disable attributes
        /// </summary>
        private void DisableAttributes()
        {
            // Looks the locations up again instead of storing them, so modelShader must still be
            // the program SetupTheAttributes used.
            int position_loc = GetAttribLocation("position");
            int normal_loc = GetAttribLocation("normal");
            int ambient_loc = GetAttribLocation("ambient");
            int diffuse_loc = GetAttribLocation("diffuse");
            int specular_loc = GetAttribLocation("specular");
            int shininess_loc = GetAttribLocation("shininess");
            int textureID_loc = GetAttribLocation("textureID");
            int uv_loc = GetAttribLocation("aTexCoord");

            GL.DisableVertexAttribArray(position_loc);
            GL.DisableVertexAttribArray(normal_loc);
            GL.DisableVertexAttribArray(ambient_loc);
            GL.DisableVertexAttribArray(diffuse_loc);
            GL.DisableVertexAttribArray(specular_loc);
            GL.DisableVertexAttribArray(shininess_loc);
            GL.DisableVertexAttribArray(textureID_loc);
            GL.DisableVertexAttribArray(uv_loc);

        }

        /// <summary>
        /// Attribute converter
        /// </summary>
        private int GetAttribLocation(string attribName)
        {
            // Locations come from the current modelShader program; a name the program lacks yields
            // -1.
            return GL.GetAttribLocation(modelShader.GetProgramID, attribName);
        }

        /// <summary>
        /// Array converter
        /// </summary>
        private float[] doubleArrayToFloat(double[] source)
        {
            // Element-wise narrowing from double to float; the output has the same length as
            // source.
            float[] output = new float[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                output[i] = (float)source[i];
            }

            return output;
        }


        /// <summary>
        /// Returns level 0 for any distance and center.
        /// </summary>
        private int GetLODlevel(double cameraDistance_cm, EVector3D bbCenter)
        {

            return 0;
        }


        /// <summary>
        /// A class to do a meh... LOD lite
        /// </summary>
        private class LODmodel
        {
            /// <summary>
            /// One level of detail: interleaved vertex data for all its meshes in one array, one
            /// index array per mesh and, after StoreInfoInGPU, the GL names of those buffers.
            /// </summary>
            public List<int> elementsBufferObject = new List<int>();

            public int vertexBufferObject;
            /// <summary>
            /// A value other than 1.0 makes CreateLODmodel decimate first; DecimateMeshes clamps it
            /// to the range 0 to 1.
            /// </summary>
            private float quality = 1.0f;
            public float Quality => quality;


            /// <summary>
            /// The same dictionary object as the renderer's, so texture positions agree with those
            /// in activeTextures.
            /// </summary>
            private Dictionary<string, GMaterialMap.TextureInfo> uniqueTextures;
            private List<GMesh> gMeshes;

            private float[] vbo;
            private List<uint[]> allIndexes = new List<uint[]>();

            public float[] VBO => vbo;
            public List<uint[]> AllIndexes => allIndexes;

            public LODmodel(float quality, List<GMesh> gMeshes, Dictionary<string, GMaterialMap.TextureInfo> uniqueTextures)
            {
                this.quality = quality;
                this.uniqueTextures = uniqueTextures;
                this.gMeshes = gMeshes;
            }

            /// <summary>
            /// Each mesh's corners are unrolled with no vertex sharing, its indices continue from
            /// the previous mesh's, and the mesh records its ebo, index range and count. Example:
            /// meshes with 6 and 3 face entries get indices 0..5 (start 0, end 5) and 6..8 (start
            /// 6, end 8), and the vertex array holds 9 × 19 floats.
            /// </summary>
            public void CreateLODmodel()
            {

                if (quality != 1.0f)
                {
                    // Replaces the list with new decimated meshes, so the draw info written below
                    // lands on those new objects, not the caller's.
                    gMeshes = DecimateMeshes(gMeshes);
                }

                List<float> all = new List<float>();
                int faceStep = 0;
                foreach (GMesh mesh in gMeshes)
                {
                    uint[] newFaces = new uint[mesh.Faces.Length];
                    float[] gpuArray;
                    // Decimated meshes carry one normal per point and take the per-point lookup;
                    // full-quality meshes take one normal per face entry.
                    if (quality == 1.0) gpuArray = CreateGPUarray(mesh, ref faceStep, newFaces);
                    else gpuArray = CreateGPUarray(mesh, ref faceStep, newFaces, true);
                    all.AddRange(gpuArray);
                    // ebo is the position this index array gets in allIndexes, and later in
                    // elementsBufferObject.
                    mesh.ebo = allIndexes.Count;
                    allIndexes.Add(newFaces);
                    FindMinMaxIdx(newFaces, out int minIdx, out int maxIdx);
                    mesh.startIdx = minIdx; mesh.endIdx = maxIdx;
                    mesh.amountOfIndices = newFaces.Length;
                }
                vbo = new float[all.Count];
                all.CopyTo(vbo);
            }

            /// <summary>
            /// For each mesh: unrolls it, splits positions, normals and UVs into separate lists,
            /// builds one triangle list per material group (or one list overall), reduces it with
            /// MeshDecimator, and wraps the result in a new GMesh with rebuilt material groups.
            /// </summary>
            private List<GMesh> DecimateMeshes(List<GMesh> gMeshes)
            {
                List<GMesh> decimatedAllMeshes = new List<GMesh>(gMeshes.Count);
                // With quality clamped to the range 0 to 1, the target count below stays between 0
                // and the input triangle count.
                quality = MathHelper.Clamp01(quality);

                foreach (GMesh mesh in gMeshes)
                {
                    // faceStep starts at 0 for each mesh, so newFaces is 0..n-1 over that mesh's
                    // unrolled corners.
                    int faceStep = 0;
                    uint[] newFaces = new uint[mesh.Faces.Length];

                    // Creating a list of unique vertex combinations/data (as done in PDB).
                    float[] gpuArray = CreateGPUarray(mesh, ref faceStep, newFaces);

                    List<float> coord = new List<float>();
                    List<float> norms = new List<float>();
                    List<float> uvs = new List<float>();
                    // Reads position (0-2), normal (3-5) and UV (17-18) from each 19-float corner.
                    for (int i = 0; i < gpuArray.Length; i += 19)
                    {
                        coord.Add(gpuArray[i]);
                        coord.Add(gpuArray[i + 1]);
                        coord.Add(gpuArray[i + 2]);
                        norms.Add(gpuArray[i + 3]);
                        norms.Add(gpuArray[i + 3 + 1]);
                        norms.Add(gpuArray[i + 3 + 2]);
                        uvs.Add(gpuArray[i + 17]);
                        uvs.Add(gpuArray[i + 17 + 1]);
                    }

                    Mesh mesh1 = null;

                    if (mesh.m_vMaterialGroups != null)
                    {
                        int[][] subMeshMaterialIndices = new int[mesh.m_vMaterialGroups.Count][];
                        for (int i = 0; i < subMeshMaterialIndices.Length; i++)
                        {
                            // Corners are unrolled in face order, so triangle f owns corners 3f,
                            // 3f+1 and 3f+2. Example: face 4 in a group maps to indices 12, 13,
                            // 14.
                            subMeshMaterialIndices[i] = new int[mesh.m_vMaterialGroups[i].m_vFaces.Length * 3];
                            int idSubM = 0;
                            for (int j = 0; j < mesh.m_vMaterialGroups[i].m_vFaces.Length; j++)
                            {
                                subMeshMaterialIndices[i][idSubM++] = mesh.m_vMaterialGroups[i].m_vFaces[j] * 3;
                                subMeshMaterialIndices[i][idSubM++] = mesh.m_vMaterialGroups[i].m_vFaces[j] * 3 + 1;
                                subMeshMaterialIndices[i][idSubM++] = mesh.m_vMaterialGroups[i].m_vFaces[j] * 3 + 2;
                            }
                        }
                        mesh1 = new Mesh(coord.ToArray(), subMeshMaterialIndices, norms.ToArray(), uvs.ToArray());
                    }
                    else
                        mesh1 = new Mesh(coord.ToArray(), newFaces, norms.ToArray(), uvs.ToArray());


                    // Counts input triangles over all submeshes; index arrays hold 3 entries per
                    // triangle.
                    int pTriCount = 0;
                    for (int i = 0; i < mesh1.indices.Length; i++)
                    {
                        pTriCount += mesh1.indices[i].Length / 3;
                    }


                    // Rounds up, so any nonzero quality keeps at least one triangle of a nonempty
                    // mesh. Example: 7 triangles at quality 0.5 gives ceil(3.5) = 4; 1000 at 0.3
                    // gives 300.
                    int targetTriCount = (int)Math.Ceiling(pTriCount * quality);
                    Console.WriteLine("Input: {0} vertices, {1} triangles (target {2})", mesh1.Vertices.Length, pTriCount, targetTriCount);

                    Stopwatch timer = new Stopwatch();
                    timer.Reset();
                    timer.Start();

                    DecimationAlgorithm decimater = MeshDecimation.CreateAlgorithm(Algorithm.Default);
                    decimater.Verbose = true;
                    var destMesh = MeshDecimation.DecimateMesh(decimater, mesh1, targetTriCount);
                    timer.Stop();


                    Vector3d[] dmesh = destMesh.Vertices;
                    int[][] meshindices = destMesh.GetSubMeshIndices();
                    GMesh gmshAux = new GMesh(mesh.Name, destMesh.GMeshVertices, destMesh.Indices, destMesh.GMeshUVs, destMesh.GMeshNormals, destMesh.Indices);
                    // Groups are cleared and rebuilt from the decimated submeshes by
                    // ApplyCorrectMaterialGroups; if the source had none they stay null.
                    gmshAux.m_vMaterialGroups = null;
                    ApplyCorrectMaterialGroups(gmshAux, mesh, destMesh.GetSubMeshIndices());
                    decimatedAllMeshes.Add(gmshAux);

                    int pOutTriCount = 0;
                    for (int i = 0; i < meshindices.Length; i++)
                    {
                        pOutTriCount += meshindices[i].Length / 3;
                    }
                    // Ratio of output to input triangles, e.g. 300 / 1000 = 0.3; with zero input
                    // triangles float division gives NaN instead of throwing.
                    float totalReduction = (float)pOutTriCount / (float)pTriCount;
                    float seconds = (float)timer.Elapsed.TotalSeconds;

                    Console.WriteLine("Output: {0} vertices, {1} triangles ({2} reduction; {3:0.0000} sec)", dmesh.Length, pOutTriCount, totalReduction, seconds);
                }

                return decimatedAllMeshes;
            }

            /// <summary>
            /// Gives newMesh one group per source group, in the same order and with the same name
            /// and material. Group k gets as many faces as submesh k has triangles, numbered on
            /// from the previous group. Example: submeshes of 30 and 12 indices give faces 0..9 and
            /// 10..13. uvFaces needs at least as many submeshes as the source has groups.
            /// </summary>
            private void ApplyCorrectMaterialGroups(GMesh newMesh, GMesh mesh, int[][] uvFaces)
            {
                if (mesh.m_vMaterialGroups == null) return;

                newMesh.m_vMaterialGroups = new List<GMesh.MaterialGroup>();
                int idxSubMesh = 0;
                int idxMesh = 0;
                foreach (var matgroup in mesh.m_vMaterialGroups)
                {
                    GMesh.MaterialGroup mg = new GMesh.MaterialGroup();
                    mg.m_sMaterialName = matgroup.m_sMaterialName;
                    mg.m_Material = matgroup.m_Material;
                    mg.m_vFaces = new int[uvFaces[idxSubMesh].Length / 3];
                    for (int i = 0; i < mg.m_vFaces.Length; i++)
                    {
                        mg.m_vFaces[i] = idxMesh++;
                    }
                    newMesh.m_vMaterialGroups.Add(mg);
                    idxSubMesh++;
                }
            }

            /// <summary>
            /// Smallest and largest index in the array; an empty array leaves int.MaxValue as min
            /// and int.MinValue as max.
            /// </summary>
            private void FindMinMaxIdx(uint[] newFaces, out int minIdx, out int maxIdx)
            {
                int Max = int.MinValue;
                int Min = int.MaxValue;
                foreach (var item in newFaces)
                {
                    if (item > Max) Max = (int)item;
                    if (item < Min) Min = (int)item;
                }

                minIdx = Min;
                maxIdx = Max;
            }


            /// <summary>
            /// Unrolls a mesh into one 19-float record per face entry. StoreMaterial fills the
            /// material slots first, then this loop writes position and normal, skips the 11
            /// material slots and writes the UV. newFaces[k] becomes k + facesStep, and facesStep
            /// grows by the face count so the next mesh's indices continue from there.
            /// </summary>
            private float[] CreateGPUarray(GMesh gMesh, ref int facesStep, uint[] newFaces, bool decimatedMesh = false)
            {
                float[] gpuArray = new float[gMesh.Faces.Length * 19];
                StoreMaterial(gpuArray, gMesh.m_vMaterialGroups);

                int idx = 0;
                int normalsIdx = 0;
                int mappingAllFacesIdxToUniquePointsIdxIdx = 0;
                for (int i = 1; i <= gMesh.Faces.Length; i++)
                {
                    int pointIdx = gMesh.Faces[i - 1];
                    // The UV index equals the point index unless UVfaces has one entry per face
                    // entry, in which case UVs are indexed through UVfaces.
                    int uvIdx = pointIdx;
                    if (gMesh.UVfaces.Length == gMesh.Faces.Length)
                    {
                        uvIdx = gMesh.UVfaces[i - 1];
                    }
                    // The normals are added some lines below...
                    if (pointIdx * 3 >= gMesh.Points.Length)
                        gpuArray[idx++] = (0);
                    else
                        gpuArray[idx++] = (gMesh.Points[pointIdx * 3]);
                    // Each coordinate whose index falls past the end of Points is written as 0.
                    if (pointIdx * 3 + 1 >= gMesh.Points.Length)
                        gpuArray[idx++] = (0);
                    else
                        gpuArray[idx++] = (gMesh.Points[pointIdx * 3 + 1]);
                    if (pointIdx * 3 + 2 >= gMesh.Points.Length)
                        gpuArray[idx++] = (0);
                    else
                        gpuArray[idx++] = (gMesh.Points[pointIdx * 3 + 2]);

                    // Full-quality meshes read Normals sequentially, three floats per face entry;
                    // decimated ones read the normal of the point.
                    gpuArray[idx++] = decimatedMesh ? gMesh.Normals[pointIdx * 3] : gMesh.Normals[normalsIdx++];
                    gpuArray[idx++] = decimatedMesh ? gMesh.Normals[pointIdx * 3 + 1] : gMesh.Normals[normalsIdx++];
                    gpuArray[idx++] = decimatedMesh ? gMesh.Normals[pointIdx * 3 + 2] : gMesh.Normals[normalsIdx++];
                    // Jumps from offset 6 to 17, leaving ambient, diffuse, specular, shininess and
                    // texture ID as StoreMaterial set them.
                    idx = idx + 11;
                    // The UV is written as 0 when UVs holds fewer than 2 × uvIdx + 1 values.
                    gpuArray[idx++] = gMesh.UVs.Length >= (uvIdx * 2) + 1 ? gMesh.UVs[uvIdx * 2] : 0f;
                    gpuArray[idx++] = gMesh.UVs.Length >= (uvIdx * 2) + 1 ? gMesh.UVs[(uvIdx * 2) + 1] : 0f;

                    // Example: with facesStep 6, entry 0 of this mesh gets index 6.
                    newFaces[i - 1] = (uint)((i - 1) + facesStep);

                    if (i % 3 == 0)
                        mappingAllFacesIdxToUniquePointsIdxIdx++;
                }
                facesStep = facesStep + gMesh.Faces.Length;

                return gpuArray;
            }


            /// <summary>
            /// Every record first gets white ambient, diffuse and specular, shininess 1 and texture
            /// ID -1. Each face listed in a group that has a material then gets that material on
            /// all three corners. Corner c of face f starts at f × 57 + c × 19, e.g. face 2 corner
            /// 1 gives 133, plus 6 for colors or 16 for the texture ID.
            /// </summary>
            private void StoreMaterial(float[] gpuArray, List<GMesh.MaterialGroup> matGroup)
            {
                // i starts at offset 6 of each record; j from 0 to 9 covers offsets 6 to 15, and i
                // + 10 is offset 16, the texture ID.
                for (int i = 6; i < gpuArray.Length; i += 19)
                {
                    for (int j = 0; j <= 9; j++)
                        gpuArray[i + j] = 1;
                    gpuArray[i + 10] = -1;
                }

                if (matGroup == null) return;

                foreach (var mg in matGroup)
                {
                    if (mg.m_Material == null || mg.m_vFaces == null) continue;
                    foreach (int face in mg.m_vFaces)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            StoreColorInfo(gpuArray, mg.m_Material, face * 19 * 3 + (i * 19) + ambientStartPos);
                            StoreTextureID(gpuArray, mg.m_Material, face * 19 * 3 + (i * 19) + textureIDStartPos);
                        }
                    }
                }
            }

            /// <summary>
            /// True only when, for every triangle, the texture IDs at offset 16 of its three
            /// corners (16, 35 and 54 within each 57-float triangle) are equal.
            /// </summary>
            private bool TrianglesHaveSetCorrectTextureIDs(float[] gpuArray)
            {
                bool success = true;
                for (int i = 16; i < gpuArray.Length; i += 57)//57 = 19 * 3
                {
                    if ((gpuArray[i] != gpuArray[i + 19] || gpuArray[i + 19] != gpuArray[i + 38]))
                    {
                        success = false;
                    }
                }

                return success;
            }


            /// <summary>
            /// Store the indices in the GPU
            /// </summary>
            /// <param name="indices">The indices information as a uint[]</param>
            public void StoreIndicesInGPU(uint[] indices)
            {
                // Each call creates a new buffer and appends its name, so positions in
                // elementsBufferObject follow call order.
                int ibo_elements = eGl.GenBuffer();
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, ibo_elements);
                GL.BufferData(BufferTarget.ElementArrayBuffer, indices.Length * sizeof(uint), indices, BufferUsageHint.StaticDraw);
                GL.BindBuffer(BufferTarget.ElementArrayBuffer, 0);
                elementsBufferObject.Add(ibo_elements);
            }

            /// <summary>
            /// Store all the vertex data in the GPU
            /// </summary>
            public void StoreVertexDataInGPU(float[] gpuArray)
            {
                // Overwrites vertexBufferObject with the new buffer name, copies the array into a
                // static-draw buffer and unbinds ArrayBuffer.
                vertexBufferObject = eGl.GenBuffer();
                GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferObject);
                GL.BufferData(BufferTarget.ArrayBuffer, gpuArray.Length * sizeof(float), gpuArray, BufferUsageHint.StaticDraw);
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            }

            /// <summary>
            /// Stores color/material info in the gpu array
            /// </summary>
            private void StoreColorInfo(float[] array, GMaterial material, int idx)
            {
                // Writes ten floats from idx: ambient, diffuse and specular RGB, then shininess.
                // These match offsets 6 to 15 when idx is a record's offset 6.
                int idxUpdate = 0;
                array[idx + idxUpdate++] = material.m_Ambient[0];
                array[idx + idxUpdate++] = material.m_Ambient[1];
                array[idx + idxUpdate++] = material.m_Ambient[2];

                array[idx + idxUpdate++] = material.m_Diffuse[0];
                array[idx + idxUpdate++] = material.m_Diffuse[1];
                array[idx + idxUpdate++] = material.m_Diffuse[2];
                array[idx + idxUpdate++] = material.m_Specular[0];
                array[idx + idxUpdate++] = material.m_Specular[1];
                array[idx + idxUpdate++] = material.m_Specular[2];
                array[idx + idxUpdate++] = material.m_fShininess;
            }

            /// <summary>
            /// Store the correct textureID of the face's texture in the array.
            /// </summary>
            /// <param name="array">The array that's going to store the information</param>
            /// <param name="material">The material (color, texture..) of the face</param>
            /// <param name="arrayIdx">array index</param>
            private void StoreTextureID(float[] array, GMaterial material, int arrayIdx)
            {
                // Writes the enumeration position of the material's texture path in
                // uniqueTextures. If the path is blank or was never registered, the -1 from
                // StoreMaterial stays. Example: keys a, b, c and path c give 2.
                if (material.m_TextureMap == null) return;
                if (string.IsNullOrWhiteSpace(material.m_TextureMap.m_sTextureFile)) return;
                string texPath = material.m_TextureMap.m_sTextureFile;
                int TextureUnit = 0;
                foreach (var filepath in uniqueTextures.Keys)
                {
                    if (filepath == texPath)
                    {
                        array[arrayIdx] = TextureUnit;
                    }
                    TextureUnit++;
                }
            }
        }

        /// <summary>
        /// Draw parameters for one mesh: startIdx, endIdx and amountOfIndices as CreateLODmodel set
        /// them on the mesh, ebo selecting the element buffer within the LOD, and activeTextures
        /// listing the texture positions to bind.
        /// </summary>
        public class DrawInfo
        {
            public int startIdx;
            public int endIdx;
            public int amountOfIndices;
            public int ebo;
            public List<int> activeTextures;
            public DrawInfo(int startIdx, int endIdx, int amountOfIndices, int ebo, List<int> activeTextures)
            {
                this.startIdx = startIdx;
                this.endIdx = endIdx;
                this.amountOfIndices = amountOfIndices;
                this.ebo = ebo;
                this.activeTextures = activeTextures;
            }
        }
    }
}

/*
 * Reads a binary 3D scene file into a ParsedInfo of node trees, materials and error messages.
 * ParseFile checks the header and version, then ReadNodes and WeirdCase build a filtered tree of
 * NodeInfo records under rootNode, keeping only names listed in nodeWords. A fixed sequence of
 * passes then walks that tree: global settings, geometry into MeshDetails, connection pairs, model
 * transforms, materials and textures, the model hierarchy as MeshNodes, and per-material face
 * groups. FillNewStructure turns these into ENode and EMaterial objects. All intermediate results
 * live in instance fields that are never reset, so one instance serves one file.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.MGeometry;
using CaltaTec.Model3DStructure;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace CaltaTec
{
    /// <summary>
    /// Every pass reads or fills the private lists below, so the passes called in ParseFile must
    /// run in their listed order.
    /// </summary>
    public class EFbxFile : IModel3DParser
    {
        #region PrivateFields
        /// <summary>
        /// Node names the parser keeps. CheckWords tests each record name against these values, and
        /// any record whose name is absent is skipped with its whole subtree, so later passes can
        /// rely on children lists holding only these names. Words.Faces maps to PolygonVertexIndex.
        /// </summary>
        private Dictionary<Words, string> nodeWords = new Dictionary<Words, string>
        {
            { Words.Objects,        "Objects" },
            { Words.Geometry,       "Geometry" },
            { Words.Properties70,   "Properties70" },
            { Words.Properties60,   "Properties60" },
            { Words.P,              "P" },
            { Words.Property,       "Property" },
            { Words.Vertices,       "Vertices" },
            { Words.Faces,          "PolygonVertexIndex" },
            { Words.LayerUV,        "LayerElementUV" },
            { Words.LayerNormal,    "LayerElementNormal" },
            { Words.Normals,        "Normals" },
            { Words.Materials,      "Materials" },
            { Words.NormalsIdx,     "NormalsIndex" },
            { Words.MapInfo,        "MappingInformationType" },
            { Words.RefInfo,        "ReferenceInformationType" },
            { Words.UV,             "UV" },
            { Words.UVidx,          "UVIndex" },
            { Words.LayerMaterial,  "LayerElementMaterial" },
            { Words.Model,          "Model" },
            { Words.Material,       "Material" },
            { Words.Video,          "Video" },
            { Words.Connections,    "Connections"},
            { Words.Connect,        "Connect" },
            { Words.GlobalSet,      "GlobalSettings"},
            { Words.C,              "C" },
        };
        /// <summary>
        /// Property names matched against the first property of P records. Besides driving the
        /// transform, material and global-setting lookups, WeirdCase uses this set to decide which
        /// P records to keep, so a name missing here is dropped in that layout.
        /// </summary>
        private Dictionary<Words, string> lclInfoWords = new Dictionary<Words, string>
        {
            { Words.PreRot,         "PreRotation" },
            { Words.LclPos,         "Lcl Translation" },
            { Words.LclRot,         "Lcl Rotation" },
            { Words.LclScal,        "Lcl Scaling" },
            { Words.Color,          "Color" },
            { Words.ColorRGB,       "ColorRGB" },
            { Words.GeoPos,         "GeometricTranslation" },
            { Words.GeoRot,         "GeometricRotation" },
            { Words.GeoScal,        "GeometricScaling" },
            { Words.AColor,         "AmbientColor" },
            { Words.DColor,         "DiffuseColor" },
            { Words.SColor,         "SpecularColor" },
            { Words.Shininess,      "Shininess" },
            { Words.UpAxis,         "UpAxis" },
            { Words.UpAxisSign,     "UpAxisSign" },
            { Words.FrontAxis,      "FrontAxis" },
            { Words.FrontAxisSign,  "FrontAxisSign" },
            { Words.CordAxis,       "CoordAxis" },
            { Words.CordAxisSign,   "CoordAxisSign" },
            { Words.ScaleFactor,    "UnitScaleFactor" }
        };
        /// <summary>
        /// connectsFrom, connectsTo and additionalTxt are parallel: entry i of each comes from the
        /// same connection record, linking a 'from' id to a 'to' id. A 'to' id of 0 marks a
        /// top-level object for AssemblyNodes7100Later.
        /// </summary>
        private List<long> connectsFrom = new List<long>();
        private List<long> connectsTo = new List<long>();
        /// <summary>
        /// Optional fourth property of each connection, or an empty string, so the index stays
        /// aligned with the two id lists.
        /// </summary>
        private List<string> additionalTxt = new List<string>();
        /// <summary>
        /// Filled by StoreGlobalSettings; scaleValue starts at 1 so a file without a scale entry
        /// leaves the metafile scale untouched.
        /// </summary>
        private GlobalSettings glSet = new GlobalSettings();
        /// <summary>
        /// One MeshDetails per Geometry record, in file order; matched by meshID against connection
        /// ids and by meshName against MeshNodes.key.
        /// </summary>
        private List<MeshDetails> meshes = new List<MeshDetails>();
        /// <summary>
        /// Top-level MeshNodes trees built by AssemblyNodes7100Later and walked by
        /// FillNewStructure.
        /// </summary>
        private List<MeshNodes> nodes = new List<MeshNodes>();
        private List<Material> materials = new List<Material>();
        /// <summary>
        /// The 23 bytes every binary file must start with: the 21-byte ASCII text including its
        /// trailing NUL, then 0x1A and 0. CheckHeader compares them one by one.
        /// </summary>
        private readonly byte[] mandatoryStart = Encoding.ASCII.GetBytes("Kaydara FBX Binary  \0" + (char)0x1A + "\0");
        /// <summary>
        /// Synthetic parent for all top-level records; the store passes search its children by
        /// name.
        /// </summary>
        private NodeInfo rootNode = new NodeInfo { Name = "RootNode" };
        /// <summary>
        /// Scratch state for the Geometry record being read: each entry of faceIndexes is one
        /// polygon's vertex indexes, and the same entry of guideIdxs holds that polygon's
        /// triangles. Both are cleared after each mesh so the index-mapping helpers always start
        /// from the current mesh's first polygon.
        /// </summary>
        private List<List<uint>> faceIndexes = new List<List<uint>>();
        private List<List<uint[]>> guideIdxs = new List<List<uint[]>>();
        private List<EVector3D> parentOffset = new List<EVector3D>();
        /// <summary>
        /// Transform and type data of every Model record, filled by StoreLocalInfo and searched by
        /// modelID when building the hierarchy and applying materials.
        /// </summary>
        private List<MeshConnectionInfo> allMshConnInfo = new List<MeshConnectionInfo>();
        /// <summary>
        /// Version number read right after the header bytes; 7100 or above is required.
        /// </summary>
        private uint version;
        /// <summary>
        /// Keys shared by nodeWords and lclInfoWords; each member names exactly one string in one
        /// of the two dictionaries.
        /// </summary>
        public enum Words
        {
            MapInfo, RefInfo,
            Objects, Properties70, Properties60, P, Property,
            Vertices, Faces,
            LayerNormal, Normals, Materials, NormalsIdx,
            Model, Connections,
            Geometry, LayerUV, LayerMaterial, UV, UVidx,
            C, Connect,
            PreRot, LclRot, LclPos, LclScal, GeoRot, GeoPos, GeoScal,
            Color, ColorRGB, Material, AColor, DColor, SColor, Shininess,
            Video,
            GlobalSet, UpAxis, UpAxisSign, FrontAxis, FrontAxisSign, CordAxis, CordAxisSign, ScaleFactor
        }
        #endregion
        #region PublicMethods
        /// <summary>
        /// Returns a new ParsedInfo whose allNodes, allMaterials and errors lists are filled in
        /// place through the local aliases below. Malformed input throws InvalidDataException,
        /// while a version below 7100 returns early with only an error message. Because all parse
        /// state sits in fields, calling this twice on one instance merges both files' data.
        /// </summary>
        public ParsedInfo ParseFile(string filePath)
        {
            ParsedInfo model = new ParsedInfo();
            List<ENode> allNodes = model.allNodes;
            List<EMaterial> allMaterials = model.allMaterials;
            List<string> errors = model.errors;
            // The first text line decides the path: the binary header text contains 'Binary', so
            // the file is reopened for byte reading; any other first line takes the text path.
            StreamReader streamReder = new StreamReader(filePath);
            string firstLine = streamReder.ReadLine();
            if (firstLine.Contains("Binary"))
            {
                // The text reader is closed first so the binary reader starts on a fresh stream at
                // offset zero and only one handle stays open.
                streamReder.Dispose();
                using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    // 21# of bytes 'Kaydara FBX Binary  \x00' + [0x1a, 0x00] 
                    if (!CheckHeader(reader))
                    {
                        reader.Dispose();
                        throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                    }
                    // The four bytes after the header are the version number; 7400 passes, while
                    // 7000 produces the message '7v is lower version...', since 7000 / 1000 gives
                    // 7.
                    version = reader.ReadUInt32();
                    if (version < 7100)
                    {
                        errors.Add($"{(float)version / 1000}v is lower version than 7.1v and so is not supported");
                        return model;
                    }
                    // Reads every top-level record into rootNode until the end of the stream.
                    ParseNodes(reader);
                }
            }
            else
            {
                streamReder.Dispose();
                // Adds nothing to rootNode, so StoreGlobalSettings below finds no GlobalSettings
                // record and throws InvalidDataException for this path.
                ParseASCII();
            }

            // The passes depend on each other's fields: StoreMeshesInfo fills meshes;
            // MakeUniqueMeshNames renames them before AssemblyNodes7100Later copies names into
            // MeshNodes.key; AssemblyConnections fills the connection lists before StoreLocalInfo
            // links textures and before the hierarchy and material passes read them;
            // StoreLocalInfo fills allMshConnInfo and materials before AssemblyNodes7100Later and
            // ApplyMaterials use them.
            StoreGlobalSettings();
            StoreMeshesInfo(errors);
            MakeUniqueMeshNames();
            AssemblyConnections();
            StoreLocalInfo(filePath, errors);
            AssemblyNodes7100Later();
            ApplyMaterials();
            // Writes the sidecar scale and rotation file from glSet when needed; FillNewStructure
            // then converts the collected data into the output lists.
            SaveMetaFileIfNeeded(filePath);
            FillNewStructure(allNodes, allMaterials, errors);

            return model;
        }
        #endregion

        #region GenerateNewStructure
        /// <summary>
        /// Builds the metafile path from the model's directory and file name with a backslash
        /// separator and the .met extension. An existing metafile is never overwritten, and nothing
        /// is written when neither a scale nor an axis rotation applies.
        /// </summary>
        private void SaveMetaFileIfNeeded(string filepath)
        {
            string dirPath = Path.GetDirectoryName(filepath);
            string filename = Path.GetFileNameWithoutExtension(filepath);
            string metafilePath = dirPath + "\\" + filename + ".met";
            // if metafile alread exists just quick return
            if (File.Exists(metafilePath)) return;
            bool save = false;
            E3DModelTreeHandler handler = new E3DModelTreeHandler();
            // save scale factor
            if (glSet.scaleValue != 1.0)
            {
                // Any scale other than 1 is applied equally to X, Y and Z; a scale factor of 2.54,
                // for example, sets all three to 2.54f.
                handler.UpdateScaleX((float)glSet.scaleValue);
                handler.UpdateScaleY((float)glSet.scaleValue);
                handler.UpdateScaleZ((float)glSet.scaleValue);
                save = true;
            }
            // if CoordAxis & UpAxis & FrontAxis == (0, 1, 2)
            // rotate on 90 degree on X axis
            if (glSet.CordAxis == 0 && glSet.UpAxis == 1 && glSet.FrontAxis == 2)
            {
                // Only this exact axis triple triggers the rotation; other orders and the three
                // sign fields are not consulted.
                handler.UpdateRotX(90);
                save = true;
            }

            // save stays false when neither block ran, so no empty metafile is created.
            if (save)
            {
                Utilities.MetaFile newMetaFile = new Utilities.MetaFile(handler);
                newMetaFile.save(metafilePath);
            }

        }
        /// <summary>
        /// Converts every parsed Material to an EMaterial, then appends the default material so
        /// meshes without material groups can find it by Utilities.defaultMaterial. Only then are
        /// the node trees converted, since FillNodes looks materials up in allMaterials by name.
        /// </summary>
        private void FillNewStructure(List<ENode> allNodes, List<EMaterial> allMaterials, List<string> errors)
        {
            foreach (Material mat in materials)
            {
                EMaterial newMat = new EMaterial(mat.name, mat.shininess, mat.m_aAmbient, mat.m_aDiffuse, mat.m_aSpecular, mat.texturePath, mat.bumpPath);
                allMaterials.Add(newMat);
            }
            allMaterials.Add(new EMaterial(Utilities.defaultMaterial));

            foreach (MeshNodes nodeInfo in nodes)
            {
                FillNodes(nodeInfo, allNodes, allMaterials);
            }
        }
        /// <summary>
        /// Recursively converts one MeshNodes and its subtree to ENode objects, appending to
        /// parentNode's children or, when parentNode is null, to allNodes. A mesh with more than
        /// one material group becomes an empty transform node whose children are one node per
        /// material; the model's own children are then attached under the last of those material
        /// nodes.
        /// </summary>
        private void FillNodes(MeshNodes nodeInfo, List<ENode> allNodes, List<EMaterial> allMaterials, ENode parentNode = null)
        {
            EMesh newMesh = null;
            ENode lastNode = null;

            float m_fRotAngle_deg = 0;
            float m_fRotAxisX = 0;
            float m_fRotAxisY = 0;
            float m_fRotAxisZ = 0;
            // Collapses pre-rotation and local rotation into one angle in degrees and an axis for
            // the ENode constructors below.
            ExtractRotationAngleAndAxis(nodeInfo, out m_fRotAngle_deg, out m_fRotAxisX, out m_fRotAxisY, out m_fRotAxisZ);
            if (nodeInfo.isMesh)
            {
                // The mesh is found through key, the meshName copied in InitializeNode7100Later;
                // SingleOrDefault throws if two meshes share that name and returns null when none
                // matches.
                MeshDetails meshDet = meshes.SingleOrDefault(x => x.meshName == nodeInfo.key);

                // The first group's material is the initial choice; a mesh without groups gets the
                // default material appended in FillNewStructure.
                EMaterial mat = meshDet.materialGroups.Count > 0 ? allMaterials.SingleOrDefault(x => x.Name == meshDet.materialGroups[0].m_sMaterialName)
                            : allMaterials.SingleOrDefault(x => x.Name == Utilities.defaultMaterial);



                // The mesh receives the raw lists from MeshDetails: vertices and triangles plus
                // the per-triangle normal and uv index arrays produced by
                // SplitIndexesAccordingToTriangles.
                newMesh = new EMesh(meshDet.meshName, Utilities.UnfoldVector3(meshDet.vertices),
                Utilities.UnfoldVector3(meshDet.normals), Utilities.UnfoldVector2(meshDet.uvs),
                Utilities.UnfoldVector3(meshDet.faces), Utilities.UnfoldVector3(meshDet.normalIndexes),
                Utilities.UnfoldVector3(meshDet.uvIndexes), mat);

                // split mesh according to materials
                // since one mesh can have more than one material
                if (meshDet.materialGroups.Count > 1)
                {
                    // make one parent and children node array to assemble as 3D object
                    ENode emptyNode = new ENode(nodeInfo.nodeName, parentNode == null ? null : parentNode, nodeInfo.m_Translation.ToFloatArray(),
                        nodeInfo.pivot.ToFloatArray(), m_fRotAngle_deg, new float[] { m_fRotAxisX, m_fRotAxisY, m_fRotAxisZ }, nodeInfo.m_Scaling.ToFloatArray());

                    // it's a child node
                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(emptyNode);
                    }
                    else // it's a root node
                    {
                        allNodes.Add(emptyNode);
                    }

                    // From here on the empty node is the parent, so every material child below
                    // lands under it rather than in allNodes.
                    parentNode = emptyNode;
                    int matIdx = 0;
                    foreach (MaterialGroup matGroup in meshDet.materialGroups)
                    {

                        // Every group's material must exist in allMaterials; its facesAppliedTo
                        // dictionary then records this group's face list per mesh name, and only
                        // the first group to use that material for a given mesh name is recorded.
                        mat = allMaterials.SingleOrDefault(x => x.Name == matGroup.m_sMaterialName);
                        // record faces per material
                        Dictionary<string, List<uint>> material_faces = mat.facesAppliedTo;

                        // if the meshName already exist skip else add the key to the dictionary
                        if (!material_faces.Keys.Contains(meshDet.meshName))
                            material_faces.Add(meshDet.meshName, matGroup.m_aFaces);

                        // newMesh is reused for every group, so its material is replaced before
                        // each split and each resulting mesh is built for the current group's
                        // material.
                        newMesh.material = mat;

                        EMesh mesh = Utilities.SplitMeshAccordingToMaterials(newMesh);

                        // Material children are named with suffixes _0, _1 and so on, and get
                        // zero-filled translation, pivot, rotation axis and scaling arrays,
                        // leaving the transform to the empty parent.
                        ENode node = new ENode(nodeInfo.nodeName + $"_{matIdx}", parentNode == null ? null : parentNode,
                            new float[3], new float[3], 0f, new float[3], new float[3], mesh);

                        // Only the last material child is remembered, so the model's own children
                        // are attached there.
                        if (matIdx == meshDet.materialGroups.Count - 1)
                        {
                            lastNode = node;
                        }

                        if (parentNode != null)
                        {
                            parentNode.ChildrenNodes.Add(node);
                        }
                        else // it's a root node
                        {
                            allNodes.Add(node);
                        }

                        matIdx++;
                    }

                }
                else
                {
                    // One material or none: a single node carries both the transform and the mesh.
                    lastNode = new ENode(nodeInfo.nodeName, parentNode == null ? null : parentNode, nodeInfo.m_Translation.ToFloatArray(),
                        nodeInfo.pivot.ToFloatArray(), m_fRotAngle_deg, new float[] { m_fRotAxisX, m_fRotAxisY, m_fRotAxisZ }, nodeInfo.m_Scaling.ToFloatArray(), newMesh);

                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(lastNode);
                    }
                    else // it's a root node
                    {
                        allNodes.Add(lastNode);
                    }
                }
            }
            else
            {
                // Models that are not mesh bodies become transform-only nodes.
                lastNode = new ENode(nodeInfo.nodeName, parentNode == null ? null : parentNode, nodeInfo.m_Translation.ToFloatArray(),
                    nodeInfo.pivot.ToFloatArray(), m_fRotAngle_deg, new float[] { m_fRotAxisX, m_fRotAxisY, m_fRotAxisZ }, nodeInfo.m_Scaling.ToFloatArray());

                if (parentNode != null)
                {
                    parentNode.ChildrenNodes.Add(lastNode);
                }
                else // it's a root node
                {
                    allNodes.Add(lastNode);
                }
            }


            // loop through children nodes
            foreach (var child in nodeInfo.children)
            {
                // Each child recurses with lastNode, the node just created or the last material
                // child, as its parent.
                FillNodes(child, allNodes, allMaterials, lastNode);
            }

        }

        /// <summary>
        /// Turns the node's Euler rotations into an axis-angle pair. Index 0 of each quaternion is
        /// used as the scalar part: the angle is 2·acos(w) in degrees, so w = 0.7071 gives about 90
        /// degrees, and the axis is the raw vector part, not rescaled to unit length here. Without
        /// any rotation flag the outputs stay zero.
        /// </summary>
        private static void ExtractRotationAngleAndAxis(MeshNodes nodeInfo, out float m_fRotAngle_deg, out float m_fRotAxisX, out float m_fRotAxisY, out float m_fRotAxisZ)
        {
            // define default returning results
            m_fRotAngle_deg = 0f;
            m_fRotAxisX = 0;
            m_fRotAxisY = 0;
            m_fRotAxisZ = 0;

            // has both pre & cur rotations
            if (nodeInfo.lclRot && nodeInfo.preRot)
            {
                float[] quatPreRotation = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_PreRotation[0], nodeInfo.m_PreRotation[1], nodeInfo.m_PreRotation[2]);
                float[] curQuatRotation = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_Rotation[0], nodeInfo.m_Rotation[1], nodeInfo.m_Rotation[2]);

                EQuaternion q1 = new EQuaternion(quatPreRotation[0], quatPreRotation[1], quatPreRotation[2], quatPreRotation[3]);
                EQuaternion q2 = new EQuaternion(curQuatRotation[0], curQuatRotation[1], curQuatRotation[2], curQuatRotation[3]);

                // The order of transform should be pre then cur
                EQuaternion q = q2 * q1;

                // Same angle formula as the single-rotation cases below, applied to the combined
                // quaternion's a as scalar and b, c, d as vector parts.
                m_fRotAngle_deg = (float)(2d * Math.Acos(q.a) * (180 / Math.PI));
                m_fRotAxisX = (float)q.b;
                m_fRotAxisY = (float)q.c;
                m_fRotAxisZ = (float)q.d;
                return;
            }

            // only has cur rotation
            if (nodeInfo.lclRot)
            {
                // Only the local rotation is set, so its quaternion converts directly.
                float[] quatCurRotation = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_Rotation[0], nodeInfo.m_Rotation[1], nodeInfo.m_Rotation[2]);
                m_fRotAngle_deg = (float)(2d * Math.Acos(quatCurRotation[0]) * (180 / Math.PI));
                m_fRotAxisX = quatCurRotation[1];
                m_fRotAxisY = quatCurRotation[2];
                m_fRotAxisZ = quatCurRotation[3];
                return;
            }

            // only has pre rotation
            if (nodeInfo.preRot)
            {
                float[] quatPreRotation = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_PreRotation[0], nodeInfo.m_PreRotation[1], nodeInfo.m_PreRotation[2]);
                m_fRotAngle_deg = (float)(2d * Math.Acos(quatPreRotation[0]) * (180 / Math.PI));
                m_fRotAxisX = quatPreRotation[1];
                m_fRotAxisY = quatPreRotation[2];
                m_fRotAxisZ = quatPreRotation[3];
                return;
            }

            // the case when there's no rotation will return default results
        }
        #endregion

        #region ParsingBinaryFiles
        /// <summary>
        /// Reads exactly mandatoryStart.Length bytes and stops at the first mismatch; a file
        /// shorter than that makes ReadByte throw EndOfStreamException.
        /// </summary>
        private bool CheckHeader(BinaryReader reader)
        {
            foreach (var c in mandatoryStart)
            {
                if (c != reader.ReadByte()) return false;
            }

            return true;
        }
        /// <summary>
        /// Each ReadNodes call consumes or skips one record and rootNode collects the kept ones;
        /// the loop ends at the end of the stream, including after a trailing all-zero record.
        /// </summary>
        private void ParseNodes(BinaryReader reader)
        {
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                ReadNodes(reader, rootNode);
            }
        }
        /// <summary>
        /// Reads a 13-byte record header: end offset as an absolute stream position, property
        /// count, a skipped 4-byte field and a one-byte name length, followed by the name. Kept
        /// records get their properties and then their nested records parsed into parent's tree;
        /// all others are skipped by jumping to endOffset.
        /// </summary>
        private void ReadNodes(BinaryReader reader, NodeInfo parent)
        {
            uint endOffset = reader.ReadUInt32();
            uint propertyCount = reader.ReadUInt32();
            reader.ReadUInt32();

            byte nameLength = reader.ReadByte();
            string nodeName = Encoding.ASCII.GetString(reader.ReadBytes(nameLength));


            // A zero name length with a non-zero end offset is handed to WeirdCase, which rereads
            // the header in a wider layout; the end offset from the first four bytes still bounds
            // the record.
            if (nameLength == 0 && endOffset != 0)
            {
                uint tempEndOffset = endOffset;

                WeirdCase(reader, parent, tempEndOffset);
                return;
            }

            // A record whose end offset is 0 terminates a list of nested records; its 13 header
            // bytes are already consumed, so returning leaves the reader just past it.
            if (endOffset == 0)
            {
                return;
            }

            // check if we need to parse this node
            if (CheckWords(nodeName))
            {
                NodeInfo node = new NodeInfo() { Name = nodeName };
                parent.child.Add(node);

                // Properties must be read in order before nested records, since each one advances
                // the reader by its own encoded length.
                for (int i = 0; i < propertyCount; i++)
                {
                    node.properties.Add(ParseProperty(reader));
                }

                // Nested records fill the space up to endOffset. Once fewer than 13 bytes remain,
                // less than one header, the reader jumps straight to endOffset, skipping any
                // terminator bytes.
                long sentinelBlockLength = endOffset - reader.BaseStream.Position;
                while (sentinelBlockLength > 0)
                {
                    ReadNodes(reader, node);
                    sentinelBlockLength = endOffset - reader.BaseStream.Position;
                    if (sentinelBlockLength < 13)
                    {
                        sentinelBlockLength = 0;
                        reader.BaseStream.Position = endOffset;
                    }
                }
            }
            else // if not skip it
            {
                // Unwanted records cost no parsing: properties and nested records are skipped
                // together.
                reader.BaseStream.Position = endOffset;
            }

        }

        /// <summary>
        /// Appends '_default_' and the list index to each mesh name, so 'Cube' at index 2 becomes
        /// 'Cube_default_2' and no two meshes share a name. Must run before AssemblyNodes7100Later,
        /// which copies these names into MeshNodes.key for FillNodes to look up.
        /// </summary>
        private void MakeUniqueMeshNames()
        {
            for (int i = 0; i < meshes.Count; i++)
            {
                string name = meshes[i].meshName;
                if (meshes.Exists(x => x.meshName == name))
                {
                    meshes[i].meshName += $"_default_{i}";
                }
            }
        }

        /// <summary>
        /// Reads axis and unit settings from the GlobalSettings record's Properties70 list into
        /// glSet; a missing GlobalSettings record throws InvalidDataException. Each P entry needs
        /// at least five properties: index 0 is the setting name and index 4 its value, cast to int
        /// for axes and signs and to double for the scale, so a value stored with another type
        /// throws InvalidCastException.
        /// </summary>
        private void StoreGlobalSettings()
        {
            // get one node to node index to reduce the loop count
            // because not all objects are interested for us
            int globalSetIndex = -1;
            for (int i = 0; i < rootNode.child.Count; i++)
            {
                // find needed node
                if (rootNode.child[i].Name == nodeWords[Words.GlobalSet])
                {
                    globalSetIndex = i;
                    break;
                }
            }
            if (globalSetIndex < 0)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            // loop through children nodes
            foreach (var child in rootNode.child[globalSetIndex].child)
            {
                // Other children of GlobalSettings are ignored.
                if (child.Name != nodeWords[Words.Properties70]) continue;

                // reach to the node
                foreach (var node in child.child)
                {
                    // check needed P
                    if (node.Name != nodeWords[Words.P] || node.properties.Count < 5) continue;


                    if ((string)node.properties[0] == lclInfoWords[Words.UpAxis])
                    {
                        glSet.UpAxis = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.UpAxisSign])
                    {
                        glSet.UpAxisSign = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.FrontAxis])
                    {
                        glSet.FrontAxis = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.FrontAxisSign])
                    {
                        glSet.FrontAxisSign = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.CordAxis])
                    {
                        glSet.CordAxis = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.CordAxisSign])
                    {
                        glSet.CordAxisSign = (int)node.properties[4];
                    }
                    else if ((string)node.properties[0] == lclInfoWords[Words.ScaleFactor])
                    {
                        glSet.scaleValue = (double)node.properties[4];
                    }
                }
            }
        }
        /// <summary>
        /// Two passes. The first follows connections material, then model, then geometry: for each
        /// material id found on the 'from' side, the 'to' id names a model; every connection into
        /// that model whose 'from' id equals a mesh's meshID adds a MaterialGroup named after the
        /// material to that mesh, at most once per name. The second pass fills each group's face
        /// indexes from the mesh's per-polygon material indexes.
        /// </summary>
        private void ApplyMaterials()
        {
            // referring to the connectsFrom & connectsTo lists check if the material has same ID
            // if that's the case then connectsTo value which is model ID is used to check meshes
            foreach (var mat in materials)
            {
                for (int i = 0; i < connectsFrom.Count; i++)
                {
                    if (connectsFrom[i] == mat.id)
                    {
                        long modelIDkey = connectsTo[i];

                        foreach (MeshConnectionInfo item in allMshConnInfo)
                        {

                            if (modelIDkey == item.modelID)
                            {
                                // meshID holds the model id here; the loop below looks for objects
                                // connected into that model.
                                long meshID = item.modelID;
                                // from here is used to find mesh info with connectsFrom & connectsTo lists
                                // and compared to the object type is mesh and has same ID that connectsFrom has
                                for (int k = 0; k < connectsTo.Count; k++)
                                {
                                    if (meshID == connectsTo[k])
                                    {
                                        // if it's found that mesh and material has connection
                                        // found that mesh with ID connectsFrom
                                        // and label the node with the material
                                        long meshIDFromMeshLst = connectsFrom[k];
                                        for (int j = 0; j < meshes.Count; j++)
                                        {
                                            if (meshIDFromMeshLst == meshes[j].meshID)
                                            {
                                                MeshDetails det = meshes[j];
                                                // decide the index of the meterial group
                                                // and add to a list
                                                if (!det.materialGroups.Exists(x => x.m_sMaterialName == mat.name))
                                                {
                                                    det.materialGroups.Add(new MaterialGroup(mat.name));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Groups are compared to layer indexes by their position j in materialGroups, which is
            // the order materials were met in the first pass.
            for (int i = 0; i < meshes.Count; i++)
            {
                MeshDetails det = meshes[i];

                // only need mesh with connected materials
                // and without default materials
                if (!det.materialsIndexes.Contains(-1))
                {
                    for (int j = 0; j < det.materialGroups.Count; j++)
                    {
                        MaterialGroup grp = det.materialGroups[j];

                        // means only one material is applied to all faces
                        if (det.materialsIndexes.Count == 1 || det.materialsIndexes.Count == 0)
                        {
                            for (int k = 0; k < det.faces.Count; k++)
                            {
                                grp.m_aFaces.Add((uint)k);
                            }
                        }
                        else
                        {
                            // has more than one material
                            // only storing those faces that a material is applied to
                            for (int k = 0; k < det.materialsIndexes.Count; k++)
                            {
                                // Entry k of materialsIndexes is the material of polygon k, so
                                // indexes [0, 1, 1] give group 0 face 0 and group 1 faces 1 and 2.
                                if (j == det.materialsIndexes[k])
                                {
                                    grp.m_aFaces.Add((uint)k);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // the default material shifts the material indexes by one
                    for (int j = 0; j < det.materialGroups.Count; j++)
                    {
                        MaterialGroup grp = det.materialGroups[j];

                        // means only one material is applied to all faces
                        if (det.materialsIndexes.Count == 1 || det.materialsIndexes.Count == 0)
                        {
                            for (int k = 0; k < det.faces.Count; k++)
                            {
                                grp.m_aFaces.Add((uint)k);
                            }
                        }
                        else
                        {
                            // has more than one material
                            // only storing those faces that a material is applied to
                            for (int k = 0; k < det.materialsIndexes.Count; k++)
                            {
                                // With the shift, indexes [-1, 0, 0] put face 0 in group 0 and
                                // faces 1 and 2 in group 1.
                                if (j == det.materialsIndexes[k] + 1)
                                {
                                    grp.m_aFaces.Add((uint)k);
                                }
                            }
                        }

                    }
                }
            }

        }
        /// <summary>
        /// Builds one MeshDetails per Geometry record under Objects: vertices, triangles, normals
        /// and uvs with their index arrays, and per-polygon material indexes. Fewer than two
        /// top-level records or a missing Objects record throws InvalidDataException. Within a
        /// Geometry record the polygon list must come before the layer records, because the normal
        /// and uv index helpers read polygons from faceIndexes.
        /// </summary>
        private void StoreMeshesInfo(List<string> errors)
        {
            // only meshes
            // represent Objects
            if (rootNode.child.Count < 2)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }
            // get one node to node index to reduce the loop count
            // because not all objects are interested for us
            int objIndex = -1;
            for (int i = 0; i < rootNode.child.Count; i++)
            {
                // find needed node
                if (rootNode.child[i].Name == nodeWords[Words.Objects])
                {
                    objIndex = i;
                    break;
                }
            }
            if (objIndex < 0)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            // loop through children nodes
            foreach (var child in rootNode.child[objIndex].child)
            {
                // check for a geometry node
                if (child.Name != nodeWords[Words.Geometry])
                    continue;

                // Names arrive from FindText in 'Class::Name' form, so index 1 of the split is the
                // object name; a name without '::' makes that index throw
                // IndexOutOfRangeException, and a blank name is replaced by 'WithoutName' plus the
                // id in the constructor.
                string meshName = "";
                if (child.properties.Count > 1)
                {
                    meshName = (string)child.properties[1];
                    meshName = meshName.Split(new string[] { "::" }, StringSplitOptions.None)[1];
                }

                // create new one to store the mesh info
                MeshDetails newMesh = new MeshDetails((long)child.properties[0], meshName);

                // reach properties
                foreach (var node in child.child)
                {
                    // found Vertices
                    if (node.Name == nodeWords[Words.Vertices])
                    {
                        // Exactly one property, a list of doubles, is required; RetrieveVertices
                        // groups it into x, y, z triples.
                        if (node.properties.Count == 0 || node.properties.Count > 1)
                        {
                            throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                        }
                        newMesh.vertices = RetrieveVertices<double>((List<double>)node.properties[0]);
                    }
                    // found Faces
                    else if (node.Name == nodeWords[Words.Faces])
                    {
                        // will be used to skip vertices that does not have uv
                        // since parsing is by triangles
                        if (node.properties.Count > 1 || newMesh.vertices == null)
                        {
                            // stop further parsing
                            throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                        }
                        // RetrieveFaces returns triangles and, as a side effect, fills faceIndexes
                        // and guideIdxs for this mesh.
                        newMesh.faces = RetrieveFaces((List<int>)node.properties[0], newMesh.vertices);
                    }
                    // found Normals
                    else if( node.Name == nodeWords[Words.LayerNormal])
                    {
                        // all properties of LayerNormal
                        if (node.child.Count < 3)
                        {
                            continue;
                        }
                        if (node.child[0].Name == nodeWords[Words.MapInfo] && node.child[0].properties.Count > 0)
                        {
                            newMesh.normalsmapInfo = (string)node.child[0].properties[0];
                        }
                        if (node.child[1].Name == nodeWords[Words.RefInfo] && node.child[1].properties.Count > 0)
                        {
                            newMesh.normalsrefInfo = (string)node.child[1].properties[0];

                        }
                        if (node.child[2].Name == nodeWords[Words.Normals] && node.child[2].properties.Count > 0)
                        {
                            // cast List<double> to List<float> and store normals as floats
                            List<double> temp = (List<double>)node.child[2].properties[0];
                            List<float> tempVector = new List<float>(temp.Count);
                            foreach (var x in temp)
                            {
                                tempVector.Add((float)x);
                            }
                            temp.Clear();
                            newMesh.normals = RetrieveVertices<float>(tempVector);
                        }
                        // direct stored as many as indexes therefore it does not have any case only depends on MappinInformation
                        if (node.child.Count == 3)
                        {
                            RetrieveNormalsIndexesDirect(newMesh, errors);
                        }
                        // there are some additional properties
                        // NormalsIndex
                        else if (node.child.Count == 4 && node.child[3].Name == nodeWords[Words.NormalsIdx] && node.child[3].properties.Count > 0)
                        {
                            RetrieveNormalsIndexes((List<int>)node.child[3].properties[0], newMesh, errors);
                        }
                    }
                    // found UV coordinates
                    else if (node.Name == nodeWords[Words.LayerUV])
                    {
                        // all properties of LayerUV
                        if (node.child.Count < 3)
                        {
                            continue;
                        }
                        if (node.child[0].Name == nodeWords[Words.MapInfo] && node.child[0].properties.Count > 0)
                        {
                            newMesh.UVmapInfo = (string)node.child[0].properties[0];
                        }
                        if (node.child[1].Name == nodeWords[Words.RefInfo] && node.child[1].properties.Count > 0)
                        {
                            newMesh.UVrefInfo = (string)node.child[1].properties[0];

                        }
                        if (node.child[2].Name == nodeWords[Words.UV] && node.child[2].properties.Count > 0)
                        {
                            // cast List<double> to List<float> and store uvs as floats
                            List<double> temp = (List<double>)node.child[2].properties[0];
                            List<float> tempVector = new List<float>(temp.Count);
                            foreach (var x in temp)
                            {
                                tempVector.Add((float)x);
                            }
                            temp.Clear();
                            // RetrieveUVs groups the floats into u, v pairs.
                            newMesh.uvs = RetrieveUVs(tempVector);
                        }
                        // direct stored as many as indexes therefore it does not have any case only depends on MappinInformation
                        if (node.child.Count == 3)
                        {
                            RetrieveUVIndexesDirect(newMesh, errors);
                        }
                        // there are some additional properties
                        // UVIndex
                        else if (node.child.Count == 4 && node.child[3].Name == nodeWords[Words.UVidx] && node.child[3].properties.Count > 0)
                        {

                            RetrieveUVIndexes((List<int>)node.child[3].properties[0], newMesh, errors);
                        }
                    }
                    else if (node.Name == nodeWords[Words.LayerMaterial])
                    {
                        // all properties of LayerMaterial
                        if (node.child.Count < 3)
                        {
                            continue;
                        }
                        if (node.child[0].Name == nodeWords[Words.MapInfo] && node.child[0].properties.Count > 0)
                        {
                            newMesh.materialMapInfo = (string)node.child[0].properties[0];
                        }
                        if (node.child[1].Name == nodeWords[Words.RefInfo] && node.child[1].properties.Count > 0)
                        {
                            newMesh.materialRefInfo = (string)node.child[1].properties[0];

                        }
                        if (node.child[2].Name == nodeWords[Words.Materials] && node.child[2].properties.Count > 0)
                        {
                            newMesh.materialsIndexes.AddRange((List<int>)node.child[2].properties[0]);
                        }
                    }
                }
                // Turns the per-polygon normal and uv indexes into per-triangle ones before the
                // scratch lists are cleared for the next Geometry record.
                SplitIndexesAccordingToTriangles(newMesh);
                // clear temp values so will not overlfow
                guideIdxs.Clear();
                faceIndexes.Clear();
                meshes.Add(newMesh);
            }
        }
        /// <summary>
        /// Rebuilds uvIndexes and normalIndexes from one array per polygon into one int[3] per
        /// triangle, in the order of the triangles returned by RetrieveFaces. For each triangle
        /// corner it searches the polygon's vertex list for that vertex and takes the index at the
        /// matching position: polygon [4, 5, 6, 7] with uv indexes [10, 11, 12, 13] and triangle
        /// [4, 6, 7] gives [10, 12, 13]. With no polygons, or neither index list, nothing changes.
        /// </summary>
        private void SplitIndexesAccordingToTriangles(MeshDetails newMesh)
        {
            if (faceIndexes.Count == 0) return;
            bool uvIdx = newMesh.uvIndexes.Count > 0;
            bool normalIdx = newMesh.normalIndexes.Count > 0;
            if (!uvIdx && !normalIdx) return;

            // Copies are needed because the originals are cleared and refilled below while their
            // per-polygon values are still being read.
            List<int[]> temp_uvIndexes = new List<int[]>();
            temp_uvIndexes.AddRange(newMesh.uvIndexes);
            List<int[]> temp_normIndexes = new List<int[]>();
            temp_normIndexes.AddRange(newMesh.normalIndexes);
            newMesh.uvIndexes.Clear();
            newMesh.normalIndexes.Clear();

            // guideIdxs is supposed to have the same amount of indices
            for (int fc = 0; fc < guideIdxs.Count; fc++)
            {
                List<uint[]> guides = guideIdxs[fc];
                List<uint> faces = faceIndexes[fc];

                foreach (var guide in guides)
                {
                    if ((uvIdx | normalIdx))
                    {
                        int[] uvIdxs = new int[3];
                        int[] normalIdxs = new int[3];
                        // find out where is first index of triangle in original faces
                        for (int idxGuide = 0; idxGuide < guide.Length; idxGuide++)
                        {
                            // All positions are scanned, so a vertex that appears twice in one
                            // polygon takes the index of its last occurrence.
                            for (int idxF = 0; idxF < faces.Count; idxF++)
                            {
                                if (guide[idxGuide] == faces[idxF])
                                {
                                    if (uvIdx)
                                        uvIdxs[idxGuide] = temp_uvIndexes[fc][idxF];
                                    if (normalIdx)
                                        normalIdxs[idxGuide] = temp_normIndexes[fc][idxF];
                                }
                            }
                        }
                        // if current face got indices push them to the uvIndexes
                        if (uvIdx)
                            newMesh.uvIndexes.Add(uvIdxs);
                        if (normalIdx)
                            newMesh.normalIndexes.Add(normalIdxs);
                    }
                    // UVIndexes does not exist
                    else if ((uvIdx | normalIdx))
                    {
                        //  assigning triangle
                        //  since only pickup face indices which are triangle for all of them
                        int[] guideint = new int[guide.Length];
                        for (int idxGuide = 0; idxGuide < guide.Length; idxGuide++)
                        {
                            guideint[idxGuide] = (int)guide[idxGuide];
                        }
                        // if current face got indices push them to the uvIndexes
                        if (uvIdx)
                            newMesh.uvIndexes.Add(guideint);
                        if (normalIdx)
                            newMesh.normalIndexes.Add(guideint);
                    }
                }
            }
        }
        
        /// <summary>
        /// normals specified directly without index to index
        /// therefore amount of faces equal to the amount of normals
        /// </summary>
        /// <param name="newMesh"></param>
        private void RetrieveNormalsIndexesDirect(MeshDetails newMesh, List<string> errors)
        {
            // With ByPolygonVertex and Direct there is one normal per polygon corner, so a running
            // counter numbers the corners: polygons of 3 and 4 corners give [0, 1, 2] and [3, 4,
            // 5, 6].
            if (newMesh.normalsmapInfo == "ByPolygonVertex" && newMesh.normalsrefInfo == "Direct")
            {
                int directIdx = 0;
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = directIdx++;
                    }
                    newMesh.normalIndexes.Add(temp);
                }
            }
            else if (newMesh.normalsmapInfo == "ByVertice" && newMesh.normalsrefInfo == "Direct")
            {
                // With ByVertice and Direct there is one normal per vertex, so each corner's
                // normal index equals its vertex index.
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = (int)delIdxs[j];
                    }
                    newMesh.normalIndexes.Add(temp);
                }
            }
            else
            {
                // Other combinations add an error and leave normalIndexes empty, so the split step
                // then sees no normal indexes.
                errors.Add("Something wrong when mapping normals since file did not provide specific indices");
            }
        }
        /// <summary>
        /// For ByPolygonVertex with IndexToDirect the file supplies one index per polygon corner,
        /// consumed in corner order across all polygons of the mesh; list must hold at least as
        /// many entries as there are corners, or the read throws ArgumentOutOfRangeException.
        /// </summary>
        private void RetrieveNormalsIndexes( List<int> list, MeshDetails newMesh, List<string> errors)
        {
            if (newMesh.normalsmapInfo == "ByPolygonVertex" && newMesh.normalsrefInfo == "IndexToDirect")
            {
                int currentIdx = 0;
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = list[currentIdx++];
                    }
                    newMesh.normalIndexes.Add(temp);
                }
            }
            else if (newMesh.normalsmapInfo == "ByVertice" && newMesh.normalsrefInfo == "IndexToDirect")
            {
                errors.Add("Mapping normals ByVertice - IndexToDirect has not been implemented yet");
            }
            else
            {
                errors.Add("Something wrong when mapping normals");
            }
        }
        /// <summary>
        /// Same mapping rules as RetrieveNormalsIndexesDirect, producing uvIndexes; unsupported
        /// combinations add the same error text as the normals version.
        /// </summary>
        private void RetrieveUVIndexesDirect(MeshDetails newMesh, List<string> errors)
        {
            if (newMesh.UVmapInfo == "ByPolygonVertex" && newMesh.UVrefInfo == "Direct")
            {
                int directIdx = 0;
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = directIdx++;
                    }
                    newMesh.uvIndexes.Add(temp);
                }
            }
            else if (newMesh.UVmapInfo == "ByVertice" && newMesh.UVrefInfo == "Direct")
            {
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = (int)delIdxs[j];
                    }
                    newMesh.uvIndexes.Add(temp);
                }
            }
            else
            {
                errors.Add("Something wrong when mapping normals since file did not provide specific indices");
            }
        }
        /// <summary>
        /// Same corner-order consumption as RetrieveNormalsIndexes, producing uvIndexes.
        /// </summary>
        private void RetrieveUVIndexes( List<int> list, MeshDetails newMesh, List<string> errors)
        {
            if (newMesh.UVmapInfo == "ByPolygonVertex" && newMesh.UVrefInfo == "IndexToDirect")
            {
                int currentIdx = 0;
                for (int i = 0; i < faceIndexes.Count; i++)
                {
                    List<uint> delIdxs = faceIndexes[i];
                    int[] temp = new int[delIdxs.Count];
                    for (int j = 0; j < delIdxs.Count; j++)
                    {
                        temp[j] = list[currentIdx++];
                    }
                    newMesh.uvIndexes.Add(temp);
                }
            }
            else if (newMesh.UVmapInfo == "ByVertice" && newMesh.UVrefInfo == "IndexToDirect")
            {
                errors.Add("Mapping uvs ByVertice - IndexToDirect has not been implemented yet");
            }
            else
            {
                errors.Add("Something wrong when mapping uvs");
            }
        }

        /// <summary>
        /// Reads every Model, Material and Video record under Objects. Models become
        /// MeshConnectionInfo entries with local and geometric transforms; materials get colours
        /// and shininess and are added under a unique name; videos resolve an image next to the
        /// model and set it as texturePath of materials reached through connections. Needs the
        /// lists from AssemblyConnections. Malformed Model or Material records throw
        /// InvalidDataException.
        /// </summary>
        private void StoreLocalInfo(string file, List<string> errors)
        {
            // Suffix counter shared by all duplicate material names in this call: the first
            // duplicate of 'Mat' becomes 'Mat0', and the next duplicate of any name gets 1.
            int cnt = 0;

            // represent Objects
            if (rootNode.child.Count < 2)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            // get one node to node index to reduce the loop count
            // because not all objects are interested for us
            int objIndex = -1;
            for (int i = 0; i < rootNode.child.Count; i++)
            {
                // find needed node
                if (rootNode.child[i].Name == nodeWords[Words.Objects])
                {
                    objIndex = i;
                    break;
                }
            }
            if (objIndex < 0)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            // loop through children nodes
            foreach (var child in rootNode.child[objIndex].child)
            {
                // store Model node info
                if (child.Name == nodeWords[Words.Model])
                {
                    // A model needs id, name and type properties and exactly one child, its
                    // Properties70 list, whose P entries are read below.
                    if (child.properties.Count < 3 || child.child.Count != 1)
                    {
                        throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                    } 
                    MeshConnectionInfo modelInfo = new MeshConnectionInfo();
                    modelInfo.modelID = (long)child.properties[0];

                    // get node name from custom type which is "ObjectName:TypeName"
                    string modelName = ((string)child.properties[1]).Split(new string[] { "::" }, StringSplitOptions.None)[1];
                    modelInfo.modelName = modelName;

                    // Type text 'Mesh' marks a mesh body that later gets a mesh key; every other
                    // type becomes a Parent transform node.
                    modelInfo.modelTp = (MeshConnectionInfo.ModelType)((string)child.properties[2] == "Mesh" ?
                        MeshConnectionInfo.ModelType.MeshBody : MeshConnectionInfo.ModelType.Parent);

                    // all transformations exist for one node
                    // overrides default values

                    // here stored only node specific transformation values
                    // there are others which and included with ObjectType == Geometry
                    // those values are Geometric ones

                    foreach (var item in child.child[0].child)
                    {
                        if (item.Name != nodeWords[Words.P])
                        {
                            // contains unneeded value
                            continue;
                        }

                        // Each transform entry stores its name at index 0 and x, y, z at indexes 4
                        // to 6, hence the minimum of seven properties.
                        if ((string)item.properties[0] == lclInfoWords[Words.PreRot])
                        {

                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }
                            {
                                modelInfo.preRot = true;
                                // Rotation angles pass through ConvertValue, which flips their
                                // sign; translations and scales are kept as read.
                                modelInfo.preRotation = new EVector3D(ConvertValue((double)item.properties[4]),
                                    ConvertValue((double)item.properties[5]), ConvertValue((double)item.properties[6]));
                            }
                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.LclPos])
                        {
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.lclPos = true;
                            modelInfo.lclPosition = new EVector3D((double)item.properties[4],
                                (double)item.properties[5], (double)item.properties[6]);

                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.LclRot])
                        {
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.lclRot = true;
                            modelInfo.lclRotation = new EVector3D(ConvertValue((double)item.properties[4]),
                                ConvertValue((double)item.properties[5]), ConvertValue((double)item.properties[6]));
                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.LclScal])
                        {
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.lclScal = true;
                            modelInfo.lclScaling = new EVector3D((double)item.properties[4],
                                (double)item.properties[5], (double)item.properties[6]);
                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.GeoPos])
                        {
                            // geometric 
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.geoPos = true;
                            modelInfo.geoPosition = new EVector3D((double)item.properties[4],
                                (double)item.properties[5], (double)item.properties[6]);

                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.GeoRot])
                        {
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.geoRotation = new EVector3D(ConvertValue((double)item.properties[4]),
                                ConvertValue((double)item.properties[5]), ConvertValue((double)item.properties[6]));
                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.GeoScal])
                        {
                            if (item.properties.Count < 7)
                            {
                                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                            }

                            modelInfo.geoScal = true;
                            modelInfo.geoScaling = new EVector3D((double)item.properties[4],
                                (double)item.properties[5], (double)item.properties[6]);
                        }
                        else
                        {
                            // contains unneeded value
                            continue;
                        }

                    }
                    allMshConnInfo.Add(modelInfo);
                }
                else if (child.Name == nodeWords[Words.Material])
                {
                    if (child.properties.Count < 3 || child.child.Count != 1)
                    {
                        throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                    }
                    // The name gets a suffix only when another material already took it.
                    string mat_Name_temporary = ((string)child.properties[1]).Split(new string[] { "::" }, StringSplitOptions.None)[1];
                    List<string> allNames = materials.Select(m => m.name).ToList();
                    if (allNames.Exists(e => e == mat_Name_temporary))
                    {
                        mat_Name_temporary += cnt.ToString();
                        cnt++;
                    }

                    allNames.Clear();
                    Material mat = new Material(mat_Name_temporary);
                    mat.id = (long)child.properties[0];

                    foreach (var item in child.child[0].child)
                    {
                        if (item.Name != nodeWords[Words.P])
                        {
                            // contains unneeded value
                            continue;
                        }
                        // Ambient
                        if ((string)item.properties[0] == lclInfoWords[Words.AColor])
                        {
                            // Colour entries store r, g, b at indexes 4 to 6 and shininess at
                            // index 4; alpha keeps its constructor value of 1.
                            mat.m_aAmbient[0] = (float)(double)item.properties[4];
                            mat.m_aAmbient[1] = (float)(double)item.properties[5];
                            mat.m_aAmbient[2] = (float)(double)item.properties[6];
                        }
                        // Diffuse
                        else if ((string)item.properties[0] == lclInfoWords[Words.DColor])
                        {
                            mat.m_aDiffuse[0] = (float)(double)item.properties[4];
                            mat.m_aDiffuse[1] = (float)(double)item.properties[5];
                            mat.m_aDiffuse[2] = (float)(double)item.properties[6];
                        }
                        // Specular
                        else if ((string)item.properties[0] == lclInfoWords[Words.SColor])
                        {
                            mat.m_aSpecular[0] = (float)(double)item.properties[4];
                            mat.m_aSpecular[1] = (float)(double)item.properties[5];
                            mat.m_aSpecular[2] = (float)(double)item.properties[6];
                        }
                        else if ((string)item.properties[0] == lclInfoWords[Words.Shininess])
                        {
                            mat.shininess = (float)(double)item.properties[4];
                        }
                        else
                        {
                            // contains unneeded value
                            continue;
                        }
                    }
                    CheckAmbientAndDiffuseAndModifyAccordingly(mat);
                    // A name that still collides after the suffix, such as a suffixed 'Mat0'
                    // another material already uses, drops this material.
                    if (!materials.Exists(x => x.name == mat.name))
                    {
                        materials.Add(mat);
                    }
                }
                else if (child.Name == nodeWords[Words.Video] && child.properties.Count >= 3 && child.child.Count == 1)
                {
                    // The video's id, followed below through the connection lists.
                    long vidCnt = (long)child.properties[0];
                    string vidName = ((string)child.properties[1]).Split(new string[] { "::" }, StringSplitOptions.None)[1];
                    string imageOriginal = "";
                    NodeInfo NodeTemporary = child.child[0];
                    // The image path is taken from the first P entry when it has exactly five
                    // properties, matching the 'Path' entries WeirdCase keeps; only the last path
                    // segment is used, split on '/' or, failing that, on '\'.
                    if (NodeTemporary.Name == nodeWords[Words.Properties70] && NodeTemporary.child.Count >= 1)
                    {
                        NodeInfo NodeTemporary2 = NodeTemporary.child[0];
                        if (NodeTemporary2.Name == nodeWords[Words.P])
                        {
                            if (NodeTemporary2.properties.Count == 5)
                            {
                                string temp = (string)NodeTemporary2.properties[4];
                                string[] collectedDirectories = temp.Split(new char[] { '/' });
                                if (collectedDirectories.Length == 1)
                                    collectedDirectories = temp.Split(new char[] { '\\' });
                                imageOriginal = collectedDirectories[collectedDirectories.Length - 1];
                            }
                        }
                    }

                    string fullImagePath = "";
                    bool imageExists = false;

                    // A .tga name is reported as an error and its extension replaced by png, so a
                    // converted copy next to the model is looked for instead.
                    if (Path.GetExtension(imageOriginal) == ".tga")
                    {
                        errors.Add("Please convert this texture " + imageOriginal + " to .png in order to become visible");
                        imageOriginal = imageOriginal.Replace("tga", "png");
                    }
                    else if (Path.GetExtension(imageOriginal) == ".TGA")
                    {
                        errors.Add("Please convert this texture " + imageOriginal + " to .png in order to become visible");
                        imageOriginal = imageOriginal.Replace("TGA", "png");
                    }

                    FileInfo FileInformation = new FileInfo(file);
                    // try to find with relative patname
                    // in file path
                    if (File.Exists(FileInformation.Directory.FullName + "\\" + imageOriginal))
                    {
                        fullImagePath = FileInformation.Directory.FullName + "\\" + imageOriginal;
                        imageExists = true;
                    }

                    // try to find image under a folder named 'textures'
                    // in file path
                    else if (File.Exists(FileInformation.Directory.FullName + @"\Textures\" + imageOriginal))
                    {
                        fullImagePath = FileInformation.Directory.FullName + @"\Textures\" + imageOriginal;
                        imageExists = true;
                    }
                    // try to find with path texture
                    // in file path
                    else if (File.Exists(FileInformation.Directory.FullName + @"\textures\" + imageOriginal))
                    {
                        fullImagePath = FileInformation.Directory.FullName + @"\textures\" + imageOriginal;
                        imageExists = true;
                    }
                    if (imageExists)
                    {
                        // Chain of connections: the first loop finds where the video id points,
                        // the second finds connections from that target, whose 'to' id is compared
                        // with material ids. Only a material whose texturePath is still empty is
                        // set, so the first resolved image wins, and only materials read earlier
                        // under Objects are reachable.
                        for (int i = 0; i < connectsFrom.Count; i++)
                        {
                            if (connectsFrom[i] == vidCnt)
                            {
                                long connectsTo = this.connectsTo[i];
                                for (int j = 0; j < connectsFrom.Count; j++)
                                {
                                    if (connectsFrom[j] == connectsTo)
                                    {

                                        string itsType = additionalTxt[j];

                                        long materialId = this.connectsTo[j];

                                        foreach (var material in materials)
                                        {
                                            if (materialId == material.id && string.IsNullOrWhiteSpace(material.texturePath))
                                            {
                                                material.texturePath = fullImagePath;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An ambient channel still at 1 while the diffuse channel is not 1 becomes a quarter of
        /// the diffuse value, so diffuse 0.8 gives ambient 0.2. Channels are handled independently
        /// and alpha is untouched.
        /// </summary>
        private void CheckAmbientAndDiffuseAndModifyAccordingly(Material mat)
        {
            if (mat.m_aAmbient[0] == 1.0f && mat.m_aDiffuse[0] != 1f)
            {
                mat.m_aAmbient[0] = 0.25f * mat.m_aDiffuse[0];
            }
            if (mat.m_aAmbient[1] == 1.0f && mat.m_aDiffuse[1] != 1f)
            {
                mat.m_aAmbient[1] = 0.25f * mat.m_aDiffuse[1];
            }
            if (mat.m_aAmbient[2] == 1.0f && mat.m_aDiffuse[2] != 1f)
            {
                mat.m_aAmbient[2] = 0.25f * mat.m_aDiffuse[2];
            }
        }

        /// <summary>
        /// Copies every record under Connections into the three parallel lists: property 1 as the
        /// 'from' id, property 2 as the 'to' id, property 3 as optional text; property 0 is not
        /// read. A missing Connections record, fewer than two top-level records, or an entry with
        /// fewer than three properties throws InvalidDataException.
        /// </summary>
        private void AssemblyConnections()
        {
            // only connections
            // represent Objects
            if (rootNode.child.Count < 2)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            // get one node to node index to reduce the loop count
            // because not all objects are interested for us
            int connectIndex = -1;
            for (int i = 0; i < rootNode.child.Count; i++)
            {
                // find needed node
                if (rootNode.child[i].Name == nodeWords[Words.Connections])
                {
                    connectIndex = i;
                    break;
                }
            }
            if (connectIndex < 0)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }

            foreach (var node in rootNode.child[connectIndex].child)
            {
                // properties 3 or 4
                if (node.properties.Count < 3)
                {
                    throw new InvalidDataException("File is malformed. Try convert it instead and retry");
                }
                connectsFrom.Add((long)node.properties[1]);
                connectsTo.Add((long)node.properties[2]);
                if (node.properties.Count >= 4)
                {
                    additionalTxt.Add((string)node.properties[3]);
                }
                else
                {
                    additionalTxt.Add("");
                }
                
            }
        }

        /// <summary>
        /// Returns the negated value for every input: 30 gives -30, -30 gives 30, and 0 stays 0.
        /// </summary>
        private double ConvertValue(double value)
        {
            if (value <= 0) return Math.Abs(value);
            return -value;
        }
        /// <summary>
        /// Groups a flat list into consecutive triples, adding one on every third element, so [1,
        /// 2, 3, 4, 5, 6, 7] yields two vectors and the trailing 7 is dropped.
        /// </summary>
        private List<T[]> RetrieveVertices<T>(List<T> list)
        {
            List<T[]> vertices = new List<T[]>();

            // load coordinates based on 3 elements
            for (int j = 0; j < list.Count; j++)
            {
                if ((j + 1) % 3 == 0) // x y z
                {
                    vertices.Add(new T[] { list[j - 2], list[j - 1], list[j] });
                }
            }

            return vertices;
        }
        /// <summary>
        /// Pairs consecutive floats into u, v arrays; an odd last value is dropped.
        /// </summary>
        private List<float[]> RetrieveUVs(List<float> list)
        {
            List<float[]> vertices = new List<float[]>();

            // load coordinates based on 2 elements
            for (int j = 0; j < list.Count; j++)
            {
                if ((j + 1) % 2 == 0) // u v
                {
                    vertices.Add(new float[] { list[j - 1], list[j] });
                }
            }

            return vertices;
        }
        /// <summary>
        /// Splits the flat polygon index list at negative entries, each marking a polygon's last
        /// corner stored as minus the index minus one: [0, 1, -3] is polygon [0, 1, 2]. Each
        /// polygon is copied into faceIndexes, triangulated by Utilities.TriangulateFaces into
        /// guideIdxs, and its triangles appended to the returned list. Values after the last
        /// negative entry never form a polygon.
        /// </summary>
        private List<uint[]> RetrieveFaces(List<int> list, List<double[]> vertices)
        {
            List<uint[]> guideFaces = new List<uint[]>();

            // store indexes of triangle faces
            List<uint> iso = new List<uint>();
            for (int j = 0; j < list.Count; j++)
            {
                if (list[j] >= 0) // positive index
                    iso.Add((uint)list[j]);
                else // negative index
                {
                    // convert to positive value and shift to zero from 1
                    iso.Add((uint)(Math.Abs(list[j]) - 1));

                    // store guide faces in the purpose of Mapping normals to the ByPolygonVertex
                    // store original faces in the purpose of calculating offset index to find position in normal list

                    List<uint> temp = new List<uint>();
                    // have to store values in different memory locations
                    foreach (var i in iso)
                    {
                        temp.Add(i);
                    }

                    faceIndexes.Add(temp);

                    List<uint[]> guides = Utilities.TriangulateFaces(iso, vertices);
                    guideIdxs.Add(guides);

                    foreach (var item in guides)
                    {
                        guideFaces.Add(item);
                    }

                    iso.Clear();
                }


            }
            return guideFaces;
        }
        #endregion

        #region WeirdCase
        /// <summary>
        /// In cases that node has length  == 0
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="parent"></param>
        /// <param name="nodeEnd"></param>
        private void WeirdCase(BinaryReader reader, NodeInfo parent, uint nodeEnd)
        {
            // last property_count field has 3 bytes replace it to the other field where is supposed to be
            // move backwards one byte
            reader.BaseStream.Position -= 1;

            // read 3 offsets to modify the last two fields

            // in order to avoid overspread while assigned different values do not store
            uint secondEndOffset = reader.ReadUInt32();
            // The record still ends at the offset read in ReadNodes.
            uint endOffset = nodeEnd;
            // After stepping back over the zero length byte, the header is read as four 4-byte
            // fields and a length byte, 25 bytes from the record start instead of 13; the value
            // taken as propertyCount comes from bytes 16 to 19 of the record.
            uint propertyCount = reader.ReadUInt32();

            reader.ReadUInt32();


            byte nameLength = reader.ReadByte();
            string nodeName = Encoding.ASCII.GetString(reader.ReadBytes(nameLength));

            // check if we need to parse this node
            if (CheckWords(nodeName))
            {
                NodeInfo node = new NodeInfo() { Name = nodeName };
                parent.child.Add(node);

                // Property counts are fixed per record name here: three for Geometry, Model, C,
                // Material and Video, and one for the array and layer-info records.
                if (nodeName == nodeWords[Words.Geometry]
                    || nodeName == nodeWords[Words.Model]
                    || nodeName == nodeWords[Words.C] || nodeName == nodeWords[Words.Material]
                    || nodeName == nodeWords[Words.Video])
                {
                    for (int i = 0; i < 3; i++)
                    {
                        node.properties.Add(ParseProperty(reader));
                    }
                }
                else if (nodeName == nodeWords[Words.Vertices]
                    || nodeName == nodeWords[Words.Faces]
                    || nodeName == nodeWords[Words.UV] || nodeName == nodeWords[Words.UVidx]
                    || nodeName == nodeWords[Words.LayerUV] || nodeName == nodeWords[Words.LayerNormal]
                    || nodeName == nodeWords[Words.Normals] || nodeName == nodeWords[Words.NormalsIdx]
                    || nodeName == nodeWords[Words.MapInfo] || nodeName == nodeWords[Words.RefInfo])
                {
                    // in this case things get rational
                    // it has only one argument second index is filled stuffs
                    node.properties.Add(ParseProperty(reader));
                }
                // P entries are read one property at a time: a name from lclInfoWords takes six
                // more, seven in all, matching the index 4 to 6 reads later; 'Path' takes four
                // more, five in all, as the Video lookup expects; any other P entry is removed
                // from its parent.
                if (nodeName == nodeWords[Words.P])
                {
                    // one more specific case
                    node.properties.Add(ParseProperty(reader));
                    if (CheckLocalInfo((string)node.properties[node.properties.Count - 1]))
                    {
                        // the last property is the one we just added above
                        // and then until it is specified one of mandatory words we do not store those references
                        for (int i = 0; i < 6; i++)
                        {
                            node.properties.Add(ParseProperty(reader));
                        }
                    }
                    // Path option is for video
                    else if ((string)node.properties[node.properties.Count - 1] == "Path")
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            node.properties.Add(ParseProperty(reader));
                        }
                    }
                    else
                    {
                        parent.child.RemoveAt(parent.child.Count - 1);

                    }
                }
                // LayerElementMaterial is the only record in this layout that uses the count read
                // from the header.
                if (nodeName == nodeWords[Words.LayerMaterial])
                {

                    for (int i = 0; i < (int)propertyCount; i++)
                    {
                        node.properties.Add(ParseProperty(reader));
                    }
                }

                // Same nested-record loop as in ReadNodes, bounded by the end offset from the
                // first header read.
                long sentinelBlockLength = endOffset - reader.BaseStream.Position;
                while (sentinelBlockLength > 0)
                {
                    ReadNodes(reader, node);
                    sentinelBlockLength = endOffset - reader.BaseStream.Position;
                    if (sentinelBlockLength < 13)
                    {
                        sentinelBlockLength = 0;
                        reader.BaseStream.Position = endOffset;
                    }
                }
            }
            else // if not skip it
            {
                reader.BaseStream.Position = endOffset;
            }
        }
        #endregion

        #region HelperMethods
        /// <summary>
        /// Linear search over the nodeWords values; decides which records ReadNodes and WeirdCase
        /// keep.
        /// </summary>
        private bool CheckWords(string word)
        {
            foreach (var pair in nodeWords)
            {
                if (pair.Value == word) return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search over the lclInfoWords values; WeirdCase uses it to decide how many
        /// properties a P entry has.
        /// </summary>
        private bool CheckLocalInfo(string word)
        {
            foreach (var pair in lclInfoWords)
            {
                if (pair.Value == word) return true;
            }

            return false;
        }

        /// <summary>
        /// Reads one property: a type code byte, then a value whose size depends on the code.
        /// Scalars return boxed values, 'S' a string via FindText, 'R' a byte array checked against
        /// the remaining stream, 'd' and 'i' lists via the array readers. Callers cast these
        /// objects directly, so 'I' must arrive as int, 'D' as double and 'L' as long. Any other
        /// code returns null after consuming only the code byte.
        /// </summary>
        private object ParseProperty(BinaryReader reader)
        {
            char dType = (char)reader.ReadByte();

            switch (dType)
            {
                case 'Y': // short              
                    return reader.ReadInt16();
                case 'C': // boolean      one byte      
                    // The raw byte is returned as a char, not as a bool.
                    return (char)reader.ReadByte();
                case 'I': // integer           
                    return reader.ReadInt32();
                case 'F': // float       
                    return reader.ReadSingle();
                case 'D': // double             
                    return reader.ReadDouble();
                case 'L': // long                 
                    return reader.ReadInt64();
                case 'S':
                    return FindText(reader);
                case 'R': // binary data       
                    int dataLength = reader.ReadInt32();
                    EnsureAvailable(reader, dataLength);
                    return reader.ReadBytes(dataLength);
                case 'd':
                    return ArrayOfDoubles(reader);
                case 'i':
                    return ArrayOfIntegers(reader);
            }

            // should not come here unless something unordinary in file has been occured
            return null;
        }

        // stored data describes vertices
        private List<double> ArrayOfDoubles(BinaryReader reader)
        {
            // array length
            int arrLength = reader.ReadInt32();

            // 0 nothing compressed, 1 zlib compressed
            int encoding = reader.ReadInt32();

            // compressed length
            int compLength = reader.ReadInt32();
            // intRef is where the array data ends: the position after the three header ints plus
            // the stored byte length.
            long intRef = reader.BaseStream.Position + compLength;
            List<double> array = new List<double>();
            // if the data isn't compressed
            if (encoding == 0)
            {
                // Uncompressed data is read in place, arrLength doubles of 8 bytes each, which
                // leaves the reader at intRef.
                for (int i = 0; i < arrLength; ++i)
                {
                    try
                    {
                        array.Add(reader.ReadDouble());
                    }
                    catch (InvalidDataException)
                    {
                        throw new InvalidDataException("File has malformed compressed data");
                    }
                }
                return array;
            }

            // read in array data
            else if (encoding == 1)
            {
                // skip two bytes of header information          
                reader.BaseStream.Position += 2;
                // The two skipped bytes are the zlib header, which DeflateStream does not accept;
                // the rest, including the trailing checksum, is passed in and only arrLength
                // values are decoded. An OutOfMemoryException returns whatever was decoded so far.
                EnsureAvailable(reader, (long)compLength - 2);

                try
                {
                    using (MemoryStream ms = new MemoryStream(reader.ReadBytes(compLength - 2)))
                    {
                        BinaryReader reader2 = new BinaryReader(new DeflateStream(ms, CompressionMode.Decompress));

                        for (int i = 0; i < arrLength; ++i)
                        {
                            try
                            {
                                array.Add(reader2.ReadDouble());
                            }
                            catch (InvalidDataException)
                            {
                                throw new InvalidDataException("File has malformed compressed data");
                            }
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Or some alternative to call when out of memory
                    return array;
                }
            }
            else // not supported encoding type 
                return array;

            // The compressed bytes were read in full, so this leaves the reader at the end of the
            // array either way.
            reader.BaseStream.Position = intRef;

            return array;
        }

        /// <summary>
        /// Same layout and decoding as ArrayOfDoubles with 4-byte integers; after compressed data
        /// the reader is set back to reference, the end of the array data.
        /// </summary>
        private List<int> ArrayOfIntegers(BinaryReader reader)
        {
            // array length
            int arrLength = reader.ReadInt32();

            // 0 nothing compressed, 1 zlib compressed
            int encoding = reader.ReadInt32();

            // compressed length
            int compLength = reader.ReadInt32();
            long reference = reader.BaseStream.Position + compLength;
            List<int> array = new List<int>();
            // if the data isn't compressed
            if (encoding == 0)
            {
                for (int i = 0; i < arrLength; ++i)
                {
                    try
                    {
                        array.Add(reader.ReadInt32());
                    }
                    catch (InvalidDataException)
                    {
                        throw new InvalidDataException("File has malformed compressed data");
                    }
                }
            }
            // read in array data
            else if (encoding == 1)
            {
                // skip two bytes of header information          
                reader.BaseStream.Position += 2;
                EnsureAvailable(reader, (long)compLength - 2);
                try
                {
                    using (MemoryStream ms = new MemoryStream(reader.ReadBytes(compLength - 2)))
                    {

                        BinaryReader reader2 = new BinaryReader(new DeflateStream(ms, CompressionMode.Decompress));
                        for (int i = 0; i < arrLength; ++i)
                        {
                            try
                            {
                                array.Add(reader2.ReadInt32());
                            }
                            catch (InvalidDataException)
                            {
                                throw new InvalidDataException("File has malformed compressed data");
                            }
                        }
                    }

                    // reset data reader to the end of compressed array
                    reader.BaseStream.Position = reference;

                }
                catch (OutOfMemoryException)
                {
                    // Or some alternative to call when out of memory
                    return array;
                }
            }
            else // not supported encoding type 
                return array;

            return array;
        }

        /// <summary>
        /// Throws InvalidDataException when count is negative or exceeds the bytes left, before any
        /// large read or allocation is attempted.
        /// </summary>
        private static void EnsureAvailable(BinaryReader reader, long count)
        {
            if (count < 0 || count > reader.BaseStream.Length - reader.BaseStream.Position)
            {
                throw new InvalidDataException("File is malformed. Try convert it instead and retry");
            }
        }

        private void ParseASCII()
        {
            // parsing ASCII not realized yet 
            // there is no sample for ascii types
        }
        #endregion

        #region AssemblyNodes7100andMore
        /// <summary>
        /// Builds the MeshNodes hierarchy: every connection whose 'to' id is 0 names a top-level
        /// object, and when that id belongs to a parsed Model it becomes a root whose subtree
        /// FindChild fills. Top-level ids that are not models, such as geometry or materials, are
        /// ignored here.
        /// </summary>
        private void AssemblyNodes7100Later()
        {
            for (int i = 0; i < connectsTo.Count; i++)
            {
                // to find the root node
                // loop until find
                if (connectsTo[i] == 0)
                {
                    long modelIDParent = connectsFrom[i];
                    bool isFoundParentInfo = false;
                    MeshConnectionInfo info = new MeshConnectionInfo();
                    foreach (var item in allMshConnInfo)
                    {
                        if (item.modelID == modelIDParent)
                        {
                            isFoundParentInfo = true;
                            info = item;
                            break;

                        }
                    }

                    if (isFoundParentInfo)
                    {
                        MeshNodes RootNode = new MeshNodes(info.modelName);
                        InitializeNode7100Later(RootNode, info);
                        parentOffset.Add(info.lclPosition);
                        FindChild(info.modelID, RootNode);
                        nodes.Add(RootNode);
                        
                    }

                }

            }
        }

        /// <summary>
        /// Adds as children all models whose connection points at id, then recurses into each, so
        /// the tree mirrors the connection graph; a model linked to two parents appears under both.
        /// </summary>
        private void FindChild(long id, MeshNodes parent)
        {

            for (int i = 0; i < connectsTo.Count; i++)
            {
                if (id == connectsTo[i])
                {
                    long modelIDParent = connectsFrom[i];
                    foreach (var item in allMshConnInfo)
                    {
                        if (modelIDParent == item.modelID)
                        {

                            MeshConnectionInfo newModelInfo = item;
                            MeshNodes NewNode = new MeshNodes(newModelInfo.modelName);
                            InitializeNode7100Later(NewNode, newModelInfo);
                            parent.children.Add(NewNode);
                            FindChild(newModelInfo.modelID, NewNode);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Copies transforms and flags from the model record. A geometric translation becomes the
        /// pivot with its sign flipped: geometric (1, 0, -2) gives pivot (-1, 0, 2). For mesh
        /// bodies, key is the name of the mesh whose meshID connects to this model; with several
        /// such connections the last match sets key.
        /// </summary>
        private void InitializeNode7100Later(MeshNodes node, MeshConnectionInfo modelInfo)
        {
            node.m_Rotation = modelInfo.lclRotation;
            node.m_PreRotation = modelInfo.preRotation;

            node.m_Translation = modelInfo.lclPosition;
            node.m_Scaling = modelInfo.lclScaling;

            node.m_ID = modelInfo.modelID;

            node.preRot = modelInfo.preRot;
            node.lclRot = modelInfo.lclRot;
            node.lclPos = modelInfo.lclPos;
            node.lclScal = modelInfo.lclScal;

            node.pivot = modelInfo.pivot;

            if (modelInfo.geoPos)
            {
                node.pivot[0] = -modelInfo.geoPosition[0];
                node.pivot[1] = -modelInfo.geoPosition[1];
                node.pivot[2] = -modelInfo.geoPosition[2];
            }


            if (modelInfo.modelTp == MeshConnectionInfo.ModelType.MeshBody)
            {
                node.isMesh = true;
                for (int i = 0; i < connectsTo.Count; i++)
                {
                    if (modelInfo.modelID == connectsTo[i])
                    {
                        long meshIDkey = connectsFrom[i];
                        foreach (var item in meshes)
                        {
                            if (item.meshID == meshIDkey)
                            {

                                node.key = item.meshName;
                                break;

                            }
                        }
                    }
                }
            }
            else
            {
                node.isMesh = false;
            }
        }
        #endregion
        /// <summary>
        /// Reads a length-prefixed ASCII string; a zero length returns an empty string without
        /// further reads. When the text contains the two-byte separator NUL plus 0x01, the parts
        /// are joined in reverse with '::', so 'Cube', separator, 'Geometry' becomes
        /// 'Geometry::Cube', which is why callers take index 1 of a '::' split as the name.
        /// </summary>
        private string FindText(BinaryReader reader)
        {
            int itemLength = reader.ReadInt32();

            // return empty string
            if (itemLength == 0) return "";

            EnsureAvailable(reader, itemLength);

            // else 
            string temp = Encoding.ASCII.GetString(reader.ReadBytes(itemLength));

            // name and class parts are separated by \0\x1 in reversed order
            if (temp.Contains("\0\x1"))
            {
                string[] collectedValues = temp.Split(new string[] { "\0\x1" }, StringSplitOptions.None);
                StringBuilder bld = new StringBuilder();
                bool first = true;
                for (int i = collectedValues.Length - 1; i >= 0; i--)
                {

                    if (!first)
                    {
                        bld.Append("::");
                    }
                    bld.Append(collectedValues[i]);
                    first = false;
                }
                temp = bld.ToString();
            }

            return temp;
        }
        #region PrivateClasses
        /// <summary>
        /// Per-model data gathered by StoreLocalInfo; the bool flags record which transform entries
        /// the file supplied, and unsupplied vectors keep zero translation and rotation and unit
        /// scale.
        /// </summary>
        private class MeshConnectionInfo
        {
            public enum ModelType
            {
                Empty, MeshBody, Parent
            }
            public ModelType modelTp;
            public long modelID;
            public string modelName;

            public EVector3D preRotation;

            public EVector3D lclPosition;
            public EVector3D lclRotation;
            public EVector3D lclScaling;

            public EVector3D geoPosition;
            public EVector3D geoRotation;
            public EVector3D geoScaling;

            public EVector3D pivot;

            public bool preRot, lclPos, lclRot, lclScal, geoPos, geoRot, geoScal;

            public MeshConnectionInfo()
            {
                modelTp = ModelType.Empty;
                modelID = 0;
                modelName = "";

                preRotation = new EVector3D(0, 0, 0);

                lclPosition = new EVector3D(0, 0, 0);
                lclRotation = new EVector3D(0, 0, 0);

                geoPosition = new EVector3D(0, 0, 0);
                geoRotation = new EVector3D(0, 0, 0);

                pivot = new EVector3D(0, 0, 0);

                geoScaling = new EVector3D(1, 1, 1);
                lclScaling = new EVector3D(1, 1, 1);

                preRot = lclPos = lclRot = lclScal = geoPos = geoRot = geoScal = false;
            }
            /// <summary>
            /// Same defaults as the parameterless constructor, with type and name given.
            /// </summary>
            public MeshConnectionInfo(ModelType type, string name)
            {
                modelTp = type;
                modelID = 0;
                modelName = name;

                preRotation = new EVector3D(0, 0, 0);

                lclPosition = new EVector3D(0, 0, 0);
                lclRotation = new EVector3D(0, 0, 0);

                geoPosition = new EVector3D(0, 0, 0);
                geoRotation = new EVector3D(0, 0, 0);

                pivot = new EVector3D(0, 0, 0);

                geoScaling = new EVector3D(1, 1, 1);
                lclScaling = new EVector3D(1, 1, 1);

                preRot = lclPos = lclRot = lclScal = geoPos = geoRot = geoScal = false;
            }

        }


        /// <summary>
        /// class to store all needed information about particular node
        /// </summary>
        private class NodeInfo
        {
            public string Name { get; set; }
            /// <summary>
            /// Decoded property values in file order, as returned by ParseProperty.
            /// </summary>
            public List<object> properties = new List<object>();
            /// <summary>
            /// Kept nested records only; names not in nodeWords never appear.
            /// </summary>
            public List<NodeInfo> child = new List<NodeInfo>();
        }

        private class GlobalSettings
        {
            public int UpAxis;
            public int FrontAxis;
            public int CordAxis;
            public int UpAxisSign;
            public int FrontAxisSign;
            public int CordAxisSign;
            /// <summary>
            /// Defaults to 1 so a file without a scale entry requests no scaling.
            /// </summary>
            public double scaleValue = 1;
        }

        private class MeshDetails
        {
            /// <summary>
            /// Geometry id, compared against connection ids to link models and materials.
            /// </summary>
            public long meshID;
            public string meshName = "";
            /// <summary>
            /// vertices hold x, y, z per vertex, faces the triangles from RetrieveFaces; uvIndexes
            /// and normalIndexes end as one int[3] per triangle after
            /// SplitIndexesAccordingToTriangles.
            /// </summary>
            public List<double[]> vertices = new List<double[]>();
            public List<uint[]> faces = new List<uint[]>();
            public List<float[]> uvs = new List<float[]>();
            public List<int[]> uvIndexes = new List<int[]>();
            public List<int[]> normalIndexes = new List<int[]>();
            public List<float[]> normals = new List<float[]>();
            /// <summary>
            /// One material layer index per polygon, as read from the Materials list.
            /// </summary>
            public List<int> materialsIndexes = new List<int>();
            public List<MaterialGroup> materialGroups = new List<MaterialGroup>();
            public string UVmapInfo = "";
            public string UVrefInfo = "";
            public string normalsmapInfo = "";
            public string normalsrefInfo = "";
            public string materialMapInfo = "";
            public string materialRefInfo = "";

            public MeshDetails(string name)
            {
                meshName = name;
            }
            public MeshDetails(long id)
            {
                meshName = "WithoutName" + id.ToString();
                meshID = id;
            }
            /// <summary>
            /// A blank name falls back to 'WithoutName' followed by the id, so id 42 gives
            /// 'WithoutName42'.
            /// </summary>
            public MeshDetails(long id, string name)
            {
                meshName = string.IsNullOrWhiteSpace(name) ? "WithoutName" + id.ToString() : name;
                meshID = id;
            }
            public MeshDetails()
            {

            }
        }

        /// <summary>
        /// Hierarchy node built from MeshConnectionInfo; key links a mesh body to its MeshDetails
        /// by name.
        /// </summary>
        private class MeshNodes
        {
            public EVector3D m_Rotation;
            public EVector3D m_Translation;
            public EVector3D m_Scaling;

            public EVector3D m_PreRotation;
            public EVector3D pivot;

            public bool preRot, lclRot, lclPos, lclScal;

            public string nodeName;

            public long m_ID;
            public bool isMesh;
            public string key;
            public List<MeshNodes> children = new List<MeshNodes>();
            public MeshNodes(string name)
            {
                m_Rotation = new EVector3D(0, 0, 0);
                m_PreRotation = new EVector3D(0, 0, 0);
                m_Translation = new EVector3D(0, 0, 0);
                m_Scaling = new EVector3D(1, 1, 1);
                pivot = new EVector3D(0, 0, 0);
                nodeName = name;
                m_ID = 0;
                isMesh = false;
                key = "";
                preRot = lclRot = lclPos = lclScal = false;
            }
            /// <summary>
            /// children is assigned, not copied, so both nodes share one child list.
            /// </summary>
            public MeshNodes(MeshNodes node)
            {
                nodeName = node.nodeName;
                m_ID = node.m_ID;
                key = node.key;
                isMesh = node.isMesh;
                m_Rotation = node.m_Rotation;
                m_PreRotation = node.m_PreRotation;
                m_Translation = node.m_Translation;
                m_Scaling = node.m_Scaling;
                children = node.children;
                preRot = node.preRot;
                lclRot = node.lclRot;
                lclPos = node.lclPos;
                lclScal = node.lclScal;
                pivot = node.pivot;
            }
        }

        /// <summary>
        /// Material data from Material records; id is matched against connection ids, and only
        /// name, colours, shininess, texturePath and bumpPath reach EMaterial.
        /// </summary>
        private class Material
        {
            public string name;

            public string texturePath;
            public string specularPath;
            public string opacityPath;
            public string reflectionPath;
            public string bumpPath;
            public string shinePath;

            public float[] m_aDiffuse;
            public float[] m_aAmbient;
            public float[] m_aSpecular;

            public float transparency;
            public float shininess;

            public MaterialMap textureMap;
            public MaterialMap specularMap;
            public MaterialMap opacityMap;
            public MaterialMap reflectionMap;
            public MaterialMap bumpMap;
            public MaterialMap shineMap;

            public long id;

            public Material(string name)
            {
                this.name = name;
                // Colours have four components with alpha last; diffuse and ambient start white
                // and specular black, and CheckAmbientAndDiffuseAndModifyAccordingly relies on the
                // 1 to spot an unchanged ambient.
                m_aDiffuse = new float[] { 1, 1, 1, 1 };
                m_aAmbient = new float[] { 1, 1, 1, 1 };
                m_aSpecular = new float[] { 0, 0, 0, 1 };
                transparency = 0;
                shininess = 0;
                id = 0;

                textureMap = new MaterialMap();
                specularMap = new MaterialMap();
                opacityMap = new MaterialMap();
                reflectionMap = new MaterialMap();
                bumpMap = new MaterialMap();
                shineMap = new MaterialMap();

                texturePath = "";
                specularPath = "";
                opacityPath = "";
                reflectionPath = "";
                bumpPath = "";
                shinePath = "";
            }
        }

        private class MaterialMap
        {
            public string textureName = "";
        }

        /// <summary>
        /// Faces of one mesh that use one material; ApplyMaterials fills m_aFaces and FillNodes
        /// records it in the material's facesAppliedTo.
        /// </summary>
        private class MaterialGroup
        {
            public string m_sMaterialName;
            public List<uint> m_aFaces;

            public MaterialGroup(string name)
            {
                m_sMaterialName = name;
                m_aFaces = new List<uint>();
            }
        }
        #endregion
    }
}

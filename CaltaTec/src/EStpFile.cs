/*
 * Turns a STEP file into the program's parsed model structure. ParseFile asks StepLoader to mesh
 * the file, then ParseMeshRecursive walks the returned shell tree. Each shell gets a new GUID that
 * names its MeshDetails and keys its MeshNodes entry. ApplyMaterial turns shell colors into shared
 * Material entries and per-mesh face groups. FillNewStructure then converts the collected
 * materials, plus a default one, into EMaterial objects and rebuilds the node tree as ENode
 * objects, where FillNodes finds each mesh again by its key. The three instance lists carry data
 * between these steps, so parsing must come before filling.
 */
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static CaltaTec.Model3DStructure.Utilities;

namespace CaltaTec
{
    public class EStpFile: Model3DStructure.IModel3DParser
    {
        /// <summary>
        /// Meshes, nodes and materials are filled during parsing and read in FillNewStructure.
        /// Nothing clears them, so a second ParseFile on the same instance also sees entries from
        /// the first.
        /// </summary>
        private List<MeshDetails> meshes = new List<MeshDetails>();
        private List<MeshNodes> nodes = new List<MeshNodes>();
        private List<Material> materials = new List<Material>();
   
        public Model3DStructure.ParsedInfo ParseFile(string filePath)
        {
            Model3DStructure.ParsedInfo info = new Model3DStructure.ParsedInfo();

            // The second argument is passed to the native mesher as its deflection. The call
            // throws, after showing a message box, if the file is missing or cannot be read.
            Shell[] shellSet = StepLoader.MeshStepFileWrapper(filePath, 0.075);

            // Only the top-level nodes go into the nodes field; their descendants hang off each
            // node's children list.
            nodes.AddRange(ParseMeshRecursive(shellSet));
            FillNewStructure(info);

            return info;
        }

        /// <summary>
        /// Builds one MeshNodes per shell at this level and recurses into the children of non-mesh
        /// shells. Every shell, mesh or not, also adds a MeshDetails to the meshes field whose
        /// meshName equals the node key, which is how FillNodes pairs them later.
        /// </summary>
        private List<MeshNodes> ParseMeshRecursive(Shell[] shells)
        {
            List<MeshNodes> meshNodes = new List<MeshNodes>();
            for (uint i = 0; i < shells.Length; i++)
            {
                MeshDetails meshDetails;
                MeshNodes meshNode;

                // A fresh GUID per shell keeps keys unique, so the SingleOrDefault lookup in
                // FillNodes finds one mesh at most.
                var fullGuid = Guid.NewGuid().ToString();
                
                if (shells[i].isMesh)
                {
                    // Each vertex becomes a 3-element double array, each face a 3-element uint
                    // array and each UV a 2-element float array.
                    var vertices = shells[i].vertices.Select<Vertex, double[]>(s => s.ConvertToDoubleArray()).ToList();
                    var faces = shells[i].faces.Select<Face, uint[]>(s => s.ConvertToUIntArray()).ToList();
                    var uvs = shells[i].uvs.Select<UV, float[]>(s => s.ConvertToFloatArray()).ToList();

                    // Normals and the UV and normal index lists are left empty here; only
                    // vertices, faces and UVs come from the shell.
                    meshDetails = new MeshDetails()
                    {
                        meshName = fullGuid,
                        vertices = vertices,
                        faces = faces,
                        uvs = uvs,
                        normals = new List<float[]>(),
                        uvIndexes = new List<int[]>(0),
                        normalIndexes = new List<int[]>(0),
                    };
                    meshNode = new MeshNodes(shells[i].name)
                    {
                        key = fullGuid,
                        isMesh = shells[i].isMesh
                    };

                    // Adds one material group per shell color; the group count later decides
                    // whether FillNodes splits this mesh into per-material child nodes.
                    ApplyMaterial(shells[i], ref meshDetails);
                }
                else
                {
                    // Non-mesh shells get an empty MeshDetails, so every key still has a matching
                    // entry in meshes.
                    meshDetails = new MeshDetails(fullGuid);
                    meshNode = new MeshNodes(shells[i].name)
                    {
                        key = fullGuid,
                        isMesh = shells[i].isMesh,
                        children = ParseMeshRecursive(shells[i].shellChilds)
                    };
                }

                meshes.Add(meshDetails);
                meshNodes.Add(meshNode);
            }
            return meshNodes;
        }

        /// <summary>
        /// Materials are converted first because FillNodes looks them up by name in allMaterials.
        /// The default material is appended last and is the one given to meshes without color
        /// groups.
        /// </summary>
        private void FillNewStructure(Model3DStructure.ParsedInfo info)
        {
            List<Model3DStructure.ENode> allNodes = info.allNodes;
            List<Model3DStructure.EMaterial> allMaterials = info.allMaterials;

            //process materials
            foreach (Material material in materials)
            {
                Model3DStructure.EMaterial eMat = new Model3DStructure.EMaterial(
                    material.name, material.shininess, material.m_aAmbient, material.m_aDiffuse, material.m_aSpecular,
                    material.texturePath, material.bumpPath, null);

                allMaterials.Add(eMat);
            }
            allMaterials.Add(new Model3DStructure.EMaterial(Model3DStructure.Utilities.defaultMaterial));

            //process nodes
            foreach (MeshNodes nodeInfo in nodes)
            {
                FillNodes(nodeInfo, allNodes, allMaterials);
            }
        }

        /// <summary>
        /// Converts one MeshNodes into an ENode, attaching it to parentNode or, with no parent, to
        /// allNodes, then recurses into its children with the node just made as parent. A mesh with
        /// more than one material group becomes a wrapper node holding the transform plus one child
        /// node per group; otherwise a single node holds both the transform and the mesh, which is
        /// null for non-mesh nodes.
        /// </summary>
        void FillNodes(MeshNodes nodeInfo, List<Model3DStructure.ENode> allNodes, List<Model3DStructure.EMaterial> allMaterials, Model3DStructure.ENode parentNode = null)
        {
            Model3DStructure.EMesh eMesh = null;
            float angleOut = 0, axisXOut = 0, axisYOut = 0, axisZOut = 0;

            // The outputs stay 0 when the node has neither rotation flag set.
            ExtractRotationAngleAndAxis(nodeInfo, ref angleOut, ref axisXOut, ref axisYOut, ref axisZOut);
            Model3DStructure.ENode currentNode = null;

            if (nodeInfo.isMesh)
            {
                var meshDet = meshes.SingleOrDefault(x => x.meshName == nodeInfo.key);
                // With color groups the mesh starts with the first group's material; with none it
                // falls back to the default material appended in FillNewStructure.
                var material = meshDet.materialGroups.Count > 0
                    ? allMaterials.SingleOrDefault(x => x.Name == meshDet.materialGroups[0].m_sMaterialName)
                    : allMaterials.SingleOrDefault(x => x.Name == Model3DStructure.Utilities.defaultMaterial);

                eMesh = new Model3DStructure.EMesh(meshDet.meshName,
                     meshDet.vertices.UnfoldVector3(), meshDet.normals.UnfoldVector3(), meshDet.uvs.UnfoldVector2(),
                     meshDet.faces.UnfoldVector3(), meshDet.normalIndexes.UnfoldVector3(), meshDet.uvIndexes.UnfoldVector3(), material);

                // Example: a node named Body with three groups becomes a wrapper Body with
                // children Body_0, Body_1 and Body_2.
                if (meshDet.materialGroups.Count > 1)
                {
                    var pNode = new Model3DStructure.ENode(nodeInfo.nodeName, parentNode != null ? parentNode : null,
                        nodeInfo.m_Translation.ToFloatArray(), nodeInfo.pivot.ToFloatArray(), angleOut, new float[] { axisXOut, axisYOut, axisZOut }, nodeInfo.m_Scaling.ToFloatArray(), null);

                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(pNode);
                    }
                    else
                    {
                        allNodes.Add(pNode);
                    }
                    // From here on the wrapper is the parent of the per-group nodes.
                    parentNode = pNode;

                    int matIndex = 0;
                    foreach (var matGroup in meshDet.materialGroups)
                    {
                        var faceInxes = new List<uint>(matGroup.m_aFaces.Count);
                        foreach (var face in matGroup.m_aFaces)
                        {
                            faceInxes.Add((uint)face);
                        }
                        material = allMaterials.SingleOrDefault(x => x.Name == matGroup.m_sMaterialName);
                        var facesAppliedTo = material.facesAppliedTo;
                        // facesAppliedTo is keyed by mesh name. If two groups of one mesh share a
                        // material, as happens when two shell colors map to the same RGB, only the
                        // first group's faces are recorded.
                        if (!facesAppliedTo.Keys.Contains(meshDet.meshName))
                            facesAppliedTo.Add(meshDet.meshName, faceInxes);

                        // The same eMesh object is reused for every group; only its material is
                        // swapped before each split call.
                        eMesh.material = material;
                        var newMesh = Model3DStructure.Utilities.SplitMeshAccordingToMaterials(eMesh);
                        // Per-group nodes get zero-filled arrays and angle 0 for their transform.
                        // The node's own translation, pivot, rotation and scaling sit on the
                        // wrapper.
                        var cNode = new Model3DStructure.ENode(nodeInfo.nodeName + string.Format("_{0}", matIndex), parentNode != null ? parentNode : null,
                            new float[3], new float[3], 0, new float[] { 0, 0, 0 }, new float[3], newMesh);

                        // The last group's node becomes currentNode, so any children of this
                        // MeshNodes attach under it.
                        if (matIndex == meshDet.materialGroups.Count - 1)
                        {
                            currentNode = cNode;
                        }

                        if (parentNode != null)
                        {
                            parentNode.ChildrenNodes.Add(cNode);
                        }
                        else
                        {
                            allNodes.Add(cNode);
                        }


                        matIndex++;
                    }
                }
                else
                {
                    currentNode = new Model3DStructure.ENode(nodeInfo.nodeName, parentNode != null ? parentNode : null,
                        nodeInfo.m_Translation.ToFloatArray(), nodeInfo.pivot.ToFloatArray(), angleOut, new float[] { axisXOut, axisYOut, axisZOut }, nodeInfo.m_Scaling.ToFloatArray(), eMesh);

                    if (parentNode != null)
                    {
                        parentNode.ChildrenNodes.Add(currentNode);
                    }
                    else
                    {
                        allNodes.Add(currentNode);
                    }
                }

            }
            else
            {
                // Non-mesh nodes carry only the transform, and eMesh stays null.
                currentNode = new Model3DStructure.ENode(nodeInfo.nodeName, parentNode != null ? parentNode : null,
                        nodeInfo.m_Translation.ToFloatArray(), nodeInfo.pivot.ToFloatArray(), angleOut, new float[] { axisXOut, axisYOut, axisZOut }, nodeInfo.m_Scaling.ToFloatArray(), eMesh);

                if (parentNode != null)
                {
                    parentNode.ChildrenNodes.Add(currentNode);
                }
                else
                {
                    allNodes.Add(currentNode);
                }
            }

            // Nodes built by ParseMeshRecursive have children only when they are not meshes.
            foreach (var childDetails in nodeInfo.children)
            {
                FillNodes(childDetails, allNodes, allMaterials, currentNode);
            }
        }

        /// <summary>
        /// Turns the node's Euler rotation and pre-rotation into one angle in degrees and an axis.
        /// Each quaternion's first component is taken as the scalar part, giving angle =
        /// 2·acos(w)·180/π. The other three components are used as the axis exactly as they are.
        /// </summary>
        private static void ExtractRotationAngleAndAxis(MeshNodes nodeInfo, ref float m_fRotAngle_deg, ref float m_fRotAxisX, ref float m_fRotAxisY, ref float m_fRotAxisZ)
        {
            if (nodeInfo.lclRot && nodeInfo.preRot)
            {
                var pre = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_PreRotation[0], nodeInfo.m_PreRotation[1], nodeInfo.m_PreRotation[2]);
                var lcl = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_Rotation[0], nodeInfo.m_Rotation[1], nodeInfo.m_Rotation[2]);
                EQuaternion pre3d = new EQuaternion(pre[0], pre[1], pre[2], pre[3]);
                EQuaternion lcl3d = new EQuaternion(lcl[0], lcl[1], lcl[2], lcl[3]);
                // With both flags set, the two quaternions are multiplied, local times pre, before
                // the angle and axis are extracted.
                var result = lcl3d * pre3d;
                // Example: a result.a of 0.7071 gives acos ≈ 0.7854 rad; doubled that is 1.5708
                // rad, which is 90 degrees.
                m_fRotAngle_deg = (float)(2.0 * Math.Acos(result.a) * (180 / Math.PI)); ;
                m_fRotAxisX = (float)result.b;
                m_fRotAxisY = (float)result.c;
                m_fRotAxisZ = (float)result.d;
            }
            else if (nodeInfo.lclRot)
            {
                var lcl = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_Rotation[0], nodeInfo.m_Rotation[1], nodeInfo.m_Rotation[2]);
                m_fRotAngle_deg = (float)(2.0 * Math.Acos(lcl[0]) * (180 / Math.PI)); ;
                m_fRotAxisX = lcl[1];
                m_fRotAxisY = lcl[2];
                m_fRotAxisZ = lcl[3];
            }
            else if (nodeInfo.preRot)
            {
                var pre = EMatrix3D.EulerAnglesToQuaternion(nodeInfo.m_PreRotation[0], nodeInfo.m_PreRotation[1], nodeInfo.m_PreRotation[2]);
                m_fRotAngle_deg = (float)(2.0 * Math.Acos(pre[0]) * (180 / Math.PI));
                m_fRotAxisX = pre[1];
                m_fRotAxisY = pre[2];
                m_fRotAxisZ = pre[3];
            }
        }

        /// <summary>
        /// For each shell color, reuses a material whose diffuse exactly equals the color's RGB, or
        /// else creates and stores a new one. It then records that color's faces as a MaterialGroup
        /// on the mesh. Reuse spans all shells parsed by this instance, since materials is a field.
        /// </summary>
        void ApplyMaterial(Shell shell, ref MeshDetails meshDetails)
        {
            if (shell.HasColors())
            {
                foreach (var shellColor in shell.colors)
                {
                    var colorRGB = GetRgbColorFromColorHSV(shellColor.colorHSV);
                    Material mat;

                    // SequenceEqual compares the float arrays element by element with exact
                    // equality.
                    if (materials.Select(m => m.m_aDiffuse).Any(a => a.SequenceEqual(colorRGB)))
                    {
                        mat = materials.Where(m => m.m_aDiffuse.SequenceEqual(colorRGB)).First();
                    }
                    else
                    {
                        mat = CreateColorMaterialForStepModel(colorRGB);
                        materials.Add(mat);
                    }

                    // Convert.ToInt32 throws OverflowException for a face index above
                    // int.MaxValue.
                    var _faceIndex = shellColor.faceIndexes.Select<uint, int>(f=> Convert.ToInt32(f)).ToList();
                    // FillNodes finds the material again through m_sMaterialName, so it must equal
                    // the stored material's name.
                    MaterialGroup mG = new MaterialGroup(mat.name) { m_sMaterialName = mat.name, m_aFaces = _faceIndex };
                    meshDetails.materialGroups.Add(mG);
                }
            }
        }

        /// <summary>
        /// The HSV value goes through EUtil.HSVtoRGB to a Color, whose 0–255 channels are scaled to
        /// 0–1; a channel of 128 becomes about 0.502. Alpha is not included, so the result has
        /// three elements.
        /// </summary>
        float[] GetRgbColorFromColorHSV(ColorHSV colorHSV)
        {
            Color rgb;
            EUtil.HSVtoRGB(colorHSV.hue, colorHSV.saturation, colorHSV.value, out rgb);
            return new float[] { rgb.R / 255f, rgb.G / 255f, rgb.B / 255f };
        }

        /// <summary>
        /// Names follow the list size, so the first material is mat_1. This keeps names unique
        /// because the caller adds each new material right after creating it. Ambient is a quarter
        /// of the diffuse: {1, 0.5, 0} gives {0.25, 0.125, 0}. These arrays have three elements,
        /// unlike the four-element defaults of the Material constructor.
        /// </summary>
        Material CreateColorMaterialForStepModel(float[] colorRGB)
        {
            var ambient = colorRGB.Select(d => d * 0.25f).ToArray();
            var mat = new Material($"mat_{materials.Count + 1}")
            {
                m_aAmbient = ambient,
                m_aDiffuse = colorRGB,
                m_aSpecular = new float[] { 0.95f, 0.93f, 0.88f },
                shininess = 750
            };

            return mat;
        }
    }
}

/*
 * Reads an object node's keyframe chunks and turns a tree of such nodes into GNode objects. The
 * constructor handles pivot, rotation and scale chunks and passes the rest to the base ReadChunk.
 * CreateGeneralNode then takes the first key of each track as a static transform, attaches the
 * mesh found by name, and recurses only into children for which HoldsMeshes finds a mesh somewhere
 * below.
 */
using System;
using System.Collections.Generic;

namespace CaltaTec {
    /// <summary>
    /// Adds pivot, rotation (angle plus axis, four floats) and scale data to the base node, and
    /// holds the parent and child links of the tree that CreateGeneralNode walks.
    /// </summary>
    public class E3DSObjectNode : E3DSNode {
        public float m_fPivotX, m_fPivotY, m_fPivotZ;
        public Track m_RotationTrack, m_ScaleTrack;
        public E3DSObjectNode m_Parent;
        public List<E3DSObjectNode> m_vChildren = new List<E3DSObjectNode>();

        /// <summary>
        /// Only the first key of each track is used; later keys are ignored. The mesh name
        /// "$$$DUMMY" gives a node without a mesh name. Any other name is looked up in MeshMap,
        /// leaving m_Mesh null if absent, and the node name falls back to the mesh name.
        /// </summary>
        public CaltaTec.Model3DStructure.OldDeprecated3DStructure.GNode CreateGeneralNode(Dictionary<string, CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh> MeshMap) {
            CaltaTec.Model3DStructure.OldDeprecated3DStructure.GNode node = new CaltaTec.Model3DStructure.OldDeprecated3DStructure.GNode();
            node.m_fPivotX = m_fPivotX;
            node.m_fPivotY = m_fPivotY;
            node.m_fPivotZ = m_fPivotZ;
            if (m_sMeshName != "$$$DUMMY") {
                node.m_sMeshName = m_sMeshName;
                MeshMap.TryGetValue(m_sMeshName, out node.m_Mesh);
            } else {
                node.m_sMeshName = null;
            }
            if (m_sNodeName != null) node.m_sNodeName = m_sNodeName; else node.m_sNodeName = m_sMeshName;
            if (m_PositionTrack != null && m_PositionTrack.m_vKeyFrames.Count > 0) {
                float[] rg_val = m_PositionTrack.m_vKeyFrames[0].m_aValues;
                node.m_fPosX = rg_val[0];
                node.m_fPosY = rg_val[1];
                node.m_fPosZ = rg_val[2];
            }
            if (m_RotationTrack != null && m_RotationTrack.m_vKeyFrames.Count > 0) {
                float[] rg_val = m_RotationTrack.m_vKeyFrames[0].m_aValues;
                // Example: a stored angle of 1.5708 gives about 90 degrees.
                node.m_fRotAngle_deg = (float)(rg_val[0] * (180 / Math.PI)); // In 3ds, rotation is in radians?!
                node.m_fRotAxisX = rg_val[1];
                node.m_fRotAxisY = rg_val[2];
                node.m_fRotAxisZ = rg_val[3];
            }
            if (m_ScaleTrack != null && m_ScaleTrack.m_vKeyFrames.Count > 0) {
                float[] rg_val = m_ScaleTrack.m_vKeyFrames[0].m_aValues;
                node.m_fScaleX = rg_val[0];
                node.m_fScaleY = rg_val[1];
                node.m_fScaleZ = rg_val[2];
            }

            for (int i = 0; i < m_vChildren.Count; i++) {
                E3DSObjectNode child = m_vChildren[i];
                // Children whose subtree holds no mesh from MeshMap are left out, so empty
                // branches are pruned; HoldsMeshes walks the subtree again at each level of this
                // recursion.
                if (child.HoldsMeshes(MeshMap)) {
                    CaltaTec.Model3DStructure.OldDeprecated3DStructure.GNode childNode = child.CreateGeneralNode(MeshMap);
                    node.m_vChildren.Add(childNode);
                }
            }
            return node;
        }

        public E3DSObjectNode() {

        }
        public E3DSObjectNode(E3DSFile.ReadingData rd) {
            long nEnd = rd.m_nEnd;
            while (rd.fs.Position < nEnd) {
                long nChunkEnd = rd.ReadNextChunk();
                switch (rd.m_nType) {
                    case (ushort)E3DSFile.Tags.PIVOT: {
                            m_fPivotX = rd.ReadSingle();
                            m_fPivotY = rd.ReadSingle();
                            m_fPivotZ = rd.ReadSingle();
                            break;
                        }
                    // One float is read and discarded.
                    case 0xB015: {
                            rd.ReadSingle();
                            break;
                        }
                    case (ushort)E3DSFile.Tags.ROT_TRACK_TAG:   m_RotationTrack = ReadTrack(rd, 4); break;
                    case (ushort)E3DSFile.Tags.SCL_TRACK_TAG:   m_ScaleTrack = ReadTrack(rd, 3); break;
                    default: ReadChunk(rd); break;
                }
                rd.ChunkEnd(nChunkEnd);
            }
        }

        // indicates whether this node or a descendent has meshes
        public bool HoldsMeshes(Dictionary<string, CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh> MeshMap) {
            // True if this node's mesh name is a key of MeshMap; otherwise children are checked
            // depth-first, and the search stops at the first one that holds a mesh.
            bool hasMesh = false;
            CaltaTec.Model3DStructure.OldDeprecated3DStructure.GMesh mesh;

            if (!hasMesh && MeshMap.TryGetValue(m_sMeshName, out mesh)) {
                hasMesh = true;
            }

            if (!hasMesh) {
                for (int i = 0; i < m_vChildren.Count; i++) {
                    if (m_vChildren[i].HoldsMeshes(MeshMap)) {
                        hasMesh = true;
                        break;
                    }
                }
            }
            return hasMesh;
        }
    }
}

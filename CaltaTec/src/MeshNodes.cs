/*
 * Describes one node of the scene tree: rotation, pre-rotation, translation, scaling and pivot
 * vectors, flags saying which of them apply, a name, a key, a mesh flag and child nodes.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace CaltaTec
{
    public class MeshNodes
    {
        public EVector3D m_Rotation;
        public EVector3D m_Translation;
        public EVector3D m_Scaling;
        public EVector3D m_PreRotation;
        public EVector3D pivot;

        /// <summary>
        /// preRot and lclRot decide which rotations EStpFile.ExtractRotationAngleAndAxis combines;
        /// both false means no rotation.
        /// </summary>
        public bool preRot, lclRot, lclPos, lclScal;

        public string nodeName;
        public long m_ID;
        public bool isMesh;
        public string key;
        public List<MeshNodes> children = new List<MeshNodes>();

        /// <summary>
        /// Defaults to zero rotations and translation, unit scaling, all flags false and an empty
        /// key. Nodes built by EStpFile keep these transform defaults.
        /// </summary>
        public MeshNodes(String name)
        {
            this.m_Rotation = new EVector3D(0, 0, 0);
            this.m_PreRotation = new EVector3D(0, 0, 0);
            this.m_Translation = new EVector3D(0, 0, 0);
            this.m_Scaling = new EVector3D(1, 1, 1);
            this.pivot = new EVector3D(0, 0, 0);
            this.nodeName = name;
            this.m_ID = 0;
            this.isMesh = false;
            this.key = "";
            preRot = lclRot = lclPos = lclScal = false;
        }

        /// <summary>
        /// Copies fields one by one. The children list is assigned, not copied, so both nodes share
        /// it and a child added to one appears under the other.
        /// </summary>
        public MeshNodes(MeshNodes node)
        {
            this.nodeName = node.nodeName;
            this.m_ID = node.m_ID;
            this.key = node.key;
            this.isMesh = node.isMesh;
            this.m_Rotation = node.m_Rotation;
            this.m_PreRotation = node.m_PreRotation;
            this.m_Translation = node.m_Translation;
            this.m_Scaling = node.m_Scaling;
            this.children = node.children;
            this.preRot = node.preRot;
            this.lclRot = node.lclRot;
            this.lclPos = node.lclPos;
            this.lclScal = node.lclScal;
            this.pivot = node.pivot;
        }
    }
}

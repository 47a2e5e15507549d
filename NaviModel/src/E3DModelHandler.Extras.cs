using CaltaTec;
using CaltaTec.Model3DStructure;
using Alvetro.Common.BasicStructure.Models3D;
using NaviModel.Models3D;

namespace NaviModel
{
    public partial class E3DModelHandler
    {
        /// <summary>Draws the box of every visible mesh node under node (in centimetres, the models' frame).</summary>
        void DrawLocalBoundingBoxes(GLParameters glp, INode3D node)
        {
            if (!node.IsVisible)
                return;
            if (node.HasMesh)
            {
                var box = E3DModelUtilities.GetBBoxOfNode_cm(node);
                if (box != null)
                    glp.DrawLineBox(box);
            }
            foreach (var child in node.ChildrenNodes)
                DrawLocalBoundingBoxes(glp, child);
        }

        /// <summary>
        /// Draws the vertex normals (10 cm long) of the nodes under node whose mesh is held in memory; the
        /// vertices are in metres.
        /// </summary>
        void DrawNormals(INode3D node)
        {
            var enode = node as ENode;
            if (enode != null && enode.HasMesh && enode.mesh.normals != null && enode.mesh.normals.Length == enode.mesh.vertices.Length)
            {
                eGl.PushAttributes(eGl.AttributeMask.EnableBit, eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit);
                eGl.DisableTexture2D();
                eGl.DisableLighting();
                eGl.glColor(55, 145, 247);
                eGl.BeginLines();
                double[] v = enode.mesh.vertices;
                float[] n = enode.mesh.normals;
                for (int i = 0; i + 2 < v.Length; i += 3)
                {
                    eGl.glVertex(v[i] * 100, v[i + 1] * 100, v[i + 2] * 100);
                    eGl.glVertex(v[i] * 100 + n[i] * 10, v[i + 1] * 100 + n[i + 1] * 10, v[i + 2] * 100 + n[i + 2] * 10);
                }
                eGl.End();
                eGl.PopAttributes();
            }
            foreach (var child in node.ChildrenNodes)
                DrawNormals(child);
        }
    }
}

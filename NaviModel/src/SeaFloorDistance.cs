/*
 * Draws a vertical line with a depth label from a point to the current survey's surface. The point
 * can follow a named node of the 3D model manager. Only the node path is serialized. The point's
 * east, north and depth values are refreshed during drawing and otherwise keep their last values,
 * which are zero until a node is found.
 */
using System;
using System.Collections.Generic;
using Alvetro;
using Alvetro.Utils;
using CaltaTec;
using OpenTK;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class SeaFloorDistance : ENMSelectable
    {
        private double e_cm;
        private double n_cm;
        private double d_cm;
        private String m_sNodePath = null;

        public static String s_GetTypeName()
        {
            return "SeaFloorDistance";
        }

        public override String GetTypeName() { return s_GetTypeName(); }

        public String NodePath { get { return m_sNodePath; } set { m_sNodePath = value; } }
        public String Name
        {
            get { return EModel.Name; }
            set { EModel.Name = value; }
        }

        public SeaFloorDistance()
        {
            EModel.Name = "SeaFloorDistance";
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_sNodePath, "NodePath", "");
        }

        /// <summary>
        /// The whole drawing is skipped when no node path is set.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
            if (m_sNodePath == null || m_sNodePath == "") return;

            List<ENMSelectable> nodes = GetDataModel().GetSelectables(NaviModel.ProjectTree.E3DModelManager.s_GetTypeName());
            // The node is looked up only when exactly one 3D model manager exists; otherwise the
            // previous position is reused.
            if (nodes.Count == 1 && nodes[0] is NaviModel.ProjectTree.E3DModelManager)
            {
                var node = (nodes[0] as NaviModel.ProjectTree.E3DModelManager).GetChild(m_sNodePath);
                if (node != null && node is NM3DObject.NM3DNode)
                {
                    NM3DObject.NM3DNode nmnode = node as NM3DObject.NM3DNode;
                    eGl.PushMatrix();
                    // The camera position is computed with the node's pivot matrix loaded, and the
                    // matrix is restored right after.
                    eGl.LoadMatrix(nmnode.eNode.PivotCS);
                    var pos = Glp.Camera.GLCalculatePosition();
                    e_cm = pos.x;
                    n_cm = pos.y;
                    d_cm = pos.z;
                    eGl.PopMatrix();
                }
            }

            var ENZ = Glp.Camera.TargetENZ_cm;
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit);
            eGl.DisableLighting();
            // Drawing is placed relative to the camera target, so it stays consistent with the
            // rest of the scene.
            eGl.glTranslate(e_cm - ENZ.x, n_cm - ENZ.y, d_cm - ENZ.z);

            BaseSurvey dbsurvey = GetDataModel().GetSurvey();
            if (dbsurvey != null)
            {

                double dz = dbsurvey.GetFastZ(e_cm, n_cm);
                // A returned height equal to int.MinValue is treated as no surface at this point,
                // and then only the translation is applied.
                if (dz != -2147483648.0)
                {
                    // Vertical distance from the point to the surface in centimetres.
                    dz -= d_cm;

                    eGl.BeginLines();
                    eGl.glVertex(0f, 0f, 0f);
                    eGl.glVertex(0.0, 0.0, dz);
                    eGl.End();

                    // The label sits at the line's midpoint and is converted from centimetres to
                    // metres for the Z unit text.
                    eGl.glTranslate(0.0, 0.0, dz / 2.0);
                    Glp.DrawStringPost(Alvetro.Utils.GlobalUnitScheme.GetZValueText(dz * 0.01, 2, true, true), 0, 1);
                }
            }

            // Restores lighting and the matrix in the reverse order of the pushes above.
            eGl.PopAttributes();
            eGl.PopMatrix();

        }



    }
}

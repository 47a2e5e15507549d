/*
 * Draws a circle that follows the ground around the position of a named 3D model node. The radius
 * defaults to 300 cm. DrawGL looks up the node in the single E3DModelManager and reads a position
 * under the node's pivot matrix. It stores that position as the centre, then draws a 32-vertex
 * line loop whose heights come from the survey, relative to the camera target. Serialize here
 * writes only the node path.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using CaltaTec;
using eGl = CaltaTec.eGl;
using System;
using System.Collections.Generic;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public class SafetyZone : ENMSelectable
    {
        /// <summary>
        /// Centre in centimetres. It is updated only when DrawGL finds the node; otherwise it keeps
        /// its last values, starting at 0.
        /// </summary>
        double e_cm;
        double n_cm;
        double d_cm;
        double radius_cm = 300;
        private string m_sNodePath;
        public static string s_GetTypeName() { return "SafetyZone"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public string NodePath
        {
            get { return m_sNodePath; }
            set { m_sNodePath = value; }
        }
        /// <summary>
        /// Shown in metres by multiplying by 0.01, so 300 cm reads as 3, and parsed back with a
        /// factor of 100.0.
        /// </summary>
        public string Radius
        {
            get { return EUtil.FormatWithXYUnit(this.radius_cm * 0.01, true); }
            set
            {
                EUtil.ParseWithXYUnit(value, ref this.radius_cm, 100.0);
            }
        }
        public string Name
        {
            get { return EModel.Name;}
            set { EModel.Name = value; }
        }

        public SafetyZone()
        {
            this.EModel.Name = "Safety Zone";
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeString(ref m_sNodePath, "NodePath", "");
        }

        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);

            // Nothing is drawn until a node path is set.
            if (m_sNodePath == null || m_sNodePath == "") return;

            // DEFINE PIVOTCS:
            List<ENMSelectable> ret = GetDataModel().GetSelectables(E3DModelManager.s_GetTypeName());
            // The node is looked up only when exactly one E3DModelManager exists.
            if (ret.Count == 1 && ret[0] is E3DModelManager ee3DModel)
            {
                var model = ee3DModel.GetChild(m_sNodePath);
                if (model != null && model is NM3DObject.NM3DNode node)
                {
                    eGl.PushMatrix();
                    eGl.LoadMatrix(node.eNode.PivotCS);

                    // The position is taken while the node's pivot matrix is loaded, and that
                    // matrix is popped right after.
                    EVector3D currentScreenPosition = Glp.Camera.GLCalculatePosition();
                    this.e_cm = currentScreenPosition.x;
                    this.n_cm = currentScreenPosition.y;
                    this.d_cm = currentScreenPosition.z;

                    eGl.PopMatrix();
                }
            }

            EVector3D target = Glp.Camera.TargetENZ_cm;
            
            eGl.PushMatrix();
            eGl.PushAttributes(eGl.AttributeMask.EnableBit);
            eGl.DisableLighting();

            // DEFINE GROUND LEVELS:
            BaseSurvey survey = GetDataModel().GetSurvey();
            if (survey != null)
            {
                // The centre height comes from the survey, not from the stored centre depth.
                EVector3D p_Pos = new EVector3D(this.e_cm, this.n_cm, survey.GetFastZ(this.e_cm, this.n_cm));
                var dist = 10.0;
                if (p_Pos.z != int.MinValue)
                    dist = Glp.Camera.PositionENZ_cm.Distance(p_Pos);
                var nudge = dist * 0.001;

                eGl.BeginLineLoop();
                int cnt = 32;
                for (int n = 0; n < cnt; n += 1)
                {
                    // 32 steps place a vertex every 11.25 degrees around the centre.
                    var r = Math.Cos(2 * Math.PI * ((double)n / (double)cnt)) * this.radius_cm;
                    var t = Math.Sin(2 * Math.PI * ((double)n / (double)cnt)) * this.radius_cm;

                    var E = this.e_cm + r;
                    var N = this.n_cm + t;
                    var Z = survey.GetFastZ(E, N);

                    // Vertices are sent relative to the camera target, and each is lifted by the
                    // nudge to sit just above the surface.
                    eGl.glVertex((E - target.x), (N - target.y), (Z - target.z) + nudge * Glp.Camera.GetUpDirection());
                }

                eGl.End();
            }

            eGl.PopAttributes();
            eGl.PopMatrix();
        }
    }

}

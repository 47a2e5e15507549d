/*
 * Provides an abstract square-picking tool. While active, it drapes a square outline over the
 * survey surface at the point where the cursor meets the terrain, and Shift plus the mouse wheel
 * resizes that square. On a click it rebuilds the square at the clicked terrain point, stores that
 * point's depth and calls the subclass's execute. The size is kept in a field, so the previewed
 * outline and the executed rectangle share the same size.
 */
using SelroNor;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using static Alvetro.Common.MGeometry.Triangulator;
using CaltaTec;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel
{
    public abstract class RectTool : ENMSelectable
    {
        double m_dRectSize = 1000.0;
        protected ERect m_Rect = new ERect();
        protected BaseSurvey sur;
        double m_dRectDepth;

        public RectTool()
        {
            // The initial size is replaced here by half the camera distance.
            m_dRectSize = GlobalSingleton.glp.Camera.CameraDistance_cm/2;
            sur = GetDataModel().GetSurvey();
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            var sur = GetDataModel().GetSurvey();
            if (sur == null)
                return;

            EVector3D P = Glp.m_TerrainIntersectionPoint;
            if (P == null)
                return;

            EVector2D p2 = new EVector2D(P.x, P.y);
            m_Rect = new ERect(p2, m_dRectSize, m_dRectSize);
            {
                var t = Glp.Camera.TargetENZ_cm;

                var ps = new List<EVector3D>();
                var cs = m_Rect.m_Corners;
                for (int i = 0; i < 4; i++)
                {
                    var c = cs[i];
                    var e = c.x;
                    var n = c.y;
                    ps.Add(new EVector3D(e, n, 0));
                }
                // Repeating the first corner closes the loop, so edge i runs from ps[i] to ps[i+1]
                // for i from 0 to 3.
                ps.Add(ps[0]);

                List<EVector3D> samples = new List<EVector3D>();
                for (int i = 0; i < 4; i++)
                {
                    var beg = new EVector3D(ps[i]);
                    var end = new EVector3D(ps[i + 1]);
                    var count = 100;
                    for (int j = 0; j < count; j++)
                    {
                        // Dividing by count-1 makes each edge inclusive: j=0 gives beg and j=99
                        // gives end, so every corner is sampled twice, once by each edge that
                        // meets it.
                        var sample = (end - beg) * ((double)j / (count - 1)) + beg;
                        sample.z = sur.GetFastZ(sample.x, sample.y);
                        samples.Add(sample);
                    }
                }

                Geometry.InterpolateInvalid_z(samples);
                eGl.PushAttributes(new[] { eGl.AttributeMask.LineBit, eGl.AttributeMask.EnableBit });
                // Depth testing is off so the outline stays visible through the terrain; the
                // attribute push and pop restore line width and enable state afterwards.
                eGl.DisableDepthTest();
                eGl.LineWidth(2);
                eGl.BeginLineStrip();
                foreach (var s in samples)
                {
                    // Vertices are sent relative to the camera target.
                    eGl.glVertex(s.x - t.x, s.y - t.y, s.z - t.z);
                }
                eGl.End();
                eGl.PopAttributes();
            }
        }

        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
                GetDataModel().SetInputListenerToNothing();
            // Every key is reported as handled, not just Escape.
            return true;
        }

        public override bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            bool RetVal = false;

            bool bShift = (Control.ModifierKeys & Keys.Shift) != 0;
            bool bCtrl = (Control.ModifierKeys & Keys.Control) != 0;

            if (bShift)
            {
                // With Shift, the factor is 1 + |Delta|/1000, and Ctrl cuts the step tenfold. A
                // Delta of 120 gives 1.12, shrinking a 1000 square to about 893, while -120 grows
                // it to 1120; with Ctrl the factor is 1.012.
                double step = Math.Abs(e.Delta);
                if (bCtrl)
                {
                    step *= 0.1;
                }
                double factor = (1.0 + step / 1000.0);
                if (e.Delta > 0)
                    factor = 1 / factor;
                m_dRectSize *= factor;
                if (m_dRectSize < 100)
                    m_dRectSize = 100;
                RetVal = true;
            }
            return RetVal;
        }

        public abstract void execute();

        public override bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            // Only a click flagged in the parameters acts. The rectangle and the depth of the
            // terrain hit are stored before execute so the subclass can read them.
            if (!Glp.m_bClicked)
                return false;

            EVector3D P = Glp.m_TerrainIntersectionPoint;

            if (P != null && sur != null)
            {
                EVector2D p2 = new EVector2D(P.x, P.y);

                m_Rect = new ERect(p2, m_dRectSize, m_dRectSize);
                m_dRectDepth = P.z;
                execute();
            }

            // Returns true for any click, even when there is no terrain point or survey.
            return true;
        }
    }
}

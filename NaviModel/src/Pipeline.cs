/*
 * Defines burial and quality label and color constants nested in EPipeLine, a MarkArea holder, and
 * PipeRangeTool, an input tool that turns two terrain clicks into KPs through the pipe's runline.
 * Once two KPs are collected, the tool either sets the pipe's min and max KP and calls NewPipe, or
 * builds a highlight polyline over the pipe points between them and stores it as the pipe's marked
 * area. Escape detaches the tool, clears its collected clicks and the marked area, and removes a
 * pipe that has no points. While the tool is active, DrawTransparentGL draws arrows with KP labels
 * at each picked point and at the cursor's terrain point. A static check loads a test pipeline
 * file and verifies its flag lines and one depth-of-burial value.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using SelroNor;
using CaltaTec;
using NaviModel.Runline;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        public enum BurialStatus
        {
            Freespan,
            Covered,
            Exposed
        }

        public partial class PipeInformation
        {
            /// <summary>
            /// Each status has a string label and a packed color. The colors are stored as int
            /// through unchecked casts because the hex literals exceed int.MaxValue.
            /// </summary>
            public class Quality
            {
                public const string Ok = "OK";
                public const string Na = "NA";

                public const int OKColor = unchecked((int)0xFF00FF00); // green (modulo windows vs gui)
                public const int NAColor = unchecked((int)0xFFFF0000); // red
                public const int NoColor = unchecked((int)0xFF808080); // gray
            }
            public class Burial
            {
                public const string Cover = "Covered";
                public const string Exposed = "Exposed";
                public const string Freespan = "Freespan";
                public const string UnKnown = "Unknown";

                public const int CoveredColor = unchecked((int)0xFFFFFF00); // yellow (modulo windows vs gui)
                public const int ExposedColor = unchecked((int)0xFF00FF00); // green
                public const int FreespanColor = unchecked((int)0xFFFF00FF); // magenta
                public const int NoColor = unchecked((int)0xFF808080); // gray
            }
        }

        /// <summary>
        /// Both bounds start at int.MinValue, widened to double.
        /// </summary>
        private class kpRange
        {
            public double kp0 = int.MinValue, kp1 = int.MinValue;
        }
    }

    /// <summary>
    /// OnMouseUp sorts the bounds so m_dStartKP &lt;= m_dEndKP. i0 and i1 are an inclusive index
    /// range into the pipe's m_vPoints_cm, filled by CalculateIndexRange.
    /// </summary>
    public class MarkArea
    {
        public EPolyline3D m_MarkedPipe;
        public double m_dEndKP;
        public double m_dStartKP;
        public int i0;
        public int i1;
    }
    public class PipeRangeTool : ENMSelectable, currenttool
    {
        public PipeRangeTool(EPipeLine pipe, RangeAction ra)
        {
            this.pipe = pipe;
            action = ra;
        }

        public enum RangeAction
        {
            NewKpRange, MarkArea
        }

        private EPipeLine pipe;
        private RangeAction action;
        /// <summary>
        /// Parallel lists: entry i of each comes from the same click, and DrawTransparentGL reads
        /// both at the same index.
        /// </summary>
        private List<double> m_vRangeKps = new List<double>();
        private List<EVector3D> m_vRangePoints = new List<EVector3D>();


        /// <summary>
        /// Mouse move, down, wheel and double-click all return false, unlike OnMouseUp and
        /// OnKeyDown, which return true. Only mouse-up records points.
        /// </summary>
        override public bool OnMouseMove(GLParameters glp, MouseEventArgs e)
        {
            return false;
        }

        override public void LostInputListener()
        {
        }

        override public bool OnDoubleClick(GLParameters Glp, System.EventArgs e)
        {
            return false;
        }


        override public bool OnMouseDown(GLParameters Glp, MouseEventArgs e)
        {
            return false;
        }
        override public bool OnMouseWheel(GLParameters Glp, MouseEventArgs e)
        {
            return false;
        }

        override public bool OnKeyDown(KeyEventArgs e)
        {
            // Escape cancels the tool whatever its action and throws away any half-picked range.
            if (e.KeyData == Keys.Escape)
            {
                // Default out 
                GetDataModel().SetInputListenerToNothing();
                m_vRangePoints.Clear();
                m_vRangeKps.Clear();

                //Clear the the marked area ui :) 

                pipe.m_MarkedArea = null;
               
                // A pipe that never got points is removed from its parent as an undoable step. If
                // it has no parent, the null-conditional call skips the removal.
                if (pipe.m_vPoints_cm.Count == 0)
                {
                    pipe.m_Parent?.RemoveChild(pipe, RemoveEvents.Undoable);
                }
            }
            return true; // "true" prevents the standard escape key from default application
        }

        override public bool OnMouseUp(GLParameters Glp, MouseEventArgs e)
        {
            // A release without m_bClicked set is consumed but records nothing.
            if (!Glp.m_bClicked)
            {
                return true;
            }

            EVector3D sPos_cm = MouseTouchInfo.PositionAlways_cm; // Don't know why I have to use PositionAlways instead of Position
            if (sPos_cm == null)
            {
                return true;
            }

            NMRunline runline = pipe.GetKpProvider();
            if (runline == null)
                return true;

            // The position is converted from cm to m before the KP lookup, e.g. (250000, 10000) cm
            // becomes (2500, 100) m. A result of 1e300 is treated as having no KP, so the click is
            // ignored.
            double kp = runline.PositionToKp(new EVector2D(sPos_cm.x / 100.0f, sPos_cm.y / 100.0f));
            if (kp == 1e300)
                return true;

            // Points are appended only after a valid KP is found, which keeps the two lists
            // aligned.
            m_vRangePoints.Add(sPos_cm);
            m_vRangeKps.Add(kp);

            // Nothing happens until exactly two KPs are collected.
            if (m_vRangeKps.Count != 2)
                return true;
            

            // Min and max let the user click in either order. Clicks at KP 12.4 then 10.1 give
            // m_minKP 10.1 and m_maxKP 12.4. The listener is detached before NewPipe runs, inside
            // a crash-log scope.
            if (action == RangeAction.NewKpRange)
            {
                int scopeId = ECrashLog.sScopeBeg("EPipeLine.OnMouseup()=>NewFlagRange");
                double startKp = m_vRangeKps[0];
                double endKp = m_vRangeKps[1];
                pipe.m_minKP = Math.Min(startKp, endKp);
                pipe.m_maxKP = Math.Max(startKp, endKp);

                GetDataModel().SetInputListenerToNothing();
                pipe.NewPipe();
                ECrashLog.sScopeEnd(scopeId);
            }
            if (action == RangeAction.MarkArea)
            {
                MarkArea ma = new MarkArea();
                pipe.m_MarkedArea = ma;
                        



                ma.m_dStartKP = Math.Min(m_vRangeKps[0], m_vRangeKps[1]);
                ma.m_dEndKP = Math.Max(m_vRangeKps[0], m_vRangeKps[1]);

                List<EVector3D> vPoints = new List<EVector3D>();
                List<double> aDiameters_cm = new List<double>();
                // CalculateIndexRange fills the inclusive indices, and the loop copies each pipe
                // point in that span together with its enlarged diameter.
                pipe.CalculateIndexRange(ma.m_dStartKP, ma.m_dEndKP, out ma.i0, out ma.i1, false);
                for (int i = ma.i0; i <= ma.i1; i++)
                {
                    vPoints.Add(pipe.m_vPoints_cm[i]);
                    aDiameters_cm.Add(pipe.getPipeDiameterAt_cm(i) * 1.05); // make it slightly larger to avoid z-clipping
                }
                ma.m_MarkedPipe = new EPolyline3D();
                // The 0.01 factors convert cm to m for both the points and the diameters. A 30 cm
                // diameter becomes 31.5 cm after the 1.05 factor, then 0.315 m.
                ma.m_MarkedPipe.SetPoints(vPoints, 0.01);
                ma.m_MarkedPipe.m_aDiameter_m = Geometry.scale(aDiameters_cm, 0.01).ToArray();
                ma.m_MarkedPipe.SetColor(unchecked((uint)0xa080ff00));
                ma.m_MarkedPipe.m_bDrawLine = true;
                ma.m_MarkedPipe.m_bDrawPoints = false;


                GlobalSingleton.LogMessage("Marked Area: " + ma.m_dStartKP.FormatWithKPUnit() + " to " + ma.m_dEndKP.FormatWithKPUnit());


                // The lists are cleared while the tool stays the input listener, so another area
                // can be marked with two more clicks.
                m_vRangePoints.Clear();
                m_vRangeKps.Clear();
            }

            // Runs after either action once two KPs exist.
            Refresh(this);
            
            return true; 
        }
        override public void DrawGL(GLParameters Glp)
        {
            
        }

        public override void DrawTransparentGL(GLParameters glp)
        {
            // Everything is drawn relative to the camera target: each translate uses the position
            // minus TargetENZ_cm.
            EVector3D vCameraPos_cm = glp.Camera.TargetENZ_cm;
            for (int i = 0; i < m_vRangePoints.Count; i++)
            {
                EVector3D sPos_cm = m_vRangePoints[i];
                if (sPos_cm != null)
                {
                    // Each picked point gets a 500-unit arrow and its KP, taken from
                    // GlobalUnitScheme.GetKPValue and formatted with three decimals.
                    double kp = m_vRangeKps[i];
                    eGl.PushMatrix();
                    eGl.glTranslate(sPos_cm.x - vCameraPos_cm.x, sPos_cm.y - vCameraPos_cm.y, sPos_cm.z - vCameraPos_cm.z);
                    glp.DrawArrow(500);
                    eGl.glTranslate(0, 0, -500); // Draw the string a bit below the cross
                    glp.DrawString(GlobalUnitScheme.GetKPValue(kp).ToString("N3"), 1, 2);
                    eGl.PopMatrix();
                }
            }

            // The depth-buffer attribute is pushed here and restored by PopAttributes at the end.
            eGl.PushAttributes(eGl.AttributeMask.DepthBufferBit);
            eGl.LineWidth(2);
            // Live cursor marker: the label reads "No runline!" without a KP provider, "NA" when
            // GetKpForGui returns 1e300, and otherwise the formatted KP.
            if (glp.m_TerrainIntersectionPoint != null)
            {
                eGl.PushMatrix();
                
                EVector3D p = glp.m_TerrainIntersectionPoint;
                eGl.glTranslate(p.x - vCameraPos_cm.x, p.y - vCameraPos_cm.y, p.z - vCameraPos_cm.z);
                glp.DrawArrow(500);
                NMRunline kp_prov = pipe.GetKpProvider();
                eGl.glTranslate(0, 0, -500); // Draw the string a bit below the cross
                String s = "No runline!";
                if (kp_prov != null)
                {
                    double kp = kp_prov.GetKpForGui(kp_prov.PositionToKp(new EVector2D(p.x / 100.0, p.y / 100.0)));
                    s = kp == 1e300 ? "NA" : kp.FormatWithKPUnit();
                }
                glp.DrawString(s, 1, 2);
                eGl.PopMatrix();
            }
            eGl.PopAttributes();
        }


    }

    /// <summary>
    /// Returns false at the first failed expectation and true only when all of them pass.
    /// </summary>
    public class EPipelineQuickTest // should never be used - in case of problems connected to LoadPipeLine in EPipedigitizer we should look deeper in the flag system here instead of that class
    {
        public static bool Load_Version7_NoCover_DobBasedOnFlags()
        {
            ProjectSettings.FlagSettings sFlagSettings = new ProjectSettings.FlagSettings(null);
            // The file path is built from the NaviModelTest source folder. A missing file makes
            // the check return false.
            string sFullPathAndFileName = Alvetro.Common.MGeometry.Geometry.getParentSourceCodeFolder("NaviModelTest") + "\\TestData\\Version7.nocover.eff";
            if (!System.IO.File.Exists(sFullPathAndFileName))
            {
                return false;
            }
            EPipeLine p = EPipeLineSaveLoad.LoadPipeLine(sFullPathAndFileName, sFlagSettings);
            // Expects exactly two children: the first of type LeftSeabedInner and the second of
            // type RightSeabedInner.
            if (p.m_Children.Count != 2)
            {
                return false;
            }
            EFlagLine left = p.m_Children[0] as EFlagLine;
            EFlagLine right = p.m_Children[1] as EFlagLine;

            EFlagLine bestMatch = null;
            if (left.m_type != EDigitizedLine.Types.LeftSeabedInner)
                return false;

            if (right.m_type != EDigitizedLine.Types.RightSeabedInner)
                return false;

            // With argument 27 and a null bestMatch, the depth of burial must equal exactly 50 cm.
            if (p.GetDepthOfBurial_cm(27, bestMatch, left, right) != 50)
                return false;

            return true;
        }

    }
}

/*
 * Draws a square reference grid in the horizontal plane at height z, centred on the camera target
 * and sized from the camera distance. Every vertex is given relative to the target. The grid has a
 * white frame, lines every step_cm, main-line styling where Geometry.isMultiple matches five
 * steps, and coordinate labels at both ends of each line. The line, current-colour and viewport
 * attributes and the matrix are pushed first and popped at the end, so the line width, colour and
 * depth range set here are restored afterwards.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using OpenTK.Graphics.OpenGL;

namespace CaltaTec {
    public class OldGridPaint {
        public static void DrawSurfaceGrid(double z, ECamera Camera, double step_cm)
        {
            GridStyler styleManager = new GridStyler();

            EVector3D center = Camera.TargetENZ_cm;
            double minSize_m = 1;
            // Example: a camera distance of 1000 gives a square 620 wide, reaching 310 on each
            // side of the target. The size never drops below 1.
            double maxSize_m = ( Camera.CameraDistance_cm * 0.62 );    
            if (maxSize_m < minSize_m) maxSize_m = minSize_m;
            double visibleNorth_m = maxSize_m;
            double visibleEast_m = maxSize_m;

            eGl.PushAttributes(new eGl.AttributeMask[] {eGl.AttributeMask.LineBit, eGl.AttributeMask.CurrentBit, eGl.AttributeMask.ViewportBit});
            eGl.PushMatrix();
            eGl.DepthRange(1e-5, 1.0); // Draw grid slightly behind the scenery to avoid disturbances.

            double visibleRadius_cm = System.Math.Min(visibleNorth_m, visibleEast_m);
            int nDecimals = Geometry.calcNumDecimals(GlobalUnitScheme.GetXYValue(step_cm*0.01));

            double mainStep_cm = step_cm * 5;

            double xminm = center.x - visibleEast_m * 0.5;
            double xmaxm = center.x + visibleEast_m * 0.5;
            double yminm = center.y - visibleNorth_m * 0.5;
            double ymaxm = center.y + visibleNorth_m * 0.5;

            // Draw frame around all.
            eGl.glColor((byte)255, (byte)255, (byte)255);
            eGl.LineWidth(2.0f);
            eGl.BeginLineLoop();
            eGl.glVertex(xminm-center.x, yminm-center.y, z-center.z);
            eGl.glVertex(xmaxm-center.x, yminm-center.y, z-center.z);
            eGl.glVertex(xmaxm-center.x, ymaxm-center.y, z-center.z);
            eGl.glVertex(xminm-center.x, ymaxm-center.y, z-center.z);
            eGl.End();

            eGl.LineWidth(1.0f);

            // For that 620-wide square, labels are 620/60 ≈ 10.3 high and offset by half that.
            double CharacterHeight = visibleRadius_cm / (30 * 2);
            double CharacterOffset = CharacterHeight / 2;

            // Snap down to a multiple of step_cm; the empty loops then step up to the first
            // multiple not below the frame edge. Example: xminm 123 with step 50 gives 100, then
            // 150.
            double xm = System.Math.Floor(xminm / step_cm) * step_cm;
            double ym = System.Math.Floor(yminm / step_cm) * step_cm;
            // Draw grid lines which goes North-South.
            for (; xm < xminm; xm += step_cm)
            {
            }

            for (; ym < yminm; ym += step_cm)
            {
            }

            double x = xm;


            for (; x < xmaxm; x += step_cm)
            {
                bool bMainLine = Geometry.isMultiple(mainStep_cm, x);
                styleManager.setStyle(bMainLine == true ? 1 : 0);

                eGl.BeginLines();
                eGl.glVertex(x-center.x, yminm-center.y, z-center.z);
                eGl.glVertex(x-center.x, ymaxm-center.y, z-center.z);
                eGl.End();
            }
            x = xm;
            // Labels are drawn in a separate pass with style 2, after all lines of this direction
            // are done.
            styleManager.setStyle(2);
            for (; x < xmaxm; x += step_cm)
            {
                // The label converts x, scaled by 0.01, through GlobalUnitScheme, the same scaling
                // used on step_cm to derive nDecimals.
                string sPos = Alvetro.Utils.EUtil.Format(GlobalUnitScheme.GetXYValue(x*0.01), "", 1, nDecimals);
                eGl.DrawString(x - center.x, yminm - center.y, z - center.z, sPos, -90, 90, CharacterHeight, CharacterOffset, eGl.xAlign.Left, eGl.yAlign.Middle, Color.White);
                eGl.DrawString(x - center.x, ymaxm - center.y, z - center.z, sPos, -90, 90, CharacterHeight, CharacterOffset, eGl.xAlign.Right, eGl.yAlign.Middle, Color.White);
            }

            // Draw grid lines which goes East-West.
            double y = ym;
            for (; y < ymaxm; y += step_cm)
            {
                bool bMainLine = Geometry.isMultiple(mainStep_cm, y);
                styleManager.setStyle(bMainLine == true ? 1 : 0);

                eGl.BeginLines();
                eGl.glVertex(xminm-center.x, y-center.y, z-center.z);
                eGl.glVertex(xmaxm-center.x, y-center.y, z-center.z);
                eGl.End();
            }

            y = ym;
            styleManager.setStyle(2);
            for (; y < ymaxm; y += step_cm)
            {
                string sPos = Alvetro.Utils.EUtil.Format(GlobalUnitScheme.GetXYValue(y*0.01), "", 1, nDecimals);
                // East-West labels are not rotated and are drawn without a colour argument, unlike
                // the white North-South labels.
                eGl.DrawString(xminm - center.x, y - center.y, z - center.z, sPos, 0, 90, CharacterHeight, CharacterOffset, eGl.xAlign.Right, eGl.yAlign.Middle);
                eGl.DrawString(xmaxm - center.x, y - center.y, z - center.z, sPos, 0, 90, CharacterHeight, CharacterOffset, eGl.xAlign.Left, eGl.yAlign.Middle);
            }
            eGl.PopMatrix();
            eGl.PopAttributes();
        }
    }
}

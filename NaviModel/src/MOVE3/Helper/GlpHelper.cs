/*
 * Static and instance OpenGL drawing routines for lines with direction arrows, circles, fixed/free
 * hemisphere symbols, ellipse axes, vertical arrows and translucent planes. Positions mostly
 * arrive in metres and are scaled by 100 into centimetre scene units. Several routines subtract
 * the camera's TargetENZ_cm so that vertices sit relative to the camera target. Routines that push
 * a matrix or attributes pop them again before returning.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;
using Alvetro.Common.Utils;
using Alvetro.Common.DTM;
using Alvetro.Utils;
using System.Drawing;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3.Helper
{
    /// <summary>
    /// In OpenTK Project Koordinates Directional cosini axes
    /// x: right
    /// y: outside screen
    /// z: from bottom to top
    /// </summary>
    public partial class GlpHelper
    {
        /// <summary>
        /// Draws the line first and then, unless disabled, an arrow; the 0.5 argument goes
        /// unchanged to DrawDirectionArrow. Both positions are expected in centimetres.
        /// </summary>
        public static void DrawLineWithDirection(GLParameters glp, Color surveyObservationSelectionColor, EVector3D posFrom_cm, EVector3D posTo_cm, double lineThicknessPixelSize, bool showDirectionArrow=true)
        {
            glp.DrawLine(posFrom_cm, posTo_cm, surveyObservationSelectionColor, lineThicknessPixelSize);

            if (showDirectionArrow)
                DrawDirectionArrow(glp, posFrom_cm, posTo_cm, 0.5, surveyObservationSelectionColor);
        }

        /// <summary>
        /// Draws a circle of radius dScale as 64 segments in local coordinates.
        /// </summary>
        public void DrawCircle(double dScale)
        {
            // The scale lives inside a pushed matrix, so the unit circle comes out with radius
            // dScale without affecting later geometry.
            eGl.PushMatrix();
            eGl.Scale(dScale, dScale, dScale);

            eGl.BeginLineLoop();
            int kreisUnterteilung = 64;
            for (int idx = 0; idx < kreisUnterteilung; idx++)
            {
                // Angles step by 2π/64; for idx 16 the angle is π/2 and the vertex is (0, 1). The
                // line loop closes the last segment back to idx 0.
                double deltaWinkelBogen = idx * (2 * Math.PI) / kreisUnterteilung;
                double dDirectionCos = Math.Cos(deltaWinkelBogen);
                double dHeightCos = Math.Sin(deltaWinkelBogen);
                eGl.glVertex(dDirectionCos, dHeightCos); //KOS Koordinaten
            }
            eGl.End();
            eGl.PopMatrix();
        }

        public static void DrawNorthernHemisphere(GLParameters glp, EVector3D center_m, double size_m, Color color)
        {
            // in der Aufnahmesymbologie ist die fixierte Höhe unten abgebildet
            // und daher die fixierte Lage (E,N) oben
            // und entspricht
            // -90,  Direction=0,Head=90
            // -180, Direction=0,Head=90
            // 90    Direction=180,Head=270
            // 0     Direction=180,Head=270
            DrawHemisphere(glp, center_m, size_m, color, -90.0, 0, 0, false);
        }

        public static void DrawSouthernHemisphere(GLParameters glp, EVector3D center_m, double size_m, Color color)
        {
            // in der Aufnahmesymbologie ist die fixierte Höhe unten abgebildet
            // und daher die fixierte Lage (E,N) oben
            // und entspricht
            // 90,  Direction=0,Head=90
            // 0,   Direction=0,Head=90
            DrawHemisphere(glp, center_m, size_m, color, 90.0, 0, 0, true);
        }

        public static void DrawFixedFreeSymbol(GLParameters glp, EVector3D pos_m, bool bPositionFixed, bool bHeightFixed, Color colorFixed, Color colorFree)
        {
            // The centimetre position is used only to ask the camera how large 8 pixels are there;
            // the hemispheres themselves get the metre position.
            EVector3D pos_cm             = pos_m * 100;

            double dSymbolSizePixel      = 8;
            double dSymbolLogicSize_cm   = glp.Camera.LogicSizeFast_cm(dSymbolSizePixel, pos_cm);

            // Multiplying by 0.01 turns the centimetre size back into metres. The height state
            // picks the southern half's colour, and the position state picks the northern half's
            // colour.
            if (bHeightFixed)
                DrawSouthernHemisphere(glp, pos_m, dSymbolLogicSize_cm * 0.01, colorFixed);
            else
                DrawSouthernHemisphere(glp, pos_m, dSymbolLogicSize_cm * 0.01, colorFree);

            if (bPositionFixed)
                DrawNorthernHemisphere(glp, pos_m, dSymbolLogicSize_cm * 0.01, colorFixed);
            else
                DrawNorthernHemisphere(glp, pos_m, dSymbolLogicSize_cm * 0.01, colorFree);
        }

        public static void DrawEllipse3DAxis(GLParameters Glp, EVector3D pos, double dMajorAxis_m, double dMinorAxis_m, double dAxisOrientation, double dZAxis_m, Color axisColor)
        {
            // Lines run from the centre to half of each given length. With a major axis of 4 m and
            // orientation 0, the end lies 2 m along x from pos and is drawn at 200 cm.
            EVector3D origin = pos * 100;
            var axis = new EVector3D(dMajorAxis_m*0.5, 0.0, 0.0);
            axis = axis.rotate(dAxisOrientation, new EVector3D(0, 0, 1));
            // Rotation about the vertical axis happens in metres around the origin, before pos is
            // added and the sum is scaled to centimetres.
            axis = axis + pos;
            Glp.DrawLine(origin, axis*100, axisColor, 2.0);
            axis.set(0.0, dMinorAxis_m*0.5, 0.0);
            axis = axis.rotate(dAxisOrientation, new EVector3D(0, 0, 1));
            axis = axis + pos;
            Glp.DrawLine(origin, axis*100, axisColor, 2.0);

            // The vertical half-axis is not rotated; it is pos raised by half of dZAxis_m.
            axis.set(pos);
            axis.z = axis.z + dZAxis_m*0.5;
            Glp.DrawLine(origin, axis*100, axisColor, 2.0);

        }

        public static void DrawArrow(GLParameters Glp, EVector3D pos, double dSize_m)
        {
            eGl.PushMatrix();
            EVector3D target = Glp.Camera.TargetENZ_cm;
            EVector3D obsArrowTip_cm = new EVector3D(pos.x*100, pos.y*100, pos.z*100);

            // Vertices are placed relative to the camera target, and the z scale is multiplied by
            // GetUpDirection, which ties the arrow's vertical sense to the camera.
            eGl.glTranslate(obsArrowTip_cm.x - target.x, obsArrowTip_cm.y - target.y, obsArrowTip_cm.z - target.z);
            eGl.Scale(dSize_m, dSize_m, dSize_m * Glp.Camera.GetUpDirection());

            // The shaft runs 100 units up z, and four barbs meet at the origin, so the tip sits on
            // pos. In centimetre units a dSize_m of 2 gives a 200 cm shaft.
            eGl.BeginLines();
            eGl.glVertex(0.0f, 0.0f, 0.0f);
            eGl.glVertex(0.0f, 0.0f, 100.0f);

            eGl.glVertex(0.0f, 0.0f, 0.0f);
            eGl.glVertex(-10.0f, 0.0f, 10.0f);

            eGl.glVertex(0.0f, 0.0f, 0.0f);
            eGl.glVertex(10.0f, 0.0f, 10.0f);

            eGl.glVertex(0.0f, 0.0f, 0.0f);
            eGl.glVertex(0.0f, -10.0f, 10.0f);

            eGl.glVertex(0.0f, 0.0f, 0.0f);
            eGl.glVertex(0.0f, 10.0f, 10.0f);
            eGl.End();

            eGl.PopMatrix();
        }

        public static void DrawBoundingboxPlaneAtZ(GLParameters Glp, EBoundingBox boundingBox, double z_m, Color color, 
            double transparency_pct = 20.0)
        {
            // Colour state is pushed so the translucent colour doesn't outlast this call. The
            // alpha byte is transparency_pct * 255 / 100, so 20 % gives 51.
            eGl.PushAttributes(eGl.AttributeMask.ColorBufferBit);
            eGl.glColor(Color.FromArgb((byte)(transparency_pct * 255 / 100), color));

            EBoundingBox boundsLocX = boundingBox;
            EVector3D targetENZ_cm = Glp.Camera.TargetENZ_cm;
            double z_cm = z_m * 100.0;

            // An invalid box draws nothing, but the attribute push above is still popped.
            if (boundsLocX.IsValid)
            {
                eGl.PushMatrix();
                eGl.BeginQuads();
                // Box limits are subtracted from the centimetre target as they stand, so they are
                // taken as centimetres, while z is converted from metres.
                eGl.glVertex(boundsLocX.xmin - targetENZ_cm.x, boundsLocX.ymin - targetENZ_cm.y, z_cm - targetENZ_cm.z);
                eGl.glVertex(boundsLocX.xmax - targetENZ_cm.x, boundsLocX.ymin - targetENZ_cm.y, z_cm - targetENZ_cm.z);
                eGl.glVertex(boundsLocX.xmax - targetENZ_cm.x, boundsLocX.ymax - targetENZ_cm.y, z_cm - targetENZ_cm.z);
                eGl.glVertex(boundsLocX.xmin - targetENZ_cm.x, boundsLocX.ymax - targetENZ_cm.y, z_cm - targetENZ_cm.z);
                eGl.End();
                eGl.PopMatrix();
            }
            eGl.PopAttributes();

        }

    }
}

/*
 * A debug project item that, on each draw, pairs the digitized lines and plots the shortest path
 * from the end of one line to the start of the next. It uses a radius and a transparency read from
 * data model sliders. Candidate paths are drawn in cycling colors beneath the chosen path, and
 * arrows mark the two end segments.
 */
using System;
using System.Collections.Generic;
using CaltaTec;
using eGL = CaltaTec.eGl;

using System.Linq;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    public class ShortestPathTest : ENMSelectable
    {
        public static void s_onShortestPathTest()
        {
            new ShortestPathTest().addToProject();
        }

        public override void DrawGL(GLParameters Glp)
        {
            double radtest = GlobalSingleton.DataModel.getSliderValue("Radius", 0, 200, 50, false);
            // The slider range 0..1000, divided by 1000, gives 0..1. Candidates are drawn with 1 -
            // alpha, so raising the slider fades them and shows the chosen path more.
            double alpha = GlobalSingleton.DataModel.getSliderValue("Selected Alpha", 0, 1000, 1000, false) / 1000.0;

            List<EDigitizedLine> vLines = GlobalSingleton.DataModel.getSelectables<EDigitizedLine>();

            // Lines pair as (0,1), (2,3) and so on; with an odd count, the last line gets no path.
            for (int i = 1; i < vLines.Count; i += 2)
            {
                var el1 = vLines[i - 1];
                var el2 = vLines[i];
                drawShortestPath(Glp, el1, el2, radtest, alpha);
            }
        }

        static void drawShortestPath(GLParameters Glp, EDigitizedLine a, EDigitizedLine b, double radius, double alpha)
        {
            if (a.m_vPointList_cm.Count < 2)
                return;
            if (b.m_vPointList_cm.Count < 2)
                return;

            // Only the last segment of a and the first segment of b are used, as 2D points.
            EVector2D p0 = a.m_vPointList_cm[a.m_vPointList_cm.Count - 2].to2D();
            EVector2D p1 = a.m_vPointList_cm[a.m_vPointList_cm.Count - 1].to2D();
            EVector2D p2 = b.m_vPointList_cm[0].to2D();
            EVector2D p3 = b.m_vPointList_cm[1].to2D();

            drawShortestPath(Glp, p0, p1, p2, p3, radius, alpha);
        }

        public static void drawShortestPath(GLParameters Glp, EVector2D p0, EVector2D p1, EVector2D p2, EVector2D p3, double radius, double alpha)
        {
            // settings are in meters...
            SomeShortestPath s = ShortestPathFactory.create(p0 * 0.01, p1 * 0.01, p2 * 0.01, p3 * 0.01, radius * 0.01);
            List<EVector2D> path = s.getShortestPath();

            // transform back to cm..
            path = Geometry.scale(path, 100.0);

            eGL.PushAttributes(new eGL.AttributeMask[] { eGL.AttributeMask.ColorBufferBit });

            PaintUtil.drawArrowHead(Glp, p0, p1, radius * 0.3);
            PaintUtil.drawArrowHead(Glp, p2, p3, radius * 0.3);

            int rgb = 1;
            foreach (var pp1 in s.getPotentialPaths())
            {
                // The low three bits of the counter pick red, green and blue, so the colors run
                // blue, green, cyan, red, magenta, yellow, white, then black at 8 before
                // repeating.
                double R = ((rgb & 4) == 4) ? 1 : 0;
                double G = ((rgb & 2) == 2) ? 1 : 0;
                double B = ((rgb & 1) == 1) ? 1 : 0;
                rgb++;
                eGL.glColor(R * 1, G * 1, B * 1, 1 - alpha);
                PaintUtil.drawPath(Glp, pp1);
            }

            eGL.glColor(1.0, 1.0, 1.0, alpha);
            PaintUtil.drawPath(Glp, path);

            for (int i = 0; i < path.Count; i++)
            {
                Glp.DrawSphereManip(new EVector3D(path[i]), 0.5);
            }

            eGL.PopAttributes();
        }
    }
}

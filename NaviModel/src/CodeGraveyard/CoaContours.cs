/*
 * Loads a text file of 3D points into coloured polylines for drawing. Each data line with exactly
 * four numbers gives x, y, z and a section value. A new polyline with a random colour starts
 * whenever the section value differs from the previous point's, and a line beginning with "#"
 * resets the section. Once the file is read, each polyline is updated and the object's bounding
 * box is rebuilt from them. DrawGL draws every polyline.
 */
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using CaltaTec;
using Alvetro.Utils;
namespace NaviModel.CodeGraveyard
{
    class CoaContours : ETopping // COAContours
    {
        public static string s_GetTypeName()
        {
            return "COACONTOURS";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        List<EPolyline3D> lines = new List<EPolyline3D>();
        protected override bool Load()
        {
            System.IO.StreamReader sr = EUtil.openStreamReader(selFileInfo.filepath, true, 0);
            if (sr == null)
                return false;

            double previousSection = -1;
            EPolyline3D currentPolyline = null;

            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                    break;
                if (line.StartsWith("#"))
                {
                    previousSection = -1; // not necessary in the correct input file but good in case of manual tempering
                    continue;
                }

                List<double> segments = Geometry.parseLine(line);
                // Lines that do not parse to exactly four numbers are skipped without any message.
                if (segments.Count == 4)
                {
                    // Only the previous section is compared, so sections 1, 1, 2, 2, 1 give three
                    // polylines; the return to 1 opens a new one.
                    if (segments[3] != previousSection)
                    {
                        previousSection = segments[3];
                        currentPolyline = new EPolyline3D();
                        currentPolyline.SetColor(EUtil.getRandomColor());
                        lines.Add(currentPolyline);
                    }
                    currentPolyline.Add(new EVector3D(segments[0], segments[1], segments[2]));
                }
            }
            sr.Close();

            m_BoundingBox_cm.Reset();
            foreach (var polyline in lines)
            {
                polyline.Update();
                polyline.ExpandBounds(m_BoundingBox_cm);
            }

            return true;
        }

        public override void DrawGL(GLParameters Glp)
        {
            foreach (EPolyline3D line in lines)
            {
                line.DrawGL(Glp);
            }
        }
    }
}

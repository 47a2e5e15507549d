/*
 * Measures how much of a corridor along a curved axis has DTM data. At each axis station it
 * samples a line of points across the corridor, reads each point's DTM cell and records the
 * percentage that hold data, giving a (KP, percent) graph. It also records the left, centre and
 * right corridor edges for drawing. Axis positions are in metres, and sample points are scaled to
 * centimetres before the DTM lookup.
 */
using Alvetro.MGeodesy.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using CaltaTec;

namespace NaviModel
{
    class CorridorCoverageCalculator
    {
        private double corridorWidth_m;
        private CurvedAxis ca;
        private ISurface dtm;

        public CorridorCoverageCalculator(double corridorWidth_m, CurvedAxis ca, ISurface tc)
        {
            this.corridorWidth_m = corridorWidth_m;
            this.ca = ca;
            dtm = tc;
        }

        public CorridorCoverageResult compute(progressCallback cb)
        {
            var graph = new List<EVector2D>();
            var caLeft = new List<EVector3D>(ca.Count);
            var caCenter = new List<EVector3D>(ca.Count);
            var caRight = new List<EVector3D>(ca.Count);
            // Roughly one sample per cell across the width, with a minimum of 10: a 10 m corridor
            // on 50 cm cells gives 100*10/50 = 20 samples.
            int numSamplesAcross = (int)Math.Round(100 * corridorWidth_m / dtm.CellSize_cm);
            if (numSamplesAcross < 10) numSamplesAcross = 10;
            for (int i = 0; i < ca.Count; i++)
            {
                var aldp = ca.getAt(i);
                double kp = aldp.s;
                var cc = aldp.alongPoint;
                // rx serves as the across-corridor direction for both the sample points and the
                // edge lines below.
                var rx = aldp.planeNormal.hatcw();
                var profile = getCrossProfile(numSamplesAcross, cc, rx);
                double cov = getPercentageValidPoints(profile);
                graph.Add(new EVector2D(kp, cov));
                caLeft.Add(cc - rx * corridorWidth_m * 0.5);
                caCenter.Add(cc);
                caRight.Add(cc + rx * corridorWidth_m * 0.5);
                // Progress runs from 0 towards 1 but never reaches 1 inside the loop.
                if (cb != null) cb(1.0 * i / ca.Count, null);
            }
            return new CorridorCoverageResult(graph, caLeft, caCenter, caRight);
        }

        private static double getPercentageValidPoints(List<EVector3D> profile_cm)
        {
            int numValidPoints = 0;
            // A cell value of int.MinValue counts as no data.
            for (int i = 0; i < profile_cm.Count; i++) if (profile_cm[i].z != int.MinValue) numValidPoints++;
            // Each profile has at least 10 points, so the division never sees zero.
            return (100.0 * numValidPoints) / profile_cm.Count;
        }

        private List<EVector3D> getCrossProfile(int num, EVector3D cc, EVector3D rx)
        {
            var samplingPoints_cm = getSamplingPoints_cm(num, cc, rx);
            for (int i = 0; i < samplingPoints_cm.Count; i++)
            {
                var sam = samplingPoints_cm[i];
                // The DTM is addressed with the sample's x and y truncated to whole centimetres.
                sam.z = dtm.getCell((int)sam.x, (int)sam.y);
            }
            return samplingPoints_cm;
        }

        private List<EVector3D> getSamplingPoints_cm(int num, EVector3D cc, EVector3D rx)
        {
            var res = new List<EVector3D>();
            for (int i = 0; i < num; i++) 
            {
                // The span is one cell shorter than the corridor, so the outer samples sit half a
                // cell inside each edge: 10 m on 50 cm cells gives 950 cm, from -475 to +475.
                double length_cm = corridorWidth_m * 100 - dtm.CellSize_cm;
                // num is at least 10, so num - 1 is never zero; i = 0 and i = num - 1 land on the
                // two ends.
                double totoffset_cm = -length_cm * 0.5 + length_cm * i / (num - 1);
                var pos_cm = cc * 100 + rx * totoffset_cm;
                res.Add(pos_cm);            
            }
            return res;
        }
    }
}

/*
 * Rejects the accepted pipetracker records that lie farthest sideways from a smoothed line through
 * them. execute asks the user for a percentage and builds a curved axis from the smoothed accepted
 * points. It then measures each accepted point's absolute lateral offset from that axis and
 * invalidates those above a threshold taken from the sorted offsets. The container passed to the
 * constructor is changed in place.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel
{
    internal class RejectSpikesTool
    {
        private PipContainer m_Line_all;

        public RejectSpikesTool(PipContainer pc)
        {
            this.m_Line_all = pc;
        }

        public static string ToolName
        {
            get
            {
                return "Reject Spikes";
            }
        }

        public void execute()
        {
            var settings = AutoForm.getFromUser< FilterSetings >(ToolName);
            // A null result means no settings were returned, and nothing is changed.
            if (settings == null)
            {
                return;
            }
            double percentage = settings.percentage;

            // Collect the raw points
            var pipePoints = new List<EVector3D>();
            for (int iPoint = 0; iPoint < m_Line_all.Count; ++iPoint)
            {
                if (m_Line_all.m_vMeta[iPoint].isAccepted())
                {
                    pipePoints.Add(m_Line_all.m_vPoints[iPoint]);
                }
            }

            // Calculate closest distances between line and pipeline
            int smoothLevel = 7;
            var line = new CurvedAxis(Geometry.Smooth(pipePoints, smoothLevel, 10), null);
            var distances = new List<double>();
            for (int iPoint = 0; iPoint < m_Line_all.m_vPoints.Count; ++iPoint)
            {
                if (m_Line_all.m_vMeta[iPoint].isAccepted())
                {
                    var point = m_Line_all.m_vPoints[iPoint];
                    var stz = line.xyz2stz(point);
                    // Only the size of the y coordinate relative to the axis counts as the
                    // distance.
                    distances.Add(Math.Abs(stz.y));
                }
            }

            // Sort
            var sortedDistances = distances.OrderBy(x => x).ToList();
            // Determine max allowable distance
            int howManyToPreserve = (int)Math.Round(sortedDistances.Count * percentage / 100);
            // howManyToPreserve is the number of largest offsets to reject. Example: 200 accepted
            // points at 5% give 10 and residueIndex 189, so offsets above the 190th smallest are
            // rejected while ties with it stay. At 100% the index is -1, the threshold is negative
            // infinity, and every accepted point is rejected.
            int residueIndex = sortedDistances.Count - 1 - howManyToPreserve;
            double maxAllowableDist = residueIndex >= 0 ? sortedDistances[residueIndex] : double.NegativeInfinity;

            // Reject points where the distance from 'line' is larger than what is allowed
            int iDistance = 0;
            // distances holds one entry per accepted point in the same order, so iDistance
            // advances only on accepted points to stay aligned.
            for (int iPoint = 0; iPoint < m_Line_all.m_vPoints.Count; ++iPoint)
            {
                if (m_Line_all.m_vMeta[iPoint].isAccepted())
                {
                    if (distances[iDistance] > maxAllowableDist)
                    {
                        m_Line_all.InvalidatePoint(iPoint);
                    }
                    iDistance++;
                }
            }
        }

        private class FilterSetings : AutoForm.Host
        {
            /// <summary>
            /// Defaults to 5. getError reports an error unless the value is above 0 and at most
            /// 100.
            /// </summary>
            public double percentage = 5.0;

            public void ExposeGui(Handler v)
            {
                v.Double("Strength", ref percentage, "%", 1, getError(), true);
            }

            private string getError()
            {
                if (!percentageIsGood())
                {
                    return "Value must be positive and less or equal to 100";
                }
                return null;
            }

            private bool percentageIsGood()
            {
                return (0 < percentage && percentage <= 100);
            }
        }
    }
}

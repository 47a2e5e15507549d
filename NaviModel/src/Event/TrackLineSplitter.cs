/*
 * Splits a polyline into pieces wherever the direction turns sharply between consecutive segments.
 * Both overloads walk the interior points and compare the incoming and outgoing direction vectors
 * through VectorAngle, starting a new piece when that angle exceeds the threshold. The TrackRecord
 * overload builds matching time lists alongside the positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;

namespace NaviModel.Event
{
    public class TrackLineSplitter
    {
        /// <summary>
        /// Needs at least one point, since points[0] is always read; a single point gives one piece
        /// holding it twice. The turning point ends one piece and starts the next, so A,B,C with a
        /// sharp turn at B gives [A,B] and [B,C].
        /// </summary>
        public static List<List<EVector3D>> SplitTrackLine(List<EVector3D> points, double thresholdAngle = 150)
        {
            List<List<EVector3D>> splitTrackLines = new List<List<EVector3D>>();
            List<EVector3D> currentTrackLine = new List<EVector3D> { points[0] };

            for (int i = 1; i < points.Count - 1; i++)
            {
                EVector3D v1 = points[i] - points[i - 1];
                EVector3D v2 = points[i + 1] - points[i];
                if (VectorAngle(v1, v2) > thresholdAngle)
                {
                    currentTrackLine.Add(points[i]);
                    // Stores a copy because the working list is cleared and reused straight after.
                    splitTrackLines.Add(new List<EVector3D>(currentTrackLine));
                    currentTrackLine.Clear();
                }
                currentTrackLine.Add(points[i]);
            }
            currentTrackLine.Add(points.Last());
            splitTrackLines.Add(currentTrackLine);

            return splitTrackLines;
        }

        private static double VectorAngle(EVector3D v1, EVector3D v2)
        {
            return v1.Angle(v2);
        }

        /// <summary>
        /// Splits exactly like the EVector3D overload; splitTrackTime[k][j] is the time of
        /// splitTrackLines[k][j].
        /// </summary>
        public static void SplitTrackLine(List<TrackRecord> points, out List<List<EVector3D>> splitTrackLines, out List<List<DateTime>> splitTrackTime, double thresholdAngle = 150)
        {

            splitTrackLines = new List<List<EVector3D>>();
            splitTrackTime = new List<List<DateTime>>();

            List<EVector3D> currentTrackLine = new List<EVector3D> { (EVector3D)points[0] };
            List<DateTime> currentTime = new List<DateTime> { points[0].time };


            for (int i = 1; i < points.Count - 1; i++)
            {
                EVector3D v1 = (EVector3D)points[i] - (EVector3D)points[i - 1];
                EVector3D v2 = (EVector3D)points[i + 1] - (EVector3D)points[i];
                if (VectorAngle(v1, v2) > thresholdAngle)
                {
                    currentTrackLine.Add((EVector3D)points[i]);
                    currentTime.Add(points[i].time);

                    splitTrackLines.Add(new List<EVector3D>(currentTrackLine));
                    splitTrackTime.Add(new List<DateTime>(currentTime));

                    currentTrackLine.Clear();
                    currentTime.Clear();
                }
                currentTrackLine.Add((EVector3D)points[i]);
                currentTime.Add(points[i].time);


            }
            currentTrackLine.Add((EVector3D)points.Last());
            splitTrackLines.Add(currentTrackLine);

            currentTime.Add(points.Last().time);
            splitTrackTime.Add(currentTime);

        }
    }
}
